/*
 * Builds the SELECT statement for the family element query item table. It reads the shared id
 * column plus the source and parent query reference columns, with no WHERE clause, so every row is
 * returned. Text is formatted with the invariant culture, so output does not depend on the
 * server's locale.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Aras.DerivedRelationships.Cache
{
    /// <summary>
    /// Column names and select statement for the dr_FamilyElement_qry_QueryItem table.
    /// </summary>
    internal static class FamilyElementQueryItemCommon
    {
        internal const string DbColumnNameSourceId = "source_id";
        internal const string DbColumnNameParentQueryReferenceRefId = "parent_query_reference_ref_id";

        internal static string GetSelectStatement()
        {
            List<string> propertyNames = new List<string>{Utils.DbColumnNameId, DbColumnNameSourceId, DbColumnNameParentQueryReferenceRefId};
            return String.Format(CultureInfo.InvariantCulture, "SELECT {0} FROM [{1}] ", Utils.GetPropertyNamesForSqlSelect(propertyNames), ItemTypeDbNames.DrFamilyElementQueryItemDbName);
        }
    }
}
