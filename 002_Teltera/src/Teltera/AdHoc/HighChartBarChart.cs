/*
 * Builds a Highcharts bar or column chart configuration from a report and its bar-chart data
 * generator, with optional spline or area line series and an optional cumulative-percentage pareto
 * line. Render drives a fixed sequence: it initializes the chart, checks and escapes the
 * generator's labels and series names, and sets plot options, title, credits, legend and x-axis.
 * It then builds the value, line and pareto series; each group adds its own y-axis only when it
 * produced series, and that order fixes the axis indexes the series refer to. One HashSet of
 * names, passed through the series builders, keeps every series name unique. Client-side behaviour
 * such as tooltips, legend labels, drilldown clicks and point colours is emitted as JavaScript
 * source text inside the configuration.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Linq;
using Teltera.Web.UI.HighCharts;
using Teltera.Web.UI.HighCharts.Options;
using Teltera.Web.UI.HighCharts.Helpers;
using Teltera.Web.UI.HighCharts.Enums;

namespace Teltera.AdHoc
{
    /// <summary>
    /// Chart type whose Render requires the inherited DataGenerator to be a BarChartDataGenerator,
    /// as supplied by CreateDataGenerator; the constructor registers the designer properties that
    /// the render methods read back by key.
    /// </summary>
    [Serializable]
    public class HighChartBarChart : HighChart
    {
        // creates empty chart
        private BarChart InitializeChart(Report report, bool useAnimation)
        {
            // The stored "Horizontal" property value is converted by Utility.GetBool and passed to
            // BarChart to choose the orientation.
            bool isHorizontal = Utility.GetBool(GetChartProperty(report, "Horizontal"));

            int width = GetActualWidth(report);
            int height = GetActualHeight(report);

            var result = new BarChart(width, height, isHorizontal)
            {
                RepresentedChartProperties = report.ChartProperties,
                IsDashboard = report.ParentReportSet.IsDashBoard
            };

            // Animation is set only when the chart options carry none yet, so a value already
            // present is kept; useAnimation arrives false for PDF and picture output.
            var c = result.ChartOptions.GetChart();
            c.ForceSize = this.ForceSize;
            if (c.Animation == null)
                c.Animation = new Teltera.Web.UI.HighCharts.Helpers.Animation(useAnimation);

            return result;
        }

        private void PrepareLabels(BarChartDataGenerator dataGenerator)
        {
            for (int i = 0; i < dataGenerator.Labels.Count; ++i)
            {
                var label = dataGenerator.Labels[i];
                if (label == null) continue;
                // String labels get single quotes backslash-escaped for use inside single-quoted
                // JavaScript, e.g. O'Neil becomes O\'Neil. Any other non-null label is replaced by
                // its ToString text, so afterwards every non-null entry is a string, which the
                // later Labels.ToArray(typeof(string)) calls depend on.
                dataGenerator.Labels[i] = (label as string)?.Replace("'", @"\'") ?? label.ToString();
            }
        }

        private void PrepareDataArray(BarChartDataGenerator dataGenerator)
        {
            if (dataGenerator.ContainsColumn(ChartField.Value))
            {
                foreach (var barData in dataGenerator.BarDataArray(ChartField.Value))
                {
                    // Series names receive the same quote escaping; these escaped names are what
                    // PrepareSeriesName later checks for duplicates.
                    barData.BarName = barData.BarName.Replace("'", @"\'");
                }
            }
            if (dataGenerator.ContainsColumn(ChartField.LineValue))
            {
                foreach (var barData in dataGenerator.BarDataArray(ChartField.LineValue))
                {
                    barData.BarName = barData.BarName.Replace("'", @"\'");
                }
            }
        }

        private BarChartDataGenerator GetBarChartDataGenerator()
        {
            // A missing generator, or one of another type, ends rendering with
            // NullReferenceException.
            var dataGenerator = DataGenerator as BarChartDataGenerator;
            if (dataGenerator == null)
                throw new NullReferenceException();

            // More labels than AdHocSettings.ChartLimit aborts with TooManyChartItemsException
            // before any data is changed.
            if (dataGenerator.Labels.Count > AdHocSettings.ChartLimit)
            {
                throw new TooManyChartItemsException();
            }


            // Both steps rewrite the generator's data in place and are not repeatable: a second
            // pass would escape the quote again, turning O\'Neil into O\\'Neil, so this method
            // must run once per data set.
            PrepareLabels(dataGenerator);
            PrepareDataArray(dataGenerator);
            return dataGenerator;
        }

        private void SetOptions(HighChartBase chart, Report report, bool useAnimation)
        {
            var config = chart.ChartOptions;
            // With "Stacked" on, column plot options get normal stacking here; CreateValueSeries
            // sets the same stacking on each series' bar options.
            bool isStacked = Utility.GetBool(GetChartProperty(report, "Stacked"));
            var plotOptions = new PlotOptions();
            plotOptions.Bar = new PlotOptionsBar();
            plotOptions.Bar.Animation = new Teltera.Web.UI.HighCharts.Helpers.Animation(useAnimation);
            plotOptions.Column = new PlotOptionsColumn();
            plotOptions.Column.Animation = new Teltera.Web.UI.HighCharts.Helpers.Animation(useAnimation);
            if (isStacked)
            {
                plotOptions.Column.Stacking = Stackings.Normal;
            }
            plotOptions.Spline = new PlotOptionsSpline();
            plotOptions.Spline.Animation = new Teltera.Web.UI.HighCharts.Helpers.Animation(useAnimation);

            plotOptions.Bar.DataLabels = new PlotOptionsBarDataLabels();
            // The label style is only set for a positive configured width; for example, 120
            // produces width:'120'.
            if (AdHocSettings.HighChartLabelWidth > 0)
            {
                plotOptions.Bar.DataLabels.Style = "width:'" + AdHocSettings.HighChartLabelWidth + "'";
            }

            // Doubled braces survive string.Format as literal JavaScript braces, and {0} receives
            // the drilldown script. The handler does nothing for points whose category is empty,
            // blank or '(NULL)'.
            const string click =
@"
					function(event) {{
						var ddk =  event.point.category;
						if (!ddk || ddk.trim() == '' || ddk == '(NULL)')
							return;
						var win=window.open('{0}', '_blank');
						win.focus();
					}}";
            // The returned script's {0} is filled with a fragment that closes the surrounding
            // JavaScript string literal, inserts the clicked category URI-encoded twice, and
            // reopens the literal, so the target URL carries the category at that spot.
            var effectScript = ApplyTargetReport(report, chart);
            if (effectScript != null)
            {
                var script = string.Format(effectScript.Script, @"' + encodeURIComponent(encodeURIComponent(ddk)) + '");
                if (plotOptions.Column == null)
                    plotOptions.Column = new PlotOptionsColumn();
                // Column and bar options receive the same pointer cursor and click handler, so
                // drilldown works in either orientation.
                plotOptions.Column.Cursor = Cursors.Pointer;
                plotOptions.Column.Events = new PlotOptionsColumnEvents();
                plotOptions.Column.Events.Click = string.Format(click, script);
                if (plotOptions.Bar == null)
                    plotOptions.Bar = new PlotOptionsBar();
                plotOptions.Bar.Cursor = Cursors.Pointer;
                plotOptions.Bar.Events = new PlotOptionsBarEvents();
                plotOptions.Bar.Events.Click = string.Format(click, script);
            }

            // Plot options are applied as a single object after all of their parts have been
            // filled in.
            config.SetPlotOptions(plotOptions);
        }

        private void RenderTitle(HighchartsConfig config)
        {
            var title = new Title();
            title.Text = "";
            config.SetTitle(title);
        }

        private void RenderCredits(HighchartsConfig config)
        {
            var credits = new Credits();
            // Credits are switched off.
            credits.Enabled = false;
            config.SetCredits(credits);
        }

        private void RenderTooltip(HighchartsConfig config, Report report)
        {
            // Each call yields a JavaScript function expression that the formatter below invokes
            // inline: the label format for x values, the value format for bars, the line-value
            // format for lines, and the separator format for series names.
            string format1 = FormatUtility.GetJsFormatFunction(report, ChartField.Label, TableCollection.Source, ReportOutputOptions.Default);
            string format2 = FormatUtility.GetJsFormatFunction(report, ChartField.Value, TableCollection.Source, ReportOutputOptions.Default);
            string seriesLabelFormat = FormatUtility.GetJsFormatFunction(report, ChartField.Separator, TableCollection.Source, ReportOutputOptions.Default);
            string lineFormat2 = FormatUtility.GetJsFormatFunction(report, ChartField.LineValue, TableCollection.Source, ReportOutputOptions.Default);

            var tooltip = new Tooltip();
            tooltip.Shared = true;
            tooltip.UseHTML = true;
            // Parts of the tooltip body: {4} becomes '' when the data has a separator, and
            // otherwise the title of the point's y-axis. A name with 'pareto' past index 1 gets
            // '%' added to its value and its last 7 characters (" pareto") cut before formatting.
            // A name with '_' past index 0 is split there, so "Sales_2" shows formatted "Sales"
            // plus "_2". Points whose shapeType is not 'rect' use the line-value format.
            var formatter = string.Format(
            @"
				var label = this.x;
				if (!label || label == ' ') label = '\u00A0'; /*nbsp*/
				html = [label ? ({0})(label) : this.x ];
				for(var i = 0; i < this.points.length; ++i) {{
					var value = this.points[i].point.y;
					var seriesName = this.points[i].series.name;
					var underscoreIndex = seriesName.indexOf('_');
					var title = {4};
					var isPareto = seriesName.indexOf('pareto') > 1;
					var isLineValue = this.points[i].point.shapeType != 'rect';
					var isRepeatLineValue = underscoreIndex > 0;
					if(isPareto) {{ value += '%'; }}
					else if(isLineValue) {{ value = ({1})(value) }}
					else {{ value = ({2})(value) }}
					var suffix = isPareto ? ' pareto' : (isRepeatLineValue ? seriesName.substr(underscoreIndex) : '');
					var label = isPareto ? seriesName.substr(0, seriesName.length - 7) : (isRepeatLineValue ? seriesName.substr(0, underscoreIndex) : title || seriesName);
					html.push('<span style=""color: ' + this.points[i].series.color + ';"">\u25CF</span><span> ' + ({3})(label) + suffix + ': </span><b>' + value + '</b>');
				}}
			", format1, lineFormat2, format2, seriesLabelFormat, DataGenerator.ContainsSeparator ? "''" : "this.points[i].series.yAxis.userOptions.title.text");
            // The body is handed to the inherited GetTooltipFormatter together with the config;
            // the tooltip is shared, so one box lists every series at that x.
            tooltip.Formatter = GetTooltipFormatter(config, formatter);

            config.SetTooltip(tooltip);
        }

        private void RenderLegend(HighchartsConfig config, Report report)
        {
            bool isMultiSeries = ((BarChartDataGenerator)DataGenerator).IsMultiSeries;
            // showLegend needs the ShowLegend property together with either several series or a
            // separator. Legend.Enabled below also requires a separator, so several series without
            // one still produce no legend.
            bool showLegend = Utility.GetBool(GetChartProperty(report, "ShowLegend")) && (isMultiSeries || DataGenerator.ContainsSeparator);
            string seriesLabelFormat = FormatUtility.GetJsFormatFunction(report, ChartField.Separator, TableCollection.Source, ReportOutputOptions.Default);

            string legendPosition = (string)GetChartProperty(report, "LegendPosition");
            Layouts layout;
            HorizontalAligns align;
            VerticalAligns verticalAlign;
            // Any value other than the four names, including null, falls back to the same layout
            // as "Bottom".
            switch (legendPosition)
            {
                case "Left":
                    layout = Layouts.Vertical;
                    align = HorizontalAligns.Left;
                    verticalAlign = VerticalAligns.Middle;
                    break;
                case "Right":
                    layout = Layouts.Vertical;
                    align = HorizontalAligns.Right;
                    verticalAlign = VerticalAligns.Middle;
                    break;
                case "Top":
                    layout = Layouts.Horizontal;
                    align = HorizontalAligns.Center;
                    verticalAlign = VerticalAligns.Top;
                    break;
                case "Bottom":
                    layout = Layouts.Horizontal;
                    align = HorizontalAligns.Center;
                    verticalAlign = VerticalAligns.Bottom;
                    break;
                default:
                    layout = Layouts.Horizontal;
                    align = HorizontalAligns.Center;
                    verticalAlign = VerticalAligns.Bottom;
                    break;
            }

            var legend = new Legend();
            legend.Align = align;
            legend.VerticalAlign = verticalAlign;
            legend.Layout = layout;
            legend.Enabled = DataGenerator.ContainsSeparator && showLegend;
            // The label formatter strips the same " pareto" and "_n" suffixes as the tooltip,
            // formats the base name, then appends the suffix again; for example "East pareto"
            // becomes the formatted "East" followed by " pareto".
            legend.LabelFormatter = string.Format(
            @"
				function() {{
					var name = this.name;
					var isPareto = name.indexOf('pareto') > 1;
					var isRepeatLineValue = name.indexOf('_') > 0;
					var suffix = isPareto ? ' pareto' : (isRepeatLineValue ? name.substr(name.indexOf('_')) : '');
					name = isPareto ? name.substr(0, name.length - 7) : (isRepeatLineValue ? name.substr(0, name.indexOf('_')) : name);
					return ({0})(name) + suffix;
				}}
			", seriesLabelFormat);

            config.SetLegend(legend);
        }

        private Point[] CreatePoints(BarData barData, int index, string[] labels)
        {
            // we've got diapason by maximum and minimum value and can calculate colors.
            double allMin = Double.PositiveInfinity;
            // NaN values are left out of the min and max; when every value is NaN, both stay
            // infinite and are sent as 0 below.
            double allMax = Double.NegativeInfinity;
            foreach (var v in barData.Values)
                if (!double.IsNaN(v))
                {
                    if (allMin > v)
                        allMin = v;
                    if (allMax < v)
                        allMax = v;
                }

            // Each NaN value gets a Y built from the text "null" instead of a number, and
            // labels[i] requires labels to have at least as many entries as Values.
            List<Point> result = new List<Point>();
            for (int i = 0; i < barData.Values.Length; i++)
            {
                var itemValue = barData.Values[i];
                var datum = new Point();
                if (!double.IsNaN(itemValue))
                    datum.Y = (Number)itemValue;
                else
                    datum.Y = (Number)"null";
                datum.DataLabels = labels[i];
                // The color is a JavaScript call, getColor(max, min, value, seriesIndex). For
                // series 0 with values [2, NaN, 8], the first point gets getColor(8, 2, 2, 0) and
                // the NaN point gets getColor(8, 2, 0, 0).
                datum.Color = string.Format("getColor({0}, {1}, {2}, {3})", double.IsInfinity(allMax) ? 0d : allMax, double.IsInfinity(allMin) ? 0d : allMin, double.IsNaN(itemValue) ? 0d : itemValue, index);
                result.Add(datum);
            }
            return result.ToArray();
        }

        // Prepare and return name for series.
        // Add the name to param allSerieNames to check next time
        private string PrepareSeriesName(string seriesName, string fieldDescription, HashSet<string> allSerieNames)
        {
            // name can be null or empty because of separator is not defined or no data
            if (string.IsNullOrEmpty(seriesName))
                seriesName = fieldDescription;

            // The counter starts at 2, so repeats of "Sales" become "Sales_2", then "Sales_3". The
            // tooltip and legend split on this underscore.
            int counter = 2;
            var tempName = seriesName;

            while (allSerieNames.Contains(tempName))
            {
                tempName = string.Format("{0}_{1}", seriesName, counter++);
            }

            seriesName = tempName;
            allSerieNames.Add(seriesName);

            // "Default" is reached only when both the bar name and fieldDescription are empty. The
            // empty name has already been added to the set, so a second empty name becomes "_2".
            if (string.IsNullOrEmpty(seriesName))
                seriesName = "Default";
            return seriesName;
        }

        List<Series> CreateValueSeries(BarChartDataGenerator barChartDataGenerator, Report report, HashSet<string> allSerieNames, out bool avoidDecimals)
        {
            bool isStacked = Utility.GetBool(GetChartProperty(report, "Stacked"));
            // hasMultipleValueFields is true for any count of Value bar arrays other than one,
            // including zero.
            bool hasMultipleValueFields = barChartDataGenerator.ContainsColumn(ChartField.Value) && barChartDataGenerator.BarDataArray(ChartField.Value).Length != 1;
            // Labels go through the same PostProcessHighChartLabels hook as the x-axis categories,
            // so point labels stay aligned with categories.
            var labels = ((string[])barChartDataGenerator.Labels.ToArray(typeof(string)));
            labels = AdHocSettings.AdHocConfig.PostProcessHighChartLabels(report, labels);

            // The out parameter is assigned before the early return below, as C# requires on every
            // path.
            avoidDecimals = false;

            List<Series> result = new List<Series>();
            if (!barChartDataGenerator.ContainsColumn(ChartField.Value))
                return result;

            string fieldDescription = "Default";

            // Set format for AxisY. Use "additional" name if has only one field.
            foreach (Field f in report.Fields)
            {
                if (f.Description == ChartField.Value)
                {
                    // Every field is visited and later matches overwrite earlier ones, so
                    // avoidDecimals reflects the last Value field; it is true only for the exact
                    // format "{0:#,0}".
                    avoidDecimals = f.FormatString == "{0:#,0}";
                    
                    // Get 'additional' name only for one field.
                    if (!hasMultipleValueFields)
                        fieldDescription = string.IsNullOrEmpty(f.CalcDescription) ? f.DbColumn.Name : f.CalcDescription;
                }
            }

            var barDataArray = barChartDataGenerator.BarDataArray(ChartField.Value);
            for (int i = 0; i < barDataArray.Length; i++)
            {
                string seriesName = PrepareSeriesName(barDataArray[i].BarName, fieldDescription, allSerieNames);

                Series series = new Series();
                series.Name = seriesName;

                // The loop index i becomes the series index passed to getColor for each point.
                Point[] datas = CreatePoints(barDataArray[i], i, labels);
                series.Data = new Teltera.Web.UI.HighCharts.Helpers.Data(datas);

                // Stacking is also set per series on the bar plot options, matching the column
                // stacking set in SetOptions.
                if (isStacked)
                {
                    series.PlotOptionsBar = new PlotOptionsBar();
                    series.PlotOptionsBar.Stacking = Stackings.Normal;
                }

                result.Add(series);
            }

            return result;
        }

        List<Series> CreateLineSeries(BarChartDataGenerator barChartDataGenerator, Report report, HashSet<string> allSerieNames)
        {
            bool shadeAreaUnderLine = Utility.GetBool(GetChartProperty(report, "ShadeAreaUnderLine"));
            // This counts Value arrays, not LineValue ones, so the line field's description is
            // used when there is exactly one Value array or no Value column at all.
            bool hasMultipleValueFields = barChartDataGenerator.ContainsColumn(ChartField.Value) && barChartDataGenerator.BarDataArray(ChartField.Value).Length != 1;

            List<Series> result = new List<Series>();
            if (!barChartDataGenerator.ContainsColumn(ChartField.LineValue))
                return result;

            // field description is in use if there is only one value field
            string fieldDescription = "Default";
            if (!hasMultipleValueFields)
            {
                foreach (Field f in report.Fields)
                {
                    if (f.Description == ChartField.LineValue)
                        fieldDescription = string.IsNullOrEmpty(f.CalcDescription) ? f.DbColumn.Name : f.CalcDescription;
                }
            }
            
            // BarDataArray is lineValue fields
            var barDataArray = barChartDataGenerator.BarDataArray(ChartField.LineValue);

            // Reverse array for compatibility with AdHoc 5
            for (int i = barDataArray.Length - 1; i > -1; i--)
            {
                // remove NAN values
                for (int j = 0; j < barDataArray[i].Values.Length; j++)
                {
                    // NaN values are overwritten with 0 directly in the generator's arrays, so
                    // lines run through zero instead of breaking, and later readers of the
                    // generator see the zeros.
                    if (double.IsNaN(barDataArray[i].Values[j]))
                        barDataArray[i].Values[j] = 0;
                }

                string seriesName = PrepareSeriesName(barDataArray[i].BarName, fieldDescription, allSerieNames);

                Series series = new Series();
                series.Name = seriesName;
                // The value axis, when present, is index 0 in Render's axis list, which makes the
                // line axis "1"; without bars the line axis is the first axis, "0".
                series.YAxis = barChartDataGenerator.ContainsColumn(ChartField.Value) && barChartDataGenerator.BarDataArray(ChartField.Value).Length > 0 ? "1" : "0";
                // ShadeAreaUnderLine switches the line series from spline to area.
                series.Type = shadeAreaUnderLine ? ChartTypes.Area : ChartTypes.Spline;

                object[] values = new object[barDataArray[i].Values.Length];
                // The doubles are boxed into an object array to build Data from a plain value list
                // rather than Point objects.
                barDataArray[i].Values.CopyTo(values, 0);

                series.Data = new Teltera.Web.UI.HighCharts.Helpers.Data(values);
                result.Add(series);
            }

            return result;
        }

        List<Series> CreateParetoSeries(BarChartDataGenerator barChartDataGenerator, Report report, List<Series> valueSeriesList, bool useAnimation)
        {
            bool isMultiSeries = barChartDataGenerator.IsMultiSeries;
            // Pareto needs the global setting, the report property, and a data set that is not
            // multi-series.
            bool showPareto = AdHocSettings.ShowPareto && Utility.GetBool(GetChartProperty(report, "Pareto")) && !isMultiSeries;
            
            List<Series> result = new List<Series>();
            if (!showPareto) 
                return result;
                                    
            // count all Y values
            double allValuesSum = 0;
            // Each value series produces one pareto series named "<name> pareto", which matches
            // the 'pareto' handling in the tooltip and legend.
            foreach (Series series in valueSeriesList)
            {
                Series resultSeries = new Series();
                // The pareto axis follows Render's order: index 2 after value and line axes, or 1
                // when there are no line series.
                resultSeries.YAxis = barChartDataGenerator.ContainsColumn(ChartField.LineValue) && barChartDataGenerator.BarDataArray(ChartField.LineValue).Length > 0 ? "2" : "1";
                resultSeries.Name = series.Name + " pareto";
                resultSeries.Type = ChartTypes.Spline;
                resultSeries.PlotOptionsSpline = new PlotOptionsSpline();
                resultSeries.PlotOptionsSpline.Animation = new Teltera.Web.UI.HighCharts.Helpers.Animation(useAnimation);

                // allValuesSum is declared before the loop and never reset, so each series'
                // percentages are computed against the running total of that series and all
                // earlier ones.
                if (series.Data != null && series.Data.ArrayData != null)
                    allValuesSum += series.Data.ArrayData.Cast<double>().Sum();

                if (series.Data != null && series.Data.SeriesData != null)
                {
                    foreach (Point p in series.Data.SeriesData)
                    {
                        double val;
                        // Points whose Y cannot be read as a double, such as NaN points, are left
                        // out of both the total and the cumulative list, so the pareto list can be
                        // shorter than the bar data.
                        if (p.Y.HasValue && p.Y.Value.GetValueAsDouble(out val))
                            allValuesSum += val;
                    }
                }

                double currentSum = 0;
                var currentValues = new List<object>();
                if (series.Data != null && series.Data.ArrayData != null)
                {
                    foreach (object val in series.Data.ArrayData)
                    {
                        currentSum += (double)val;
                        // Running percentage of the total: values 50, 30 and 20 (total 100) give
                        // 50, 80 and 100. A zero total gives NaN or infinity, because double
                        // division does not throw.
                        currentValues.Add((double)Math.Round(currentSum * 100 / allValuesSum, 2));
                    }
                }

                if (series.Data != null && series.Data.SeriesData != null)
                {
                    foreach (Point p in series.Data.SeriesData)
                    {
                        double val;
                        if (p.Y.HasValue && p.Y.Value.GetValueAsDouble(out val))
                        {
                            currentSum += val;
                            currentValues.Add((double)Math.Round(currentSum * 100 / allValuesSum, 2));
                        }
                    }
                }

                resultSeries.Data = new Teltera.Web.UI.HighCharts.Helpers.Data(currentValues.ToArray());
                result.Add(resultSeries);
            }

            return result;
        }

        void RenderXAxis(HighchartsConfig config, Report report)
        {
            string format = FormatUtility.GetJsFormatFunction(report, ChartField.Label, TableCollection.Source, ReportOutputOptions.Default);

            var xAxis = new XAxis();
            xAxis.Title = new XAxisTitle();
            // Axis titles pass through Utility.EncodeJsString before being placed in the
            // configuration.
            xAxis.Title.Text = Utility.EncodeJsString((string)GetChartProperty(report, "LabelTitle"), false);
            xAxis.Labels = new XAxisLabels();
            xAxis.Labels.MaxStaggerLines = 3;
            xAxis.Labels.Rotation = 0;
            // Falsy values are returned unformatted; the others go through the label format
            // function.
            xAxis.Labels.Formatter = string.Format("function() {{ var value = this.value; return (value ? ({0})(value) : value); }}", format);

            string[] cats = ((BarChartDataGenerator)DataGenerator).Labels.ToArray(typeof(string)) as string[];
            cats = AdHocSettings.AdHocConfig.PostProcessHighChartLabels(report, cats);
            for (int i = 0; i < cats.Length; i++)
            {
                // Earlier \' escaping is undone first. Then null or empty labels become "", CRLF
                // becomes a space, and backslashes are doubled before quotes are escaped, so a
                // literal backslash cannot merge with an added one: a\b becomes a\\b, while
                // O\'Neil returns to O\'Neil.
                var tmp = cats[i]?.Replace(@"\'", "'");
                if (string.IsNullOrEmpty(tmp))
                    tmp = string.Empty;
                tmp = tmp.Replace("\r\n", " ");
                cats[i] = tmp.Replace(@"\", @"\\").Replace("'", @"\'");
            }
            xAxis.Categories = cats;
            config.SetXAxis(xAxis);
        }

        YAxis CreateValueYAxis(Report report, bool avoidDecimals)
        {
            string format = FormatUtility.GetJsFormatFunction(report, ChartField.Value, TableCollection.Source, ReportOutputOptions.Default);

            YAxis yAxis = new YAxis();
            yAxis.Title = new YAxisTitle();
            yAxis.Title.Text = Utility.EncodeJsString((string)GetChartProperty(report, "ValueTitle"), false);
            yAxis.Labels = new YAxisLabels();
            yAxis.Labels.Enabled = true;
            yAxis.Labels.Formatter = string.Format("function() {{ return ({0})(this.value); }}", format);
            // An integer-only format ("{0:#,0}") turns off fractional tick values on the value
            // axis.
            yAxis.AllowDecimals = !avoidDecimals;

            return yAxis;
        }

        YAxis CreateLineValueYAxis(Report report)
        {
            string rightValueTitle = Utility.EncodeJsString((string)GetChartProperty(report, "RightValueTitle"), false);
            // The line axis draws on the opposite side and uses the line-value format for its
            // labels.
            if (string.IsNullOrEmpty(rightValueTitle))
                rightValueTitle = String.Empty;
            string lineFormat = FormatUtility.GetJsFormatFunction(report, ChartField.LineValue, TableCollection.Source, ReportOutputOptions.Default);

            YAxis yAxis = new YAxis();
            yAxis.Opposite = true;
            yAxis.Title = new YAxisTitle();
            yAxis.Title.Text = rightValueTitle;
            yAxis.Labels = new YAxisLabels();
            yAxis.Labels.Formatter = string.Format("function() {{ return ({0})(this.value); }}", lineFormat);
            return yAxis;
        }

        YAxis CreateParetoYAxis(Report report)
        {
            string rightValueTitle = Utility.EncodeJsString((string)GetChartProperty(report, "RightValueTitle"), false);
            if (string.IsNullOrEmpty(rightValueTitle))
                rightValueTitle = String.Empty;

            YAxis yAxis = new YAxis();
            yAxis.Opposite = true;
            yAxis.Title = new YAxisTitle();
            yAxis.Title.Text = rightValueTitle;
            yAxis.Labels = new YAxisLabels();
            yAxis.Labels.Enabled = true;
            // The pareto axis shows plain percentage labels. It shares RightValueTitle with the
            // line axis, so both right-hand axes show the same title when both exist.
            yAxis.Labels.Format = "{value}%";
            return yAxis;
        }

        public override ChartDataGeneratorBase CreateDataGenerator()
        {
            // This supplies the generator type that GetBarChartDataGenerator later casts
            // DataGenerator to.
            return new BarChartDataGenerator();
        }

        public override Control Render(Report report, string mwSet)
        {
            // Animation is off for PDF printing, for rendering to a picture, or when the parent
            // report set's ChartToPicture volatile option is set.
            bool useAnimation = !report.IsPdfPrint &&
                                !report.IsRenderingToPicture &&
                                !(report.ParentReportSet != null &&
                                  Utility.GetBool(report.ParentReportSet.GetVolatileOption(StandardVolatileOption.ChartToPicture)));

            // Highchart objects
            var barChart = InitializeChart(report, useAnimation);
            var config = barChart.ChartOptions;

            // This step can throw for a wrong generator type or too many labels, and it escapes
            // the generator's data in place.
            BarChartDataGenerator barChartDataGenerator = GetBarChartDataGenerator();

            // Without any Value or LineValue column, the empty result is returned before any
            // options are built.
            if (!barChartDataGenerator.ContainsColumn(ChartField.Value) && !barChartDataGenerator.ContainsColumn(ChartField.LineValue))
            {
                return CreateZeroChartResult();
            }

            SetOptions(barChart, report, useAnimation);
            RenderTitle(config);
            RenderCredits(config);
            RenderLegend(config, report);
            RenderXAxis(config, report);

            // Create series objects for chart
            List<Series> valueSeries = new List<Series>();
            // One shared name set makes line series names unique against bar names too.
            HashSet<string> allSerieNames = new HashSet<string>();
            // Axes are added in the order value, line, pareto; the YAxis index strings set in
            // CreateLineSeries and CreateParetoSeries depend on this order.
            List<YAxis> yAxises = new List<YAxis>();

            // Create bars and Value Y-Axis
            bool avoidDecimals;
            List<Series> barValueSeries = CreateValueSeries(barChartDataGenerator, report, allSerieNames, out avoidDecimals);
            if (barValueSeries.Count > 0)
            {
                valueSeries.AddRange(barValueSeries);
                YAxis yAxis1 = CreateValueYAxis(report, avoidDecimals);
                yAxises.Add(yAxis1);
            }
            // Create lines and Value Y-Axis
            var lineValueSeries = CreateLineSeries(barChartDataGenerator, report, allSerieNames);
            if (lineValueSeries.Count > 0)
            {
                valueSeries.AddRange(lineValueSeries);
                YAxis yAxis2 = CreateLineValueYAxis(report);
                yAxises.Add(yAxis2);
            }
            // Create pareto and Value Y-Axis
            var paretoSeries = CreateParetoSeries(barChartDataGenerator, report, barValueSeries, useAnimation);
            if (paretoSeries.Count > 0)
            {
                valueSeries.AddRange(paretoSeries);
                YAxis yAxis3 = CreateParetoYAxis(report);
                yAxises.Add(yAxis3);
            }

            config.SetSeries(valueSeries.ToArray());
            config.SetYAxis(yAxises.ToArray());

            // The tooltip is rendered after the series and axes have been set on the config.
            RenderTooltip(config, report);

            // Picture rendering passes the finished chart to RenderAsPicture; otherwise the chart
            // control itself is returned.
            if (!report.IsRenderingToPicture)
                return barChart;
            else
                return RenderAsPicture(barChart, report, mwSet);
        }

        [Obsolete]
        public void FillConfig(Report report, HighChartBase chart)
        { }

        public HighChartBarChart()
        {
            // Property keys registered here must match the strings the render methods pass to
            // GetChartProperty, such as "Stacked" and "LegendPosition".
            Name = ManagedResources.Instance["Bar"];

            Properties.Add("ShowLegend",
                new CheckBoxChartProperty(false, ManagedResources.Instance["ShowLegend"], true));

            var legendPositions = new System.Collections.Specialized.NameValueCollection();
            legendPositions.Add("Left", ManagedResources.Instance["Left"]);
            legendPositions.Add("Right", ManagedResources.Instance["Right"]);
            legendPositions.Add("Top", ManagedResources.Instance["Top"]);
            legendPositions.Add("Bottom", ManagedResources.Instance["Bottom"]);
            Properties.Add("LegendPosition",
                new DropdownChartProperty("Bottom", ManagedResources.Instance["LegendPosition"],
                    legendPositions));
            // The Pareto property exists only while AdHocSettings.ShowPareto is on, and
            // CreateParetoSeries checks the same setting again.
            if (AdHocSettings.ShowPareto)
            {
                Properties.Add("Pareto",
                    new CheckBoxChartProperty(false, ManagedResources.Instance["ShowPareto"], "teltera.pages.designer.ChartParetoCheckBox_OnChange(this)"));
            }

            Properties.Add("Stacked",
                new CheckBoxChartProperty(false, ManagedResources.Instance["Stacked"]));

            // The third argument is client-side JavaScript run when the checkbox changes.
            Properties.Add("Horizontal",
                new CheckBoxChartProperty(false, ManagedResources.Instance["Horizontal"], "teltera.pages.designer.ChartHorizontalCheckBox_OnChange(this)"));

            Properties.Add("ShadeAreaUnderLine",
                new CheckBoxChartProperty(false, ManagedResources.Instance["ShadeAreaUnderLine"]));

            // Each title caption embeds two named spans with alternative side names, the second
            // hidden by inline style.
            Properties.Add("LabelTitle",
                new TextboxChartProperty("", string.Format("{0}&nbsp;(<span name=\"ChartLabelTitleBottom\">{1}</span><span name=\"ChartLabelTitleLeft\" style=\"display: none;\">{2}</span>)", ManagedResources.Instance["LabelTitle"], ManagedResources.Instance["Bottom"], ManagedResources.Instance["Left"])));

            Properties.Add("ValueTitle",
                new TextboxChartProperty("", string.Format("{0}&nbsp;(<span name=\"ChartValueTitleLeft\">{1}</span><span name=\"ChartValueTitleBottom\" style=\"display: none;\">{2}</span>)", ManagedResources.Instance["ValueTitle"], ManagedResources.Instance["Left"], ManagedResources.Instance["Bottom"])));

            Properties.Add("RightValueTitle",
                new TextboxChartProperty("", string.Format("{0}&nbsp;(<span name=\"ChartRightValueTitleRight\">{1}</span><span name=\"ChartRightValueTitleTop\" style=\"display: none;\">{2}</span>)", ManagedResources.Instance["ValueTitle"], ManagedResources.Instance["Right"], ManagedResources.Instance["Top"])));

            Properties.Add("Scale",
                new TextboxChartProperty("", ManagedResources.Instance["ScalePercent"]));

            Properties.Add("TargetReport",
               new TargetReportChartProperty(ManagedResources.Instance["TargetReport"]));
        }
    }
}
