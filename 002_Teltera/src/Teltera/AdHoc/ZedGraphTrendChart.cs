/*
 * Draws a trend (line) chart with ZedGraph from the series built by TrendChartDataGenerator.
 * Render checks the data, then turns the labels into X values: numbers, dates, or month numbers
 * placed on one fixed year. It adds one curve per series and sets date axis formats for the
 * month-based groupings. The base class then finishes drawing.
 */
using System;
using System.Collections;
using System.Drawing;
using ZedGraph;

namespace Teltera.AdHoc
{
  [Serializable]
	public class ZedGraphTrendChart : ZedGraphChart
	{
    #region Public methods

    public override ChartDataGeneratorBase CreateDataGenerator()
    {
      return new TrendChartDataGenerator();
    }

    public override void Render(Report report, Graphics g)
    {
      TrendChartDataGenerator dataGenerator = (TrendChartDataGenerator)DataGenerator;
      // Rejects more than 500 labels, and rejects week grouping with a localized message.
      if (dataGenerator.Labels.Count > 500)
        throw new TooManyChartItemsException();

      if (dataGenerator.FunctionKey == StandardAggregateFunctionKey.GROUP_BY_WEEK)
        throw new Exception(ManagedResources.Instance["GroupWeekIisOnlyAvailableInChartsInTheEnterpriseEdition"]);

      // The legend is shown when ShowLegend is set or when the data contains a separator.
      Pane.Legend.IsVisible = (bool)GetChartProperty(report, "ShowLegend") || DataGenerator.ContainsSeparator;

      if (LabelFormat != null)
        Pane.XAxis.Scale.Format = LabelFormat;

      if (ValueFormat != null)
        Pane.YAxis.Scale.Format = ValueFormat;

      LineItem line;
      ArrayList labels = dataGenerator.Labels;
      bool showMonth = dataGenerator.FunctionKey == StandardAggregateFunctionKey.GROUP_BY_MONTH_NAME;

      // Non-date labels are converted to double, except under month-name grouping, where they stay
      // month numbers for the int cast below.
      for (int i = 0; i < labels.Count; i++)
      {
        if (labels[i].GetType() != typeof(DateTime) && !showMonth)
        {
          labels[i] = Convert.ToDouble(labels[i]);
        }
      }

      double[] localDataX = new double[labels.Count];

      // The array conversion is used when there are no labels or the first label is a double.
      // Otherwise each label becomes an XDate; a month number becomes the first day of that month
      // in one fixed year, so 3 maps to March 1 and the axis varies only by month.
      if (labels.Count == 0 || labels[0].GetType() == typeof(double))
      {
        localDataX = (double[])labels.ToArray(typeof(double));
      }
      else
      {
        for (int i = 0; i < labels.Count; i++)
        {
          if (showMonth)
            localDataX[i] = new XDate(new DateTime(2000, (int)labels[i], 1));
          else
            localDataX[i] = new XDate((DateTime)labels[i]);
        }
      }

      BarData[] barDataArray = dataGenerator.BarDataArray;
      for (int i = 0; i < barDataArray.Length; i++)
      {
        // Colors cycle through PredefinedColors. From index Length onward, or when predefined
        // colors are off, MakeUnique changes the line's look; with 8 colors, series 8 reuses color
        // 0 and is then made unique.
        line = Pane.AddCurve(barDataArray[i].BarName, localDataX, barDataArray[i].Values,
          PredefinedColors[i % PredefinedColors.Length]);
        if (i >= PredefinedColors.Length || !UsePredefinedColors)
          line.MakeUnique();
      }

      if (labels.Count > 0 && labels[0].GetType() == typeof(DateTime))
        Pane.XAxis.Type = AxisType.Date;
      // Month-name grouping fixes the axis from January to December, with one-month steps shown as
      // short month names.
      if (showMonth)
      {
        Pane.XAxis.Type = AxisType.Date;
        Pane.XAxis.Scale.Format = "MMM";
        Pane.XAxis.Scale.Min = new ZedGraph.XDate(new DateTime(2000, 1, 1));
        Pane.XAxis.Scale.Max = new ZedGraph.XDate(new DateTime(2000, 12, 1));
        Pane.XAxis.Scale.MajorUnit = DateUnit.Month;
        Pane.XAxis.Scale.MinorUnit = DateUnit.Month;
      }
      if (dataGenerator.FunctionKey == StandardAggregateFunctionKey.GROUP_BY_YEAR_AND_MONTH)
      {
        Pane.XAxis.Type = AxisType.Date;
        Pane.XAxis.Scale.Format = "yyyy - MM";
        Pane.XAxis.Scale.MajorUnit = DateUnit.Month;
        Pane.XAxis.Scale.MinorUnit = DateUnit.Month;
      }
      if (dataGenerator.FunctionKey == StandardAggregateFunctionKey.GROUP_BY_YEAR_AND_MONTH_NAME)
      {
        Pane.XAxis.Type = AxisType.Date;
        Pane.XAxis.Scale.Format = "yyyy - MMM";
        Pane.XAxis.Scale.MajorUnit = DateUnit.Month;
        Pane.XAxis.Scale.MinorUnit = DateUnit.Month;
      }

      // A step of 1 applies to every axis type set above.
      Pane.XAxis.Scale.MinorStep = 1;
      Pane.XAxis.Scale.MajorStep = 1;

      base.Render(report, g);
    }

    #endregion
    #region Constructor

    public ZedGraphTrendChart()
    {
      // The chart starts with ShowValueLabels turned off.
      Properties.Add("ShowValueLabels", new CheckBoxChartProperty(false, ManagedResources.Instance["ShowValueLabels"]));
      Name = ManagedResources.Instance["Trend"];
    }
    #endregion
	}
}
