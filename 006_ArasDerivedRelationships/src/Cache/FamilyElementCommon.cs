/*
 * Holds the column names of dr_FamilyElement and builds the SELECT that loads every row of that
 * table.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;

namespace Aras.DerivedRelationships.Cache
{
    internal static class FamilyElementCommon
    {
        internal const string DbColumnNameDrRalationshipId = "dr_relationship_id";
        internal const string DbColumnNameSourceId = "source_id";
        internal static string GetSelectStatement()
        {
            List<string> propertyNames = new List<string>{Utils.DbColumnNameId, DbColumnNameDrRalationshipId, DbColumnNameSourceId};

			// Yields "SELECT id, dr_relationship_id, source_id FROM [dr_FamilyElement] " with no
			// WHERE clause.
			return String.Format(CultureInfo.InvariantCulture, "SELECT {0} FROM [{1}] ", Utils.GetPropertyNamesForSqlSelect(propertyNames), "dr_FamilyElement");
        }
    }    
}
