/*
 * Builds and renders a web report viewer control for the report set held in AdHocContext.
 * CreateChildControls reads AdHocSettings and the current report set to assemble, in order, an
 * optional menu, the main and secondary toolbars, an optional hidden save archive, the filter
 * list, a time period slider, any DashboardFilters user control found by reflection, the HTML
 * preview renderer, and add, delete and pivot field drop-downs. It also registers the addField,
 * deleteField and changePivot server commands, which later edit the detail report of the current
 * set. On postback OnLoad copies the slider range into every date filter. OnPreRender performs the
 * MVC design redirect and pre-renders the hidden archive, and Render wraps the output with
 * configured HTML, a cache notice and a polling script. The slider, the archive and the MVC design
 * flag are fields set during CreateChildControls and read in those later page phases.
 */
using System;
using System.Web;
using System.Text;
using System.Data;
using System.Web.Security;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Drawing;
using System.Drawing.Design;
using System.Reflection;

using Teltera.AdHoc;
using Teltera.Web.UI.Slider;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;

namespace Teltera.Web.UI
{
    /// <summary>
    /// Viewer control on EditorBaseControl whose whole child tree depends on the current report set
    /// type (ReportDesigner or DashboardDesigner), its locked and view-only flags, and the
    /// simple-mode switch.
    /// </summary>
    public class ReportViewer : EditorBaseControl
    {
        protected bool DashboardMode;
        /// <summary>
        /// When true, CreateChildControls adds none of the toolbars and no update button. The
        /// report name is then stored in a hidden field instead, though the update link is still
        /// built and raised through UpdateReferenceGenerated.
        /// </summary>
        public bool NoToolbar;
        /// <summary>
        /// Created once per control instance; callers reach it through Toolbar, which forces
        /// CreateChildControls first so the buttons are already configured.
        /// </summary>
        private readonly AdHocToolbarNavigation _toolbar = new AdHocToolbarNavigation();
        /// <summary>
        /// Non-null only when saving is allowed in the viewer; it is kept hidden, and OnPreRender
        /// then drives its pre-render by hand.
        /// </summary>
        private ServerReportArchive _serverReportArchive;
        /// <summary>
        /// Tri-state cache for UseSimpleViewer: -1 means not resolved yet, 1 means simple mode and
        /// 0 means full mode.
        /// </summary>
        private int _useSimpleViewer = -1;

        public ReportViewer()
        {
            _timePeriodSlider = new TimePeriodSlider();
        }

        /// <summary>
        /// Resolved on first read and cached. A request parameter "simple" wins over the setting:
        /// "1" gives 1, while any other present value such as "0" or "yes" gives 0. With no
        /// parameter, AdHocSettings.ShowSimpleModeViewer decides. Setting the property overrides
        /// both sources for the rest of the request.
        /// </summary>
        public int UseSimpleViewer
        {
            get
            {
                if (_useSimpleViewer > -1)
                    return _useSimpleViewer;
                // Request.Params merges query string, form, cookies and server variables, so a
                // posted field named "simple" counts as well.
                string reportMode = Page.Request.Params["simple"];
                if (reportMode != null)
                    _useSimpleViewer = reportMode == "1" ? 1 : 0;
                else
                    _useSimpleViewer = AdHocSettings.ShowSimpleModeViewer ? 1 : 0;
                return _useSimpleViewer;    
            }
            set
            {
                _useSimpleViewer = value;
            }
        }
        private string _reportName;
        /// <summary>
        /// Falls back to Utility.ReportName on first read. Because the ?? assignment stores
        /// whatever Utility returns, a null result is not remembered and is looked up again on
        /// every read.
        /// </summary>
        public string ReportName
        {
            get
            {
                return _reportName ?? (_reportName = Utility.ReportName);
            }
            set
            {
                _reportName = value;
            }
        }
        public AdHocToolbarNavigation Toolbar
        {
            get
            {
                // Building the child controls here means any caller sees the toolbar with its
                // buttons and visibility already decided by CreateChildControls.
                EnsureChildControls();
                return _toolbar;
            }
        }
        private string _designUrlTemplate;
        /// <summary>
        /// Format template with a {0} slot for the report name, placed right after the report name
        /// parameter. When no value has been assigned it yields a javascript: call to
        /// AdHoc.Utility.NavigateReport with the report designer URL and the response server
        /// address.
        /// </summary>
        public string DesignUrlTemplate
        {
            get
            {
                return _designUrlTemplate ?? "javascript:AdHoc.Utility.NavigateReport('" + AdHocSettings.ReportDesignerUrlWithDelimiter + AdHocSettings.ReportNameParameterName + "{0}', 0, '" + AdHocSettings.ResponseServerWithDelimiter + "');";
            }
            set
            {
                _designUrlTemplate = value;
            }
        }
        private string _dashboardDesignUrlTemplate;
        /// <summary>
        /// Same shape as DesignUrlTemplate but points at the dashboard designer URL; an assigned
        /// value replaces the generated default.
        /// </summary>
        public string DashboardDesignUrlTemplate
        {
            get
            {
                return _dashboardDesignUrlTemplate ?? "javascript:AdHoc.Utility.NavigateReport('" + AdHocSettings.DashboardDesignerUrlWithDelimiter + AdHocSettings.ReportNameParameterName + "{0}', 0, '" + AdHocSettings.ResponseServerWithDelimiter + "');";
            }
            set
            {
                _dashboardDesignUrlTemplate = value;
            }
        }

        /// <summary>
        /// Single slider instance created in the constructor, so its posted start and end dates can
        /// be read in OnLoad after EnsureChildControls has placed it in the tree.
        /// </summary>
        private readonly TimePeriodSlider _timePeriodSlider;
        /// <summary>
        /// True only when the global setting is on and no filter in any report of the current set
        /// sits on a column whose table is a stored procedure. The break leaves only the inner
        /// filter loop, but once needHide is true it stays true, so the result is the same.
        /// </summary>
        internal bool ShowSliderTimePeriodFilter
        {
            get
            {
                bool show = AdHocSettings.ShowSliderTimePeriodFilter;
                bool needHide = false;
                foreach (Report report in AdHocContext.CurrentReportSet.Reports.All)
                {
                    foreach (Filter filter in report.Filters)
                    {
                        if (filter.DbColumn != null)
                        {
                            if (filter.DbColumn.Table != null)
                            {
                                if (filter.DbColumn.Table.Type == TableType.StoredProcedure)
                                {
                                    needHide = true;
                                    break;
                                }
                            }
                        }
                    }
                }
                return show && !needHide;
            }
        }

        /// <summary>
        /// Turns any value into a date through its ToString text and DateTime.TryParse under the
        /// current culture. A null value, empty text or unparsable text all give null.
        /// </summary>
        private static DateTime? TryGetDateTimeValue(object src)
        {
            DateTime? result = null;
            if (src != null)
            {
                string srcText = src.ToString();
                if (!string.IsNullOrEmpty(srcText))
                {
                    DateTime parsed;
                    if (DateTime.TryParse(srcText, out parsed))
                        result = parsed;
                }
            }
            return result;
        }

        /// <summary>
        /// Widens the [min, max] range to include the parsed date, and ignores values that do not
        /// parse. Starting from min = DateTime.MaxValue and max = DateTime.MinValue, the first
        /// valid date sets both ends. A later date that is earlier than min only lowers min.
        /// </summary>
        private static void AccountDate(object toAccount, ref DateTime min, ref DateTime max)
        {
            DateTime? date = TryGetDateTimeValue(toAccount);
            if (date == null)
                return;
            if (date.Value.CompareTo(min) < 0)
                min = date.Value;
            if (date.Value.CompareTo(max) > 0)
                max = date.Value;
        }

        /// <summary>
        /// Widens minDate and maxDate with every date found in Date or DateTime filters, first on
        /// the report set itself and then on each of its reports. Each such filter contributes its
        /// single Value and the first two entries of Values. The return value is true as soon as
        /// any date-typed filter exists, even if none of its values parsed. A null set returns
        /// false and leaves both dates untouched.
        /// </summary>
        private static bool GetExtendedTimeInterval(ReportSet rs, ref DateTime minDate, ref DateTime maxDate)
        {
            bool hasDateFilters = false;
            if (rs != null)
            {
                foreach (Filter rsFilter in rs.Filters)
                {
                    SqlTypeGroup sqlType = Utility.GetSqlTypeGroup(rsFilter.DbColumn.SqlType);
                    if (sqlType == SqlTypeGroup.Date || sqlType == SqlTypeGroup.DateTime)
                    {
                        AccountDate(rsFilter.Value, ref minDate, ref maxDate);
                        // Values is read at index 0 and 1, so date filters here are expected to
                        // carry a two-slot Values array.
                        AccountDate(rsFilter.Values.GetValue(0), ref minDate, ref maxDate);
                        AccountDate(rsFilter.Values.GetValue(1), ref minDate, ref maxDate);
                        hasDateFilters = true;
                    }
                }

                foreach (Report rsReport in rs.Reports.All)
                {
                    foreach (Filter rsFilter in rsReport.Filters)
                    {
                        SqlTypeGroup sqlType = Utility.GetSqlTypeGroup(rsFilter.DbColumn.SqlType);
                        if (sqlType == SqlTypeGroup.Date || sqlType == SqlTypeGroup.DateTime)
                        {
                            AccountDate(rsFilter.Value, ref minDate, ref maxDate);
                            AccountDate(rsFilter.Values.GetValue(0), ref minDate, ref maxDate);
                            AccountDate(rsFilter.Values.GetValue(1), ref minDate, ref maxDate);
                            hasDateFilters = true;
                        }
                    }
                }
            }
            return hasDateFilters;
        }

        /// <summary>
        /// Order matters in this method: controls must be in the tree before their ClientID is read
        /// for the JavaScript links, and the result count control is attached to the renderer only
        /// when the renderer is actually added.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            ReportSet reportSet = AdHocContext.CurrentReportSet;
            FilterList filters = new FilterList();
            bool showFilters = false;
            int filterCount = 0;
            // Full filter editing is allowed when the setting permits it, the viewer is in full
            // mode and nothing is locked. Otherwise filters show only for dashboard sets or when a
            // report set filter is a parameter, and MaxRowCount caps the list at the number of
            // report set filters.
            if (AdHocSettings.AllowNewFiltersInReportViewer && UseSimpleViewer != 1 && !AdHocSettings.LockViewer && !reportSet.IsLocked)
            {
                showFilters = true;
            }
            else
            {
                showFilters = reportSet.ReportSetType == ReportSetType.DashboardDesigner;
                foreach (Filter filter in reportSet.Filters)
                {
                    filterCount++;
                    if (filter.Parameter)
                        showFilters = true;
                }
                filters.MaxRowCount = filterCount;
            }
            // Copies the current query string, minus rn, clear and reportExists, so menu links
            // keep the user's other parameters. For a request with ?a=1&rn=X&b=2, the prefix is
            // "a=1&b=2&", followed by the report name parameter and {0}. The values are copied as
            // the request exposes them, without re-encoding.
            StringBuilder urlParameters = new StringBuilder("");
            foreach (string key in HttpContext.Current.Request.QueryString.Keys)
            {
                if (key != "rn" && key != "clear" && key != "reportExists")
                    urlParameters.AppendFormat("{0}={1}&", key, HttpContext.Current.Request.QueryString[key]);
            }
            string reportUrlTemplate = AdHocSettings.ReportViewerWithDelimiter + urlParameters + AdHocSettings.ReportNameParameterName + "{0}";

            ///////////////////////// AdHoc MenuControl /////////////////////
            if (AdHocSettings.ShowMenuInReportViewer)
            {
                // The menu sits inside a full-width panel painted with the menu's dynamic
                // background colour, so the bar's background spans the whole row.
                AdHocMenuControl menu = new AdHocMenuControl();
                Panel menubgpanel = new Panel();
                menubgpanel.BackColor = menu.DynamicMenuStyle.BackColor;
                menubgpanel.Controls.Add(menu);
                menu.Font.Size = FontUnit.Parse("0.9em");
                menubgpanel.Width = new Unit("100%");
                menu.ReportUrlTemplate = reportUrlTemplate;
                this.Controls.Add(menubgpanel);
            }
            ///////////////////////// Toolbar /////////////////////////
            _toolbar.IsReportViewerControl = true;
            _toolbar.ShowNewButton = AdHocSettings.ShowDesignLinks;
            _toolbar.ShowNewButton = false;
            // The new button stays hidden, but its type follows the report set type.
            _toolbar.NewButtonType = reportSet.ReportSetType; 

            ///////////////////////
            // to show archive
            _serverReportArchive = null;
            // The archive is only offered when both save settings are on and the set is neither
            // locked nor view-only. It starts invisible, and its ID "ServerArchive" gives it a
            // fixed name within this control.
            if (AdHocSettings.ShowSaveInReportViewer && AdHocSettings.ShowSaveControls && !reportSet.IsLocked && !reportSet.ViewOnly)
            {
                _serverReportArchive = new ServerReportArchive();
                _serverReportArchive.Visible = false;
                _serverReportArchive.ID = "ServerArchive";
                _serverReportArchive.QueryBuilder = null;
                Controls.Add(_serverReportArchive);

                _toolbar.ShowSaveButton = true;
                _toolbar.ShowSaveAsButton = AdHocSettings.ShowSaveAsToolbarButton;
            }
            else
            {
                _toolbar.ShowSaveButton = false;
                _toolbar.ShowSaveAsButton = false;
            }
            _toolbar.ShowAdminButton = false;
            _toolbar.ShowGoButton = false;
            // Print is shown for every set type except ReportDesigner; for those same sets the
            // back button is hidden.
            if (reportSet.ReportSetType != ReportSetType.ReportDesigner)
                _toolbar.ShowPrintButton = true;
            if (reportSet.ReportSetType != ReportSetType.ReportDesigner)
                _toolbar.ShowBackButton = false; 

            Toolbar fieldsToolbar;
            Toolbar pivotToolbar;
            // In single-line mode the field and pivot items go straight into the main toolbar's
            // row. Otherwise they get their own toolbars, which start hidden and are made visible
            // later only when an item is put in them.
            if (AdHocSettings.SingleLineViewerToolbar)
            {
                fieldsToolbar = _toolbar.toolbar;
                pivotToolbar = _toolbar.toolbar;
            }
            else
            {
                fieldsToolbar = new Toolbar();
                pivotToolbar = new Toolbar();
            }
            // Full mode: the main toolbar is added first, then the pivot row "tb3" and the fields
            // row "tb2". The shared main row is never hidden here, because hiding it would hide
            // the main buttons too.
            if (UseSimpleViewer != 1 && !NoToolbar)
            {
                Controls.Add(_toolbar);
                pivotToolbar.ID = "tb3";
                if (pivotToolbar != _toolbar.toolbar)
                    pivotToolbar.Visible = false;
                Controls.Add(pivotToolbar);
                fieldsToolbar.ID = "tb2";
                if (fieldsToolbar != _toolbar.toolbar)
                    fieldsToolbar.Visible = false;
                Controls.Add(fieldsToolbar);
            }
            else
            {
                //save report name to hidden field 
                string reportNameControlID = ID + "_SavedReportName";
                // The simple or no-toolbar mode keeps the report name in the hidden field
                // "<ID>_SavedReportName". Spaces become '+', and doubled backslashes are collapsed
                // repeatedly until none are left, so four backslashes become two and then one.
                string reportNameStr = Utility.ReportName ?? "";
                reportNameStr = reportNameStr.Replace(" ", "+");
                string replaceStrResult = reportNameStr.Replace(@"\\", @"\");
                while (replaceStrResult != reportNameStr)
                {
                    reportNameStr = replaceStrResult;
                    replaceStrResult = reportNameStr.Replace(@"\\", @"\");
                }
                Utility.RegisterHiddenField(this, reportNameControlID, reportNameStr);
            }
            ///////////////////////
            HtmlReportRenderer preview = new HtmlReportRenderer();

            // The preview-results item is always built so countControl exists for the renderer. It
            // is only placed into the main toolbar, behind a separator, for ReportDesigner sets
            // and when the inner toolbar exists.
            ToolbarItem resultItem = new ToolbarItem();
            ToolbarSeparator resultSeparator = new ToolbarSeparator();
            if (reportSet.ReportSetType == ReportSetType.ReportDesigner)
            {
                resultSeparator.ID = "ResultSeparator";
                if (_toolbar.toolbar != null)
                {
                    _toolbar.toolbar.AddItem(resultSeparator);
                    _toolbar.toolbar.AddItem(resultItem);
                }
            }
            HtmlTable resultTable = new HtmlTable();
            resultTable.CellPadding = 0;
            resultTable.CellSpacing = 0;
            resultItem.Content.Controls.Add(resultTable);

            HtmlTableRow resultRow = new HtmlTableRow();
            resultTable.Rows.Add(resultRow);

            HtmlTableCell resultHolder;
            resultRow.Cells.Add(resultHolder = new HtmlTableCell());
            resultHolder.NoWrap = true;
            resultHolder.Attributes["class"] = "teltera-toolbar";
            resultHolder.Controls.Add(new LiteralControl(ManagedResources.Instance["PreviewResults"] + "&nbsp;"));

            resultRow.Cells.Add(resultHolder = new HtmlTableCell());
            ReportSetTopCountControl countControl = new ReportSetTopCountControl();
            resultHolder.Controls.Add(countControl);
            // Designer sets preview a fixed default number of rows, while other sets use the Top
            // value stored on the report set.
            if (reportSet.ReportSetType == ReportSetType.ReportDesigner)
                countControl.RowCount = AdHocSettings.ReportViewerDefaultPreviewResults;
            else
                countControl.RowCount = reportSet.Top;
            countControl.ShowAllOption = AdHocSettings.ShowAllInResults;

            // Image URLs are built by appending a file name, so this is either the configured
            // images path or the resource provider URL ending in "image=".
            string imageFormatter = AdHocSettings.ImagesPath ?? (AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=");

            _designButtonAtMvcPressed = false;
            // In MVC hosts the button's server click event is not relied on. The posted hidden
            // field AdHoc_DesignButtonPressed is read instead, then re-registered as "0" so the
            // next request starts clear, and OnPreRender performs the redirect.
            if (AdHocSettings.IsMVCApp)
            {
                _designButtonAtMvcPressed = HttpContext.Current.Request.Params["AdHoc_DesignButtonPressed"] == "1";
                Utility.RegisterHiddenField(this, "AdHoc_DesignButtonPressed", "0");
            }

            // The design button needs full mode and both design-link settings. Dashboard parts
            // also need ShowDashboardPartViewerLinks, and Utility must allow changes to this
            // report set.
            if (UseSimpleViewer != 1 && AdHocSettings.ShowDesignLinks && AdHocSettings.ShowDesignLinkInReportViewer)
            {
                if (reportSet.ReportSetType == ReportSetType.ReportDesigner || AdHocSettings.ShowDashboardPartViewerLinks)
                {
                    if (Utility.AllowModifyReport(reportSet))
                    {
                        ToolbarButton designButton = new ToolbarButton(ManagedResources.Instance["Design"], false);
                        designButton.ImageUrl = imageFormatter + "pencil.gif";
                        designButton.ToolTip = ManagedResources.Instance["Design"];
                        designButton.AutoPostback = true;
                        designButton.ButtonClick += designButton_ButtonClick;
                        // For MVC the link first sets the hidden AdHoc_DesignButtonPressed field
                        // to '1' so the posted form carries the click.
                        if(AdHocSettings.IsMVCApp)
                            designButton.HRef = "javascript:var mvcHack = document.getElementsByName('AdHoc_DesignButtonPressed')[0];\n" +
                                                "if (mvcHack != null)\n" +
                                                "mvcHack.value = '1';";
                        if (_toolbar.toolbar != null)
                            _toolbar.toolbar.Items.Add("designButton", designButton);
                    }
                }
            }

            ///////////////////////// Time Period Slider ////////////////
            bool showTimePeriodSlider = false;
            HtmlGenericControl sliderPanel = new HtmlGenericControl("div");
            // The slider is only for non-designer sets with filters shown in dashboards.
            // ShowSliderTimePeriodFilter also rules it out when any report filters a
            // stored-procedure column.
            if (ShowSliderTimePeriodFilter && showFilters && AdHocSettings.ShowFiltersInDashboards && reportSet.ReportSetType != ReportSetType.ReportDesigner)
            {
                try
                {
                    // Maps each table SQL name to the distinct SQL names of its DateTime, Date and
                    // SmallDateTime filter columns, skipping InTimePeriod filters. With two
                    // reports that both filter Orders.OrderDate, the map holds one Orders entry
                    // containing OrderDate once.
                    Dictionary<string, IList<string>> timeColumns = new Dictionary<string, IList<string>>();
                    foreach (Report report in reportSet.Reports.All)
                    {
                        foreach (Filter filter in report.Filters)
                        {
                            if (filter.DbColumn != null)
                            {
                                if (filter.DbColumn.SqlType == SqlType.DateTime ||
                                    filter.DbColumn.SqlType == SqlType.Date ||
                                    filter.DbColumn.SqlType == SqlType.SmallDateTime)
                                {
                                    if (filter.Operator != OperatorTypes.InTimePeriod)
                                    {
                                        string tableSqlName = filter.DbColumn.Table.SqlName;
                                        IList<string> sqlNames;
                                        if (timeColumns.ContainsKey(tableSqlName))
                                            sqlNames = timeColumns[tableSqlName];
                                        else
                                        {
                                            sqlNames = new List<string>();
                                            timeColumns.Add(tableSqlName, sqlNames);
                                        }
                                        if (!sqlNames.Contains(filter.DbColumn.SqlName))
                                            sqlNames.Add(filter.DbColumn.SqlName);
                                    }
                                }
                            }
                        }
                    }
                    if (timeColumns.Count > 0)
                    {
                        DateTime minDate, maxDate;
                        // The driver returns the overall earliest and latest values over those
                        // columns. The slider appears only when that range is not empty; an equal
                        // or inverted pair skips it.
                        AdHocContext.Driver.GetMinMax(timeColumns, out minDate, out maxDate);
                        if (minDate < maxDate)
                        {
                            // check report set filters or report filters
                            GetExtendedTimeInterval(reportSet, ref minDate, ref maxDate);

                            _timePeriodSlider.MaxDate = maxDate; 
                            _timePeriodSlider.MinDate = minDate;
                            // start-end states
                            DateTime start = DateTime.MaxValue;
                            DateTime end = DateTime.MinValue;
                            bool found = GetExtendedTimeInterval(reportSet, ref start, ref end);
                            if (!found && reportSet.MaxDate > reportSet.MinDate)
                            {
                                start = reportSet.MinDate;
                                end = reportSet.MaxDate;
                                found = true;
                            }
                            if (found)
                            {
                                _timePeriodSlider.StartDate = start;
                                _timePeriodSlider.EndDate = end;
                            }
                            sliderPanel.Controls.Add(_timePeriodSlider);
                            showTimePeriodSlider = true;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            HtmlGenericControl filtersPanel = new HtmlGenericControl("div");

            // Filter panels are built only when filters are shown and either dashboard or viewer
            // filter display is enabled, with separate layouts for designer and dashboard sets.
            if (showFilters)
            {
                if (AdHocSettings.ShowFiltersInDashboards || AdHocSettings.ShowFiltersInReportViewer)
                {
                    if (reportSet.ReportSetType == ReportSetType.ReportDesigner)
                    {
                        // Locked designer sets in full mode get a read-only simple filter list
                        // that starts expanded, with the toggle labelled "hide".
                        if ((AdHocSettings.LockViewer || reportSet.IsLocked) && UseSimpleViewer != 1)
                        {
                            fieldsToolbar.Visible = true;

                            filters.ID = "Explorer_Filters";
                            filters.DesignMode = false;
                            filters.OnClientFilterChanged = "";
                            filters.SimpleMode = true;
                            filters.CorrectOldReports = false;

                            Controls.Add(filtersPanel);
                            // The filter list is wrapped in a named div literal so the client
                            // script has an element to show and hide.
                            filtersPanel.Controls.Add(new LiteralControl("<div name='showHideMeInIE6'>"));
                            filtersPanel.Controls.Add(filters);
                            filtersPanel.Controls.Add(new LiteralControl("</div>"));

                            ToolbarButton showHideFilters = new ToolbarButton(ManagedResources.Instance["jsHideFilters"], false);
                            showHideFilters.ImageUrl = imageFormatter + "Filter.gif";
                            showHideFilters.ButtonWidth = ManagedResources.Instance["ShowHideFiltersWidth"];
                            fieldsToolbar.Items.Add("showHideFilters", showHideFilters);

                            // The link is built after the panel and button are in the control
                            // tree, so their ClientIDs include the naming-container prefix the
                            // browser will see.
                            showHideFilters.HRef = string.Format("javascript:HORR_ShowHideFilters('{0}', '{1}');", filtersPanel.ClientID, showHideFilters.titleAnchor.ClientID);
                            showHideFilters.Text = ManagedResources.Instance["jsHideFilters"];
                        }
                        else
                        {
                            fieldsToolbar.Visible = true;

                            filters.ID = "Explorer_Filters";
                            filters.DesignMode = false;
                            filters.OnClientFilterChanged = "";

                            // In this unlocked branch, simple mode for the filter list follows the
                            // viewer mode.
                            filters.SimpleMode = UseSimpleViewer == 1;

                            Controls.Add(filtersPanel);
                            filtersPanel.Controls.Add(new LiteralControl("<div name='showHideMeInIE6'>"));
                            filtersPanel.Controls.Add(filters);
                            filtersPanel.Controls.Add(new LiteralControl("</div>"));

                            ToolbarButton showHideFilters1 = new ToolbarButton(ManagedResources.Instance["jsHideFilters"], false);
                            showHideFilters1.ImageUrl = imageFormatter + "Filter.gif";
                            showHideFilters1.ButtonWidth = ManagedResources.Instance["ShowHideFiltersWidth"];
                            fieldsToolbar.Items.Add("showHideFilters", showHideFilters1);

                            showHideFilters1.HRef = string.Format("javascript:HORR_ShowHideFilters('{0}', '{1}');", filtersPanel.ClientID, showHideFilters1.titleAnchor.ClientID);
                            // The panel starts open only if a report set filter is a parameter and
                            // CollapsedFiltersInReportViewer is off. Otherwise it is hidden with
                            // display:none and the toggle text reads "show" to match.
                            bool showFilterPanel = false;
                            foreach (Filter filter in reportSet.Filters)
                            {
                                if (filter.Parameter)
                                {
                                    showFilterPanel = true; 
                                    break;
                                }
                            }
                            if (AdHocSettings.CollapsedFiltersInReportViewer)
                                showFilterPanel = false;
                            if (!showFilterPanel)
                                filtersPanel.Style["display"] = "none";

                            showHideFilters1.Text = showFilterPanel ? ManagedResources.Instance["jsHideFilters"] : ManagedResources.Instance["jsShowFilters"];
                        }
                    }
                    else if (reportSet.ReportSetType == ReportSetType.DashboardDesigner)
                    {
                        // Dashboards list only the filters FiltersToolkit reports as common to the
                        // set. When the slider is shown, date-typed common filters are left out
                        // because the slider now controls those columns.
                        FilterCollection commonFilters = FiltersToolkit.GetDashboardCommonFilters(reportSet);
                        if (commonFilters.Count > 0)
                        {
                            fieldsToolbar.Visible = true;

                            filters.ID = "Explorer_Filters";
                            filters.DesignMode = false;
                            filters.OnClientFilterChanged = "";
                            filters.SimpleMode = true;
                            filters.CorrectOldReports = false;
                            filters.Items.Clear();
                            foreach (Filter filter in commonFilters)
                            {
                                if (!showTimePeriodSlider || filter.DbColumn == null ||
                                    filter.DbColumn.SqlType != SqlType.DateTime &&
                                    filter.DbColumn.SqlType != SqlType.Date && 
                                    filter.DbColumn.SqlType != SqlType.SmallDateTime)
                                    filters.Items.Add(filter);
                            }

                            if (filters.Items.Count > 0)
                            {
                                // The row cap equals the number of kept filters. If every common
                                // filter was a date filter covered by the slider, no panel or
                                // toggle is added.
                                filters.MaxRowCount = filters.Items.Count;

                                Controls.Add(filtersPanel);
                                filtersPanel.Controls.Add(new LiteralControl("<div name='showHideMeInIE6'>"));
                                filtersPanel.Controls.Add(filters);
                                filtersPanel.Controls.Add(new LiteralControl("</div>"));

                                ToolbarButton showHideFilters = new ToolbarButton(ManagedResources.Instance["jsHideFilters"], false);
                                showHideFilters.ImageUrl = imageFormatter + "Filter.gif";
                                showHideFilters.ButtonWidth = ManagedResources.Instance["ShowHideFiltersWidth"];
                                fieldsToolbar.Items.Add("showHideFilters", showHideFilters);

                                showHideFilters.HRef = string.Format("javascript:HORR_ShowHideFilters('{0}', '{1}');", filtersPanel.ClientID, showHideFilters.titleAnchor.ClientID);
                                showHideFilters.Text = ManagedResources.Instance["jsHideFilters"];
                            }
                        }
                    }
                }
            }

            // Added after the filter panel, so the slider renders below it.
            if (showTimePeriodSlider)
                Controls.Add(sliderPanel);

            //////////////////////////////////////
            // add dashboard filter, if they are defined
            if (AdHocSettings.ShowFiltersInDashboards && reportSet.ReportSetType != ReportSetType.ReportDesigner)
            {
                Assembly[] allApps;
                try
                {
                    allApps = AppDomain.CurrentDomain.GetAssemblies();
                }
                catch
                {
                    allApps = new Assembly[] { };
                }
                bool ok = false; 
                foreach (Assembly assembly in allApps)
                {
                    Type[] types;
                    try
                    {
                        types = assembly.GetTypes();
                    }
                    catch
                    {
                        types = new Type[] { };
                    }
                    foreach (Type type in types)
                    {
                        // Interfaces and System.Object have no BaseType, so they are skipped
                        // before the name test.
                        if (type == null || type.BaseType == null)
                            continue;
                        // The match needs UserControl as the immediate base; a class deriving
                        // through an intermediate page class is not picked up.
                        if (type.Name == "DashboardFilters" && type.BaseType == typeof(UserControl))
                        {
                            ConstructorInfo info;
                            try
                            {
                                info = type.GetConstructor(Type.EmptyTypes);
                            }
                            catch
                            {
                                info = null;
                            }
                            if (info != null)
                            {
                                UserControl custMainMenu;
                                try
                                {
                                    custMainMenu = info.Invoke(new object[] { }) as UserControl;
                                }
                                catch
                                {
                                    custMainMenu = null;
                                }
                                if (custMainMenu != null)
                                {
                                    Control res;
                                    try
                                    {
                                        res = custMainMenu.LoadControl("DashboardFilters.ascx");
                                    }
                                    catch
                                    {
                                        res = null;
                                    }
                                    if (res != null)
                                    {
                                        try
                                        {
                                            Controls.Add(res);
                                            ok = true;
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                            }
                            // The first control loaded and added ends the search in both loops, so
                            // at most one dashboard filter control is added.
                            if (ok)
                                break;
                        }
                    }
                    if (ok)
                        break;
                }
            }
            ///////////////////////////
            preview.ShowDataWhenParametersBlank = AdHocSettings.ShowDataWhenParametersBlank;
            // Null when the set has no detail report. The preview, the add-field tools and the
            // pivot tools all depend on it.
            Report detail = reportSet.ExistingDetailOrNull;

            // When the detail has more fields than PreviewColumnLimit, a message replaces the
            // preview. For example, with a limit of 50, 51 fields show the message, plus the pivot
            // limit text when a pivot column exists. The renderer and the count control are then
            // never attached.
            if (detail != null && detail.Fields.Count > AdHocSettings.PreviewColumnLimit)
            {
                PlaceHolder info = new PlaceHolder();
                string text = AdHocSettings.PreviewColumnLimitMessage;
                if (detail.ExtraColumn != null)
                    text += "<br/>" + string.Format(ManagedResources.Instance["PivotLimitText"], AdHocSettings.PreviewColumnLimit);
                    
                info.Controls.Add(new LiteralControl(text));
                Controls.Add(info);
            }
            else
            {
                Controls.Add(preview);
                countControl.AttachToRenderer(preview);
            }

            // Plain container for the add-field select, placed inside the fields toolbar cell.
            Control panel = new Control();
            LiteralControl fields = null;
            DropDownList deleteFieldsList = null;
            bool withAggregate = false;
            /////////////////////// Fields menu ////////////////////////
            if (UseSimpleViewer != 1 && AdHocSettings.ShowAddFieldInReportViewer && detail != null &&
                !reportSet.IsDashBoard && !AdHocSettings.LockViewer && !reportSet.IsLocked)
            {
                // Full-mode editing of an unlocked, non-dashboard detail report: add-field,
                // delete-field and optional pivot controls go into the fields and pivot toolbars.
                fieldsToolbar.Visible = true;

                ToolbarItem addField = new ToolbarItem();

                HtmlTable fieldTable = new HtmlTable();
                fieldTable.CellPadding = 0;
                fieldTable.CellSpacing = 0;
                addField.Content.Controls.Add(fieldTable);

                HtmlTableRow fieldRow = new HtmlTableRow();
                fieldTable.Rows.Add(fieldRow);

                fieldRow.Cells.Add(resultHolder = new HtmlTableCell());
                resultHolder.NoWrap = true;
                resultHolder.Attributes["class"] = "teltera-toolbar";
                resultHolder.Controls.Add(new LiteralControl(ManagedResources.Instance["AddField"] + "&nbsp;"));

                fieldRow.Cells.Add(resultHolder = new HtmlTableCell());
                fieldsToolbar.Items.Add("addFieldHolder", addField);
                resultHolder.Controls.Add(panel);

                // One stream name per joined table, built from table name and alias. A repeat of
                // the same key gets "*n" appended, so Orders, Orders, Customers, Orders become
                // "Orders", "Orders*2", "Customers", "Orders*3".
                string[] streams = new string[reportSet.JoinedTables.Count];
                int streamCount = 0;
                Dictionary<string, int> joinedDictionary = new Dictionary<string, int>();
                foreach (JoinedTable join in reportSet.JoinedTables)
                {
                    int occurrence = 1;
                    string key = join.TableName + join.AliasWithSeparatorOrEmpty;
                    if (joinedDictionary.ContainsKey(key))
                        occurrence = joinedDictionary[key] + 1;
                    streams[streamCount++] = string.Format("{0}{1}", key, occurrence > 1 ? string.Format("*{0}", occurrence) : string.Empty);
                    joinedDictionary[key] = occurrence;
                }

                // Maps each stream name, including possibly "", to a ListItemCollection of its
                // columns; later code casts the values to that type.
                Hashtable columnList = ResponseServer.GetColumnList(streams);

                if (detail != null)
                {
                    // If any field aggregates or groups, the report is aggregated, and
                    // Binary-group or Text-type columns are then kept out of the add lists.
                    foreach (Field f in detail.Fields)
                    {
                        if (!f.HasNoneAggregateFunction || f.GroupBy)
                        {
                            withAggregate = true;
                            break;
                        }
                    }
                }
                /////////
                ToolbarItem deleteFieldtoolbarItem = new ToolbarItem();
                HtmlTable deleteFieldTable = new HtmlTable();
                deleteFieldTable.CellPadding = 0;
                deleteFieldTable.CellSpacing = 0;
                deleteFieldtoolbarItem.Content.Controls.Add(deleteFieldTable);
                HtmlTableRow deleteFieldRow = new HtmlTableRow();
                deleteFieldTable.Rows.Add(deleteFieldRow);

                deleteFieldRow.Cells.Add(resultHolder = new HtmlTableCell());
                resultHolder.NoWrap = true;
                resultHolder.Attributes["class"] = "teltera-toolbar";
                resultHolder.Controls.Add(new LiteralControl(ManagedResources.Instance["DeleteField"] + "&nbsp;"));

                deleteFieldRow.Cells.Add(resultHolder = new HtmlTableCell());
                fieldsToolbar.Items.Add("removeFieldHolder", deleteFieldtoolbarItem);
                // The delete list starts with a "..." placeholder. Each detail field is looked up
                // by column name, with "'" plus the alias table appended when set. Each matching
                // item is moved out of the column lists into the delete list and shown by its
                // processed description, so fields already in the report are not offered for
                // adding.
                deleteFieldsList = new DropDownList();
                deleteFieldsList.ID = ID + "_FieldsToDelete";
                resultHolder.Controls.Add(deleteFieldsList);
                deleteFieldsList.Items.Add("...");
                foreach (Field field in detail.Fields)
                {
                    string value = field.ColumnName;
                    if (!string.IsNullOrEmpty(field.AliasTable))
                    {
                        value = value + "'" + field.AliasTable;
                    }

                    foreach (ListItemCollection collection in columnList.Values)
                    {
                        ListItem item = collection.FindByValue(value);
                        if (item != null)
                        {
                            item.Text = field.ProcessedDescription;
                            item.Value = field.ProcessedDescription;
                            deleteFieldsList.Items.Add(item);
                            collection.Remove(item);
                        }
                    }
                }
                ///////////////
                Hashtable excludeFields = new Hashtable(columnList.Count);
                // The "" group is copied unfiltered; only named streams pass through the aggregate
                // type filter below.
                if (columnList.ContainsKey(""))
                {
                    excludeFields.Add("", columnList[""]);
                }
                // Streams whose columns were all filtered out are dropped, so they do not show as
                // empty groups in the select.
                foreach (string streamName in columnList.Keys)
                {
                    if (streamName != "")
                    {
                        ListItemCollection fieldCollection = (ListItemCollection)columnList[streamName];
                        ListItemCollection resultFieldCollection = new ListItemCollection();
                        foreach (ListItem ftr in fieldCollection)
                        {
                            if (withAggregate)
                            {
                                string typeGroup = ftr.Attributes["dataTypeGroup"];
                                string type = ftr.Attributes["dataType"];
                                if (typeGroup == "Binary" || type == "Text")
                                    continue;
                            }
                            // An apostrophe in a column value is backslash-escaped, so a'b becomes
                            // a\'b.
                            if (ftr.Value.Contains("'"))
                                ftr.Value = ftr.Value.Replace("'", @"\'");
                            resultFieldCollection.Add(ftr);
                        }
                        if (resultFieldCollection.Count > 0)
                        {
                            excludeFields.Add(streamName, resultFieldCollection);
                        }
                    }
                }
                // The select's change handler calls HORR_AddField with the preview ID, the delete
                // list ID and the aggregate flag, so the client can refresh the preview and keep
                // both lists in step.
                fields = CreateSelect("FieldsToAdd", Unit.Empty, "...",
                              string.Format("javascript:HORR_AddField('{0}', this, {1}, {2});", preview.ClientID, "'" + deleteFieldsList.ClientID + "'", withAggregate ? "true" : "false"),
                              "", excludeFields);
                // The delete list's onchange script finds this select by ClientID +
                // "_FieldsToAdd", so both IDs must stay in step.
                fields.ID = ClientID + "_FieldsToAdd";
                panel.Controls.Add(fields);
                /// pivot 
                Field extra = detail.ExtraColumn;
                // Only when the detail has a pivot column are its column and aggregate function
                // pickers added, in the pivot toolbar, which is then made visible.
                if (extra != null)
                {
                    ToolbarItem pivotItem = new ToolbarItem();
                    fieldTable = new HtmlTable();
                    fieldTable.CellPadding = 0;
                    fieldTable.CellSpacing = 0;
                    pivotItem.Content.Controls.Add(fieldTable);

                    fieldRow = new HtmlTableRow();
                    fieldTable.Rows.Add(fieldRow);

                    fieldRow.Cells.Add(resultHolder = new HtmlTableCell());
                    resultHolder.NoWrap = true;
                    resultHolder.Attributes["class"] = "teltera-toolbar";
                    resultHolder.Controls.Add(new LiteralControl(ManagedResources.Instance["Pivot"] + "&nbsp;"));

                    fieldRow.Cells.Add(resultHolder = new HtmlTableCell());
                    pivotToolbar.Visible = true;
                    pivotToolbar.Items.Add("extraColumnHolder", pivotItem);

                    // Removes any group keyed "..." from the lists before building the pivot
                    // column picker.
                    excludeFields.Remove("...");

                    LiteralControl columns = CreateTableCell(CreateSelect("PivotField", Unit.Empty,
                        extra.ColumnName, string.Format("javascript:HORR_PivotFieldChanged(event, this, '{0}');", preview.ClientID), "", excludeFields, true));

                    columns.ID = "PivotField";

                    // Function choices depend on the pivot column's SQL type group and type.
                    // Without a DbColumn the group is null and the type empty.
                    Hashtable table = ResponseServer.GetFunctionList(extra.DbColumn != null ? Utility.GetSqlTypeGroup(extra.DbColumn.SqlType).ToString() : null,
                        extra.DbColumn != null ? extra.DbColumn.SqlType.ToString() : "",
                        "...", true, false, true, false, false);

                    LiteralControl functions = CreateTableCell(CreateSelect("PivotFunction", AdHocSettings.FunctionDropDownWidth,
                        extra.AggregateFunctionKey, string.Format("javascript:HORR_PivotFunctionChanged(event, this, '{0}');", preview.ClientID), "", table, true));

                    resultHolder.Controls.Add(columns);

                    fieldRow.Cells.Add(resultHolder = new HtmlTableCell());
                    resultHolder.NoWrap = true;
                    resultHolder.Attributes["class"] = "teltera-toolbar";
                    resultHolder.Controls.Add(new LiteralControl("&nbsp;"));
                    resultHolder.Controls.Add(functions);
                    // Lets the client's pivot pickers call ChangePivot through the response
                    // server.
                    ResponseServer.SetServerCommand("changePivot", ChangePivot);
                }
            }
            else if (detail != null && !AdHocSettings.LockViewer && !reportSet.IsLocked)
            {
                // Unlocked detail without the add-field toolbar: the stream list and column groups
                // are built the same way. withAggregate is still false in this branch, so no
                // columns are filtered out.
                string[] streams = new string[reportSet.JoinedTables.Count];
                int streamCount = 0;
                Dictionary<string, int> joinedDictionary = new Dictionary<string, int>();
                foreach (JoinedTable join in reportSet.JoinedTables)
                {
                    int occurrence = 1;
                    string key = join.TableName + join.AliasWithSeparatorOrEmpty;
                    if (joinedDictionary.ContainsKey(key))
                        occurrence = joinedDictionary[key] + 1;
                    streams[streamCount++] = string.Format("{0}{1}", key, occurrence > 1 ? string.Format("*{0}", occurrence) : string.Empty);
                    joinedDictionary[key] = occurrence;
                }

                Hashtable ht = ResponseServer.GetColumnList(streams);

                /////
                Hashtable excludeFields = new Hashtable(ht.Count);
                if (ht.ContainsKey(""))
                {
                    excludeFields.Add("", ht[""]);
                }
                foreach (string streamName in ht.Keys)
                {
                    if (streamName != "")
                    {
                        ListItemCollection fieldCollection = (ListItemCollection)ht[streamName];
                        ListItemCollection newFieldCollection = new ListItemCollection();
                        foreach (ListItem ftr in fieldCollection)
                        {
                            if (withAggregate)
                            {
                                string typeGroup = ftr.Attributes["dataTypeGroup"];
                                string type = ftr.Attributes["dataType"];
                                if (typeGroup == "Binary" || type == "Text")
                                    continue;
                            }
                            newFieldCollection.Add(ftr);
                        }
                        if (newFieldCollection.Count > 0)
                        {
                            excludeFields.Add(streamName, newFieldCollection);
                        }
                    }
                }
                ////////////
                Field extra = detail.ExtraColumn;
                // The pivot pickers go into the table "pivotsTableFor2ver", which is rendered but
                // styled display:none so client script can reveal it.
                if (extra != null)
                {
                    HtmlTable pivotTable = new HtmlTable();
                    pivotTable.Visible = true;
                    pivotTable.Style.Add("display", "none");
                    HtmlTableRow pivotRow = new HtmlTableRow();
                    HtmlTableCell pivotCell;
                    pivotRow.Cells.Add(pivotCell = new HtmlTableCell());
                    pivotCell.NoWrap = true;
                    pivotCell.Controls.Add(new LiteralControl(ManagedResources.Instance["Pivot"] + "&nbsp;"));
                    pivotRow.Cells.Add(pivotCell = new HtmlTableCell());

                    excludeFields.Remove("...");

                    LiteralControl columns = CreateTableCell(CreateSelect("PivotField", Unit.Empty,
                        extra.ColumnName, string.Format("javascript:HORR_PivotFieldChanged(event, this, '{0}');", preview.ClientID), "", excludeFields, true));

                    columns.ID = "PivotField";

                    Hashtable table = ResponseServer.GetFunctionList(extra.DbColumn != null ? Utility.GetSqlTypeGroup(extra.DbColumn.SqlType).ToString() : null,
                        extra.DbColumn != null ? extra.DbColumn.SqlType.ToString() : "",
                        "...", true, false, true, false, false);

                    LiteralControl functions = CreateTableCell(CreateSelect("PivotFunction", AdHocSettings.FunctionDropDownWidth,
                        extra.AggregateFunctionKey, string.Format("javascript:HORR_PivotFunctionChanged(event, this, '{0}');", preview.ClientID), "", table, true));

                    pivotCell.Controls.Add(columns);

                    pivotRow.Cells.Add(pivotCell = new HtmlTableCell());
                    pivotCell.NoWrap = true;
                    pivotCell.Controls.Add(new LiteralControl("&nbsp;"));
                    pivotCell.Controls.Add(functions);
                    ResponseServer.SetServerCommand("changePivot", ChangePivot);

                    pivotTable.Rows.Add(pivotRow);
                    pivotTable.ID = "pivotsTableFor2ver";
                    Controls.Add(pivotTable);
                }
            }

            string refreshJsReference = string.Empty;

            string reportNameForURL = string.Empty;
            string reportNameForURLWithoutID = string.Empty;
            // The web names, with and without the ID, feed the refresh link and the hidden inputs.
            // A ddkvalue from the request is appended to both with the configured parameter
            // separator.
            if (ReportName != null)
            {
                reportNameForURL = Utility.ReportNameToWebName(ReportName);
                reportNameForURLWithoutID = Utility.ReportNameToWebNameWithoutID(ReportName);
                if (HttpContext.Current != null
                    && HttpContext.Current.Request != null
                    && HttpContext.Current.Request.Params != null)
                {
                    string ddkvalue = FiltersToolkit.GetDdkValue(HttpContext.Current.Request.Params, "ddkvalue", false);
                    if (ddkvalue != null)
                    {
                        string extPar = string.Format(AdHocSettings.UrlParametersSeparator + "ddkValue={0}", ddkvalue);
                        reportNameForURL = reportNameForURL + extPar;
                        reportNameForURLWithoutID = reportNameForURLWithoutID + extPar;
                    }
                }
            }

            // Passes emptyreport=1 through to the refresh call when the current request carries
            // it.
            string emptyreport = string.Empty;
            {
                if (HttpContext.Current != null 
                    && HttpContext.Current.Request != null 
                    && HttpContext.Current.Request.Params != null 
                    && HttpContext.Current.Request.Params["emptyreport"] == "1")
                {
                    emptyreport = "&emptyreport=1";
                }
            }
            // The refresh script asks HORR_UpdateContent to reload the preview for this report
            // with invalidateInCache=1, so the result is recomputed instead of served from cache.
            refreshJsReference = string.Format("HORR_UpdateContent('{0}', null, true, '" + AdHocSettings.ReportNameParameterName + "{1}');", preview.ClientID,
                (ReportName == null ? "" : Utility.ReportNameToInternalJavascriptName(reportNameForURL)) + "&invalidateInCache=1" + emptyreport);
            // The addField command is registered only when the add-field select was built.
            if (fields != null)
            {
                ResponseServer.SetServerCommand("addField", AddField);
            }
            if (deleteFieldsList != null)
            {
                // Changing the delete list calls HORR_DeleteField with the preview and the
                // add-field select IDs, and the server side is handled by
                // AdvancedBoundColumn.DeleteField.
                deleteFieldsList.Attributes["onchange"] = string.Format("javascript:HORR_DeleteField('{0}', this, '{1}_FieldsToAdd');", preview.ClientID, ClientID);
                ResponseServer.SetServerCommand("deleteField", AdvancedBoundColumn.DeleteField);
            }

            // An update button is needed whenever the slider or viewer filters are shown, and
            // always for dashboard sets.
            if (showTimePeriodSlider || ((showFilters && AdHocSettings.ShowFiltersInReportViewer || reportSet.ReportSetType == ReportSetType.DashboardDesigner)))
            {
                if (reportSet.ReportSetType == ReportSetType.ReportDesigner)
                {
                    fieldsToolbar.Visible = true;
                    // A separator is added only when the fields row already holds items, so the
                    // row never starts with one.
                    if (fieldsToolbar.Items.Count > 0)
                        fieldsToolbar.Items.Add("ResultSeparator1", new ToolbarSeparator());
                }
                ToolbarButton updateFilters = new ToolbarButton(ManagedResources.Instance["UpdateResults"], false);
                updateFilters.ImageUrl = imageFormatter + "refresh.gif";
                // With NoToolbar the button is not placed, but its href is still set and raised
                // below, so a host can render its own update link.
                if (!NoToolbar)
                {
                    if (reportSet.ReportSetType == ReportSetType.ReportDesigner)
                        fieldsToolbar.Items.Add("updateFilters", updateFilters);
                    else
                        _toolbar.Items.Add("updateFilters", updateFilters);
                }

                updateFilters.HRef = "javascript:" + refreshJsReference;

                // Subscribers get the "javascript:" href. They must be attached before child
                // controls are created, or they miss it.
                if (UpdateReferenceGenerated != null)
                    UpdateReferenceGenerated(updateFilters.HRef);
            }

            ////////////////////// hidden fields for 2ver simple /////////////////
            Controls.Add(new LiteralControl("<input id=\"previewControlIdFor2ver\" type=\"hidden\" value=\"" + preview.ClientID + "\" />"));
            // Hidden inputs with fixed IDs carry the preview ID and the report names for client
            // scripts. The names are HTML-attribute encoded because they come from the request.
            Controls.Add(new LiteralControl("<input id=\"reportNameFor2ver\" type=\"hidden\" value=\"" + HttpUtility.HtmlAttributeEncode(reportNameForURL) + "\" />"));
            Controls.Add(new LiteralControl("<input id=\"clearReportNameFor2ver\" type=\"hidden\" value=\"" + HttpUtility.HtmlAttributeEncode(reportNameForURLWithoutID) + "\" />"));
            ////////////////////// /hidden fields for 2ver simple /////////////////
        }

        /// <summary>
        /// Server command for the pivot pickers. It writes the posted field and function straight
        /// onto the detail's pivot column. It does nothing without a detail or pivot column, and
        /// exceptions from the setters are swallowed.
        /// </summary>
        private static void ChangePivot(NameValueCollection param)
        {
            string field = param["field"];
            string function = param["function"];

            Report detail = AdHocContext.CurrentReportSet.ExistingDetailOrNull;

            if (detail != null && detail.ExtraColumn != null)
            {
                try
                {
                    detail.ExtraColumn.ColumnName = field;
                    detail.ExtraColumn.AggregateFunctionKey = function;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Redirects to the designer matching the set's ReportDesigner value, compared
        /// case-insensitively, with null or unknown values going to the report designer. The report
        /// name is added when a friendly rn value exists. The report designer also gets
        /// tab=DefaultLoadTab, preceded by the separator only if an rn parameter is present. rid is
        /// appended with a separator when rn is present or the report designer is the target.
        /// </summary>
        void designButton_ButtonClick(object sender, EventArgs e)
        {
            string baseDesignerUrl;
            switch ((AdHocContext.CurrentReportSet.ReportDesigner ?? "").ToLower())
            {
                case "adhocreportdesigner":
                    baseDesignerUrl = AdHocSettings.ReportDesignerUrlWithDelimiter;
                    break;
                case "dashboarddesigner":
                    baseDesignerUrl = AdHocSettings.DashboardDesignerUrlWithDelimiter;
                    break;
                default:
                    baseDesignerUrl = AdHocSettings.ReportDesignerUrlWithDelimiter;
                    break;
            }
            string url = baseDesignerUrl;

            //top priority - report Name
            if (Utility.GetFriendlyRnValue(Page.Request) != null)
                url += string.Format(AdHocSettings.ReportNameParameterName + "{0}", Utility.ReportNameToWebName(Utility.ReportName));

            if (baseDesignerUrl == AdHocSettings.ReportDesignerUrlWithDelimiter)
            {
                if (Page.Request.Params["rn"] != null)
                {
                    url += AdHocSettings.UrlParametersSeparator;
                }
                url += "tab=" + AdHocSettings.DefaultLoadTab;

            }
            if (Page.Request.Params["rid"] != null)
            {
                if (Page.Request.Params["rn"] != null || baseDesignerUrl == AdHocSettings.ReportDesignerUrlWithDelimiter)
                {
                    url += AdHocSettings.UrlParametersSeparator;
                }
                url += "rid=" + Page.Request.Params["rid"];
            }
            // Stores false under ClearReportSet in AdHocContext.Storage before leaving the page.
            // Response.Redirect then ends the current response.
            AdHocContext.Storage["ClearReportSet"] = false;
            Page.Response.Redirect(url);
        }

        /// <summary>
        /// Server command that inserts a new field into the detail report. It does nothing when
        /// there is no detail.
        /// </summary>
        private static void AddField(NameValueCollection param)
        {
            string field = param["field"];
            string function = param["function"];
            string position = param["position"];

            Report rd = AdHocContext.CurrentReportSet.ExistingDetailOrNull;
            if (rd == null)
                return;

            int pos;
            // The position is clamped to [0, Count]: with 3 fields, "7" becomes 3, "-2" becomes 0,
            // and a missing or non-numeric value appends at 3.
            try
            {
                pos = int.Parse(position);
            }
            catch
            {
                pos = rd.Fields.Count;
            }
            if (pos < 0)
                pos = 0;
            if (pos > rd.Fields.Count)
                pos = rd.Fields.Count;

            Field newField = new Field(field);
            if (!string.IsNullOrEmpty(function))
                newField.AggregateFunctionKey = function;
            // set description from fields language resource
            string columnName = newField.ColumnName;
            string colrName = columnName;
            // Bracketed, dotted names are reduced to their last dot-separated part for the alias
            // lookup, so "[dbo].[Orders].[Id]" looks up "Id" while the field keeps the full name.
            if (colrName.Contains("[") && colrName.Contains(".") && colrName.Contains("]"))
            {
                string[] deleteBracket = StringToolkit.RemoveSubstrings(colrName, new string[] { "[", "]" }).Split('.');
                colrName = deleteBracket[deleteBracket.Length - 1];
            }
            string fldAlias = FieldsToolkit.GetFieldAlias(colrName, columnName);
            if (!string.IsNullOrEmpty(fldAlias))
                newField.Description = fldAlias;
            rd.Fields.Insert(pos, newField);
        }

        /// <summary>
        /// Resets the fromCache flag early, in shared storage or else in the context storage, so
        /// Render sees false unless a later step sets it. On a first non-postback request with
        /// reportExists=1, a red "report name in use" notice is added, and the page title is set
        /// when a header exists.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // need set false here because of problems with dashboard views
            if (!StaticSharedStorage.TrySetEntity("fromCache", false))
                AdHocContext.Storage["fromCache"] = false;
            string reportExistText = Page.Request.Params["reportExists"];
            if (!Utility.PageIsPostBack(Page) && reportExistText == "1")
                Controls.Add(new LiteralControl(string.Format("<B style = 'color:red'>{0}</B><br>", ManagedResources.Instance["ReportNameEmployed"])));
            if (Page.Header != null)
                Page.Header.Title = AdHocSettings.ReportViewPageTitle;
        }

        /// <summary>
        /// Receives the update link's href once CreateChildControls has built it.
        /// </summary>
        public delegate void OnUpdateReferenceGenerated(string href);
        public OnUpdateReferenceGenerated UpdateReferenceGenerated;

        /// <summary>
        /// Writes the configured pre-HTML, the children, a cache notice, an optional license expiry
        /// line, the visibility polling script and the post-HTML.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write(AdHocSettings.ReportViewerPreHtml);
            base.Render(writer);

            bool fromCache = false;
            string moment = null;
            // Each flag is read from StaticSharedStorage first and then from AdHocContext.Storage.
            // The "Updated" text appears only when both the flag and the moment exist and the flag
            // casts to true.
            object fromCacheObj = StaticSharedStorage.Entity("fromCache");
            if (fromCacheObj == null)
                fromCacheObj = AdHocContext.Storage["fromCache"];
            object momentObj = StaticSharedStorage.Entity("cacheMoment");
            if (momentObj == null)
                momentObj = AdHocContext.Storage["cacheMoment"];
            if (fromCacheObj != null && momentObj != null)
            {
                try
                {
                    fromCache = (bool)fromCacheObj;
                }
                catch
                {
                    fromCache = false;
                }
                if (fromCache)
                {
                    try
                    {
                        moment = momentObj.ToString();
                    }
                    catch
                    {
                        fromCache = false;
                    }
                }
            }
            if (fromCache)
                writer.Write(@"<div id=""updatedMsgDiv"" style=""text-align:left; font-size:10px; font-weight:bold; font-family:Tahoma; color:#A5A5A5;"">" + ManagedResources.Instance["Updated"] + moment + "</div>");
            else
                writer.Write(@"<div id=""updatedMsgDiv"" style=""text-align:left; font-size:10px; font-weight:bold; font-family:Tahoma; color:#A5A5A5;"">&nbsp;</div>");
            
            // An expiry line is shown only for licenses that can expire, with fewer than 8 days
            // left.
            if (License.Current.CanExpire && License.Current.DaysToTotalExpire < 8)
            {
                writer.Write(@"<div id=""expireMsgDiv"" style=""text-align:left; font-size:10px; font-weight:bold; font-family:Tahoma; color:#A5A5A5;"">" + "Your License Key Will Expire In " + License.Current.DaysToTotalExpire + " Days." + "</div>");
            }

            // Every 500 ms the script copies the value of the fromCacheMarker element into the
            // notice's CSS visibility, so the notice follows that marker after client-side
            // updates.
            writer.Write("<script language='javascript' type='text/javascript'>" +
                "function showUpdated() {" +
                "var umd = document.getElementById('updatedMsgDiv');" +
                "var fcm = document.getElementById('fromCacheMarker');" +
                "if (umd != null && fcm != null) {" +
                "umd.style.visibility=fcm.value;" +
                "}" +
                "setTimeout(showUpdated,500);" +
                "} showUpdated();" +
                "</script>");

            writer.Write(AdHocSettings.ReportViewerPostHtml);
        }

        /// <summary>
        /// On postback, when the slider is allowed, the slider's posted range is applied. Child
        /// controls are ensured first so the slider exists.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Utility.PageIsPostBack(Page))
            {
                if (ShowSliderTimePeriodFilter)
                {
                    EnsureChildControls();
                    // DateTime.MinValue or DateTime.MaxValue means that end was never chosen, and
                    // in that case the filters are left untouched.
                    if (_timePeriodSlider.StartDate != DateTime.MinValue && _timePeriodSlider.EndDate != DateTime.MaxValue)
                    {
                        foreach (Report report in AdHocContext.CurrentReportSet.Reports.All)
                        {
                            foreach (Filter filter in report.Filters)
                            {
                                if (filter.DbColumn != null)
                                {
                                    if (filter.DbColumn.SqlType == SqlType.DateTime ||
                                        filter.DbColumn.SqlType == SqlType.Date || filter.DbColumn.SqlType == SqlType.SmallDateTime)
                                    {
                                        if (filter.Operator != OperatorTypes.InTimePeriod)
                                        {
                                            // Every non-InTimePeriod date filter in every report
                                            // is rewritten to BetweenTwoDates over the slider
                                            // range, with Not cleared and the single Value
                                            // dropped.
                                            filter.Operator = OperatorTypes.BetweenTwoDates;
                                            filter.Not = false;
                                            filter.Value = null;
                                            filter.Values = new object[2];
                                            filter.Values.SetValue(_timePeriodSlider.StartDate, 0);
                                            filter.Values.SetValue(_timePeriodSlider.EndDate, 1);
                                        }
                                    }
                                }
                            }
                        }
                        // Storing the range on the report set gives the next CreateChildControls a
                        // fallback start and end for the slider.
                        AdHocContext.CurrentReportSet.MinDate = _timePeriodSlider.StartDate;
                        AdHocContext.CurrentReportSet.MaxDate = _timePeriodSlider.EndDate;
                    }
                }
            }
        }
        /// <summary>
        /// Set from the posted hidden field in CreateChildControls and read in OnPreRender.
        /// </summary>
        private bool _designButtonAtMvcPressed;
        /// <summary>
        /// The MVC design click is acted on here, after child controls exist. The hidden archive
        /// still gets its pre-render through OnPreRenderManualy.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (AdHocSettings.IsMVCApp && _designButtonAtMvcPressed)
                designButton_ButtonClick(null, e);
            if (_serverReportArchive != null && !_serverReportArchive.Visible)
                _serverReportArchive.OnPreRenderManualy(e);
        }
    }
}
