/*
 * Rewrites a report's SQL command so that each stored-procedure table it references is read from a
 * temporary table filled by running that procedure. For each procedure table, TempTableNameToUse
 * builds a cache key from the procedure name and its bound parameters. It reuses a cached table
 * while the table is still young and still present in tempdb. Otherwise it creates the global
 * table on a connection kept in a field, then fills it in one batch on a fresh connection.
 * ExterminateStoredProcedures collects those names and substitutes them into the command text. The
 * cache and the retained connection are shared by all calls on one instance.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using System.Text;
using Teltera.AdHoc.Reporting;
using Teltera.AdHoc.Toolkits;
using Teltera.Fusion;

namespace Teltera.AdHoc.Database
{
    internal class MSSQLStoredProcedureExecutor : StoredProcedureExecutorBase
    {
        /// <summary>
        /// Serializes use of retainingConnection in CreateGlobalTempTable, so two threads never
        /// replace the connection or run commands on it at the same time.
        /// </summary>
        readonly object locker = new object();

        /// <summary>
        /// Maps a key from GetStoredProcedureKey to the temp table built for it. Lookups, removals
        /// and inserts all go through the dictionary's atomic methods.
        /// </summary>
        readonly ConcurrentDictionary<string, SpTempObjectInfo> storedProcedureToTempTable = new ConcurrentDictionary<string, SpTempObjectInfo>();

        /// <summary>
        /// Two calls get equal keys only when the procedure name matches and, for every matched
        /// parameter, the correspondence key, DbType, direction and value text all match.
        /// Correspondence entries whose parameter name is not in allParams are skipped. SortedList
        /// orders entries by correspondence key, so dictionary order does not affect the key.
        /// Example: "dbo.Sp" with "PARAM_A" mapped to an Int32 input of value 5 gives
        /// "dbo.Sp$$$0###PARAM_A###Int32###Input###5$$$".
        /// </summary>
        private static string GetStoredProcedureKey(string spName, List<IDataParameter> allParams, Dictionary<string, string> allParamsCorrespondence)
        {
            string result = spName + "$$$";
            SortedList sortedParams = new SortedList();
            foreach(KeyValuePair<string, string> kvp in allParamsCorrespondence)
            {
                IDataParameter foundParam = null;
                // Linear search in which the first parameter with a matching name wins.
                foreach(IDataParameter param in allParams)
                    if(param.ParameterName == kvp.Value)
                    {
                        foundParam = param;
                        break;
                    }
                if(foundParam != null)
                    sortedParams.Add(kvp.Key, foundParam);
            }
            for(int i = 0; i < sortedParams.Count; ++i)
            {
                string key = (string)sortedParams.GetKey(i);
                IDataParameter param = (IDataParameter)sortedParams[key];
                result = result + i.ToString() + "###";
                result = result + key + "###";
                result = result + param.DbType.ToString() + "###";
                result = result + param.Direction.ToString() + "###";
                // Null and DBNull values both become the text "NULL".
                result = result + (param.Value != null && !Convert.IsDBNull(param.Value) ? param.Value.ToString() : "NULL") + "$$$";
            }
            
            return result;
        }
        /// <summary>
        /// Direct Fusion drivers get parameters made from the table's columns whose names start
        /// with "PARAM_". Other drivers read the procedure's declared Params from the schema,
        /// looked up by the table's full name while the stored-procedure read lock is held.
        /// </summary>
        private static ParamCollection GetSpParameters(Driver driver, Table table)
        {
            ParamCollection paramsCollection;
            if (driver is IDirectFusionDriver)
            {
                paramsCollection = new ParamCollection();
                foreach(Column column in table.Columns.AllValues)
                    if(column.Name.StartsWith("PARAM_"))
                    {
                        Param prm = new Param(column.Name, false, column.SqlType, column.NativeType);
                        paramsCollection.Add(prm.Name, prm);
                    }
            }
            else
            {
                DatabaseSchema dbSchema = driver.DatabaseSchema;
                using(dbSchema.ReadLockStoredProcs)
                {
                    paramsCollection = dbSchema.StoredProcedureCollection[table.FullName].Params;
                }
            }
            return paramsCollection;
        }
        /// <summary>
        /// Asks tempdb for the object id of the cached table on a fresh connection, and a NULL or
        /// DBNull result means the table is gone. Any exception, including a failed connection,
        /// also returns false. The caller then drops the cache entry and rebuilds the table.
        /// </summary>
        private static bool EnsureTempTableExists(Driver driver, SpTempObjectInfo tempTable)
        {
            try
            {
                using(SqlConnection cn = (SqlConnection)driver.CreateConnection())
                {
                    cn.Open();
                    using (SqlCommand cmd = cn.CreateCommand())
                    {
                        cmd.CommandTimeout = driver.CmdTimeout;
                        cmd.CommandText = string.Format("SELECT OBJECT_ID('tempdb..{0}')", tempTable.TempTableName);
                        if (driver is IDirectFusionDriver)
                            cmd.CommandText = ((IDirectFusionDriver)driver).StripAliases(cmd.CommandText);
                        object result = cmd.ExecuteScalar();
                        return result != null && !Convert.IsDBNull(result);
                    }
                }
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Runs the CREATE statement on the retained connection and opens a new connection first if
        /// there is none or it is not open. The other commands here use a connection that is
        /// disposed when the call ends.
        /// </summary>
        private void CreateGlobalTempTable(Driver driver, string createCmd)
        {
            lock (locker)
            {
                if (retainingConnection == null || retainingConnection.State != ConnectionState.Open)
                {
                    retainingConnection = (SqlConnection)driver.CreateConnection();
                    retainingConnection.Open();
                }
                using(SqlCommand cmd = retainingConnection.CreateCommand())
                {
                    cmd.CommandTimeout = driver.CmdTimeout;
                    cmd.CommandText = createCmd;
                    if (driver is IDirectFusionDriver)
                        cmd.CommandText = ((IDirectFusionDriver)driver).StripAliases(cmd.CommandText);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Runs the whole fill batch on a new connection with the parameter objects collected by
        /// PreProcessParameters. Exceptions are not caught here, so they reach the catch in
        /// ExterminateStoredProcedures.
        /// </summary>
        private static void FillGlobalTempTable(Driver driver, string fillCmd, List<IDataParameter> allParams)
        {
            using(SqlConnection cn = (SqlConnection)driver.CreateConnection())
            {
                cn.Open();
                using(SqlCommand cmd = cn.CreateCommand())
                {
                    cmd.CommandTimeout = driver.CmdTimeout;
                    cmd.CommandText = fillCmd;
                    if (driver is IDirectFusionDriver)
                        cmd.CommandText = ((IDirectFusionDriver)driver).StripAliases(cmd.CommandText);
                    foreach (IDataParameter param in allParams)
                        cmd.Parameters.Add(param);
                    Log.WriteToLog(LogArea.Database, LogCommand.AddIDbCommandData, "cmd", cmd);
                    cmd.ExecuteNonQuery();
                    Log.WriteToLog(LogArea.Database, LogCommand.AddSimpleMessage, "Executed stored procedure and filled temp table");
                }
            }
        }

        /// <summary>
        /// Kept open across calls and guarded by locker; nothing in this class closes it.
        /// </summary>
        private SqlConnection retainingConnection = null;
        /// <summary>
        /// Returns the global temp table name for one procedure table and builds and caches that
        /// table when no usable entry exists. The out flag reports whether a parameter was missing
        /// when the table was built.
        /// </summary>
        private string TempTableNameToUse(Driver driver, Report report, string uniqueID, Table table, ReportSet parentReportSet, out bool someFiltersNotSpecified)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "MSSQLStoredProcedureExecutor", "TempTableNameToUse",
                            LogCommand.AddTableData, "table", table, false);
            someFiltersNotSpecified = false;
            ParamCollection paramsCollection = GetSpParameters(driver, table);
            int outerJoinIndex = 0;
            string sqlStoredParameters = "";
            string sqlStoredSelectFields = "";
            StringBuilder sbOuterWhere = null;
            bool isParameterMissed = false;
            List<IDataParameter> storedParameters = new List<IDataParameter>();
            Dictionary<string, string> foundParamsCorrespondence = new Dictionary<string, string>();
            // Fills storedParameters, the key-to-parameter-name map, the EXEC argument list, the
            // select field list and optional extra SQL in sbOuterWhere. The two lists later have
            // their first character removed by RemoveFirstChar.
            driver.PreProcessParameters(table, parentReportSet, report, paramsCollection, storedParameters,
                                        foundParamsCorrespondence, ref isParameterMissed, ref sqlStoredParameters,
                                        ref sqlStoredSelectFields, ref sbOuterWhere, ref outerJoinIndex, -1);
            string sqlCreateTable = null;
            if (sbOuterWhere != null)
                sqlCreateTable = sbOuterWhere.ToString();

            string spKey = GetStoredProcedureKey(table.FullName, storedParameters, foundParamsCorrespondence);
            Log.WriteToLog(LogArea.Database, LogCommand.AddStringValue, "spKey", spKey);
            SpTempObjectInfo tempTable;
            if (storedProcedureToTempTable.TryGetValue(spKey, out tempTable))
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddSimpleMessage, "Temp table object found");
                bool mustBeExpired = false;
                // An entry lives for the larger of 60 seconds and the driver's caching time
                // truncated to whole seconds. Example: 30 s gives 60, and 300.7 s gives 300, so an
                // entry aged 301 s expires.
                if (DateTime.Now.Subtract(tempTable.AddedMoment).TotalSeconds > Math.Max(60, (int)Math.Truncate(driver.QueryCachingTime.TotalSeconds)))
                {
                    Log.WriteToLog(LogArea.Database, LogCommand.AddSimpleMessage, "Temp table object EXPIRED");
                    mustBeExpired = true;
                }
                // TryRemove overwrites tempTable through its out argument, so it is reset to null
                // afterwards to force a rebuild below.
                if (mustBeExpired || !EnsureTempTableExists(driver, tempTable))
                {
                    storedProcedureToTempTable.TryRemove(spKey, out tempTable);
                    tempTable = null;
                    Log.WriteToLog(LogArea.Database, LogCommand.AddSimpleMessage, "Forgot temp table " + spKey);
                }
            }
            else
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddSimpleMessage, "Temp table object NOT found");
                tempTable = null;
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddVariableBaseDesc, "tempTable", tempTable, false);

            if (tempTable == null)
            {
                string uniqueGlobalTempTable = driver.GetGlobalTempTableName(table.Name, uniqueID);
                string uniqueTempTable = driver.GetLocalTempTableName(table.Name, uniqueID);
                string globalTempTableCmd = GetGlobalTempTableCmd(driver, table, uniqueGlobalTempTable);
                // When the table has no non-parameter columns, this sets uniqueTempTable to null
                // and returns an empty command, so the drop at the end is skipped.
                string tempTableCmd = GetLocalTempTableCmd(driver, table, ref uniqueTempTable);
                // The batch creates the local table, runs any extra SQL, executes the procedure
                // into the local table, copies the selected fields into the global table and drops
                // the local table.
                StringBuilder tempTableFillCmd = new StringBuilder();
                tempTableFillCmd.AppendLine(tempTableCmd);
                if (!string.IsNullOrEmpty(sqlCreateTable))
                    tempTableFillCmd.AppendLine(sqlCreateTable);
                tempTableFillCmd.AppendLine(driver.GetExecuteSpSql(uniqueTempTable, table.SqlName, StringToolkit.RemoveFirstChar(sqlStoredParameters)));
                tempTableFillCmd.AppendLine(driver.GetInsertInOuterTableSql(uniqueGlobalTempTable, uniqueTempTable, StringToolkit.RemoveFirstChar(sqlStoredSelectFields)));
                if (!string.IsNullOrEmpty(uniqueTempTable))
                    tempTableFillCmd.AppendLine(driver.GetDropTableSql(uniqueTempTable));

                // The global table must exist before the fill batch, because that batch inserts
                // into it.
                CreateGlobalTempTable(driver, globalTempTableCmd);
                FillGlobalTempTable(driver, tempTableFillCmd.ToString(), storedParameters);

                tempTable = new SpTempObjectInfo();
                tempTable.AddedMoment = DateTime.Now;
                tempTable.SomeFiltersNotSpecified = isParameterMissed;
                tempTable.TempTableName = uniqueGlobalTempTable;

                // If another thread stored an entry for the same key in the meantime, it is
                // replaced and the last table built wins.
                storedProcedureToTempTable.AddOrUpdate(spKey, tempTable, (key, oldVal) => tempTable);
            }
            else
                Log.WriteToLog(LogArea.Database, LogCommand.AddSimpleMessage, "Used existing temp table " + spKey);

            // Comes from the cached entry, so a reused table reports the flag from the moment it
            // was built.
            someFiltersNotSpecified = tempTable.SomeFiltersNotSpecified;

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "MSSQLStoredProcedureExecutor", "TempTableNameToUse", 
                            LogCommand.AddStringValue, "tempTable.TempTableName", tempTable.TempTableName);
            return tempTable.TempTableName;
        }

        /// <summary>
        /// If any table yields an empty name, the method returns false at once and the command is
        /// left unchanged, though someFiltersNotSpecified may already be true. Any exception is
        /// logged and also returns false. CommandText is assigned only as the final step. The out
        /// flag is true when any processed table reports a missing parameter.
        /// </summary>
        internal override bool ExterminateStoredProcedures(Driver driver, Report report, List<Table> storedProceduresTables, IDbCommand command,
            string uniqueID, out bool someFiltersNotSpecified)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "MSSQLStoredProcedureExecutor", "ExterminateStoredProcedures");
            someFiltersNotSpecified = false;
            try
            {
                // Falls back to the current context's report set when the report has no parent
                // set.
                ReportSet parentReportSet = !report.ParentReportSetEmpty ? report.ParentReportSet : AdHocContext.CurrentReportSet;
                string cmdText = driver.CloseSqlStatement(command.CommandText);
                List<Table> processedTables = new List<Table>();
                List<string> storedProceduresTempTableNames = new List<string>();
                foreach (Table spTable in storedProceduresTables)
                {
                    bool temp;
                    string tempTableName = TempTableNameToUse(driver, report, uniqueID, spTable, parentReportSet, out temp);
                    if(string.IsNullOrEmpty(tempTableName))
                        return false;
                    processedTables.Add(spTable);
                    storedProceduresTempTableNames.Add(tempTableName);
                    if (temp)
                        someFiltersNotSpecified = true;
                }
                // processedTables and the name list are filled in step, so index i pairs each
                // table with its temp table.
                for (int i = 0; i < storedProceduresTempTableNames.Count; ++i)
                    cmdText = driver.ReplaceStoredProcedureName(cmdText, processedTables[i], storedProceduresTempTableNames[i], null, null);
                cmdText = driver.ProcessMainSpSelect(cmdText);
                if (driver is IDirectFusionDriver)
                    cmdText = ((IDirectFusionDriver)driver).StripAliases(cmdText);
                command.CommandText = cmdText;
            }
            catch (Exception e)
            {
                Log.WriteError("Failed to exterminate stored procedures", e);
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "MSSQLStoredProcedureExecutor", "ExterminateStoredProcedures");
                return false;
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "MSSQLStoredProcedureExecutor", "ExterminateStoredProcedures");
            return true;
        }
    }
}
