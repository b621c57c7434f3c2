/*
 * Base class for charts drawn with Highcharts. It builds JavaScript tooltip formatters and sizes
 * charts from settings and a "Scale" property, and it turns rendered charts into images or image
 * tags through ResponseServer. It can also build a drilldown link script from the "TargetReport"
 * property. Render draws a rendered image onto a Graphics, or draws an error text when rendering
 * fails. GetActualHeight and GetScaleValue feed the picture path, which uses them to size the
 * Excel-export grid.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Utility = Teltera.AdHoc.Utility;
using Teltera.Controls;
using Teltera.Web.UI.HighCharts;
using Teltera.Web.UI.HighCharts.Helpers;
using Color = System.Drawing.Color;

namespace Teltera.AdHoc
{
    /// <summary>
    /// HighChart
    /// </summary>
    [Serializable]
    public abstract class HighChart : Chart
    {
        #region HighChart helpers
        /// <summary>
        /// Returns the source of a JavaScript function. The body is inserted as given and must push
        /// strings onto the html array, which are joined with &lt;br /&gt;. The wrapping div's max
        /// height follows the chart height: 250 when none is set, and heights of 300 or more lose
        /// 50. For example, 400 gives 350, while 280 stays 280. The stopPropagation handlers keep
        /// click, pointer and touch events inside the tooltip from bubbling to the chart.
        /// </summary>
        internal string GetTooltipFormatter(HighchartsConfig config, string body)
        {
            Number chartHeight = config.GetChart().Height ?? 250;
            int? heightValue = (int?)chartHeight;
            if (heightValue >= 300)
            {
                chartHeight = (Number)(heightValue.Value - 50);
            }
            // Doubled braces escape string.Format, so only {0} (the body) and {1} (the height) are
            // replaced.
            return string.Format(@"function() {{
				var html = [];
				{0}
				return '<div style=""max-height: {1}px; overflow-y: auto;"" 
					onclick=""event.stopPropagation()"" onmousedown=""event.stopPropagation()"" onmousemove=""event.stopPropagation()"" 
					ontouchstart=""event.stopPropagation()"" ontouchend=""event.stopPropagation()"" ontouchmove=""event.stopPropagation()"" 
					onpointerdown=""event.stopPropagation()"" onpointermove=""event.stopPropagation()"">' + html.join('<br />') + '</div>';
			}}", body, chartHeight);
        }
        #endregion

        /// <summary>
        /// Draws the chart image at the origin and returns; when no image id comes back, the error
        /// text is drawn into a separate 300x200 bitmap, which is then drawn onto g.
        /// </summary>
        public override void Render(Report report, Graphics g)
        {
            string fullName;
            // A report set without a full name is passed on as an empty string.
            if (!report.ParentReportSet.TryGetFullName(out fullName))
            {
                fullName = "";
            }
            string description;
            var queryString = new NameValueCollection();
            // Outside an HTTP request an empty parameter collection is passed instead of the
            // request parameters.
            if (HttpContext.Current != null) queryString = HttpContext.Current.Request.Params;
            var width = new Unit(0);
            var height = new Unit(0);
            // Zero width and height are passed unless the report forces its size from the chart.
            if (report.ForceSizeFromChart)
            {
                width = report.WidthFromChart;
                height = report.HeightFromChart;
            }

            // A null fid signals failure, and description then carries the cause shown in the
            // error image.
            string fid = ResponseServer.RenderHighChart(fullName, report.Name, width, height, false, false, queryString, out description);
            if (fid != null)
            {
                ImageContentGenerator content = ImageContentStorage.RetrieveContent(fid);
                // When fid is set but no content is stored, nothing is drawn and the method ends
                // without an error image.
                if (content != null)
                {
                    // The clip limits g to the image bounds and stays set on g after the method
                    // returns.
                    g.SetClip(new Rectangle(0, 0, content.Image.Width, content.Image.Height));
                    g.DrawImage(content.Image, new Point(0, 0));

                    return;
                }
            }
            else
            {
                // Error description goes into an image 'manually'
                Bitmap manual = new Bitmap(300, 200);
                // A null description is reported as "Unknown".
                string errorStr = Utility.GetChartRenderingError(report, ManagedResources.Instance["ObjToImageRenderFailed"] + " " + ManagedResources.Instance["PossibleCause"] + ": " + (description ?? "Unknown"));

                using (Graphics c = Graphics.FromImage(manual))
                {
                    Pen p = new Pen(Color.FromKnownColor(KnownColor.Black), 2);
                    Font f = new Font("Arial", 10);
                    c.DrawString(errorStr, f, p.Brush, 5, 5);
                }
                g.DrawImage(manual, new Point(0, 0));
            }
        }

        /// <summary>
        /// Besides returning the placeholder div, this sets the control itself to full width and 20
        /// pixels high and clears ForceSize.
        /// </summary>
        protected Control CreateZeroChartResult()
        {
            Width = new Unit(100, UnitType.Percentage);
            Height = new Unit(20, UnitType.Pixel);
            ForceSize = false;

            return new HtmlGenericControl("div")
            {
                InnerHtml = "Zero chart results",
                Attributes = { ["class"] = "iz-zero-chart-results" }
            };
        }

        /// <summary>
        /// Reads the "Scale" property as a whole percentage with an optional % sign. For example,
        /// "150%" gives 1.5 and "75" gives 0.75. An empty value, a non-integer such as "12.5%",
        /// zero or a negative number leaves the factor at 1.
        /// </summary>
        protected double GetScaleValue(Report report)
        {
            double scaleValue = 1;
            int numValue;

            var scaleProperty = (string)GetChartProperty(report, "Scale");
            if (!string.IsNullOrEmpty(scaleProperty))
            {
                scaleProperty = scaleProperty.Replace("%", "").Trim();
                if ((int.TryParse(scaleProperty, out numValue)) && (numValue > 0))
                {
                    scaleValue = numValue / 100d;
                }
            }

            return scaleValue;
        }

        /// <summary>
        /// When rendering to a picture, the scale factor is not applied and fixed widths replace
        /// the Width property. PDF print uses the landscape or portrait print width. Other pictures
        /// use the portrait width unless the report is on a dashboard served by the newer designer.
        /// </summary>
        protected virtual int GetActualWidth(Report report)
        {
            var actualWidth = Width.Value;
            // Check if it being rendered to picture and set to equal width with report viewer to fit printing
            if (report.IsRenderingToPicture)
            {
                // The newer dashboard is recognised only by the designer URL containing
                // "DashboardDesigner".
                var isNewDashboard = report.ParentReportSet.IsDashBoard &&
                                       AdHocSettings.DashboardDesignerUrl.Contains("DashboardDesigner");
                if (report.IsPdfPrint)
                {
                    actualWidth = report.ParentReportSet.LandscapePrinting
                        ? AdHocSettings.ChartLandscapePrintWidth
                        : AdHocSettings.ChartPortraitPrintWidth;
                }
                else if (!isNewDashboard)
                {
                    actualWidth = AdHocSettings.ChartPortraitPrintWidth;
                }
                else
                {
                    // Position.X counts columns from zero, so max plus one is the column count.
                    // With X values 0 to 2, the 700 is shared among 3 columns, about 233 each.
                    var maxReportColumn = report.ParentReportSet.Reports.All.Max(x => x.Position.X) + 1;
                    // 700 - margin 
                    actualWidth = 700 / maxReportColumn;
                }

                // Convert.ToInt32 on a double rounds to the nearest integer instead of truncating.
                return Convert.ToInt32(actualWidth);
            }
            return Convert.ToInt32(actualWidth * GetScaleValue(report));
        }

        /// <summary>
        /// Height is replaced in every case except a classic dashboard that is not rendering to a
        /// picture. A new dashboard gets 250, and any picture rendering or non-dashboard report
        /// gets 300. The scale is then applied, so a plain report with Scale "50%" gets 150.
        /// </summary>
        protected virtual int GetActualHeight(Report report)
        {
           var actualHeight = Height.Value;
           var isMwDashBoard = report.ParentReportSet.IsDashBoard;
            var isNewMwDashBoard = isMwDashBoard && AdHocSettings.DashboardDesignerUrl.Contains("DashboardDesigner");
            // Despite its name, this is true for any picture rendering, not only PDF.
            var isPdfPrint = report.IsRenderingToPicture;

            if (isNewMwDashBoard)
            {
               // The chart height setting is not neccessary for new dashboard as it will be sized to fit report box Bug: #12530
               actualHeight = 250;
            } else if (isPdfPrint || !isMwDashBoard) { //Dashboards in PDF needs longer height to avoid HTML cutoff
               actualHeight = 300;
            }

            return Convert.ToInt32(actualHeight * GetScaleValue(report));
        }


        /// <summary>
        /// Parses a size string. "50%" gives (50, percent) and "120" gives (120, pixels). A null,
        /// empty or unparsable value gives null and false. Only one trailing % sign is stripped
        /// before parsing.
        /// </summary>
        protected bool GetValueInPercent(string inValue, out PercentageOrPixel outValue)
        {
            if (string.IsNullOrEmpty(inValue))
            {
                outValue = null;
                return false;
            }

            var val = inValue;
            var isPercentString = false;
            double value;

            if (inValue.EndsWith("%"))
            {
                isPercentString = true;
                val = val.Substring(0, val.Length - 1);
            }

            if (double.TryParse(val, out value))
            {
                outValue = new PercentageOrPixel(value, isPercentString);
                return true;
            }

            outValue = null;
            return false;
        }

        /// <summary>
        /// Each child of multiChartsControl must be an HtmlGenericControl whose first control is a
        /// HighChartBase. Any other shape throws here, because this overload has no catch.
        /// </summary>
        protected Control RenderAsPicture(
            HtmlGenericControl multiChartsControl,
            Report report,
            string mwSet)
        {
            // create a container
            var container = new HtmlGenericControl("div");
            foreach (var c in multiChartsControl.Controls)
            {
                var childChart = (HighChartBase)((HtmlGenericControl)c).Controls[0];
                var pictureInstance = this.RenderAsPicture(childChart, report, mwSet);
                container.Controls.Add(pictureInstance);
            }

            return container;
        }

        /// <summary>
        /// Marks the chart for print and chooses landscape only when the report and its set exist
        /// and the set prints landscape. Width and Height are Unit structs, so the local copies can
        /// be updated by reference without resizing this control.
        /// </summary>
        protected Control RenderAsPicture(HighChartBase chartControl, 
            Report report,
            string mwSet)
        {
            chartControl.IsPrint = true;
            chartControl.LandscapePrint = report != null && report.ParentReportSet != null && report.ParentReportSet.LandscapePrinting;

            var width = Width;
            var height = Height;

            try
            {
                // The Excel-export flag comes from the current context's report set, not from the
                // report argument.
                bool isExportToPictureToExcel = Utility.GetBool(AdHocContext.CurrentReportSet.GetVolatileOption(StandardVolatileOption.ExportToExcel));

                string fid = ResponseServer.RenderHighChartControl(report, chartControl, ref width, ref height);
                string path = AdHocSettings.ResponseServerWithDelimiter + "fid=" + fid;
                // The style uses the width and height as returned by RenderHighChartControl.
                string style = "width: " + width.Value.ToString() + "px; height: " + height.Value.ToString() + "px;" + (isExportToPictureToExcel ? "display: block;" : "");
                Control picResultControl = new System.Web.UI.LiteralControl(string.Format("<img border=0 src='{0}' style='{1}'/>", path, style));
                if (isExportToPictureToExcel)
                {
                    var tableContainer = new HtmlTable();
                    // For Excel export, the image sits in the first cell of a grid of 20-pixel
                    // rows and 7 columns. A height of 300 gives 300 / 20 + 1 = 16 rows.
                    int totalRows = (Convert.ToInt32(GetActualHeight(report)) / 20) + 1; // set field height = 20
                    for (int i = 0; i < totalRows; i++)
                    {
                        var r = new HtmlTableRow();
                        tableContainer.Rows.Add(r);
                        for (int j = 0; j < 7; j++)
                        {
                            var col = new HtmlTableCell();
                            r.Cells.Add(col);
                        }
                    }
                    if (tableContainer.Rows.Count > 0 && tableContainer.Rows[0].Cells.Count > 0)
                    {
                        tableContainer.Rows[0].Cells[0].Controls.Add(picResultControl);
                    }
                    picResultControl = tableContainer;
                }
                return picResultControl;
            }
            catch (Exception ex)
            {
                // Any exception becomes an error literal instead of propagating, with a fallback
                // text when the message is empty.
                string error = ex.Message;
                if (string.IsNullOrEmpty(error))
                {
                    error = "Uunknown. Returning from HighChart.RenderAsPicture";
                }
                return new LiteralControl(Utility.GetChartRenderingError(report, ManagedResources.Instance["ObjToImageRenderFailed"] + " " + ManagedResources.Instance["PossibleCause"] + ": " + error));
            }
        }

        /// <summary>
        /// Returns null when no "TargetReport" is set. Otherwise it returns a "link" script whose
        /// URL opens the target report with the clicked legend text as the drilldown key value.
        /// </summary>
        protected HighChartEffectScript ApplyTargetReport(Report report, HighChartBase chart)
        {
            var targetReport = (string)GetChartProperty(report, "TargetReport");

            if (!string.IsNullOrEmpty(targetReport))
            {
                // "(AUTO)" links back to this report. On a dashboard, the part after '@' in the
                // report name is used, so "Sales @ Region" gives "Region". Otherwise the set's
                // full name is used, and an unknown name falls back to "(SELF)".
                if (targetReport == "(AUTO)")
                {
                    string reportName;
                    if (report.ParentReportSet.IsDashBoard && report.Name.Contains('@'))
                    {
                        reportName = report.Name.Split('@')[1].Trim();
                    }
                    else if (!report.ParentReportSet.TryGetFullName(out reportName))
                    {
                        reportName = "";
                    }

                    if (!string.IsNullOrEmpty(reportName))
                    {
                        reportName = Utility.ReportNameToWebName(reportName);
                    }
                    else
                    {
                        reportName = "(SELF)";
                    }
                    targetReport += "_" + reportName + AdHocSettings.UrlParametersSeparator;

                    // Fields[0] must exist. A grouped first field adds its URL-encoded GUID as a
                    // filter set to the clicked legend text; otherwise AutoDrilldownFilters=1 is
                    // added.
                    var dateField = report.Fields[0];
                    if (StandardAggregateFunctionKey.IsGroup(dateField.AggregateFunctionKey))
                    {
                        targetReport += HttpUtility.UrlEncode(dateField.GUID) + "=###LEGENDTEXT###";
                    }
                    else
                    {
                        targetReport += "AutoDrilldownFilters=1";
                    }
                }
                else
                {
                    targetReport = Utility.ReportNameToWebName(targetReport);
                }

                // ddkaggr is added only when the first field uses a date grouping function, so the
                // target can group the clicked value the same way.
                var dateAggregateFunction =
                    report.Fields[0].AggregateFunction as StandardAggregateFunction;
                var aggregationFunctionKey = string.Empty;
                if (dateAggregateFunction != null
                    && StandardAggregateFunctionKey.IsGroupDate(dateAggregateFunction.FunctionKey))
                {
                    aggregationFunctionKey = dateAggregateFunction.FunctionKey;
                }

                // The marker is replaced with {0} only after string.Format runs, so it survives as
                // a placeholder for the legend text. This also covers the marker inserted into
                // targetReport above.
                var clickedResult = new HighChartEffectScript(string.Format("{0}"
                                            + AdHocSettings.ReportNameParameterName
                                            + "{1}{2}" + AdHocSettings.UrlParametersSeparator
                                            + "ddkvalue=###LEGENDTEXT###{3}",
                    AdHocSettings.ReportViewerWithDelimiter,
                    Utility.ReportNameToInternalJavascriptName(targetReport),
                    Utility.MasterReport + Utility.GetSubMasterReport(report.Name),
                    string.IsNullOrEmpty(aggregationFunctionKey) ? "" : ("&ddkaggr=" + aggregationFunctionKey)
                    ).Replace("###LEGENDTEXT###", "{0}"), "link");

                return clickedResult;
            }

            return null;
        }

        /// <summary>
        /// Only single quotes get a backslash, so the text can sit inside a single-quoted
        /// JavaScript string. Null or empty input is returned unchanged.
        /// </summary>
        internal string EscapeQuotes(string s)
        {
            if (string.IsNullOrEmpty(s))
                return s;

            return s.Replace("'", @"\'");
        }
    }
}
