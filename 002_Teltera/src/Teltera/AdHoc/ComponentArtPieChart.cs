/*
 * Builds the pie chart for ad hoc reports, plus an exception that carries the
 * InsertZeroValuesError resource text. The chart registers two unchecked checkbox options and
 * creates a PieChartDataGenerator. Render binds that generator's labels and first value series to
 * a ComponentArt WebChart, then draws it onto the given Graphics at Width by Height.
 */
using System;
using ComponentArt.Charting;
using System.Drawing;
using System.Web.UI;

namespace Teltera.AdHoc
{
    using System;
    using ComponentArt.Charting;
    using System.Drawing;

    public class InvalidFillZerosUsageException : Exception
    {
        public InvalidFillZerosUsageException() : base(string.Format(ManagedResources.Instance["InsertZeroValuesError"]))
        {
        }
    }

    [Serializable]
    public class ComponentArtPieChart : Chart
    {
        public ComponentArtPieChart()
        {
            Name = ManagedResources.Instance["Pie"];

            Properties.Add("ShowLegend", new CheckBoxChartProperty(
                false,
                ManagedResources.Instance["ShowLegend"]));

            Properties.Add("ShowPercentage", new CheckBoxChartProperty(
                false,
                ManagedResources.Instance["ShowPercentage"]));
        }

        public override ChartDataGeneratorBase CreateDataGenerator()
        {
            return new PieChartDataGenerator();
        }

        /// <summary>
        /// The cast needs DataGenerator to be the PieChartDataGenerator that CreateDataGenerator
        /// returns. If there are more labels than AdHocSettings.ChartLimit, Render throws before
        /// drawing anything.
        /// </summary>
        public override void Render(Report report, Graphics g)
        {
            var pieChartDataGenerator = (PieChartDataGenerator)DataGenerator;
            if (pieChartDataGenerator.Labels.Count > AdHocSettings.ChartLimit)
            {
                throw new TooManyChartItemsException();
            }

            var chart = new WebChart();
            chart.View.ViewDirection = new Vector3D(1, 10, 10);

            chart.DefineValue("x", pieChartDataGenerator.Labels);
            // Only BarDataArray[0] sizes the slices, and each value pairs with the label at the
            // same position.
            chart.DefineValue("y", pieChartDataGenerator.BarDataArray[0].Values);

            chart.MainStyle = "Pie";
            chart.Legend.Visible = (bool)GetChartProperty(report, "ShowLegend");

            var series0 = new Series("S0");
            chart.Series.Add(series0);

            var seriesLabels = new SeriesLabels();
            series0.Labels.Add(seriesLabels);

            seriesLabels.LabelExpression = "x";
            // With ShowPercentage checked, each label shows y over the total instead of the
            // category name. For example, values 1 and 3 give 0.25 and 0.75, shown in percent
            // format.
            if ((bool)GetChartProperty(report, "ShowPercentage"))
            {
                seriesLabels.LabelExpression = "Format(y / Sum(y), '0%')";
            }

            series0.AddToLegend = true;
            var dplStyle = chart.DataPointLabelStyles[0];
            dplStyle.ForeColor = Color.Black;
            dplStyle.Font = new Font("Arial", 14);
            dplStyle.PieLabelPosition = PieLabelPositionKind.LegendColumn;

            chart.DataBind();

            chart.Draw(g, new Rectangle(0, 0, Convert.ToInt32(Width), Convert.ToInt32(Height)));
        }
    }
}
