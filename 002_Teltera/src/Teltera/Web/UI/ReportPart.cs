using System;
using System.Web;
using System.Text;
using System.Web.UI;
using System.ComponentModel;
using System.Web.UI.WebControls;
using Teltera.AdHoc;
using Teltera.AdHoc.Toolkits;

namespace Teltera.Web.UI
{
    /// <summary>
    /// ReportPart represents a control to be embedded in page for rendering portions of a report.
    /// On the first rendered part it includes the required scripts (referenced, combined, embedded or omitted)
    /// and then loads the requested report part from the response server on the client.
    /// </summary>
    public class ReportPart : AdHocControl
    {
        /// <summary>
        /// Specifies the report to be rendered.
        /// </summary>
        [Category("Data")]
        [Description("Report to be rendered")]
        [DefaultValue("")]
        public string Report
        {
            get
            {
                return report;
            }
            set
            {
                report = value;
            }
        }

        /// <summary>
        /// Specifies how to include AdHoc-related resources (JavaScript and CSS) in the property grid.
        /// </summary>
        [Category("Data")]
        [Description("Specifies how to include resources on the page (separated, embedded or omitted).")]
        [DefaultValue(Teltera.Web.UI.ResourcesInclusion.Referenced)]
        public ResourcesInclusion ResourcesInclusion
        {
            get
            {
                return resourcesInclusion;
            }
            set
            {
                resourcesInclusion = value;
            }
        }

        /// <summary>
        /// Specifies whether or not to combine all script references into one script tags.
        /// </summary>
        [Category("Data")]
        [Description("Specifies whether or not to combine all script references into one script tags.")]
        [DefaultValue(false)]
        public bool CombineScripts
        {
            get
            {
                return combineScripts;
            }
            set
            {
                combineScripts = value;
            }
        }


        /// <summary>
        /// Private utility variable, internal to class, to generate a unique ID, used as temporary work product when generating HTML.
        /// </summary>
        private string rpId;

        /// <summary>
        /// Flag that is set once if and only if report part scripts are added. 
        /// </summary>       
        internal bool PureHtmlScriptsAdded;


        /// <summary>
        /// Specifies report part to be rendered
        /// </summary>
        [Category("Operation")]
        [Description("Part for rendering in report")]
        [DefaultValue("")]
        public string Part
        {
            get
            {
                return part;
            }
            set
            {
                string newValue = value;
                // "fields" in any letter case is stored as "Detail"; both part and realPart hold
                // the normalized value, so Part reads back "Detail".
                if (newValue.ToLower() == "fields")
                    newValue = "Detail";
                realPart = newValue;
                part = newValue;
            }
        }

        /// <summary>
        /// Specifies whether or not to combine the named scripts requested for use in the control dependent upon ResourcesInclusion property setting.
        /// </summary>
        private bool combineScripts = false;

        /// <summary>
        /// Store the IReportResponseServer path, e.g. http://server/AdHocReports/WebReportResponseHandler.ashx
        /// </summary>
        private string responseServerPath = string.Empty;

        /// <summary>
        /// Get the IReportResponseServer class that this AdHoc control will use for service.	
        /// </summary>
        public string ResponseServerPath
        {
            get {
                if (!string.IsNullOrEmpty(responseServerPath))
                {
                    // A delimiter is appended so query text such as "wscmd=..." can be
                    // concatenated directly onto the path.
                    return RequestToolkit.AppendUrlDelimiter(responseServerPath);
                }
                return AdHocSettings.ResponseServerWithDelimiter; 
            }
            set {
                responseServerPath = value;
            }
        }

        /// <summary>
        /// Store the resources provider url, eg. http://server/AdHocReports/ResourcesProvider.ashx
        /// </summary>
        private string resourcesProviderPath = string.Empty;

        /// <summary>
        /// Get the resources provider url, eg. http://server/AdHocReports/ResourcesProvider.ashx
        /// </summary>
        public string ResourcesProviderPath
        {
            get
            {
                if (!string.IsNullOrEmpty(resourcesProviderPath))
                {
                    return RequestToolkit.PrepareResourcesUrl(resourcesProviderPath);
                }
                return AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter;
            }
            set
            {
                resourcesProviderPath = value;
            }
        }

        /// <summary>
        /// Saved report to display
        /// </summary>
        private string report = string.Empty;

        /// <summary>
        /// A flag indicating whether or not to render out javascript, css resources.
        /// </summary>
        private ResourcesInclusion resourcesInclusion = ResourcesInclusion.Referenced;

        /// <summary>
        /// A private stored copy of the part which is a normalized version of retrieving a report part.
        /// </summary>
        private string realPart = string.Empty;

        /// <summary>
        /// Stores the report path assigned by the caller.
        /// </summary>
        private string part = string.Empty;

        /// <summary>
        /// Intentionally does nothing: this control takes no child controls.
        /// </summary>
        protected override void CreateChildControls()
        {
        }

        /// <summary>
        /// Intentionally does nothing: this control takes no child controls.
        /// </summary>        
        protected override void OnInit(EventArgs e)
        {
        }

        /// <summary>
        /// Set the PureHtmlScriptsAdded flag for ALL ReportPart child controls recursively.
        /// This flag used in Render method.
        /// </summary>
        /// <param name="controls">Parent control collection</param>
        static void DisableScriptsAddition(ControlCollection controls)
        {
            foreach (Control child in controls)
            {
                if (child is ReportPart)
                    ((ReportPart) child).PureHtmlScriptsAdded = true;

                DisableScriptsAddition(child.Controls);
            }
        }

        /// <summary>
        /// This method is used to what comprises all of the HTML and javascript which will describe this control on the browser DOM.
        /// </summary>
        /// <param name="writer">Provides methods to write the rendered text to the current html output stream.</param>
        protected override void Render(HtmlTextWriter writer)
        {
            // With no report or no part, the base control's error rendering is used instead of the
            // loader script.
            if (!string.IsNullOrEmpty(HttpUtility.UrlEncode(Report)) && !string.IsNullOrEmpty(HttpUtility.UrlEncode(realPart)))
            {
                // All scripts resource inclusion
                bool scriptsAdded = false;

                // Only the first ReportPart rendered on the page emits scripts; it then flags
                // every ReportPart in the control tree so later ones skip this block.
                if (!PureHtmlScriptsAdded)
                {                    
                    // The walk starts from Page.Controls, so parts nested at any depth are
                    // flagged, including ones already rendered.
                    DisableScriptsAddition(Page.Controls);

                    // Fist control rendered time - include scripts
                    if (resourcesInclusion != ResourcesInclusion.Omitted)
                    {
                        // Remains true for Embedded too, which the inline script block further
                        // down depends on.
                        scriptsAdded = true;
                        
                        if (resourcesInclusion == ResourcesInclusion.Referenced ||
                            resourcesInclusion == ResourcesInclusion.Combined)
                        {
                            string scriptIncludeFormat = "<script src=\"" + ResourcesProviderPath + "{0}\" type=\"text/javascript\"></script>";
                            // CombineScripts only matters when inclusion is Referenced; Combined
                            // always takes the single-tag branch.
                            if (!combineScripts && resourcesInclusion == ResourcesInclusion.Referenced)
                            {
                                writer.WriteLine(scriptIncludeFormat, "js=AdHocQuery");
                                writer.WriteLine(scriptIncludeFormat, "js=jQuery.jq");
                                writer.WriteLine(scriptIncludeFormat, "js=jQuery.jqui");
                                writer.WriteLine(scriptIncludeFormat, "js=ModernScripts.jquery.purl");
                                writer.WriteLine(scriptIncludeFormat, "js=ModernScripts.url-settings");
                                writer.WriteLine(scriptIncludeFormat, "js=Utility");
                                writer.WriteLine(scriptIncludeFormat, "js=AdHocServer");
                                writer.WriteLine(scriptIncludeFormat, "js=NumberFormatter");
                                writer.WriteLine(scriptIncludeFormat, "js=vendor.highcharts.highcharts");
                                writer.WriteLine(scriptIncludeFormat, "js=vendor.highcharts.highcharts-more");
                                writer.WriteLine(scriptIncludeFormat, "js=vendor.highcharts.modules.funnel");
                                writer.WriteLine(scriptIncludeFormat, "js=ReportViewer");
                                writer.WriteLine(scriptIncludeFormat, "js=AdHocToolbarNavigation");
                                writer.WriteLine(scriptIncludeFormat, "js=moment");
                                writer.WriteLine(scriptIncludeFormat, "js=HtmlOutputReportResults");
                                writer.WriteLine(scriptIncludeFormat, "js=EditorBaseControl");
                                writer.WriteLine(scriptIncludeFormat, "js=MultilineEditorBaseControl");
                                writer.WriteLine(scriptIncludeFormat, "js=GaugeControl");
                                writer.WriteLine(scriptIncludeFormat, "js=ReportingServices");
                                writer.WriteLine(scriptIncludeFormat, "js=ReportScripting");
                                writer.WriteLine(scriptIncludeFormat, "js=CustomScripts");
                                // Localization is requested with js_nocache, so it is kept as its
                                // own tag in both branches.
                                writer.WriteLine(scriptIncludeFormat, "js_nocache=ModernScripts.TelteraLocalization");
                            }
                            else
                            {
                                writer.WriteLine(scriptIncludeFormat, "js=AdHocQuery,jQuery.jq,jQuery.jqui,ModernScripts.jquery.purl,ModernScripts.url-settings,Utility,AdHocServer,NumberFormatter,vendor.highcharts.highcharts,vendor.highcharts.highcharts-more,vendor.highcharts.modules.funnel,ReportViewer,AdHocToolbarNavigation,moment,HtmlOutputReportResults,EditorBaseControl,MultilineEditorBaseControl,GaugeControl,ReportingServices,ReportScripting,CustomScripts");
                                writer.WriteLine(scriptIncludeFormat, "js_nocache=ModernScripts.TelteraLocalization");
                            }
                        }
                    }

                    // Set marker javascript variable
                    writer.WriteLine("<script type=\"text/javascript\">var PartsScriptsInitialized = false;</script>");
                }

                // Use guid as it's most readable ID
                rpId = Guid.NewGuid().ToString().Replace('-', '_');

                // ReSharper disable NonLocalizedString

                // Render parameters
                string optionalParamsStr = string.Empty;
                var httpContext = HttpContext.Current;
                if (httpContext != null)
                {
                    var keys = httpContext.Request.Params.AllKeys;
                    foreach (string key in keys)
                    {
                        if (string.IsNullOrEmpty(key)) continue;
                        string lowerCaseKey = key.ToLower();
                        // Matches keys of the form p<digits>value in any case, e.g. "p3Value" or
                        // "P12VALUE"; the length check makes sure there is at least one character
                        // between "p" and "value".
                        if (lowerCaseKey.StartsWith("p") && lowerCaseKey.EndsWith("value") && lowerCaseKey.Length >= 7)
                        {
                            // Strips the leading "p" and the trailing "value", so "p12value"
                            // leaves "12".
                            lowerCaseKey = lowerCaseKey.Substring(1, lowerCaseKey.Length - 6);
                            var isParamKey = true;
                            for (int i = 0; i < lowerCaseKey.Length; i++)
                            {
                                if (!Char.IsDigit(lowerCaseKey[i]))
                                {
                                    isParamKey = false;
                                    break;
                                }
                            }

                            if (isParamKey)
                            {
                                // Only the values are URL-encoded; each matching key is forwarded
                                // under its original spelling.
                                optionalParamsStr = optionalParamsStr + "&" + key + "=" + HttpUtility.UrlEncode(HttpContext.Current.Request.Params[key]);
                            }
                        }
                    }
                }

                // Embedded inlines every script as text, including localization, and only the part
                // that emitted the scripts does this.
                if ((resourcesInclusion == ResourcesInclusion.Embedded) && scriptsAdded)
                {
                    writer.Write("<script type=\"text/javascript\">");
                    writer.Write(StaticResourceToolkit.AttachLocalizationResources(StaticResourceToolkit.GetAllJs("AdHocQuery,jQuery.jq,jQuery.jqui,ModernScripts.jquery.purl,ModernScripts.url-settings,Utility,AdHocServer,NumberFormatter,vendor.highcharts.highcharts,vendor.highcharts.highcharts-more,vendor.highcharts.modules.funnel,ReportViewer,AdHocToolbarNavigation,moment,HtmlOutputReportResults,EditorBaseControl,MultilineEditorBaseControl,GaugeControl,ReportingServices,ReportScripting,CustomScripts,ModernScripts.TelteraLocalization")));
                    writer.Write("</script>");
                }

                // The callback retries every 500 ms until PartsScriptsInitialized exists, unless
                // resources are Omitted ({4} is true), in which case the host page is expected to
                // have loaded the scripts itself.
                writer.Write(@"<script type=""text/javascript"">
function GotReportPart_{0}(returnObj, id) {{
	if (id != 'renderedreportpart' || !returnObj)
		return;
	if ({4} || typeof(PartsScriptsInitialized) != 'undefined'){{
		teltera.report.loadReportResponse(returnObj, ""#{0}"");
		PartsScriptsInitialized = true;
		AdHoc.Utility.InitGaugeAnimations(null, null);
	}}else
		setTimeout(function(){{ GotReportPart_{0}(returnObj, id); }}, 500);
}}
jq$(document).ready(function() {{
  responseServer = new AdHoc.ResponseServer('{1}', 0);
  resourcesProvider = new AdHoc.ResourcesProvider('{7}', 0);
	AjaxRequest('{1}', 'wscmd=renderedreportpart&wsarg0={2}&wsarg1={3}&wsarg2=alonenext&wsarg3=&wsarg4={5}{6}', GotReportPart_{0}, null, 'renderedreportpart');
}});</script>
<div id=""{0}""></div>", rpId, 
ResponseServerPath, HttpUtility.UrlEncode(Report), HttpUtility.UrlEncode(realPart), 
(resourcesInclusion == ResourcesInclusion.Omitted) ? "true":"false", Convert.ToBase64String(Encoding.UTF8.GetBytes(ResponseServerPath)), optionalParamsStr, ResourcesProviderPath);

                // ReSharper restore NonLocalizedString
            }
            else
            {
                //Render ErrorText
                base.Render(writer);
            }
        }
    }
}
