/*
 * Shared helpers that read typed column values from a data set row and join column names for the
 * SELECT statements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Aras.Server.Core;
using System.Globalization;

namespace Aras.DerivedRelationships.Cache
{
    /// <summary>
    /// Utils class
    /// </summary>
    internal static class Utils
    {
        /// <summary>
        /// A DBNull value becomes an empty string. Any other value is cast to string, so a
        /// non-string column throws InvalidCastException.
        /// </summary>
        internal static string GetStringPropertyFromDb(string propertyFieldNameInDb, IInnovatorDataSet rs) 
        {
			return rs[propertyFieldNameInDb] is System.DBNull ? "" : (string)rs[propertyFieldNameInDb];
        }
        
		internal static DateTime GetDatePropertyFromDb(string propertyFieldNameInDb, IInnovatorDataSet rs)
        {
            // Uses invariant culture, so a string value is parsed the same way on every server
            // locale.
            return Convert.ToDateTime(rs[propertyFieldNameInDb], CultureInfo.InvariantCulture);
        }

        internal const string DbColumnNameId = "id";
        /// <summary>
        /// Joins names with ", " and adds no trailing separator: ["id", "name"] gives "id, name".
        /// An empty list gives "". Names are appended as given.
        /// </summary>
        internal static string GetPropertyNamesForSqlSelect(List<string> propertyNames)
		{
			var builder = new StringBuilder();
			for (int i = 0; i < propertyNames.Count; i++)
			{
				builder.Append(propertyNames[i]);
				if (i != propertyNames.Count - 1)
				{
					builder.Append(", ");
				}
			}
			return builder.ToString();
        }
    }    
}
