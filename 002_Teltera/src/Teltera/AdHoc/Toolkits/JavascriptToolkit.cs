/*
 * Turns a report's query results into JavaScript source for a client-side visualization, and
 * builds script tags for report-embedded custom JavaScript. RenderVisualizationReportData resolves
 * the summary or detail report that supplies data, loads the data with the results interval kept,
 * and emits VIS_COLUMNS, VIS_ROWS and VIS_CONTEXT globals. It passes a ColumnObject array from
 * GetUsedColumns to RenderData, which walks rows and asks RenderFieldValue for each cell.
 * RenderFieldValue renders the raw value through RenderFieldOrigin and adds link, geodata and
 * formatted-text entries from the FillField helpers. The script helpers wrap JavaScript in
 * document-ready calls, and GetCityGeodata resolves coordinate strings or city names to map
 * points.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Teltera.AdHoc.Database;

namespace Teltera.AdHoc.Toolkits
{
    /// <summary>
    /// Stateless helper class; its only static fields are the regex fragments used by
    /// GetCityGeodata.
    /// </summary>
    internal static class JavascriptToolkit
    {
        /// <summary>
        /// Unsigned integer or decimal number such as 12 or 40.5; GetNumber also uses it to pull
        /// the first number out of a text.
        /// </summary>
        internal const string Numeric = @"\d+(?:\.\d+)?";
        internal const string NS = "[NS]";
        internal const string WE = "[WE]";
        internal const string PM = @"[+-]";
        /// <summary>
        /// After formatting, the doubled braces remain as {0} and {1} placeholders, giving an
        /// optional number group named by {1} and followed by the suffix {0}, for example a number
        /// followed by a degree sign.
        /// </summary>
        internal static string DegreePart = String.Format("(?:(?<{{1}}>{0}){{0}})?", Numeric);
        /// <summary>
        /// Chains four DegreePart fragments with degree, minute, second and empty suffixes, leaving
        /// placeholders {0} to {3} for the group names; GetCityGeodata fills them with d, m, s, n
        /// for one axis and d2, m2, s2, n2 for the other.
        /// </summary>
        internal static string DegreePart2 = String.Format(@"{0}\s*{1}\s*{2}\s*{3}", String.Format(DegreePart, '°', @"{0}"), String.Format(DegreePart, '\'', @"{1}"), String.Format(DegreePart, '"', @"{2}"), String.Format(DegreePart, "", @"{3}"));
        /// <summary>
        /// Adds an "l" entry holding a drill-down link for cell (ri, ci), but only for drill-down
        /// columns whose style is not ComboKey; FillFieldUrlData covers only non-drill-down
        /// columns, so a cell never gets two "l" entries.
        /// </summary>
        private static void FillFieldSubreportData(Report report, ColumnObject co, TableFormatResultCollection tables, int ri, int ci, List<Pair<String, String>> fields)
        {
            if (!co.IsDrillDown || co.DrillDownStyle.Equals("ComboKey"))
            {
                return;
            }
            int fc = report.Fields.Count;
            int ec = report.ExtraColumnValue.Count;
            // Columns past the report fields map onto the pivot value fields in a cycle, e.g. with
            // 3 fields and 2 extra values, ci = 6 gives (6 - 3) % 2 = 1.
            Field field = (ci < fc) ? report.Fields[ci] : report.ExtraColumnValue[(ci - fc) % ec];
            fields.Add(new Pair<String, String>("l", Utility.GetDrillDownLink(report, field, null, tables.Source, ri, ci, false).QuoteString()));
        }

        /// <summary>
        /// Adds an "l" entry with the URL of the first link template found in the formatted value,
        /// for URL columns that are not drill-downs; nothing is added when no template is found or
        /// its name or URL is empty.
        /// </summary>
        private static void FillFieldUrlData(ColumnObject co, Object formattedValue, List<Pair<String, String>> fields)
        {
            if (!co.IsUrl || co.IsDrillDown)
            {
                return;
            }
            // A null formatted value is searched as an empty string.
            AdHocLinkStringTemplateData template = AdHocLinkStringTemplate.FindTemplates((formattedValue != null) ? formattedValue.ToString() : "").FirstOrDefault();
            if (template == null)
            {
                return;
            }
            String name = template.Name;
            String url = template.Url;
            if (String.IsNullOrEmpty(name) || String.IsNullOrEmpty(url))
            {
                return;
            }
            fields.Add(new Pair<String, String>("l", url.QuoteString()));
        }

        /// <summary>
        /// Adds a "g" entry for city-like columns, a "[longitude,latitude]" pair resolved by
        /// GetCityGeodata.
        /// </summary>
        private static void FillFieldGeoData(ColumnObject co, Object formattedValue, List<Pair<String, String>> fields)
        {
            if (!co.GeoDataAvailable)
            {
                return;
            }
            // Values that cannot be resolved still get an entry, at point (0, 0).
            MapPt pt = GetCityGeodata(formattedValue.ToString()) ?? new MapPt(0, 0);
            // Invariant culture keeps the decimal separator a dot, so the pair stays a valid
            // JavaScript array.
            fields.Add(new Pair<String, String>("g", String.Format(CultureInfo.InvariantCulture, "[{0},{1}]", pt.Longitude, pt.Latitude)));
        }

        /// <summary>
        /// Adds an "f" entry with a display form of the value, choosing the first matching case in
        /// order: link or drill-down column, geodata column, image template in the text,
        /// origin-supported column. When none applies, no "f" entry is added and the cell may fall
        /// back to a plain string in RenderFieldValue.
        /// </summary>
        private static void FillFieldFormatted(ColumnObject co, Object formattedValue, List<Pair<String, String>> fields)
        {
            Boolean exists = false;
            String formattedValueText = formattedValue.ToString();
            // Same test as the link helpers above: URL columns or drill-downs other than ComboKey
            // display the link template's name.
            if (co.IsUrl || (co.IsDrillDown && !co.DrillDownStyle.Equals("ComboKey")))
            {
                AdHocLinkStringTemplateData template = AdHocLinkStringTemplate.FindTemplates(formattedValue.ToString()).First();
                String name = template.Name;
                String url = template.Url;
                // Drill-down cells always take the template name; plain URL cells take it only
                // when both name and URL are present.
                if (co.IsDrillDown || (!String.IsNullOrEmpty(name) && !String.IsNullOrEmpty(url)))
                {
                    formattedValueText = name.QuoteString();
                }
                exists = true;
            }
            else if (co.GeoDataAvailable)
            {
                // Braces are escaped as well as quoted for geodata columns.
                formattedValueText = formattedValueText.QuoteString().EscapeBraces();
                exists = true;
            }
            else if (AdHocImageStringTemplate.IsTemplateFound(formattedValueText))
            {
                // Only the first template's Id is kept as the displayed value.
                List<AdHocImageStringTemplateData> templates = AdHocImageStringTemplate.FindTemplates(formattedValueText);
                if (templates.Count > 0 && templates[0] != null)
                {
                    formattedValueText = templates[0].Id.QuoteString();
                    exists = true;
                }
            }
            else if (co.IsOrigin)
            {
                // Origin-supported columns keep their formatted text quoted, so the client has
                // both the raw "o" value and this text.
                formattedValueText = formattedValueText.QuoteString();
                exists = true;
            }
            // The "f" entry goes last, after any "l" and "g" entries.
            if (exists)
            {
                fields.Add(new Pair<String, String>("f", formattedValueText));
            }
        }

        //In all places here the further request field value to its JS view :
        //i.e.: if in grid "1,234.56" then it will be like "1234.56" after conversion here
        private static String RenderFieldOrigin(TypeCode code, Object origin)
        {
            // Maps the .NET type code of the source column to a JavaScript literal; Boolean,
            // numeric and DateTime values return inside the switch, and every other code falls
            // through to a quoted string.
            switch (code)
            {
                // Gives the lowercase words true or false; null or DBNull gives the literal null.
                case TypeCode.Boolean:
                    return ((origin != null) && (!Convert.IsDBNull(origin)))
                        ? String.Format(CultureInfo.InvariantCulture, "{0:G29}", ((Boolean)origin).ToString().ToLower())
                        : "null";
                case TypeCode.Char:
                    break;
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    // A value the database toolkit reports as NaN is turned into Double.NaN, which
                    // the G29 format renders as NaN.
                    if (DatabaseToolkit.IsNaN(origin)) origin = Double.NaN;
                    return ((origin != null) && (! Convert.IsDBNull(origin)))
                        ? String.Format(CultureInfo.InvariantCulture, "{0:G29}", origin)
                        : "null";
                case TypeCode.DBNull:
                    break;
                // Milliseconds since 1970-01-01, rounded to a whole number, e.g. 1970-01-02 00:00
                // gives new Date(86400000).
                case TypeCode.DateTime:
                    return ((origin != null) && (! Convert.IsDBNull(origin)))
                        ? String.Format(CultureInfo.InvariantCulture, "new Date({0:0.})", new TimeSpan((((DateTime)origin).Ticks - new DateTime(1970, 1, 1, 0, 0, 0, 0).Ticks)).TotalMilliseconds)
                        : "null";
                case TypeCode.Object:
                    break;
                case TypeCode.String:
                    break;
            }
            // Braces are escaped before the quoted text is used as a format string with no
            // arguments.
            return String.Format(CultureInfo.InvariantCulture, origin.ToString().QuoteString().EscapeBraces());
        }

        //Rendring of one array here for the value of rendred data array
        private static String RenderFieldValue(Report report, TableFormatResultCollection tables, ColumnObject co, int ri, int ci, Object formattedValue, out List<Pair<String, String>> fields)
        {
            // The "o" entry comes first and holds the raw source value; the helpers then append
            // optional "l", "g" and "f" entries in that order.
            fields = new List<Pair<String, String>>{
                    new Pair<String, String>("o", RenderFieldOrigin(Type.GetTypeCode(tables.Source.Columns[ci].DataType), tables.Source.Rows[ri][ci]))
                };
            FillFieldSubreportData(report, co, tables, ri, ci, fields);
            FillFieldUrlData(co, formattedValue, fields);
            FillFieldGeoData(co, formattedValue, fields);
            FillFieldFormatted(co, formattedValue, fields);
            // Anything beyond "o" makes the cell a JavaScript object such as {o:...,f:...}.
            if (fields.Count > 1)
            {
                return RenderObject(fields);
            }
            // Otherwise the cell is a quoted string, taken from the formatted row when it has a
            // column ci and from the source row when it does not.
            return (tables.FormattedSource.Rows[ri].Items.Count > ci ? tables.FormattedSource.Rows[ri][ci] : tables.Source.Rows[ri][ci]).ToString().QuoteString();
        }

        /// <summary>
        /// Gives, per rendered column, -1 when RenderData reads it straight from FormattedSource at
        /// the same row, or an offset into the source columns when it is read from a per-table
        /// formatted result.
        /// </summary>
        private static Int32[] GetColumnOffset(ColumnObject[] names, TableFormatResultCollection tables)
        {
            Int32[] result = new Int32[names.Length];
            for (Int32 ci = 0; ci < names.Length; ci++)
            {
                // Equal column counts, or a formatted source wide enough to hold index ci, mean
                // the column is read directly.
                if (tables.Source.Columns.Count == tables.FormattedSource.Columns.Count || tables.FormattedSource.Columns.Count > ci)
                {
                    result[ci] = -1;
                    continue;
                }
                // Looks for the source column named like the first column of the first table's
                // formatted data and keeps its position as the offset.
                for (Int32 i = 0; i < tables.Source.Columns.Count; i++)
                {
                    if (tables.Source.Columns[i].Name == tables[0].FormattedData.Columns[0].Name)
                    {
                        result[ci] = i;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// For each row in [riFrom, riTo) gives a pair (table index, row within that table) by
        /// subtracting the rows of the tables before it.
        /// </summary>
        private static Pair<Int32, Int32>[] GetRowOffset(TableFormatResultCollection tables, Int32 riFrom, Int32 riTo, Boolean addGrandTotals)
        {
            Pair<Int32, Int32>[] result = new Pair<Int32, Int32>[riTo - riFrom];
            for (Int32 ri = riFrom; ri < riTo; ri++)
            {
                result[ri - riFrom] = new Pair<Int32, Int32>(0, ri);

                // count static rows
                Int32 totalStaticRows = 0, idx = 0, tid;
                // With grand totals each table contributes one row fewer. E.g. tables of 3 and 4
                // rows without totals: row 5 passes table 0 (3 rows), stops at table 1, and gives
                // (1, 2).
                for (tid = 0; tid < tables.Count; tid++)
                {
                    Int32 nextTotalStaticRows = totalStaticRows + (addGrandTotals ? (tables[tid].FormattedData.Rows.Count - 1) : tables[tid].FormattedData.Rows.Count);
                    if (nextTotalStaticRows > ri)
                    {
                        break;
                    }
                    idx = tid + 1;
                    totalStaticRows = nextTotalStaticRows;
                }

                // Second starts as the global row and becomes the row inside table First.
                result[ri - riFrom].First = idx;
                result[ri - riFrom].Second -= totalStaticRows;
            }
            return result;
        }

        /// <summary>
        /// Aggregated fields use the aggregate's output type when it is known, e.g. a count over a
        /// text column; other fields use their database column's type.
        /// </summary>
        private static SqlTypeGroup GetFieldTypeGroup(Field field)
        {
            if (field.AggregateFunction == null || field.AggregateFunction.OutputType == SqlType.Unknown)
            {
                return Utility.GetSqlTypeGroup(field.DbColumn.SqlType);
            }
            return Utility.GetSqlTypeGroup(field.AggregateFunction.OutputType);
        }

        /// <summary>
        /// True for Boolean, numeric and DateTime columns, the types RenderFieldOrigin turns into
        /// JavaScript literals; false for Char, DBNull, Empty, Object and String.
        /// </summary>
        private static Boolean IsOriginSupported(AdHocDataColumn column)
        {
            TypeCode code = Type.GetTypeCode(column.DataType);
            return code != TypeCode.Char && code != TypeCode.DBNull && code != TypeCode.Empty && code != TypeCode.Object && code != TypeCode.String;
        }

        /// <summary>
        /// A field is a drill-down only when it has both a drill-down style and a target report.
        /// </summary>
        private static Boolean IsDrillDown(Field field)
        {
            return !String.IsNullOrEmpty(field.DrillDownStyle) && !String.IsNullOrEmpty(field.TargetReport);
        }

        /// <summary>
        /// URLs that start with "example:" are not treated as links.
        /// </summary>
        private static Boolean IsUrl(Field field)
        {
            return !String.IsNullOrEmpty(field.Url) && !field.Url.StartsWith("example:");
        }

        /// <summary>
        /// Geodata is attempted only for columns whose name contains "city" in any case, e.g.
        /// "BillingCity".
        /// </summary>
        private static Boolean IsGeoDataAvailable(AdHocDataColumn column)
        {
            return column != null && column.Name != null && column.Name.ToLowerInvariant().Contains("city");
        }

        /// <summary>
        /// Writes the pairs as an object literal with bare keys and already rendered values, e.g.
        /// ("o","5") and ("g","[1,2]") give {o:5,g:[1,2]}.
        /// </summary>
        private static String RenderObject(List<Pair<String, String>> fields)
        {
            StringBuilder writer = new StringBuilder("{");
            for (Int32 i = 0; i < fields.Count; i++)
            {
                if (writer.Length > 1)
                {
                    writer.Append(",");
                }
                writer.Append(String.Format("{0}:{1}", fields[i].First, fields[i].Second));
            }
            writer.Append("}");
            return writer.ToString();
        }

        #region Rendering helpers

        /// <summary>
        /// Renders one array element given the element and its position.
        /// </summary>
        private delegate String RenderArrayItem<T>(T item, Int32 index);

        /// <summary>
        /// Writes "[a,b,...]"; a comma is added before every item except the first, detected by the
        /// buffer holding more than the opening bracket.
        /// </summary>
        private static String RenderArray<T>(T[] items, RenderArrayItem<T> renderer)
        {
            StringBuilder writer = new StringBuilder("[");
            for (Int32 i = 0; i < items.Length; i++)
            {
                if (writer.Length > 1)
                {
                    writer.Append(",");
                }
                // With no renderer each item is converted to text and quoted.
                writer.Append(renderer != null ? renderer(items[i], i) : Convert.ToString(items[i]).QuoteString(true));
            }
            writer.Append("]");
            return writer.ToString();
        }

        /// <summary>
        /// Per-column metadata collected by GetUsedColumns; its ToString gives the JavaScript
        /// object that becomes one VIS_COLUMNS entry, and Index is the column position RenderData
        /// and RenderFieldValue use to read cell values.
        /// </summary>
        private class ColumnObject
        {
            internal String Name
            {
                get;
                set;
            }

            internal String Type
            {
                get;
                set;
            }

            internal SqlTypeGroup SqlType
            {
                get;
                set;
            }

            internal Boolean IsOrigin
            {
                get;
                set;
            }

            internal Boolean IsColumn
            {
                get;
                set;
            }

            internal Boolean IsUrl
            {
                get;
                set;
            }

            internal Boolean IsDrillDown
            {
                get;
                set;
            }

            internal String Sorted
            {
                get;
                set;
            }

            internal String TargetReport
            {
                get;
                set;
            }

            internal String DrillDownStyle
            {
                get;
                set;
            }

            internal Boolean GeoDataAvailable
            {
                get;
                set;
            }

            internal Boolean VisualGroup
            {
                get;
                set;
            }

            internal Int32 Index
            {
                get;
                set;
            }

            internal String FormatString
            {
                get;
                set;
            }

            internal String ColumnFormatter
            {
                get;
                set;
            }

            internal StandardAggregateFunctionKey AggregateFunctionKey
            {
                get;
                set;
            }

            internal StandardAggregateFunctionKey SubtotalFunctionKey
            {
                get;
                set;
            }

            /// <summary>
            /// Target report and drill-down style render as undefined unless the column is a
            /// drill-down with a style other than ComboKey; the formatter is inserted unquoted
            /// because it holds JavaScript code or the word null.
            /// </summary>
            public override String ToString()
            {
                return String.Format("{{name:{0},type:{1},sqlType:{2},origin:{3},real:{4},target:{5},drilldownstyle:{6},geoavailable:{7},vg:{8},ci:{9},formatter:{10},url:{11},aggregation:{12},subtotal:{13},sorted:{14},format:{15}}}",
                    Name.QuoteString(true),
                    Type.QuoteString(true),
                    SqlType.ToString().QuoteString(true),
                    IsOrigin.ToString().ToLower(),
                    IsColumn.ToString().ToLower(),
                    IsDrillDown && DrillDownStyle != "ComboKey" ? TargetReport.QuoteString(true) : "undefined",
                    IsDrillDown && DrillDownStyle != "ComboKey" ? DrillDownStyle.QuoteString(true) : "undefined",
                    GeoDataAvailable.ToString().ToLower(),
                    VisualGroup.ToString().ToLower(),
                    Index,
                    ColumnFormatter,
                    IsUrl.ToString().ToLower(),
                    AggregateFunctionKey.ToString().QuoteString(true),
                    SubtotalFunctionKey.ToString().QuoteString(true),
                    Sorted.QuoteString(true),
                    FormatString.QuoteString(true)
                );
            }
        }

        #endregion

        #region Data & Properties rendering

        /// <summary>
        /// Emits the same globals as a successful render, with empty context, columns and rows, so
        /// the client script can read VIS_FORMJSASTATUS to show the message.
        /// </summary>
        private static String RenderErrorStatus(String status)
        {
            return String.Format(@"
				var VIS_FORMJSASTATUS = '{0}';
				var VIS_CONTEXT = {{}};
				var VIS_COLUMNS = [];
				var VIS_ROWS = [];", status);
        }

        /// <summary>
        /// Orders the columns to render: visible report fields that have a formatted column come
        /// first in report order, then the pivot columns, e.g. pivots P1, P2 and matching fields A,
        /// B give A, B, P1, P2.
        /// </summary>
        private static JavascriptToolkit.ColumnObject[] GetUsedColumns(Report report, TableFormatResultCollection tables, ReportQueryExecuteResult reportResult)
        {
            // Starts from the pivot column names; matching fields are inserted in front of them.
            var fields  = new List<String>(reportResult.FormattedTables.PivotColumns);
            var usedFields = 0;

            // A field matches a formatted column by its description, and only the first match is
            // taken.
            for (var i = 0; i < reportResult.Report.Fields.Count; i++)
            {
                var field = reportResult.Report.Fields[i];
                if (!field.Visible) continue;
                var fieldName = field.Description;
                for (var j = 0; j < tables.FormattedSource.Columns.Count; j++)
                {
                    if (fieldName.Equals(tables.FormattedSource.Columns[j].Name))
                    {
                        fields.Insert(usedFields++, tables.FormattedSource.Columns[j].Name);
                        break;
                    }
                }
            }
            String[] names = fields.ToArray();
            List<ColumnObject> result = new List<ColumnObject>();
            foreach (String name in names)
            {
                int index = reportResult.FormattedTables.Source.Columns.IndexOf(name);
                // A column is linked to a report field by column name or description; when none
                // matches and the report has pivot value fields, they are chosen in a cycle from
                // the column's position past the regular fields.
                Field field = report.Fields.FirstOrDefault(f => f.ColumnName == name || f.Description == name);
                int fieldsCount = report.Fields.Count, evCount = report.ExtraColumnValue.Count;
                if (field == null && evCount > 0)
                {
                    field = report.ExtraColumnValue[(index - fieldsCount) % evCount];
                }
                AdHocDataColumn dataColumn = tables.Source.Columns[name];
                AdHocDataColumn formattedDataColumn = reportResult.FormattedTables.Source.Columns[name] ?? tables.FormattedSource.Columns[name];
                StandardAggregateFunction aggregateFunction = (field != null) ? field.AggregateFunction as StandardAggregateFunction : null;
                StandardAggregateFunctionKey aggregateFunctionKey = (aggregateFunction != null) ? aggregateFunction.FunctionKey : StandardAggregateFunctionKey.NONE;
                Object columnFormatter = null;
                if (field != null)
                {
                    // The column formatter is the first formatter created by the field's
                    // registered format, if any.
                    IFormat format = AdHocSettings.Formats.Get(field.FormatString);
                    if (format != null)
                    {
                        IFormatter[] formatters = format.CreateFormatters();
                        if (formatters != null && formatters.Length > 0)
                        {
                            columnFormatter = formatters[0];
                        }
                    }
                }
                // Percent-of-group formatters are prepared against the whole source table and this
                // column before use.
                if (columnFormatter is PercentOfGroupFormatter)
                {
                    ((PercentOfGroupFormatter)columnFormatter).PrepareFormatter(tables.Source, index, ReportOutputOptions.Default, null);
                }
                // A missing or unparsable subtotal key becomes NONE.
                StandardAggregateFunctionKey subtotalFunctionKey = StandardAggregateFunctionKey.Parse((field != null) ? field.SubtotalFunctionKey : null, StandardAggregateFunctionKey.NONE);
                result.Add(new ColumnObject
                {
                    Name = formattedDataColumn != null ? formattedDataColumn.Name : name,
                    Type = dataColumn.DataType.Name,
                    SqlType = (field != null) ? GetFieldTypeGroup(field) : SqlTypeGroup.None,
                    IsOrigin = IsOriginSupported(dataColumn),
                    IsColumn = tables.FormattedSource.Columns.Contains(name),
                    IsUrl = (field != null) && IsUrl(field),
                    IsDrillDown = (field != null) && IsDrillDown(field),
                    TargetReport = (field != null) ? field.TargetReport : String.Empty,
                    DrillDownStyle = (field != null) ? field.DrillDownStyle : String.Empty,
                    GeoDataAvailable = IsGeoDataAvailable(formattedDataColumn),
                    VisualGroup = (field != null) && field.Master,
                    Index = index,
                    ColumnFormatter = (columnFormatter is IJSFormatter) ? ((IJSFormatter)columnFormatter).JSFormatter() : "null",
                    AggregateFunctionKey = aggregateFunctionKey,
                    SubtotalFunctionKey = subtotalFunctionKey,
                    Sorted = (field != null) ? field.OrderType.ToString().ToLower() : String.Empty,
                    FormatString = (field != null) ? field.FormatString : String.Empty,
                });
            }
            return result.ToArray();
        }

        /// <summary>
        /// Builds VIS_ROWS, one rendered array per row in [from, to), each with one cell per column
        /// in names.
        /// </summary>
        private static String RenderData(ReportSet fixedParent, ReportSetResults results, ColumnObject[] names, Report report, TableFormatResultCollection tables, Object interval)
        {
            // With no results interval every source row is rendered.
            int from = 0, to = tables.Source.Rows.Count;
            if (interval is Interval)
            {
                Interval intv = (Interval) interval;
                // The order of the Detail report and this report in the report set decides whether
                // the interval must be shifted below.
                int detailIndex = fixedParent.ReportOrder.IndexOf("Detail"), reportIndex = fixedParent.ReportOrder.IndexOf(report.Name);

                // The interval start is one-based; an end of Int32.MinValue keeps the end at the
                // row count.
                from = intv.Start - 1;
                to = (intv.End != Int32.MinValue) ? intv.End : to;
                var detailReport = results["Detail"];
                // For a summary placed after the detail report, the interval counts detail rows
                // first, so they are subtracted. E.g. start 11, end 20 with 8 detail rows gives
                // from 2 and to 12, both clamped at zero.
                if (report.IsSummary && detailIndex < reportIndex && detailIndex != -1 && detailReport != null)
                {
                    TableFormatResultCollection detailTables = detailReport.FormattedTables;
                    from -= detailTables.Source.Rows.Count;
                    to -= detailTables.Source.Rows.Count;
                    from = Math.Max(from, 0);
                    to = Math.Max(to, 0);
                }
                // Keeps the range inside the table, with from never above to.
                to = Math.Min(to, (int)tables.Source.Rows.Count);
                from = Math.Min(from, to);
            }
            // Both offset tables are computed once for the whole range; rowsOffset is indexed from
            // from.
            Int32[] columnOffset = GetColumnOffset(names, tables);
            Pair<Int32, Int32>[] rowsOffset = GetRowOffset(tables, from, to, report.AddGrandTotals);
            StringBuilder data = new StringBuilder("[");
            for (Int32 ri = from; ri < to; ri++)
            {
                int rowIndex = ri;
                if (data.Length > 1)
                {
                    data.Append(",");
                }
                // The lambda uses rowIndex, the current row, and reads the formatted value from
                // FormattedSource or from the table given by the row offsets.
                data.Append(RenderArray<ColumnObject>(names, (co, ci) =>
                {
                    // Columns with offset -1 read row rowIndex of FormattedSource; others read the
                    // row inside table First, at the column index minus the offset.
                    int ro = (columnOffset[ci] == -1) ? rowIndex : rowsOffset[rowIndex - from].Second;
                    int co2 = co.Index - Math.Max(columnOffset[ci], 0);
                    int to2 = (columnOffset[ci] == -1) ? 0 : rowsOffset[rowIndex - from].First;
                    Object formattedValue = ((columnOffset[ci] == -1) ? tables.FormattedSource : tables[to2].FormattedData).Rows[ro][co2];
                    List<Pair<String, String>> fields;
                    return RenderFieldValue(report, tables, co, rowIndex, co.Index, formattedValue, out fields);
                }));
            }
            data.Append("]");
            return data.ToString();
        }

        /// <summary>
        /// Visualization properties are emitted as a quoted string, with "{}" when none are set.
        /// </summary>
        private static String RenderProperties(Report report)
        {
            return (String.IsNullOrEmpty(report.VisualizationPropertiesValue) ? "{}" : report.VisualizationPropertiesValue).QuoteString(true);
        }

        /// <summary>
        /// Entry point; returns JavaScript that sets VIS_FORMJSASTATUS, and VIS_COLUMNS, VIS_ROWS
        /// and VIS_CONTEXT on success. Each failure returns RenderErrorStatus text instead of
        /// throwing, except errors outside the try block.
        /// </summary>
        internal static String RenderVisualizationReportData(Report report, Dictionary<String, String> jsonValues, Unit width, Unit height)
        {
            if (report == null)
            {
                return RenderErrorStatus("Report detail which provides data for the given report, not found");
            }
            if (Utility.KeyIsExpired())
            {
                return RenderErrorStatus("This features requires the Teltera Reports Enterprise Edition. Your temporary key has expired.");
            }
            ReportSet reportSet = report.ParentReportSet;
            if (reportSet == null)
            {
                return RenderErrorStatus("ReportSet which provides data for the given report, not found");
            }
            Interval interval = new Interval();
            Object dummyInterval;
            Boolean useInterval = false;
            // The results interval is remembered so it can be reapplied to a report set loaded
            // later in the loop.
            if (reportSet.GetVolatileOption(StandardVolatileOption.ResultsInterval) is Interval)
            {
                interval = (Interval)reportSet.GetVolatileOption(StandardVolatileOption.ResultsInterval);
                useInterval = true;
            }
            // At most two passes: the first uses the report's own set, or a dashboard
            // visualization set; when that set has no usable report and dashboards were not in
            // use, the second pass tries the visualization set.
            Int32 attemptsCount = 2;
            Boolean useDashboards = reportSet.IsDashBoard && !String.IsNullOrEmpty(report.VisualizationReportSet);
            Report activeReport = null;
            while (activeReport == null && attemptsCount-- > 0)
            {
                if (useDashboards)
                {
                    // Any failure loading the visualization report set is turned into the "not
                    // found" error below.
                    try
                    {
                        String visReportSetName = report.VisualizationReportSet.Replace('#', AdHocSettings.CategoryCharacter);
                        reportSet = AdHocSettings.AdHocConfig.LoadFilteredReportSet(visReportSetName);
                        reportSet.ReportSetType = ReportSetType.DashboardDesigner;
                        // Filters of the original parent report set are copied so the loaded set
                        // shows the same data subset.
                        FiltersToolkit.CopyFilters(report.ParentReportSet, reportSet);
                    }
                    catch
                    {
                        reportSet = null;
                    }
                }
                if (reportSet == null)
                {
                    return RenderErrorStatus("ReportSet which provides data for the given report, not found");
                }
                if (useInterval)
                {
                    reportSet.SetVolatileOption(StandardVolatileOption.ResultsInterval, interval);
                }
                // A summary with fields is preferred over the detail report; reports without
                // fields are skipped.
                Report detailReport = reportSet.ExistingDetailOrNull, summaryReport = reportSet.ExistingSummaryOrNull;
                if (summaryReport != null && summaryReport.Fields.Count > 0)
                {
                    activeReport = summaryReport;
                }
                else if (detailReport != null && detailReport.Fields.Count > 0)
                {
                    activeReport = detailReport;
                }
                else if (!useDashboards)
                {
                    // Switches to the visualization set for the second pass.
                    useDashboards = true;
                }
            }
            if (activeReport == null)
            {
                return RenderErrorStatus("Detail report not found. To visualize data please use Detail or Summary report");
            }
            // A Top value set on the visualization report overrides the row limit of the report
            // supplying data.
            if (report.Top != Int32.MinValue)
            {
                activeReport.Top = report.Top;
            }
            String reportName = activeReport.Name;
            // The rendering flag stays set until the script text is built and is removed at the
            // end; early error returns after this point leave it set.
            reportSet.SetVolatileOption(StandardVolatileOption.VisualizationRendering, true);
            // The interval read before LoadData is written back after it, so RenderData reads the
            // value that was in place before loading.
            dummyInterval = reportSet.GetVolatileOption(StandardVolatileOption.ResultsInterval);
            ReportSetResults reports = reportSet.LoadData(ReportOutputOptions.VisualGroups | ReportOutputOptions.Links | ReportOutputOptions.IgnoreSafetyFormatter | ReportOutputOptions.ForceDateTimeFormatting);
            reportSet.SetVolatileOption(StandardVolatileOption.ResultsInterval, dummyInterval);
            if (!reports[reportName].IsOk)
            {
                return RenderErrorStatus(String.Format("{0} report is invalid", reportName));
            }
            ReportQueryExecuteResult reportResultData = reports[reportName];
            // The chart report's result is found by its name with any "@" and following text
            // removed, e.g. "Chart@2" looks up "Chart".
            ReportQueryExecuteResult reportResultChart = reports[Regex.Replace(report.Name, "@.+", "")] as ReportQueryExecuteResult;
            if (reportResultChart == null || !reportResultChart.IsOk)
            {
                return RenderErrorStatus("Chart report is invalid");
            }
            TableFormatResultCollection tables = reportResultData.FormattedTables;
            if (reportResultData == null || !reportResultData.IsOk)
            {
                return RenderErrorStatus(String.Format("{0} report is invalid", reportName));
            }
            if (reportResultData.FormattedTables.Count < 0)
            {
                return RenderErrorStatus(String.Format("{0} report returned wrong number of tables", reportName));
            }
            if (reportResultData.FormattedTables.Cast<TableFormatResult>().Any(formattedTable => formattedTable == null))
            {
                return RenderErrorStatus(String.Format("{0} report returned wrong number of tables", reportName));
            }
            if (tables.FormattedSource == null || tables.FormattedSource.Columns.Count < 1)
            {
                return RenderErrorStatus(String.Format("{0} report returned empty table, or table with 0 columns", reportName));
            }
            if (tables.FormattedSource.Rows.Count < 1)
            {
                return RenderErrorStatus("No results");
            }
            // Column metadata comes from the active report, the one that supplied the data, not
            // from the visualization report.
            ColumnObject[] fields = GetUsedColumns(activeReport, tables, reportResultData);
            StringBuilder globalValues = new StringBuilder();
            // Each extra value becomes a global variable holding its value as a quoted string.
            foreach (KeyValuePair<String, String> pair in jsonValues)
            {
                globalValues.Append(String.Format("\nvar {0} = {1};", pair.Key, pair.Value.QuoteString()));
            }
            // Link to view the original report set, with its full name URL-encoded.
            string reportUrl = AdHocSettings.ReportViewerWithDelimiterFull + "rn=" + System.Web.HttpUtility.UrlEncode(report.ParentReportSet.ReportFullName);
            var visualization = VisualizationsStorage.GetVisualization(report.VisualizationResource);
            String docUrl = visualization == null ? "" : visualization.DocUrl;
            String pivotColumn = GetPivotColumn(activeReport);
            String[] pivotValues = GetPivotValueColumns(activeReport);
            // Placeholders {0} to {16} map to the arguments below in order; width and height are
            // rounded to whole numbers, and the extra globals are appended last.
            String result = String.Format(@"
			var VIS_FORMJSASTATUS = 'OK';
			var VIS_COLUMNS = {0};
			var VIS_ROWS = {1};
			var VIS_CONTEXT = {{
				title: {2},
				width: {5},
				height: {6},
				toImage: {7},
				toStatic: {8},
				isDashboard: {9},
				isInstantReports: {10},
				reportUrl: {11},
				pivot: {12},
				pivotValues: {13},
				report: {3},
				props: {4},
				showVisPropertiesInDashboards: {14},
				docUrl: '{15}'
			}};
			{16}",
                RenderArray<ColumnObject>(fields, (co, index) => co.ToString()),
                RenderData(reportSet, reports, fields, activeReport, tables, reportSet.GetVolatileOption(StandardVolatileOption.ResultsInterval)),
                reportSet.ProcessedTitle.QuoteString(true),
                reportName.QuoteString(true),
                RenderProperties(reportResultChart.Report),
                ((Int32) Math.Round(width.Value)),
                ((Int32) Math.Round(height.Value)),
                report.IsRenderingToPictureProcessing.ToString().ToLower(),
                report.IsPdfPrint.ToString().ToLower(),
                reportSet.IsDashBoard.ToString().ToLower(),
                report.ForInstantReports.ToString().ToLower(),
                reportUrl.QuoteString(true),
                pivotColumn.QuoteString(true),
                RenderArray<String>(pivotValues, null),
                AdHocSettings.ShowVisPropertiesInDashboards.ToString().ToLower(),
                docUrl,
                globalValues);
            // Clears the flag set before loading data.
            reportSet.RemoveVolatileOption(StandardVolatileOption.VisualizationRendering);
            return result;
        }
        #endregion

        #region Scripts extraction

        /// <summary>
        /// Combines all non-empty scripts into one function run on document ready: a named script
        /// goes through globalEval with its name, an unnamed one through localEval.
        /// </summary>
        internal static String RenderReportScriptTag(IEnumerable<Pair<String, String>> scripts)
        {
            JavascriptFunction func = new JavascriptFunction(null);
            foreach (var pair in scripts)
            {
                if (String.IsNullOrEmpty(pair.Second)) continue;
                JavascriptObject loader;
                if (!String.IsNullOrEmpty(pair.First))
                {
                    loader = GetEvalCall(pair.First, pair.Second);
                }
                else
                {
                    loader = GetEvalCall(pair.Second);
                }
                func.AppendStatement(loader);
            }
            var js = new StringBuilder();
            // The whole function is wrapped in a single script tag.
            RenderScriptTag(js, GetCallOnReady(func));
            return js.ToString();
        }

        /// <summary>
        /// Writes the object's JavaScript between script tags, starting with a newline and a tab.
        /// </summary>
        private static void RenderScriptTag(StringBuilder writer, JavascriptObject @object)
        {
            writer.Append("\n<script type=\"text/javascript\">\t");
            @object.Render(writer, new Indentation(true));
            writer.Append("</script>");
        }

        /// <summary>
        /// Produces a call of the shape jq$(document).ready(function), so the statements run once
        /// the page is ready.
        /// </summary>
        private static JavascriptObject GetCallOnReady(JavascriptFunction function)
        {
            return new JavascriptObject("jq$")
                .Exec(new JavascriptObject("document"))
                .Method("ready", function)
                .End();
        }

        /// <summary>
        /// Calls the client localEval helper with the quoted code block.
        /// </summary>
        private static JavascriptObject GetEvalCall(String block)
        {
            return new JavascriptObject("teltera.localEval")
                .Exec(new JavascriptObject(block.QuoteString(true, false)))
                .End();
        }

        /// <summary>
        /// Calls the client globalEval helper with the quoted name first and the quoted code block
        /// second.
        /// </summary>
        private static JavascriptObject GetEvalCall(String block1, String block2)
        {
            return new JavascriptObject("teltera.globalEval")
                .Exec(new JavascriptObject(block1.QuoteString()), new JavascriptObject(block2.QuoteString(true, false)))
                .End();
        }

        /// <summary>
        /// Collects every custom script block from the markup into an array, using the two-argument
        /// overload.
        /// </summary>
        private static IEnumerable<String> FindScripts(String value)
        {
            List<String> collector = new List<String>();
            FindScripts(value, collector);
            return collector.ToArray();
        }

        /// <summary>
        /// Repeatedly extracts the first div whose id is iz-custom-js (value in any case), keeps
        /// its inner text, and removes the div from the value, until no such div remains or one has
        /// no closing tag after it.
        /// </summary>
        private static void FindScripts(String value, List<String> collector)
        {
            while (true)
            {
                // r1 splits a tag into name=value attributes, r2 removes leading space and an
                // optional "<!--", and r3 matches an optional "-->", the closing div and an
                // optional "<!--VisEnd-->" marker.
                Regex r1 = (@"(\S+)=[""']?((?:.(?![""']?\s+(?:\S+)=|[>""']))+.)[""']?").GetRegex(), r2 = ("^\\s*(<!--)?\\s*").GetRegex(), r3 = @"\s*(-->)?<\/div>\s*(<!--VisEnd-->)?\s*".GetRegex(RegexOptions.IgnoreCase);
                // Every opening div tag, together with the whitespace after it.
                MatchCollection divMatches = @"<div[^>]*>\s*".GetRegex().Matches(value);
                Match divMatch = null;
                // Checks the divs in document order and stops at the first one with the matching
                // id.
                for (Int32 i = 0; i < divMatches.Count && divMatch == null; i++)
                {
                    MatchCollection attrMatches = r1.Matches(divMatches[i].Value);
                    for (Int32 j = 0; j < attrMatches.Count && divMatch == null; j++)
                    {
                        if (attrMatches[j].Groups[1].Value == "id" && attrMatches[j].Groups[2].Value.ToLowerInvariant() == "iz-custom-js")
                        {
                            divMatch = divMatches[i];
                        }
                    }
                }
                if (divMatch == null)
                {
                    return;
                }
                // Text before the div is kept; text after the opening tag is searched for the end.
                String start = value.Substring(0, divMatch.Index);
                String end = value.Substring(divMatch.Index + divMatch.Value.Length);
                // A div with no closing tag after it ends the search, leaving it and any later
                // blocks unextracted.
                if (!r3.Match(end).Success)
                {
                    return;
                }
                // The content runs to the first closing div, so a block that holds its own closing
                // div is cut there.
                String body = r2.Replace(end, "");
                Match endMatch = r3.Match(body);
                if (collector == null)
                {
                    collector = new List<String>();
                }
                collector.Add(body.Substring(0, endMatch.Index));
                // The block is removed so the next pass finds the next div.
                value = start + body.Substring(endMatch.Index + endMatch.Value.Length);
            }
        }

        /// <summary>
        /// Prepends script tags built from the custom JavaScript to customRender; the caller's
        /// string is replaced through the ref parameter.
        /// </summary>
        internal static void RenderReportScriptTags(String scripts, ref String customRender)
        {
            if (String.IsNullOrEmpty(scripts))
            {
                return;
            }
            StringBuilder writer = new StringBuilder();
            // Each iz-custom-js block becomes its own script tag running localEval on document
            // ready.
            foreach (String value in FindScripts(scripts))
            {
                if (String.IsNullOrEmpty(value)) continue;
                JavascriptObject buffer = GetCallOnReady(new JavascriptFunction(null).AppendStatement(GetEvalCall(value)));
                RenderScriptTag(writer, buffer);
            }
            // With no blocks found, the raw text is used as it is.
            if (writer.Length <= 0 && !String.IsNullOrEmpty(scripts))
            {
                // Skips leading whitespace, then compares the next seven characters with "<script"
                // in any case, e.g. "  <SCRIPT src=..." is not wrapped.
                int pos = 0;
                while (pos < scripts.Length && Char.IsWhiteSpace(scripts[pos])) pos++;
                StringBuilder check = new StringBuilder();
                while (pos < scripts.Length && check.Length < "<script".Length)
                {
                    check.Append(scripts[pos++]);
                }
                // Text that does not open with a script tag is wrapped in one.
                bool wrap = String.Compare(check.ToString(), "<script", StringComparison.OrdinalIgnoreCase) != 0;
                if (wrap) writer.Append("<script type=\"text/javascript\">");
                writer.Append(scripts);
                if (wrap) writer.Append("</script>");
            }
            // Existing custom render output follows the new script tags.
            writer.Append(customRender);
            customRender = writer.ToString();
        }
        #endregion

        #region Geodata

        /// <summary>
        /// Resolves a value to a map point: first as a coordinate pair, then as a city name of one,
        /// two or three comma-separated parts; anything unresolved and empty input give (0, 0).
        /// </summary>
        private static MapPt GetCityGeodata(String input)
        {
            if (String.IsNullOrEmpty(input))
            {
                return new MapPt(0, 0);
            }
            // Matches two coordinates split by spaces or commas, each with an optional +/- sign,
            // an optional N/S or W/E letter before or after, and degrees, minutes and seconds or a
            // plain number. E.g. "40.5 N, 73.9 W" gives n = 40.5, ns = N, n2 = 73.9, we = W.
            Regex reg = String.Format(@"^\s*(?<nsls>{4})?(?<nsl>{1})?\s*{0}\s*(?<ns>{1})?[\s,]+(?<wels>{4})?(?<wel>{3})?\s*{2}\s*(?<we>{3})?$", String.Format(DegreePart2, "d", "m", "s", "n"), NS, String.Format(DegreePart2, "d2", "m2", "s2", "n2"), WE, PM).GetRegex(RegexOptions.IgnoreCase);
            Match coordinate = reg.Match(input);
            if (coordinate.Success)
            {
                Double d1, d2;
                // The north/south value is parsed first and the west/east value second; if either
                // fails, the city lookups below are tried.
                if (TryParseCoordinate(coordinate, "ns", "d", "m", "s", "n", out d1) && TryParseCoordinate(coordinate, "we", "d2", "m2", "s2", "n2", out d2))
                {
                    // The west/east value is passed first and the north/south value second; "40.5
                    // N, 73.9 W" gives -73.9 and 40.5.
                    return new MapPt((Single) d2, (Single) d1);
                }
            }
            // Map data is loaded before the city dictionaries are read.
            AdHocSettings.EnsureMapsInitialized();
            // Lookups are lowercase and split on commas, so the part count picks the method.
            String[] parts = input.ToLower().Split(',');
            if (parts.Length == 1)
            {
                if (AdHocSettings.WorldCities.ContainsKey(parts[0].Trim()))
                {
                    return AdHocSettings.WorldCities[parts[0].Trim()].GetLocation();
                }
            }
            else if (parts.Length == 2)
            {
                // Two parts are tried both ways round, so the state and city may come in either
                // order.
                String part1 = parts[0].Trim(), part2 = parts[1].Trim();
                Geodata.City city;
                if (GeoToolkit.TryGetStateCity(part1, part2, out city)) return city.GetLocation();
                if (GeoToolkit.TryGetStateCity(part2, part1, out city)) return city.GetLocation();
            }
            else if (parts.Length == 3)
            {
                // Three parts are tried in the given order and reversed.
                String part1 = parts[0].Trim(), part2 = parts[1].Trim(), part3 = parts[2].Trim();
                Geodata.City city;
                if (GeoToolkit.TryGetCountryStateCity(part1, part2, part3, out city)) return city.GetLocation();
                if (GeoToolkit.TryGetCountryStateCity(part3, part2, part1, out city)) return city.GetLocation();
            }
            return new MapPt(0, 0);
        }

        #region Miscellaneous

        internal static Boolean TryParseCoordinate(Match m, String signG, String degreesG, String minutesG, String secondsG, String numberG, out Double result)
        {
            result = 0;
            Boolean positive = true;
            // Sign sources are the leading +/- group, the letter before and the letter after; the
            // default letter is the group name's first letter, n for north, and e for the "we"
            // groups. More than one present fails.
            if ((GetSign(m.Groups[signG + "ls"].Value, '+', ref positive) ? 1 : 0)
                + (GetSign(m.Groups[signG + "l"].Value, signG == "we" ? 'e' : signG[0], ref positive) ? 1 : 0) +
                (GetSign(m.Groups[signG].Value, signG == "we" ? 'e' : signG[0], ref positive) ? 1 : 0) > 1)
            {
                //More than one sign given, e.g. "+-" or "-+" cases
                return false;
            }
            var degrees = m.Groups[degreesG].Value;
            var minutes = m.Groups[minutesG].Value;
            var seconds = m.Groups[secondsG].Value;
            var number  = m.Groups[numberG].Value;
            // Degrees, minutes or seconds cannot be combined with a plain number.
            if ((!String.IsNullOrEmpty(degrees) || !String.IsNullOrEmpty(minutes) || !String.IsNullOrEmpty(seconds)) && !String.IsNullOrEmpty(number))
            {
                return false;
            }
            // Degrees, minutes and seconds add up as degrees, e.g. 40, 30 and 36 give 40 + 0.5 +
            // 0.01 = 40.51; a plain number is used as is.
            result = GetNumber(number);
            result += GetNumber(degrees);
            result += GetNumber(minutes) / 60;
            result += GetNumber(seconds) / 60 / 60;
            result *= positive ? 1 : -1;
            return true;
        }

        /// <summary>
        /// Returns false and keeps sign unchanged when value is empty; otherwise sign becomes true
        /// only if value equals the default character, ignoring case, so S, W or - make it false.
        /// </summary>
        internal static Boolean GetSign(String value, Char @default, ref Boolean sign)
        {
            if (String.IsNullOrEmpty(value))
            {
                return false;
            }
            sign = String.Equals(value, @default.ToString(), StringComparison.OrdinalIgnoreCase);
            return true;
        }

        /// <summary>
        /// Parses the first unsigned number found in value with invariant culture; no number gives
        /// 0.
        /// </summary>
        internal static Double GetNumber(String value)
        {
            Double result;
            if (!Double.TryParse(Regex.Match(value, Numeric).Value, NumberStyles.Number, CultureInfo.InvariantCulture, out result))
            {
                return 0;
            }
            return result;
        }

        /// <summary>
        /// Lowercase JavaScript boolean literal.
        /// </summary>
        internal static String GetJsBool(Boolean value)
        {
            return (!value ? "false" : "true");
        }

        internal static String GetJsString(Object value)
        {
            // Wraps the text in single quotes with no escaping; null gives an empty quoted string.
            return "'" + (value != null ? value.ToString() : null) + "'";
        }

        /// <summary>
        /// Passes JavaScript code through, with the literal null for a missing function.
        /// </summary>
        internal static String GetJsFunction(String value)
        {
            return value ?? "null";
        }

        #endregion

        #endregion
        #region Pivot columns

        /// <summary>
        /// The pivot column is the extra column's description; no extra column, an empty column
        /// name, or the "..." name gives null.
        /// </summary>
        private static String GetPivotColumn(Report report)
        {
            if (report.ExtraColumn == null || String.IsNullOrEmpty(report.ExtraColumn.ColumnName) || report.ExtraColumn.ColumnName == "...")
                return null;
            return report.ExtraColumn.Description;
        }

        /// <summary>
        /// One name per pivot value field, in order.
        /// </summary>
        private static String[] GetPivotValueColumns(Report report)
        {
            List<String> result = new List<String>();
            foreach (Field field in report.ExtraColumnValue)
            {
                // Falls back to the database column name when a field has no description.
                result.Add(String.IsNullOrEmpty(field.Description) ? field.DbColumn.Name : field.Description);
            }
            return result.ToArray();
        }

        #endregion
    }
}
