/*
 * Holds the column names of dr_RelationshipFamily and builds the SELECT that loads every row of
 * that table.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Globalization;

namespace Aras.DerivedRelationships.Cache
{
    internal static class RelationshipFamilyCommon
    {
        internal const string NameDbColumnName = "name";
        internal const string DbColumnNameQueryDefinitionId = "query_definition_id";
        internal const string DbColumnNameCurrentStateId = "current_state";
        internal const string DbColumnNameModifiedOn = "modified_on";
        internal static string GetSelectStatement()
        {
            List<string> propertyNames = new List<string>{Utils.DbColumnNameId, NameDbColumnName, DbColumnNameQueryDefinitionId, DbColumnNameCurrentStateId, DbColumnNameModifiedOn};

			// Yields "SELECT id, name, query_definition_id, current_state, modified_on FROM
			// [dr_RelationshipFamily] ", reading every family row.
			return String.Format(CultureInfo.InvariantCulture, "SELECT {0} FROM [{1}] ", Utils.GetPropertyNamesForSqlSelect(propertyNames), "dr_RelationshipFamily");
        }
    }    
}
