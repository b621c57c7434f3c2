/*
 * Assembles RelationshipFamily models from cached dr_RelationshipFamily rows. For each family it
 * adds the query items, family elements, query definition and lifecycle state that belong to it.
 * The constructor registers the family list with the cache and creates its own QueryItemCache,
 * FamilyElementCache and QueryDefinitionCacheHelper. The three cached lists are read once per call
 * and then joined in memory by id.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core;
using Aras.IOM;
using Conversion.Common;
using Aras.DerivedRelationships.DataModel;
using Aras.QueryBuilder.Cache.QueryDefinition;
using Aras.QueryBuilder;

namespace Aras.DerivedRelationships.Cache
{
    internal class RelationshipFamilyCache : ICacheRelationshipFamily 
	{
		private readonly IBaseCache baseCache;
		private readonly ICacheLifecycle _lifecycle;
		private readonly IDatabase database;
		private ICacheQueryItem _queryItemCacheHelper;
		private ICacheFamilyElement _familyElementCache;
		private QueryDefinitionCacheHelper queryDefinitionCacheHelper;

		/// <summary>
		/// Most parameters are used only to build the query-definition helper. The lifecycle cache
		/// is kept for state lookups.
		/// </summary>
		internal RelationshipFamilyCache(IBaseCache baseCache, Innovator innovator, Aras.Server.Core.IGetItem getItem, ICacheProperties propertiesCache, IXProperties xProperties, ICacheLifecycle lifecycle, IGuidModule guid, IDatabase database, IErrorLookup errorLookup)
		{
			this.baseCache = baseCache;
			_lifecycle = lifecycle;
			this.database = database;

			baseCache.DependenciesInitialized += (sender, eArgs) =>
			{
				eArgs.Dependencies.Register<RelationshipFamilyList>()
					.Depends(RelationshipFamilyList.GetItemTypeDependecies())
					.SegmentType(CacheSegmentType.Release);
			};
			_queryItemCacheHelper = new QueryItemCache(baseCache, database);
			_familyElementCache = new FamilyElementCache(baseCache, database);
			queryDefinitionCacheHelper = new QueryDefinitionCacheHelper(baseCache, innovator, getItem, propertiesCache, guid, xProperties, errorLookup);
		}

		private RelationshipFamilyList GetRelationshipFamilyListFromCache()
		{
			return baseCache.CacheDriver(RelationshipFamilyList.GetKey(), list => RelationshipFamilyList.GetInstance(database.InnDatabase));
		}

		/// <summary>
		/// A query item belongs to a family when its SourceId equals the family's
		/// QueryDefinitionId. A family element belongs when its SourceId equals the family's Id.
		/// For a family with Id F and QueryDefinitionId Q, items sourced by Q and elements sourced
		/// by F are attached. An empty family table gives an empty result.
		/// </summary>
		public IReadOnlyCollection<RelationshipFamily> GetRelationshipFamilies()
		{
			var result = new List<RelationshipFamily>();
			var relationshipFamilyList = GetRelationshipFamilyListFromCache();
			var queryItemList = _queryItemCacheHelper.GetQueryItems();
			var familyElementList = _familyElementCache.GetFamilyElements();

			foreach (var info in relationshipFamilyList)
			{
				var qList = queryItemList
					.Where(queryItem => queryItem.SourceId == info.QueryDefinitionId).ToList();
				var familyElementHashSet = familyElementList
					.Where(item => item.SourceId == info.Id).ToList();

				// Looks up the query definition and then the lifecycle state for each family, so
				// every family costs two more lookups.
				QueryDefinition qd = queryDefinitionCacheHelper.GetQueryDefinition(info.QueryDefinitionId);
				var DrQD = new DrQueryDefinition(info.QueryDefinitionId, qd);
				LifeCycleStateInfo lifeCycleState = _lifecycle.GetLCSInfoFromCache(info.StateId);

				var relationshipFamily = new RelationshipFamily(info.Name, DrQD, info.Id, qList, familyElementHashSet, lifeCycleState, info.ModifiedOn);
				result.Add(relationshipFamily);
			}
			return result;
		}
	}
}
