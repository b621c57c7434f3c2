/*
 * Plot chart that turns each PlotData series into a ZedGraph curve and then lets the base
 * ZedGraphChart draw the pane.
 */
using System;
using System.Drawing;
using ZedGraph;

namespace Teltera.AdHoc
{
  [Serializable]
	public class ZedGraphPlotChart : ZedGraphChart
	{
    #region Public methods

    public override ChartDataGeneratorBase CreateDataGenerator()
    {
      return new PlotChartDataGenerator();
    }

    public override void Render(Report report, Graphics g)
    {
      if (ValueFormat != null)
        Pane.YAxis.Scale.Format = ValueFormat;

      PlotData[] plotData = ((PlotChartDataGenerator)DataGenerator).PlotData;

      for (int i = 0; i < plotData.Length; i++)
      {
        double[] localDataX = new double[plotData[i].X.Length];

        for (int j = 0; j < localDataX.Length; j++)
        {
          try
          {
            // X values are converted to double; DBNull and any value that fails conversion become
            // 0, so such points are plotted at x = 0 rather than stopping the render.
            localDataX[j] = Convert.IsDBNull(plotData[i].X[j]) ? 0 : Convert.ToDouble(plotData[i].X[j]);
          }
          catch (Exception)
          {
            localDataX[j] = 0;
          }
        }

        // Curve colors cycle through PredefinedColors by series index.
        Pane.AddCurve(plotData[i].PlotName, localDataX, plotData[i].Y, PredefinedColors[i % PredefinedColors.Length]);
      }

      base.Render(report, g);
    }

    #endregion
    #region Constructor

    public ZedGraphPlotChart()
    {
      Name = ManagedResources.Instance["Plot"];

      Properties.Add("Connect", new CheckBoxChartProperty(false, ManagedResources.Instance["Connect"]));
    }
    #endregion
	}
}
