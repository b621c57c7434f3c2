/*
 * Builds a query definition that finds the keys on the parent side of a join, working in one of
 * two modes. Without parent keys it reuses the child query, keeps its incoming references and
 * selects only its ids. With parent keys it restricts the parent query to those ids and adds one
 * reference to a reduced copy of the child query. In both modes the result runs one level above
 * the incoming execution path and has no fetch or offset limits.
 */
using System.Collections.Generic;
using System.Linq;

namespace Aras.QueryBuilder
{
    internal class ParentKeysProvider
    {
        private readonly IEnumerable<string> _parentKeys;
        private readonly IEnumerable<string> _incomingExecutionPathSegments;
        private readonly JoinPredicate _incomingJoinPredicate;


        internal ParentKeysProvider(IEnumerable<string> parentKeys, JoinPredicate incomingJoinPredicate, IEnumerable<string> incomingExecutionPathSegments)
        {
            _parentKeys = parentKeys;
            _incomingExecutionPathSegments = incomingExecutionPathSegments;
            _incomingJoinPredicate = incomingJoinPredicate;
        }

        internal QueryDefinition GetParentKeysQueryDefinition()
        {
            // A null key list chooses the child-query mode; an empty list still chooses the parent
            // mode, giving an IN condition with no values.
            bool useParentQuery = _parentKeys == null;

            // The last segment is dropped so the query runs at the parent level: ["root","child"]
            // becomes ["root"]. An empty path gives Take(-1), which yields no segments.
            var queryDefinition = new QueryDefinition
            {
                ExecutionPath = _incomingExecutionPathSegments.Take(_incomingExecutionPathSegments.Count() - 1),
                QueryItem = (useParentQuery ? _incomingJoinPredicate.ChildQuery : _incomingJoinPredicate.ParentQuery).Clone()
            };

            // Clearing the select list on the clone leaves the original query items unchanged; the
            // same holds for the later clears.
            queryDefinition.QueryItem.SelectProperties.Clear();
            if (useParentQuery)
            {
                queryDefinition.QueryItem.Condition = null;
                queryDefinition.QueryItem.SelectProperties.Add(new QueryItemProperty {Name = "id", QueryItem = queryDefinition.QueryItem});
            }
            else
            {
                var property = new Property(queryDefinition.QueryItem.AvailableProperties["id"]);
                queryDefinition.QueryItem.Condition = new InExpression(property, new List<string>(_parentKeys));
                // Incoming references are removed only in this mode; the child-query mode keeps
                // them.
                queryDefinition.QueryItem.IncomingReferences.Clear();
            }

            queryDefinition.QueryItem.FetchOffsetConfiguration = new List<FetchOffsetConfiguration>();
            queryDefinition.QueryItem.OutgoingReferences.Clear();

            if (!useParentQuery)
            {
                // The new reference uses the predicate's name and condition, so the parent ids are
                // joined to the child in the same way as the original join.
                queryDefinition.QueryItem.OutgoingReferences.Add(new QueryReference
                {
                    RefId = _incomingJoinPredicate.ReferenceName,
                    Condition = _incomingJoinPredicate.Condition,
                    ParentQueryItem = queryDefinition.QueryItem,
                    ChildQueryItem = _incomingJoinPredicate.ChildQuery.Clone()
                });

                // The child copy keeps only its id and no condition, outgoing references or fetch
                // limits, so it serves only as the join target.
                var childItem = queryDefinition.QueryItem.OutgoingReferences[0].ChildQueryItem;
                childItem.OutgoingReferences.Clear();
                childItem.FetchOffsetConfiguration = new List<FetchOffsetConfiguration>();

                childItem.SelectProperties.Clear();
                childItem.SelectProperties.Add(new QueryItemProperty {Name = "id", QueryItem = childItem});
                childItem.Condition = null;
            }

            return queryDefinition;
        }
    }
}
