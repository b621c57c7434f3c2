/*
 * Returns the ids of the departure items that a relationship family's query selects. It finds the
 * family in the cache and copies the root query item of its query definition, keeping alias, item
 * type, available properties, reference id and condition. The copy selects only id. That reduced
 * query runs without permission checks, and SelectDepartureIdsFormatter collects the ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Aras.DerivedRelationships.Cache;
using Aras.DerivedRelationships.DataModel;
using Aras.QueryBuilder;
using Aras.QueryBuilder.DataModel;
using Aras.QueryBuilder.Formatters;
using Aras.Server.Core.AccessControl.Mandatory;

namespace Aras.DerivedRelationships
{
	internal sealed class FindDepartureIdsByRelationshipFamilyIdQuery : IQuery<FindDepartureIdsByRelationshipFamilyIdContext, IReadOnlyCollection<string>>
	{
		private readonly ICacheRelationshipFamily _relationshipFamilyCache;
		private readonly QueryBuilderExecuteMethod _queryBuilderExecuteMethod;

		public FindDepartureIdsByRelationshipFamilyIdQuery(ICacheRelationshipFamily relationshipFamilyCache, QueryBuilderExecuteMethod queryBuilderExecuteMethod)
		{
			_relationshipFamilyCache = relationshipFamilyCache;
			_queryBuilderExecuteMethod = queryBuilderExecuteMethod;
		}
		public IReadOnlyCollection<string> Ask(FindDepartureIdsByRelationshipFamilyIdContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			// First throws InvalidOperationException when no cached family has the given id.
			DrQueryDefinition originalQueryDefinition =
				_relationshipFamilyCache.GetRelationshipFamilies().First(f => f.Id == context.RelationshipFamilyId).QueryDefinition;

			return ExecuteFetchDepartureIds(originalQueryDefinition);
		}

		private IReadOnlyCollection<string> ExecuteFetchDepartureIds(QueryDefinition queryDefinition)
		{
			QueryDefinition fetchDepartureIdsQueryDefinition = CreateDepartureIdsOnlyQueryDefinition(queryDefinition);
			var selectDepartureIdsFormatter = new SelectDepartureIdsFormatter();
			// The formatter gathers ids while the query executes, so DepartureIds is read only
			// after this call returns.
			this._queryBuilderExecuteMethod.ExecuteAndIgnorePermissions(fetchDepartureIdsQueryDefinition, selectDepartureIdsFormatter);
			return selectDepartureIdsFormatter.DepartureIds;
		}

		private static QueryDefinition CreateDepartureIdsOnlyQueryDefinition(QueryDefinition queryDefinition)
		{
			Aras.QueryBuilder.QueryItem item = queryDefinition.QueryItem;
			var dqd = new QueryDefinition
			{
				QueryItem = new Aras.QueryBuilder.QueryItem
				{
					Alias = item.Alias,
					ItemTypeId = item.ItemTypeId,
					AvailableProperties = item.AvailableProperties,
					RefId = item.RefId,
					Condition = item.Condition
				}
			};
			// The selected properties are replaced by a single id property tied back to the new
			// query item, so each result row carries only the departure id.
			dqd.QueryItem.SelectProperties = new HashSet<QueryItemProperty> { new QueryItemProperty { Name = "id", QueryItem = dqd.QueryItem } };
			return dqd;
		}
	}
}
