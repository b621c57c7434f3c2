using System.Web.UI.WebControls;
using Teltera.Web.UI.HighCharts;
using Teltera.Web.UI.HighCharts.Enums;
using Teltera.Web.UI.HighCharts.Helpers;
using Teltera.Web.UI.HighCharts.Options;
using Xunit;

namespace TelteraModels.Tests
{
    public class ChartOptionsTests
    {
        [Fact]
        public void BarChartOptionsNameItsContainerTypeAndSize()
        {
            var chart = new BarChart(Unit.Pixel(400), Unit.Pixel(300), true);
            string options = chart.ChartOptions.GetOptions();
            Assert.StartsWith("chart: { renderTo: '" + chart.ChartContainerId + "', type: 'bar', width: 400, height: 300 }", options);

            var column = new BarChart(Unit.Pixel(0), Unit.Pixel(0), false);
            Assert.Contains("chart: { renderTo: '" + column.ChartContainerId + "', type: 'column' }", column.ChartOptions.GetOptions());
        }

        /// <summary>
        /// The series a bar chart builds: handlers, formatters and point colours are script and
        /// go in as written; texts are quoted; a series' own plot options sit in the series; a
        /// missing value stays null; several axes make an array.
        /// </summary>
        [Fact]
        public void SeriesAndPlotOptionsAreWrittenAsScript()
        {
            var config = new HighchartsConfig("chart", "c1");
            var plotOptions = new PlotOptions { Column = new PlotOptionsColumn { Cursor = Cursors.Pointer, Events = new PlotOptionsColumnEvents { Click = "function(event) { go(event.point.category); }" } } };
            plotOptions.Bar = new PlotOptionsBar { DataLabels = new PlotOptionsBarDataLabels { Style = "width:'120'" }, Animation = new Animation(false) };
            config.SetPlotOptions(plotOptions);
            var series = new Series { Name = "Sales", YAxis = "1", PlotOptionsBar = new PlotOptionsBar { Stacking = Stackings.Normal } };
            series.Data = new Data(new[] { new Point { Y = 2.5, Color = "getColor(3, 1, 2.5, 0)", DataLabels = "North" }, new Point { Y = (Number)"null", DataLabels = "South" } });
            config.SetSeries(new[] { series });
            config.SetYAxis(new[] { new YAxis { Title = new YAxisTitle { Text = "Amount" }, AllowDecimals = false }, new YAxis { Opposite = true } });
            config.SetTooltip(new Tooltip { Shared = true, UseHTML = true, Formatter = "function() { return this.x; }" });

            string options = config.GetOptions();

            Assert.Contains("plotOptions: { bar: { animation: false, dataLabels: { style: { width:'120' } } }, column: { cursor: 'pointer', events: { click: function(event) { go(event.point.category); } } } }", options);
            Assert.Contains("series: [{ name: 'Sales', yAxis: 1, data: [{ y: 2.5, color: getColor(3, 1, 2.5, 0), dataLabels: 'North' }, { y: null, dataLabels: 'South' }], stacking: 'normal' }]", options);
            Assert.Contains("yAxis: [{ title: { text: 'Amount' }, allowDecimals: false }, { opposite: true }]", options);
            Assert.Contains("tooltip: { shared: true, useHTML: true, formatter: function() { return this.x; } }", options);

            // A single series (the funnel's) is still written as an array.
            config.SetSeries(new Series { Name = "value" });
            Assert.Contains("series: [{ name: 'value' }]", config.GetOptions());
        }

        /// <summary>
        /// A logarithmic gauge whose scale starts at zero is drawn, and the drawing ends.
        /// </summary>
        [Fact]
        public void LogarithmicGaugeFromZeroIsDrawn()
        {
            string attrs = null;
            var drawing = System.Threading.Tasks.Task.Run(() => new Teltera.AdHoc.Gauge.LogarithmicGaugeDrawer().GetGauge(5, 0, 100, "Logarithmic", 5, false, null, out attrs, new System.Collections.Hashtable()));

            Assert.True(drawing.Wait(20000), "the gauge was not drawn within 20 seconds");
            Assert.NotNull(drawing.Result);
        }

        /// <summary>
        /// An absolute highlight band lies on the logarithmic scale: on a 1 to 1000 gauge, 10 is
        /// one decade in, not 10 pixels in.
        /// </summary>
        [Fact]
        public void LogarithmicGaugeBandStartsAtItsValueOnTheScale()
        {
            string attrs;
            var gauge = (System.Drawing.Bitmap)new Teltera.AdHoc.Gauge.LogarithmicGaugeDrawer().GetGauge(1000, 1, 1000, "Logarithmic", 1000, false,
                new Teltera.AdHoc.FieldHighlightInfo { HighlightDescription = "10 to 1000: Red" }, out attrs, new System.Collections.Hashtable());

            // The bar begins 24 pixels in, and a decade is 205 / 3 pixels wide.
            Assert.Equal(System.Drawing.Color.Red.ToArgb(), gauge.GetPixel(24 + 180, 25).ToArgb());
            Assert.NotEqual(System.Drawing.Color.Red.ToArgb(), gauge.GetPixel(24 + 30, 25).ToArgb());
        }
    }
}
