/*
 * Rebuilds a dashboard layout from JSON text. The static loader parses the text into nested
 * dictionaries and arrays, then copies the counted rows, and the counted cells within each row,
 * into typed row and cell objects. Counts from the JSON bound the loops, so array entries past a
 * count are ignored, while a count larger than its array is rejected. A missing required key or a
 * value of another type throws from the lookup or cast.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;

namespace Teltera.AdHoc.Webservices
{
    public class DashboardData: ResponseObject
    {        
        public int RowsCount;
        public DashboardRowData[] Rows;
        public bool UsesHiddenColumns;

        /// <summary>
        /// These defaults are read from AdHocSettings when an instance is constructed, and
        /// LoadFromJson leaves them as they are.
        /// </summary>
        public bool ShowSaveControls = AdHocSettings.ShowSaveControls;
        public bool ShowSaveAsToolbarButton = AdHocSettings.ShowSaveAsToolbarButton;

        public string EffectiveRights;

        public static DashboardData LoadFromJson(string jsonText)
        {
            System.Web.Script.Serialization.JavaScriptSerializer json = new System.Web.Script.Serialization.JavaScriptSerializer()
            {
                MaxJsonLength = 2147483644
            };

            // DeserializeObject returns JSON objects as Dictionary<string, object>, arrays as
            // object[] and small integers as int, and every cast below relies on that shape.
            Dictionary<string, object> data = (Dictionary<string, object>)json.DeserializeObject(jsonText);
            int rowsCount = (int)data["RowsCount"];
            object[] sourceRows = (object[])data["Rows"];
            // With 3 rows in the array, a RowsCount of 2 reads only the first two rows, while 4 or
            // -1 throws.
            if (rowsCount < 0 || rowsCount > sourceRows.Length)
            {
                throw new ArgumentOutOfRangeException("jsonText", "RowsCount does not match the number of rows.");
            }

            DashboardData result = new DashboardData();
            result.RowsCount = rowsCount;

            List<DashboardRowData> lRows = new List<DashboardRowData>(rowsCount);
            for (int i = 0; i < rowsCount; i++)
            {
                Dictionary<string, object> rowData = (Dictionary<string, object>)sourceRows[i];
                DashboardRowData row = new DashboardRowData();
                row.ColumnsCount = (int)rowData["ColumnsCount"];
                
                // Y is optional; when it is absent, row.Y keeps its default value.
                if (rowData.ContainsKey("Y"))
                {
                    row.Y = (int)rowData["Y"];
                }
                object[] cells = (object[])rowData["Cells"];
                // The same bound applies to cells within each row: ColumnsCount may not be
                // negative or exceed the array length.
                if (row.ColumnsCount < 0 || row.ColumnsCount > cells.Length)
                {
                    throw new ArgumentOutOfRangeException("jsonText", "ColumnsCount does not match the number of cells.");
                }
                List<DashboardCellData> lCells = new List<DashboardCellData>(row.ColumnsCount);

                for (int c = 0; c < row.ColumnsCount; c++)
                {
                    DashboardCellData cell = new DashboardCellData();
                    Dictionary<string, object> cellData = (Dictionary<string, object>)cells[c];
                    cell.ReportFullName = (string)cellData["ReportFullName"];
                    cell.ReportSetName = (string)cellData["ReportSetName"];
                    cell.ReportPartName = (string)cellData["ReportPartName"];
                    // Title and description are optional and stay unset when absent.
                    if (cellData.ContainsKey("ReportTitle"))
                    {
                        cell.ReportTitle = (string)cellData["ReportTitle"];
                    }
                    if (cellData.ContainsKey("ReportDescription"))
                    {
                        cell.ReportDescription = (string)cellData["ReportDescription"];
                    }
                    cell.RecordsCount = (int)cellData["RecordsCount"];
                    cell.X = (int)cellData["X"];
                    cell.Y = (int)cellData["Y"];
                    cell.Width = (int)cellData["Width"];
                    cell.Height = (int)cellData["Height"];
                    lCells.Add(cell);
                }

                row.Cells = lCells.ToArray();
                lRows.Add(row);
            }

            // UsesHiddenColumns and EffectiveRights are not read from the JSON and keep their
            // defaults.
            result.Rows = lRows.ToArray();
            return result;
        }
    }
}
