namespace Teltera.AdHoc
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Drawing;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;

    using Teltera.AdHoc.Toolkits;
    using Teltera.Web.UI.HighCharts;
    using Teltera.Web.UI.HighCharts.Enums;
    using Teltera.Web.UI.HighCharts.Helpers;
    using Teltera.Web.UI.HighCharts.Options;

    using Point = Teltera.Web.UI.HighCharts.Options.Point;

    /// <summary>
    /// A helper class that provides HighChart pie chart rendering functionality.
    /// </summary>
    [Serializable]
    public class HighChartPieChart : HighChart
    {
        /// <summary>
        /// An object to store a label, value pair.
        /// </summary>
        private class SeriesPieItem
        {
            /// <summary>
            /// The label of the series point (i.e. pie sector).
            /// </summary>
            internal string Label { get; set; }
            
            /// <summary>
            /// The value of the series point (i.e. pie sector).
            /// </summary>
            internal double Value { get; set; }

            /// <summary>
            /// Initializes an instance of the <see cref="HighChartPieChart.SeriesPieItem"/> class.
            /// </summary>
            /// <param name="label">The label of the series point (i.e. pie sector).</param>
            /// <param name="value">The value of the series point (i.e. pie sector).</param>
            internal SeriesPieItem(string label, double value)
            {
                this.Label = label;
                this.Value = value;
            }
        }

        /// <summary>
        /// An object to store series point information: index, label and value.
        /// </summary>
        private class ChartPoint
        {
            /// <summary>
            /// The label of the series point (i.e. pie sector).
            /// </summary>
            public string Label { get; set; }

            /// <summary>
            /// The index of the series point in the series point collection.
            /// </summary>
            public int Index { get; set; }
            
            /// <summary>
            /// The value of the series point (i.e. pie sector).
            /// </summary>
            public double Value { get; set; }
        }

        /// <summary>
        /// Initializes an instance of the HighChartPieChart class.
        /// </summary>
        public HighChartPieChart()
            : base()
        {
            // The display name and every property caption come from localized resources, so only
            // the keys are fixed here.
            Name = ManagedResources.Instance["Pie"];

            // The property keys added here are the ones later read back through GetChartProperty,
            // so renaming a key breaks those lookups.
            Properties.Add("ShowLegend", new CheckBoxChartProperty(false, ManagedResources.Instance["ShowLegend"]));
            
            var legendPositions = new NameValueCollection();
            legendPositions.Add("Left", ManagedResources.Instance["Left"]);
            legendPositions.Add("Right", ManagedResources.Instance["Right"]);
            legendPositions.Add("Top", ManagedResources.Instance["Top"]);
            legendPositions.Add("Bottom", ManagedResources.Instance["Bottom"]);
            // The dropdown stores the key ("Left", "Right", "Top", "Bottom"), not the localized
            // text; RenderLegend switches on these keys.
            Properties.Add("LegendPosition", new DropdownChartProperty("Bottom", ManagedResources.Instance["LegendPosition"], legendPositions));
            Properties.Add("ExplodeLargestSlice", new CheckBoxChartProperty(false, ManagedResources.Instance["ExplodeLargestSlice"]));
            Properties.Add("ShowPercentage", new CheckBoxChartProperty(false, ManagedResources.Instance["ShowPercentage"]));
            Properties.Add("ShowValue", new CheckBoxChartProperty(false, ManagedResources.Instance["ShowValueLabels"]));
            Properties.Add("ShowSliceLabels", new CheckBoxChartProperty(true, ManagedResources.Instance["ShowSliceLabels"]));
            // The value is a percentage of the absolute total; "10" merges the smallest slices
            // that together make up at most 10% into one "Other" slice.
            Properties.Add("CombineBottom", new TextboxChartProperty("10", ManagedResources.Instance["CombineBottomLabel"]));
            
            var chartTypes = new NameValueCollection();
            chartTypes.Add("Pie", ManagedResources.Instance["Pie"]);
            chartTypes.Add("Doughnut", ManagedResources.Instance["Doughnut"]);
            // SetOptions compares this value with "Pie"; any other value is drawn as a doughnut.
            Properties.Add("ChartType", new DropdownChartProperty("Pie", ManagedResources.Instance["ChartType"], chartTypes));
            Properties.Add("Scale", new TextboxChartProperty("100%", ManagedResources.Instance["ScalePercent"]));
            Properties.Add("TargetReport", new Teltera.AdHoc.TargetReportChartProperty(ManagedResources.Instance["TargetReport"]));
        }

        /// <summary>
        /// Initializes the pie chart and sets common options.
        /// </summary>
        /// <param name="report">A report that is being rendered.</param>
        /// <param name="useCombimeBottom">A flag that indicates whether category combining is enabled.</param>
        /// <param name="useAnimation">A flag that indicates whether animation is enabled.</param>
        /// <returns>A initialized pie chart.</returns>
        private PieChart InitializeChart(Report report, bool useCombimeBottom, bool useAnimation)
        {
            // With a separator in the data, each series gets its own fixed-size chart, so the
            // chart is marked both as separated and as forced to size.
            var forceSize = DataGenerator.ContainsSeparator;
            var width = GetActualWidth(report);
            var height = GetActualHeight(report);

            var chart =
                new PieChart(width, height)
                {
                    RepresentedChartProperties = report.ChartProperties,
                    IsDashboard = report.ParentReportSet.IsDashBoard,
                    UseCombineBottom = useCombimeBottom,
                    IsSeparated = forceSize,
                };

            var chartSection = chart.ChartOptions.GetChart();
            chartSection.ForceSize = forceSize;
            // An animation already present on the chart section is kept; only a missing one is set
            // from useAnimation.
            if (chartSection.Animation == null)
            {
                chartSection.Animation = new Animation(useAnimation);
            }
            
            return chart;
        }

        /// <summary>
        /// Gets the pie chart data generator from the base chart data generator.
        /// </summary>
        /// <returns>A pie chart data generator.</returns>
        private PieChartDataGenerator GetPieChartDataGenerator()
        {
            var pieChartDataGenerator = DataGenerator as PieChartDataGenerator;
            if (pieChartDataGenerator == null)
            {
                // A data generator of any other type is treated as missing; the pie code reads
                // Labels and BarDataArray, which only the pie generator provides.
                throw new NullReferenceException();
            }

            return pieChartDataGenerator;
        }

        /// <summary>
        /// Renders a single pie chart.
        /// </summary>
        /// <param name="report">An object representing a report.</param>
        /// <param name="seriesList">A list of series to be rendered in the chart.</param>
        /// <param name="combineBottomFlag">A flag that indicates whether category combining is enabled.</param>
        /// <param name="mwSet">The report parameter name-value collection.</param>
        /// <returns>A control representing a pie chart.</returns>
        private Control RenderSinglePieChart(Report report, List<Series> seriesList, bool combineBottomFlag, string mwSet)
        {
            // Animation is off for PDF and picture output, because the snapshot would otherwise
            // catch the chart mid-animation.
            var useAnimation = !report.IsPdfPrint && !report.IsRenderingToPicture;

            var chart = InitializeChart(report, combineBottomFlag, useAnimation);
            var config = chart.ChartOptions;
            SetOptions(chart, report, useAnimation, combineBottomFlag);
            RenderTooltip(config, report);
            RenderLegend(config, report, chart.IsSeparated);
            config.SetSeries(seriesList.ToArray());

            // For picture output the chart is turned into an image control; otherwise the chart
            // control itself is returned.
            return report.IsRenderingToPicture ? RenderAsPicture(chart, report, mwSet) : (Control)chart;
        }

        /// <summary>
        /// Renders multiple pie charts.
        /// </summary>
        /// <param name="report">An object representing a report.</param>
        /// <param name="seriesList">A list of series to be rendered in the chart.</param>
        /// <param name="combineBottomFlags">A list of flags that indicate whether category combining is enabled for each pie chart.</param>
        /// <param name="mwSet">The report parameter name-value collection.</param>
        /// <returns>A control representing a set of pie charts.</returns>
        private Control RenderSeparatedPieChart(Report report, List<Series> seriesList, List<bool> combineBottomFlags, string mwSet)
        {
            var useAnimation = !report.IsPdfPrint && !report.IsRenderingToPicture;

            var container = new HtmlGenericControl("div");

            // combineBottomFlags holds one flag per series in the same order, so index i matches
            // seriesList[i].
            for (var i = 0; i < seriesList.Count; i++)
            {
                var series = seriesList[i];

                var chart = InitializeChart(report, combineBottomFlags[i], useAnimation);
                var config = chart.ChartOptions;
                SetOptions(chart, report, useAnimation, combineBottomFlags[i]);
                RenderTooltip(config, report);
                RenderLegend(config, report, chart.IsSeparated);
                // Each separated chart is titled with its own series name, which the single chart
                // does not get.
                RenderTitle(config, series.Name);
                config.SetSeries(series);

                var chartContainer = CreateChartContainerControl(report, i);
                chartContainer.Controls.Add(chart);
                container.Controls.Add(chartContainer);
            }

            return report.IsRenderingToPicture ? RenderAsPicture(container, report, mwSet) : container;
        }

        /// <summary>
        /// Creates a container control to store a chart.
        /// </summary>
        /// <param name="report">An object representing a report.</param>
        /// <param name="seriesNumber">The number of the series (i.e. pie chart).</param>
        private HtmlGenericControl CreateChartContainerControl(Report report, int seriesNumber)
        {
            var container = new HtmlGenericControl("div");

            var style = "";
            // In PDF output a page break follows every third chart (indexes 2, 5, 8, ...), so
            // three charts go on each page.
            if (report.IsPdfPrint && seriesNumber % 3 == 2)
            {
                style += "page-break-after: always;";
            }

            var isExportToExcel = Utility.GetBool(report.ParentReportSet.GetVolatileOption(StandardVolatileOption.ExportToExcel));
            // For Excel export the charts are stacked as blocks; otherwise they sit side by side
            // as inline blocks.
            style += (isExportToExcel) ? "display: block;" : "display: inline-block;";

            container.Attributes.Add("style", style);

            return container;
        }

        /// <summary>
        /// Builds a chart's series list. The series names are taken from the series categories. 
        /// The series point names are taken from the series categories. The series point values 
        /// are taken from the series values.
        /// </summary>
        /// <param name="report">An object representing a report.</param>
        /// <param name="combineBottomFlags">A list of flags that indicate whether category combining has been done.</param>
        /// <returns>A list of series.</returns>
        /// <remarks>Each series represents a separate chart,</remarks>
        private List<Series> CreateSeriesList(Report report, out List<bool> combineBottomFlags)
        {
            combineBottomFlags = new List<bool>();

            var result = new List<Series>();
            var pieChartDataGenerator = GetPieChartDataGenerator();
            foreach (var barData in pieChartDataGenerator.BarDataArray)
            {
                //the pie series itself
                var seriesPieItems = new List<SeriesPieItem>();
                for (var i = 0; i < pieChartDataGenerator.Labels.Count; i++)
                {
                    // Labels are HTML-encoded and then quote-escaped because they end up inside
                    // generated JavaScript string literals.
                    var label = EscapeQuotes(StringToolkit.XssHtmlEncode(pieChartDataGenerator.Labels[i] as string));
                    // Values are cast directly to double, so each label needs a matching numeric
                    // entry in barData.Values at the same index.
                    var value = (double)barData.Values[i];

                    seriesPieItems.Add(new SeriesPieItem(label, value));
                }

                bool combineBottomFlag;
                var series = CreatePieSeries(report, EscapeQuotes(barData.BarName), seriesPieItems, out combineBottomFlag);
                result.Add(series);

                combineBottomFlags.Add(combineBottomFlag);
            }

            return result;
        }

        /// <summary>
        /// Sets plot options such as animation, events, data labels and states.
        /// </summary>
        /// <param name="chart">An object representing a high chart base family member.</param>
        /// <param name="report">An object representing a report.</param>
        /// <param name="useAnimation">A flag that indicates whether animation is enabled.</param>
        /// <param name="combineBottomFlag">A flag that indicates whether category combining is enabled.</param>
        private void SetOptions(HighChartBase chart, Report report, bool useAnimation, bool combineBottomFlag)
        {
            var config = chart.ChartOptions;

            var showPercent = Utility.GetBool(GetChartProperty(report, "ShowPercentage"));
            var showValue = Utility.GetBool(GetChartProperty(report, "ShowValue"));
            var showSliceLabels = Utility.GetBool(GetChartProperty(report, "ShowSliceLabels"));
            var labelFormat = FormatUtility.GetJsFormatFunction(report, ChartField.Label, TableCollection.Source, ReportOutputOptions.Default);
            var valueFormat = FormatUtility.GetJsFormatFunction(report, ChartField.Value, TableCollection.Source, ReportOutputOptions.Default);

            var plotOptions =
                new PlotOptions
                {
                    Series = new PlotOptionsSeries
                    {
                        Events = new PlotOptionsSeriesEvents
                        {
                            AfterAnimate = "function() { animationStarted = false; }",
                        },
                    },
                };

            // The pie is drawn at 40% of the plot when value or slice labels are shown, to leave
            // room for them, and at 80% otherwise.
            var pieSize = showValue || showSliceLabels ? 40 : 80;
            int labelFontSize = 12;
            var isPieChart = (string)GetChartProperty(report, "ChartType") == "Pie";

            var plotOptionsPie =
                new PlotOptionsPie
                {
                    Size = new PercentageOrPixel(pieSize, true),
                    AllowPointSelect = true,
                    Animation = new Animation(useAnimation),
                    Events = new PlotOptionsPieEvents
                    {
                        MouseOut =
@"
				function() {
					var serie = this.points;
					if(!animationStarted) jq$.each(serie, function (i, e) {
						this.slice(false);
					});
				}",
                    },
                };

            if (!isPieChart)//for doughnut
            {
                // The doughnut hole is half the pie size, for example 20% inside a 40% pie.
                plotOptionsPie.InnerSize = new PercentageOrPixel(pieSize / 2, true);
            }

            var hctpie = ApplyTargetReport(report, chart);
            if (hctpie != null)
            {
                // With a drill-through target a click opens the target report, so point selection
                // is turned off to keep clicks from also slicing the point.
                plotOptionsPie.AllowPointSelect = false;
                // The last point is skipped when combining was done because it is the merged
                // "Other" slice, which has no single category to drill into. Empty and "(NULL)"
                // categories are skipped as well.
                string clickEventScript = @"
					function(event) {
						var combineBottom = " + combineBottomFlag.ToString().ToLower() + @";
						if(combineBottom && event.point.index == event.point.series.data.length - 1) return;
						var category = event.point.name;
						if (!category || category.trim() == '' || category == '(NULL)')
							return;
						var win=window.open('" + String.Format(hctpie.Script, @"' + encodeURIComponent(encodeURIComponent(category)) + '") + @"', '_blank');
						win.focus();
					}";
                plotOptionsPie.Cursor = Cursors.Pointer;
                plotOptionsPie.Events.Click = clickEventScript;
            }

            var pointEvents =
                new PlotOptionsPiePoint
                {
                    Events = new PlotOptionsPiePointEvents
                    {
                        MouseOver = "function() { if(!animationStarted) this.slice(true); }",
                        MouseOut = "function() { if(!animationStarted) this.slice(false); }",
                    },
                };
            plotOptionsPie.Point = pointEvents;

            var dataLabels =
                new PlotOptionsPieDataLabels
                {
                    Enabled = showSliceLabels || showValue || showPercent,
                    Formatter =
                        "function(){var html = ''" +
                        (showSliceLabels ? " + '<b>' + ((this.point.name != '" + ManagedResources.Instance["Other"] + "') ? (" + labelFormat + ")(this.point.name) : this.point.name) + '</b>'" : "") +
                        (showValue ? " + ' ' + (" + valueFormat + ")(this.y) " : "") +
                        (showPercent ? (
                            " + " +
                            (showSliceLabels || showValue ?
                                "' (' + " : ""
                            ) +
                            " jq$.formatNumber(this.percentage, {format:\"0.##%\",locale:\"us\"}) "
                            +
                            (showSliceLabels || showValue ?
                                " + ')'" : ""
                            )
                            ) : "")
                        + ";return html;}",
                    Color = Color.FromName("black"),
                    Style = string.Format("fontSize: '{0}px'", labelFontSize),
                    UseHTML = true
                };

            if (AdHocSettings.HighChartLabelWidth > 0)
            {
                // The width is appended to the style object literal started above, so the style
                // must stay a comma-separated list of properties.
                dataLabels.Style = dataLabels.Style + ",width:'" + AdHocSettings.HighChartLabelWidth.ToString() + "'";
            }

            plotOptionsPie.DataLabels = dataLabels;

            var plotOptionsPieStates =
                new PlotOptionsPieStates
                {
                    Hover = new PlotOptionsPieStatesHover
                    {
                        Enabled = false,
                    },
                };

            plotOptionsPie.States = plotOptionsPieStates;
            
            if (Utility.GetBool(GetChartProperty(report, "ShowLegend")))
            {
                // With the legend on, the legend already names the slices, so a percentage alone
                // no longer turns data labels on.
                plotOptionsPie.DataLabels.Enabled = showValue || showSliceLabels;
                plotOptionsPie.ShowInLegend = true;
            }

            plotOptions.Pie = plotOptionsPie;

            config.SetPlotOptions(plotOptions);
        }

        /// <summary>
        /// Renders a "title" above a pie chart in a set.
        /// </summary>
        /// <param name="config">An object representing a high chart base family member.</param>
        /// <param name="titleText">A string that represents title text value.</param>
        private void RenderTitle(HighchartsConfig config, string titleText)
        {
            var titleOptions =
                new Title
                {
                    Text = titleText,
                    Y = 30,
                };
            config.SetTitle(titleOptions);
        }

        /// <summary>
        /// Renders a pie chart's tooltip and sets custom formatting style.
        /// </summary>
        /// <param name="config">An object representing a high chart base family member.</param>
        /// <param name="report">An object representing a report.</param>
        private void RenderTooltip(HighchartsConfig config, Report report)
        {
            var showPercent = Utility.GetBool(GetChartProperty(report, "ShowPercentage"));
            
            var labelFormat = FormatUtility.GetJsFormatFunction(report, ChartField.Label, TableCollection.Source, ReportOutputOptions.Default);
            var valueFormat = FormatUtility.GetJsFormatFunction(report, ChartField.Value, TableCollection.Source, ReportOutputOptions.Default);

            // The trailing "+ " lets this text sit right before the closing '</b>' in the
            // formatter below; when it is empty the expression still ends correctly.
            var percentText = showPercent ? "' (' + jq$.formatNumber(this.percentage, {format:\"0.##%\",locale:\"us\"}) + ')' + " : "";
            
            var tooltipOptions = new Tooltip();
            var tooltipFormatter =
string.Format(@"
				var label = this.key;
				if (!label || label == ' ') label = ' '; /*nbsp*/
				html = ['<span style=""font - size:11px"">' + ((label != '{0}') ? ({1})(label) : label) + '</span>'];
				html.push('<b>' + ({2})(this.y) + {3} '</b>');
			", ManagedResources.Instance["Other"], labelFormat, valueFormat, percentText);

            tooltipOptions.Formatter = GetTooltipFormatter(config, tooltipFormatter);

            config.SetTooltip(tooltipOptions);
        }

        /// <summary>
        /// Renders a pie chart's legend with the certain position. Also makes possible to hide or show the legend.
        /// </summary>
        /// <param name="config">An object representing a high chart base family member.</param>
        /// <param name="report">An object representing a report.</param>
        /// <param name="isSeparated">A flag that indicates whether multiple pie charts should be rendered.</param>
        private void RenderLegend (HighchartsConfig config, Report report, bool isSeparated)
        {
            var labelFormat = FormatUtility.GetJsFormatFunction(report, ChartField.Label, TableCollection.Source, ReportOutputOptions.Default);

            var showLegend = Utility.GetBool(GetChartProperty(report, "ShowLegend"));
            var legendPosition = (string)GetChartProperty(report, "LegendPosition");
            
            Layouts listLayout;
            HorizontalAligns legendAlign;
            VerticalAligns verticalAlign;
			switch (legendPosition)
            {
                case "Left":
                    listLayout = Layouts.Vertical;
                    legendAlign = HorizontalAligns.Left;
                    verticalAlign = VerticalAligns.Middle;
					break;
				case "Right":
                    listLayout = Layouts.Vertical;
					legendAlign = HorizontalAligns.Right;
					verticalAlign = VerticalAligns.Middle;
					break;
				case "Top":
                    listLayout = Layouts.Horizontal;
					legendAlign = HorizontalAligns.Center;
					verticalAlign = VerticalAligns.Top;
					break;
				case "Bottom":
                    listLayout = Layouts.Horizontal;
					legendAlign = HorizontalAligns.Center;
					verticalAlign = VerticalAligns.Bottom;
					break;
				default:
                    listLayout = Layouts.Horizontal;
					legendAlign = HorizontalAligns.Center;
					verticalAlign = VerticalAligns.Bottom;
					break;
			}

            var legend = new Legend
            {
                Enabled = showLegend,
                Layout = listLayout,
                Align = legendAlign,
				VerticalAlign = verticalAlign
			};

			// Separated charts with a bottom legend have the legend moved down 35 pixels.
			if (isSeparated && verticalAlign == VerticalAligns.Bottom)
			{
				legend.Y = 35;
			}

			var legendFormatter =
				string.Format(@"function() {{ return ((this.name != '{0}') ? ({1})(this.name) : this.name); }}", ManagedResources.Instance["Other"], labelFormat);
			
			legend.LabelFormatter = legendFormatter;
            config.SetLegend(legend);
        }

        /// <summary>
        /// Compares two chart points by value, then by index.
        /// </summary>
        /// <param name="x">The first chart point which compared with.</param>
        /// <param name="y">The second chart point which compared with.</param>
        /// <returns>A signed number that indicates the relative order of the chart points.</returns>
        private static int ComparePoints(ChartPoint x, ChartPoint y)
        {
            var result = x.Value.CompareTo(y.Value);
            return result == 0 ? x.Index.CompareTo(y.Index) : result;
        }

        /// <summary>
        /// Creates a pie series with all points expanded.
        /// </summary>
        /// <param name="report">An object representing report.</param>
        /// <param name="seriesName">The name of the series.</param>
        /// <param name="seriesPieItems">An object representing series item(s) (i.e. pie chart value(s)).</param>
        /// <param name="combineBottomFlag">A flag that indicates whether category combining has been done.</param>
        /// <returns>A pie series.</returns>
        private Series CreatePieSeries(Report report, string seriesName, List<SeriesPieItem> seriesPieItems, out bool combineBottomFlag)
        {
            combineBottomFlag = false;
            var singleSeries = new Series { Name = seriesName };
            var points = new List<ChartPoint>();

            var sortedPoints = new ChartPoint[seriesPieItems.Count];

            // The total uses absolute values, so negative values also count toward the combine
            // threshold.
            double total = 0;
            for (var i = 0; i < seriesPieItems.Count; i++)
            {
                var seriesPieItem = seriesPieItems[i];
                var point = new ChartPoint
                {
                    Index = i,
                    Label = seriesPieItem.Label,
                    Value = seriesPieItem.Value,
                };
                sortedPoints[i] = point;
                points.Add(point);
                total += Math.Abs(seriesPieItem.Value);
            }

            var combinePercent = Utility.GetDouble(GetChartProperty(report, "CombineBottom"), -1);
            if (combinePercent > 0)
            {
                double targetCombineTotal = Math.Abs(combinePercent * total / 100.0);
                double combineTotal = 0;
                double combined = 0;
                // Only the sorted copy is reordered; points keeps the original order, so
                // point.Index still addresses the matching entry in points.
                Array.Sort(sortedPoints, ComparePoints);
                foreach (var point in sortedPoints)
                {
                    combineTotal += Math.Abs(point.Value);
                    // Merging goes from the smallest slice upward. Because combineTotal keeps
                    // growing, once it passes the target no later point can be merged.
                    if (combineTotal <= targetCombineTotal)
                    {
                        combined = combineTotal;
                        // Merged points are set to zero, and zero-valued points are left out of
                        // the drawn series below.
                        points[point.Index].Value = 0;
                    }
                }

                if (combined > 0)
                {
                    // The "Other" point goes last, which the drill-through click script relies on
                    // when it skips the final point.
                    var other = new ChartPoint
                    {
                        Index = points.Count,
                        Label = ManagedResources.Instance["Other"],
                        Value = combined,
                    };
                    points.Add(other);
                    combineBottomFlag = true;
                }
            }

            var explodeLargestSlice = Utility.GetBool(GetChartProperty(report, "ExplodeLargestSlice"));
            var largestSliceIndex = -1;
            var largestSliceValue = double.MinValue;
            var chartPoints = new List<Point>();

            foreach (var point in points)
            {
                // Points with zero or negative values are not drawn, so negative data never shows
                // as a slice.
                if (point.Value > 0)
                {
                    var highChartsPoint = new Point()
                    {
                        Name = point.Label,
                        Y = point.Value,
                    };

                    chartPoints.Add(highChartsPoint);
                }

                // largestSliceIndex is the index in chartPoints of the point just added. A larger
                // point that was not added (value 0 or less) cannot pass this test after a
                // positive one.
                if (explodeLargestSlice && point.Value > largestSliceValue)
                {
                    largestSliceValue = point.Value;
                    largestSliceIndex = chartPoints.Count - 1;
                }
            }

            if (explodeLargestSlice && largestSliceIndex >= 0)
            {
                chartPoints[largestSliceIndex].Sliced = true;
            }

            singleSeries.Data = new Data(chartPoints.ToArray());
            return singleSeries;
        }

        /// <summary>
        /// Gets a chart's width.
        /// </summary>
        /// <param name="report">An object representing a report.</param>
        /// <returns>A chart's width.</returns>
        protected override int GetActualWidth (Report report)
        {
            if (!this.DataGenerator.ContainsSeparator)
            {
                return base.GetActualWidth(report);
            }

            int adjustedWidth;
            if (report.IsRenderingToPicture)
            {
                // Separated charts use a fixed base width (400 for PDF pictures, 350 for other
                // pictures, 532 on screen) scaled by the Scale property.
                adjustedWidth = report.IsPdfPrint ? 400 : 350;
            }
            else
            {
                adjustedWidth = 532;
            }

            return Convert.ToInt32(adjustedWidth * GetScaleValue(report));
        }

        /// <summary>
        /// Gets a chart's height.
        /// </summary>
        /// <param name="report">An object representing a report.</param>
        /// <returns>A chart's height.</returns>
		protected override int GetActualHeight(Report report)
		{
			if (!this.DataGenerator.ContainsSeparator)
			{
				return base.GetActualHeight(report);
			}

			// Separated charts use a fixed base height of 300, scaled the same way as the width.
			return Convert.ToInt32(300 * GetScaleValue(report));
		}

        /// <summary>
        /// Creates a new pie chart data generator.
        /// </summary>
        /// <returns>A new pie chart data generator.</returns>
        public override ChartDataGeneratorBase CreateDataGenerator()
        {
            return new PieChartDataGenerator();
        }

        /// <summary>
        /// Renders a pie chart as a control.
        /// </summary>
        /// <param name="report">An object representing a report.</param>
        /// <param name="mwSet">The report parameter name-value collection.</param>
        /// <returns>A control representing a pie chart.</returns>
        public override Control Render(Report report, string mwSet)
        {
            List<bool> combineBottomFlags;
            var seriesList = CreateSeriesList(report, out combineBottomFlags);

            if (!DataGenerator.ContainsSeparator)
            {
                // Without a separator exactly one series is expected, so only the first combine
                // flag is used.
                return RenderSinglePieChart(report, seriesList, combineBottomFlags[0], mwSet);
            }

            return RenderSeparatedPieChart(report, seriesList, combineBottomFlags, mwSet);
        }
    }
}
