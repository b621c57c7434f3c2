/*
 * Holds one qry_QueryItem row, read from the data set's current row when constructed.
 */
using System.Collections.Concurrent;
using Aras.Server.Core;

namespace Aras.DerivedRelationships.Cache
{
    internal class QueryItemInfo
    {
        internal string Id { get; }
        
		internal string RefId { get; }

		internal string SourceId { get; }

		internal string ItemTypeId { get; }

        /// <summary>
        /// Each column is read by its QueryItemCommon name. A DBNull value becomes an empty string.
        /// </summary>
        internal QueryItemInfo(IInnovatorDataSet rs)
        {
			Id = Utils.GetStringPropertyFromDb(Utils.DbColumnNameId, rs);
			RefId = Utils.GetStringPropertyFromDb(QueryItemCommon.DbColumnNameRefId, rs);
			SourceId = Utils.GetStringPropertyFromDb(QueryItemCommon.DbColumnNameSourceId, rs);
			ItemTypeId = Utils.GetStringPropertyFromDb(QueryItemCommon.DbColumnNameItemTypeId, rs);
        }
    }
}
