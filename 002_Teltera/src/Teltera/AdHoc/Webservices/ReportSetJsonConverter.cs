/*
 * Converts a ReportSet to and from the nested JSON object used by the ad hoc web services, and
 * back again. ReportSetToJson builds one object with a section each for schedule, sharing,
 * options, joined tables, fields, drill-down keys, charts, filters, filter options and pivot.
 * JsonToReportSet resets the report set to its defaults and then reads those sections back in a
 * fixed order. Each writer has a paired reader, and the two must agree on key names and encodings
 * such as the one-letter alignment codes, the "asc"/"desc" sort strings, the "Not"/"Field"
 * operator decorations and the "#RRGGBB" colors. The field, option and pivot readers share the
 * report set's detail Report, reusing it when it exists and creating a "Detail" report otherwise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Web.UI.WebControls;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc.Webservices
{
    /// <summary>
    /// Concrete converter that maps every report set section to a JSON key and back, using static
    /// helpers for each section.
    /// </summary>
    internal class ReportSetJsonConverter : ReportSetJsonConverterBase
    {
        /// <summary>
        /// Collects every section into one object; "top" here is the report set's own Top, while
        /// the options section carries the detail report's Top when a detail report exists.
        /// </summary>
        internal override JsonObject ReportSetToJson(ReportSet reportSet)
        {
            return new JsonObject
            {
                { "reportName", reportSet.ReportName },
                { "reportCategory", reportSet.ReportCategory },
                { "reportId", reportSet.ReportID },
                { "top", reportSet.Top },
                { "schedule", ScheduleToJson(reportSet) },
                { "share", ShareToJson(reportSet) },
                { "options", CommonOptionsToJson(reportSet) },
                { "joinedTables", JoinedTablesToJson(reportSet) },
                { "activeFields", FieldsToJson(reportSet) },
                { "drillDownFields", DdFieldsToJson(reportSet) },
                { "charts", ChartsToJson(reportSet) },
                { "filters", FiltersToJson(reportSet) },
                { "filterOptions", FilterOptionsToJson(reportSet) },
                { "pivot", PivotsToJson(reportSet) }
            };
        }

        /// <summary>
        /// Populates an existing ReportSet in place. SetDefaultValues runs first so that any
        /// section the JSON leaves out falls back to defaults rather than keeping earlier values.
        /// Filters are read after joined tables and fields, and each filter's expected value type
        /// is looked up against the report set at that point.
        /// </summary>
        internal override void JsonToReportSet(JsonObject reportData, ReportSet reportSet)
        {
            reportSet.SetDefaultValues();

            reportSet.ReportName = reportData.GetString("reportName");
            reportSet.ReportCategory = reportData.GetString("reportCategory");
            reportSet.ReportID = reportData.GetString("reportId");
            reportSet.CheckBoxDataSources = true;

            JsonToSchedule(reportSet, reportData.GetJson("schedule"));
            JsonToShare(reportSet, reportData.GetJsonArray("share"));
            JsonToCommonOptions(reportSet, reportData.GetJson("options"));
            JsonToJoinedTables(reportSet, reportData.GetJsonArray("joinedTables"));
            JsonToFields(reportSet, reportData.GetJsonArray("fields"));
            JsonToDdFields(reportSet, reportData.GetArray<string>("drillDownFields"));
            JsonToCharts(reportSet, reportData.GetJsonArray("charts"));
            // The whole report object is passed as well because the filter reader pulls its
            // "filterOptions" section from it.
            JsonToFilters(reportData, reportSet, reportData.GetJsonArray("filters"));
            JsonToPivots(reportSet, reportData.GetJson("pivot"));
        }

        /// <summary>
        /// Throws when the "joinedTables" array is null. Otherwise the driver builds the joined
        /// table list from the table system names.
        /// </summary>
        private static void JsonToJoinedTables(ReportSet reportSet, JsonObject[] tables)
        {
            if (tables == null)
            {
                throw new Exception("Tables collection not found or empty.");
            }

            // Entries with a null or empty "sysname" are dropped, so [{sysname:"A"},{sysname:""}]
            // yields just ["A"].
            var sysNames = tables.Select(t => t.GetString("sysname")).Where(t => !string.IsNullOrEmpty(t)).ToArray();
            reportSet.JoinedTables = AdHocContext.Driver.CreateJoinedTablesList(sysNames, reportSet);
        }

        /// <summary>
        /// Writes only each joined table's name under "sysname", which is the one key the reader
        /// uses.
        /// </summary>
        private static JsonObject[] JoinedTablesToJson(ReportSet reportSet)
        {
            return reportSet.JoinedTables
                .Select(joinedTable => new JsonObject
                {
                    { "sysname", joinedTable.TableName }
                }).ToArray();
        }

        /// <summary>
        /// Returns an empty array when there is no detail report. Only visible columns are written,
        /// and the indexed Select overload passes each column's position into FieldToJson.
        /// </summary>
        private static JsonObject[] FieldsToJson(ReportSet reportSet)
        {
            var report = reportSet.ExistingDetailOrNull;
            if(report == null)
            {
                return new JsonObject[0];
            }

            return ReportSet.GetVisibleColumns(report.Fields).Select(FieldToJson).ToArray();
        }
        
        /// <summary>
        /// The (field, index) signature fits the indexed Select overload. The index becomes a
        /// 1-based "order" that the reader sorts on, so the first visible column gets order 1.
        /// </summary>
        private static JsonObject FieldToJson(Field field, int index)
        {
            var fieldJson = new JsonObject();

            fieldJson["guid"] = field.GUID;
            fieldJson["sysname"] = field.DbColumn.FullName;
            fieldJson["description"] = field.Description;
            fieldJson["order"] = index+1;
            // Format and both group-by function keys are wrapped as {"value": ...}, which matches
            // JsonToField reading them through a nested GetJson followed by GetString("value").
            fieldJson["format"] = new JsonObject { { "value", field.FormatString } };
            fieldJson["groupByFunction"] = new JsonObject { { "value", field.AggregateFunctionKey } };
            fieldJson["groupBySubtotalFunction"] = new JsonObject { { "value", field.SubtotalFunctionKey } };
            fieldJson["subtotalExpression"] = field.SubtotalExpression;
            
            // Ascending and descending become "asc" and "desc". Any other order type is written as
            // null, which the reader turns back into OrderType.NONE.
            switch(field.OrderType)
            {
                case OrderType.ASC:
                    fieldJson["sort"] = "asc";
                    break;
                case OrderType.DESC:
                    fieldJson["sort"] = "desc";
                    break;
                default:
                    fieldJson["sort"] = null;
                    break;
            }
            fieldJson["drillDownStyle"] = field.DrillDownStyle;
            // An empty URL, or one starting with "example:", is written as an empty string, so
            // such URLs do not survive a round trip.
            fieldJson["customUrl"] = string.IsNullOrEmpty(field.Url) || field.Url.StartsWith("example:") ? "" : field.Url;
            fieldJson["subreport"] = field.TargetReport;
            fieldJson["expression"] = field.Coefficient;
            fieldJson["expressionType"] = field.ExpressionType;
            fieldJson["groupByExpression"] = field.GroupByExpression;
            fieldJson["italic"] = field.IsItalic;
            fieldJson["columnGroup"] = field.ColumnGroup;
            // Highlight and value range objects are written as their description strings, or ""
            // when absent. The reader rebuilds the objects from non-empty strings and leaves them
            // null otherwise.
            fieldJson["textHighlight"] = field.TextHighlight != null ? field.TextHighlight.HighlightDescription : "";
            fieldJson["cellHighlight"] = field.Highlight != null ? field.Highlight.HighlightDescription : "";
            fieldJson["valueRange"] = field.ValueRanges != null ? field.ValueRanges.RangeValueDescription : "";
            // Width travels as a string such as a Unit's ToString output and is read back with
            // Unit.Parse.
            fieldJson["width"] = field.Width.ToString();
            // Justifications use the one-letter codes from AlignToString so StringToAlign can
            // reverse them.
            fieldJson["labelJustification"] = AlignToString(field.LabelJustification);
            fieldJson["valueJustification"] = AlignToString(field.Justification);
            fieldJson["gradient"] = field.Gradient;
            fieldJson["visible"] = field.Visible;
            fieldJson["bold"] = field.IsBold;
            fieldJson["isVgUsed"] = field.Master;
            fieldJson["separator"] = field.Separator;
            fieldJson["breakPageAfterVg"] = field.PageBreak;

            return fieldJson;
        }

        /// <summary>
        /// Incoming field objects are sorted in place by their "order" value, so column order
        /// follows the order numbers and not array position: orders 3, 1, 2 become 1, 2, 3. The
        /// detail report's existing fields are cleared and fully replaced.
        /// </summary>
        private static void JsonToFields(ReportSet reportSet, JsonObject[] fields)
        {
            Array.Sort(fields, new FieldsComparer());

            Report report = reportSet.ExistingDetailOrNull ?? reportSet.Reports.CreateNewReport("Detail", AdHocSettings.DefaultReportOrder);
            report.Fields.Clear();
            report.Fields.AddRange(fields.Select(JsonToField));
        }

        /// <summary>
        /// Builds one Field from a field object produced by FieldToJson. It is also used for pivot
        /// columns and pivot cell values, so all three share one encoding.
        /// </summary>
        private static Field JsonToField(JsonObject field)
        {
            // The nested format and function objects are fetched first, and their "value" strings
            // are read from them below.
            var format = field.GetJson("format");
            var groupByFunction = field.GetJson("groupByFunction");
            var groupBySubtotalFunction = field.GetJson("groupBySubtotalFunction");
            string fieldGuid = field.GetString("guid");
            string sysname = field.GetString("sysname");
            string description = field.GetString("description");
            string fieldFormat = format.GetString("value");
            string groupByFunctionStr = groupByFunction.GetString("value");
            string groupBySubtotalFunctionStr = groupBySubtotalFunction.GetString("value");
            string subtotalExpression = field.GetString("subtotalExpression");
            string sort = field.GetString("sort");
            string drillDownStyle = field.GetString("drillDownStyle");
            string customUrl = field.GetString("customUrl");
            string subreport = field.GetString("subreport");
            string coefficient = field.GetString("expression");
            string expressionType = field.GetString("expressionType");
            string labelJustification = field.GetString("labelJustification");
            string valueJustification = field.GetString("valueJustification");
            string width = field.GetString("width");
            string fieldTextHighlight = field.GetString("textHighlight");
            string fieldHighlight = field.GetString("cellHighlight");
            string fieldValueRanges = field.GetString("valueRange");
            string columnGroup = field.GetString("columnGroup");

            bool italic = field.GetBool("italic");
            bool visible = field.GetBool("visible");
            bool bold = field.GetBool("bold");
            bool masterColumn = field.GetBool("isVgUsed");
            bool gradient = field.GetBool("gradient");
            bool pageBreak = field.GetBool("breakPageAfterVg");
            bool separator = field.GetBool("separator");
            bool groupByexpression = field.GetBool("groupByExpression");

            // The field is created from its system name. Highlight, text highlight and value
            // ranges stay null when their strings are empty, mirroring the "" the writer emits for
            // missing objects.
            var field_ = new Field(sysname)
            {
                GUID = fieldGuid,
                Description = description,
                Visible = visible,
                IsItalic = italic,
                ColumnGroup = columnGroup,
                IsBold = bold,
                Master = masterColumn,
                PageBreak = pageBreak,
                Separator = separator,
                ExpressionType = expressionType,
                GroupByExpression = groupByexpression,
                Coefficient = coefficient,
                LabelJustification = StringToAlign(labelJustification),
                Justification = StringToAlign(valueJustification),
                Gradient = gradient,
                Url = customUrl,
                Highlight = string.IsNullOrEmpty(fieldHighlight) ? null : new FieldHighlightInfo(fieldHighlight),
                TextHighlight = string.IsNullOrEmpty(fieldTextHighlight) ? null : new FieldHighlightInfo(fieldTextHighlight),
                ValueRanges = string.IsNullOrEmpty(fieldValueRanges) ? null : new FieldRangeValueInfo(fieldValueRanges)
            };
            // An aggregate key that is null or does not parse becomes
            // StandardAggregateFunctionKey.NONE.
            ApplyAggregateFunction(groupByFunctionStr, field_);

            // SubtotalFunctionKey
            if(groupBySubtotalFunctionStr != null)
            {
                // The special expression key is stored as the raw string, and its formula comes
                // from SubtotalExpression below. Any other string is parsed as a standard
                // aggregate key, and a string that does not parse clears the subtotal.
                if(groupBySubtotalFunctionStr != (string) SpecialFunctionKey.EXPRESSION)
                {
                    StandardAggregateFunctionKey keyParsed;
                    if(StandardAggregateFunctionKey.TryParse(groupBySubtotalFunctionStr, out keyParsed))
                    {
                        field_.SubtotalFunctionKey = keyParsed;
                    }
                    else
                    {
                        field_.SubtotalFunctionKey = null;
                    }
                }
                else
                {
                    field_.SubtotalFunctionKey = groupBySubtotalFunctionStr;
                }
            }
            else
            {
                field_.SubtotalFunctionKey = null;
            }
            // The subtotal expression is copied as given, whichever subtotal key was chosen.
            field_.SubtotalExpression = subtotalExpression;
            //drilldown
            if(!string.IsNullOrEmpty(drillDownStyle))
            {
                field_.DrillDownStyle = drillDownStyle;
            }
            // Drill-down style and target report are assigned only when non-empty, so a blank
            // value keeps whatever the new Field already holds.
            if(!string.IsNullOrEmpty(subreport))
            {
                field_.TargetReport = subreport;
            }

            // Only a null format falls back to a default format. An empty string is kept as an
            // explicit format.
            if(fieldFormat != null)
            {
                field_.FormatString = fieldFormat;
            }
            else
            {
                // Maps each SqlTypeGroup to the name of a configured format that declares itself
                // the default for that group. When several formats claim the same group, the one
                // enumerated last wins.
                Hashtable defaultFormats = new Hashtable();
                foreach(string formatName in AdHocSettings.Formats.AllKeys)
                {
                    IFormat format_ = AdHocSettings.Formats.Get(formatName);
                    if(format_.DefaultFor != SqlTypeGroup.None)
                    {
                        defaultFormats[format_.DefaultFor] = formatName;
                    }
                }
                // Picks the default format whose group matches the SQL type group of the field's
                // database column. If no group matches, FormatString is left unchanged.
                foreach(SqlTypeGroup sqlTypeGroup in defaultFormats.Keys)
                {
                    if(Utility.GetSqlTypeGroup(field_.DbColumn.SqlType) == sqlTypeGroup)
                    {
                        field_.FormatString = (string) defaultFormats[sqlTypeGroup];
                        break;
                    }
                }
            }
            // Only "asc" and "desc" set a direction. Null or any other string gives
            // OrderType.NONE, and a null string is a valid switch value in C#.
            switch(sort)
            {
                case "asc":
                    field_.OrderType = OrderType.ASC;
                    break;
                case "desc":
                    field_.OrderType = OrderType.DESC;
                    break;
                default:
                    field_.OrderType = OrderType.NONE;
                    break;
            }

            // An empty width leaves the Field's default width in place. A width that Unit.Parse
            // rejects becomes a zero-width unit instead of failing the whole import.
            if(!string.IsNullOrEmpty(width))
            {
                try
                {
                    field_.Width = Unit.Parse(width);
                }
                catch
                {
                    field_.Width = new Unit(0);
                }
            }
            
            return field_;
        }

        /// <summary>
        /// Writes the filter logic text and the FilterValue enum name. JsonToFilters parses that
        /// name back and falls back to None.
        /// </summary>
        private static JsonObject FilterOptionsToJson(ReportSet reportSet)
        {
            return new JsonObject
            {
                { "filterLogic", reportSet.Filters.FilterLogicValue },
                { "require", reportSet.FilterValue.ToString() }
            };
        }

        /// <summary>
        /// Range operators yield the first two entries of Values. A string Value is split into
        /// parts, and any other value yields an empty array.
        /// </summary>
        private static string[] GetFilterValuesAsArray(Filter filter)
        {
            var values = new List<string>();
            if(filter.IsRangeOperator)
            {
                values.Add(filter.Values.GetValue(0).ToString());
                values.Add(filter.Values.GetValue(1).ToString());
            }
            else if(filter.Value is string)
            {
                // Truly multiple operators split on a plain comma, and other operators split on
                // the configured literal comma. For example "a,b" under a multiple operator
                // becomes ["a","b"].
                char splitChar = Toolkits.FiltersToolkit.IsTrulyMultipleOperator(filter.Operator)
                    ? ','
                    : AdHocSettings.LiteralComma;
                return ((string) filter.Value).Split(splitChar);
            }

            return values.ToArray();
        }

        /// <summary>
        /// Writes one object per filter in collection order, and JsonToFilters rebuilds them in
        /// that order.
        /// </summary>
        private static JsonObject[] FiltersToJson(ReportSet reportSet)
        {
            var filtersJson = new List<JsonObject>();

            foreach(Filter filter in reportSet.Filters)
            {
                // A calculated-field filter is written as the calc prefix followed by its id, and
                // the reader strips that prefix back off.
                bool isCalcFilter = !string.IsNullOrEmpty(filter.CalcFieldId);
                var filterJson = new JsonObject
                {
                    { "sysname", isCalcFilter ? Filter.CalcFieldPrefix + filter.CalcFieldId : filter.Column },
                };
                // The operator name gets a "Field" suffix for field-to-field filters and then a
                // "Not" prefix for negation. A negated field filter on BetweenTwoDates is written
                // as "NotBetweenTwoDatesField".
                if (filter.FieldFilter)
                    filterJson["operatorString"] = filter.Operator + "Field";
                else
                    filterJson["operatorString"] = filter.Operator.ToString();

                if(filter.Not)
                {
                    filterJson["operatorString"] = "Not" + filterJson["operatorString"];
                }
                // Filters that take no value always emit an empty "values" array.
                string[] values = new string[0];
                
                if(!filter.HaveNoValue)
                {
                    values = GetFilterValuesAsArray(filter);
                }
                // patch for Date type
                bool convertDates = filter.GetExpectedValueType(reportSet) == typeof (DateTime) &&
                    filter.Operator != OperatorTypes.BetweenTwoDates &&
                    filter.Operator != OperatorTypes.EqualsCalendar;
                // Non-empty values of DateTime filters are converted from the stored US date form
                // to the local form, except for the BetweenTwoDates and EqualsCalendar operators.
                // JsonToFilters applies the reverse conversion under the same condition.
                if(convertDates)
                {
                    for(int i = 0; i < values.Length; i++)
                    {
                        if(!string.IsNullOrEmpty(values[i]))
                        {
                            values[i] = DateTimeToolkit.DateUsToLoc(values[i], false);
                        }
                    }
                }
                filterJson["values"] = values;
                filterJson["required"] = filter.Required;
                filterJson["parameter"] = filter.Parameter;
                filterJson["description"] = filter.Alias;
                filterJson["titleFormat"] = filter.DisplayFormatString;
                
                // A custom popup template URL is looked up only for column filters, because
                // calculated filters have no column name.
                if(!isCalcFilter)
                {
                    filterJson["customPopupTemplateUrl"] = Utility.GetCustomPopupForColumn(filter.Column);
                }

                filtersJson.Add(filterJson);
            }
            
            return filtersJson.ToArray();
        }

        /// <summary>
        /// Returns at once on an empty filter array, so "filterOptions" is not read and the filter
        /// logic and required value keep what SetDefaultValues set. Each parsed filter is appended
        /// to reportSet.Filters.
        /// </summary>
        private static void JsonToFilters(JsonObject reportData, ReportSet reportSet, JsonObject[] filters)
        {
            if(filters.Length == 0)
            {
                return;
            }

            var filterOptions = reportData.GetJson("filterOptions");
            var filterLogic = filterOptions.GetString("filterLogic");
            var require = filterOptions.GetString("require");

            foreach(var f in filters)
            {
                string sysname = f.GetString("sysname");
                Filter filter;
                // A name carrying the calc prefix becomes a calculated-field filter with the
                // prefix removed. Any other name is treated as a column.
                if(sysname.StartsWith(Filter.CalcFieldPrefix))
                {
                    filter = new Filter { CalcFieldId = sysname.Substring(Filter.CalcFieldPrefix.Length) };
                }
                else
                {
                    filter = new Filter(sysname);
                }
                
                // Decoding reverses the writer's order: the three-letter "Not" prefix is stripped
                // first and then the five-letter "Field" suffix. "NotBetweenTwoDatesField" gives
                // Not = true, FieldFilter = true and operator "BetweenTwoDates".
                string @operator = f.GetString("operatorString");
                if(@operator.StartsWith("Not"))
                {
                    @operator = @operator.Substring(3, @operator.Length-3);
                    filter.Not = true;
                }
                if(@operator.EndsWith("Field"))
                {
                    @operator = @operator.Substring(0, @operator.Length-5);
                    filter.FieldFilter = true;
                }

                if(f.ContainsKey("description"))
                {
                    filter.Alias = f.GetString("description");
                }
                // When "parameter" is missing the filter defaults to being a parameter.
                filter.Parameter = !f.ContainsKey("parameter") || f.GetBool("parameter");
                // Enum.Parse throws on an operator name that is not an OperatorTypes member, which
                // aborts the import.
                filter.Operator = (OperatorTypes) Enum.Parse(typeof (OperatorTypes), @operator);
                filter.Required = f.GetBool("required");

                // The title format is read as a nested object's "value" string, and only when that
                // object is present.
                var titleFormat = f.GetJson("titleFormat");
                if(titleFormat != null)
                {
                    filter.DisplayFormatString = titleFormat.GetString("value");
                }
                // The filter is added to the report set before its values are applied. The date
                // check below needs the operator, which is already set.
                reportSet.Filters.Add(filter);

                var values = f.GetArray("values");
                //patch for Date type
                bool convertDates = filter.GetExpectedValueType(reportSet) == typeof (DateTime) &&
                    filter.Operator != OperatorTypes.BetweenTwoDates &&
                    filter.Operator != OperatorTypes.EqualsCalendar;
                // Local date strings are turned back into the US form for storage. Non-string or
                // empty entries are left unchanged.
                if(convertDates)
                {
                    for(int i = 0; i < values.Length; i++)
                    {
                        if(!string.IsNullOrEmpty(values[i] as string))
                        {
                            values[i] = DateTimeToolkit.DateLocToUs((string) values[i], false);
                        }
                    }
                }

                // Values are assigned by count and operator. Two values under a range operator go
                // to Values. ["a","b"] under a direct-input operator becomes Value "a,b". A single
                // value becomes Value, with null mapped to "". Any other multi-value case goes to
                // Values. A direct-input filter with no values gets Value "".
                if(!filter.HaveNoValue && values.Length != 0)
                {
                    bool multivalue = values.Length > 1;
                    if(multivalue && filter.IsRangeOperator)
                    {
                        filter.Values = values;
                    }
                    else if(multivalue && filter.IsDirectInputOperator)
                    {
                        filter.Value = String.Join(",", values);
                    }
                    else if(!multivalue)
                    {
                        filter.Value = values[0] ?? "";
                    }
                    else
                    {
                        filter.Values = values;
                    }
                }
                else if(!filter.HaveNoValue && filter.IsDirectInputOperator)
                {
                    filter.Value = "";
                }
            }
            //logic and require
            if(!string.IsNullOrEmpty(filterLogic))
            {
                // Filter logic is replaced only when a non-empty string was sent.
                reportSet.Filters.FilterLogicValue = filterLogic;
            }

            FilterValue filterValue;
            // A missing or unknown "require" name makes Enum.Parse throw, and the catch turns that
            // into FilterValue.None.
            try
            {
                filterValue = (FilterValue) Enum.Parse(typeof (FilterValue), require);
            }
            catch
            {
                filterValue = FilterValue.None;
            }

            reportSet.FilterValue = filterValue;
        }

        /// <summary>
        /// Returns without change when there are no charts. Only the first chart object is used,
        /// and it is added as a visualization report named "Chart".
        /// </summary>
        private static void JsonToCharts(ReportSet reportSet, JsonObject[] charts)
        {
            if(charts.Length == 0)
            {
                return;
            }
            var chart = charts[0]; // all chart data has only one chart

            string name = chart.GetString("name");
            string category = chart.GetString("category");
            string properties = chart.GetString("properties");
            
            // The resource is stored as category and name joined by '#', so category "Bar" and
            // name "Sales" give "Bar#Sales". ChartsToJson splits on that '#'.
            var report = new Report
            {
                Name = "Chart",
                ReportType = "Chart",
                ChartTypeName = "Visualization",
                VisualizationResource = category + "#" +name,
                VisualizationReportSet = reportSet.ReportFullName,
                VisualizationPropertiesValue = properties
            };
            reportSet.Reports.Add(report.Name, report);
        }

        /// <summary>
        /// Writes one object per visualization report, splitting its resource at '#' into category
        /// (first part) and name (second part).
        /// </summary>
        private static JsonObject[] ChartsToJson(ReportSet reportSet)
        {
            var chartsJson = new List<JsonObject>();

            foreach(var report in reportSet.Reports.All.Where(r=>r.IsVisualization))
            {
                var nameCategory = report.VisualizationResource.Split(new[] { '#' });
                var reportJson = new JsonObject
                {
                    { "name", nameCategory[1] },
                    { "category", nameCategory[0] },
                    { "properties", report.VisualizationPropertiesValue }
                };

                chartsJson.Add(reportJson);
            }

            return chartsJson.ToArray();
        }

        /// <summary>
        /// Existing drill-down keys are cleared. Each new key is stored at index Count, so the keys
        /// end up indexed 0..n-1 in input order.
        /// </summary>
        private static void JsonToDdFields(ReportSet reportSet, IEnumerable<string> drillDownFields)
        {
            reportSet.DrillDownKeys.Clear();
            foreach (var field in drillDownFields)
            {
                reportSet.DrillDownKeys[reportSet.DrillDownKeys.Count] = field;
            }
        }

        /// <summary>
        /// Reads keys by index from 0 to Count-1, skipping empty names and any column listed in the
        /// hidden-columns table.
        /// </summary>
        private static object[] DdFieldsToJson(ReportSet reportSet)
        {
            var fieldsList = new List<object>();

            for(int i = 0; i < reportSet.DrillDownKeys.Count; i++)
            {
                var fieldSysName = reportSet.DrillDownKeys[i];
                if (!string.IsNullOrEmpty(fieldSysName) && !Utility.HashtableContainsColumnKey(AdHocSettings.HiddenColumnsLower, fieldSysName))
                {
                    fieldsList.Add(fieldSysName);
                }
            }

            return fieldsList.ToArray();
        }

        /// <summary>
        /// Builds the options section. Top, grand totals and hide-grid come from the detail report
        /// when it exists, and otherwise fall back to the report set's Top and to false.
        /// </summary>
        private static JsonObject CommonOptionsToJson(ReportSet reportSet)
        {
            var report = reportSet.ExistingDetailOrNull;
            var options = new JsonObject
            {
                { "usesHiddenColumns", reportSet.UsesHiddenColumns },
                { "top", report != null ? report.Top : reportSet.Top},
                { "title", reportSet.Title },
                { "imageAlign", AlignToolkit.AlignToString(reportSet.HeaderImageJustificationInner) },
                { "titleAlign", AlignToolkit.AlignToString(reportSet.TitleJustificationInner) },
                { "description", reportSet.Description },
                { "descriptionAlign", AlignToolkit.AlignToString(reportSet.DescriptionJustificationInner) },
                { "isSubtotalsEnabled",  report != null? report.AddGrandTotals : false },
                { "exposeAsDatasource", reportSet.ExposeAsDatasource },
                { "hideGrid", report == null ? false : report.HideInRender },
                { "distinct", reportSet.Distinct },
                { "showFiltersInReportDescription", reportSet.ShowReportParameters }
            };

            // A right of "None" on a report with no visibility entries is treated as full access.
            // "None", "Locked" and "View Only" throw a localized error, so the whole serialization
            // fails for reports that cannot be modified.
            string effectiveRight = reportSet.GetMaxRights();
            if(effectiveRight == "None" && reportSet.ReportVisibility.Count == 0)
            {
                effectiveRight = "Full Access";
            }
            if(effectiveRight == "None" || effectiveRight == "Locked" || effectiveRight == "View Only")
            {
                throw new Exception(ManagedResources.Instance["js_youCantModifyThisReport"]);
            }
            options["effectiveRights"] = effectiveRight;

            var hAndF = new JsonObject();
            options["headerAndFooter"] = hAndF;
            hAndF["reportHeader"] = reportSet.Header;
            hAndF["reportHeaderAlign"] = AlignToolkit.AlignToString(reportSet.HeaderJustificationInner);
            hAndF["reportFooter"] = reportSet.Footer;
            hAndF["reportFooterAlign"] = AlignToolkit.AlignToString(reportSet.FooterJustificationInner);
            hAndF["pageHeader"] = reportSet.PageHeader;

            var style = new JsonObject();
            options["style"] = style;
            // Colors are written as "#RRGGBB" with alpha dropped, and JsonToCommonOptions parses
            // them back with ColorTranslator.FromHtml.
            style["borderColor"] = GetColorString(reportSet.Style.Colors.BorderColor.Color);
            style["headerColor"] = GetColorString(reportSet.Style.Colors.HeaderColor.Color);
            style["headerForecolor"] = GetColorString(reportSet.Style.Colors.HeaderForegroundColor.Color);
            style["itemColor"] = GetColorString(reportSet.Style.Colors.ItemColor.Color);
            style["itemForeColor"] = GetColorString(reportSet.Style.Colors.ItemForegroundColor.Color);
            style["itemAltColor"] = GetColorString(reportSet.Style.Colors.AlternatingItemColor.Color);
            style["isHeadersBold"] = reportSet.AllFieldHeadersBold;
            style["isHeadersItalic"] = reportSet.AllFieldHeadersItalic;
            style["customCss"] = reportSet.CustomCss;
            
            var page = new JsonObject();
            options["page"] = page;
            page["landscapePrinting"] = reportSet.LandscapePrinting;
            page["showPageNumber"] = reportSet.ShowPageNumber;
            page["showDateAndTime"] = reportSet.ShowDateTime;
            page["usePagination"] = reportSet.UsePaginationInWebView;
            page["addBookmarkForVg"] = reportSet.AddBookmarkForVisualGroup;
            page["pageBreakAfterVg"] = reportSet.PageBreakAfterVisualGroups;
            page["minimizeGridWidth"] = reportSet.MinimizeGridWidth;
            page["enableResponsiveGrid"] = reportSet.EnableResponsiveGrid;
            page["pivotsPerPage"] = reportSet.ColumnsInPivotGroup;
            page["splitAllColumns"] = reportSet.SplitAllColumns;
            page["pageBreakOnSplit"] = reportSet.PageBreakOnSplit;
            // A non-positive stored page size is written as the configured default page size.
            page["itemsPerPage"] = reportSet.ItemsPerPage > 0 ? reportSet.ItemsPerPage : AdHocSettings.DefaultItemsPerPage;
            page["vgStyle"] = reportSet.VisualGroupStyle.ToString();

            return options;
        }

        /// <summary>
        /// Reads the options section into the detail report and the report set, creating the detail
        /// report when none exists yet.
        /// </summary>
        private static void JsonToCommonOptions(ReportSet reportSet, JsonObject options)
        {
            Report report = reportSet.ExistingDetailOrNull ?? reportSet.Reports.CreateNewReport("Detail", AdHocSettings.DefaultReportOrder);
            
            // A top of 0 is stored as int.MinValue, the same substitution applied to previewTop
            // below.
            int top = options.GetInt("top");
            if(top == 0)
            {
                top = int.MinValue;
            }
            report.Top = top;

            // When "applyPreviewTop" is present and true, the preview top replaces the top that
            // was just set.
            if(options.ContainsKey("applyPreviewTop") && options.GetBool("applyPreviewTop"))
            {
                int previewTop = options.GetInt("previewTop");
                if(previewTop == 0)
                {
                    previewTop = int.MinValue;
                }
                report.Top = previewTop;
            }

            // A non-empty "rowsRange" string is parsed into an Interval and stored as a volatile
            // results interval. An empty or missing range removes that option.
            if(options.ContainsKey("rowsRange"))
            {
                string rowsRange = options.GetString("rowsRange");
                if(!string.IsNullOrEmpty(rowsRange))
                {
                    reportSet.SetVolatileOption(StandardVolatileOption.ResultsInterval, new Interval(rowsRange));
                }
                else
                {
                    reportSet.RemoveVolatileOption(StandardVolatileOption.ResultsInterval);
                }
            }
            else
            {
                reportSet.RemoveVolatileOption(StandardVolatileOption.ResultsInterval);
            }
            
            reportSet.ShowReportParameters = options.GetBool("showFiltersInReportDescription");
            reportSet.Title = options.GetString("title");
            reportSet.Description = options.GetString("description");
            // Alignments that are missing or cannot be read default to Left.
            reportSet.HeaderImageJustificationInner = AlignToolkit.ObjectToAlign(options.Get("imageAlign"), HorizontalAlign.Left);
            reportSet.TitleJustificationInner = AlignToolkit.ObjectToAlign(options.Get("titleAlign"), HorizontalAlign.Left);
            reportSet.DescriptionJustificationInner = AlignToolkit.ObjectToAlign(options.Get("descriptionAlign"), HorizontalAlign.Left);

            report.AddGrandTotals = options.GetBool("isSubtotalsEnabled");
            // "exposeAsDatasource" is read only when virtual data sources are allowed. Otherwise
            // the value left by SetDefaultValues stays.
            if(AdHocSettings.AllowVirtualDataSources)
            {
                reportSet.ExposeAsDatasource = options.GetBool("exposeAsDatasource");
            }
            report.HideInRender = options.GetBool("hideGrid");
            reportSet.Distinct = options.GetBool("distinct");

            var hAndF = options.GetJson("headerAndFooter");
            reportSet.Header = hAndF.GetString("reportHeader");
            reportSet.HeaderJustificationInner = AlignToolkit.ObjectToAlign(hAndF.Get("reportHeaderAlign"), HorizontalAlign.Left);
            reportSet.Footer = hAndF.GetString("reportFooter");
            reportSet.FooterJustificationInner = AlignToolkit.ObjectToAlign(hAndF.Get("reportFooterAlign"), HorizontalAlign.Left);
            reportSet.PageHeader = hAndF.GetString("pageHeader");

            var style = options.GetJson("style");
            // ColorTranslator.FromHtml accepts the "#RRGGBB" strings GetColorString produces, as
            // well as HTML color names.
            reportSet.Style.Colors.BorderColor.Color = ColorTranslator.FromHtml(style.GetString("borderColor"));
            reportSet.Style.Colors.HeaderColor.Color = ColorTranslator.FromHtml(style.GetString("headerColor"));
            reportSet.Style.Colors.HeaderForegroundColor.Color = ColorTranslator.FromHtml(style.GetString("headerForecolor"));
            reportSet.Style.Colors.ItemColor.Color = ColorTranslator.FromHtml(style.GetString("itemColor"));
            reportSet.Style.Colors.ItemForegroundColor.Color = ColorTranslator.FromHtml(style.GetString("itemForeColor"));
            reportSet.Style.Colors.AlternatingItemColor.Color = ColorTranslator.FromHtml(style.GetString("itemAltColor"));
            reportSet.AllFieldHeadersBold = style.GetBool("isHeadersBold");
            reportSet.AllFieldHeadersItalic = style.GetBool("isHeadersItalic");
            reportSet.CustomCss = style.GetString("customCss");

            var page = options.GetJson("page");
            reportSet.LandscapePrinting = page.GetBool("landscapePrinting");
            reportSet.ShowPageNumber = page.GetBool("showPageNumber");
            reportSet.ShowDateTime = page.GetBool("showDateAndTime");
            reportSet.UsePaginationInWebView = page.GetBool("usePagination");
            reportSet.AddBookmarkForVisualGroup = page.GetBool("addBookmarkForVg");
            reportSet.PageBreakAfterVisualGroups = page.GetBool("pageBreakAfterVg");
            reportSet.MinimizeGridWidth = page.GetBool("minimizeGridWidth");
            reportSet.EnableResponsiveGrid = page.GetBool("enableResponsiveGrid");
            // A missing "pivotsPerPage" gives 0.
            reportSet.ColumnsInPivotGroup = page.GetIntOrDefault("pivotsPerPage", 0);
            reportSet.SplitAllColumns = page.GetBool("splitAllColumns");
            reportSet.PageBreakOnSplit = page.GetBool("pageBreakOnSplit");
            // A missing page size gives -1. Like 0 or any other non-positive number, it is
            // replaced by the configured default page size.
            int itemsPerPage = page.GetIntOrDefault("itemsPerPage", -1);
            reportSet.ItemsPerPage = itemsPerPage > 0 ? itemsPerPage : AdHocSettings.DefaultItemsPerPage;
            // Enum.Parse throws when "vgStyle" is not a VisualGroupStyle member.
            reportSet.VisualGroupStyle = (VisualGroupStyle) Enum.Parse(typeof (VisualGroupStyle), page.GetString("vgStyle"));
        }

        /// <summary>
        /// Returns null when there is no detail report, no pivot column, or the pivot column is
        /// hidden. Cell values are the visible value columns with 1-based orders, and the pivot
        /// column itself is written with order 1.
        /// </summary>
        private static JsonObject PivotsToJson(ReportSet reportSet)
        {
            var report = reportSet.ExistingDetailOrNull;
            if(report == null || 
               report.ExtraColumn == null || 
               Utility.HashtableContainsColumnKey(AdHocSettings.HiddenColumnsLower, report.ExtraColumn.DbColumn))
            {
                return null;
            }

            var cellValues = ReportSet.GetVisibleColumns(report.ExtraColumnValue).Select(FieldToJson).ToList();
            return new JsonObject
            {
                { "pivotColumn", FieldToJson(report.ExtraColumn, 0) },
                { "cellValues", cellValues },
                { "options", new JsonObject
                    {
                        { "addSideTotals", report.AddPivotTotals }
                    }
                }
            };
        }

        /// <summary>
        /// A null pivot object leaves the report set unchanged. The pivot column is always sorted
        /// ascending, and each cell value field is appended to the detail report's value columns
        /// without clearing them first.
        /// </summary>
        private static void JsonToPivots(ReportSet reportSet, JsonObject pivotObject)
        {
            if(pivotObject == null)
            {
                return;
            }

            var report = reportSet.ExistingDetailOrNull ?? reportSet.Reports.CreateNewReport("Detail", AdHocSettings.DefaultReportOrder);
            
            var pivotField = JsonToField(pivotObject.GetJson("pivotColumn"));
            report.ExtraColumn = pivotField;
            report.ExtraColumn.OrderType = OrderType.ASC;

            foreach(var cellValueField in pivotObject.GetJsonArray("cellValues"))
            {
                report.ExtraColumnValue.Add(JsonToField(cellValueField));
            }

            var options = pivotObject.GetJson("options");
            report.AddPivotTotals = options.GetBool("addSideTotals");
        }

        /// <summary>
        /// A null name gives NONE. A non-null name is parsed with NONE as the fallback.
        /// </summary>
        private static void ApplyAggregateFunction(string aggregateFunctionName, Field field)
        {
            field.AggregateFunctionKey = aggregateFunctionName != null
                                             ? StandardAggregateFunctionKey.Parse(aggregateFunctionName, StandardAggregateFunctionKey.NONE)
                                             : StandardAggregateFunctionKey.NONE;
        }

        /// <summary>
        /// Orders field objects for JsonToFields by ascending "order", placing null entries after
        /// all non-null ones.
        /// </summary>
        private class FieldsComparer : IComparer<JsonObject>
        {
            public int Compare(JsonObject field1, JsonObject field2)
            {
                if(field1 == null && field2 == null)
                {
                    return 0;
                }
                if(field1 == null)
                {
                    return 1;
                }
                if(field2 == null)
                {
                    return -1;
                }
                
                // A negative difference puts field1 first, so orders 2 and 5 give -3 and order 2
                // sorts earlier.
                return field1.GetInt("order") - field2.GetInt("order");
            }
        }

        /// <summary>
        /// Maps Center to "M", Left to "L", Right to "R", Justify to "J" and NotSet to a single
        /// space. Any other value falls back to "L".
        /// </summary>
        private static string AlignToString(HorizontalAlign align)
        {
            if(align == HorizontalAlign.Center)
            {
                return "M";
            }
            if(align == HorizontalAlign.Left)
            {
                return "L";
            }
            if(align == HorizontalAlign.Right)
            {
                return "R";
            }
            if(align == HorizontalAlign.Justify)
            {
                return "J";
            }
            if(align == HorizontalAlign.NotSet)
            {
                return " ";
            }
            return "L";
        }
        /// <summary>
        /// Reverses AlignToString. Null or any unrecognized code gives Left.
        /// </summary>
        private static HorizontalAlign StringToAlign(string alignString)
        {
            if(alignString == "M")
            {
                return HorizontalAlign.Center;
            }
            if(alignString == "L")
            {
                return HorizontalAlign.Left;
            }
            if(alignString == "R")
            {
                return HorizontalAlign.Right;
            }
            if(alignString == "J")
            {
                return HorizontalAlign.Justify;
            }
            if(alignString == " ")
            {
                return HorizontalAlign.NotSet;
            }
            return HorizontalAlign.Left;
        }
        /// <summary>
        /// Formats the RGB channels as two uppercase hex digits each, so R=16, G=32, B=255 gives
        /// "#1020FF". Alpha is ignored.
        /// </summary>
        private static string GetColorString(Color color)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }
    }

    /// <summary>
    /// Plain data holder that pairs a column name with an ApplyCount flag through two public
    /// fields.
    /// </summary>
    public class Assignation
    {
        public string ColumnName;
        public bool ApplyCount;
    }
}
