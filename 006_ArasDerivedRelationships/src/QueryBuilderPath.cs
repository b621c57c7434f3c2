/*
 * Finds every chain of query references that leads from a start item to items a caller-supplied
 * predicate accepts. It follows outgoing references when searching successors and incoming
 * references otherwise. A path records only the reference ids taken from the start item.
 * FindPathsToMappedQueryItems grows all open paths by one reference per round, closes a path at
 * the first accepted item and drops any path whose newest reference repeats an earlier one. Accept
 * later replays a path from the start item, passing each reference to a callback in order.
 */
using Aras.QueryBuilder;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.DerivedRelationships
{
    internal class QueryBuilderPath
    {
        private readonly QueryItem _startQueryItem;
        private readonly QueryItem _currentQueryItem;
        /// <summary>
        /// Reference ids in the order they were taken from the start item; GetPossiblePaths copies
        /// this list for each extension, so sibling paths never share it.
        /// </summary>
        private readonly List<string> _queryReferencePath;
        private readonly bool _isSuccessors;

        private QueryBuilderPath(QueryItem startQueryItem, QueryItem currentQueryItem, List<string> queryReferencePath, bool isSuccessors)
        {
            _startQueryItem = startQueryItem;
            _currentQueryItem = currentQueryItem;
            _queryReferencePath = queryReferencePath;
            _isSuccessors = isSuccessors;
        }

        private IEnumerable<QueryBuilderPath> GetPossiblePaths()
        {
            IList<QueryReference> queryReferences = _isSuccessors ? _currentQueryItem.OutgoingReferences : _currentQueryItem.IncomingReferences;
            foreach (var queryReference in queryReferences)
            {
                var childQueryItem = _isSuccessors ? queryReference.ChildQueryItem : queryReference.ParentQueryItem;
                var queryReferencePath = _queryReferencePath.ToList();
                queryReferencePath.Add(queryReference.RefId);
                yield return new QueryBuilderPath(_startQueryItem, childQueryItem, queryReferencePath, _isSuccessors);
            }
        }

        /// <summary>
        /// Checks whether the newest id already appears earlier in the path; for [a, b, a] the
        /// search covers only the first two entries and finds a at index 0. It must run on a
        /// non-empty path, because Last throws on an empty list.
        /// </summary>
        private bool IsLastQueryReferenceCreatesLoop()
        {
            var lastQueryReferenceId = _queryReferencePath.Last();
            return _queryReferencePath.IndexOf(lastQueryReferenceId, 0, _queryReferencePath.Count - 1) > -1;
        }

        internal void Accept(Action<QueryReference> visitHandler)
        {
            AcceptImplementation(_startQueryItem, 0, visitHandler);
        }

        private void AcceptImplementation(QueryItem currentQueryItem, int queryReferencePathIndex, Action<QueryReference> visitHandler)
        {
            if (queryReferencePathIndex >= _queryReferencePath.Count)
            {
                return;
            }

            var qrRefId = _queryReferencePath[queryReferencePathIndex];
            // Resolves each step by id on the current item; Single throws if no reference, or more
            // than one, carries that id.
            var qr = (_isSuccessors ? currentQueryItem.OutgoingReferences : currentQueryItem.IncomingReferences).Single(reference => reference.RefId == qrRefId);
            visitHandler.Invoke(qr);

            var childQueryItem = _isSuccessors ? qr.ChildQueryItem : qr.ParentQueryItem;
            AcceptImplementation(childQueryItem, ++queryReferencePathIndex, visitHandler);
        }

        internal static List<QueryBuilderPath> FindPathsToMappedQueryItems(QueryItem startQueryItem, bool isSuccessors, Func<QueryItem, bool> isMappedFunc)
        {
            var nonMappedPaths = new List<QueryBuilderPath>();
            var mappedPaths = new List<QueryBuilderPath>();
            // The seed path is empty and sits on the start item, so the start item itself is never
            // tested by isMappedFunc.
            nonMappedPaths.Add(new QueryBuilderPath(startQueryItem, startQueryItem, new List<string>(), isSuccessors));

            // Runs breadth-first until no open path can be extended; dropping paths that repeat a
            // reference id keeps paths from cycling through the same reference.
            while (nonMappedPaths.Any())
            {
                // It's necessary to convert to array because nonMappedPaths is modified in the cycle.
                var possiblePaths = nonMappedPaths.SelectMany(p => p.GetPossiblePaths()).ToArray();

                nonMappedPaths.Clear();
                foreach (var possiblePath in possiblePaths)
                {
                    // Check on circular reference.
                    if (possiblePath.IsLastQueryReferenceCreatesLoop())
                    {
                        continue;
                    }

                    // An accepted item ends its path, so the search never continues past it.
                    if (isMappedFunc(possiblePath._currentQueryItem))
                    {
                        mappedPaths.Add(possiblePath);
                    }
                    else
                    {
                        nonMappedPaths.Add(possiblePath);
                    }
                }
            }

            return mappedPaths;
        }
    }
}
