/*
 * Builds an ASP.NET server control that lists saved report sets as an HTML table, grouped under
 * nested category header rows, with per-report delete, design and view links and optional
 * modified, sharing, owner and schedule columns. During Init it deletes a report named in a posted
 * hidden field. CreateChildControls then calls CreateControl, which copies settings into fields
 * and calls AddReportToList for each report. As each row is added, AddReportToList fills the
 * quick-search dictionaries. OnPreRender passes those dictionaries, and keywords from
 * GetSearchStrings, to the browser as JavaScript arrays, so it depends on CreateControl having run
 * first in the same request.
 */
namespace Teltera.Web.UI
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.Data.Common;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.ComponentModel;
	using Teltera.AdHoc;
	using License = Teltera.AdHoc.License;

	/// <summary>
	/// List of saved reports
	/// </summary>
	[ToolboxItem(false)]
	public class ReportList : AdHocControl
	{
		/// <summary>
		/// CreateChildControls reads this flag; when false, CreateControl never runs, _reports
		/// stays null and OnPreRender emits no quick-search script.
		/// </summary>
		private bool _renderControl = true;

		/// <summary>
		/// Determine whether to render report list or not
		/// </summary>
		public bool RenderControl
		{
			get { return _renderControl; }
			set { _renderControl = value; }
		}

		private bool _showDesignNew = true;

		/// <summary>
		/// Determine whether show design new report links or not
		/// </summary>
		public bool ShowDesignNew
		{
			get { return _showDesignNew; }
			set { _showDesignNew = value; }
		}

		/// <summary>
		/// Resolved from localized resources when the control is constructed and wrapped in bold
		/// tags; CreateControl inserts it as raw HTML inside the new-report anchor.
		/// </summary>
		private string _designNewText = "<STRONG>" + ManagedResources.Instance["DesignANewReport"] + "</STRONG>";

		/// <summary>
		/// Design new report text
		/// </summary>
		public string DesignNewText
		{
			get { return _designNewText; }
			set { _designNewText = value; }
		}

		private string _designNewDashText = "<STRONG>" + ManagedResources.Instance["DesignANewDashboard"] + "</STRONG>";

		/// <summary>
		/// Design new dashboard text
		/// </summary>
		public string DesignNewDashText
		{
			get { return _designNewDashText; }
			set { _designNewDashText = value; }
		}

		/// <summary>
		/// When true, AddReportToList skips report sets the user may not modify, and CreateControl
		/// omits the top header-text row.
		/// </summary>
		private bool _inReportsTab;

		/// <summary>
		/// Determine whether current report list rendered on Report tab or not ("Report" tab in UDM)
		/// </summary>
		public bool InReportsTab
		{
			get { return _inReportsTab; }
			set { _inReportsTab = value; }
		}

		private string _headerText = ManagedResources.Instance["AListOfSavedReports"];

		/// <summary>
		/// Header text for report list
		/// </summary>
		public string HeaderText
		{
			get { return _headerText; }
			set { _headerText = value; }
		}

		private string _reportsPath;

		/// <summary>
		/// Get/set path in the resources provider for reports
		/// </summary>
		public string ReportsPath
		{
			// A null backing field falls back to the site-wide setting, so assigning null restores
			// the default.
			get { return _reportsPath ?? AdHocSettings.ReportsPath; }
			set { _reportsPath = value; }
		}

		private string _viewUrlTemplate;

		/// <summary>
		/// Get/set a URL template to view report
		/// </summary>
		public string ViewUrlTemplate
		{
			get 
			{ 
				// The default template is rebuilt on each read while no custom template is set, so
				// it follows the current request and settings; CreateControl reads it once and
				// caches the result in localizedStrings.
				if (_viewUrlTemplate == null)
				{
					string parentReportViewerUrl = AdHocSettings.ParentReportViewerUrl;
					string reportViewerWithDelimiter = AdHocSettings.ReportViewerWithDelimiter;
					// A request parameter instant=1 sends both the parent and direct viewer
					// targets to InstantReport.aspx; the parent URL is replaced only when one is
					// configured, so the parent-redirect choice below is unchanged.
					if (System.Web.HttpContext.Current != null && System.Web.HttpContext.Current.Request != null &&
						!string.IsNullOrEmpty(System.Web.HttpContext.Current.Request.Params["instant"]) &&
						System.Web.HttpContext.Current.Request.Params["instant"] == "1")
					{
						if (!string.IsNullOrEmpty(parentReportViewerUrl))
						{
							parentReportViewerUrl = "InstantReport.aspx";
						}
						reportViewerWithDelimiter = "InstantReport.aspx?";
					}
					// Uses the parent viewer URL plus "?" when parent redirection is on and a
					// parent URL exists, otherwise the viewer URL that already ends in a
					// delimiter; the report-name parameter name is appended so the web name can
					// follow.
					string navigateUrl = (AdHocSettings.ChangParentUrlWhenRedirect && !string.IsNullOrEmpty(parentReportViewerUrl) ? parentReportViewerUrl + "?" : reportViewerWithDelimiter) + AdHocSettings.ReportNameParameterName;

					// Format slots: {1} follows the parameter name and receives the report's web
					// name; {0} is the bold link text. The extra ", true" argument is passed only
					// in the parent-redirect case.
					return "<a href=\"javascript:AdHoc.Utility.NavigateReport('" + navigateUrl + "{1}', 0, '" + AdHocSettings.ResponseServerWithDelimiter + "'" + (AdHocSettings.ChangParentUrlWhenRedirect && !string.IsNullOrEmpty(parentReportViewerUrl) ? ", true" : "") + ");\"><b>{0}</b></a>"; 
				}
				return _viewUrlTemplate;
			}
			set { _viewUrlTemplate = value; }
		}

		private string _designUrlTemplate;

		/// <summary>
		/// Get/set a URL template to design report
		/// </summary>
		public string DesignUrlTemplate
		{
			get
			{
				if (_designUrlTemplate == null)
				{
					// The [DesignerUrl] marker is replaced per report in AddReportToList with the
					// dashboard or report designer URL; {0} then receives the report's web name.
					return "javascript:AdHoc.Utility.NavigateReport(\"[DesignerUrl]" + AdHocSettings.ReportNameParameterName + "{0}\", 0, '" +
					       AdHocSettings.ResponseServerWithDelimiter + "'" +
					       (AdHocSettings.ChangParentUrlWhenRedirect && !string.IsNullOrEmpty(AdHocSettings.ParentReportDesignerUrl) ? ", true" : "") +
					       ");";
				}
				return _designUrlTemplate;
			}
			set { _designUrlTemplate = value; }
		}

		/// <summary>
		/// Get current report (ReportList) folder based on report name set in <c>ReportNameParameterName</c>.
		/// </summary>
		public string CurrentFolder
		{
			get
			{
				string folder = "";
				// If no report name is present, the folder is the empty string, which is also the
				// category of uncategorized reports.
				string reportName = Utility.ReportName;
				if (!String.IsNullOrEmpty(reportName))
				{
					// Example with '\' as the category character: "Sales\Q1\Summary" gives ci 8,
					// Substring(0, 9) is "Sales\Q1\" and TrimEnd yields "Sales\Q1"; a name without
					// the character gives ci -1 and an empty folder.
					int ci = reportName.LastIndexOf(AdHocSettings.CategoryCharacter);
					folder = reportName.Substring(0, ci + 1).TrimEnd(AdHocSettings.CategoryCharacter);
				}
				return folder;
			}
		}

		/// <summary>
		/// Overriden from <c>AdHocControl</c>
		/// Raises the <c>Init</c> event.
		/// </summary>
		/// <param name="e">An <c>EventArgs</c> that contains the event data.</param>
		protected override void OnInit(EventArgs e)
		{
            // Settings and the user name must be ready before the deletion below reads
            // AdHocConfig.
            AdHocSettings.LoadOnce();
			Utility.CheckUserName();

			// deleting report
			if (!AdHocSettings.UseNonPostbackDeleting)
			{
				// The postback delete button writes the report name into the hidden
				// DeletedReportName field. Deleting during Init means the deletion is done before
				// CreateControl reads the report list, so the deleted report is not shown.
				string deletedReportName = Page.Request.Params["DeletedReportName"];
				if (!string.IsNullOrEmpty(deletedReportName))
				{
					AdHocSettings.AdHocConfig.DeleteFilteredReportSetInternal(new ReportInfo(deletedReportName));
				}
			}

			base.OnInit(e);
		}

		private HtmlTable _mainTable;

		/// <summary>
		/// Builds the column-title row. Its cells follow the same setting checks as the data cells
		/// in AddReportToList, so header and data columns line up; the row is appended to
		/// _mainTable, and the caller gets it back so it can hide it.
		/// </summary>
		private HtmlTableRow InsertHeaderRow()
		{
			HtmlTableRow tableRow = new HtmlTableRow();
			tableRow.Attributes["class"] = "ReportsListHeader";
			tableRow.Attributes["reportslistheader"] = "true";
			_mainTable.Rows.Add(tableRow);

			HtmlTableCell cell;

			tableRow.Cells.Add(cell = new HtmlTableCell());
			cell.InnerHtml = ManagedResources.Instance["ReportName"];

			if ((AdHocSettings.ReportListSettings & ReportListSettings.ShowModified) == ReportListSettings.ShowModified)
			{
				tableRow.Cells.Add(cell = new HtmlTableCell());
				cell.InnerHtml = ManagedResources.Instance["Modified"];
			}

			if ((AdHocSettings.ReportListSettings & ReportListSettings.ShowOwner) == ReportListSettings.ShowOwner)
			{
				// Sharing and owner columns need a named user or an admin; AddReportToList uses
				// the same test.
				if (!string.IsNullOrEmpty(AdHocSettings.CurrentUserName) || AdHocSettings.CurrentUserIsAdmin)
				{
					tableRow.Cells.Add(cell = new HtmlTableCell());
					cell.InnerHtml = ManagedResources.Instance["Sharing"];
				
					tableRow.Cells.Add(cell = new HtmlTableCell());
					cell.InnerHtml = ManagedResources.Instance["Owner"];
				}
			}

			if ((AdHocSettings.ReportListSettings & ReportListSettings.ShowScheduleControls) == ReportListSettings.ShowScheduleControls &&
				AdHocSettings.ShowScheduleControls)
			{
				tableRow.Cells.Add(cell = new HtmlTableCell());
				cell.InnerHtml = ManagedResources.Instance["Schedule"];
			
				tableRow.Cells.Add(cell = new HtmlTableCell());
				cell.InnerHtml = ManagedResources.Instance["Repeats"];
			}

			return tableRow;
		}

		/// <summary>
		/// Returns ten non-breaking spaces per level, so depth 2 gives twenty; used to indent
		/// category titles and report cells.
		/// </summary>
		private static string GetTab(int depth)
		{
            StringBuilder res = new StringBuilder();
			for (int i = 0; i < depth; i++)
			{
				res.Append("&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;");
			}
			return res.ToString();
		}

		/// <summary>
		/// Per-build copies of settings, filled at the start of CreateControl so AddReportToList
		/// can read fields for every row.
		/// </summary>
		private bool allowQuickSearch;

		private ReportListSettings reportListSettings;
		
		private bool allowDeletingReports;
		
		private bool allowThumbnails;

		private bool useNonPostBackDeleting;

		private string reportNameParameterName;

		private bool changParentUrlWhenRedirect;

		private bool expandCategorizedReports;

		private char categoryCharacter;

		private bool showDesignLinks;

		private string urlParametersSeparator;

		private string currentUserName;

		private bool showDesignDashboardLink;

		/// <summary>
		/// Item number of the latest non-recent category header row; report rows after it register
		/// under this key in _reportsInCategory.
		/// </summary>
		private int lastCatId;

		/// <summary>
		/// Add all information about report into list
		/// </summary>
		/// <param name="rr">Report info and report set</param>
		/// <param name="lastCategory">Previous category to decide if header should be displayed</param>
		/// <param name="newCategory">Current category to decide if header should be displayed</param>
		/// <param name="hrowcnt">Counter for keep track tab</param>
		/// <param name="itemNumber">Report order number</param>
		/// <param name="forRecently">For recently saved reports</param>
		/// <returns></returns>
		private int AddReportToList(KeyValuePair<ReportInfo, ReportSet> rr, string lastCategory, string newCategory, int hrowcnt, int itemNumber, bool forRecently)
		{
			HtmlTableRow tableRow;
			HtmlTableCell cell;

			ReportInfo reportInfo = rr.Key;
			string reportName = reportInfo.Name; // report name
			// Entries with no name or no report set, and in the Reports tab those the user may not
			// modify, return the depth unchanged and add no rows.
			if (string.IsNullOrEmpty(reportName))
			{
				return hrowcnt;
			}
			ReportSet reportSet = rr.Value; // report set
			if (reportSet == null)
			{
				return hrowcnt;
			}
			if (InReportsTab && !Utility.AllowModifyReport(reportSet))
			{
				return hrowcnt;
			}
			if (!forRecently && allowQuickSearch)
			{
				// Maps the full name to the row number that quick search uses. Dictionary.Add
				// throws ArgumentException if the same full name is added twice in one build.
				_reportNameToIndex.Add(reportInfo.FullName, itemNumber);
			}

			// A category change resets the depth and walks the new category's parts, adding a
			// header row for each part that differs from the previous category at the same level.
			if (lastCategory != newCategory)
			{
				string displayCategory = newCategory;
				if (displayCategory == "")
				{
					displayCategory = localizedStrings["UncategorizedReports"];
				}

				hrowcnt = 0;

				// lcs is null for the first report, so every part of its category gets a header.
				string[] lcs = lastCategory == null ? null : lastCategory.Split(new[] { AdHocSettings.CategoryCharacter });
				string curTabStr = string.Empty;
				foreach (string catPart in newCategory.Split(new[] { AdHocSettings.CategoryCharacter }))
				{
					// Example with '\': previous "Sales\Q1" and new "Sales\Q2". Part "Sales"
					// matches lcs[0] and only extends curTabStr; "Q2" differs from "Q1" and gets a
					// header indented one level. The loop ends with hrowcnt 2, the indent used for
					// the report row.
					if (lcs == null || (lcs.Length > hrowcnt && lcs[hrowcnt].ToLower() != catPart.ToLower()) || hrowcnt >= lcs.Length)
					{
						// category header row
						_mainTable.Rows.Add(tableRow = new HtmlTableRow());
						// Clicking a header row runs the client-side EBC_ExpandSubTable on it; the
						// header attribute marks it as a category row.
						tableRow.Attributes["onclick"] = "EBC_ExpandSubTable(this);";
						tableRow.Attributes["header"] = "true";
						tableRow.Style["cursor"] = "pointer";
						if (allowQuickSearch)
						{
							if (!forRecently)
							{
								curTabStr += AdHocSettings.CategoryCharacter + catPart;
								// fullpath begins and ends with the category character, e.g.
								// "\Sales\Q1\" for the second level when the character is '\'.
								tableRow.Attributes.Add( "fullpath", curTabStr + AdHocSettings.CategoryCharacter) ;
								tableRow.Attributes.Add("id", "rl_hcid" + itemNumber);
								lastCatId = itemNumber;
								if (!_reportsInCategory.ContainsKey(lastCatId))
								{
									// The inner dictionary is used as a set of report numbers; its
									// values are ignored.
									_reportsInCategory.Add(lastCatId, new Dictionary<int, int>()); // report number value is not important
								}
							}
							else
							{
								tableRow.Attributes.Add("id", "rl_rcid" + itemNumber);
								if (!_recentlyReports.ContainsKey("rl_rcid" + itemNumber))
								{
									// Recent-section ids use the rl_rcid prefix, so they stay
									// apart from the rl_hcid ids of the main list.
									_recentlyReports.Add("rl_rcid" + itemNumber, 0);
								}
							}
						}

						HtmlTable table = new HtmlTable();
						table.Border = 0;

						Image folderImage = new Image();
						folderImage.ImageUrl = string.IsNullOrEmpty(AdHocSettings.ImagesPath) ? localizedStrings["RSWDF"] + "image=Category.gif" : AdHocSettings.ImagesPath + "Category.gif";
						folderImage.AlternateText = localizedStrings["Category"];
						folderImage.Height = 24;
						folderImage.Width = 35;
						folderImage.BorderWidth = 0;

						HtmlTableRow categoryRow = new HtmlTableRow();

						HtmlTableCell indentCell = new HtmlTableCell();
                        categoryRow.Cells.Add(indentCell);
						indentCell.Controls.Add(new LiteralControl(GetTab(hrowcnt)));

						HtmlTableCell imageCell = new HtmlTableCell();
                        categoryRow.Cells.Add(imageCell);
						imageCell.Controls.Add(folderImage);
						imageCell.BgColor = "white";
						imageCell.VAlign = "Middle";

						HtmlTableCell titleCell = new HtmlTableCell();
                        categoryRow.Cells.Add(titleCell);
						// The uncategorized label is inserted as is; other category parts are
						// HTML-encoded.
						titleCell.InnerHtml = String.Format("<h2 style='margin: 1px 0px 4px;'>{0}</h2>", (displayCategory == localizedStrings["UncategorizedReports"] ? displayCategory : System.Web.HttpUtility.HtmlEncode(catPart)));
						titleCell.BgColor = "white";
						titleCell.VAlign = "Middle";

						table.Rows.Add(categoryRow);

						tableRow.Cells.Add(cell = new HtmlTableCell());
						// A column span of 7 lets the title cell cover every optional column.
						cell.ColSpan = 7;
						cell.Controls.Add(table);
						cell.BgColor = "white";
					}
					else
					{
						curTabStr += AdHocSettings.CategoryCharacter + catPart;
					}
					hrowcnt++;
				}
					
				// These are equality tests on the whole settings value, so combined flag values
				// still get a column-title row under each category.
				if (reportListSettings != ReportListSettings.HideAll && reportListSettings != ReportListSettings.ShowHeader)
				{
					HtmlTableRow row = InsertHeaderRow();
					// Unless categories are expanded, only the current folder shows its column
					// titles at first; the others are hidden until the client expands them.
					if (!expandCategorizedReports && newCategory != CurrentFolder)
					{
						row.Style["display"] = "none";
					}
				}
			}

			string webName = Utility.ReportNameToWebName(reportInfo.FullName);
			_mainTable.Rows.Add(tableRow = new HtmlTableRow());
			// Report rows outside the current folder start hidden, except uncategorized ones
			// (empty category), which stay visible.
			if (!expandCategorizedReports && newCategory != CurrentFolder && newCategory != "")
			{
				tableRow.Style["display"] = "none";
			}

			tableRow.Cells.Add(cell = new HtmlTableCell());
			if (allowQuickSearch)
			{
				if (!forRecently)
				{
					tableRow.Attributes.Add("id", "rl_hid" + itemNumber.ToString());
					// lastCatId was set by the most recent non-recent header row, which registered
					// its own entry in _reportsInCategory.
					if (!_reportsInCategory[lastCatId].ContainsKey(itemNumber))
					{
						_reportsInCategory[lastCatId].Add(itemNumber, 0); // report number value is not important
					}
				}
				else
				{
					tableRow.Attributes.Add("id", "rl_rid" + itemNumber.ToString());
					if (!_recentlyReports.ContainsKey("rl_rid" + itemNumber))
					{
						_recentlyReports.Add("rl_rid" + itemNumber, 0);
					}
				}
			}

			cell.Attributes["onmouseover"] = "RL_CellOnMouseOver(this);";
			cell.Attributes["onmouseout"] = "RL_CellOnMouseOut(this);";
			if (allowThumbnails)
			{
				// The tooltip URL asks the response server for a thumbnail of this report by its
				// web name.
				string thumbnailParameter = localizedStrings["RSWDF"] + reportNameParameterName + webName + urlParametersSeparator + "thumbnail=1";
				cell.Attributes["onmouseover"] += "RL_DisplayTooltip('" + thumbnailParameter + "', this);";
				cell.Attributes["onmouseout"] += "RL_DisplayTooltip('', this);";
			}

			cell.Controls.Add(new LiteralControl(GetTab(hrowcnt)));

			// The report owner or an admin counts as privileged. Anyone else is read-only without
			// "Full Access" rights, and a ReadOnly report is read-only for everyone.
			bool isAdmin = reportSet.UserName == currentUserName || AdHocSettings.CurrentUserIsAdmin;
			bool isReadOnly = reportInfo.ReadOnly || (!isAdmin && reportSet.GetMaxRights() != "Full Access");

			// delete controls
			if (allowDeletingReports)
			{
				// Backslashes are doubled in the name used below for the view link text.
				reportName = reportName.Replace(@"\", @"\\");

				if (!useNonPostBackDeleting)
				{
					// Postback mode: confirming the dialog stores the name in the hidden
					// DeletedReportName field; the form is then submitted and OnInit of the next
					// request performs the delete. Cancelling sets ebc_cancelSubmiting.
					ImageButton deleteControl = new ImageButton();
					deleteControl.ID = ID + "_Delete_" + itemNumber.ToString();
					deleteControl.Attributes["autohide"] = "true";
					deleteControl.ImageUrl = string.IsNullOrEmpty(AdHocSettings.ImagesPath) ? localizedStrings["RSWDF"] + "image=delete-red.gif" : AdHocSettings.ImagesPath + "delete-red.gif";
                    deleteControl.AlternateText = localizedStrings["Delete"];
                    deleteControl.Width = Unit.Pixel(18);
					deleteControl.Height = Unit.Pixel(17);
					deleteControl.ToolTip = localizedStrings["Delete"];
					deleteControl.AlternateText = localizedStrings["Delete"];
					deleteControl.Style["visibility"] = "hidden";
                    // The button is disabled only for ReadOnly reports, while the wiring below
                    // depends on the wider isReadOnly test.
                    deleteControl.Enabled = !reportInfo.ReadOnly;
                    if (!isReadOnly)
					{
						deleteControl.Attributes["onclick"] = string.Format(@"javascript:if(!confirm(""" + localizedStrings["AreYouSureYouWantToDelete"] + @""")) ebc_cancelSubmiting = true; else document.getElementById('DeletedReportName').value = ""{0}"";", System.Web.HttpUtility.JavaScriptStringEncode(reportInfo.Name));
						deleteControl.Command += DeleteButtonCommand;
					}
                    else
                    {
                        // Read-only rows swap the icon for a blank image and drop the text, so the
                        // column keeps its width but offers no action.
                        deleteControl.ImageUrl = string.IsNullOrEmpty(AdHocSettings.ImagesPath) ? localizedStrings["RSWDF"] + "image=1.gif" : AdHocSettings.ImagesPath + "1.gif";
                        deleteControl.ToolTip = "";
                        deleteControl.AlternateText = "";
                    }
					cell.Controls.Add(deleteControl);

				}
				else
				{
					// Non-postback mode uses a plain image whose click calls client-side
					// RL_Delete; that call reaches the deleteReport server command registered
					// below.
					Image deleteControl = new Image();
					deleteControl.Style["visibility"] = "hidden";
					deleteControl.ID = ID + "_Delete_" + itemNumber.ToString();
					deleteControl.Attributes["autohide"] = "true";
					deleteControl.ImageUrl = string.IsNullOrEmpty(AdHocSettings.ImagesPath) ? localizedStrings["RSWDF"] + "image=delete-red.gif" : AdHocSettings.ImagesPath + "delete-red.gif";
					deleteControl.Width = Unit.Pixel(18);
					deleteControl.Height = Unit.Pixel(17);
					deleteControl.ToolTip = localizedStrings["Delete"];
					deleteControl.AlternateText = localizedStrings["Delete"];
					deleteControl.Style["cursor"] = "pointer";

					// register command
					ResponseServer.SetServerCommand("deleteReport", DeleteReport);
					if (!isReadOnly)
					{
                        // Only format slot {1}, the report's web name, appears in the generated
                        // call.
                        deleteControl.Attributes["onclick"] = string.Format(@"javascript:RL_Delete(this, """ + localizedStrings["AreYouSureYouWantToDelete"] + @""", ""{1}"");", reportInfo.FullName.Replace(@"\", @"\\"), Utility.ReportNameToWebName(reportInfo.FullName));
                    }
                    else
                    {
                        deleteControl.ImageUrl = string.IsNullOrEmpty(AdHocSettings.ImagesPath) ? localizedStrings["RSWDF"] + "image=1.gif" : AdHocSettings.ImagesPath + "1.gif";
                        deleteControl.ToolTip = "";
                        deleteControl.AlternateText = "";
                    }
					cell.Controls.Add(deleteControl);
				}
			}

			// design links
            string designer = reportSet.ReportDesigner;
            if (!string.IsNullOrEmpty(designer))
            {
                designer = designer.ToLower();
            }
            string designUrl, viewUrl;
            switch (designer)
            {
                case "dashboarddesigner":
                    designUrl = localizedStrings["DesignUrlTemplate"].Replace("[DesignerUrl]", AdHocSettings.DashboardDesignerUrlWithDelimiter);
                    // The default view template holds no [DesignerUrl] marker, so this Replace
                    // affects only a custom template that contains it.
                    viewUrl = localizedStrings["ViewUrlTemplate"].Replace("[DesignerUrl]", AdHocSettings.DashboardDesignerUrlWithDelimiter);
                    break;
                case "adhocreportdesigner":
                default:
                    if (changParentUrlWhenRedirect && !string.IsNullOrEmpty(AdHocSettings.ParentReportDesignerUrl))
                    {
					    // With parent redirection and a parent designer URL, design links go
					    // through the parent page; otherwise the report designer URL with
					    // delimiter is used.
					    designUrl = localizedStrings["DesignUrlTemplate"].Replace("[DesignerUrl]", AdHocSettings.ParentReportDesignerUrl + "?");
				    }
				    else
				    {
					    designUrl = localizedStrings["DesignUrlTemplate"].Replace("[DesignerUrl]", localizedStrings["RDUWD"]);
				    }
                    viewUrl = localizedStrings["ViewUrlTemplate"].Replace("[DesignerUrl]", localizedStrings["RDUWD"]);
                    break;
            }

            // An empty custom design template removes the design column for all rows.
            if (designUrl != "")
			{
				// A pencil link appears only if design links are on and the user may modify the
				// set; dashboard sets also need the dashboard link setting.
				if (showDesignLinks && AdHoc.Utility.AllowModifyReport(reportSet) &&
					(showDesignDashboardLink || reportSet.ReportSetType == ReportSetType.ReportDesigner))
				{
                    cell.Controls.Add(new LiteralControl("&nbsp;"));
					HyperLink designLink = new HyperLink();
					Image img = new Image();
                    img.ImageUrl = string.IsNullOrEmpty(AdHocSettings.ImagesPath) ? localizedStrings["RSWDF"] + "image=pencil.gif" : AdHocSettings.ImagesPath + "pencil.gif";
                    img.AlternateText = localizedStrings["Design"];
                    img.Width = Unit.Pixel(18);
					img.Height = Unit.Pixel(17);
					img.Style["border-width"] = "0px";
					designLink.Controls.Add(img);
					designLink.Attributes["autohide"] = "true";
					designLink.Width = Unit.Pixel(18);
					designLink.Height = Unit.Pixel(17);
					designLink.ToolTip = localizedStrings["Design"];
					designLink.Style["cursor"] = "pointer";
					designLink.Style["visibility"] = "hidden";
					designLink.NavigateUrl = string.Format(designUrl, webName);
					designLink.Enabled = true;
					cell.Controls.Add(designLink);
					if (allowDeletingReports)
					{
						cell.Controls.Add(new LiteralControl("&nbsp;"));
					}
				}
				else
				{
				    // Otherwise an empty link of the same size, holding a blank image, keeps the
				    // row aligned with rows that have a pencil.
				    cell.Controls.Add(new LiteralControl("&nbsp;"));
					HyperLink designLink = new HyperLink();
					Image img = new Image();
					img.ImageUrl = string.IsNullOrEmpty(AdHocSettings.ImagesPath) ? localizedStrings["RSWDF"] + "image=1.gif" : AdHocSettings.ImagesPath + "1.gif";
					img.Width = Unit.Pixel(18);
					img.Height = Unit.Pixel(17);
					designLink.Controls.Add(img);
					designLink.Attributes["autohide"] = "true";
					designLink.Width = Unit.Pixel(18);
					designLink.Height = Unit.Pixel(17);
					designLink.ToolTip = " ";
					designLink.Style["cursor"] = "pointer";
					designLink.Style["visibility"] = "hidden";
					designLink.NavigateUrl = "";
					designLink.Enabled = true;
					cell.Controls.Add(designLink);
					if (allowDeletingReports)
					{
						cell.Controls.Add(new LiteralControl("&nbsp;"));
					}
				}
			}

			// report image
			Image reportImage = new Image();
			reportImage.ImageUrl = string.IsNullOrEmpty(AdHocSettings.ImagesPath) ? localizedStrings["RSWDF"] + "image=Reportset.gif" : AdHocSettings.ImagesPath + "Reportset.gif";
			reportImage.AlternateText = localizedStrings["ReportSet"];
			reportImage.Height = 19;
			reportImage.Width = 16;
			// After this icon comes the view link built from viewUrl: {0} is the HTML-encoded name
			// and {1} the web name with quotes escaped for the JavaScript string.
			cell.Controls.Add(reportImage);

			// view link
			cell.Controls.Add(new LiteralControl(string.Format(viewUrl, System.Web.HttpUtility.HtmlEncode(reportName), webName.Replace("'", "\\'").Replace("%27", "\\%27"))));

			// report modified date

			if ((reportListSettings & ReportListSettings.ShowModified) == ReportListSettings.ShowModified)
			{
				// The modified date is written with default string formatting and nobr to prevent
				// wrapping.
				tableRow.Cells.Add(cell = new HtmlTableCell());
				cell.InnerHtml = "<nobr>" + reportInfo.ModifiedDate + "</nobr>";
			}
	
			// report owner
			if ((reportListSettings & ReportListSettings.ShowOwner) == ReportListSettings.ShowOwner)
			{
				if (!string.IsNullOrEmpty(AdHocSettings.CurrentUserName) || AdHocSettings.CurrentUserIsAdmin)
				{
					tableRow.Cells.Add(cell = new HtmlTableCell());
					// The two known visibility values get localized text; any other value, such as
					// a group, is shown encoded in brackets.
					switch (reportSet.Visibility)
					{
						case "OnlyMe":
							cell.Controls.Add(new LiteralControl(localizedStrings["OnlyMe"]));
							break;
						case "Everyone":
							cell.Controls.Add(new LiteralControl(localizedStrings["Everyone"]));
							break;
						default:
							cell.Controls.Add(new LiteralControl("[" + System.Web.HttpUtility.HtmlEncode(reportSet.Visibility) + "]"));
							break;
					}
					tableRow.Cells.Add(cell = new HtmlTableCell());
					cell.Controls.Add(new LiteralControl(System.Web.HttpUtility.HtmlEncode(reportSet.UserName)));
				}
			}
			// schedule columns
			if ((reportListSettings & ReportListSettings.ShowScheduleControls) == ReportListSettings.ShowScheduleControls &&
				AdHocSettings.ShowScheduleControls)
			{
				// Schedule and repeat are shown only when a schedule date, recipients and a repeat
				// type are all set.
				if (reportSet.Schedule != AdHoc.Toolkits.DateTimeToolkit.NullDateTime &&
					!string.IsNullOrEmpty(reportSet.Recipients) &&
					reportSet.RepeatType != RepeatType.None)
				{
					tableRow.Cells.Add(cell = new HtmlTableCell());
					cell.InnerHtml = "<nobr>" + reportSet.Schedule + "</nobr>";
					tableRow.Cells.Add(cell = new HtmlTableCell());
					cell.InnerHtml = "<nobr>" + reportSet.RepeatType + "</nobr>";
				}
				else
				{
					// Two empty cells keep the row aligned with the Schedule and Repeats header
					// columns.
					tableRow.Cells.Add(new HtmlTableCell());
					tableRow.Cells.Add(new HtmlTableCell());
				}
			}
			return hrowcnt;
		}

		#region " -- Quick Search Logic -- "

		/// <summary>
		/// Splits a word at upper-case starts, lower-casing every piece. Each piece is a run of
		/// characters that change when lower-cased, followed by a run that do not. "ReportName"
		/// gives "report" and "name", "ABC" stays one piece "abc", and digits join the lower-case
		/// run.
		/// </summary>
		private static string[] SeparateByCase(string s)
		{
			string lowerCase = s.ToLower();

			List<string> words = new List<string>();
			int start = 0;
			while (start < s.Length)
			{
				string word = "";
				while (start < s.Length && s[start] != lowerCase[start])
				{
					word += lowerCase[start];
					start++;
				}
				while (start < s.Length && s[start] == lowerCase[start])
				{
					word += lowerCase[start];
					start++;
				}
				words.Add(word);
			}
			return words.ToArray();
		}

		/// <summary>
		/// Stores the lower-cased word in the keyword map with the report number added to that
		/// word's set; repeats of a word or number are ignored.
		/// </summary>
		private static void AddPair(string word, int reportNum, Dictionary<string, Dictionary<int, int>> keywords)
		{
			string key = word.ToLower();
			Dictionary<int, int> dic;
			if (!keywords.TryGetValue(key, out dic))
			{
				dic = new Dictionary<int, int>();
				keywords.Add(key, dic);
			}
			if (!dic.ContainsKey(reportNum))
			{
				dic.Add(reportNum, 0);
			}
		}

		/// <summary>
		/// Indexes a text value under several keys: the whole value with apostrophes removed, each
		/// alphanumeric part, and each case-split piece. "Order's Total_Sum" gives "orders
		/// total_sum", "orders", "total", "sum" and the same pieces again from SeparateByCase.
		/// </summary>
		private static void AddKeyword(string keyword, int reportNum, Dictionary<string, Dictionary<int, int>> keywords)
		{
			if (string.IsNullOrEmpty(keyword))
			{
				return;
			}
			string s = keyword.Replace("'", "");
			AddPair(s, reportNum, keywords);

			string correctName = "";
			// Every character that is not a letter or digit becomes a space, so underscores, dots
			// and brackets act as separators.
			for (int i = 0; i < s.Length; i++)
			{
				if (char.IsLetterOrDigit(s[i]))
				{
					correctName += s[i];
				}
				else
				{
					correctName += " ";
				}
			}
			string[] parts = correctName.Split(' ');
			foreach (string rawPart in parts)
			{
				string part = rawPart.Trim();
				if (!string.IsNullOrEmpty(part))
				{
					AddPair(rawPart, reportNum, keywords);

					string[] subparts = SeparateByCase(part);
					foreach (string subpart in subparts)
					{
						AddPair(subpart, reportNum, keywords);
					}
				}
			}
		}

		/// <summary>
		/// Retrieve search data based on report info
		/// </summary>
		/// <param name="reportsData">Report info and reports.</param>
		/// <returns>Search data based on report info.</returns>
		private SearchData GetSearchStrings(Dictionary<ReportInfo, ReportSet> reportsData)
		{
			// Collects keywords only for reports that got a row number in _reportNameToIndex: the
			// category, name, joined tables, filter tables and field column names of the set and
			// of each of its reports.
			SearchData s = new SearchData();

			Dictionary<string, Dictionary<int, int>> keywords = new Dictionary<string, Dictionary<int, int>>();

			foreach (var data in reportsData)
			{
				int position;
				// Reports without a row number, such as ones skipped by AddReportToList, give no
				// keywords.
				if (_reportNameToIndex.TryGetValue(data.Key.FullName, out position))
				{
					AddKeyword(data.Key.Category, position, keywords);
					AddKeyword(data.Key.Name, position, keywords);
					foreach (JoinedTable joinedTable in data.Value.JoinedTables)
					{
						AddKeyword(Utility.FriendlySqlName(joinedTable.TableName), position, keywords);
					}
					foreach (Filter filter in data.Value.Filters)
					{
						AddKeyword(filter.Table, position, keywords);
					}

					foreach (Report report in data.Value.Reports.All)
					{
						foreach (JoinedTable joinedTable in report.JoinedTables)
						{
							AddKeyword(Utility.FriendlySqlName(joinedTable.TableName), position, keywords);
						}
						foreach (Filter filter in report.Filters)
						{
							AddKeyword(filter.Table, position, keywords);
						}
						foreach (Field field in report.Fields)
						{
							AddKeyword(field.DbColumn.Name, position, keywords);
						}
					}
				}
			}
			// sort the keywords
			string[] keys = new string[keywords.Count];
			// Keys are copied and sorted with Array.Sort's default string comparison, so RL_Ks is
			// emitted in sorted order.
			int counter = -1;
			foreach (var key in keywords.Keys)
			{
				counter++;
				keys[counter] = key;
			}
			Array.Sort(keys);

			s.Binds = new KeywordToReportsBind[keys.Length];
			counter = 0;
			for (; counter < keys.Length; counter++)
			{
				s.Binds[counter].Keyword = keys[counter];
				// Each bind gets the row numbers from that keyword's set, in the set's enumeration
				// order.
				s.Binds[counter].ReportIndex = new int[keywords[keys[counter]].Keys.Count];
				keywords[keys[counter]].Keys.CopyTo(s.Binds[counter].ReportIndex, 0);
			}

			return s;
		}

		#endregion

		/// <summary>
		/// Builds the whole control tree for one request; it must run before OnPreRender, which
		/// reads _reports and the quick-search dictionaries filled here.
		/// </summary>
		private void CreateControl()
		{
            allowQuickSearch = AdHocSettings.AllowQuickSearchInReportList;

			reportListSettings = AdHocSettings.ReportListSettings;
			
			allowDeletingReports = AdHocSettings.AllowDeletingReports;
			
			allowThumbnails = AdHocSettings.AllowThumbnailsInReportList;
		
			useNonPostBackDeleting = AdHocSettings.UseNonPostbackDeleting;

			reportNameParameterName = AdHocSettings.ReportNameParameterName;

			changParentUrlWhenRedirect = AdHocSettings.ChangParentUrlWhenRedirect;

			expandCategorizedReports = AdHocSettings.ExpandCategorizedReports;

			categoryCharacter = AdHocSettings.CategoryCharacter;

			showDesignLinks = AdHocSettings.ShowDesignLinks;

            urlParametersSeparator = AdHocSettings.UrlParametersSeparator;

			currentUserName = AdHocSettings.CurrentUserName;

			showDesignDashboardLink = AdHocSettings.ShowDesignDashboardLink;

		    // Localized texts, URL prefixes and the two URL templates are read once per control
		    // instance; later template changes on this instance do not reach the rows.
		    if (localizedStrings == null)
            {
                localizedStrings = new Dictionary<string, string>();
                localizedStrings.Add("UncategorizedReports", ManagedResources.Instance["UncategorizedReports"]);
                localizedStrings.Add("Category", ManagedResources.Instance["Category"]);
                localizedStrings.Add("Delete", ManagedResources.Instance["Delete"]);
                localizedStrings.Add("AreYouSureYouWantToDelete", ManagedResources.Instance["AreYouSureYouWantToDelete"]);
                localizedStrings.Add("Design", ManagedResources.Instance["Design"]);
                localizedStrings.Add("ReportSet", ManagedResources.Instance["ReportSet"]);
                localizedStrings.Add("OnlyMe", ManagedResources.Instance["OnlyMe"]);
                localizedStrings.Add("Everyone", ManagedResources.Instance["Everyone"]);
                localizedStrings.Add("RSWDF", AdHocSettings.ResponseServerWithDelimiter);
                localizedStrings.Add("ViewUrlTemplate", ViewUrlTemplate);
                localizedStrings.Add("DesignUrlTemplate", DesignUrlTemplate);
                localizedStrings.Add("RDUWD", AdHocSettings.ReportDesignerUrlWithDelimiter);
            }
			if (ShowDesignNew && AdHocSettings.ShowDesignLinks)
			{
				// Format slots: {0} is the designer URL, {1} the new-report text and {2} an
				// optional target='_parent'. The link clears the designer and opens its data
				// sources tab, and the paragraph left open here is closed at the end of this
				// method.
				string htmlToAdd = String.Format("<P><A {2} href={0}clear=1" + AdHocSettings.UrlParametersSeparator + "tab=Data+Sources>{1}</A></P><P>",
                    (AdHocSettings.ChangParentUrlWhenRedirect && !string.IsNullOrEmpty(AdHocSettings.ParentReportDesignerUrl) ? AdHocSettings.ParentReportDesignerUrl + "?" : AdHocSettings.ReportDesignerUrlWithDelimiter), DesignNewText, 
                    (AdHocSettings.ChangParentUrlWhenRedirect && !string.IsNullOrEmpty(AdHocSettings.ParentReportDesignerUrl) ? "target='_parent'" : ""));
				Controls.Add(new LiteralControl(htmlToAdd));

				if (License.Current.DashboardAllowed && AdHocSettings.ShowDesignDashboardLink)
				{
					htmlToAdd = String.Format("<P><A href={0}clear=1>{1}</A></P><P>", AdHocSettings.DashboardDesignerUrlWithDelimiter, DesignNewDashText);
					Controls.Add(new LiteralControl(htmlToAdd));
				}
			}

			if (AdHocSettings.AllowQuickSearchInReportList)
			{
				// The search box and its cancel icon are plain markup; client script from the
				// ReportList resource works with their id and class.
				this.Controls.Add(new LiteralControl(@"<input type=""text"" id=""RL_QuickSearchBox"" value=""" + ManagedResources.Instance["Search"] + @""" style=""width:200px;color:#b0b0b0;border:1px solid #909090;"" /><img class=""RL_CancelSearchIcon"" src=""" + (string.IsNullOrEmpty(AdHocSettings.ImagesPath) ? AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=delete-red.gif" : AdHocSettings.ImagesPath + "delete-red.gif") + @""" style=""height:17px;width:18px;border-width:0px;cursor:pointer;position:relative;top:3px;"" alt=""" + ManagedResources.Instance["CancelSearch"] + @""" title=""" + ManagedResources.Instance["CancelSearch"] + @"""><p>"));
			}

			// add style 
			this.Controls.Add(new LiteralControl(string.Format("<style>{0}</style>", @"tr.ReportsListHeader td
						{
							border-width:1px;
							border-style:solid;
							border-color:white;
							background-color:silver;
						}")));

			// add hidden for delete operation

			if (!AdHocSettings.UseNonPostbackDeleting)
			{
				// The hidden field is needed only for postback deleting; OnInit reads it back.
				Utility.RegisterHiddenField(this, "DeletedReportName", "");
			}

			_mainTable = new HtmlTable();
			_mainTable.ID = ID + "_ReportsListTable";
			_mainTable.CellSpacing = 0;
			_mainTable.CellPadding = 3;
			_mainTable.Attributes["class"] = "ReportsListTable";

			// The top header text spans six columns and appears only outside the Reports tab with
			// the ShowHeader flag set.
			if (!_inReportsTab && (AdHocSettings.ReportListSettings & ReportListSettings.ShowHeader) == ReportListSettings.ShowHeader)
			{
				HtmlTableRow tableRow = new HtmlTableRow();
				_mainTable.Rows.Add(tableRow);

				HtmlTableCell cell;
				tableRow.Cells.Add(cell = new HtmlTableCell());
				cell.BgColor = "White";
				cell.ColSpan = 6;
				cell.InnerHtml = _headerText;
			}

			AdHoc.Toolkits.ServerToolkit.CheckUserAuthentication();
			AdHoc.Toolkits.ServerToolkit.CheckBaseInitialization();

			// When this context value is non-zero, the report list is not loaded. With watermarks
			// off the build stops with an exception. Otherwise a message is shown and an empty
			// dictionary makes the no-reports branch run below.
			if (AdHocContext.UseSqlTransactions != 0)
			{
				if (!AdHocSettings.ShowWaterMarks)
				{
					throw new InvalidOperationException("License Exceeded. Please contact your system administrator to purchase additional licenses.");
				}
				_reports = new Dictionary<ReportInfo, ReportSet>();
				Controls.Add(new LiteralControl("<h2>" + ManagedResources.Instance["InvalidLicenseKeyShort"] +  ".</h2>" + ManagedResources.Instance["PleaseEnterValidLicenseKeyMessage"] + "<br/>"));
			}
			else
			{
				_reports = AdHocSettings.AdHocConfig.FilteredListReportsDictionary();
			}

			List<KeyValuePair<ReportInfo, ReportSet>> _recentlyReportSets = new List<KeyValuePair<ReportInfo, ReportSet>>();

			// Created here before any row is added, so AddReportToList can fill them.
			if (AdHocSettings.AllowQuickSearchInReportList)
			{
				_reportNameToIndex = new Dictionary<string, int>();
				_reportsInCategory = new Dictionary<int, Dictionary<int, int>>();
				_recentlyReports = new Dictionary<string, int>();
			}
			if (_reports != null && _reports.Count > 0)
			{
				Controls.Add(_mainTable);

				string lastCategory = null;
				int hrowcnt = 0;
				// itemNumber goes up for every entry, including skipped ones, so row ids and
				// search numbers can have gaps but stay unique.
				int itemNumber = 0;

				foreach (var recentReportSet in _recentlyReportSets)
				{
					string newCategory = ManagedResources.Instance["Recently"];
					hrowcnt = AddReportToList(recentReportSet, lastCategory, newCategory, hrowcnt, itemNumber, true);
					itemNumber++;
					lastCategory = newCategory;
				}

                foreach (KeyValuePair<ReportInfo, ReportSet> rr in _reports)
				{
					string newCategory = rr.Key.Category;
					// Depth is passed back into each call, so reports that keep the category reuse
					// the indent found for its last header.
					hrowcnt = AddReportToList(rr, lastCategory, newCategory, hrowcnt, itemNumber, false);
					itemNumber++;
					lastCategory = newCategory;
				}
			}
			else
			{
				// With no reports, the table is never added to the page.
				Controls.Add(new LiteralControl(ManagedResources.Instance["NoReportsSaved"]));
			}
			if (this.ShowDesignNew)
			{
				Controls.Add(new LiteralControl("</P>"));
			}

			// Registers the RDL save command; SaveReportRdl reads the report from the "reportName"
			// parameter.
			ResponseServer.SetServerCommand("saveReportRDL", SaveReportRdl);

		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			// Base child controls are created first; the list itself is built only when rendering
			// is enabled.
			if (this.RenderControl)
			{
				this.CreateControl();
			}
		}

		private static void DeleteButtonCommand(object sender, CommandEventArgs e)
		{
		}

		/// <summary>
		/// Handler for the non-postback "deleteReport" command; an empty or missing name does
		/// nothing.
		/// </summary>
		private static void DeleteReport(System.Collections.Specialized.NameValueCollection param)
		{
			string reportFullName = param["report"];
			if (!string.IsNullOrEmpty(reportFullName))
			{
				// delete this report
				AdHocSettings.AdHocConfig.DeleteFilteredReportSetInternal(new ReportInfo(reportFullName));
			}
		}

		private static void SaveReportRdl(System.Collections.Specialized.NameValueCollection param)
		{
			string reportName = param["reportName"];
			if (!string.IsNullOrEmpty(reportName))
			{
				// save rdl for report with this name
				AdHocSettings.AdHocConfig.SaveReportRDL(reportName);
			}
		}

		/// <summary>
		/// Registers styles and scripts and outputs the quick search data.
		/// </summary>
		/// <param name="e">Event Arguments.</param>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			// Passes the response-server URL prefix to client script as a global variable.
			string argsScript = @"
				<Script type='text/javascript'>
					RL_responseServerWithDelimeter='" + AdHocSettings.ResponseServerWithDelimiter + @"'
				</Script>";

			this.Controls.Add(new LiteralControl(argsScript));

			Utility.RegisterStyle(this, "ModalDialogCss", string.Format("@import url({0});", AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "css=ModalDialogStyle"));
			Utility.RegisterStyle(this, "reportThumbnailCss", string.Format("@import url({0});", AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "css=reportThumbnail"));
			Utility.RegisterCommonScripts(this);
			
			Utility.RegisterResponseServerScript("ReportList");
			Utility.RegisterResponseServerScript("MultilineEditorBaseControl");
			Utility.RegisterResponseServerScript("EditorBaseControl");
		
			// The startup call opens the client list at the current folder, passing its web name,
			// the response server URL, the SQL timeout and the resources provider prefix.
			Utility.RegisterStartupScript(this, "ReportListInitScript", string.Format("<script type='text/javascript' language='javascript'>RL_UpdateToFolder(\"{0}\", \"{1}\", {2}, '{3}'); </script>", Utility.ReportNameToWebName(CurrentFolder), AdHocSettings.ResponseServerWithDelimiter, AdHocSettings.SqlCommandTimeout, AdHocSettings.ResourcesProviderWithDelimiter));
			
			// Runs only when CreateControl loaded reports, so the quick-search dictionaries exist.
			if (_reports != null && _reports.Count > 0 && AdHocSettings.AllowQuickSearchInReportList)
			{
				SearchData searchData = GetSearchStrings(_reports);

				StringBuilder searchScript = new StringBuilder();
				searchScript.Append("<script type='text/javascript' language='javascript'>");

				// report order numbers not found in dictionaries (report not match requirments for quick search)
				searchScript.Append("RL_LastWasShowReports = false;");
				searchScript.Append("RL_LastWasHideReports = false;");

				// generate keywords
				searchScript.Append("RL_Ks = new Array();");
				// RL_Ks[i] is the i-th sorted keyword, JavaScript-encoded.
				for (int i = 0; i < searchData.Binds.Length; i++)
				{
					searchScript.Append("RL_Ks[" + i + "] = '" + System.Web.HttpUtility.JavaScriptStringEncode(searchData.Binds[i].Keyword) + "';");
				}

				// create array of report numbers and next array of the objects for this numbers
				searchScript.Append("RL_Os = new Array();");
				searchScript.Append("RL_Ai = new Array();");
				int counter = 0;
				// RL_Ai lists the indexed row numbers; RL_Os maps each row number to the element
				// that RL_gEBID returns for it.
				foreach (var reportIndex in _reportNameToIndex.Values)
				{
					searchScript.Append("RL_Ai[" + counter + "] = " + reportIndex + ";");
					counter++;
					searchScript.Append("RL_Os[" + reportIndex + "] = RL_gEBID(" + reportIndex + ");");
				}

				// create sorted arrays of reports numbers by the keywords
				searchScript.Append("RL_BD = new Array();");
				// RL_BD[i] holds the row numbers that match keyword RL_Ks[i], so the two arrays
				// share indexes.
				for (int i = 0; i < searchData.Binds.Length; i++)
				{
					searchScript.Append("RL_BD[" + i + "] = new Array();");
					for (int j = 0; j < searchData.Binds[i].ReportIndex.Length; j++)
					{
						searchScript.Append("RL_BD[" + i + "][" + j + "] = " + searchData.Binds[i].ReportIndex[j] + ";");
					}
				}

				counter = 0;
				searchScript.Append("RL_RE = new Array();\r\n");
				// RL_RE holds the elements of the recent-section rows and headers by their ids.
				foreach (var elementId in _recentlyReports.Keys)
				{
					searchScript.Append("RL_RE[" + counter + "] = document.getElementById('" + elementId + "');\r\n");
					counter++;
				}
				//category fields
				searchScript.Append("RL_CL = new Array();");
				searchScript.Append("RL_RC = new Array();");
				counter = 0;
				// RL_CL[n] is the n-th category header element; RL_RC maps each report row number
				// to n, its header's position in RL_CL.
				foreach (var categoryNumber in _reportsInCategory)
				{
					searchScript.Append("RL_CL[" + counter + "] = document.getElementById('rl_hcid" + categoryNumber.Key + "');");
					foreach (var reportNumber in categoryNumber.Value)
					{
						searchScript.Append("RL_RC[" + reportNumber.Key + "] = " + counter + ";");
					}
					counter++;
				}

				searchScript.Append(@"</script>");

				this.Controls.Add(new LiteralControl(searchScript.ToString()));
			}
		}

		/// <summary>
		/// Report infos and sets loaded by CreateControl; null until then, and OnPreRender checks
		/// it before using the search data.
		/// </summary>
		Dictionary<ReportInfo, ReportSet> _reports;

		/// <summary>
		/// Report full name to row number, filled only for main-list rows when quick search is on.
		/// </summary>
		Dictionary<string, int> _reportNameToIndex;

		/// <summary>
		/// Header row number to the set of report row numbers under that header; values in the
		/// inner dictionary are ignored.
		/// </summary>
		Dictionary<int, Dictionary<int, int>> _reportsInCategory;

		/// <summary>
		/// Element ids of recent-section rows and headers; the values are unused placeholders.
		/// </summary>
		Dictionary<string, int> _recentlyReports;
	
		/// <summary>
		/// Cache of localized texts, URL prefixes and templates by short key, filled on the first
		/// CreateControl call of this instance.
		/// </summary>
		Dictionary<string, string> localizedStrings;
	}
}
