/*
 * Adapts the ODBC driver base to Pervasive SQL: it builds report commands, reads table, view and
 * column metadata, and supplies SQL fragments in this engine's dialect. Report and totals commands
 * start as parameterised SQL from the base class; InlineParameters then writes the parameter
 * values into the text as quoted literals, and only the parameters that were not used are bound to
 * the command. Schema reads go through the ODBC GetSchema collections. Native type names are
 * lower-cased and resolved through the map filled in the constructor, so those keys must stay
 * lower-case. Date, string and TOP N helpers build on one another, and several of them return
 * format templates that still hold {0} when the expression is null.
 */
namespace Teltera.AdHoc.Database
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Text;
    using Teltera.AdHoc.Toolkits;

    [Serializable]
    public class PervasiveSQLDriver : OdbcDriver
    {
        /// <summary>
        /// Static, so one table is shared by every instance of this driver; it is built on first
        /// read of TypeGroups.
        /// </summary>
        private static Hashtable typeGroups;
        /// <summary>
        /// Maps table of TypeGroups
        /// </summary>
        protected override Hashtable TypeGroups
        {
            // Built lazily on first access. Each broad type group maps to the single concrete type
            // that stands for it here; for example, Date, Time and DateTime all resolve to
            // SqlType.DateTime, and None and Other both resolve to Unknown.
            get
            {
                if (typeGroups == null)
                {
                    typeGroups = new Hashtable();
                    typeGroups[SqlTypeGroup.Boolean] = SqlType.Boolean;
                    typeGroups[SqlTypeGroup.Numeric] = SqlType.Int64;
                    typeGroups[SqlTypeGroup.Real] = SqlType.Double;
                    typeGroups[SqlTypeGroup.Money] = SqlType.Decimal;
                    typeGroups[SqlTypeGroup.DateTime] = SqlType.DateTime;
                    typeGroups[SqlTypeGroup.Date] = SqlType.DateTime;
                    typeGroups[SqlTypeGroup.Time] = SqlType.DateTime;
                    typeGroups[SqlTypeGroup.String] = SqlType.VarCharMax;
                    typeGroups[SqlTypeGroup.Binary] = SqlType.VarBinaryMax;
                    typeGroups[SqlTypeGroup.None] = SqlType.Unknown;
                    typeGroups[SqlTypeGroup.Other] = SqlType.Unknown;
                }
                return typeGroups;
            }
        }


        public override IDbCommand GenerateCommand(ref Report report, bool grandTotalCommand)
        {
            Log.WriteToLog(new object[] { LogArea.Database, LogCommand.AddMethodCallNote, "PervasiveSQLDriver", "GenerateCommand", LogCommand.AddVariableBaseDesc, "grandTotalCommand", grandTotalCommand, true, LogCommand.AddReportData, "report", report });

            // GenerateSQL fills sqlStatement through its ref parameter and the parameter list
            // through its out parameter.
            string sqlStatement = null;
            IList parms;
            GenerateSQL(ref report, true, ref sqlStatement, out parms, grandTotalCommand);
            // workaround for Pervasive SQL driver
            sqlStatement = InlineParameters(sqlStatement, ref parms);
            // The statement now holds literal values for every placeholder that was inlined, so
            // only the parameters that remain are bound; the timeout comes from the preview
            // setting.
            var command = Teltera.AdHoc.Toolkits.SqlToolkit.CreateCommand(this, AdHocSettings.PreviewTimeout, null, sqlStatement, parms);

            Log.WriteToLog(new object[] { LogArea.Database, LogCommand.AddMethodExitNote, "PervasiveSQLDriver", "GenerateCommand", LogCommand.AddIDbCommandData, "command", command });
            return command;
        }

        public override IDbCommand GenerateTotalsCommand(ref Report report, int firstIgnored)
        {
            Log.WriteToLog(new object[] { LogArea.Database, LogCommand.AddMethodCallNote, "PervasiveSQLDriver", "GenerateTotalsCommand", LogCommand.AddVariableBaseDesc, "firstIgnored", firstIgnored, true, LogCommand.AddReportData, "report", report });

            string sqlStatement = null;
            IList parms;
            GenerateTotalsSQL(ref report, true, ref sqlStatement, out parms, firstIgnored);
            // The totals SQL can come back null, for example when there is nothing to total. The
            // method returns null before InlineParameters runs, because splitting a null string
            // would throw.
            if (sqlStatement == null)
            {
                return null;
            }

            // workaround for Pervasive SQL driver
            sqlStatement = InlineParameters(sqlStatement, ref parms);
            var command = Teltera.AdHoc.Toolkits.SqlToolkit.CreateCommand(this, AdHocSettings.PreviewTimeout, null, sqlStatement, parms);

            Log.WriteToLog(new object[] { LogArea.Database, LogCommand.AddMethodExitNote, "PervasiveSQLDriver", "GenerateTotalsCommand", LogCommand.AddIDbCommandData, "command", command });
            return command;
        }

        /// <summary>
        /// replaces the placeholders outside string literals with quoted parameter values in a single pass
        /// </summary>
        private static string InlineParameters(string sqlStatement, ref IList parms)
        {
            // Splitting on the apostrophe puts text outside string literals at even indexes and
            // literal contents at odd indexes. An escaped quote ('') yields an empty even segment,
            // so the parity still holds. For example, "a = ? AND b = 'x?'" splits into ["a = ? AND
            // b = ", "x?", ""], and only the first ? is replaced.
            string[] splitted = sqlStatement.Split('\'');
            int consumed = 0;
            // Only even segments are scanned, so a ? inside a literal is never treated as a
            // placeholder.
            for (int i = 0; i < splitted.Length; i += 2)
            {
                var builder = new StringBuilder();
                foreach (char c in splitted[i])
                {
                    // Placeholders are matched to parameters strictly in order. If there are more
                    // ? marks than parameters, the extra ones are left as they are.
                    if (c == '?' && consumed < parms.Count)
                    {
                        // Quotes inside the value are doubled so that the inlined literal stays
                        // well formed; a value of O'Brien becomes 'O''Brien'.
                        string value = ((IDataParameter)parms[consumed]).Value.ToString().Replace("'", "''");
                        builder.Append('\'').Append(value).Append('\'');
                        consumed++;
                    }
                    else
                    {
                        builder.Append(c);
                    }
                }
                splitted[i] = builder.ToString();
            }
            // The first consumed parameters have been written into the text, so only the
            // parameters after them are kept to be bound. The list is replaced only when at least
            // one placeholder was inlined.
            if (consumed > 0)
            {
                var parmsNew = new List<object>();
                for (int i = consumed; i < parms.Count; i++)
                {
                    parmsNew.Add(parms[i]);
                }
                parms = parmsNew;
            }
            // Joining on the apostrophe puts back the quotes that Split removed, around each
            // literal.
            return String.Join("'", splitted);
        }

        protected override List<Table> PullTablesFromDb(List<string> toPullNoAlias, HashSet<string> addedDatasources)
        {
            // Columns are grouped per table, under a key made of the lower-cased schema and table
            // name joined by the \x07 character, so that lookups later do not depend on case.
            var tables = new Dictionary<string, List<Column>>();

            DataTable columns;
            // The using block disposes the connection once the Columns collection has been read.
            using (var connection = (System.Data.Odbc.OdbcConnection)ConnectionOpened)
            {
                columns = connection.GetSchema("Columns");
            }
            foreach (DataRow row in columns.Rows)
            {
                var schemaNameOriginal = (string)row["TABLE_QUALIFIER"];
                // Names are lower-cased and then title-cased, so CUSTOMERS becomes Customers. The
                // same step is applied to table names below so that displayed names match.
                var schemaName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(schemaNameOriginal.ToLower());

                var tableNameOriginal = (string)row["TABLE_NAME"];
                var tableName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(tableNameOriginal.ToLower());

                string tableFullName = schemaName.ToLowerInvariant() + "\x07" + tableName.ToLowerInvariant();

                List<Column> tableColumns;
                if (!tables.TryGetValue(tableFullName, out tableColumns))
                {
                    tableColumns = new List<Column>();
                    tables.Add(tableFullName, tableColumns);
                }

                // The native type name is lower-cased to match the lower-case keys that the
                // constructor puts in NativeToInternalTypesMap.
                var tdnative = GetSqlTypeByDbType(((string)row["TYPE_NAME"]).ToLower());
                var columnNameOriginal = (string)row["COLUMN_NAME"];
                var columnName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(columnNameOriginal.ToLower());
                var column = new Column(columnName, tdnative);
                tableColumns.Add(column);
            }

            var toReturn = new List<Table>();
            DataTable allTables;
            DataTable allViews;
            using (var connection = (System.Data.Odbc.OdbcConnection)ConnectionOpened)
            {
                allTables = connection.GetSchema("Tables");
                allViews = connection.GetSchema("Views");
            }

            foreach (DataRow row in allTables.Rows)
            {
                var tableType = (string)row["TABLE_TYPE"];
                // System tables, and rows that CheckTable rejects, are left out of the result.
                if (tableType == "SYSTEM TABLE" || !CheckTable(row))
                {
                    continue;
                }

                var tableNameOriginal = (string)row["TABLE_NAME"];
                var tableName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(tableNameOriginal.ToLower());
                var tdname = (string)row["TABLE_QUALIFIER"];
                var schemaName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(tdname.ToLower());
                var table = new Table(tableName, schemaName);
                var tableFullName = table.FullName;
                // addedDatasources removes duplicates by full name across calls and within this
                // one. Tables are handled before views, so a view whose full name matches an
                // already added table is skipped.
                if (!addedDatasources.Contains(tableFullName))
                {
                    List<Column> tableColumns;
                    // The key is rebuilt in the same form as in the first loop, so that the
                    // columns gathered there can be attached; a table with no matching column rows
                    // is still returned, with no columns.
                    if (tables.TryGetValue(table.Schema.ToLowerInvariant() + "\x07" + table.Name.ToLowerInvariant(), out tableColumns))
                    {
                        foreach (var column in tableColumns)
                        {
                            table.RealColumns.Add(column.Name, column);
                        }
                    }
                    toReturn.Add(table);   
                    addedDatasources.Add(tableFullName);
                }
            }

            foreach (DataRow row in allViews.Rows)
            {
                if (!CheckTable(row))
                {
                    continue;
                }

                var tableNameOriginal = (string)row["TABLE_NAME"];
                var tableName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(tableNameOriginal.ToLower());
                var tdname = (string)row["TABLE_QUALIFIER"];
                var schemaName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(tdname.ToLower());
                var table = new Table(tableName, schemaName);
                // Same handling as for tables, except that the object is marked as a view; the
                // system-table filter is not applied to views.
                table.Type = TableType.View;
                var tableFullName = table.FullName;
                if (!addedDatasources.Contains(tableFullName))
                {
                    List<Column> tableColumns;
                    if (tables.TryGetValue(table.Schema.ToLowerInvariant() + "\x07" + table.Name.ToLowerInvariant(), out tableColumns))
                    {
                        foreach (var column in tableColumns)
                        {
                            table.RealColumns.Add(column.Name, column);
                        }
                    }
                    toReturn.Add(table);
                    addedDatasources.Add(tableFullName);
                }
            }

            return toReturn;
        }
        
        public override Column[] GetColumns(Table table)
        {
            Log.WriteToLog(new object[] { LogArea.Database, LogCommand.AddMethodCallNote, "PervasiveSQLDriver", "GetColumns", LogCommand.AddTableData, "table", table, false });

            ArrayList columnArray = new ArrayList();
            // When the table already holds columns, for example those attached by
            // PullTablesFromDb, they are used and no schema query is made.
            if (table.RealColumns.Count > 0)
            {
                columnArray.AddRange(table.RealColumns);
            }
            else
            {
                DataTable columns;
                using (System.Data.Odbc.OdbcConnection connection = (System.Data.Odbc.OdbcConnection)ConnectionOpened)
                {
                    columns = connection.GetSchema("Columns");
                }
                foreach (DataRow row in columns.Rows)
                {
                    var curSchemaName = (string)row["TABLE_QUALIFIER"];
                    curSchemaName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(curSchemaName.ToLower());

                    var curTableName = (string)row["TABLE_NAME"];
                    curTableName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(curTableName.ToLower());

                    // The whole Columns collection is read and filtered here. Schema and table
                    // names are compared lower-cased, so the match ignores case.
                    if ((curSchemaName.ToLower() != table.Schema.ToLower()) ||
                        (curTableName.ToLower() != table.Name.ToLower()))
                    {
                        continue;
                    }
                
                    SqlType tdnative = this.GetSqlTypeByDbType(((string)row["TYPE_NAME"]).ToLower());
                    var columnName = (string)row["COLUMN_NAME"];
                    columnName = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(columnName.ToLower());
                    Column column = new Column(columnName, tdnative);
                    columnArray.Add(column);
                }
            }

            Column[] toReturn = (Column[])columnArray.ToArray(typeof(Column));
            Log.WriteToLog(new object[] { LogArea.Database, LogCommand.AddMethodExitNote, "PervasiveSQLDriver", "GetColumns", LogCommand.AddArrayBaseDesc, "toReturn", toReturn, false, false });
            return toReturn;
        }

        /// <summary>
        /// helper method 
        /// </summary>
        private static string ReplaceFirst(string target, string toFind, string replacement)
        {
            // Ordinal search: only the first exact, case-sensitive occurrence is replaced, and the
            // target is returned unchanged when toFind does not occur in it.
            int index = target.IndexOf(toFind, StringComparison.Ordinal);
            if (index < 0)
                return target;
            return target.Substring(0, index) + replacement + target.Substring(index + toFind.Length);
        }

        /// <summary>
        /// adds TOP N directive to select specified first n records
        /// </summary>
        /// <param name="sql">sql statement</param>
        /// <param name="n">the number of records</param>
        public override string GetTopNSql(string sql, int n)
        {

            Log.WriteToLog(new object[] { LogArea.Database, LogCommand.AddMethodCallNote, "PervasiveSQLDriver", "GetTopNSql", LogCommand.AddStringValue, "sql", sql });

            // A lower-cased copy is searched so that the match ignores case, while the pattern is
            // then cut from the original string to keep its casing for the later replacement.
            var temp = sql.ToLowerInvariant();
            int index = temp.IndexOf("select distinct", StringComparison.Ordinal);
            int index2 = temp.IndexOf("select", StringComparison.Ordinal);
            if (index < 0 && index2 < 0)
            {
                Log.WriteToLog(new object[] { LogArea.Database, LogCommand.AddMethodExitNote, "PervasiveSQLDriver", "GetTopNSql" });
                return sql;
            }

            int startIndex;
            int length;
            // Whichever keyword comes first is used. When the statement opens with "select
            // distinct", both indexes are equal, so the longer pattern is chosen and TOP lands
            // after DISTINCT.
            if (index < 0 || (index2 >= 0 && index2 < index))
            {
                startIndex = index2;
                length = "select".Length;
            }
            else
            {
                startIndex = index;
                length = "select distinct".Length;
            }
            string pattern = sql.Substring(startIndex, length);

            // The four characters after the keyword are examined to detect an existing TOP clause;
            // the fourth character must not be a letter or digit, so a column named "topic" is not
            // treated as TOP.
            var afterSelect = sql.Substring(sql.IndexOf(pattern, StringComparison.Ordinal) + pattern.Length).Trim().Substring(0, 4).ToLower();
            if (afterSelect.StartsWith("top") && !Char.IsLetterOrDigit(afterSelect[3]))
            {
                // Any existing "TOP <digits>" is cut out. For "SELECT TOP 10 a FROM t" with n = 5,
                // the text from index 7 to 13 is removed, giving "SELECT  a FROM t", and the
                // replacement below then yields "SELECT TOP 5  a FROM t". If no digits follow TOP,
                // or the digits run to the end, the SQL is returned unchanged.
                index = temp.IndexOf("top", StringComparison.Ordinal);
                int i = index + 3;
                while (i < sql.Length && !Char.IsDigit(sql[i])) 
                { 
                    i++; 
                }
                if (i >= sql.Length)
                    return sql;
                else
                {
                    while (i < sql.Length && char.IsDigit(sql[i])) { i++; }
                    if (i >= sql.Length)
                        return sql;
                    else
                        sql = sql.Substring(0, index) + sql.Substring(i);
                }
            }

            // TOP n goes right after the first occurrence of the chosen keyword.
            var toReturn = ReplaceFirst(sql, pattern, pattern + " TOP " + n);
            Log.WriteToLog(new object[] { LogArea.Database, LogCommand.AddMethodExitNote, "PervasiveSQLDriver", "GetTopNSql", LogCommand.AddStringValue, "result", toReturn });
            return toReturn;
        }

        public override string GetSqlName(Table table)
        {
            // Only the table name is quoted; the schema is not included.
            return string.Format("\"{0}\"", table.Name);
        }

        public override string GetSqlName(Column column)
        {
            // Columns are qualified by their table name, each part wrapped in double quotes.
            return string.Format("\"{0}\".\"{1}\"", column.Table.Name, column.NameForSqlQuery);
        }

        public override string GenerateSqlSafetyDescription(string description)
        {
            return "\"" + description + "\"";
        }

        public override string GetStringConst(string stringConst)
        {
            // Quotes are doubled inside the literal, so it's becomes 'it''s'.
            return "'" + stringConst.Replace("'", "''") + "'";
        }

        public override string StringToSqlName(string str)
        {
            return GenerateSqlSafetyDescription(str);
        }
        public override string StringToSqlNameBySafetyDescription(string str)
        {
            return this.StringToSqlName(str);
        }

        public override string GetToStringExpression(string expression)
        {
            // A null expression returns the template with {0} still in it, for callers to format
            // later.
            if (expression == null)
                return "CAST({0} AS char)";
            else
                return string.Format("CAST({0} AS char)", expression);
        }

        public override string GetDatePartExpression(string part, string expression)
        {
            string retexp;

            // Any part other than "date" becomes a function call named after the part, so "month"
            // gives MONTH({0}). For "date", a date is rebuilt from its year, month and day.
            if (part.ToLower() != "date")
                retexp = String.Format("{0}({{0}})", part.ToUpper(System.Globalization.CultureInfo.InvariantCulture));
            else
                retexp = GetCreateDateExpression("YEAR({0})", "MONTH({0})", "DAY({0})");

            // With "date", the template holds {0} in three places, and this single Format call
            // fills all of them with the same expression.
            if (expression != null)
                retexp = String.Format(retexp, expression);
            return retexp;
        }

        public override string GetDateNameExpression(string part, string expression)
        {
            // For example, "month" gives MONTHNAME({0}), which is formatted with the expression
            // when one is given.
            string retexp = String.Format("{0}NAME({{0}})", part.ToUpper());

            if (expression == null)
                return retexp;
            return String.Format(retexp, expression);
        }

        public override string GetDateExpression(DateTime date)
        {
            // The value is written as a literal in the yyyy-MM-dd HH:mm:ss shape and cast back to
            // datetime.
            return "CAST('" + date.ToString("yyyy-MM-dd HH:mm:ss") + "' as datetime)";
        }

        public override string GetCreateDateExpression(string yearExp, string monthExp, string dayExp)
        {
            string yearExpression = GetToStringExpression(yearExp);
            string monthExpression = GetToStringExpression(monthExp);
            string dayExpression = GetToStringExpression(dayExp);
            // Each part is cast to char and joined with dashes. When called with YEAR({0}) and
            // similar arguments, the {0} markers are still there after the final Format, because
            // Format does not re-read the text of its arguments.
            string dateExpression = "CONCAT(" + yearExpression + ",'-'," + monthExpression + ",'-'," + dayExpression + ")";

            return String.Format("CAST({0} as DATETIME)", dateExpression);
        }

        public override string GetWeekNumberExpression(string expression)
        {
            return String.Format("WEEK({0})", expression);
        }

        public override string GetQuarterNumberExpresion(string expression)
        {
            // The quarter is (month - 1) / 3 + 1; with integer division, month 5 gives 4 / 3 + 1 =
            // 2. The result is year and quarter joined by a dash.
            string month = GetDatePartExpression("MONTH", expression);
            string year = GetDatePartExpression("YEAR", expression);
            if (!string.IsNullOrEmpty(month) && !string.IsNullOrEmpty(year))
                return GetToStringExpression(year) + "+ '-' +" + GetToStringExpression(String.Format("(({0}-1)/3+1)", month));
            else
                return "";
        }

        internal override DBMS TargetDBMS
        {
            get { return DBMS.PervasiveSQL; }
        }

        protected override string GetColumnCommandTemplate(string table, string column, bool emptyResult)
        {
            // Placeholder {1} is the column and {0} the table. With emptyResult, WHERE 1=0 returns
            // the column structure without any rows.
            return string.Format("SELECT {1} FROM {0}" + (emptyResult ? " WHERE 1=0" : "")
                , GetClearSchemaObjectName(table)
                , GetClearSchemaObjectName(column));
        }

        internal override string AddColumnCommandTemplate(string table, string column, string definition)
        {
            // Only the table name is quoted; the column and its definition are inserted as given.
            return string.Format("ALTER TABLE \"{0}\" ADD {1} {2}", table, column, definition);
        }

        protected override string GetClearSchemaObjectName(string obj)
        {
            return Driver.GetClearSchemaObjectName(obj, '[', ']');
        }

        internal override string GetLocalTempTableName(string tableName, string uid)
        {
            // For example, Orders with uid abc gives #Orders_abc.
            return string.Format("#{0}_{1}", tableName, uid);
        }

        protected override string GetCreateTempTableCommand(string tableName, string fieldsList, bool isLocalTemp)
        {
            // The same statement is produced whatever the value of isLocalTemp.
            return string.Format("CREATE TABLE {0} ({1});", GetClearSchemaObjectName(tableName), fieldsList);
        }

        #region EF repo support

        public override IDbCommand GetUpdateReportCommand(string tableName, string reportName, string tenantId, string xml)
        {
            // The ? placeholders are positional, so the SqlParam arguments must follow the order
            // of the ? marks: xml, tenant, name. The tenant is compared upper-cased on both sides,
            // so the match ignores case.
            var sql = "UPDATE " + tableName + " SET Xml = ?, ModifiedDate = NOW() WHERE UPPER(" + ReportTableColumn.TenantID + ") = UPPER(?) AND Name = ?";
            return Teltera.AdHoc.Toolkits.SqlToolkit.CreateCommand(this, sql, new SqlParam("@xml", xml), new SqlParam("@tenantId", tenantId), new SqlParam("@reportName", reportName));
        }

        public override IDbCommand GetCreateReportCommand(string tableName, string reportName, string tenantId, string xml)
        {
            var sql = "INSERT INTO " + tableName + " (Name, Xml, " + ReportTableColumn.TenantID + ", ModifiedDate, CreatedDate) VALUES (?, ?, ?, NOW(), NOW())";
            return Teltera.AdHoc.Toolkits.SqlToolkit.CreateCommand(this, sql, new SqlParam("@reportName", reportName), new SqlParam("@xml", xml), new SqlParam("@tenantId", tenantId));
        }

        public override IDbCommand GetUpdateReportCommand(string tableName, string reportName, string xml)
        {
            // Overloads without a tenant work on rows whose tenant column holds the empty string.
            var sql = "UPDATE " + tableName + " SET Xml = ?, ModifiedDate = NOW() WHERE " + ReportTableColumn.TenantID + " = '' AND Name = ?";
            return Teltera.AdHoc.Toolkits.SqlToolkit.CreateCommand(this, sql, new SqlParam("@xml", xml), new SqlParam("@reportName", reportName));
        }

        public override IDbCommand GetCreateReportCommand(string tableName, string reportName, string xml)
        {
            // Rows created without a tenant get an empty tenant value, which the tenantless
            // update, delete and load commands match.
            var sql = "INSERT INTO " + tableName + " (Name, Xml, ModifiedDate, CreatedDate, " + ReportTableColumn.TenantID + ") VALUES (?, ?, NOW(), NOW(), '')";
            return Teltera.AdHoc.Toolkits.SqlToolkit.CreateCommand(this, sql, new SqlParam("@reportName", reportName), new SqlParam("@xml", xml));
        }

        public override IDbCommand GetLoadReportSetCommand(string tableName, string reportName)
        {
            var sql = "SELECT TelteraAdHocReportsID, Name, Xml, CreatedDate, ModifiedDate, " + ReportTableColumn.TenantID + ", ReportSourceID FROM " + tableName + " WHERE Name = ?";
            return Teltera.AdHoc.Toolkits.SqlToolkit.CreateCommand(this, sql, new SqlParam("@reportName", reportName));
        }

        public override IDbCommand GetLoadReportSetCommand(string tableName, string reportName, string tenantID)
        {
            // The placeholder order here is name first and tenant second, which is the reverse of
            // the update and delete commands.
            var sql = "SELECT TelteraAdHocReportsID, Name, Xml, CreatedDate, ModifiedDate, " + ReportTableColumn.TenantID + ", ReportSourceID FROM " + tableName + " WHERE Name = ? AND UPPER(TenantID) = UPPER(?)";
            return Teltera.AdHoc.Toolkits.SqlToolkit.CreateCommand(this, sql, new SqlParam("@reportName", reportName), new SqlParam("@tenantID", tenantID));
        }

        public override IDbCommand GetDeleteReportSetCommand(string tableName, string reportName)
        {
            var sql = "DELETE FROM " + tableName + " WHERE " + ReportTableColumn.TenantID + " = '' AND Name = ?";
            return Teltera.AdHoc.Toolkits.SqlToolkit.CreateCommand(this, sql, new SqlParam("@reportName", reportName));
        }

        public override IDbCommand GetDeleteReportSetCommand(string tableName, string reportName, string tenantId)
        {
            var sql = "DELETE FROM " + tableName + " WHERE UPPER(" + ReportTableColumn.TenantID + ") = UPPER(?) AND Name = ?";
            return Teltera.AdHoc.Toolkits.SqlToolkit.CreateCommand(this, sql, new SqlParam("@tenantId", tenantId), new SqlParam("@reportName", reportName));
        }

        public override IDbCommand GetListReportsCommand(string tableName, DateTime lastModified, string tenantId)
        {
            // Returns reports changed after lastModified that belong to the tenant, ignoring case,
            // or to the shared _global tenant, ordered by name.
            var sql = "SELECT TelteraAdHocReportsID, Name, Xml, CreatedDate, ModifiedDate, " + ReportTableColumn.TenantID + ", ReportSourceID, Thumbnail, Form FROM " + tableName + " WHERE " + ReportTableColumn.ModifiedDate + " > ? AND (UPPER(TenantID) = UPPER(?) OR TenantID = '_global') ORDER BY Name";
            return Teltera.AdHoc.Toolkits.SqlToolkit.CreateCommand(this, sql, new SqlParam("@lastModified", lastModified), new SqlParam("@tenantId", tenantId));
        }

        [Obsolete("Use GetListReportsCommand instead.")]
        public override string GetGetReportSQL(string tableName)
        {
            return "SELECT TelteraAdHocReportsID, Name, Xml, CreatedDate, ModifiedDate, " + ReportTableColumn.TenantID + ", ReportSourceID FROM " + tableName + " ORDER BY Name";
        }

        #endregion

        public override string DateTimeNow()
        {
            return "NOW()";
        }

        public PervasiveSQLDriver(string newConnectionString)
            : base(newConnectionString)
        {
            Log.WriteToLog(new object[] { LogArea.Database, LogCommand.AddMethodCallNote, "PervasiveSQLDriver", "PervasiveSQLDriver_con", LogCommand.AddStringValue, "newConnectionString", Utility.ConcealString(newConnectionString) });

            // The schema name defaults to empty, and the native type map is replaced with the
            // Pervasive type names below.
            IsPsqlDriver = true;
            DefaultSchemaName = "";
            
            // Keys are lower-case because every lookup lower-cases the native name first. Each
            // unsigned type maps to the same type as its signed counterpart.
            NativeToInternalTypesMap = new Hashtable();

            //Integers
            NativeToInternalTypesMap.Add("tinyint", SqlType.SByte);
            NativeToInternalTypesMap.Add("utinyint", SqlType.SByte);
            NativeToInternalTypesMap.Add("smallint", SqlType.Int16);
            NativeToInternalTypesMap.Add("usmallint", SqlType.Int16);
            NativeToInternalTypesMap.Add("integer", SqlType.Int32);
            NativeToInternalTypesMap.Add("uinteger", SqlType.Int32);
            NativeToInternalTypesMap.Add("bigint", SqlType.Int64);
            NativeToInternalTypesMap.Add("ubigint", SqlType.Int64);
            NativeToInternalTypesMap.Add("bit", SqlType.Boolean);

            //Real
            NativeToInternalTypesMap.Add("float", SqlType.Float);
            NativeToInternalTypesMap.Add("double", SqlType.Double);
            NativeToInternalTypesMap.Add("real", SqlType.Double);

            //Date and Time
            NativeToInternalTypesMap.Add("date", SqlType.DateTime);
            NativeToInternalTypesMap.Add("timestamp", SqlType.DateTime);
            NativeToInternalTypesMap.Add("time", SqlType.DateTime);

            //Text
            NativeToInternalTypesMap.Add("char", SqlType.Char);
            NativeToInternalTypesMap.Add("varchar", SqlType.VarCharMax);
            NativeToInternalTypesMap.Add("binary", SqlType.VarBinaryMax);
            NativeToInternalTypesMap.Add("longvarbinary", SqlType.VarBinaryMax);
            NativeToInternalTypesMap.Add("longvarchar", SqlType.VarCharMax);
            NativeToInternalTypesMap.Add("decimal", SqlType.Decimal);
            NativeToInternalTypesMap.Add("numeric", SqlType.Decimal);
            NativeToInternalTypesMap.Add("fallback for a nonexistent type", SqlType.Unknown);
        }

        public override string GetYearAndWeekExpression(string expression)
        {
            // DayOfWeek counts Sunday as 0, so the correction is 1 for Sunday, 0 for Monday and -5
            // for Saturday. When it is not zero, the date is shifted by that many days before the
            // year and week are taken.
            int correction = (1 - (int)AdHocSettings.Culture.DateTimeFormat.FirstDayOfWeek);
            if (correction != 0)
            {
                expression = GetDateAdd(expression, correction, "day");
            }

            // Produces year:week, with weeks below 10 padded by a leading zero, so week 7 becomes
            // 07 and the values sort in order as text.
            return GetConcatStringsExpression(GetToStringExpression(GetDatePartExpression("year", expression)), "':'", "CASE WHEN " + GetWeekNumberExpression(expression) + "<10 THEN " + GetConcatStringsExpression("'0'", GetToStringExpression(GetWeekNumberExpression(expression))) + " ELSE " + GetToStringExpression(GetWeekNumberExpression(expression)) + " END");
        }
    }
}
