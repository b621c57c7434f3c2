/*
 * Answers metadata questions about the relationship families held in the injected cache. It
 * reports which item types appear in Active or Persisting families, and whether every property
 * that query conditions test on an item type is one of a fixed set of system properties. The item
 * type sets are built once, on first use, through Lazy fields. The immutability answer is memoized
 * per item type id. Condition properties are gathered by running a QueryBuilderConditionVisitor
 * over the departure, predecessor and successor query definitions that the qualifier supplies for
 * each query item of the type.
 */
using Aras.DerivedRelationships.BusinessLogic;
using Aras.DerivedRelationships.Cache;
using Aras.DerivedRelationships.DataModel;
using Aras.QueryBuilder;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.DerivedRelationships
{
    class MetadataHelper
    {
        /// <summary>
        /// Memo keyed by item type id for the helper's lifetime. The qualifier passed on the first
        /// call for an id decides the stored answer, and later calls reuse it whatever qualifier
        /// they pass.
        /// </summary>
        private Dictionary<string, bool> _isAllConditionedPropertiesImmutableByItemTypeId;
        private readonly ICacheRelationshipFamily _relationshipFamilyCache;
        internal readonly Lazy<HashSet<string>> ItemTypeIdsUnderActiveFamilies;
        internal readonly Lazy<HashSet<string>> ItemTypeIdsUnderPersistingFamilies;

        internal MetadataHelper(ICacheRelationshipFamily relationshipFamilyCache)
        {
            _isAllConditionedPropertiesImmutableByItemTypeId = new Dictionary<string, bool>();
            _relationshipFamilyCache = relationshipFamilyCache;
            // Evaluated on the first access of Value and fixed from then on, so cache changes made
            // after that are not seen through this set.
            ItemTypeIdsUnderActiveFamilies = new Lazy<HashSet<string>>(() => new HashSet<string>(GetActiveRelationshipFamilies().Value
                .SelectMany(x => x.QueryItems)
                .Select(qi => qi.ItemTypeId).Distinct()));
            ItemTypeIdsUnderPersistingFamilies = new Lazy<HashSet<string>>(() => new HashSet<string>(_relationshipFamilyCache.GetRelationshipFamilies()
                .Where(f => f.State.Name == RelationshipFamilyLifeCycleState.Persisting)
                .SelectMany(x => x.QueryItems)
                .Select(qi => qi.ItemTypeId).Distinct()));
        }

        /// <summary>
        /// Returns a new, unevaluated Lazy on each call, so every caller gets its own deferred
        /// filter that keeps only the families in the Active state.
        /// </summary>
        internal Lazy<IEnumerable<RelationshipFamily>> GetActiveRelationshipFamilies()
        {
            return new Lazy<IEnumerable<RelationshipFamily>>(() => _relationshipFamilyCache.GetRelationshipFamilies()
                .Where(f => f.State.Name == RelationshipFamilyLifeCycleState.Active));
        }

        internal bool IsAllConditionedPropertiesImmutable(string itemTypeId, QueryBuilderQualifier qbQualifier)
        {
            if (!_isAllConditionedPropertiesImmutableByItemTypeId.ContainsKey(itemTypeId))
            {
                var conditionedPropertyNames = GetConditionedPropertyNames(itemTypeId, qbQualifier);
                // Only these property names count as immutable. For example, conditions on id and
                // source_id give true, and one on name gives false. An item type with no
                // conditioned properties also gives true, because Except of an empty set is empty.
                var immutableProperties = new[] { "id", "config_id", "created_on", "created_by_id", "source_id" };
                var isAllConditionedPropertiesImmutable = !conditionedPropertyNames.Except(immutableProperties).Any();
                _isAllConditionedPropertiesImmutableByItemTypeId[itemTypeId] = isAllConditionedPropertiesImmutable;
            }

            return _isAllConditionedPropertiesImmutableByItemTypeId[itemTypeId];
        }

        private static string[] GetConditionedPropertyNames(string itemTypeId, QueryBuilderQualifier qbQualifier)
        {
            // A select list the qualifier requires; only the conditions of the returned
            // definitions are read, never the selected properties.
            var selectPropertyNames = new[] { "fake_id" };
            var queryItemIds = qbQualifier.GetQueryItemIds(itemTypeId);

            var conditionVisitor = new QueryBuilderConditionVisitor();

            foreach (var queryItemId in queryItemIds)
            {
                QueryDefinition queryDefinition;
                // Departure definitions are visited without a null check, while predecessor and
                // successor definitions are skipped when null.
                if (qbQualifier.IsDeparture(queryItemId))
                {
                    queryDefinition = qbQualifier.GetDepartureQueryDefinition(selectPropertyNames, queryItemId);
                    VisitConditions(queryDefinition, conditionVisitor);
                }
                else
                {
                    queryDefinition = qbQualifier.GetPredecessorsQueryDefinition(selectPropertyNames, queryItemId);
                    if (queryDefinition != null)
                    {
                        VisitConditions(queryDefinition, conditionVisitor);
                    }
                }

                queryDefinition = qbQualifier.GetSuccessorsQueryDefinition(selectPropertyNames, queryItemId);
                if (queryDefinition != null)
                {
                    VisitConditions(queryDefinition, conditionVisitor);
                }
            }

            // The visitor records properties for every item type that the conditions touch, so
            // only the entry for the requested id is returned. That entry may contain duplicates,
            // which do not change the Except test.
            if (!conditionVisitor.VisitedPropertyNamesByItemTypeId.ContainsKey(itemTypeId))
            {
                return new string[0];
            }

            return conditionVisitor.VisitedPropertyNamesByItemTypeId[itemTypeId].ToArray();
        }

        private static void VisitConditions(QueryDefinition qd, QueryBuilderConditionVisitor conditionVisitor)
        {
            if (qd.QueryItem.Condition != null)
            {
                qd.QueryItem.Condition.Accept(conditionVisitor);
            }
            // Conditions on incoming and outgoing references are visited too, so a property tested
            // on a joined item is recorded under that item's type id.
            if (qd.QueryItem.IncomingReferences != null)
            {
                foreach (var item in qd.QueryItem.IncomingReferences)
                {
                    item.Condition.Accept(conditionVisitor);
                }
            }
            if (qd.QueryItem.OutgoingReferences != null)
            {
                foreach (var item in qd.QueryItem.OutgoingReferences)
                {
                    item.Condition.Accept(conditionVisitor);
                }
            }
        }
    }
}
