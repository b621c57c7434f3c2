/*
 * Builds database commands that run stored procedures through temporary tables and supplies the
 * driver's view of the database schema. GetStoredProceduresCommand wraps a report query with
 * create, fill and drop statements for each stored procedure it reads. For a single procedure it
 * may swap all of that for a direct call. DatabaseSchema serves the schema from a per-user store,
 * the shared application cache or GetOperativeSchema, which keeps one extracted copy per HTTP
 * request in operativeVolatileSchema and requestOperativeId. EnsureSchemaCacheIntegrity and the
 * Invalidate methods add or drop tables, stored procedures and constraints, and reuse
 * stored-procedure metadata from a disk cache when it is still current. Cache entries are found by
 * the marker strings built into their keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Serialization;
using System.Management;
using System.Runtime.CompilerServices;
using System.Web;
using Teltera.AdHoc.Toolkits;
using System.Web.Caching;
using System.Text;
using Teltera.Fusion;


namespace Teltera.AdHoc.Database
{
    public abstract partial class Driver
    {
        /// <summary>
        /// Applies every pair in NativeTypesOverrides to the type name as a plain substring
        /// replacement, in the dictionary's enumeration order.
        /// </summary>
        internal string FixDbType(string dbType)
        {
            // Each replacement works on the output of the ones before it, so a value written by
            // one override can be matched by a later key.
            foreach (var change in NativeTypesOverrides)
            {
                dbType = dbType.Replace(change.Key, change.Value);
            }
            return dbType;
        }

        #region Raw stored procedure execution

        /// <summary>
        /// Rewrites the command so that each stored procedure in storedProceduresTables runs into
        /// temporary tables first. The original statement then selects from those tables, and they
        /// are dropped at the end. shortSpExec reports whether the command was replaced by a direct
        /// procedure call, and columnsReorderingRequired whether the caller must reorder result
        /// columns to match the report fields.
        /// </summary>
        public virtual IDbCommand GetStoredProceduresCommand(Report report, List<Table> storedProceduresTables, IDbCommand command, string uniqueID, bool forceFullStructure, ref bool shortSpExec, out bool someFiltersNotSpecified, out bool columnsReorderingRequired)
        {
            shortSpExec = false;
            // Parameter values come from the report's own report set, or from the current
            // context's set when the report has none.
            var repSet = report.ParentReportSetEmpty ? AdHocContext.CurrentReportSet : report.ParentReportSet;

            var commandText = new StringBuilder();
            var createTables = new StringBuilder();
            var dropTables = new StringBuilder();

            someFiltersNotSpecified = false;
            columnsReorderingRequired = false;

            // The original statement is closed before any procedure names inside it are replaced.
            // The result then goes between the create block and the drop block.
            var originalCommandText = CloseSqlStatement(command.CommandText);
            var parameters = new List<IDataParameter>();
            //key for procedure names replacement
            var renamingDict = new Dictionary<string, string>();
            // processIndex starts at 1 for the first table and is passed to PreProcessParameters
            // for each table.
            var processIndex = 0;
            var tableFieldsString = "";

            foreach (var table in storedProceduresTables)
            {
                processIndex++;
                tableFieldsString = "";
                var executeSpInserts = "";

                // The temp table name is derived from the table name and uniqueID, so separate
                // executions get separate table names.
                var tempActualTableName = GetLocalTempTableName(table.Name, uniqueID);
                Log.WriteToLog(LogArea.Database, LogCommand.AddStringValue, "start_uniqueTable", tempActualTableName);

                // GetLocalTempTableCmd may change tempIterationTableName through ref. If it comes
                // back empty, no drop statement is written for it below.
                var tempIterationTableName = tempActualTableName;
                var catchAllTable = StoredProcedureExecutorBase.GetGlobalTempTableCmd(this, table, tempActualTableName);
                var inMemoryTableName = StoredProcedureExecutorBase.GetLocalTempTableCmd(this, table, ref tempIterationTableName);

                var createTablesSbCurrentLocal = new StringBuilder();
                createTablesSbCurrentLocal.AppendLine(catchAllTable);
                createTablesSbCurrentLocal.AppendLine(inMemoryTableName);

                var paramCounter = 0;
                var tableParams = GetSpParams(table);
                // Fills the shared parameter list, renamingDict, the field and insert lists, and
                // extra create statements for this table. It also sets someFiltersNotSpecified
                // when a procedure parameter gets no filter value.
                PreProcessParameters(table, repSet, report, tableParams, parameters, renamingDict, ref someFiltersNotSpecified, ref tableFieldsString, ref executeSpInserts, ref createTablesSbCurrentLocal, ref paramCounter, processIndex);

                // The procedure runs into the per-iteration table and its rows are copied into the
                // outer table. The first character of each accumulated list is dropped before it
                // is used.
                createTablesSbCurrentLocal.AppendLine(GetExecuteSpSql(tempIterationTableName, table.SqlName, StringToolkit.RemoveFirstChar(tableFieldsString)));
                createTablesSbCurrentLocal.AppendLine(GetInsertInOuterTableSql(tempActualTableName, tempIterationTableName, StringToolkit.RemoveFirstChar(executeSpInserts)));

                // Occurrences of the procedure in the original statement are pointed at the outer
                // temp table. renamingDict carries the replacements made for earlier tables.
                originalCommandText = ReplaceStoredProcedureName(originalCommandText, table, tempActualTableName, StringToolkit.RemoveFirstChar(tableFieldsString), renamingDict);

                var dropTablesSbCurrentLocal = new StringBuilder();
                dropTablesSbCurrentLocal.AppendLine(GetDropTableSql(tempActualTableName));
                if (!string.IsNullOrEmpty(tempIterationTableName))
                {
                    dropTablesSbCurrentLocal.AppendLine(GetDropTableSql(tempIterationTableName));
                }

                Log.WriteToLog(LogArea.Database, LogCommand.AddStringValue, "finish_uniqueTable", tempActualTableName);

                Log.WriteToLog(LogArea.Database, LogCommand.AddVariableBaseDesc, "sbCreateTableCurrent", createTablesSbCurrentLocal, true);
                Log.WriteToLog(LogArea.Database, LogCommand.AddVariableBaseDesc, "sbDropTableCurrent", dropTablesSbCurrentLocal, true);

                // Create blocks are appended in table order, but each new drop block is placed
                // before the earlier ones. With tables A then B, the command creates A, creates B,
                // selects, then drops B, then drops A.
                createTables.Append(createTablesSbCurrentLocal);
                dropTablesSbCurrentLocal.Append(dropTables);
                dropTables = dropTablesSbCurrentLocal;
            }
            // Final layout is: all creates, then the rewritten select, then all drops.
            commandText.Append(createTables);
            commandText.AppendLine(ProcessMainSpSelect(originalCommandText));
            Log.WriteToLog(LogArea.Database, LogCommand.AddStringValue, "commandText", originalCommandText);

            commandText.Append(dropTables);

            command.CommandText = commandText.ToString();

            // In case when we need only one stored procedure output do some things that increase performance
            if (!forceFullStructure && report.GetCombinedJoinedTables().Count == 1 && storedProceduresTables.Count == 1)
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddStringValue, "GetDataTable", "special treatment for single stored procedure start");

                // This branch needs exactly one joined table and one procedure, so index 0 is the
                // only procedure.
                var storedProcedure = storedProceduresTables[0];

                // Report filters take priority, and the report set's filters are used only when
                // the report has none. With no filters at all, the short path starts as possible.
                var filtersOfInterest = report.Filters;
                if(filtersOfInterest == null || filtersOfInterest.Count == 0)
                {
                    filtersOfInterest = repSet.Filters;
                }
                shortSpExec = (filtersOfInterest == null || filtersOfInterest.Count == 0);

                //if all filters are param_ than we don't have to use temp table and can query our SP directly
                //without any many selects
                foreach (var filter in filtersOfInterest)
                {
                    // Each filter must sit on a procedure parameter column, named with the PARAM_
                    // prefix. The first filter that does not clears the flag and ends the loop.
                    shortSpExec = (filter.DbColumn != null && filter.DbColumn.Name.StartsWith("PARAM_"));
                    if (!shortSpExec)
                    {
                        break;
                    }
                }

                if (shortSpExec)
                {
                    //if fields don't contain any Aggregation functions
                    // that we can execute sp against SP straight forward
                    foreach (Field field in report.Fields)
                    {
                        // Every field must report HasNoneAggregateFunction, and the first field
                        // that does not ends the check.
                        shortSpExec = field.HasNoneAggregateFunction;
                        if (!shortSpExec)
                        {
                            break;
                        }
                    }
                }

                if (shortSpExec)
                {
                    // Holds the column full names seen so far. A column selected a second time
                    // turns off both the short path and reordering.
                    var fieldNamesProcessed = new HashSet<string>();
                    //check for order and parameter
                    //shortSpExec is reused to keep both ordering and parameter check result 
                    //if order is specified then we can't use short sp exec
                    for (int i = 0; i < report.Fields.Count && shortSpExec; i++)
                    {
                        // Any ordered field rules out the direct call, because that call returns
                        // rows as the procedure produces them.
                        if (report.Fields[i].OrderType != OrderType.NONE)
                        {
                            shortSpExec = false;
                            break;
                        }

                        //if sp parameter is directly selected then we can't use fast exec of sp
                        if (report.Fields[i].DbColumn != null)
                        {
                            // Selecting a PARAM_ column makes shortSpExec false, but the loop
                            // still continues. The loop condition then stops at the next index.
                            shortSpExec = !report.Fields[i].DbColumn.Name.StartsWith("PARAM_");
                            // Report fields are compared with procedure columns by position, so
                            // field i is matched to column i. A field beyond the procedure's last
                            // column counts as needing reordering.
                            columnsReorderingRequired = columnsReorderingRequired || i >= storedProcedure.Columns.Count || (report.Fields[i].DbColumn.FullName != storedProcedure.Columns[i].FullName);
                            // When the column is new, the loop moves on to the next field. A
                            // repeated column falls through, resets both flags and breaks.
                            if (fieldNamesProcessed.Add(report.Fields[i].DbColumn.FullName))
                            {
                                continue;
                            }
                            columnsReorderingRequired = false;
                            shortSpExec = false;
                        }
                        else
                        {
                            shortSpExec = false;
                        }
                        // A field with no column, or a repeated column, ends the scan here.
                        break;
                    }
                }

                // Further rules for the short path: the ForEqualsSelect volatile option must not
                // be set, no grand totals, and no DISTINCT. Any field with an operator or a
                // non-empty coefficient also rules it out.
                if (shortSpExec && (report.ParentReportSet == null || !Utility.GetBool(report.ParentReportSet.GetVolatileOption(StandardVolatileOption.ForEqualsSelect)))
                    && !report.AddGrandTotals && !report.Distinct)
                {
                    shortSpExec = !report.Fields.Any(f => f.Operator != FieldOperator.None || !string.IsNullOrEmpty(f.Coefficient));
                }
                else
                {
                    shortSpExec = false;
                }

                // The temp-table command built above is discarded and replaced by a direct
                // execution of the procedure with the same field list. Any parameters already on
                // the command are cleared.
                if (shortSpExec)
                {
                    command.CommandText = GetExecuteSpShortSql(storedProcedure.SqlName, StringToolkit.RemoveFirstChar(tableFieldsString));
                    command.Parameters.Clear();
                }
                else
                {
                    // Reordering only matters when the direct call is used, so it is reset
                    // whenever the full command is kept.
                    columnsReorderingRequired = false;
                }

                Log.WriteToLog(LogArea.Database, LogCommand.AddVariableBaseDesc, "shortSpExec", shortSpExec, true, LogCommand.AddIDbCommandData, "command2", command);
                Log.WriteToLog(LogArea.Database, LogCommand.AddStringValue, "GetDataTable", "special treatment for single stored procedure finish");
            }
            // Parameters collected from all tables are attached after the clearing above, so the
            // direct-call command receives them as well.
            foreach (var param in parameters)
            {
                command.Parameters.Add(param);
            }
            // Drivers that implement IDirectFusionDriver have aliases stripped from the finished
            // command text.
            if (this is Teltera.Fusion.IDirectFusionDriver)
            {
                command.CommandText = ((IDirectFusionDriver)this).StripAliases(command.CommandText);
            }
            return command;
        }

        /// <summary>
        /// Reports whether a SQL type counts as numeric here: integer sizes, money types, byte
        /// types, Boolean, decimal and floating point. Every other value, Unknown included, gives
        /// false.
        /// </summary>
        private static bool ParamTypeNumeric(SqlType type)
        {
            switch (type)
            {
                case SqlType.Int16:
                case SqlType.Int32:
                case SqlType.Int64:
                case SqlType.Money:
                case SqlType.SmallMoney:
                case SqlType.SByte:
                case SqlType.Boolean:
                case SqlType.Byte:
                case SqlType.Decimal:
                case SqlType.Double:
                case SqlType.Float:
                    {
                        return true;
                    }
                default:
                    {
                        return false;
                    }
            }
        }

        #endregion

        #region Temporary structures

        /// <summary>
        /// The base driver has no temporary tables and returns null. Overrides can resolve names of
        /// temporary structures.
        /// </summary>
        public virtual Table GetTemporaryTableByName(string name)
        {
            return null;
        }

        /// <summary>
        /// Like GetTemporaryTableByName, the base driver returns null for every name.
        /// </summary>
        public virtual Column GetTemporaryColumnByName(string name)
        {
            return null;
        }

        #endregion

        #region Metadata

        /// <summary>
        /// Returns backend-viewable schema in its current state.
        /// Lightweight version, usable for fake or temporary drivers like ForMetadataOnly.
        /// </summary>
        private DatabaseSchema GetOperativeSchema
        {
            // Keeps one extracted schema per HTTP request and extracts afresh on every call when
            // there is no request.
            get
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "Driver", "GetOperativeSchema_get");
                // Without a request there is no key to cache under, so the schema is extracted on
                // each call.
                var httpContext = HttpContext.Current;
                
                if (httpContext == null || httpContext.Request == null)
                {
                    // This happens during test runs, since there are no HttpRequest then.
                    // Still, environment-wide caching cannot be applied to prevent mixing interpretations of the same object name in different tests.
                    // In tests, therefore, schema will be re-extracted every time.
                    var extracted = ExctractSchema();

                    // Virtual datasources are added to the schema for every driver that does not
                    // implement IDirectFusionDriver.
                    if (!(this is Teltera.Fusion.IDirectFusionDriver))
                    {
                        ComplementVirtualDatasources(extracted);
                    }
                    Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "Driver", "GetOperativeSchema_get", LogCommand.AddVariableBaseDesc, "extracted", extracted, false);

                    return extracted;
                }

                // The request is identified by its object identity hash, not by its contents. A
                // different request object therefore drops the schema held in
                // operativeVolatileSchema.
                int currentId = RuntimeHelpers.GetHashCode(httpContext.Request);
                // A stored id of 0 also means nothing is cached. InvalidateSchemaCacheLocal sets
                // it to 0 to force the next call to extract again.
                if (currentId != requestOperativeId)
                {
                    // Invalidate on the new request
                    operativeVolatileSchema = null;
                    requestOperativeId = 0;
                }

                // The schema is extracted once per request and its id is stored. Later calls
                // within the same request return the same object.
                if (operativeVolatileSchema == null || requestOperativeId == 0)
                {
                    operativeVolatileSchema = ExctractSchema();
                    requestOperativeId = currentId;
                    
                    //this is virtual datasources logic
                    if (!(this is Teltera.Fusion.IDirectFusionDriver))
                    {
                        ComplementVirtualDatasources(operativeVolatileSchema);
                    }
                }
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "Driver", "GetOperativeSchema_get", LogCommand.AddVariableBaseDesc, "_operativeVolatileSchema", operativeVolatileSchema, false);

                return operativeVolatileSchema;
            }
        }

        /// <summary>
        /// Returns backend-viewable schema in its current state.
        /// Can be cached application-wide, as configured.
        /// </summary>
        public DatabaseSchema DatabaseSchema
        {
            // Chooses a store for the schema. PerUserCaching uses the per-user
            // AdHocContext.Storage, and otherwise the shared ApplicationCache is used. With
            // CacheSchema off, either path falls back to GetOperativeSchema.
            get
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "Driver", "DatabaseSchema_get");

                DatabaseSchema schema = null;

                // The marker in the key lets InvalidateSchemaCacheLocal find and remove every
                // schema entry, whatever CurrentSchemaId it was stored under.
                string cacheKey = CurrentSchemaId + "\u0007DatabaseSchema\u0007";

                // The per-user store is read only when CacheSchema is on and a storage provider is
                // available.
                if (AdHocSettings.PerUserCaching)
                {
                    if (AdHocSettings.CacheSchema && AdHocContext.Storage.ProviderAvailable)
                    {
                        schema = AdHocContext.Storage[cacheKey] as DatabaseSchema;
                    }

                    if (schema == null)
                    {
                        Log.WriteToLog(LogArea.Database, LogCommand.AddStringValue, "DatabaseSchema_get", "Schema not found in PerUserCache");
                        // With caching off, the per-request schema from GetOperativeSchema is used
                        // instead of storing a new one.
                        if (!AdHocSettings.CacheSchema)
                        {
                            schema = GetOperativeSchema;
                        }
                        else
                        {
                            // A freshly extracted schema is stored first, and virtual datasources
                            // are added to it afterwards.
                            schema = ExctractSchema();
                            AdHocContext.Storage[cacheKey] = schema;
                            if (!(this is Teltera.Fusion.IDirectFusionDriver))
                            {
                                ComplementVirtualDatasources(schema);
                            }
                        }
                    }
                }
                else
                {
                    // The shared cache needs an HTTP context both to read and to store the schema.
                    var httpContext = HttpContext.Current;
                    if (AdHocSettings.CacheSchema && httpContext != null)
                    {
                        // ApplicationCache.Get returns the schema extracted by an earlier call
                        // under the same key, until that entry expires or is removed.
                        schema = ApplicationCache.Get(cacheKey, httpContext) as DatabaseSchema;
                    }

                    if (schema == null)
                    {
                        Log.WriteToLog(LogArea.Database, LogCommand.AddStringValue, "DatabaseSchema_get", "Schema not found in SharedCache");
                        if (!AdHocSettings.CacheSchema)
                        {
                            schema = GetOperativeSchema;
                        }
                        else
                        {
                            // A new schema is marked with EnsureSessionMet(this, true) and cached
                            // with an absolute expiry of now plus SchemaCachingTime, at
                            // NotRemovable priority. The put is skipped when there is no HTTP
                            // context.
                            schema = ExctractSchema();
                   
                            if (schema != null)
                            {
                                schema.EnsureSessionMet(this, true);
                                if (httpContext != null)
                                {
                                    ApplicationCache.Put(cacheKey, schema, DateTime.UtcNow.Add(SchemaCachingTime), httpContext, CacheItemPriority.NotRemovable);
                                }
                            }

                            if (!(this is Teltera.Fusion.IDirectFusionDriver))
                            {
                                ComplementVirtualDatasources(schema);
                            }
                        }
                    }
                    else
                    {
                        // A schema taken from the cache is passed to EnsureSessionMet with false,
                        // unlike a newly extracted one.
                        schema.EnsureSessionMet(this, false);
                    }
                }

                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "Driver", "DatabaseSchema_get", LogCommand.AddVariableBaseDesc, "schema", schema, false);
                return schema;
            }
        }
        
        /// <summary>
        /// Merges the given tables and stored procedures into the schema, replacing entries that
        /// have the same full name. It then rebuilds the constraints that touch them and stores the
        /// schema in the shared cache again.
        /// </summary>
        private void EnsureDatasourcesInSchema(DatabaseSchema schema, Table[] newTables, StoredProcedure[] newSps)
        {
            List<Table> additionalTables = new List<Table>();

            // Stored procedures need their metadata filled before being stored, because each one
            // is also turned into a table built from its columns.
            if (newSps.Length > 0)
            {
                // Not forced, so with lazy pulling on, procedures fetched from the database keep
                // empty column and parameter lists until PullSpMetadataForcibly fills them.
                FillStoredProceduresMetadata(newSps, false);
                // Procedures are added or overwritten under the schema's write lock. An existing
                // key is replaced, not duplicated.
                using (schema.WriteLockStoredProcs)
                {
                    foreach (StoredProcedure sp in newSps)
                    {
                        string fullName = sp.FullName;
                        if (!schema.StoredProcedureCollection.Contains(fullName))
                        {
                            schema.StoredProcedureCollection.Add(fullName, sp);
                        }
                        else
                        {
                            schema.StoredProcedureCollection[fullName] = sp;
                        }
                    }
                }
                // Every procedure also gets a table of type StoredProcedure, so it can be queried
                // like a table.
                foreach (StoredProcedure storedProcedure in newSps)
                {
                    additionalTables.Add(InstatiateTableFromSp(storedProcedure));
                }
            }

            // Plain tables have their columns filled before insertion so that the schema never
            // holds them half-built.
            foreach (Table table in newTables)
            {
                EnsureTableColumnsFilled(table);
                additionalTables.Add(table);
            }

            // table and sp objects are now complete - push them to schema cache
            if (additionalTables.Count > 0)
            {
                // Tables are added or overwritten by full name under the write lock, the same way
                // as procedures.
                using (schema.WriteLockTables)
                {
                    foreach (Table table in additionalTables)
                    {
                        string fullName = table.FullName;
                        if (!schema.Tables.Contains(fullName))
                        {
                            schema.Tables.Add(fullName, table);
                        }
                        else
                        {
                            schema.Tables[fullName] = table;
                        }
                    }
                }

                // record constraints of new tables
                InitializeCombinedConstraints(schema, additionalTables);

                // The schema is written back to the shared cache only when something was added,
                // CacheSchema is on and an HTTP context exists.
                var httpContext = HttpContext.Current;
                if (AdHocSettings.CacheSchema && httpContext != null)
                {
                    ApplicationCache.Put(CurrentSchemaId + "\u0007DatabaseSchema\u0007", schema, DateTime.UtcNow.Add(SchemaCachingTime), httpContext, CacheItemPriority.NotRemovable);
                }
            }
        }

        /// <summary>
        /// Makes sure the schema contains every visible datasource. Tables are looked up first and
        /// stored procedures second, and names found as neither are remembered on disk so they are
        /// skipped next time.
        /// </summary>
        internal void EnsureSchemaCacheIntegrity(DatabaseSchema schema)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "Driver", "EnsureSchemaCacheIntegrity", LogCommand.AddVariableBaseDesc, "schema", schema, false);

            if (schema == null)
            {
                return;
            }

            Table[] additionalTables = new Table[0];
            StoredProcedure[] sps = new StoredProcedure[0];
            // An empty VisibleDatasources list means there is no restriction, so all tables and
            // procedures are loaded.
            string[] visibleDatasources = VisibleDatasources;
            if (visibleDatasources.Length > 0)
            {
                IEnumerable<Table> visibleTables;
                using (schema.ReadLockTables)
                {
                    // Only the names not already present as tables in the schema are fetched.
                    visibleTables = schema.Tables.AllValues.Cast<Table>();
                }
                string[] missingDatasources = PersistentSchemaCache.GetMissingDatasources(visibleDatasources, visibleTables, PossibleConnectionAliases);
                Log.WriteToLog(LogArea.Database, LogCommand.AddArrayBaseDesc, "missingDatasources", missingDatasources, false, false);

                if (missingDatasources.Length > 0)
                {
                    string schemaId = CurrentSchemaId;
                    // Names recorded earlier as unusable are handed to the lookups in
                    // knownInvalids.
                    var knownInvalids = new HashSet<string>(PersistentSchemaCache.GetInvalidsFromDiskCache(schemaId));
                    additionalTables = GetAllTablesProxy(missingDatasources, false, knownInvalids);
                    // Whatever the table lookup did not find is tried as stored procedures. For
                    // example, with missing names X and Y where only X is a table, only Y is
                    // looked up as a procedure.
                    string[] remainingMissingDatasources = PersistentSchemaCache.GetMissingDatasources(missingDatasources, additionalTables, PossibleConnectionAliases);
                    if (remainingMissingDatasources.Length > 0)
                    {
                        sps = GetAllStoredProceduresProxy(remainingMissingDatasources, false, knownInvalids);
                        // Names still unresolved after the procedure lookup are appended to the
                        // disk list of invalids. Only names not already in knownInvalids are
                        // added, so entries are not duplicated.
                        var unusableStoredProceduresSchemaNames = PersistentSchemaCache.GetMissingDatasources(remainingMissingDatasources, sps, PossibleConnectionAliases);
                        PersistentSchemaCache.AppendInvalidsToDiskCache(schemaId, unusableStoredProceduresSchemaNames.Where(mi => !knownInvalids.Contains(mi)).ToArray());
                    }
                }
            }
            else
            {
                // Null filters request every table and procedure. The false flag differs from the
                // true passed by InvalidateDatasourcesInSchemaCacheLocal.
                additionalTables = GetAllTablesProxy(null, false, null);
                sps = GetAllStoredProceduresProxy(null, false, null);
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddArrayBaseDesc, "additionalTables", additionalTables, false, false);
            Log.WriteToLog(LogArea.Database, LogCommand.AddArrayBaseDesc, "additionalTables", sps, false, false);

            EnsureDatasourcesInSchema(schema, additionalTables, sps);

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "Driver", "EnsureSchemaCacheIntegrity", LogCommand.AddVariableBaseDesc, "schema", schema, false);
        }

        /// <summary>
        /// Runs the integrity check against the schema returned by DatabaseSchema, which may
        /// extract or cache it first.
        /// </summary>
        internal void EnsureSchemaCacheIntegrity()
        {
            EnsureSchemaCacheIntegrity(DatabaseSchema);
        }

        /// <summary>
        /// Fetches the named datasources again with the refresh flag set and merges them into the
        /// current schema. Existing entries with the same full names are overwritten.
        /// </summary>
        internal void InvalidateDatasourcesInSchemaCacheLocal(string[] datasources)
        {
            Table[] additionalTables = GetAllTablesProxy(datasources, true, null);
            StoredProcedure[] sps = GetAllStoredProceduresProxy(datasources, true, null);
            EnsureDatasourcesInSchema(DatabaseSchema, additionalTables, sps);
        }        

        /// <summary>
        /// When BroadcastCommand reports true the local refresh is not run here. Otherwise the
        /// datasource names are joined with the same separator character used in cache keys and the
        /// refresh runs locally.
        /// </summary>
        public virtual void InvalidateDatasourcesInSchemaCache(string[] datasources)
        {
            // The same pattern is used by InvalidateSchemaCache and InvalidateQueryCache.
            if (ServerToolkit.BroadcastCommand(ServerCommand.InvalidateDatasourcesInSchemaCache, string.Join("\u0007", datasources)))
            {
                return;
            }
            InvalidateDatasourcesInSchemaCacheLocal(datasources);
        }

        /// <summary>
        /// Empties driver-specific schema parts of cache, then ensures that schema object is in a complete state.
        /// Omits cache metadata and illegal characters clean up (see ClearTrash in ReportManagers).
        /// Also store schema data in persistent cache, if it's enabled.
        /// </summary>
        internal void InvalidateSchemaCacheLocal(bool cleanUpDataCache)
        {
            // Clears the filtered config caches, the schema cache and every cached schema or
            // report-set entry in both the shared cache and per-user storage. It also clears the
            // query cache. cleanUpDataCache additionally drops rendered results and image content.
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "Driver", "InvalidateSchemaCache", LogCommand.AddVariableBaseDesc, "cleanUpDataCache", cleanUpDataCache, true);

            AdHocSettings.AdHocConfig.InvalidateFilteredCachesLocal();
            AdHocContext.Caches.DatabaseSchemaCache.Invalidate();
            // Counts how many times the local invalidation has run.
            QuantityOfCallsInvalidate ++;

            string schemaCacheMarker = "\u0007DatabaseSchema\u0007";
            // Keys are matched by the schema marker or by a case-insensitive reportsetcache_
            // prefix, the same rule used for per-user storage below.
            ApplicationCache.RemoveMultiple(key => key.Contains(schemaCacheMarker) || key.ToLower().StartsWith("reportsetcache_"));

            // Per-user storage is cleared only when a provider is available. Keys are tested one
            // by one.
            if (AdHocContext.Storage.ProviderAvailable)
            {
                foreach (string cacheKey in AdHocContext.Storage.AllKeys)
                {
                    if (cacheKey.ToLower().StartsWith("reportsetcache_") || cacheKey.Contains(schemaCacheMarker))
                    {
                        AdHocContext.Storage.Remove(cacheKey);
                    }
                }
            }

			// InvalidateSchemaCache always passes true, so its local run also clears rendered
			// results and stored images.
			if (cleanUpDataCache)
			{			
				AdHocContext.Caches.RenderedResultsCache.Invalidate();
				ImageContentStorage.Cleanup();
			}
            
            // The query cache is cleared through the context's current driver, not through this
            // instance.
            AdHocContext.Driver.InvalidateQueryCacheLocal();
            // Resetting the request id makes the next GetOperativeSchema call extract again, even
            // within the same request.
            requestOperativeId = 0;

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "Driver", "InvalidateSchemaCache");
        }
        
        /// <summary>
        /// Broadcasts the invalidation when possible. Otherwise it runs the local version,
        /// including the data cache cleanup.
        /// </summary>
        public virtual void InvalidateSchemaCache()
        {
            if (ServerToolkit.BroadcastCommand(ServerCommand.InvalidateSchemaCache, "1"))
            {
                return;
            }
            InvalidateSchemaCacheLocal(true);
        }

        /// <summary>
        /// Follows the same broadcast-or-local rule as the schema invalidation.
        /// </summary>
        public void InvalidateQueryCache()
        {
            if (ServerToolkit.BroadcastCommand(ServerCommand.InvalidateQueryCache, "1"))
            {
                return;
            }
            InvalidateQueryCacheLocal();
        }

        /// <summary>
        /// Removes every shared cache entry whose key contains the query cache marker.
        /// </summary>
        internal void InvalidateQueryCacheLocal()
        {
            string queryCacheMarker = "\u0007QueryCache\u0007";
            ApplicationCache.RemoveMultiple(key => key.Contains(queryCacheMarker));
        }

        #endregion

        #region Live data / SP schema

        /// <summary>
        /// Returns the stored procedure from the current schema. If its columns are still empty,
        /// its metadata is filled with forcing on, which bypasses lazy pulling. An unknown name
        /// gives null.
        /// </summary>
        internal StoredProcedure PullSpMetadataForcibly(string spFullName)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "Driver", "PullLazySpMetadata", LogCommand.AddStringValue, "spFullName", spFullName);

            var schema = DatabaseSchema;
            StoredProcedure result;
            using (schema.ReadLockStoredProcs)
            {
                result = schema.StoredProcedureCollection[spFullName];
            }
            // A procedure with columns is returned as is, even when the disk or database copy
            // might be newer.
            if (result != null && result.Columns.Count == 0)
            {
                FillStoredProceduresMetadata(new[] { result }, true);
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "Driver", "PullLazySpMetadata", LogCommand.AddStoredProcedureData, "result", result, true);
            return result;
        }

        /// <summary>
        /// Reloads a procedure's parameters and columns from the database into its own collections.
        /// It returns true only when the reload ran and finished without error.
        /// </summary>
        private bool FillSpSchemaFromDb(StoredProcedure storedProcedure, bool forcePulling)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "Driver", "RefreshStoredProcedureMetadata", LogCommand.AddStoredProcedureData, "storedProcedure", storedProcedure, false, LogCommand.AddVariableBaseDesc, "forcePulling", forcePulling, true);
            // With lazy pulling on and no forcing, the procedure keeps its current collections and
            // false is returned. It is then not written to the disk cache.
            if (AdHocSettings.LazySpMetadataPulling && !forcePulling)
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "Driver", "RefreshStoredProcedureMetadata");
                return false;
            }
            // Both collections are cleared first, so a reload never mixes old and new entries.
            // Null entries from GetParams or GetColumns are skipped.
            try
            {
                storedProcedure.Columns.Clear();
                storedProcedure.Params.Clear();
                foreach (Param param in GetParams(storedProcedure))
                {
                    if (param != null)
                    {
                        storedProcedure.Params.Add(param.Name, param);
                    }
                }
                foreach (Column column in GetColumns(storedProcedure))
                {
                    if (column != null)
                    {
                        storedProcedure.Columns.Add(column.Name, column);
                    }
                }
            }
            catch (Exception exc)
            {
                // On any error the failure is logged and both collections are emptied. The
                // procedure is left with no metadata and false is returned.
                Log.WriteError(Log.AddStoredProcedureData("storedProcedure", storedProcedure, true), exc);
                storedProcedure.Params.Clear();
                storedProcedure.Columns.Clear();
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "Driver", "RefreshStoredProcedureMetadata");
                return false;
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "Driver", "RefreshStoredProcedureMetadata", LogCommand.AddStringValue, "return", "true");
            return true;
        }

        /// <summary>
        /// Treats the disk copy as current when the new procedure's creation date is at most 2
        /// seconds after the cached one. For example, 1 second later passes and 5 seconds later
        /// does not. A negative difference also passes.
        /// </summary>
        private bool OldSpIsUpToDate(StoredProcedure oldSp, StoredProcedure newSp)
        {
            // We could also compare LastAlteredDate, but this is a very volatile date even during dev process:
            // it gets updated every time SP script is run by Management Studio, while CreatedDate remains fixed.
            // Since folded SP caching is a strictly optional feature, we want it to coexist with development process nicely.

            return newSp.CreatedDate.Subtract(oldSp.CreatedDate).TotalSeconds <= 2;
        }

        /// <summary>
        /// Fills each procedure's metadata from the disk cache when the cached copy is current and
        /// has columns. Otherwise it reads from the database. Only procedures read successfully
        /// from the database are appended to the disk cache.
        /// </summary>
        private void FillStoredProceduresMetadata(StoredProcedure[] spsToFill, bool forcePulling)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "Driver", "RefreshStoredProceduresMetadata", LogCommand.AddArrayBaseDesc, "spsToFill", spsToFill, false, false, LogCommand.AddVariableBaseDesc, "forcePulling", forcePulling, true);

            var cacheKey = CurrentSchemaId;
            // The disk cache is keyed by CurrentSchemaId, so each schema id has its own stored
            // metadata.
            var spsFromDisk = PersistentSchemaCache.GetSpsMetadataFromDiskCache(cacheKey, spsToFill);
            var oldSpsFromDisk = spsFromDisk.ToDictionary(sp => sp.FullName, sp => sp);

            var newSps = new List<StoredProcedure>();
            foreach (var sp in spsToFill)
            {
                // Now see if we can reuse the data from serialized SPs
                StoredProcedure oldSpFromDisk;
                // A cached copy with no columns is never reused, so a lazily skipped procedure is
                // fetched again once forcing is on.
                if (oldSpsFromDisk.TryGetValue(sp.FullName, out oldSpFromDisk) && OldSpIsUpToDate(oldSpFromDisk, sp) && oldSpFromDisk.Columns.Count > 0)
                {
                    sp.Columns.ShallowCopyFrom(oldSpFromDisk.Columns);
                    sp.Params.ShallowCopyFrom(oldSpFromDisk.Params);
                }
                else
                {
                    // A procedure whose fetch is skipped or fails is not written to disk and keeps
                    // empty collections.
                    if (FillSpSchemaFromDb(sp, forcePulling))
                    {
                        newSps.Add(sp);
                    }
                }
            }
            // Called with false and the list of newly fetched procedures, including when that list
            // is empty.
            PersistentSchemaCache.AppendSpsDataToDiskCache(cacheKey, false, newSps);
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "Driver", "RefreshStoredProceduresMetadata");
        }

        /// <summary>
        /// Builds a table that stands for a procedure: same name, schema and package, type
        /// StoredProcedure, and columns generated from the procedure.
        /// </summary>
        private Table InstatiateTableFromSp(StoredProcedure storedProcedure)
        {
            var spTable = new Table(storedProcedure.Name, storedProcedure.Schema)
                         {
                             Type = TableType.StoredProcedure,
                             Package = storedProcedure.Package
                         };
            spTable.AssignColumns(DatabaseToolkit.GenerateColumnsFromSp(storedProcedure));

            return spTable;
        }

        /// <summary>
        /// Gets the name of the function and the schema from the inName specified.
        /// </summary>
        /// <param name="inName">The in name.</param>
        /// <param name="name">The out name.</param>
        /// <param name="schema">The out schema.</param>
        internal virtual void GetFunctionSchemaAndName(string inName, out string name, out string schema)
        {
            // A dotted name is split without a database lookup. Otherwise the schema is read from
            // the database, and a null or DBNull result gives an empty schema.
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "Driver", "GetFunctionSchemaAndName", LogCommand.AddStringValue, "inName", inName);
            if (inName.Contains("."))
            {
                // the input name contains the schema already, get that
                var names = inName.Split(new[] {'.'});
                // Only the first two parts are used, so dbo.f gives schema dbo and name f.
                schema = names[0];
                name = names[1];
            }
            else
            {
                // get the schema
                var sql = GetObjectSchemaSql(inName);
                var scalar = ExecuteScalar(sql);

                name = inName;
                schema = scalar == null || Convert.IsDBNull(scalar) ? string.Empty : scalar.ToString();
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "Driver", "GetFunctionSchemaAndName", LogCommand.AddStringValue, "name", name, LogCommand.AddStringValue, "schema", schema);
        }

        /// <summary>
        /// Gets parameter metadata of a custom/user/extended function. MySQL supports only custome functions.
        /// </summary>
        /// <param name="name">Name of the function</param>
        /// <param name="isScalar">Whether the function is a scalar function.</param>
        /// <returns>Function parameter metadata</returns>
        internal virtual SqlObjectParameter[] GetFunctionMetadata(string name, out bool isScalar)
        {
            // Finds the function's object id and type, then reads one SqlObjectParameter per row
            // of its parameter metadata. Lookups that find nothing return an empty array with
            // isScalar left false.
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "Driver", "GetFunctionMetadata", LogCommand.AddStringValue, "name", name);

            // determine if we're getting parameter metadata for a user defined function or 
            // an Oracle built in/pre-defined function.
            bool isNativeFunction = !isUserFunction(name);
            // Throws when the name is not a user function and IsStandardFunctionsAvailable returns
            // false, so built-in functions need that support to be present.
            if (isNativeFunction && !IsStandardFunctionsAvailable())
            {
                throw new Exception(string.Format("Unable to get metadata for the Oracle function '{0}'.{1}The possible reasons are:{1}- User-defined function not found.{1}- Oracle version 11g and above is required to use built-in functions as ExtendedFunctions.", name, Environment.NewLine));
            }

            isScalar = false;
                        
            // get the function ID
            var sql = GetObjectIdAndTypeSql(name, isNativeFunction);
            // The first lookup uses the name exactly as given.
            var objectInfo = ExecuteDataSet(sql);
            if (objectInfo.Tables[0].Rows.Count == 0)
            {
                string[] nameParts = name.Split('.');
                // The retry uses only the last dotted part with square brackets removed, so
                // [dbo].[f] is looked up as f.
                sql = GetObjectIdAndTypeSql(StringToolkit.RemoveSubstrings(nameParts[nameParts.Length - 1], "[", "]"), isNativeFunction);
                objectInfo = ExecuteDataSet(sql);
                if (objectInfo.Tables[0].Rows.Count == 0)
                {
                    return new SqlObjectParameter[] { };
                }
            }

            // Only the first matching row is used. Its column 0 holds the object id and column 1
            // the object type.
            var objectRow = objectInfo.Tables[0].Rows[0];

            // A type of fn or function, compared case-insensitively, marks the function as scalar.
            // Any other type, or a null type, leaves isScalar false.
            if (objectRow[1] != null && !Convert.IsDBNull(objectRow[1]))
            {
                if (objectRow[1].ToString().ToLower() == "fn" || objectRow[1].ToString().ToLower() == "function")
                {
                    isScalar = true;
                }
            }
            // A null, DBNull or empty id gives an empty array, but isScalar keeps the value found
            // above.
            if (objectRow[0] == null || Convert.IsDBNull(objectRow[0]))
            {
                return new SqlObjectParameter[] { };
            }
            string objectId = objectRow[0].ToString();
            if (string.IsNullOrEmpty(objectId))
            {
                return new SqlObjectParameter[] { };
            }

            // get the function metadata
            sql = GetObjectMetaSql(objectId, isNativeFunction);
           
            // Each metadata row is read through its ID, Name, SqlType and Output columns.
            var metadataTable = GetDataTable(sql);
            var functionParameters = new List<SqlObjectParameter>();
            foreach (DataRow parameterRow in metadataTable.Rows)
            {
                var sqlObjectParameter = new SqlObjectParameter();

                // Each field has a fallback. An ID that is missing or not a boxed int gives -1, a
                // missing name gives an empty string, a missing type gives Unknown, and a missing
                // or non-Boolean Output flag gives false.
                sqlObjectParameter.Id = -1;
                object value = parameterRow["ID"];
                if (value != null && !Convert.IsDBNull(value))
                {
                    try
                    {
                        sqlObjectParameter.Id = (int) value;
                    }
                    catch
                    {
                        sqlObjectParameter.Id = -1;
                    }
                }

                sqlObjectParameter.Name = "";
                value = parameterRow["Name"];
                if (value != null && !Convert.IsDBNull(value))
                {
                    sqlObjectParameter.Name = value.ToString();
                }

                sqlObjectParameter.SqlDataType = SqlType.Unknown;
                value = parameterRow["SqlType"];
                if (value != null && !Convert.IsDBNull(value))
                {
                    // The raw type text is mapped through GetSqlTypeByDbType.
                    sqlObjectParameter.SqlDataType = GetSqlTypeByDbType(value.ToString());
                }

                sqlObjectParameter.IsOutput = false;
                value = parameterRow["Output"];
                if (value != null && !Convert.IsDBNull(value))
                {
                    try
                    {
                        sqlObjectParameter.IsOutput = (bool)value;
                    }
                    catch
                    {
                        sqlObjectParameter.IsOutput = false;
                    }
                }

                // Parameters keep the order of the metadata rows.
                functionParameters.Add(sqlObjectParameter);
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "Driver", "GetFunctionMetadata", LogCommand.AddVariableBaseDesc, "parameters", functionParameters, false);
            return functionParameters.ToArray();
        }

        #endregion

        #region Data pull


        /// <summary>
        /// Adds initially known combined constraints to schema.
        /// Will break the query engine if run not during schema extraction.
        /// </summary>
        /// <param name="databaseSchema"></param>
        private void InitializeCombinedConstraints(DatabaseSchema databaseSchema, List<Table> newTables)
        {
            // Refreshes the constraints that involve the newly added tables, then replays the
            // queued user constraint actions against the schema.
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "Driver", "ApplyCustomConstraints", LogCommand.AddVariableBaseDesc, "databaseSchema", databaseSchema, false);

            // Null filters fetch the driver's full constraint list for this schema.
            Constraint[] constraints = GetConstraintsProxy(null, null, databaseSchema);
            using (databaseSchema.WriteLockConstraints)
            {
                // Under the write lock, any existing constraint whose primary or foreign column
                // belongs to a new table is removed. Then every fetched constraint is added.
                var newTablesNames = new HashSet<string>(newTables.Select(t => t.FullName));
                var toDelete = new List<Constraint>();
                // Removals are collected first and applied after the loop, so the collection is
                // not changed while it is being enumerated.
                foreach (Constraint constraint in databaseSchema.Constraints)
                {
                    if (newTablesNames.Contains(constraint.PrimaryColumn.Table.FullName) ||
                        newTablesNames.Contains(constraint.ForeignColumn.Table.FullName))
                    {
                        toDelete.Add(constraint);
                    }
                }
                foreach (var constraint in toDelete)
                {
                    databaseSchema.Constraints.Remove(constraint);
                }
                foreach (Constraint constraint in constraints)
                {
                    databaseSchema.Constraints.Add(constraint);
                }
            }
            // Queued user actions are replayed only when there are any.
            if (UserConstraintsActions.Count > 0)
            {
                // The queue is copied and replaced with an empty list before replay, so each
                // queued action is replayed once here.
                List<UserConstraintAction> actions = new List<UserConstraintAction>(UserConstraintsActions);
                UserConstraintsActions = new List<UserConstraintAction>();

                // Additions and removals are applied in queue order between the Begin and End
                // batch calls. EndAddingMultipleConstraints then finishes the batch against this
                // schema.
                BeginAddingMultipleConstraints();
                for (int i = 0; i < actions.Count; i++)
                {
                    if (actions[i].RemovalAction)
                    {
                        RemoveConstraint(actions[i].LeftConstraint, actions[i].RightConstraint, databaseSchema);
                    }
                    else
                    {
                        AddConstraint(actions[i].LeftConstraint, actions[i].RightConstraint, databaseSchema);
                    }
                }
                EndAddingMultipleConstraints(databaseSchema);
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "Driver", "ApplyCustomConstraints");
        }

        #endregion

        #region Virtual table support

        /// <summary>
        /// The base implementation does nothing. Overrides can correct metadata for the named
        /// table.
        /// </summary>
        public virtual void EnsureCorrectMeta(string tableName)
        {
            // override this to get correct metadata extracting in Azure getting
        }

        #endregion
    }
}
