/*
 * Turns a report set's filter collection into plain data objects for a web response.
 * FiltersData.Initialize walks the collection and builds a FilterData for each filter marked as a
 * parameter. It then gathers subreport filters from one of three sources, depending on the parent
 * report set. Each FilterData copies identity and flags from its filter, composes the operator key
 * and formats the filter's values, with dates first written as US text and then converted to the
 * configured culture. For some control types it also fills ExistingLabels and ExistingValues with
 * choices fetched through ResponseServer; that lookup is limited by clones of the filters before
 * it, or by all filters when a filter logic expression is set.
 */
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.UI.WebControls;

namespace Teltera.AdHoc.Webservices
{
    public class FilterData
    {
        public string FriendlyColumnName;
        public string Alias;
        public int ControlType;
        public string Type;
        public string Value;
        public string[] Values;
        public string[] ExistingLabels;
        public string[] ExistingValues;
        public string ValueFormat;
        public string Uid;
        public string GUID;
        public string ColumnName;
        public string FieldGuid;
        public string AliasTable;
        public bool Parameter;
        public string OperatorValue;
        public string OperatorFriendlyName;
        public bool Removed;
        public bool AgainstHiddenField;
        public bool FieldFilter;
        public bool DupFilter;
        public bool Required;
        public string CustomDestination;

        public FilterData() { }

        /// <summary>
        /// Reads the filter at filterIndex, but the whole of fc matters because earlier filters are
        /// cloned into the context used to query existing values. If the filter has no DbColumn and
        /// targetReport is null, calculated fields are searched in every report of parentReportSet,
        /// so that argument must then be set.
        /// </summary>
        public FilterData(FilterCollection fc, int filterIndex, Hashtable hiddenColumns, ReportSet parentReportSet, Report targetReport)
        {
            var f = fc[filterIndex];
            Uid = f.Uid;
            GUID = f.GUID;
            Parameter = f.Parameter;
            // Null alias table and alias become empty strings, so later concatenation and
            // comparisons never see null.
            AliasTable = f.AliasTable ?? "";
            Required = f.Required;
            FieldFilter = f.FieldFilter;

            Alias = f.Alias ?? "";

            FriendlyColumnName = f.GetFriendlyColumnName;
            ControlType = FiltersToolkit.GetControlType(f.Operator, f.FieldFilter);

            // A custom popup registered for the column is kept for popup-style equals filters. An
            // empty result leaves CustomDestination null, which later lets control type 6 load
            // existing values.
            if (f.Operator == OperatorTypes.EqualsPopup)
            {
                var popupControl = Utility.GetCustomPopupForColumn(f.Column);
                if (!string.IsNullOrEmpty(popupControl))
                {
                    CustomDestination = popupControl;
                }
            }

            OperatorValue = f.Operator.ToString();

            // Each value of the operator list is a ListItemCollection. The item whose Value equals
            // the composed key from GetFilterOperatorName supplies the display text, with single
            // quotes escaped by a backslash. If several items match, the last one wins; if none
            // match, OperatorFriendlyName stays null.
            foreach (var obj in ResponseServer.GetOperatorList(SqlType.Null, false, ColumnName).Values)
            {
                foreach (ListItem li in (ListItemCollection)obj)
                {
                    if (li.Value != GetFilterOperatorName(f)) continue;
                    OperatorFriendlyName = li.Text.Replace("'", "\\'");
                }
            }

            // Same composition as GetFilterOperatorName: a negated field filter with operator
            // Equals yields "NotEqualsField".
            if (f.Not)
            {
                OperatorValue = "Not" + OperatorValue;
            }
            if (f.FieldFilter)
            {
                OperatorValue += "Field";
            }

            // Without a database column the filter is handled as a calculated field. ColumnName
            // falls back to the alias, Type becomes "(calc)", and FieldGuid is set only when some
            // field's GUID equals CalcFieldId.
            if (f.DbColumn != null)
            {
                ColumnName = f.DbColumn.FullName;
                if (f.DbColumn.Type != null)
                    Type = f.DbColumn.Type.Name;

                if (Utility.HashtableContainsColumnKey(hiddenColumns, f.DbColumn))
                {
                    AgainstHiddenField = true;
                }
            }
            else 
            {
                ColumnName = Alias;
                var allFields = new List<Field>();
                if (targetReport != null)
                {
                    allFields.AddRange(targetReport.Fields);
                } else 
                {
                    foreach (var rs in parentReportSet.Reports.All)
                    {
                        allFields.AddRange(rs.Fields);
                    }
                }
                foreach(var field in allFields) 
                {
                    if(field.GUID == f.CalcFieldId) 
                    {
                        FieldGuid = field.GUID;
                        break;
                    }
                }
                Type = "(calc)";
            }

            Value = "";
            if (f.Value != null)
            {
                Value = f.Value.ToString();
            }

            // Each value becomes a string, with null turned into "". DateTime values are written
            // in en-US as MM/dd/yyyy. " HH:mm:ss" is added unless the control is date-only
            // (between two dates or equals calendar) and time display in pickers is switched off.
            Values = new string[f.Values.Length];
            var dateOnlyControl = f.Operator == OperatorTypes.BetweenTwoDates || f.Operator == OperatorTypes.EqualsCalendar;
            var showTimeSuffix = !dateOnlyControl || AdHocSettings.ShowTimeInFilterPickers ? " HH:mm:ss" : "";
            for (var i = 0; i < f.Values.Length; i++)
            {
                Values[i] = "";
                if (f.Values.GetValue(i) != null)
                {
                    if (f.Values.GetValue(i) is DateTime)
                        Values[i] = ((DateTime)f.Values.GetValue(i)).ToString("MM/dd/yyyy" + showTimeSuffix, CultureInfo.CreateSpecificCulture("en-US"));
                    else
                        Values[i] = f.Values.GetValue(i).ToString();
                }
            }

            // For filters expecting DateTime, the US-format strings above are converted to the
            // configured culture by DateUsToLoc. A jQuery form of the culture's short date pattern
            // is sent alongside.
            if (f.GetExpectedValueType(parentReportSet) == typeof(DateTime))
            {
                ValueFormat = Utility.DotNetToJQueryDateFormat(AdHocSettings.Culture.DateTimeFormat.ShortDatePattern);
                Value = DateTimeToolkit.DateUsToLoc(Value, dateOnlyControl);
                for (var i = 0; i < Values.Length; i++)
                {
                    Values[i] = DateTimeToolkit.DateUsToLoc(Values[i], dateOnlyControl);
                }
            }

            var labels = new List<string>();
            var newValues = new List<string>();
            // Since && binds tighter than ||, the CustomDestination check applies only to control
            // type 6; types 3, 10 and 8 always get a choice list.
            if (ControlType == 3 ||
                ControlType == 10 ||
                ControlType == 8 ||
                ControlType == 6 && string.IsNullOrEmpty(CustomDestination))
            {
                var list = new FilterCollection();
                // By default only clones of the filters before this one form the lookup context,
                // so each filter's choices are narrowed by the earlier ones. With a filter logic
                // expression, every filter and the expression are copied.
                var finishIndex = filterIndex;
                // example is bad way to determine that this is report filtration and not filtration for full report sets (pivot) as in case of the EqualsPopup
                if (!string.IsNullOrEmpty(fc.FilterLogicValue) && !fc.FilterLogicValue.StartsWith("example"))
                {
                    list.FilterLogicValue = fc.FilterLogicValue;
                    finishIndex = fc.Count;
                }
                for (var i = 0; i < finishIndex; i++)
                {
                    // Null entries are logged and skipped rather than cloned.
                    if (fc[i] == null)
                    {
                        Log.WriteError("Filter is null in FilterData constructor, index=" + i, null);
                    }
                    else
                    {
                        list.Add((Filter)fc[i].Clone());
                    }
                }
                Hashtable hs = new Hashtable();
                // Field filters compare against another column, so the choices are columns of
                // every joined table, keyed by table name plus alias with duplicates removed. A
                // "..." entry comes first. Each non-empty table key then adds a heading label with
                // a null value, followed by its columns.
                if (f.FieldFilter && parentReportSet != null)
                {
                    var outerTableNames = new List<string>();
                    var joinedTables = parentReportSet.JoinedTables.GetAliasedJoinedTables();
                    foreach (var jt in joinedTables)
                    {
                        var tableName = jt.TableName + (jt.AliasWithSeparatorOrEmpty);
                        if (!outerTableNames.Contains(tableName))
                            outerTableNames.Add(tableName);
                    }

                    hs = ResponseServer.GetColumnList(outerTableNames.ToArray(), false, false, StandardAggregateFunctionKey.NONE, false, false, true);
                    labels.Add("...");
                    newValues.Add("...");

                    if (hs != null)
                        foreach (var tn in hs.Keys)
                        {
                            if (!string.IsNullOrEmpty(tn.ToString()))
                            {
                                labels.Add(tn.ToString());
                                newValues.Add(null);
                            }
                            foreach (ListItem li in (ListItemCollection)hs[tn])
                            {
                                labels.Add(li.Text);
                                newValues.Add(li.Value);
                            }
                        }
                    else
                        Log.WriteError("Columns list (hs) is null in FilterData constructor", null);
                }

                else if (f.DbColumn != null)
                {
                    // The column name carries the alias table after an apostrophe separator. The
                    // result's "" entry must hold at least two lists: labels first, then values.
                    var columnName = f.DbColumn.FullName;
                    if (!string.IsNullOrEmpty(f.AliasTable))
                        columnName += "'" + f.AliasTable;
                    hs = ResponseServer.GetExistentValuesList(columnName, AdHocSettings.EqualsSelectLimit, parentReportSet ?? AdHocContext.CurrentReportSet, targetReport, list, false);

                    if (hs != null && hs[""] != null && ((List<List<string>>)hs[""]).Count >= 2)
                    {
                        labels = ((List<List<string>>)hs[""])[0];
                        newValues = ((List<List<string>>)hs[""])[1];

                        // The current value is reconciled with the fetched choices and written
                        // back to the filter as well. A single value that is not a choice becomes
                        // "...". A comma-separated value keeps only its listed parts: "a,b,c" with
                        // choices a and c becomes "a,c", or "..." if none remain.
                        if (Value != null)
                        {
                            if (!Value.Contains(",") && !newValues.Contains(Value))
                            {
                                Value = "...";
                                f.Value = "...";
                            }
                            else if (Value.Contains(","))
                            {
                                var vals = string.Join(",", Value.Split(',').Where(v => newValues.Contains(v)));
                                vals = !String.IsNullOrEmpty(vals) ? vals : "...";
                                Value = vals;
                                f.Value = vals;
                            }
                        }
                    }
                    else
                        Log.WriteError("hs or hs[\"\"] is null, or hs[\"\"].Count is less than 2 in FilterData constructor", null);

                }
                else
                {
                    Log.WriteError("f.dbColumn is null in FilterData constructor", null);
                }
                // For control type 8, a leading "..." placeholder found in both lists is removed
                // from each, so the lists stay aligned.
                if (ControlType == 8 && labels != null && labels.Count > 0 && labels[0] == "..." &&
                        newValues != null && newValues.Count > 0 && newValues[0] == "...")
                {
                    labels.RemoveAt(0);
                    newValues.RemoveAt(0);
                }
            }
            else if (ControlType == 4)
            {
                // Control type 4 takes its choices from the period list's "" entry.
                var hs = ResponseServer.GetPeriodList();
                if (hs != null && hs[""] != null)
                    foreach (ListItem li in (ListItemCollection)hs[""])
                    {
                        labels.Add(li.Text);
                        newValues.Add(li.Value);
                    }
                else
                    Log.WriteError("hs or hs[\"\"] is null in FilterData constructor", null);
            }
            else if (ControlType == 11)
            {
                // Control type 11 flattens a tree of possible values into the two lists via
                // WriteTree. f.DbColumn must be set here because its FullName is read directly.
                foreach (var vtn in AdHocSettings.AdHocConfig.GetPossibleValuesAsTree(f.DbColumn.FullName, AdHocSettings.EqualsSelectLimit, AdHocContext.CurrentReportSet))
                {
                    ResponseServer.WriteTree(vtn, string.Empty, string.Empty, ref labels, ref newValues);
                }
            }


            // Labels are HTML-encoded before export; values are left as they are.
            if (labels != null)
            {
                for (var i = 0; i < labels.Count; i++)
                {
                    labels[i] = StringToolkit.HttpUtilityHtmlEncode(labels[i]);
                }
                ExistingLabels = labels.ToArray();
            }

            if (newValues != null)
            {
                ExistingValues = newValues.ToArray();
            }
        }

        /// <summary>
        /// Builds the operator key from an optional "Not" prefix, the operator name and an optional
        /// "Field" suffix. The constructor matches this key against operator list item values.
        /// </summary>
        internal static string GetFilterOperatorName(Filter f)
        {
            var result = f.Operator.ToString();
            if (f.Not)
            {
                result = "Not" + result;
            }
            if (f.FieldFilter)
            {
                result += "Field";
            }
            return result;
        }
    }

    /// <summary>
    /// Response object holding the parameter filters of one collection, its filter logic expression
    /// and the filters of related subreports.
    /// </summary>
    public class FiltersData : ResponseObject
    {
        public FilterData[] Filters;
        public SubreportFilters[] SubreportsFilters;
        public string FilterLogic;

        /// <summary>
        /// Without a target report, calculated fields are looked up across all reports of parent.
        /// </summary>
        public void Initialize(FilterCollection fc, ReportSet parent)
        {
            Initialize(fc, parent, null);
        }

        /// <summary>
        /// Only filters with Parameter set are exported. Each is still built with the full
        /// collection and its own index, so lookups also see non-parameter filters. Subreport
        /// filters come from the parent's stored subreport collections if present, each turned
        /// recursively into a FiltersData against its loaded report set. Otherwise they come from
        /// dashboard common filters, and failing that from the subreports the parent references.
        /// </summary>
        public void Initialize(FilterCollection fc, ReportSet parent, Report targetReport)
        {
            var records = new List<FilterData>();
            var hs = AdHocSettings.HiddenColumnsLower;
            for (var i = 0; i < fc.Count; i++)
            {
                if (fc[i].Parameter)
                    records.Add(new FilterData(fc, i, hs, parent, targetReport));
            }

            Filters = records.ToArray();
            FilterLogic = fc.FilterLogicValue;

            var subreportsFilters = new List<SubreportFilters>();

            if (parent != null && parent._subreportsFilters != null)
            {
                foreach (var subreportFiltersCollection in parent._subreportsFilters)
                {
                    var subreportFilters = new SubreportFilters();
                    subreportFilters.SubreportFullName = subreportFiltersCollection.SubreportFullName;
                    var data = new FiltersData();
                    data.Initialize(subreportFiltersCollection.Filters, AdHocSettings.AdHocConfig.LoadFilteredReportSet(subreportFiltersCollection.SubreportFullName));
                    subreportFilters.FiltersData = data;
                    subreportsFilters.Add(subreportFilters);
                }
            }
            else if (parent != null && parent.IsDashBoard)
            {
                subreportsFilters = FiltersToolkit.GetDashboardSubreportCommonFilters(parent);
            }
            else if (parent != null)
            {
                foreach (var subreportName in parent.GetReferencedSubreports())
                {
                    var subreportFilters = new SubreportFilters();
                    subreportFilters.SubreportFullName = subreportName;
                    subreportFilters.FiltersData = FiltersToolkit.CollectSubreportFilters(subreportName);
                    subreportsFilters.Add(subreportFilters);
                }
            }

            // SubreportsFilters stays null, not an empty array, when no subreport filters are
            // found.
            if (subreportsFilters.Count > 0)
                SubreportsFilters = subreportsFilters.ToArray();
        }
    }
}
