using System;
using System.Web;
using System.Web.Services;
using System.Web.Script.Serialization;
using System.Web.Script.Services;

namespace Teltera.AdHoc.Webservices
{
    [WebService(Namespace = "http://teltera.com/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.ComponentModel.ToolboxItem(false)]
    [ScriptService]
    public class ReportRenderer : WebService
    {
        /// <summary>
        /// Renders a report based on specified name with default parameters
        /// </summary>
        /// <param name="reportName">Name of the report</param>
        /// <returns>Report rendered in HTML</returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Xml)]
        public string RenderReportSet(string reportName)
        {
            var generator = new HtmlOutputGenerator();
            generator.RenderingOptions.ShowLogo = false;
            ReportSet reportSet = AdHocSettings.AdHocConfig.LoadFilteredReportSet(reportName);
            if (reportSet == null)
            {
                return ManagedResources.Instance["js_ReportNotFound"];
            }

            return generator.GenerateHtml(reportSet, false, true, 0, 0);
        }

        /// <summary>
        /// Renders a report with filters specified
        /// </summary>
        /// <param name="reportName">Name of the report</param>
        /// <param name="filters">JSON-encoded filter list</param>
        /// <returns>Report rendered in HTML</returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Xml)]
        public string RenderReportSetWithFilters(string reportName, string filters)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            serializer.MaxJsonLength = Int32.MaxValue - 3;
            ReportService.FilterJson[] rFilters = serializer.Deserialize<ReportService.FilterJson[]>(filters);

            ReportSet reportSet = AdHocSettings.AdHocConfig.LoadFilteredReportSet(reportName);
            if (reportSet == null)
            {
                return ManagedResources.Instance["js_ReportNotFound"];
            }
            int i = 0;
            foreach (Filter filter in reportSet.Filters)
            {
                if (i >= rFilters.Length) break;

                filter.Value = rFilters[i].Value;
                i++;
            }

            HtmlOutputGenerator generator = new HtmlOutputGenerator();
            return generator.GenerateHtml(reportSet, false, true, 0, 0);
        }

        /// <summary>
        /// Exports a report into the format specified
        /// </summary>
        /// <param name="reportName">Name of the report</param>
        /// <param name="output">Output format</param>
        /// <returns>Binary report data</returns>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Xml)]
        public byte[] ExportReportSet(string reportName, string output)
        {
            ReportSet reportSet = AdHocSettings.AdHocConfig.LoadFilteredReportSet(reportName);
            byte[] report = reportSet == null ? new byte[0] : reportSet.GenerateOutput(output);

            return report;
        }

        /// <summary>
        /// Exports a report with filters specified
        /// </summary>
        /// <param name="reportName">Name of the report</param>
        /// <param name="output">Output format</param>
        /// <param name="filters">JSON-encoded filter list</param>
        /// <returns>Binary report data</returns>
        [WebMethod(EnableSession = true, MessageName = "ExportReportSetWithFilters")]
        [ScriptMethod(ResponseFormat = ResponseFormat.Xml)]
        public byte[] ExportReportSet(string reportName, string output, string filters)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            serializer.MaxJsonLength = Int32.MaxValue - 3;
            ReportService.FilterJson[] rFilters = serializer.Deserialize<ReportService.FilterJson[]>(HttpUtility.UrlDecode(filters));

            ReportSet reportSet = AdHocSettings.AdHocConfig.LoadFilteredReportSet(reportName);
            int i = 0;
            if (reportSet != null)
            {
                foreach (Filter filter in reportSet.Filters)
                {
                    if (i >= rFilters.Length) break;

                    filter.Value = rFilters[i].Value;
                    i++;
                }
            }

            byte[] report = reportSet == null ? new byte[0] : reportSet.GenerateOutput(output);
            return report;
        }
    }
}
