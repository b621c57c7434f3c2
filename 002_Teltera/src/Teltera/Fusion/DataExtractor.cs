/*
 * Wraps a database Driver behind a logged, exception-catching API for reading schema metadata,
 * generating SQL and commands, and running queries into DataSets. Each call resolves its driver
 * either from the instance's underlyingDriver or from AdHocContext.Driver. Schema and query calls
 * open a DirectFusionDriverSwitcher, built from underlyingDriver and the visible-table list set by
 * SetVisibleTables, and work through its DriverToUse only inside that using block. Most internal
 * methods report failure through an out Exception plus a null, empty or false result instead of
 * throwing. Concrete subclasses supply dataset retrieval and injection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Teltera.AdHoc;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;
using ReportSet = Teltera.AdHoc.ReportSet;
using System.Linq;

namespace Teltera.Fusion
{
    /// <summary>
    /// Base class for all Data Extractors
    /// </summary>
    [Serializable]
    public abstract class DataExtractor
    {
        /// <summary>
        /// Holds the array reference passed to SetVisibleTables, not a copy, so later changes the
        /// caller makes to that array are seen here; it stays null until SetVisibleTables is called
        /// and is passed as-is to every DirectFusionDriverSwitcher this class creates.
        /// </summary>
        private string[] vdsForDriverCall;

        /// <summary>
        /// The underlying driver is currently used in the following scenario:
        /// someone deserializes DataExtractor from some place (possibly as HttpApplicationState value).
        /// For some reason, this DataExtractor gets reconnected to another database.
        /// OnDeserialized method on DataExtractor could set database connection info from driver deserialized.
        /// This seems redundant and inconsistent action.
        /// It's better to assume that driver in context may be changed, but internal db connection info will be changed also,
        /// using public API for this.
        /// </summary>
        protected Driver underlyingDriver;

        /// <summary>
        /// Abstract method to generate a dataset from a table name and a schema name.
        /// </summary>
        /// <param name="tableSchema">The table schema.</param>
        /// <param name="tableName">The table name.</param>
        /// <param name="dataSet">The generated data set.</param>
        /// <param name="error">An exception that may be returned.</param>
        /// <returns>True if successful otherwise false.</returns>
        public abstract bool RetrieveDataSet(string tableSchema, string tableName, out DataSet dataSet, out Exception error);

        /// <summary>
        /// Abstract method to inject a dataset in a table. 
        /// </summary>
        /// <param name="ds">The dataset to inject.</param>
        /// <param name="directConnection">External disposable connection, if NULL will be invoked GetDirect Connection.</param>
        /// <param name="schema">The resulting schema as an out parameter.</param>
        /// <returns>The ID of the injected dataset.</returns>
        public abstract string InjectDataSet(DataSet ds, IDbConnection directConnection, out string schema);

        /// <summary>
        /// Must be called before the schema, metadata and query methods if those switcher-based
        /// calls are to receive a visible-table list; passing null puts the field back to its unset
        /// state.
        /// </summary>
        public void SetVisibleTables(string[] visibleTablesList)
        {
            vdsForDriverCall = visibleTablesList;
        }

        /// <summary>
        /// Gets the direct connection.
        /// </summary>
        /// <returns></returns>
        public virtual IDbConnection GetDirectConnection()
        {
            // Each call returns a new, unopened connection from the resolved driver; the caller
            // owns it and is responsible for opening and disposing it.
            return UnderlyingOrContextDriver.CreateConnection();
        }

        /// <summary>
        /// Tests the direct connection.
        /// </summary>
        /// <returns></returns>
        public virtual string TestConnection()
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "DataExtractor", "TestConnection");
            // The result stays "OK" unless opening or closing throws, in which case the
            // exception's message replaces it, so callers compare against "OK" to detect success.
            string result = "OK";
            try
            {
                // Opening and then closing right away only proves that a connection can be
                // established; nothing is queried.
                var connection = GetDirectConnection();
                connection.Open();
                connection.Close();
            }
            catch (Exception exc)
            {
                Log.WriteError("TestConnection failed", exc);
                result = exc.Message;
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataExtractor", "TestConnection", LogCommand.AddStringValue, "result", result);

            return result;
        } //TestConnection

        /// <summary>
        /// Gets the Driver, that internally used by Data extractor.
        /// </summary>
        internal Driver UnderlyingOrContextDriver
        {
            get
            {
                // Falls back to the ambient AdHocContext driver whenever no driver has been
                // assigned to this instance, so the same extractor can follow the context driver
                // until underlyingDriver is set.
                return underlyingDriver ?? AdHocContext.Driver;
            }
        }

        /// <summary>
        /// Invalidates the client side schema cache.
        /// </summary>
        internal void InvalidateClientSideSchemaCache()
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "DataExtractor", "InvalidateClientSideSchemaCache");
            // The third switcher argument is true here and in the other schema and metadata reads,
            // and false in the query and SQL generation methods further down.
            using (DirectFusionDriverSwitcher dsw = new DirectFusionDriverSwitcher(underlyingDriver, vdsForDriverCall, true))
            {
                // The invalidation goes to the switcher's DriverToUse, which is valid only inside
                // this using block, so the call must stay within it.
                dsw.DriverToUse.InvalidateSchemaCacheLocal(true);
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataExtractor", "InvalidateClientSideSchemaCache");

        } //InvalidateClientSideSchemaCache

        /// <summary>
        /// Works like InvalidateClientSideSchemaCache but hands the given datasource names on to
        /// the driver instead of clearing the whole cache.
        /// </summary>
        internal void InvalidateClientSideDatasourcesInSchemaCache(string[] datasources)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "DataExtractor", "InvalidateClientSideDatasourcesInSchemaCache");
            using (DirectFusionDriverSwitcher dsw = new DirectFusionDriverSwitcher(underlyingDriver, vdsForDriverCall, true))
            {
                dsw.DriverToUse.InvalidateDatasourcesInSchemaCacheLocal(datasources);
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataExtractor", "InvalidateClientSideDatasourcesInSchemaCache");

        } //InvalidateClientSideDatasourcesInSchemaCache

        internal bool UseFourNodesNotation
        {
            get
            {
                // Reads the underlying driver, or the AdHocContext driver when there is none.
                return UnderlyingOrContextDriver.UseFourNodesNotation;
            }
        } //UseFourNodesNotation

        /// <summary>
        /// Gets the schema that this extractor can retrieve. 
        /// </summary>
        /// <returns>Every ExtractedTable returned in the list is populated with extraction information. Call ExtractionInformation on table to retrieve. 
        /// To convert to Report, populate it and send it to the mark framework, create a ExtractableTable and then an ExtractableReport from the ExtractionInformation on the table..</returns>
        public virtual List<ExtractedTable> GetSchema()
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "DataExtractor", "GetSchema");
            List<ExtractedTable> result;
            // The switcher is disposed only after the ExtractedTable list has been built, so the
            // table objects are read while DriverToUse is still in effect.
            using (DirectFusionDriverSwitcher dsw = new DirectFusionDriverSwitcher(underlyingDriver, vdsForDriverCall, true))
            {
                List<AdHoc.Database.Table> allTables = new List<AdHoc.Database.Table>();
                  DatabaseSchema dbSchema = dsw.DriverToUse.DatabaseSchema;
                  // The table read lock is held only while the table values are copied into a
                  // local list; ExtractedTable wrapping happens after the lock is released.
                  using (dbSchema.ReadLockTables)
                  {
                      // Cast throws if any value in the collection is not an AdHoc.Database.Table,
                      // and the catch-free method lets that exception reach the caller.
                      allTables.AddRange(dbSchema.Tables.AllValues.Cast<AdHoc.Database.Table>());
                  }

                // Each table yields exactly one ExtractedTable, in the order the collection
                // enumerates them; an empty schema yields an empty list, not null.
                result = new List<ExtractedTable>(
                allTables.Select(ds => new ExtractedTable(ds)));
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataExtractor", "GetSchema", LogCommand.AddExtractedTableListData, "result", result, false);
            return result;
        }

        /// <summary>
        /// Gets the constraints list which can be used by this data extractor.
        /// </summary>
        /// <returns></returns>
        public virtual List<ExtractedConstraint> GetConstraints(DatabaseSchema schema = null)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "DataExtractor", "GetConstraints");
            List<ExtractedConstraint> result;
            // The schema parameter is not read here; constraints always come from the switcher
            // driver's DatabaseSchema.
            using (DirectFusionDriverSwitcher dsw = new DirectFusionDriverSwitcher(underlyingDriver, vdsForDriverCall, true))
            {
                var allConstraints = new List<AdHoc.Database.Constraint>();
                DatabaseSchema dbSchema = dsw.DriverToUse.DatabaseSchema;
                using (dbSchema.ReadLockConstraints)
                {
                    // Constraints is enumerated through the non-generic IEnumerable before Cast,
                    // and the copy is taken under the constraints read lock so that enumeration
                    // runs only while the lock is held.
                    allConstraints.AddRange(((IEnumerable)dbSchema.Constraints).Cast<AdHoc.Database.Constraint>());
                }

                // Each ExtractedConstraint is given the switcher's DriverToUse, so it is built
                // inside the using block while that driver is still the active one.
                result = new List<ExtractedConstraint>(
                allConstraints.Select(c => new ExtractedConstraint(c,dsw.DriverToUse)) );
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataExtractor", "GetConstraints", LogCommand.AddExtractedConstraintListData, "result", result, false);
            return result;
        } //GetConstraints

        /// <summary>
        /// The stored procedure read lock is held only while the values are copied; any exception,
        /// including one from the switcher itself, is logged and returned through error with a null
        /// array.
        /// </summary>
        internal StoredProcedure[] GetAllStoredProcedures(out Exception error)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "DataExtractor", "GetStoredProcedures");
            error = null;
            StoredProcedure[] result;
            try
            {
                using (DirectFusionDriverSwitcher dsw = new DirectFusionDriverSwitcher(underlyingDriver, vdsForDriverCall, true))
                {
                    List<StoredProcedure> allSps = new List<StoredProcedure>();
                    DatabaseSchema dbSchema = dsw.DriverToUse.DatabaseSchema;
                    using (dbSchema.ReadLockStoredProcs)
                    {
                        allSps.AddRange(dbSchema.StoredProcedureCollection.AllValues.Cast<StoredProcedure>());
                    }

                    // The result array is sized from the copied list, so a schema with no stored
                    // procedures gives a zero-length array, not null.
                    result = new StoredProcedure[allSps.Count];
                    for (int i = 0; i < allSps.Count; i++)
                    {
                        // New StoredProcedure objects carrying only name, schema, package and
                        // created date are created, so callers receive instances separate from the
                        // ones held in the schema.
                        result[i] = new StoredProcedure(allSps[i].Name, allSps[i].Schema, allSps[i].Package, allSps[i].CreatedDate);
                    }

                } //using dsw
            }
            catch (Exception exc)
            {
                Log.WriteError("", exc);
                // On failure result is null, unlike GetParams and GetColumns, which return empty
                // arrays.
                error = exc; result = null;
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataExtractor", "GetStoredProcedures", LogCommand.AddVariableBaseDesc, "result", result, false);
            return result;
        } //GetStoredProcedures

        internal Param[] GetParams(string spFullName, out Exception error)
        {
            error = null;
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "DataExtractor", "GetParams", LogCommand.AddStringValue, "spFullName", spFullName);
            List<Param> result = new List<Param>();
            try
            {
                StoredProcedure sp;
                using (DirectFusionDriverSwitcher dsw = new DirectFusionDriverSwitcher(underlyingDriver, vdsForDriverCall, true))
                {
                    // Metadata is pulled inside the switcher scope, but the parameters are read
                    // from sp after the switcher has been disposed.
                    sp = dsw.DriverToUse.PullSpMetadataForcibly(spFullName);
                } //using dsw
                // If the pull returns null, dereferencing sp throws, and the catch below turns
                // that into an empty array with error set.
                foreach (Param param in sp.Params.AllValues)
                {
                    // Each parameter is rebuilt from name, direction flag, SQL type and column
                    // type, so the returned Param objects are separate from those held by the
                    // stored procedure.
                    result.Add(new Param(param.Name, param.IsOut, param.SqlType, param.DBColumnType));
                }
            }
            catch (Exception exc)
            {
                Log.WriteError("", exc);
                // Any parameters added before the failure are discarded; the caller gets an empty
                // array and must check error to tell a failure apart from a procedure with no
                // parameters.
                error = exc; result = new List<Param>();
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataExtractor", "GetParams", LogCommand.AddStringValue, "result.Count", result.Count.ToString());
            return result.ToArray();
        } //GetParams

        internal Column[] GetColumns(string spFullName, out Exception error)
        {
            error = null;
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "DataExtractor", "GetColumns", LogCommand.AddStringValue, "spFullName", spFullName);
            List<Column> result = new List<Column>();
            try
            {
                StoredProcedure sp;
                using (DirectFusionDriverSwitcher dsw = new DirectFusionDriverSwitcher(underlyingDriver, vdsForDriverCall, true))
                {
                    // Uses the same forced metadata pull as GetParams, so every call to either
                    // method goes back to the driver rather than reading the schema copy.
                    sp = dsw.DriverToUse.PullSpMetadataForcibly(spFullName);
                } //using dsw
                foreach (Column column in sp.Columns.AllValues)
                {
                    // Only name, SQL type and native type are carried into each new Column.
                    result.Add(new Column(column.Name, column.SqlType, column.NativeType));
                }
            }
            catch (Exception exc)
            {
                Log.WriteError("", exc);
                // As in GetParams, a failure yields an empty array plus error, never null.
                error = exc; result = new List<Column>();
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataExtractor", "GetColumns", LogCommand.AddStringValue, "result.Count", result.Count.ToString());
            return result.ToArray();
        } //GetColumns

        /// <summary>
        /// Gets the Version info from Data Extractor.
        /// </summary>
        /// <returns></returns>
        public virtual string GetVersion()
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "DataExtractor", "GetVersion");
            // Throws if the resolved driver's Version is null, since there is no catch here.
            string result = UnderlyingOrContextDriver.Version.ToString();
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataExtractor", "GetVersion", LogCommand.AddStringValue, "version", result);
            return result;
        }

        /// <summary>
        /// Gets the schema that this extractor can retrieve. 
        /// </summary>
        /// <returns>Every ExtractedTable returned in the list is populated with extraction information. Call ExtractionInformation on table to retrieve. 
        /// To convert to Report, populate it and send it to the mark framework, create a ExtractableTable and then an ExtractableReport from the ExtractionInformation on the table..</returns>
        [Obsolete("Not needed anymore as a result of fusion development. Will be removed soon.")]
        public virtual List<ExtractedColumn> GetColumns(Dictionary<string, TableItem> allTablesWithColumnsByName, ExtractedTable table)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "DataExtractor", "GetColumns", LogCommand.AddExtractedTableData, "table", table, false);
            List<ExtractedColumn> result = new List<ExtractedColumn>();
            IList<ColumnItem> columnsToEnum = null;

            TableItem tableItem;
            // Builds the dictionary key as lower-case schema, the \x07 character, then lower-case
            // parent or table name; for schema "Sales" and name "Orders" with no ParentName the
            // key is "sales" + "\x07" + "orders", and a table with a ParentName looks up its
            // parent's columns.
            string key = table.Schema.ToLowerInvariant() + "\x07" + (table.ParentName ?? table.Name).ToLowerInvariant();
            if (allTablesWithColumnsByName.TryGetValue(key, out tableItem))
            {
                columnsToEnum = tableItem.Columns;
            }

            // A missing key leaves columnsToEnum null, and the method returns an empty list.
            if (columnsToEnum != null)
            {
                foreach (ColumnItem column in columnsToEnum)
                {
                    ColumnItem col = column;
                    ExtractedColumn c = new ExtractedColumn();
                    c.Name = col.Name;
                    c.DbType = col.DbType;
                    // SqlType is stored as its string form, while DbType is copied unchanged.
                    c.SqlType = col.SqlType.ToString();
                    result.Add(c);
                }
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataExtractor", "GetColumns", LogCommand.AddExtractedColumnListData, "result", result, false);
            return result;
        }

        /// <summary>
        /// Returns the Minimum and Maximum dates from the give columns, use "yyyy-mm-dd hh24:mi:ss" for Format.
        /// </summary>
        /// <param name="dateTimeColumns">The columns to look at.</param>
        /// <param name="minDate">Out parameter representing the min date.</param>
        /// <param name="maxDate">Out parameter representing the max date.</param>
        /// <param name="error">An exception that may be returned.</param>
        /// <returns></returns>
        public virtual bool GetMinMax(IDictionary<string, IList<string>> dateTimeColumns, out DateTime minDate, out DateTime maxDate, out Exception error)
        {
            // The starting values are reversed extremes, minimum at DateTime.MaxValue and maximum
            // at DateTime.MinValue; the driver's out arguments overwrite them on success.
            maxDate = DateTime.MinValue;
            minDate = DateTime.MaxValue;
            bool success = true;
            error = null;
            try
            {
                // minDate and maxDate are passed straight through as out arguments, so if the
                // driver throws, they keep whatever the driver had assigned before the throw, or
                // the starting values if it assigned nothing.
                UnderlyingOrContextDriver.GetMinMax(dateTimeColumns, out minDate, out maxDate);
            }
            catch (Exception ex)
            {
                // The error log records the requested column dictionary, and the method returns
                // false with the exception in error.
                Log.WriteError(Log.AddVariableBaseDesc("dateTimeColumns", dateTimeColumns, false), ex);
                error = ex;
                success = false;
            }
            return success;
        }


        /// <summary>
        /// Gets the database platform instance.
        /// </summary>
        /// <returns>Database Platform instance</returns>
        public virtual string GetInstance()
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "DataExtractor", "GetInstance");
            // No catch here, so driver exceptions from GetInstance propagate to the caller, as
            // they also do in GetDatabase.
            string result = UnderlyingOrContextDriver.GetInstance();
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataExtractor", "GetInstance", LogCommand.AddStringValue, "result", result);
            return result;
        } //GetInstance

        /// <summary>
        /// Gets the database name.
        /// </summary>
        /// <returns>Database or Schema name</returns>
        public virtual string GetDatabase()
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "DataExtractor", "GetDatabase");
            string result = UnderlyingOrContextDriver.GetDatabase();
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataExtractor", "GetDatabase", LogCommand.AddStringValue, "result", result);
            return result;
        } //GetDatabase

        internal SqlObjectParameter[] GetFunctionMetadata(string name, out bool isScalar, out Exception error)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "DataExtractor", "GetFunctionMetadata", LogCommand.AddStringValue, "name", name);
            error = null;
            isScalar = false;
            SqlObjectParameter[] result;
            try
            {
                // isScalar is reset to false beforehand so it has a defined value if the driver
                // throws before assigning it.
                result = UnderlyingOrContextDriver.GetFunctionMetadata(name, out isScalar);
            }
            catch (Exception exc)
            {
                Log.WriteError(Log.AddStringValue("name", name), exc);
                error = exc; result = null;
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataExtractor", "GetFunctionMetadata", LogCommand.AddVariableBaseDesc, "result", result, false);
            return result;
        } //GetFunctionMetadata

        internal void GetFunctionSchemaAndName(string inName, out string name, out string schema, out Exception error)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "DataExtractor", "GetFunctionSchemaAndName", LogCommand.AddStringValue, "inName", inName);
            error = null;
            try
            {
                // name and schema are assigned by the driver on success; the catch sets both to
                // null so they are always defined on return.
                UnderlyingOrContextDriver.GetFunctionSchemaAndName(inName, out name, out schema);
            }
            catch (Exception exc)
            {
                Log.WriteError(Log.AddStringValue("inName", inName), exc);
                error = exc; name = null; schema = null;
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataExtractor", "GetMetaData", LogCommand.AddStringValue, "name", name, LogCommand.AddStringValue, "schema", schema);
        }

        /// <summary>
        /// Gets the table dataset using the command txt, command type and parameters on the table. May include nested data. 
        /// </summary>
        /// <param name="descriptor">The extraction information.</param>
        /// <param name="dataSet">Returns the DataSet from the table.</param>
        /// <param name="error">The exception (if any).</param>
        /// <returns>True on success.</returns>
        internal bool GetDataSet(DataExtractionDescriptor descriptor, out DataSet dataSet, out Exception error)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "DataExtractor", "GetDataSet", LogCommand.AddVariableBaseDesc, "descriptor", descriptor, false);
            // dataSet starts as an empty DataSet, so a null descriptor or an exception still
            // leaves the caller a non-null, empty DataSet alongside false.
            error = null; dataSet = new DataSet();
            if (descriptor == null)
            {
                error = new Exception("Failed to generate or parse query");
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataExtractor", "GetDataSet");
                return false;
            }
            bool success = true;
            try
            {
                // The switcher wraps command generation and execution together, so both use the
                // same DriverToUse.
                using (DirectFusionDriverSwitcher dsw = new DirectFusionDriverSwitcher(underlyingDriver, vdsForDriverCall, false))
                {
                    IDbCommand command = null;
                    // A non-empty serialized native command takes priority; only when it is absent
                    // is a command generated from descriptor.Method.
                    if (String.IsNullOrEmpty(descriptor.SerializedNativeSqlCommand))
                    {
                        // Only Third and Fourth assign command here; for First and Second, command
                        // remains null when it reaches the execution calls below.
                        switch (descriptor.Method)
                        {
                            case GenerateCommandMethod.First:
                                break;
                            case GenerateCommandMethod.Second:
                                break;
                            case GenerateCommandMethod.Third: //GenerateCommand
                                command = dsw.DriverToUse.GenerateCommand(ref descriptor.Report, descriptor.GrandTotalCommand);
                                break;
                            case GenerateCommandMethod.Fourth: //GenerateTotalsCommand
                                command = dsw.DriverToUse.GenerateTotalsCommand(ref descriptor.Report, descriptor.FirstIgnored);
                                break;
                        }
                        // The descriptor's ReportSet is written into the shared AdHocContext
                        // before execution, and it stays there after this method returns.
                        AdHocContext.CurrentReportSet = descriptor.ReportSet;
                        bool againstStoredProc = false;
                        // The loop does not stop at the first match: any joined table whose
                        // DbTable is a stored procedure switches execution to the DataTable path.
                        foreach (Teltera.AdHoc.JoinedTable jt in descriptor.ReportSet.JoinedTables)
                        {
                            if (jt.DbTable.Type == TableType.StoredProcedure)
                            {
                                againstStoredProc = true;
                            }
                        }
                        Log.WriteToLog(LogArea.Database, LogCommand.AddVariableBaseDesc, "againstStoredProc", againstStoredProc, true, LogCommand.AddIDbCommandData, "generatedSqlCommand", command);
                        if (againstStoredProc)
                        {
                            // On the stored procedure path the result is the DataSet that owns the
                            // returned DataTable.
                            dataSet = dsw.DriverToUse.GetDataTable(descriptor.Report, command).DataSet;
                        }
                        else
                        {
                            // Non-procedure reports pass the report name as the second GetDataSet
                            // argument, matching the reportPart parameter in the overload below.
                            dataSet = dsw.DriverToUse.GetDataSet(command, descriptor.Report.Name);
                        }
                    }
                    else
                    {
                        // The serialized command is rebuilt against DriverToUse and executed
                        // without a report name.
                        command = SerializationToolkit.DeserializeIDbCommand(descriptor.SerializedNativeSqlCommand, dsw.DriverToUse);
                        Log.WriteToLog(LogArea.Database, LogCommand.AddIDbCommandData, "nativeSqlCommand", command);
                        dataSet = dsw.DriverToUse.GetDataSet(command);
                    }
                }
            }
            catch (Exception exc)
            {
                // The report is logged with the error, then false is returned; dataSet keeps
                // whatever value it held when the exception occurred.
                Log.WriteError(Log.AddReportData("report", descriptor.Report), exc);
                error = exc;
                success = false;
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataExtractor", "GetDataSet", LogCommand.AddVariableBaseDesc, "result", success, false);
            return success;
        } //GetDataSet

        /// <summary>
        /// Gets the dataset with the specified command.
        /// </summary>
        /// <param name="command">may be SQL, may reference a stored proc, may be any kind of db command</param>
        /// <param name="reportPart">Is needed for correct column names handling for join purposes</param>
        /// <param name="error">On exit null, if the method was invoked ithout problems; otherwise an Exception</param>
        /// <returns>DataSet</returns>
        internal DataSet GetDataSet(IDbCommand command, string reportPart, out Exception error)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "DataExtractor", "GetDataSet", LogCommand.AddStringValue, "reportPart", reportPart, LogCommand.AddIDbCommandData, "command", command);
            error = null;
            DataSet result;
            try
            {
                // Runs directly on the resolved driver without a DirectFusionDriverSwitcher,
                // unlike the descriptor-based GetDataSet.
                result = UnderlyingOrContextDriver.GetDataSet(command, reportPart);
            }
            catch (Exception exc)
            {
                Log.WriteError(Log.AddStringValue("reportPart", reportPart) + Log.AddIDbCommandData("command", command), exc);
                error = exc; result = null;
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataExtractor", "GetDataSet");
            return result;
        } //GetDataSet for command and table name
        
        /// <summary>
        /// Gets the table datatable using the command txt, command type and parameters on the table. May include nested data. 
        /// </summary>
        /// <param name="command">SP or text is the command type.</param>
        /// <param name="error">The exception (if any).</param>
        /// <param name="report">Current Report instance.</param>
        /// <returns>Datatable for a given command.</returns>
        internal DataTable GetDataTable(Report report, IDbCommand command, out Exception error)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "DataExtractor", "GetDataSet", LogCommand.AddIDbCommandData, "command", command, LogCommand.AddReportData, "report", report);
            error = null;
            DataTable result;
            try
            {
                // Wrapped in a switcher with false as the third argument, like the other query
                // calls, and the DataTable is produced before the switcher is disposed.
                using (DirectFusionDriverSwitcher dsw = new DirectFusionDriverSwitcher(underlyingDriver, vdsForDriverCall, false))
                {
                    result = dsw.DriverToUse.GetDataTable(report, command);
                }
            }
            catch (Exception exc)
            {
                Log.WriteError(Log.AddIDbCommandData("command", command) + Log.AddReportData("report", report), exc);
                error = exc; result = null;
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataExtractor", "GetDataSet");
            return result;
        } //GetDataSet
                
        internal bool GetRealSql(DataExtractionDescriptor descriptor, out string sql, out Exception error)
        {
            // sql starts as the empty string, so a null descriptor, a failure, or a method that
            // produces no SQL all return "".
            error = null; sql = "";
            if (descriptor == null)
            {
                error = new Exception("Failed to generate or parse query");
                return false;
            }
            bool success = true;
            try
            {
                using (DirectFusionDriverSwitcher dsw = new DirectFusionDriverSwitcher(underlyingDriver, vdsForDriverCall, false))
                {
                    IList param; //not needed here
                    // Only First and Second write SQL; Third and Fourth leave sql empty and still
                    // return true. The parameter list is discarded.
                    switch (descriptor.Method)
                    {
                        case GenerateCommandMethod.First: //GenerateSql
                            dsw.DriverToUse.GenerateSQL(ref descriptor.Report, descriptor.IncludeParams, ref sql, out param);
                            break;
                        case GenerateCommandMethod.Second: //GenerateTotalsSql
                            dsw.DriverToUse.GenerateTotalsSQL(ref descriptor.Report, descriptor.IncludeParams, ref sql, out param);
                            break;
                        case GenerateCommandMethod.Third: //GenerateCommand
                            break;
                        case GenerateCommandMethod.Fourth: //GenerateTotalsCommand
                            break;
                    }
                }
            }
            catch (Exception exc)
            {
                Log.WriteError(Log.AddReportData("report", descriptor.Report), exc);
                error = exc;
                success = false;
            }
            return success;
        } //GetRealSql
        
        /// <summary>
        /// On success param comes from the driver; on failure it is set to null, while sql keeps
        /// whatever value it held when the exception was thrown, which the exit log then records.
        /// </summary>
        internal void GenerateSql(ref Report report, bool includeParams, ref string sql, out IList param, out Exception error)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "DataExtractor", "GenerateSql", LogCommand.AddVariableBaseDesc, "includeParams", includeParams, true, LogCommand.AddReportData, "report", report);
            error = null;
            try
            {
                using (DirectFusionDriverSwitcher dsw = new DirectFusionDriverSwitcher(underlyingDriver, vdsForDriverCall, false))
                {
                    dsw.DriverToUse.GenerateSQL(ref report, includeParams, ref sql, out param);
                }
            }
            catch (Exception exc)
            {
                Log.WriteError(Log.AddVariableBaseDesc("includeParams", includeParams, true) + Log.AddReportData("report", report), exc);
                error = exc; param = null;
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataExtractor", "GenerateSql", LogCommand.AddStringValue, "sql", sql);
        } //GenerateSql
        
        /// <summary>
        /// Mirrors GenerateSql but calls the driver's totals SQL generator; both pass report by
        /// ref, so the driver may replace the caller's Report instance.
        /// </summary>
        internal void GenerateTotalsSql(ref Report report, bool includeParams, ref string sql, out IList param, out Exception error)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "DataExtractor", "GenerateTotalsSql", LogCommand.AddVariableBaseDesc, "includeParams", includeParams, true, LogCommand.AddReportData, "report", report);
            error = null;
            try
            {
                using (DirectFusionDriverSwitcher dsw = new DirectFusionDriverSwitcher(underlyingDriver, vdsForDriverCall, false))
                {
                    dsw.DriverToUse.GenerateTotalsSQL(ref report, includeParams, ref sql, out param);
                }
            }
            catch (Exception exc)
            {
                Log.WriteError(Log.AddVariableBaseDesc("includeParams", includeParams, true) + Log.AddReportData("report", report), exc);
                error = exc; param = null;
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataExtractor", "GenerateTotalsSql", LogCommand.AddStringValue, "sql", sql);
        } //GenerateTotalsSql
        
        /// <summary>
        /// Returns the driver-built command, or null with error set; report is passed by ref and
        /// may be replaced by the driver.
        /// </summary>
        internal IDbCommand GenerateCommand(ref Report report, bool grandTotalCommand,out Exception error)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "DataExtractor", "GenerateCommand", LogCommand.AddVariableBaseDesc, "grandTotalCommand", grandTotalCommand, true, LogCommand.AddReportData, "report", report);
            error = null;
            IDbCommand result;
            try
            {
                using (DirectFusionDriverSwitcher dsw = new DirectFusionDriverSwitcher(underlyingDriver, vdsForDriverCall, false))
                {
                    result = dsw.DriverToUse.GenerateCommand(ref report, grandTotalCommand);
                }
            }
            catch (Exception exc)
            {
                Log.WriteError(Log.AddVariableBaseDesc("grandTotalCommand", grandTotalCommand, true) + Log.AddReportData("report", report), exc);
                error = exc; result = null;
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataExtractor", "GenerateCommand", LogCommand.AddIDbCommandData, "result", result);
            return result;
        } //GenerateCommand
        
        /// <summary>
        /// Mirrors GenerateCommand for totals, passing firstIgnored through to the driver
        /// unchanged; on failure the result is null and the exception is in error.
        /// </summary>
        internal IDbCommand GenerateTotalsCommand(ref Report report, int firstIgnored,out Exception error)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "DataExtractor", "GenerateTotalsCommand", LogCommand.AddVariableBaseDesc, "firstIgnored", firstIgnored, true, LogCommand.AddReportData, "report", report);
            error = null;
            IDbCommand result;
            try
            {
                using (DirectFusionDriverSwitcher dsw = new DirectFusionDriverSwitcher(underlyingDriver, vdsForDriverCall, false))
                {
                    result = dsw.DriverToUse.GenerateTotalsCommand(ref report, firstIgnored);
                }
            }
            catch (Exception exc)
            {
                Log.WriteError(Log.AddVariableBaseDesc("firstIgnored", firstIgnored, true) + Log.AddReportData("report", report), exc);
                error = exc; result = null;
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DataExtractor", "GenerateTotalsCommand", LogCommand.AddIDbCommandData, "result", result);
            return result;
        } //GenerateTotalsCommand

    } //abstract class DataExtractor

} //namespace
