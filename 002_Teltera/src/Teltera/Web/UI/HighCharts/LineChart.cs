/*
 * Builds a Highcharts line chart and the browser script that draws it. On first read, ChartOptions
 * creates a config and caches it: a line chart, a pixel size taken from the control's Width and
 * Height when these are non-zero, an empty title and credits off. GenerateInitializationScript
 * serializes that config and wraps it in a self-running script. The script fills in a default
 * colour palette when the page defines none and sizes the container to a dashboard tile, print
 * size, report part or autoWide block. It then turns x-axis labels to 270 degrees whenever the
 * container is narrower than 550 pixels, both at creation and on each window resize.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using Teltera.Web.UI.HighCharts.Enums;
using Teltera.Web.UI.HighCharts.Helpers;
using Teltera.Web.UI.HighCharts.Options;

namespace Teltera.Web.UI.HighCharts
{
    [Serializable]
    public class LineChart : HighChartBase
    {
        /// <summary>
        /// Built on the first ChartOptions read and reused after that. Width and Height are read
        /// only at that moment, so later size changes do not reach an existing config.
        /// </summary>
        private HighchartsConfig chartOptions;

        protected override string ChartContainerIdPrefix
        {
            get
            {
                return "LineChart";
            }
        }

        public override HighchartsConfig ChartOptions
        {
            get
            {
                if (chartOptions == null)
                {
                    chartOptions = new HighchartsConfig("chart", ChartContainerId);

                    var chartFirstLevel = new Teltera.Web.UI.HighCharts.Options.Chart
                    {
                        Type = ChartTypes.Line
                    };
                    // Convert.ToInt32 rounds the double to the nearest integer, with ties to even,
                    // so 400.6 becomes 401. A zero width is treated as unset and leaves Width off
                    // the config.
                    var width = Convert.ToInt32(Width.Value);
                    if (width != 0)
                    {
                        chartFirstLevel.Width = (Number)width;
                    }
                    // Height follows the same rule as width: zero leaves it off the config.
                    var height = Convert.ToInt32(Height.Value);
                    if (height != 0)
                    {
                        chartFirstLevel.Height = (Number)height;
                    }

                    chartOptions.InitChart(chartFirstLevel);

                    // An empty title text means no chart title is drawn.
                    var title = new Title();
                    title.Text = "";
                    chartOptions.SetTitle(title);

                    var credits = new Credits();
                    credits.Enabled = false;
                    chartOptions.SetCredits(credits);
                }

                return chartOptions;
            }
        }

        protected override string GenerateInitializationScript()
        {
            var generatedOptions = ChartOptions.GetOptions();
            // Every literal rotation: 0 in the options text is replaced with a getter that reads the
            // script variable rotationValue, so the serialized text must use exactly that spacing for
            // the swap to apply.
            generatedOptions = generatedOptions.Replace(@"rotation: 0", @"get rotation() { return rotationValue; }");
            // The serialized options are pasted between "var options = {" and "};". GetOptions
            // must therefore return object members without their own outer braces.
            string initScript = @"
				(function () {
					if (typeof htmlChartColors == 'undefined' || htmlChartColors == null || htmlChartColors.length == 0) {
						htmlChartColors = ['#2F7ED8', '#0D233A', '#8BBC21', '#910000', '#1AADCE', '#492970', '#F28F43', '#77A1E5', '#C42525', '#A6C96A', '#D8702F', '#3A1E0D', '#BC218B', '#009100', '#CE501A', '#705D29', '#4372F2', '#E5A377', '#25C425', '#C96AA6', '#1E5289', '#A6670E', '#2B279F', '#BCEB5E', '#B519A8'];
					}
					Highcharts.setOptions({
						colors: htmlChartColors
					});

					if (typeof String.prototype.endsWith !== 'function') {
						String.prototype.endsWith = function(suffix) {
							return this.indexOf(suffix, this.length - suffix.length) !== -1;
						};
					}

					var options = {";
            initScript += generatedOptions;
            // The rotation getter reads rotationValue only when Highcharts reads the options at
            // the new Highcharts.Chart call. By then the width check further down has run, so a
            // 500-pixel container gets 270 and a 600-pixel one gets 0.
            initScript += @"};

					function SetChartWidth(place, width) {
						var cont = jq$(place);
						var contParent = cont.parent();
						var outerSpan = contParent.parent();

						cont.css('width', width);
						contParent.css('width', width);
						outerSpan.css('width', width);

						utility.defaults(options.chart, {
							width: width
						}, true);
					}

					function SetChartHeight(place, height) {
						var cont = jq$(place);
						var contParent = cont.parent();
						var outerSpan = contParent.parent();

						cont.css('height', height);
						contParent.css('height', height);
						outerSpan.css('height', height);

						utility.defaults(options.chart, {
							height: height
						}, true);
					}

					var id = '" + ChartContainerId + @"';
					var width = " + Width.Value.ToString() + @";
					var height = " + Height.Value.ToString() + @";

					var chartCont = jq$('#' + id);
					chartCont.css('overflow', 'visible');

					var isPrint = " + IsPrint.ToString().ToLower() + @";
					var isDashboard = " + IsDashboard.ToString().ToLower() + @";
					var isReportPart = chartCont.closest('.report-part').length > 0;

					function FixWidth(cont) {
						if (isDashboard) {
							var oldTile = jq$(cont).closest('.db-dashboard-report-content');
							if (oldTile.length > 0) {
								var tileWidth = oldTile.width();
								SetChartWidth(cont, tileWidth);
								SetChartHeight(cont, height);
								return;
							}

							var newTile = jq$(cont).closest('.iz-dash-tile,.teltera-gallery-item').find('div.report');
							if (newTile.length > 0) {
								var tileWidth = newTile.width(),
									tileHeight = CalcAvailableTileHeight(newTile) - 6;
								SetChartWidth(cont, tileWidth);
								SetChartHeight(cont, tileHeight);
								return;
							}
						}

						if (isPrint) {
							SetChartWidth(cont, width);
							SetChartHeight(cont, height);
							return;
						}

						if(isReportPart) {
							var reportPartContainer = chartCont.closest('.report-part');
							var reportPartWidth = reportPartContainer.width(),
								reportPartHeight = reportPartContainer.height();
							if(reportPartWidth > 0 && reportPartHeight > 0) {
								var reportsDiv = chartCont.closest('[id$=\'_ReportsDiv\']');
								var outerSpan = chartCont.closest('[id$=\'_outerSpan\']');
								outerSpan.hide();
								var occupiedHeight = reportsDiv.height();
								outerSpan.show();
								SetChartWidth(cont, reportPartWidth);
								SetChartHeight(cont, reportPartHeight - occupiedHeight);
								return;
							}
						}

						var autoWideDiv = cont.closest('.autoWide'),
							isAutoWideDivExist = autoWideDiv.length > 0;
						if (isAutoWideDivExist) {
							var actualWidth = autoWideDiv.width();
							SetChartWidth(cont, actualWidth);
							SetChartHeight(cont, height);
						}
					}

					FixWidth(chartCont);

					var w = chartCont.width();
					var rotationValue = 0;
					if (w < 550) {
						rotationValue = 270;
					}

					var instance = new Highcharts.Chart(options, function(chartObj) {
						var previousWidth = chartCont.width();
						if (typeof previousWidth === 'undefined')
							previousWidth = 0;
						jq$(window).on('resize.' + id, function() {
							if (chartCont.length == 0 || typeof chartCont[0] == 'undefined')
								return;
							FixWidth(chartCont);
							var newWidth = chartCont.width();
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
						});
					});
				})();";

            // The returned script declares its helpers inside a function that runs at once. Only
            // htmlChartColors, the endsWith polyfill and the namespaced resize handler are left on
            // shared objects. The resize handler is bound under 'resize.' plus the container id,
            // so every chart owns a handler that can be told apart by id. Inside FixWidth, the
            // first matching layout wins. In the report-part case the outer span is hidden while
            // the reports div is measured, so that height leaves out the chart, and it is
            // subtracted from the part height. For example, a part 400 high holding 60 of other
            // content gives a chart height of 340.
            return initScript;
        }

        /// <summary>
        /// The size is set here, before anything reads ChartOptions, because the cached config
        /// takes its chart width and height from these values on its first read.
        /// </summary>
        public LineChart(Unit width, Unit height)
        {
            SetWidth(width);
            SetHeight(height);
        }
    }
}
