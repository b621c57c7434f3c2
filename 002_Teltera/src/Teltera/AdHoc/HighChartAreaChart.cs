/*
 * Builds an area chart control from aggregated trend data for an ad hoc report. Render takes the
 * category labels and per-series values from the TrendChartDataGenerator that CreateDataGenerator
 * supplies. It escapes quotes, turns month and year-month labels into DateTime values, merges
 * repeated week labels and drops empty categories. It then fills the series, axes, plot options
 * and legend from chart properties that the constructor registers. The result is the chart control
 * itself or, when the report renders to a picture, the control returned by RenderAsPicture.
 */
using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;
using Teltera.Web.UI.HighCharts;
using Teltera.Web.UI.HighCharts.Options;
using Teltera.Web.UI.HighCharts.Helpers;
using Teltera.AdHoc.Reporting;

namespace Teltera.AdHoc
{
    [Serializable]
    public class HighChartAreaChart : HighChart
    {
        
        /// <summary>
        /// Render casts DataGenerator to TrendChartDataGenerator with "as", so this override must
        /// keep returning that type; any other type makes the cast yield null and Render fail on
        /// its first use.
        /// </summary>
        public override ChartDataGeneratorBase CreateDataGenerator()
        {
            return new TrendChartDataGenerator();
        }

        public override Control Render(Report report, string mwSet, out Unit width, out Unit height)
        {
            // Below version 6.7 no chart is built: both sizes are zero and a plain text control is
            // returned instead.
            if (AdHocSettings.MaxVersion < 6.7f)
            {
                width = 0;
                height = 0;
                return new LiteralControl("Not supported in current version.");
            }
            Teltera.Web.UI.HighCharts.AreaChart hchart = new Teltera.Web.UI.HighCharts.AreaChart(Width, Height);
            // ApplySizeParameters returns width first and height second, and these become the
            // sizes reported to the caller.
            Unit[] wh = ApplySizeParameters(report, hchart, Width, Height);
            width = wh[0];
            height = wh[1];

            HighchartsConfig options = hchart.ChartOptions;

            // Animation is off for PDF print and picture output and on otherwise; the chart-level
            // setting is only filled in when none is set yet.
            bool animationEnabled = !(report.IsPdfPrint || report.IsRenderingToPicture);
            if (options.GetChart().Animation == null) { options.GetChart().Animation = new Animation(animationEnabled); }

            TrendChartDataGenerator trendDataGenerator = DataGenerator as TrendChartDataGenerator;
            // Single quotes in string labels get a backslash, e.g. Men's becomes Men\'s; labels of
            // other types, such as dates, are left as they are.
            for (int i = 0; i < trendDataGenerator.Labels.Count; i++)
            {
                object oLabel = trendDataGenerator.Labels[i];
                if (oLabel is string)
                {
                    string sLabel = oLabel as string;
                    trendDataGenerator.Labels[i] = sLabel.Replace("'", "\\'");
                }
            }

            foreach (BarData bd in trendDataGenerator.BarDataArray)
            {
                // Series names get the same quote escaping, and null names are skipped.
                if (bd.BarName != null) bd.BarName = bd.BarName.Replace("'", "\\'");
            }

            double? rotation = null;
            // LabelTitleAngle is stored as text; an empty value leaves rotation null, so labels
            // stay at 0 degrees, while non-numeric text makes double.Parse throw.
            if (!string.IsNullOrEmpty((string)GetChartProperty(report, "LabelTitleAngle")))
            {
                rotation = double.Parse((string)GetChartProperty(report, "LabelTitleAngle"));
            }

            var isCurrency = GetChartProperty(report, "ShowValuesInCurrencyFormat");
            if (isCurrency != null)
            {
                var showCur = (bool)isCurrency;
            }

            // The aggregate function type decides which label conversion below applies.
            bool isYearAnalisis = (trendDataGenerator.FunctionType == StandardAggregateFunctionType.GROUP_BY_YEAR_AND_MONTH);
            bool isYearMonthName = (trendDataGenerator.FunctionType == StandardAggregateFunctionType.GROUP_BY_YEAR_AND_MONTH_NAME);
            bool isMonthName = (trendDataGenerator.FunctionType == StandardAggregateFunctionType.GROUP_BY_MONTH_NAME);
            
            ArrayList barLabels = trendDataGenerator.Labels;

            XAxis axx = new XAxis();
            axx.Title = new XAxisTitle();
            axx.Title.Text = (string)GetChartProperty(report, "LabelTitle");
            axx.Labels = new XAxisLabels();
            axx.Labels.Rotation = 0;
            if (rotation != null) axx.Labels.Rotation = rotation;
            YAxis yaxx = new YAxis();
            yaxx.Title = new YAxisTitle();
            yaxx.Title.Text = (string)GetChartProperty(report, "ValueTitle");

            if (AdHocSettings.MaxVersion < 6.7)
            {
                for (int j = 0; j < barLabels.Count; j++)
                {
                    if (barLabels[j].GetType() == typeof(DateTime))
                    {
                        var dt = (DateTime)barLabels[j];
                        barLabels[j] = dt.ToShortDateString();
                    }
                }
            }

            // Each month-name label becomes the first day of that month in the year 2000, so only
            // the month carries meaning; a label that fails to convert stays as it was because of
            // the empty catch.
            if (isMonthName)
            {
                for (int i = 0; i < barLabels.Count; i++)
                {
                    try
                    {
                        if (!Convert.IsDBNull(barLabels[i]) && barLabels[i] != null && ((string)barLabels[i]).Trim() != "")
                        {
                            barLabels[i] = new DateTime(2000, Convert.ToInt32(MonthNameFormatter.GetMonthNumber(barLabels[i].ToString())), 1);
                        }
                    }
                    catch { }
                }
            }

            // Labels are split on '-': the first part is the year and the second, with spaces
            // removed, is the month. For year-and-month, "2021-3" gives 1 March 2021; for
            // year-and-month-name, "2021 - March" gives the same date through the formatter. A
            // part that fails to parse leaves the label unchanged.
            if (isYearAnalisis || isYearMonthName)
            {
                for (int i = 0; i < barLabels.Count; i++)
                {
                    if (!Convert.IsDBNull(barLabels[i]) && barLabels[i] != null && ((string)barLabels[i]).Trim() != "")
                    {
                        string[] arr = Convert.ToString(barLabels[i]).Split('-');
                        try
                        {
                            int year = int.Parse(arr[0]);
                            string monthName = arr[1].Replace(" ", "");
                            DateTime dt;
                            if (isYearAnalisis)
                            {
                                dt = new DateTime(year, int.Parse(monthName), 1);
                            }
                            else
                            {
                                dt = new DateTime(year, MonthNameFormatter.GetMonthNumber(monthName), 1);
                            }
                            barLabels[i] = dt;
                        }
                        catch (Exception) { }
                    }
                }
            }

            BarData[] barData = trendDataGenerator.BarDataArray;

            Hashtable ht = new Hashtable();
            // For weekly grouping, a repeated label is merged into its first occurrence: in every
            // series the later value is added to the first index, and the later label becomes null
            // so the removal pass drops it. Example: labels [W1, W2, W1] with values [5, 3, 2] end
            // as [W1, W2, null] and [7, 3, 2].
            if (trendDataGenerator.FunctionType == StandardAggregateFunctionType.GROUP_BY_WEEK)
            {
                for (int mi = 0; mi < barLabels.Count; mi++)
                {
                    if (!Convert.IsDBNull(barLabels[mi]) && barLabels[mi] != null)
                    {
                        if (ht.ContainsKey(barLabels[mi]))
                        {
                            int index = (int)ht[barLabels[mi]];
                            for (int n = 0; n < barData.Length; n++)
                            {
                                barData[n].Values[index] = barData[n].Values[index] + barData[n].Values[mi];
                            }
                            barLabels[mi] = null;
                        }
                        else
                        {
                            ht.Add(barLabels[mi], mi);
                        }
                    }
                }
            }

            // One series is made per BarData row; a blank name becomes "Default" and other names
            // are trimmed.
            Teltera.Web.UI.HighCharts.Options.Series[] series = new Series[barData.Length];

            for (int row = 0; row < barData.Length; row++)
            {
                string title = barData[row].BarName;
                if (string.IsNullOrEmpty(title)) title = "Default";
                else title = title.Trim();
                series[row] = new Teltera.Web.UI.HighCharts.Options.Series();
                series[row].Name = title;
            }

            // Null, DBNull and blank labels are removed together with the value at the same index
            // in every series, which keeps labels and values aligned. Example: labels [A, null, B]
            // with values [1, 2, 3] become [A, B] and [1, 3]. The index is decremented so the
            // label that slid into the removed slot is checked too.
            for (int line = 0; line < barLabels.Count; line++)
            {
                if (barLabels[line] == null || Convert.IsDBNull(barLabels[line]) || ((barLabels[line] is string) && ((string)barLabels[line]).Trim() == ""))
                {
                    for (int data = 0; data < barData.Length; data++)
                    {
                        double[] newArr = new double[barData[data].Values.Length - 1];
                        for (int i = 0; i < line; i++) { newArr[i] = barData[data].Values[i]; }
                        for (int i = line + 1; i < barLabels.Count; i++) { newArr[i - 1] = barData[data].Values[i]; }
                        barData[data].Values = newArr;
                    }
                    barLabels.RemoveAt(line);
                    line--;
                }
            }

            // Labels are turned into strings, with dates through ToString, and passed to the
            // configuration hook, which may replace them before they become the x-axis categories.
            string[] categories = new string[barLabels.Count];
            for (int m = 0; m < barLabels.Count; m++) { categories[m] = barLabels[m].ToString(); }
            categories = AdHocSettings.AdHocConfig.PostProcessHighChartLabels(report, categories);

            axx.Categories = new string[categories.Length];
            for (int m = 0; m < categories.Length; m++) { axx.Categories[m] = categories[m]; }

            // Each series' values are copied as boxed doubles in category order, so point n lines
            // up with category n.
            for (int r = 0; r < series.Length; r++)
            {
                Series s = series[r];
                object[] values = new object[barData[r].Values.Length];
                for (int vind = 0; vind < barData[r].Values.Length; vind++) values[vind] = barData[r].Values[vind];
                s.Data = new Data(values);
            }

            options.SetSeries(series);
            options.SetXAxis(axx);
            options.SetYAxis(yaxx);
            // Areas are drawn at 30% fill opacity and use the same animation flag as the chart.
            PlotOptions options2 = new PlotOptions();
            PlotOptionsArea area= new PlotOptionsArea();
            area.Animation = new Animation(animationEnabled);
            options2.Area = area;
            options2.Area.FillOpacity = 0.3;

            // Value labels show the y value with two decimals, e.g. 3.14159 shows as 3.14.
            if ((bool)GetChartProperty(report, "ShowValueLabels"))
            {
                area.DataLabels = new PlotOptionsAreaDataLabels();
                area.DataLabels.Enabled = true;
                area.DataLabels.Format = "{point.y:.2f}";
            }
            options.SetPlotOptions(options2);
            Legend l = new Legend();
            l.Enabled = (bool)GetChartProperty(report, "ShowLegend");
            options.SetLegend(l);

            // Picture rendering hands the built chart to RenderAsPicture; otherwise the chart
            // control itself is returned.
            if (report.IsRenderingToPicture)
            {
                return RenderAsPicture(hchart, report, mwSet);
            }
            else
            {
                return hchart;
            }
            
        }

        /// <summary>
        /// Registers the properties that Render reads by key, so each key must match the string
        /// passed to GetChartProperty. The check boxes default to false and the text boxes to
        /// empty.
        /// </summary>
        public HighChartAreaChart()
        {
            UseFullWidth = true;
            Properties.Add("ShowLegend", new CheckBoxChartProperty(false, ManagedResources.Instance["ShowLegend"]));
            Properties.Add("ShowValueLabels", new CheckBoxChartProperty(false, ManagedResources.Instance["ShowValueLabels"]));
            if (AdHocSettings.MaxVersion < 6.7)
            {
                Properties.Add("ShowValuesInCurrencyFormat", new CheckBoxChartProperty(false, ManagedResources.Instance["ShowValuesInCurrencyFormat"]));
            }
            Properties.Add("LabelTitle", new TextboxChartProperty("", ManagedResources.Instance["LabelTitleBottom"]));
            Properties.Add("LabelTitleAngle", new TextboxChartProperty("", ManagedResources.Instance["LabelTitleAngle"]));
            Properties.Add("ValueTitle", new TextboxChartProperty("", ManagedResources.Instance["ValueTitleLeft"]));
            Properties.Add("Scale", new TextboxChartProperty("", ManagedResources.Instance["ScalePercent"]));
            Name = ManagedResources.Instance["Trend"];
        }
    }
}
