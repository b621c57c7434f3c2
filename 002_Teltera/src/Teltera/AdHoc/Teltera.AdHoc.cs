/*
 * Renders two kinds of ad hoc report chart, a plot chart and a trend chart, onto a Dundas web
 * chart control. Each class registers its user-editable options in its constructor and supplies
 * its own data generator from CreateDataGenerator. DrawChart casts DataGenerator back to that
 * generator type and reads the same option keys through GetChartProperty. It then sizes the chart,
 * builds one series per data set and writes alt text that lists every point. The plot chart binds
 * each PlotData item as a point or line series; the trend chart first turns grouped labels into
 * dates, merges repeated weeks and drops blank labels, then binds area series.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Globalization;
using System.Web;
using Dundas.Charting.WebControl;

namespace Teltera.AdHoc
{
	/// <summary>
	/// DundasPlotChart wrapper.
	/// </summary>
    [Serializable]
	public class DundasPlotChart : DundasChart
	{
        /// <summary>
        /// Creates the chart's data generator.
        /// </summary>
        /// <returns></returns>
        public override ChartDataGeneratorBase CreateDataGenerator()
        {
            // DrawChart casts DataGenerator to this type, so the two must stay in step.
            return new PlotChartDataGenerator();
        }

        /// <summary>
        /// Draws the specified chart using the given report, chart control, and alt text.
        /// </summary>
        /// <param name="report">The report.</param>
        /// <param name="chart">The chart.</param>
        /// <param name="altText">The alt text.</param>
        protected override void DrawChart(Report report, Dundas.Charting.WebControl.Chart chart, out string altText)
        {
            // The option is compared as text, so a boxed bool true and the string "true" both
            // enable it.
            var autoScale = GetChartProperty(report, "Auto-Scale").ToString().ToLowerInvariant() == "true";
            // Plots with more than 1000 labels are refused before any chart setup happens.
            if (((PlotChartDataGenerator)DataGenerator).Labels.Count > 1000)
            {
                throw new TooManyChartItemsException();
            }

            chart.Palette = Dundas.Charting.WebControl.ChartColorPalette.EarthTones;
            // Scale is free text such as "50%, 80". Spaces are removed, the text is split on
            // commas, one trailing % is stripped from each part, and parts that are not integers
            // are dropped. Only the first number is applied.
            var scale = (string)GetChartProperty(report, "Scale");
            if (!string.IsNullOrEmpty(scale))
            {
                scale = scale.Replace(" ", "");
                var scales = scale.Split(',');
                var strValues = new List<string>();
                foreach (var sc in scales)
                {
                    var newVal = sc;
                    if (newVal.EndsWith("%"))
                    {
                        newVal = newVal.Substring(0, newVal.Length - 1);
                    }
                    strValues.Add(newVal);
                }
                var values = new List<int>();
                for (var i = 0; i < strValues.Count; i++)
                {
                    int val;
                    if (int.TryParse(strValues[i], out val))
                    {
                        values.Add(val);
                    }
                }
                if (values.Count > 0)
                {
                    // The factor is applied to the chart's current size. For example, a 400 pixel
                    // high chart with Scale "50%" becomes 400 * 50 / 100 = 200.
                    chart.Height = (int)Math.Round(chart.Height.Value * values[0] / 100);
                    chart.Width = (int)Math.Round(chart.Width.Value * values[0] / 100);
                }
            }

            // These values are applied after Scale, so when both are valid they override any
            // scaling.
            object setWidthProp = GetChartProperty(report, "SetWidth");
            object setHeightProp = GetChartProperty(report, "SetHeight");

            if (setWidthProp != null && setHeightProp != null)
            {
                int setWidth;
                try
                {
                    // This is an unboxing cast, so any value that is not a boxed int throws here
                    // and becomes -1. That skips the resize below.
                    setWidth = (int)setWidthProp;
                }
                catch
                {
                    setWidth = -1;
                }
                int setHeight;
                try
                {
                    setHeight = (int)setHeightProp;
                }
                catch
                {
                    setHeight = -1;
                }
                // A margin is taken off each side. SetWidth 800 and SetHeight 600 give a 750 by
                // 520 chart.
                if (setWidth > 0 && setHeight > 0)
                {
                    chart.Width = setWidth - 50;
                    chart.Height = setHeight - 80;
                }
            }

            // Both casts throw if the property value is null or not a bool.
            bool showLegend = (bool)GetChartProperty(report, "ShowLegend");
            bool connect = (bool)GetChartProperty(report, "Connect");

            PlotData[] plotData = ((PlotChartDataGenerator)DataGenerator).PlotData;
            int count = plotData.Length;

            // Empty string X values are replaced with a single space before binding. Non-string X
            // values are left as they are.
            for (int i = 0; i < plotData.Length; i++)
            {
                for (var j = 0; j < plotData[i].X.Length; j++)
                {
                    if (plotData[i].X[j] is string)
                    {
                        if (String.IsNullOrEmpty((string)plotData[i].X[j]))
                        {
                            plotData[i].X[j] = " ";
                        }
                    }
                }
            }

            chart.ChartAreas.Add("Default");
            Dundas.Charting.WebControl.ChartArea chartArea = chart.ChartAreas["Default"];

            // With auto-scale on, both Y axes may start above zero and fit the data range.
            if (autoScale)
            {
                chartArea.AxisY.StartFromZero = false;
                chartArea.AxisY2.StartFromZero = false;
            }

            // The exact-name list and the lower-case list are kept in parallel so that repeated
            // names get unique suffixes. For example, "Sales", "Sales", "sales" become "Sales",
            // "Sales_2", "sales_3", because "sales_2" is already taken without regard to case.
            var seriesNames = new List<string>();
            var seriesNamesLower = new List<string>();
            for (int i = 0; i < count; i++)
            {
                string ssName = plotData[i].PlotName;
                if (seriesNames.Contains(ssName))
                {
                    int k = 2;
                    while (seriesNames.Contains(string.Format("{0}_{1}", ssName, k)))
                    {
                        k++;
                    }
                    ssName = string.Format("{0}_{1}", ssName, k);
                }
                else if (seriesNamesLower.Contains(ssName.ToLowerInvariant()))
                {
                    int k = 2;
                    while (seriesNamesLower.Contains(string.Format("{0}_{1}", ssName.ToLowerInvariant(), k)))
                    {
                        k++;
                    }
                    ssName = string.Format("{0}_{1}", ssName, k);
                }
                seriesNames.Add(ssName);
                seriesNamesLower.Add(ssName.ToLowerInvariant());
                // The "Default" substitution happens after the name is recorded, so the lists hold
                // the empty name, not "Default".
                if (ssName == "")
                    ssName = "Default";
                var series = chart.Series.Add(ssName);
                // With value labels on, smart labels hide values that would overlap. The format
                // falls back to an empty string when ValueFormat is null.
                var showValues = (bool)GetChartProperty(report, "ShowValueLabels");
                if (showValues)
                {
                    series.ShowLabelAsValue = true;
                    series.LabelFormat = ValueFormat ?? "";
                    series.SmartLabels.Enabled = true;
                    series.SmartLabels.HideOverlapped = true;
                }

                if (ValueFormat != null)
                {
                    chartArea.AxisY.LabelStyle.Format = ValueFormat;
                }

                chartArea.AxisX.LabelStyle.ShowEndLabels = true;

                // Each PlotData item supplies its own X array and a single Y array.
                series.Points.DataBindXY(plotData[i].X, new IEnumerable[] { plotData[i].Y });

                try
                {
                    // This runs after every series is added, aligning all series bound so far by
                    // axis label. Any exception it raises is ignored, so drawing continues
                    // unaligned.
                    chart.AlignDataPointsByAxisLabel();
                }
                catch { }

                series.EmptyPointStyle.Color = Color.Transparent;
                // Connect only switches the series type: Line joins the points, Point leaves them
                // as markers.
                if (connect)
                {
                    series.Type = Dundas.Charting.WebControl.SeriesChartType.Line;
                }
                else
                {
                    series.Type = Dundas.Charting.WebControl.SeriesChartType.Point;
                }
                series.ShowInLegend = showLegend;
                series.MarkerStyle = Dundas.Charting.WebControl.MarkerStyle.Square;
            }

            chartArea.AxisX.MajorGrid.LineColor = Color.Transparent;
            chartArea.AxisY.LineColor = Color.Transparent;

            // Each series becomes "Name data:" followed by "label:value" pairs. The last ", " is
            // replaced by a period. For example, a series A with x1=3 and x2=5 gives "A
            // data:\r\nx1:3, x2:5.\r\n".
            altText = "";
            foreach (var series in chart.Series)
            {
                altText += series.Name + " data:\r\n";
                foreach (var point in series.Points)
                {
                    // The decoded label is written back to the point, so the rendered axis label
                    // is decoded too, not just the alt text.
                    point.AxisLabel = HttpUtility.HtmlDecode(point.AxisLabel);
                    altText += point.AxisLabel + ":";
                    altText += point.YValues[0].ToString();
                    altText += ", ";
                }
                altText = altText.Substring(0, altText.Length - 2) + ".";
                altText += "\r\n";
            }

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DundasPlotChart" /> class.
        /// </summary>
        public DundasPlotChart()
        {
            // The keys registered here are the ones DrawChart reads. Auto-Scale defaults to on,
            // and Scale defaults to empty, which means no scaling.
            Name = ManagedResources.Instance["Plot"];
            Properties.Add("ShowLegend", new CheckBoxChartProperty(false, ManagedResources.Instance["ShowLegend"]));
            Properties.Add("Connect", new CheckBoxChartProperty(false, ManagedResources.Instance["Connect"]));
            Properties.Add("ShowValueLabels", new CheckBoxChartProperty(false, ManagedResources.Instance["ShowValueLabels"]));
            Properties.Add("Auto-Scale", new CheckBoxChartProperty(true, ManagedResources.Instance["AutoScale"]));
            Properties.Add("Scale", new TextboxChartProperty("", ManagedResources.Instance["ScalePercent"]));
        }
    }

	/// <summary>
	/// DundasTrendChart wrapper.
	/// </summary>
    [Serializable]
	public class DundasTrendChart : DundasChart
	{
        /// <summary>
        /// Creates the chart data generator.
        /// </summary>
        /// <returns>An instance of TrendChartDataGenerator.</returns>
        public override ChartDataGeneratorBase CreateDataGenerator()
        {
            // DrawChart reads DataGenerator with an "as" cast to this type.
            return new TrendChartDataGenerator();
        }

        /// <summary>
        /// Draws the specified chart using the given report, chart control, and alt text.
        /// </summary>
        /// <param name="report">The report.</param>
        /// <param name="chart">The chart control.</param>
        /// <param name="altText">The alt text.</param>
        protected override void DrawChart(Report report, Dundas.Charting.WebControl.Chart chart, out string altText)
        {
	        // If DataGenerator is some other type, the method returns empty alt text without
	        // drawing anything.
	        TrendChartDataGenerator trendDataGenerator = DataGenerator as TrendChartDataGenerator;
	        bool simpleStyle = GetChartProperty(report, "UseSimpleStyle").ToString().ToLowerInvariant() == "true";

	        if (trendDataGenerator == null)
	        {
		        altText = "";
		        return;
	        }
	        else if (trendDataGenerator.Labels.Count > 500)
	        {
		        // Trends with more than 500 labels are refused.
		        throw new TooManyChartItemsException();
	        }

	        System.Collections.ArrayList labels = trendDataGenerator.Labels;
	        bool showInCurrencyFormat = false;
	        // A missing currency option leaves currency formatting off.
	        object prop = GetChartProperty(report, "ShowValuesInCurrencyFormat");
	        if (prop != null)
	        {
		        showInCurrencyFormat = (bool)prop;
	        }

	        // The aggregate function decides how labels are converted to dates below and which
	        // axis date format is applied at the end.
	        bool groupByYearMonth = trendDataGenerator.FunctionKey == StandardAggregateFunctionKey.GROUP_BY_YEAR_AND_MONTH;
	        bool groupByYearMonthName = trendDataGenerator.FunctionKey == StandardAggregateFunctionKey.GROUP_BY_YEAR_AND_MONTH_NAME;
	        bool groupByMonthNames = trendDataGenerator.FunctionKey == StandardAggregateFunctionKey.GROUP_BY_MONTH_NAME;
	        string legendPos = (string)GetChartProperty(report, "LegendPosition");

	        Dundas.Charting.WebControl.LegendDocking legendDockingPosition;
	        // An unknown or null position falls back to Bottom, the same as the constructor's
	        // default.
	        switch (legendPos)
	        {
		        case "Left":
			        legendDockingPosition = Dundas.Charting.WebControl.LegendDocking.Left;
			        break;
		        case "Right":
			        legendDockingPosition = Dundas.Charting.WebControl.LegendDocking.Right;
			        break;
		        case "Top":
			        legendDockingPosition = Dundas.Charting.WebControl.LegendDocking.Top;
			        break;
		        case "Bottom":
			        legendDockingPosition = Dundas.Charting.WebControl.LegendDocking.Bottom;
			        break;
		        default:
			        legendDockingPosition = Dundas.Charting.WebControl.LegendDocking.Bottom;
			        break;
	        }

            chart.Palette = Dundas.Charting.WebControl.ChartColorPalette.EarthTones;
            chart.ChartAreas.Add("Default");
            Dundas.Charting.WebControl.ChartArea chartArea = chart.ChartAreas["Default"];

            // This applies only to the legends the chart already holds at this point.
            foreach (Dundas.Charting.WebControl.Legend legend in chart.Legends)
            {
                legend.Docking = legendDockingPosition;
                legend.Alignment = StringAlignment.Center;
            }

            // Same Scale handling as the plot chart: only the first integer in the comma-separated
            // text is used as a percentage.
            var scale = (string)GetChartProperty(report, "Scale");
            if (!string.IsNullOrEmpty(scale))
            {
                scale = scale.Replace(" ", "");
                var scales = scale.Split(',');
                var strValues = new List<string>();
                foreach (var sc in scales)
                {
                    var newVal = sc;
                    if (newVal.EndsWith("%"))
                    {
                        newVal = newVal.Substring(0, newVal.Length - 1);
                    }
                    strValues.Add(newVal);
                }
                var values = new List<int>();
                for (var i = 0; i < strValues.Count; i++)
                {
                    int val;
                    if (int.TryParse(strValues[i], out val))
                    {
                        values.Add(val);
                    }
                }
                if (values.Count > 0)
                {
                    chart.Height = (int)Math.Round(chart.Height.Value * values[0] / 100);
                    chart.Width = (int)Math.Round(chart.Width.Value * values[0] / 100);
                }
            }

            // As in the plot chart, valid SetWidth and SetHeight values override Scale and take 50
            // and 80 pixels off.
            object setWidthProp = GetChartProperty(report, "SetWidth");
            object setHeightProp = GetChartProperty(report, "SetHeight");

            if (setWidthProp != null && setHeightProp != null)
            {
                int setWidth;
                try
                {
                    setWidth = (int)setWidthProp;
                }
                catch
                {
                    setWidth = -1;
                }
                int setHeight;
                try
                {
                    setHeight = (int)setHeightProp;
                }
                catch
                {
                    setHeight = -1;
                }
                if (setWidth > 0 && setHeight > 0)
                {
                    chart.Width = setWidth - 50;
                    chart.Height = setHeight - 80;
                }
            }

            if (ValueFormat != null)
            {
                chartArea.AxisY.LabelStyle.Format = ValueFormat;
            }
            // The axis titles come from text options, and their captions name the axis each title
            // belongs to.
            chartArea.AxisX.Title = (string)GetChartProperty(report, "LabelTitle");
            chartArea.AxisX.TitleFont = new Font("Arial Narrow", 10f);
            chartArea.AxisY.Title = (string)GetChartProperty(report, "ValueTitle");
            chartArea.AxisY.TitleFont = new Font("Arial Narrow", 10f);
            // The secondary Y axis is kept without labels or tick marks.
            chartArea.AxisY2.LabelStyle.Enabled = false;
            chartArea.AxisY2.MarksNextToAxis = false;
            chartArea.AxisY2.MajorTickMark.Enabled = false;
            
            CultureInfo culture = AdHocSettings.Culture;
            if (groupByMonthNames)
            {
                // Month names become dates in the fixed year 2000, so they order by month, and
                // only the month shows under the later "MMM" format. Labels that are not strings,
                // or that cannot be converted, hit the empty catch and keep their original value.
                for (int i = 0; i < labels.Count; i++)
                {
                    try
                    {
                        if (!Convert.IsDBNull(labels[i]) && labels[i] != null && ((string)labels[i]).Trim() != "")
                        {
                            labels[i] = new DateTime(2000, Convert.ToInt32(Toolkits.DateTimeToolkit.GetMonthNumber(labels[i].ToString(), culture)), 1);
                        }
                    }
                    catch { }
                }

            }

            // The bar arrays are indexed in parallel with labels. Value index i belongs to label
            // i.
            BarData[] barData = trendDataGenerator.BarDataArray;

            // The sorter maps a week label to the index where it first appeared. It is only filled
            // for week grouping.
            var sorter = new Hashtable();
            if (groupByYearMonth | groupByYearMonthName)
            {
                for (int i = 0; i < labels.Count; i++)
                {
                    if (!Convert.IsDBNull(labels[i]) && labels[i] != null && ((string)labels[i]).Trim() != "")
                    {
                        // Labels are split on '-'. "2021-03" gives year 2021 and month 3. For
                        // month names, a label such as "2021 - March" gives "2021 " and " March".
                        // int.Parse accepts the trailing space, and the spaces are removed from
                        // the month part.
                        string[] strParts = Convert.ToString(labels[i]).Split('-');
                        DateTime dt;
                        try
                        {
                            // If parsing or building the date fails, the label stays a string.
                            int strYear = int.Parse(strParts[0]);
                            string strMonth = strParts[1].Replace(" ", "");

                            if (groupByYearMonth)
                            {
                                dt = new DateTime(strYear, int.Parse(strMonth), 1);
                            }
                            else
                            {
                                dt = new DateTime(strYear, Toolkits.DateTimeToolkit.GetMonthNumber(strMonth, culture), 1);
                            }
                            labels[i] = dt;
                        }
                        catch { }
                    }
                }

            }

            // Repeated week labels are merged. Each repeat's values are added into the first
            // occurrence for every bar, and the repeat's label is set to null so the cleanup loop
            // below removes it. For example, labels W1, W2, W1 with values 2, 4, 5 become W1, W2
            // with 7, 4.
            if (trendDataGenerator.FunctionKey == StandardAggregateFunctionKey.GROUP_BY_WEEK)
            {
                for (int i = 0; i < labels.Count; i++)
                {
                    if (!Convert.IsDBNull(labels[i]) && labels[i] != null)
                    {
                        if (sorter.ContainsKey(labels[i]))
                        {
                            int existsIndex = (int)sorter[labels[i]];
                            for (int j = 0; j < barData.Length; j++)
                            {
                                barData[j].Values[existsIndex] = barData[j].Values[existsIndex] + barData[j].Values[i];
                            }
                            labels[i] = null;
                        }
                        else
                        {
                            sorter.Add(labels[i], i);
                        }
                    }
                }
            }

            // Series are created before any data is bound. The name is normalized to "Default" or
            // trimmed, and the binding loop must normalize it the same way to find the series
            // again.
            for (int i = 0; i < barData.Length; i++)
            {
                string barName = barData[i].BarName;
                if (String.IsNullOrEmpty(barName))
                {
                    barName = "Default";
                }
                else
                {
                    barName = barName.Trim();
                }
                chart.Series.Add(barName);
            }

            //Remove labels without data
            for (int i = 0; i < labels.Count; i++)
            {
                // Null, DBNull and blank string labels are removed together with their value at
                // the same index in every bar. For example, labels A, null, B with values 1, 2, 3
                // become A, B with 1, 3.
                if (labels[i] == null || Convert.IsDBNull(labels[i]) || (labels[i] is string && ((string)labels[i]).Trim() == ""))
                {
                    for (int j = 0; j < barData.Length; j++)
                    {
                        // The copy loops use labels.Count as the bound, which relies on each
                        // Values array being as long as labels.
                        double[] values = new double[barData[j].Values.Length - 1];
                        for (int k = 0; k < i; k++)
                        {
                            values[k] = barData[j].Values[k];
                        }
                        for (int k = i + 1; k < labels.Count; k++)
                        {
                            values[k - 1] = barData[j].Values[k];
                        }
                        barData[j].Values = values;
                    }
                    labels.RemoveAt(i);
                    // Stepping back re-checks the label that shifted into index i after RemoveAt.
                    i--;
                }
            }

            // Palette colors are assigned now, so series.Color holds a real color when it is
            // copied into the border and empty-point settings below.
            chart.ApplyPaletteColors();
            for (int i = 0; i < barData.Length; i++)
            {
                string barName = barData[i].BarName;
                if (String.IsNullOrEmpty(barName))
                {
                    barName = "Default";
                }
                else
                {
                    barName = barName.Trim();
                }
                var series = chart.Series[barName];
                series.ShowLabelAsValue = false;
                var showValues = (bool)GetChartProperty(report, "ShowValueLabels");
                if (showValues)
                {
                    series.ShowLabelAsValue = true;
                    // Currency formatting takes priority over ValueFormat when value labels are
                    // shown.
                    series.LabelFormat = (showInCurrencyFormat ? "C2" : ValueFormat ?? "");
                    series.SmartLabels.Enabled = true;
                    series.SmartLabels.HideOverlapped = true;
                }

                // Every series binds the same cleaned label list, converted dates included,
                // against its own values.
                series.Points.DataBindXY(labels, new IEnumerable[] { barData[i].Values });
                var smooth = (bool)GetChartProperty(report, "Smooth");
                if (smooth)
                {
                    series.Type = Dundas.Charting.WebControl.SeriesChartType.SplineArea;
                }
                else
                {
                    series.Type = Dundas.Charting.WebControl.SeriesChartType.Area;
                }
                // A legend entry needs both a separated data set from the generator and the
                // ShowLegend option.
                series.ShowInLegend = (trendDataGenerator.ContainsSeparator && (bool)GetChartProperty(report, "ShowLegend"));
                // With indexed X values, points are spaced by position rather than by the actual X
                // value.
                series.XValueIndexed = true;
                // The default simple style draws a transparent fill with a solid border in the
                // palette color. Otherwise the fill is a top-to-bottom gradient from the palette
                // color to transparent.
                if (!simpleStyle)
                {
                    series.EmptyPointStyle.BackGradientEndColor = Color.Transparent;
                    series.EmptyPointStyle.BackGradientType = GradientType.TopBottom;
                }
                else
                {
                    series.EmptyPointStyle.BorderColor = series.EmptyPointStyle.Color;
                    series.EmptyPointStyle.Color = Color.Transparent;
                }
                // This assignment follows the style branch, so empty points always end up with the
                // series color as their fill.
                series.EmptyPointStyle.Color = series.Color; 
                if (!simpleStyle)
                {
                    series.BackGradientEndColor = Color.Transparent;
                    series.BackGradientType = GradientType.TopBottom;
                }
                else
                {
                    series.BorderColor = series.Color;
                    series.Color = Color.Transparent;
                }
                series.BorderStyle = Dundas.Charting.WebControl.ChartDashStyle.Solid;
                series.BorderWidth = 2;
                // Empty points copy the final border settings so gaps are outlined like the rest
                // of the series.
                series.EmptyPointStyle.BorderStyle = series.BorderStyle;
                series.EmptyPointStyle.BorderWidth = series.BorderWidth;
                series.EmptyPointStyle.BorderColor = series.BorderColor;
            }

            // The date format matches how the labels were converted. Month names show only the
            // month, and year-month groupings show the year and the month.
            if (groupByMonthNames)
            {
                chartArea.AxisX.LabelStyle.Format = "MMM";
                chartArea.AxisX.IntervalType = DateTimeIntervalType.Months;
            }
            if (trendDataGenerator.FunctionKey == StandardAggregateFunctionKey.GROUP_BY_YEAR_AND_MONTH)
            {
                chartArea.AxisX.LabelStyle.Format = "yyyy - MM";
                chartArea.AxisX.IntervalType = DateTimeIntervalType.Months;
            }
            if (trendDataGenerator.FunctionKey == StandardAggregateFunctionKey.GROUP_BY_YEAR_AND_MONTH_NAME)
            {
                chartArea.AxisX.LabelStyle.Format = "yyyy - MMM";
                chartArea.AxisX.IntervalType = DateTimeIntervalType.Months;
            }
            // An interval of 1 labels every X position.
            chartArea.AxisX.Interval = 1;
            chartArea.AxisX.InterlacedColor = Color.Transparent;
            chartArea.AxisX.MajorGrid.LineColor = Color.Transparent;
            chartArea.AxisY.LineColor = Color.Transparent;
            // The alt text lists each point's X value read as an OLE Automation date, followed by
            // its Y value. The final Substring removes the last line break.
            altText = "";
            foreach (var series in chart.Series)
            {
                altText += series.Name + " data:\r\n";
                foreach (var point in series.Points)
                {
                    altText += DateTime.FromOADate(point.XValue).ToString() + ":" + point.YValues[0].ToString() + ", ";
                }
                altText = altText.Substring(0, altText.Length - 2) + ".";
                altText += "\r\n";
            }
            altText = altText.Substring(0, altText.Length - 2);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DundasTrendChart" /> class.
        /// </summary>
        public DundasTrendChart()
        {
            Properties.Add("ShowLegend", new CheckBoxChartProperty(false, ManagedResources.Instance["ShowLegend"]));
            var legendOptions = new NameValueCollection();
            legendOptions.Add("Left", ManagedResources.Instance["Left"]);
            legendOptions.Add("Right", ManagedResources.Instance["Right"]);
            legendOptions.Add("Top", ManagedResources.Instance["Top"]);
            legendOptions.Add("Bottom", ManagedResources.Instance["Bottom"]);
            // The dropdown keys are the strings the legend switch in DrawChart matches. The
            // default is Bottom.
            Properties.Add("LegendPosition", new DropdownChartProperty("Bottom", ManagedResources.Instance["LegendPosition"], legendOptions));
            Properties.Add("ShowValueLabels", new CheckBoxChartProperty(false, ManagedResources.Instance["ShowValueLabels"]));
            Properties.Add("Smooth", new CheckBoxChartProperty(false, ManagedResources.Instance["Smooth"]));
            // The captions carry HTML that names the axis side, Bottom for the label title and
            // Left for the value title.
            Properties.Add("LabelTitle", new TextboxChartProperty("", ManagedResources.Instance["LabelTitle"] + "&nbsp;(<span>" + ManagedResources.Instance["Bottom"] + "</span>)"));
            Properties.Add("ValueTitle", new TextboxChartProperty("", ManagedResources.Instance["ValueTitle"] + "&nbsp;(<span>" + ManagedResources.Instance["Left"] + "</span>)"));
            Properties.Add("Scale", new TextboxChartProperty("", ManagedResources.Instance["ScalePercent"]));
            // This hidden option defaults to "true", which DrawChart compares as text to choose
            // the simple style.
            Properties.Add("UseSimpleStyle", new HiddenChartProperty("true", ""));
            Name = ManagedResources.Instance["Trend"];
        }
	}
}
