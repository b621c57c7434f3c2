/*
 * Builds a Dundas web bar chart from a report's bar-chart data. DrawChart reads the report's chart
 * properties, sizes and styles one "Default" chart area, then adds series in a fixed order: shaded
 * line areas if requested, then the bar series, then plain line series if shading is off. Each
 * series goes through ApplayChartSettings, which sets legend visibility, can turn the series into
 * a Pareto chart via MakeParetoChart, and gives every point a drill-down link, popup or hover
 * script keyed on its axis label when a target report is set. The constructor registers the
 * properties DrawChart later reads back by key. DrawChart relies on DataGenerator being the
 * BarChartDataGenerator that CreateDataGenerator returns.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;

using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using Dundas.Charting.WebControl;
using System.Drawing.Printing;

namespace Teltera.AdHoc
{
    /// <summary>
    /// The constructor fills the inherited Properties collection with defaults; DrawChart and
    /// ApplayChartSettings read those entries back through GetChartProperty using the same string
    /// keys.
    /// </summary>
    [Serializable]
    public class DundasBarChart : DundasChart
    {

        /// <summary>
        /// DrawChart casts DataGenerator to BarChartDataGenerator, so the generator created here
        /// must stay that type or the cast throws InvalidCastException.
        /// </summary>
        public override ChartDataGeneratorBase CreateDataGenerator()
        {
            return new BarChartDataGenerator();
        }

        /// <summary>
        /// Finishing step run once for each series DrawChart adds, after its points are bound. The
        /// order inside matters: the Pareto conversion sorts the points first, and the drill-down
        /// URLs and legend texts are then written onto the points in that sorted order.
        /// </summary>
        private void ApplayChartSettings(Series series, Report report, Dundas.Charting.WebControl.Chart chart, string seriesName, bool pareto, bool showLegend)
        {
            // showLegend already combines the ShowLegend property with the multi-series or
            // separator test made in DrawChart.
            series.ShowInLegend = showLegend;
            series["DrawingStyle"] = "LightToDark";            
            // Pareto needs both the global setting and the pareto flag, which DrawChart clears for
            // multi-series data. Any exception from MakeParetoChart is swallowed, leaving the
            // series drawn as it was.
            if (AdHocSettings.ShowPareto)
            {
                try
                {
                    if (pareto)
                    {
                        // The cumulative line gets the series name plus "_pareto".
                        DundasBarChart.MakeParetoChart(chart, seriesName, seriesName + "_pareto");
                    }
                }
                catch (Exception) { }
            }

            // With no target report, points get no links and their LegendText is left unchanged.
            string targetReport = (string)GetChartProperty(report, "TargetReport");
            if (!string.IsNullOrEmpty(targetReport))
            {
                string targetReportUrl;
                string effect = (string)GetChartProperty(report, "Effect");
                                
                #region CreateTargetReportUrl

                // "(AUTO)" builds the target from the current report. For example, when
                // TryGetFullName fails and the first field is grouped, the result is
                // "(AUTO)_(SELF)", then the separator, then "<encoded GUID>=###LEGENDTEXT###".
                if (targetReport == "(AUTO)")
                {
                    string currReportName;
                    if (!AdHocContext.CurrentReportSet.TryGetFullName(out currReportName))
                    {
                        currReportName = "(SELF)";
                    }
                    else
                    {
                        currReportName = Utility.ReportNameToWebName(currReportName);
                    }
                    targetReport += "_" + currReportName + AdHocSettings.UrlParametersSeparator;                    
                    // Only the first report field is consulted, so the report must have at least
                    // one field.
                    Field field = report.Fields[0];
                    if (StandardAggregateFunctionKey.IsGroup(field.AggregateFunctionKey))
                    {
                        // ###LEGENDTEXT### is the placeholder for the clicked label. It is filled
                        // per point only where it survives into the formatted URL and the Replace
                        // calls below.
                        targetReport += System.Web.HttpUtility.UrlEncode(field.GUID) + "=###LEGENDTEXT###";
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

                #endregion //CreateTargetReportUrl

                // When the first field uses a group-date aggregate, its function key is later
                // appended as "&ddkaggr=<key>", with a literal ampersand rather than the separator
                // setting. Otherwise nothing is appended.
                StandardAggregateFunction standardFunction = report.Fields[0].AggregateFunction as StandardAggregateFunction;
                string groupDateAggregateValue = string.Empty;
                if (standardFunction != null && StandardAggregateFunctionKey.IsGroupDate(standardFunction.FunctionKey))
                {
                    groupDateAggregateValue = (string)standardFunction.FunctionKey;
                }

                // Popup, and Hover on mobile devices, wrap the URL in a Modal_ShowPopupDiv script
                // call with mw=1, reportonly=1 and paging=0. Link points at the report viewer
                // instead. Desktop Hover attaches mouse handlers. Any other effect value sets no
                // URLs, but the legend texts below are still set.
                switch (effect)
                {
                    case "Popup":
                        // The template has four slots: {0} is the server prefix, {1} the target
                        // report name, {2} the master and sub-master report part, and {3} the
                        // optional ddkaggr part. The label is written as ###LEGENDTEXT### because
                        // a literal {0} would be consumed by this first Format call.
                        targetReportUrl = "javascript:Modal_ShowPopupDiv('{0}" + AdHocSettings.ReportNameParameterName + "{1}" + 
                             AdHocSettings.UrlParametersSeparator + "mw=1" + AdHocSettings.UrlParametersSeparator + "reportonly=1{2}" + 
                             AdHocSettings.UrlParametersSeparator + "paging=0" + AdHocSettings.UrlParametersSeparator + 
                             "ddkvalue=###LEGENDTEXT###{3}')";
                        
                        targetReportUrl = string.Format(targetReportUrl, 
                            AdHocSettings.ResponseServerWithDelimiter, Utility.ReportNameToInternalJavascriptName(targetReport), 
                            Utility.MasterReport + Utility.GetSubMasterReport(report.Name), string.IsNullOrEmpty(groupDateAggregateValue) ? "" : "&ddkaggr=" + groupDateAggregateValue);

                        // After the first Format, every placeholder occurrence becomes {0}, so
                        // each point can run a second Format with its own label.
                        targetReportUrl = targetReportUrl.Replace("###LEGENDTEXT###", "{0}");
                        foreach (DataPoint point in chart.Series[seriesName].Points)
                        {
                            // Popup encodes the label twice, while Link and desktop Hover encode
                            // it once. A label equal to the non-breaking space that DrawChart puts
                            // in place of empty labels becomes null. UrlEncode(null) returns null,
                            // which Format writes as an empty string, leaving ddkvalue= empty.
                            string url = string.Format(targetReportUrl, System.Web.HttpUtility.UrlEncode(System.Web.HttpUtility.UrlEncode(point.AxisLabel == "\u00A0" ? null : point.AxisLabel)));
                            // The bar, its data label and its legend entry all get the same URL,
                            // so clicking any of them opens the same drill-down.
                            point.Href = url;
                            point.LabelHref = url;
                            point.LegendHref = url;
                        }
                        break;
                    case "Link":
                        targetReportUrl = "{0}" + AdHocSettings.ReportNameParameterName + "{1}{2}" + AdHocSettings.UrlParametersSeparator + "ddkvalue=###LEGENDTEXT###{3}";
                        targetReportUrl = string.Format(targetReportUrl,
                            AdHocSettings.ReportViewerWithDelimiter, Utility.ReportNameToInternalJavascriptName(targetReport),
                            Utility.MasterReport + Utility.GetSubMasterReport(report.Name), string.IsNullOrEmpty(groupDateAggregateValue) ? "" : "&ddkaggr=" + groupDateAggregateValue);

                        targetReportUrl = targetReportUrl.Replace("###LEGENDTEXT###", "{0}");
                        foreach (DataPoint point in chart.Series[seriesName].Points)
                        {
                            string url = string.Format(targetReportUrl, System.Web.HttpUtility.UrlEncode(point.AxisLabel == "\u00A0" ? null : point.AxisLabel));
                            point.Href = url;
                            point.LabelHref = url;
                            point.LegendHref = url;
                            // TARGET='_blank' goes on all three map areas, so the viewer link
                            // opens in a new window.
                            point.MapAreaAttributes = "TARGET='_blank'";
                            point.LegendMapAreaAttributes = "TARGET='_blank'";
                            point.LabelMapAreaAttributes = "TARGET='_blank'";
                        }
                        break;
                    case "Hover":
                        // On mobile devices the hover effect falls back to the same popup script
                        // as the Popup case.
                        if (!Utility.IsMobileDevice)
                        {
                            targetReportUrl = "{0}" + AdHocSettings.ReportNameParameterName + "{1}" + AdHocSettings.UrlParametersSeparator +
                                "mw=1" + AdHocSettings.UrlParametersSeparator + "reportonly=1{2}" + AdHocSettings.UrlParametersSeparator +
                                "paging=0" + AdHocSettings.UrlParametersSeparator + "ddkvalue=###LEGENDTEXT###{3}";
                            targetReportUrl = string.Format(targetReportUrl,
                                AdHocSettings.ResponseServerWithDelimiter, Utility.ReportNameToInternalJavascriptName(targetReport),
                                Utility.MasterReport + Utility.GetSubMasterReport(report.Name), string.IsNullOrEmpty(groupDateAggregateValue) ? "" : "&ddkaggr=" + groupDateAggregateValue);

                            targetReportUrl = targetReportUrl.Replace("###LEGENDTEXT###", "{0}");
                            foreach (DataPoint point in chart.Series[seriesName].Points)
                            {
                                string url = string.Format(targetReportUrl, System.Web.HttpUtility.UrlEncode(point.AxisLabel == "\u00A0" ? null : point.AxisLabel));
                                // The URL is inserted into a single-quoted script argument inside
                                // a double-quoted attribute. No Href is set, so only mouse-over
                                // and mouse-out act, with mouse-out clearing the tooltip by
                                // passing an empty string.
                                string mapAreaAttributesTooltipPart = "onmouseover=\"DisplayTooltip('" + url + "');\" onmouseout=\"DisplayTooltip('');\"";
                                point.MapAreaAttributes = mapAreaAttributesTooltipPart;
                                point.LegendMapAreaAttributes = mapAreaAttributesTooltipPart;
                                point.LabelMapAreaAttributes = mapAreaAttributesTooltipPart;
                            }
                        }
                        else
                        {
                            targetReportUrl = "javascript:Modal_ShowPopupDiv('{0}" + AdHocSettings.ReportNameParameterName + "{1}" +
                                AdHocSettings.UrlParametersSeparator + "mw=1" + AdHocSettings.UrlParametersSeparator + "reportonly=1{2}" +
                                AdHocSettings.UrlParametersSeparator + "paging=0" + AdHocSettings.UrlParametersSeparator + "ddkvalue=###LEGENDTEXT###{3}')";

                            targetReportUrl = string.Format(targetReportUrl,
                                AdHocSettings.ResponseServerWithDelimiter, Utility.ReportNameToInternalJavascriptName(targetReport),
                                Utility.MasterReport + Utility.GetSubMasterReport(report.Name), string.IsNullOrEmpty(groupDateAggregateValue) ? "" : "&ddkaggr=" + groupDateAggregateValue);

                        targetReportUrl = targetReportUrl.Replace("###LEGENDTEXT###", "{0}");
                            foreach (DataPoint point in chart.Series[seriesName].Points)
                            {
                                string url = string.Format(targetReportUrl, System.Web.HttpUtility.UrlEncode(System.Web.HttpUtility.UrlEncode(point.AxisLabel == "\u00A0" ? null : point.AxisLabel)));
                                point.Href = url;
                                point.LabelHref = url;
                                point.LegendHref = url;
                            }
                        }
                    break;
                }

                // Legend entries show the category label of each point. This happens for every
                // effect value, but only when a target report is set.
                foreach (DataPoint dataPoint in chart.Series[seriesName].Points)
                {
                    dataPoint.LegendText = dataPoint.AxisLabel;
                }
            }
        }

        /// <summary>
        /// Draws the whole chart into the given Dundas chart and returns a plain-text description
        /// of the data through altText. Most properties are cast straight from GetChartProperty, so
        /// they must be present with bool or string values. Only ShowValuesInCurrencyFormat,
        /// SetWidth and SetHeight are checked for null.
        /// </summary>
        protected override void DrawChart(Report report, Dundas.Charting.WebControl.Chart chart, out string altText)
        {
            BarChartDataGenerator barChartDataGenerator = (BarChartDataGenerator)DataGenerator;
            
            // Oversized data is rejected before any chart state changes. For example, with
            // ChartLimit 50, 51 labels throw TooManyChartItemsException.
            if (barChartDataGenerator.Labels.Count > AdHocSettings.ChartLimit)
            {
                throw new TooManyChartItemsException();
            }

            // A missing currency property leaves the flag false.
            object showValuesInCurrencyFormatParameter = GetChartProperty(report, "ShowValuesInCurrencyFormat");
            bool showValuesInCurrencyFormat = false;
            if (showValuesInCurrencyFormatParameter != null)
            {
                showValuesInCurrencyFormat = (bool)showValuesInCurrencyFormatParameter;
            }

            // Two multi-series flags exist. isMultiSeries comes from the generator and controls
            // Pareto and the legend. isMultiseries counts the Value BarData arrays (any count
            // other than one) and controls default series names and per-series legend text and
            // colors.
            bool isMultiSeries = barChartDataGenerator.IsMultiSeries;
            bool pareto = ((bool)GetChartProperty(report, "Pareto")) && !isMultiSeries;
            bool stacked = ((bool)GetChartProperty(report, "Stacked"));
            bool horizontal = ((bool)GetChartProperty(report, "Horizontal"));
            // The legend shows only when the property is on and the data either has several series
            // or the generator reports a separator.
            bool showLegend = (bool)GetChartProperty(report, "ShowLegend") && (isMultiSeries || DataGenerator.ContainsSeparator);                
            string legendPosition = (string)GetChartProperty(report, "LegendPosition");
            // A null or unrecognised position falls back to Right, which is also the constructor's
            // default.
            LegendDocking dockingPosition;
            switch (legendPosition)
            {
                case "Left":
                    dockingPosition = LegendDocking.Left;
                    break;
                case "Right":
                    dockingPosition = LegendDocking.Right;
                    break;
                case "Top":
                    dockingPosition = LegendDocking.Top;
                    break;
                case "Bottom":
                    dockingPosition = LegendDocking.Bottom;
                    break;
                default:
                    dockingPosition = LegendDocking.Right;
                    break;
            }
            bool shadeAreaUnderLine = (bool)GetChartProperty(report, "ShadeAreaUnderLine");
            BarData[] barDataArray = barChartDataGenerator.BarDataArray(ChartField.Value);
            bool isMultiseries = barDataArray.Length != 1;

            chart.Palette = ChartColorPalette.Dundas;
            // The disabled "Hidden" legend is added only if absent, so drawing into the same chart
            // again does not add a second one. The loop below also docks it along with every other
            // legend.
            Legend hiddenlegend = new Legend("Hidden");
            hiddenlegend.Enabled = false;

            if (!chart.Legends.Contains("Hidden"))
                chart.Legends.Add(hiddenlegend);

            chart.ChartAreas.Add("Default");
            ChartArea area = chart.ChartAreas["Default"];
                                    
            foreach (Legend legend in chart.Legends)
            {
                legend.Docking = dockingPosition;
                legend.Alignment = StringAlignment.Center;
            }
            // Example: "80%, 50" loses its spaces to become "80%,50". Stripping % gives 80 and 50,
            // and both parse, but only the first value is used. Entries that don't parse are
            // dropped, so "abc" leaves the size unchanged.
            string scale = (string)GetChartProperty(report, "Scale");
            if (!string.IsNullOrEmpty(scale))
            {
                scale = scale.Replace(" ", "");
                string[] scales = scale.Split(',');
                List<string> scalePercents = new List<string>();
                for (int i = 0; i < scales.Length; i++)
                {
                    string curScale = scales[i];
                    if (curScale.EndsWith("%"))
                    {
                        curScale = curScale.Substring(0, curScale.Length - 1);
                    }
                    scalePercents.Add(curScale);
                }
                List<int> scaleValues = new List<int>();
                for (int i = 0; i < scalePercents.Count; i++)
                {
                    int curScale;
                    if (int.TryParse(scalePercents[i], out curScale))
                    {
                        scaleValues.Add(curScale);
                    }
                }
                if (scaleValues.Count > 0)
                {
                    // Unit.Value is a double, so the division is not truncated. For example, 400 *
                    // 80 / 100 gives a height of 320.
                    chart.Height = (int)Math.Round(chart.Height.Value * scaleValues[0] / 100);
                    chart.Width = (int)Math.Round(chart.Width.Value * scaleValues[0] / 100);
                }
            }

            // An explicit size replaces any scaling above, but only when both values are present
            // and positive. For example, 600 by 400 gives a chart of 550 by 320.
            object widthObject = GetChartProperty(report, "SetWidth");
            object heightObject = GetChartProperty(report, "SetHeight");
            if ((widthObject != null) && (heightObject != null))
            {
                int width;
                try
                {
                    // A boxed value that is not an int throws InvalidCastException. It is caught
                    // and turned into -1, which makes the size be ignored.
                    width = (int)widthObject;
                }
                catch (Exception)
                {
                    width = -1;
                }
                int height;
                try
                {
                    height = (int)heightObject;
                }
                catch (Exception)
                {
                    height = -1;
                }
                if ((width > 0) && (height > 0))
                {
                    chart.Width = width - 50;
                    chart.Height = height - 80;
                }
            }
            // The currency format, when requested, overrides the value format on both Y axes.
            area.AxisY.LabelStyle.Format = ValueFormat;
            area.AxisY2.LabelStyle.Format = ValueFormat;
            if (showValuesInCurrencyFormat)
            {
                area.AxisY.LabelStyle.Format = CurrencyFormat;
                area.AxisY2.LabelStyle.Format = CurrencyFormat;
            }
            // X labels are drawn vertical, and interval 1 gives every category its own label. The
            // horizontal chart types reset the angle to 0 below.
            area.AxisX.LabelStyle.FontAngle = -90;
            area.AxisX.IntervalType = DateTimeIntervalType.Number;
            area.AxisX.Interval = 1;
            area.AxisX.Title = (string)GetChartProperty(report, "LabelTitle");
            area.AxisX.TitleFont = new Font("Arial Narrow", 10f);
            area.AxisY.Title = (string)GetChartProperty(report, "ValueTitle");
            area.AxisY.TitleFont = new Font("Arial Narrow", 10f);
            string rightTitleChartProperty = (string)GetChartProperty(report, "RightValueTitle");
            if (string.IsNullOrEmpty(rightTitleChartProperty)) { rightTitleChartProperty = ""; }
            area.AxisY2.Title = rightTitleChartProperty;
            area.AxisY2.TitleFont = new Font("Arial Narrow", 10f);
                        
            // Column is the default. Stacked plus Horizontal gives StackedBar, Stacked alone gives
            // StackedColumn, and Horizontal alone gives Bar.
            SeriesChartType chartType = SeriesChartType.Column;
            if (stacked || horizontal)
            {
                if (stacked && horizontal)
                {
                    chartType = (SeriesChartType.StackedBar);
                    area.AxisX.LabelStyle.FontAngle = 0;
                }
                else if (stacked)
                {
                    chartType = (SeriesChartType.StackedColumn);
                }
                else
                {
                    chartType = (SeriesChartType.Bar);
                    area.AxisX.LabelStyle.FontAngle = 0;
                }
            }

            // ToArray(typeof(string)) throws InvalidCastException if any element is not a string,
            // so every label is converted first. The conversion writes back into the generator's
            // own list.
            for (int ii = 0; ii < barChartDataGenerator.Labels.Count; ii++)
            {
                barChartDataGenerator.Labels[ii] = barChartDataGenerator.Labels[ii].ToString();  
            }
            
            string[] labels = (string[])barChartDataGenerator.Labels.ToArray(typeof(string));
            
            for(int i=0;i<labels.Length;i++)
            {
                // Labels are HTML-decoded. Empty ones become a non-breaking space, which
                // ApplayChartSettings recognises and turns into an empty drill-down value.
                labels[i] = HttpUtility.HtmlDecode(labels[i]);

                if (String.IsNullOrEmpty(labels[i]))
                {
                    labels[i] = "\u00A0";

                }
            }

            // seriesNames holds exact names and seriesNameslc lowercase ones. Both are shared by
            // the three series blocks, so later series are renamed against all earlier ones.
            List<string> seriesNames = new List<string>();
            List<string> seriesNameslc = new List<string>();
            // Shaded line series are added before the bars and taken from the last BarData to the
            // first.
            if (shadeAreaUnderLine && barChartDataGenerator.ContainsColumn(ChartField.LineValue))
            {
                string defaultColumnName = "Default";
                // With a single series, an empty BarName becomes the DbColumn name of the field
                // described as LineValue. If several fields match, the last one wins.
                if (!isMultiseries)
                {
                    foreach (Field field in report.Fields)
                    {
                        if (field.Description == ChartField.LineValue)
                        {
                            defaultColumnName = field.DbColumn.Name;
                        }
                    }
                }
                BarData[] barDataLineArray = barChartDataGenerator.BarDataArray(ChartField.LineValue);
                for (int i = barDataLineArray.Length - 1; i > -1; i--)
                {
                    string name = barDataLineArray[i].BarName;
                    if (name == "")
                    {
                        name = defaultColumnName;
                    }
                    name = String.Format("{0}", name);
                    // An exact duplicate gets the first free numeric suffix, so "Sales" then
                    // "Sales" become "Sales" and "Sales_2". A name that differs only in case gets
                    // trailing spaces, so "Sales" then "sales" become "Sales" and "sales ".
                    if (seriesNames.Contains(name))
                    {
                        int count = 2;
                        while (seriesNames.Contains(String.Format("{0}_{1}", name, count)))
                        {
                            count++;
                        }
                        name = String.Format("{0}_{1}", name, count);
                    }
                    else if (seriesNameslc.Contains(name.ToLowerInvariant()))
                    {
                        string spacesSequence = " ";
                        while (seriesNameslc.Contains((name + spacesSequence).ToLowerInvariant()))
                        {
                            spacesSequence = spacesSequence + " ";
                        }
                        name = name + spacesSequence;
                    }
                    seriesNames.Add(name);
                    seriesNameslc.Add(name.ToLowerInvariant());

                    chart.Series.Add(name);
                    Series serie = chart.Series[name];
                    serie.ChartArea = "Default";
                    serie.Points.DataBindXY(labels, new System.Collections.IEnumerable[] { barDataLineArray[i].Values });
                    // The shaded area is a spline area drawn with a 2-pixel solid border in the
                    // series color. Empty points get the same gradient and border settings.
                    serie.Type = SeriesChartType.SplineArea;
                                        
                    // for area chart need to set transparent fill and color
                    serie.EmptyPointStyle.BackGradientEndColor = Color.Transparent;
                    serie.EmptyPointStyle.BackGradientType = GradientType.TopBottom;
                    serie.EmptyPointStyle.Color = serie.Color;
                    serie.BackGradientEndColor = Color.Transparent;
                    serie.BackGradientType = GradientType.TopBottom;
                    serie.Color = serie.Color;
                    serie.BorderStyle = ChartDashStyle.Solid;
                    serie.BorderWidth = 2;
                    serie.BorderColor = serie.Color;
                    serie.EmptyPointStyle.BorderStyle = serie.BorderStyle;
                    serie.EmptyPointStyle.BorderWidth = serie.BorderWidth;
                    serie.EmptyPointStyle.BorderColor = serie.BorderColor;

                    // The secondary axis carries the RightValueTitle caption and the same value
                    // format as the primary axis.
                    serie.YAxisType = AxisType.Secondary;

                    
                    if (isMultiseries)
                    {
                        try
                        {
                            // The legend shows the raw BarName without any suffix added above.
                            // Failures are ignored.
                            serie.LegendText = barDataLineArray[i].BarName;
                        }
                        catch (Exception) { }
                    }

                    ApplayChartSettings(serie, report, chart, name, pareto, showLegend);
                }
            }
            // Bar series are built from the Value column with the chart type chosen above.
            if (barChartDataGenerator.ContainsColumn(ChartField.Value))
            {
                string defaultColumnName = "Default";
                // As in the line blocks, a single series with an empty BarName takes the DbColumn
                // name of the field described as Value.
                if (!isMultiseries)
                {
                    foreach (Field field in report.Fields)
                    {
                        if (field.Description == ChartField.Value)
                        {
                            defaultColumnName = field.DbColumn.Name;
                        }
                    }
                }
                // Palette colors are applied to the series added so far, which the color lookup
                // below can then read.
                chart.ApplyPaletteColors();

                BarData[] barDataBarsArray = barChartDataGenerator.BarDataArray(ChartField.Value);

                // StackedColumn walks the arrays backwards and every other type walks forwards.
                // With three arrays the order is 2, 1, 0 or 0, 1, 2. With none, the loop ends at
                // once, since -1 equals -1 and 0 equals 0.
                int curIndex, countIndex;
                if (chartType == (SeriesChartType.StackedColumn))
                {
                    curIndex = barDataBarsArray.Length - 1;
                    countIndex = -1;
                }
                else
                {
                    curIndex = 0;
                    countIndex = barDataBarsArray.Length;
                }

                while (countIndex != curIndex)
                {
                    string name = barDataBarsArray[curIndex].BarName;
                    if (name == "")
                    {
                        name = defaultColumnName;
                    }
                    name = String.Format("{0}", name);
                    if (seriesNames.Contains(name))
                    {
                        int count = 2;
                        while (seriesNames.Contains(String.Format("{0}_{1}", name, count)))
                        {
                            count++;
                        }
                        name = String.Format("{0}_{1}", name, count);
                    }
                    else if (seriesNameslc.Contains(name.ToLowerInvariant()))
                    {
                        string spacesSequence = " ";
                        while (seriesNameslc.Contains((name + spacesSequence).ToLowerInvariant()))
                        {
                            spacesSequence = spacesSequence + " ";
                        }
                        name = name + spacesSequence;
                    }
                    seriesNames.Add(name);
                    seriesNameslc.Add(name.ToLowerInvariant());
                    // The name lists record the name before this step, while the series itself is
                    // called "Default".
                    if (name == "")
                    {
                        name = "Default";
                    }
                    
                    Series series = new Series(name);
                    chart.Series.Add(series);
                    series.ChartArea = "Default";

                    series.Points.DataBindXY(labels, new System.Collections.IEnumerable[] { barDataBarsArray[curIndex].Values });
                    series.Type = chartType;
                    if (isMultiseries)
                    {
                        try
                        {
                            series.LegendText = barDataBarsArray[curIndex].BarName;
                            // The color is looked up by the raw BarName. If the name was suffixed
                            // because a shaded line series already used it, the bar takes that
                            // series' color. Lookup failures are swallowed.
                            Color barColor = chart.Series[barDataBarsArray[curIndex].BarName].Color;
                            series.MarkerColor = barColor;
                            series.Color = barColor;
                            series.EmptyPointStyle.Color = barColor;
                            series.EmptyPointStyle.BorderColor = barColor;
                            series.MarkerBorderColor = barColor;
                        }
                        catch (Exception) { }
                    }
                    ApplayChartSettings(series, report, chart, name, pareto, showLegend);

                    if (chartType == SeriesChartType.StackedColumn)
                    {
                        curIndex--;
                    }
                    else
                    {
                        curIndex++;
                    }
                }
            }
            // Plain line series are drawn only when shading is off, and they are added after the
            // bars.
            if (!shadeAreaUnderLine && barChartDataGenerator.ContainsColumn(ChartField.LineValue))
            {
                string defaultColumnName = "Default";
                if (!isMultiseries)
                {
                    foreach (Field field in report.Fields)
                    {
                        if (field.Description == ChartField.LineValue)
                        {
                            defaultColumnName = field.DbColumn.Name;
                        }
                    }
                }
                chart.ApplyPaletteColors();

                BarData[] barDataLineArray = barChartDataGenerator.BarDataArray(ChartField.LineValue);
                
                for (int i = barDataLineArray.Length - 1; i > -1; i--)
                {
                    string name = barDataLineArray[i].BarName;
                    if (name == "")
                    {
                        name = defaultColumnName;
                    }
                    name = String.Format("{0}", name);
                    // This block renames only exact duplicates and does not add to seriesNameslc.
                    if (seriesNames.Contains(name))
                    {
                        int count = 2;
                        while (seriesNames.Contains(String.Format("{0}_{1}", name, count)))
                        {
                            count++;
                        }
                        name = String.Format("{0}_{1}", name, count);
                    }
                    seriesNames.Add(name);
                    if (name == "")
                    {
                        name = "Default";
                    }

                    chart.Series.Add(name);
                    Series series = chart.Series[name];
                    series.ChartArea = "Default";

                    series.Points.DataBindXY(labels, new System.Collections.IEnumerable[] { barDataLineArray[i].Values });
                    // Lines use square markers and are plotted against the secondary axis.
                    series.Type = SeriesChartType.Line;
                    series.MarkerStyle = MarkerStyle.Square;
                    series.YAxisType = AxisType.Secondary;

                    if (isMultiseries)
                    {
                        try
                        {
                            series.LegendText = barDataLineArray[i].BarName;
                            // The same raw-name color lookup as for bars is used. Exceptions are
                            // ignored.
                            Color barColor = chart.Series[barDataLineArray[i].BarName].Color;
                            series.MarkerColor = barColor;
                            series.Color = barColor;
                            series.EmptyPointStyle.Color = barColor;
                            series.EmptyPointStyle.BorderColor = barColor;
                            series.MarkerBorderColor = barColor;
                        }
                        catch (Exception) { }
                    }
                    ApplayChartSettings(series, report, chart, name, pareto, showLegend);
                }
            }

            // The vertical grid lines and the Y axis line are made transparent.
            area.AxisX.MajorGrid.LineColor = Color.Transparent;
            area.AxisY.LineColor = Color.Transparent;
            // Example: one series "Sales" with points A=1 and B=2 yields "Sales data:\r\nA:1,
            // B:2." The per-series line break is removed by the final Substring.
            altText = "";
            foreach (Series serie in chart.Series)
            {
                altText += serie.Name + " data:\r\n";
                foreach (DataPoint point in serie.Points)
                {
                    altText = altText + point.AxisLabel + ":" + point.YValues[0].ToString() + ", ";
                }
                // This cuts the trailing ", " after the last point. For a series with no points it
                // cuts the "\r\n" after its heading instead.
                altText = altText.Substring(0, altText.Length - 2) + ".";
                altText += "\r\n";
            }
            altText = altText.Substring(0, altText.Length - 2);
        }
        
        private static void MakeParetoChart(Dundas.Charting.WebControl.Chart chart, string srcSeriesName, string destSeriesName)
        {
            string chartAreaPareto = chart.Series[srcSeriesName].ChartArea;
            chart.Series[srcSeriesName].Type = SeriesChartType.Column;
            // The source points are sorted in place, so any links added afterwards follow the
            // sorted order.
            chart.DataManipulator.Sort(PointsSortOrder.Descending, srcSeriesName);

            // compute the sum of the bar chart values
            double YInterval = 0;
            foreach (DataPoint point in chart.Series[srcSeriesName].Points)
            {
                YInterval += (double)point.YValues[0];
            }

            // The primary axis tops out at the total. With 50, 30 and 20 the axis maximum is 100,
            // so bars and the cumulative line share one visual scale.
            chart.ChartAreas[chartAreaPareto].AxisY.Maximum = YInterval;

            // create a new series for the pareto curve
            Series newSeries = new Series(destSeriesName);
            // The new line is added straight to the chart and never passes through
            // ApplayChartSettings, so it gets no drill-down links.
            chart.Series.Add(newSeries);

            // set the chart type and some custom properties for the pareto curve
            newSeries.Type = SeriesChartType.Line;
            newSeries.BorderWidth = 3;
            newSeries.ShowInLegend = false;
            newSeries.ChartArea = chart.Series[srcSeriesName].ChartArea;
            newSeries.YAxisType = AxisType.Secondary;

            // set the secondary y-axis to a 0-100 percent scale with an interval of 25
            chart.ChartAreas[chartAreaPareto].AxisY2.Maximum = 100;
            // Points are added as 0 to 100, so the format appends a literal percent sign without
            // scaling them.
            chart.ChartAreas[chartAreaPareto].AxisY2.LabelStyle.Format = "0'%'";
            chart.ChartAreas[chartAreaPareto].AxisY2.Interval = 25;
            chart.ChartAreas[chartAreaPareto].AxisX.LabelStyle.ShowEndLabels = false;
            chart.ChartAreas[chartAreaPareto].AxisY2.MajorGrid.LineColor = Color.Gainsboro;

            // compute the cumulative percentage for the points
            double cumulativePercentage = 0;
            foreach (DataPoint point in chart.Series[srcSeriesName].Points)
            {
                // Each step adds the point's share of the total. Values are rounded to two
                // decimals, so a third of the total shows as 33.33.
                cumulativePercentage += ((double)point.YValues[0] / YInterval) * 100;
                newSeries.Points.Add(Math.Round(cumulativePercentage, 2));
            }
        }
        
        /// <summary>
        /// Registers every property DrawChart reads, with its default and localized caption. Some
        /// captions include a client-side change handler.
        /// </summary>
        public DundasBarChart()
        {
            Properties.Add("ShowLegend", new CheckBoxChartProperty(false, ManagedResources.Instance["ShowLegend"]));

            NameValueCollection legendPositionValues = new NameValueCollection();
            legendPositionValues.Add("Left", ManagedResources.Instance["Left"]);
            legendPositionValues.Add("Right", ManagedResources.Instance["Right"]);
            legendPositionValues.Add("Top", ManagedResources.Instance["Top"]);
            legendPositionValues.Add("Bottom", ManagedResources.Instance["Bottom"]);
            Properties.Add("LegendPosition", new DropdownChartProperty("Right", ManagedResources.Instance["LegendPosition"], legendPositionValues));
            
            if (AdHocSettings.ShowPareto)
            {
                // Pareto is registered only when the global setting is on.
                Properties.Add("Pareto", new CheckBoxChartProperty(false, ManagedResources.Instance["ShowPareto"], "teltera.pages.designer.ChartParetoCheckBox_OnChange(this)"));
            }

            Properties.Add("Stacked", new CheckBoxChartProperty(false, ManagedResources.Instance["Stacked"]));
            Properties.Add("Horizontal", new CheckBoxChartProperty(false, ManagedResources.Instance["Horizontal"], "teltera.pages.designer.ChartHorizontalCheckBox_OnChange(this)"));
            Properties.Add("ShadeAreaUnderLine", new CheckBoxChartProperty(false, ManagedResources.Instance["ShadeAreaUnderLine"]));
            // The title captions hold two spans naming the axis position, one of them hidden, so
            // the page can show the position that fits the current orientation.
            Properties.Add("LabelTitle", new TextboxChartProperty("", ManagedResources.Instance["LabelTitle"] + 
                "&nbsp;(<span name=\"ChartLabelTitleBottom\">" + ManagedResources.Instance["Bottom"] + 
                "</span><span name=\"ChartLabelTitleLeft\" style=\"display: none;\">" + ManagedResources.Instance["Left"] + "</span>)"));
            Properties.Add("ValueTitle", new TextboxChartProperty("", ManagedResources.Instance["ValueTitle"] + 
                "&nbsp;(<span name=\"ChartValueTitleLeft\">" + ManagedResources.Instance["Left"] +
                "</span><span name=\"ChartValueTitleBottom\" style=\"display: none;\">" + ManagedResources.Instance["Bottom"] + "</span>)"));
            Properties.Add("RightValueTitle", new TextboxChartProperty("", ManagedResources.Instance["ValueTitle"] + 
                "&nbsp;(<span name=\"ChartRightValueTitleRight\">" + ManagedResources.Instance["Right"] +
                "</span><span name=\"ChartRightValueTitleTop\" style=\"display: none;\">" + ManagedResources.Instance["Top"] + "</span>)"));
            Properties.Add("Scale", new TextboxChartProperty("", ManagedResources.Instance["ScalePercent"]));
            Properties.Add("TargetReport", new TargetReportChartProperty(ManagedResources.Instance["TargetReport"], "teltera.pages.designer.ChartTargetReport_OnChange(this)"));
            
            NameValueCollection effectValues = new NameValueCollection();
            effectValues.Add("Popup", "Popup");
            effectValues.Add("Hover", "Hover");
            effectValues.Add("Link", "Link");
            // The drill-down effect defaults to Popup and is hidden from the property editor.
            Properties.Add("Effect", new DropdownChartProperty("Popup", "Effect", effectValues));
            Properties["Effect"].Hidden = true;

            // The chart's display name comes from the localized "Bar" resource.
            Name = ManagedResources.Instance["Bar"];
        }
    }
}
