/*
 * Guards a lifecycle promotion. For each item in the promotion's transitions that moves from
 * Persisting to Active, it fetches that item's conversion tasks. It throws unless every task has
 * either succeeded or is still in progress with its OnConvert handler succeeded. Other transitions
 * are ignored.
 */
using System.Linq;

using Aras.DerivedRelationships.BusinessLogic;
using Aras.Server.Core;
using Aras.Server.Core.AccessControl.Mandatory;
using Aras.ConversionFramework.Models;
using System.Collections.Generic;

namespace Aras.DerivedRelationships
{
	internal sealed class IsAllConversionTasksSucceeded : IInternalMethod
	{
		private readonly IQuery<FindConversionTasksForRelationshipFamilyContext, IReadOnlyCollection<ConversionTask>> _query;

		public IsAllConversionTasksSucceeded(IQuery<FindConversionTasksForRelationshipFamilyContext, IReadOnlyCollection<ConversionTask>> query)
		{
			_query = query;
		}
		public void Main(System.Xml.XmlDocument inDom, System.Xml.XmlDocument outDom, object eventData)
		{
			// The transition key is used as the relationship family id. All returns true for an
			// empty sequence, so a promotion with no matching transitions, or with no tasks,
			// passes.
			var isAllSucceed =
				((OnBeforePromoteEventArgs)eventData).ItemTransitions
				.Select(x => new { x.Key, x.Value })
				.Where(x => IsPromotedFromPersistingToActive(x.Value))
				.Select(x => x.Key)
				.SelectMany(id => _query.Ask(new FindConversionTasksForRelationshipFamilyContext(id)))
				.All(t => IsSucceeded(t) || (IsInProgress(t) && IsOnConvertHandlerSucceeded(t)));

			if (!isAllSucceed)
			{
				throw new InnovatorServerException("All Conversion Tasks which generate Universal Derived Relationships should be Succeeded.");
			}
		}

		private static bool IsPromotedFromPersistingToActive(LifeCycleTransitionInfo transition)
		{
			return
				transition.FromState.Name == RelationshipFamilyLifeCycleState.Persisting
				&& transition.ToState.Name == RelationshipFamilyLifeCycleState.Active;
		}

		private static bool IsSucceeded(ConversionTask task)
		{
			return task.Status == ConversionTaskStatusType.Succeed;
		}

		private static bool IsInProgress(ConversionTask task)
		{
			return task.Status == ConversionTaskStatusType.InProgress;
		}

		private static bool IsOnConvertHandlerSucceeded(ConversionTask task)
		{
			// First throws InvalidOperationException when an in-progress task has no OnConvert
			// handler.
			return task.ConversionTaskEventHandlers.First(h => h.EventType == ConversionTaskEventType.OnConvert).Status == ConversionTaskHandlerStatusType.Succeed;
		}
	}
}
