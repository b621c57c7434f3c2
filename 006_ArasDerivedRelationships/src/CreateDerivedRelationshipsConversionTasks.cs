/*
 * Runs after a lifecycle promotion and handles each relationship family moved from Preliminary to
 * Persisting. If the family has departure items, they are split into batches with one conversion
 * task per batch. If it has none, the family is promoted straight to Active. The batch size comes
 * from an Innovator variable read once in the constructor, and the ids of all created tasks are
 * returned as one comma-separated result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Aras.DerivedRelationships.BusinessLogic;
using Aras.Server.Core;
using Aras.Server.Core.AccessControl.Mandatory;

namespace Aras.DerivedRelationships
{
    internal sealed class CreateDerivedRelationshipsConversionTasks : IInternalMethod
    {
        private const string RelationshipFamilyItemTypeName = "dr_RelationshipFamily";
        private const string DeparturesPerConversionTaskVariableName = "dr_DepartureItemsPerConvTask";

	    private readonly IQuery<FindDepartureIdsByRelationshipFamilyIdContext, IReadOnlyCollection<string>> _findDepartureIds;
        private readonly ICommand<CreateDerivedRelationshipsConversionTaskContext> _createConversionTask;
        private readonly ILifecycle _lifecycle;

        private readonly int _departuresPerConversionTask;

        public CreateDerivedRelationshipsConversionTasks(
            IQuery<FindDepartureIdsByRelationshipFamilyIdContext, IReadOnlyCollection<string>> findDepartureIds, ICommand<CreateDerivedRelationshipsConversionTaskContext> createConversionTask, ILifecycle lifecycle, IInnovatorVariables variables)
        {
            _createConversionTask = createConversionTask;
            _lifecycle = lifecycle;
            _findDepartureIds = findDepartureIds;
            // The variable value, with "10" passed as the default, is parsed with the invariant
            // culture. A non-numeric value therefore throws when the method is constructed, not
            // when it runs.
            _departuresPerConversionTask = int.Parse(variables.GetVariableValue(DeparturesPerConversionTaskVariableName, "10"), CultureInfo.InvariantCulture);
        }

        public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            // The cast requires after-promote event data; any other type makes it throw
            // InvalidCastException. Only transitions from Preliminary to Persisting are kept.
            var relationshipFamilyItemsPromotedToPersisting = ((OnAfterPromoteEventArgs) eventData).ItemTransitions
                .Select(x => new
                             {
                                 Id = x.Key,
                                 Transition = x.Value
                             })
                .Where(x => IsPromotedFromPreliminaryToPersisting(x.Transition))
                .Select(x => x.Id);

            // Despite its name, this list collects the ids of the created conversion tasks, not
            // family ids.
            var relationshipFamilyIds = new List<string>();

            foreach (string relationshipFamilyId in relationshipFamilyItemsPromotedToPersisting)
            {
                IReadOnlyCollection<string> departureIds = FetchDepartureIds(relationshipFamilyId);

                if (departureIds.Any())
                {
                    // Departures are numbered and grouped by index divided by the batch size. With
                    // a size of 10, 25 departures fall into groups 0, 1 and 2 holding 10, 10 and 5
                    // ids, giving three tasks. The groups are enumerated inside AddRange, which is
                    // when each task is actually created.
                    relationshipFamilyIds.AddRange(
                        departureIds.Select((departureId, i) => new { Index = i, DeparturedId = departureId })
                            .GroupBy(x => x.Index/_departuresPerConversionTask, x => x.DeparturedId)
                            .Select(departuresGroup => GenerateConversionTasks(relationshipFamilyId, departuresGroup)));
                }
                else
                {
                    // A family with no departures needs no conversion task, so it is moved to
                    // Active directly with a fixed comment.
                    PromoteToActive(relationshipFamilyId);
                }
            }

            // With two tasks created, the result is their two ids joined by a comma; with none
            // created, it is an empty string.
            Soap.SetResult(outDom, string.Join(",", relationshipFamilyIds));
        }

        /// <summary>
        /// Both ends of the transition must match the RelationshipFamilyLifeCycleState names.
        /// </summary>
        private static bool IsPromotedFromPreliminaryToPersisting(LifeCycleTransitionInfo transition)
        {
            return transition.FromState.Name == RelationshipFamilyLifeCycleState.Preliminary &&
                   transition.ToState.Name == RelationshipFamilyLifeCycleState.Persisting;
        }

        private IReadOnlyCollection<string> FetchDepartureIds(string relationshipFamilyId)
        {
            var context = new FindDepartureIdsByRelationshipFamilyIdContext(relationshipFamilyId);

            return _findDepartureIds.Ask(context);
        }

        private string GenerateConversionTasks(string relationshipFamilyId, IEnumerable<string> departureIds)
        {
            var context = new CreateDerivedRelationshipsConversionTaskContext(relationshipFamilyId, departureIds.ToList());

            _createConversionTask.Execute(context);

            return context.CreatedConversionTaskId;
        }

        private void PromoteToActive(string relationshipFamilyId)
        {
            _lifecycle.PromoteItem(RelationshipFamilyItemTypeName, relationshipFamilyId, RelationshipFamilyLifeCycleState.Active, "Promoted automatically.");
        }
    }
}
