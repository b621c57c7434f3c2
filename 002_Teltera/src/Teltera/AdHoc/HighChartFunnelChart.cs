/*
 * Turns the rows of a funnel data generator into a funnel chart. Render stops early with the
 * zero-chart result when there are no values; otherwise it sizes the chart from the report, then
 * fills its shared HighchartsConfig in turn with plot options (funnel and neck sizes,
 * drill-through click, data labels), the single data series, the tooltip and the legend. Label,
 * tooltip and click behaviour are emitted as JavaScript strings built from the report's format
 * functions. The finished control is returned directly, or rendered to a picture when the report
 * asks for one.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Specialized;
using System.Linq.Expressions;
using System.Web.UI.WebControls;
using Teltera.AdHoc;
using System.Web.UI;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security;
using System.Reflection;
using Teltera.Web.UI.HighCharts.Options;
using Teltera.Web.UI.HighCharts.Helpers;
using Teltera.Web.UI.HighCharts.Enums;
using Teltera.AdHoc.Toolkits;
using Teltera.Web.UI.HighCharts;
using Point = Teltera.Web.UI.HighCharts.Options.Point;

namespace Teltera.AdHoc
{
    [Serializable]
    [ComVisible(true)]
    public class HighChartFunnelChart : HighChart
    {
        private FunnelChart InitializeChart(Report report)
        {
            // Animation is only wanted in the browser; PDF and picture output capture a single
            // frame.
            var isAnimationEnabled = !report.IsPdfPrint && !report.IsRenderingToPicture;

            var actualWidth = GetActualWidth(report);
            var actualHeight = GetActualHeight(report);
            var chart = new FunnelChart(actualWidth, actualHeight)
            {
                RepresentedChartProperties = report.ChartProperties,
                IsDashboard = report.ParentReportSet.IsDashBoard
            };
            var chartSection = chart.ChartOptions.GetChart();
            chartSection.ForceSize = ForceSize;
            // An animation setting already on the chart section is kept; only a missing one is
            // filled in.
            if (chartSection.Animation == null)
                chartSection.Animation = new Teltera.Web.UI.HighCharts.Helpers.Animation(isAnimationEnabled);
            return chart;
        }

        private void SetOptions(HighChartBase chart, Report report)
        {
            var configuration = chart.ChartOptions;
            var funnel = new PlotOptionsFunnel();
            PercentageOrPixel value;

            // When the FunnelWidth text does not parse as a percentage or pixel value, the funnel
            // falls back to 60% width; height falls back to 90% the same way.
            var percentUnit = new PercentageOrPixel((Number)60, true);
            funnel.Width = GetValueInPercent((string)GetChartProperty(report, "FunnelWidth"), out value) ? value : percentUnit;

            var percentUnit1 = new PercentageOrPixel((Number)90, true);
            funnel.Height = GetValueInPercent((string)GetChartProperty(report, "FunnelHeight"), out value) ? value : percentUnit1;

            // Neck width and height have no fallback and stay unset when their text does not
            // parse.
            if (GetValueInPercent((string)GetChartProperty(report, "NeckWidth"), out value))
                funnel.NeckWidth = value;


            if (GetValueInPercent((string)GetChartProperty(report, "NeckHeight"), out value))
                funnel.NeckHeight = value;

            var targetReportScript = ApplyTargetReport(report, chart);
            if (targetReportScript != null)
            {
                // Braces are doubled for string.Format. The target script is itself a format
                // string whose {0} receives a fragment that closes the JavaScript string, appends
                // the doubly URL-encoded category and reopens it; e.g. a script "rs.aspx?c={0}"
                // yields window.open('rs.aspx?c=' +
                // encodeURIComponent(encodeURIComponent(category)) + '', '_blank'). Clicks on
                // blank or "(NULL)" slices open nothing.
                var script = string.Format(@"
					function(event) {{
						var category = event.point.name;
						if (!category || category.trim() == '' || category == '{0}')
							return;
						var win = window.open('{1}', '_blank');
						win.focus();
					}}", "(NULL)", string.Format(targetReportScript.Script, "' + encodeURIComponent(encodeURIComponent(category)) + '"));
                funnel.Events = new PlotOptionsFunnelEvents();
                funnel.Events.Click = script;
                funnel.Cursor = Teltera.Web.UI.HighCharts.Enums.Cursors.Pointer;
            }

            var labelFormatFunction = FormatUtility.GetJsFormatFunction(report, ChartField.Label, TableCollection.Source);
            var valueFormatFunction = FormatUtility.GetJsFormatFunction(report, ChartField.Value, TableCollection.Source);
            var showValueLabel = Utility.GetBool(GetChartProperty(report, "ShowValue"));
            var showSliceLabel = Utility.GetBool(GetChartProperty(report, "ShowSliceLabels"));
            var showPercentage = Utility.GetBool(GetChartProperty(report, "ShowPercentage"));

            funnel.DataLabels = new PlotOptionsFunnelDataLabels();
            // Labels are drawn when any one of slice name, value or percentage is switched on.
            funnel.DataLabels.Enabled = showSliceLabel || showValueLabel || showPercentage;
            funnel.DataLabels.Color = Color.FromName("black");
            funnel.DataLabels.Distance = 15;
            funnel.DataLabels.Style = string.Format("fontSize:'{0}px'", 12);
            // The width style is appended only for a positive setting, so zero or less leaves
            // label width to the chart.
            if (AdHocSettings.HighChartLabelWidth > 0)
            {
                funnel.DataLabels.Style += string.Format(",width:'{0}'", AdHocSettings.HighChartLabelWidth);
            }

            // The formatter concatenates only the enabled parts; the percentage is wrapped in
            // parentheses only when a name or value precedes it. With slice labels and percentage
            // on, a slice shows "<b>Name</b> (25%)"; with percentage alone it shows "25%".
            funnel.DataLabels.Formatter = "function(){var html = ''" + (showSliceLabel ? " + '<b>' + (" + labelFormatFunction + ")(this.point.name) + '</b>'" : "") +
                                      (showValueLabel ? " + ' ' + (" + valueFormatFunction + ")(this.y) " : "") +
                                      (showPercentage ? " + " + ((showSliceLabel | showValueLabel) ? "' (' + " : "") + " jq$.formatNumber(this.percentage, {format:\"0.##%\",locale:\"us\"}) " + ((showSliceLabel | showValueLabel) ? " + ')'" : "") : "") +
                                      ";return html;}";

            var plotOption = new PlotOptions();
            plotOption.Funnel = funnel;

            configuration.SetPlotOptions(plotOption);
        }

        private void RenderSeries(HighchartsConfig config, Report report, FunnelChartDataGenerator funnelChartDataGenerator)
        {
            var series = new Series();
            series.Name = "value";

            // Labels are HTML-encoded before the configured post-processing hook sees them, and
            // quotes are escaped afterwards for the emitted script.
            var labeles = funnelChartDataGenerator.Labels
                .Select(label => label.XssHtmlEncode())
                .ToArray();
            labeles = AdHocSettings.AdHocConfig.PostProcessHighChartLabels(report, labeles);

            var values = funnelChartDataGenerator.Values;
            // Points are indexed by label, so Values must hold at least as many entries as the
            // processed label array.
            Point[] points = new Point[labeles.Length];
            for (int i = 0; i < labeles.Length; i++)
            {
                string newLabel = EscapeQuotes(labeles[i]);
                points[i] = new Point()
                {
                    Name = (string.IsNullOrEmpty(newLabel) ? " ": newLabel),
                    Y = values[i],
                };
            }
            series.Data = new Data(points);
            config.SetSeries(series);
        }

        private void RenderTooltip(HighchartsConfig config, Report report)
        {
            var showPercentage = Utility.GetBool(GetChartProperty(report, "ShowPercentage"));
            var labelFormatFunction = FormatUtility.GetJsFormatFunction(report, ChartField.Label, TableCollection.Source);
            var valueFormatFunction = FormatUtility.GetJsFormatFunction(report, ChartField.Value, TableCollection.Source);
            // Percentage text follows the data-label format "0.##%" with the us locale, so
            // tooltips and labels agree.
            var percentageText = showPercentage ? " + ' (' + jq$.formatNumber(this.percentage, {format:\"0.##%\",locale:\"us\"}) + ')'" : "";
            var tooltip = new Tooltip();
            var formatterJS = string.Format(
                 @"
				var label = this.key;
				if (!label || label == ' ') label = '" + "\u00A0" + @"'; /*nbsp*/
				html = ['<span style=""font - size:11px"">' + (label ? ({0})(label) : label) + '</span>'];
				html.push('<b>' + ({1})(this.y) {2} + '</b>'); 
			", labelFormatFunction, valueFormatFunction, percentageText);
            // GetTooltipFormatter wraps this body, which fills the html array from the point's key
            // and y value.
            tooltip.Formatter = GetTooltipFormatter(config, formatterJS);
            config.SetTooltip(tooltip);
        }

        private void RenderLegend(HighchartsConfig config)
        {
            var legend = new Legend();
            legend.Enabled = true;
            config.SetLegend(legend);
        }

        public override ChartDataGeneratorBase CreateDataGenerator()
        {
            return new FunnelChartDataGenerator();
        }

        public override Control Render(Report report, string mwSet)
        {
            FunnelChart chart = InitializeChart(report);
            HighchartsConfig config = chart.ChartOptions;
            // The cast relies on DataGenerator having come from CreateDataGenerator, which returns
            // a FunnelChartDataGenerator.
            var funnelChartDataGenerator = (FunnelChartDataGenerator)DataGenerator;
            if (funnelChartDataGenerator.Values == null || funnelChartDataGenerator.Values.Length == 0)
                return CreateZeroChartResult();

            // SetOptions, RenderSeries, RenderTooltip and RenderLegend each write a separate
            // section of the same config, after the empty-data check has passed.
            SetOptions(chart, report);
            RenderSeries(config, report, funnelChartDataGenerator);
            RenderTooltip(config, report);
            RenderLegend(config);

            if (!report.IsRenderingToPicture)
            {
                return chart;
            }
            else
            {
                return RenderAsPicture(chart, report, mwSet);
            }
        }

        public HighChartFunnelChart()
        {
            Name = ManagedResources.Instance["Funnel"];
            Properties.Add("ShowPercentage", new CheckBoxChartProperty(false, ManagedResources.Instance["ShowPercentage"]));
            Properties.Add("ShowValue", new CheckBoxChartProperty(false, ManagedResources.Instance["ShowValueLabels"]));
            // Slice names are the only label part shown by default; value and percentage start
            // off.
            Properties.Add("ShowSliceLabels", new CheckBoxChartProperty(true, ManagedResources.Instance["ShowSliceLabels"]));
            Properties.Add("Scale", new TextboxChartProperty("", ManagedResources.Instance["ScalePercent"]));
            var sizeOptions = new NameValueCollection { { ManagedResources.Instance["Width"], "Width" }, { ManagedResources.Instance["Height"], "Height" } };
            Properties.Add("Mode", new DropdownChartProperty("Height", ManagedResources.Instance["Mode"], sizeOptions));
            Properties.Add("TargetReport", new TargetReportChartProperty(ManagedResources.Instance["TargetReport"]));

        }
    }
}
