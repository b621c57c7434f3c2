/*
 * Read-only list of every qry_QueryItem row, keyed and registered for the cache.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core;
using Aras.DerivedRelationships.Cache;

namespace Aras.DerivedRelationships.Cache
{
    internal class QueryItemList : System.Collections.ObjectModel.ReadOnlyCollection<QueryItemInfo>, Aras.IOME.ICacheable
	{
		internal const string RegionId = "0D6FC5C9CDF14901A91C3D0FF51CB750";

		internal QueryItemList(IList<QueryItemInfo> list)
			: base(list) { }

		/// <summary>
		/// Makes this list depend on the qry_QueryItem item type under its RegionId.
		/// </summary>
		internal static CacheItemTypeRegion GetItemTypeDependecies()
		{
			return new CacheItemTypeRegion
			{
				ItemTypes = new List<string> { "qry_QueryItem" },
				RegionId = RegionId
			};
		}
        
        /// <summary>
        /// Returns the Id of each row, in list order.
        /// </summary>
        public string[] GetGuidsItemDependsOn()
        {
			return this.Select(x => x.Id).ToArray();
		}

        /// <summary>
        /// Two-part key made of a fixed name and RegionId.
        /// </summary>
        internal static ArrayList GetKey()
        {
            ArrayList result = new ArrayList(2);
			result.Add("QueryItemListKey");
            result.Add(QueryItemList.RegionId);
            return result;
        }

		/// <summary>
		/// Runs the unfiltered select and wraps each enumerated row in a QueryItemInfo.
		/// </summary>
		internal static QueryItemList GetInstance(IInnovatorDatabase connection)
		{
			return new QueryItemList(
				connection.ExecuteSelectCommand(QueryItemCommon.GetSelectStatement(), new InnovatorDBCommandParameterCollection())
				.Enumerate()
				.Select(s => new QueryItemInfo(s))
				.ToList()
			);
		}
    }
}
