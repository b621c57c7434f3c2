/*
 * Runs a query definition through the query builder and turns the results into leaf items, each
 * pairing a result id with the query item id of the query tree leaf it came from. It first walks
 * the definition's reference tree to map each leaf reference's ref id to its child query item's
 * ref id. It then executes with a QbExecutorResultFormatter, which buckets ids by the last
 * execution path segment. Finally it joins those buckets through the map and the caller's
 * ref-id-to-id dictionary.
 */
namespace Aras.DerivedRelationships.Persistence
{
    #region Usings

    using System.Collections.Generic;
    using System.Linq;
    using Aras.QueryBuilder;
    using Aras.QueryBuilder.Formatters;

    #endregion

    /// <summary>
    /// The Query Builder Executor.
    /// </summary>
    internal class QbExecutor : IQbExecutor
    {
        private readonly QueryBuilderExecuteMethod _queryBuilderExecuteMethod;

        internal QbExecutor(QueryBuilderExecuteMethod queryBuilderExecuteMethod)
        {
            _queryBuilderExecuteMethod = queryBuilderExecuteMethod;
        }

        public IEnumerable<LeafItem> Execute(QueryDefinition queryDefinition, Dictionary<string, string> queryItemIdByQueryItemRefId)
        {
            // Keys are ref ids of references whose child item has no outgoing references; values
            // are the ref ids of those child items.
            var queryItemRefIdByLeafQueryReferenceRefId = new Dictionary<string, string>();
            if (queryDefinition.QueryItem.OutgoingReferences.Any())
            {
                foreach (var queryReference in queryDefinition.QueryItem.OutgoingReferences)
                {
                    PopulateLeafQueryItemRefIds(queryReference, queryItemRefIdByLeafQueryReferenceRefId);
                }
            }
            else
            {
                // With no references the root is the only leaf. The formatter files results with
                // an empty execution path under the empty string, so the root ref id is registered
                // under that key.
                queryItemRefIdByLeafQueryReferenceRefId.Add(string.Empty, queryDefinition.QueryItem.RefId);
            }

            var formatter = new QbExecutorResultFormatter();
            _queryBuilderExecuteMethod.ExecuteAndIgnorePermissions(queryDefinition, formatter);

            // Buckets from non-leaf references are dropped. The query has already run, but this
            // selection is deferred until the caller enumerates it. If a leaf's ref id is missing
            // from queryItemIdByQueryItemRefId, enumeration throws KeyNotFoundException. Example:
            // buckets {R2: [a, b], R1: [c]}, leaf map {R2: Q3}, and Q3 mapped to id3 yield (a,
            // id3) and (b, id3).
            var leafItems = formatter.ItemIdsByQueryReferenceRefId
                .Where(kv => queryItemRefIdByLeafQueryReferenceRefId.ContainsKey(kv.Key))
                .SelectMany(
                    kv => kv.Value.Select(
                        id => new LeafItem(
                            id,
                            queryItemIdByQueryItemRefId[queryItemRefIdByLeafQueryReferenceRefId[kv.Key]])));
            return leafItems;
        }

        private void PopulateLeafQueryItemRefIds(QueryReference queryReference, Dictionary<string, string> queryItemRefIdByLeafQueryReferenceRefId)
        {
            // Depth-first, stopping at references whose child has no outgoing references. The
            // ContainsKey guard stops a reference reached by two paths from throwing on a
            // duplicate key, and the first mapping wins.
            if (!queryReference.ChildQueryItem.OutgoingReferences.Any())
            {
                if (!queryItemRefIdByLeafQueryReferenceRefId.ContainsKey(queryReference.RefId))
                {
                    queryItemRefIdByLeafQueryReferenceRefId.Add(queryReference.RefId, queryReference.ChildQueryItem.RefId);
                }
                return;
            }

            foreach (var childQueryReference in queryReference.ChildQueryItem.OutgoingReferences)
            {
                PopulateLeafQueryItemRefIds(childQueryReference, queryItemRefIdByLeafQueryReferenceRefId);
            }
        }
    }
}
