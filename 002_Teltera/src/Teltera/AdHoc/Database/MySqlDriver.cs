/*
 * Adapts the Driver base class to MySQL and MariaDB through MySqlConnector. The constructor sets
 * the type mapping and the type overrides. Connections, adapters and parameters are MySqlConnector
 * objects. The remaining overrides each build one piece of SQL text in MySQL syntax: names quoted
 * with backticks, string literals with escaped backslashes, LIMIT, TIMESTAMPDIFF and DATE_ADD,
 * temporary tables, and CALL. Metadata queries read INFORMATION_SCHEMA and limit it to DATABASE(),
 * so only the database named in the connection is seen. GetObjectIdAndTypeSql returns
 * SPECIFIC_NAME, which is the objectId that GetObjectMetaSql expects next.
 */
using System;
using System.Collections;
using System.Data;
using MySqlConnector;

namespace Teltera.AdHoc.Database
{
	/// <summary>
	/// Driver for MySQL and MariaDB through MySqlConnector. A database is what the other drivers
	/// call a schema.
	/// </summary>
	public class MySqlDriver : Driver
	{
		public MySqlDriver() : this(null)
		{
		}

		public MySqlDriver(string connectionString) : base(connectionString)
		{
			// Blanking the default schema name fits GetSqlName, which leaves out the schema prefix
			// when a table's Schema is empty.
			defaultScemaName = "";
			// Removes any overrides the base class added, so NVarChar becoming VarChar(4000) is
			// the only one in effect.
			NativeTypesOverrides.Clear();
			NativeTypesOverrides.Add(new System.Collections.Generic.KeyValuePair<string, string>("NVarChar", "VarChar(4000)"));
			NativeToInternalTypesMap = new Hashtable();
			NativeToInternalTypesMap.Add("BIT", SqlType.Boolean);
			NativeToInternalTypesMap.Add("BOOL", SqlType.Boolean);
			NativeToInternalTypesMap.Add("BOOLEAN", SqlType.Boolean);
			// MySQL's TINYINT is signed, so it maps to SByte and not to Byte as in the SQL Server
			// driver.
			NativeToInternalTypesMap.Add("TINYINT", SqlType.SByte);
			NativeToInternalTypesMap.Add("SMALLINT", SqlType.Int16);
			NativeToInternalTypesMap.Add("MEDIUMINT", SqlType.Int32);
			NativeToInternalTypesMap.Add("INT", SqlType.Int32);
			NativeToInternalTypesMap.Add("INTEGER", SqlType.Int32);
			NativeToInternalTypesMap.Add("BIGINT", SqlType.Int64);
			NativeToInternalTypesMap.Add("FLOAT", SqlType.Float);
			NativeToInternalTypesMap.Add("DOUBLE", SqlType.Double);
			NativeToInternalTypesMap.Add("REAL", SqlType.Double);
			NativeToInternalTypesMap.Add("DECIMAL", SqlType.Decimal);
			NativeToInternalTypesMap.Add("NUMERIC", SqlType.Decimal);
			NativeToInternalTypesMap.Add("DATE", SqlType.Date);
			NativeToInternalTypesMap.Add("DATETIME", SqlType.DateTime);
			NativeToInternalTypesMap.Add("TIMESTAMP", SqlType.DateTime);
			NativeToInternalTypesMap.Add("TIME", SqlType.Time);
			NativeToInternalTypesMap.Add("YEAR", SqlType.Int32);
			NativeToInternalTypesMap.Add("CHAR", SqlType.Char);
			NativeToInternalTypesMap.Add("VARCHAR", SqlType.VarChar);
			NativeToInternalTypesMap.Add("TINYTEXT", SqlType.Text);
			NativeToInternalTypesMap.Add("TEXT", SqlType.Text);
			NativeToInternalTypesMap.Add("MEDIUMTEXT", SqlType.Text);
			NativeToInternalTypesMap.Add("LONGTEXT", SqlType.Text);
			NativeToInternalTypesMap.Add("ENUM", SqlType.VarChar);
			NativeToInternalTypesMap.Add("SET", SqlType.VarChar);
			NativeToInternalTypesMap.Add("JSON", SqlType.Text);
			NativeToInternalTypesMap.Add("BINARY", SqlType.Binary);
			NativeToInternalTypesMap.Add("VARBINARY", SqlType.VarBinary);
			NativeToInternalTypesMap.Add("TINYBLOB", SqlType.Image);
			NativeToInternalTypesMap.Add("BLOB", SqlType.Image);
			NativeToInternalTypesMap.Add("MEDIUMBLOB", SqlType.Image);
			NativeToInternalTypesMap.Add("LONGBLOB", SqlType.Image);
		}

		internal override DBMS TargetDBMS
		{
			get { return DBMS.MySql; }
		}

		public override IDbConnection CreateConnection()
		{
			return new MySqlConnection(ConnectionString);
		}

		public override IDbDataAdapter CreateDataAdapter(IDbCommand command)
		{
			return new MySqlDataAdapter((MySqlCommand)command);
		}

		public override IDataParameter CreateParameter(string name, object value)
		{
			return new MySqlParameter(ParameterName(name), value ?? DBNull.Value);
		}

		/// <summary>
		/// VERSION() gives the server's own version; MariaDB's handshake puts "5.5.5-" in front.
		/// </summary>
		public override Version DetectVersion()
		{
			try
			{
				// Takes the first run of two to four dot-separated numbers, which fits
				// System.Version's limit of four parts. For "10.6.12-MariaDB-log" the match is
				// "10.6.12". No match gives null, and any failure is logged and also gives null.
				var match = System.Text.RegularExpressions.Regex.Match(Convert.ToString(GetScalar("SELECT VERSION()")), @"\d+(\.\d+){1,3}");
				return match.Success ? new Version(match.Value) : null;
			}
			catch (Exception e)
			{
				Log.WriteError("DetectVersion", e);
				return null;
			}
		}

		public override string GetInstance()
		{
			return new MySqlConnectionStringBuilder(ConnectionString ?? "").Server;
		}

		public override string GetDatabase()
		{
			return new MySqlConnectionStringBuilder(ConnectionString ?? "").Database;
		}

		/// <summary>
		/// Only the connection's own database is shown.
		/// </summary>
		protected override string GetSchemaFilterSql(string schemaColumn)
		{
			return "WHERE " + schemaColumn + " = DATABASE()";
		}

		protected override string GetForeignKeysSql()
		{
			return "SELECT TABLE_SCHEMA AS FK_SCHEMA, TABLE_NAME AS FK_TABLE, COLUMN_NAME AS FK_COLUMN, REFERENCED_TABLE_SCHEMA AS PK_SCHEMA, REFERENCED_TABLE_NAME AS PK_TABLE, REFERENCED_COLUMN_NAME AS PK_COLUMN"
				+ " FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE WHERE TABLE_SCHEMA = DATABASE() AND REFERENCED_TABLE_NAME IS NOT NULL";
		}

		public override bool ContainsTableName(string name)
		{
			string schemaName, tableName;
			// Backticks become double quotes so the name can be split with '"' as the quote
			// character. The schema part is not used, because the query looks only in DATABASE().
			// A null name throws here.
			GetClearSchemaObjectName(name.Replace('`', '"'), '"', out schemaName, out tableName);
			var command = CreateCommand("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = " + ParameterName("tableName"));
			command.Parameters.Add(CreateParameter("tableName", tableName));
			return Convert.ToInt32(ExecuteScalar(command)) > 0;
		}

		protected override string GetIdentityColumnSuffix()
		{
			// Adds AUTO_INCREMENT and makes the same column the primary key, because MySQL
			// requires an auto-increment column to be a key.
			return " AUTO_INCREMENT PRIMARY KEY";
		}

		public override string StringToSqlName(string str)
		{
			// Doubles each backtick inside the name. a`b becomes `a``b`, and null becomes an empty
			// quoted name.
			return "`" + (str ?? "").Replace("`", "``") + "`";
		}

		public override string GetSqlName(Table table)
		{
			return string.IsNullOrEmpty(table.Schema) ? StringToSqlName(table.Name) : StringToSqlName(table.Schema) + "." + StringToSqlName(table.Name);
		}

		public override string GetStringConst(string stringConst)
		{
			// MySQL treats backslash as an escape inside string literals by default, so
			// backslashes are doubled along with single quotes. O'Neil\x becomes 'O''Neil\\x'.
			return "'" + (stringConst ?? "").Replace("\\", "\\\\").Replace("'", "''") + "'";
		}

		public override string GetTopNSql(string sql, int n)
		{
			// Appends LIMIT on a new line, so the query must not already end with a LIMIT. With n
			// = 10 the text ends in "LIMIT 10".
			return sql + Environment.NewLine + "LIMIT " + n;
		}

		public override string GetNoLockSql()
		{
			return "";
		}

		public override string GetConcatStringsExpression(string expression1, string expression2)
		{
			return "CONCAT(" + expression1 + ", " + expression2 + ")";
		}

		public override string GetToStringExpression(string expression)
		{
			// A null expression becomes the literal NULL and is not cast.
			if (expression == null)
				return "NULL";
			return string.Format("CAST({0} AS CHAR)", expression);
		}

		public override string DefaultSqlTypeForArithmeticOperation
		{
			// Allows 38 digits in total with 10 after the point, leaving 28 for the whole part.
			get { return "DECIMAL(38, 10)"; }
		}

		internal override string GetDateDiffSQL(string date1, string date2, string measure, StandardAggregateFunctionKey functionKey)
		{
			// TIMESTAMPDIFF returns date2 minus date1 in the given unit. The measure "day" gives
			// TIMESTAMPDIFF(DAY, date1, date2).
			return string.Format("TIMESTAMPDIFF({0}, {1}, {2})", measure.ToUpperInvariant(), date1, date2);
		}

		/// <summary>
		/// ROUND gives a DECIMAL with as many decimals as it keeps; the sum with a double zero
		/// gives the value back without trailing zeros.
		/// </summary>
		public override string GetNumericColumnRoundSQL(string expression)
		{
			return string.Format("(ROUND({0}, 6) + 0E0)", expression);
		}

		public override string GetTimeSum(string expression)
		{
			// Works in seconds so that times can be added. 01:30:00 and 00:45:00 give 5400 + 2700
			// = 8100 seconds, which is shown as 02:15:00.
			return string.Format("SEC_TO_TIME(SUM(TIME_TO_SEC({0})))", expression);
		}

		public override string DateTimeNow()
		{
			return "NOW()";
		}

		public override string GetDateExpression(DateTime date)
		{
			// The invariant culture keeps '-' and ':' fixed whatever the thread culture is.
			// Fractional seconds are dropped.
			return "'" + date.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "'";
		}

		public override string GetDateAdd(string expression, double amount, string part)
		{
			// The invariant culture writes a fractional amount with '.', so 1.5 and "day" give
			// INTERVAL 1.5 DAY.
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "DATE_ADD({0}, INTERVAL {1} {2})", expression, amount, part.ToUpperInvariant());
		}

		public override string GetDatePartExpression(string part, string expression)
		{
			string result;
			switch (part.ToLowerInvariant())
			{
				case "date":
					result = "DATE({0})";
					break;
				case "week":
					result = "WEEK({0})";
					break;
				case "weekday":
				case "dw":
					result = "DAYOFWEEK({0})";
					break;
				case "dayofyear":
				case "dy":
					result = "DAYOFYEAR({0})";
					break;
				default:
					// Any other part name is used as the function name, so "month" gives
					// MONTH({0}).
					result = part.ToUpperInvariant() + "({0})";
					break;
			}
			// With a null expression the template is returned with its {0} still in place, for the
			// caller to fill in.
			return expression == null ? result : string.Format(result, expression);
		}

		public override string GetDateNameExpression(string part, string expression)
		{
			// Only "month" gives MONTHNAME. Every other part gives DAYNAME.
			string result = part.ToLowerInvariant() == "month" ? "MONTHNAME({0})" : "DAYNAME({0})";
			return expression == null ? result : string.Format(result, expression);
		}

		public override string GetCreateDateExpression(string yearExp, string monthExp, string dayExp)
		{
			// %c and %e read a month and a day with no leading zero, so parts like 3 and 7 join to
			// year-3-7 and still parse.
			return string.Format("STR_TO_DATE(CONCAT({0}, '-', {1}, '-', {2}), '%Y-%c-%e')", yearExp, monthExp, dayExp);
		}

		public override string GetDropTableSql(string tableName)
		{
			// TEMPORARY limits the drop to temporary tables, and IF EXISTS means a missing table
			// causes no error.
			return "DROP TEMPORARY TABLE IF EXISTS " + tableName;
		}

		protected override string GetCreateTempTableCommand(string tableName, string fieldsList, bool isLocalTemp)
		{
			return string.Format("CREATE TEMPORARY TABLE {0} ({1})", tableName, fieldsList);
		}

		internal override string GetLocalTempTableName(string tableName, string uid)
		{
			// Removes leading '#' characters from the base name, because in MySQL '#' starts a
			// comment.
			return base.GetLocalTempTableName(tableName, uid).TrimStart('#');
		}

		public override string GetExecuteSpShortSql(string spName, string parameters)
		{
			return string.Format("CALL {0}({1})", spName, parameters);
		}

		protected override string GetObjectSchemaSql(string name)
		{
			return "SELECT ROUTINE_SCHEMA FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_SCHEMA = DATABASE() AND ROUTINE_NAME = " + GetStringConst(name);
		}

		protected override string GetObjectIdAndTypeSql(string name, bool isNativeFunction)
		{
			return "SELECT SPECIFIC_NAME, ROUTINE_TYPE FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_SCHEMA = DATABASE() AND ROUTINE_NAME = " + GetStringConst(name);
		}

		protected override string GetObjectMetaSql(string objectId, bool isNativeFunction)
		{
			// Rows come back in ORDINAL_POSITION order. Output is 1 for OUT and INOUT parameters.
			return "SELECT ORDINAL_POSITION AS ID, PARAMETER_NAME AS Name, DATA_TYPE AS SqlType, PARAMETER_MODE <> 'IN' AS Output FROM INFORMATION_SCHEMA.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE() AND SPECIFIC_NAME = " + GetStringConst(objectId) + " ORDER BY ORDINAL_POSITION";
		}
	}
}
