/*
 * Base web control for Highcharts charts: subclasses supply a container id prefix, chart options
 * and an initialization script, and this class turns them into markup. RenderContentsToString
 * emits a container div with a random id. It follows it with a script that can switch off
 * animation and then runs the subclass script on document ready. Configured customization hooks
 * may then edit the markup. ChartContainerId also names the control's own element <id>_outerSpan,
 * which the client sizing code searches for. GenerateStandaloneChartHeader wraps chart markup in a
 * full HTML page with scripts and report-set CSS.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using Teltera.AdHoc;

namespace Teltera.Web.UI.HighCharts
{
    public abstract class HighChartBase : WebControl
    {
        /// <summary>
        /// Serializer available to subclasses, with MaxJsonLength raised to Int32.MaxValue - 3.
        /// </summary>
        protected JavaScriptSerializer Jss = new JavaScriptSerializer() { MaxJsonLength = Int32.MaxValue - 3 };

        /// <summary>
        /// Excluded from serialization; passed as is to the AdHocConfig.CustomizeChart overload in
        /// RenderContentsToString.
        /// </summary>
        [NonSerialized]
        internal System.Collections.Hashtable RepresentedChartProperties;
        /// <summary>
        /// IsDashboard and IsPrint are written into the client script as JavaScript true or false
        /// and choose the sizing branch in FixWidth.
        /// </summary>
        internal bool IsDashboard { get; set; }
        internal bool IsSeparated { get; set; }
        public bool IsPrint { get; set; }
        public bool IsAnimationEnabled
        {
            get
            {
                return isAnimationEnabled;
            }
            set
            {
                isAnimationEnabled = value;
            }
        }

        public bool LandscapePrint { get; set; }

        /// <summary>
        /// Defaults to true. When false, the wrapper script turns off animation for each listed
        /// series type before the chart is built.
        /// </summary>
        private bool isAnimationEnabled = true;

        /// <summary>
        /// The static lock and Random are shared by every chart instance. The lock keeps concurrent
        /// callers from using Random at the same time, since Random is not thread-safe.
        /// </summary>
        private static readonly object locker = new object();
        private static readonly Random rnd = new Random();
        private string chartContainerId;

        protected abstract string ChartContainerIdPrefix { get; }
        public abstract HighchartsConfig ChartOptions { get; }

        public string ChartContainerId
        {
            get
            {
                // Built once per control: the prefix plus a whole number from 0 to 999,999,999,
                // such as LineChart52718.
                if (chartContainerId == null)
                {
                    string random;
                    lock (locker)
                    {
                        // generate unique container id
                        random = Math.Truncate(rnd.NextDouble() * 1000000000).ToString();
                    }
                    chartContainerId = ChartContainerIdPrefix + random;
                }
                // Every read also sets the control's id attribute to the container id plus
                // _outerSpan, which the client code finds with [id$='_outerSpan']. A value given
                // through the setter reaches the attribute only on the next read.
                if (String.IsNullOrEmpty(Attributes["id"]))
                {
                    Attributes.Add("id", "");
                }
                Attributes["id"] = chartContainerId + "_outerSpan";
                return chartContainerId;
            }
            set
            {
                chartContainerId = value;
            }
        }

        public void SetWidth(Unit newWidth)
        {
            Width = newWidth;
        }

        public void SetHeight(Unit newHeight)
        {
            Height = newHeight;
        }

        protected abstract string GenerateInitializationScript();

        protected string GenerateInitalizationScriptWrapper()
        {
            var option = "";
            // Highcharts.setOptions is global, so this also applies to charts created later on the
            // same page.
            if (!IsAnimationEnabled)
            {
                option = @"
					Highcharts.setOptions({
						plotOptions: {
							animation: false,
							area: {animation: false},
							arearange: {animation: false},
							areaspline: {animation: false},
							areasplinerange: {animation: false},
							bar: {animation: false},
							boxplot: {animation: false},
							bubble: {animation: false},
							column: {animation: false},
							columnrange: {animation: false},
							errorbar: {animation: false},
							gauge: {animation: false},
							scatter: {animation: false},
							series: {animation:false},
							line: {animation: false},
							funnel: {animation: false},
							pie: {animation: false},
							spline: {animation: false},
							waterfall: {animation: false}
						}
					});";
            }
            // The subclass script runs on document ready inside try/catch, and any error is
            // rethrown as a string prefixed with 'High chart initialization error'. On success,
            // spans under p.renderedControlContainer in the enclosing autoWide div are removed.
            var template = $@"
				var {ChartContainerId}Instance;
				jq$(document).ready(function() {{
					{option}
					var container$ = jq$('#{ChartContainerId}');
					try {{
						{GenerateInitializationScript()}
						container$.closest('div.autoWide').find('p.renderedControlContainer>span').remove();
					}} catch (e) {{
						throw 'High chart initialization error: ' + e;
					}}
				}});";
            return template;
        }

        public static string GenerateStandaloneChartHeader(string chartsHtml, Report report)
        {
            // url provider
            var RESOURCE_URL = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter;

            var SCRIPT_URL_JQUERY = RESOURCE_URL + "js=jQuery.jq";
            var SCRIPT_URL_JQUERY_UI = RESOURCE_URL + "js=ModernScripts.jquery-3.5.1.min";
            var SCRIPT_URL_NUMBER_FORMATTER = RESOURCE_URL + "js=NumberFormatter";
            var SCRIPT_URL_HIGH_CHARTS = RESOURCE_URL + "js=vendor.highcharts.highcharts";
            var SCRIPT_URL_HIGH_CHARTS_MORE = RESOURCE_URL + "js=vendor.highcharts.highcharts-more";
            var SCRIPT_URL_HIGHCHARTS_FUNNEL = RESOURCE_URL + "js=vendor.highcharts.modules.funnel";
            var SCRIPT_URL_UTILITY = RESOURCE_URL + "js=Utility";
            var SCRIPT_URL_CUSTOM = RESOURCE_URL + "js=CustomScripts";
            // scripts config
            var srcs = new List<string>();
            // jquery lib
            srcs.Add(SCRIPT_URL_JQUERY);
            srcs.Add(SCRIPT_URL_JQUERY_UI);
            // number format
            srcs.Add(SCRIPT_URL_NUMBER_FORMATTER);
            // high charts
            srcs.Add(SCRIPT_URL_HIGH_CHARTS);
            // The more and funnel modules come after the Highcharts core, which they extend.
            srcs.Add(SCRIPT_URL_HIGH_CHARTS_MORE);
            srcs.Add(SCRIPT_URL_HIGHCHARTS_FUNNEL);
            srcs.Add(SCRIPT_URL_UTILITY);
            srcs.Add(SCRIPT_URL_CUSTOM);

            // The URL list is handed over in load order, and the returned markup goes into the
            // page head unchanged.
            var scripts = Teltera.AdHoc.Utility.GetScriptsEmbeded(srcs);

            var customCss = new StringBuilder();
            customCss.AppendLine();
            // report must not be null, because its ParentReportSet supplies the custom CSS.
            AdHocStyle.RenderReportSetCustomCss(customCss, report.ParentReportSet);
            customCss.AppendLine();

            // Margin and padding are reset on html, body and div, and the report-set CSS is placed
            // after the scripts.
            return $"<!doctype html><meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge\"><html><head><style type='text/css'>html, body, div {{margin: 0;padding: 0;}}</style>{scripts}<style type='text/css'>{customCss}</style></head><body>{chartsHtml}</body></html>";
        }

        public string GenerateStandaloneChart(Report report)
        {
            return GenerateStandaloneChartHeader(RenderContentsToString(), report);
        }

        public string RenderContentsToString()
        {
            var builder = new StringBuilder();

            builder.Append("<div>");

            // The line chart script later overrides the inline overflow:hidden on this element
            // with visible.
            var content = $"<div id='{ChartContainerId}' style='position:relative; overflow:hidden; page-break-inside: avoid;'></div>";
            builder.Append(content);

            // Adds String.prototype.trim ahead of the chart script for browsers without it.
            builder.Append("<script type='text/javascript'>");
            builder.Append(@"
					if (typeof String.prototype.trim !== 'function') {
						String.prototype.trim = function () {
							return this.replace(/^\s+|\s+$/g, '');
						}
					}");

            builder.Append(GenerateInitalizationScriptWrapper());
            builder.Append("</script>");

            builder.Append("</div>");

            // The hooks get the finished builder itself, so they can change or add to the markup
            // before it is returned. Both AdHocConfig overloads run before the delegate.
            if (AdHocSettings.AdHocConfig != null)
            {
                AdHocSettings.AdHocConfig.CustomizeChart(builder);
                AdHocSettings.AdHocConfig.CustomizeChart(builder, RepresentedChartProperties);
            }
            if (AdHocSettings.CustomizeChartDelegate != null)
            {
                AdHocSettings.CustomizeChartDelegate(builder);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Writes the markup inside the control's own tag, whose id ChartContainerId sets to
        /// &lt;id&gt;_outerSpan.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter output)
        {
            output.Write(RenderContentsToString());
        }
    }
}
