/*
 * Builds SQL text that recreates an in-memory DataTable as a database table, and wraps a
 * DataExtractor as a fusion connection. The Oracle builder returns a CREATE GLOBAL TEMPORARY TABLE
 * statement plus a matching parameterized INSERT. The SQL Server builder returns a CREATE TABLE
 * with an optional clustered primary key. Both map column CLR types to column types, leave out
 * Byte[] columns and remove those columns from the caller's table, so the remaining columns line
 * up with the generated SQL. DirectFusionConnection forwards schema, constraint, metadata, SQL
 * generation and data calls to its extractor. Before many of those calls it pushes the visible
 * data sources, filtered by this connection's alias, into the extractor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Teltera.AdHoc;

namespace Teltera.Fusion
{
    /// <summary>
    /// Produces Oracle DDL and an INSERT template for a DataTable from one call, the INSERT coming
    /// back through an out parameter.
    /// </summary>
    static class OracleTableCreator
    {
        #region Fields

        #endregion

        #region Methods

        /// <summary>
        /// Maps a CLR type name to an Oracle column type. Only String carries a length, and every
        /// numeric type plus Boolean collapses to NUMBER, so a Boolean column is stored as a
        /// number. A column size of -1, the DataColumn.MaxLength default when no limit was set,
        /// becomes MAX. Any other type, Guid and Byte[] included, throws, which is why the caller
        /// filters Byte[] out before calling here.
        /// </summary>
        private static string SqlGetType(object type, int columnSize)
        {
            switch (type.ToString())
            {
                case "System.String":
                    return "NVARCHAR2(" + ((columnSize == -1) ? "MAX" : columnSize.ToString()) + ")";
                case "System.Decimal": //	Decimal	
                case "System.Double":  //	Double	
                case "System.Single":  //	Single	
                case "System.Int64":   //	Int64	
                case "System.Int16":   //	Int16	
                case "System.Int32":   //	Int32	
                case "System.Byte":    //	SqlByte	
                case "System.Boolean": //	Boolean	
                    return "NUMBER";
                case "System.DateTime": //	DateTime	
                    return "DATE";
                default:
                    throw new Exception(type.ToString() + " not implemented.");
            }
        }

        private static string SqlGetType(DataColumn column)
        {
            return SqlGetType(column.DataType, column.MaxLength);
        }

        /// <summary>
        /// Wraps a name in double quotes and doubles any embedded double quote, so a"b becomes
        /// "a""b". A null name yields the empty quoted identifier "". Quoted Oracle identifiers are
        /// case-sensitive, so names keep the DataTable's exact casing.
        /// </summary>
        private static string QuoteName(string name)
        {
            return @"""" + (name ?? "").Replace(@"""", @"""""") + @"""";
        }

        /// <summary>
        /// Column order in the CREATE, in the INSERT column list and in the positional :pN
        /// placeholders is the DataTable's column order, so callers must bind parameters in that
        /// order. As a side effect, Byte[] columns are removed from the passed table.
        /// </summary>
        internal static string GetCreateSqlFromDataTable(string owner, string tableName, DataTable table, out string insertSql)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "OracleTableCreator", "GetCreateSqlFromDataTable", LogCommand.AddStringValues, new string[] { "owner", owner, "tableName", tableName });
            string tmpName = tableName;
            string s = "CREATE GLOBAL TEMPORARY TABLE " + QuoteName(owner) + "." + QuoteName(tmpName) + " (";
            insertSql = "INSERT INTO " + QuoteName(owner) + "." + QuoteName(tmpName) + " (";

            // Removal waits until after the loop because changing table.Columns while enumerating
            // it would break the enumeration.
            List<DataColumn> ignoredColumns = new List<DataColumn>();
            foreach (DataColumn column in table.Columns)
            {
                if (column.DataType.ToString() != "System.Byte[]")
                {
                    s += QuoteName(column.ColumnName) + " " + SqlGetType(column) + ",";
                    insertSql += QuoteName(column.ColumnName) + ",";
                }
                else
                {
                    ignoredColumns.Add(column);
                }
            }
            foreach (DataColumn column in ignoredColumns)
            {
                table.Columns.Remove(column);
            }
            // Strips the comma left after the last column. If every column was Byte[], the column
            // list stays empty.
            s = s.TrimEnd(',', '\n');
            // PRESERVE ROWS keeps inserted rows in the temporary table after a commit, until the
            // session ends.
            s += ") ON COMMIT PRESERVE ROWS";

            insertSql = insertSql.TrimEnd(',', '\n');
            insertSql += ") VALUES (";
            // Placeholders are counted after the Byte[] columns are removed, so their number
            // equals the listed columns. For columns A (Int32), B (Byte[]) and C (String), owner o
            // and table t, the result is INSERT INTO "o"."t" ("A","C") VALUES (:p0,:p1).
            for (int i = 0; i < table.Columns.Count; i++)
            {
                insertSql += ":p" + i + ",";
            }
            insertSql = insertSql.TrimEnd(',', '\n');
            insertSql += ")";

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "OracleTableCreator", "GetCreateSqlFromDataTable", LogCommand.AddStringValue, "sql", s);
            return s;
        }
        #endregion
    }

    /// <summary>
    /// Produces SQL Server CREATE TABLE text for a DataTable, with a clustered primary key when the
    /// table defines one.
    /// </summary>
    static class SqlTableCreator
    {
        #region Fields

        #endregion

        #region Methods

        /// <summary>
        /// Maps a CLR type name to a SQL Server column type. Unlike the Oracle mapping, Boolean,
        /// Byte and Guid get their own types, and Double and Single both become REAL. A column size
        /// of -1 gives NVARCHAR(MAX).
        /// </summary>
        private static string SqlGetType(object type, int columnSize, int numericPrecision, int numericScale)
        {
            switch (type.ToString())
            {
                case "System.String":
                    return "NVARCHAR(" + ((columnSize == -1) ? "MAX" : columnSize.ToString()) + ")";
                // Decimal is mapped by scale first: any fractional digits give DECIMAL of that
                // precision and scale, otherwise precision up to 10 gives INT and anything wider
                // gives BIGINT.
                case "System.Decimal":
                    if (numericScale > 0)
                        return "DECIMAL(" + numericPrecision + "," + numericScale + ")";
                    if (numericPrecision <= 10)
                        return "INT";
                    return "BIGINT";
                case "System.Double":
                case "System.Single":
                    return "REAL";
                case "System.Int64":   //	Int64	
                    return "BIGINT";
                case "System.Int16":   //	Int16	
                case "System.Int32":   //	Int32	
                    return "INT";
                case "System.DateTime": //	DateTime	
                    return "DATETIME";
                case "System.Boolean": //	Boolean	
                    return "BIT";
                case "System.Byte":    //	SqlByte	
                    return "TINYINT";
                case "System.Guid": //	Guid	
                    return "UNIQUEIDENTIFIER";
                default:
                    throw new Exception(type.ToString() + " not implemented.");
            }
        }

        private static string SqlGetType(DataColumn column)
        {
            // A DataColumn carries no precision or scale, so every Decimal column gets precision 38
            // with 10 fractional digits: whole parts up to 28 digits are kept exactly.
            return SqlGetType(column.DataType, column.MaxLength, 38, 10);
        }

        private static string QuoteName(string name)
        {
            // Brackets a name and doubles any ']' inside it, so a]b becomes [a]]b]. A null name
            // gives [].
            return "[" + (name ?? "").Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Returns only the CREATE statement, with no INSERT output and no owner argument. Byte[]
        /// columns are left out of the SQL and removed from the passed table.
        /// </summary>
        internal static string GetCreateSqlFromDataTable(string tableName, DataTable table)
        {
            Teltera.AdHoc.Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "SqlTableCreator", "GetCreateSqlFromDataTable", LogCommand.AddStringValue, "tableName", tableName);
            string tmpName = tableName;
            // Brackets are added only at ends that lack them, so Sales and [Sales] both become
            // [Sales]. The text inside is not escaped the way column names are.
            if (!tmpName.StartsWith("["))
                tmpName = "[" + tmpName;
            if (!tmpName.EndsWith("]"))
                tmpName = tmpName + "]";
            string s = "CREATE TABLE " + tmpName + " (\n";

            // Removal is deferred past the loop for the same reason as in the Oracle builder: the
            // column collection cannot change during enumeration.
            List<DataColumn> ignoredColumns = new List<DataColumn>();
            foreach (DataColumn column in table.Columns)
            {
                if (column.DataType.ToString() != "System.Byte[]")
                    s += QuoteName(column.ColumnName) + " " + SqlGetType(column) + ",\n";
                else
                    ignoredColumns.Add(column);
            }
            foreach (DataColumn column in ignoredColumns)
            {
                table.Columns.Remove(column);
            }
            // Each column line ends with ",\n". Trimming both characters and adding back one
            // newline leaves the last column without a trailing comma, ready for either the
            // constraint line or the closing parenthesis.
            s = s.TrimEnd(',', '\n') + "\n";

            if (table.PrimaryKey.Length != 0)
            {
                // The constraint name strips the outer brackets from the table name, so [Sales]
                // yields [PK_Sales]. The extra ')' appended after the key columns also closes the
                // CREATE TABLE column list.
                s += "CONSTRAINT [PK_" + tmpName.Substring(1, tmpName.Length - 2) + "] PRIMARY KEY CLUSTERED (";
                foreach (DataColumn column in table.PrimaryKey)
                {
                    s += QuoteName(column.ColumnName) + ",";
                }
                s = s.TrimEnd(',') + "))\n";
            }
            // Without a primary key the text ends in a newline, so the closing parenthesis is
            // added here. Columns Id (Int32) and Name (String, MaxLength 50) with no key give
            // CREATE TABLE [T] (\n[Id] INT,\n[Name] NVARCHAR(50)\n).
            if(table.PrimaryKey.Length == 0 && !s.EndsWith(")"))
                s += ")";
            Teltera.AdHoc.Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "SqlTableCreator", "GetCreateSqlFromDataTable", LogCommand.AddStringValue, "sql", s);
            return s;
        }

        #endregion
    }

    /// <summary>
    /// Fusion connection that reaches a database through a DataExtractor. The extractor is either
    /// supplied by the caller, as a Custom connection, or created for a given database type. Its
    /// members delegate to that extractor. The instance name, database name, version and four-node
    /// flag are cached in base-class fields.
    /// </summary>
    [Serializable]
    public class DirectFusionConnection : FusionConnection
    {
        #region Fields

        /// <summary>
        /// Set only in the constructors and never replaced; all database work goes through it.
        /// </summary>
        private readonly DataExtractor extractor;

        #endregion

        #region Methods

        public override string Test()
        {
            return extractor.TestConnection();
        }

        public override System.Data.IDbConnection GetDirectConnection()
        {
            return extractor.GetDirectConnection();
        }

        public override Teltera.AdHoc.Database.Driver UnderlyingDriver
        {
            get
            {
                return extractor.UnderlyingOrContextDriver;
            }
        }

        public override string InjectDataSet(DataSet ds, System.Data.IDbConnection directConnection, out string schema)
        {
            return extractor.InjectDataSet(ds, directConnection, out schema);
        }

        /// <summary>
        /// useFourNodesNotation is a three-state cache: 0 means not yet asked, 1 true and -1 false.
        /// The first read asks the extractor and later reads reuse the answer, so a later change in
        /// the extractor is not seen.
        /// </summary>
        internal override bool UseFourNodesNotation
        {
            get
            {
                if (useFourNodesNotation == 0)
                    useFourNodesNotation = extractor.UseFourNodesNotation ? 1 : -1;
                return useFourNodesNotation > 0;
            }
        }

        /// <summary>
        /// Visible tables are set first, so the invalidation works against the current
        /// alias-filtered list of data sources.
        /// </summary>
        protected override void InvalidateClientSideDatasourcesInSchemaCache(string[] datasources)
        {
            extractor.SetVisibleTables(FilterVdsByConnectionAlias(Teltera.AdHoc.AdHocSettings.VisibleDataSources));
            extractor.InvalidateClientSideDatasourcesInSchemaCache(datasources);
        }

        protected override void InvalidateClientSideSchemaCache()
        {
            extractor.SetVisibleTables(FilterVdsByConnectionAlias(Teltera.AdHoc.AdHocSettings.VisibleDataSources));
            extractor.InvalidateClientSideSchemaCache();
        }

        /// <summary>
        /// getDataSetUrl is always returned empty here because the schema comes from the extractor.
        /// The cache is replaced with a new list and the tables dictionary is invalidated after
        /// filling it, so lookups are rebuilt from the fresh schema.
        /// </summary>
        protected override void RefreshSchema(out string getDataSetUrl)
        {
            getDataSetUrl = "";
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "DirectFusionConnection", "RefreshSchema");
            extractor.SetVisibleTables(FilterVdsByConnectionAlias(Teltera.AdHoc.AdHocSettings.VisibleDataSources));
            List<ExtractedTable> extr = extractor.GetSchema();
            schemaCache = new List<FusionTable>();
            FusionUtility.ExtractedToFusionTables(extr, schemaCache);
            InvalidateTablesDict();
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DirectFusionConnection", "RefreshSchema");
        }

        /// <summary>
        /// The schema argument is only logged; constraints are requested with a null argument.
        /// Extractor errors are logged and swallowed. The cache is reset to an empty list before
        /// the call, so a failure or an empty result leaves no constraints rather than stale ones.
        /// </summary>
        protected override void RefreshConstraints(AdHoc.Database.DatabaseSchema schema)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "DirectFusionConnection", "RefreshConstraints", LogCommand.AddVariableBaseDesc, "schema", schema, false);
            constraintCache = new List<FusionConstraint>();
            List<ExtractedConstraint> constr = null;
            bool failed = false;
            try
            {
                extractor.SetVisibleTables(FilterVdsByConnectionAlias(Teltera.AdHoc.AdHocSettings.VisibleDataSources));
                constr = extractor.GetConstraints(null);                
            }
            catch (Exception e)
            {
                Log.WriteError("", e);
                failed = true;
            }
            if (failed || constr == null || constr.Count <= 0)
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DirectFusionConnection", "RefreshConstraints", LogCommand.AddStringValue, "return", "empty");
                return;
            }
            constraintCache = new List<FusionConstraint>();
            FusionUtility.ExtractedToFusionConstraints(constr, constraintCache);
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "DirectFusionConnection", "RefreshConstraints", LogCommand.AddStringValue, "return", "not empty");
        }

        /// <summary>
        /// Each returned procedure has this connection's alias applied, so callers see procedures
        /// under the fusion alias.
        /// </summary>
        internal override AdHoc.Database.StoredProcedure[] GetAllStoredProcedures(out Exception error)
        {
            extractor.SetVisibleTables(FilterVdsByConnectionAlias(Teltera.AdHoc.AdHocSettings.VisibleDataSources));
            AdHoc.Database.StoredProcedure[] procs = extractor.GetAllStoredProcedures(out error);
            foreach (AdHoc.Database.StoredProcedure proc in procs)
            {
                proc.ApplyFusionAlias(this.Alias);
            }
            return procs;
        }

        internal override Teltera.AdHoc.Database.Param[] GetParams(string spFullName, out Exception error)
        {
            extractor.SetVisibleTables(FilterVdsByConnectionAlias(Teltera.AdHoc.AdHocSettings.VisibleDataSources));
            return extractor.GetParams(spFullName, out error);
        }

        internal override Teltera.AdHoc.Database.Column[] GetColumns(string spFullName, out Exception error)
        {
            extractor.SetVisibleTables(FilterVdsByConnectionAlias(Teltera.AdHoc.AdHocSettings.VisibleDataSources));
            return extractor.GetColumns(spFullName, out error);
        }

        public override void GetMinMax(IDictionary<string, IList<string>> dateTimeColumns, out DateTime minDate, out DateTime maxDate, out Exception error)
        {
            extractor.GetMinMax(dateTimeColumns, out minDate, out maxDate, out error);
        }
        
        /// <summary>
        /// A version string that Version cannot parse, or a null one, throws inside the try. That
        /// leaves versionCache null instead of passing the error on.
        /// </summary>
        protected override void RefreshVersion()
        {
            try
            {
                versionCache = new Version(extractor.GetVersion());
            }
            catch (Exception e)
            {
                Log.WriteError("", e);
                versionCache = null;
            }
        }

        /// <summary>
        /// An empty answer from the extractor is stored as null, so the next call asks again.
        /// Callers get "" rather than null.
        /// </summary>
        public override string GetInstance()
        {
            if (currentInstance != null)
                return currentInstance;
            currentInstance = extractor.GetInstance();
            if (string.IsNullOrEmpty(currentInstance))
                currentInstance = null;
            return currentInstance ?? "";
        }

        /// <summary>
        /// Caches the same way as GetInstance: only a non-empty database name is kept.
        /// </summary>
        public override string GetDatabase()
        {
            if (currentDatabase != null)
                return currentDatabase;
            currentDatabase = extractor.GetDatabase();
            if (string.IsNullOrEmpty(currentDatabase))
                currentDatabase = null;
            return currentDatabase ?? "";
        }
        
        internal override Teltera.AdHoc.SqlObjectParameter[] GetFunctionMetadata(string name, out bool isScalar, out Exception error)
        {
            return extractor.GetFunctionMetadata(name, out isScalar, out error);
        }

        internal override void GetFunctionSchemaAndName(string inName, out string name, out string schema, out Exception error)
        {
            extractor.GetFunctionSchemaAndName(inName, out name, out schema, out error);
        }
        
        public override DataSet GetDataSet(System.Data.IDbCommand command, string reportPart, out Exception error)
        {
            return extractor.GetDataSet(command, reportPart, out error);
        }

        public override DataTable GetDataTable(AdHoc.Report report, System.Data.IDbCommand command, out Exception error)
        {
            extractor.SetVisibleTables(FilterVdsByConnectionAlias(Teltera.AdHoc.AdHocSettings.VisibleDataSources));
            return extractor.GetDataTable(report, command, out error);
        }

        /// <summary>
        /// Returns null whenever the extractor reports failure, even if it produced a DataSet; the
        /// details are in error.
        /// </summary>
        public override DataSet RetrieveDataSet(string tableSchema, string tableName, out Exception error)
        {
            DataSet ds;
            bool result = extractor.RetrieveDataSet(tableSchema, tableName, out ds, out error);
            if (result == false)
                return null;
            return ds;
        }

        /// <summary>
        /// Calls the virtual GenerateSql, so a subclass override of GenerateSql also changes this
        /// result.
        /// </summary>
        public override void RequestRealSql(ref AdHoc.Report report, bool includeParams, ref string sql, out System.Collections.IList param, out Exception error)
        {
            GenerateSql(ref report, includeParams, ref sql, out param, out error);
        }

        /// <summary>
        /// Calls the virtual GenerateTotalsSql, with the same dispatch as RequestRealSql.
        /// </summary>
        public override void RequestRealTotalsSql(ref AdHoc.Report report, bool includeParams, ref string sql, out System.Collections.IList param, out Exception error)
        {
            GenerateTotalsSql(ref report, includeParams, ref sql, out param, out error);
        }

        public override void GenerateSql(ref AdHoc.Report report, bool includeParams, ref string sql, out System.Collections.IList param, out Exception error)
        {
            extractor.SetVisibleTables(FilterVdsByConnectionAlias(Teltera.AdHoc.AdHocSettings.VisibleDataSources));
            extractor.GenerateSql(ref report, includeParams, ref sql, out param, out error);
        }

        public override void GenerateTotalsSql(ref AdHoc.Report report, bool includeParams, ref string sql, out System.Collections.IList param, out Exception error)
        {
            extractor.SetVisibleTables(FilterVdsByConnectionAlias(Teltera.AdHoc.AdHocSettings.VisibleDataSources));
            extractor.GenerateTotalsSql(ref report, includeParams, ref sql, out param, out error);
        }

        public override System.Data.IDbCommand GenerateCommand(ref AdHoc.Report report, bool grandTotalCommand, out Exception error)
        {
            extractor.SetVisibleTables(FilterVdsByConnectionAlias(Teltera.AdHoc.AdHocSettings.VisibleDataSources));
            return extractor.GenerateCommand(ref report, grandTotalCommand, out error);
        }

        public override System.Data.IDbCommand GenerateTotalsCommand(ref AdHoc.Report report, int firstIgnored, out Exception error)
        {
            extractor.SetVisibleTables(FilterVdsByConnectionAlias(Teltera.AdHoc.AdHocSettings.VisibleDataSources));
            return extractor.GenerateTotalsCommand(ref report, firstIgnored, out error);
        }

        #endregion

        #region Construction

        /// <summary>
        /// Wraps a caller-supplied extractor as a Custom connection. The extractor is used as
        /// given, with no check against a database type.
        /// </summary>
        public DirectFusionConnection(string alias, string getSchemaUrl, DataExtractor dataExtractor)
            : base(alias, getSchemaUrl, FusionConnectionType.Custom)
        {
            this.extractor = dataExtractor;
        }

        /// <summary>
        /// Builds the driver and matching extractor for the given database type, passing each
        /// driver the alias, "/" and the schema URL. The URL is concealed before logging. Any other
        /// type throws, so a Custom connection must use the other constructor.
        /// </summary>
        public DirectFusionConnection(string alias, FusionConnectionType type, string getSchemaUrl)
            : base(alias, getSchemaUrl, type)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "DirectFusionConnection", "DirectFusionConnection_con", LogCommand.AddVariableBaseDesc, "type", type, true, LogCommand.AddStringValues, new string[] { "alias", alias, "getSchemaUrl", Teltera.AdHoc.Utility.ConcealString(getSchemaUrl) });
            switch (type)
            {
                case FusionConnectionType.MsSql:
                    this.extractor = new SqlDataExtractor(new SqlFusionDriver(alias, "/", getSchemaUrl));
                    break;
                case FusionConnectionType.Oracle:
                    this.extractor = new OracleDataExtractor(new OracleFusionDriver(alias, "/", getSchemaUrl));
                    break;
                case FusionConnectionType.MySql:
                    this.extractor = new MySqlDataExtractor(new MySqlFusionDriver(alias, "/", getSchemaUrl));
                    break;
                case FusionConnectionType.PostgreSql:
                    this.extractor = new PostgreSqlDataExtractor(new PostgreSqlFusionDriver(alias, "/", getSchemaUrl));
                    break;
                default:
                    throw new Exception("Only MSSQL, MySql, Oracle or PostgreSQL connections can be Direct.");
            }
        }
        #endregion
    }
}
