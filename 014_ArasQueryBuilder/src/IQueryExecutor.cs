/*
 * Declares the single operation of running a query definition.
 */
namespace Aras.QueryBuilder
{
	internal interface IQueryExecutor
	{
		void Execute(QueryDefinition queryItem);
	}
}
