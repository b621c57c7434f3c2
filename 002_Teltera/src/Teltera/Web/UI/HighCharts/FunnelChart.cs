/*
 * Builds a Highcharts funnel chart as a web control. The ChartOptions getter assembles the
 * server-side options once, and GenerateInitializationScript turns them into a browser script that
 * HighChartBase wraps and renders. In the browser the script sets a color palette and sizes the
 * container to fit a dashboard tile, print layout, report part or auto-wide div. It then creates
 * the chart and re-spreads and truncates the funnel data labels after each redraw. Width and
 * Height must be set before ChartOptions is first read, because the built options are cached.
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
    public class FunnelChart : HighChartBase
    {
        /// <summary>
        /// Null until ChartOptions is first read; after that, later changes to Width or Height no
        /// longer reach these server-side options.
        /// </summary>
        private HighchartsConfig chartOptions;

        protected override string ChartContainerIdPrefix
        {
            get
            {
                // Prefix of the random container id made in HighChartBase.ChartContainerId, giving
                // ids such as FunnelChart482913007.
                return "FunnelChart";
            }
        }

        public override HighchartsConfig ChartOptions
        {
            get
            {
                if (chartOptions == null)
                {
                    // Reading ChartContainerId here creates the random id on first use and also
                    // sets the outer span's id attribute.
                    chartOptions = new HighchartsConfig("chart", ChartContainerId);

                    var chartFirstLevel = new Teltera.Web.UI.HighCharts.Options.Chart
                    {
                        Type = ChartTypes.Funnel
                    };
                    // Convert.ToInt32 rounds the unit's double value, so 399.6 becomes 400. A size
                    // of zero is left unset in the options.
                    var width = Convert.ToInt32(Width.Value);
                    if (width != 0)
                    {
                        chartFirstLevel.Width = (Number)width;
                    }
                    var height = Convert.ToInt32(Height.Value);
                    if (height != 0)
                    {
                        chartFirstLevel.Height = (Number)height;
                    }

                    chartOptions.InitChart(chartFirstLevel);

                    var title = new Title();
                    title.Text = "";
                    chartOptions.SetTitle(title);

                    var credits = new Credits();
                    // Turns off the Highcharts credits label.
                    credits.Enabled = false;
                    chartOptions.SetCredits(credits);
                }

                return chartOptions;
            }
        }

        protected override string GenerateInitializationScript()
        {
            // GetOptions must return the option body without outer braces, because the script
            // below wraps it in var options = { ... }.
            var generatedOptions = ChartOptions.GetOptions();
            // Uses the fixed 25-color list only when the page has no htmlChartColors array or that
            // array is empty. Adds String.prototype.endsWith for browsers that lack it.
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
            // FixWidth takes the first layout that matches. An old dashboard tile uses the tile
            // width and the server height. A new tile or gallery item uses its width and
            // CalcAvailableTileHeight minus 6. Print uses the server sizes. A report part of
            // positive size subtracts the _ReportsDiv height, measured while the outer span is
            // hidden; for example a 400 px part minus 100 gives 300. Otherwise an autoWide div
            // supplies the width, and if nothing matches, no size is changed.
            initScript += @"};
					options.chart.events = {
							redraw: function () { teltera.visualization.disperseFunnelLabels(instance.renderer.box); truncateLabels(); }
					};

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

					var instance = new Highcharts.Chart(options, function(chartObj) {
						jq$(window).on('resize.' + id, function() {
							if (chartCont.length == 0 || typeof chartCont[0] == 'undefined')
								return;
							FixWidth(chartCont);
						});
						truncateLabels();
					});

					teltera.visualization.disperseFunnelLabels(instance.renderer.box);

					function truncateLabels(){
						var container = chartCont.find('.highcharts-container svg');
						container.find('.highcharts-data-labels tspan').each(function () {
							teltera.utils.html.adjustTextBlockInContainer(container, this);
						});
					}
				})();";

            // The script is an immediately invoked function, so id, options and helper functions
            // such as truncateLabels stay local to this chart; hoisting lets the redraw handler
            // call truncateLabels.
            return initScript;
        }

        /// <summary>
        /// Width and Height are set here so the first ChartOptions read sees them.
        /// </summary>
        public FunnelChart(Unit width, Unit height)
        {
            SetWidth(width);
            SetHeight(height);
        }
    }
}
