/*
 * PostgreSQL Driver built on Npgsql. It supplies connections, adapters and parameters, fills the
 * native-to-internal type map, and returns PostgreSQL SQL fragments for quoting, paging, LIKE and
 * date arithmetic. Date differences reuse OracleDriver.MeasuresPerDay. Archive-table, temp-table
 * and drop-table SQL are also adjusted here.
 */
using System;
using System.Collections;
using System.Data;
using Npgsql;

namespace Teltera.AdHoc.Database
{
	/// <summary>
	/// Driver for PostgreSQL through Npgsql.
	/// </summary>
	public class PostgreSQLDriver : Driver
	{
		/// <summary>
		/// Passes a null connection string to the main constructor.
		/// </summary>
		public PostgreSQLDriver() : this(null)
		{
		}

		public PostgreSQLDriver(string connectionString) : base(connectionString)
		{
			// Unqualified objects default to the "public" schema.
			defaultScemaName = "public";
			NativeTypesOverrides.Clear();
			// Replaces any inherited overrides, so VarChar columns are declared as text.
			NativeTypesOverrides.Add(new System.Collections.Generic.KeyValuePair<string, string>("VarChar", "text"));
			// Keys are the spelled-out type names such as "CHARACTER VARYING". Timestamps with and
			// without time zone both map to DateTime.
			NativeToInternalTypesMap = new Hashtable();
			NativeToInternalTypesMap.Add("BOOLEAN", SqlType.Boolean);
			NativeToInternalTypesMap.Add("SMALLINT", SqlType.Int16);
			NativeToInternalTypesMap.Add("INTEGER", SqlType.Int32);
			NativeToInternalTypesMap.Add("BIGINT", SqlType.Int64);
			NativeToInternalTypesMap.Add("REAL", SqlType.Float);
			NativeToInternalTypesMap.Add("DOUBLE PRECISION", SqlType.Double);
			NativeToInternalTypesMap.Add("NUMERIC", SqlType.Decimal);
			NativeToInternalTypesMap.Add("MONEY", SqlType.Money);
			NativeToInternalTypesMap.Add("DATE", SqlType.Date);
			NativeToInternalTypesMap.Add("TIMESTAMP WITHOUT TIME ZONE", SqlType.DateTime);
			NativeToInternalTypesMap.Add("TIMESTAMP WITH TIME ZONE", SqlType.DateTime);
			NativeToInternalTypesMap.Add("TIME WITHOUT TIME ZONE", SqlType.Time);
			NativeToInternalTypesMap.Add("CHARACTER", SqlType.Char);
			NativeToInternalTypesMap.Add("CHARACTER VARYING", SqlType.VarChar);
			NativeToInternalTypesMap.Add("TEXT", SqlType.Text);
			NativeToInternalTypesMap.Add("BYTEA", SqlType.VarBinary);
			NativeToInternalTypesMap.Add("UUID", SqlType.GUID);
		}

		internal override DBMS TargetDBMS
		{
			get { return DBMS.PostgreSQL; }
		}

		public override IDbConnection CreateConnection()
		{
			return new NpgsqlConnection(ConnectionString);
		}

		public override IDbDataAdapter CreateDataAdapter(IDbCommand command)
		{
			// The command must be an NpgsqlCommand. Any other command type fails the cast with
			// InvalidCastException.
			return new NpgsqlDataAdapter((NpgsqlCommand)command);
		}

		public override IDataParameter CreateParameter(string name, object value)
		{
			// A null value is bound as DBNull.Value, i.e. SQL NULL.
			return new NpgsqlParameter(ClearParamName(name), value ?? DBNull.Value);
		}

		protected override string GetSchemaFilterSql(string schemaColumn)
		{
			// Excludes the system schemas instead of restricting the query to one schema.
			return "WHERE " + schemaColumn + " NOT IN ('information_schema', 'pg_catalog')";
		}

		protected override string GetIdentityColumnSuffix()
		{
			return "";
		}

		public override string GetCreateArchiveTableCommand(string tableName)
		{
			// Turns the archive table's ID column into an auto-numbered SERIAL primary key. This
			// only takes effect if the base text contains that exact column definition.
			return base.GetCreateArchiveTableCommand(tableName).Replace("TelteraAdHocReportsID INTEGER", "TelteraAdHocReportsID SERIAL PRIMARY KEY");
		}

		public override string StringToSqlName(string str)
		{
			return "\"" + (str ?? "").Replace("\"", "\"\"") + "\"";
		}

		public override string GetSqlName(Table table)
		{
			// Quotes each part separately: schema "public" and name "Orders" give
			// "public"."Orders". An empty schema gives just "Orders".
			return string.IsNullOrEmpty(table.Schema) ? StringToSqlName(table.Name) : StringToSqlName(table.Schema) + "." + StringToSqlName(table.Name);
		}

		public override string GetStringConst(string stringConst)
		{
			return "'" + (stringConst ?? "").Replace("'", "''") + "'";
		}

		public override string GetTopNSql(string sql, int n)
		{
			// Paging is a LIMIT clause appended on a new line.
			return sql + Environment.NewLine + "LIMIT " + n;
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
			if (expression == null)
				return "NULL";
			return string.Format("CAST({0} AS TEXT)", expression);
		}

		public override string GetLikeExpression(string columnSql, string pattern)
		{
			// ILIKE makes the pattern match case-insensitive.
			return columnSql + " ILIKE " + pattern;
		}

		public override string DefaultSqlTypeForArithmeticOperation
		{
			get { return "NUMERIC"; }
		}

		public override string GetNumericColumnRoundSQL(string expression)
		{
			// Rounds to 6 decimals through NUMERIC, then casts back to DOUBLE PRECISION.
			return string.Format("CAST(ROUND(CAST({0} AS NUMERIC), 6) AS DOUBLE PRECISION)", expression);
		}

		internal override string GetDateDiffSQL(string date1, string date2, string measure, StandardAggregateFunctionKey functionKey)
		{
			// EPOCH gives seconds. With "minute", a 90-minute gap gives 5400 × 1440 / 86400 = 90,
			// then FLOOR drops any fraction.
			return string.Format("FLOOR(EXTRACT(EPOCH FROM ({1} - {0})) * {2} / 86400)", date1, date2, OracleDriver.MeasuresPerDay(measure));
		}

		public override string GetTimeSum(string expression)
		{
			return string.Format("SUM({0})", expression);
		}

		public override string DateTimeNow()
		{
			return "NOW()";
		}

		public override string GetDateExpression(DateTime date)
		{
			return "TIMESTAMP '" + date.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "'";
		}

		public override string GetDateAdd(string expression, double amount, string part)
		{
			// The part is lower-cased into an interval literal: 2 and "Hour" give "(x + INTERVAL
			// '2 hour')".
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0} + INTERVAL '{1} {2}')", expression, amount, part.ToLowerInvariant());
		}

		public override string GetDatePartExpression(string part, string expression)
		{
			string result;
			switch (part.ToLowerInvariant())
			{
				// "date" truncates to the day. DOW counts from Sunday as 0, and DOY is the day of
				// the year. Other parts become EXTRACT(PART FROM x).
				case "date": result = "DATE_TRUNC('day', {0})"; break;
				case "weekday": case "dw": result = "EXTRACT(DOW FROM {0})"; break;
				case "dayofyear": case "dy": result = "EXTRACT(DOY FROM {0})"; break;
				default: result = "EXTRACT(" + part.ToUpperInvariant() + " FROM {0})"; break;
			}
			// With a null expression the template is returned with its {0} placeholder unfilled.
			return expression == null ? result : string.Format(result, expression);
		}

		public override string GetDateNameExpression(string part, string expression)
		{
			// TO_CHAR pads month and day names with blanks, hence TRIM. Any part other than
			// "month" yields the day name.
			string result = part.ToLowerInvariant() == "month" ? "TRIM(TO_CHAR({0}, 'Month'))" : "TRIM(TO_CHAR({0}, 'Day'))";
			return expression == null ? result : string.Format(result, expression);
		}

		public override string GetCreateDateExpression(string yearExp, string monthExp, string dayExp)
		{
			// The pieces are cast to INT because MAKE_DATE takes integer arguments.
			return string.Format("MAKE_DATE(CAST({0} AS INT), CAST({1} AS INT), CAST({2} AS INT))", yearExp, monthExp, dayExp);
		}

		public override string GetDropTableSql(string tableName)
		{
			// IF EXISTS keeps the drop from failing when the table is absent.
			return "DROP TABLE IF EXISTS " + tableName;
		}

		protected override string GetCreateTempTableCommand(string tableName, string fieldsList, bool isLocalTemp)
		{
			// Always emits a session-local TEMPORARY table.
			return string.Format("CREATE TEMPORARY TABLE {0} ({1})", tableName, fieldsList);
		}

		internal override string GetLocalTempTableName(string tableName, string uid)
		{
			// Removes leading '#' characters from the base temp-table name.
			return base.GetLocalTempTableName(tableName, uid).TrimStart('#');
		}
	}
}
