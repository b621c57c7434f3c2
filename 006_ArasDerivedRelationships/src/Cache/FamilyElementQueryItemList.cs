/*
 * Read-only list of cached query-item rows for family elements, built the same way as the other
 * cache lists.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core;
using Aras.DerivedRelationships.Cache;

namespace Aras.DerivedRelationships.Cache
{
    internal class FamilyElementQueryItemList : System.Collections.ObjectModel.ReadOnlyCollection<FamilyElementQueryItemInfo>, Aras.IOME.ICacheable
	{
		internal const string RegionId = "C4589EA5EDE54205BCD3F1855271FBFF";

		internal FamilyElementQueryItemList(IList<FamilyElementQueryItemInfo> list)
			: base(list) { }

		/// <summary>
		/// ItemTypes holds a single string, "dr_FamilyElement qry_QueryItem", registered under this
		/// list's RegionId.
		/// </summary>
		internal static CacheItemTypeRegion GetItemTypeDependecies()
		{
			return new CacheItemTypeRegion
			{
				ItemTypes = new List<string> { "dr_FamilyElement qry_QueryItem" },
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
            result.Add("FamilyElementQueryItemListKey");
            result.Add(FamilyElementQueryItemList.RegionId);
            return result;
        }

		/// <summary>
		/// Runs the select from FamilyElementQueryItemCommon and wraps each enumerated row in a
		/// FamilyElementQueryItemInfo.
		/// </summary>
		internal static FamilyElementQueryItemList GetInstance(IInnovatorDatabase connection)
		{
			return new FamilyElementQueryItemList(
				connection.ExecuteSelectCommand(FamilyElementQueryItemCommon.GetSelectStatement(), new InnovatorDBCommandParameterCollection())
				.Enumerate()
				.Select(s => new FamilyElementQueryItemInfo(s))
				.ToList()
			);
		}
    }
}
