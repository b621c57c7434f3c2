/*
 * QueryBuilderQualifier answers lookups over the query items of the active relationship families,
 * and builds trimmed query definitions that start from given item ids. The lookups for derived
 * relationship ids, mapped query item ids and departures first call PopulateDictionariesIfNeed,
 * which fills two mirrored dictionaries and a departure set on first use. Each family element's
 * relationship id is mapped to the query item reached through the parent query reference of its
 * first family element query item. The departure, successor and predecessor builders clone a query
 * item, strip it down to an "id" selection and add an IN condition on the start ids. The successor
 * and predecessor builders also replay paths found by QueryBuilderPath, using the lookups to
 * decide where each path stops.
 */
namespace Aras.DerivedRelationships
{
    #region Usings

    using Aras.DerivedRelationships.DataModel;
    using Aras.QueryBuilder;

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    using QueryItem = Aras.QueryBuilder.QueryItem;

    #endregion

    /// <summary>
    /// Encapsulates overall Query Item operations. 
    /// </summary>
    internal class QueryBuilderQualifier
    {
        #region Fields

        /// <summary>
        /// The family set is evaluated on the first read of Value, and every method reads it, so
        /// the first call of any method forces it.
        /// </summary>
        private readonly Lazy<IEnumerable<RelationshipFamily>> _activeRelationshipFamilies;
        /// <summary>
        /// This map and the next are filled together as mirror images. Dictionary.Add throws
        /// ArgumentException on a duplicate key, so population fails if two family elements resolve
        /// to the same query item or share a relationship id.
        /// </summary>
        private readonly Dictionary<string, string> _derivedRelationshipIdByQueryItemId;
        private readonly Dictionary<string, string> _queryItemIdByDerivedRelationshipId;
        /// <summary>
        /// Holds ids, not ref ids, of the root query item of each active family's query definition.
        /// </summary>
        private readonly HashSet<string> _departureQueryItemIds;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new instance of <c>QueryBuilderQualifier</c>
        /// </summary>
        /// <param name="activeRelationshipFamilies">
        /// The lazy instance of the active <see cref="RelationshipFamily"/>'s set.
        /// </param>
        internal QueryBuilderQualifier(Lazy<IEnumerable<RelationshipFamily>> activeRelationshipFamilies)
        {
            _activeRelationshipFamilies = activeRelationshipFamilies;
            _derivedRelationshipIdByQueryItemId = new Dictionary<string, string>();
            _queryItemIdByDerivedRelationshipId = new Dictionary<string, string>();
            _departureQueryItemIds = new HashSet<string>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets query item id that corresponds to parent query item from mapped family element.
        /// </summary>
        internal string GetQueryItemId(string drRelationshipId)
        {
            // Population runs lazily here, so the lookup below sees filled maps.
            PopulateDictionariesIfNeed();

            // An unknown relationship id yields null instead of throwing.
            if (!_queryItemIdByDerivedRelationshipId.ContainsKey(drRelationshipId))
            {
                return null;
            }

            return _queryItemIdByDerivedRelationshipId[drRelationshipId];
        }

        /// <summary>
        /// Maps each query item ref id to its id across all families. The map is rebuilt on every
        /// call, and ToDictionary throws ArgumentException if two families share a ref id.
        /// </summary>
        internal Dictionary<string, string> GetQueryItemIdByQueryItemRefId()
        {
            return _activeRelationshipFamilies.Value
                .SelectMany(rf => rf.QueryItems)
                .ToDictionary(qi => qi.RefId, qi => qi.Id);
        }

        /// <summary>
        /// Populates the dictionaries. 
        /// </summary>
        private void PopulateDictionariesIfNeed()
        {
            // With no active families nothing is populated, and because the maps stay empty, this
            // check runs again on every later call. A non-empty derived map means population
            // already happened.
            var emptyNeedsToUpdate = !_activeRelationshipFamilies.Value.Any();
            var notEmptyNoUpdate = _derivedRelationshipIdByQueryItemId.Any();

            if (emptyNeedsToUpdate || notEmptyNoUpdate)
            {
                return;
            }

            var queryItemIdByQueryItemRefId = GetQueryItemIdByQueryItemRefId();

            foreach (var activeRelationshipFamily in _activeRelationshipFamilies.Value)
            {
                // A family's departure is the root query item of its definition. The indexer below
                // throws KeyNotFoundException if that root's ref id is missing from the families'
                // query items.
                var departureQueryItemRefId = activeRelationshipFamily.QueryDefinition.QueryItem.RefId;
                _departureQueryItemIds.Add(queryItemIdByQueryItemRefId[departureQueryItemRefId]);

                foreach (var familyElement in activeRelationshipFamily.FamilyElements)
                {
                    // Every family element needs at least one query item, and only the first one's
                    // parent query reference ref id is used.
                    if (!familyElement.FamilyElementQueryItems.Any())
                    {
                        throw new InvalidOperationException("Unexpected empty query items set for family element with id=" + familyElement.Id);
                    }

                    var parentQueryReferenceRefId = familyElement.FamilyElementQueryItems.First().ParentQueryReferenceRefId;

                    var queryItemId = (string)null;
                    // Every active family is searched, not just the current one, and the first
                    // family whose graph holds a reference with that ref id wins. Example: the
                    // parent ref "R2" is the reference from item A to item B in family 1, so
                    // queryItemId becomes B's id taken from family 1's QueryItems.
                    foreach (var relationshipFamily in _activeRelationshipFamilies.Value)
                    {
                        var queryItemRefId = (string)null;
                        // Each family gets a fresh visited set, because ref ids seen in one
                        // family's graph must not block the search in another.
                        FindQueryItemRefIdRecursively(relationshipFamily.QueryDefinition.QueryItem, parentQueryReferenceRefId, ref queryItemRefId, new HashSet<string>());
                        if (!string.IsNullOrEmpty(queryItemRefId))
                        {
                            // First throws if this family's QueryItems lacks the child ref id
                            // found in its graph.
                            queryItemId = relationshipFamily.QueryItems.First(item => item.RefId == queryItemRefId).Id;

                            break;
                        }
                    }

                    if (string.IsNullOrEmpty(queryItemId))
                    {
                        throw new InvalidOperationException("Cannot find query item id for parent query reference ref id: " + parentQueryReferenceRefId);
                    }

                    _derivedRelationshipIdByQueryItemId.Add(queryItemId, familyElement.Relationship.Id);
                    _queryItemIdByDerivedRelationshipId.Add(familyElement.Relationship.Id, queryItemId);
                }
            }
        }

        /// <summary>
        /// Walks depth-first along outgoing references and returns, through the ref parameter, the
        /// ref id of the child of the reference whose ref id matches. Once that value is set, every
        /// level of the recursion stops its loop.
        /// </summary>
        private void FindQueryItemRefIdRecursively(
            QueryItem queryItem,
            string parentQueryReferenceRefId,
            ref string queryItemRefId,
            HashSet<string> processedQueryItemsRefIds)
        {
            // Items are identified by RefId, so an item reached along two paths or through a cycle
            // is explored only the first time.
            if (processedQueryItemsRefIds.Contains(queryItem.RefId))
            {
                return;
            }

            processedQueryItemsRefIds.Add(queryItem.RefId);

            foreach (var qr in queryItem.OutgoingReferences)
            {
                if (parentQueryReferenceRefId == qr.RefId)
                {
                    queryItemRefId = qr.ChildQueryItem.RefId;
                }

                // This also catches a value set by the recursive call of the previous iteration,
                // so the remaining siblings are skipped.
                if (!string.IsNullOrEmpty(queryItemRefId))
                {
                    break;
                }

                FindQueryItemRefIdRecursively(qr.ChildQueryItem, parentQueryReferenceRefId, ref queryItemRefId, processedQueryItemsRefIds);
            }
        }

        /// <summary>
        /// Gets the DR Relationship id for relationship query item.
        /// This Relationship has a relationship id property equal to passed in relationship zid property.
        /// </summary>
        /// <param name="queryItemId">The zid of the relationship query item.</param>
        /// <returns>The id of the DR Relationship Element if it was found.</returns>
        internal string GetDerivedRelationshipId(string queryItemId)
        {
            // Triggers the same lazy population and returns null when the query item has no mapped
            // relationship.
            PopulateDictionariesIfNeed();

            if (!_derivedRelationshipIdByQueryItemId.ContainsKey(queryItemId))
            {
                return null;
            }

            return _derivedRelationshipIdByQueryItemId[queryItemId];
        }

        /// <summary>
        /// Determines whether query item is a departure. 
        /// </summary>
        /// <param name="queryItemId">The query item id.</param>
        /// <returns>True if query item is a departure.</returns>
        internal bool IsDeparture(string queryItemId)
        {
            // With no active families the set stays empty, so this returns false.
            PopulateDictionariesIfNeed();

            return _departureQueryItemIds.Contains(queryItemId);
        }

        /// <summary>
        /// Gets item type id by query item id.
        /// </summary>
        /// <param name="queryItemId">The query item id.</param>
        /// <returns>The item type id.</returns>
        internal string GetItemTypeId(string queryItemId)
        {
            // Does not populate the dictionaries. Families are scanned in order, the first
            // matching query item wins, and null is returned when none matches.
            foreach (var rf in _activeRelationshipFamilies.Value)
            {
                var matchedQI = rf.QueryItems.FirstOrDefault(item => item.Id == queryItemId);
                if (matchedQI != null)
                {
                    return matchedQI.ItemTypeId;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets query items id by item type id.
        /// </summary>
        /// <param name="itemTypeId">The item type id.</param>
        /// <returns>The enumeration of query item ids.</returns>
        internal IEnumerable<string> GetQueryItemIds(string itemTypeId)
        {
            // Ids are gathered from all families and Distinct drops repeats. The result is empty
            // when no item has that item type.
            var qryItemIds = new List<string>();
            foreach (var rf in _activeRelationshipFamilies.Value)
            {
                qryItemIds.AddRange(rf.QueryItems.Where(item => item.ItemTypeId == itemTypeId).Select(item => item.Id));
            }

            return qryItemIds.Distinct();
        }

        /// <summary>
        /// Finds query item recursively by query item ref id.
        /// </summary>
        private void FindQueryItemByQueryItemRefIdRecursively(
            QueryItem currentQueryItem,
            string queryItemRefIdToFind,
            ref QueryItem foundQueryItem,
            HashSet<string> processedQueryItemsRefIds)
        {
            // Same guarded depth-first walk as FindQueryItemRefIdRecursively, but it matches query
            // item ref ids, checking the current item and then each direct child before
            // descending.
            if (processedQueryItemsRefIds.Contains(currentQueryItem.RefId))
            {
                return;
            }

            processedQueryItemsRefIds.Add(currentQueryItem.RefId);

            if (currentQueryItem.RefId == queryItemRefIdToFind)
            {
                foundQueryItem = currentQueryItem;

                return;
            }

            foreach (var qr in currentQueryItem.OutgoingReferences)
            {
                // A direct child is checked before recursing, so a match one level down is found
                // without another call.
                if (queryItemRefIdToFind == qr.ChildQueryItem.RefId)
                {
                    foundQueryItem = qr.ChildQueryItem;
                }

                if (foundQueryItem != null)
                {
                    break;
                }

                FindQueryItemByQueryItemRefIdRecursively(qr.ChildQueryItem, queryItemRefIdToFind, ref foundQueryItem, processedQueryItemsRefIds);
            }
        }

        /// <summary>
        /// Builds a one-item query at a family's root item. The given id must belong to an active
        /// family and be that family's root, or ArgumentException is thrown. Only the first family
        /// containing the id is checked.
        /// </summary>
        internal QueryDefinition GetDepartureQueryDefinition(IEnumerable<string> startItemIds, string departureQueryItemId)
        {
            foreach (var relationshipFamily in _activeRelationshipFamilies.Value)
            {
                if (relationshipFamily.QueryItems.Any(item => item.Id == departureQueryItemId))
                {
                    var departureQueryItemRefId = relationshipFamily.QueryItems.First(item => item.Id == departureQueryItemId).RefId;
                    var familyQueryItem = relationshipFamily.QueryDefinition.QueryItem;

                    if (departureQueryItemRefId != familyQueryItem.RefId)
                    {
                        throw new ArgumentException(string.Format(
                            CultureInfo.InvariantCulture,
                            "Existing Query Item Ref Ids do not match: '{0}' vs '{1}'.",
                            familyQueryItem.RefId,
                            departureQueryItemRefId));
                    }

                    // Clearing the clone's references and select properties leaves a single item
                    // that selects only "id", while its condition is kept for the step below.
                    var clonedQueryItem = familyQueryItem.Clone();
                    clonedQueryItem.OutgoingReferences.Clear();
                    clonedQueryItem.IncomingReferences.Clear();
                    clonedQueryItem.SelectProperties.Clear();

                    clonedQueryItem.SelectProperties.Add(new QueryItemProperty { Name = "id", QueryItem = clonedQueryItem });

                    // The start ids are copied into a list. The item type must expose an "id"
                    // entry in AvailableProperties for the indexer to succeed.
                    var matchClause = new InExpression(new Property(clonedQueryItem.AvailableProperties["id"]), startItemIds.ToList());

                    // An existing condition is ANDed after the match clause, for example
                    // state='Released' becomes AND(id IN (a, b), state='Released'). Without one,
                    // the IN clause stands alone.
                    clonedQueryItem.Condition = clonedQueryItem.Condition != null
                        ? new AndExpression { matchClause, clonedQueryItem.Condition }
                        : (Expression)matchClause;

                    return new QueryDefinition { ExecutionPath = new List<string>(), QueryItem = clonedQueryItem };
                }
            }

            // Reached only when no active family contains the given id.
            throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Departure Query Item Id: '{0}' is ivalid.", departureQueryItemId));
        }

        /// <summary>
        /// Gets query definition for successors of specific query item.
        /// </summary>
        /// <returns>The query definition.</returns>
        internal QueryDefinition GetSuccessorsQueryDefinition(IEnumerable<string> startItemIds, string queryItemId)
        {
            return GetSuccessorsOrPredecessorsQueryDefinition(startItemIds, queryItemId, true);
        }

        /// <summary>
        /// Gets query definition for predecessors of specific query item.
        /// </summary>
        /// <param name="startItemIds">The source ids to start query with.</param>
        /// <param name="queryItemId">The target query item id.</param>
        /// <returns>The query definition.</returns>
        internal QueryDefinition GetPredecessorsQueryDefinition(IEnumerable<string> startItemIds, string queryItemId)
        {
            return GetSuccessorsOrPredecessorsQueryDefinition(startItemIds, queryItemId, false);
        }

        private QueryDefinition GetSuccessorsOrPredecessorsQueryDefinition(IEnumerable<string> startItemIds, string queryItemId, bool isSuccessors)
        {
            // SingleOrDefault throws InvalidOperationException if the id appears in more than one
            // family, and a null result means no family has it.
            var relationshipFamily = _activeRelationshipFamilies.Value.Where(rf => rf.QueryItems.Any(item => item.Id == queryItemId)).SingleOrDefault();

            if (relationshipFamily == null)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Query Item with id: '{0}' is not found in the Active DR Families.", queryItemId));
            }

            var refId = relationshipFamily.QueryItems.First(item => item.Id == queryItemId).RefId;
            var existingQueryItem = (QueryItem)null;

            // The graph node for the ref id is needed because Populate walks its references, not
            // the flat QueryItems entries.
            FindQueryItemByQueryItemRefIdRecursively(relationshipFamily.QueryDefinition.QueryItem, refId, ref existingQueryItem, new HashSet<string>());

            if (existingQueryItem == null)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Query Item wasn't found, check if QueryDefinition with id: '{0}' is corrupted.", relationshipFamily.QueryDefinition.Id));
            }

            var currentQueryItem = existingQueryItem.Clone();
            currentQueryItem.OutgoingReferences.Clear();
            currentQueryItem.IncomingReferences.Clear();
            currentQueryItem.SelectProperties.Clear();

            currentQueryItem.SelectProperties.Add(new QueryItemProperty { Name = "id", QueryItem = currentQueryItem });

            // Populate returns false when no path reaches a stopping item, and the caller then
            // returns null instead of a definition.
            if (!Populate(currentQueryItem, existingQueryItem, isSuccessors))
            {
                return null;
            }

            // As in GetDepartureQueryDefinition, the root is limited to the start ids, and any
            // existing condition is ANDed after the IN clause.
            var keyProperty = new Property(currentQueryItem.AvailableProperties["id"]);
            var matchClause = new InExpression(keyProperty, startItemIds.ToList());
            currentQueryItem.Condition = currentQueryItem.Condition != null
                ? new AndExpression { matchClause, currentQueryItem.Condition }
                : (Expression)matchClause;

            return new QueryDefinition { ExecutionPath = new List<string>(), QueryItem = currentQueryItem };
        }

        /// <summary>
        /// Finds paths from existingQueryItem in the chosen direction to stopping items, then
        /// replays each path, cloning every visited item and linking the clones under newQueryItem.
        /// Returns false only when no path exists.
        /// </summary>
        private bool Populate(QueryItem newQueryItem, QueryItem existingQueryItem, bool isSuccessors)
        {
            var queryItemIdByQueryItemRefId = GetQueryItemIdByQueryItemRefId();
            var qbPaths = QueryBuilderPath.FindPathsToMappedQueryItems(
                existingQueryItem, 
                isSuccessors, 
                qi =>
                    {
                        // The indexer throws KeyNotFoundException if a visited item's ref id is
                        // not among the families' query items. GetDerivedRelationshipId also
                        // triggers population.
                        var queryItemId = queryItemIdByQueryItemRefId[qi.RefId];
                        if (GetDerivedRelationshipId(queryItemId) != null)
                        {
                            return true;
                        }

                        // Successor paths stop only at mapped items, while predecessor paths also
                        // stop at departures.
                        if (isSuccessors)
                        {
                            return false;
                        }

                        return IsDeparture(queryItemId);
                    });

            if (!qbPaths.Any())
            {
                return false;
            }

            foreach (var qbPath in qbPaths)
            {
                // A fresh map per path, seeded with the root, so an item shared by two paths is
                // cloned once for each path.
                var newQueryItemByQueryItemRefId = new Dictionary<string, QueryItem>();
                newQueryItemByQueryItemRefId.Add(existingQueryItem.RefId, newQueryItem);
                qbPath.Accept(
                    delegate(QueryReference existingQueryReference)
                    {
                        // For successors the walk runs parent to child, so the parent's clone is
                        // already mapped. For predecessors it runs backwards, so the reference's
                        // child is the mapped side. Accept must visit a reference only after that
                        // side is mapped, or the lookup throws KeyNotFoundException.
                        var newParentQueryItem = isSuccessors
                            ? newQueryItemByQueryItemRefId[existingQueryReference.ParentQueryItem.RefId]
                            : newQueryItemByQueryItemRefId[existingQueryReference.ChildQueryItem.RefId];

                        var existingChildQueryItem = isSuccessors
                            ? existingQueryReference.ChildQueryItem : existingQueryReference.ParentQueryItem;

                        var newChildQueryItem = existingChildQueryItem.Clone();
                        // The indexer overwrites, so a revisited item within one path is replaced
                        // by its newest clone.
                        newQueryItemByQueryItemRefId[existingChildQueryItem.RefId] = newChildQueryItem;
                        newChildQueryItem.OutgoingReferences.Clear();
                        newChildQueryItem.IncomingReferences.Clear();

                        // The new reference keeps the original RefId and Condition. For
                        // predecessors it hangs the clone of the original parent under the clone
                        // of the original child, so the cloned tree reverses direction.
                        var newQueryReference = new QueryReference
                        {
                            ChildQueryItem = newChildQueryItem,
                            Condition = existingQueryReference.Condition,
                            ParentQueryItem = newParentQueryItem,
                            RefId = existingQueryReference.RefId
                        };

                        newChildQueryItem.IncomingReferences.Add(newQueryReference);

                        // Each cloned item selects only "id", matching the root's selection.
                        newChildQueryItem.SelectProperties.Clear();
                        newChildQueryItem.SelectProperties.Add(new QueryItemProperty { Name = "id", QueryItem = newChildQueryItem });

                        newParentQueryItem.OutgoingReferences.Add(newQueryReference);
                    });
            }

            return true;
        }

        #endregion
    }
}
