/*
 * Normalizes table and column names from archived reports into quoted SQL identifiers. For Fusion
 * drivers it also prefixes a database node when the matching connection uses four-part notation.
 * ConvertTableName adds the driver's default schema to bare names and brackets each part of dotted
 * names. ConvertColumnName brackets dotted column paths and sends the table part of two-part names
 * through ConvertTableName. ConvertCalcFieldReferences walks a report set and links filters and
 * fields to the detail report's calculated fields by matching descriptions.
 */
namespace Teltera.AdHoc
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Teltera.Fusion;

    public static class ReportArchiveConverter
    {
        public static string ConvertTableName(string tableName)
        {
            // Null and empty names are returned unchanged, so optional names pass straight
            // through.
            if (tableName == null || tableName == "")
            {
                return tableName;
            }

            // A name without a dot has no schema, so the driver's default schema is put in front;
            // with default schema S, "Orders" becomes "[S].[Orders]".
            if (tableName.IndexOf(('.')) == -1)
            {
                if (tableName.IndexOfAny(new char[] {'[', ']' }) == -1)
                {
                    tableName = String.Format("[{0}]", tableName);
                    tableName = String.Format("[{0}].{1}", AdHocContext.Driver.DefaultSchemaName, tableName);
                }
                else if (tableName.IndexOfAny(new char[] {'"', ']' }) == -1)
                {
                    tableName = String.Format("\"{0}\"", tableName);
                    tableName = String.Format("\"{0}\".{1}", AdHocContext.Driver.DefaultSchemaName, tableName);
                }
                else
                {
                    // Remaining undotted names already carry their own quoting, so they only get
                    // the bracketed default schema in front.
                    tableName = String.Format("[{0}].{1}", AdHocContext.Driver.DefaultSchemaName, tableName);
                }
            }
            else
            {
                // A name that splits on "].[" into two or three pieces, such as "[s].[t]" or
                // "[db].[s].[t]", counts as fully bracketed and is kept as it is.
                string[] tableNameParts = tableName.Split(new string[] { "].[" }, StringSplitOptions.None);
                if (tableNameParts.Length == 2 || tableNameParts.Length == 3)
                {
                    return tableName;
                }

                // Otherwise each dot-separated part without brackets or double quotes is
                // bracketed, so "sales.Orders" becomes "[sales].[Orders]".
                string[] parts = tableName.Split('.');
                for (int i = 0; i < parts.Length; i++)
                {
                    if (parts[i].IndexOfAny(new char[] {'[', ']' }) == -1 && parts[i].IndexOfAny(new char[]{'\"', '\"' }) == -1)
                    {
                        parts[i] = String.Format("[{0}]", parts[i]);
                    }
                }
                tableName = String.Join(".", parts);
            }

            return tableName;
        }

        /// <summary>
        /// Only names of exactly two bracketed parts qualify, and only under a Fusion driver. If
        /// several connections match the name, it is left alone; with no match, the driver's
        /// default connection is used. When that connection uses four-node notation and has a
        /// database db, "[s].[t]" becomes "[db].[s].[t]".
        /// </summary>
        internal static string ConvertFusionTableName(string tableName, ReportListAuxData auxData)
        {
            if (string.IsNullOrEmpty(tableName) || tableName.Split(new string[] { "].[" }, StringSplitOptions.None).Length != 2)
            {
                return tableName;
            }

            if (!(auxData.Driver is IFusionDriverInternal))
            {
                return tableName;
            }

            List<FusionConnection> connections = ((IFusionDriverInternal)auxData.Driver).PickupConnectionsByEntityNamePart(tableName);
            if (connections.Count > 1)
            {
                return tableName;
            }

            FusionConnection connection = connections.Count == 1 ? connections[0] : auxData.Driver.DefaultConnection;
            if (connection == null || !connection.UseFourNodesNotation)
            {
                return tableName;
            }

            string db = connection.GetDatabase();
            if (string.IsNullOrEmpty(db))
            {
                return tableName;
            }

            return "[" + db + "]." + tableName;
        }

        public static string ConvertColumnName(string columnName, string tableName)
        {
            // "-Expression-" is returned untouched, like null and empty names.
            if ((columnName == null || columnName == "") || columnName == "-Expression-")
            {
                return columnName;
            }
            // Three or four pieces split on "].[" mean the column is already a bracketed
            // schema.table.column or db.schema.table.column path.
            string[] columnNameParts = columnName.Split(new string[] { "].[" }, StringSplitOptions.None);
            if (columnNameParts.Length == 3 || columnNameParts.Length == 4)
            {
                return columnName;
            }

            // Unquoted dotted paths of three or four parts are bracketed part by part, so "s.t.c"
            // becomes "[s].[t].[c]".
            string[] parts = columnName.Split(new char[] {'.'});
            if (parts.Length == 3)
            {
                return String.Format("[{0}].[{1}].[{2}]", parts[0], parts[1], parts[2]);
            }
            if (parts.Length == 4)
            {
                return String.Format("[{0}].[{1}].[{2}].[{3}]", parts[0], parts[1], parts[2], parts[3]);
            }
            // A two-part "t.c" sends its table through ConvertTableName, giving "[S].[t].[c]" with
            // default schema S. A column of "*" or one that already has brackets is not quoted
            // again.
            if (parts.Length == 2)
            {
                string ltable = ConvertTableName(parts[0]);
                string lcol = parts[1];
                if (lcol != "*")
                {
                    if (lcol.IndexOfAny(new char[] {'[', ']' }) == -1)
                        lcol = String.Format("[{0}]", lcol);
                }
                return String.Format("{0}.{1}", ltable, lcol);
            }
            else if (parts.Length > 2)
            {
                string lname = parts[parts.Length - 1];
                if (lname != "*")
                {
                    if (lname.IndexOfAny(new char[] { '"', '"' }) == -1)
                        lname = String.Format("\"{0}\"", lname);
                }
                if (tableName != null) lname = ConvertTableName(tableName) + "." + lname;
                return lname;
            }
            else
            {

                // A single part is quoted by the driver's StringToSqlName unless it is "*" or has
                // brackets. The tableName argument, if any, is quoted the same way and put in
                // front.
                string lname = parts[0];
                if (lname != "*")
                {
                    if (lname.IndexOfAny(new char[] {'[', ']' }) == -1)
                        lname = AdHocContext.Driver.StringToSqlName(lname);
                }
                if (tableName != null) lname = AdHocContext.Driver.StringToSqlName(tableName) + "." + lname;
                return lname;
            } 
        }

        /// <summary>
        /// Mirrors ConvertFusionTableName for columns, under the same connection rules. Only names
        /// of exactly three bracketed parts, such as "[s].[t].[c]", get the "[db]." prefix, and the
        /// tableName argument is not read.
        /// </summary>
        internal static string ConvertFusionColumnName(string columnName, string tableName, ReportListAuxData auxData)
        {
            if (string.IsNullOrEmpty(columnName) || columnName == "-Expression-" || columnName.Split(new string[] { "].[" }, StringSplitOptions.None).Length != 3)
            {
                return columnName;
            }

            if (!(auxData.Driver is IFusionDriverInternal))
            {
                return columnName;
            }

            List<FusionConnection> connections = ((IFusionDriverInternal)auxData.Driver).PickupConnectionsByEntityNamePart(columnName);
            if (connections.Count > 1)
            {
                return columnName;
            }

            FusionConnection connection = connections.Count == 1 ? connections[0] : auxData.Driver.DefaultConnection;
            if (connection == null || !connection.UseFourNodesNotation)
            {
                return columnName;
            }

            string db = connection.GetDatabase();
            if (string.IsNullOrEmpty(db))
            {
                return columnName;
            }

            return "[" + db + "]." + columnName;
        }

        /// <summary>
        /// A value written as "Desciption!" followed by a field description becomes a
        /// calculated-field reference. The 11-character prefix is cut off, and the first field with
        /// that Description yields Filter.CalcFieldPrefix plus its GUID. Other values, and
        /// descriptions that match no field, give null.
        /// </summary>
        private static string GetFieldReferenceForValue(object value, FieldCollection fc)
        {
            if (value == null)
            {
                return null;
            }

            string sVal = value.ToString();
            if (!sVal.StartsWith("Desciption!"))
            {
                return null;
            }

            sVal = sVal.Substring(11);
            Field field = fc.FirstOrDefault(@field => (@field != null) && (@field.Description == sVal));
            return field != null ? Filter.CalcFieldPrefix + field.GUID : null;
        }

        /// <summary>
        /// Filters that already have a CalcFieldId, or that have no Description, are skipped.
        /// Otherwise the filter is linked to the first field whose Description equals its own. Its
        /// Value and each Values entry are rewritten when they hold a description reference.
        /// </summary>
        private static void EnsureFilterCalcFieldReferenced(Filter filter, FieldCollection fc)
        {
            if (fc == null || fc.Count <= 0 || filter == null || !string.IsNullOrEmpty(filter.CalcFieldId) || string.IsNullOrEmpty(filter.Description))
            {
                return;
            }

            Field field = fc.FirstOrDefault(@field => (@field != null) && (@field.Description == filter.Description));
            if (field != null)
            {
                filter.CalcFieldId = field.GUID;
            }

            string fieldReference = GetFieldReferenceForValue(filter.Value, fc);
            if (!string.IsNullOrEmpty(fieldReference))
            {
                filter.Value = fieldReference;
            }

            for (int i = 0; i < filter.Values.Length; i++)
            {
                fieldReference = GetFieldReferenceForValue(filter.Values.GetValue(i), fc);
                if (!string.IsNullOrEmpty(fieldReference))
                {
                    filter.Values.SetValue(fieldReference, i);
                }
            }
        }

        /// <summary>
        /// Links a field to a calculated field by matching its CalcDescription against field
        /// descriptions; fields that already hold a CalcFieldId are left as they are.
        /// </summary>
        private static void EnsureFieldCalcFieldReferenced(Field field, FieldCollection fc)
        {
            if (fc == null || fc.Count <= 0 || field == null || !string.IsNullOrEmpty(field.CalcFieldId) || string.IsNullOrEmpty(field.CalcDescription))
            {
                return;
            }

            Field calcField = fc.FirstOrDefault(testFld => (testFld != null) && (testFld.Description == field.CalcDescription));
            if (calcField != null)
            {
                field.CalcFieldId = calcField.GUID;
            }
        }

        /// <summary>
        /// The detail report's fields are the only lookup table, so without a detail report nothing
        /// changes. Report-set filters are handled first, then each report's filters and fields.
        /// </summary>
        internal static void ConvertCalcFieldReferences(ReportSet rs)
        {
            var detailReport = rs.ExistingDetailOrNull;
            if ( detailReport == null )
            {
            	return;
            }

            foreach (Filter filter in rs.Filters)
            {
                EnsureFilterCalcFieldReferenced(filter, detailReport.Fields);
            }

            foreach (Report report in rs.Reports.All)
            {
                foreach (Filter filter in report.Filters)
                {
                    EnsureFilterCalcFieldReferenced(filter, detailReport.Fields);
                }

                foreach (Field field in report.Fields)
                {
                    EnsureFieldCalcFieldReferenced(field, detailReport.Fields);
                }
            }
        }

		/// <summary>
		/// Overload with no table name, so single-part names get no table prefix.
		/// </summary>
		public static string ConvertColumnName(string columnName)
		{
			return ConvertColumnName(columnName, null);
		}

        internal static string ConvertFusionColumnName(string columnName, ReportListAuxData auxData)
        {
            return ConvertFusionColumnName(columnName, null, auxData);
        }

        /// <summary>
        /// Maps the singular "Gauge" and "Map" report types to "Gauges" and "Maps"; any other type
        /// string passes through unchanged.
        /// </summary>
        internal static string ConvertReportType(string type)
        {
            if (type == "Gauge")
            {
                return ("Gauges");
            }
            else if (type == "Map")
            {
                return ("Maps");
            }

            return (type);
        }
    }
}
