/*
 * Property names that fetch/offset conditions map onto ExecutionPath and RefId.
 */
namespace Aras.QueryBuilder
{
	internal class SystemQueryBuilderProperties
	{
		public const string ReferencePath = "QB_query_reference_path";
		public const string ParentReferenceId = "QB_query_reference_ref_id";
	}
}
