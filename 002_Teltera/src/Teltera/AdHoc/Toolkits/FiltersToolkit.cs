/*
 * Static helpers that move filter values between query strings, drill-down keys, master reports
 * and report sets, and turn filters into display text. A typical request runs
 * LoadFiltersFromQuery, which may pull filters from a cached master report through
 * ApplyFiltersFromMasterReport and AddFilters. It then fills parameter filters from pNvalue
 * parameters through SetFiltersValuesFromQuery, and applies drill-down values last through
 * ApplyDdkFilters and SetDrillDownFilter. Most incoming values end in ApplyFilterValue, which
 * turns grouped drill-down values (day, month, quarter, week) into dates and handles time-period
 * and true/false operators. Dashboards use FiltersMatch and IsFilterValuesEqual to find the
 * filters common to all subreports, and StringifyFilters with GetOperatorName renders filters as
 * one line each; no state is kept between calls.
 */
using AdHoc.Test;
using Teltera.AdHoc;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;
using Teltera.AdHoc.Webservices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;

namespace Teltera.AdHoc.Toolkits
{
    internal static class FiltersToolkit
    {
        /// <summary>
        /// Calls the two-argument overload with isFieldFilter false, so the code depends only on
        /// the operator.
        /// </summary>
        internal static int GetControlType(OperatorTypes operatorTypes)
        {
            return GetControlType(operatorTypes, false);
        }

        /// <summary>
        /// Maps an operator to an integer control code. In this class only SetFilterValue reads a
        /// code, and it treats 2 (the Between code) as needing two values.
        /// </summary>
        internal static int GetControlType(OperatorTypes operatorTypes, bool isFieldFilter)
        {
            // A field filter gets code 3, the same code as Equals_Select, whatever its operator.
            if(isFieldFilter)
                return 3;

            switch(operatorTypes)
            {
                // All of these single-input operators share code 1.
                case OperatorTypes.Equals:
                case OperatorTypes.Like:
                case OperatorTypes.BeginsWith:
                case OperatorTypes.EndsWith:
                case OperatorTypes.LessThan:
                case OperatorTypes.GreaterThan:
                case OperatorTypes.LessThanNot:
                case OperatorTypes.GreaterThanNot:
                case OperatorTypes.LessThan_DaysOld:
                case OperatorTypes.GreaterThan_DaysOld:
                case OperatorTypes.Equals_DaysOld:
                    return 1;
                case OperatorTypes.Between:
                    return 2;
                case OperatorTypes.Equals_Select:
                    return 3;
                case OperatorTypes.InTimePeriod:
                    return 4;
                case OperatorTypes.BetweenTwoDates:
                    return 5;
                case OperatorTypes.EqualsPopup:
                    return 6;
                case OperatorTypes.Equals_TextArea:
                    return 7;
                case OperatorTypes.Equals_CheckBoxes:
                    return 8;
                case OperatorTypes.EqualsCalendar:
                    return 9;
                case OperatorTypes.Equals_Multiple:
                    return 10;
                case OperatorTypes.Equals_TreeView:
                    return 11;
                case OperatorTypes.Equals_Autocomplete:
                    return 100;
                // Operators not listed, such as True, False, Blank and In, yield -1.
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Reads a drill-down value and removes one layer of URL encoding. It returns null when the
        /// key is absent, so callers can tell a missing value from an empty one. When escapeComma
        /// is true, StringToolkit.EscapeComma is applied so that later splitting on commas keeps
        /// the value whole.
        /// </summary>
        internal static string GetDdkValue(NameValueCollection parameters, string urlKey, bool escapeComma)
        {
            var value = parameters[urlKey];
            if(value == null)
                return null;

            value = DdkValueFromWebEDecoding(value);
            if (escapeComma)
            {
                value = StringToolkit.EscapeComma(value);
            }

            return value;
        }

        /// <summary>
        /// Reads and URL-decodes one parameter filter value, and returns null when the parameter is
        /// absent.
        /// </summary>
        internal static string GetFilterValueFromQuery(NameValueCollection parameters, string paramName, OperatorTypes operatorType)
        {
            var unparsedFilterValue = HttpUtility.UrlDecode(parameters[paramName]);
            if (unparsedFilterValue == null)
                return null;

            // Equals_Select holds a single choice, so the whole decoded value has its commas
            // escaped and stays one value.
            if (operatorType == OperatorTypes.Equals_Select)
            {
                return StringToolkit.EscapeComma(unparsedFilterValue);
            }
            else
            {
                // The value is split on AdHocSettings.LiteralComma. For the three truly multiple
                // operators, each part is comma-escaped and the parts are joined with a plain
                // comma, so the literal separator becomes a list separator. For every other
                // operator the parts are joined back with LiteralComma, which leaves the text
                // unchanged.
                var isMultipleOperator = IsTrulyMultipleOperator(operatorType);
                return string.Join(isMultipleOperator ? "," : AdHocSettings.LiteralComma.ToString(),
                    unparsedFilterValue.Split(AdHocSettings.LiteralComma).Select(
                        value => isMultipleOperator ? StringToolkit.EscapeComma(value) : value));
            }
        }

        /// <summary>
        /// Applies a value with no drill-down aggregate, so no date conversion takes place.
        /// </summary>
        [Tested]
        internal static void ApplyFilterValue(Filter filter, string paramValue)
        {
            ApplyFilterValue(filter, paramValue, null);
        }

        /// <summary>
        /// Stores a drill-down or query value in the filter. When both ddkAggregate and paramValue
        /// are non-empty, the aggregate name (compared case-insensitively) decides how the grouped
        /// value becomes a date, and that key is recorded on the filter. The operator then decides
        /// where the value goes: InTimePeriod parses a TimePeriod, True/False switches the
        /// operator, and any other operator stores the value as Value.
        /// </summary>
        [Tested]
        internal static void ApplyFilterValue(Filter filter, string paramValue, string ddkAggregate)
        {
            // Stays NONE when no aggregate is given or the value is empty, which clears any
            // aggregate key left from an earlier call.
            var agg = StandardAggregateFunctionKey.NONE;

            if (!string.IsNullOrEmpty(ddkAggregate) && !string.IsNullOrEmpty(paramValue))
            {
                if (ddkAggregate.Equals(StandardAggregateFunctionKey.GROUP_BY_DATE, StringComparison.OrdinalIgnoreCase))
                {
                    agg = StandardAggregateFunctionKey.GROUP_BY_DATE;
                }
                else if (ddkAggregate.Equals(StandardAggregateFunctionKey.GROUP_BY_DAY, StringComparison.OrdinalIgnoreCase))
                {
                    agg = StandardAggregateFunctionKey.GROUP_BY_DAY;

                    // Single-digit days are padded so that the dd format matches, e.g. "5" becomes
                    // "05".
                    if (paramValue.Length < 2)
                    {
                        paramValue = "0" + paramValue;
                    }

                    DateTime tempDate;
                    // The day number is placed in a fixed month and year, so "05" parses as 5
                    // December 2000 and is passed on as that date's short-date string in the
                    // current culture. An unparsable value is passed on unchanged.
                    if (DateTime.TryParseExact(paramValue + "/12/2000", "dd/MM/yyyy", AdHocSettings.Culture, DateTimeStyles.None, out tempDate))
                    {
                        paramValue = tempDate.ToShortDateString();
                    }
                }
                else if (ddkAggregate.Equals(StandardAggregateFunctionKey.GROUP_BY_DAY_OF_WEEK, StringComparison.OrdinalIgnoreCase))
                {
                    agg = StandardAggregateFunctionKey.GROUP_BY_DAY_OF_WEEK;
                    // The value is compared with DayOfWeek plus one, so "1" matches Sunday and "7"
                    // matches Saturday.
                    DateTime curDate = DateTime.Now;
                    bool found = false;

                    // Checks today and the next six days. For example, if today is Wednesday and
                    // the value is "6" (Friday), the loop stops two days ahead and that date's
                    // short-date string becomes the value. If nothing matches, the value is left
                    // as given.
                    for (int i = 1; i < 8; i++)
                    {
                        if (((int)curDate.DayOfWeek + 1).ToString() == paramValue)
                        {
                            found = true;
                            break;
                        }

                        curDate = curDate.AddDays(1);
                    }

                    if (found)
                    {
                        paramValue = curDate.ToShortDateString();
                    }
                }
                else if (ddkAggregate.Equals(StandardAggregateFunctionKey.GROUP_BY_MONTH, StringComparison.OrdinalIgnoreCase))
                {
                    agg = StandardAggregateFunctionKey.GROUP_BY_MONTH;

                    // Same padding as for days, so "3" becomes "03".
                    if (paramValue.Length < 2)
                    {
                        paramValue = "0" + paramValue;
                    }

                    DateTime tempDate;
                    // The month number is placed on the first day of a month in year 2000, so "03"
                    // becomes 1 March 2000.
                    if (DateTime.TryParseExact("01/" + paramValue + "/2000", "dd/MM/yyyy", AdHocSettings.Culture, DateTimeStyles.None, out tempDate))
                    {
                        paramValue = tempDate.ToShortDateString();
                    }
                }
                else if (ddkAggregate.Equals(StandardAggregateFunctionKey.GROUP_BY_MONTH_NAME, StringComparison.OrdinalIgnoreCase))
                {
                    agg = StandardAggregateFunctionKey.GROUP_BY_MONTH_NAME;

                    if (paramValue.Length < 2)
                    {
                        paramValue = "0" + paramValue;
                    }

                    DateTime tempDate;
                    // Handled the same way as the numeric month grouping above.
                    if (DateTime.TryParseExact("01/" + paramValue + "/2000", "dd/MM/yyyy", AdHocSettings.Culture, DateTimeStyles.None, out tempDate))
                    {
                        paramValue = tempDate.ToShortDateString();
                    }
                }
                else if (ddkAggregate.Equals(StandardAggregateFunctionKey.GROUP_BY_QUARTER, StringComparison.OrdinalIgnoreCase))
                {
                    agg = StandardAggregateFunctionKey.GROUP_BY_QUARTER;
                    // Expects "year-quarter", e.g. "2020-2". Any other shape, or a part that is
                    // not an integer, throws.
                    string[] paramVals = paramValue.Split(new char[] { '-' }, StringSplitOptions.RemoveEmptyEntries);

                    if (paramVals.Length != 2)
                    {
                        throw new Exception("Unexpected format for GroupByQuarter drilldown value: " + paramValue);
                    }

                    int year;
                    if (!int.TryParse(paramVals[0], out year))
                    {
                        throw new Exception("Unexpected format for GroupByQuarter drilldown value: " + paramValue);
                    }

                    int quarter;
                    if (!int.TryParse(paramVals[1], out quarter))
                    {
                        throw new Exception("Unexpected format for GroupByQuarter drilldown value: " + paramValue);
                    }

                    DateTime tempDate;
                    // Traced for "2020-2": the start is 1 January 2020, the end is six months
                    // later (1 July 2020), and the start then becomes three months before the end
                    // (1 April 2020). Both dates are written into Values and the operator becomes
                    // BetweenTwoDates. The early return skips the aggregate key assignment and the
                    // operator handling below.
                    if (DateTime.TryParseExact("01/01/" + year.ToString(), "dd/MM/yyyy", AdHocSettings.Culture, DateTimeStyles.None, out tempDate))
                    {
                        DateTime tempDateEnd = tempDate.AddMonths(quarter * 3);
                        tempDate = tempDateEnd.AddMonths(-3);
                        filter.Values.SetValue(tempDate.ToShortDateString(), 0);
                        filter.Values.SetValue(tempDateEnd.ToShortDateString(), 1);
                        filter.Operator = OperatorTypes.BetweenTwoDates;
                        return;
                    }
                    else
                    {
                        throw new Exception("Unexpected constructed datetime string for GroupByQuarter drilldown value: " + paramValue);
                    }
                }
                else if (ddkAggregate.Equals(StandardAggregateFunctionKey.GROUP_BY_WEEK, StringComparison.OrdinalIgnoreCase))
                {
                    agg = StandardAggregateFunctionKey.GROUP_BY_WEEK;
                    // Expects "year:week", e.g. "2020:10". Any other shape, or a part that is not
                    // an integer, throws.
                    string[] paramVals = paramValue.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);

                    if (paramVals.Length != 2)
                    {
                        throw new Exception("Unexpected format for GroupByWeek drilldown value: " + paramValue);
                    }

                    int year;
                    if (!int.TryParse(paramVals[0], out year))
                    {
                        throw new Exception("Unexpected format for GroupByWeek drilldown value: " + paramValue);
                    }

                    int week;
                    if (!int.TryParse(paramVals[1], out week))
                    {
                        throw new Exception("Unexpected format for GroupByWeek drilldown value: " + paramValue);
                    }

                    // The date DateTimeToolkit.FirstDateOfWeek returns is moved three days on,
                    // giving a single date inside that week, which becomes the value.
                    DateTime tempDate = DateTimeToolkit.FirstDateOfWeek(year, week, CultureInfo.InvariantCulture);

                    tempDate = tempDate.AddDays(3);
                    paramValue = tempDate.ToShortDateString();
                }
                else if (ddkAggregate.Equals(StandardAggregateFunctionKey.GROUP_BY_YEAR, StringComparison.OrdinalIgnoreCase))
                {
                    // Year and year-month groupings only record the key and use the value as
                    // given.
                    agg = StandardAggregateFunctionKey.GROUP_BY_YEAR;
                }
                else if (ddkAggregate.Equals(StandardAggregateFunctionKey.GROUP_BY_YEAR_AND_MONTH, StringComparison.OrdinalIgnoreCase))
                {
                    agg = StandardAggregateFunctionKey.GROUP_BY_YEAR_AND_MONTH;
                }
                else if (ddkAggregate.Equals(StandardAggregateFunctionKey.GROUP_BY_YEAR_AND_MONTH_NAME, StringComparison.OrdinalIgnoreCase))
                {
                    agg = StandardAggregateFunctionKey.GROUP_BY_YEAR_AND_MONTH_NAME;
                }

            }

            filter.ddkAggregateFunctionKey = agg;

            // A TimePeriod name is tried first as given, then URL-decoded with spaces removed;
            // "Next & Prev 30 Days" is mapped explicitly to "NextAndLast30Days". If neither parse
            // succeeds, the filter's Value keeps its previous content.
            if (filter.Operator == OperatorTypes.InTimePeriod)
            {
                bool found = true;
                TimePeriod tePeriod;
                if (!Enum.TryParse<TimePeriod>(paramValue, out tePeriod))
                {
                    var newparamValue = HttpUtility.UrlDecode(paramValue);
                    newparamValue = newparamValue== "Next & Prev 30 Days" ? "NextAndLast30Days" : (newparamValue ?? "").Replace(" ",""); 
                    if (!Enum.TryParse<TimePeriod>(newparamValue, out tePeriod))
                    {
                        found = false;
                    }
                }

                if (found)
                {
                    filter.Value = tePeriod;
                }

            }
            else if (filter.Operator == OperatorTypes.True || filter.Operator == OperatorTypes.False)
            {
                if (!string.IsNullOrEmpty(paramValue))
                {
                    if (paramValue == "1" || paramValue.ToLower() == "true")
                    {
                        filter.Operator = OperatorTypes.True;
                        return;
                    }
                }

                if (!string.IsNullOrEmpty(paramValue))
                {
                    if (paramValue == "0" || paramValue.ToLower() == "false")
                    {
                        filter.Operator = OperatorTypes.False;
                        return;
                    }
                }
            }
            else
            {
                filter.Value = paramValue;
            }
        }

        /// <summary>
        /// Compares only the values of two filters, not their columns or operators. Two empty
        /// filters are equal. Two single-value filters are equal when Value is the same reference
        /// or Value.Equals says so. Two range filters with exactly two values each must match
        /// position by position. Any other combination, such as one single-value and one range
        /// filter, returns false.
        /// </summary>
        [Tested]
        internal static bool IsFilterValuesEqual(Filter filter1, Filter filter2)
        {
            // if both have no values
            if ((filter1.HaveNoValue && filter2.HaveNoValue))
            {
                return true;
            }

            // If both have single value, should be the same, e.g. Field1 >= 1  || Field2 >= 1
            if (filter1.IsSingleValueOperator && filter2.IsSingleValueOperator)
            {
                if (filter1.Value == filter2.Value)
                {
                    return true;
                }

                if (filter1.Value != null && filter1.Value.Equals(filter2.Value))
                {
                    return true;
                }

                return false;
            }

            // if both have the same range, like begin end:  e.g. Field1 between 1,2 || Field2 between 1,2
            if ((filter1.IsRangeOperator && filter2.IsRangeOperator
                && filter1.Values.Length == 2 && filter2.Values.Length == 2))
            {
                bool allEquals = true;
                // The != test compares object references, so equal but distinct values such as two
                // separate strings "1" fall through to Equals. A null on the left with a non-null
                // on the right makes the result false.
                for (int i = 0; i < filter1.Values.Length; i++)
                {
                    var val1 = filter1.Values.GetValue(i);
                    var val2 = filter2.Values.GetValue(i);

                    if (val1 != val2)
                    {
                        allEquals = allEquals &&
                            (val1 != null && val1.Equals(val2));
                    }
                }

                return allEquals;
            }

            return false;
        }

        /// <summary>
        /// For a field filter, rewrites Value into "column'alias" form against the report set's
        /// joins, and reports whether the compared column's table is joined. Non-field filters
        /// return true untouched.
        /// </summary>
        internal static bool EnsureFieldFilterValue(ReportSet reportSet, Filter filter)
        {
            if (!filter.FieldFilter)
                return true;

            try
            {
                // The first piece from splitting on the single quote is used as the column name
                // for the lookup below.
                filter.Value = DatabaseToolkit.SplitTablesFromDesignerParam(filter.Value.ToString(), new[]{'\''}, true,2)[0];
                var comparedField = new Field(filter.Value.ToString());
                var cachedJoinedTable = reportSet.JoinedTables.FirstOrDefault(
                    jt => jt.DbTable.FullName == comparedField.DbColumn.Table.FullName);

                // If the compared column's table is not among the joined tables, false is
                // returned, although Value has already been rewritten above.
                if (cachedJoinedTable == null)
                    return false;

                // The alias is appended after a single quote, the same form that TrySeparateAlias
                // splits apart.
                if(!string.IsNullOrEmpty(cachedJoinedTable.Alias))
                    filter.Value = filter.Value + "'" + cachedJoinedTable.Alias;

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Pushes a master filter onto the report set. Existing filters on the same column with the
        /// same operator, Not flag and field-filter flag take the master's values. When no such
        /// filter exists, a new one is built and added.
        /// </summary>
        [Tested]
        internal static void AddFilterToReport(ReportSet reportSet, string columnFullName, Filter masterFilter)
        {
            var foundFilters = reportSet.Filters.Where(filter => filter.DbColumn != null &&
                filter.DbColumn.FullName == columnFullName
                && filter.Operator == masterFilter.Operator
                && filter.Not == masterFilter.Not
                && filter.FieldFilter == masterFilter.FieldFilter).ToList();

            if (foundFilters.Count > 0)
            {
                foreach (var filter in foundFilters)
                {
                    // Filters defined explicitly on the report keep their own values, so only the
                    // others are overwritten.
                    if (!filter.DefinedExplicitly)
                    {
                        filter.Values = masterFilter.Values;
                        filter.Value = masterFilter.Value;
                        filter.Not = masterFilter.Not;
                        filter.OrIsBlank = masterFilter.OrIsBlank;
                        EnsureFieldFilterValue(reportSet, filter);
                    }
                }
            }
            else
            {
                var masterColumnReportSetFilter = new Filter(columnFullName);
                if (masterColumnReportSetFilter.DbColumn != null && masterColumnReportSetFilter.DbColumn.Table != null)
                {
                    // Chooses the alias for the new filter. The first join of the table sets it, a
                    // later join with no alias resets it to empty, and a later aliased join does
                    // not replace it. So with joins aliased "a" and "b" the alias is "a", but if
                    // any join of the table has no alias, the filter gets none.
                    string aliasTable = null;
                    string masterColTableFullName = masterColumnReportSetFilter.DbColumn.Table.FullName;
                    foreach (var joinedTable in reportSet.JoinedTables)
                    {
                        if (joinedTable.DbTable != null && joinedTable.DbTable.FullName == masterColTableFullName)
                        {
                            if (aliasTable == null || string.IsNullOrEmpty(joinedTable.Alias))
                            {
                                aliasTable = joinedTable.Alias;
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(aliasTable))
                    {
                        masterColumnReportSetFilter.AliasTable = aliasTable;
                    }
                }
                masterColumnReportSetFilter.Operator = masterFilter.Operator;
                masterColumnReportSetFilter.Values = masterFilter.Values;
                masterColumnReportSetFilter.Value = masterFilter.Value;
                masterColumnReportSetFilter.Not = masterFilter.Not;
                masterColumnReportSetFilter.OrIsBlank = masterFilter.OrIsBlank;
                masterColumnReportSetFilter.Parameter = masterFilter.Parameter;
                masterColumnReportSetFilter.FieldFilter = masterFilter.FieldFilter;
                // A field filter whose compared table is not joined is dropped instead of added.
                if (EnsureFieldFilterValue(reportSet, masterColumnReportSetFilter))
                {
                    reportSet.Filters.Add(masterColumnReportSetFilter);
                }
            }
        }

        /// <summary>
        /// Adds each filter that has a column and a table to the report set; a null collection is
        /// ignored.
        /// </summary>
        internal static void AddFilters(ReportSet reportSet, FilterCollection filters)
        {
            if (filters == null)
                return;

            foreach (var filter in filters.Where(f => f.DbColumn != null && f.DbColumn.Table != null))
            {
                // Tables are compared by SqlName. When the filter's table is joined, the filter
                // goes straight to AddFilterToReport under its own column.
                if (reportSet.JoinedTables.Any(table => table.DbTable != null && table.DbTable.SqlName == filter.DbColumn.Table.SqlName))
                {
                    AddFilterToReport(reportSet, filter.Column, filter);
                }
                else if (filter.Parameter)
                {
                    foreach (var reportSetTable in reportSet.JoinedTables)
                    {
                        foreach (Column masterReportColumn in reportSetTable.DbTable.Columns.AllValues)
                        {
                            if (Driver.ClearParamName(masterReportColumn.Name) == Driver.ClearParamName(filter.DbColumn.Name))
                            {
                                AddFilterToReport(reportSet, masterReportColumn.FullName, filter);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies filters from master report by filter fullname.
        /// </summary>
        private static void ApplyFiltersFromMasterReport(ReportSet reportSet, ReportSet masterReportSet, string masterSubReportName)
        {
            // Marks the report set as a subreport and adds the master's filters through
            // AddFilters, then those of the named master subreport when masterSubReportName is
            // given. With InheritFiltersInSubreports off, both collections start out empty.
            if (reportSet == null)
            {
                throw new ArgumentNullException("reportSet");
            }
            
            if (masterReportSet == null)
            {
                throw new ArgumentNullException("masterReportSet");
            }

            reportSet.IsSubreport = true;
            
            FilterCollection masterReportFilters = new FilterCollection();
            if (AdHocSettings.InheritFiltersInSubreports)
                masterReportFilters = masterReportSet.Filters;

            // When there are no master filters, including when inheritance is off, a dashboard
            // master supplies the filters common to all its subreports instead. This branch
            // changes the master report set itself by removing subreports from it.
            if (masterReportFilters.Count == 0)
            {
                if (masterReportSet.IsDashBoard)
                {
                    // if master report is a dashboard, remove subreports with no fields
                    for (int i = masterReportSet.Reports.Count - 1; i > -1; i--)
                    {
                        if (masterReportSet.Reports[i].Fields.Count == 0
                            && !masterReportSet.Reports[i].IsVisualization)
                        {
                            masterReportSet.Reports.Remove(i);
                        }
                    }

                    // keep only the filters that exist in every subreport of the dashboard

                    FilterCollection intersection;
                    if (masterReportSet.Reports.Count > 0)
                    {
                        // The candidates start as a new collection built from the first
                        // subreport's filters, so the removals below leave that subreport's own
                        // filters alone.
                        intersection = new FilterCollection(masterReportSet.Reports[0].Filters);
                    }
                    else
                    {
                        intersection = new FilterCollection();
                    }

                    if (intersection.Count > 0)
                    {
                        foreach (var subReport in masterReportSet.Reports.All)
                        {
                            // A candidate survives only if every subreport has a filter with the
                            // same operator, column, Not flag and field-filter flag; values are
                            // not compared. Iterating backwards keeps the indexes valid while
                            // removing.
                            for (int i = intersection.Count - 1; i > -1; i--)
                            {
                                Filter currentFilter = intersection[i];
                                if (!subReport.Filters.Any(f =>
                                    f.Operator == currentFilter.Operator && f.Column == currentFilter.Column && f.Not == currentFilter.Not &&
                                        f.FieldFilter == currentFilter.FieldFilter))
                                {
                                    intersection.RemoveAt(i);
                                }
                            }
                        }
                    }

                    if (intersection.Count > 0)   // we have the intersection of filters from the dashboard subreports
                    {
                        // The intersection replaces the empty collection before AddFilters runs.
                        masterReportFilters = new FilterCollection();
                        foreach (var item in intersection)
                        {
                            masterReportFilters.Add(item);
                        }
                    }
                }
            }

            AddFilters(reportSet, masterReportFilters);

            if (!string.IsNullOrEmpty(masterSubReportName))
            {
                reportSet.IsSubreport = true;
                // The named subreport is looked up by name in the master, and its filters are
                // added after the master's own.
                Report masterSubReport = masterReportSet.Reports[masterSubReportName];

                FilterCollection masterSubReportFilters = new FilterCollection();
                if (AdHocSettings.InheritFiltersInSubreports)
                    masterSubReportFilters = masterSubReport.Filters;

                AddFilters(reportSet, masterSubReportFilters);
            }
        }

        /// <summary>
        /// Applies the primary drill-down value and then the secondary ones. A null primary value
        /// returns at once, so the secondary values are skipped as well.
        /// </summary>
        private static void ApplyDdkFilters(ReportSet reportSet, string ddkValue, string ddkAggregate,
            List<Tuple<string, string, string>> secDdkValues)
        {
            if (ddkValue == null)
                return;

            reportSet.IsSubreport = true;

            // When the primary key is not ignored, DrillDownKeys[0] names its column. If that key
            // is empty, the first filter of the report set receives the value and is marked as a
            // drill-down filter. With neither a key nor a filter, the primary value is dropped.
            if (!reportSet.IgnoreDdkValue1)
            {
                string filterColumn1 = reportSet.DrillDownKeys[0];

                if (!string.IsNullOrEmpty(filterColumn1))
                {
                    SetDrillDownFilter(reportSet, ddkValue, ddkAggregate, filterColumn1);
                }
                else if (reportSet.Filters.Count > 0)
                { // Use the first filter instead
                    Filter firstFilter = reportSet.Filters[0];
                    firstFilter.SetIsDDFilter(true);

                    ApplyFilterValue(firstFilter, ddkValue, ddkAggregate);
                }
            }

            // Each tuple holds value, aggregate and drill-down key, in the order
            // LoadFiltersFromQuery builds them.
            foreach (var filter in secDdkValues)
            {
                SetDrillDownFilter(reportSet, filter.Item1, filter.Item2, filter.Item3);
            }
        }

        /// <summary>
        /// Loads the filter's values from the query (if any).
        /// </summary>
        /// <param name="reportSet"></param>
        internal static void LoadFiltersFromQuery(ReportSet reportSet, NameValueCollection parameters)
        {
            // The order of steps matters. Master filters are added first, parameter values from
            // the query come next, and drill-down values are applied last, so a drill-down value
            // on a filter replaces one set earlier from the query.
            if (reportSet == null)
            {
                throw new ArgumentNullException("reportSet");
            }

            // we should skip loading filters from query string to sub-report
            if (Utility.GetBool(reportSet.GetVolatileOption(StandardVolatileOption.IsSubReport)))
                return;

            // don't apply filters from query when in auto drilldown mode - it causes some problems, mostly with Ddk filters
            // and it is inefficient taking into account that auto-ddk already "filtered" from client to server 
            if (reportSet.AutoDrillDown)
                return;

            if (Utility.GetBool(reportSet.GetVolatileOption(StandardVolatileOption.AsEmbeddedSubreport)))
                return;

            // "master" names the master report and "master2" a subreport inside it.
            string masterReportName = parameters["master"];
            string masterSubReportName = parameters["master2"];

            if (!string.IsNullOrEmpty(masterReportName))
            {
                ReportSet masterReportSet = null;
                try
                {
                    // The cached master is stored under a key built from the unified report name.
                    // The combined master and subreport name, joined with a bell character, is
                    // tried first, and the plain master name is the fallback.
                    if (!string.IsNullOrEmpty(masterSubReportName))
                    {
                        masterReportSet = AdHocContext.PeekReportSet(
                                String.Format("CurrentMasterReportSet{0}",
                                StringToolkit.UnifyReportName(masterReportName + "\a" + masterSubReportName)));
                    }
                    if (masterReportSet == null)
                    {
                        masterReportSet = AdHocContext.PeekReportSet(String.Format("CurrentMasterReportSet{0}", StringToolkit.UnifyReportName(masterReportName)));
                    }
                }
                catch (Exception)
                {
                    masterReportSet = null;
                }

                if (masterReportSet != null)
                {
                    ApplyFiltersFromMasterReport(reportSet, masterReportSet, masterSubReportName);
                }
            }

            // When the report set itself has no filters, the parameter values go to the detail
            // report's filters instead.
            FilterCollection parameterFiltersToApply = reportSet.Filters;
            if (parameterFiltersToApply.Count == 0 && reportSet.ExistingDetailOrNull != null)
            {
                parameterFiltersToApply = reportSet.ExistingDetailOrNull.Filters;
            }

            if (!Utility.GetBool(reportSet.GetVolatileOption(StandardVolatileOption.SkipLoadingFiltersFromQuery)))
            {
                FiltersToolkit.SetFiltersValuesFromQuery(parameterFiltersToApply, parameters);
            }

            string ddkValue1 = FiltersToolkit.GetDdkValue(parameters, "ddkvalue", true);
            string ddkAggregate1 = HttpUtility.UrlDecode(parameters["ddkaggr"]);

            // Secondary values arrive as secddkvalue0, secddkvalue1 and so on, each with a
            // matching secddkaggrN. Reading stops at the first missing index or at
            // AdHocSettings.DdkValuesMaxAmount.
            int secValueIdx = 0;
            var secValuesList = new List<Tuple<string, string, string>>();

            while (secValueIdx < AdHocSettings.DdkValuesMaxAmount)
            {
                string currentDdkValue = FiltersToolkit.GetDdkValue(parameters, "secddkvalue" + secValueIdx.ToString(), true);
                string currentDdkAggregate = HttpUtility.UrlDecode(parameters["secddkaggr" + secValueIdx.ToString()]);

                if (currentDdkValue == null)
                    break;

                // Secondary value N belongs to DrillDownKeys[N + 1], because index 0 holds the
                // primary key. A value whose key is empty is skipped, but the index still advances
                // so later values keep their keys.
                string tempDrillDown = reportSet.DrillDownKeys[secValueIdx + 1];

                if(!string.IsNullOrEmpty(tempDrillDown))
                {
                    secValuesList.Add(new Tuple<string, string, string>
                        (currentDdkValue, currentDdkAggregate, tempDrillDown));
                }

                secValueIdx++;
            }

            ApplyDdkFilters(reportSet, ddkValue1, ddkAggregate1, secValuesList);
        }

        /// <summary>
        /// Fills parameter filters by position: the first filter with Parameter set reads p1value,
        /// the second reads p2value, and so on, in collection order. An absent parameter leaves its
        /// filter unchanged, and a null collection throws.
        /// </summary>
        [Tested]
        internal static void SetFiltersValuesFromQuery(FilterCollection filtersCollection, NameValueCollection parameters)
        {
            if (filtersCollection == null)
                throw new ArgumentNullException("filtersCollection");
            
            var parameterFilters = filtersCollection.Where(f => f.Parameter).ToList();
            for (int i = 0; i < parameterFilters.Count; i++)
            {
                var parameterFilter = parameterFilters[i];

                // Combining the param name that we're getting the value for
                var paramName = string.Format("p{0}value", i + 1);
                string filterValue = GetFilterValueFromQuery(parameters, paramName, parameterFilter.Operator);

                if (filterValue != null)
                {
                    // Range operators take two parameters: pNvalue goes to Values[0] and pNvalue2
                    // to Values[1]. The second is read only when the first is present, and a
                    // missing second keeps the old upper bound.
                    if (parameterFilter.Operator == OperatorTypes.Between || parameterFilter.Operator == OperatorTypes.BetweenTwoDates)
                    {
                        parameterFilter.Values.SetValue(filterValue, 0);

                        var paramNameBetween = string.Format("p{0}value2", i + 1);
                        filterValue = GetFilterValueFromQuery(parameters, paramNameBetween, parameterFilter.Operator);

                        if (filterValue != null)
                            parameterFilter.Values.SetValue(filterValue, 1);

                    }
                    else
                    {
                        // All other operators go through ApplyFilterValue without an aggregate, so
                        // boolean and time-period handling still applies.
                        ApplyFilterValue(parameterFilter, filterValue);
                    }
                }
            }
        }

        /// <summary>
        /// Applies URL encoding twice, while DdkValueFromWebEDecoding removes only one layer.
        /// </summary>
        internal static string DdkValueToWebEncoding(string value)
        {
            return System.Web.HttpUtility.UrlEncode(System.Web.HttpUtility.UrlEncode(value));
        }

        internal static string DdkValueFromWebEDecoding(string value)
        {
            // Client JS defined encoding
            return System.Web.HttpUtility.UrlDecode(value);
        }

        /// <summary>
        /// Applies one drill-down value to the column named by drillDownKey. The first filter on
        /// that column that uses plain Equals without Not is reused. Other filters on that column
        /// are left alone, and if none qualifies, a new hidden filter is added next to them.
        /// </summary>
        private static void SetDrillDownFilter(ReportSet reportSet, string ddkValue, string ddkAggregate, string drillDownKey)
        {
            bool updatedExisting = false;
            var filter =
                reportSet.Filters.Where(f => f.Column == drillDownKey
                                             && f.Operator == OperatorTypes.Equals
                                             && !f.Not).FirstOrDefault();

            if (filter != null)
            {
                ApplyFilterValue(filter, ddkValue, ddkAggregate);
                filter.SetIsDDFilter(true);
                updatedExisting = true;
            }

            if (!updatedExisting)
            {
                // The key may carry a table alias after a single quote, which becomes the new
                // filter's AliasTable.
                var columnNameFullParts = TrySeparateAlias(drillDownKey);

                // Create a new filter instead
                var f = new Filter(columnNameFullParts[0]);

                if (!string.IsNullOrEmpty(columnNameFullParts[1]))
                {
                    f.AliasTable = columnNameFullParts[1];
                }

                f.SetIsDDFilter(true);
                f.SetIsAdditionalFilter(true);

                // For a new filter, an empty value becomes a Blank test instead of equality with
                // an empty string. A reused filter receives "" through ApplyFilterValue instead.
                if (ddkValue == "")
                {
                    f.Operator = OperatorTypes.Blank;
                }
                else
                {
                    ApplyFilterValue(f, ddkValue, ddkAggregate);
                }

                reportSet.Filters.AddHidden(f);
            }
        }

        /// <summary>
        /// Splits "column'alias" into column and alias, e.g. "[dbo].[Orders].[Id]'o" gives
        /// "[dbo].[Orders].[Id]" and "o". No quote, a quote at position 0, or a quote followed
        /// later by ']' (as in "[O'Brien]") leaves the whole name with an empty alias.
        /// </summary>
        private static string[] TrySeparateAlias(string fullName)
        {
            var result = new[] {fullName,""};
            var lastSingleQuotePos = fullName.LastIndexOf('\'');

            if (lastSingleQuotePos > 0 && fullName.IndexOf(']',lastSingleQuotePos) < 0)
            {
                result = new[] {fullName.Substring(0, lastSingleQuotePos), fullName.Substring(lastSingleQuotePos + 1)};
            }

            return result;
        }

        /// <summary>
        /// Gives the target the same top-level filters as the source and clears its detail and
        /// summary filters. Those two are then refilled from the filters of matching source
        /// subreports.
        /// </summary>
        internal static void CopyFilters(ReportSet source, ReportSet target)
        {
            target.Filters.Clear();
            foreach (var filter in source.Filters)
            {
                target.Filters.Add(filter);
            }

            var targetDetailReport = target.ExistingDetailOrNull;
            if (targetDetailReport != null)
            {
                targetDetailReport.Filters.Clear();
            }

            var targetSummaryReport = target.ExistingSummaryOrNull;
            if (targetSummaryReport != null)
            {
                targetSummaryReport.Filters.Clear();
            }

            // Enumerating Reports yields names. A name of the form "short@fullName" matches only
            // when the target has a subreport called short and the target's ReportFullName equals
            // fullName. A plain name matches on the short name alone.
            foreach (string subReportLongName in source.Reports)
            {
                bool extendedKeyProvided = subReportLongName.IndexOf("@", StringComparison.Ordinal) > -1;
                var shortName = extendedKeyProvided ? subReportLongName.Split('@')[0] : subReportLongName;

                bool match = target.Reports.Contains(shortName);
                if (extendedKeyProvided)
                {
                    match &= target.ReportFullName == subReportLongName.Split('@')[1];
                }

                if (match)
                {
                    var targetSubreport = target.Reports[shortName];
                    var sourceSubreport = source.Reports[subReportLongName];

                    // A matching visualization subreport in the target has its filters cleared.
                    // Source filters are added only to the detail and summary reports, not back to
                    // it.
                    if (targetSubreport.IsVisualization) //for visualization - to clear existing filters
                    {
                        targetSubreport.Filters.Clear();
                    }

                    // Only filters whose column exists in one of the target's joined tables are
                    // copied, and AddIfNew keeps duplicates out.
                    foreach (var filter in sourceSubreport.Filters.Where(f => IsFilterSupported(target, f)))
                    {
                        if (targetDetailReport != null)
                        {
                            targetDetailReport.Filters.AddIfNew(filter);
                        }

                        if (targetSummaryReport != null)
                        {
                            targetSummaryReport.Filters.AddIfNew(filter);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when the request asks for cache invalidation or a rebuild, and true
        /// otherwise, including when there is no HttpContext. Three signals are checked in order:
        /// an invalidateInCache request parameter containing "1", a FORCEINVALIDATEINCACHE entry
        /// equal to "true" (StaticSharedStorage first, then AdHocContext.Storage), and a
        /// FORCEREBUILD entry equal to "true". The "true" comparisons are case-sensitive.
        /// </summary>
        internal static bool UseFiltersFromQuery()
        {
            bool result = true;

            if (HttpContext.Current != null)
            {
                if (!string.IsNullOrEmpty(HttpContext.Current.Request.Params["invalidateInCache"])
                    && HttpContext.Current.Request.Params["invalidateInCache"].Contains("1"))
                {
                    result = false;
                }
                else
                {
                    // If forceinvalidateincache switch is toggled we are invalidating the cache anyway. Hence - no further modifications
                    var forceInvalidate = StaticSharedStorage.Entity("FORCEINVALIDATEINCACHE");
                    if (forceInvalidate == null)
                    {
                        forceInvalidate = AdHocContext.Storage["FORCEINVALIDATEINCACHE"];
                    }

                    if (forceInvalidate != null && !string.IsNullOrEmpty(forceInvalidate.ToString()) && forceInvalidate.ToString() == "true")
                    {
                        result = false;
                    }
                    else
                    {
                        // SOW-I-3637: We have to rebuild report set with new options (e.g. FORCEREBUILD=True, SQLReportOptions= IgnoreStandardGroupingsAndAggregates)
                        var forceRebuild = AdHocContext.Storage["FORCEREBUILD"];
                        if (forceRebuild != null && !string.IsNullOrEmpty(forceRebuild.ToString()) && forceRebuild.ToString() == "true")
                        {
                            result = false;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// True when some joined table of the report set has a column whose FullName equals the
        /// filter column's; a null report set yields false.
        /// </summary>
        internal static bool IsFilterSupported(ReportSet reportSet, Filter filter)
        {
            if (reportSet == null)
                return false;

            foreach (var joinedTable in reportSet.JoinedTables)
            {
                if (joinedTable.DbTable.Columns.AllValues.Cast<Column>().Any(c => c.FullName == filter.DbColumn.FullName))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Collects the displayable parameter filters of the report set and adds every filter of
        /// each subreport. Subreport filters are added as they are, without the checks and cloning
        /// that GetFilters(FilterCollection) applies, and AddIfNew skips repeats.
        /// </summary>
        internal static FilterCollection GetFilters(ReportSet reportSet)
        {
            FilterCollection result = GetFilters(reportSet.Filters);

            foreach (var rep in reportSet.Reports.All)
            {
                foreach (var filter in rep.Filters)
                {
                    result.AddIfNew(filter);
                }
            }

            return result;
        }

        internal static FilterCollection GetFilters(Report report)
        {
            return GetFilters(report.Filters);
        }

        /// <summary>
        /// Returns clones of the filters a user can set: parameter filters on a real column that
        /// are not field filters and use a value operator. When the time-period slider is shown,
        /// date/time columns are left out unless their operator is already InTimePeriod.
        /// </summary>
        internal static FilterCollection GetFilters(FilterCollection filters)
        {
            var newFilters = new FilterCollection();

            foreach (var filter in filters)
            {
                if (filter.DbColumn != null && filter.Parameter && !filter.FieldFilter && filter.IsValueOperator)
                {
                    if (!(SqlToolkit.IsDateTimeType(filter.DbColumn.SqlType) && AdHocSettings.ShowSliderTimePeriodFilter && filter.Operator != OperatorTypes.InTimePeriod))
                    {
                        // We are clonning the original one to be able to use it freely in the Design mode. Otherwise validations are kicking in
                        newFilters.AddIfNew(filter.Clone() as Filter);
                    }
                }
            }

            return newFilters;
        }

        /// <summary>
        /// Decides whether two filters from different subreports stand for the same dashboard
        /// filter. Operator, Not and field-filter flags must agree, and both filters need a column.
        /// Identical full column names match. Otherwise, and only with
        /// UseColumnNameForDashboardCommonFilters on, equal bare column names or an equal last part
        /// of the Column text match.
        /// </summary>
        [Tested]
        internal static bool FiltersMatch(Filter f1, Filter f2)
        {
            // We cannot use Filter.Compare() due to the fact that referenced column name can differ.
            // e.g. for Employee table we use such columns: Employee.FirstName, FirstName
            // filter - FirstName = [Employee].[FirstName] or [Employees].[First Name]
            // sub-report1 - Filter_Column=attr1, attr1=FirstName
            // sub-report2 - Filter_Column2=attr2, attr2=FirstName
            // to be able to combine all these filters we have to change this

            if (f1 == null || f2 == null) // This shouldn't happen in this mode!
            {
                return false;
            }

            if (!(f1.Operator == f2.Operator && f1.Not == f2.Not && f1.FieldFilter == f2.FieldFilter))
            {
                return false;
            }

            if (f1.DbColumn == null || f2.DbColumn == null)  // This shouldn't happen in this mode!
            {
                return false;
            }

            if (f1.DbColumn.FullName == f2.DbColumn.FullName)
            {
                return true;
            }

            if (!AdHocSettings.UseColumnNameForDashboardCommonFilters)
            {
                return false; // this method works only if UseColumnNameForDashboardCommonFilters = true
            }

            if (f1.DbColumn.Name == f2.DbColumn.Name)
            {
                return true;
            }

            if (string.IsNullOrEmpty(f1.Column) || string.IsNullOrEmpty(f2.Column))
            {
                return false;
            }

            // The Column text is split with DatabaseToolkit.SplitEntityName on the bracket,
            // double-quote and backtick separators. The last part has those quote characters
            // removed, so a bracketed or quoted name compares equal to its bare form.
            string[] parts1 = DatabaseToolkit.SplitEntityName(f1.Column, new string[] { "].[", "\".\"", "`.`" });
            string columnName1 = StringToolkit.RemoveSubstrings(parts1[parts1.Length - 1], new string[] { "[", "]", "\"", "`" });
            string columnName2 = StringToolkit.RemoveSubstrings(DatabaseToolkit.SplitEntityName(f2.Column, new string[] { "].[", "\".\"", "`.`" }).Last(), new string[] { "[", "]", "\"", "`" });
            return columnName1 == columnName2;
        }

        /// <summary>
        /// Uses the current request's parameters when there is a request, and none otherwise, in
        /// which case no query values are applied.
        /// </summary>
        [Tested]
        internal static FilterCollection GetDashboardCommonFilters(ReportSet reportSet)
        {
            NameValueCollection parameters = null;
            if (HttpContext.Current != null && HttpContext.Current.Request != null)
            {
                parameters = HttpContext.Current.Request.Params;
            }

            return GetDashboardCommonFilters(reportSet, parameters);
        }

        /// <summary>
        /// Builds the filter list shown for a dashboard: filters of the first active subreport that
        /// have a match in every active subreport. Returns an empty collection unless dashboard
        /// filters are enabled and the report set is a dashboard designer.
        /// </summary>
        [Tested]
        internal static FilterCollection GetDashboardCommonFilters(ReportSet reportSet, NameValueCollection parameters)
        {
            if (!AdHocSettings.ShowFiltersInDashboards)
                return new FilterCollection();

            if (reportSet.ReportSetType != ReportSetType.DashboardDesigner)
                return new FilterCollection();

            // take enabled reports
            var activeReports = new List<Report>();
            foreach (var rep in reportSet.Reports.All)
            {
                // A subreport counts as active when it is named and either has fields or is a
                // chart of type "Visualization".
                if (!string.IsNullOrEmpty(rep.Name))
                {
                    if (rep.Fields.Count > 0 || (rep.IsChart && rep.ChartTypeName == "Visualization"))
                    {
                        activeReports.Add(rep);
                    }
                }
            }

            if (activeReports.Count < 1)
                return new FilterCollection();

            // Candidates are clones of the first active subreport's filters, chosen by the same
            // rules as GetFilters(FilterCollection) except that Parameter is not required.
            var filtersForUi = activeReports[0].Filters.Where(
                f => f.DbColumn != null && !f.FieldFilter && f.IsValueOperator &&
                     !(SqlToolkit.IsDateTimeType(f.DbColumn.SqlType) && AdHocSettings.ShowSliderTimePeriodFilter && f.Operator != OperatorTypes.InTimePeriod)).Select(f => f.Clone() as Filter).ToList();

            if (filtersForUi.Count < 1)
                return new FilterCollection(filtersForUi);

            // Keys of the form "reportIndex_GUID" record which subreport filter is already paired
            // with a candidate, so one filter cannot satisfy two candidates. For example, two
            // "Country" filters in the first subreport are both shown only if every other
            // subreport has two distinct "Country" filters.
            HashSet<string> pickedFilters = new HashSet<string>();
            // due to removing of some filters from filtersForUi inside the cycle, we are traversing it from the end to beginning
            for (int i = filtersForUi.Count - 1; i > -1; i--)
            {
                var filterForUi = filtersForUi[i];
                bool matchedInAll = true; // becomes false if filterForUi is not found in at least one sub-report

                for (int repIdx = 0; repIdx < activeReports.Count; repIdx++)
                {
                    var report = activeReports[repIdx];

                    var curSubReportMatch = report.Filters.Where(
                        f => !pickedFilters.Contains((repIdx.ToString()+"_"+f.GUID.ToString())) && FiltersMatch(f, filterForUi)).ToList();

                    matchedInAll = matchedInAll && curSubReportMatch.Count > 0;
                    if (!matchedInAll)
                    {
                        break; // if filter was not picked in one sub-report - it should not be shown and so conitnuing is useless
                    }

                    // A match with equal values is preferred. When no match has equal values, the
                    // candidate's values are cleared so the UI shows it without a value, and the
                    // first match is still marked as picked.
                    Filter found = curSubReportMatch.FirstOrDefault(f => FiltersToolkit.IsFilterValuesEqual(filterForUi, f));

                        // filter with the same values such as in filterForUi was not found. we use the first one to use dbcolumn from it
                    if (found == null)
                    {
                        found = curSubReportMatch[0];

                        // for such filters we mast set UI filter to 'different' mode, which is 'empty'(null) filter with 1 value
                        filterForUi.Value = null;
                        filterForUi.Values.SetValue(null, 0);
                        filterForUi.Values.SetValue(null, 1);
                    }
                    pickedFilters.Add(repIdx.ToString()+"_"+found.GUID.ToString());
                }

                if (!matchedInAll)
                {
                    filtersForUi.RemoveAt(i);
                }

            }

            var result = new FilterCollection(filtersForUi);

            // Query values are applied last, so they replace the common values. The p1value
            // numbering counts only the candidates with Parameter set, in list order.
            if (parameters != null)
            {
                SetFiltersValuesFromQuery(result, parameters);
            }

            return result;
        }

        /// <summary>
        /// Loads the named report through AdHocSettings.AdHocConfig and wraps its top-level
        /// filters; a report that does not load yields an empty FiltersData.
        /// </summary>
        internal static FiltersData CollectSubreportFilters(string reportName)
        {
            FiltersData result = new FiltersData();

            var rs = AdHocSettings.AdHocConfig.LoadFilteredReportSet(reportName);
            if (rs != null)
            {
                result.Initialize(rs.Filters, rs);
            }

            return result;
        }

        /// <summary>
        /// Throws for a null or non-dashboard report set. Returns one entry per distinct referenced
        /// subreport name, each with filters loaded separately through CollectSubreportFilters, or
        /// an empty list when there are no reports or no references.
        /// </summary>
        internal static List<SubreportFilters> GetDashboardSubreportCommonFilters(ReportSet reportSet)
        {
            if (reportSet == null || !reportSet.IsDashBoard)
            {
                throw new ArgumentException("Parameter should be dashboard.", "reportSet");
            }

            List<SubreportFilters> result = new List<SubreportFilters>();

            if (reportSet.Reports.Count == 0)
            {
                return result;
            }

            List<string> subreports = reportSet.GetReferencedSubreports();
            if (subreports != null && subreports.Count > 0)
            {
                result = subreports.Distinct().Select(subreport => new SubreportFilters { SubreportFullName = subreport, FiltersData = CollectSubreportFilters(subreport) }).ToList();
            }

            return result;
        }

        /// <summary>
        /// A single value goes into Value, with null turned into "", unless the operator's control
        /// code is 2 (Between), which always uses Values. Zero values, more than one, or a Between
        /// value are copied into a new Values array of the same length. For example, {"a"} with
        /// Equals sets Value to "a", while {"1"} with Between gives a one-element Values.
        /// </summary>
        internal static void SetFilterValue(Filter filter, object[] values)
        {
            if (values.Length <= 1 && GetControlType(filter.Operator) != 2 && values.Length > 0
                /* Filters with multiple values (options) should be set as multiple values - the change is applied especially for compatibility with multiple option operators */)
            {
                filter.Value = values[0] ?? "";
            }
            else
            {
                filter.Values = new object[values.Length];
                Array.Copy(values, filter.Values, values.Length);
            }
        }

        /// <summary>
        /// True only when the collection is non-empty and no filter has a non-null Value or any
        /// non-null entry in Values; an empty collection returns false.
        /// </summary>
        internal static bool AllFiltersUndefined(FilterCollection filters)
        {
            bool result = filters.Count > 0;
            foreach (var filter in filters)
            {
                bool valuesAreNull = true;

                if (filter.Values != null && filter.Values.Length > 0)
                {
                    foreach (var filterValue in filter.Values)
                    {
                        if (filterValue != null)
                        {
                            valuesAreNull = false;
                            break;
                        }
                    }
                }

                if (filter.Value != null)
                {
                    valuesAreNull = false;
                }

                if (!valuesAreNull)
                {
                    result = false;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Renders one value for display. The display format is first applied to the whole value.
        /// For date/time and numeric columns, that result is replaced by formatting each
        /// comma-separated part on its own and joining the parts with ", ".
        /// </summary>
        private static string StringifyFilterValue(object val, string dateFormat, Filter filter, ReportSet rs)
        {
            if (val == null)
                return "";

            string format = filter.DisplayFormatString;
            string result = string.Format(string.IsNullOrEmpty(format) ? "{0}" : format, val);

            var expectedType = filter.GetExpectedValueSqlTypeGroup(rs);

            if (SqlToolkit.IsDateTimeSqlTypeGroup(expectedType))
            {
                result = val.ToString().Split(',').Select(dateString =>
                {
                    DateTime dateTime;

                    // Each part is parsed with en-US rules, and unparsable parts are kept as text.
                    // The column's display format is used unless it is empty or "{0}"; then the
                    // title date format is used, and failing that "{0}". The date is written with
                    // AdHocSettings.Culture.
                    if (!DateTime.TryParse(dateString,
                        CultureInfo.CreateSpecificCulture("en-US"), DateTimeStyles.None, out dateTime))
                    {
                        return dateString;
                    }

                    var formatToUse = string.IsNullOrEmpty(format) || format == "{0}"
                        ? string.IsNullOrEmpty(dateFormat) ? "{0}" : dateFormat
                        : format;

                    return !string.IsNullOrEmpty(formatToUse)
                        ? string.Format(AdHocSettings.Culture, formatToUse, dateTime)
                        : dateTime.ToString(AdHocSettings.Culture.DateTimeFormat);
                }).Aggregate((curr, next) => curr + ", " + next);
            }
            else if (SqlToolkit.IsNumericSqlTypeGroup(expectedType))
            {

                result = val.ToString().Split(',').Select(numericString =>
                {
                    double d;

                    // A numeric part is formatted only when a display format exists and the part
                    // parses as a double. With format "{0:N0}" and an en-US AdHocSettings.Culture,
                    // "1000,2000" becomes "1,000, 2,000".
                    return string.IsNullOrEmpty(format) || !double.TryParse(numericString, out d)
                        ? numericString
                        : string.Format(AdHocSettings.Culture, format, d);
                }).Aggregate((curr, next) => curr + ", " + next);
            }

            return result;
        }

        /// <summary>
        /// Returns the format string of the first detail-report field on the same column (compared
        /// case-insensitively) that uses a SimpleFormat and has no aggregate or one of the listed
        /// group, date, min, max or average keys. Otherwise it returns "{0:G}".
        /// </summary>
        private static string GetTitleDateFormat(ReportSet reportSet, string column)
        {
            string format = "{0:G}";
            var masterReport = reportSet.ExistingDetailOrNull;
            if (masterReport == null)
                return format;

            foreach (var field in masterReport.Fields)
            {
                if (field.DbColumn != null && field.DbColumn.FullName.ToLowerInvariant() == column.ToLowerInvariant() &&
                    AdHocSettings.Formats.Get(field.FormatString) != null &&
                    AdHocSettings.Formats.Get(field.FormatString) is SimpleFormat &&
                    field.HasAnyOfFunctionKeys(StandardAggregateFunctionKey.NONE, StandardAggregateFunctionKey.GROUP,
                        StandardAggregateFunctionKey.GROUP_BY_DATE, StandardAggregateFunctionKey.MAX,
                        StandardAggregateFunctionKey.MIN, StandardAggregateFunctionKey.AVG))
                {
                    format = ((SimpleFormat)AdHocSettings.Formats.Get(field.FormatString)).FormatString;
                    break;
                }
            }

            return format;
        }

        /// <summary>
        /// Produces one text line per visible filter that has a column or a calculated field,
        /// joined with Environment.NewLine. Each line starts with the filter's top-level alias and
        /// the operator text from GetOperatorName. A value that renders empty or as "..." leaves
        /// the line out.
        /// </summary>
        internal static string StringifyFilters(ReportSet reportSet)
        {
            List<string> sList = new List<string>();

            foreach (Filter filter in reportSet.Filters.Where(f => f != null && !f.Hidden && (!string.IsNullOrEmpty(f.Column) || f.GetCalcField(reportSet) != null)))
            {
                string op = GetOperatorName(filter.Operator, filter.Not);

                string dateFormat = "";
                if (filter.DbColumn != null)
                {
                    var typeGroup = Utility.GetSqlTypeGroup(filter.DbColumn.SqlType);

                    if (typeGroup == SqlTypeGroup.Date || typeGroup == SqlTypeGroup.DateTime)
                    {
                        dateFormat = GetTitleDateFormat(reportSet, filter.DbColumn.FullName);
                    }
                }

                if (filter.Operator == OperatorTypes.Blank)  //SOW-I-3481
                {
                    string s = string.Format(@"{0} {1}", filter.GetTopLevelAlias, op);
                    sList.Add(s);
                }
                else if (filter.Value != null && !filter.IsRangeOperator)
                {
                    // Each comma gets a following space, and StringToolkit.UnEscapeComma is then
                    // applied to the whole text.
                    string v = StringToolkit.UnEscapeComma(filter.Value.ToString().Replace(",", ", "));

                    // A value with Filter.CalcFieldPrefix refers to a field by GUID. It is shown
                    // as the bracketed description of the first field with that GUID in any
                    // subreport, or left as it is when none is found.
                    if(v.StartsWith(Filter.CalcFieldPrefix))
                    {
                        string fieldUid = v.Substring(Filter.CalcFieldPrefix.Length);
                        var allFields = new List<Field>();
                        foreach (var r in reportSet.Reports.All)
                        {
                            allFields.AddRange(r.Fields);
                        }

                        var appliedField = allFields.FirstOrDefault(fld => fld.GUID == fieldUid);
                        if (appliedField != null)
                        {
                            v = "[" + appliedField.Description + "]";
                        }
                    }


                    if (filter.Operator == OperatorTypes.InTimePeriod)
                    {
                        // A time-period value is replaced by the text of the period list item with
                        // the same value.
                        foreach (ListItem li in ResponseServer.GetPeriodListCollection())
                        {
                            if (li.Value == v)
                            {
                                v = li.Text;
                                break;
                            }
                        }
                    }
                    else
                    {
                        v = StringifyFilterValue(v, dateFormat, filter, reportSet);
                    }

                    if (string.IsNullOrEmpty(v) || v == "...")
                    {
                        v = null;
                    }

                    if (!string.IsNullOrEmpty(v))
                    {
                        // The DaysOld operator texts carry a {0} placeholder, so the value is
                        // placed inside the operator text instead of after it.
                        string s = op.Contains("{0}")
                            ? string.Format(@"{0} {1}", filter.GetTopLevelAlias, string.Format(op, v))
                            : string.Format(@"{0} {1} {2}", filter.GetTopLevelAlias, op, v);

                        sList.Add(s);
                    }
                }
                else if (filter.Values != null && filter.Values.Length > 0)
                {
                    // The counter advances only for non-null entries, so the second non-null value
                    // of a date/time filter is the one that gets the end-of-day time from
                    // AdjustRightDate.
                    var valIndex = 0;
                    var selectedValues = filter.Values
                        .Cast<object>()
                        .Select(v => {
                            var typeGroup = filter.GetExpectedValueSqlTypeGroup(reportSet);
                            if(v != null && valIndex++ == 1 /*second value*/ && SqlToolkit.IsDateTimeSqlTypeGroup(typeGroup))
                            {
                                // So that the right date to include the whole day is given as 11:59:59PM
                                v = AdjustRightDate(v);
                            }

                            return StringifyFilterValue(v, dateFormat, filter, reportSet);
                        })
                        .Where(v => !string.IsNullOrEmpty(v) && v != "...").ToList();

                    var result = string.Join(", ", selectedValues);
                    if (!string.IsNullOrEmpty(result))
                    {
                        sList.Add(string.Format(@"{0} {1} {2}", filter.GetTopLevelAlias, op, result));
                    }
                }
                else
                {
                    // Filters with neither a Value nor any Values are shown as alias and operator
                    // only.
                    sList.Add(string.Format(@"{0} {1}", filter.GetTopLevelAlias, op));
                }
            }

            return string.Join(Environment.NewLine, sList);
        }

        /// <summary>
        /// Looks the filter up in AdHocSettings.FilterAliases through ReportingToolkit.GetAlias.
        /// </summary>
        internal static string GetFilterAlias(string shortName, string fullName)
        {
            return ReportingToolkit.GetAlias(AdHocSettings.FilterAliases, shortName, fullName);
        }

        /// <summary>
        /// Adds one hidden filter for each column in the given joins that matches filterField, so a
        /// column joined under two aliases gets two filters, one per alias. An array criteria
        /// becomes an In filter with the array as Values, and any other criteria becomes an Equals
        /// filter with criteria as Value. Null collections are ignored.
        /// </summary>
        private static void ApplyHiddenFilter(JoinedTableCollection jtc, FilterCollection fc,
            string filterField, object criteria, bool orIsBlank)
        {
            if (jtc == null || fc == null)
                return;

            // Pass 1:   filling in tblcol_filter
            var tableVersusfilterLhs = new List<Tuple<string, string>>();
            // All matches are collected first, and filters are added only after the scan.
            foreach (var jt in jtc)
            {
                tableVersusfilterLhs.AddRange(jt.DbTable.Columns.AllValues.Cast<Column>().Where(c => Utility.ColumnMatchesColumnName(c, filterField))
                    .Select(c => new Tuple<string, string>(c.FullName, jt.Alias)));
            }

            // Pass 2:   scanning collected table/column mapping and applying each match
            foreach (var templ in tableVersusfilterLhs)
            {
                var f = new Filter(templ.Item1);
                f.OrIsBlank = orIsBlank;

                if (!string.IsNullOrEmpty(templ.Item2))
                {
                    f.AliasTable = templ.Item2;
                }

                if (criteria is Array)
                {
                    f.Operator = OperatorTypes.In;
                    f.Values = (Array)criteria;
                }
                else
                {
                    f.Operator = OperatorTypes.Equals;
                    f.Value = criteria;
                }
                fc.AddHidden(f);
            }
        }

        /// <summary>
        /// Adds hidden filters on filterField to the report set and to each subreport, each checked
        /// against its own joins. A one-element array is unwrapped, so {5} becomes 5 and gives an
        /// Equals filter. A one-element array that holds another array throws.
        /// </summary>
        internal static void AddHiddenFilters(ReportSet reportSet, string filterField, object criteria, bool orIsBlank)
        {
            if (reportSet == null || string.IsNullOrEmpty(filterField))
                return;

            if (criteria is Array && ((Array)criteria).Length == 1)
            {
                criteria = ((Array)criteria).GetValue(0);
                if (criteria is Array)
                    throw new Exception("Malformed hidden filter value for field " + filterField);
            }

            // Filtering for detail/summary
            ApplyHiddenFilter(reportSet.JoinedTables, reportSet.Filters, filterField, criteria, orIsBlank);
            
            // Filtering for sub-reports
            foreach (var r in reportSet.Reports.All)
            {
                ApplyHiddenFilter(r.JoinedTables, r.Filters, filterField, criteria, orIsBlank);
            }
        }

        /// <summary>
        /// Sets filters for a subreport embedded in a parent; parent filters are added when
        /// inheritance is on. A ddkUrl starting with the "\aRDDL\a" marker is parsed as a query
        /// string and passed to LoadFiltersFromQuery. Otherwise ddkParameters are applied by
        /// position to the drill-down keys.
        /// </summary>
        internal static void PrepareFiltersInEmbeddedSubreport(ReportSet reportSet, FilterCollection filtersFromParent,
            IEnumerable<string> ddkParameters, string ddkUrl)
        {
            if (AdHocSettings.InheritFiltersInSubreports)
            {
                AddFilters(reportSet, filtersFromParent);
            }

            // Surrounding double quotes are trimmed and commas escaped, as GetDdkValue does for
            // query values.
            var ddkParameterStrings = (ddkParameters ?? new string[0]).Select(s => StringToolkit.EscapeComma(s.Trim('"'))).ToList();

            string rddlUrlPart = null;
            if (ddkUrl != null && ddkUrl.StartsWith("\aRDDL\a"))
            {
                // 6 is the marker's length: a bell, four letters and a bell.
                rddlUrlPart = ddkUrl.Substring(6);
            }

            var secValuesCollection = new NameValueCollection();

            if (!string.IsNullOrEmpty(rddlUrlPart))
            {
                var ddkParams = rddlUrlPart.Split(new[] {'&'}, StringSplitOptions.RemoveEmptyEntries);
                foreach (var ddkParam in ddkParams)
                {
                    // Pairs without exactly two non-empty parts, such as "a=" or "a=b=c", are
                    // dropped. Each part is URL-decoded, then "%27" becomes a quote, "+" a space
                    // and a doubled backslash a single one.
                    var ddkBits = ddkParam.Split(new[] {'='}, StringSplitOptions.RemoveEmptyEntries);
                    if (ddkBits.Length == 2)
                    {
                        ddkBits[0] = (HttpUtility.UrlDecode(ddkBits[0]) ?? "").Replace("%27","'").Replace("+"," ").Replace(@"\\",@"\");
                        ddkBits[1] = (HttpUtility.UrlDecode(ddkBits[1]) ?? "").Replace("%27", "'").Replace("+", " ").Replace(@"\\", @"\");
                        secValuesCollection.Add(ddkBits[0], ddkBits[1]);
                    }
                }
            }
            
            if (secValuesCollection.Count > 0)
            {
                LoadFiltersFromQuery(reportSet, secValuesCollection);
            }                
            else if (ddkParameterStrings.Count > 0)
            {
                // Parameter i belongs to DrillDownKeys[i]. With IgnoreDdkValue1, the first
                // parameter is marked used at the start, so it is neither applied nor turned into
                // a new filter.
                bool[] usedDdkParams = new bool[ddkParameterStrings.Count];
                if (reportSet.IgnoreDdkValue1)
                {
                    usedDdkParams[0] = true;
                }

                // Each parameter goes to the first filter, in collection order, whose Column
                // equals its key, and later filters on that column are skipped.
                foreach (var filter in reportSet.Filters)
                {
                    for (int i = 0; i < ddkParameterStrings.Count; i++)
                    {
                        if (!usedDdkParams[i] && filter.Column == reportSet.DrillDownKeys[i])
                        {
                            ApplyFilterValue(filter, ddkParameterStrings[i]);
                            usedDdkParams[i] = true;
                        }
                    }
                }

                // Parameters with no matching filter create hidden filters on their key column.
                // Unlike SetDrillDownFilter, this splits off no alias and does not turn an empty
                // value into Blank.
                for (int i = 0; i < ddkParameterStrings.Count; i++)
                {
                    if (!usedDdkParams[i])
                    {
                        // Create a new filter instead
                        var f = new Filter(reportSet.DrillDownKeys[i]);
                        ApplyFilterValue(f, ddkParameterStrings[i]); //SOW-I-3518
                        reportSet.Filters.AddHidden(f);
                    }
                }
            }
        }

        /// <summary>
        /// Ensure correct right date(added 23:59:59 time) for between operator.
        /// </summary>
        internal static object AdjustRightDate(object rightDate)
        {
            // A value that parses as an en-US date and has no ':' gets " 23:59:59" appended and is
            // returned as a string, so "12/31/2020" becomes "12/31/2020 23:59:59". Values with a
            // time, unparsable values and null come back unchanged.
            if (rightDate == null) return null;

            var c = CultureInfo.CreateSpecificCulture("en-US");
            DateTime dateRightTemp;
            string sRightDate = rightDate.ToString();
            if (DateTime.TryParse(sRightDate, c, DateTimeStyles.None, out dateRightTemp) && !sRightDate.Contains(":"))
            {
                sRightDate += " 23:59:59";
                return sRightDate;
            }
            return rightDate;
        }

        /// <summary>
        /// These three operators take a list of choices, and GetFilterValueFromQuery escapes each
        /// list item for them.
        /// </summary>
        internal static bool IsTrulyMultipleOperator(OperatorTypes operatorType)
        {
            return operatorType == OperatorTypes.Equals_Multiple || operatorType == OperatorTypes.EqualsPopup ||
                   operatorType == OperatorTypes.Equals_CheckBoxes;
        }

        /// <summary>
        /// The same operators as IsTrulyMultipleOperator, plus Equals_Select.
        /// </summary>
        internal static bool IsValuesRequedOperator(OperatorTypes operatorType)
        {
            return operatorType == OperatorTypes.EqualsPopup || operatorType == OperatorTypes.Equals_Select ||
                operatorType == OperatorTypes.Equals_Multiple || operatorType == OperatorTypes.Equals_CheckBoxes;
        }

        /// <summary>
        /// Returns the operator text that StringifyFilters prints. The Not flag changes the text
        /// only for Like, the Equals family, Between/In and Blank. The DaysOld texts hold a {0} for
        /// the value, and localized words come from ManagedResources. Unlisted operators give an
        /// empty string.
        /// </summary>
        internal static string GetOperatorName(OperatorTypes operatorType, bool not)
        {
            string operatorName = "";

            switch (operatorType)
            {
                case OperatorTypes.Like:
                    operatorName = not ? ManagedResources.Instance["IsntLike"] : ManagedResources.Instance["Like"];
                    break;
                case OperatorTypes.Equals:
                case OperatorTypes.Equals_Select:
                case OperatorTypes.Equals_Multiple:
                case OperatorTypes.EqualsPopup:
                case OperatorTypes.Equals_TextArea:
                case OperatorTypes.Equals_Autocomplete:
                case OperatorTypes.Equals_CheckBoxes:
                case OperatorTypes.Equals_TreeView:
                    operatorName = not ? "<>" : "=";
                    break;
                case OperatorTypes.LessThan:
                    operatorName = "<";
                    break;
                case OperatorTypes.GreaterThan:
                    operatorName = ">";
                    break;
                // The negated comparisons are shown as their opposites, so LessThanNot appears as
                // ">=" and GreaterThanNot as "<=".
                case OperatorTypes.LessThanNot:
                    operatorName = ">=";
                    break;
                case OperatorTypes.GreaterThanNot:
                    operatorName = "<=";
                    break;
                case OperatorTypes.BeginsWith:
                    operatorName = ": " + ManagedResources.Instance["BeginsWith"];
                    break;
                case OperatorTypes.EndsWith:
                    operatorName = ": " + ManagedResources.Instance["EndsWith"];
                    break;
                case OperatorTypes.LessThan_DaysOld:
                    operatorName = "< {0} " + ManagedResources.Instance["DaysOldFormat"];
                    break;
                case OperatorTypes.GreaterThan_DaysOld:
                    operatorName = "> {0} " + ManagedResources.Instance["DaysOldFormat"];
                    break;
                case OperatorTypes.Equals_DaysOld:
                    operatorName = "= {0} " + ManagedResources.Instance["DaysOldFormat"];
                    break;
                case OperatorTypes.Between:
                case OperatorTypes.In:
                    operatorName = ": " + (not ? ManagedResources.Instance["IsntBetween"] : ManagedResources.Instance["Between"]);
                    break;
                case OperatorTypes.InTimePeriod:
                    operatorName = "=";
                    break;
                case OperatorTypes.BetweenTwoDates:
                    operatorName = ": " + ManagedResources.Instance["BetweenTwoDates"];
                    break;
                case OperatorTypes.EqualsCalendar:
                    operatorName = "=";
                    break;
                case OperatorTypes.True:
                    operatorName = "= " + ManagedResources.Instance["True"];
                    break;
                case OperatorTypes.False:
                    operatorName = "= " + ManagedResources.Instance["False"];
                    break;
                case OperatorTypes.Blank:
                    operatorName = (not ? "<> " : "= ") + ManagedResources.Instance["Blank"];
                    break;
            }

            return operatorName;
        }
    }
}
