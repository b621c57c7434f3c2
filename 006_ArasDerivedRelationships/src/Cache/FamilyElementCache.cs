/*
 * Builds the family element model from two cached lists. The constructor registers
 * FamilyElementList with the cache and makes it depend on the dr_FamilyElement item type. It also
 * creates its own query-item sub-cache. GetFamilyElements reads both lists and pairs each family
 * element with its query items.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core;
using Aras.IOM;
using Conversion.Common;
using Aras.DerivedRelationships.DataModel;

namespace Aras.DerivedRelationships.Cache
{
    internal class FamilyElementCache : ICacheFamilyElement 
	{
		private readonly IBaseCache baseCache;
		private readonly IDatabase database;
		private readonly ICacheFamilyElementQueryItem _familyElementQueryItemCache;

		internal FamilyElementCache(IBaseCache baseCache, IDatabase database)
		{
			this.baseCache = baseCache;
			this.database = database;
			baseCache.DependenciesInitialized += (sender, eArgs) =>
			{
				eArgs.Dependencies.Register<FamilyElementList>()
					.Depends(FamilyElementList.GetItemTypeDependecies())
					.SegmentType(CacheSegmentType.Release);
			};
			_familyElementQueryItemCache = new FamilyElementQueryItemCache(baseCache, database);
		}

		private FamilyElementList GetFamilyElementListFromCache()
		{
			return baseCache.CacheDriver(FamilyElementList.GetKey(), list => FamilyElementList.GetInstance(database.InnDatabase));
		}

		/// <summary>
		/// For each cached row, keeps the query items whose SourceId equals the row's Id. It then
		/// wraps them with a Relationship built only from the row's DR relationship id. The scan
		/// repeats per row, so the cost grows with rows times query items.
		/// </summary>
		public IReadOnlyCollection<FamilyElement> GetFamilyElements()
		{
			var result = new List<FamilyElement>();
			var familyElementList = GetFamilyElementListFromCache();
			var qItems = _familyElementQueryItemCache.GetFamilyElementQueryItems();

			foreach (var info in familyElementList)
			{
				var queryItem = qItems.Where(item => item.SourceId == info.Id).ToList().AsReadOnly();
				// Only the fourth argument is filled; the three nulls leave the other Relationship
				// fields empty.
				var relationship = new Relationship(null, null, null, info.DrRalationshipId);
				var familyElement = new Aras.DerivedRelationships.DataModel.FamilyElement(queryItem, relationship, info.Id,
					info.SourceId);
				result.Add(familyElement);
			}
			return result;
		}
	}
}
