/*
 * Kinds of ids a fetch can filter by, and the contract for running a query definition to leaf
 * items.
 */
using System.Collections.Generic;
using Aras.QueryBuilder;
using Aras.QueryBuilder.Formatters;

namespace Aras.DerivedRelationships.Persistence
{
    internal enum FetchCriteriaKind
    {
        DepartureIds, DestinationIds, RelationshipIds
    }

    internal interface IQbExecutor
    {
        IEnumerable<LeafItem> Execute(QueryDefinition queryDefinition, Dictionary<string, string> queryItemIdByQueryItemRefId);
    }
}
