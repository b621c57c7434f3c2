/*
 * Computes how far the persisting of a relationship family has progressed. It finds the family in
 * the cache, rejects unknown families and families in the Preliminary state, and fetches the
 * conversion tasks tied to the family. When tasks exist, progress, departure count, start date and
 * failed task ids are derived from them; when none exist, the family is reported complete as of
 * its modification date. In both cases an end date is set only once the family is Active.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Aras.ConversionFramework.Models;
using Aras.DerivedRelationships.BusinessLogic;
using Aras.DerivedRelationships.Cache;
using Aras.DerivedRelationships.DataModel;
using Aras.I18NUtils;
using Aras.IOM;
using Aras.Server.Core;
using Aras.Server.Core.AccessControl.Mandatory;

namespace Aras.DerivedRelationships
{
	internal sealed class GetPersistingStatusQuery : IQuery<GetPersistingStatusContext, PersistingStatus>
	{
		private readonly Innovator _innovator;
		private readonly ICacheRelationshipFamily _relationshipFamilyCache;
		private readonly IQuery<FindConversionTasksForRelationshipFamilyContext, IReadOnlyCollection<ConversionTask>>
			_conversionTasksQuery;

		public GetPersistingStatusQuery(
			Innovator innovator,
			ICacheRelationshipFamily relationshipFamilyCache,
			IQuery<FindConversionTasksForRelationshipFamilyContext, IReadOnlyCollection<ConversionTask>>
				conversionTasksQuery
		)
		{
			_innovator = innovator;
			_relationshipFamilyCache = relationshipFamilyCache;
			_conversionTasksQuery = conversionTasksQuery;
		}

		public PersistingStatus Ask(GetPersistingStatusContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			var relationshipFamilyId = context.RelationshipFamilyId;
			RelationshipFamily relationshipFamily = this._relationshipFamilyCache.GetRelationshipFamilies()
				.FirstOrDefault(f => f.Id == relationshipFamilyId);
			// An id missing from the cache throws ItemNotFoundException.
			if (relationshipFamily == null)
			{
				throw new ItemNotFoundException();
			}

			if (relationshipFamily.State.Name == RelationshipFamilyLifeCycleState.Preliminary)
			{
				throw new InvalidOperationException("Persisting status can not calculated for Relationship Family in Preliminary state.");
			}

			var conversionTasks =
				_conversionTasksQuery.Ask(new FindConversionTasksForRelationshipFamilyContext(relationshipFamilyId));

			return conversionTasks.Any() ? CreatePersistingStatus(relationshipFamily, conversionTasks) : CreatePersistingStatus(relationshipFamily);
		}

		/// <summary>
		/// Used when no tasks exist: it reports 100 percent, zero departures and ModifiedOn as the
		/// start, and gives ModifiedOn as the end only when the family is Active.
		/// </summary>
		private static PersistingStatus CreatePersistingStatus(RelationshipFamily relationshipFamily)
		{
			return new PersistingStatus(
				100,
				0,
				relationshipFamily.ModifiedOn,
				relationshipFamily.State.Name == RelationshipFamilyLifeCycleState.Active?relationshipFamily.ModifiedOn : (DateTime?)null,
				new List<string>()
			);
		}

		private PersistingStatus CreatePersistingStatus(RelationshipFamily relationshipFamily, IReadOnlyCollection<ConversionTask> tasks)
		{
			// Integer division rounds down, so 2 succeeded out of 3 tasks gives 200 / 3 = 66. This
			// overload is called only with a non-empty task list, so the divisor is never zero.
			var progress = tasks.Count(t => t.Status == ConversionTaskStatusType.Succeed) * 100 / tasks.Count;

			// Ids are counted per task, so an id listed in two tasks counts twice. A task without
			// departure_ids still adds one, because splitting an empty string gives one empty
			// element.
			var departuresCount = tasks.SelectMany(FetchDepartureIds).Count();

			// The start date is the earliest created_on among the tasks, parsed from the session's
			// local time zone.
			DateTime startDate = tasks.Min(t => GetCreatedOn(t));

			var endDate = relationshipFamily.State.Name == RelationshipFamilyLifeCycleState.Active
				? relationshipFamily.ModifiedOn
				: (DateTime?)null;
			
			var failedTaskIds = tasks
				.Where(t => t.Status == ConversionTaskStatusType.Conflict || t.Status == ConversionTaskStatusType.Error)
				.Select(t => t.ID).ToList();

			return new PersistingStatus(progress, departuresCount, startDate, endDate, failedTaskIds);
		}

		private DateTime GetCreatedOn(ConversionTask task)
		{
			string tz = this._innovator.getI18NSessionContext().GetTimeZone();
			var createdOn = task.Item.getProperty("created_on");
			return DateTimeConverter.ParseFromLocal(tz, createdOn);
		}

		private IEnumerable<string> FetchDepartureIds(ConversionTask task)
		{
			var userData = task.UserData;

			var item =  this._innovator.newItem();
			item.loadAML(userData);

			return item.getProperty("departure_ids", string.Empty).Split(',');
		}
	}
} 
