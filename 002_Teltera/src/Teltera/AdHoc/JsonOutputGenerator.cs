/*
 * Serializes every report in the set, in ReportOrder, into a JsonReportSet tree of reports,
 * tables, column names and rows of string cells, and returns it as compact JSON. Percentage
 * strings are turned into fractions on the way. A report that is missing or failed still appears,
 * with an empty table list. An expired key returns a resource message instead of JSON, and
 * unloaded data returns null without archiving.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Teltera.Controls;
using Teltera.AdHoc.Database;
using System.Data;
using Newtonsoft.Json;

namespace Teltera.AdHoc
{
    [Serializable]
    public class JsonOutputGenerator : ReportOutputGenerator
    {
        public override string FileExtension
        {
            get { return "json"; }
        }
        
        public override IContentGenerator GenerateOutput(ReportSet reportSet)
        {
            if (Utility.KeyIsExpired())
            {
                // The body here is the resource text, not JSON, but it still gets the .json name
                // and MIME type.
                byte[] data = Encoding.UTF8.GetBytes(ManagedResources.Instance["FeatureRequiresEnterpriseEditionKeyExpired"]);
                AdHocSettings.AdHocConfig.ArchiveReportOutput(reportSet, reportSet.Recipients.Split(new char[] { ',', ';' }), FileExtension, data);
                return new FileContentGenerator(Guid.NewGuid().ToString(), data, GetOutputFileName(reportSet.ReportNameSafe), Utility.GetMIMEType(FileExtension.ToUpper()));
            }

            var results = reportSet.LoadData(ReportOutputOptions.VisualGroups | ReportOutputOptions.IgnoreSafetyFormatter);

            if (results == null)
            {
                return null;
            }

            // Header, title, description and footer are trimmed by the constructor; null values
            // are left out of the JSON.
            JsonReportSet callbackObject = new JsonReportSet(reportSet.Header, reportSet.Title, reportSet.Description, reportSet.Footer);
            foreach (var reportName in reportSet.ReportOrder)
            {
                var jsonReport = new JsonReportSet.Report(reportName);

                var result = results[reportName];
                // A missing or failed report is still added below, with no tables.
                if (result != null && result.IsOk)
                {
                    foreach (TableFormatResult table in result.FormattedTables)
                    {
                        var formatttedData = table.FormattedData;

                        var jsonTable = new JsonReportSet.Table();

                        for (int i = 0; i < formatttedData.Columns.Count; i++)
                        {
                            jsonTable.Columns.Add(formatttedData.Columns[i].Name);
                        }

                        foreach (AdHocDataRow row in formatttedData.Rows)
                        {
                            var jsonRow = new JsonReportSet.Row();
                            for (int i = 0; i < formatttedData.Columns.Count; i++)
                            {
                                // Only string cells ending in "%" are converted. "12.5%" becomes
                                // 0.125, "%" alone becomes 0 because cellDouble stays 0, and
                                // "abc%" fails to parse and keeps its text. Parsing and output
                                // both use the current culture.
                                var cell = row[i] as string;
                                bool handled = false;
                                if (!string.IsNullOrEmpty(cell) && cell.EndsWith("%"))
                                {
                                    double cellDouble = 0;
                                    if (cell.Length == 1 || double.TryParse(cell.Substring(0, cell.Length - 1), out cellDouble))
                                    {
                                        handled = true;
                                        jsonRow.Cells.Add(string.Format("{0}", cellDouble / 100.0));
                                    }
                                }

                                if (!handled)
                                {
                                    // string.Format renders a null cell as an empty string.
                                    jsonRow.Cells.Add(string.Format("{0}", row[i]));
                                }
                            }

                            jsonTable.Rows.Add(jsonRow);
                        }

                        jsonReport.Tables.Add(jsonTable);
                    }
                }

                callbackObject.Reports.Add(jsonReport);
            }

            // Formatting.None writes compact JSON without indentation.
            var result1 = JsonConvert.SerializeObject(callbackObject, Formatting.None);

            byte[] data1 = Encoding.UTF8.GetBytes(AdHocSettings.AdHocConfig.AdjustReportOutput(result1));
            AdHocSettings.AdHocConfig.ArchiveReportOutput(reportSet, reportSet.Recipients.Split(new char[] { ',', ';' }), FileExtension, data1);

            var reportID = Guid.NewGuid();
            return new FileContentGenerator(reportID.ToString(), data1, GetOutputFileName(reportSet.ReportNameSafe), Utility.GetMIMEType(FileExtension.ToUpper()));
        }
    }

    /// <summary>
    /// Shape of the JSON output: null header, title, description and footer are omitted, and
    /// reports are written under "Report" with tables under "tables". The lists are created on
    /// first access, so callers can Add without null checks and an empty list serializes as [].
    /// </summary>
    public class JsonReportSet
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Header { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Footer { get; set; }

        private List<Report> _reports;
        [JsonProperty("Report")]
        public List<Report> Reports
        {
            get
            {
                if (_reports == null)
                    _reports = new List<Report>();
                return _reports;
            }
            set { _reports = value; }
        }

        public JsonReportSet(string header = null, string title = null, string description = null, string footer = null)
        {
            this.Header = header == null ? null : header.Trim();
            this.Title = title == null ? null : title.Trim();
            this.Description = description == null ? null : description.Trim();
            this.Footer = footer == null ? null : footer.Trim();
        }

        /// <summary>
        /// One named report, holding its formatted tables in result order.
        /// </summary>
        public class Report
        {
            public string Name { get; set; }

            private List<Table> _tables;
            [JsonProperty("tables")]
            public List<Table> Tables
            {
                get
                {
                    if (_tables == null)
                        _tables = new List<Table>();
                    return _tables;
                }
                set { _tables = value; }
            }

            public Report(string name)
            {
                this.Name = name;
            }
        }

        /// <summary>
        /// Column names, plus rows whose cells line up with Columns by position.
        /// </summary>
        public class Table
        {
            private List<string> _columns;
            public List<string> Columns
            {
                get
                {
                    if (_columns == null)
                        _columns = new List<string>();
                    return _columns;
                }
                set { _columns = value; }
            }

            private List<Row> _rows;
            public List<Row> Rows
            {
                get
                {
                    if (_rows == null)
                        _rows = new List<Row>();
                    return _rows;
                }
                set { _rows = value; }
            }
        }

        /// <summary>
        /// The cells of one row, stored as formatted strings.
        /// </summary>
        public class Row
        {
            private List<string> _cells;
            public List<string> Cells
            {
                get
                {
                    if (_cells == null)
                        _cells = new List<string>();
                    return _cells;
                }
                set { _cells = value; }
            }
        }
    }
}
