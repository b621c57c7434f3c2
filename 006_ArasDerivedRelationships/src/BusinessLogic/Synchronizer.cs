/*
 * Collects the ids of changed items per relationship family and per query item. For items added
 * under a family's root item type, it writes the derived relationship rows linking each new
 * departure to its destinations. PopulateChangedItemsInfo fills two dictionaries, keyed by family
 * id and by query item id, and IsNeedToProcessAddingDepartures reports whether departure adds are
 * pending. AddUnidrRelationshipsForAddOfDeparture runs each family's query, restricted to the
 * added ids, through a DeparturesFormatter, bulk copies the unique rows and then clears the
 * pending adds. PopulateChangedItemsInfo must be called first, or there is nothing to write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.DerivedRelationships.DataModel;
using Aras.QueryBuilder;
using QueryItem = Aras.DerivedRelationships.DataModel.QueryItem;

namespace Aras.DerivedRelationships.BusinessLogic
{
    internal class Synchronizer
    {
        /// <summary>
        /// Changed item ids per query item id, accumulated across calls with duplicates kept.
        /// </summary>
        private readonly Dictionary<string, ChangedItemsInfo> changedItemsInfoByQueryItemId = new Dictionary<string, ChangedItemsInfo>();
        /// <summary>
        /// Item ids added under a family's root item type, keyed by family id. Emptied at the end
        /// of AddUnidrRelationshipsForAddOfDeparture.
        /// </summary>
        private readonly Dictionary<string, DeparturesInfo> addedDeparturesInfoByRelationshipFamilyId = new Dictionary<string, DeparturesInfo>();

        internal bool IsNeedToProcessAddingDepartures => addedDeparturesInfoByRelationshipFamilyId.Count != 0;

        /// <summary>
        /// Each call appends changedItemsIds to any existing entry, so repeated calls for the same
        /// family or query item extend the same list.
        /// </summary>
        internal void PopulateChangedItemsInfo(IEnumerable<RelationshipFamily> relationshipFamilyList, string changedItemsItemTypeId, string[] changedItemsIds,
            Aras.Server.Core.ChangeTracker.Actions action)
        {
            foreach (RelationshipFamily relationshipFamily in relationshipFamilyList)
            {
                // Only Add actions on the root query item's item type count as new departures. A
                // family without a root query item does not match a non-null item type id.
                if (relationshipFamily.QueryDefinition.QueryItem?.ItemTypeId == changedItemsItemTypeId && action == Aras.Server.Core.ChangeTracker.Actions.Add)
                {
                    DeparturesInfo departuresInfo;
                    if (!addedDeparturesInfoByRelationshipFamilyId.TryGetValue(relationshipFamily.Id, out departuresInfo))
                    {
                        departuresInfo = new DeparturesInfo(changedItemsItemTypeId, relationshipFamily);
                        addedDeparturesInfoByRelationshipFamilyId[relationshipFamily.Id] = departuresInfo;
                    }
                    departuresInfo.ItemIds.AddRange(changedItemsIds);
                }

                // Every query item of the family with the changed item type is recorded, whatever
                // the action.
                foreach (QueryItem queryItem in relationshipFamily.QueryItems.Where(queryItem => changedItemsItemTypeId == queryItem.ItemTypeId))
                {
                    ChangedItemsInfo changedItemsInfo;
                    if (!changedItemsInfoByQueryItemId.TryGetValue(queryItem.Id, out changedItemsInfo))
                    {
                        changedItemsInfo = new ChangedItemsInfo(queryItem);
                        changedItemsInfoByQueryItemId[queryItem.Id] = changedItemsInfo;
                    }
                    changedItemsInfo.ItemIds.AddRange(changedItemsIds);
                }
            }
        }

        /// <summary>
        /// Wraps the single family so the qualifier only sees this family's query items.
        /// </summary>
        private static Lazy<IEnumerable<RelationshipFamily>> GetLazyRelationshipFamilies(RelationshipFamily relationshipFamily)
        {
            return new Lazy<IEnumerable<RelationshipFamily>>(() => new[] { relationshipFamily });
        }

        internal void AddUnidrRelationshipsForAddOfDeparture(QueryBuilderExecuteMethod qbExecuteMethod, Helpers.SqlBulkCopyHelper bulkCopyUnidrRelationship)
        {
            foreach (KeyValuePair<string, DeparturesInfo> keyValuePair in addedDeparturesInfoByRelationshipFamilyId)
            {
                DeparturesInfo departuresInfo = keyValuePair.Value;
                Dictionary<FamilyElement, List<string>> familyElementQueryItemRefIdsByFamilyElement = new Dictionary<FamilyElement, List<string>>();
                foreach (FamilyElement familyElement in departuresInfo.RelationshipFamily.FamilyElements)
                {
                    List<string> parentQueryReferenceRefIds = new List<string>();
                    familyElementQueryItemRefIdsByFamilyElement[familyElement] = parentQueryReferenceRefIds;
                    foreach (FamilyElementQueryItem familyElementQueryItem in familyElement.FamilyElementQueryItems)
                    {
                        parentQueryReferenceRefIds.Add(familyElementQueryItem.ParentQueryReferenceRefId);
                    }
                }
                // Families with no family elements, or whose elements list no parent query
                // reference ref ids, are skipped without running a query.
                if (familyElementQueryItemRefIdsByFamilyElement.Count == 0 || familyElementQueryItemRefIdsByFamilyElement.Values.All(value => value.Count == 0))
                    continue;

                DeparturesFormatter formatter = new DeparturesFormatter(new QueryBuilderQualifier(GetLazyRelationshipFamilies(departuresInfo.RelationshipFamily)));
                QueryDefinition queryDefinition_ = departuresInfo.RelationshipFamily.QueryDefinition.Clone();
                // On the clone, the root condition becomes the added ids ANDed with the original
                // condition, so only the newly added departures are queried.
                InExpression inExpression = new InExpression(new Property(queryDefinition_.QueryItem.AvailableProperties["id"]), departuresInfo.ItemIds);
                AndExpression andExpression = new AndExpression();
                andExpression.Add(inExpression);
                andExpression.Add(queryDefinition_.QueryItem.Condition);
                queryDefinition_.QueryItem.Condition = andExpression;
                // Executes with permissions ignored. Afterwards the formatter holds the
                // departure-to-destination pairs.
                qbExecuteMethod.ExecuteAndIgnorePermissions(queryDefinition_, formatter);
                foreach (KeyValuePair<string, List<DestinationDrRelationshipPair>> pair in formatter.DestinationDrRelationshipPairsByDepartureId)
                {
                    string departureId = pair.Key;
                    List<DestinationDrRelationshipPair> destinationDrRelationshipPairs = pair.Value;
                    // Deduplicates per departure on the relationship id concatenated with the
                    // destination id, e.g. "R1" and "D1" give "R1D1".
                    HashSet<string> drRelationship_destinationUnique = new HashSet<string>();
                    foreach (DestinationDrRelationshipPair destinationDrRelationshipPair in destinationDrRelationshipPairs)
                    {
                        string drRelationship_destination = destinationDrRelationshipPair.DrRelationshipId + destinationDrRelationshipPair.DestinationId;
                        if (!drRelationship_destinationUnique.Contains(drRelationship_destination))
                        {
                            drRelationship_destinationUnique.Add(drRelationship_destination);
                            // Row order is relationship id, departure id, destination id.
                            bulkCopyUnidrRelationship.AddRow(destinationDrRelationshipPair.DrRelationshipId, departureId, destinationDrRelationshipPair.DestinationId);
                        }
                    }
                }
                // Rows are written once per family, after all of its departures are added.
                if (bulkCopyUnidrRelationship.GetRowsCount() > 0)
                {
                    bulkCopyUnidrRelationship.WriteToServer();
                }
            }
            // Clearing makes IsNeedToProcessAddingDepartures false until PopulateChangedItemsInfo
            // records another Add.
            addedDeparturesInfoByRelationshipFamilyId.Clear();
        }
    }

    /// <summary>
    /// Holds a query item and the changed ids collected for it; ItemIds starts empty.
    /// </summary>
    internal class ChangedItemsInfo
    {
        internal QueryItem QueryItem { get; }
        internal List<string> ItemIds { get; } = new List<string>();

        internal ChangedItemsInfo(QueryItem queryItem)
        {
            QueryItem = queryItem;
        }
    }
}
