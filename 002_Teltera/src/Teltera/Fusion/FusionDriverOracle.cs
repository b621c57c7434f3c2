/*
 * Runs Oracle-based reporting over a set of named fusion connections, which are either direct
 * database connections or OData endpoints, held in one ordered list and found by alias. Most
 * schema, SQL-generation and data calls are passed to FusionDriverRoutines with this driver as the
 * first argument. The explicit IFusionDriverInternal members give that code the plain OracleDriver
 * behaviour and this driver's caches. Every add or remove of a connection resets both
 * combined-connection-string caches. The static Add*Connection helpers first call
 * InitializeFromExistingDriver to install an instance as AdHocContext.Driver, then add,
 * invalidate, fix visible datasources and build categories, in that order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using Teltera.AdHoc.Database;
using Constraint = Teltera.AdHoc.Database.Constraint;
using Teltera.AdHoc;
using Teltera.AdHoc.Toolkits;
using Teltera.Fusion;


namespace Teltera.Fusion
{
    /// <summary>
    /// Serializable, so the connection list and the cached combined string travel with the driver,
    /// while the name-part map is marked NonSerialized and is rebuilt empty on first access after
    /// deserialization.
    /// </summary>
    [Serializable]
    public class FusionDriverOracle : OracleDriver, IFusionDriverInternal, IFusionDriver
    {
        /// <summary>
        /// The base constructor runs before the licence check, so a failed check throws after the
        /// OracleDriver part is built. Every creation path, including InitializeFromExistingDriver,
        /// throws unless the licence allows fusion or is a trial.
        /// </summary>
        public FusionDriverOracle()
            : base()
        {
            if(!(License.Current.FusionAllowed || License.Current.IsTrial))
            {
                throw new Exception("Fusion Extension Required.");
            }
        }

        /// <summary>
        /// List order matters: DetectVersion reads index 0, and DefaultConnection and
        /// GetConnectionByAlias return the first match. The add methods keep aliases unique
        /// ignoring case, and the connection added with an empty alias by
        /// InitializeFromExistingDriver is the default one.
        /// </summary>
        private readonly List<FusionConnection> fusionConnections = new List<FusionConnection>();

        /// <summary>
        /// Oracle quotes identifiers with double quotes, so both node delimiters handed out through
        /// the internal interface are the same character.
        /// </summary>
        string IFusionDriverInternal.NodeOpen { get { return "\""; } }
        string IFusionDriverInternal.NodeClose { get { return "\""; } }

        /// <summary>
        /// Exposes the base class flag for multiple-constraint adding, which the interface cannot
        /// reach otherwise.
        /// </summary>
        bool IFusionDriverInternal.AddingMultipleConstraints { get { return this.addingMultipleConstraints; } }

        /// <summary>
        /// Cached combined connection string, where null means stale. It is passed by ref to
        /// FusionDriverRoutines so the routine can read or fill it, and every add or remove of a
        /// connection sets it back to null.
        /// </summary>
        private string fusionCombinedConnectionStrings = null;
        /// <summary>
        /// Not serialized and set to null to invalidate; the property below recreates it lazily.
        /// </summary>
        [NonSerialized]
        private Dictionary<string, List<FusionConnection>> connectionsByNamePart;
        Dictionary<string, List<FusionConnection>> IFusionDriverInternal.ConnectionsByNamePart
        {
            get
            {
                // Null after deserialization or any invalidation here, so callers get a fresh,
                // empty dictionary rather than null.
                if(this.connectionsByNamePart == null)
                {
                    this.connectionsByNamePart = new Dictionary<string, List<FusionConnection>>();
                }

                return this.connectionsByNamePart;
            }
        }

        /// <summary>
        /// The Base* members call the OracleDriver implementation directly. The public overrides of
        /// the same names route to FusionDriverRoutines, so code holding the interface uses these
        /// to reach plain Oracle behaviour without looping back through the override.
        /// </summary>
        void IFusionDriverInternal.BaseGenerateSQL(ref Report report, bool includeParams, ref string sql, out System.Collections.IList param)
        {
            base.GenerateSQL(ref report, includeParams, ref sql, out param);
        }

        void IFusionDriverInternal.BaseGenerateTotalsSQL(ref Report report, bool includeParams, ref string sql, out System.Collections.IList param)
        {
            base.GenerateTotalsSQL(ref report, includeParams, ref sql, out param);
        }

        IDbCommand IFusionDriverInternal.BaseGenerateCommand(ref Report report, bool grandTotalCommand)
        {
            return base.GenerateCommand(ref report, grandTotalCommand);
        }

        IDbCommand IFusionDriverInternal.BaseGenerateTotalsCommand(ref Report report, int firstIgnored)
        {
            return base.GenerateTotalsCommand(ref report, firstIgnored);
        }

        /// <summary>
        /// Proxies give interface callers this driver's CreateDataAdapter and the static Driver
        /// helpers for splitting schema-qualified names and sorting schema info.
        /// </summary>
        IDbDataAdapter IFusionDriverInternal.CreateDataAdapterProxy(IDbCommand command)
        {
            return this.CreateDataAdapter(command);
        }

        void IFusionDriverInternal.GetClearSchemaObjectNameProxy(string obj, char wrapper, out string schema, out string name)
        {
            Driver.GetClearSchemaObjectName(obj, wrapper, out schema, out name);
        }

        void IFusionDriverInternal.SortSchemaInfoContentsProxy(ref Teltera.AdHoc.Webservices.DataBaseInfo[] schemaInfo)
        {
            Driver.SortSchemaInfoContents(ref schemaInfo);
        }

        void IFusionDriverInternal.BaseAddConstraint(string primaryColumn, string foreignColumn, DatabaseSchema schema)
        {
            base.AddConstraint(primaryColumn, foreignColumn, schema);
        }

        bool IFusionDriverInternal.BaseRemoveConstraint(string fullyQualifiedPrimaryColumn, string fullyQualifiedForeignColumn, DatabaseSchema schema)
        {
            return base.RemoveConstraint(fullyQualifiedPrimaryColumn, fullyQualifiedForeignColumn, schema);
        }

        void IFusionDriverInternal.BaseAddForcedLeftJoin(string primaryTable, string foreignTable)
        {
            base.AddForcedLeftJoin(primaryTable, foreignTable);
        }

        void IFusionDriverInternal.BaseAddForcedLeftJoin(string table)
        {
            base.AddForcedLeftJoin(table);
        }

        /// <summary>
        /// Aliases come back in list order and include the default connection's alias, which is the
        /// empty string when it was added by InitializeFromExistingDriver.
        /// </summary>
        string[] IFusionDriverInternal.GetAllConnectionAliases()
        {
            var aliases = new List<string>();
            foreach(FusionConnection conn in this.fusionConnections)
            {
                aliases.Add(conn.Alias);
            }

            return aliases.ToArray();
        }

        List<FusionConnection> IFusionDriverInternal.PickupConnectionsByEntityNamePart(string s)
        {
            return FusionDriverRoutines.PickupConnectionsByEntityNamePart(this, s);
        }

        List<FusionConnection> IFusionDriverInternal.PickupConnections(Report report, out Dictionary<string, DataSourceAssignation> datasourcesAgainstConnections)
        {
            return FusionDriverRoutines.PickupConnections(this, report, out datasourcesAgainstConnections);
        }

        /// <summary>
        /// Matching here is exact and case-sensitive, unlike the duplicate check in AddConnection,
        /// which ignores case. For example, a connection added as "Sales" is not found by "sales".
        /// A missing alias throws instead of returning null.
        /// </summary>
        FusionConnection IFusionDriverInternal.GetConnectionByAlias(string alias)
        {
            foreach(FusionConnection conn in this.fusionConnections)
            {
                if(conn.Alias == alias)
                {
                    return conn;
                }
            }

            throw new Exception("Could not find connection with alias " + alias);
        }

        /// <summary>
        /// Only each connection's volatile caches are dropped; the name-part map and the schema
        /// caches are left as they are.
        /// </summary>
        void IFusionDriverInternal.InvalidateConnectionSchemaIDs()
        {
            foreach(FusionConnection conn in this.fusionConnections)
            {
                conn.InvalidateVolatileCaches();
            }
        }

        string IFusionDriverInternal.FusionCombinedConnectionStrings()
        {
            return FusionDriverRoutines.FusionCombinedConnectionStrings(this, ref this.fusionCombinedConnectionStrings);
        }

        /// <summary>
        /// The cache key is simply the base driver's current schema id.
        /// </summary>
        string IFusionDriverInternal.SchemaCacheKey
        {
            get { return this.CurrentSchemaId; }
        }

        /// <summary>
        /// Hands the base schema object to the routine along with both flags.
        /// </summary>
        public override Teltera.AdHoc.Webservices.DataBaseInfo[] GetSchemaInfo(bool useSingleDatabaseForFusionDriver, bool lazy)
        {
            return FusionDriverRoutines.GetSchemaInfo(this, base.DatabaseSchema, useSingleDatabaseForFusionDriver, lazy);
        }

        /// <summary>
        /// Overridden with an empty body, so the base single-connection check never runs. Per-alias
        /// checks go through TestConnection.
        /// </summary>
        public override void CheckConnection()
        {
        }

        public string TestConnection(string alias)
        {
            return FusionDriverRoutines.TestConnection(this, alias);
        }

        public bool HasConnections()
        {
            return this.fusionConnections.Count > 0;
        }

        /// <summary>
        /// Returns the live list, not a copy. Adding to it directly skips the licence limit, the
        /// alias checks and the cache resets done by the add methods.
        /// </summary>
        public List<FusionConnection> GetAllConnections()
        {
            return this.fusionConnections;
        }

        /// <summary>
        /// Linear scan for the first connection flagged as default. Returns null when none exists,
        /// for example before any Oracle connection string is configured or after RemoveConnection
        /// with an empty alias.
        /// </summary>
        public FusionConnection DefaultConnection
        {
            get
            {
                foreach(FusionConnection conn in this.fusionConnections)
                {
                    if(conn.IsDefault)
                    {
                        return conn;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Before the base method runs, the name-part map and every connection's volatile caches
        /// are cleared, so lookups made after the constraint batch starts or ends are rebuilt
        /// rather than served from caches filled earlier.
        /// </summary>
        protected override void BeginEndAddingMultipleConstraints()
        {
            this.connectionsByNamePart = null;
            foreach(FusionConnection conn in this.fusionConnections)
            {
                conn.InvalidateVolatileCaches();
            }

            base.BeginEndAddingMultipleConstraints();
        }

        public void FixVisibleDatasources()
        {
            FusionDriverRoutines.FixVisibleDatasources(this);
        }

        public void CreateDatasourcesCategories()
        {
            FusionDriverRoutines.CreateDatasourcesCategories(this);
        }

        /// <summary>
        /// Delegates to FusionDriverRoutines and returns the FusionConnection it chooses; the
        /// generated SQL comes back through the out parameter.
        /// </summary>
        public FusionConnection ProcessCommand(
            IDbCommand command,
            string reportPart,
            ref DataSet ds,
            List<DataSourceAssignation> assignations,
            bool generateDataSet,
            out string sql)
        {
            return FusionDriverRoutines.ProcessCommand(
                    this,
                    command,
                    reportPart,
                    ref ds,
                    assignations,
                    generateDataSet,
                    out sql);
        }

        public void ProcessMultipleConnectionsCommand(IDbCommand command, IDbConnection connection, List<DataSourceAssignation> assignations, string sql)
        {
            FusionDriverRoutines.ProcessMultipleConnectionsCommand(this, command, connection, assignations, sql);
        }

        /// <summary>
        /// Purely local, with no broadcast. It always drops the name-part map and the local schema
        /// cache, clearing the data cache only when cleanUpDataCache is true. Only with
        /// cleanUpMetaDataCache does it also clear each connection's schema cache and the static
        /// FusionConnection cache. The static helpers pass (false, false), so they keep both data
        /// and per-connection metadata.
        /// </summary>
        private void InvalidateFusionSchemaCache(bool cleanUpDataCache, bool cleanUpMetaDataCache)
        {
            Log.WriteToLog(
                    LogArea.Database,
                    LogCommand.AddMethodCallNote,
                    nameof(FusionDriverOracle),
                    nameof(InvalidateFusionSchemaCache),
                    LogCommand.AddVariableBaseDesc,
                    nameof(cleanUpDataCache),
                    cleanUpDataCache,
                    true,
                    LogCommand.AddVariableBaseDesc,
                    nameof(cleanUpMetaDataCache),
                    cleanUpMetaDataCache,
                    true);

            this.connectionsByNamePart = null;
            this.InvalidateSchemaCacheLocal(cleanUpDataCache);

            if (cleanUpMetaDataCache)
            {
                foreach(FusionConnection conn in this.fusionConnections)
                {
                    conn.InvalidateSchemaCache();
                }

                FusionConnection.CleanupSchemaCache();
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, nameof(FusionDriverOracle), nameof(InvalidateFusionSchemaCache));
        }

        public override void InvalidateDatasourcesInSchemaCache(string[] datasources)
        {
            // Datasource names are joined into one string with the BEL character as separator.
            // When BroadcastCommand returns true, the method returns at once and skips the local
            // steps below.
            if (ServerToolkit.BroadcastCommand(ServerCommand.InvalidateDatasourcesInSchemaCache, String.Join('\u0007'.ToString(), datasources)))
            {
                return;
            }


            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, nameof(FusionDriverOracle), nameof(InvalidateDatasourcesInSchemaCache));

            // Local path: drop the name-part map and the schema cache while keeping the data
            // cache, let each connection forget the named datasources, then clean up the shared
            // FusionConnection cache.
            this.connectionsByNamePart = null;
            this.InvalidateSchemaCacheLocal(false);

            foreach(FusionConnection conn in this.fusionConnections)
            {
                conn.InvalidateDatasourcesInSchemaCache(datasources);
            }

            FusionConnection.CleanupSchemaCache();

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, nameof(FusionDriverOracle), nameof(InvalidateDatasourcesInSchemaCache));
        }

        public override void InvalidateSchemaCache()
        {
            // When the broadcast is handled the method returns; otherwise it does the full local
            // invalidation of both data and metadata caches.
            if (ServerToolkit.BroadcastCommand(ServerCommand.InvalidateSchemaCache, "1"))
            {
                return;
            }

            this.InvalidateFusionSchemaCache(true, true);
        }

        public override Table[] GetAllTables()
        {
            return FusionDriverRoutines.GetAllTables(this);
        }

        public override Constraint[] GetConstraints(Teltera.AdHoc.Database.DatabaseSchema schema)
        {
            return FusionDriverRoutines.GetConstraints(this, schema);
        }

        public override StoredProcedure[] GetAllStoredProcedures()
        {
            return FusionDriverRoutines.GetAllStoredProcedures(this);
        }

        public override Param[] GetParams(StoredProcedure storedProcedure)
        {
            // The routines take the procedure's full name rather than the object, here and in
            // GetColumns below.
            return FusionDriverRoutines.GetParams(this, storedProcedure.FullName);
        }

        public override Column[] GetColumns(StoredProcedure storedProcedure)
        {
            return FusionDriverRoutines.GetColumns(this, storedProcedure.FullName);
        }

        public override Column[] GetColumns(Table table)
        {
            return FusionDriverRoutines.GetColumns(this, table);
        }

        public override Version DetectVersion()
        {
            // Uses the first connection in list order, which need not be the default one. With an
            // empty list the List indexer throws ArgumentOutOfRangeException.
            return this.fusionConnections[0].GetVersion();
        }


        internal override void GetFunctionSchemaAndName(string inName, out string name, out string schema)
        {
            FusionDriverRoutines.GetFunctionSchemaAndName(this, inName, out name, out schema);
        }

        internal override SqlObjectParameter[] GetFunctionMetadata(string name, out bool isScalar)
        {
            return FusionDriverRoutines.GetFunctionMetadata(this, name, out isScalar);
        }

        public override void GetMinMax(IDictionary<string, IList<string>> dateTimeColumns, out DateTime minDate, out DateTime maxDate)
        {
            FusionDriverRoutines.GetMinMax(this, dateTimeColumns, out minDate, out maxDate);
        }

        /// <summary>
        /// The SQL-generation, command and data overrides all route to FusionDriverRoutines; the
        /// plain Oracle versions stay reachable through the Base* interface members above.
        /// </summary>
        public override void GenerateSQL(ref Report report, bool includeParams, ref string sql, out System.Collections.IList param)
        {
            FusionDriverRoutines.GenerateSQL(this, ref report, includeParams, ref sql, out param);
        }

        public override void GenerateTotalsSQL(ref Report report, bool includeParams, ref string sql, out System.Collections.IList param)
        {
            FusionDriverRoutines.GenerateTotalsSQL(this, ref report, includeParams, ref sql, out param);
        }

        public override IDbCommand GenerateCommand(ref Report report, bool grandTotalCommand)
        {
            return FusionDriverRoutines.GenerateCommand(this, ref report, grandTotalCommand);
        }

        public override IDbCommand GenerateTotalsCommand(ref Report report, int firstIgnored)
        {
            return FusionDriverRoutines.GenerateTotalsCommand(this, ref report, firstIgnored);
        }

        public override DataSet GetDataSet(IDbCommand command, string reportPart)
        {
            return FusionDriverRoutines.GetDataSet(this, command, reportPart);
        }

        public override DataTable GetDataTable(Report report, IDbCommand command)
        {
            return FusionDriverRoutines.GetDataTable(this, report, command);
        }

        /// <summary>
        /// Removes at most one connection.
        /// </summary>
        public void RemoveConnection(string alias)
        {
            Log.WriteToLog(
                LogArea.Database,
                LogCommand.AddMethodCallNote,
                nameof(FusionDriverOracle),
                nameof(RemoveConnection),
                LogCommand.AddStringValue,
                nameof(alias),
                alias);

            // A connection matches when AliasPresents accepts the alias with "/" appended, or when
            // the alias is null or empty and the connection is the default. For example, "sales"
            // is tested as "sales/". The loop does not stop at a match, so the last matching index
            // is the one removed.
            int indexToRemove = -1;
            for(int i = 0; i < this.fusionConnections.Count; i++)
            {
                if(this.fusionConnections[i].AliasPresents(alias + "/") ||
                    (string.IsNullOrEmpty(alias) && this.fusionConnections[i].IsDefault))
                {
                    indexToRemove = i;
                }
            }

            // When nothing matches, the list and both caches stay untouched.
            if(indexToRemove >= 0)
            {
                this.fusionConnections.RemoveAt(indexToRemove);
                // Both the base and the fusion combined strings are reset so they are rebuilt from
                // the changed list.
                base.combinedConnectionStrings = null;
                this.fusionCombinedConnectionStrings = null;
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, nameof(FusionDriverOracle), nameof(RemoveConnection));
        }

        public void RemoveAllConnections()
        {
            // Clears every connection, including the default, and resets both combined-string
            // caches.
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, nameof(FusionDriverOracle), nameof(RemoveAllConnections));

            this.fusionConnections.Clear();
            base.combinedConnectionStrings = null;
            this.fusionCombinedConnectionStrings = null;

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, nameof(FusionDriverOracle), nameof(RemoveAllConnections));
        }

        public void AddCustomConnection(FusionConnection customConnection)
        {
            Log.WriteToLog(
                LogArea.Database,
                LogCommand.AddMethodCallNote,
                nameof(FusionDriverOracle),
                nameof(AddCustomConnection),
                LogCommand.AddFusionConnectionData,
                nameof(customConnection),
                customConnection);

            // The licence limit is checked before the alias check. With a limit of 3 and 3
            // connections present, adding a fourth throws.
            if(this.fusionConnections.Count >= License.Current.MaxFusionConnectionsAllowed)
                throw new Exception("Maximum allowed number of fusion connections reached.");

            foreach(FusionConnection fc in this.fusionConnections)
            {
                // Duplicates are found ignoring case, so "Sales" clashes with "sales". A null
                // alias on the new connection throws NullReferenceException here whenever the list
                // is not empty. Unlike AddConnection, there is no rule here about the default
                // connection's type.
                if(customConnection.Alias.ToLower() == fc.Alias.ToLower())
                {
                    throw new Exception("Connection with such alias already exists.");
                }
            }

            this.fusionConnections.Add(customConnection);
            base.combinedConnectionStrings = null;
            this.fusionCombinedConnectionStrings = null;

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, nameof(FusionDriverOracle), nameof(AddCustomConnection));
        }

        public void AddConnection(string alias, FusionConnectionType fusionConnectionType, string getSchemaUrl)
        {
            Log.WriteToLog(
                LogArea.Database,
                LogCommand.AddMethodCallNote,
                nameof(FusionDriverOracle),
                nameof(AddConnection),
                LogCommand.AddStringValue,
                nameof(alias),
                alias,
                LogCommand.AddVariableBaseDesc,
                nameof(fusionConnectionType),
                fusionConnectionType,
                true,
                LogCommand.AddStringValue,
                nameof(getSchemaUrl),
                Utility.ConcealString(getSchemaUrl));

            // Same licence limit as AddCustomConnection: Count must be below
            // MaxFusionConnectionsAllowed.
            if(this.fusionConnections.Count >= License.Current.MaxFusionConnectionsAllowed)
                throw new Exception("Maximum allowed number of fusion connections reached.");

            foreach(FusionConnection fc in this.fusionConnections)
            {
                // Case-insensitive duplicate check. With a null alias and at least one existing
                // connection, ToLower throws before the default-type rule below is reached.
                if (alias.ToLower() == fc.Alias.ToLower())
                {
                    throw new Exception("Connection with such alias already exists.");
                }
            }

            // A null or empty alias creates the default connection, and that one must be Oracle.
            if (string.IsNullOrEmpty(alias) && fusionConnectionType != FusionConnectionType.Oracle)
            {
                throw new Exception("Default connection must be Oracle.");
            }

            // Any FusionConnectionType value not listed here leaves the switch without adding a
            // connection, without resetting caches and without raising an error.
            switch(fusionConnectionType)
            {
                case FusionConnectionType.MsSql:
                case FusionConnectionType.Oracle:
                case FusionConnectionType.MySql:
                case FusionConnectionType.PostgreSql:
                    {
                        // For the four direct types the third argument carries the connection
                        // string; for OData it carries the service URL.
                        this.fusionConnections.Add(new DirectFusionConnection(alias, fusionConnectionType, getSchemaUrl));
                        base.combinedConnectionStrings = null;
                        this.fusionCombinedConnectionStrings = null;
                    }
                    break;

                case FusionConnectionType.OData:
                {
                    this.fusionConnections.Add(new ODataFusionConnection(alias, getSchemaUrl));
                    base.combinedConnectionStrings = null;
                    this.fusionCombinedConnectionStrings = null;
                }
                break;
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, nameof(FusionDriverOracle), nameof(AddConnection));
        }

        /// <summary>
        /// Initialization must come first so AdHocContext.Driver is a fusion driver when one can be
        /// built. The steps run in order: add the connection, invalidate the name map and local
        /// schema cache, fix visible datasources, then create categories. AddConnection throws on a
        /// duplicate alias or the licence limit before any cache work.
        /// </summary>
        public static void AddSqlConnection(string alias, string newConnectionString)
        {
            Log.WriteToLog(
                LogArea.Database,
                LogCommand.AddMethodCallNote,
                nameof(FusionDriverOracle),
                nameof(AddSqlConnection),
                LogCommand.AddStringValues,
                new string[]
                {
                    nameof(alias),
                    alias,
                    nameof(newConnectionString),
                    Utility.ConcealString(newConnectionString),
                });

            // Installs a FusionDriverOracle when the current driver is not already a fusion driver
            // and the configuration allows it.
            FusionDriverOracle.InitializeFromExistingDriver();

            // If initialization declined, for example because the configuration is neither
            // database nor file system, the call returns quietly with nothing added.
            if (!(AdHocContext.Driver is IFusionDriver)) // Multiple connections are supported only by the IFusionDriver
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, nameof(FusionDriverOracle), nameof(AddSqlConnection));
                return;
            }

            (AdHocContext.Driver as FusionDriverOracle).AddConnection(alias, FusionConnectionType.MsSql, newConnectionString);
            (AdHocContext.Driver as FusionDriverOracle).InvalidateFusionSchemaCache(false, false);
            (AdHocContext.Driver as FusionDriverOracle).FixVisibleDatasources();
            (AdHocContext.Driver as FusionDriverOracle).CreateDatasourcesCategories();

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, nameof(FusionDriverOracle), nameof(AddSqlConnection));
        }

        /// <summary>
        /// Same sequence as AddSqlConnection but with the Oracle type, which also allows an empty
        /// alias for the default connection. If InitializeFromExistingDriver already added the
        /// default from OracleConnectionString, passing "" again throws the duplicate-alias
        /// exception.
        /// </summary>
        public static void AddOracleConnection(string alias, string newConnectionString)
        {
            Log.WriteToLog(
                LogArea.Database,
                LogCommand.AddMethodCallNote,
                nameof(FusionDriverOracle),
                nameof(AddOracleConnection),
                LogCommand.AddStringValues,
                new string[]
                {
                    nameof(alias),
                    alias,
                    nameof(newConnectionString),
                    // it can be Oracle connection string or URL
                    Utility.ConcealString(newConnectionString),
                });

            FusionDriverOracle.InitializeFromExistingDriver();

            if (!(AdHocContext.Driver is IFusionDriver)) // Multiple connections are supported only by the IFusionDriver
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, nameof(FusionDriverOracle), nameof(AddOracleConnection));
                return;
            }

            (AdHocContext.Driver as FusionDriverOracle).AddConnection(alias, FusionConnectionType.Oracle, newConnectionString);
            (AdHocContext.Driver as FusionDriverOracle).InvalidateFusionSchemaCache(false, false);
            (AdHocContext.Driver as FusionDriverOracle).FixVisibleDatasources();
            (AdHocContext.Driver as FusionDriverOracle).CreateDatasourcesCategories();

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, nameof(FusionDriverOracle), nameof(AddOracleConnection));
        }

        /// <summary>
        /// Same sequence as AddSqlConnection with the MySql connection type.
        /// </summary>
        public static void AddMySqlConnection(string alias, string newConnectionString)
        {
            Log.WriteToLog(
                LogArea.Database,
                LogCommand.AddMethodCallNote,
                nameof(FusionDriverOracle),
                nameof(AddMySqlConnection),
                LogCommand.AddStringValues,
                new string[]
                {
                    nameof(alias),
                    alias,
                    nameof(newConnectionString),
                    Utility.ConcealString(newConnectionString),
                });

            FusionDriverOracle.InitializeFromExistingDriver();

            if (!(AdHocContext.Driver is IFusionDriver)) // Multiple connections are supported only by the IFusionDriver
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, nameof(FusionDriverOracle), nameof(AddMySqlConnection));
                return;
            }

            (AdHocContext.Driver as FusionDriverOracle).AddConnection(alias, FusionConnectionType.MySql, newConnectionString);
            (AdHocContext.Driver as FusionDriverOracle).InvalidateFusionSchemaCache(false, false);
            (AdHocContext.Driver as FusionDriverOracle).FixVisibleDatasources();
            (AdHocContext.Driver as FusionDriverOracle).CreateDatasourcesCategories();

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, nameof(FusionDriverOracle), nameof(AddMySqlConnection));
        }

        /// <summary>
        /// Like the other helpers, the URL is logged through ConcealString.
        /// </summary>
        public static void AddODataConnection(string alias, string url)
        {
            // Follows the same initialize, add, invalidate, fix and categorize sequence, using the
            // OData type, so the URL becomes an ODataFusionConnection.
            Log.WriteToLog(
                LogArea.Database,
                LogCommand.AddMethodCallNote,
                nameof(FusionDriverOracle),
                nameof(AddODataConnection),
                LogCommand.AddStringValues,
                new string[]
                {
                    nameof(alias),
                    alias,
                    nameof(url),
                    Utility.ConcealString(url)
                });

            FusionDriverOracle.InitializeFromExistingDriver();

            if (!(AdHocContext.Driver is IFusionDriver)) // Multiple connections are supported only by the IFusionDriver
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, nameof(FusionDriverOracle), nameof(AddODataConnection));
                return;
            }

            (AdHocContext.Driver as FusionDriverOracle).AddConnection(alias, FusionConnectionType.OData, url);
            (AdHocContext.Driver as FusionDriverOracle).InvalidateFusionSchemaCache(false, false);
            (AdHocContext.Driver as FusionDriverOracle).FixVisibleDatasources();
            (AdHocContext.Driver as FusionDriverOracle).CreateDatasourcesCategories();

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, nameof(FusionDriverOracle), nameof(AddODataConnection));
        }

        /// <summary>
        /// Same sequence as AddSqlConnection with the PostgreSql connection type.
        /// </summary>
        public static void AddPostgreSqlConnection(string alias, string newConnectionString)
        {
            Log.WriteToLog(
                LogArea.Database,
                LogCommand.AddMethodCallNote,
                nameof(FusionDriverOracle),
                nameof(AddPostgreSqlConnection),
                LogCommand.AddStringValues,
                new string[]
                {
                    nameof(alias),
                    alias,
                    nameof(newConnectionString),
                    Utility.ConcealString(newConnectionString)
                });

            FusionDriverOracle.InitializeFromExistingDriver();

            if (!(AdHocContext.Driver is IFusionDriver)) // Multiple connections are supported only by the IFusionDriver
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, nameof(FusionDriverOracle), nameof(AddPostgreSqlConnection));
                return;
            }

            (AdHocContext.Driver as FusionDriverOracle).AddConnection(alias, FusionConnectionType.PostgreSql, newConnectionString);
            (AdHocContext.Driver as FusionDriverOracle).InvalidateFusionSchemaCache(false, false);
            (AdHocContext.Driver as FusionDriverOracle).FixVisibleDatasources();
            (AdHocContext.Driver as FusionDriverOracle).CreateDatasourcesCategories();

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, nameof(FusionDriverOracle), nameof(AddPostgreSqlConnection));
        }

        /// <summary>
        /// Unlike the Add*Connection helpers, this does not initialize the driver first. It does
        /// nothing when no fusion driver is installed and otherwise uses the driver's current
        /// DatabaseSchema.
        /// </summary>
        public static void AddConstraintSimple(
            string primaryColumn,
            string foreignColumn)
        {
            if (!(AdHocContext.Driver is IFusionDriver))
            {
                return;
            }

            (AdHocContext.Driver as FusionDriverOracle).AddConstraint(primaryColumn, foreignColumn);
        }

        /// <summary>
        /// Same guard as AddConstraintSimple; the result of RemoveConstraint is discarded.
        /// </summary>
        public static void RemoveConstraintSimple(
            string fullyQualifiedPrimaryColumn,
            string fullyQualifiedForeignColumn)
        {
            if (!(AdHocContext.Driver is IFusionDriver))
            {
                return;
            }

            (AdHocContext.Driver as FusionDriverOracle).RemoveConstraint(fullyQualifiedPrimaryColumn, fullyQualifiedForeignColumn);
        }

        /// <summary>
        /// Fills in the driver's current DatabaseSchema and goes through the three-argument
        /// override, so both forms reach FusionDriverRoutines.
        /// </summary>
        public override void AddConstraint(string primaryColumn, string foreignColumn)
        {
            this.AddConstraint(primaryColumn, foreignColumn, DatabaseSchema);
        }

        public override void AddConstraint(string primaryColumn, string foreignColumn, Teltera.AdHoc.Database.DatabaseSchema schema)
        {
            FusionDriverRoutines.AddConstraint(this, primaryColumn, foreignColumn, schema);
        }

        /// <summary>
        /// Same pattern as AddConstraint: the current DatabaseSchema is passed to the
        /// three-argument form.
        /// </summary>
        public override bool RemoveConstraint(string fullyQualifiedPrimaryColumn, string fullyQualifiedForeignColumn)
        {
            return this.RemoveConstraint(fullyQualifiedPrimaryColumn, fullyQualifiedForeignColumn, DatabaseSchema);
        }

        public override bool RemoveConstraint(string fullyQualifiedPrimaryColumn, string fullyQualifiedForeignColumn, Teltera.AdHoc.Database.DatabaseSchema schema)
        {
            return FusionDriverRoutines.RemoveConstraint(this, fullyQualifiedPrimaryColumn, fullyQualifiedForeignColumn, schema);
        }

        public override void AddForcedLeftJoin(string primaryTable, string foreignTable)
        {
            FusionDriverRoutines.AddForcedLeftJoin(this, primaryTable, foreignTable);
        }

        public override void AddForcedLeftJoin(string table)
        {
            FusionDriverRoutines.AddForcedLeftJoin(this, table);
        }

        /// <summary>
        /// Idempotent: it returns at once if a fusion driver is already installed.
        /// </summary>
        public static void InitializeFromExistingDriver()
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, nameof(FusionDriverOracle), nameof(InitializeFromExistingDriver));

            if (AdHocContext.Driver is IFusionDriver)
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, nameof(FusionDriverOracle), nameof(InitializeFromExistingDriver));
                return; // alredy initialized
            }

            // Read before the configuration so it can be logged, concealed, if reading the
            // configuration fails.
            string sqlCs = AdHocSettings.OracleConnectionString;
            AdHocConfig config;
            try
            {
                // Any exception from reading the configuration is logged and treated as a missing
                // configuration, so initialization is skipped instead of failing.
                config = AdHocSettings.AdHocConfig;
            }
            catch (Exception x)
            {
                Log.WriteError(Log.AddStringValue(nameof(sqlCs), Utility.ConcealString(sqlCs)), x);
                config = null;
            }

            if (config == null)
            {
                Log.WriteToLog(
                    LogArea.Database,
                    LogCommand.AddMethodExitNote,
                    nameof(FusionDriverOracle),
                    nameof(InitializeFromExistingDriver),
                    LogCommand.AddStringValue,
                    nameof(sqlCs),
                    Utility.ConcealString(sqlCs),
                    LogCommand.AddVariableBaseDesc,
                    nameof(config),
                    config,
                    false);

                return; // not a valid configuration
            }

            // Only database and file-system configurations get a fusion driver; any other
            // configuration leaves the current driver in place.
            if (!(config is DatabaseAdHocConfig) && !(config is FileSystemAdHocConfig))
            {
                Log.WriteToLog(
                    LogArea.Database,
                    LogCommand.AddMethodExitNote,
                    nameof(FusionDriverOracle),
                    nameof(InitializeFromExistingDriver),
                    LogCommand.AddStringValue,
                    nameof(sqlCs),
                    Utility.ConcealString(sqlCs),
                    LogCommand.AddVariableBaseDesc,
                    nameof(config),
                    config,
                    false);

                return; // only database and file configuration support fusion driver
            }

            var driver = new FusionDriverOracle();
            // The driver is installed before any connection is added, so with an empty
            // OracleConnectionString the context holds a fusion driver with no connections, and
            // DetectVersion would then throw.
            AdHocContext.Driver = driver;
            if (!String.IsNullOrEmpty(sqlCs))
            {
                // The Oracle connection string becomes the default connection under the empty
                // alias.
                driver.AddConnection("", FusionConnectionType.Oracle, sqlCs);
                // the SavedReportsDriver should always be passed in
                if (config is DatabaseAdHocConfig)
                    (config as DatabaseAdHocConfig).SavedReportsDriver = new OracleDriver(sqlCs);
            }

            (AdHocContext.Driver as FusionDriverOracle).InvalidateFusionSchemaCache(false, false);

            Log.WriteToLog(
                LogArea.Database,
                LogCommand.AddMethodExitNote,
                nameof(FusionDriverOracle),
                nameof(InitializeFromExistingDriver),
                LogCommand.AddStringValue,
                nameof(sqlCs),
                Utility.ConcealString(sqlCs));
        }
    } // class
} // namespace
