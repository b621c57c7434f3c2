/*
 * Adapts the ODBC driver to DB2: it maps DB2 type names and broad type groups to internal SqlType
 * values, and builds DB2 SQL fragments for quoting, string literals, concatenation, date parts,
 * week numbers and top-N queries. It also builds parameterized commands that save, load, list and
 * delete report XML rows in an archive table, and reads DB2's catalog of foreign keys into
 * Constraint objects. Many expression builders return a template containing {0} when given a null
 * expression, so callers can fill it in later with string.Format. GetYearAndWeekExpression and
 * GetQuarterNumberExpresion are composed from these builders. The constructor fills
 * NativeToInternalTypesMap for each instance, while TypeGroups is one static table built on first
 * read and shared by every instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;

using DbToolkit = Teltera.AdHoc.Toolkits.DatabaseToolkit;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc.Database
{
	[Serializable]
	public class Db2Driver : OdbcDriver
	{
		#region Init

		/// <summary>
		/// Shared by all instances; stays null until TypeGroups is first read, and is filled then.
		/// </summary>
		private static Hashtable typeGroups = null;

		/// <summary>
		/// Maps each broad type group to the concrete type used for it on DB2: Date and Time both
		/// become DateTime, Real becomes Decimal, and None and Other become Unknown.
		/// </summary>
		protected override Hashtable TypeGroups
		{
			get
			{
				if (typeGroups == null)
				{
					typeGroups = new Hashtable();
					typeGroups[SqlTypeGroup.Boolean] = SqlType.Boolean;
					typeGroups[SqlTypeGroup.Numeric] = SqlType.Int64;
					typeGroups[SqlTypeGroup.Real] = SqlType.Decimal;
					typeGroups[SqlTypeGroup.Money] = SqlType.Money;
					typeGroups[SqlTypeGroup.DateTime] = SqlType.DateTime;
					typeGroups[SqlTypeGroup.Date] = SqlType.DateTime;
					typeGroups[SqlTypeGroup.Time] = SqlType.DateTime;
					typeGroups[SqlTypeGroup.String] = SqlType.VarChar;
					typeGroups[SqlTypeGroup.Binary] = SqlType.VarBinary;
                    typeGroups[SqlTypeGroup.None] = SqlType.Unknown;
                    typeGroups[SqlTypeGroup.Other] = SqlType.Unknown;
				}
				return typeGroups;
			}
		}

		#endregion

		#region Sql Query Methods
		#region check code
		/// <summary>
		/// Automatically detect database version
		/// </summary>
		public override Version DetectVersion()
		{
			// Returns a fixed 1.0 without querying the server.
			return new Version(1, 0);
		}

		protected override bool CheckTable(DataRow row)
		{
			// Schemas starting with SYS, such as SYSCAT and SYSIBM, are dropped from table lists.
			// A DBNull schema would throw an InvalidCastException at this cast.
			if (((string)row["TABLE_SCHEM"]).StartsWith("SYS"))
				return false; // ignore system tables
			else
				return true;
		}
		#endregion
		/// <summary>
		/// Retrieves sql representation of "Get recently added rows".
		/// </summary>
		/// <param name="sql">Initial sql query</param>
		/// <param name="n">N as in "Get N recently added rows"</param>
		/// <returns>n-rows sql rep</returns>
		public override string GetTopNSql(string sql, int n)
		{
			// Appends the clause on a new line, so "SELECT * FROM T" with n = 5 becomes "SELECT *
			// FROM T", a newline, then "FETCH FIRST 5 ROWS ONLY". The incoming sql must not
			// already end with its own FETCH clause.
			return sql + string.Format("{1}FETCH FIRST {0} ROWS ONLY", n, Environment.NewLine);
		}

		// Overridden to add quotes
		public override string GetSqlName(Table table)
		{
			// Double quotes make DB2 read the name as a delimited identifier, so its case is kept
			// as written.
			return string.Format("\"{0}\"", table.Name);
		}

		public override string GetSqlName(Column column)
		{
		//returns table_name.column_name enclosed in double quotes
		string columnNameString = string.Format("\"{0}\".\"{1}\"", column.Table.Name, column.NameForSqlQuery);

		// Decimal columns are wrapped in FLOAT, so column Price of table Orders becomes
		// FLOAT("Orders"."Price"). The result is then an expression rather than a plain column
		// reference.
		if (column.SqlType == SqlType.Decimal)
		{
				columnNameString = string.Format("FLOAT({0})", columnNameString);
		}

		return columnNameString;
		}
		

		public override string GenerateSqlSafetyDescription(string description)
		{
			// Both StringToSqlName and StringToSqlNameBySafetyDescription end up here, so all
			// three quote names in the same way.
			return "\"" + description + "\"";
		}

		public override string GetStringConst(string stringConst)
		{
			// Doubles each single quote, so O'Brien becomes 'O''Brien'. A null argument throws a
			// NullReferenceException at Replace.
			return "'" + stringConst.Replace("'", "''") + "'";
		}

		public override string StringToSqlName(string str)
		{
			return GenerateSqlSafetyDescription(str);
		}

		public override string StringToSqlNameBySafetyDescription(string str)
		{
			return StringToSqlName(str);
		}

		public override string GetToStringExpression(string expression)
		{
			// With no expression, the {0} template is returned for later formatting. CHAR turns
			// the value into fixed-length text, and RTRIM removes the trailing blank padding.
			if (expression == null)
				return "RTRIM(CHAR({0}))";

			return string.Format("RTRIM(CHAR({0}))", expression);
		}

		public override string GetConcatStringsExpression(string expression1, string expression2)
		{
			// Missing arguments stay as placeholders, renumbered so that a single gap is always
			// {0}. A null expression1 with expression2 "B" gives "CONCAT({0}, B)"; two nulls give
			// "CONCAT({0}, {1})".
			if (expression1 == null && expression2 == null)
				return "CONCAT({0}, {1})";

			if (expression1 == null)
				return string.Format("CONCAT({0}, {1})", "{0}", expression2);

			if (expression2 == null)
				return string.Format("CONCAT({0}, {1})", expression1, "{0}");

			return string.Format("CONCAT({0}, {1})", expression1, expression2);
		}

		public override string GetDatePartExpression(string part, string expression)
		{
			string exp;
			// Any part other than "date" becomes a DB2 function of that name; the doubled braces
			// survive Format as {0}, so "month" gives "MONTH({0})". "date" instead rebuilds a DATE
			// from YEAR, MONTH and DAY, which drops any time of day.
			if (part.ToLower() != "date")
				exp = string.Format("{0}({{0}})", part.ToUpper(CultureInfo.InvariantCulture));
			else
				exp = GetCreateDateExpression("YEAR({0})", "MONTH({0})", "DAY({0})");

			// Fills every {0} in the template; for "date" that is three places. With a null
			// expression the template itself is returned.
			if (expression != null)
				exp = string.Format(exp, expression);

			return exp;
		}

		public override string GetDateNameExpression(string part, string expression)
		{
			// The part name is prefixed to NAME, so "month" gives "MONTHNAME({0})" and "day" gives
			// "DAYNAME({0})".
			string exp = string.Format("{0}NAME({{0}})", part.ToUpper());

			if (expression == null)
				return exp;

			return string.Format(exp, expression);
		}

		/// <summary>
		/// Retrieves sql expression for create date.
		/// </summary>
		/// <param name="yearExp">Sql expression for year.</param>
		/// <param name="monthExp">Sql expression for month.</param>
		/// <param name="dayExp">Sql expression for day.</param>
		/// <returns>Create date sql expression.</returns>
		public override string GetCreateDateExpression(string yearExp, string monthExp, string dayExp)
		{
			// DIGITS pads an integer with leading zeros to its full width, and RIGHT keeps the
			// last 4 or 2 characters. Month 3 therefore becomes '03' and year 987 becomes '0987'.
			string yearString = string.Format("RIGHT(DIGITS({0}), {1})", yearExp, 4);
			string monthString = string.Format("RIGHT(DIGITS({0}), {1})", monthExp, 2);
			string dayString = string.Format("RIGHT(DIGITS({0}), {1})", dayExp, 2);

			string dateFieldString = yearString + "||'-'||" + monthString + "||'-'||" + dayString;

			// The three parts are joined with || into 'YYYY-MM-DD' text, which is then cast to a
			// DATE.
			string resultString = string.Format("CAST(CHAR({0}) AS DATE)", dateFieldString);

			return resultString;
		}

		public override string GetDateExpression(DateTime date)
		{
			// The custom format is used without a culture argument, so the ':' separator and the
			// calendar come from the current culture.
			return "'" + (date.ToString("yyyy-MM-dd HH:mm:ss")) + "'";
		}

		#region For Reporting Methods

		/// <summary>
		/// Retrieves create Archive table command.
		/// </summary>
		/// <returns>Create Archive table command.</returns>
		public override string GetCreateArchiveTableCommand(string tableName)
		{
			// Date and time are stored in separate columns. The insert and update commands below
			// fill them from CURRENT_DATE and CURRENT_TIME, and GetReportInfo adds them back
			// together.
			return string.Format(@"
				CREATE TABLE {0}
				(
					Name varchar(255) NOT NULL,
					Xml CLOB,
					CreatedDate DATE,
					CreatedTime TIME,
					ModifiedDate DATE,
					ModifiedTime TIME,
					TenantID varchar(255)
				)", tableName);
		}

		/// <summary>
		/// Returns a SQL expression to dispaly the week numbers
		/// </summary>
		/// <param name="expression">date field SQL expression</param>
		/// <returns></returns>
		public override string GetWeekNumberExpression(string expression)
		{
			// DB2's WEEK returns a number from 1 to 54, counting weeks that start on Sunday.
			return string.Format("WEEK({0})", expression);
		}

		/// <Summary>
		/// Returns Quarter Number expression (1-4)
		/// </Summary>
		/// <param name="expression">date field SQL expression</param>
		/// <returns></returns>
		public override string GetQuarterNumberExpresion(string expression)
		{
			// With a null expression this stays "MONTH({0})", so the quarter string returned keeps
			// the {0} gap.
			string datePartExpression = GetDatePartExpression("MONTH",expression);
			string datePartExpression2 = GetDatePartExpression("MONTH", expression);

			if (!string.IsNullOrEmpty(datePartExpression) && !string.IsNullOrEmpty(datePartExpression2))
			{
			    // The quarter is (month-1)/3+1
			    // using integer division, so month 8 gives 3.
			    string fDB2FStr = string.Format("(({0}-1)/3+1)", datePartExpression);
			    return fDB2FStr;
			}
			return ""; 
		}


		/// <summary>
		/// Retrieves statement filter report name and tenantId.
		/// </summary>
		/// <param name="tableName">Table name.</param>
		/// <param name="reportName">Report name.</param>
		/// <param name="tenantId">TenantId.</param>
		/// <returns>Statement filter report name and tenantId.</returns>
		public override IDbCommand GetUpdateReportCommand(string tableName, string reportName, string tenantId, string xml)
		{
			// Tenant IDs match without regard to case because both sides go through UPPER. The ?
			// markers are positional, so the parameters must come in SET-then-WHERE order: xml,
			// report name, tenant.
			string updateCmd =
				"UPDATE " + tableName +
				" SET Xml = ?" +
				", ModifiedDate = CURRENT_DATE" +
				", ModifiedTime = CURRENT_TIME" +
				" WHERE Name = ?" +
				" AND UPPER(" + ReportTableColumn.TenantID.ToString() + ") = UPPER(?)";

			// The parameter order here must follow the three ? markers above.
			return SqlToolkit.CreateCommand(this, updateCmd, new SqlParam("@xml", xml),
				new SqlParam("@reportName", reportName),
				new SqlParam("@tenantId", tenantId));
		}

		/// <summary>
		/// Retrieves insert statement of report name and tenantId.
		/// </summary>
		/// <param name="tableName">Table name.</param>
		/// <param name="reportName">Report name.</param>
		/// <param name="tenantId">TenantId.</param>
		/// <returns>Insert statement of report name and tenantId.</returns>
		public override IDbCommand GetCreateReportCommand(string tableName, string reportName, string tenantId, string xml)
		{
			// Created and modified values get the same moment. The parameters follow the VALUES
			// order: name, xml, tenant.
			string insertCmd =
				"INSERT INTO " + tableName +
				" (Name, Xml, ModifiedDate, CreatedDate, ModifiedTime, CreatedTime, " + ReportTableColumn.TenantID.ToString() + ")" +
				" VALUES (?, ?, CURRENT_DATE, CURRENT_DATE, CURRENT_TIME, CURRENT_TIME, ?)";

			return SqlToolkit.CreateCommand(this, insertCmd, new SqlParam("@reportName", reportName),
				new SqlParam("@xml", xml), new SqlParam("@tenantId", tenantId));
		}

		/// <summary>
		/// Retrieves statement filter report name.
		/// </summary>
		/// <param name="tableName">Table name.</param>
		/// <param name="reportName">Report name.</param>
		/// <returns>Statement filter report name.</returns>
		public override IDbCommand GetUpdateReportCommand(string tableName, string reportName, string xml)
		{
			// Without a tenant, only rows whose TenantID is the empty string match. Under SQL
			// comparison rules, rows whose TenantID is NULL are not matched.
			string updateCmd =
				"UPDATE " + tableName +
				" SET Xml = ?" +
				", ModifiedDate = CURRENT_DATE" +
				", ModifiedTime = CURRENT_TIME" +
				" WHERE Name = ?" +
				" AND " + ReportTableColumn.TenantID.ToString() + " = ''";

			return SqlToolkit.CreateCommand(this, updateCmd, new SqlParam("@xml", xml),
				new SqlParam("@reportName", reportName));
		}

		/// <summary>
		/// Retrieves insert statement of report name.
		/// </summary> 
		/// <param name="tableName">Table name</param>
		/// <param name="reportName">Report name</param>
		/// <returns></returns>
		public override IDbCommand GetCreateReportCommand(string tableName, string reportName, string xml)
		{
			// Stores an empty TenantID, which is the value the tenant-less update, delete and load
			// commands look for.
			string insertCmd =
				"INSERT INTO " + tableName +
				" (Name, Xml, ModifiedDate, CreatedDate, ModifiedTime, CreatedTime, " + ReportTableColumn.TenantID.ToString() + ")" +
				" VALUES (?, ?, CURRENT_DATE, CURRENT_DATE, CURRENT_TIME, CURRENT_TIME, '')";

			return SqlToolkit.CreateCommand(this, insertCmd, new SqlParam("@reportName", reportName),
				new SqlParam("@xml", xml));
		}

		/// <summary>
		/// Retrieves load report set command.
		/// </summary> 
		public override IDbCommand GetLoadReportSetCommand(string tableName, string reportName)
		{
			// Filters on name only, so rows with that name come back for every tenant.
			string sql = "SELECT CreatedDate, ModifiedDate, CreatedTime, ModifiedTime" +
				", TelteraAdHocReportsID, Name, Xml, " + ReportTableColumn.TenantID.ToString() + ", ReportSourceID " +
				" FROM " + tableName +
				" WHERE Name = ?";

			return SqlToolkit.CreateCommand(this, sql, new SqlParam("@reportName", reportName));
		}

        /// <summary>
        /// Retrieves load report set command.
        /// </summary> 
		public override IDbCommand GetLoadReportSetCommand(string tableName, string reportName, string tenantID)
        {
            // The tenant is compared without regard to case, as in the update and delete commands.
            string sql = "SELECT CreatedDate, ModifiedDate, CreatedTime, ModifiedTime" +
                ", TelteraAdHocReportsID, Name, Xml, " + ReportTableColumn.TenantID.ToString() + ", ReportSourceID " +
                " FROM " + tableName +
                " WHERE Name = ? AND UPPER(TenantID) = UPPER(?)";

            return SqlToolkit.CreateCommand(this, sql, new SqlParam("@reportName", reportName), new SqlParam("@tenantID", tenantID));
        }

		/// <summary>
		/// Retrieves statement to delete reports.
		/// </summary> 
		/// <param name="tableName">Table name</param>
		/// <param name="reportName">Report name to delete</param>
		/// <returns>Statement to delete reports</returns>
		public override IDbCommand GetDeleteReportSetCommand(string tableName, string reportName)
		{
			// Deletes only the rows of that name whose TenantID is empty, leaving other tenants'
			// rows in place.
			string deleteCmd =
				"DELETE FROM " + tableName +
				" WHERE Name = ?" +
				" AND " + ReportTableColumn.TenantID.ToString() + " = ''";

			return SqlToolkit.CreateCommand(this, deleteCmd, new SqlParam("@reportName", reportName));
		}

		/// <summary>
		/// Retrieves statement to delete reports.
		/// </summary>
		/// <param name="tableName">Table name.</param>
		/// <param name="reportName">Report name to delete.</param>
		/// <param name="tenantId">TenantId.</param>
		/// <returns>Delete statement.</returns>
		public override IDbCommand GetDeleteReportSetCommand(string tableName, string reportName, string tenantId)
		{
			string deleteCmd =
				"DELETE FROM " + tableName +
				" WHERE Name = ?" +
				" AND UPPER(TenantID) = UPPER(?)";

			// Parameter order follows the markers: name first, then tenant.
			return SqlToolkit.CreateCommand(this, deleteCmd, new SqlParam("@reportName", reportName),
				new SqlParam("@tenantId", tenantId));
		}

		/// <summary>
		/// Retrieves statement to list reports with name, CreatedDate, ModifiedDate, 
		/// CreatedTime, ModifiedTime, TenantID
		/// </summary>
		/// <param name="tableName">Table name.</param>
		/// <param name="lastModified">Last modified.</param>
		/// <param name="tenantId">TenantID.</param>
		/// <returns>Get statement.</returns>
		public override IDbCommand GetListReportsCommand(string tableName, DateTime lastModified, string tenantId)
		{
			// Only the ModifiedDate column is compared with lastModified; ModifiedTime is not part
			// of the filter. Results are sorted by Name.
			string listCmd = "SELECT Name, CreatedDate, ModifiedDate, CreatedTime, ModifiedTime, "
				+ ReportTableColumn.TenantID.ToString() + ", ReportSourceID, Thumbnail, Form FROM " + tableName + " WHERE " +
				ReportTableColumn.ModifiedDate.ToString() + " > ? AND UPPER(TenantID) = UPPER(?) ORDER BY Name";

			return SqlToolkit.CreateCommand(this, listCmd, new SqlParam("@lastModified", lastModified),
				new SqlParam("@tenantId", tenantId));
		}

		/// <summary>
		/// Retrieves statement to get reports with name, CreatedDate, 
		/// ModifiedDate, CreatedTime, ModifiedTime, TenantID.
		/// </summary> 
		/// <param name="tableName">Table name</param>
		/// <returns>Get statement</returns>
		[Obsolete("Use GetListReportsCommand instead.")]
		public override string GetGetReportSQL(string tableName)
		{
			// Lists every report in the table with no tenant or date filter.
			return string.Format("SELECT Name, CreatedDate, ModifiedDate, CreatedTime, ModifiedTime, " + ReportTableColumn.TenantID.ToString() + " FROM {0} ORDER BY Name", tableName);
		}


		public override string GetBlankKeyword()
		{
			// A quoted hyphen literal is the SQL text used for the blank value.
			return "'-'";
		}
		#endregion
		#endregion

		#region Underlying Methods
		/// <summary>
		/// Retrieves reportInfo instance.
		/// </summary>
		/// <returns>ReportInfo instance.</returns>
		public override ReportInfo GetReportInfo(DataRow row)
		{
			// Logs method entry together with the row's data.
			Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "Db2Driver", "GetReportInfo",
				LogCommand.AddRowData, "row", row, true, true);

			string reportName = row["Name"].ToString();
			// These casts expect non-null DATE and TIME columns that come back as DateTime and
			// TimeSpan; a DBNull value throws an InvalidCastException.
			DateTime createDate = (DateTime)row["CreatedDate"];
			DateTime modifiedDate = (DateTime)row["ModifiedDate"];
			TimeSpan creatTime = (TimeSpan)row["CreatedTime"];
			TimeSpan modifyTime = (TimeSpan)row["ModifiedTime"];

			string strTenantId = "";

			try
			{
				// If the row has no TenantID column, the error is logged and the tenant stays "".
				strTenantId = row["TenantID"].ToString();
			}
			catch (Exception ex)
			{
				Log.WriteError(Log.AddRowData("row", row, true, true), ex);
			}

			// An empty name yields null instead of a ReportInfo, so callers must handle null.
			if (reportName != "")
			{
				ReportInfo ri =
					new ReportInfo(reportName, false, createDate.Add(creatTime), modifiedDate.Add(modifyTime));
				ri.SetTenantID(strTenantId);

				Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "Db2Driver", "GetReportInfo",
					LogCommand.AddVariableBaseDesc, "ri", ri, false);

				return ri;
			}
			else
			{
				Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "Db2Driver", "GetReportInfo");

				return null;
			}
		}

		/// <summary>
		/// Pull constraints from database.
		/// </summary>
		/// <param name="tablesToMeet">tables to meet.</param>
		/// <param name="resultConstraints">Result constraints.</param>
		protected override void PullConstraintsFromDb(
			Dictionary<string, Table> tablesToMeet, Dictionary<string, Constraint> resultConstraints)
		{
			// The connection is disposed when this block ends, which also closes the reader's
			// source.
			using (IDbConnection conn = ConnectionOpened)
			{
				// REFERENCES is quoted because it is a reserved word in SQL. The catalog table
				// holds one row per foreign key.
				IDbCommand cmd = SqlToolkit.CreateCommand(this, conn, "SELECT * FROM SYSCAT.\"REFERENCES\"", null);
				Log.WriteToLog(LogArea.Database, LogCommand.AddIDbCommandData, "command", cmd);

				using (IDataReader reader = cmd.ExecuteReader())
				{
					try
					{
						while (reader.Read())
						{
							Table t1, t2;
							// Builds keys shaped like [SCHEMA].[TABLE] from the catalog values,
							// trimming blank padding, so they can be matched against the keys of
							// tablesToMeet.
							string tableKey1 =
								string.Format("[{0}].[{1}]", ((string)reader["TABSCHEMA"]).Trim(), ((string)reader["TABNAME"]).Trim());
							string tableKey2 =
								string.Format(
									"[{0}].[{1}]", ((string)reader["REFTABSCHEMA"]).Trim(), ((string)reader["REFTABNAME"]).Trim());
							
							// A reference is kept only when both the child table and the parent
							// table are among the requested tables.
							if (!(tablesToMeet.TryGetValue(tableKey1, out t1) && tablesToMeet.TryGetValue(tableKey2, out t2)))
								continue;
							
							// The whole trimmed column-name text from the catalog is used as a
							// single column name in the field key.
							string fieldKey1 = string.Format("{0}.[{1}]", tableKey1, ((string)reader["FK_COLNAMES"]).Trim());
							string fieldKey2 = string.Format("{0}.[{1}]", tableKey2, ((string)reader["PK_COLNAMES"]).Trim());

							// Skips pairs already recorded before spending time on column lookups.
							if (resultConstraints.ContainsKey(Constraint.GetConstraintKey(fieldKey1, fieldKey2)))
								continue;

							Column c1 = DbToolkit.FindMatchingColumn(fieldKey1, t1);
							Column c2 = DbToolkit.FindMatchingColumn(fieldKey2, t2);

							// Skipped when either side has no matching column in its Table.
							if (c1 == null || c2 == null)
								continue;

							Constraint constraint = new Constraint(c1, c2);
							resultConstraints[constraint.Key] = constraint;
						}
					}
					catch (Exception e)
					{
						// Any failure while reading is logged and ends the loop; constraints
						// already added stay in resultConstraints.
						Log.WriteError("", e);
					}
				}
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Passes a null connection string to the base constructor.
		/// </summary>
		public Db2Driver()
			: this(null)
		{ }

		public Db2Driver(string newConnectionString)
			: base(newConnectionString)
		{
			// The returned version is not stored here.
			DetectVersion();

			#region SQL types mapping

			// Each instance gets a fresh map, keyed by DB2 type names. CLOB maps to VarChar, and
			// the GRAPHIC family maps to Image.
			NativeToInternalTypesMap = new System.Collections.Hashtable();

			NativeToInternalTypesMap.Add("DATALINK", SqlType.Unknown);
			NativeToInternalTypesMap.Add("TIME", SqlType.DateTime);
			NativeToInternalTypesMap.Add("DATE", SqlType.DateTime);
			NativeToInternalTypesMap.Add("TIMESTAMP", SqlType.TimeStamp);
			NativeToInternalTypesMap.Add("CHAR", SqlType.Char);
			NativeToInternalTypesMap.Add("VARCHAR", SqlType.VarChar);
			NativeToInternalTypesMap.Add("CLOB", SqlType.VarChar);
			NativeToInternalTypesMap.Add("GRAPHIC", SqlType.Image);
			NativeToInternalTypesMap.Add("VARGRAPHIC", SqlType.Image);
			NativeToInternalTypesMap.Add("DBCLOB", SqlType.Image);
			NativeToInternalTypesMap.Add("BLOB", SqlType.VarBinary);
			NativeToInternalTypesMap.Add("REAL", SqlType.Float);
			NativeToInternalTypesMap.Add("DOUBLE", SqlType.Double);
			NativeToInternalTypesMap.Add("SMALLINT", SqlType.Int16);
			NativeToInternalTypesMap.Add("INTEGER", SqlType.Int32);
			NativeToInternalTypesMap.Add("BIGINT", SqlType.Int64);
			NativeToInternalTypesMap.Add("DECIMAL", SqlType.Decimal);
			NativeToInternalTypesMap.Add("fallback for a nonexistent type", SqlType.Unknown);

			#endregion
		}
		#endregion

		public override string DateTimeNow()
		{
			// CURRENT_DATE carries no time of day.
			return "CURRENT_DATE";
		}

		public override System.Data.SqlDbType ConvertToDbType(System.Type t)
		{
			// Throws for every type passed in.
			throw new Exception("Not Supported");
		}

        public override string GetYearAndWeekExpression(string expression)
        {
            // FirstDayOfWeek counts Sunday as 0 and Monday as 1, so the offset is 1 for a
            // Sunday-first culture, 0 for Monday-first and −5 for Saturday-first. A non-zero
            // offset moves the date by that many days before the year and week are taken.
            int weekDayOffset = 1 - (int)AdHocSettings.Culture.DateTimeFormat.FirstDayOfWeek;
            if (weekDayOffset != 0)
            {
                expression = GetDateAdd(expression, weekDayOffset, "day");
            }
            // Builds "year:week" with the week zero-padded to two digits: a week below 10, such as
            // 7, gets '0' prepended to give "…:07", while 12 stays "…:12". The year is taken from
            // the shifted date.
            return GetConcatStringsExpression(
                GetToStringExpression(GetDatePartExpression("year", expression)),
                "':'",
                string.Format("CASE WHEN {0}<10 THEN {1} ELSE {2} END",
                    GetWeekNumberExpression(expression),
                    GetConcatStringsExpression("'0'", GetToStringExpression(GetWeekNumberExpression(expression))),
                    GetToStringExpression(GetWeekNumberExpression(expression))));
        }
	}
}
