/*
 * Read-only list of every dr_FamilyElement row, as stored in the cache.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core;
using Aras.DerivedRelationships.Cache;

namespace Aras.DerivedRelationships.Cache
{
    internal class FamilyElementList : System.Collections.ObjectModel.ReadOnlyCollection<FamilyElementInfo>, Aras.IOME.ICacheable
	{
		internal const string RegionId = "F2EAD775A83D4E4FB10D1564917309F4";

		internal FamilyElementList(IList<FamilyElementInfo> list)
			: base(list) { }

		/// <summary>
		/// Ties this list to the dr_FamilyElement item type under this list's RegionId, as
		/// FamilyElementCache registers it.
		/// </summary>
		internal static CacheItemTypeRegion GetItemTypeDependecies()
		{
			return new CacheItemTypeRegion
			{
				ItemTypes = new List<string> { "dr_FamilyElement" },
				RegionId = RegionId
			};
		}
        
        /// <summary>
        /// Returns the Id of each row, in list order.
        /// </summary>
        public string[] GetGuidsItemDependsOn()
        {
			return this.Select(r => r.Id).ToArray();
		}

        /// <summary>
        /// The cache key has two parts, a fixed name and RegionId, so it differs from the other
        /// lists' keys.
        /// </summary>
        internal static ArrayList GetKey()
        {
            ArrayList result = new ArrayList(2);
            result.Add("FamilyElementListKey");
            result.Add(FamilyElementList.RegionId);
            return result;
        }

		/// <summary>
		/// Runs the unfiltered select with no parameters and turns each enumerated row into a
		/// FamilyElementInfo.
		/// </summary>
		internal static FamilyElementList GetInstance(IInnovatorDatabase connection)
        {
            return new FamilyElementList(
                connection.ExecuteSelectCommand(FamilyElementCommon.GetSelectStatement(), new InnovatorDBCommandParameterCollection())
							.Enumerate()
							.Select(s => new FamilyElementInfo(s)).ToList()
            );
        }
    }
}
