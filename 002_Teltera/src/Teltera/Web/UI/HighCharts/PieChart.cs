/*
 * Renders a pie chart as a server control by building its Highcharts configuration once and
 * emitting a self-running script that sizes the container, draws the chart and wires its browser
 * behaviour. The constructor stores width and height. The ChartOptions getter turns them into a
 * cached config with fixed margins, an empty title and credits turned off.
 * GenerateInitializationScript serialises that config and splices it, along with the size and
 * page-context flags, into the script text. Settings read by ChartOptions count only up to its
 * first access, since later reads return the cached object.
 */
using System;
using System.Web;
using System.Linq.Expressions;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;
using Teltera.Web.UI.HighCharts;
using Teltera.Web.UI.HighCharts.Options;
using Teltera.Web.UI.HighCharts.Helpers;
using Teltera.Web.UI.HighCharts.Enums;
using Teltera.Web.UI.HighCharts.Attributes;

namespace Teltera.Web.UI.HighCharts
{
	[Serializable]
	public class PieChart : HighChartBase
	{
		/// <summary>
		/// Built lazily on the first read of ChartOptions and reused after that.
		/// </summary>
		private HighchartsConfig chartOptions;
		protected override string ChartContainerIdPrefix
		{
			get { return "PieChart"; }
		}

		public bool UseGradient { get; set; }

		/// <summary>
		/// Internal, so only code in this assembly can turn on the rule that gives the last series
		/// path a default cursor.
		/// </summary>
		internal bool UseCombineBottom { get; set; }

		public override HighchartsConfig ChartOptions
		{
			get
			{
				if (chartOptions == null)
				{
					chartOptions = new HighchartsConfig("chart", ChartContainerId);

					var chartOptionsModel = new Chart();
					chartOptionsModel.Type = ChartTypes.Pie;
					chartOptionsModel.MarginLeft = 30;
					chartOptionsModel.MarginRight = 30;
					// Unit.Value is a double and is converted to int here; a zero result leaves
					// the model's size unset, so 400px gives Width 400 while 0 sets nothing.
					int intWidth = Convert.ToInt32(Width.Value);
					if(intWidth != 0)
					{
						chartOptionsModel.Width = intWidth;
					}
					int intHeight = Convert.ToInt32(Height.Value);
					if(intHeight != 0)
					{
						chartOptionsModel.Height = intHeight;
					}
					chartOptions.InitChart(chartOptionsModel);

					var title = new Title();
					// An empty text leaves the chart without a visible title.
					title.Text = "";
					chartOptions.SetTitle(title);
                    //Attempt to remove 'Highcharts.com' water mark
                    //REF: http://api.highcharts.com/highcharts#credits
                    Credits credits = new Credits()
                    {
                        Enabled = false
                    };
                    chartOptions.SetCredits(credits);
                }

				return chartOptions;
			}
		}

		protected override string GenerateInitializationScript()
		{
			var scriptGradient = "";
			var scriptPie = "";
			// Reading ChartOptions here builds the config if it is not built yet; the GetOptions
			// text is later placed between braces to form the options object literal.
			var generatedConfig = ChartOptions.GetOptions();

			// The window.highChartsGradientSet flag confines the colour remapping to one run per
			// page, so several pie charts on the same page do not each remap the global palette
			// again. Each colour becomes a radial gradient running from the colour to a copy
			// darkened by 0.3.
			if (UseGradient)
			{
				scriptGradient += @"
					if (typeof (window.highChartsGradientSet) === 'undefined') {
						Highcharts.getOptions().colors = Highcharts.map(Highcharts.getOptions().colors, function(color) {
							return {
								radialGradient: { cx: 0.5, cy: 0.3, r: 0.7 },
								stops: [
									[0, color],
									[1, Highcharts.Color(color).brighten(-0.3).get('rgb')] // darken
								]
							};
						});
						window.highChartsGradientSet = true;
					};";
			}

			// The script runs in an immediately invoked function. It falls back to a default
			// palette when no global htmlChartColors list is set, adds String.prototype.endsWith
			// where it is missing, and embeds the config. It then calls FixWidth once before
			// creating the chart. FixWidth checks these cases in order: separated (resize only
			// when printing), dashboard tiles (old tile width with the given height, or new tile
			// width with available height minus 6), printing, a report-part container (its height
			// minus the _ReportsDiv height, measured with the outer span hidden), and finally an
			// .autoWide ancestor. If none applies, the size is left alone.
			scriptPie = scriptGradient + @"
				(function () {
					if (typeof htmlChartColors == 'undefined' || htmlChartColors == null || htmlChartColors.length == 0) {
						htmlChartColors = ['#2F7ED8', '#0D233A', '#8BBC21', '#910000', '#1AADCE', '#492970', '#F28F43', '#77A1E5', '#C42525', '#A6C96A', '#D8702F', '#3A1E0D', '#BC218B', '#009100', '#CE501A', '#705D29', '#4372F2', '#E5A377', '#25C425', '#C96AA6', '#1E5289', '#A6670E', '#2B279F', '#BCEB5E', '#B519A8'];
					};

					Highcharts.setOptions({
						colors: htmlChartColors
					});

					if (typeof String.prototype.endsWith !== 'function') {
						String.prototype.endsWith = function(suffix) {
							return this.indexOf(suffix, this.length - suffix.length) !== -1;
						};
					}

					var options = {" + generatedConfig + @"};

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
					var isCombineBottom = " + UseCombineBottom.ToString().ToLower() + @";

					var chartCont = jq$('#' + id);

					var isSeparated = " + IsSeparated.ToString().ToLower() + @";
					var isPrint = " + IsPrint.ToString().ToLower() + @";
					var isDashboard = " + IsDashboard.ToString().ToLower() + @";
					var isReportPart = chartCont.closest('.report-part').length > 0;

					function FixWidth(cont) {
						if (isSeparated) {
							if (isPrint) {
								SetChartWidth(cont, width);
								SetChartHeight(cont, height);
							}
							return;
						}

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
						jq$(chartObj.series[0].data).each(function(i, e) {
							if (typeof e.legendItem != 'undefined' && e.legendItem) {
								e.legendItem.on('click', function(event) {
									var legendItem=e.name;
									event.stopPropagation();
									jq$(chartObj.series).each(function(j,f) {
										jq$(this.data).each(function(k,z) {
											if(z.name==legendItem) {
												z.setVisible(!z.visible);
											}
										});
									});
								});
							}
							if (typeof e.legendSymbol != 'undefined' && e.legendSymbol) {
								e.legendSymbol.on('click', function(event) {
									var legendItem=e.name;
									event.stopPropagation();
									jq$(chartObj.series).each(function(j,f) {
										jq$(this.data).each(function(k,z) {
											if(z.name==legendItem) {
												z.setVisible(!z.visible);
											}
										});
									});
								});
							}
						});
						var $container = jq$(chartObj.container),
						containerWidth = $container.width(),
						containerOffsetLeft = $container.offset().left;
						$container.find('div.highcharts-data-labels span').each(function(){
							var label = jq$(this),
							leftDx = 7,
							labelWidth = label.width(),
							labelOffsetLeft = label.offset().left;
							if(labelOffsetLeft < containerOffsetLeft){
								var dx = containerOffsetLeft - labelOffsetLeft;
								label.css({
									'left': dx + leftDx,
									'width': (labelWidth - dx) + 'px',
									'overflow': 'hidden',
									'text-overflow': 'ellipsis'
								});
							} else if(containerOffsetLeft + containerWidth < labelOffsetLeft + labelWidth) {
								var dx = (labelOffsetLeft + labelWidth) - (containerOffsetLeft + containerWidth);
								label.css({
									'width': (labelWidth - dx) + 'px',
									'overflow': 'hidden',
									'text-overflow': 'ellipsis'
								});
							}
						});
						if (isCombineBottom) {
							chartCont.find('.highcharts-series path:last-child').css('cursor', 'default');
						}
					});
				})();";

			// After the chart draws, the callback re-runs FixWidth from a window resize handler
			// namespaced by the container id. It also toggles every point that shares a clicked
			// legend entry's name across all series. Finally it trims data labels that overflow
			// the container. With container left 100 and width 300, a label at left 380 with width
			// 50 ends at 430, so dx is 30 and its width becomes 20px. A label starting at 90 with
			// width 60 gets dx 10, left 17 and width 50px.
			return scriptPie;
		}

		public PieChart(Unit width, Unit height)
		{
			// Width and height must be set before ChartOptions is first read, because the cached
			// config takes their values at that moment.
			SetWidth(width);
			SetHeight(height);
		}
	}
}
