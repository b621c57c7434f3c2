/*
 * Exports a report's Summary table as a JavaScript snippet that declares five variables: the
 * title, pairs of X value and first series value, the X values, the series names, and a matrix of
 * series values. GenerateOutput loads the data and checks it in stages. On any failure it returns
 * a script that shows an alert with the reason instead. Cells go through ToJsValue, which writes
 * finite numbers bare and anything else as a quoted literal via ToJsString. Error and success
 * outputs are both archived before being returned.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Text;
using Teltera.Controls;
using Teltera.AdHoc.Database;
using Newtonsoft.Json;

namespace Teltera.AdHoc
{
    [Serializable]
    public class JsonArraysOutputGenerator : ReportOutputGenerator
    {
        public override string FileExtension
        {
            get { return "js"; }
        }

        /// <summary>
        /// An empty or null title falls back to "ReportJSA"; for example, "Sales" gives "Sales.js"
        /// and "" gives "ReportJSA.js".
        /// </summary>
        public override string GetOutputFileName(string reportTitle)
        {
            var filename = string.IsNullOrEmpty(reportTitle) ? "ReportJSA" : reportTitle;
            return string.Format("{0}.{1}", filename, this.FileExtension);
        }

        /// <summary>
        /// Produces a single-quoted, escaped JavaScript literal. Example: O'Brien becomes
        /// 'O\'Brien'. Convert.ToString turns null into an empty string, so a null value becomes
        /// ''.
        /// </summary>
        private static string ToJsString(object value)
        {
            return JsonConvert.ToString(Convert.ToString(value), '\'');
        }

        /// <summary>
        /// The value is formatted with the invariant culture, and kept bare only if it parses back
        /// as a finite double. For example, 1234.5 stays 1234.5 and 1e5 stays 1e5, while "1,234"
        /// fails NumberStyles.Float and NaN is rejected, so both become quoted strings.
        /// </summary>
        private static string ToJsValue(object value)
        {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            double number;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) && !double.IsNaN(number) && !double.IsInfinity(number))
            {
                return text;
            }
            return ToJsString(value);
        }

        /// <summary>
        /// The error script always uses the name ReportJSA.js, whatever the report title, and is
        /// archived like normal output.
        /// </summary>
        private static IContentGenerator GenerateErrorMessageOutput(string error, ReportSet reportSet)
        {
            byte[] data = Encoding.UTF8.GetBytes("alert(" + ToJsString(error) + ");");

            AdHocSettings.AdHocConfig.ArchiveReportOutput(reportSet, reportSet.Recipients.Split(new char[] { ',', ';' }), "js", data);
            return new FileContentGenerator(Guid.NewGuid().ToString(), data, "ReportJSA.js", Utility.GetMIMEType("JS"));
        }

        public override IContentGenerator GenerateOutput(ReportSet reportSet)
        {
            // The key check comes before any data is loaded, so an expired key never triggers a
            // query.
            if (Utility.KeyIsExpired())
            {
                return GenerateErrorMessageOutput(@"This features requires the Teltera Reports Enterprise Edition. Your temporary key has expired.", reportSet);
            }
            ReportSetResults results = reportSet.LoadData(ReportOutputOptions.VisualGroups | ReportOutputOptions.IgnoreSafetyFormatter);

            // The checks run in order: the result set and its summary, the summary's success,
            // exactly one formatted table, then at least two columns. The first failure decides
            // the alert text.
            if (results == null || !reportSet.HasSummary)
            {
                return GenerateErrorMessageOutput("ReportSet is incorrect, or Summary report not found", reportSet);
            }

            ReportQueryExecuteResult summaryResult = results["Summary"];

            if (summaryResult == null || !summaryResult.IsOk)
            {
                return GenerateErrorMessageOutput("Summary report is invalid", reportSet);
            }

            if (summaryResult.FormattedTables.Count != 1 || summaryResult.FormattedTables[0] == null)
            {
                return GenerateErrorMessageOutput("Summary report returned wrong number of tables", reportSet);
            }

            AdHocDataTable data = summaryResult.FormattedTables[0].FormattedData;

            if (data == null || data.Columns.Count < 2)
            {
                return GenerateErrorMessageOutput("Summary report returned empty table, or table with less than 2 columns", reportSet);
            }

            StringBuilder sb = new StringBuilder();

            sb.Append("var reportTitle = " + ToJsString(reportSet.ProcessedTitle) + ";");

            // Pairs of X values and values of the first data series
            sb.Append("var funnelData = [");
            for (int i = 0; i < data.Rows.Count; i++)
            {
                // Only column 1 is paired with the X column; for rows (A,5) and (B,7) this yields
                // [['A',5],['B',7]].
                sb.Append("[" + ToJsString(data.Rows[i][0]) + "," + ToJsValue(data.Rows[i][1]) + "]");
                if (i < data.Rows.Count - 1)
                {
                    sb.Append(",");
                }
            }
            sb.Append("];");

            // Describes values on the X axis
            sb.Append("var xValues = [");
            for (int i = 0; i < data.Rows.Count; i++)
            {
                sb.Append(ToJsString(data.Rows[i][0]));
                if (i < data.Rows.Count - 1)
                {
                    sb.Append(",");
                }
            }
            sb.Append("];");

            // Get names of the data series from columns' names
            sb.Append("var colNames = [");
            // The loop starts at 1 because column 0 holds the X values, not a series.
            for (int i = 1; i < data.Columns.Count; i++)
            {
                sb.Append(ToJsString(data.Columns[i].Name));
                if (i < data.Columns.Count - 1)
                {
                    sb.Append(",");
                }
            }
            sb.Append("];");

            // Get values that correspond to columns' names and X values
            sb.Append("var yValues = [");
            // One inner array per series column, filled by walking the rows. For example, columns
            // X,S1,S2 with rows (A,1,2) and (B,3,4) give [[1,3],[2,4]].
            for (int i = 1; i < data.Columns.Count; i++)
            {
                sb.Append("[");
                for (int k = 0; k < data.Rows.Count; k++)
                {
                    sb.Append(ToJsValue(data.Rows[k][i]));
                    if (k < data.Rows.Count - 1)
                    {
                        sb.Append(",");
                    }
                }
                sb.Append("]");
                if (i < data.Columns.Count - 1)
                {
                    sb.Append(",");
                }
            }
            sb.Append("];");

            // AdjustReportOutput is applied to the finished script text before it is encoded as
            // UTF-8.
            byte[] result = Encoding.UTF8.GetBytes(AdHocSettings.AdHocConfig.AdjustReportOutput(sb.ToString()));

            AdHocSettings.AdHocConfig.ArchiveReportOutput(reportSet, reportSet.Recipients.Split(new char[] { ',', ';' }), this.FileExtension, result);
            return new FileContentGenerator(Guid.NewGuid().ToString(), result, GetOutputFileName(reportSet.ReportNameSafe), Utility.GetMIMEType(FileExtension.ToUpper()));
        }
    }
}
