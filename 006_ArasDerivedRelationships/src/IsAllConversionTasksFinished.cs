/*
 * Blocks a lifecycle promote of relationship families from Persisting back to Preliminary while
 * any of their conversion tasks is unfinished. The promote event's transitions are filtered to
 * that one move, and each matching family id is passed to the injected query. Every task it
 * returns must be Succeeded or Discarded; otherwise an InnovatorServerException aborts the
 * promote.
 */
using Aras.Server.Core.AccessControl.Mandatory;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aras.ConversionFramework.Models;
using Aras.DerivedRelationships.BusinessLogic;
using Aras.Server.Core;
using Aras.Server.Core.External.Methods;

namespace Aras.DerivedRelationships
{
    internal sealed class IsAllConversionTasksFinished : IInternalMethod
    {
        private readonly IQuery<FindConversionTasksForRelationshipFamilyContext, IReadOnlyCollection<ConversionTask>> _query;

        public IsAllConversionTasksFinished(IQuery<FindConversionTasksForRelationshipFamilyContext, IReadOnlyCollection<ConversionTask>> query)
        {
            _query = query;
        }

        public void Main(XmlDocument inDom, XmlDocument outDom, object eventData)
        {
            var onBeforePromoteEventArgs = (OnBeforePromoteEventArgs)eventData;
            // All returns true on an empty sequence, so the promote passes when there are no
            // Persisting-to-Preliminary transitions or the families have no tasks. One task in any
            // other status, on any family, fails the whole promote.
            if (!onBeforePromoteEventArgs.ItemTransitions
                .Select(x => new {Id = x.Key, Transition = x.Value})
                .Where(x => IsPromotedFromPersistingToPreliminary(x.Transition))
                .Select(x => x.Id)
                .SelectMany(id => _query.Ask(new FindConversionTasksForRelationshipFamilyContext(id)))
                .All(t => t.Status == ConversionTaskStatusType.Succeeded ||
                          t.Status == ConversionTaskStatusType.Discarded))
            {
                throw new InnovatorServerException("All Conversion Tasks which generate Universal Derived Relationships should be Succeeded or Discarded.");
            }
        }

        private static bool IsPromotedFromPersistingToPreliminary(LifeCycleTransitionInfo transition)
        {
            return transition.FromState.Name == RelationshipFamilyLifeCycleState.Persisting &&
                   transition.ToState.Name == RelationshipFamilyLifeCycleState.Preliminary;
        }
    }
}
