/*
 * Builds a Highcharts area chart control. ChartOptions builds the Area config once, sizing it from
 * Height and from Width unless IsFullWidth, and caches it. GenerateInitializationScript turns that
 * config into client script that creates the chart and tilts x-axis labels on narrow containers.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using Teltera.Web.UI.HighCharts.Enums;
using Teltera.Web.UI.HighCharts.Helpers;
using Teltera.Web.UI.HighCharts.Options;

#pragma warning disable 1591
namespace Teltera.Web.UI.HighCharts
{
    [ToolboxData("<{0}:AreaChart runat=server></{0}:AreaChart>")]
    public class AreaChart : HighChartBase
    {
        private HighchartsConfig chartOptions;

        #region Properties

        protected override string ChartContainerIdPrefix { get { return "AreaChart"; } }

        /// <summary>
        /// When true, no width goes into the config, so the container decides it. This only counts
        /// if it is set before ChartOptions is first read.
        /// </summary>
        public bool IsFullWidth { get; set; }

        public override HighchartsConfig ChartOptions
        {
            get
            {
                if (chartOptions == null)
                {
                    chartOptions = new HighchartsConfig("chart");
                    var chartOptionConfig = new Teltera.Web.UI.HighCharts.Options.Chart
                    {
                        Type = ChartTypes.Area
                    };

                    if (!IsFullWidth)
                    {
                        chartOptionConfig.Width = (Number)Width.Value;
                    }
                    chartOptionConfig.Height = (Number)Height.Value;

                    chartOptions.InitChart(chartOptionConfig);
                }
                return chartOptions;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// The size is set here, before any read of ChartOptions, whose getter reads Width and
        /// Height only once when it builds the cached config.
        /// </summary>
        public AreaChart(Unit width, Unit height)
        {
            SetWidth(width);
            SetHeight(height);
        }

        #endregion

        #region Protected Methods

        protected override string GenerateInitializationScript()
        {
            var options = ChartOptions.GetOptions();
            // Replaces the literal zero rotation with the script variable rotationValue, so the
            // first label angle follows the container width. Only text written exactly as
            // "rotation: 0" is replaced.
            options = options.Replace("rotation: 0", "rotation: rotationValue");
            // The script fills htmlChartColors with a palette only when it is missing or empty. It
            // stores the chart in a global named after the container id plus Instance. On resize
            // it waits 500 ms and retunes the labels: a container shrinking from 700 to 480 pixels
            // gets rotation 270, and one widened back past 550 gets 0.
            var script = @"
if (typeof htmlChartColors == 'undefined' || htmlChartColors == null || htmlChartColors.length == 0) {
	htmlChartColors = ['#2F7ED8', '#0D233A', '#8BBC21', '#910000', '#1AADCE', '#492970', '#F28F43', '#77A1E5', '#C42525', '#A6C96A', '#D8702F', '#3A1E0D', '#BC218B', '#009100', '#CE501A', '#705D29', '#4372F2', '#E5A377', '#25C425', '#C96AA6', '#1E5289', '#A6670E', '#2B279F', '#BCEB5E', '#B519A8'];
}
Highcharts.setOptions({
  colors: htmlChartColors
});

var w = jq$('#" + ChartContainerId + @"').width();
var rotationValue = 0;
if (w < 550) {
	rotationValue = 270;
}
"+ChartContainerId+@"Instance = new Highcharts.Chart({" + options + @"}, function(chartObj) {
	var previousWidth = jq$('#" + ChartContainerId + @"').width();
	if (typeof previousWidth === 'undefined')
		previousWidth = 0;
	var waitForFinalEvent = (function () {
		var timers = {};
		return function (callback, ms, uniqueId) {
		if (!uniqueId) {
		  uniqueId = 'Dont call this twice without a uniqueId';
		}
		if (timers[uniqueId]) {
		  clearTimeout (timers[uniqueId]);
		}
		timers[uniqueId] = setTimeout(callback, ms);
	  };
	})();
    jq$(window).on('resize." + ChartContainerId + @"', function() {
		waitForFinalEvent(function(){
			var newWidth = jq$('#" + ChartContainerId + @"').width();
			if (newWidth !== previousWidth) {
				if (typeof chartObj.options.xAxis[0].labels === 'undefined') {
					chartObj.options.xAxis[0].labels = {};
				}
				if (newWidth < 550) {                        
					chartObj.options.xAxis[0].labels.rotation = 270;
					chartObj.xAxis[0].update();
				} else {
					chartObj.options.xAxis[0].labels.rotation = 0;
					chartObj.xAxis[0].update();
				}
			}
			previousWidth = newWidth;
		}, 500, " + ChartContainerId + @");
    });
});";
            return script;
        }
        #endregion
    }
}
