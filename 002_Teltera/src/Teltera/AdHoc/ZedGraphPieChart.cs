/*
 * Pie chart drawn with ZedGraph from a PieChartDataGenerator: Render stacks one GraphPane per data
 * series vertically inside a MasterPane, and DrawPie adds the slices for one series. The
 * ShowPercentage and ShowValue properties added in the constructor choose each slice's label type.
 */
using System;
using System.Drawing;
using ZedGraph;

namespace Teltera.AdHoc
{
  [Serializable]
	public class ZedGraphPieChart : ZedGraphChart
	{
    #region Public methods

    public override ChartDataGeneratorBase CreateDataGenerator()
    {
      return new PieChartDataGenerator();
    }

    public override void Render(Report report, Graphics g)
    {
      // Rejects data with more labels than AdHocSettings.ChartLimit before anything is drawn.
      if (((PieChartDataGenerator)DataGenerator).Labels.Count > AdHocSettings.ChartLimit)
        throw new TooManyChartItemsException();

      MasterPane masterPane = new MasterPane();
      string[] labels = (string[])((PieChartDataGenerator)DataGenerator).Labels.ToArray(typeof(string));
      BarData[] barDataArray = ((PieChartDataGenerator)DataGenerator).BarDataArray;

      for (int i = 0; i < barDataArray.Length; i++)
      {
        GraphPane pane = new GraphPane();
        // Only the first pane may show a legend, and only when ShowLegend is set.
        pane.Legend.IsVisible = (i == 0 && (bool)GetChartProperty(report, "ShowLegend"));
        pane.Title.Text = barDataArray[i].BarName;
        InitPane(pane);
        // Each pane gets an equal horizontal band; e.g. a height of 600 with 3 series gives bands
        // of 200 starting at y 0, 200 and 400.
        pane.Rect = new RectangleF(0, (float)(Height.Value / barDataArray.Length) * i, (float)Width.Value, (float)Height.Value / barDataArray.Length);
        DrawPie(report, pane, labels, barDataArray[i].Values);
        masterPane.Add(pane);
      }

      InitPane(masterPane);
      masterPane.AxisChange(g);
      masterPane.Draw(g);
    }

    #endregion
    #region Private methods

    private void DrawPie(Report report, GraphPane pane, string[] labels, double[] currentX)
    {
      ZedGraph.PieItem[] items;

      if (UsePredefinedColors)
      {
        items = new PieItem[currentX.Length];

        for (int i = 0; i < currentX.Length; i++)
        {
          // Colors cycle through PredefinedColors by index modulo its length and each slice is
          // displaced by 0.03; the flags map to Name_Value_Percent, Name_Percent or Name_Value,
          // and with neither set the label type keeps its default.
          items[i] = pane.AddPieSlice(currentX[i], PredefinedColors[i % PredefinedColors.Length], 0.03, labels[i]);
          if ((bool)GetChartProperty(report, "ShowPercentage"))
          {
            if ((bool)GetChartProperty(report, "ShowValue"))
              items[i].LabelType = PieLabelType.Name_Value_Percent;
            else
              items[i].LabelType = PieLabelType.Name_Percent;
          }
          else if ((bool)GetChartProperty(report, "ShowValue"))
            items[i].LabelType = PieLabelType.Name_Value;
        }
      }
      else
      {
        // Without predefined colors ZedGraph picks the colors, and the same 0.03 displacement is
        // applied afterwards.
        items = pane.AddPieSlices(currentX, labels);
        foreach (PieItem item in items)
          item.Displacement = 0.03;
      }

      // Label fonts are set identically for both paths.
      foreach (PieItem item in items)
      {
        item.LabelDetail.FontSpec.Border.IsVisible = false;
        item.LabelDetail.FontSpec.Family = "Arial";
        item.LabelDetail.FontSpec.Size = 14;
        item.LabelDetail.FontSpec.IsBold = true;
      }
    }

    #endregion
    #region Constructor

    public ZedGraphPieChart()
    {
      Name = ManagedResources.Instance["Pie"];

      Properties.Add("ShowPercentage", new CheckBoxChartProperty(false, ManagedResources.Instance["ShowPercent"]));
      Properties.Add("ShowValue", new CheckBoxChartProperty(false, ManagedResources.Instance["ShowValueLabels"]));
    }

    #endregion
	}
}
