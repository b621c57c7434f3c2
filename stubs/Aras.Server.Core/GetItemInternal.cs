// Stand-in for the PLM server core: the get engine. A get builds a QueryDataInfo (tables, joins, where
// conditions, parameters), lets QueryBuilt handlers change it, runs it as SQL on the store, lets
// QueryExecuted handlers see the rows, and writes the rows as AML items.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

namespace Aras.Server.Core
{
	public interface IGetItem
	{
		XmlDocument GetItem(XmlDocument inDom);
	}

	public interface ITableStatementProvider
	{
		string GetTableStatement(ItemTypeInfo itemType, QueryDataInfo queryDataInfo);
	}

	public partial class QueryDataInfo
	{
		public QueryDataInfo(ItemTypeInfo itemType, string tableAlias, InnovatorDBCommandParameterCollection parameters)
		{
			ItemType = itemType;
			TableAlias = tableAlias;
			DbCommandParameters = parameters;
		}

		public ItemTypeInfo ItemType { get; set; }
		public string TableAlias { get; set; }
		public StringBuilder FromTables { get; } = new StringBuilder();
		public List<string> JoinStatements { get; } = new List<string>();
		public List<string> WhereConditions { get; } = new List<string>();
		public List<string> OrderBy { get; } = new List<string>();
		public InnovatorDBCommandParameterCollection DbCommandParameters { get; }
	}

	public class QueryBuiltEventArgs : EventArgs
	{
		public ItemTypeInfo ItemTypeInfo { get; internal set; }
		public XmlElement InDom { get; internal set; }
		public QueryDataInfo QueryDataInfo { get; internal set; }
		public ITableStatementProvider TableStatementProvider { get; internal set; }
		public bool IgnorePermissions { get; internal set; }
	}

	public class QueryExecutedEventArgs : EventArgs
	{
		public ItemTypeInfo ItemType { get; internal set; }
		public XmlElement InDom { get; internal set; }
		public InnovatorDataSet ResultSet { get; set; }
	}

	public partial class GetItemInternal : IGetItem, ITableStatementProvider
	{
		public delegate void QueryBuiltDelegate(GetItemInternal sender, QueryBuiltEventArgs e);
		public delegate void QueryExecutedDelegate(GetItemInternal sender, QueryExecutedEventArgs e);

		public event QueryBuiltDelegate QueryBuilt;
		public event QueryExecutedDelegate QueryExecuted;

		private static readonly Dictionary<string, string> Operators = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ "eq", "=" }, { "ne", "<>" }, { "lt", "<" }, { "gt", ">" }, { "le", "<=" }, { "ge", ">=" },
			{ "like", "LIKE" }, { "not like", "NOT LIKE" }
		};

		private readonly InnovatorStore _store;
		private readonly IErrorLookup _errorLookup;
		private int _aliasCount;

		public GetItemInternal(ICallContextInternal context)
			: this(((CallContextInternal)context).Store, context.ErrorLookup)
		{
		}

		internal GetItemInternal(InnovatorStore store, IErrorLookup errorLookup)
		{
			_store = store;
			_errorLookup = errorLookup;
		}

		public XmlDocument GetItem(XmlDocument inDom)
		{
			var item = Soap.GetNotNullRequestItem(inDom, _errorLookup);
			var outDom = BaseXml.CreateNewXMLDocument();
			var result = Soap.CreateResult(outDom);
			if (GetItems(item, result) == 0)
				Soap.SetFault(outDom, "0", _errorLookup.Lookup("SOAP_NoItemsFound", item.GetAttribute("type")));
			return outDom;
		}

		public XmlDocument GetItemWithPropertyConditions(XmlDocument inDom)
		{
			return GetItem(inDom);
		}

		public string GetTableStatement(ItemTypeInfo itemType, QueryDataInfo queryDataInfo)
		{
			// The query's own table goes by its alias (none when that is the table's name); a joined table by the join's.
			if (itemType != queryDataInfo.ItemType || queryDataInfo.TableAlias == itemType.InstanceData)
				return _store.GetTableName(itemType.InstanceData);
			return _store.GetTableName(itemType.InstanceData) + " AS [" + queryDataInfo.TableAlias + "]";
		}

		internal ItemTypeInfo GetItemType(XmlElement item)
		{
			var itemType = _store.GetItemType(item.GetAttribute("type")) ?? GetItemTypeById(item.GetAttribute("typeId"));
			if (itemType == null)
				throw new InnovatorServerException(_errorLookup.Lookup("SOAP_ItemTypeNotFound", item.GetAttribute("type")));
			return itemType;
		}

		/// <summary>Runs the get of one request item and appends the items found to parent; returns how many.</summary>
		internal int GetItems(XmlElement item, XmlElement parent)
		{
			var itemType = GetItemType(item);
			var query = BuildQuery(item, itemType, new InnovatorDBCommandParameterCollection(), itemType.InstanceData);
			QueryBuilt?.Invoke(this, new QueryBuiltEventArgs { ItemTypeInfo = itemType, InDom = item, QueryDataInfo = query, TableStatementProvider = this });

			// Joins are in FromTables; JoinStatements repeats them for those who read the query.
			var fromWhere = " FROM " + query.FromTables
				+ (query.WhereConditions.Count > 0 ? " WHERE " + string.Join(" AND ", query.WhereConditions) : "");
			var columns = "SELECT [" + query.TableAlias + "].*" + string.Concat(query.SelectColumns.Select(c => ", " + c));
			var sql = columns + fromWhere
				+ (query.OrderBy.Count > 0 ? " ORDER BY " + string.Join(", ", query.OrderBy) : "");

			int page = ParseInt(item.GetAttribute("page")), pageSize = ParseInt(item.GetAttribute("pagesize")), maxRecords = ParseInt(item.GetAttribute("maxRecords"));
			int itemMax = 0;
			int fetch = ParseInt(item.GetAttribute("fetch")), offset = ParseInt(item.GetAttribute("offset"));
			if ((fetch > 0 || offset > 0) && !string.IsNullOrEmpty(query.FetchPartitionProperty))
			{
				// Rows are numbered within each value of the partition column; each value gets its own window.
				sql = "SELECT * FROM (" + columns + ", ROW_NUMBER() OVER (PARTITION BY " + query.FetchPartitionProperty + " ORDER BY "
					+ (query.OrderBy.Count > 0 ? string.Join(", ", query.OrderBy) : "[" + query.TableAlias + "].[id]") + ") AS [row$number]" + fromWhere
					+ ") WHERE [row$number] > " + offset.ToString(CultureInfo.InvariantCulture)
					+ (fetch > 0 ? " AND [row$number] <= " + (offset + fetch).ToString(CultureInfo.InvariantCulture) : "");
			}
			else if (fetch > 0 || offset > 0)
			{
				sql += " LIMIT " + (fetch > 0 ? fetch : -1).ToString(CultureInfo.InvariantCulture) + " OFFSET " + offset.ToString(CultureInfo.InvariantCulture);
			}
			else if (pageSize > 0)
			{
				var count = _store.ExecuteSelectCommand("SELECT COUNT(*) AS [n]" + fromWhere, query.DbCommandParameters);
				itemMax = Convert.ToInt32(count["n"], CultureInfo.InvariantCulture);
				sql += " LIMIT " + pageSize.ToString(CultureInfo.InvariantCulture) + " OFFSET " + (Math.Max(page, 1) - 1) * pageSize;
			}
			else if (maxRecords > 0)
			{
				sql += " LIMIT " + maxRecords.ToString(CultureInfo.InvariantCulture);
			}

			var args = new QueryExecutedEventArgs { ItemType = itemType, InDom = item, ResultSet = _store.ExecuteSelectCommand(sql, query.DbCommandParameters) };
			QueryExecuted?.Invoke(this, args);

			var select = ParseSelect(item.GetAttribute("select"));
			var rows = args.ResultSet;
			int found = 0;
			for (rows.MoveFirst(); !rows.Eof; rows.MoveNext())
			{
				var resultItem = WriteItem(parent, itemType, rows, select, item);
				if (pageSize > 0)
				{
					resultItem.SetAttribute("page", Math.Max(page, 1).ToString(CultureInfo.InvariantCulture));
					resultItem.SetAttribute("pagemax", ((itemMax + pageSize - 1) / pageSize).ToString(CultureInfo.InvariantCulture));
					resultItem.SetAttribute("itemmax", itemMax.ToString(CultureInfo.InvariantCulture));
				}
				found++;
			}
			return found;
		}

		private static int ParseInt(string value)
		{
			int n;
			return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out n) ? n : 0;
		}

		private static HashSet<string> ParseSelect(string select)
		{
			if (string.IsNullOrWhiteSpace(select))
				return null;
			var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "id" };
			int depth = 0;
			var current = new StringBuilder();
			foreach (var c in select + ",")
			{
				if (c == '(') depth++;
				else if (c == ')') depth--;
				else if (c == ',' && depth == 0)
				{
					names.Add(current.ToString().Trim());
					current.Clear();
				}
				else if (depth == 0) current.Append(c);
			}
			return names;
		}

		private XmlElement WriteItem(XmlElement parent, ItemTypeInfo itemType, InnovatorDataSet row, HashSet<string> select, XmlElement request)
		{
			var doc = parent.OwnerDocument;
			var item = BaseXml.AppendNewNode(parent, "Item");
			item.SetAttribute("type", itemType.Name);
			item.SetAttribute("typeId", itemType.Id);
			item.SetAttribute("id", Convert.ToString(row["id"], CultureInfo.InvariantCulture));
			foreach (var property in itemType.Properties)
			{
				var value = row[property.ColumnName];
				if (value == DBNull.Value || (select != null && !select.Contains(property.Name)))
					continue;
				var element = BaseXml.AppendNewNode(item, property.Name);
				element.InnerText = Convert.ToString(value, CultureInfo.InvariantCulture);
				if (property.DataSource != null && property.DataType == InnovatorDataType.Item)
				{
					element.SetAttribute("type", property.DataSource);
					// A property asked for with an Item inside gets that item, fetched by the value.
					var nested = request.SelectSingleNode(property.Name + "/Item") as XmlElement;
					if (nested != null)
					{
						var criteria = (XmlElement)nested.CloneNode(true);
						criteria.SetAttribute("id", element.InnerText);
						element.InnerText = "";
						GetItems(criteria, element);
					}
				}
			}
			foreach (XmlElement relationship in request.SelectNodes("Relationships/Item"))
			{
				var criteria = (XmlElement)relationship.CloneNode(true);
				foreach (XmlNode old in criteria.SelectNodes("source_id"))
					criteria.RemoveChild(old);
				BaseXml.AppendNewNode(criteria, "source_id").InnerText = item.GetAttribute("id");
				var relationships = item.SelectSingleNode("Relationships") as XmlElement ?? BaseXml.AppendNewNode(item, "Relationships");
				GetItems(criteria, relationships);
			}
			return item;
		}

		#region query building
		/// <summary>The query of one item; its table goes by the alias given (the table's own name, except in sub-selects).</summary>
		internal QueryDataInfo BuildQuery(XmlElement item, ItemTypeInfo itemType, InnovatorDBCommandParameterCollection parameters, string alias)
		{
			var query = new QueryDataInfo(itemType, alias, parameters);
			query.FromTables.Append(GetTableStatement(itemType, query));
			AddItemConditions(item, query, query.WhereConditions);
			var orderBy = item.HasAttribute("orderBy") ? item.GetAttribute("orderBy") : item.GetAttribute("order_by");
			foreach (var part in orderBy.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				var words = part.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				var property = words.Length > 0 ? itemType.GetProperty(words[0]) : null;
				if (property != null)
					query.OrderBy.Add("[" + alias + "].[" + property.ColumnName + "]" + (words.Length > 1 && words[1].Equals("desc", StringComparison.OrdinalIgnoreCase) ? " DESC" : ""));
			}
			return query;
		}

		private void AddItemConditions(XmlElement item, QueryDataInfo query, List<string> conditions)
		{
			var column = "[" + query.TableAlias + "].[{0}]";
			if (item.HasAttribute("id"))
				conditions.Add(string.Format(column, "id") + " = " + AddParameter(query, item.GetAttribute("id")));
			if (item.HasAttribute("idlist"))
				conditions.Add(string.Format(column, "id") + " IN (" + string.Join(", ", item.GetAttribute("idlist").Split(',').Select(v => AddParameter(query, v.Trim()))) + ")");
			if (!string.IsNullOrEmpty(item.GetAttribute("where")))
				conditions.Add("(" + item.GetAttribute("where") + ")");
			AddPropertyConditions(item, query, conditions, NewParser(query.ItemType, query.TableAlias));
		}

		private void AddPropertyConditions(XmlElement parent, QueryDataInfo query, List<string> conditions, TwoSidePropertyNodeParser parser)
		{
			foreach (XmlNode node in parent.ChildNodes)
			{
				var element = node as XmlElement;
				if (element == null || element.Name == "Relationships")
					continue;
				// AML's logical elements in any case (the vault sends <OR>).
				var logical = element.Name.ToLowerInvariant();
				if (logical == "and" || logical == "or" || logical == "not")
				{
					var inner = new List<string>();
					AddPropertyConditions(element, query, inner, parser);
					if (inner.Count == 0)
						continue;
					var joined = "(" + string.Join(logical == "or" ? " OR " : " AND ", inner) + ")";
					conditions.Add(logical == "not" ? "NOT " + joined : joined);
					continue;
				}
				var reference = parser.GetPropertyReference(element);
				if (reference == null || reference.PropertyInfo == null)
					continue;
				conditions.Add(GetCondition(element, reference, parser.GetValuePropertyReference(element), query));
			}
		}

		private string GetCondition(XmlElement element, PropertyReference reference, PropertyReference valueReference, QueryDataInfo query)
		{
			var property = reference.PropertyInfo;
			var condition = element.HasAttribute("condition") ? element.GetAttribute("condition").Trim() : "eq";
			var column = property.GetSqlQueryBuilderInstance().GetPropertyName(_store, reference.TableReference, condition, null, query.DbCommandParameters);
			var nested = element.SelectSingleNode("Item") as XmlElement;
			if (nested != null)
			{
				var nestedType = GetItemType(nested);
				var sub = BuildQuery(nested, nestedType, query.DbCommandParameters, nestedType.InstanceData + "_" + ++_aliasCount);
				return column + " IN (SELECT [" + sub.TableAlias + "].[id] FROM " + sub.FromTables
					+ (sub.WhereConditions.Count > 0 ? " WHERE " + string.Join(" AND ", sub.WhereConditions) : "") + ")";
			}
			var value = element.InnerText;
			switch (condition.ToLowerInvariant())
			{
				case "is null":
					return column + " IS NULL";
				case "is not null":
					return column + " IS NOT NULL";
				case "in":
				case "not in":
					var values = value.Split(',').Select(v => AddParameter(query, v.Trim().Trim('\'')));
					return column + (condition.Length == 2 ? " IN (" : " NOT IN (") + string.Join(", ", values) + ")";
				case "between":
					var bounds = value.Split(new[] { " and " }, StringSplitOptions.None);
					if (bounds.Length != 2)
						break;
					return column + " BETWEEN " + AddParameter(query, bounds[0].Trim()) + " AND " + AddParameter(query, bounds[1].Trim());
				default:
					string op;
					if (!Operators.TryGetValue(condition, out op))
						break;
					// A value that names a property compares with that property's column.
					if (valueReference != null && valueReference.PropertyInfo != null)
						return column + " " + op + " " + valueReference.PropertyInfo.GetSqlQueryBuilderInstance().GetPropertyName(_store, valueReference.TableReference, condition, null, query.DbCommandParameters);
					if (op.EndsWith("LIKE", StringComparison.Ordinal))
						value = value.Replace('*', '%');
					return column + " " + op + " " + AddParameter(query, value, property.DataType);
			}
			throw new InnovatorServerException(_errorLookup.Lookup("SOAP_BadCondition", condition));
		}

		private static string AddParameter(QueryDataInfo query, string value, InnovatorDataType dataType = InnovatorDataType.String)
		{
			var name = query.DbCommandParameters.NextName();
			long number;
			// An integer compares as a number with a computed column (a count); with a text column it is compared as text.
			if (dataType == InnovatorDataType.Integer && long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
				query.DbCommandParameters.Add(name, InnovatorDataType.Integer, number);
			else
				query.DbCommandParameters.Add(name, InnovatorDataType.String, value);
			return name;
		}
		#endregion
	}
}
