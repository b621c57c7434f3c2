/*
 * Builds the totals query for a report and holds the driver's constructor defaults and a set of
 * obsolete members that forward to newer ones. GenerateTotalsSQL first runs GenerateSQL with a
 * totals modifier to get the report's data query, then wraps that query as subquery q1 inside an
 * outer SELECT. In that SELECT each eligible field becomes one aggregate column, taken from
 * GetFieldTotalExpression or from a blank or "Total" placeholder. The outer query groups and
 * orders by the group-by columns that the totals modifier collected. GetFieldTotalExpression
 * changes the field's SubtotalFunctionKey while it works and puts the caller's value back before
 * it returns.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Linq;
using System.Text;
using System.Web.UI;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc.Database
{
    public abstract partial class Driver
    {
        /// <summary>
        /// Each Driver instance gets its own freshly generated GUID string, so the value differs
        /// between instances.
        /// </summary>
        private readonly string defaultInstance = Guid.NewGuid().ToString();
        /// <summary>
        /// Generated the same way as defaultInstance, but independently, so the two values are not
        /// equal.
        /// </summary>
        private readonly string defaultDatabase = Guid.NewGuid().ToString();

        /// <summary>
        /// Starts empty; nothing in this part of the class assigns it.
        /// </summary>
        internal string SupervisorSchemaCacheKey = "";

        #region Obsolete SharedCacheItem functionality

        [Obsolete()]
        public string CacheKeyBase
        {
            get
            {
                // Forwards to CurrentSchemaId.
                return CurrentSchemaId;
            }
        }
        [Obsolete()]
        public bool AlwaysGenerateAs
        {
            get
            {
                // Constant; no code path returns false.
                return true;
            }
        }

        #endregion

        #region Obsolete type maps

        [Obsolete("Use TypeToDbTypeMap instead")]
        public Hashtable SqlTypeToDbTypeMap { get; set; }

        #endregion

        private List<UserConstraintAction> userConstraintsActions = new List<UserConstraintAction>();

        #region Caching

        /// <summary>
        /// Default schema cache lifetime of one day.
        /// </summary>
        private TimeSpan schemaCachingTime = TimeSpan.FromDays(1);

        /// <summary>
        /// Default query cache lifetime of one minute, much shorter than the schema lifetime.
        /// </summary>
        private TimeSpan queryCachingTime = TimeSpan.FromMinutes(1);
        
        #endregion

        #region Constructors of Driver
        public Driver(string newConnectionString)
        {
            // The connection string is passed through Utility.ConcealString before it is logged,
            // rather than written to the log as given.
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "Driver", "Driver_con", LogCommand.AddStringValue, "newConnectionString", Utility.ConcealString(newConnectionString));
            ConnectionString = newConnectionString;
            // Schema name used when no other is set.
            defaultScemaName = "dbo";
            NativeTypesOverrides = new List<KeyValuePair<string, string>>();
            // Overrides are keyed by type name, so Decimal, Variant and VarChar map to explicit
            // native type definitions such as Decimal(32, 16).
            NativeTypesOverrides.Add(new KeyValuePair<string, string>("Decimal", "Decimal(32, 16)"));
            NativeTypesOverrides.Add(new KeyValuePair<string, string>("Variant", "sql_variant"));
            NativeTypesOverrides.Add(new KeyValuePair<string, string>("VarChar", "VarChar(MAX)"));
            // The map starts with a single entry, string to DbType.String.
            TypeToDbTypeMap = new Dictionary<Type, DbType>();
            TypeToDbTypeMap.Add(typeof (string), DbType.String);
        }

        /// <summary>
        /// Chains to the main constructor with a null connection string, so every default above is
        /// still set.
        /// </summary>
        public Driver() : this(null)
        {
        }

        public virtual string GetTextBracket()
        {
            // Base drivers delimit text with a single quote; a subclass can override this.
            return "'";
        }

        #endregion

        #region Group

        public SqlType GetAppropriateSqlTypeFromTypeGroup( SqlTypeGroup sqlTypeGroup )
        {
            // Looks the group up in TypeGroups and casts the result to SqlType.
            return (SqlType)TypeGroups[sqlTypeGroup];
        }

        #endregion

        #region Report Totals

        /// <summary>
        /// Returns the aggregate SQL for one field's subtotal, or null when the field's function is
        /// NONE, DEFAULT or NOT_SELECTED, when the field fails the sub-calculation filter, or when
        /// the function does not suit the field's type.
        /// </summary>
        private static string GetFieldTotalExpression(Field field, Report report, Driver driver)
        {
            string totalExpression = null;
            // Saved so the key can be restored after PrepareSubtotalFunction changes it; the key
            // on the field is the same after the call as before it.
            string oldSubtotalFunctionKey = field.SubtotalFunctionKey;
            PrepareSubtotalFunction(field, report);

            bool hasAdditionalFields = field.AdditionalFields.Length > 0;

            // A field passes when no filter regex is configured, or when neither its own column
            // name nor any additional field's column name matches that regex.
            bool passesSubCalculationFilter = string.IsNullOrEmpty(AdHocSettings.SubCalculationFilterRegex)
                || !((field.DbColumn != null && System.Text.RegularExpressions.Regex.IsMatch(field.DbColumn.Name, AdHocSettings.SubCalculationFilterRegex)) || (hasAdditionalFields && field.AdditionalFields.Any(f => System.Text.RegularExpressions.Regex.IsMatch(f.DbColumn.Name, AdHocSettings.SubCalculationFilterRegex))));

            bool isNotSelected = field.SubtotalFunctionKey == (string)SpecialFunctionKey.NOT_SELECTED;
            bool isDefault = field.SubtotalFunctionKey == (string)SpecialFunctionKey.DEFAULT;
            bool isNone = field.SubtotalFunctionKey == (string)StandardAggregateFunctionKey.NONE;

            if (passesSubCalculationFilter && !(isNone || isDefault || isNotSelected))
            {
                bool isExpressionFunction = field.SubtotalFunctionKey == (string)SpecialFunctionKey.EXPRESSION;
                SqlTypeGroup sqlTypeGroup = field.GetExpectedValueSqlTypeGroup(true, true);
                bool isNumeric = SqlToolkit.IsNumericSqlTypeGroup(sqlTypeGroup);
                bool hasCount = field.HasAnyOfFunctionKeys(StandardAggregateFunctionKey.COUNT, StandardAggregateFunctionKey.COUNT_DISTINCT);
                // Parsing with a null fallback gives non-null only when the key is a standard
                // aggregate.
                bool hasSimpleAggregateFunction = StandardAggregateFunctionKey.Parse(field.SubtotalFunctionKey, null) != null;
                bool isAllowedOnNonNumeric = BaseFunctionKey.IsEquals(field.SubtotalFunctionKey, StandardAggregateFunctionKey.COUNT, StandardAggregateFunctionKey.COUNT_DISTINCT);
                bool isAllowedOnVarchar = ((sqlTypeGroup == SqlTypeGroup.String) || (sqlTypeGroup == SqlTypeGroup.DateTime))
                                        && BaseFunctionKey.IsEquals(field.SubtotalFunctionKey, StandardAggregateFunctionKey.MIN, StandardAggregateFunctionKey.MAX);
                bool isAllowedOnDate = sqlTypeGroup == SqlTypeGroup.DateTime
                                        && BaseFunctionKey.IsEquals(field.SubtotalFunctionKey, StandardAggregateFunctionKey.AVG_DAYS_OLD, StandardAggregateFunctionKey.SUM_DAYS_OLD);
                // Keys that are not standard aggregates are always applicable. A standard key is
                // applicable only as COUNT or COUNT_DISTINCT, as MIN or MAX on string or date
                // fields, or as a days-old function on dates. For example, SUM on a string field
                // fails all of these tests, so it yields null unless the field is numeric or
                // carries a count function.
                bool isApplicableFunction = !hasSimpleAggregateFunction
                                            || isAllowedOnNonNumeric || isAllowedOnVarchar || isAllowedOnDate;

                if (isExpressionFunction)
                {
                    // Expression subtotals take their SQL from ProcessedSubtotalExpression and
                    // skip the type checks.
                    totalExpression = field.ProcessedSubtotalExpression;
                }
                else if (isNumeric || isApplicableFunction || hasCount)
                {
                    // Fields that have additional fields build their SQL with the parent report's
                    // TotalsFunction instead of the subtotal key.
                    if (hasAdditionalFields)
                        totalExpression = field.GetSQL(true, field.ParentReport.TotalsFunction, false, false, false, true);
                    else
                    {
                        // Variant is used when the field has no database column.
                        SqlType expectedType = field.DbColumn != null ? field.DbColumn.SqlType : SqlType.Variant;
                        IAggregateFunction baseAggregateFunction = AdHocSettings.AggregateFunctions[field.SubtotalFunctionKey];
                        string sqlSafetyDescription = field.DescriptionAsSqlNameBySafetyDescription;
                        // The aggregate is applied to the field's SQL-safe description, which is
                        // the column name the outer query sees in subquery q1.
                        totalExpression = MiscToolkit.GetAggregateFunctionSql(baseAggregateFunction, sqlSafetyDescription, expectedType, true, driver);
                    }
                }
            }
            field.SubtotalFunctionKey = oldSubtotalFunctionKey;
            return totalExpression;
        }

        /// <summary>
        /// Rewrites sql in place to the totals query, or sets it to null when no field qualifies.
        /// param is null on the early exit and otherwise comes from GenerateSQL.
        /// </summary>
        protected void GenerateTotalsSQL(ref Report report, bool includeParams, ref string sql, out IList param, int firstIgnored)
        {
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "Driver", "GenerateTotalsSQL", LogCommand.AddStringValue, "sql", sql, LogCommand.AddVariableBaseDesc, "includeParams", includeParams, true, LogCommand.AddVariableBaseDesc, "firstIgnored", firstIgnored, true, LogCommand.AddReportData, "report", report);
            // With neither grand totals nor a valid analysis grid, the method returns before
            // GenerateSQL runs, so sql keeps the value it came in with.
            if (!report.AddGrandTotals && !report.IsValidAnalysisGrid)
            {
                param = null;
                return;
            }
            // The modifier is passed by reference to GenerateSQL; the GROUP BY, ORDER BY and
            // cleanup steps below read its TotalsModifierGroupByColumns.
            Report.TotalsModifier totalsModifier = new Report.TotalsModifier(true);
            GenerateSQL(ref report, includeParams, ref sql, out param, true, ref totalsModifier, AdHocSettings.DistinctSubtotalInnerQuery, firstIgnored);
            Log.WriteToLog(LogArea.Database, LogCommand.AddStringValue, "sql", sql);

            Report.AddPivotColumnsToReport(report, this);
            // A negative CombinedTop turns ordering on for the report.
            if (report.CombinedTop < 0) report.UseOrderBy = true;


            var prefix = "";
            // Text before the marker line is kept out of the subquery and is put back in front of
            // the finished query later on.
            if (sql.Contains("--%STARTSQLBODY%"))
            {
                //if we must remove statements like use etc
                var pos = sql.IndexOf("--%STARTSQLBODY%", StringComparison.Ordinal);
                // The new position is the index just past the line break that ends the marker
                // line. If no break follows, IndexOf returns -1 and pos becomes 0, so no prefix
                // is split off.
                pos = sql.IndexOf("\n", pos, StringComparison.Ordinal) + 1;
                if (pos > 0)
                {
                    prefix = sql.Substring(0, pos);
                    sql = sql.Substring(pos);
                }
            }

            StringBuilder totalSql = new StringBuilder("SELECT ");
            bool needComma = false, hasExpressionTotal = false;

            foreach (Field reportField in report.Fields)
            {
                // Master fields are skipped, except in hierarchy style, where every field is
                // considered.
                if (!reportField.Master || (report.VisualGroupStyle == VisualGroupStyle.VGHierarchy))
                {
                    if (reportField.Operator == FieldOperator.None)
                    {
                        // This flag is set for every field with no operator, even if its total
                        // ends up blank, so such a field alone keeps the query from being
                        // discarded.
                        hasExpressionTotal = true;

                        if (needComma)
                        {
                            totalSql.Append(", ");
                        }

                        String totalName = reportField.SqlSafetyDescription;

                        String totalExpr = GetFieldTotalExpression(reportField, report, this);
                        // When no aggregate applies, an inverted report puts a SQL-safe localized
                        // "Total" label in its first column; every other column gets the driver's
                        // blank keyword.
                        if (string.IsNullOrEmpty(totalExpr))
                            totalExpr = report.InvertApplied && !needComma ? GenerateSqlSafetyDescription(ManagedResources.Instance["Total"]) : GetBlankKeyword();

                        totalSql.AppendFormat("{0} AS {1}", totalExpr, totalName);
                        needComma = true;
                    }
                }
            }

            // Extra fields are added after the main fields, but they do not set
            // hasExpressionTotal.
            if (report.ExtraColumn != null)
            {
                foreach (Field reportField in report.Fields)
                {
                    if (reportField.ExtraField)
                    {
                        if (needComma) totalSql.Append(", ");

                        String totalName = reportField.SqlSafetyDescription;
                        String totalExpr = GetFieldTotalExpression(reportField, report, this);
                        if (string.IsNullOrEmpty(totalExpr))
                            totalExpr = GetBlankKeyword();

                        totalSql.AppendFormat("{0} AS {1}", totalExpr, totalName);
                        needComma = true;
                    }
                }
            }

            // Without any field that has no operator, the caller gets a null sql and no totals
            // query is run.
            if (!hasExpressionTotal)
            {
                sql = null;
                return; //there's no a total in the report
            }

            totalSql.Append(Environment.NewLine);
            totalSql.Append("FROM (");
            totalSql.Append(Environment.NewLine);
            // The check reads AdHocContext.Driver, not this instance. Everything from the first
            // "order by" onward is cut off, matched without regard to case. A match at index 0 is
            // left in place.
            if (AdHocContext.Driver.IsPsqlDriver)
            {
               int index = sql.ToLower().IndexOf("order by", StringComparison.Ordinal);
               if (index > 0)
                  sql = sql.Substring(0, index);
            }
            totalSql.Append(sql);
            totalSql.Append(Environment.NewLine);
            // The inner query is aliased q1, with the driver's AsForTables keyword between the
            // parenthesis and the alias.
            totalSql.Append(") " + AsForTables + " q1 ");
            totalSql.Append(Environment.NewLine);

            bool firstField = true;
            // Hierarchy style gets no GROUP BY, so each total column aggregates over the whole
            // subquery.
            if (report.VisualGroupStyle != VisualGroupStyle.VGHierarchy)
            {
                foreach (Report.TotalsModifierGroupByColumn groupByColumn in totalsModifier.TotalsModifierGroupByColumns)
                {
                    totalSql.Append(firstField ? " GROUP BY " : ",");
                    totalSql.Append(groupByColumn.Alias);
                    firstField = false;
                }
            }

            firstField = true;
            if (report.VisualGroupStyle != VisualGroupStyle.VGHierarchy)
            {
                // A configured sorting collation is added after every ORDER BY column.
                var collation = !String.IsNullOrEmpty(AdHocSettings.CollationForSorting) ? (" COLLATE " + AdHocSettings.CollationForSorting) : "";
                foreach (Report.TotalsModifierGroupByColumn groupByColumn in totalsModifier.TotalsModifierGroupByColumns)
                {
                    totalSql.Append(firstField ? "\nORDER BY " : ",");
                    totalSql.Append(groupByColumn.Alias + collation);
                    // Each column's direction follows its field's OrderType; any value other than
                    // DESC sorts ascending.
                    if (groupByColumn.Field.OrderType == OrderType.DESC)
                    {
                        totalSql.Append(" DESC");
                    }
                    firstField = false;
                }
            }

            sql = totalSql.ToString();
            // Restores the statements that were split off before the marker.
            if (!String.IsNullOrEmpty(prefix))
            {
                sql = prefix + sql;                
            }
            // Clears AliasInSubquery on every group-by field, so those fields carry no subquery
            // alias after this call.
            foreach (Report.TotalsModifierGroupByColumn groupByColumn in totalsModifier.TotalsModifierGroupByColumns)
            {
                groupByColumn.Field.AliasInSubquery = null;
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "Driver", "GenerateTotalsSQL", LogCommand.AddStringValue, "sql", sql);
        }
        #endregion

        [Obsolete("Use GetAllStoredProcedures")]
        public virtual StoredProcedure[] FullStoredProceduresList()
        {
            // Forwards to GetAllStoredProcedures.
            return GetAllStoredProcedures();
        }
        [Obsolete("Use GetAllTables")]
        public virtual Table[] GetUserTables()
        {
            // Forwards to GetAllTables.
            return GetAllTables();
        }
        [Obsolete("Use DeleteThumbnail(string reportName, string tenantID) instead.")]
        public virtual IDbCommand DeleteReportThumbnail(string reportName, string tenantId)
        {
            // Forwards to DeleteThumbnail with the same arguments.
            return DeleteThumbnail(reportName, tenantId);
        }

        [Obsolete("Use GetListReportsCommand instead.")]
        public virtual string GetGetReportSQL(string tableName)
        {
            // Lists every row of the named table, sorted by Name; the table name is inserted into
            // the SQL text as given.
            return String.Format("SELECT * FROM {0} ORDER BY Name", tableName);
        }

        [Obsolete]
        public virtual string GetAggregateFunction(StandardAggregateFunctionType aggregateFunction, string sqlExpression)
        {
            // Converts the enum to a key by parsing its name; a name that does not parse falls
            // back to NONE.
            return GetAggregateFunction(StandardAggregateFunctionKey.Parse(aggregateFunction.ToString(), StandardAggregateFunctionKey.NONE), sqlExpression);
        }
        [Obsolete]
        public virtual string GetDateDiffSQL( string date1, string date2, StandardAggregateFunctionType funcType)
        {
            // Uses "Day" as the measure.
            return GetDateDiffSQL(date1, date2, "Day", funcType);
        }
        [Obsolete]
        public virtual string GetDateDiffSQL(string date1, string date2, string measure, StandardAggregateFunctionType funcType)
        {
            // Converts the enum to a key by parsing its name, with NONE as the fallback.
            return GetDateDiffSQL(date1, date2, measure, StandardAggregateFunctionKey.Parse(funcType.ToString(), StandardAggregateFunctionKey.NONE));
        }

        #region AdHoc.ReportProvider
        #region caching

        #region cache driver info
        public static void RefreshVirtualDataSources()
        {
            // Delegates to VirtualDatasourceToolkit; it needs no driver instance.
            VirtualDatasourceToolkit.RefreshVirtualDataSources();
        }
        #endregion
        #endregion
        #endregion
    }
}
