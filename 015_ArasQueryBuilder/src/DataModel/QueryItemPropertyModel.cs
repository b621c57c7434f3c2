/*
 * Describes a property returned by a properties provider; the parser keys each one by RefId and
 * copies its Name into a QueryItemProperty.
 */
namespace Aras.QueryBuilder.DataModel
{
	internal class QueryItemPropertyModel
	{
		public string Id { get; }
		public string Name { get; }
		public string Label { get; }
		public string DataType { get; }
		public string RefId { get; }
		public string QueryItemRefId { get; }

		public QueryItemPropertyModel(string id, string name, string label, string dataType, string refId, string queryItemRefId)
		{
			Id = id;
			Name = name;
			Label = label;
			DataType = dataType;
			RefId = refId;
			QueryItemRefId = queryItemRefId;
		}
	}
}
