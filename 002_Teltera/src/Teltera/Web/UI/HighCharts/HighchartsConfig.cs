/*
 * Collects the option sections of one chart through chainable setters and turns them into options
 * text with GetOptions, which hands each set section to OptionsWriter.WriteValue. The chart
 * section is created on demand and always written; the others are written only when set. Name is
 * only returned by its property and plays no part in the options.
 */
using System.Collections.Generic;
using Teltera.Web.UI.HighCharts.Helpers;
using Teltera.Web.UI.HighCharts.Options;

namespace Teltera.Web.UI.HighCharts
{
    /// <summary>
    /// The option sections of one chart. GetOptions writes the sections that were set as the body
    /// of a JavaScript object literal ("chart: {...}, title: {...}"), which the chart scripts wrap
    /// in braces. Series are always written as an array, as Highcharts reads them.
    /// </summary>
    public class HighchartsConfig
    {
        private readonly string name;
        private readonly string containerId;
        private Chart chart;
        private Title title;
        private Subtitle subtitle;
        private Credits credits;
        private Legend legend;
        private Tooltip tooltip;
        private PlotOptions plotOptions;
        /// <summary>
        /// These three are typed object so each can hold one section or an array; OptionsWriter
        /// writes a single object in braces and an array in square brackets.
        /// </summary>
        private object xAxis;
        private object yAxis;
        private object series;

        public HighchartsConfig(string name)
            : this(name, null)
        {
        }

        /// <summary>
        /// A null containerId, as the one-argument constructor passes, leaves RenderTo up to the
        /// chart section.
        /// </summary>
        public HighchartsConfig(string name, string containerId)
        {
            this.name = name;
            this.containerId = containerId;
        }

        public string Name
        {
            get { return name; }
        }

        public HighchartsConfig InitChart(Chart chart)
        {
            this.chart = chart;
            return this;
        }

        /// <summary>
        /// The chart section; created on first use when InitChart was not called.
        /// </summary>
        public Chart GetChart()
        {
            if (chart == null)
                chart = new Chart();
            return chart;
        }

        public HighchartsConfig SetTitle(Title title) { this.title = title; return this; }
        public HighchartsConfig SetSubtitle(Subtitle subtitle) { this.subtitle = subtitle; return this; }
        public HighchartsConfig SetCredits(Credits credits) { this.credits = credits; return this; }
        public HighchartsConfig SetLegend(Legend legend) { this.legend = legend; return this; }
        public HighchartsConfig SetTooltip(Tooltip tooltip) { this.tooltip = tooltip; return this; }
        public HighchartsConfig SetPlotOptions(PlotOptions plotOptions) { this.plotOptions = plotOptions; return this; }
        public HighchartsConfig SetXAxis(XAxis xAxis) { this.xAxis = xAxis; return this; }
        public HighchartsConfig SetXAxis(XAxis[] xAxis) { this.xAxis = xAxis; return this; }
        public HighchartsConfig SetYAxis(YAxis yAxis) { this.yAxis = yAxis; return this; }
        public HighchartsConfig SetYAxis(YAxis[] yAxis) { this.yAxis = yAxis; return this; }
        /// <summary>
        /// A single series is wrapped in a one-element array; a later call of either overload
        /// replaces the earlier value.
        /// </summary>
        public HighchartsConfig SetSeries(Series series) { this.series = new[] { series }; return this; }
        public HighchartsConfig SetSeries(Series[] series) { this.series = series; return this; }

        public string GetOptions()
        {
            var parts = new List<string>();
            // GetChart creates an empty section if none was given, so chart is always written, as
            // chart: {  } when nothing is set.
            Chart chartSection = GetChart();
            // The container id given to the constructor is the element the chart renders to.
            if (chartSection.RenderTo == null && containerId != null)
                chartSection.RenderTo = containerId;
            // The RenderTo filled in above stays on the Chart object after this call, including
            // one passed to InitChart and shared with other configs.
            parts.Add("chart: " + OptionsWriter.WriteValue(chartSection));
            // Sections after chart follow this fixed alphabetical order whatever order the setters
            // were called in; a container id of c1 and a title of Sales give chart: { renderTo:
            // 'c1' }, title: { text: 'Sales' }.
            AddSection(parts, "credits", credits);
            AddSection(parts, "legend", legend);
            AddSection(parts, "plotOptions", plotOptions);
            AddSection(parts, "series", series);
            AddSection(parts, "subtitle", subtitle);
            AddSection(parts, "title", title);
            AddSection(parts, "tooltip", tooltip);
            AddSection(parts, "xAxis", xAxis);
            AddSection(parts, "yAxis", yAxis);
            return string.Join(", ", parts.ToArray());
        }

        /// <summary>
        /// A null section is left out entirely rather than written as null.
        /// </summary>
        private static void AddSection(List<string> parts, string sectionName, object section)
        {
            if (section != null)
                parts.Add(sectionName + ": " + OptionsWriter.WriteValue(section));
        }
    }
}
