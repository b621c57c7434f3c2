/*
 * Holds the column names of qry_QueryItem and builds the SELECT that loads every row of that
 * table.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;

namespace Aras.DerivedRelationships.Cache
{
    internal static class QueryItemCommon
    {
		internal const string DbColumnNameRefId = "ref_id";
		internal const string DbColumnNameItemTypeId = "item_type";
		internal const string DbColumnNameSourceId = "source_id";

		internal static string GetSelectStatement()
        {
            List<string> propertyNames = new List<string>{Utils.DbColumnNameId, DbColumnNameRefId, DbColumnNameItemTypeId, DbColumnNameSourceId};

            // Yields "SELECT id, ref_id, item_type, source_id FROM [qry_QueryItem] ".
            return String.Format(CultureInfo.InvariantCulture, "SELECT {0} FROM [{1}] ", Utils.GetPropertyNamesForSqlSelect(propertyNames), "qry_QueryItem");
        }
    }    
}
