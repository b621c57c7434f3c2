/*
 * Serves the family element query item links from the shared cache; on a miss the cache driver
 * builds the whole list from the database. The constructor subscribes to the cache's
 * DependenciesInitialized event and registers the list there with its item type dependencies in
 * the release segment. Readers get new FamilyElementQueryItem objects copied from the cached rows.
 */
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core;
using Aras.DerivedRelationships.DataModel;

namespace Aras.DerivedRelationships.Cache
{
    /// <summary>
    /// Cached links of family elements to query references, read from the database on first use.
    /// </summary>
    internal class FamilyElementQueryItemCache : ICacheFamilyElementQueryItem
	{
		private readonly IBaseCache baseCache;
		private readonly IDatabase database;

		internal FamilyElementQueryItemCache(IBaseCache baseCache, IDatabase database)
		{
			this.baseCache = baseCache;
			this.database = database;
			baseCache.DependenciesInitialized += (sender, eArgs) =>
			{
				eArgs.Dependencies.Register<FamilyElementQueryItemList>()
					.Depends(FamilyElementQueryItemList.GetItemTypeDependecies())
					.SegmentType(CacheSegmentType.Release);
			};
		}

		private FamilyElementQueryItemList GetFamilyElementQueryItemListFromCache()
		{
			// The factory lambda ignores its argument and reads the full list through InnDatabase.
			// Whether it runs at all is up to the cache driver.
			return baseCache.CacheDriver(FamilyElementQueryItemList.GetKey(), list => FamilyElementQueryItemList.GetInstance(database.InnDatabase));
		}

		public IReadOnlyCollection<FamilyElementQueryItem> GetFamilyElementQueryItems()
		{
			// Each call returns a new list of new objects, so callers never hold the cached info
			// instances.
			return GetFamilyElementQueryItemListFromCache()
				.Select(info => new FamilyElementQueryItem(info.Id, info.SourceId, info.ParentQueryReferenceRefId))
				.ToList();
		}
	}
}
