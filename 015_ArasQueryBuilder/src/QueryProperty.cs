/*
 * Holds a property name together with its ref id.
 */
namespace Aras.QueryBuilder
{
	internal class QueryProperty
	{
		public string Name { get; set; }
		public string RefId { get; set; }
	}
}
