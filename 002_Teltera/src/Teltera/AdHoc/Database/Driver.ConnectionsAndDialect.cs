using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Teltera.AdHoc.Exceptions;
using Teltera.AdHoc.Toolkits;
using Teltera.AdHoc.Webservices;
using Teltera.Fusion;

namespace Teltera.AdHoc.Database
{
    /// <summary>
    /// Connection, execution, schema, report-table and SQL-dialect members of the base driver.
    /// The dialect defaults are those of SQL Server; other drivers override them.
    /// </summary>
    public abstract partial class Driver
    {
        #region State

        private string connectionString;
        protected string combinedConnectionStrings;
        protected string defaultScemaName;
        protected bool addingMultipleConstraints;
        private DatabaseSchema operativeVolatileSchema;
        private int requestOperativeId;
        private string[] visibleDatasources;
        private Version version;
        private int cmdTimeout = -1;

        /// <summary>
        /// Counts schema cache invalidations; shown on the diagnostics page.
        /// </summary>
        public static int QuantityOfCallsInvalidate;

        public virtual string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value;
                combinedConnectionStrings = null;
                version = null;
            }
        }

        /// <summary>
        /// Connection string for writes; when empty, writes go through ConnectionString.
        /// </summary>
        public virtual string ConnectionStringRW { get; set; }

        public virtual string CombinedConnectionStrings
        {
            get { return combinedConnectionStrings ?? (combinedConnectionStrings = ConnectionString ?? ""); }
        }

        public string DefaultSchemaName
        {
            get { return defaultScemaName; }
            set { defaultScemaName = value; }
        }

        protected internal List<KeyValuePair<string, string>> NativeTypesOverrides { get; set; }

        public Dictionary<Type, DbType> TypeToDbTypeMap { get; set; }

        /// <summary>
        /// Native type name (upper case) to SqlType.
        /// </summary>
        public Hashtable NativeToInternalTypesMap { get; set; }

        private Hashtable typeGroups;

        protected virtual Hashtable TypeGroups
        {
            get
            {
                if (typeGroups == null)
                {
                    typeGroups = new Hashtable();
                    typeGroups[SqlTypeGroup.Boolean] = SqlType.Boolean;
                    typeGroups[SqlTypeGroup.Numeric] = SqlType.Int32;
                    typeGroups[SqlTypeGroup.Real] = SqlType.Double;
                    typeGroups[SqlTypeGroup.Money] = SqlType.Money;
                    typeGroups[SqlTypeGroup.DateTime] = SqlType.DateTime;
                    typeGroups[SqlTypeGroup.Date] = SqlType.Date;
                    typeGroups[SqlTypeGroup.Time] = SqlType.Time;
                    typeGroups[SqlTypeGroup.String] = SqlType.VarChar;
                    typeGroups[SqlTypeGroup.Binary] = SqlType.VarBinary;
                    typeGroups[SqlTypeGroup.Other] = SqlType.Variant;
                    typeGroups[SqlTypeGroup.None] = SqlType.Unknown;
                }
                return typeGroups;
            }
        }

        public int CmdTimeout
        {
            get { return cmdTimeout >= 0 ? cmdTimeout : AdHocSettings.SqlCommandTimeout; }
            set { cmdTimeout = value; }
        }

        public bool NoNeedToCheckLimitations { get; set; }

        public TimeSpan SchemaCachingTime
        {
            get { return schemaCachingTime; }
            set { schemaCachingTime = value; }
        }

        public TimeSpan QueryCachingTime
        {
            get { return queryCachingTime; }
            set { queryCachingTime = value; }
        }

        internal List<UserConstraintAction> UserConstraintsActions
        {
            get { return userConstraintsActions; }
            set { userConstraintsActions = value; }
        }

        public bool IsPsqlDriver { get; protected set; }

        internal virtual DBMS TargetDBMS
        {
            get { return DBMS.MSSql; }
        }

        public virtual string AsForTables
        {
            get { return "AS"; }
        }

        internal virtual bool UseFourNodesNotation
        {
            get { return false; }
        }

        /// <summary>
        /// Data sources this driver may show; defaults to the VisibleDataSources setting.
        /// </summary>
        public string[] VisibleDatasources
        {
            get { return visibleDatasources ?? AdHocSettings.VisibleDataSources ?? new string[0]; }
            set { visibleDatasources = value; }
        }

        /// <summary>
        /// Connection aliases of the fusion driver this direct driver works for.
        /// </summary>
        internal string[] MainFusionDriverAllAliases { get; set; }

        internal string[] PossibleConnectionAliases
        {
            get { return MainFusionDriverAllAliases ?? new string[0]; }
        }

        /// <summary>
        /// Schema of the fusion driver this driver serves while it runs a query for it; null for a
        /// plain driver.
        /// </summary>
        public DatabaseSchema FusionSchema { get; set; }

        /// <summary>
        /// The default fusion connection; a plain driver has none.
        /// </summary>
        public virtual FusionConnection DefaultConnection
        {
            get { return null; }
        }

        public Version Version
        {
            get { return version ?? (version = DetectVersion()); }
        }

        /// <summary>
        /// Identifies the data behind this driver: its type and its connection strings.
        /// </summary>
        internal string CurrentSchemaId
        {
            get { return GetType().Name + "_" + HashingToolkit.GetLiteralHash(CombinedConnectionStrings + "\u0007" + SupervisorSchemaCacheKey); }
        }

        #endregion

        #region Connections and execution

        public abstract IDbConnection CreateConnection();

        public abstract IDbDataAdapter CreateDataAdapter(IDbCommand command);

        public abstract IDataParameter CreateParameter(string name, object value);

        /// <summary>
        /// DbType.Object means the type is not known: the provider infers it from the value.
        /// </summary>
        public virtual IDataParameter CreateParameter(string name, object value, DbType originalType)
        {
            var parameter = CreateParameter(name, value);
            if (originalType != DbType.Object)
                parameter.DbType = originalType;
            return parameter;
        }

        public virtual IDbCommand CreateCommand(string sql)
        {
            var command = CreateConnection().CreateCommand();
            command.CommandText = sql;
            command.CommandTimeout = CmdTimeout;
            return command;
        }

        protected virtual IDbConnection CreateConnectionRW()
        {
            var connection = CreateConnection();
            if (!string.IsNullOrEmpty(ConnectionStringRW))
                connection.ConnectionString = ConnectionStringRW;
            return connection;
        }

        /// <summary>
        /// A new connection, already open; the caller disposes it.
        /// </summary>
        public IDbConnection ConnectionOpened
        {
            get
            {
                var connection = CreateConnection();
                connection.Open();
                return connection;
            }
        }

        private IDbConnection ConnectionOpenedRW
        {
            get
            {
                var connection = CreateConnectionRW();
                connection.Open();
                return connection;
            }
        }

        /// <summary>
        /// Gives the command an open connection of its own; returns it so the caller can dispose it.
        /// </summary>
        private IDbConnection Attach(IDbCommand command, bool readWrite)
        {
            var connection = readWrite ? ConnectionOpenedRW : ConnectionOpened;
            command.Connection = connection;
            return connection;
        }

        private static Exception Wrap(Exception e, IDbCommand command)
        {
            if (e is AdHocDatabaseException)
                return e;
            return new AdHocDatabaseException(e.Message + Environment.NewLine + (command == null ? "" : command.CommandText), e);
        }

        public virtual void CheckConnection()
        {
            using (ConnectionOpened)
            {
            }
        }

        public virtual IDataReader GetDataReader(IDbCommand command)
        {
            Attach(command, false);
            try
            {
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception e)
            {
                command.Connection.Dispose();
                throw Wrap(e, command);
            }
        }

        public virtual void FillDataSet(DataSet dataSet, IDbCommand command)
        {
            using (Attach(command, false))
            {
                try
                {
                    CreateDataAdapter(command).Fill(dataSet);
                }
                catch (Exception e)
                {
                    throw Wrap(e, command);
                }
            }
        }

        public virtual DataSet GetDataSet(IDbCommand command)
        {
            return GetDataSet(command, "");
        }

        public virtual DataSet GetDataSet(IDbCommand command, string reportPart)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "Driver", "GetDataSet", LogCommand.AddIDbCommandData, "command", command);
            var dataSet = new DataSet();
            FillDataSet(dataSet, command);
            return dataSet;
        }

        /// <summary>
        /// With CacheQueries on, results are kept in the application cache for QueryCachingTime,
        /// by command text and parameter values.
        /// </summary>
        public DataSet GetDataSetCached(IDbCommand command)
        {
            return GetDataSetCached(command, AdHocSettings.CacheQueries);
        }

        public DataSet GetDataSetCached(IDbCommand command, bool useCache)
        {
            var httpContext = HttpContext.Current;
            if (!useCache || httpContext == null || QueryCachingTime <= TimeSpan.Zero)
                return GetDataSet(command);
            var key = new StringBuilder(CurrentSchemaId).Append("\u0007QueryCache\u0007").Append(command.CommandText);
            foreach (IDataParameter parameter in command.Parameters)
                key.Append('\u0007').Append(parameter.ParameterName).Append('=').Append(parameter.Value);
            var cacheKey = key.ToString();
            var dataSet = ApplicationCache.Get(cacheKey, httpContext) as DataSet;
            if (dataSet == null)
            {
                dataSet = GetDataSet(command);
                ApplicationCache.Put(cacheKey, dataSet, DateTime.UtcNow.Add(QueryCachingTime), httpContext, System.Web.Caching.CacheItemPriority.Normal);
            }
            return dataSet;
        }

        /// <summary>
        /// The report's rows. Stored procedures among its data sources are first run into
        /// temporary tables that the query then reads.
        /// </summary>
        public virtual DataTable GetDataTable(Report report, IDbCommand command)
        {
            var storedProcedures = report == null ? new List<Table>() : GetReportStoredProcedures(report);
            if (storedProcedures.Count > 0)
            {
                bool shortSpExec = false;
                bool someFiltersNotSpecified, columnsReorderingRequired;
                command = GetStoredProceduresCommand(report, storedProcedures, command, Guid.NewGuid().ToString("N"), false, ref shortSpExec, out someFiltersNotSpecified, out columnsReorderingRequired);
            }
            var dataSet = GetDataSet(command, report == null ? "" : report.Name);
            var table = dataSet.Tables.Count > 0 ? dataSet.Tables[0] : new DataTable();
            // The query names its columns by description hashes; the report's descriptions are
            // put back, as the fusion drivers do with theirs.
            if (report != null)
            {
                report.RestoreDescriptions(table);
                AdHocSettings.AdHocConfig.ProcessDataSet(dataSet, report.Name);
                // The cells of the row after the last one: none when fewer rows came than the top
                // asked for (all rows are pulled); at the top, the next row is taken to go on with
                // the last one.
                int top = report.InnerTopCount;
                report.AfterLastRowCellsMatch = top < 0 || table.Rows.Count < top ? new bool[0] : Enumerable.Repeat(true, table.Columns.Count).ToArray();
            }
            return table;
        }

        /// <summary>
        /// The command's results; with readWrite the write connection is used.
        /// </summary>
        public DataTable GetDataTable(IDbCommand command, bool readWrite)
        {
            var dataSet = new DataSet();
            using (Attach(command, readWrite))
            {
                try
                {
                    CreateDataAdapter(command).Fill(dataSet);
                }
                catch (Exception e)
                {
                    throw Wrap(e, command);
                }
            }
            return dataSet.Tables.Count > 0 ? dataSet.Tables[0] : new DataTable();
        }

        public DataTable GetDataTable(string sql)
        {
            return GetDataTable(CreateCommand(sql), false);
        }

        public DataSet ExecuteDataSet(string sql)
        {
            return ExecuteDataSet(sql, false);
        }

        public DataSet ExecuteDataSet(string sql, bool readWrite)
        {
            var dataSet = new DataSet();
            dataSet.Tables.Add(GetDataTable(CreateCommand(sql), readWrite));
            return dataSet;
        }

        public object ExecuteScalar(string sql)
        {
            return ExecuteScalar(CreateCommand(sql));
        }

        public object ExecuteScalar(IDbCommand command)
        {
            using (Attach(command, false))
            {
                try
                {
                    return command.ExecuteScalar();
                }
                catch (Exception e)
                {
                    throw Wrap(e, command);
                }
            }
        }

        public object GetScalar(string sql)
        {
            return ExecuteScalar(sql);
        }

        public int ExecuteNonQueryRW(string sql)
        {
            return ExecuteNonQueryRW(CreateCommand(sql));
        }

        public int ExecuteNonQueryRW(IDbCommand command)
        {
            using (Attach(command, true))
            {
                try
                {
                    return command.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    throw Wrap(e, command);
                }
            }
        }

        public virtual Version DetectVersion()
        {
            try
            {
                using (var connection = ConnectionOpened)
                {
                    var dbConnection = connection as System.Data.Common.DbConnection;
                    if (dbConnection == null)
                        return null;
                    var match = Regex.Match(dbConnection.ServerVersion ?? "", @"\d+(\.\d+){1,3}");
                    return match.Success ? new Version(match.Value) : null;
                }
            }
            catch (Exception e)
            {
                Log.WriteError("DetectVersion", e);
                return null;
            }
        }

        public virtual string GetInstance()
        {
            try
            {
                using (var connection = CreateConnection())
                {
                    var dbConnection = connection as System.Data.Common.DbConnection;
                    return dbConnection != null && !string.IsNullOrEmpty(dbConnection.DataSource) ? dbConnection.DataSource : defaultInstance;
                }
            }
            catch
            {
                return defaultInstance;
            }
        }

        public virtual string GetDatabase()
        {
            try
            {
                using (var connection = CreateConnection())
                {
                    return !string.IsNullOrEmpty(connection.Database) ? connection.Database : defaultDatabase;
                }
            }
            catch
            {
                return defaultDatabase;
            }
        }

        #endregion

        #region Licence check on SQL generation

        /// <summary>
        /// Starts the SQL text of a generated query. The text stays null when a configured key
        /// fails verification; callers report that as an invalid licence key.
        /// </summary>
        public void PrepareSqlCommand(out string sql, out IList param)
        {
            string licenseKey = AdHocSettings.GetLicenseKey();
            if (licenseKey != null)
            {
                IList ignored;
                PrepareSqlCommand(out sql, out ignored, licenseKey);
            }
            else
            {
                sql = string.Empty;
            }
            param = new ArrayList();
        }

        /// <summary>
        /// Verifies a licence key. The verification of keys is not available, so every key is
        /// refused: sql stays null.
        /// </summary>
        public static void PrepareSqlCommand(out string sql, out IList param, string licenseKey)
        {
            sql = null;
            param = null;
        }

        #endregion

        #region Schema

        public virtual DatabaseSchema ExctractSchema()
        {
            var schema = new DatabaseSchema();
            EnsureSchemaCacheIntegrity(schema);
            return schema;
        }

        /// <summary>
        /// Adds the configured virtual data sources to the schema.
        /// </summary>
        public static void ComplementVirtualDatasources(DatabaseSchema schema)
        {
            if (schema == null || !AdHocSettings.AllowVirtualDataSources || complementingVirtualDatasources)
                return;
            complementingVirtualDatasources = true;
            try
            {
                foreach (var pair in AdHocSettings.AdHocConfig.FilteredListReportsDictionary())
                {
                    var table = pair.Value.ExposeAsDatasource ? pair.Value.DeserializedExposedTable : null;
                    if (table == null)
                        continue;
                    using (schema.WriteLockTables)
                    {
                        if (!schema.Tables.Contains(pair.Key.FullName))
                            schema.Tables.Add(pair.Key.FullName, table);
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteError("ComplementVirtualDatasources", e);
            }
            finally
            {
                complementingVirtualDatasources = false;
            }
        }

        /// <summary>
        /// Listing the reports reads the schema again; this keeps that read from recursing.
        /// </summary>
        [ThreadStatic]
        private static bool complementingVirtualDatasources;

        /// <summary>
        /// The SqlType whose .NET type is t.
        /// </summary>
        private static SqlType SqlTypeFromType(Type t)
        {
            if (t == null)
                return SqlType.Unknown;
            foreach (SqlType type in Enum.GetValues(typeof(SqlType)))
                if (type != SqlType.Unknown && type != SqlType.Null && Utility.GetType(type) == t)
                    return type;
            return SqlType.Variant;
        }

        public virtual Table[] GetAllTables()
        {
            var sql = "SELECT TABLE_SCHEMA, TABLE_NAME, TABLE_TYPE FROM INFORMATION_SCHEMA.TABLES " + GetSchemaFilterSql("TABLE_SCHEMA") + " ORDER BY TABLE_SCHEMA, TABLE_NAME";
            var result = new List<Table>();
            foreach (DataRow row in GetDataTable(sql).Rows)
            {
                var type = row["TABLE_TYPE"].ToString().ToUpperInvariant().Contains("VIEW") ? TableType.View : TableType.Table;
                result.Add(new Table(row["TABLE_NAME"].ToString(), row["TABLE_SCHEMA"].ToString(), type));
            }
            return result.ToArray();
        }

        /// <summary>
        /// WHERE clause that leaves out system schemas, over the given schema column.
        /// </summary>
        protected virtual string GetSchemaFilterSql(string schemaColumn)
        {
            return "WHERE " + schemaColumn + " NOT IN ('INFORMATION_SCHEMA', 'sys')";
        }

        public virtual StoredProcedure[] GetAllStoredProcedures()
        {
            var sql = "SELECT ROUTINE_SCHEMA, ROUTINE_NAME, CREATED FROM INFORMATION_SCHEMA.ROUTINES " + GetSchemaFilterSql("ROUTINE_SCHEMA") + " AND ROUTINE_TYPE = 'PROCEDURE'";
            var result = new List<StoredProcedure>();
            foreach (DataRow row in GetDataTable(sql).Rows)
            {
                var created = row["CREATED"] is DateTime ? (DateTime)row["CREATED"] : DateTime.MinValue;
                result.Add(new StoredProcedure(row["ROUTINE_NAME"].ToString(), row["ROUTINE_SCHEMA"].ToString(), "", created));
            }
            return result.ToArray();
        }

        public virtual Column[] GetColumns(Table table)
        {
            if (table.RealColumns.Count > 0)
                return table.RealColumns.AllValues.Cast<Column>().ToArray();
            var command = CreateCommand("SELECT COLUMN_NAME, DATA_TYPE FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_SCHEMA = " + ParameterName("schemaName") + " AND TABLE_NAME = " + ParameterName("tableName") + " ORDER BY ORDINAL_POSITION");
            command.Parameters.Add(CreateParameter("schemaName", GetClearSchemaObjectName(table.Schema ?? "")));
            command.Parameters.Add(CreateParameter("tableName", table.Name));
            var result = new List<Column>();
            foreach (DataRow row in GetDataTable(command, false).Rows)
            {
                var nativeType = row["DATA_TYPE"].ToString();
                result.Add(new Column(row["COLUMN_NAME"].ToString(), GetSqlTypeByDbType(nativeType), nativeType));
            }
            return result.ToArray();
        }

        /// <summary>
        /// Output columns of a procedure, read from the schema of its result without running it.
        /// </summary>
        public virtual Column[] GetColumns(StoredProcedure storedProcedure)
        {
            var command = CreateCommand(GetSqlName(new Table(storedProcedure.Name, storedProcedure.Schema)));
            command.CommandType = CommandType.StoredProcedure;
            foreach (Param param in storedProcedure.Params.AllValues)
                if (!param.IsOut)
                    command.Parameters.Add(CreateParameter(param.Name, DBNull.Value));
            var result = new List<Column>();
            using (Attach(command, false))
            using (var reader = command.ExecuteReader(CommandBehavior.SchemaOnly))
            {
                var schemaTable = reader.GetSchemaTable();
                if (schemaTable != null)
                {
                    foreach (DataRow row in schemaTable.Rows)
                    {
                        var type = row["DataType"] as Type;
                        var nativeType = schemaTable.Columns.Contains("DataTypeName") ? row["DataTypeName"].ToString() : (type == null ? "" : type.Name);
                        var sqlType = GetSqlTypeByDbType(nativeType);
                        if (sqlType == SqlType.Unknown && type != null)
                            sqlType = SqlTypeFromType(type);
                        result.Add(new Column(row["ColumnName"].ToString(), sqlType, nativeType));
                    }
                }
            }
            return result.ToArray();
        }

        public virtual Param[] GetParams(StoredProcedure storedProcedure)
        {
            var command = CreateCommand("SELECT PARAMETER_NAME, PARAMETER_MODE, DATA_TYPE FROM INFORMATION_SCHEMA.PARAMETERS WHERE SPECIFIC_SCHEMA = " + ParameterName("schemaName") + " AND SPECIFIC_NAME = " + ParameterName("spName") + " AND PARAMETER_NAME IS NOT NULL ORDER BY ORDINAL_POSITION");
            command.Parameters.Add(CreateParameter("schemaName", GetClearSchemaObjectName(storedProcedure.Schema ?? "")));
            command.Parameters.Add(CreateParameter("spName", storedProcedure.Name));
            var result = new List<Param>();
            foreach (DataRow row in GetDataTable(command, false).Rows)
            {
                var name = row["PARAMETER_NAME"].ToString();
                if (!name.StartsWith("@"))
                    name = "@" + name;
                var nativeType = row["DATA_TYPE"].ToString();
                result.Add(new Param(name, row["PARAMETER_MODE"].ToString().ToUpperInvariant() != "IN", GetSqlTypeByDbType(nativeType), nativeType));
            }
            return result.ToArray();
        }

        /// <summary>
        /// Columns of a procedure, with its parameters as PARAM_ columns.
        /// </summary>
        public ColumnCollection GetSpFields(string schema, string name)
        {
            var sp = PullSpMetadataForcibly(new StoredProcedure(name, schema, "", DateTime.MinValue).FullName);
            if (sp == null)
            {
                sp = new StoredProcedure(name, schema, "", DateTime.MinValue);
                foreach (Param param in GetParams(sp))
                    sp.Params.Add(param.Name, param);
                foreach (Column column in GetColumns(sp))
                    sp.Columns.Add(column.Name, column);
            }
            return DatabaseToolkit.GenerateColumnsFromSp(sp);
        }

        protected virtual List<Table> PullTablesFromDb(List<string> toPullNoAlias, HashSet<string> addedDatasources)
        {
            var wanted = toPullNoAlias == null ? null : new HashSet<string>(toPullNoAlias.Select(n => n.ToLowerInvariant()));
            var result = new List<Table>();
            foreach (var table in GetAllTables())
            {
                var fullName = table.FullName;
                if (addedDatasources.Contains(fullName))
                    continue;
                if (wanted != null && !wanted.Contains(fullName.ToLowerInvariant()))
                    continue;
                addedDatasources.Add(fullName);
                result.Add(table);
            }
            return result;
        }

        private static List<string> ToPull(string[] datasources, HashSet<string> knownInvalids)
        {
            if (datasources == null)
                return null;
            return datasources.Where(d => knownInvalids == null || !knownInvalids.Contains(d)).ToList();
        }

        internal Table[] GetAllTablesProxy(string[] datasources, bool forceReload, HashSet<string> knownInvalids)
        {
            return PullTablesFromDb(ToPull(datasources, knownInvalids), new HashSet<string>()).ToArray();
        }

        internal StoredProcedure[] GetAllStoredProceduresProxy(string[] datasources, bool forceReload, HashSet<string> knownInvalids)
        {
            StoredProcedure[] all;
            try
            {
                all = GetAllStoredProcedures();
            }
            catch (Exception e)
            {
                Log.WriteError("GetAllStoredProcedures", e);
                return new StoredProcedure[0];
            }
            var wanted = ToPull(datasources, knownInvalids);
            if (wanted == null)
                return all;
            var names = new HashSet<string>(wanted.Select(n => n.ToLowerInvariant()));
            return all.Where(sp => names.Contains(sp.FullName.ToLowerInvariant())).ToArray();
        }

        private void EnsureTableColumnsFilled(Table table)
        {
            if (table.Type == TableType.StoredProcedure || table.RealColumns.Count > 0)
                return;
            var loaded = GetColumns(table);
            // A driver that fills table.Columns itself returns null.
            if (loaded == null)
                return;
            var columns = new ColumnCollection();
            foreach (Column column in loaded)
                columns.Add(column.Name, column);
            table.AssignColumns(columns);
        }

        internal Constraint[] GetConstraintsProxy(Dictionary<string, Table> tablesToMeet, Dictionary<string, Constraint> resultConstraints, DatabaseSchema schema)
        {
            try
            {
                return GetConstraints(schema);
            }
            catch (Exception e)
            {
                Log.WriteError("GetConstraints", e);
                return new Constraint[0];
            }
        }

        public virtual Constraint[] GetConstraints(DatabaseSchema schema)
        {
            var tablesToMeet = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);
            using (schema.ReadLockTables)
            {
                foreach (Table table in schema.Tables.AllValues)
                    tablesToMeet[table.FullName] = table;
            }
            var result = new Dictionary<string, Constraint>();
            PullConstraintsFromDb(tablesToMeet, result);
            return result.Values.ToArray();
        }

        /// <summary>
        /// Foreign keys of the met tables, from INFORMATION_SCHEMA.
        /// </summary>
        protected virtual void PullConstraintsFromDb(Dictionary<string, Table> tablesToMeet, Dictionary<string, Constraint> resultConstraints)
        {
            var sql = GetForeignKeysSql();
            foreach (DataRow row in GetDataTable(sql).Rows)
            {
                Table foreignTable, primaryTable;
                if (!tablesToMeet.TryGetValue(new Table(row["FK_TABLE"].ToString(), row["FK_SCHEMA"].ToString()).FullName, out foreignTable)
                    || !tablesToMeet.TryGetValue(new Table(row["PK_TABLE"].ToString(), row["PK_SCHEMA"].ToString()).FullName, out primaryTable))
                    continue;
                var foreignColumn = foreignTable.Columns[row["FK_COLUMN"].ToString()];
                var primaryColumn = primaryTable.Columns[row["PK_COLUMN"].ToString()];
                if (foreignColumn == null || primaryColumn == null)
                    continue;
                var key = primaryColumn.FullName + "\u0007" + foreignColumn.FullName;
                if (!resultConstraints.ContainsKey(key))
                    resultConstraints.Add(key, new Constraint(primaryColumn, foreignColumn));
            }
        }

        protected virtual string GetForeignKeysSql()
        {
            return "SELECT fk.TABLE_SCHEMA AS FK_SCHEMA, fk.TABLE_NAME AS FK_TABLE, fk.COLUMN_NAME AS FK_COLUMN, pk.TABLE_SCHEMA AS PK_SCHEMA, pk.TABLE_NAME AS PK_TABLE, pk.COLUMN_NAME AS PK_COLUMN"
                + " FROM INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS rc"
                + " JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE fk ON fk.CONSTRAINT_SCHEMA = rc.CONSTRAINT_SCHEMA AND fk.CONSTRAINT_NAME = rc.CONSTRAINT_NAME"
                + " JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE pk ON pk.CONSTRAINT_SCHEMA = rc.UNIQUE_CONSTRAINT_SCHEMA AND pk.CONSTRAINT_NAME = rc.UNIQUE_CONSTRAINT_NAME AND pk.ORDINAL_POSITION = fk.ORDINAL_POSITION";
        }

        public virtual bool ContainsTableName(string name)
        {
            string schemaName, tableName;
            GetClearSchemaObjectName(name, '"', out schemaName, out tableName);
            var command = CreateCommand("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = " + ParameterName("tableName"));
            command.Parameters.Add(CreateParameter("tableName", tableName));
            return Convert.ToInt32(ExecuteScalar(command)) > 0;
        }

        /// <summary>
        /// True when the column can be selected from the table.
        /// </summary>
        public virtual bool ContainColumn(IDbConnection connection, string table, string column)
        {
            try
            {
                GetDataTable(CreateCommand(GetColumnCommandTemplate(table, column, true)), false);
                return true;
            }
            catch
            {
                return false;
            }
        }

        protected virtual string GetColumnCommandTemplate(string table, string column, bool emptyResult)
        {
            return string.Format("SELECT {1} FROM {0}{2}", table, column, emptyResult ? " WHERE 1=0" : "");
        }

        internal virtual string AddColumnCommandTemplate(string table, string column, string definition)
        {
            return string.Format("ALTER TABLE {0} ADD {1} {2}", table, column, definition);
        }

        public virtual SqlType GetSqlTypeByDbType(string dbType)
        {
            if (string.IsNullOrEmpty(dbType))
                return SqlType.Unknown;
            var name = dbType.ToUpperInvariant();
            int bracket = name.IndexOf('(');
            if (bracket > 0)
                name = name.Substring(0, bracket).Trim();
            if (NativeToInternalTypesMap != null && NativeToInternalTypesMap.ContainsKey(name))
                return (SqlType)NativeToInternalTypesMap[name];
            SqlType result;
            foreach (SqlType type in Enum.GetValues(typeof(SqlType)))
                if (string.Equals(type.ToString(), name, StringComparison.OrdinalIgnoreCase))
                    return type;
            return Enum.TryParse(name, true, out result) ? result : SqlType.Unknown;
        }

        public virtual SqlDbType ConvertToDbType(Type t)
        {
            switch (Type.GetTypeCode(t))
            {
                case TypeCode.Boolean: return SqlDbType.Bit;
                case TypeCode.Byte: return SqlDbType.TinyInt;
                case TypeCode.SByte:
                case TypeCode.Int16: return SqlDbType.SmallInt;
                case TypeCode.UInt16:
                case TypeCode.Int32: return SqlDbType.Int;
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64: return SqlDbType.BigInt;
                case TypeCode.Single: return SqlDbType.Real;
                case TypeCode.Double: return SqlDbType.Float;
                case TypeCode.Decimal: return SqlDbType.Decimal;
                case TypeCode.DateTime: return SqlDbType.DateTime;
                case TypeCode.String:
                case TypeCode.Char: return SqlDbType.NVarChar;
            }
            if (t == typeof(byte[])) return SqlDbType.VarBinary;
            if (t == typeof(Guid)) return SqlDbType.UniqueIdentifier;
            if (t == typeof(TimeSpan)) return SqlDbType.Time;
            return SqlDbType.Variant;
        }

        /// <summary>
        /// Schema tree for the designer: one database node with a node per data source.
        /// </summary>
        public DataBaseInfo[] GetSchemaInfo(bool useSingleDatabaseForFusionDriver)
        {
            return GetSchemaInfo(useSingleDatabaseForFusionDriver, false);
        }

        public virtual DataBaseInfo[] GetSchemaInfo(bool useSingleDatabaseForFusionDriver, bool lazy)
        {
            var schema = DatabaseSchema;
            var dataSources = new List<DataSourceInfo>();
            string savedReportsSchemaName = "", savedReportsTableName = "";
            if (AdHocSettings.AdHocConfig is DatabaseAdHocConfig)
                GetClearSchemaObjectName(((DatabaseAdHocConfig)AdHocSettings.AdHocConfig).SavedReportsTable, '"', out savedReportsSchemaName, out savedReportsTableName);
            HashSet<string> visibleDataSources = AdHocSettings.VisibleDataSourcesDict;
            using (schema.ReadLockTables)
            {
                foreach (Table table in schema.Tables.AllValues)
                {
                    if (!ResponseServer.IsTableVisible(table, visibleDataSources, AdHocSettings.TableFilterRegex, savedReportsSchemaName, savedReportsTableName,
                            AdHocSettings.ViewsOnly, AdHocSettings.ShowAllVirtualDatasources, AdHocSettings.CheckUserPermission,
                            AdHocSettings.CurrentUserName, AdHocSettings.CurrentUserIsAdmin, AdHocSettings.CurrentUserRoles))
                        continue;
                    var info = new DataSourceInfo { Id = table.FullName, Na = table.Name };
                    if (table.Type == TableType.StoredProcedure)
                        info.Ty = "sp";
                    info.Fs = lazy && table.Type == TableType.StoredProcedure ? new FieldInfo[0] : GetFieldsInfo(table);
                    dataSources.Add(info);
                }
            }
            var result = new[] { new DataBaseInfo { Id = GetDatabase(), Na = GetDatabase(), Ds = dataSources.ToArray() } };
            SortSchemaInfoContents(ref result);
            return result;
        }

        public FieldInfo[] GetFieldsInfo(string dataSourceName)
        {
            var table = DatabaseSchema.Tables[dataSourceName];
            return table == null ? new FieldInfo[0] : GetFieldsInfo(table);
        }

        private FieldInfo[] GetFieldsInfo(Table table)
        {
            var result = new List<FieldInfo>();
            foreach (Column column in table.Columns.AllValues)
            {
                var info = new FieldInfo { Id = column.FullName, Na = column.Name, TyS = column.SqlType.ToString(), Stg = (int)Utility.GetSqlTypeGroup(column.SqlType), isSpParam = column.IsSpParameter };
                info.CheckVisibility();
                result.Add(info);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Orders databases, their data sources and their fields by name.
        /// </summary>
        public static void SortSchemaInfoContents(ref DataBaseInfo[] schemaInfo)
        {
            if (schemaInfo == null)
                return;
            schemaInfo = schemaInfo.OrderBy(d => d.Na, StringComparer.OrdinalIgnoreCase).ToArray();
            foreach (var database in schemaInfo)
            {
                if (database.Ds == null)
                    continue;
                database.Ds = database.Ds.OrderBy(d => d.Na, StringComparer.OrdinalIgnoreCase).ToArray();
                foreach (var dataSource in database.Ds)
                    if (dataSource.Fs != null)
                        dataSource.Fs = dataSource.Fs.OrderBy(f => f.Na, StringComparer.OrdinalIgnoreCase).ToArray();
            }
        }

        /// <summary>
        /// Joins for the given data sources, through the schema's constraints.
        /// </summary>
        public JoinedTableCollection CreateJoinedTablesList(string[] tables, ReportSet reportSet)
        {
            // A single data source needs no join path.
            var result = tables.Length > 1 ? new JoinEngine().GetJoinedTables(tables) : new JoinedTableCollection();
            if (result.Count == 0 && tables.Length > 0)
            {
                var joinedTable = new JoinedTable();
                joinedTable.TableName = tables[0];
                result.Add(joinedTable);
            }
            return result;
        }

        public virtual void GetMinMax(IDictionary<string, IList<string>> dateTimeColumns, out DateTime minDate, out DateTime maxDate)
        {
            minDate = DateTime.MaxValue;
            maxDate = DateTime.MinValue;
            foreach (var pair in dateTimeColumns)
            {
                if (pair.Value.Count == 0)
                    continue;
                var columns = pair.Value.Select(c => "MIN(" + c + "), MAX(" + c + ")");
                var table = GetDataTable("SELECT " + string.Join(", ", columns) + " FROM " + pair.Key);
                if (table.Rows.Count == 0)
                    continue;
                foreach (var value in table.Rows[0].ItemArray)
                {
                    if (!(value is DateTime))
                        continue;
                    var date = (DateTime)value;
                    if (date < minDate) minDate = date;
                    if (date > maxDate) maxDate = date;
                }
            }
            if (minDate > maxDate)
                minDate = maxDate = DateTime.Now;
        }

        #endregion

        #region Constraints set by the host

        public virtual void AddConstraint(string primaryColumn, string foreignColumn)
        {
            UserConstraintsActions.Add(new UserConstraintAction(primaryColumn, foreignColumn, false));
            AddConstraint(primaryColumn, foreignColumn, DatabaseSchema);
        }

        public virtual void AddConstraint(string primaryColumn, string foreignColumn, DatabaseSchema schema)
        {
            var primary = schema.FindColumn(primaryColumn);
            var foreign = schema.FindColumn(foreignColumn);
            if (primary == null || foreign == null)
                throw new Exception("Could not find the columns of the constraint " + primaryColumn + " - " + foreignColumn);
            using (schema.WriteLockConstraints)
            {
                schema.Constraints.Add(new Constraint(primary, foreign));
            }
            if (!addingMultipleConstraints)
                BeginEndAddingMultipleConstraints();
        }

        public virtual bool RemoveConstraint(string fullyQualifiedPrimaryColumn, string fullyQualifiedForeignColumn)
        {
            UserConstraintsActions.Add(new UserConstraintAction(fullyQualifiedPrimaryColumn, fullyQualifiedForeignColumn, true));
            return RemoveConstraint(fullyQualifiedPrimaryColumn, fullyQualifiedForeignColumn, DatabaseSchema);
        }

        public virtual bool RemoveConstraint(string fullyQualifiedPrimaryColumn, string fullyQualifiedForeignColumn, DatabaseSchema schema)
        {
            var removed = false;
            using (schema.WriteLockConstraints)
            {
                foreach (var constraint in schema.Constraints.Cast<Constraint>().ToList())
                {
                    if (string.Equals(constraint.PrimaryColumn.FullName, fullyQualifiedPrimaryColumn, StringComparison.OrdinalIgnoreCase)
                        && string.Equals(constraint.ForeignColumn.FullName, fullyQualifiedForeignColumn, StringComparison.OrdinalIgnoreCase))
                    {
                        schema.Constraints.Remove(constraint);
                        removed = true;
                    }
                }
            }
            if (removed && !addingMultipleConstraints)
                BeginEndAddingMultipleConstraints();
            return removed;
        }

        public virtual void AddForcedLeftJoin(string primaryTable, string foreignTable)
        {
            AdHocSettings.LeftOuterJoins.Add(new ForcedLeftOuterJoin(primaryTable, foreignTable));
        }

        public virtual void AddForcedLeftJoin(string table)
        {
            AdHocSettings.LeftOuterJoins.Add(new ForcedLeftOuterJoin(table));
        }

        /// <summary>
        /// Constraints given as "primary column=foreign column" pairs.
        /// </summary>
        public void ApplyConstraints(string[] constraints)
        {
            BeginAddingMultipleConstraints();
            try
            {
                foreach (var constraint in constraints)
                {
                    var parts = constraint.Split('=');
                    if (parts.Length == 2)
                        AddConstraint(parts[0].Trim(), parts[1].Trim());
                }
            }
            finally
            {
                EndAddingMultipleConstraints(DatabaseSchema);
            }
        }

        /// <summary>
        /// Constraints added by the host, as "primary column=foreign column" pairs.
        /// </summary>
        public string[] GetConstraintsList()
        {
            var added = new List<string>();
            foreach (var action in UserConstraintsActions)
            {
                var pair = action.LeftConstraint + "=" + action.RightConstraint;
                if (action.RemovalAction)
                    added.Remove(pair);
                else if (!added.Contains(pair))
                    added.Add(pair);
            }
            return added.ToArray();
        }

        protected void BeginAddingMultipleConstraints()
        {
            addingMultipleConstraints = true;
        }

        protected void EndAddingMultipleConstraints(DatabaseSchema schema)
        {
            addingMultipleConstraints = false;
            BeginEndAddingMultipleConstraints();
        }

        /// <summary>
        /// Runs once a batch of constraint changes is complete: cached joins go stale.
        /// </summary>
        protected virtual void BeginEndAddingMultipleConstraints()
        {
            InvalidateQueryCacheLocal();
        }

        #endregion

        #region Report storage table

        private string SavedReportsTableName
        {
            get { return AdHocSettings.SavedReportsTable; }
        }

        public virtual string GetCreateArchiveTableCommand(string tableName)
        {
            var columns = new StringBuilder();
            foreach (ReportTableColumn entry in Enum.GetValues(typeof(ReportTableColumn)))
            {
                columns.Append(columns.Length == 0 ? "\n " : ",\n ").Append(entry).Append(' ').Append(ReportsTableManager.GetColumnDefinition(TargetDBMS, entry));
                if (entry == ReportTableColumn.TelteraAdHocReportsID)
                    columns.Append(GetIdentityColumnSuffix());
            }
            return string.Format("CREATE TABLE {0} ({1}\n)", tableName, columns);
        }

        protected virtual string GetIdentityColumnSuffix()
        {
            return " IDENTITY(1,1) PRIMARY KEY";
        }

        internal IDbCommand CreateCommand(string sql, params SqlParam[] parameters)
        {
            var command = CreateCommand(sql);
            foreach (var parameter in parameters)
                command.Parameters.Add(CreateParameter(parameter.Name, parameter.Value ?? DBNull.Value));
            return command;
        }

        public virtual IDbCommand GetCreateReportCommand(string tableName, string reportName, string xml)
        {
            return GetCreateReportCommand(tableName, reportName, "", xml);
        }

        public virtual IDbCommand GetCreateReportCommand(string tableName, string reportName, string tenantId, string xml)
        {
            return CreateCommand("INSERT INTO " + tableName + " (Name, Xml, TenantID, CreatedDate, ModifiedDate) VALUES ("
                + ParameterName("reportName") + ", " + ParameterName("xml") + ", " + ParameterName("tenantId") + ", " + DateTimeNow() + ", " + DateTimeNow() + ")",
                new SqlParam("reportName", reportName), new SqlParam("xml", xml), new SqlParam("tenantId", tenantId ?? ""));
        }

        public virtual IDbCommand GetUpdateReportCommand(string tableName, string reportName, string xml)
        {
            return GetUpdateReportCommand(tableName, reportName, "", xml);
        }

        public virtual IDbCommand GetUpdateReportCommand(string tableName, string reportName, string tenantId, string xml)
        {
            return CreateCommand("UPDATE " + tableName + " SET Xml = " + ParameterName("xml") + ", ModifiedDate = " + DateTimeNow()
                + " WHERE Name = " + ParameterName("reportName") + " AND UPPER(TenantID) = UPPER(" + ParameterName("tenantId") + ")",
                new SqlParam("xml", xml), new SqlParam("reportName", reportName), new SqlParam("tenantId", tenantId ?? ""));
        }

        public virtual IDbCommand GetLoadReportSetCommand(string tableName, string reportName)
        {
            return CreateCommand("SELECT TelteraAdHocReportsID, Name, Xml, CreatedDate, ModifiedDate, TenantID, ReportSourceID FROM " + tableName
                + " WHERE Name = " + ParameterName("reportName"), new SqlParam("reportName", reportName));
        }

        public virtual IDbCommand GetLoadReportSetCommand(string tableName, string reportName, string tenantID)
        {
            return CreateCommand("SELECT TelteraAdHocReportsID, Name, Xml, CreatedDate, ModifiedDate, TenantID, ReportSourceID FROM " + tableName
                + " WHERE Name = " + ParameterName("reportName") + " AND UPPER(TenantID) = UPPER(" + ParameterName("tenantId") + ")",
                new SqlParam("reportName", reportName), new SqlParam("tenantId", tenantID ?? ""));
        }

        public virtual IDbCommand GetDeleteReportSetCommand(string tableName, string reportName)
        {
            return GetDeleteReportSetCommand(tableName, reportName, "");
        }

        public virtual IDbCommand GetDeleteReportSetCommand(string tableName, string reportName, string tenantID)
        {
            return CreateCommand("DELETE FROM " + tableName + " WHERE Name = " + ParameterName("reportName") + " AND UPPER(TenantID) = UPPER(" + ParameterName("tenantId") + ")",
                new SqlParam("reportName", reportName), new SqlParam("tenantId", tenantID ?? ""));
        }

        /// <summary>
        /// Reports of the tenant, and the global ones, changed after lastModified.
        /// </summary>
        public virtual IDbCommand GetListReportsCommand(string tableName, DateTime lastModified, string tenantID)
        {
            return CreateCommand("SELECT TelteraAdHocReportsID, Name, Xml, CreatedDate, ModifiedDate, TenantID, ReportSourceID, Thumbnail, Form FROM " + tableName
                + " WHERE ModifiedDate > " + ParameterName("lastModified") + " AND (UPPER(TenantID) = UPPER(" + ParameterName("tenantId") + ") OR TenantID = '_global_') ORDER BY Name",
                new SqlParam("lastModified", lastModified), new SqlParam("tenantId", tenantID ?? ""));
        }

        public virtual ReportInfo GetReportInfo(DataRow row)
        {
            return GetReportInfo(row, null, AdHocSettings.UseReportID);
        }

        /// <summary>
        /// A row of the reports table as a ReportInfo carrying its XML; null for a row without a
        /// name.
        /// </summary>
        public ReportInfo GetReportInfo(DataRow row, string tenant, bool useReportID)
        {
            var name = row["Name"] == null ? "" : row["Name"].ToString();
            if (name == "")
                return null;
            var created = row["CreatedDate"] is DateTime ? (DateTime)row["CreatedDate"] : DateTime.MinValue;
            var modified = row["ModifiedDate"] is DateTime ? (DateTime)row["ModifiedDate"] : created;
            var tenantId = row.Table.Columns.Contains("TenantID") && !Convert.IsDBNull(row["TenantID"]) ? row["TenantID"].ToString() : (tenant ?? "");
            var info = new ReportInfo(name, false, created, modified, tenantId, useReportID);
            if (row.Table.Columns.Contains("Xml") && !Convert.IsDBNull(row["Xml"]))
                info.ReportSetXml = row["Xml"].ToString();
            return info;
        }

        private string TenantCondition
        {
            get { return " AND UPPER(TenantID) = UPPER(" + ParameterName("tenantId") + ")"; }
        }

        public virtual IDbCommand GetReportTemplate(string reportName, string tenantId)
        {
            return CreateCommand("SELECT Form FROM " + SavedReportsTableName + " WHERE Name = " + ParameterName("reportName") + TenantCondition,
                new SqlParam("reportName", reportName), new SqlParam("tenantId", tenantId ?? ""));
        }

        public virtual void UpdateForm(string tableName, string reportName, string template, string tenantId)
        {
            ExecuteNonQueryRW(CreateCommand("UPDATE " + tableName + " SET Form = " + ParameterName("form") + " WHERE Name = " + ParameterName("reportName") + TenantCondition,
                new SqlParam("form", template), new SqlParam("reportName", reportName), new SqlParam("tenantId", tenantId ?? "")));
        }

        public virtual IDbCommand DeleteReportTemplate(string reportName, string tenantId)
        {
            return CreateCommand("UPDATE " + SavedReportsTableName + " SET Form = NULL WHERE Name = " + ParameterName("reportName") + TenantCondition,
                new SqlParam("reportName", reportName), new SqlParam("tenantId", tenantId ?? ""));
        }

        public virtual IDbCommand GetReportThumbnail(string reportName, string tenantId)
        {
            return CreateCommand("SELECT Thumbnail FROM " + SavedReportsTableName + " WHERE Name = " + ParameterName("reportName") + TenantCondition,
                new SqlParam("reportName", reportName), new SqlParam("tenantId", tenantId ?? ""));
        }

        public virtual IDbCommand VerifyThumbnail(string reportName, string tenantId)
        {
            return CreateCommand("SELECT COUNT(*) FROM " + SavedReportsTableName + " WHERE Thumbnail IS NOT NULL AND Name = " + ParameterName("reportName") + TenantCondition,
                new SqlParam("reportName", reportName), new SqlParam("tenantId", tenantId ?? ""));
        }

        /// <summary>
        /// Update of the thumbnail on an open connection; the caller adds the picture as the
        /// parameter "param0".
        /// </summary>
        public virtual IDbCommand UpdateThumbnail(string reportName, string tenantId)
        {
            var command = CreateCommand("UPDATE " + SavedReportsTableName + " SET Thumbnail = " + ParameterName("param0") + " WHERE Name = " + ParameterName("reportName") + TenantCondition,
                new SqlParam("reportName", reportName), new SqlParam("tenantId", tenantId ?? ""));
            command.Connection = ConnectionOpenedRW;
            return command;
        }

        public virtual IDbCommand DeleteThumbnail(string reportName, string tenantId)
        {
            var command = CreateCommand("UPDATE " + SavedReportsTableName + " SET Thumbnail = NULL WHERE Name = " + ParameterName("reportName") + TenantCondition,
                new SqlParam("reportName", reportName), new SqlParam("tenantId", tenantId ?? ""));
            command.Connection = ConnectionOpenedRW;
            return command;
        }

        #endregion

        #region Report query

        public virtual void GenerateSQL(ref Report report, bool includeParams, ref string sql, out IList param)
        {
            var totalsModifier = new Report.TotalsModifier(false);
            GenerateSQL(ref report, includeParams, ref sql, out param, false, ref totalsModifier, true, 0);
        }

        protected void GenerateSQL(ref Report report, bool includeParams, ref string sql, out IList param, bool grandTotalCommand)
        {
            var totalsModifier = new Report.TotalsModifier(false);
            GenerateSQL(ref report, includeParams, ref sql, out param, grandTotalCommand, ref totalsModifier, true, 0);
        }

        public virtual void GenerateTotalsSQL(ref Report report, bool includeParams, ref string sql, out IList param)
        {
            GenerateTotalsSQL(ref report, includeParams, ref sql, out param, 0);
        }

        private IDbCommand CommandFrom(string sql, IList param)
        {
            var command = CreateCommand(sql);
            if (param != null)
                foreach (IDataParameter parameter in param)
                    command.Parameters.Add(parameter);
            return command;
        }

        public virtual IDbCommand GenerateCommand(ref Report report, bool grandTotalCommand)
        {
            string sql = null;
            IList param;
            GenerateSQL(ref report, false, ref sql, out param, grandTotalCommand);
            return CommandFrom(sql, param);
        }

        public IDbCommand GenerateTotalsCommand(ref Report report)
        {
            return GenerateTotalsCommand(ref report, 0);
        }

        /// <summary>
        /// The totals query, or null when the report has no totals.
        /// </summary>
        public virtual IDbCommand GenerateTotalsCommand(ref Report report, int firstIgnored)
        {
            string sql = null;
            IList param;
            GenerateTotalsSQL(ref report, false, ref sql, out param, firstIgnored);
            return sql == null ? null : CommandFrom(sql, param);
        }

        /// <summary>
        /// Writes the select list: every field of the report, pivot fields excepted when the
        /// pivot columns are generated apart. Returns true when nothing was written.
        /// </summary>
        private bool GenerateFieldSQL(ref Report report, StringBuilder buff, bool hasNotGroupSelect, bool grandTotalCommand, bool aliasColumns)
        {
            bool pivot = report.ExtraColumn != null && !string.IsNullOrEmpty(report.ExtraColumn.ColumnName) && report.ExtraColumn.ColumnName != "..." && report.ExtraColumnValue.Count > 0;
            foreach (Field field in report.Fields)
            {
                if (field == null || (pivot && field.ExtraField))
                    continue;
                var fieldSql = field.GetSQL(grandTotalCommand, report.TotalsFunction, aliasColumns);
                if (string.IsNullOrEmpty(fieldSql))
                    continue;
                if (!hasNotGroupSelect)
                    buff.Append("," + Environment.NewLine);
                buff.Append(fieldSql);
                hasNotGroupSelect = false;
            }
            return hasNotGroupSelect;
        }

        /// <summary>
        /// Writes one column per pivot field: the value field aggregated over the rows whose pivot
        /// column holds that field's pivot value; the pivot totals aggregate over all rows.
        /// </summary>
        private bool GenerateExtraColumnSQL(ref Report report, StringBuilder buff, bool grandTotalCommand, bool hasNotGroupSelect, out IList paramList)
        {
            paramList = new ArrayList();
            var extraFields = report.Fields.Cast<Field>().Where(f => f != null && f.ExtraField).ToList();
            if (extraFields.Count == 0)
                return hasNotGroupSelect;
            var generated = Report.GetCommandForPivotValues(report, grandTotalCommand, this);
            var values = report.PeekPivotResults(generated.Item1, generated.Item2, this);
            int valueFieldsCount = report.ExtraColumnValue.Count;
            int pivotCount = Math.Min(values.Rows.Count * valueFieldsCount, extraFields.Count);
            string pivotColumnSql = report.ExtraColumn.SqlName;
            for (int i = 0; i < extraFields.Count; i++)
            {
                Field valueField = i < pivotCount ? report.ExtraColumnValue[i % valueFieldsCount] : report.ExtraColumnValue[(i - pivotCount) % valueFieldsCount];
                string valueSql = valueField.SqlName;
                if (i < pivotCount)
                {
                    object value = values.Rows[i / valueFieldsCount][0];
                    string condition;
                    if (value == null || Convert.IsDBNull(value))
                    {
                        condition = pivotColumnSql + " IS NULL";
                    }
                    else
                    {
                        string name = "pivot" + i;
                        paramList.Add(CreateParameter(name, value));
                        condition = pivotColumnSql + " = " + ParameterName(name);
                    }
                    valueSql = string.Format("CASE WHEN {0} THEN {1} END", condition, valueSql);
                }
                var sqlType = valueField.DbColumn != null ? valueField.DbColumn.SqlType : SqlType.Unknown;
                string expression = valueField.AggregateFunction.IsGroup
                    ? "MAX(" + valueSql + ")"
                    : MiscToolkit.GetAggregateFunctionSql(valueField.AggregateFunction, valueSql, sqlType, false, this);
                if (!hasNotGroupSelect)
                    buff.Append("," + Environment.NewLine);
                buff.AppendFormat("{0} AS {1}", expression, extraFields[i].SqlSafetyDescription);
                hasNotGroupSelect = false;
            }
            return hasNotGroupSelect;
        }

        /// <summary>
        /// The value of a field-comparison filter names a field: "[schema].[table].[column]",
        /// optionally followed by the table alias after a BEL character.
        /// </summary>
        private Field GetFieldForFieldComparisonFilter(string value)
        {
            var parts = value.Split('\u0007');
            var field = new Field(parts[0]);
            if (parts.Length > 1)
                field.AliasTable = parts[1];
            return field;
        }

        public virtual void PrepareData(Report report)
        {
        }

        public virtual void UnPrepareData(Report report)
        {
        }

        /// <summary>
        /// Columns the command returns, read from the schema of its result.
        /// </summary>
        public Column[] ExtractColumnsFromCommand(IDbCommand command, Report report)
        {
            var result = new List<Column>();
            using (Attach(command, false))
            using (var reader = command.ExecuteReader(CommandBehavior.SchemaOnly))
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    var nativeType = reader.GetDataTypeName(i);
                    var sqlType = GetSqlTypeByDbType(nativeType);
                    if (sqlType == SqlType.Unknown)
                        sqlType = SqlTypeFromType(reader.GetFieldType(i));
                    result.Add(new Column(reader.GetName(i), sqlType, nativeType));
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Stored procedures among the report's data sources.
        /// </summary>
        public List<Table> GetReportStoredProcedures(Report report)
        {
            var result = new List<Table>();
            foreach (JoinedTable joinedTable in report.GetCombinedJoinedTables())
                if (joinedTable != null && joinedTable.DbTable != null && joinedTable.DbTable.Type == TableType.StoredProcedure && !result.Contains(joinedTable.DbTable))
                    result.Add(joinedTable.DbTable);
            return result;
        }

        #endregion

        #region Stored procedure execution helpers

        internal ParamCollection GetSpParams(Table table)
        {
            var sp = DatabaseSchema.StoredProcedureCollection[table.FullName] ?? PullSpMetadataForcibly(table.FullName);
            return sp == null ? new ParamCollection() : sp.Params;
        }

        /// <summary>
        /// Binds each procedure parameter to the report filter on its PARAM_ column. The values
        /// become parameters of the batch; tableFieldsString gets the call arguments and
        /// executeSpInserts the values stored beside the rows.
        /// </summary>
        internal virtual void PreProcessParameters(Table table, ReportSet repSet, Report report, ParamCollection tableParams, List<IDataParameter> parameters,
            Dictionary<string, string> renamingDict, ref bool someFiltersNotSpecified, ref string tableFieldsString, ref string executeSpInserts,
            ref StringBuilder createTables, ref int paramCounter, int processIndex)
        {
            var filters = new List<Filter>();
            if (report != null && report.Filters != null)
                filters.AddRange(report.Filters.Cast<Filter>());
            if (repSet != null && repSet.Filters != null)
                filters.AddRange(repSet.Filters.Cast<Filter>());
            foreach (string key in tableParams.AllKeys)
            {
                var param = tableParams[key];
                var columnName = param.Name.Replace("@", DatabaseToolkit.SpParamPrefix);
                var filter = filters.FirstOrDefault(f => f.DbColumn != null && f.DbColumn.Name == columnName && f.DbColumn.Table != null && f.DbColumn.Table.FullName == table.FullName);
                object value = filter == null ? null : filter.Value;
                if (value == null || (value is string && (string)value == ""))
                {
                    someFiltersNotSpecified = true;
                    tableFieldsString += ",DEFAULT";
                    executeSpInserts += ",NULL";
                    continue;
                }
                var name = string.Format("sp{0}_{1}", processIndex < 0 ? 0 : processIndex, paramCounter++);
                parameters.Add(CreateParameter(name, value));
                tableFieldsString += "," + ParameterName(name);
                executeSpInserts += "," + ParameterName(name);
                if (renamingDict != null)
                    renamingDict[param.Name] = ParameterName(name);
            }
        }

        internal virtual string GetLocalTempTableName(string tableName, string uid)
        {
            return "#" + ClearTempName(tableName) + "_" + uid;
        }

        internal string GetGlobalTempTableName(string tableName, string uid)
        {
            return "##" + ClearTempName(tableName) + "_" + uid;
        }

        private static string ClearTempName(string name)
        {
            return Regex.Replace(name ?? "", @"[^A-Za-z0-9_]", "_");
        }

        public virtual string GetCreateTableCommand(string tableName, string fields)
        {
            return GetCreateTempTableCommand(tableName, fields, tableName.StartsWith("#") && !tableName.StartsWith("##"));
        }

        protected virtual string GetCreateTempTableCommand(string tableName, string fieldsList, bool isLocalTemp)
        {
            return string.Format("CREATE TABLE {0} ({1})", tableName, fieldsList);
        }

        public virtual string GetColumnInitSql(string columnName, string dbType)
        {
            return StringToSqlName(columnName) + " " + dbType;
        }

        public virtual string GetDropTableSql(string tableName)
        {
            return "DROP TABLE " + tableName;
        }

        public virtual string GetExecuteSpSql(string tempTableName, string spName, string parameters)
        {
            return string.Format("INSERT INTO {0} EXEC {1} {2}", tempTableName, spName, parameters);
        }

        public virtual string GetExecuteSpShortSql(string spName, string parameters)
        {
            return string.Format("EXEC {0} {1}", spName, parameters);
        }

        public virtual string GetInsertInOuterTableSql(string outerTableName, string innerTableName, string inserts)
        {
            if (string.IsNullOrEmpty(innerTableName))
                return string.IsNullOrEmpty(inserts) ? "" : string.Format("INSERT INTO {0} SELECT {1}", outerTableName, inserts);
            return string.Format("INSERT INTO {0} SELECT *{2} FROM {1}", outerTableName, innerTableName, string.IsNullOrEmpty(inserts) ? "" : ", " + inserts);
        }

        /// <summary>
        /// Points the report SQL at the temp table that holds the procedure's rows.
        /// </summary>
        public virtual string ReplaceStoredProcedureName(string commandText, Table table, string tempTableName, string parameters, Dictionary<string, string> renamingDict)
        {
            var result = commandText.Replace(table.SqlName, tempTableName);
            if (renamingDict != null)
                renamingDict[table.SqlName] = tempTableName;
            return result;
        }

        public virtual string ProcessMainSpSelect(string commandText)
        {
            return commandText;
        }

        /// <summary>
        /// Ends the statement so more statements can follow it in the same batch.
        /// </summary>
        public virtual string CloseSqlStatement(string commandText)
        {
            var text = (commandText ?? "").TrimEnd();
            return text.EndsWith(";") ? text : text + ";";
        }

        #endregion

        #region Function metadata queries

        private bool isUserFunction(string name)
        {
            return name.Contains(".");
        }

        protected virtual bool IsStandardFunctionsAvailable()
        {
            return false;
        }

        protected virtual string GetObjectSchemaSql(string name)
        {
            return "SELECT ROUTINE_SCHEMA FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_NAME = " + GetStringConst(name);
        }

        protected virtual string GetObjectIdAndTypeSql(string name, bool isNativeFunction)
        {
            return "SELECT OBJECT_ID(" + GetStringConst(name) + "), (SELECT type FROM sys.objects WHERE object_id = OBJECT_ID(" + GetStringConst(name) + "))";
        }

        protected virtual string GetObjectMetaSql(string objectId, bool isNativeFunction)
        {
            return "SELECT parameter_id AS ID, name AS Name, TYPE_NAME(user_type_id) AS SqlType, is_output AS Output FROM sys.parameters WHERE object_id = " + Convert.ToInt64(objectId) + " ORDER BY parameter_id";
        }

        #endregion

        #region SQL dialect

        public virtual string ParameterName(string name)
        {
            return name.StartsWith("@") ? name : "@" + name;
        }

        protected virtual string CheckParameterName(string name)
        {
            return ParameterName(name);
        }

        /// <summary>
        /// A parameter name without its prefix character.
        /// </summary>
        public static string ClearParamName(string name)
        {
            return string.IsNullOrEmpty(name) ? name : name.TrimStart('@', ':', '?');
        }

        /// <summary>
        /// Renames a parameter in the SQL text, as a whole word only.
        /// </summary>
        private static string SubstituteParameterName(string commandText, string originalName, string newName)
        {
            return Regex.Replace(commandText, @"(?<=[@:])" + Regex.Escape(originalName) + @"\b", newName.Replace("$", "$$"));
        }

        public virtual string GenerateSqlSafetyDescription(string description)
        {
            return StringToSqlName(description);
        }

        public virtual string StringToSqlName(string str)
        {
            return "[" + (str ?? "").Replace("]", "]]") + "]";
        }

        public virtual string StringToSqlNameBySafetyDescription(string str)
        {
            return GenerateSqlSafetyDescription(str);
        }

        public virtual string GetSqlName(Table table)
        {
            return string.IsNullOrEmpty(table.Schema) ? StringToSqlName(table.Name) : table.Schema + "." + StringToSqlName(table.Name);
        }

        public virtual string GetSqlName(Column column)
        {
            return (column.Table == null ? "" : GetSqlName(column.Table) + ".") + StringToSqlName(column.NameForSqlQuery);
        }

        /// <summary>
        /// The column under the table alias, when one is given.
        /// </summary>
        public virtual string GetSqlName(string aliasTable, Column column)
        {
            if (string.IsNullOrEmpty(aliasTable))
                return GetSqlName(column);
            return StringToSqlName(aliasTable) + "." + StringToSqlName(column.NameForSqlQuery);
        }

        public virtual string GetDataSourceJoinName(Table table)
        {
            return GetSqlName(table);
        }

        /// <summary>
        /// Splits "schema.object" written with the given quote characters into its bare parts.
        /// </summary>
        internal static void GetClearSchemaObjectName(string obj, char wrapper, out string schema, out string name)
        {
            var closing = wrapper == '[' ? ']' : wrapper;
            var parts = Regex.Matches(obj ?? "", Regex.Escape(wrapper.ToString()) + "([^" + Regex.Escape(closing.ToString()) + "]*)" + Regex.Escape(closing.ToString()) + @"|[^.]+")
                .Cast<Match>().Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value.Trim()).ToList();
            name = parts.Count > 0 ? parts[parts.Count - 1] : "";
            schema = parts.Count > 1 ? parts[parts.Count - 2] : "";
        }

        internal static string GetClearSchemaObjectName(string obj, char leftWrapper, char rightWrapper)
        {
            return (obj ?? "").Trim().TrimStart(leftWrapper).TrimEnd(rightWrapper);
        }

        protected virtual string GetClearSchemaObjectName(string obj)
        {
            return GetClearSchemaObjectName(obj, '[', ']');
        }

        public virtual string GetStringConst(string stringConst)
        {
            return "N'" + (stringConst ?? "").Replace("'", "''") + "'";
        }

        public virtual string GetBlankKeyword()
        {
            return "NULL";
        }

        public virtual string GetTopNSql(string sql, int n)
        {
            var match = Regex.Match(sql, @"^\s*SELECT(\s+DISTINCT)?\s", RegexOptions.IgnoreCase);
            if (match.Success && !sql.Contains("--%STARTSQLBODY%"))
                return sql.Substring(0, match.Length) + "TOP " + n + " " + sql.Substring(match.Length);
            return string.Format("SELECT TOP {0} * FROM ({1}) topQuery", n, sql);
        }

        public virtual string GetNoLockSql()
        {
            return " WITH (NOLOCK)";
        }

        public virtual string GetDomainFunction()
        {
            return "LOWER";
        }

        public virtual bool IsJoinAllowable(SqlType leftType, SqlType rightType)
        {
            var blobs = new[] { SqlType.Text, SqlType.AnsiText, SqlType.Image };
            return !blobs.Contains(leftType) && !blobs.Contains(rightType);
        }

        public virtual string GetConcatStringsExpression(string expression1, string expression2)
        {
            return expression1 + " + " + expression2;
        }

        public string GetConcatStringsExpression(params string[] expressions)
        {
            string result = expressions[0];
            for (int i = 1; i < expressions.Length; i++)
                result = GetConcatStringsExpression(result, expressions[i]);
            return result;
        }

        public virtual string GetToStringExpression(string expression)
        {
            if (expression == null)
                return "NULL";
            return string.Format("CAST({0} AS NVARCHAR(MAX))", expression);
        }

        public virtual string GetIsNullSqlForStringColumn(string columnSql)
        {
            return string.Format("({0} IS NULL OR {0} = '')", columnSql);
        }

        public virtual string GetLikeExpression(string columnSql, string pattern)
        {
            return columnSql + " LIKE " + pattern;
        }

        public virtual string GetNumericColumnRoundSQL(string expression)
        {
            return string.Format("ROUND({0}, 6)", expression);
        }

        public virtual string DefaultSqlTypeForArithmeticOperation
        {
            get { return "FLOAT"; }
        }

        public string PrepareForArithmeticOperation(string expression)
        {
            return string.Format("CAST({0} AS {1})", expression, DefaultSqlTypeForArithmeticOperation);
        }

        /// <summary>
        /// Integer and money values are cast before arithmetic, so division keeps its fractions.
        /// </summary>
        public virtual string PrepareForArithmeticOperation(string expression, SqlTypeGroup typeGroup)
        {
            return typeGroup == SqlTypeGroup.Real ? expression : PrepareForArithmeticOperation(expression);
        }

        /// <summary>
        /// The SQL of a standard aggregate or grouping function over the expression.
        /// </summary>
        internal virtual string GetAggregateFunction(StandardAggregateFunctionKey functionKey, string sqlExpression)
        {
            var key = (string)(BaseFunctionKey)functionKey;
            switch (key)
            {
                case "SUM": case "COUNT": case "AVG": case "MIN": case "MAX":
                    return key + "(" + sqlExpression + ")";
                case "SUM_DISTINCT":
                    return "SUM(DISTINCT " + sqlExpression + ")";
                case "COUNT_DISTINCT":
                    return "COUNT(DISTINCT " + sqlExpression + ")";
                case "GROUP_BY_DAY":
                    return GetDatePartExpression("day", sqlExpression);
                case "GROUP_BY_MONTH":
                    return GetDatePartExpression("month", sqlExpression);
                case "GROUP_BY_YEAR":
                    return GetDatePartExpression("year", sqlExpression);
                case "GROUP_BY_QUARTER":
                    return GetQuarterNumberExpresion(sqlExpression);
                case "GROUP_BY_DATE":
                    return GetDatePartExpression("date", sqlExpression);
                case "GROUP_BY_MONTH_NAME":
                    return GetDateNameExpression("month", sqlExpression);
                case "GROUP_BY_DAY_OF_WEEK":
                    return GetDateNameExpression("weekday", sqlExpression);
                case "GROUP_BY_WEEK":
                    return GetYearAndWeekExpression(sqlExpression);
                case "GROUP_BY_YEAR_AND_MONTH":
                    return GetConcatStringsExpression(GetToStringExpression(GetDatePartExpression("year", sqlExpression)), "'-'",
                        "CASE WHEN " + GetDatePartExpression("month", sqlExpression) + " < 10 THEN '0' ELSE '' END",
                        GetToStringExpression(GetDatePartExpression("month", sqlExpression)));
                case "GROUP_BY_YEAR_AND_MONTH_NAME":
                    return GetConcatStringsExpression(GetToStringExpression(GetDatePartExpression("year", sqlExpression)), "' '", GetDateNameExpression("month", sqlExpression));
                case "DAYS_OLD":
                    return GetDateDiffSQL(sqlExpression, DateTimeNow(), "Day", functionKey);
                case "AVG_DAYS_OLD":
                    return "AVG(" + PrepareForArithmeticOperation(GetDateDiffSQL(sqlExpression, DateTimeNow(), "Day", functionKey)) + ")";
                case "SUM_DAYS_OLD":
                    return "SUM(" + GetDateDiffSQL(sqlExpression, DateTimeNow(), "Day", functionKey) + ")";
            }
            return sqlExpression;
        }

        internal string GetDateDiffSQL(string date1, string date2, StandardAggregateFunctionKey functionKey)
        {
            return GetDateDiffSQL(date1, date2, "Day", functionKey);
        }

        /// <summary>
        /// Number of measure units (Day, Hour, Minute...) from date1 to date2.
        /// </summary>
        internal virtual string GetDateDiffSQL(string date1, string date2, string measure, StandardAggregateFunctionKey functionKey)
        {
            return string.Format("DATEDIFF({0}, {1}, {2})", measure, date1, date2);
        }

        public virtual string GetTimeSum(string expression)
        {
            return string.Format("DATEADD(second, SUM(DATEDIFF(second, 0, {0})), 0)", expression);
        }

        public virtual string DateTimeNow()
        {
            return "GETDATE()";
        }

        public virtual string GetDateExpression(DateTime date)
        {
            return "CONVERT(DATETIME, '" + date.ToString("yyyy-MM-ddTHH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture) + "', 126)";
        }

        public virtual string GetDateAdd(string expression, double amount, string part)
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "DATEADD({0}, {1}, {2})", part, amount, expression);
        }

        public virtual string GetDatePartExpression(string part, string expression)
        {
            string result = part.ToLowerInvariant() == "date"
                ? "CAST(FLOOR(CAST({0} AS FLOAT)) AS DATETIME)"
                : "DATEPART(" + part + ", {0})";
            return expression == null ? result : string.Format(result, expression);
        }

        public virtual string GetDateNameExpression(string part, string expression)
        {
            string result = "DATENAME(" + part + ", {0})";
            return expression == null ? result : string.Format(result, expression);
        }

        public virtual string GetCreateDateExpression(string yearExp, string monthExp, string dayExp)
        {
            return string.Format("DATEFROMPARTS({0}, {1}, {2})", yearExp, monthExp, dayExp);
        }

        public virtual string GetWeekNumberExpression(string expression)
        {
            return GetDatePartExpression("week", expression);
        }

        public virtual string GetQuarterNumberExpresion(string expression)
        {
            return GetDatePartExpression("quarter", expression);
        }

        public virtual string GetYearAndWeekExpression(string expression)
        {
            int delta = 1 - (int)AdHocSettings.Culture.DateTimeFormat.FirstDayOfWeek;
            if (delta != 0)
                expression = GetDateAdd(expression, delta, "day");
            return GetConcatStringsExpression(GetToStringExpression(GetDatePartExpression("year", expression)), "':'",
                "CASE WHEN " + GetWeekNumberExpression(expression) + "<10 THEN " + GetConcatStringsExpression("'0'", GetToStringExpression(GetWeekNumberExpression(expression)))
                + " ELSE " + GetToStringExpression(GetWeekNumberExpression(expression)) + " END");
        }

        /// <summary>
        /// Distinct values of a column, optionally those starting with the typed text.
        /// </summary>
        public virtual string GetColumnValuesSql(Column column, int maxRowCount, string possibleValue)
        {
            var columnSql = GetSqlName(column);
            var sql = "SELECT DISTINCT " + columnSql + " FROM " + GetSqlName(column.Table);
            if (!string.IsNullOrEmpty(possibleValue))
                sql += " WHERE " + GetLikeExpression(GetToStringExpression(columnSql), GetStringConst(possibleValue + "%"));
            sql += " ORDER BY " + columnSql;
            return maxRowCount > 0 ? GetTopNSql(sql, maxRowCount) : sql;
        }

        #endregion

        #region Common table expressions

        private static readonly Regex UncommentedWith = new Regex(@"^(\s*(--[^\n]*\n)?)*\s*WITH\b", RegexOptions.IgnoreCase);

        private static bool StartsWithUncommentedWith(string sql)
        {
            return UncommentedWith.IsMatch(sql);
        }

        private static string RemoveFirstUncommentedWith(string sql)
        {
            var match = UncommentedWith.Match(sql);
            return match.Success ? sql.Substring(0, match.Length - 4) + sql.Substring(match.Length) : sql;
        }

        /// <summary>
        /// Puts a comma at the end of the last line that is not a comment.
        /// </summary>
        private static string AppendCommaToLastUncommentedLine(string sql)
        {
            var lines = sql.TrimEnd().Split('\n');
            for (int i = lines.Length - 1; i >= 0; i--)
            {
                var line = lines[i].TrimEnd('\r', ' ', '\t');
                if (line.TrimStart().StartsWith("--") || line.Trim() == "")
                    continue;
                lines[i] = line + ",";
                break;
            }
            return string.Join("\n", lines);
        }

        /// <summary>
        /// Keeps the first definition of each virtual data source between its BEGINVDS and ENDVDS
        /// markers and drops the repeats.
        /// </summary>
        private static string RemoveDuplicates(string sql)
        {
            var seen = new HashSet<string>();
            return Regex.Replace(sql, @"--%BEGINVDS%(?<name>[^%]*)%.*?--%ENDVDS%\k<name>%,?\s*", m =>
                seen.Add(m.Groups["name"].Value) ? m.Value : "", RegexOptions.Singleline);
        }

        #endregion
    }
}
