/*
 * Item type names of a query definition and its relationships; the parser reads relationships
 * under these same names, written there as literals.
 */
namespace Aras.QueryBuilder.DataModel
{
	internal static class ItemTypeNames
	{
		internal const string QueryDefinition = "qry_QueryDefinition";
		internal const string QueryItem = "qry_QueryItem";
		internal const string QueryReference = "qry_QueryReference";
		internal const string QueryParameter = "qry_QueryParameter";
		internal const string QueryItemSelectProperty = "qry_QueryItemSelectProperty";
		internal const string QueryItemSortProperty = "qry_QueryItemSortProperty";
	}
}
