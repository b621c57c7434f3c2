/*
 * A directed link from a parent query item to a child, with an optional filter; the start
 * reference has no parent.
 */
namespace Aras.QueryBuilder
{
	internal class QueryReference
	{
		public Expression Condition { get; set; }
		public QueryItem ParentQueryItem { get; set; }
		public QueryItem ChildQueryItem { get; set; }
		public string RefId { get; set; }
	}
}
