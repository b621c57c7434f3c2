/*
 * Builds the settings object that a report list page receives, reading every value from
 * AdHocSettings. Initialize always copies the display options (deleting, design links, category
 * character, thumbnails, settings and instant report links). It then checks three conditions: an
 * unauthenticated user, an invalid license key or a broken database connection. If any holds, it
 * sets Operational to false and returns with the server URLs, links and templates left unset.
 * Otherwise it builds the viewer and designer links and templates. When ChangParentUrlWhenRedirect
 * is on and the matching parent URL is set, those links point at the parent page's URL followed by
 * "?" instead of the built-in pages.
 */
using System;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc.Webservices
{
    public class ReportListConfig : ResponseObject
    {
        public bool AllowDeletingReports;

        public bool AllowDesignReports;

        public string CategoryCharacter;

        public bool ExpandCategorizedReports;

        /// <summary>
        /// Set to false when the user is unauthenticated, the license key is invalid or the
        /// database connection is broken; in that case the URL, timeout and template fields below
        /// keep their defaults.
        /// </summary>
        public bool Operational;

        public int ThumbnailHeight;

        public int ThumbnailWidth;

        public bool ThumbnailsAllowed;

        /// <summary>
        /// Copied from the SQL command timeout setting, and only in the operational branch.
        /// </summary>
        public int TimeOut;

        public string ResourcesProviderUrl;

        public string ResponseServerUrl;

        public string InstantReportUrl;

        public string SettingsLink;

        public string ReportDesignerLink;

        public string DashboardDesignerLink;

        /// <summary>
        /// Holds "_parent" when links should open in the parent page, otherwise an empty string.
        /// </summary>
        public string ReportDesignerTarget;

        public string ReportLinkTemplate;

        public string DashboardLinkTemplate;

        public string DashboardDesignerLinkTemplate;

        public string ReportDesignerLinkTemplate;

        public string InstantReportDesignerLinkTemplate;

        /// <summary>
        /// Copied only in the operational branch, so it stays false when Operational is false.
        /// </summary>
        public bool ChangParentUrlWhenRedirect;

        [Obsolete("Maintenance of default dialogs was stopped")]
        public bool UseDefaultDialogs;

        /// <summary>
        /// Each of these legacy templates is a navigation script cut at a NUL marker into the text
        /// before and after the report name. Because the script has one marker, the array holds two
        /// pieces.
        /// </summary>
        [Obsolete]
        public string[] ReportViewTemplate;

        [Obsolete]
        public string[] ReportDesignTemplate;

        [Obsolete]
        public string[] InstantReportDesignTemplate;

        [Obsolete]
        public string[] DashboardViewTemplate;

        [Obsolete]
        public string[] DashboardDesignTemplate;

        /// <summary>
        /// The instant flag switches the report viewer links to the instant report page, both for
        /// the built-in viewer and for a configured parent viewer URL.
        /// </summary>
        internal void Initialize(bool instant)
        {
            AllowDeletingReports = AdHocSettings.AllowDeletingReports;
            AllowDesignReports = AdHocSettings.ShowDesignLinks;
            CategoryCharacter = AdHocSettings.CategoryCharacter.ToString();
            ExpandCategorizedReports = AdHocSettings.ExpandCategorizedReports;
            ThumbnailsAllowed = AdHocSettings.GenerateThumbnails;
            ThumbnailWidth = AdHocSettings.ThumbnailWidth;
            ThumbnailHeight = AdHocSettings.ThumbnailHeight;
            SettingsLink = AdHocSettings.SettingsPageUrl;
            InstantReportUrl = Utility.AppendIzPidParameter(AdHocSettings.InstantReport);
            Operational = true;
            if (SecurityToolkit.IsUserUnauthenticated
                || SecurityToolkit.IsLicenseKeyInvalid
                || ServerToolkit.IsDbConnectionBroken)
            {
                Operational = false;
            }
            else
            {
                ResponseServerUrl = AdHocSettings.ResponseServerWithDelimiter;
                ResourcesProviderUrl = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter;
                TimeOut = AdHocSettings.SqlCommandTimeout;
                
                // The parent redirect is used only when the option is on and a parent designer URL
                // exists. The same test decides the designer link, the instant designer template
                // and the script flag below.
                ReportDesignerTarget = (AdHocSettings.ChangParentUrlWhenRedirect && !String.IsNullOrEmpty(AdHocSettings.ParentReportDesignerUrl)) ? "_parent" : "";

                // The parent URL has no delimiter of its own, so "?" is added to it so that query
                // parameters can follow directly.
                string report_designer_url = (AdHocSettings.ChangParentUrlWhenRedirect && !String.IsNullOrEmpty(AdHocSettings.ParentReportDesignerUrl))
                    ? AdHocSettings.ParentReportDesignerUrl + "?"
                    : AdHocSettings.ReportDesignerUrlWithDelimiter;

                ReportDesignerLink = Utility.AppendIzPidParameter(report_designer_url
                    + "clear=1" + AdHocSettings.UrlParametersSeparator
                    + "tab=Data+Sources");
                DashboardDesignerLink = Utility.AppendIzPidParameter(AdHocSettings.DashboardDesignerUrlWithDelimiter + "clear=1");

                ChangParentUrlWhenRedirect = AdHocSettings.ChangParentUrlWhenRedirect;
                string report_viewer_url = AdHocSettings.ParentReportViewerUrl;
                string ad_hoc_viewer_url = AdHocSettings.ReportViewerWithDelimiter;
                // In instant mode, a configured parent viewer URL is replaced by the instant
                // report URL; an empty parent URL stays empty, so the built-in instant viewer is
                // used instead.
                if (instant)
                {
                    if (!string.IsNullOrEmpty(report_viewer_url))
                    {
                        report_viewer_url = AdHocSettings.InstantReport;
                    }
                    ad_hoc_viewer_url = AdHocSettings.InstantReportWithDelimiter;
                }
                // Each link template ends with the report name parameter name, so a client can
                // append the report name. The viewer part comes from the parent viewer URL plus
                // "?" when the redirect applies, and otherwise from the built-in viewer with its
                // delimiter.
                ReportLinkTemplate = ((AdHocSettings.ChangParentUrlWhenRedirect && !String.IsNullOrEmpty(report_viewer_url))
                    ? report_viewer_url + "?"
                    : ad_hoc_viewer_url) + AdHocSettings.ReportNameParameterName;
                DashboardLinkTemplate = AdHocSettings.DashboardViewerWithDelimiter + AdHocSettings.ReportNameParameterName;
                // This template is chosen by the viewer URL test, the same one ReportLinkTemplate
                // uses, rather than by the designer URL test used for the other designer links.
                ReportDesignerLinkTemplate = ((AdHocSettings.ChangParentUrlWhenRedirect && !String.IsNullOrEmpty(report_viewer_url))
                    ? AdHocSettings.ParentReportDesignerUrl + "?"
                    : AdHocSettings.ReportDesignerUrlWithDelimiter) + AdHocSettings.ReportNameParameterName;

                DashboardDesignerLinkTemplate = AdHocSettings.DashboardDesignerUrlWithDelimiter + AdHocSettings.ReportNameParameterName;
                InstantReportDesignerLinkTemplate = ((AdHocSettings.ChangParentUrlWhenRedirect && !String.IsNullOrEmpty(AdHocSettings.ParentReportDesignerUrl))
                    ? AdHocSettings.ParentReportDesignerUrl + "?"
                    : AdHocSettings.InstantReportWithDelimiter) + AdHocSettings.ReportNameParameterName;

                // [DesignerUrl] is a placeholder that is replaced per template below. The NUL
                // character marks where the report name goes and is the split point. The trailing
                // ", true" argument is added only when redirecting through the parent designer.
                string ReportJsBinderTemplate = "javascript:AdHoc.Utility.NavigateReport(\"[DesignerUrl]" + AdHocSettings.ReportNameParameterName
                    + "\x00\", 0, '" + AdHocSettings.ResponseServerWithDelimiter + "'"
                    + ((AdHocSettings.ChangParentUrlWhenRedirect && !String.IsNullOrEmpty(AdHocSettings.ParentReportDesignerUrl)) ? ", true" : "")
                    + ");";

                if (AdHocSettings.ChangParentUrlWhenRedirect && !String.IsNullOrEmpty(AdHocSettings.ParentReportDesignerUrl))
                {
                    // The double quotes are turned into single quotes after the placeholder is
                    // filled in. Splitting at the NUL marker then leaves the script prefix and
                    // suffix around the report name.
                    ReportDesignTemplate = ReportJsBinderTemplate.Replace("[DesignerUrl]", AdHocSettings.ParentReportDesignerUrl + "?").Replace('"', '\'').Split(new string[] { "\x00" }, StringSplitOptions.None);
                    InstantReportDesignTemplate = ReportJsBinderTemplate.Replace("[DesignerUrl]", AdHocSettings.ParentReportDesignerUrl + "?").Replace('"', '\'').Split(new string[] { "\x00" }, StringSplitOptions.None);
                }
                else
                {
                    ReportDesignTemplate = ReportJsBinderTemplate.Replace("[DesignerUrl]", AdHocSettings.ReportDesignerUrlWithDelimiter).Replace('"', '\'').Split(new string[] { "\x00" }, StringSplitOptions.None);
                    InstantReportDesignTemplate = ReportJsBinderTemplate.Replace("[DesignerUrl]", AdHocSettings.InstantReportWithDelimiter).Replace('"', '\'').Split(new string[] { "\x00" }, StringSplitOptions.None);
                }
                DashboardDesignTemplate = ReportJsBinderTemplate.Replace("[DesignerUrl]", AdHocSettings.DashboardDesignerUrlWithDelimiter).Replace('"', '\'').Split(new string[] { "\x00" }, StringSplitOptions.None);
                
                // Unlike the javascript: binder above, this script embeds the finished
                // ReportLinkTemplate. That is why it must be built after that field is set.
                string ReportHrefBinderTemplate = 
                    "AdHoc.Utility.NavigateReport('" + ReportLinkTemplate + "\x00', 0, '" + AdHocSettings.ResponseServerWithDelimiter + "'"
                    + ((AdHocSettings.ChangParentUrlWhenRedirect && !String.IsNullOrEmpty(report_viewer_url)) ? ", true" : "")
                    + ");";
                ReportViewTemplate = ReportHrefBinderTemplate.Replace("[DesignerUrl]", AdHocSettings.ReportDesignerUrlWithDelimiter).Replace('"', '\'').Split(new string[] { "\x00" }, StringSplitOptions.None);

                string DashboardHrefBinderTemplate =
                    "AdHoc.Utility.NavigateReport('" + DashboardLinkTemplate + "\x00', 0, '" + AdHocSettings.ResponseServerWithDelimiter + "');";
                DashboardViewTemplate = DashboardHrefBinderTemplate.Replace("[DesignerUrl]", AdHocSettings.DashboardDesignerUrlWithDelimiter).Replace('"', '\'').Split(new string[] { "\x00" }, StringSplitOptions.None);
            }
        }
    }
}
