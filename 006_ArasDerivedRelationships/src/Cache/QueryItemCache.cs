/*
 * Turns the cached qry_QueryItem rows into QueryItem models. The constructor registers
 * QueryItemList as depending on the qry_QueryItem item type. GetQueryItems reads that list from
 * the cache and builds the models from it.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Aras.Server.Core;
using Aras.IOM;
using Aras.DerivedRelationships.DataModel;

namespace Aras.DerivedRelationships.Cache
{
    internal class QueryItemCache : ICacheQueryItem 
	{
		private readonly IBaseCache baseCache;
		private readonly IDatabase database;

		internal QueryItemCache(IBaseCache baseCache, IDatabase database)
		{
			this.baseCache = baseCache;
			this.database = database;
			baseCache.DependenciesInitialized += (sender, eArgs) =>
			{
				eArgs.Dependencies.Register<QueryItemList>()
					.Depends(QueryItemList.GetItemTypeDependecies())
					.SegmentType(CacheSegmentType.Release);
			};
		}

        private QueryItemList GetQueryItemListFromCache()
        {
            return baseCache.CacheDriver(QueryItemList.GetKey(), list => QueryItemList.GetInstance(database.InnDatabase));
        }

		/// <summary>
		/// Builds a new list on each call, one QueryItem per cached row, in row order. An empty
		/// table gives an empty collection.
		/// </summary>
		public IReadOnlyCollection<QueryItem> GetQueryItems()
		{
			var result = new List<QueryItem>();
			var queryItemList = GetQueryItemListFromCache();
			for (int i = 0; i < queryItemList.Count; i++)
			{
				var info = queryItemList[i];
				// The constructor takes the fields in a different order from the info: source,
				// item type, id, then ref id.
				var qi = new QueryItem(info.SourceId, info.ItemTypeId, info.Id, info.RefId);
				result.Add(qi);
			}
			return result;
		}
	}
}
