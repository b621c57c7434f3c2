/*
 * Renders a Highcharts bar or column chart as a web control. ChartOptions builds the chart config
 * on first read and caches it. The chart type comes from the orientation flag, and the size comes
 * from the control's Width and Height. GenerateInitializationScript serializes that config into a
 * self-invoking client script. The script sets a default color palette and fits the container to a
 * dashboard tile, print size, report part or auto-wide parent. It then picks the label rotation
 * from the fitted width, creates the chart and refits it on each window resize.
 */
using Teltera.Web.UI.HighCharts.Enums;
using Teltera.Web.UI.HighCharts.Helpers;
using Teltera.Web.UI.HighCharts.Options;
using System;
using System.Web.UI.WebControls;

namespace Teltera.Web.UI.HighCharts
{
	[Serializable]
	public class BarChart : HighChartBase
	{
		/// <summary>
		/// True yields ChartTypes.Bar (horizontal bars) and false yields ChartTypes.Column
		/// (vertical bars).
		/// </summary>
		private bool horizontal;
		/// <summary>
		/// Built once, on the first read of ChartOptions, and reused after that, so size or
		/// orientation changes made later do not reach it.
		/// </summary>
		private HighchartsConfig chartOptions;

		protected override string ChartContainerIdPrefix
		{
			get
			{
				// nameof is resolved at compile time, so a subclass also gets "BarChart" unless it
				// overrides this property.
				return nameof(BarChart);
			}
		}

		public override HighchartsConfig ChartOptions
		{
			get
			{
				if (chartOptions == null)
				{
					chartOptions = new HighchartsConfig("chart", ChartContainerId);

					var options = new Teltera.Web.UI.HighCharts.Options.Chart();

					options.Type = horizontal ? ChartTypes.Bar : ChartTypes.Column;

					// Convert.ToInt32 rounds a double to the nearest integer and sends ties to the
					// even one: 300.4 and 300.5 both become 300, while 301.5 becomes 302. A zero
					// size leaves the option unset.
					var width = Convert.ToInt32(this.Width.Value);
					if (width != 0)
					{
						options.Width = width;
					}

					var height = Convert.ToInt32(this.Height.Value);
					if (height != 0)
					{
						options.Height = height;
					}

					this.chartOptions.InitChart(options);
				}

				return chartOptions;
			}
		}

		protected override string GenerateInitializationScript()
		{
			// The serialized text has no outer braces; the script wraps it in braces to form the
			// client-side options object literal.
			var scriptOptions = this.ChartOptions.GetOptions();

			// Swaps the literal angle in the serialized options for a getter that reads the script
			// variable rotationValue, which the script sets to 270 when the container is under 550
			// pixels wide. Only the exact text "rotation: 0" is matched, so other spacing or values
			// pass through unchanged.
			scriptOptions = scriptOptions.Replace("rotation: 0", "get rotation() { return rotationValue; }");

			// Only the first segment is an interpolated string, which is why its braces are
			// doubled. The later segments are plain verbatim strings joined with +, so they use
			// single braces. IsPrint and IsDashboard are lowercased so the script receives the
			// literals true or false. The getColor helper brightens a palette color by (0.5 -
			// ratio) * 0.15: a value at min gets +0.075 and a value at max gets -0.075. The
			// 550-pixel check runs after FixWidth, so it sees the fitted container width rather
			// than the configured one.
			return $@"
				(function () {{
					if (typeof htmlChartColors == 'undefined' || htmlChartColors == null || htmlChartColors.length == 0) {{
						htmlChartColors = ['#2F7ED8', '#0D233A', '#8BBC21', '#910000', '#1AADCE', '#492970', '#F28F43', '#77A1E5', '#C42525', '#A6C96A', '#D8702F', '#3A1E0D', '#BC218B', '#009100', '#CE501A', '#705D29', '#4372F2', '#E5A377', '#25C425', '#C96AA6', '#1E5289', '#A6670E', '#2B279F', '#BCEB5E', '#B519A8'];
					}}

					Highcharts.setOptions({{
						colors: htmlChartColors
					}});

					var getColor = function(max, min, current, colorIndex) {{
						var idx = colorIndex % htmlChartColors.length;
						var baseColor = htmlChartColors[idx];
						var height = Math.abs(current - min);
						var maxHeight = (max - min);
						var ratio = (height / maxHeight);
						bValue = (0.5 - ratio) * 0.15;
						return Highcharts.Color(baseColor).brighten(bValue).get('rgb')
					}};

					if (typeof String.prototype.endsWith !== 'function') {{
						String.prototype.endsWith = function(suffix) {{
							return this.indexOf(suffix, this.length - suffix.length) !== -1;
						}};
					}}

					var options = {{{scriptOptions}}};

					function SetChartWidth(place, width) {{
						var cont = jq$(place);
						var contParent = cont.parent();
						var outerSpan = contParent.parent();

						cont.css('width', width);
						contParent.css('width', width);
						outerSpan.css('width', width);

						utility.defaults(options.chart, {{
							width: width
						}}, true);
					}}

					function SetChartHeight(place, height) {{
						var cont = jq$(place);
						var contParent = cont.parent();
						var outerSpan = contParent.parent();

						cont.css('height', height);
						contParent.css('height', height);
						outerSpan.css('height', height);

						utility.defaults(options.chart, {{
							height: height
						}}, true);
					}}

					var id = '{this.ChartContainerId}';
					var width = {this.Width.Value};
					" +
					"var height = " + this.Height.Value + @";

					var chartCont = jq$('#' + id);
					chartCont.css('overflow', 'visible');

					var isPrint = " + this.IsPrint.ToString().ToLower() + @";
					var isDashboard = " + this.IsDashboard.ToString().ToLower() + @";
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
						jq$(window).on('resize.' + id, function() {
							if (chartCont.length == 0 || typeof chartCont[0] == 'undefined')
								return;
							FixWidth(chartCont);
						});
					});

					if (rotationValue == 270) {
						instance.redraw();
					}
				})();";
		}

		public BarChart(System.Web.UI.WebControls.Unit width, Unit height, bool horizontal)
		{
			this.SetWidth(width);
			this.SetHeight(height);
			// The orientation is read only when ChartOptions is first built, so it must be set
			// before that first read.
			this.horizontal = horizontal;
		}
	}
}
