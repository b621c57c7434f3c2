/*
 * Adapts the ODBC driver to a SyBase server. It turns names, string constants and dates into
 * SyBase SQL text, and it reads table, view and foreign-key metadata from the sysobjects,
 * sysusers, sysfkey, sysidxcol and syscolumn catalog tables. It also builds commands that read and
 * write rows of a reports table. Those commands use positional '?' placeholders, so each list of
 * SqlParam arguments must follow the order in which the placeholders appear. TypeGroups is one
 * static table built on first read and shared by every instance, while the constructor fills
 * NativeToInternalTypesMap for each instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc.Database
{
	public class SyBaseDriver : OdbcDriver
	{
		/// <summary>
		/// Maps each SqlTypeGroup to the single SqlType this driver uses for it, so Date and Time
		/// both become DateTime and None and Other both become Unknown.
		/// </summary>
		private static Hashtable typeGroups;
		protected override Hashtable TypeGroups
		{
			get
			{
				if(typeGroups==null)
				{
					typeGroups=new Hashtable();
					typeGroups[SqlTypeGroup.Boolean]=SqlType.Boolean;
					typeGroups[SqlTypeGroup.Numeric]=SqlType.Int32;
					typeGroups[SqlTypeGroup.Real]=SqlType.Double;
					typeGroups[SqlTypeGroup.Money]=SqlType.Money;
					typeGroups[SqlTypeGroup.DateTime]=SqlType.DateTime;
					typeGroups[SqlTypeGroup.Date]=SqlType.DateTime;
					typeGroups[SqlTypeGroup.Time]=SqlType.DateTime;
					typeGroups[SqlTypeGroup.String]=SqlType.AnsiVarChar;
					typeGroups[SqlTypeGroup.Binary]=SqlType.Binary;
					typeGroups[SqlTypeGroup.None]=SqlType.Unknown;
					typeGroups[SqlTypeGroup.Other]=SqlType.Unknown;
				}
				return typeGroups;
			}
		}

		/// <summary>
		/// Returns user tables ('U') and views ('V'). The owner's name from sysusers comes back as
		/// both OWNER and SCHEMA_NAME, so a table's Schema is its owner.
		/// </summary>
		public static string GetTablesAndViewsSQL =
		  @"
Select
  su.name OWNER,
  so.name TABLE_NAME,
  case so.type
    When 'U' THEN 'TABLE'
    When 'V' THEN 'VIEW'
  end AS TABLE_TYPE,
  su.name as SCHEMA_NAME
From 
  sysobjects so,
  sysusers su
Where 
  so.uid = su.uid
  and so.type IN ('U','V')";

		/// <summary>
		/// Reads each catalog row into a Table and fills its columns from GetColumns.
		/// addedDatasources works both as a filter and as an output: a full name already in the set
		/// is skipped, and the full name of each table added here is put into it.
		/// </summary>
		protected override List<Table> PullTablesFromDb(List<string> toPullNoAlias, HashSet<string> addedDatasources)
		{
			string commandText = GetTablesAndViewsSQL;

			var result = new List<Table>();
			SqlParam[] parameters = null;

			using(IDbConnection conn = ConnectionOpened)
			using(IDataReader reader = SqlToolkit.CreateCommand(this, conn, commandText, parameters).ExecuteReader())
				while(reader.Read())
				{
					Table table = new Table((string)reader["TABLE_NAME"]);
					// Any TABLE_TYPE other than "VIEW" leaves the Table at its default type.
					if((string)reader["TABLE_TYPE"] == "VIEW")
						table.Type = TableType.View;

					table.Schema = (string) reader["SCHEMA_NAME"];

					string fullName = table.FullName;

					// The duplicate check runs before GetColumns, so a skipped table costs no
					// column lookup.
					if(addedDatasources.Contains(fullName))
						continue;

					foreach(Column column in GetColumns(table))
					{
						// Null entries from GetColumns are dropped, and the rest are keyed by
						// their Name.
						if(column != null)
							table.RealColumns.Add(column.Name, column);
					}

					result.Add(table);
					addedDatasources.Add(fullName);
				}

			return result;
		}

		/// <summary>
		/// Sends a batch that selects 1 when sysobjects holds a table or view with this name and 0
		/// otherwise, with the name bound to the '?' slot. The result is true when the first value
		/// of the first row prints as "1". The exit log below is reached only if the reader yields
		/// no row at all.
		/// </summary>
		public override bool ContainsTableName(string name)
		{
			Log.WriteToLog
			(
				LogArea.Database, LogCommand.AddMethodCallNote, "SyBaseDriver", "ContainsTableName", 
				LogCommand.AddStringValue, "name",name
			);
			using(IDbConnection conn = ConnectionOpened)
			using(IDataReader reader = SqlToolkit.CreateCommand
					   (
					this, conn, @"
if Exists(
  Select
    *
  From
    sysobjects
  Where
    name=?
    and (type='U' or type='V'))
Select
  1
else
Select
  0",new SqlParam("@tblname",name)).ExecuteReader())
				while(reader.Read())
					return reader[0].ToString()=="1";

			Log.WriteToLog
				(
				LogArea.Database, LogCommand.AddMethodExitNote, "SyBaseDriver", "ContainsTableName", 
					   LogCommand.AddStringValue, "return", "false"
				   );
			return false;
		}

		
		public override string GetTopNSql(string sql, int n)
		{
			// With n=10 and sql "Select a From t", this gives "Select top 10 * From(Select a From
			// t) query order by 1". The outer query ordered by its first column decides which rows
			// top keeps.
			return string.Format("Select top {0} * From({1}) query order by 1",n,sql);
		}

		public override string GetSqlName(Table table)
		{
			// With Schema "dba" and Name "Orders" this gives dba."Orders". A null Schema leaves
			// just "Orders", and the schema itself is never quoted.
			return
				$"{(table.Schema == null ? "" : table.Schema + ".")}\"{table.Name}\""
				;
		}

		public override string GetSqlName(Column column)
		{
			// Builds the column on its table's qualified name, for example dba."Orders"."Id".
			return $"{GetSqlName(column.Table)}.\"{column.NameForSqlQuery}\"";
		}

		public override string GenerateSqlSafetyDescription(string description)
		{
			// Wraps the text in double quotes, so Total Sales becomes "Total Sales".
			// StringToSqlName and StringToSqlNameBySafetyDescription both route here.
			return "\"" + description + "\"";
		}

		/// <summary>
		/// Single quotes are doubled, so a value such as O'Neil is kept as O'Neil.
		/// </summary>
		public override string GetStringConst(string stringConst)
		{
			// With the input O'Neil, the literal written into the SQL is 'O''Neil'. A null input
			// throws at Replace.
			return "'" + stringConst.Replace("'","''") + "'";
		}

		public override string StringToSqlName(string str)
		{
			return GenerateSqlSafetyDescription(str);
		}

		public override string StringToSqlNameBySafetyDescription(string str)
		{
			return GenerateSqlSafetyDescription(str);
		}

		public override string GetToStringExpression(string expression)
		{
			// A null expression turns into the SQL NULL literal, not a cast.
			if(expression == null)
				return "NULL";

			return string.Format("CAST({0} as char)",expression);
		}

		public override string GetDatePartExpression(string part, string expression)
		{
			string result;
			// Any part except "date" (compared case-insensitively) becomes a function template, so
			// part "month" gives MONTH({0}). The doubled braces keep the {0} slot in place. The
			// "date" part is passed to GetCreateDateExpression with YEAR, MONTH and DAY templates.
			if(part.ToLower() != "date")
				result = string.Format("{0}({{0}})",part.ToUpper(CultureInfo.InvariantCulture));
			else
				result = GetCreateDateExpression("YEAR({0})","MONTH({0})","DAY({0})");

			// When expression is null, the template is returned with {0} still in it so a caller
			// can fill it later; "o.d" would give MONTH(o.d).
			if(expression != null)
				result = string.Format(result,expression);

			return result;
		}

		public override string GetDateNameExpression(string part, string expression)
		{
			// Part "month" with expression "o.d" gives MONTHNAME(o.d). A null expression returns
			// the template with its {0} slot unfilled.
			var result = string.Format("{0}NAME({{0}})",part.ToUpper(CultureInfo.InvariantCulture));
			if(expression == null)
				return result;

			return string.Format(result,expression);
		}

		public override string GetCreateDateExpression(string yearExp, string monthExp, string dayExp)
		{
			throw new NotImplementedException("This feature is not implemented yet.");
		}

		public override string GetDateExpression(DateTime date)
		{
			// Writes year-month-day and a 24-hour time to whole seconds inside single quotes, so
			// any fractional seconds are dropped.
			return "'" + date.ToString("yyyy-MM-dd HH:mm:ss") + "'";
		}

		public override string GetWeekNumberExpression(string expression)
		{
			throw new NotImplementedException();
		}

		public override string GetQuarterNumberExpresion(string expression)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// GetCreateArchiveTableCommand passes this value to ReportsTableManager to get each
		/// column's definition.
		/// </summary>
		internal override DBMS TargetDBMS => DBMS.SyBase;

		public override string GetCreateArchiveTableCommand(string tableName)
		{
			string columns = "";
			// Each ReportTableColumn value becomes a line of a quoted name, its definition and a
			// trailing comma. The Substring below cuts off the last comma.
			foreach(ReportTableColumn entry in Enum.GetValues(typeof(ReportTableColumn)))
				columns += "\n \"" + entry + "\" " + ReportsTableManager.GetColumnDefinition(TargetDBMS, entry) + ",";
			columns = columns.Substring(0,columns.Length-1);

			return string.Format
				(
					"CREATE TABLE \"{0}\"\n ({1}\n)",
					tableName, columns
				);
		}

		public override IDbCommand GetUpdateReportCommand(string tableName, string reportName, string tenantId, string xml)
		{
			// The placeholders run Xml, tenant, Name, which matches the order of the parameters
			// passed below. The tenant is compared case-insensitively through UPPER, while the
			// name must match exactly. ModifiedDate takes the server's time.
			string sql =
				"UPDATE " + tableName + " SET Xml = ?"
				+ ", ModifiedDate = NOW()" +
				" WHERE UPPER(" + ReportTableColumn.TenantID.ToString() + ") = UPPER(?) AND Name = ?";

			return SqlToolkit.CreateCommand
			(
				this,
				sql,
				new SqlParam("@xml", xml),
				new SqlParam("@tenantId", tenantId),
				new SqlParam("@reportName", reportName)
			);
		}

		public override IDbCommand GetCreateReportCommand(string tableName, string reportName, string tenantId, string xml)
		{
			// The VALUES slots run Name, Xml, TenantID, matching the parameter order. The server's
			// NOW() sets both dates.
			var sql =
				"INSERT INTO " + tableName + " (Name, Xml, " + ReportTableColumn.TenantID.ToString() + ", ModifiedDate, CreatedDate) " +
				"VALUES (?, ?, ?, NOW(), NOW())";

			return SqlToolkit.CreateCommand
			(
				this,
				sql,
				new SqlParam("@reportName", reportName),
				new SqlParam("@xml", xml),
				new SqlParam("@tenantId", tenantId)
			);
		}

		public override IDbCommand GetUpdateReportCommand(string tableName, string reportName, string xml)
		{
			// This version without a tenant updates only the row whose TenantID is the empty
			// string.
			string sql =
				"UPDATE " + tableName + " SET Xml = ?"
				+ ", ModifiedDate = NOW()" +
				" WHERE " + ReportTableColumn.TenantID.ToString() + " = '' AND Name = ?";

			return SqlToolkit.CreateCommand
			(
				this,
				sql,
				new SqlParam("@xml", xml),
				new SqlParam("@reportName", reportName)
			);
		}

		public override IDbCommand GetCreateReportCommand(string tableName, string reportName, string xml)
		{
			// Writes '' as TenantID, which is the value that the update, load and delete versions
			// without a tenant look for.
			var sql =
				"INSERT INTO " + tableName + " (Name, Xml, " + ReportTableColumn.TenantID.ToString() + ", ModifiedDate, CreatedDate) " +
				"VALUES (?, ?, '', NOW(), NOW())";
			
			return SqlToolkit.CreateCommand
			(
				this,
				sql,
				new SqlParam("@reportName", reportName),
				new SqlParam("@xml", xml)
			);
		}

		public override IDbCommand GetLoadReportSetCommand(string tableName, string reportName)
		{
			string lowerTableName = tableName;
			// Matches on Name alone, so rows for every tenant come back.
			var sql =
				"SELECT TelteraAdHocReportsID, Name, Xml, CreatedDate, ModifiedDate, " + ReportTableColumn.TenantID.ToString() + ", ReportSourceID" +
				" FROM " + lowerTableName + " WHERE Name = ?";

			return SqlToolkit.CreateCommand
			(
				this,
				sql,
				new SqlParam("@reportName", reportName)
			);
		}

		public override IDbCommand GetLoadReportSetCommand(string tableName, string reportName, string tenantID)
		{
			// The tenant is compared case-insensitively, and the parameters follow the
			// Name-then-tenant order of the placeholders.
			var sql =
				"SELECT TelteraAdHocReportsID, Name, Xml, CreatedDate, ModifiedDate, " + ReportTableColumn.TenantID.ToString() + ", ReportSourceID" +
				" FROM " + tableName + " WHERE Name = ? AND UPPER(TenantID) = UPPER(?)";
			
			return SqlToolkit.CreateCommand(this, sql,
				new SqlParam("@reportName", reportName),
				new SqlParam("@tenantID", tenantID)
			);
		}

		public override IDbCommand GetDeleteReportSetCommand(string tableName, string reportName)
		{
			string lowerTableName = tableName;
			// Deletes only the row with an empty TenantID that has this name.
			var sql =
				"DELETE FROM " + lowerTableName +
				" WHERE " + ReportTableColumn.TenantID.ToString() + " = '' AND Name = ?";

			return SqlToolkit.CreateCommand
			(
				this,
				sql,
				new SqlParam("@reportName", reportName)
			);
		}

		public override IDbCommand GetDeleteReportSetCommand(string tableName, string reportName, string tenantID)
		{
			// The tenant placeholder comes before Name here, so @tenantId has to be passed first.
			var sql =
				"DELETE FROM " + tableName +
				" WHERE UPPER(" + ReportTableColumn.TenantID.ToString() + ") = UPPER(?) AND Name = ?";

			return SqlToolkit.CreateCommand
			(
				this,
				sql,
				new SqlParam("@tenantId", tenantID),
				new SqlParam("@reportName", reportName)
			);

		}

		public override IDbCommand GetListReportsCommand(string tableName, DateTime lastModified, string tenantID)
		{
			// Returns rows changed strictly after lastModified that belong either to the tenant
			// (compared case-insensitively) or to '_global_', sorted by Name. Unlike the load
			// commands, it also selects Thumbnail and Form.
			string sql =
				"SELECT TelteraAdHocReportsID, Name, Xml, CreatedDate, ModifiedDate, " + ReportTableColumn.TenantID.ToString() + ", ReportSourceID, Thumbnail, Form " +
				"FROM " + tableName + " WHERE " + ReportTableColumn.ModifiedDate.ToString() + " > ? AND (UPPER(TenantID) = UPPER(?) OR TenantID = '_global_') ORDER BY Name";

			return SqlToolkit.CreateCommand
			(
				this,
				sql,
				new SqlParam("@lastModified", lastModified),
				new SqlParam("@tenantId", tenantID)
			);
		}

		[Obsolete("Use GetListReportsCommand instead.")]
		public override string GetGetReportSQL(string tableName)
		{
			// Produces plain SQL with no parameters that lists every report row for every tenant.
			string lowerTableName = tableName;
			return "SELECT TelteraAdHocReportsID, Name, Xml, CreatedDate, ModifiedDate, " + ReportTableColumn.TenantID.ToString()
				+ ", ReportSourceID FROM " + lowerTableName + " ORDER BY Name";
		}

		/// <summary>
		/// Reads every foreign-key column pair on one connection and closes the reader before
		/// matching begins. Each pair is then resolved against the given tables by name. A pair is
		/// kept only when both of its tables are in tablesToMeet and both of its columns resolve.
		/// Results are stored under Constraint.Key, so a repeated pair replaces the earlier entry.
		/// </summary>
		protected override void PullConstraintsFromDb(Dictionary<string, Table> tablesToMeet, Dictionary<string, Constraint> resultConstraints)
		{
			var resultTables = new List<Table>(tablesToMeet.Values);
			string commandText = GetConstraintsSQL;

			var dbConstraints = new List<Tuple<string, string, string, string>>();

			SqlParam[] parameters = null;

			using(IDbConnection conn = ConnectionOpened)
			{
				IDbCommand cmd = SqlToolkit.CreateCommand(this, conn, commandText, parameters);

				Log.WriteToLog(
					LogArea.Database, LogCommand.AddIDbCommandData,
					"command", cmd
				);

				using(IDataReader reader = cmd.ExecuteReader())
				{
					while(reader.Read())
					{
						// Note the order of the items: Item1 is the primary table, Item2 the
						// referencing table, Item3 the primary column and Item4 the referencing
						// column, which is not the SELECT's column order.
						dbConstraints.Add(new Tuple<string, string, string, string>(
							(string) reader["prim_table_name"],
							(string) reader["ref_table_name"],
							(string) reader["prim_column_name"],
							(string) reader["ref_column_name"]
							));
					}
				}
			}

			// Indexes the candidate tables by FullName so that the table names from the catalog
			// can be looked up.
			var tablesByNameCol = new TableCollection();
			foreach(Table t in resultTables)
				tablesByNameCol.Add(t.FullName, t);

			foreach(Tuple<string, string, string, string> constraint in dbConstraints)
			{
				// A failure on one pair is logged and the loop goes on to the next pair, so the
				// rest are still processed.
				try
				{
					Table primTable = tablesByNameCol[constraint.Item1];
					Table refTable = tablesByNameCol[constraint.Item2];

					string primTableName = primTable.FullName;
					string refTableName = refTable.FullName;
					if(!tablesToMeet.ContainsKey(primTableName) || !tablesToMeet.ContainsKey(refTableName))
						continue;

					Column primColumn = primTable.Columns[constraint.Item3];
					Column refColumn = refTable.Columns[constraint.Item4];
					if(primColumn != null && refColumn != null)
					{
						var newConstraint = new Constraint(primColumn, refColumn);
						resultConstraints[newConstraint.Key] = newConstraint;
					}
				}
				catch(Exception ex)
				{
					Log.WriteError("Failed to pull constraints from DB", ex);
				}
			}
		}

		public SyBaseDriver()
		{
			// Keys are matched by the Hashtable's default case-sensitive comparer, so "nchar" and
			// "NCHAR", or "real" and "REAL", are separate entries. Add throws on a repeated key,
			// so each new key must differ exactly from all the others.
			NativeToInternalTypesMap=new Hashtable();
			NativeToInternalTypesMap.Add("binary",SqlType.Binary);
			NativeToInternalTypesMap.Add("float",SqlType.Float);
			NativeToInternalTypesMap.Add("text",SqlType.Text);
			NativeToInternalTypesMap.Add("real",SqlType.Float);
			NativeToInternalTypesMap.Add("varchar",SqlType.AnsiVarChar);
			NativeToInternalTypesMap.Add("datetime",SqlType.DateTime);
			NativeToInternalTypesMap.Add("char",SqlType.AnsiChar);
			NativeToInternalTypesMap.Add("money",SqlType.Money);
			NativeToInternalTypesMap.Add("image",SqlType.Image);
			NativeToInternalTypesMap.Add("time",SqlType.DateTime);
			NativeToInternalTypesMap.Add("date",SqlType.DateTime);
			NativeToInternalTypesMap.Add("nchar",SqlType.Char);
			NativeToInternalTypesMap.Add("numeric(28,10)",SqlType.Decimal);
			NativeToInternalTypesMap.Add("smallint",SqlType.Int16);
			NativeToInternalTypesMap.Add("int",SqlType.Int32);
			NativeToInternalTypesMap.Add("numeric",SqlType.Int32);
			NativeToInternalTypesMap.Add("decimal",SqlType.Float);
			NativeToInternalTypesMap.Add("fallback for a nonexistent type",SqlType.Unknown);
			NativeToInternalTypesMap.Add("NVARCHAR2", SqlType.VarChar);
			NativeToInternalTypesMap.Add("NCHAR", SqlType.Char);
			NativeToInternalTypesMap.Add("VARCHAR2", SqlType.AnsiVarChar);
			NativeToInternalTypesMap.Add("LONG", SqlType.AnsiVarChar);
			NativeToInternalTypesMap.Add("CLOB", SqlType.AnsiText);
			NativeToInternalTypesMap.Add("RAW", SqlType.Binary);
			NativeToInternalTypesMap.Add("LONG RAW", SqlType.VarBinary);
			NativeToInternalTypesMap.Add("NUMBER(1,0)", SqlType.Boolean);
			NativeToInternalTypesMap.Add("DOUBLE PRECISION", SqlType.Double);
			NativeToInternalTypesMap.Add("FLOAT(126)", SqlType.Double);
			NativeToInternalTypesMap.Add("REAL", SqlType.Float);
			NativeToInternalTypesMap.Add("FLOAT(63)", SqlType.Float);
			NativeToInternalTypesMap.Add("NUMeric(3,0)", SqlType.Byte);
			NativeToInternalTypesMap.Add("NUMeric(11,0)", SqlType.UInt32);
			NativeToInternalTypesMap.Add("NUMeric(18,0)", SqlType.Int64);
			NativeToInternalTypesMap.Add("NUMeric(20,0)", SqlType.UInt64);
			NativeToInternalTypesMap.Add("BLOB", SqlType.Image);
			NativeToInternalTypesMap.Add("NUMeric(15,4)", SqlType.Money);
			NativeToInternalTypesMap.Add("NUMeric(6,4)", SqlType.SmallMoney);
			NativeToInternalTypesMap.Add("ROWID", SqlType.Int64);
		}

		public override string DateTimeNow()
		{
			// The report commands write NOW() into their SQL directly rather than calling this
			// method.
			return "NOW()";
		}

		public override SqlDbType ConvertToDbType(Type t)
		{
			throw new Exception("Not Supported");
		}

		public override string GetYearAndWeekExpression(string expression)
		{
			// FirstDayOfWeek counts Sunday as 0. With Monday as the first day, delta is 0 and the
			// expression is left as it is. With Sunday, delta is 1 and the date is moved one day
			// forward first.
			int delta = 1 - (int) AdHocSettings.Culture.DateTimeFormat.FirstDayOfWeek;
			if(delta != 0)
				expression = GetDateAdd(expression, delta, "day");

			// Builds year, then ':', then the week number, with a leading '0' when the week is
			// below 10, so week 7 gives year:07.
			string result = GetConcatStringsExpression(GetToStringExpression(GetDatePartExpression("year",expression)),"':'",
					  @"CASE WHEN " + GetWeekNumberExpression(expression) +"<10 THEN " + GetConcatStringsExpression("'0'",GetToStringExpression(GetWeekNumberExpression(expression)))
					  +" ELSE " + GetToStringExpression(GetWeekNumberExpression(expression)) + " END");
			return result;
		}

		/// <summary>
		/// Joins sysfkey to sysidxcol twice on an equal "order", so the nth primary-key column is
		/// paired with the nth foreign-key column. A key with several columns therefore yields one
		/// row per column pair, and sysobjects supplies both table names.
		/// </summary>
		public static string GetConstraintsSQL =
			"\r\n" +
			"\t\t\tselect\r\n" +
			"\t\t\t\t\tprim_cols.column_name as prim_column_name,\r\n" +
			"\t\t\t\t\tprim_table.name as prim_table_name,\r\n" +
			"\t\t\t\t\tref_cols.column_name as ref_column_name,\r\n" +
			"\t\t\t\t\tref_table.name as ref_table_name\r\n" +
			"\t\t\tfrom\r\n" +
			"\t\t\t\t\tsysfkey fkeys,\r\n" +
			"\t\t\t\t\tsysidxcol prim_idx_cols,\r\n" +
			"\t\t\t\t\tsysidxcol ref_idx_cols,\r\n" +
			"\t\t\t\t\tsyscolumn prim_cols,\r\n" +
			"\t\t\t\t\tsyscolumn ref_cols,\r\n" +
			"\t\t\t\t\tsysobjects prim_table,\r\n" +
			"\t\t\t\t\tsysobjects ref_table\r\n" +
			"\t\t\twhere\r\n" +
			"\t\t\t\t\tprim_idx_cols.\"order\" = ref_idx_cols.\"order\" and\r\n" +
			"\r\n" +
			"\t\t\t\t\tprim_idx_cols.index_id = fkeys.primary_index_id and\r\n" +
			"\t\t\t\t\tprim_idx_cols.table_id = fkeys.primary_table_id and\r\n" +
			"\t\t\t\t\tref_idx_cols.index_id = fkeys.foreign_index_id and\r\n" +
			"\t\t\t\t\tref_idx_cols.table_id = fkeys.foreign_table_id and\r\n" +
			"\r\n" +
			"\t\t\t\t\tprim_cols.table_id = fkeys.primary_table_id and\r\n" +
			"\t\t\t\t\tprim_cols.column_id = prim_idx_cols.column_id and\r\n" +
			"\t\t\t\t\tref_cols.table_id = fkeys.foreign_table_id and\r\n" +
			"\t\t\t\t\tref_cols.column_id = ref_idx_cols.column_id and\r\n" +
			"\r\n" +
			"\t\t\t\t\tfkeys.primary_table_id = prim_table.id and\r\n" +
			"\t\t\t\t\tfkeys.foreign_table_id = ref_table.id";
	} // class SyBaseDriver
}
