/*
 * Draws a stacked vertical bar chart with ZedGraph. CreateDataGenerator supplies the
 * BarChartDataGenerator that Render casts DataGenerator to. Render styles the axes, sets the text
 * labels, adds one bar series per entry for the chart's value field and then lets the base class
 * size the pane, scale the axes and draw. The series must be added before base.Render so that axis
 * scaling sees them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Drawing;

using ZedGraph;

namespace Teltera.AdHoc
{
    [Serializable]
    public class ZedGraphBarChart : ZedGraphChart
    {
        public override ChartDataGeneratorBase CreateDataGenerator()
        {
            return new BarChartDataGenerator();
        }

        public override void Render(Report report, Graphics g)
        {
            var fontSpec = Pane.XAxis.Scale.FontSpec;
            // Turns the x-axis labels upright so long category names do not overlap.
            fontSpec.Angle = 90;
            Pane.XAxis.Scale.Align = AlignP.Inside;

            Pane.XAxis.Type = ZedGraph.AxisType.Text;
            if (ValueFormat != null)
            {
                Pane.YAxis.Scale.Format = ValueFormat;
            }

            Pane.BarSettings.Base = BarBase.X;
            Pane.BarSettings.Type = BarType.Stack;
            // The legend also appears when the generator reports a separator, even if ShowLegend
            // is unchecked.
            Pane.Legend.IsVisible = (bool)GetChartProperty(report, "ShowLegend") || DataGenerator.ContainsSeparator;
            Pane.XAxis.Scale.TextLabels = (string[])((BarChartDataGenerator)DataGenerator).Labels.ToArray(typeof(string));
            // More labels than AdHocSettings.ChartLimit aborts rendering with
            // TooManyChartItemsException before any series is added.
            if (Pane.XAxis.Scale.TextLabels.Length > AdHocSettings.ChartLimit)
            {
                throw new TooManyChartItemsException();
            }

            var barDataArray = ((BarChartDataGenerator)DataGenerator).BarDataArray((string)ChartField.Value);
            for (int i = 0; i < barDataArray.Length; i++)
            {
                // Colors cycle through the 13-entry palette by index, so the 14th series (i = 13)
                // reuses Blue.
                var barItem = Pane.AddBar(
                    barDataArray[i].BarName,
                    null,
                    barDataArray[i].Values,
                    PredefinedColors[i % PredefinedColors.Length]
                );

                barItem.Bar.Fill.Type = FillType.Solid;
                // MakeUnique is called when the palette is turned off or the index has wrapped
                // past it.
                if (!UsePredefinedColors || i >= PredefinedColors.Length)
                {
                    barItem.MakeUnique();
                }
            }

            // Must come last: it runs AxisChange and Draw on the series added above.
            base.Render(report, g);
        }

        public ZedGraphBarChart()
            : base()
        {
            Name = ManagedResources.Instance["Bar"];
        }
    }
}
