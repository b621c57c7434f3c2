// Stand-in for the PLM server core: the actions of an AML item on the store (get, add, edit, update,
// merge, delete, purge) and, for any other action, the server method registered under that name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Aras.Server.Core
{
	/// <summary>
	/// Carries out one AML item against the store as direct SQL. A get goes to GetItemInternal. An
	/// add or an edit writes the row and then applies each Relationships/Item with the new
	/// source_id. A merge edits whatever its id or where finds, and adds the item when nothing is
	/// found. A delete removes the row and any relationship rows whose source is that item. Any
	/// other action goes to a registered server method. Each item written is read back with a get
	/// on its id.
	/// </summary>
	internal sealed class ItemApplier
	{
		private readonly InnovatorStore _store;
		private readonly IErrorLookup _errorLookup;
		private readonly CallContextInternal _context;

		internal ItemApplier(InnovatorStore store, IErrorLookup errorLookup, CallContextInternal context)
		{
			_store = store;
			_errorLookup = errorLookup;
			_context = context;
		}

		private GetItemInternal NewGet()
		{
			return new GetItemInternal(_store, _errorLookup);
		}

		/// <summary>Applies one item; the items it answers with are appended to result (when given).</summary>
		internal void Apply(XmlElement item, XmlElement result = null)
		{
			var action = item.GetAttribute("action");
			switch (action)
			{
				case "get":
					NewGet().GetItems(item, result ?? item.OwnerDocument.CreateElement("Result"));
					return;
				case "add":
				case "create":
					AppendById(item, Add(item), result);
					return;
				case "edit":
				case "update":
					foreach (var id in FindTargets(item))
					{
						Edit(item, id);
						AppendById(item, id, result);
					}
					return;
				case "merge":
					var targets = item.HasAttribute("id") || item.HasAttribute("where") ? FindTargets(item, false) : new List<string>();
					if (targets.Count == 0)
						AppendById(item, Add(item), result);
					foreach (var id in targets)
					{
						Edit(item, id);
						AppendById(item, id, result);
					}
					return;
				// In this stub, delete and purge both remove the row. In the Aras server, delete
				// removes every generation of a versionable item, while purge removes only the one
				// given.
				case "delete":
				case "purge":
					// A delete by where that matches nothing has nothing to do; by id, a missing item faults.
					Delete(NewGet().GetItemType(item), FindTargets(item, string.IsNullOrEmpty(item.GetAttribute("where"))));
					return;
				default:
					if (_context == null || !MethodRegistry.Contains(action))
						throw new InnovatorServerException(_errorLookup.Lookup("SOAP_ActionNotSupported", action));
					var inDom = BaseXml.CreateNewXMLDocument();
					inDom.AppendChild(inDom.ImportNode(item, true));
					var response = MethodRegistry.Invoke(_context, action, inDom);
					if (Soap.HasAnyFault(response))
						throw new InnovatorServerException(response);
					var methodResult = Soap.GetResultNodeFromResponse(response);
					if (result != null && methodResult != null)
					{
						if (methodResult.SelectSingleNode("Item") == null)
							result.InnerText = methodResult.InnerText;
						foreach (XmlNode n in methodResult.ChildNodes)
							if (n is XmlElement)
								result.AppendChild(result.OwnerDocument.ImportNode(n, true));
					}
					return;
			}
		}

		private void AppendById(XmlElement request, string id, XmlElement result)
		{
			if (result == null)
				return;
			var criteria = result.OwnerDocument.CreateElement("Item");
			criteria.SetAttribute("type", request.GetAttribute("type"));
			criteria.SetAttribute("id", id);
			criteria.SetAttribute("action", "get");
			if (request.HasAttribute("select"))
				criteria.SetAttribute("select", request.GetAttribute("select"));
			NewGet().GetItems(criteria, result);
		}

		/// <summary>The ids an edit or delete works on: by id, idlist or where.</summary>
		private List<string> FindTargets(XmlElement item, bool mustExist = true)
		{
			var get = NewGet();
			var itemType = get.GetItemType(item);
			if (!item.HasAttribute("id") && !item.HasAttribute("idlist") && string.IsNullOrEmpty(item.GetAttribute("where")))
				throw new InnovatorServerException(_errorLookup.Lookup("SOAP_TargetMissing", item.GetAttribute("action")));
			var criteria = item.OwnerDocument.CreateElement("Item");
			foreach (var name in new[] { "type", "id", "idlist", "where" })
				if (item.HasAttribute(name))
					criteria.SetAttribute(name, item.GetAttribute(name));
			var query = get.BuildQuery(criteria, itemType, new InnovatorDBCommandParameterCollection(), itemType.InstanceData);
			var rows = _store.ExecuteSelectCommand("SELECT [" + query.TableAlias + "].[id] FROM " + query.FromTables
				+ (query.WhereConditions.Count > 0 ? " WHERE " + string.Join(" AND ", query.WhereConditions) : ""), query.DbCommandParameters);
			var ids = new List<string>();
			for (rows.MoveFirst(); !rows.Eof; rows.MoveNext())
				ids.Add((string)rows["id"]);
			if (ids.Count == 0 && mustExist)
				throw new InnovatorServerException(_errorLookup.Lookup("SOAP_ItemNotFound", itemType.Name, item.GetAttribute("id")));
			return ids;
		}

		/// <summary>Property values of the item: text, or the id of an item given inside the property.</summary>
		private Dictionary<string, string> ReadProperties(XmlElement item, ItemTypeInfo itemType)
		{
			var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (XmlNode node in item.ChildNodes)
			{
				var element = node as XmlElement;
				var property = element == null ? null : itemType.GetProperty(element.LocalName);
				if (property == null)
					continue;
				var nested = element.SelectSingleNode("Item") as XmlElement;
				if (nested == null)
				{
					values[property.Name] = element.GetAttribute("is_null") == "1" ? null : element.InnerText;
					continue;
				}
				if (!nested.HasAttribute("action"))
					nested.SetAttribute("action", "get");
				var found = item.OwnerDocument.CreateElement("Result");
				Apply(nested, found);
				values[property.Name] = (found.SelectSingleNode("Item") as XmlElement)?.GetAttribute("id");
			}
			return values;
		}

		private string Add(XmlElement item)
		{
			var itemType = NewGet().GetItemType(item);
			var values = ReadProperties(item, itemType);
			var id = item.GetAttribute("id");
			if (id == "")
				id = values.ContainsKey("id") && !string.IsNullOrEmpty(values["id"]) ? values["id"] : InnovatorStore.NewId();
			var now = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
			values["id"] = id;
			if (!values.ContainsKey("config_id"))
				values["config_id"] = id;
			if (!values.ContainsKey("keyed_name"))
				values["keyed_name"] = new[] { "name", "item_number", "login_name" }.Where(values.ContainsKey).Select(n => values[n]).FirstOrDefault() ?? id;
			values["created_on"] = now;
			values["modified_on"] = now;
			values["created_by_id"] = _context?.UserId;
			values["modified_by_id"] = _context?.UserId;
			var trackState = ItemTracking.Before(_context, ChangeTracker.Actions.Creation, itemType, id);
			Insert(itemType, values);
			ItemTracking.After(_context, ChangeTracker.Actions.Creation, itemType, id, trackState);
			ApplyRelationships(item, id);
			return id;
		}

		private void Edit(XmlElement item, string id)
		{
			var itemType = NewGet().GetItemType(item);
			var trackState = ItemTracking.Before(_context, ChangeTracker.Actions.Update, itemType, id);
			var values = ReadProperties(item, itemType);
			values.Remove("id");
			values["modified_on"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
			values["modified_by_id"] = _context?.UserId;
			var parameters = new InnovatorDBCommandParameterCollection();
			var sets = values.Select(v =>
			{
				var name = parameters.NextName();
				parameters.Add(name, InnovatorDataType.String, v.Value);
				return "[" + itemType.GetProperty(v.Key).ColumnName + "] = " + name;
			}).ToList();
			parameters.Add("@id", InnovatorDataType.String, id);
			_store.ExecuteSQL("UPDATE " + _store.GetTableName(itemType.InstanceData) + " SET " + string.Join(", ", sets) + " WHERE [id] = @id", parameters);
			ItemTracking.After(_context, ChangeTracker.Actions.Update, itemType, id, trackState);
			ApplyRelationships(item, id);
		}

		private void ApplyRelationships(XmlElement item, string sourceId)
		{
			foreach (XmlElement relationship in item.SelectNodes("Relationships/Item"))
			{
				if (!relationship.HasAttribute("action"))
					relationship.SetAttribute("action", "add");
				var action = relationship.GetAttribute("action");
				if (action == "add" || action == "create" || action == "merge")
				{
					foreach (XmlNode old in relationship.SelectNodes("source_id"))
						relationship.RemoveChild(old);
					relationship.AppendChild(item.OwnerDocument.CreateElement("source_id")).InnerText = sourceId;
				}
				Apply(relationship);
			}
		}

		private void Delete(ItemTypeInfo itemType, List<string> ids)
		{
			foreach (var id in ids)
			{
				var trackState = ItemTracking.Before(_context, ChangeTracker.Actions.Deletion, itemType, id);
				var parameters = new InnovatorDBCommandParameterCollection();
				parameters.Add("@id", InnovatorDataType.String, id);
				foreach (var relationshipType in _store.ItemTypes.Where(t => t.IsRelationship && string.Equals(t.SourceName, itemType.Name, StringComparison.OrdinalIgnoreCase)))
					_store.ExecuteSQL("DELETE FROM " + _store.GetTableName(relationshipType.InstanceData) + " WHERE [source_id] = @id", parameters);
				_store.ExecuteSQL("DELETE FROM " + _store.GetTableName(itemType.InstanceData) + " WHERE [id] = @id", parameters);
				ItemTracking.After(_context, ChangeTracker.Actions.Deletion, itemType, id, trackState);
			}
		}

		private void Insert(ItemTypeInfo itemType, Dictionary<string, string> values)
		{
			var parameters = new InnovatorDBCommandParameterCollection();
			var columns = new List<string>();
			foreach (var value in values)
			{
				columns.Add("[" + itemType.GetProperty(value.Key).ColumnName + "]");
				parameters.Add(parameters.NextName(), InnovatorDataType.String, value.Value);
			}
			_store.ExecuteSQL("INSERT INTO " + _store.GetTableName(itemType.InstanceData) + " (" + string.Join(", ", columns) + ") VALUES ("
				+ string.Join(", ", Enumerable.Range(0, columns.Count).Select(i => parameters[i].Name)) + ")", parameters);
		}

		/// <summary>Writes an item type and its properties as ItemType and Property items, where the data file defines those types.</summary>
		internal void InsertMetadata(ItemTypeInfo itemType)
		{
			var itemTypeType = _store.GetItemType("ItemType");
			if (itemTypeType != null)
				Insert(itemTypeType, Known(itemTypeType, new Dictionary<string, string>
				{
					{ "id", itemType.Id }, { "config_id", itemType.Id }, { "name", itemType.Name }, { "keyed_name", itemType.Name },
					{ "is_relationship", itemType.IsRelationship ? "1" : "0" }, { "instance_data", itemType.InstanceData }
				}));
			var propertyType = _store.GetItemType("Property");
			if (propertyType == null)
				return;
			foreach (var property in itemType.Properties)
				Insert(propertyType, Known(propertyType, new Dictionary<string, string>
				{
					{ "id", property.Id }, { "config_id", property.Id }, { "name", property.Name }, { "keyed_name", property.Name },
					{ "source_id", itemType.Id }, { "data_type", property.DataTypeName }, { "data_source", property.DataSource }, { "label", property.Label }
				}));
		}

		private static Dictionary<string, string> Known(ItemTypeInfo itemType, Dictionary<string, string> values)
		{
			return values.Where(v => itemType.GetProperty(v.Key) != null).ToDictionary(v => v.Key, v => v.Value);
		}
	}
}
