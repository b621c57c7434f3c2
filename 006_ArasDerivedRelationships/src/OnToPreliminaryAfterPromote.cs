/*
 * After a promote, cleans up the data of every relationship family that has just entered the
 * Preliminary state, whatever its previous state. The ids of those families are collected once
 * from the event's transitions. Universal relationships for the families' derived relationships
 * are then dropped with one command. After that, each family's conversion tasks are dropped with
 * one command per family. Family details come from the relationship family cache.
 */
using Aras.Server.Core.AccessControl.Mandatory;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aras.DerivedRelationships.BusinessLogic;
using Aras.DerivedRelationships.Cache;
using Aras.DerivedRelationships.DataModel;
using Aras.Server.Core;
using Aras.Server.Core.External.Methods;

namespace Aras.DerivedRelationships
{
    internal sealed class OnToPreliminaryAfterPromote : IInternalMethod
    {
        private readonly ICacheRelationshipFamily _relationshipFamilyCache;
        private readonly ICommand<DropUniversalRelationshipsByDerivedRelationshipContext> _dropUniversalRelationshipsCommand;
        private readonly ICommand<DropConversionTaskByRelationshipFamilyContext> _dropConversionTasksCommand;

        public OnToPreliminaryAfterPromote(
            ICacheRelationshipFamily relationshipFamilyCache,
            ICommand<DropUniversalRelationshipsByDerivedRelationshipContext> dropUniversalRelationshipsCommand,
            ICommand<DropConversionTaskByRelationshipFamilyContext> dropConversionTasksCommand)
        {
            _relationshipFamilyCache = relationshipFamilyCache;
            _dropUniversalRelationshipsCommand = dropUniversalRelationshipsCommand;
            _dropConversionTasksCommand = dropConversionTasksCommand;
        }

        public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            var onAfterPromoteEventArgs = (OnAfterPromoteEventArgs)eventData;
            // Materialized with ToList, so both drop steps reuse the same ids without filtering
            // the transitions again.
            List<string> RelationshipFamilyIdsPromotedToPreliminary = onAfterPromoteEventArgs.ItemTransitions
                .Select(x => new {Id = x.Key, Transition = x.Value})
                .Where(x => IsPromotedToPreliminary(x.Transition))
                .Select(x => x.Id)
                .ToList();

            DropUniversalRelationships(RelationshipFamilyIdsPromotedToPreliminary);
            DropConversionTasks(RelationshipFamilyIdsPromotedToPreliminary);
        }

        private void DropUniversalRelationships(IEnumerable<string> relationshipFamilyIds)
        {
            List<string> idsOfDerivedRelationships = relationshipFamilyIds.SelectMany(GetDerivedRelationshipByRelationshipFamily)
                                                                              .Select(relationship => relationship.Id)
                                                                              .ToList();
            // When the families have no elements, the list is empty and the drop command is not
            // run at all.
            if (idsOfDerivedRelationships.Any())
            {
                _dropUniversalRelationshipsCommand.Execute(new DropUniversalRelationshipsByDerivedRelationshipContext(idsOfDerivedRelationships));
            }
        }

        private void DropConversionTasks(IEnumerable<string> relationshipFamilyIds)
        {
            // Runs even when the relationship drop found nothing, so conversion tasks are cleared
            // for every promoted family.
            foreach (string relationshipFamilyId in relationshipFamilyIds)
            {
                _dropConversionTasksCommand.Execute(new DropConversionTaskByRelationshipFamilyContext(relationshipFamilyId));
            }
        }

        /// <summary>
        /// First throws InvalidOperationException when the cache holds no family with this id,
        /// which stops the whole cleanup. Each family element contributes its relationship, so the
        /// result has one entry per element.
        /// </summary>
        private IReadOnlyCollection<Relationship> GetDerivedRelationshipByRelationshipFamily(string relationshipFamilyId)
        {
            return _relationshipFamilyCache.GetRelationshipFamilies()
                .First(f => f.Id == relationshipFamilyId)
                .FamilyElements
                .Select(x => x.Relationship)
                .ToList();
        }

        /// <summary>
        /// Only the target state is checked. The before-promote conversion check also requires
        /// Persisting as the source state.
        /// </summary>
        private static bool IsPromotedToPreliminary(LifeCycleTransitionInfo transition)
        {
            return transition.ToState.Name == RelationshipFamilyLifeCycleState.Preliminary;
        }
    }
}
