/*
 * Turns a query builder result into a map from each departure item id to the destination items and
 * derived relationship ids reached from it. The caller hands it to a query execution as the
 * formatter. CompleteFlush then reads the items held in the base class's _resultItems and walks
 * each destination's parent flat ids upward until it meets departure items. The qualifier decides
 * which query items are departures and which carry a derived relationship. The ref id map built in
 * the constructor links each result item to its query item id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aras.Net;
using Aras.QueryBuilder;
using Aras.QueryBuilder.Formatters;

namespace Aras.DerivedRelationships.BusinessLogic
{
    internal class DeparturesFormatter : FlatXml
    {
        private readonly QueryBuilderQualifier queryBuilderQualifier;
        /// <summary>
        /// Built once per formatter from the qualifier. CompleteFlush and FillDepartureIds both
        /// index it directly, so a result item whose query item ref id is missing raises
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<string, string> queryItemIdByQueryItemRefId;

        /// <summary>
        /// Filled by CompleteFlush and read by the caller afterwards. Keys are departure ids with
        /// everything from the first colon of the flat id dropped. Lists are not deduplicated here.
        /// </summary>
        internal Dictionary<string, List<DestinationDrRelationshipPair>> DestinationDrRelationshipPairsByDepartureId { get; }

        internal DeparturesFormatter(QueryBuilderQualifier queryBuilderQualifier) : base(CreateResultElement(), FlatXmlKeyProperties.Id)
        {
            this.queryBuilderQualifier = queryBuilderQualifier;
            DestinationDrRelationshipPairsByDepartureId = new Dictionary<string, List<DestinationDrRelationshipPair>>();
            queryItemIdByQueryItemRefId = queryBuilderQualifier.GetQueryItemIdByQueryItemRefId();
        }

        /// <summary>
        /// Builds the empty r element that the base constructor receives as the result root.
        /// </summary>
        private static XmlElement CreateResultElement()
        {
            XmlDocument innovatorResponseDoc = XmlHelper.CreateXmlDocument();
            XmlHelper.LoadXml(innovatorResponseDoc, "<r/>");
            return innovatorResponseDoc.DocumentElement;
        }

        /// <summary>
        /// Returns the item nodes in the order SelectItemNodes yields them, as a new list, with no
        /// further filtering.
        /// </summary>
        internal override List<XmlElement> Import(XmlDocument getItemResult)
        {
            List<XmlElement> leafItemNodeList = new List<XmlElement>();
            foreach (XmlElement itemNode in SelectItemNodes(getItemResult))
            {
                leafItemNodeList.Add(itemNode);
            }
            return leafItemNodeList;
        }

        private bool IsDeparture(string queryItemId)
        {
            return queryBuilderQualifier.IsDeparture(queryItemId);
        }

        internal override void CompleteFlush()
        {
            // Memo of the departure flat ids already found for each destination flat id.
            // FillDepartureIds reuses it when a later item's parent is an earlier destination.
            Dictionary<string, HashSet<string>> departureFlatIdsByDestinationFlatId = new Dictionary<string, HashSet<string>>();
            foreach (FlatXmlItem flatXmlItem in _resultItems.Values)
            {
                string queryItemId = queryItemIdByQueryItemRefId[flatXmlItem.QueryItem.RefId];
                string derivedRelationshipId = queryBuilderQualifier.GetDerivedRelationshipId(queryItemId);
                // Only non-departure items with a derived relationship id are destinations.
                // Departures and intermediate items without a relationship id are skipped.
                if (!string.IsNullOrEmpty(derivedRelationshipId) && !IsDeparture(queryItemId))
                {
                    HashSet<string> departureFlatIds = new HashSet<string>();
                    FillDepartureIds(flatXmlItem, departureFlatIds, departureFlatIdsByDestinationFlatId);
                    // Dictionary.Add throws if the same FlatId was recorded earlier in this loop.
                    departureFlatIdsByDestinationFlatId.Add(flatXmlItem.FlatId, departureFlatIds);

                    foreach (string departureFlatId in departureFlatIds)
                    {
                        // Flat ids are cut at the first colon to get item ids, e.g. "ABC:1"
                        // becomes "ABC".
                        string destinationId = flatXmlItem.FlatId.Split(':')[0];
                        string departureId = departureFlatId.Split(':')[0];
                        DestinationDrRelationshipPair destinationDrRelationshipPair = new DestinationDrRelationshipPair(destinationId, derivedRelationshipId);

                        List<DestinationDrRelationshipPair> destinationDrRelationshipPairs;
                        if (!DestinationDrRelationshipPairsByDepartureId.TryGetValue(departureId, out destinationDrRelationshipPairs))
                        {
                            destinationDrRelationshipPairs = new List<DestinationDrRelationshipPair>();
                            DestinationDrRelationshipPairsByDepartureId[departureId] = destinationDrRelationshipPairs;
                        }
                        destinationDrRelationshipPairs.Add(destinationDrRelationshipPair);
                    }
                }
            }
        }

        /// <summary>
        /// Climbs ParentFlatIds depth first. A departure parent is added and not climbed past, a
        /// parent already in the memo contributes its stored set, and any other parent is climbed
        /// through recursively. An item with no parents adds nothing. Each parent flat id must be a
        /// key of _resultItems, or the indexer throws.
        /// </summary>
        internal void FillDepartureIds(FlatXmlItem flatXmlItem, HashSet<string> departureFlatIds, IReadOnlyDictionary<string, HashSet<string>> departureFlatIdsByDestinationFlatId)
        {
            foreach (string parentFlatId in flatXmlItem.ParentFlatIds)
            {
                FlatXmlItem parentFlatXmlItem = _resultItems[parentFlatId];
                string queryItemId = queryItemIdByQueryItemRefId[parentFlatXmlItem.QueryItem.RefId];
                if (IsDeparture(queryItemId))
                {
                    if (!departureFlatIds.Contains(parentFlatXmlItem.FlatId))
                    {
                        departureFlatIds.Add(parentFlatXmlItem.FlatId);
                    }
                }
                else
                {
                    if (departureFlatIdsByDestinationFlatId.ContainsKey(parentFlatXmlItem.FlatId))
                    {
                        // The memo only covers destinations handled earlier in CompleteFlush's
                        // loop; any other parent falls through to recursion.
                        departureFlatIds.UnionWith(departureFlatIdsByDestinationFlatId[parentFlatXmlItem.FlatId]);
                    }
                    else
                    {
                        FillDepartureIds(parentFlatXmlItem, departureFlatIds, departureFlatIdsByDestinationFlatId);
                    }
                }
            }
        }
    }
}
