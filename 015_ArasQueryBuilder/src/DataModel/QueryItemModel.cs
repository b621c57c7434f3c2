/*
 * Holds the item type id and ref id of one query item, which is passed to the properties provider.
 */
namespace Aras.QueryBuilder.DataModel
{
	internal class QueryItemModel
	{
		public string ItemTypeId { get; }
		public string RefId { get; }

		public QueryItemModel(string itemTypeId, string refId)
		{
			ItemTypeId = itemTypeId;
			RefId = refId;
		}
	}
}
