/*
 * Caches parsed query definitions by id and hands out copies. The constructor subscribes to the
 * cache's dependency initialization, which ties QueryDefinitionInfo entries to the query builder
 * item types and places them in shared memory. GetQueryDefinition asks the cache driver for the
 * entry. On a miss, the driver builds it through QueryDefinitionInfo.GetInstance. The method then
 * returns a clone of the stored definition.
 */
using Aras.IOM;
using Aras.QueryBuilder.Logging;
using Aras.Server.Core;
using System.Collections;

namespace Aras.QueryBuilder.Cache.QueryDefinition
{
	internal class QueryDefinitionCacheHelper
	{
		private readonly IBaseCache _baseCache;
		private readonly Innovator _innovator;
		private readonly Aras.Server.Core.IGetItem _getItem;
		private readonly ICacheProperties _propertiesCache;
		private readonly IGuidModule _guid;
		private readonly IErrorLookup _errorLookup;
		private readonly IXProperties _xProperties;

		internal QueryDefinitionCacheHelper(IBaseCache baseCache, Innovator innovator, Aras.Server.Core.IGetItem getItem, ICacheProperties propertiesCache, IGuidModule guid, IXProperties xProperties, IErrorLookup errorLookup)
		{
			_baseCache = baseCache;
			_innovator = innovator;
			_getItem = getItem;
			_propertiesCache = propertiesCache;
			_guid = guid;
			_errorLookup = errorLookup;
			_xProperties = xProperties;
			_baseCache.DependenciesInitialized += (object sender, DependenciesInitializedEventArgs eArgs) =>
			{
				eArgs.Dependencies.Register<QueryDefinitionInfo>()
					.Depends(QueryDefinitionInfo.GetItemTypeDependecies())
					.SegmentType(CacheSegmentType.OweSharedMemory);
			};

		}

		private QueryDefinitionInfo GetQueryDefinitionInfoFromCache(string id)
		{
			return _baseCache.CacheDriver(QueryDefinitionInfo.GetKey(id), (ArrayList list) => QueryDefinitionInfo.GetInstance(id, _innovator, _getItem, _propertiesCache, _guid, _xProperties, _errorLookup));
		}

		internal Aras.QueryBuilder.QueryDefinition GetQueryDefinition(string id)
		{
			// Cloning keeps callers from altering the definition instance held in the cache.
			return GetQueryDefinitionInfoFromCache(id).QueryDefinition.Clone();
		}
	}
}
