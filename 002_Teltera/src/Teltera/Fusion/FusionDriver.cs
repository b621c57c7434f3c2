using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Collections;

#if STANDARD
using Teltera.Internal.Database;
#endif
using Teltera.AdHoc.Database;
using Constraint = Teltera.AdHoc.Database.Constraint;
#if !STANDARD
using Teltera.AdHoc;
using Teltera.AdHoc.Database;
#endif
using Teltera.AdHoc.Webservices;
using Teltera.AdHoc.Toolkits;


namespace Teltera.Fusion
{
    [Serializable]
    public class FusionDriver: MSSQLDriver, IFusionDriverInternal, IFusionDriver
    {
        private readonly List<FusionConnection> fusionConnections = new List<FusionConnection>();
        private string fusionCombinedConnectionStrings;
        [NonSerialized]
        private Dictionary<string, List<FusionConnection>> connectionsByNamePart;

        #region IFusionDriverInternal Members

        string IFusionDriverInternal.NodeOpen
        {
            get
            {
                return "[";
            }
        }

        string IFusionDriverInternal.NodeClose
        {
            get
            {
                return "]";
            }
        }

        bool IFusionDriverInternal.AddingMultipleConstraints
        {
            get
            {
                return this.addingMultipleConstraints;
            }
        }

        Dictionary<string, List<FusionConnection>> IFusionDriverInternal.ConnectionsByNamePart
        {
            get
            {
                if (this.connectionsByNamePart == null)
                {
                    this.connectionsByNamePart = new Dictionary<string, List<FusionConnection>>();
                }

                return this.connectionsByNamePart;
            }
        }

        void IFusionDriverInternal.BaseGenerateSQL(ref Report report, bool includeParams, ref string sql,
            out IList param)
        {
            base.GenerateSQL(ref report, includeParams, ref sql, out param);
        }

        void IFusionDriverInternal.BaseGenerateTotalsSQL(ref Report report, bool includeParams, ref string sql, out IList param)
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

        IDbDataAdapter IFusionDriverInternal.CreateDataAdapterProxy(IDbCommand command)
        {
            return CreateDataAdapter(command);
        }

        void IFusionDriverInternal.GetClearSchemaObjectNameProxy(string obj, char wrapper, out string schema, out string name)
        {
            GetClearSchemaObjectName(obj, wrapper, out schema, out name);
        }

        void IFusionDriverInternal.SortSchemaInfoContentsProxy(ref DataBaseInfo[] schemaInfo)
        {
            SortSchemaInfoContents(ref schemaInfo);
        }

        void IFusionDriverInternal.BaseAddConstraint(string primaryColumn, string foreignColumn, DatabaseSchema schema)
        {
            base.AddConstraint(primaryColumn, foreignColumn, schema);
        }

        bool IFusionDriverInternal.BaseRemoveConstraint(string fullyQualifiedPrimaryColumn, string fullyQualifiedForeignColumn, 
            DatabaseSchema schema)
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

        string[] IFusionDriverInternal.GetAllConnectionAliases()
        {
            List<string> aliases = new List<string>();
            foreach (FusionConnection connection in fusionConnections)
            {
                aliases.Add(connection.Alias);
            }

            return aliases.ToArray();
        }

        List<FusionConnection> IFusionDriverInternal.PickupConnectionsByEntityNamePart(string s)
        {
            return FusionDriverRoutines.PickupConnectionsByEntityNamePart(this, s);
        }

        List<FusionConnection> IFusionDriverInternal.PickupConnections(Report report,
            out Dictionary<string, DataSourceAssignation> datasourcesAgainstConnections)
        {
            return FusionDriverRoutines.PickupConnections(this, report, out datasourcesAgainstConnections);
        }

        FusionConnection IFusionDriverInternal.GetConnectionByAlias(string alias)
        {
            foreach (FusionConnection connection in fusionConnections)
            {
                if (connection.Alias == alias)
                {
                    return connection;
                }
            }

            throw new Exception("Could not find connection with alias " + alias);
        }

        void IFusionDriverInternal.InvalidateConnectionSchemaIDs()
        {
            foreach (FusionConnection connection in fusionConnections)
            {
                connection.InvalidateVolatileCaches();
            }
        }

        string IFusionDriverInternal.FusionCombinedConnectionStrings()
        {
            return FusionDriverRoutines.FusionCombinedConnectionStrings(this, ref this.fusionCombinedConnectionStrings);
        }

        string IFusionDriverInternal.SchemaCacheKey
        {
            get
            {
                return CurrentSchemaId;
            }
        }

        #endregion

        public override DataBaseInfo[] GetSchemaInfo(bool useSingleDatabaseForFusionDriver, bool lazy)
        {
            return FusionDriverRoutines.GetSchemaInfo(this, DatabaseSchema, useSingleDatabaseForFusionDriver, lazy);
        }

        public override void CheckConnection()
        {
        }

        public string TestConnection(string alias)
        {
            return FusionDriverRoutines.TestConnection(this, alias);
        }

        public bool HasConnections()
        {
            return fusionConnections.Count > 0;
        }

        public List<FusionConnection> GetAllConnections()
        {
            return fusionConnections;
        }

        public FusionConnection DefaultConnection
        {
            get
            {
                foreach (FusionConnection connection in fusionConnections)
                {
                    if (connection.IsDefault) return connection;
                }

                return null;
            }
        }

        protected override void BeginEndAddingMultipleConstraints()
        {
            this.connectionsByNamePart = null;
            foreach (FusionConnection connection in fusionConnections)
            {
                connection.InvalidateVolatileCaches();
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

        public FusionConnection ProcessCommand(IDbCommand command, string reportPart, ref DataSet ds,
            List<DataSourceAssignation> assignations, bool generateDataSet, out string sql)
        {
            return FusionDriverRoutines.ProcessCommand(this, command, reportPart, ref ds, assignations, generateDataSet,
                out sql);
        }

        public void ProcessMultipleConnectionsCommand(IDbCommand command, IDbConnection connection,
            List<DataSourceAssignation> assignations, string sql)
        {
            FusionDriverRoutines.ProcessMultipleConnectionsCommand(this, command, connection, assignations, sql);
        }

        private void InvalidateFusionSchemaCache(bool cleanUpDataCache, bool cleanUpMetaDataCache)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriver",
                "InvalidateFusionSchemaCache",
                LogCommand.AddVariableBaseDesc, "cleanUpDataCache", cleanUpDataCache, true,
                LogCommand.AddVariableBaseDesc, "cleanUpMetaDataCache", cleanUpMetaDataCache, true
            );

            connectionsByNamePart = null;
            InvalidateSchemaCacheLocal(cleanUpDataCache);
            if (cleanUpMetaDataCache)
            {
                foreach (FusionConnection connection in fusionConnections)
                {
                    connection.InvalidateSchemaCache();
                }

                FusionConnection.CleanupSchemaCache();
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriver",
                "InvalidateFusionSchemaCache");
        }

        public override void InvalidateDatasourcesInSchemaCache(string[] datasources)
        {
            if (ServerToolkit.BroadcastCommand(ServerCommand.InvalidateDatasourcesInSchemaCache, String.Join("\u0007", datasources))) return;

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriver",
                "InvalidateDatasourcesInSchemaCache"
            );

            this.connectionsByNamePart = null;
            InvalidateSchemaCacheLocal(false);
            foreach (FusionConnection connection in fusionConnections)
            {
                connection.InvalidateDatasourcesInSchemaCache(datasources);
            }
            FusionConnection.CleanupSchemaCache();

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriver",
                "InvalidateDatasourcesInSchemaCache");
        }

        public override void InvalidateSchemaCache()
        {
            if (ServerToolkit.BroadcastCommand(ServerCommand.InvalidateSchemaCache, "1")) return;

            InvalidateFusionSchemaCache(true, true);
        }

        public override Table[] GetAllTables()
        {
            return FusionDriverRoutines.GetAllTables(this);
        }

        public override Constraint[] GetConstraints(DatabaseSchema schema)
        {
            return FusionDriverRoutines.GetConstraints(this, schema);
        }

        public override StoredProcedure[] GetAllStoredProcedures()
        {
            return FusionDriverRoutines.GetAllStoredProcedures(this);
        }

        public override Param[] GetParams(StoredProcedure storedProcedure)
        {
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
            return fusionConnections[0].GetVersion();
        }

        internal override void GetFunctionSchemaAndName(string inName, out string name, out string schema)
        {
            FusionDriverRoutines.GetFunctionSchemaAndName(this, inName, out name, out schema);
        }

        internal override SqlObjectParameter[] GetFunctionMetadata(string name, out bool isScalar)
        {
            return FusionDriverRoutines.GetFunctionMetadata(this, name, out isScalar);
        }

        public override void GetMinMax(IDictionary<string, IList<string>> dateTimeColumns, out DateTime minDate,
            out DateTime maxDate)
        {
            FusionDriverRoutines.GetMinMax(this, dateTimeColumns, out minDate, out maxDate);
        }

        public override void GenerateSQL(ref Report report, bool includeParams, ref string sql, out IList param)
        {
            FusionDriverRoutines.GenerateSQL(this, ref report, includeParams, ref sql, out param);
        }

        public override void GenerateTotalsSQL(ref Report report, bool includeParams, ref string sql, out IList param)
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

        public void RemoveConnection(string alias)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriver", "RemoveConnection",
                LogCommand.AddStringValue, "alias", alias);

            int indexToRemove = -1;
            for (int i = 0; i < fusionConnections.Count; i++)
            {
                if (@fusionConnections[i].AliasPresents(alias + "/") ||
                    (String.IsNullOrEmpty(alias) && @fusionConnections[i].IsDefault))
                {
                    indexToRemove = i;
                }
            }

            if (indexToRemove >= 0)
            {
                fusionConnections.RemoveAt(indexToRemove);

                combinedConnectionStrings = null;
                fusionCombinedConnectionStrings = null;
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriver", "RemoveConnection");
        }

        public void RemoveAllConnections()
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriver",
                "RemoveAllConnections");

            fusionConnections.Clear();

            combinedConnectionStrings = null;
            fusionCombinedConnectionStrings = null;

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriver",
                "RemoveAllConnections");
        }

        public void AddCustomConnection(FusionConnection customConnection)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriver",
                "AddCustomConnection",
                LogCommand.AddFusionConnectionData, "customConnection", customConnection
            );

            if (fusionConnections.Count >= License.Current.MaxFusionConnectionsAllowed)
                throw new Exception("Maximum allowed number of fusion connections reached.");

            foreach (FusionConnection fusionConnection in fusionConnections)
            {
                if (customConnection.Alias.ToLower() == fusionConnection.Alias.ToLower())
                    throw new Exception("Connection with such alias already exists.");
            }

            fusionConnections.Add(customConnection);

            combinedConnectionStrings = null;
            fusionCombinedConnectionStrings = null;

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriver",
                "AddCustomConnection");
        }

        public void AddConnection(string alias, FusionConnectionType fusionConnectionType, string getSchemaUrl)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriver", "AddConnection",
                LogCommand.AddStringValue, "alias", alias,
                LogCommand.AddVariableBaseDesc, "fusionConnectionType", fusionConnectionType, true,
                LogCommand.AddStringValue, "getSchemaUrl", Teltera.AdHoc.Utility.ConcealString(getSchemaUrl)
            );

            if (fusionConnections.Count >= License.Current.MaxFusionConnectionsAllowed)
                throw new Exception("Maximum allowed number of fusion connections reached.");

            foreach (FusionConnection fusionConnection in fusionConnections)
            {
                if (alias.ToLower() == fusionConnection.Alias.ToLower())
                    throw new Exception("Connection with such alias already exists.");
            }

            if (string.IsNullOrEmpty(alias) &&
                fusionConnectionType != FusionConnectionType.MsSql)
            {
                throw new Exception("Default connection must be MsSql.");
            }
            switch (fusionConnectionType)
            {
                case FusionConnectionType.MsSql:
                case FusionConnectionType.Oracle:
                case FusionConnectionType.MySql:
                case FusionConnectionType.PostgreSql:
                    fusionConnections.Add(new DirectFusionConnection(alias, fusionConnectionType, getSchemaUrl));

                    combinedConnectionStrings = null;
                    fusionCombinedConnectionStrings = null;
                    break;

                case FusionConnectionType.OData:
                    fusionConnections.Add(new ODataFusionConnection(alias, getSchemaUrl));

                    combinedConnectionStrings = null;
                    fusionCombinedConnectionStrings = null;
                    break;
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriver", "AddConnection");
        }

        public static void AddSqlConnection(string alias, string newConnectionString)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriver", "AddSqlConnection",
                LogCommand.AddStringValues, new[] { "alias", alias, "newConnectionString", Teltera.AdHoc.Utility.ConcealString(newConnectionString) }
            );

            InitializeFromExistingDriver();

            if (!(AdHocContext.Driver is IFusionDriver))
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriver",
                    "AddSqlConnection");
                return;
            }

            ((FusionDriver) AdHocContext.Driver).AddConnection(alias, FusionConnectionType.MsSql, newConnectionString);
            ((FusionDriver)AdHocContext.Driver).InvalidateFusionSchemaCache(false, false);
            ((FusionDriver)AdHocContext.Driver).FixVisibleDatasources();
            ((FusionDriver)AdHocContext.Driver).CreateDatasourcesCategories();

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriver",
                "AddSqlConnection");
        }

        public static void AddOracleConnection(string alias, string newConnectionString)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriver",
                "AddOracleConnection",
                LogCommand.AddStringValues, new[] { "alias", alias, "newConnectionString", Teltera.AdHoc.Utility.ConcealString(newConnectionString) }
            );

            InitializeFromExistingDriver();

            if (!(AdHocContext.Driver is IFusionDriver))
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriver",
                    "AddOracleConnection");
                return;
            }

            ((FusionDriver)AdHocContext.Driver).AddConnection(alias, FusionConnectionType.Oracle, newConnectionString);
            ((FusionDriver)AdHocContext.Driver).InvalidateFusionSchemaCache(false, false);
            ((FusionDriver)AdHocContext.Driver).FixVisibleDatasources();
            ((FusionDriver)AdHocContext.Driver).CreateDatasourcesCategories();

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriver",
                "AddOracleConnection");
        }

        public static void AddMySqlConnection(string alias, string newConnectionString)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriver", "AddMySqlConnection",
                LogCommand.AddStringValues, new[] { "alias", alias, "newConnectionString", Teltera.AdHoc.Utility.ConcealString(newConnectionString) }
            );

            InitializeFromExistingDriver();

            if (!(AdHocContext.Driver is IFusionDriver))
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriver",
                    "AddMySqlConnection");
                return;
            }

            ((FusionDriver)AdHocContext.Driver).AddConnection(alias, FusionConnectionType.MySql, newConnectionString);
            ((FusionDriver)AdHocContext.Driver).InvalidateFusionSchemaCache(false, false);
            ((FusionDriver)AdHocContext.Driver).FixVisibleDatasources();
            ((FusionDriver)AdHocContext.Driver).CreateDatasourcesCategories();

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriver",
                "AddMySqlConnection");
        }

        public static void AddODataConnection(string alias, string url)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriver",
                "AddODataConnection", LogCommand.AddStringValues, new[] { "alias", alias, "url", Teltera.AdHoc.Utility.ConcealString(url) });

            InitializeFromExistingDriver();

            if (!(AdHocContext.Driver is IFusionDriver))
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriver",
                    "AddODataConnection");
                return;
            }

            ((FusionDriver)AdHocContext.Driver).AddConnection(alias, FusionConnectionType.OData, url);
            ((FusionDriver)AdHocContext.Driver).InvalidateFusionSchemaCache(false, false);
            ((FusionDriver)AdHocContext.Driver).FixVisibleDatasources();
            ((FusionDriver)AdHocContext.Driver).CreateDatasourcesCategories();

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriver",
                "AddODataConnection");
        }

        public static void AddPostgreSqlConnection(string alias, string newConnectionString)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriver",
                "AddPostgreSqlConnection", 
                LogCommand.AddStringValues, new[] { "alias", alias, "newConnectionString", Teltera.AdHoc.Utility.ConcealString(newConnectionString) }
            );

            InitializeFromExistingDriver();

            if (!(AdHocContext.Driver is IFusionDriver))
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriver",
                    "AddPostgreSqlConnection");
                return;
            }

            ((FusionDriver)AdHocContext.Driver).AddConnection(alias, FusionConnectionType.PostgreSql,
                newConnectionString);
            ((FusionDriver)AdHocContext.Driver).InvalidateFusionSchemaCache(false, false);
            ((FusionDriver)AdHocContext.Driver).FixVisibleDatasources();
            ((FusionDriver)AdHocContext.Driver).CreateDatasourcesCategories();

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriver",
                "AddPostgreSqlConnection");
        }

        public static void AddConstraintSimple(string primaryColumn, string foreignColumn)
        {
            if (!(AdHocContext.Driver is IFusionDriver))
                return;

            ((FusionDriver) AdHocContext.Driver).AddConstraint(primaryColumn, foreignColumn);
        }

        public static void RemoveConstraintSimple(string fullyQualifiedPrimaryColumn, string fullyQualifiedForeignColumn)
        {
            if (!(AdHocContext.Driver is IFusionDriver))
                return;

            ((FusionDriver) AdHocContext.Driver).RemoveConstraint(fullyQualifiedPrimaryColumn,
                fullyQualifiedForeignColumn);
        }

        public override void AddConstraint(string primaryColumn, string foreignColumn)
        {
            AddConstraint(primaryColumn, foreignColumn, DatabaseSchema);
        }

        public override void AddConstraint(string primaryColumn, string foreignColumn, DatabaseSchema schema)
        {
            FusionDriverRoutines.AddConstraint(this, primaryColumn, foreignColumn, schema);
        }

        public override bool RemoveConstraint(string fullyQualifiedPrimaryColumn, string fullyQualifiedForeignColumn)
        {
            return RemoveConstraint(fullyQualifiedPrimaryColumn, fullyQualifiedForeignColumn, DatabaseSchema);
        }

        public override bool RemoveConstraint(string fullyQualifiedPrimaryColumn, string fullyQualifiedForeignColumn, DatabaseSchema schema)
        {
            return FusionDriverRoutines.RemoveConstraint(this, fullyQualifiedPrimaryColumn,
                fullyQualifiedForeignColumn, schema);
        }

        public override void AddForcedLeftJoin(string primaryTable, string foreignTable)
        {
            FusionDriverRoutines.AddForcedLeftJoin(this, primaryTable, foreignTable);
        }

        public override void AddForcedLeftJoin(string table)
        {
            FusionDriverRoutines.AddForcedLeftJoin(this, table);
        }

        public static void InitializeFromExistingDriver()
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "FusionDriver",
                "InitializeFromExistingDriver");

            if (AdHocContext.Driver is IFusionDriver)
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriver",
                    "InitializeFromExistingDriver");
                return;
            }


            var sqlCs = AdHocSettings.SqlServerConnectionString;
            AdHocConfig config;
            try
            {
                config = AdHocSettings.AdHocConfig;
            }
            catch (Exception exc)
            {
                Log.WriteError(Log.AddStringValue("sqlCs", Teltera.AdHoc.Utility.ConcealString(sqlCs)), exc);
                config = null;
            }

            if (config == null)
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriver",
                    "InitializeFromExistingDriver", LogCommand.AddStringValue, "sqlCs",
                    Teltera.AdHoc.Utility.ConcealString(sqlCs), LogCommand.AddVariableBaseDesc, "config", config, false);
                return;
            }


            if (!(config is DatabaseAdHocConfig) && !(config is FileSystemAdHocConfig))
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriver",
                    "InitializeFromExistingDriver", LogCommand.AddStringValue, "sqlCs",
                    Teltera.AdHoc.Utility.ConcealString(sqlCs), LogCommand.AddVariableBaseDesc, "config", config, false);
                return;
            }


            FusionDriver fusionDriver = new FusionDriver();

            AdHocContext.Driver = fusionDriver;

            if (!String.IsNullOrEmpty(sqlCs))
            {
                fusionDriver.AddConnection("", FusionConnectionType.MsSql, sqlCs);
                if (config is DatabaseAdHocConfig)
                    ((DatabaseAdHocConfig) config).SavedReportsDriver = new MSSQLDriver(sqlCs);
            }

            ((FusionDriver)AdHocContext.Driver).InvalidateFusionSchemaCache(false, false);

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "FusionDriver",
                "InitializeFromExistingDriver", LogCommand.AddStringValue, 
                "sqlCs", Teltera.AdHoc.Utility.ConcealString(sqlCs)
            );
        }


        public FusionDriver()
        {
            if (!License.Current.FusionAllowed && !License.Current.IsTrial)
                throw new Exception("Fusion Extension Required.");
        }
    }
}
