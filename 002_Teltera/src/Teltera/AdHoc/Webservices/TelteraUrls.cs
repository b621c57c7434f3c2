/*
 * Response object that snapshots, from AdHocSettings, the response server, resources provider,
 * designer, viewer, settings and report list URLs plus the resources path. All values are set once
 * in the internal constructor, so they reflect the settings at the moment the object is created.
 * DashboardViewerConfig, by contrast, fills only three of these and only on an explicit Initialize
 * call.
 */
namespace Teltera.AdHoc.Webservices
{
    using System;
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.Xml.Schema;

    [Serializable]
    public class TelteraUrls : ResponseObject
    {
        public string ResponseServerUrl;
        public string ResourcesProviderUrl;
        public string DashboardDesignerUrl;
        public string DashboardViewerUrl;
        public string InstantReportUrl;
        public string SettingsUrl;
        public string ReportDesignerUrl;
        public string ReportListUrl;
        public string ReportViewerUrl;
        public string ResourcesPath;

        internal TelteraUrls()
        {
            ResponseServerUrl = AdHocSettings.ResponseServer;
            ResourcesProviderUrl = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter;
            DashboardDesignerUrl = AdHocSettings.DashboardDesignerUrl;
            DashboardViewerUrl = AdHocSettings.DashboardViewer;
            InstantReportUrl = AdHocSettings.InstantReport;
            SettingsUrl = AdHocSettings.SettingsPageUrl;
            ReportDesignerUrl = AdHocSettings.ReportDesignerUrl;
            ReportListUrl = AdHocSettings.ReportList;
            ReportViewerUrl = AdHocSettings.ReportViewer;
            ResourcesPath = AdHocSettings.ResourcesPath;
        }
    }
}
