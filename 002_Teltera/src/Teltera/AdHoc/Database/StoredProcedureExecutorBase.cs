/*
 * Turns a stored-procedure table's columns into column-definition SQL for temp tables and provides
 * a default executor that performs no rewriting. Columns whose names contain "PARAM_" count as
 * parameter columns and all others as result fields. The global table gets fields followed by
 * parameters, while the local table gets fields only. DefaultInstance's
 * ExterminateStoredProcedures always reports failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc.Database
{
    internal class StoredProcedureExecutorBase
    {
        internal static readonly StoredProcedureExecutorBase DefaultInstance = new StoredProcedureExecutorBase();

        /// <summary>
        /// For an MSSQLDriver, character and text types get " COLLATE database_default" so the temp
        /// table columns use the current database's collation. Every other type or driver gets an
        /// empty string.
        /// </summary>
        internal static string GetCollationFix(Driver driver, SqlDbType sdb)
        {
            if (driver is MSSQLDriver)
            {
                switch (sdb)
                {
                    case SqlDbType.Char:
                    case SqlDbType.NChar:
                    case SqlDbType.NText:
                    case SqlDbType.NVarChar:
                    case SqlDbType.Text:
                    case SqlDbType.VarChar:
                        return " COLLATE database_default";
                }
            }
            return "";
        }
        /// <summary>
        /// Appends "definition[collation]," for each non-parameter column and returns how many were
        /// appended. Callers strip the trailing comma.
        /// </summary>
        internal static int GetSpFields(Driver driver, Table table, StringBuilder sbFields)
        {
            int count = 0;
            foreach (Column c in table.Columns.AllValues)
            {
                SqlDbType sdb = driver.ConvertToDbType(c.Type);
                if (!c.Name.Contains("PARAM_"))
                {
                    sbFields.AppendFormat("{0}{1},", driver.GetColumnInitSql(c.Name, driver.FixDbType(sdb.ToString())), GetCollationFix(driver, sdb));
                    ++count;
                }
            }
            return count;
        }
        /// <summary>
        /// Same as GetSpFields, but it takes only the columns whose names contain "PARAM_".
        /// </summary>
        internal static int GetSpParams(Driver driver, Table table, StringBuilder sbParams)
        {
            int count = 0;
            foreach (Column c in table.Columns.AllValues)
            {
                SqlDbType sdb = driver.ConvertToDbType(c.Type);
                if (c.Name.Contains("PARAM_"))
                {
                    sbParams.AppendFormat("{0}{1},", driver.GetColumnInitSql(c.Name, driver.FixDbType(sdb.ToString())), GetCollationFix(driver, sdb));
                    ++count;
                }
            }
            return count;
        }
        /// <summary>
        /// A comma joins the two parts only when both are non-empty. Example: fields "f1,f2," and
        /// params "p1," give "f1,f2,p1", and with no params the result is "f1,f2".
        /// </summary>
        internal static string GetGlobalTempTableCmd(Driver driver, Table table, string uniqueGlobalTempTable)
        {
            StringBuilder sbFields = new StringBuilder();
            int countFields = GetSpFields(driver, table, sbFields);
            StringBuilder sbParams = new StringBuilder();
            int countParams = GetSpParams(driver, table, sbParams);
            string fieldsAndParams =
                string.Format("{0}{1}{2}",
                              countFields > 0 ? StringToolkit.RemoveLastChar(sbFields.ToString()) : "",
                              countFields > 0 && countParams > 0 ? "," : "",
                              countParams > 0 ? StringToolkit.RemoveLastChar(sbParams.ToString()) : "");
            return driver.GetCreateTableCommand(uniqueGlobalTempTable, fieldsAndParams);
        }
        /// <summary>
        /// Through the ref argument, appends "temp" to the table name when there are fields. With
        /// no fields it sets the name to null and returns an empty command.
        /// </summary>
        internal static string GetLocalTempTableCmd(Driver driver, Table table, ref string uniqueTempTable)
        {
            StringBuilder sbFields = new StringBuilder();
            int countFields = GetSpFields(driver, table, sbFields);
            uniqueTempTable = countFields > 0 ? (uniqueTempTable + "temp") : null;
            return countFields > 0 ? driver.GetCreateTableCommand(uniqueTempTable, StringToolkit.RemoveLastChar(sbFields.ToString())) : "";
        }

        /// <summary>
        /// Fallback that rewrites nothing, clears the out flag and returns false.
        /// </summary>
        internal virtual bool ExterminateStoredProcedures(Driver driver, Report report, List<Table> storedProceduresTables, IDbCommand command,
            string uniqueID, out bool someFiltersNotSpecified)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "NotExistingStoredProcedureExecutor", "ExterminateStoredProcedures");
            someFiltersNotSpecified = false;
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "NotExistingStoredProcedureExecutor", "ExterminateStoredProcedures");
            return false;
        }
    }
}
