/*
 * Builds chart images for ad hoc reports using the Dundas web chart control. Render(report, mwSet)
 * works out .NET format strings for the value and label fields and keeps them in fields. It then
 * creates a chart sized from this object's Width and Height and calls the subclass's DrawChart to
 * fill it. Last, it gives the chart a GUID-based image URL and alt text. The Graphics overload
 * renders that chart to PNG and paints it. DundasPieChart draws one pie or doughnut per series
 * from its PieChartDataGenerator, with optional merging of the smallest slices, resizing, stacked
 * 3D areas and drill-down links per slice.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Web;
using Dundas.Charting.WebControl;
using Teltera.AdHoc.Database;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Generic;

namespace Teltera.AdHoc
{
    [Serializable]
    public abstract class DundasChart : Chart
    {
        /// <summary>
        /// Holds a bare .NET numeric format such as "N2" or "#,##0.00", without the "{0:...}"
        /// wrapper. Render sets it and DundasPieChart.DrawChart reads it. When the report has no
        /// value field, it keeps whatever an earlier Render left in it.
        /// </summary>
        protected string ValueFormat;
        /// <summary>
        /// Bare label format, unwrapped from "{0:...}" the same way as ValueFormat, or null.
        /// </summary>
        protected string LabelFormat;
        protected string CurrencyFormat = "C0";


        protected DundasChart()
        {
        }

        /// <summary>
        /// Subclasses add their areas, series and points to the given chart and return a plain-text
        /// description of the data through altText.
        /// </summary>
        protected abstract void DrawChart(Report report, Dundas.Charting.WebControl.Chart chart, out string altText);

        public override void Render(Report report, Graphics g)
        {
            // Reuses the web rendering path with an empty mwSet, so legends are not forced to the
            // bottom; the returned Control is the Dundas chart created there.
            var chart = (Dundas.Charting.WebControl.Chart)Render(report, "");

            using(var ms = new MemoryStream())
            {
                chart.Save(ms, ChartImageFormat.Png);
                // Saving leaves the stream at its end, so it must be rewound before
                // Image.FromStream can read the PNG.
                ms.Position = 0;
                
                var image = System.Drawing.Image.FromStream(ms);

                // Clips drawing to the image's own size, so nothing outside the chart's rectangle
                // is painted.
                g.SetClip(new Rectangle(0, 0, image.Width, image.Height));
                g.DrawImage(image, new Point(0, 0));
            }
        }

        public override Control Render(Report report, string mwSet)
        {
            // Value and label formats are only derived when a report is given; with null, the
            // previous field values are used as they are.
            if (report != null)
            {
                Field valueField = null;
                Field labelField = null;

                foreach (var field in report.Fields)
                {
                    // Fields are matched by Description, and a later match overwrites an earlier
                    // one, so the last field with each description wins.
                    if (field.Description == (string)ChartField.Value)
                        valueField = field;

                    if (field.Description == (string)ChartField.Label)
                        labelField = field;
                }

                if (valueField != null)
                {
                    // Only a SimpleFormat gives a usable format string. Any other format object
                    // leaves ValueFormat null, which sends it into the default branch below.
                    var f = AdHocSettings.Formats.Get(valueField.FormatString);

                    ValueFormat = f is SimpleFormat ? ((SimpleFormat)f).FormatString : null;
                    if (string.IsNullOrEmpty(ValueFormat) || ValueFormat == "{0}")
                    {
                        // Counts and Int16/Int32/Int64 columns get "0" so whole numbers show no
                        // decimals. Anything else, such as a decimal sum, gets "#,##0.00".
                        if (valueField.HasAnyOfFunctionKeys(StandardAggregateFunctionKey.COUNT, StandardAggregateFunctionKey.COUNT_DISTINCT) ||
                           (valueField.DbColumn != null &&
                            (valueField.DbColumn.SqlType == SqlType.Int16 ||
                             valueField.DbColumn.SqlType == SqlType.Int32 ||
                             valueField.DbColumn.SqlType == SqlType.Int64)))
                        {
                            ValueFormat = "0";
                        }
                        else
                        {
                            ValueFormat = "#,##0.00";
                        }
                    }
                    else
                    {
                        // Strips a composite wrapper: "{0:N2}" has length 6, so Substring(3, 2)
                        // gives "N2". A format without this wrapper is kept as it is.
                        if (ValueFormat.StartsWith("{0:") && ValueFormat.EndsWith("}"))
                            ValueFormat = ValueFormat.Substring(3, ValueFormat.Length - 4);
                    }
                }

                // The label field's format string is taken raw here and unwrapped below only if it
                // has the "{0:...}" form; for example "{0:d}" becomes "d".
                if (labelField != null)
                    LabelFormat = labelField.FormatString;

                if (ValueFormat == "{0}")
                    LabelFormat = null;

                if (!string.IsNullOrEmpty(LabelFormat) && LabelFormat.StartsWith("{0:") && LabelFormat.EndsWith("}"))
                    LabelFormat = LabelFormat.Substring(3, LabelFormat.Length - 4);
            }


            var chart = new Dundas.Charting.WebControl.Chart();
            // The chart is streamed as a binary image; the ImageUrl set below, carrying a fresh
            // GUID as fid, is the address the page uses to fetch it.
            chart.RenderType = RenderType.BinaryStreaming;

            chart.MapEnabled = true;

            // Writing the 800×500 pixel defaults back into this object's own Width and Height
            // means later renders and the font sizing in DrawChart see the same values.
            if (Width.IsEmpty)
                Width = new Unit(800, UnitType.Pixel);
            if (Height.IsEmpty)
                Height = new Unit(500, UnitType.Pixel);

            chart.Width = Width;
            chart.Height = Height;

            // With mwSet "1", legends existing at this point are docked at the bottom centre.
            // DundasPieChart.DrawChart later re-docks every legend from its LegendPosition
            // property.
            if (!string.IsNullOrEmpty(mwSet) && mwSet == "1")
            {
                foreach (Legend legend in chart.Legends)
                {
                    legend.Docking = LegendDocking.Bottom;
                    legend.Alignment = StringAlignment.Center;
                }
            }

            string altText = "";
            // DrawChart must run before the ID and URL are assigned; altText it produces is only
            // attached when UseImageDescriptions is on.
            DrawChart(report, chart, out altText);
            OnRender(report, chart);

            // A new GUID per call gives every rendered chart its own ID and image URL, so two
            // charts on one page never share a fid.
            var guid = Guid.NewGuid().ToString();
            chart.ImageUrl = AdHocSettings.ResponseServerWithDelimiter + "fid=" + guid;
            chart.ID = guid;

            if (AdHocSettings.UseImageDescriptions)
            {
                chart.Attributes["alt"] = altText;
                chart.Attributes["longdesc"] = altText;
            }
            chart.Attributes["title"] = "";

            var horizontal = report.ChartProperties["Horizontal"];

            // Only a boxed true marks the chart as horizontal; a missing property, a string "true"
            // or any other type leaves the attribute off.
            if (horizontal is bool && (bool)horizontal)
            {
                chart.Attributes["horizontal"] = "true";
            }

            return chart;
        }
    }
#pragma warning disable 436
    /// <summary>
    /// Pie/doughnut chart that lays out one chart area and one series per BarData from the data
    /// generator, sharing a single label array across them.
    /// </summary>
    [Serializable]
    public class DundasPieChart : DundasChart
    {
        /// <summary>
        /// Percentage base: CombineBottom and Scale are percentages of it, and chart area and title
        /// positions are percentages of the chart's size.
        /// </summary>
        private const double AreaSize = 100.0;

        public override ChartDataGeneratorBase CreateDataGenerator()
        {
            return new PieChartDataGenerator();
        }

        protected override void DrawChart(Report report, Dundas.Charting.WebControl.Chart chart, out string altText)
        {
            // Unknown or missing LegendPosition values fall through to the default and dock the
            // legend on the right.
            bool showLegend = (bool)GetChartProperty(report, "ShowLegend");
            string legendPosition = (string)GetChartProperty(report, "LegendPosition");
            LegendDocking dock;

            switch (legendPosition)
            {
                case "Left":
                    dock = LegendDocking.Left;
                    break;
                case "Right":
                    dock = LegendDocking.Right;
                    break;
                case "Top":
                    dock = LegendDocking.Top;
                    break;
                case "Bottom":
                    dock = LegendDocking.Bottom;
                    break;
                default:
                    dock = LegendDocking.Right;
                    break;
            }

            // This property is not among those the constructor registers, so a null result is read
            // as false instead of being cast.
            object pieShowValuesInCurrencyFormatValue = GetChartProperty(report, "ShowValuesInCurrencyFormat");
            bool pieShowValuesInCurrencyFormat = false;

            if (pieShowValuesInCurrencyFormatValue != null)
                pieShowValuesInCurrencyFormat = (bool)pieShowValuesInCurrencyFormatValue;

            chart.Palette = ChartColorPalette.Bright;
            chart.Legend.BackColor = Color.Transparent;
            
            // Labels are copied into a new array so the extra "Other" slot can be appended without
            // touching the generator's list, which is still counted at the ChartLimit check.
            string[] labels = (string[])((PieChartDataGenerator)DataGenerator).Labels.ToArray(typeof(string));
            BarData[] bars = ((PieChartDataGenerator)DataGenerator).BarDataArray;
            // Stays -1 unless the merged slice is given the localized "Other" label; only then are
            // its drill-down links stripped after the links are built.
            int otherSegmentIndex = -1;			// index of "Other" segment
            int itemCount = 0;
            string combineBottom = (string)GetChartProperty(report, "CombineBottom");
            if (!string.IsNullOrEmpty(combineBottom))
            {
                double bot = -1.0;
                // Convert.ToInt32 throws on text such as "10.5" or "abc"; the catch turns that
                // into -1, and any value of zero or less turns combining off.
                try { bot = Convert.ToInt32(combineBottom); }
                catch { bot = -1; }

                if (bot > 0)
                {
                    // One label slot is added for the merged slice; each bar below gets a matching
                    // extra value, so labels and values stay the same length for DataBindXY.
                    Array.Resize(ref labels, labels.Length + 1);
                    string otherLabel = "";
                    bool otherLabelDifferent = false;

                    foreach (var bar in bars)
                    {
                        double[] values = bar.Values;
                        // Array.Resize returns a new array, so it has to be assigned back to
                        // bar.Values before the extra slot is written.
                        Array.Resize(ref values, bar.Values.Length + 1);
                        bar.Values = values;
                        bar.Values[bar.Values.Length - 1] = 0;
                        // Excludes the new last slot, so only real slices are sorted and can be
                        // merged.
                        ChartPoint[] points = new ChartPoint[bar.Values.Length - 1];

                        // copy all points into array
                        double total = 0;
                        for (int i = 0; i < bar.Values.Length - 1; i++)
                        {
                            total += Math.Abs(bar.Values[i]);
                            points[i] = new ChartPoint { Index = i, Value = bar.Values[i] };
                        }
                        // sort points by value
                        Array.Sort(points, ComparePoints);

                        // check slices from smallest to largest until we reach our bottom percent limit
                        double threshold = Math.Abs(bot * total / AreaSize);
                        double otherTotal = 0;
                        // Starts at -1 because the loop increments first; on exit it equals the
                        // number of slices merged, 3 in the example below.
                        int pointIndex = -1;
                        while (true)
                        {
                            pointIndex++;
                            // Stops once adding this slice would reach the threshold, so "Other"
                            // always stays below it. With CombineBottom 10 and slices 1, 2, 3, 94
                            // (total 100, threshold 10), 1 and 2 and 3 are merged (total 6); 94 is
                            // not. If every slice fits under the threshold, the loop stops at the
                            // end of points.
                            if (pointIndex >= points.Length || otherTotal + Math.Abs(points[pointIndex].Value) >= threshold) break;

                            // add bottom value to "Other" slice and set it to NaN so that the slice does not appear in chart
                            otherTotal += Math.Abs(points[pointIndex].Value);
                            // NaN hides the original slice in the chart while its label slot stays
                            // in place, so later label indices do not shift.
                            bar.Values[points[pointIndex].Index] = double.NaN;

                            // want to know if the combined slice is a summary slice or it should be identified by its label
                            if (!string.IsNullOrEmpty(otherLabel) && otherLabel != labels[points[pointIndex].Index])
                            {
                                otherLabelDifferent = true;
                            }
                            else
                            {
                                otherLabel = labels[points[pointIndex].Index];	// slice has same name as a combined slice, so use that slice's name)
                            }
                        }

                        // With nothing merged the extra slot is NaN, so no empty "Other" slice is
                        // drawn.
                        bar.Values[bar.Values.Length - 1] = Math.Abs(otherTotal) > 0 ? otherTotal : double.NaN;

                        // Overwritten for each bar, so after the loop it holds the merged count of
                        // the last bar only.
                        itemCount = pointIndex;
                    }

                    // otherLabel is shared across all bars. If every merged slice had the same
                    // label, such as two "East" rows, the combined slice keeps "East" and keeps
                    // its links. Otherwise it is named with the localized "Other" text.
                    if ((otherLabelDifferent) || (string.IsNullOrEmpty(otherLabel)))
                    {
                        otherLabel = ManagedResources.Instance["Other"];
                        otherSegmentIndex = labels.Length - 1;
                    }

                    labels[labels.Length - 1] = otherLabel;
                }
            }

            // The generator's label count minus merged slices is checked, without the appended
            // slot. For example, 25 labels with 5 merged gives 20, compared against ChartLimit.
            if (((PieChartDataGenerator)DataGenerator).Labels.Count - itemCount > AdHocSettings.ChartLimit)
                throw new TooManyChartItemsException();

            // Legend properties
            foreach (Legend legend in chart.Legends)
            {
                legend.Docking = dock;
                legend.Alignment = StringAlignment.Center;
            }

            string scale = (string)GetChartProperty(report, "Scale");
            // If scale is valid
            if (!string.IsNullOrEmpty(scale))
            {
                // "150 %" becomes "150%", then "150". Entries that do not parse as integers are
                // dropped, and only the first valid one is applied.
                scale = scale.Replace(" ", "");
                string[] strScaleValues = scale.Split(',');

                List<string> scaleValues = new List<string>();
                for (int scaleIndex = 0; scaleIndex < strScaleValues.Length; scaleIndex++)
                {
                    string s = strScaleValues[scaleIndex];
                    if (s.EndsWith("%"))
                    {
                        s = s.Substring(0, s.Length - 1);
                    }
                    scaleValues.Add(s);
                }

                List<int> vi = new List<int>();
                for (int i = 0; i < scaleValues.Count; i++)
                {
                    int k;
                    if (int.TryParse(scaleValues[i], out k))
                    {
                        vi.Add(k);
                    }
                }

                if (vi.Count > 0)
                {
                    // Both dimensions scale by the same percentage: a width of 800 with Scale 150
                    // becomes 1200, and a height of 500 becomes 750.
                    chart.Height = (Unit)(int)Math.Round(chart.Height.Value * (vi[0]) / AreaSize);
                    chart.Width = (Unit)(int)Math.Round(chart.Width.Value * vi[0] / AreaSize);
                }
            }

            // Chart size while rendering
            object chartSetWidth = GetChartProperty(report, "SetWidth");
            object chartSetHeight = GetChartProperty(report, "SetHeight");

            // Both SetWidth and SetHeight must be positive integers. They then replace any Scale
            // result, reduced by 50 and 80 pixels. A boxed non-int fails the cast and becomes -1,
            // which skips this.
            if (chartSetWidth != null && chartSetHeight != null)
            {
                int setWidth;
                try { setWidth = (int)chartSetWidth; }
                catch { setWidth = -1; }

                int setHeight;
                try { setHeight = (int)chartSetHeight; }
                catch { setHeight = -1; }

                if (setWidth > 0 && setHeight > 0)
                {
                    chart.Width = setWidth - 50;
                    chart.Height = setHeight - 80;
                }
            }

            int seriesCount = bars.Length;

            // In 3D, each series gets its own horizontal band stacked vertically, so the height
            // grows with the series count; for example, 500 with 3 series becomes 1500.
            bool is3D = (bool)GetChartProperty(report, "ShowAs3D");
            if (is3D)
                chart.Height = new Unit(chart.Height.Value * bars.Length);

            // Chart area properties
            var chartAreaAndSeiresNameHashSet = new List<string>();
            var chartAreaAndSeiresNameHashSetLower = new List<string>();
            for (int i = 0; i < seriesCount; i++)
            {
                var series1 = bars[i].BarName;
                if (chartAreaAndSeiresNameHashSet.Contains(series1))
                {
                    int count = 2;
                    while (chartAreaAndSeiresNameHashSet.Contains(string.Format("{0}_{1}", series1, count))) count++;
                    series1 = string.Format("{0}_{1}", series1, count);
                }
                else if (chartAreaAndSeiresNameHashSetLower.Contains(series1.ToLowerInvariant()))
                {
                    var suffixSpace = " ";
                    while (chartAreaAndSeiresNameHashSetLower.Contains(series1 + suffixSpace)) suffixSpace += " ";
                    series1 += suffixSpace;
                }
                chartAreaAndSeiresNameHashSet.Add(series1);
                chartAreaAndSeiresNameHashSetLower.Add(series1.ToLowerInvariant());
                
                // The empty name is registered as "" for duplicate checks but used as "Default"
                // for the area and series.
                if (series1 == "")
                    series1 = "Default";
                var ca = chart.ChartAreas.Add(series1);

                // Explicit value axis format has high priority over value format
                if (ValueFormat != null)
                    ca.AxisY.LabelStyle.Format = ValueFormat;
                var s = chart.Series.Add(series1);

                if (is3D)
                {
                    chart.SoftShadows = false;
                    s.ShadowColor = Color.Black;
                    // The 135-degree start angle and the angles below are replaced again in the
                    // final 3D pass at the end of this method.
                    s.CustomAttributes = "DoughnutRadius=25, PieStartAngle=135";

                    ca.Area3DStyle.Enable3D = true;
                    ca.Area3DStyle.Clustered = true;
                    ca.Area3DStyle.Perspective = 20;
                    ca.Area3DStyle.XAngle = 40;
                    ca.Area3DStyle.YAngle = 65;
                    ca.Area3DStyle.WallWidth = 25;
                    ca.Area3DStyle.PointGapDepth = 900;


                    ca.BackColor = Color.Transparent;
                    ca.BackGradientType = GradientType.TopBottom;
                    ca.BackGradientEndColor = Color.Transparent;
                    ca.ShadowColor = Color.Transparent;
                    ca.BorderColor = Color.FromArgb(64, 64, 64, 64);

                    ca.Position.Auto = false;
                    ca.Position.X = 0;
                    // With 4 series, series 2 sits at Y 50 with height 25, in percent of the
                    // chart. Each area takes 85 percent of the width.
                    ca.Position.Y = (float)(AreaSize / bars.Length) * i;
                    ca.Position.Width = (float)85.0;
                    ca.Position.Height = (float)(AreaSize / bars.Length);

                    // A 3D title covers the same band as its area and is aligned to the band's
                    // bottom centre. It is added only when there is more than one pie.
                    if (bars.Length > 1)
                    {
                        var title = new Title(series1);
                        title.Position.Auto = false;
                        title.Position.X = 0;
                        title.Position.Width = (float)100;
                        title.Position.Y = (float)(AreaSize / bars.Length) * i;
                        title.Position.Height = (float)(AreaSize / bars.Length);
                        title.Alignment = ContentAlignment.BottomCenter;
                        chart.Titles.Add(title);
                    }
                }
                else if (bars.Length > 1)
                {
                    // In 2D the title is docked below its own chart area, outside it; a single pie
                    // gets no title.
                    var title = new Title(series1);
                    title.Docking = Docking.Bottom;
                    title.DockToChartArea = series1;
                    title.DockInsideChartArea = false;
                    chart.Titles.Add(title);
                }

                // Series properties
                s.ShowInLegend = i == 0 && showLegend;
                s["PieLabelStyle"] = "Outside";
                s.ChartArea = series1;

                s.Points.DataBindXY(labels, bars[i].Values);

                // Font size follows this object's Width relative to ChartSize.X and is capped at
                // 8. For example, Width 400 and ChartSize.X 1000 give 6, and Width 800 gives 12,
                // capped to 8.
                double fs = 15.0 * (Width.Value / AdHocSettings.ChartSize.X);
                if (fs > 8) fs = 8;
                s.Font = new Font(s.Font.FontFamily, (float)fs);
                s.LabelBackColor = Color.Transparent;

                // Any ChartType other than "Pie", including a missing one, draws a doughnut.
                s.Type = ((string)GetChartProperty(report, "ChartType") == "Pie") ?
                        SeriesChartType.Pie : SeriesChartType.Doughnut;

                s["PieDrawingStyle"] = "Concave";
                s.BorderColor = Color.Black;
                s.BorderStyle = ChartDashStyle.Solid;
                
                // Target report handling
                string targetReport = (string)GetChartProperty(report, "TargetReport");
                if (!string.IsNullOrEmpty(targetReport))
                {
                    // The "(AUTO)" target name is built from "(AUTO)_" and the current report's
                    // web name, or "(SELF)" when none is known. It then passes either the first
                    // field's GUID with the slice label or an AutoDrilldownFilters flag. Both
                    // paths read report.Fields[0].
                    if (targetReport == "(AUTO)")
                    {
                        string currentReport;
                        if(AdHocContext.CurrentReportSet.TryGetFullName(out currentReport))
                        {
                            currentReport = Utility.ReportNameToWebName(currentReport);
                        }
                        else
                        {
                            currentReport = "(SELF)";
                        }
                        targetReport = targetReport + "_" + currentReport + AdHocSettings.UrlParametersSeparator;
                        var labelField = report.Fields[0];
                        if (StandardAggregateFunctionKey.IsGroup(labelField.AggregateFunctionKey))
                            targetReport += HttpUtility.UrlEncode(labelField.GUID) + "=###LEGENDTEXT###";
                        else
                            targetReport += "AutoDrilldownFilters=1";
                    }
                    else
                    {
                        targetReport = Utility.ReportNameToWebName(targetReport);
                    }
                    string effect = (string)GetChartProperty(report, "Effect");
                    // Only date-grouping aggregates on the first field add a ddkaggr parameter;
                    // other functions leave it empty.
                    var aggregateFunction = report.Fields[0].AggregateFunction as StandardAggregateFunction;
                    var aggregateFunctionKey = "";
                    if (aggregateFunction != null && StandardAggregateFunctionKey.IsGroupDate(aggregateFunction.FunctionKey))
                    {
                        aggregateFunctionKey = (string)aggregateFunction.FunctionKey;
                    }
                    // Hover also uses the popup on mobile devices, so Hover gets the mouse-event
                    // tooltip below only on other devices.
                    if (effect == "Popup" || (effect == "Hover" && Utility.IsMobileDevice))
                    {
                        string scriptTemplate = string.Format("javascript: Modal_ShowPopupDiv('{0}" + AdHocSettings.ReportNameParameterName + "{1}" + AdHocSettings.UrlParametersSeparator + "mw=1" + AdHocSettings.UrlParametersSeparator + "reportonly=1{2}" + AdHocSettings.UrlParametersSeparator + "paging=0" + AdHocSettings.UrlParametersSeparator + "ddkvalue=###LEGENDTEXT###{3}')",
                            AdHocSettings.ResponseServerWithDelimiter,
                            Utility.ReportNameToInternalJavascriptName(targetReport),
                            Utility.MasterReport + Utility.GetSubMasterReport(report.Name),
                            string.IsNullOrEmpty(aggregateFunctionKey) ? "" : "&ddkaggr=" + aggregateFunctionKey);
                        // The first string.Format fills slots {0} to {3} and leaves the
                        // placeholder. Turning the placeholder into {0} afterwards lets the
                        // per-point Format below insert each label. In the popup, the label is
                        // URL-encoded twice.
                        scriptTemplate = scriptTemplate.Replace("###LEGENDTEXT###", "{0}");

                        foreach (DataPoint point in s.Points)
                        {
                            string reportLink = string.Format(scriptTemplate, HttpUtility.UrlEncode(HttpUtility.UrlEncode(point.AxisLabel)));
                            point.Href = reportLink;
                            point.LabelHref = reportLink;
                            point.LegendHref = reportLink;
                        }
                    }
                    else if (effect == "Link")
                    {
                        string urlTemplate = string.Format("{0}" + AdHocSettings.ReportNameParameterName + "{1}{2}" + AdHocSettings.UrlParametersSeparator + "ddkvalue=###LEGENDTEXT###{3}", AdHocSettings.ReportViewerWithDelimiter, 
                            Utility.ReportNameToInternalJavascriptName(targetReport),
                            Utility.MasterReport + Utility.GetSubMasterReport(report.Name),
                            string.IsNullOrEmpty(aggregateFunctionKey) ? "" : "&ddkaggr=" + aggregateFunctionKey);
                        urlTemplate = urlTemplate.Replace("###LEGENDTEXT###", "{0}");

                        foreach (DataPoint point in s.Points)
                        {
                            string reportLink = string.Format(urlTemplate, HttpUtility.UrlEncode(point.AxisLabel));
                            point.Href = reportLink;
                            point.LabelHref = reportLink;
                            point.LegendHref = reportLink;
                            
                            // Link mode opens the target report in a new window from the slice,
                            // its label and its legend entry.
                            point.MapAreaAttributes = "TARGET='_blank'";
                            point.LegendMapAreaAttributes = "TARGET='_blank'";
                            point.LabelMapAreaAttributes = "TARGET='_blank'";
                        }
                    }
                    else if (effect == "Hover" && !Utility.IsMobileDevice)
                    {
                        string toolTipTemplate = string.Format("{0}" + AdHocSettings.ReportNameParameterName + "{1}" + AdHocSettings.UrlParametersSeparator + "mw=1" + AdHocSettings.UrlParametersSeparator + "reportonly=1{2}" + AdHocSettings.UrlParametersSeparator + "paging=0" + AdHocSettings.UrlParametersSeparator + "ddkvalue=###LEGENDTEXT###{3}",
                            AdHocSettings.ResponseServerWithDelimiter, Utility.ReportNameToInternalJavascriptName(targetReport),
                            Utility.MasterReport + Utility.GetSubMasterReport(report.Name), 
                            string.IsNullOrEmpty(aggregateFunctionKey) ? "" : "&ddkaggr=" + aggregateFunctionKey);
                        toolTipTemplate = toolTipTemplate.Replace("###LEGENDTEXT###", "{0}");

                        foreach (DataPoint point in s.Points)
                        {
                            string toolTip = string.Format(toolTipTemplate, HttpUtility.UrlEncode(point.AxisLabel));
                            // Hover mode sets no Href; it only attaches mouseover and mouseout
                            // handlers that pass the URL, or an empty string, to DisplayTooltip.
                            string toolTipMouseEvent = "onmouseover=\"DisplayTooltip('" + toolTip + "');\" onmouseout=\"DisplayTooltip('');\"";
                            point.MapAreaAttributes = toolTipMouseEvent;
                            point.LegendMapAreaAttributes = toolTipMouseEvent;
                            point.LabelMapAreaAttributes = toolTipMouseEvent;
                        }
                    }
                    // Removing other links for "Other" slice
                    if (otherSegmentIndex >= 0)
                    {
                        s.Points[otherSegmentIndex].Href = "";
                        s.Points[otherSegmentIndex].LabelHref = "";
                        s.Points[otherSegmentIndex].LegendHref = "";
                        s.Points[otherSegmentIndex].MapAreaAttributes = "";
                        s.Points[otherSegmentIndex].LegendMapAreaAttributes = "";
                        s.Points[otherSegmentIndex].LabelMapAreaAttributes = "";
                    }
                }

                // Zero-valued slices keep their legend entry, but their axis label is blanked so
                // no slice label is drawn for them.
                foreach (DataPoint point in s.Points)
                {
                    point.LegendText = point.AxisLabel;
                    if (point.YValues[0] == 0)
                    {
                        var axisLabel = point.AxisLabel;

                        point.AxisLabel = "";
                        point.LegendText = axisLabel;
                    }
                }

                bool showValue = (bool)GetChartProperty(report, "ShowValue");
                bool showSliceLabels = (bool)GetChartProperty(report, "ShowSliceLabels");
                bool showPercentage = (bool)GetChartProperty(report, "ShowPercentage");
                // With all three options on and ValueFormat "#,##0.00", the label becomes "#VALX
                // #VALY1{#,##0.00} (#PERCENT{P1})". With only percentage on, it becomes
                // "#PERCENT{P1}" without parentheses.
                var sb = new StringBuilder();
                if (showSliceLabels)
                    sb.Append("#VALX");
                if (showValue)
                {
                    if (showSliceLabels)
                        sb.Append(" ");

                    sb.Append(string.Format("#VALY1{0}",
                                    pieShowValuesInCurrencyFormat ? "{C2}" : "{" + ca.AxisY.LabelStyle.Format + "}"));
                }
                if (showPercentage)
                    sb.Append((showSliceLabels || showValue ? " (" : "") + "#PERCENT{P1}" + (showSliceLabels || showValue ? ")" : ""));
                s.Label = sb.ToString();

                s.SmartLabels.Enabled = true;
                s.SmartLabels.HideOverlapped = true;
                s.SmartLabels.CalloutStyle = LabelCalloutStyle.Underlined;
                s.SmartLabels.AllowOutsidePlotArea = LabelOutsidePlotAreaStyle.Yes;
                s.SmartLabels.CalloutBackColor = Color.Transparent;
                // With no label parts chosen, slice labels are turned off entirely, so no empty
                // callouts are drawn.
                if (s.Label == "")
                    s["PieLabelStyle"] = "Disabled";

                s["MinimumRelativePieSize"] = "20";
                s["LabelsRadialLineSize"] = "1";
                s["BubbleUseSizeForLabel"] = "true";
                s["LabelsHorizontalLineSize"] = "0.4";

                // Slice explosion
                if((bool)GetChartProperty(report, "ExplodeLargestSlice"))
                {
                    // Picks the first point with the greatest Y value; ties keep the earlier
                    // point.
                    DataPoint p = s.Points[0];
                    foreach (DataPoint pp in s.Points)
                    {
                        if (pp.YValues[0] > p.YValues[0])
                            p = pp;
                    }
                    p["Exploded"] = "True";
                }
            }

            if (is3D)
                chart.ApplyPaletteColors();

            // Alt text
            altText = "";
            foreach (Series series in chart.Series)
            {
                altText = altText + series.Name + " data:\r\n";
                foreach (DataPoint point in series.Points)
                {
                    altText = altText + point.AxisLabel + ":" + point.YValues[0].ToString() + ", ";
                }
                altText = altText.Substring(0, altText.Length - 2) + ".";
                altText = altText + "\r\n";
            }
            altText = altText.Substring(0, altText.Length - 2);

            // Final pass over 3D areas: these settings replace the XAngle 40 and YAngle 65 set
            // while building each series, set the start angle to 0 and drop slice borders.
            foreach (Series s in chart.Series)
            {
                if (chart.ChartAreas[s.ChartArea].Area3DStyle.Enable3D)
                {
                    ChartArea ca = chart.ChartAreas[s.ChartArea];
                    ca.Area3DStyle.Enable3D = true;
                    ca.Area3DStyle.Light = LightStyle.Simplistic;
                    ca.Area3DStyle.XAngle = 35;
                    ca.Area3DStyle.YAngle = 0;
                    s["PieStartAngle"] = "0";
                    s.BorderStyle = ChartDashStyle.NotSet;
                }
            }
        }

        /// <summary>
        /// Orders points by signed value, ascending, so negative values sort before small positive
        /// ones even though the merge threshold uses absolute values.
        /// </summary>
        private static int ComparePoints(ChartPoint x, ChartPoint y)
        {
            return x.Value.CompareTo(y.Value);
        }

        /// <summary>
        /// Pairs a slice's value with its original index, so after sorting the right entry in
        /// bar.Values and labels can be hidden or read.
        /// </summary>
        private class ChartPoint
        {
            public int Index;
            public double Value;
        }

        /// <summary>
        /// Registers the editable chart properties and their defaults that DrawChart reads: legend
        /// off and on the right, 2D pie, slice labels only, CombineBottom 10 percent, Scale 100%,
        /// and Effect Popup, hidden from the editor.
        /// </summary>
        public DundasPieChart()
        {
            Properties.Add("ShowLegend", new CheckBoxChartProperty(false, ManagedResources.Instance["ShowLegend"]));
            var d1 = new System.Collections.Specialized.NameValueCollection();
            d1.Add("Left", ManagedResources.Instance["Left"]);
            d1.Add("Right", ManagedResources.Instance["Right"]);
            d1.Add("Top", ManagedResources.Instance["Top"]);
            d1.Add("Bottom", ManagedResources.Instance["Bottom"]);
            Properties.Add("LegendPosition", new DropdownChartProperty("Right", ManagedResources.Instance["LegendPosition"], d1));
            Properties.Add("ShowAs3D", new CheckBoxChartProperty(false, ManagedResources.Instance["ShowAs3D"]));
            Properties.Add("ExplodeLargestSlice", new CheckBoxChartProperty(false, ManagedResources.Instance["ExplodeLargestSlice"]));
            Properties.Add("ShowPercentage", new CheckBoxChartProperty(false, ManagedResources.Instance["ShowPercentage"]));
            Properties.Add("ShowValue", new CheckBoxChartProperty(false, ManagedResources.Instance["ShowValueLabels"]));
            Properties.Add("ShowSliceLabels", new CheckBoxChartProperty(true, ManagedResources.Instance["ShowSliceLabels"]));
            Properties.Add("CombineBottom", new TextboxChartProperty("10", ManagedResources.Instance["CombineBottomLabel"]));
            var d2 = new System.Collections.Specialized.NameValueCollection();
            d2.Add("Pie", ManagedResources.Instance["Pie"]);
            d2.Add("Doughnut", ManagedResources.Instance["Doughnut"]);
            Properties.Add("ChartType", new DropdownChartProperty("Pie", ManagedResources.Instance["ChartType"], d2));
            Properties.Add("Scale", new TextboxChartProperty("100%", ManagedResources.Instance["ScalePercent"]));
            Properties.Add("TargetReport", new TargetReportChartProperty(ManagedResources.Instance["TargetReport"], "teltera.pages.designer.ChartTargetReport_OnChange(this)"));
            var d3 = new System.Collections.Specialized.NameValueCollection();
            d3.Add("Popup", ManagedResources.Instance["Popup"]);
            d3.Add("Hover", ManagedResources.Instance["Hover"]);
            d3.Add("Link", ManagedResources.Instance["Link"]);
            Properties.Add("Effect", new DropdownChartProperty("Popup", ManagedResources.Instance["Effect"], d3));
            Properties["Effect"].Hidden = true;
            Name = ManagedResources.Instance["Pie"];
        }
    }
#pragma warning restore 436
}
