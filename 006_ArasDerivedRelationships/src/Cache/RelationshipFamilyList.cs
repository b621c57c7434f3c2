/*
 * Read-only list of every dr_RelationshipFamily row, with its cache key and item-type dependency.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Aras.Server.Core;
using Conversion.Common;
using Aras.DerivedRelationships.Cache;

namespace Aras.DerivedRelationships.Cache
{
    internal class RelationshipFamilyList : System.Collections.ObjectModel.ReadOnlyCollection<RelationshipFamilyInfo>, Aras.IOME.ICacheable
	{
		internal const string RegionId = "6D23A69755D945D09D0236CE82297E8F";

		internal RelationshipFamilyList(IList<RelationshipFamilyInfo> list)
			: base(list) { }

		/// <summary>
		/// Makes this list depend on the dr_RelationshipFamily item type under its RegionId.
		/// </summary>
		internal static CacheItemTypeRegion GetItemTypeDependecies()
		{
			return new CacheItemTypeRegion
			{
				ItemTypes = new List<string> { "dr_RelationshipFamily" },
				RegionId = RegionId
			};
		}
        
        /// <summary>
        /// Returns the Id of each family row, in list order.
        /// </summary>
        public string[] GetGuidsItemDependsOn()
        {
			return this.Select(r => r.Id).ToArray();
		}

        /// <summary>
        /// Two-part key made of a fixed name and RegionId.
        /// </summary>
        internal static ArrayList GetKey()
        {
            ArrayList result = new ArrayList(2);
            result.Add("RelationshipFamilyListKey");
            result.Add(RelationshipFamilyList.RegionId);
            return result;
        }

		/// <summary>
		/// Walks the data set by hand instead of enumerating it. The list is pre-sized to
		/// RowsNumber. Each pass reads the current row, then MoveNext advances it until Eof.
		/// Without MoveNext the loop would never end. With no rows Eof holds at once and the list
		/// is empty.
		/// </summary>
		internal static RelationshipFamilyList GetInstance(IInnovatorDatabase connection)
        {
            InnovatorDataSet rs = connection.ExecuteSelectCommand(
                RelationshipFamilyCommon.GetSelectStatement(), new InnovatorDBCommandParameterCollection());
			List<RelationshipFamilyInfo> result = new List<RelationshipFamilyInfo>(rs.RowsNumber);
            while (!rs.Eof)
            {
                RelationshipFamilyInfo relationshipFamilyInfo = RelationshipFamilyInfo.GetInstance(rs);
                result.Add(relationshipFamilyInfo);
                rs.MoveNext();
            }

            return new RelationshipFamilyList(result);
        }
    }
}
