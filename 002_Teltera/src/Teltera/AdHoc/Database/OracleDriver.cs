/*
 * Oracle-specific Driver. Connections, commands, adapters and parameters come from
 * OracleClassesFactory. Catalog metadata (tables, views, procedures, columns, arguments, foreign
 * keys) is read from the ALL_* dictionary views, limited to the session's current schema. The
 * remaining overrides return Oracle SQL fragments for quoting, paging, string and date arithmetic.
 * The constructor fills the native-to-internal type map, and the column and parameter readers pass
 * each DATA_TYPE to GetSqlTypeByDbType.
 */
using System;
using System.Collections;
using System.Data;

namespace Teltera.AdHoc.Database
{
	/// <summary>
	/// Driver for Oracle through the client classes OracleClassesFactory picks.
	/// </summary>
	public class OracleDriver : Driver
	{
		/// <summary>
		/// Passes a null connection string to the main constructor.
		/// </summary>
		public OracleDriver() : this(null)
		{
		}

		public OracleDriver(string connectionString) : base(connectionString)
		{
			// Oracle gets an empty default schema name. Schema filtering is done in SQL by
			// GetSchemaFilterSql instead.
			defaultScemaName = "";
			NativeTypesOverrides.Clear();
			// Replaces any inherited overrides, so a VarChar is declared as VarChar2(4000).
			NativeTypesOverrides.Add(new System.Collections.Generic.KeyValuePair<string, string>("VarChar", "VarChar2(4000)"));
			// Keys are upper-case Oracle type names. DATE and TIMESTAMP both map to DateTime.
			// CHAR, VARCHAR2, CLOB and LONG map to the Ansi types, and the N-prefixed types map to
			// the Unicode ones.
			NativeToInternalTypesMap = new Hashtable();
			NativeToInternalTypesMap.Add("NUMBER", SqlType.Decimal);
			NativeToInternalTypesMap.Add("INTEGER", SqlType.Int32);
			NativeToInternalTypesMap.Add("FLOAT", SqlType.Double);
			NativeToInternalTypesMap.Add("BINARY_FLOAT", SqlType.Float);
			NativeToInternalTypesMap.Add("BINARY_DOUBLE", SqlType.Double);
			NativeToInternalTypesMap.Add("DATE", SqlType.DateTime);
			NativeToInternalTypesMap.Add("TIMESTAMP", SqlType.DateTime);
			NativeToInternalTypesMap.Add("CHAR", SqlType.AnsiChar);
			NativeToInternalTypesMap.Add("NCHAR", SqlType.Char);
			NativeToInternalTypesMap.Add("VARCHAR2", SqlType.AnsiVarChar);
			NativeToInternalTypesMap.Add("NVARCHAR2", SqlType.VarChar);
			NativeToInternalTypesMap.Add("CLOB", SqlType.AnsiText);
			NativeToInternalTypesMap.Add("NCLOB", SqlType.Text);
			NativeToInternalTypesMap.Add("LONG", SqlType.AnsiText);
			NativeToInternalTypesMap.Add("RAW", SqlType.VarBinary);
			NativeToInternalTypesMap.Add("BLOB", SqlType.Image);
		}

		/// <summary>
		/// Fill with provider types and convert them afterwards (older Microsoft client).
		/// </summary>
		public bool ManuallyConvertTypes { get; set; }

		internal override DBMS TargetDBMS
		{
			get { return DBMS.Oracle; }
		}

		public override IDbConnection CreateConnection()
		{
			return OracleClassesFactory.InstantiateOracleConnection(ConnectionString);
		}

		public override IDbCommand CreateCommand(string sql)
		{
			var command = OracleClassesFactory.InstantiateOracleCommand(sql);
			// Every command created here gets the driver's CmdTimeout.
			command.CommandTimeout = CmdTimeout;
			return command;
		}

		public override IDbDataAdapter CreateDataAdapter(IDbCommand command)
		{
			// Forwards the ManuallyConvertTypes flag so the factory can build the adapter for the
			// older client.
			return OracleClassesFactory.InstantiateOracleDataAdapter(command, ManuallyConvertTypes);
		}

		public override IDataParameter CreateParameter(string name, object value)
		{
			// A null value is replaced with DBNull.Value, so the parameter is bound as SQL NULL.
			return OracleClassesFactory.InstantiateOracleParameter(ClearParamName(name), value ?? DBNull.Value);
		}

		public override IDataParameter CreateParameter(string name, object value, DbType originalType)
		{
			// The original DbType is handed on so the factory can fix the Oracle parameter type to
			// match it.
			return OracleClassesFactory.InstantiateOracleParameterAndFixType(ClearParamName(name), value ?? DBNull.Value, originalType);
		}

		public override string ParameterName(string name)
		{
			// Oracle bind variables use a colon prefix, so "tableName" becomes ":tableName" in the
			// SQL text.
			return ":" + ClearParamName(name);
		}

		protected override string GetSchemaFilterSql(string schemaColumn)
		{
			// SYS_CONTEXT('USERENV', 'CURRENT_SCHEMA') limits the rows to the schema the session
			// is working in.
			return "WHERE " + schemaColumn + " = SYS_CONTEXT('USERENV', 'CURRENT_SCHEMA')";
		}

		public override Table[] GetAllTables()
		{
			var result = new System.Collections.Generic.List<Table>();
			// Tables and views are read in one UNION ALL. The literal third column tags each row:
			// row[1] is the name, row[0] the owner, and "VIEW" selects TableType.View.
			foreach (DataRow row in GetDataTable("SELECT OWNER, TABLE_NAME, 'TABLE' AS TABLE_TYPE FROM ALL_TABLES " + GetSchemaFilterSql("OWNER")
				+ " UNION ALL SELECT OWNER, VIEW_NAME, 'VIEW' FROM ALL_VIEWS " + GetSchemaFilterSql("OWNER")).Rows)
			{
				result.Add(new Table(row[1].ToString(), row[0].ToString(), row[2].ToString() == "VIEW" ? TableType.View : TableType.Table));
			}
			return result.ToArray();
		}

		public override StoredProcedure[] GetAllStoredProcedures()
		{
			var result = new System.Collections.Generic.List<StoredProcedure>();
			// The package is always empty. CREATED is used only when it arrives as a DateTime,
			// otherwise DateTime.MinValue.
			foreach (DataRow row in GetDataTable("SELECT OWNER, OBJECT_NAME, CREATED FROM ALL_OBJECTS " + GetSchemaFilterSql("OWNER") + " AND OBJECT_TYPE = 'PROCEDURE'").Rows)
				result.Add(new StoredProcedure(row[1].ToString(), row[0].ToString(), "", row[2] is DateTime ? (DateTime)row[2] : DateTime.MinValue));
			return result.ToArray();
		}

		public override Column[] GetColumns(Table table)
		{
			// Columns already present on the table are returned by the base implementation without
			// querying the dictionary.
			if (table.RealColumns.Count > 0)
				return base.GetColumns(table);
			// Owner and table name are bound as parameters. ORDER BY COLUMN_ID keeps the columns
			// in their defined order.
			var command = CreateCommand("SELECT COLUMN_NAME, DATA_TYPE FROM ALL_TAB_COLUMNS WHERE OWNER = " + ParameterName("schemaName") + " AND TABLE_NAME = " + ParameterName("tableName") + " ORDER BY COLUMN_ID");
			command.Parameters.Add(CreateParameter("schemaName", table.Schema ?? ""));
			command.Parameters.Add(CreateParameter("tableName", table.Name));
			var result = new System.Collections.Generic.List<Column>();
			foreach (DataRow row in GetDataTable(command, false).Rows)
				result.Add(new Column(row[0].ToString(), GetSqlTypeByDbType(row[1].ToString()), row[1].ToString()));
			return result.ToArray();
		}

		public override Param[] GetParams(StoredProcedure storedProcedure)
		{
			// Rows with a null ARGUMENT_NAME are skipped. ORDER BY POSITION keeps the arguments in
			// declaration order.
			var command = CreateCommand("SELECT ARGUMENT_NAME, IN_OUT, DATA_TYPE FROM ALL_ARGUMENTS WHERE OWNER = " + ParameterName("schemaName") + " AND OBJECT_NAME = " + ParameterName("spName") + " AND ARGUMENT_NAME IS NOT NULL ORDER BY POSITION");
			command.Parameters.Add(CreateParameter("schemaName", storedProcedure.Schema ?? ""));
			command.Parameters.Add(CreateParameter("spName", storedProcedure.Name));
			var result = new System.Collections.Generic.List<Param>();
			foreach (DataRow row in GetDataTable(command, false).Rows)
				result.Add(new Param("@" + row[0], row[1].ToString() != "IN", GetSqlTypeByDbType(row[2].ToString()), row[2].ToString()));
			return result.ToArray();
		}

		protected override string GetForeignKeysSql()
		{
			// Joins each referential ('R') constraint's columns to the columns of the constraint
			// it references. POSITION pairs them, so a two-column key yields two rows that line up
			// column by column.
			return "SELECT fc.OWNER AS FK_SCHEMA, fc.TABLE_NAME AS FK_TABLE, fc.COLUMN_NAME AS FK_COLUMN, pc.OWNER AS PK_SCHEMA, pc.TABLE_NAME AS PK_TABLE, pc.COLUMN_NAME AS PK_COLUMN"
				+ " FROM ALL_CONSTRAINTS c JOIN ALL_CONS_COLUMNS fc ON fc.OWNER = c.OWNER AND fc.CONSTRAINT_NAME = c.CONSTRAINT_NAME"
				+ " JOIN ALL_CONS_COLUMNS pc ON pc.OWNER = c.R_OWNER AND pc.CONSTRAINT_NAME = c.R_CONSTRAINT_NAME AND pc.POSITION = fc.POSITION"
				+ " WHERE c.CONSTRAINT_TYPE = 'R' AND c.OWNER = SYS_CONTEXT('USERENV', 'CURRENT_SCHEMA')";
		}

		public override bool ContainsTableName(string name)
		{
			string schemaName, tableName;
			// Splits the name on double-quote quoting. The table name is then matched against
			// ALL_TABLES case-insensitively through UPPER on both sides.
			GetClearSchemaObjectName(name, '"', out schemaName, out tableName);
			var command = CreateCommand("SELECT COUNT(*) FROM ALL_TABLES WHERE UPPER(TABLE_NAME) = UPPER(" + ParameterName("tableName") + ")");
			command.Parameters.Add(CreateParameter("tableName", tableName));
			return Convert.ToInt32(ExecuteScalar(command)) > 0;
		}

		protected override string GetIdentityColumnSuffix()
		{
			return "";
		}

		public override string GetInstance()
		{
			// The connection exists only to read the instance property and is disposed right
			// after.
			using (var connection = CreateConnection())
				return OracleClassesFactory.GetInstanceProperty(connection);
		}

		public override string StringToSqlName(string str)
		{
			// Embedded double quotes are doubled: a"b becomes "a""b", and null becomes "".
			return "\"" + (str ?? "").Replace("\"", "\"\"") + "\"";
		}

		public override string GetStringConst(string stringConst)
		{
			// Single quotes are doubled, so O'Brien becomes 'O''Brien'.
			return "'" + (stringConst ?? "").Replace("'", "''") + "'";
		}

		public override string GetTopNSql(string sql, int n)
		{
			// Wraps the query as a subquery filtered on ROWNUM, e.g. n = 10 keeps the first 10
			// rows it returns.
			return string.Format("SELECT * FROM ({0}) WHERE ROWNUM <= {1}", sql, n);
		}

		public override string GetNoLockSql()
		{
			return "";
		}

		public override string GetConcatStringsExpression(string expression1, string expression2)
		{
			return expression1 + " || " + expression2;
		}

		public override string GetToStringExpression(string expression)
		{
			// A null expression becomes the SQL literal NULL instead of TO_CHAR().
			if (expression == null)
				return "NULL";
			return string.Format("TO_CHAR({0})", expression);
		}

		public override string GetIsNullSqlForStringColumn(string columnSql)
		{
			// A plain IS NULL test, since Oracle stores empty strings as NULL.
			return string.Format("{0} IS NULL", columnSql);
		}

		public override string DefaultSqlTypeForArithmeticOperation
		{
			get { return "NUMBER"; }
		}

		internal override string GetDateDiffSQL(string date1, string date2, string measure, StandardAggregateFunctionKey functionKey)
		{
			// Subtracting Oracle dates yields days. Multiplying by MeasuresPerDay and truncating
			// gives whole units: dates 36 hours apart with "hour" give 1.5 × 24 = 36.
			return string.Format("TRUNC(({1} - {0}) * {2})", date1, date2, MeasuresPerDay(measure));
		}

		internal static int MeasuresPerDay(string measure)
		{
			// The measure is matched case-insensitively. Anything unlisted, such as "day", gives
			// 1. PostgreSQLDriver uses this too.
			switch (measure.ToLowerInvariant())
			{
				case "hour": return 24;
				case "minute": return 1440;
				case "second": return 86400;
			}
			return 1;
		}

		public override string GetTimeSum(string expression)
		{
			return string.Format("SUM({0})", expression);
		}

		public override string DateTimeNow()
		{
			return "SYSDATE";
		}

		public override string GetDateExpression(DateTime date)
		{
			return "TO_DATE('" + date.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "', 'YYYY-MM-DD HH24:MI:SS')";
		}

		public override string GetDateAdd(string expression, double amount, string part)
		{
			// Minutes, hours and seconds are added as fractions of a day: 30 "minute" gives "(x +
			// 30/1440)". Months and years go through ADD_MONTHS, with 2 years becoming 24 months.
			// Any other part adds the amount as days. InvariantCulture keeps "." as the decimal
			// separator.
			string days;
			switch (part.ToLowerInvariant())
			{
				case "minute": days = "/1440"; break;
				case "hour": days = "/24"; break;
				case "second": days = "/86400"; break;
				case "month": return string.Format(System.Globalization.CultureInfo.InvariantCulture, "ADD_MONTHS({0}, {1})", expression, amount);
				case "year": return string.Format(System.Globalization.CultureInfo.InvariantCulture, "ADD_MONTHS({0}, {1})", expression, amount * 12);
				default: days = ""; break;
			}
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0} + {1}{2})", expression, amount, days);
		}

		public override string GetDatePartExpression(string part, string expression)
		{
			string result;
			switch (part.ToLowerInvariant())
			{
				// "date" truncates to midnight and "week" uses the ISO week number. Any other part
				// becomes EXTRACT, e.g. "year" gives EXTRACT(YEAR FROM x).
				case "date": result = "TRUNC({0})"; break;
				case "quarter": result = "TO_NUMBER(TO_CHAR({0}, 'Q'))"; break;
				case "week": result = "TO_NUMBER(TO_CHAR({0}, 'IW'))"; break;
				case "weekday": case "dw": result = "TO_NUMBER(TO_CHAR({0}, 'D'))"; break;
				default: result = "EXTRACT(" + part.ToUpperInvariant() + " FROM {0})"; break;
			}
			// With a null expression the template is returned with its {0} placeholder unfilled.
			return expression == null ? result : string.Format(result, expression);
		}

		public override string GetDateNameExpression(string part, string expression)
		{
			// The 'Month' and 'Day' formats are blank-padded, hence TRIM. Every part other than
			// "month" yields the day name.
			string result = part.ToLowerInvariant() == "month" ? "TRIM(TO_CHAR({0}, 'Month'))" : "TRIM(TO_CHAR({0}, 'Day'))";
			return expression == null ? result : string.Format(result, expression);
		}

		public override string GetCreateDateExpression(string yearExp, string monthExp, string dayExp)
		{
			// The year, month and day are joined with dashes into one string parsed as YYYY-MM-DD.
			return string.Format("TO_DATE({0} || '-' || {1} || '-' || {2}, 'YYYY-MM-DD')", yearExp, monthExp, dayExp);
		}

		public override string CloseSqlStatement(string commandText)
		{
			// Trailing whitespace goes first so the semicolons become trailing: "SELECT 1;;\n"
			// becomes "SELECT 1".
			return (commandText ?? "").TrimEnd().TrimEnd(';');
		}
	}
}
