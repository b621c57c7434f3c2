/*
 * Renders and reads back a dashboard layout editor: a five-row grid whose first and last rows hold
 * one full-width cell and whose middle three rows hold three cells each, every cell offering a
 * title box and drop-downs for report set, record count and report part. On a postback, OnInit
 * reads the posted cell fields through GetReports, and SaveToReportSet turns them into a new
 * ReportSet stored as AdHocContext.CurrentReportSet. CreateChildControls then rebuilds the grid
 * from that set in BuildDashboardControl. Form field names are keyed by the cell number Y *
 * ColumnCount + X, which GetReportCell writes and GetReports reads, so both must keep the same
 * numbering. The Preview button redirects to the dashboard viewer, directly or, in MVC apps,
 * through a hidden field checked in OnPreRender.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using Teltera.AdHoc;
using System.Web.UI.HtmlControls;
using Teltera.AdHoc.Toolkits;
using System.Text;
using AdHoc.DataStorage;
using Teltera.AdHoc.Reporting;

namespace Teltera.Web.UI {
    public partial class DashboardDesignerControl : AdHocControl, INamingContainer {
        /// <summary>
        /// Rows 0 and 4 are the header and footer, each holding a single cell that spans all
        /// columns; rows 1 to 3 each hold ColumnCount cells.
        /// </summary>
        private const int RowCount = 5;
        internal const int ColumnCount = 3;
        /// <summary>
        /// Set in BuildToolbar from the posted hidden field and read in OnPreRender, so it only
        /// holds a value once child controls have been built.
        /// </summary>
        private bool previewButtonAtMVCPressed = false;

        private readonly AdHocToolbarNavigation _toolbar = new AdHocToolbarNavigation();
        private readonly ScheduleControl _scheduleControl = new ScheduleControl();

        /// <summary>
        /// Marks the shared instance as a dashboard schedule on every access before returning it.
        /// </summary>
        protected ScheduleControl Schedule {
            get {
                _scheduleControl.ForDashboard = true;
                return _scheduleControl;
            }
        }

        /// <summary>
        /// On a postback the current report set is replaced from the posted form before child
        /// controls are built, so the grid renders what the user just submitted rather than the
        /// stored set.
        /// </summary>
        protected override void OnInit(EventArgs e) {
            base.OnInit(e);

            if (Utility.PageIsPostBack(Page)) {
                ReportSet reportSet = SaveToReportSet();
                if (reportSet != null)
                    AdHocContext.CurrentReportSet = reportSet;
            }
            else {
                // First request only: the local query cache is dropped, and the set is reset when
                // either the stored flag or a "clear" request parameter is present.
                AdHocContext.Driver.InvalidateQueryCacheLocal();

                if (StorageUtility.GetFlagValue("ClearReportSet") == true || Page.Request.Params["clear"] != null) {
                    AdHocContext.CurrentReportSet = ReportSet.InitializeNew();
                }
                // The flag is removed whether or not it was set, so a stored reset applies to one
                // request only.
                AdHocContext.Storage.Remove("ClearReportSet");
            }

            // A "reportExists=1" parameter on a first request adds a red warning message ahead of
            // the child controls.
            var reportExists = Page.Request.Params["reportExists"];
            if (!Utility.PageIsPostBack(Page) && reportExists == "1")
                this.Controls.Add(new LiteralControl(string.Format("<B style = 'color:red'>{0}</B><br>", ManagedResources.Instance["ReportNameEmployed"])));
        }

        /// <summary>
        /// Calls EnsureChildControls so that outside code always gets a toolbar that BuildToolbar
        /// has already configured and added.
        /// </summary>
        public AdHocToolbarNavigation Toolbar {
            get {
                EnsureChildControls();
                return _toolbar;
            }
        }

        public string SavedReportName {
            get {
                return AdHocContext.CurrentReportSet.ReportNameSafe;
            }
        }

        public string SavedReportCategory {
            get {
                return AdHocContext.CurrentReportSet.ReportCategorySafe;
            }
        }

        /// <summary>
        /// Raw posted values of the save dialog fields, or an empty string when the field is
        /// absent.
        /// </summary>
        public string SavedReportNameParam {
            get {
                return HttpContext.Current.Request.Params["tb_DC_ReportName"] ?? "";
            }
        }

        public string SavedReportCategoryParam {
            get {
                return HttpContext.Current.Request.Params["tb_DC_CategoryName"] ?? "";
            }
        }

        /// <summary>
        /// Wraps all child output in a div and stops with an exception when the license does not
        /// allow dashboards.
        /// </summary>
        protected override void CreateChildControls() {
            Controls.Add(new LiteralControl("<div name='showHideMeInIE6'>"));
            if (!License.Current.DashboardAllowed)
                throw new Exception(ManagedResources.Instance["DashboardExtensionsRequiredReport"]);

            // The named report set is loaded only on a first request that has a friendly report
            // name and no "clear" parameter, and only when the referrer exists and contains
            // neither viewer URL (compared in lower case); any load failure is swallowed, leaving
            // the current set as it was.
            if (Utility.GetFriendlyRnValue(HttpContext.Current.Request) != null && HttpContext.Current.Request["clear"] == null)
                if (!Utility.PageIsPostBack(Page))
                    if (HttpContext.Current.Request.UrlReferrer != null && !HttpContext.Current.Request.UrlReferrer.AbsoluteUri.ToLower().Contains(AdHocSettings.ReportViewer.ToLower()) && !HttpContext.Current.Request.UrlReferrer.AbsoluteUri.ToLower().Contains(AdHocSettings.DashboardViewer.ToLower())) {
                        try {
                            ReportInfo reportInfo = new ReportInfo(HttpContext.Current.Request["rn"]);
                            AdHocContext.CurrentReportSet = AdHocSettings.AdHocConfig.LoadFilteredReportSet(reportInfo);
                        }
                        catch (Exception) {
                        }
                    }

            // The toolbar goes in first, then the grid, then a report archive with its list
            // hidden, then the style and script registrations.
            BuildToolbar();

            BuildDashboardControl();

            ServerReportArchive serverReportArchive = new ServerReportArchive();
            serverReportArchive.HideReportList = true;
            Controls.Add(serverReportArchive);

            Utility.RegisterStyle(this, "ModalDialogCss", string.Format("@import url({0});", AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "css=ModalDialogStyle"));
            Utility.RegisterStyle(this, "reportThumbnailCss", string.Format("@import url({0});", AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "css=reportThumbnail"));
            Utility.RegisterCommonScripts(this);
            Controls.Add(new LiteralControl("</div>"));
        }

        /// <summary>
        /// Shows New, Save and Save As, hides Add, Go and export, and appends a separator and a
        /// Preview button after the standard buttons.
        /// </summary>
        private void BuildToolbar() {
            _toolbar.IsReportViewerControl = false;
			_toolbar.ShowAddReportButton = false;
			_toolbar.ShowGoButton = false;
            _toolbar.ShowNewButton = true;
            _toolbar.ShowSaveAsButton = true;
            _toolbar.ShowSaveButton = true;
            _toolbar.ShowExportButtons = false;

            previewButtonAtMVCPressed = false;
            // In MVC apps a hidden field starts at "0" on each render and the Preview link's
            // script sets it to "1", so a posted "1" means Preview was pressed.
            if (AdHocSettings.IsMVCApp) {
                previewButtonAtMVCPressed = HttpContext.Current.Request.Params["AdHoc_PreviewButtonPressed"] == "1";
                Utility.RegisterHiddenField(this, "AdHoc_PreviewButtonPressed", "0");
            }
            ToolbarButton previewButton = new ToolbarButton(ManagedResources.Instance["Preview"], false);
            previewButton.Attributes.Add("Name", "DashboardPreviewButton");
            previewButton.ToolTip = ManagedResources.Instance["PreviewToolTip"];
            // Posts back so that the server-side ButtonClick handler runs for WebForms pages.
            previewButton.AutoPostback = true;
            previewButton.ButtonClick += PreviewButtonButtonClick;
            if (AdHocSettings.IsMVCApp) {
                previewButton.HRef = "javascript:var mvcHack = document.getElementsByName('AdHoc_PreviewButtonPressed')[0];\n" +
                                   "if (mvcHack != null)\n" +
                                   "mvcHack.value = '1';";
            }
            Controls.Add(_toolbar);
            ToolbarSeparator separator = new ToolbarSeparator();
            separator.ID = "ResultSeparator";
            _toolbar.toolbar.AddItem(separator);
            _toolbar.toolbar.AddItem(previewButton);
        }

        /// <summary>
        /// Renames the current set and redirects to the dashboard viewer. With a friendly name
        /// "Sales" the URL is the viewer plus the report name parameter plus the web form of
        /// "Sales"; with no name the set is called "Dashboard Preview" and the URL ends in
        /// "emptyreport=1". Nothing happens when there is no current set.
        /// </summary>
        private static void PreviewButtonButtonClick(object sender, EventArgs e) {
            ReportSet reportSet = AdHocContext.CurrentReportSet;
            if (reportSet != null) {
                string viewer = AdHocSettings.DashboardViewerWithDelimiter;
                string rn = Utility.GetFriendlyRnValue(HttpContext.Current.Request);

                reportSet.ReportName = String.IsNullOrEmpty(rn) ? "Dashboard Preview" : rn;
                if (!String.IsNullOrEmpty(rn))
                    rn = AdHocSettings.ReportNameParameterName + Utility.ReportNameToWebName(rn);
                AdHocContext.CurrentReportSet = reportSet;

                if (String.IsNullOrEmpty(rn))
                    rn += "emptyreport=1";

                HttpContext.Current.Response.Redirect(viewer + rn);
            }
        }

        /// <summary>
        /// Builds a fresh DashboardDesigner set from the posted cells, keeping the previous owner.
        /// It then finds the widest row of single-span cells; if no row has more than one and all
        /// of them share one X, the layout is treated as a single column. Example: cells at (0,1)
        /// and (0,2) give one per row with the same X, so both move to X=0 and span 3 columns;
        /// cells at (0,1) and (1,1) give maxColumnsInRow 2 and keep their places.
        /// </summary>
        private static ReportSet SaveToReportSet() {
            IEnumerable<DashboardItem> dashboardItems = GetReports();
            ReportSet reportSet = new ReportSet();
            int itemNumber = 1;

            // Empties the report list by removing index 0 until none are left.
            while (reportSet.Reports.Count > 0)
                reportSet.Reports.Remove(0);

            reportSet.ReportSetType = ReportSetType.DashboardDesigner;
            reportSet.ReportDesigner = "DashboardDesigner";
            if (AdHocContext.CurrentReportSet != null && AdHocContext.CurrentReportSet.Owner != null) {
                reportSet.Owner = AdHocContext.CurrentReportSet.Owner;
            }
            int maxColumnsInRow = 0;
            bool singleColumn = true;
            Dictionary<int, int> itemsPerRow = new Dictionary<int, int>();
            int firstX = -1;

            foreach (DashboardItem item in dashboardItems) {
                // Header and footer cells have ColSpan 3 and are left out of the column count.
                if (item.ColSpan <= 1) {
                    if (!itemsPerRow.ContainsKey(item.Y))
                        itemsPerRow.Add(item.Y, 0);
                    itemsPerRow[item.Y]++;
                    if (maxColumnsInRow < itemsPerRow[item.Y]) {
                        maxColumnsInRow = itemsPerRow[item.Y];
                        if (maxColumnsInRow > 1) {
                            singleColumn = false;
                        }
                    }
                    if (singleColumn) {
                        if (firstX == -1) {
                            firstX = item.X;
                        }
                        else {
                            singleColumn = firstX == item.X;
                        }
                    }
                }
            }

            // With no single-span cells at all singleColumn stays true, which only resets header
            // and footer cells to X=0 and a full span they already have.
            if (singleColumn) {
                foreach (DashboardItem item in dashboardItems) {
                    item.X = 0;
                    item.ColSpan = ColumnCount;
                }
            }
            foreach (var item in dashboardItems) {
                // maxColumnsInRow is handed to the loader along with each item's position and
                // span.
                Report report = AdHocSettings.AdHocConfig.LoadReport(item, maxColumnsInRow);
                if (report != null) {
                    // A clashing name gets "@" and a counter shared by all clashes: a second
                    // "Sales" becomes "Sales@1" and the next clash of any name gets "@2".
                    if (reportSet.Reports.Contains(report.Name)) {
                        report.Name += "@" + itemNumber;
                        itemNumber++;
                    }
                    // An empty title falls back to the report part name chosen in the cell.
                    if (report.Title == "") {
                        report.Title = item.ProcessedReportName;
                    }
                    // Top carries the chosen record count, where -1 means all rows and -999 means
                    // all rows without a scroll bar.
                    report.Top = item.RecordCount;
                    reportSet.Reports.Add(report.Name, report);
                }
            }
            SharingControl sharingControl = new SharingControl();
            reportSet.ReportVisibility = sharingControl.GetVisibility();
            reportSet.ItemsPerPage = 10000;
            return reportSet;
        }

        /// <summary>
        /// Reads each cell's posted fields by cell number; row 2, position 1 gives number 7 and
        /// fields such as "7_ReportSetName". Cells whose report set is empty or the "..."
        /// placeholder are skipped.
        /// </summary>
        private static IEnumerable<DashboardItem> GetReports() {
            List<DashboardItem> myReports = new List<DashboardItem>();
            for (int i = 0; i < RowCount; i++) {
                bool isHeaderOrFooter = i == 0 || i == 4;
                for (int j = (isHeaderOrFooter ? 1 : ColumnCount) - 1, item = 0; item < ((isHeaderOrFooter ? 1 : ColumnCount)); j--, item++) {
                    string reportSetName = HttpContext.Current.Request[string.Format("{0}_ReportSetName", i * ColumnCount + item)];
                    if (!string.IsNullOrEmpty(reportSetName) && !reportSetName.Contains("...")) {
                        int recordCount;
                        string recordCountStr = HttpContext.Current.Request[string.Format("{0}_RecordCount", i * ColumnCount + item)];
                        try {
                            // A missing or non-numeric count throws here and falls back to 10
                            // rows.
                            recordCount = int.Parse(recordCountStr);
                        }
                        catch (Exception) {
                            recordCount = 10;
                        }
                        string processedReportName = HttpContext.Current.Request[string.Format("{0}_ReportName", i * ColumnCount + item)];
                        // The title is HTML-encoded here; GetTextboxControl decodes it before
                        // encoding again so it does not grow on each round trip. A count of -1
                        // sets the scroll bar flag.
                        DashboardItem myReport = new DashboardItem(StringToolkit.HttpUtilityHtmlEncode(HttpContext.Current.Request[string.Format("{0}_TextBox", i * ColumnCount + item)]),
                            reportSetName, processedReportName, recordCount, recordCount == -1);
                        myReport.Y = i;
                        myReport.X = item;
                        myReport.ColSpan = 1;
                        if (isHeaderOrFooter)
                            myReport.ColSpan = ColumnCount;
                        myReports.Add(myReport);
                    }
                }
            }
            return myReports;
        }

        /// <summary>
        /// Maps the source set to grid positions and renders the grid. A DashboardDesigner set
        /// keeps each part's stored position, and names that cannot be split into set and part are
        /// dropped. Any other non-default set type is a plain report set whose parts are packed
        /// into free cells. A first request with "clear" uses an empty new set, which yields an
        /// empty map.
        /// </summary>
        private void BuildDashboardControl() {
            ReportSet sourceReportSet = new ReportSet();

            if (HttpContext.Current.Request["clear"] == null || Utility.PageIsPostBack(Page))
                sourceReportSet = AdHocContext.CurrentReportSet;
            DashboardItemCollection dashboardMap = new DashboardItemCollection();
            if (sourceReportSet.ReportSetType == ReportSetType.DashboardDesigner) {
                foreach (string name in sourceReportSet.Reports) {
                    ReportNameParts parts = StringToolkit.ParseReportName(name);
                    if (!parts.IsIncorrect) {
                        Report report = sourceReportSet.Reports[name];
                        DashboardItem item = new DashboardItem(report.Title, parts.ReportSetName, parts.PartName, report.Top, report.DashScrollBar);
                        item.X = report.Position.X;
                        item.Y = report.Position.Y;
                        dashboardMap.Add(item);
                    }
                }
            }
            else if (sourceReportSet.ReportSetType != default(ReportSetType)) {
                string reportSetName = sourceReportSet.ReportFullName;
                foreach (string name in sourceReportSet.Reports) {
                    Report report = sourceReportSet.Reports[name];
                    DashboardItem item = new DashboardItem(report.Title, reportSetName, name, report.Top, report.DashScrollBar);
                    int X = report.Position.X;
                    int Y = report.Position.Y;
                    // Parts outside rows 0 to 4, or sitting off column 0 in the header or footer,
                    // start again at the first cell of row 1.
                    if (Y < 0 || Y > 4) {
                        Y = 1;
                        X = 0;
                    }
                    else {
                        if (Y == 0 || Y == 4) {
                            if (X != 0) {
                                Y = 1;
                                X = 0;
                            }
                        }
                    }
                    DashboardItem current = dashboardMap.Find(X, Y);
                    // An occupied cell pushes the part onward: down a row from the header or
                    // footer, otherwise one column right with a wrap to the next row. Example:
                    // (2,1) taken moves to (3,1), which wraps to (0,2). A part pushed to row 5 is
                    // still added, but the render loop below reads rows 0 to 4 only.
                    while (current != null && Y < 5) {
                        if (Y == 0 || Y == 4) {
                            X = 0;
                            Y++;
                        }
                        else {
                            X++;
                            if (X >= ColumnCount) {
                                X = 0;
                                Y++;
                            }
                        }
                        current = dashboardMap.Find(X, Y);
                    }
                    item.X = X;
                    item.Y = Y;
                    dashboardMap.Add(item);
                }
            }
            HtmlTable dashboardTable = new HtmlTable();
            dashboardTable.ID = "DashboardTable";
            dashboardTable.Width = "930";
            dashboardTable.CellPadding = 10;
            dashboardTable.CellSpacing = 5;
            dashboardTable.Border = 0;

            // this code gets all rows from every report set and creates map of all reports
            var allReports = AdHocSettings.AdHocConfig.FilteredListReportsDictionary();
            // Dashboards are left out, so a cell can only pick ordinary report sets.
            Dictionary<ReportInfo, ReportSet> reports = new Dictionary<ReportInfo, ReportSet>();
            foreach (ReportInfo ri in allReports.Keys) {
                if (!allReports[ri].IsDashBoard)
                    reports.Add(ri, allReports[ri]);
            }
            allReports = reports;

            for (int i = 0; i < RowCount; i++) {
                dashboardTable.Rows.Add(new HtmlTableRow());
                bool isHeaderOrFooter = i == 0 || i == 4;
                for (int j = (isHeaderOrFooter ? 1 : ColumnCount) - 1, item = 0; item < ((isHeaderOrFooter ? 1 : ColumnCount)); j--, item++) {
                    DashboardItem myReport = dashboardMap.Find(item, i);
                    if (myReport == null) {
                        // An empty cell is rendered with a placeholder item whose record count is
                        // 100, so its count drop-down preselects 100.
                        myReport = new DashboardItem("", "", "", 100);
                        myReport.Y = i;
                        myReport.X = item;
                    }
                    HtmlTableCell cell = GetReportCell(myReport, allReports);
                    if (isHeaderOrFooter)
                        cell.ColSpan = ColumnCount;
                    dashboardTable.Rows[i].Cells.Add(cell);
                }
            }
            Controls.Add(new LiteralControl("<div id=\"cover\"></div>"));
            Controls.Add(dashboardTable);
            // The client script gets the table's client id, built from this control's ClientID, an
            // underscore and the table ID, plus the report viewer URL.
            Controls.Add(new LiteralControl(String.Format("<script type='text/javascript' language='JavaScript'>DD2_Init('{0}', '{1}', {2});</script>", ClientID + "_" + dashboardTable.ID, AdHocSettings.ReportViewerWithDelimiter, "false")));
            SharingControl sharingControl = new SharingControl();
            Controls.Add(sharingControl.BuildShareControl());
            // The schedule control is added only when the setting allows it, and through Schedule
            // so it is flagged as a dashboard schedule.
            if (AdHocSettings.ShowScheduleControls) {
                Controls.Add(Schedule);
            }
        }

        /// <summary>
        /// Every field in the cell is prefixed with its cell number, so a cell at X=1, Y=2 posts
        /// "7_TextBox", "7_ReportSetName", "7_RecordCount" and "7_ReportName" for GetReports to
        /// read.
        /// </summary>
        private static HtmlTableCell GetReportCell(DashboardItem item, Dictionary<ReportInfo, ReportSet> reports) {

            HtmlTableCell cell = new HtmlTableCell();

            int controlNumber = item.Y * ColumnCount + item.X;

            cell.Controls.Add(new LiteralControl("<span style=\"font-family: verdana, arial, helvetica, sans-serif; font-size: 11px;color:black;\">" + ManagedResources.Instance["Title"] + "</span><br>"));
            cell.Controls.Add(GetTextboxControl(controlNumber.ToString(), item.Title, ""));

            cell.Controls.Add(new LiteralControl("<br>"));
            cell.Controls.Add(new LiteralControl("<span style=\"font-family: verdana, arial, helvetica, sans-serif; font-size: 11px;color:black;\">" + ManagedResources.Instance["Report"] + "</span><br>"));
            cell.Controls.Add(new LiteralControl(String.Format("<nobr style=\"{0}\">", "")));
            ReportSet selectedReportSet;
            // The set selected in this drop-down decides which parts the report part drop-down
            // lists; with no match that list shows only the placeholder.
            cell.Controls.Add(GetReportsDropDownControl(controlNumber, item.ReportSetName, reports, out selectedReportSet));
            if (AdHocSettings.ShowDashboardPartViewerLinks) {
                cell.Controls.Add(new LiteralControl(String.Format("<img src=\"{0}\" onclick=\"DD2_OpenReport(this);\" border=0 height=18 width=18>", AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=link-button.gif")));
            }
            cell.Controls.Add(new LiteralControl("</nobr>"));

            cell.Controls.Add(new LiteralControl("<br>"));
            cell.Controls.Add(new LiteralControl("<span style=\"font-family: verdana, arial, helvetica, sans-serif; font-size: 11px;color:black;\">" + ManagedResources.Instance["Records"] + "</span><br>"));
            cell.Controls.Add(GetRecordCountDropDownControl(controlNumber, item.RecordCount, "", item.DashboardScroll));

            cell.Controls.Add(new LiteralControl("<br>"));
            cell.Controls.Add(new LiteralControl("<span style=\"font-family: verdana, arial, helvetica, sans-serif; font-size: 11px;color:black;\">" + ManagedResources.Instance["ReportPart"] + "</span><br>"));
            cell.Controls.Add(GetReportTypeDropDownControl(controlNumber, item.ReportName, "", selectedReportSet));

            cell.VAlign = "top";
            cell.Height = "40";
            cell.BorderColor = "white";
            cell.BgColor = "#DCDCDC";
            return cell;
        }

        /// <summary>
        /// Decoding before encoding keeps an already encoded title stable: "a&amp;amp;b" decodes to
        /// "a&amp;b" and encodes back to "a&amp;amp;b". A null value renders as empty.
        /// </summary>
        private static LiteralControl GetTextboxControl(string controlId, string value, string style) {
            return new LiteralControl(String.Format("<input type=\"textbox\" name=\"{0}_TextBox\" value=\"{1}\" style=\"width:250px;{2}\"> ", controlId, HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(value ?? "")), style));
        }

        /// <summary>
        /// The options are -999 (all, no scroll bar), -1 (all), 1 to 4, and 5 to 100 in steps of 5.
        /// int.MinValue selects one of the two "All" options depending on allowScrollBar. A value
        /// with no option, such as 7, selects nothing, so the browser shows the first option.
        /// </summary>
        private static LiteralControl GetRecordCountDropDownControl(int controlNumber, int selected, string style, bool allowScrollBar) {
            StringBuilder output = new StringBuilder();
            output.AppendFormat("<select name=\"{0}_RecordCount\" style=\"width:250px;{1}\" >", controlNumber, style);
            output.AppendFormat("<option value=\"-999\" {0}>All (No Scroll Bar)</option>", (selected == -999 || (selected == int.MinValue && allowScrollBar == false)) ? "selected" : "");
            output.AppendFormat("<option value=\"-1\" {0}>All</option>", (selected == -1 || (selected == int.MinValue && allowScrollBar)) ? "selected" : "");
            for (int i = 1; i < 5; i++) {
                output.AppendFormat("<option value=\"{0}\" {1}>{0}</option>", i, i == selected ? "selected" : "");
            }
            for (int i = 5; i <= 100; i += 5) {
                output.AppendFormat("<option value=\"{0}\" {1}>{0}</option>", i, i == selected ? "selected" : "");
            }
            output.Append("</select>");
            return new LiteralControl(output.ToString());
        }

        /// <summary>
        /// Lists every part of the chosen set after the "..." placeholder. Detail parts are
        /// labelled "Fields" but keep their name as the value, and the selection needs an exact,
        /// case-sensitive name match. The old value attribute and the hidden warning image are for
        /// the client-side check script.
        /// </summary>
        private static LiteralControl GetReportTypeDropDownControl(int controlNumber, string reportName, string style, ReportSet reportSet) {
            StringBuilder output = new StringBuilder();
            output.AppendFormat("<NOBR style=\"{0}\">", style);
            output.AppendFormat("<select name=\"{0}_ReportName\" style=\"width:250px;\" onchange=\"DD2_CheckReport(this)\" oldValue=\"{1}\">", controlNumber, HttpUtility.HtmlEncode(reportName));
            output.Append("<option value=\"...\" >...</option>");
            if (reportSet != null) {
                foreach (Report report in reportSet.Reports.All) {
                    output.AppendFormat("<option value=\"{0}\"{2}>{1}</option>", HttpUtility.HtmlEncode(report.Name), report.IsDetail ? "Fields" : HttpUtility.HtmlEncode(report.Name), report.Name == reportName ? " selected" : "");
                }
            }
            output.Append("</select>");
            output.AppendFormat("&nbsp;<img name=\"ReportState\" src=\"{0}\" border=0 height=16 width=16 style=\"display:none\">", AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=exclamation.png");
            output.Append("</NOBR>");
            return new LiteralControl(output.ToString());
        }

        /// <summary>
        /// Writes the report sets as options grouped by category, selecting the one whose full name
        /// matches case-insensitively and returning its set; if several match, the last one wins.
        /// </summary>
        private static LiteralControl GetReportsDropDownControl(int controlNumber, string reportSetName, Dictionary<ReportInfo, ReportSet> reports, out ReportSet selectedReportSet) {
            // out variable must be always set
            selectedReportSet = null;

            StringBuilder output = new StringBuilder();
            string lastCategoryName = "";
            bool isFirstCategory = true;
            output.AppendFormat("<select name=\"{0}_ReportSetName\" style=\"width:250px;\" onchange=\"DD2_GetReportsByReportSet(this);\">", controlNumber);
            output.Append("<option value=\"...\">...</option>");
            foreach (KeyValuePair<ReportInfo, ReportSet> pair in reports) {
                ReportInfo info = pair.Key;
                // A new group opens whenever the category changes from the previous entry, so a
                // category whose entries are not adjacent is split into several groups. Entries of
                // an empty first category sit outside any group, because lastCategoryName also
                // starts out empty.
                if (lastCategoryName != info.Category) {
                    if (!isFirstCategory) {
                        output.Append("</optgroup>");
                    }
                    output.AppendFormat("<optgroup label=\"{0}\">", HttpUtility.HtmlEncode(info.Category));
                    isFirstCategory = false;
                    lastCategoryName = info.Category;
                }
                // Entries with no name can still open a category group but add no option.
                if (!String.IsNullOrEmpty(info.Name)) {
                    string selectedAttribute = reportSetName.ToLowerInvariant() == info.FullName.ToLowerInvariant() ? "selected" : "";
                    output.AppendFormat("<option value=\"{0}\" {2} >{1}</option>", HttpUtility.HtmlEncode(info.FullName), HttpUtility.HtmlEncode(info.Name), selectedAttribute);
                    if (selectedAttribute != "") {
                        selectedReportSet = pair.Value;
                    }
                }
            }
            if (!isFirstCategory) {
                output.Append("</optgroup>");
            }
            output.Append("</select>");
            return new LiteralControl(output.ToString());
        }

        /// <summary>
        /// Registers the designer's server script, then, in MVC apps, runs the preview handler when
        /// the hidden field reported a press. It also emits script globals holding the response
        /// server and resources URLs for the client code.
        /// </summary>
        protected override void OnPreRender(EventArgs e) {
            Utility.RegisterResponseServerScript("DashboardDesigner");
            base.OnPreRender(e);

            if (AdHocSettings.IsMVCApp && previewButtonAtMVCPressed) {
                PreviewButtonButtonClick(null, e);
            }

            string script = @"
				<Script type='text/javascript'>
					responseServerWithDelimeter='" + AdHocSettings.ResponseServerWithDelimiter + @"';
					resourcesProviderWithDelimeter='" + AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + @"';
				</Script>";

            this.Controls.Add(new LiteralControl(script));
        }

        /// <summary>
        /// Users who are not admins cannot modify a dashboard owned by another user that is
        /// view-only or locked; loading one throws.
        /// </summary>
        protected override void AfterReportLoaded() {
            if (!AdHocSettings.CurrentUserIsAdmin)
                if ((AdHocContext.CurrentReportSet.UserName != AdHocSettings.CurrentUserName))
                    if (AdHocContext.CurrentReportSet.ViewOnly || AdHocContext.CurrentReportSet.IsLocked)
                        throw new Exception("You have no permission to modify this dashboard.");
        }
    }
}
