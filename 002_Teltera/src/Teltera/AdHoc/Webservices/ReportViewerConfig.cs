/*
 * Snapshots the settings the report viewer client needs into a response object: URLs, display
 * options and what the current report set allows. Everything is copied once in the internal
 * constructor from AdHocSettings and AdHocContext.CurrentReportSet. Later changes to settings do
 * not reach an existing instance. A null current set throws NullReferenceException at its first
 * use.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace Teltera.AdHoc.Webservices
{
    /// <exclude/>
    public class ReportViewerConfig : ResponseObject
    {
        public string UrlParametersDelimiter;
        public string ReportListUrl;
        public string ReportDesignerUrl;
        public string ResponseServerUrl;
        public string ResourcesProviderUrl;
        public string ReportViewerUrl;
        public string DashboardViewerUrl;
        public string DashboardDesignerUrl;
        public string InstantReportUrl;
        public string SettingsUrl;
        public string ResourcesPath;
        public string CategoryCharacter;
        public string DateFormat;
        public string ClearReportName;
        public string DesignerType;
        public bool ShowTimeInFilterPickers;
        public int InitialResults;
        public bool ReportIsReadOnly;
        public bool ReportIsViewOnly;
        public bool ReportIsLocked;
        public bool HideFiltersWhenLocked;
        public bool AllowNewFiltersInReportViewer;
        public bool UseBulkCsv;
        public bool UseDirectPdfPrint;
        public bool ShowPdfPrint;
        public bool ShowHtmlPrint;
        public bool LimitOutputsToCsv;
        public bool CascadeFilterValues;
        public bool StripInvalidCharacters;
        public bool AllowInvalidCharacters;
        public bool ShowSaveControls;
        public bool ShowSaveAsToolbarButton;
        public bool ShowAllInResults;
        public bool HasAggregateFormats;
        public int FilterTextAreaHeight;

        /// <summary>
        /// Stays empty unless the set uses hidden columns, so the client gets an empty string
        /// rather than null.
        /// </summary>
        public string Warning = "";

        internal ReportViewerConfig()
        {
            ReportSet rs = AdHocContext.CurrentReportSet;
            UrlParametersDelimiter = AdHocSettings.UrlParametersDelimiter.ToString();
            UseBulkCsv = AdHocSettings.UseBulkCSV;
            CategoryCharacter = AdHocSettings.CategoryCharacter.ToString();
            ReportListUrl = AdHocSettings.ReportList;
            ReportDesignerUrl = AdHocSettings.ReportDesignerUrl;
            ReportViewerUrl = AdHocSettings.ReportViewer;
            ResponseServerUrl = AdHocSettings.ResponseServer;
            ResourcesProviderUrl = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter;
            DashboardViewerUrl = AdHocSettings.DashboardViewer;
            DashboardDesignerUrl = AdHocSettings.DashboardDesignerUrl;
            SettingsUrl = AdHocSettings.SettingsPageUrl;
            InstantReportUrl = AdHocSettings.InstantReport;
            ResourcesPath = AdHocSettings.ResourcesPath;
            InitialResults = AdHocSettings.ReportViewerDefaultPreviewResults;
            ShowTimeInFilterPickers = AdHocSettings.ShowTimeInFilterPickers;
            // A set that uses hidden columns is forced read-only, which is why the Warning below
            // points users to SaveAs.
            ReportIsReadOnly = rs.ReadOnly || rs.UsesHiddenColumns;
            ReportIsViewOnly = rs.ViewOnly;
            LimitOutputsToCsv = rs.CsvOnly;
            // Locked when either the set itself is locked or the global LockViewer setting is on.
            ReportIsLocked = rs.IsLocked || AdHocSettings.LockViewer;
            HideFiltersWhenLocked = AdHocSettings.HideFiltersWhenLocked;
            AllowNewFiltersInReportViewer = AdHocSettings.AllowNewFiltersInReportViewer;
            // The culture's .NET short date pattern is converted to jQuery form, so client date
            // pickers show the same format as the server.
            DateFormat = Utility.DotNetToJQueryDateFormat(AdHocSettings.Culture.DateTimeFormat.ShortDatePattern);
            // Direct PDF printing is on only in iTextSharp mode; any other PdfPrintMode leaves it
            // false.
            UseDirectPdfPrint = AdHocSettings.PdfPrintMode == PdfMode.iTextSharp;
            ShowPdfPrint = AdHocSettings.ShowPDFButton;
            ShowHtmlPrint = AdHocSettings.ShowHtmlButton;
            CascadeFilterValues = AdHocSettings.CascadeFilterValues;
            StripInvalidCharacters = AdHocSettings.StripInvalidCharacters;
            AllowInvalidCharacters = AdHocSettings.AllowInvalidCharacters;
            ShowSaveControls = AdHocSettings.ShowSaveControls;
            // The Save As button needs both the setting and at least one visible column in the
            // set.
            ShowSaveAsToolbarButton = AdHocSettings.ShowSaveAsToolbarButton && rs.HasVisibleColumns;
            ShowAllInResults = AdHocSettings.ShowAllInResults;
            HasAggregateFormats = rs.HasAggregateFormats();
            FilterTextAreaHeight = AdHocSettings.FilterTextAreaHeight;

            if (rs.UsesHiddenColumns)
            {
                Warning = "Given ReportSet uses some currently being hidden/unavailable fields. " +
                    "Data may be partially missing. ReportSet cannot be saved; use SaveAs instead.";
            }
        }
    }
}
