/*
 * Formats query results as a flat list of items in one XML result element, where each distinct
 * item appears once and links to its parents through numeric ids. FlushRoot and FlushChildsOf
 * register items in _resultItems under a flat id from FlatXmlIdCreator, reusing an entry when the
 * same key recurs and recording each parent. A parent must be registered before its children.
 * CompleteFlush then numbers the entries, fills the optional QB_flat_id and QB_flat_parent_ids
 * properties, and appends the items to the result element.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Aras.QueryBuilder.DataModel;

namespace Aras.QueryBuilder.Formatters
{
	internal class FlatXml : BaseFormatter
	{
		private const string FlatIdPropertyName = "QB_flat_id";
		private const string FlatParentIdsPropertyName = "QB_flat_parent_ids";

		private readonly XmlElement _resultElement;
		private readonly FlatXmlIdCreator _idCreator;

		/// <summary>
		/// Keyed by flat id; entries are written to the result element only in CompleteFlush.
		/// </summary>
		protected readonly Dictionary<string, FlatXmlItem> _resultItems;

		internal FlatXml(XmlElement resultElement, FlatXmlKeyProperties keyProperties)
		{
			_resultElement = resultElement;
			_idCreator = new FlatXmlIdCreator(keyProperties);
			_resultItems = new Dictionary<string, FlatXmlItem>();
		}

		internal override bool DuplicateResultItem => false;

		internal override void FlushChildsOf(ICollection<QueryResultItem> nonRootItemWithChilds)
		{
			foreach (var queryItem in nonRootItemWithChilds)
			{
				var parentFlatId = _idCreator.GetFlatId(queryItem);
				// A parent must already have been registered by FlushRoot or an earlier
				// FlushChildsOf call; otherwise there is no entry to link its children to.
				if (!_resultItems.ContainsKey(parentFlatId))
				{
					throw new InvalidOperationException($"parent flat id = {parentFlatId}");
				}

				foreach (var childItem in queryItem.ChildItems)
				{
					var childFlatId = _idCreator.GetFlatId(childItem);
					// An item already registered under the same flat id, for example one reached
					// from a second parent, is not imported again; only the new parent is
					// recorded.
					var flatXmlItem = _resultItems.ContainsKey(childFlatId) ? _resultItems[childFlatId] : null;
					if (flatXmlItem == null)
					{
						var preparedItemContainer = childItem.PrepareForXml();
						preparedItemContainer = (XmlElement)_resultElement.OwnerDocument.ImportNode(preparedItemContainer, true);
						flatXmlItem = CreateFlatXmlItem(childItem, childFlatId, preparedItemContainer, childItem.QueryItem);
						_resultItems.Add(childFlatId, flatXmlItem);
					}

					// This check stops the same parent from being listed twice when a child is
					// flushed again under it.
					if (!flatXmlItem.ParentFlatIds.Contains(parentFlatId))
					{
						flatXmlItem.ParentFlatIds.Add(parentFlatId);
					}
				}
			}
		}

		internal override XmlElement FlushRoot(QueryResultItem rootItemWithoutChilds)
		{
			var flatId = _idCreator.GetFlatId(rootItemWithoutChilds);
			var preparedItemContainer = rootItemWithoutChilds.PrepareForXml();
			preparedItemContainer = (XmlElement)_resultElement.OwnerDocument.ImportNode(preparedItemContainer, true);
			// Add throws if this flat id is already registered. The imported element is returned
			// here, but it is appended to the result element only later, in CompleteFlush.
			_resultItems.Add(flatId, CreateFlatXmlItem(rootItemWithoutChilds, flatId, preparedItemContainer, rootItemWithoutChilds.QueryItem));
			return preparedItemContainer;
		}

		internal override List<XmlElement> Import(XmlDocument getItemResult)
		{
			return SelectItemNodes(getItemResult).OfType<XmlElement>().ToList();
		}

		internal override void CompleteFlush()
		{
			// First pass: number the entries 0, 1, 2… in the order _resultItems enumerates them,
			// and record for each query item RefId whether its select list names each flat
			// property (case-insensitively); the first entry seen for a RefId decides.
			var indexByFlatId = new Dictionary<string, int>();
			int index = 0;
			var queryItemGroups = new Dictionary<string, Tuple<bool, bool>>();
			foreach (var fi in _resultItems)
			{
				indexByFlatId.Add(fi.Key, index++);
				string refId = fi.Value.QueryItem.RefId;
				if (!queryItemGroups.ContainsKey(refId))
				{
					var flatIdProperty = fi.Value.QueryItem
						.SelectProperties
						.FirstOrDefault(prop => prop.Name.Equals(FlatIdPropertyName, StringComparison.OrdinalIgnoreCase));
					var flatParentIdsProperty = fi.Value.QueryItem
						.SelectProperties
						.FirstOrDefault(prop => prop.Name.Equals(FlatParentIdsPropertyName, StringComparison.OrdinalIgnoreCase));
					queryItemGroups.Add(refId, new Tuple<bool, bool>(flatIdProperty != null, flatParentIdsProperty != null));
				}
			}

			// Second pass, for example: root A = 0, child B = 1 and C = 2 with parents A and B
			// gives C the flat id "2" and the parent ids "0,1"; a root has no parents and gets an
			// empty string.
			foreach (var fxi in _resultItems.Values)
			{
				string flatIdValue = null;
				string flatParentIdsValue = null;

				var flatXmlDeclared = queryItemGroups[fxi.QueryItem.RefId];
				if (flatXmlDeclared.Item1)
				{
					flatIdValue = indexByFlatId[fxi.FlatId].ToString(CultureInfo.InvariantCulture);
				}
				if (flatXmlDeclared.Item2)
				{
					var flatParentIds = fxi.ParentFlatIds.Select(pid => indexByFlatId[pid].ToString(CultureInfo.InvariantCulture)).ToArray();
					flatParentIdsValue = string.Join(",", flatParentIds);
				}

				ToResultXml(fxi.Item, flatIdValue, flatParentIdsValue);
			}
		}

		protected virtual FlatXmlItem CreateFlatXmlItem(QueryResultItem querResultItem, string flatId, XmlElement itemElement, QueryItem queryItem)
		{
			return new FlatXmlItem(flatId, itemElement, queryItem);
		}

		protected virtual void ToResultXml(XmlElement item, string flatId, string flatParentIds)
		{
			// Null means the property was not selected, so no element is added for it.
			if (flatId != null)
			{
				SetItemNewProperty(item, FlatIdPropertyName, flatId);
			}
			if (flatParentIds != null)
			{
				SetItemNewProperty(item, FlatParentIdsPropertyName, flatParentIds);
			}

			_resultElement.AppendChild(item);
		}

		internal override IEnumerable<QueryItemPropertyModel> GetSpecificProperties()
		{
			// These are extra string properties this formatter offers for selection; CompleteFlush
			// fills them only for query items that select them.
			var empty = string.Empty;
			return new List<QueryItemPropertyModel>
			{
				new QueryItemPropertyModel(empty, FlatIdPropertyName, empty, "string", "EF68082E196E479BBC8915637492E08E", empty)
				{
				},
				new QueryItemPropertyModel(empty, FlatParentIdsPropertyName, empty, "string", "16EBECA5A87F4C72B552BD49D5766F33", empty)
				{
				}
			};
		}

		private static void SetItemNewProperty(XmlElement item, string propertyName, string value)
		{
			var newElement = item.OwnerDocument.CreateElement(propertyName);
			newElement.InnerText = value;
			item.AppendChild(newElement);
		}

		/// <summary>
		/// Builds the string keys that decide when two result items count as the same flat item;
		/// long parts are replaced by short numbers that are unique within this instance.
		/// </summary>
		private class FlatXmlIdCreator
		{
			private readonly FlatXmlKeyProperties _keyProperties;
			private readonly Dictionary<string, string> _deflatedKeyByLongKey;

			internal FlatXmlIdCreator(FlatXmlKeyProperties keyProperties)
			{
				_keyProperties = keyProperties;
				_deflatedKeyByLongKey = new Dictionary<string, string>();
			}

			internal string GetFlatId(QueryResultItem queryResultItem)
			{
				// The base key is the item id plus the deflated RefId, for example "X:0". The key
				// mode can append the deflated full execution path or its last segment ("/" when
				// there are no segments), giving for example "X:0:1".
				var flatId = string.Format(CultureInfo.InvariantCulture, "{0}:{1}", queryResultItem["id"], GetDeflated(queryResultItem.QueryItem.RefId));
				switch (_keyProperties)
				{
					case FlatXmlKeyProperties.Id:
						return flatId;
					case FlatXmlKeyProperties.IdAndQueryReferencePath:
						return flatId + ":" + GetDeflated(queryResultItem.ExecutionPath.GetPath());
					case FlatXmlKeyProperties.IdAndQueryReferenceRefId:
						var pathSegments = queryResultItem.ExecutionPath.GetPathSegments();
						return flatId + ":" + GetDeflated(pathSegments.Any() ? pathSegments.Last() : "/");
					default:
						// Any other key mode value is rejected.
						throw new InvalidOperationException();
				}
			}

			private string GetDeflated(string longKey)
			{
				if (!_deflatedKeyByLongKey.ContainsKey(longKey))
				{
					// Each new key gets the count of keys already stored, so the first is "0" and
					// the next "1"; RefIds and paths share one numbering.
					_deflatedKeyByLongKey[longKey] = _deflatedKeyByLongKey.Keys.Count.ToString(CultureInfo.InvariantCulture);
				}
				return _deflatedKeyByLongKey[longKey];
			}
		}
	}
}
