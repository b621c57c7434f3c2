/*
 * Builds the tabbed report designer control and prepares its client-side state.
 * CreateChildControls collects drill-down report sets and hands the same target-report list and
 * report-set dictionary to each editor sub-control. It then wraps each sub-control in a table with
 * a side help cell and adds it as a tab, as the settings allow. OnPreRender redirects when the
 * current report set is not a designer one; otherwise it picks the active tab, rewrites the form
 * action to keep query parameters, and emits a script context. That context carries tab indices
 * set during child creation, so CreateChildControls must run first. A toolbar button subclass
 * keeps its redirect URL and method in view state and restarts the request when that state cannot
 * be read.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel;

using Teltera.AdHoc;
using License = Teltera.AdHoc.License;
using Teltera.AdHoc.Exceptions;
using Teltera.AdHoc.Toolkits;

using System.Text.RegularExpressions;
using System.Collections.Generic;


namespace Teltera.Web.UI
{
	/// <summary>
	/// Represents a server control used to access the Report Builder tool's drag-and-drop
	/// user interface for creating and managing reports and report data objects, 
	/// report definitions and report data access through the API.
	/// </summary>
	[ToolboxItem(true)]
	[Designer(typeof(ReportDesignerDesigner))]
	public class AdHocReportDesigner : ReportDesigner
	{
		/// <summary>
		/// Yields null whenever the control has no page; callers treat null as no loaded report,
		/// for example an empty name in the tab-change script and an empty hidden report-name
		/// field.
		/// </summary>
		private string ReportName
		{
			get
			{
				if (Page != null)
				{
					return Utility.ReportName;
				}

				return null;
			}
		}

		/// <summary>
		/// Overridable switch read by PrepareControlForTab to hide the help cell and by OnPreRender
		/// to register the resize script; the cell's AdHocHelpControl attribute still reads the
		/// setting directly, so an override changes visibility but not that attribute.
		/// </summary>
		protected virtual bool ShowSideHelp
		{
			get { return AdHocSettings.ShowSideHelp; }
		}

		/// <summary>
		/// The heading is the localized help caption, and "%body%" is the marker
		/// PrepareControlForTab replaces with the per-tab text.
		/// </summary>
		private static string GetHelpTemplate()
		{
			return string.Format(
				"<h3>{0}</h3>%body%<p>&nbsp;</p>",
				ManagedResources.Instance["js_Help"]);
		}

		/// <summary>
		/// Configured help text for the exact tab name wins; built-in text is a fallback, and any
		/// unmatched name (such as "Additional", "Map", "SqlEditor" or "Chart2") returns null.
		/// </summary>
		private static string GetHelpForTab(string tabName)
		{
			string contentFromConfig = AdHocSettings.HelpText[tabName];
			if (contentFromConfig != null)
			{
				return contentFromConfig;
			}

			if (tabName != null)
			{
				// Lowercases and strips every non-word character before matching, so "Data
				// Sources" becomes "datasources" and "SqlEditor" becomes "sqleditor".
				switch (Regex.Replace(tabName.ToLower(), @"[^\w]", ""))
				{
					case "reports":
						return @"
  <p><strong>Reports. </strong>View all existing reports, save a new report, and save an
	existing report with a new name.</p>";

					case "datasources":
						return @"
  <p><strong>Data Sources. </strong>Select the data sources for your report. You can select more than one data source.</p>
  <ul>
    <li><strong>Table</strong> - Lists the available tables and views.</li>
    <li><strong>Join Field</strong> – Lists the available fields from your selection above. Your selection here must match your selection in <strong>Field</strong>.</li>
    <li><strong>Foreign table</strong> – Lists the tables and views available to join with your selection in <strong>Table</strong>.</li>
    <li><strong>Field</strong> – Lists the available fields from your selection above. Your selection here must match your selection in <strong>Join Field</strong>.</li>
  </ul>";

					case "fields":
						return @"
 <p><strong>Fields. </strong>Add and delete fields from your selected data sources. Sort the
	fields and perform sort and perform functions</p>
	<ul>
		<li><strong>Field</strong>: Lists all fields available from the tables and views selected in Data Sources.</li>
		<li><strong>Description</strong>: Describes the field. Defaults to field name, but can be edited.</li>
		<li><strong>Sort A</strong>: Sort by the selected Field.</li>
		<li><strong>Sort D</strong>: Sort by the selected Description.</li>
		<li><strong>VG</strong>: Visually groups the fields in your report.</li>
		<li><strong>A</strong>: Allows you to add, subtract, multiply, or divide by the selection in the row above. Click the box to.</li>
		<li><strong>Function</strong>: Allows you to perform a function on the selected Field.</li>
		<li><strong>Format</strong>: Allows you to format the selected Field.</li>
	</ul>
	<p>You can add a summary line to all numeric fields using:</p>
	<ul>
		<li><strong>Avg</strong> – the average of the fields</li>
		<li><strong>Count</strong> – counts how many</li>
		<li><strong>Count Distinct</strong> – counts everything only once</li>
		<li><strong>Min value</strong> – Minimum value of the total</li>
		<li><strong>Maximum value</strong> – Maximum value of the total</li>
		<li><strong>Sum</strong> – Adds the total</li>
	</ul>
	<p><strong>Field|Value. </strong>Shows field and value for every pair.</p>";

					case "filters":
						return @"
  <p><strong>Filters. </strong> Filter available fields.</p>
	<ul>
		<li><strong>Filter Field</strong>: - Lists the available fields.</li>
		<li><strong>Operator</strong>: – Lists the operations available for the above field.</li>
		<li><strong>Value(s)</strong>: - Allows you to input conditions for the operation.</li>
		<li><strong>Blank</strong>: - Check the box to return results with the value or a blank (null).</li>
		<li><strong>Param</strong>: – Check the box to allow users to modify the parameter from the report viewer.</li>
	</ul>";

					case "summary":
						return @"
  <p><strong>Summary. </strong>View a summary of the Fields tab information.</p>
  <p><strong>Field|Value. </strong>Shows field and value for every pair.</p>";

					case "chart":
						return @"
  <p><strong>Chart. </strong>Create a chart for your report.</p>
	 <p>
		 <strong>Pie: </strong>Select the Label and its corresponding function and the Value and its
		corresponding function. Click Sort A to indicate which one to sort by. Show as a 3D graphic,
		explode the largest slice, and select between a pie or a doughnut.</p>
	<p>
		<strong>Trend: </strong>Select the Date and its corresponding function and the Value and its
		corresponding function. Click Sort A to indicate which one to sort by.</p>
	<p>
		<strong>Plot: </strong>Select the X and Y values and click Sort A to indicate which one to sort
		by.<p>
	<p>
		<strong>Bar chart: </strong>Select the Label and its corresponding function and the Value and
		its corresponding function. Click Sort A to indicate which one to sort by";

					case "misc":
						return "<strong>Misc.&nbsp; </strong>Add a title, report description header and footer.";

					case "style":
						return @"<p>
	<strong>Style. </strong>Set colors for the border, header, item and alternating item. Click
	<strong>Set Default</strong> to restore system defaults.</p>";

					case "new":
						return "<strong>New. </strong>Create a new report.";

					case "preview":
						return @"<p>
	<strong>Preview. </strong>View your report. Click on the column headings to sort in ascending or
	descending order.</p>";

					case "gauge":
						return @"<p>
	<strong>Gauge. </strong>Guages can be used to build dashboards and help users visualize critical
	performance data. Place the field that describes what you are measuring and a value that
	contains the value.</p>";
				}
			}

			return null;
		}

		/// <summary>
		/// Created with the control and placed above the tab area in CreateChildControls; the help
		/// button and the preview row-count item are added to it there.
		/// </summary>
		private readonly AdHocToolbarNavigation _toolbar = new AdHocToolbarNavigation();

		/// <summary>
		/// EnsureChildControls runs first so callers receive the toolbar after the designer has
		/// placed it and added its own items.
		/// </summary>
		public AdHocToolbarNavigation Toolbar
		{
			get
			{
				EnsureChildControls();

				return _toolbar;
			}
		}

		/// <summary>
		/// Goes through Toolbar, not the field, so child controls exist before the button is added;
		/// the item is keyed by its text.
		/// </summary>
		public void AddToolBarButton(string text, string url, string imageUrl, string tooltip)
		{
			AdHocToolbarButton overviewButton = new AdHocToolbarButton();
			overviewButton.Text = text;
			overviewButton.RedirectUrl = url;
			overviewButton.ImageUrl = imageUrl;
			overviewButton.ToolTip = tooltip;
			Toolbar.toolbar.Items.Add(text, overviewButton);
		}

		/// <summary>
		/// Unlike Toolbar, this getter does not call EnsureChildControls, so the tab collection may
		/// still be empty when read early.
		/// </summary>
		private readonly TabbedControl _tabs = new TabbedControl();
		public TabbedControl Tabs
		{
			get { return _tabs; }
		}

		/// <summary>
		/// Sent to the client as firstDisabledTabIndex; it drops from 2 to 1 when the Reports tab
		/// is left out, shifting with the one missing leading tab.
		/// </summary>
		private int _firstDisabledTabIndex = 2;

		/// <summary>
		/// Returns a one-row table: the left cell holds the tab content, and the fixed 175px right
		/// cell holds the help panel, hidden with display:none when side help is off.
		/// </summary>
		protected virtual Control PrepareControlForTab(Control control, string tabName)
		{
			HtmlTable content = new HtmlTable { BgColor = "white" };
			content.Style.Add("width", "100%");
			content.Style.Add("height", "100%");
			content.Style.Add("border", "none");
			content.Style.Add("border-width", "0");
			content.Style.Add("border-spacing", "0");
			content.Style.Add("border-collapse", "collapse");

			HtmlTableRow htmlTableRow = new HtmlTableRow();
			HtmlTableCell leftCell = new HtmlTableCell();
			HtmlTableCell rightCell = new HtmlTableCell();
			content.Rows.Add(htmlTableRow);
			htmlTableRow.Cells.Add(leftCell);
			htmlTableRow.Cells.Add(rightCell);

			leftCell.Style.Add("vertical-align", "top");
			leftCell.Style.Add("background-color", "white");
			leftCell.Style.Add("padding", "0");
			leftCell.Controls.Add(control);

			rightCell.Style.Add("width", "175px");
			rightCell.Style.Add("height", "100%");
			rightCell.Style.Add("background-color", "#ddeeff");
			rightCell.Style.Add("border", "1px solid #99cbfe");
			rightCell.Style.Add("padding", "0");
			rightCell.Attributes["AdHocHelpControl"] = AdHocSettings.ShowSideHelp ? "true" : "false";

			if (!ShowSideHelp)
			{
				rightCell.Style.Add("display", "none");
			}

			rightCell.Style.Add("vertical-align", "top");

			string helpText = GetHelpForTab(tabName);
			// For "Filters" the cell gets the help heading, then the filters text, then a spacer
			// paragraph, all inside a small gray span; when the help lookup returns null, Replace
			// removes the marker and only the heading and spacer remain.
			helpText = string.Format("<span style='FONT-SIZE:85%;COLOR:dimgray;FONT-FAMILY:tahoma;'>{0}</span>", GetHelpTemplate().Replace("%body%", helpText));
			rightCell.InnerHtml = helpText;

			return content;
		}

		/// <summary>
		/// Returns the created tab so callers can set click scripts or postback behaviour on it.
		/// </summary>
		private SimpleTab AddTab(Control content, string tabName, string tabTitle)
		{
			return _tabs.AddTab(PrepareControlForTab(content, tabName), tabName, tabTitle);
		}

		/// <summary>
		/// The order of the AddTab calls fixes each tab's index; the client relies on this through
		/// firstDisabledTabIndex and previewTabIndex.
		/// </summary>
		protected override void CreateChildControls()
		{
			Controls.Add(HeaderControlsPlaceHolder);

			_tabs.AboveTabsArea.Controls.Add(_toolbar);
			Controls.Add(_tabs);

			// These stay empty unless drill-down reports are enabled; every editor sub-control
			// below receives these same two instances.
			ListItemCollection targetReports = new ListItemCollection();
			Dictionary<ReportInfo, ReportSet> topLevelReportSets = new Dictionary<ReportInfo, ReportSet>();

			if (AdHocSettings.AllowDrillDownReports)
			{
				Utility.GetReports(out topLevelReportSets, out targetReports);
			}

			// The current report is added under a new ReportInfo, mapped to the current report
			// set, only if no existing key has the same FullName; with drill-down off it is the
			// only entry.
			var currentReportName = ReportName;
			if (!string.IsNullOrEmpty(currentReportName)) {
				var possibleNewReportInfo = new ReportInfo(currentReportName);
				if (!topLevelReportSets.Keys.Any(r => r.FullName == possibleNewReportInfo.FullName)) {
					topLevelReportSets.Add(possibleNewReportInfo, AdHocContext.CurrentReportSet);
				}
			}

			ServerArchive.ReportRecords = topLevelReportSets;
			if (AdHocSettings.ShowReportsTab)
			{
				AddTab(ServerArchive, "Reports", ManagedResources.Instance["Reports"]);
			}
			else
			{
				// ASP.NET skips PreRender for invisible controls, so the hidden archive stays in
				// the tree and OnPreRender calls its pre-render by hand.
				ServerArchive.Visible = false;
				Controls.Add(ServerArchive);
				_firstDisabledTabIndex = 1;
			}

			if (AdHocSettings.ShowDataSourcesTab)
			{
				if (!AdHocSettings.ShowDataSourcesAsCheckBoxes)
				{
					JoinedTables.TargetReports = targetReports;
					JoinedTables.AllReports = topLevelReportSets;
					AddTab(JoinedTables, "Data Sources", ManagedResources.Instance["DataSources"]);
				}
				else
				{
					JoinedTablesSimple.TargetReports = targetReports;
					JoinedTablesSimple.AllReports = topLevelReportSets;
					AddTab(JoinedTablesSimple, "Data Sources", ManagedResources.Instance["DataSources"]);
				}
			}
			else
			{
				// With the tab hidden, the data-source editor is still added inside a hidden div,
				// so it stays in the page; visibility:hidden keeps its layout space, while
				// display:none in the checkbox branch does not.
				if (!AdHocSettings.ShowDataSourcesAsCheckBoxes)
				{
					JoinedTables.TargetReports = targetReports;
					JoinedTables.AllReports = topLevelReportSets;
					Controls.Add(new LiteralControl("<DIV style=\"visibility:hidden\">"));
					Controls.Add(JoinedTables);
					Controls.Add(new LiteralControl("</DIV>"));
				}
				else
				{
					JoinedTablesSimple.TargetReports = targetReports;
					JoinedTablesSimple.AllReports = topLevelReportSets;
					Controls.Add(new LiteralControl("<DIV style=\"display:none;\">"));
					Controls.Add(JoinedTablesSimple);
					Controls.Add(new LiteralControl("</DIV>"));
				}
			}

			// Fields and Summary are both left out in dashboard mode, whatever their own settings
			// say.
			if (AdHocSettings.ShowFieldsTab && !AdHocSettings.DashboardMode)
			{
				Selections.TargetReports = targetReports;
				Selections.AllReports = topLevelReportSets;
				AddTab(Selections, "Fields", ManagedResources.Instance["Fields"]);
			}

			// No built-in help matches "Additional", so this tab shows the help frame with only
			// its heading unless configured text exists.
			if (AdditionalControlHolder != null)
			{
				AddTab(AdditionalControlHolder, "Additional", ManagedResources.Instance["Additional"]);
			}

			if (AdHocSettings.ShowSummaryTab && !AdHocSettings.DashboardMode)
			{
				Summary.TargetReports = targetReports;
				Summary.AllReports = topLevelReportSets;
				AddTab(Summary, "Summary", ManagedResources.Instance["Summary"]);
			}

			if (AdHocSettings.ShowChartTab)
			{
				// With three chart tabs the names are "Chart", "Chart2" and "Chart3", and the
				// titles are the localized caption plus the same number; only the first gets the
				// built-in chart help.
				for (int i = 0; i < AdHocSettings.NumChartTabs; ++i)
				{
					string tabName = "Chart";
					string tabTitle = ManagedResources.Instance["Chart"];
					if (i > 0)
					{
						tabName += (i + 1).ToString();
						tabTitle += (i + 1).ToString();
					}

					ChartControl chart = Chart(i);
					chart.TargetReports = targetReports;
					chart.AllReports = topLevelReportSets;
					AddTab(chart, tabName, tabTitle);
				}
			}

			if (AdHocSettings.ShowGaugeTab)
			{
				Gauge.TargetReports = targetReports;
				Gauge.AllReports = topLevelReportSets;
				AddTab(Gauge, "Gauge", ManagedResources.Instance["GaugeFormat"]);
			}

			// Needs both the setting and the current license.
			if (AdHocSettings.ShowMapTab && License.Current.MapsAllowed)
			{
				Map.TargetReports = targetReports;
				Map.AllReports = topLevelReportSets;
				AddTab(Map, "Map", ManagedResources.Instance["Maps"]);
			}

			if (AdHocSettings.ShowMiscTab)
			{
				PlaceHolder miscHolder = new PlaceHolder();
				miscHolder.Controls.Add(Description);

				if (AdHocSettings.ShowReportClassifiers) {
					miscHolder.Controls.Add(ReportClassifiers);
				}
				if (AdHocSettings.ShowScheduleControls) {
					miscHolder.Controls.Add(Schedule);
				}
				miscHolder.Controls.Add(new LiteralControl("<br>"));
				AddTab(miscHolder, "Misc", ManagedResources.Instance["Misc"]);
			}

			if (License.Current.SqlAllowed && AdHocSettings.ShowSqlEditor)
			{
				PlaceHolder sqlEditorHolder = new PlaceHolder();
				sqlEditorHolder.Controls.Add(SqlEditor);
				SimpleTab sqlEditorTab = AddTab(sqlEditorHolder, "SqlEditor",
												ManagedResources.Instance["SqlEditor"]);

				// Falls back to an empty form id when finding the form throws.
				string formId;
				try
				{
					formId = Utility.FindForm(Page).ClientID;
				}
				catch (Exception)
				{
					formId = "";
				}

				// On click, the script reads the element whose id is held in the hidden
				// CustomSqlAreaIdHolder field; only when that element is empty does it request the
				// report set's SQL from the response server and write the reply into it.
				sqlEditorTab.AdditionalOnClickScript =
					"var existingValue = document.getElementById(document.getElementById('CustomSqlAreaIdHolder').value).innerHTML; " +
					"if (typeof existingValue == 'undefined' || existingValue == null || existingValue.trim() == '') { " +
					"responseServer.RequestData(" +
					"responseServer.ResponseServerUrl +" +
					" 'wscmd=getreportsetsqlquery'," +
					" function(url, xmlHttpRequest) {" +
					"\tdocument.getElementById(document.getElementById('CustomSqlAreaIdHolder').value).innerHTML = xmlHttpRequest.responseText; }," +
					"\ttrue," +
					" '" + formId + "'); }";
			}

			if (AdHocSettings.ShowStyleTab)
			{
				AddTab(Style, "Style", ManagedResources.Instance["Style"]);
			}

			if (AdHocSettings.ShowFiltersTab)
			{
				Criterias.TargetReports = targetReports;
				Criterias.AllReports = topLevelReportSets;
				AddTab(Criterias, "Filters", ManagedResources.Instance["Filters"]);
			}

			if (AdHocSettings.ShowPreviewTab)
			{
				CreatePreviewTab();
			}

			// The third argument joins the report-name parameter name with the report's internal
			// script name, or with nothing when no report is loaded.
			_tabs.JavaScriptOnTabChangedFunction =
				string.Format("OnAdHocQueryBuilderTabChanged('{0}', tabIndex, continueScript,{1},\"" + AdHocSettings.ReportNameParameterName + "{2}\");",
							  PreviewControl.ClientID, AdHocSettings.CheckBoxListColumns,
							  ReportName == null ? "" : Utility.ReportNameToInternalJavascriptName(ReportName));

			if (AdHocSettings.ShowHelpButton)
			{
				// Runs a client function only, without a postback.
				ToolbarButton helpButton = new ToolbarButton();
				helpButton.ImageUrl = Utility.GetImageUrl("question_mark.gif");
				helpButton.AutoPostback = false;
				helpButton.ToolTip = ManagedResources.Instance["HideHelpPanel"];
				helpButton.ID = "HelpButton";

				helpButton.HRef = "javascript:AHRD_ShowHideHelpPanel();";
				_toolbar.toolbar.Items.Add("ShowHelp", helpButton);
			}

			// Holds the report's web name without its ID, plus a ddkValue parameter joined with
			// the URL parameter separator when the request carries one; it stays empty without a
			// report, and is attribute-encoded into the hidden field.
			var urlReportName = "";
			if (ReportName != null)
			{
				urlReportName = Utility.ReportNameToWebNameWithoutID(ReportName);

				if (HttpContext.Current != null && HttpContext.Current.Request != null && HttpContext.Current.Request.Params != null)
				{
					var ddkValue = FiltersToolkit.GetDdkValue(HttpContext.Current.Request.Params, "ddkvalue", false);
					if (ddkValue != null)
					{
						urlReportName = urlReportName + string.Format(AdHocSettings.UrlParametersSeparator + "ddkValue={0}", ddkValue);
					}
				}
			}

			Controls.Add(new LiteralControl("<input id=\"reportNameFor2ver\" type=\"hidden\" value=\"" + HttpUtility.HtmlAttributeEncode(urlReportName) + "\" />"));

			// Emitted empty; only client script can give it a value.
			Controls.Add(new LiteralControl("<input name=\"forceSaveChangedReport\" id=\"forceSaveChangedReport\" type=\"hidden\" value=\"\" />"));
		}

		/// <summary>
		/// Set by CreatePreviewTab; it stays 0 when no Preview tab is created.
		/// </summary>
		private int _previewIndex;
		/// <summary>
		/// Set by AfterReportLoaded; when no "tab" query value is present, it makes OnPreRender
		/// activate the configured default tab.
		/// </summary>
		private bool _needShowPreview;
		/// <summary>
		/// Configures the preview renderer without paging, auto refresh or thumbnails, and adds a
		/// separator and a label with a row-count selector to the toolbar before adding the tab.
		/// </summary>
		private void CreatePreviewTab()
		{
			PreviewControl.ID = ID + "_Preview";
			PreviewControl.AllowPaging = false;
			PreviewControl.AutoRefresh = false;
			PreviewControl.RenderingOptions.WithoutThumbnails = true;

			ToolbarItem item = new ToolbarItem();

			ToolbarSeparator separator = new ToolbarSeparator();
			separator.ID = "ResultSeparator";
			_toolbar.toolbar.AddItem(separator);
			_toolbar.toolbar.AddItem(item);

			HtmlTable topCount = new HtmlTable();
			topCount.CellPadding = 0;
			topCount.CellSpacing = 0;

			item.Content.Controls.Add(topCount);
			HtmlTableRow topCountRow = new HtmlTableRow();
			topCount.Rows.Add(topCountRow);

			HtmlTableCell cell;

			topCountRow.Cells.Add(cell = new HtmlTableCell());
			cell.NoWrap = true;
			cell.Attributes["class"] = "teltera-toolbar";
			cell.Controls.Add(new LiteralControl(ManagedResources.Instance["PreviewResults"] + "&nbsp;"));

			topCountRow.Cells.Add(cell = new HtmlTableCell());
			ReportSetTopCountControl topCountControl = new ReportSetTopCountControl();
			cell.Controls.Add(topCountControl);
			topCountControl.RowCount = AdHocSettings.DefaultPreviewResults;

			// On postback the posted selector value under the tab control's unique id plus
			// "$ddlTopCount" overrides the default: "100" sets 100 rows, while a value that fails
			// conversion keeps the default.
			if (Page != null && Utility.PageIsPostBack(Page))
			{
				string name = _tabs.UniqueID + "$ddlTopCount";
				if (Page.Request.Params[name] != null)
				{
					try
					{
						int value = Convert.ToInt32(Page.Request.Params[name]);
						topCountControl.RowCount = value;
					}
					catch (Exception)
					{
					}
				}
			}

			topCountControl.ShowAllOption = AdHocSettings.ShowAllInPreview;
			// Reports are not rendered by default; OnPreRender turns rendering on only for the
			// design-mode preview case.
			PreviewControl.RenderReports = false;

			HtmlGenericControl reportDiv = new HtmlGenericControl("div");
			reportDiv.Attributes.Add("id", "renderedReportDiv");
			reportDiv.Controls.Add(PreviewControl);
			SimpleTab previewTab = AddTab(reportDiv, "Preview", ManagedResources.Instance["Preview"]);
			topCountControl.AttachToRenderer(PreviewControl);

			// The preview tab posts back unless non-postback preview is enabled.
			previewTab.AutoPostBack = !AdHocSettings.UseNonPostbackPreview;

			// Preview is the tab just added, so its index is the last one.
			_previewIndex = _tabs.TabStrip.Tabs.Count - 1;
		}

		protected override void OnPreRender(EventArgs e)
		{
			// Not a designer report set: Redirect with false does not end the response, so
			// CompleteRequest skips the rest of the pipeline, hiding the page stops rendering, and
			// the return skips all later setup.
			var currentReportSet = AdHocContext.CurrentReportSet;
			if (currentReportSet.ReportSetType != ReportSetType.ReportDesigner)
			{
				HttpContext.Current.Response.Redirect(AdHocSettings.DashboardDesignerUrl, false);
				HttpContext.Current.ApplicationInstance.CompleteRequest();
				Page.Visible = false;
				return; // on JS-side, tabs will be initialized after dashboard designer loaded
			}

			// Needed because the hidden archive gets no automatic PreRender.
			if (!ServerArchive.Visible)
				ServerArchive.OnPreRenderManualy(e);
			base.OnPreRender(e);

			Utility.RegisterStyle(this, "TabsCss", AdHocSettings.TabsCss);

			string tabName = null;
			// On the first GET, the "tab" query value selects the tab, and the form action is set
			// to the designer URL.
			if (!Utility.PageIsPostBack(Page))
			{
				tabName = Page.Request.Params["tab"];

				HtmlForm form = Utility.FindForm(Page);

				string script = string.Format(
					"<script type='text/javascript' language='javascript'>" +
					"ChangeFormAction(\"{0}\",\"{1}\");" +
					"</script>", form.ClientID, AdHocSettings.ReportDesignerUrl);

				this.Controls.Add(new LiteralControl(script));
			}

			if (tabName != null)
			{
				// A request for the hidden Data Sources tab falls back to Fields.
				if (tabName == "Data Sources" && !AdHocSettings.ShowDataSourcesTab)
				{
					tabName = "Fields";
				}

				_tabs.SetActiveTab(tabName);
			}
			else if (_needShowPreview)
			{
				_tabs.SetActiveTab(AdHocSettings.DefaultLoadTab);
			}

			// add queryparameters back to  FORM ACTION, for example, used for embedded scenario with crypted username

			StringBuilder newQueryString = new StringBuilder();
			// Copies every query pair except tab, clear and reportExists, URL-encoding each one
			// and following it with the separator; the rn value is first converted to its web
			// name.
			foreach (string key in HttpContext.Current.Request.QueryString.Keys)
			{
				if (key != "tab" && key != "clear" && key != "reportExists")
				{
					if (key == "rn")
					{
						string reportName = HttpContext.Current.Request.QueryString[key];
						if (reportName != null)
						{
							reportName = Utility.ReportNameToWebName(reportName);
						}
						newQueryString.AppendFormat("{0}={1}" + AdHocSettings.UrlParametersSeparator, HttpUtility.UrlEncode(key), HttpUtility.UrlEncode(reportName));
					}
					else
					{
						newQueryString.AppendFormat("{0}={1}" + AdHocSettings.UrlParametersSeparator, HttpUtility.UrlEncode(key), HttpUtility.UrlEncode(HttpContext.Current.Request.QueryString[key]));
					}
				}
			}

			// Any query already on the designer URL is cut off before the rebuilt one is appended.
			string action = AdHocSettings.ReportDesignerUrl;
			if (action.Contains("?"))
			{
				action = action.Substring(0, action.IndexOf('?'));
			}

			// Example, with separator "&" and delimiter "?": a query of rn=Sales, tab=Fields and
			// u=x gives the base URL, then "?", then rn set to the web name of Sales, "&", and
			// u=x; ToString drops the final appended character.
			if (newQueryString.Length != 0)
			{
				action = action + AdHocSettings.UrlParametersDelimiter + newQueryString.ToString(0, newQueryString.Length - 1);
			}

			HtmlForm myForm = Utility.FindForm(Page);
			string sc2 = string.Format(
				"<script type='text/javascript' language='javascript'>" +
					"ChangeFormAction(\"{0}\",\"{1}\");" +
					"</script>", myForm.ClientID, action);

			// Added after the first-load script, so on a first GET the page carries two action
			// rewrites, with this one later in the control list.
			this.Controls.Add(new LiteralControl(sc2));

			// Publishes the tab strip id, tab indices, Fields control id and calculated-field
			// prefix on a shared global namespace object; string values are script-string encoded,
			// and the prefix is HTML-encoded first.
			string clientScript =
				string.Format(
				   @"
				<script type='text/javascript' language='javascript'>
					(function (ns) {{
						ns.pages = ns.pages || {{}};
						ns.pages.designer = ns.pages.designer || {{}};

						ns.pages.designer.context = ns.pages.designer.context || {{}};

						var context = ns.pages.designer.context;
						context.tabStripId = {0};
						context.firstDisabledTabIndex = {1};
						context.previewTabIndex = {2};
						context.fieldsId = {3};
						context.calcFieldPrefix = {4};

					}})(window.teltera || (window.teltera = {{}}));
				</script>",
					JavascriptToolkit.GetJsString(_tabs.TabStrip.UniqueID),
					_firstDisabledTabIndex,
					_previewIndex,
					JavascriptToolkit.GetJsString(Selections.ClientID),
					JavascriptToolkit.GetJsString(StringToolkit.XssHtmlEncode(Filter.CalcFieldPrefix)));

			Utility.RegisterClientScriptBlock(this, "AdHocQueryBuilderScript1", clientScript);

			Utility.RegisterResponseServerScript("AdHocReportDesigner");

			// Trying again after response server for the case when tab was changed inside latest event
			_tabs.TabStrip.TrySetActiveTabByFormData();

			if (DesignMode && _tabs.TabStrip.ActiveTab != null && ((SimpleTab)_tabs.TabStrip.ActiveTab).Name == "Preview" && Page.Request["hideall"] != "true")
			{
				// Since the tabIndex is not sent on initial page load, and the preview tab is actually automatically navigated to when editing / loading a report..
				// the preview report must be rendered here.
				PreviewControl.RenderReports = true;
			}


			// The resize script runs only when side help is shown.
			if (ShowSideHelp)
			{
				Utility.RegisterStartupScript(this, "AHQB_OnResize", "<script type='text/javascript'>AHQB_OnResize();</script>");
			}

			// Shows a client OK dialog when the report set uses hidden columns.
			if (currentReportSet.UsesHiddenColumns)
			{
				Utility.RegisterStartupScript(this, "Prohibition",
					string.Format("<script type='text/javascript' language='javascript'>" +
									"ReportingServices.showOk('{0}');" +
									"</script>",
									ManagedResources.Instance["js_reportSetUsesHiddenColumns"]));
			}
		}

		/// <summary>
		/// Flags that the default tab should be shown, then reloads the report set by its full
		/// name, computes its signature and stores it as the pre-edit signature on the current
		/// report set.
		/// </summary>
		protected override void AfterReportLoaded()
		{
			base.AfterReportLoaded();
			_needShowPreview = true;

			string mySig;
			string lastModSig;
			FusionCache.ReportSetSignature(AdHocSettings.AdHocConfig.LoadFilteredReportSet(AdHocContext.CurrentReportSet.ReportFullName), "######",
											"######",
											out mySig, out lastModSig);
			AdHocContext.CurrentReportSet.SetVolatileOption(StandardVolatileOption.MySignatureBeforeEdit, mySig);
		}
	}

	/// <summary>
	/// Adds nothing; it behaves exactly like AdHocReportDesigner.
	/// </summary>
	[System.Obsolete("Please use AdHocReportDesigner instead.")]
	public class AdHocQueryBuilder : AdHocReportDesigner
	{
	}

	/// <summary>
	/// handle redirection
	/// </summary>
	[ToolboxItem(false)]
	public class AdHocToolbarButton : ToolbarButton
	{
		/// <summary>
		/// redirect url on event run 
		/// </summary>
		public string RedirectUrl
		{
			// When reading view state throws, an unauthenticated user goes to the login URL with
			// the raw URL as ReturnUrl, if redirection is possible and the app is not MVC;
			// otherwise the error is logged and null returned. An authenticated user has the
			// report context cleared and is redirected to the same URL.
			get
			{
				string path = null;
				try
				{
					path = this.ViewState["RedirectUrl"] as string;
				}
				catch (Exception ex)
				{
					// invalid viewstate MAC, let user re-login
					HttpContext context = HttpContext.Current;
					if (SecurityToolkit.IsUserUnauthenticated)
					{
						if (SecurityToolkit.IsRedirectionPossible && !AdHocSettings.IsMVCApp)
						{
							context.Response.Redirect(RequestToolkit.AppendUrlDelimiter(AdHocSettings.LoginUrl) + "ReturnUrl=" + HttpUtility.UrlEncode(context.Request.RawUrl));
						}
						else
						{
							Log.WriteError("Failed to redirect unauthenticated user who lost his viewstate", ex);
						}
					}
					else
					{
						AdHocContext.CustomReportSetContainer = null;
						AdHocContext.CurrentReportSet = null;
						context.Response.Redirect(context.Request.RawUrl);
					}
				}

				return path;
			}
			set { ViewState["RedirectUrl"] = value; }
		}

		/// <summary>
		/// redirect method
		/// </summary>
		public RedirectMethod RedirectMethod
		{
			// Falls back to Window when nothing, or a value of another type, is stored.
			get
			{
				if (ViewState["RedirectMethod"] is RedirectMethod)
					return (RedirectMethod)ViewState["RedirectMethod"];
				return RedirectMethod.Window;
			}
			set { ViewState["RedirectMethod"] = value; }
		}
	}
}
