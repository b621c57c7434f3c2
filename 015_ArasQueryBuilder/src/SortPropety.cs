/*
 * One sort key: a query item property and whether it sorts descending.
 */
namespace Aras.QueryBuilder
{
	internal class SortPropety
	{
		public QueryItemProperty Property { get; set; }
		public bool Desc { get; set; }
	}
}
