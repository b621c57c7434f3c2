/*
 * Builds the server control that edits a dashboard: the reports of AdHocContext.CurrentReportSet
 * are laid out in a grid, and each cell gets a live preview plus hidden edit, move and remove
 * buttons. It also builds a hidden editor popup for each report, style and schedule popups, and a
 * toolbar with a column-count selector and an add-report action. OnInit runs first: it applies a
 * posted column count, adds any newly named report, then calls EnsureChildControls so the toolbar
 * and editors exist before rendering. CreateCell fills _previewControlsHash and OnPreRender turns
 * it into client-side id maps. UpdateReportSet and UpdateControlState copy report order and grid
 * positions between Items and the shared report set, in opposite directions.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text;
using Teltera.AdHoc;

namespace Teltera.Web.UI
{
	public class DashboardDesigner : ReportSetMatrixEditorBaseControl
	{
		/// <summary>
		/// Toolbar is created once per instance and filled in CreateChildControls with the Style,
		/// Misc, preview, column-count and add-report items.
		/// </summary>
		private readonly AdHocToolbarNavigation _toolbar = new AdHocToolbarNavigation();
		/// <summary>
		/// Offers the values 1 to 3 and posts back on change; OnInit reads its posted value by name
		/// on the next request.
		/// </summary>
		private readonly DropDownList _columnsCountDropDown = new DropDownList();

		/// <summary>
		/// Location for report previews to live
		/// </summary>
		private readonly Hashtable _previewControlsHash = new Hashtable();

		/// <summary>
		/// Set in OnInit when the column count changes or a report is added. CreateChildControls
		/// reads it to recompute every report position, so it must be set before
		/// EnsureChildControls runs.
		/// </summary>
		bool _reorderReports;

		/// <summary>
		/// Assigned in CreateChildControls and used in OnPreRender, so it relies on OnInit having
		/// called EnsureChildControls first.
		/// </summary>
		private AdHocToolbarButton _webReportButton;

		public DashboardDesigner()
		{
			// Items casts InternalItems to StringCollection, so the constructor gives it that type
			// before any access.
			InternalItems = new StringCollection();
			// These hold client-side function names; CreateCell writes them unquoted into the
			// generated JavaScript, so they must be valid function references.
			OnReportDeleted = "DD_OnReportDeleted";
			OnReportEdited = "DD_OnReportEdit";
		}

		/// <summary>
		/// Hides the base Items with a typed view; assigning anything other than a StringCollection
		/// to InternalItems makes this getter throw on the cast.
		/// </summary>
		public new StringCollection Items
		{
			get { return (StringCollection)InternalItems; }
			set { InternalItems = value; }
		}

		/// <summary>
		/// Empty until UpdateControlState runs; while empty, CreateCell writes no width attribute.
		/// </summary>
		private string _cellWidth = "";

		/// <summary>
		/// Get name of the current report
		/// </summary>
		private string ReportSetName
		{
			get
			{
				// Returns null outside a page request; callers then put an empty report name into
				// their JavaScript strings.
				if (Page == null)
					return null;

				return Utility.ReportName;
			}
		}

		private int MinWidth
		{
			get
			{
				// The query-string value "dbmw" overrides the configured minimum width. A value
				// that cannot be converted is swallowed by the catch, and the configured setting
				// is kept.
				int result = Teltera.AdHoc.AdHocSettings.DashboardMinimumWidth;

				try
				{
					if(Page.Request.QueryString["dbmw"] != null &&
						Page.Request.QueryString["dbmw"] != "")
					{
						string minWidth = Page.Request.QueryString["dbmw"];
						result = Convert.ToInt32(minWidth);
					}

				}
				catch(Exception){}

				return result;
			}
		}

		string _onReportEdited;

		public string OnReportEdited
		{
			get { return _onReportEdited; }
			set { _onReportEdited = value; }
		}

		string _onReportDeleted;

		public string OnReportDeleted
		{
			get { return _onReportDeleted; }
			set { _onReportDeleted = value; }
		}

		/// <summary>
		/// Updates reportset from client-side state
		/// </summary>
		public override void UpdateReportSet()
		{
			// A report added through the hidden _NewReportName field in this same request has to
			// join the order list before the removal pass below, or it would be treated as
			// deleted.
			string name = Page.Request.Params[ClientID + "_NewReportName"];

			if (!string.IsNullOrEmpty(name))
			{
				// add to list if a new report is being built
				InternalItems.Add(name);
			}

			ReportCollection allReports = AdHocContext.CurrentReportSet.Reports;

			// update report set (remove non existant reports)
			StringCollection nonExistant = new StringCollection();
			// Names are collected first and removed in a second loop, so allReports is not changed
			// while it is being enumerated.
			foreach(string repName in allReports)
			{
				if (!Items.Contains(repName))
				{
					nonExistant.Add(repName);
				}
			}

			foreach (string delName in nonExistant)
			{
				allReports.Remove(delName);
			}

			// Set all reports to top ten
			AdHocContext.CurrentReportSet.Top = 10;

			// Set X, Y position of reports
			int count = Items.Count;
			int itemIndex = 0;

			// Fills the grid row by row. For example, with ColCount 2 and Items A, B, C, A lands
			// at (X0,Y0), B at (X1,Y0) and C at (X0,Y1). X is the column and Y is the row.
			for (int rowIndex = 0; rowIndex < MaxRowCount; rowIndex++)
			{
				for (int colIndex = 0; colIndex < ColCount && itemIndex < count; colIndex++)
				{
					string o = Items[itemIndex]; // report name

					// An entry named "Dashboard" gets no position but still uses up a grid slot,
					// because itemIndex advances anyway.
					if (o != "Dashboard")
					{
						allReports[(string)o].Position.X = colIndex;
						allReports[(string)o].Position.Y = rowIndex;
					}

					itemIndex++;
				}
			}
		}

		/// <summary>
		/// Updates client-side state from reportset (reverse function from UpdateReportSet)
		/// </summary>
		public override void UpdateControlState()
		{
			Items.Clear();

			// Rebuilds Items from the set's ReportOrder, so the client sees the stored order.
			foreach (string repName in AdHocContext.CurrentReportSet.ReportOrder)
			{
				Items.Add(repName);
			}

			ColCount = AdHocContext.CurrentReportSet.ColumnsCount;
			// Uses integer division. ColCount 3 gives "33%", and ColCount 2 gives "50%".
			_cellWidth = 100 / ColCount + "%";
		}

		/// <summary>
		///  Сode to create report tables (add/remove/move buttons)
		/// </summary>
		/// <param name="o"></param>
		/// <param name="rowIndex"></param>
		/// <param name="colIndex"></param>
		/// <returns></returns>
		protected override Control CreateCell(object o, int rowIndex, int colIndex)
		{
			PlaceHolder cont = new PlaceHolder();

			bool isEmpty = false;

			String subReportName = o as string;

			// A null item, which is what CreateItem returns for an empty slot, renders as an empty
			// cell with no buttons or preview.
			if (subReportName == null)
			{
				isEmpty = true;
			}

			// Columns at or beyond ColCount get no width attribute, so only the configured columns
			// share the percentage width.
			string width = (_cellWidth == "" || colIndex >= ColCount) ? "" : string.Format(" width=\"{0}\"", _cellWidth);

			// The first column opens the table row. The matching "</tr>" is written when colIndex
			// reaches MaxColCount - 1.
			if (colIndex == 0)
			{
				cont.Controls.Add(new LiteralControl("<tr>"));
			}

			// IE gets onmouseenter/onmouseleave, and other browsers get onmouseover/onmouseout.
			// Either way DD_ShowHideButtons is called with false on entry and true on exit.
			string mouseEnter = (Teltera.AdHoc.Utility.BrowserType == Teltera.AdHoc.BrowserType.IE)
			                  	? "onmouseenter"
			                  	: "onmouseover";
			string mouseLeave = (Teltera.AdHoc.Utility.BrowserType == Teltera.AdHoc.BrowserType.IE)
			                    	? "onmouseleave"
			                    	: "onmouseout";
			cont.Controls.Add(
				new LiteralControl(
					string.Format(
						"<td{0} valign=\"top\" {1}=\"DD_ShowHideButtons(this,false);\" {2}=\"DD_ShowHideButtons(this,true);\" >",
						width,
						mouseEnter,
						mouseLeave)));

			if (!isEmpty)
			{
				// 1 row
				StringBuilder buf = new StringBuilder();

				// The button strip is one table row: five 1% image cells, a 94% spacer, then the
				// remove button. Every button starts with visibility:hidden.
				buf.Append("<table width='100%'><tr>");

				buf.Append(
					CreateTableCell(
						CreateImg(
							"EditBtn",
							string.IsNullOrEmpty(AdHocSettings.ImagesPath) ? 
                                                            AdHocSettings.ResponseServerWithDelimiterFull + "image=pencil.gif" : AdHocSettings.ImagesPath + "pencil.gif",
							"Edit",
							"Edit",
							string.Format(
								"javascript: DD_ReportEdit(this, {0}, '" + Teltera.AdHoc.AdHocSettings.ReportNameParameterName + "{1}');", _onReportEdited,
								ReportSetName == null ? "" : Teltera.AdHoc.Utility.ReportNameToInternalJavascriptName(ReportSetName).Replace("\\", "\\\\")),
							"visibility:hidden"),
						"width='1%'").Text);

				buf.Append(
					CreateTableCell(
						CreateImg(
							"MoveUpBtn",
							MoveUpImageUrl,
							MoveUpImageAlt,
							MoveUpImageHint,
							"javascript:DD_MoveUpHandler(this);",
							"visibility:hidden"),
						"width='1%'").Text);

				buf.Append(
					CreateTableCell(
						CreateImg(
							"MoveDownBtn",
							MoveDownImageUrl,
							MoveDownImageAlt,
							MoveDownImageHint,
							"javascript:DD_MoveDownHandler(this);",
							"visibility:hidden"),
						"width='1%'").Text);

				buf.Append(
					CreateTableCell(
						CreateImg(
							"MoveUpBtn",
							MoveLeftImageUrl,
							MoveLeftImageAlt,
							MoveLeftImageHint,
							"javascript:DD_MoveLeftHandler(this);",
							"visibility:hidden"),
						"width='1%'").Text);

				buf.Append(
					CreateTableCell(
						CreateImg(
							"MoveDownBtn",
							MoveRightImageUrl,
							MoveRightImageAlt,
							MoveRightImageHint,
							"javascript:DD_MoveRightHandler(this);",
							"visibility:hidden"),
						"width='1%'").Text);

				buf.Append(CreateTableCell(new LiteralControl(""), "width='94%'").Text);

				buf.Append(
					CreateTableCell(
						CreateImg(
							"RemoveBtn",
							RemoveImageUrl,
							RemoveImageAlt,
							RemoveImageHint,
							string.Format("javascript: DD_RemoveReport(this, {0});", _onReportDeleted),
							"visibility:hidden"),
						"width='1%'").Text);

				buf.Append("</tr></table>");

				cont.Controls.Add(new LiteralControl("<div>" + buf + "</div>"));

				// 2 row
				cont.Controls.Add(new LiteralControl("<div>"));

				// The preview renders without logo, paging or auto-refresh. Its ID is the report
				// name plus "_Preview", and OnPreRender publishes that ID to the client.
				HtmlReportRenderer report = new HtmlReportRenderer();
				report.RenderingOptions.ShowLogo = false;
				report.AllowPaging = false;
				report.AutoRefresh = false;
				report.ID = subReportName + "_Preview";
				report.SubReportName = subReportName;
				// Hashtable.Add throws on a duplicate key, so each report name can appear in only
				// one cell per request.
				_previewControlsHash.Add(subReportName, report);
				cont.Controls.Add(report);

				cont.Controls.Add(new LiteralControl("</div>"));

				// The value is attribute-encoded so report names with quotes or ampersands survive
				// the round trip in the hidden input.
				cont.Controls.Add(
					new LiteralControl(
						string.Format(
							"<input type=hidden name=\"{0}_ReportName\" style='width:0px;' value=\"{1}\"/>",
							ClientID,
							HttpUtility.HtmlAttributeEncode(subReportName))));
			}

			cont.Controls.Add(new LiteralControl("</td>"));

			if (colIndex == (MaxColCount - 1))
			{
				cont.Controls.Add(new LiteralControl("</tr>"));
			}

			return cont;
		}

		protected override object CreateItem(int rowIndex, int colIndex)
		{
			NameValueCollection values = Page.Request.Params;
			string row = rowIndex.ToString();
			string col = colIndex.ToString();

			// The key combines the control's ClientID with the row and column. For example, row 1
			// and column 2 read "<ClientID>_ReportName1_2".
			string reportName = values.Get(ClientID + "_ReportName" + row + "_" + col);

			// A missing or empty value returns null, which CreateCell renders as an empty slot.
			if (string.IsNullOrEmpty(reportName))
			{
				return null;
			}

			return reportName;
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			// Assumes CreateChildControls has already created the button; OnInit forces that
			// through EnsureChildControls.
			_webReportButton.ImageUrl = Utility.GetImageUrl(Utility.BrowserType == Teltera.AdHoc.BrowserType.IE
			                                                	? "html.gif"
			                                                	: "html-firefox.gif");

			Utility.RegisterClientScriptBlock(
				this,
				"AdHocQueryBuilderScript1",
				"<script type='text/javascript' language='javascript'>var firstDisabledTabIndex = 1,fieldsTabIndex=1;</script>");
			Utility.RegisterResponseServerScript("AdHocReportDesigner");

			Utility.RegisterStyle(this, "TabsCss", AdHocSettings.TabsCss);

			StringBuilder buf = new StringBuilder();
			// Emits one pair of statements per preview, e.g. previewIDs['Sales'] = '<ClientID>';
			// ids.push('<ClientID>'). The ids array is what the top-count combo's onchange passes
			// to HORR_UpdateContentMultiple. Keys are JavaScript-encoded.
			foreach (object key in _previewControlsHash.Keys)
			{
				buf.AppendFormat(
					"previewIDs['{0}'] = '{1}'; ids.push('{1}'); ",
					HttpUtility.JavaScriptStringEncode(Convert.ToString(key)),
					((Control)_previewControlsHash[key]).ClientID);
			}

			Controls.Add(
				new LiteralControl(
					string.Format("<script type='text/javascript' language='JavaScript'>{0}</script>", buf)));
		}

		protected override void RegisterClientScripts()
		{
			base.RegisterClientScripts();

			Utility.RegisterResponseServerScript("DashboardDesigner");

			// DRL_Init receives this control's ClientID; the script is added to Content after the
			// base class registers its scripts.
			Content.Controls.Add(
				new LiteralControl(
					string.Format(
						"<script type='text/javascript' language='JavaScript'>DRL_Init(\"{0}\"); </script>",
						ClientID)));
		}

		protected override void OnInit(EventArgs e)
		{
			// Both checks run before any report-set state is touched.
			Utility.CheckUserName();
			Utility.CheckLimitations();

			int oldColCount = AdHocContext.CurrentReportSet.ColumnsCount;
			_reorderReports = false;

			// On a first load, caches are invalidated and the report set is reset unless the
			// session flag "ClearReportSet" holds "false" and there is no "clear" parameter. The
			// flag is removed afterwards, so it affects only one load.
			if (!Utility.PageIsPostBack(Page))
			{
				if (AdHocSettings.InvalidateSchemaOnNew)
				{
					AdHocContext.Driver.InvalidateSchemaCache();
				}
				AdHocContext.Driver.InvalidateQueryCache();

				if ((string) Page.Session["ClearReportSet"] != "false" || Page.Request.Params["clear"] != null)
				{
					AdHocContext.CurrentReportSet = ReportSet.InitializeNew();
				}

				Page.Session.Remove("ClearReportSet");
			}
			else
			{
				// The key is built to match the posted name of the ColumnsCountSelector drop-down
				// created in CreateChildControls. int.Parse expects a numeric value, as that
				// drop-down posts.
				string newCount = Page.Request.Params[this.UniqueID + "$" + "ColumnsCountSelector"];
				if (newCount != null)
				{
					var colCount = int.Parse(newCount);

					if (colCount != oldColCount)
					{
						oldColCount = colCount;
						AdHocContext.CurrentReportSet.ColumnsCount =
							colCount;

						_reorderReports = true;
					}

					// ColCount follows the posted value even when it is unchanged, so the grid
					// matches the selector.
					ColCount = colCount;
				}
			}

			// Writes back either the unchanged count or the newly posted one.
			AdHocContext.CurrentReportSet.ColumnsCount = oldColCount;

			// Check if report type control set and new report flag passed
			string type = Page.Request.Params[ClientID + "_ReportType"];
			string newName = Page.Request.Params[ClientID + "_NewReportName"];

			// A non-empty _NewReportName means the client asked to add a report of the type posted
			// in _ReportType.
			if (!string.IsNullOrEmpty(newName))
			{
				var r = new Report();
				r.ReportType = type;

				// Determine optimal location for report on Dashboard
				int yt = 0;
				int xt = 0;

				// Finds the largest row (Y) and column (X) used by any existing report.
				foreach (Report r2 in AdHocContext.CurrentReportSet.Reports.AllValues)
				{
					if (r2.Position.Y > yt)
					{
						yt = r2.Position.Y;
					}

					if(r2.Position.X > xt)
					{
						xt = r2.Position.X;
					}
				}

				// When the highest row equals ColCount - 1, the report starts a new column at Y 0;
				// otherwise it goes one row below. For example, with ColCount 2 and reports at
				// (0,0) and (0,1), yt is 1, so the new report goes to X 1, Y 0.
				if (yt == (ColCount - 1))
				{
					r.Position.Y = 0;
					r.Position.X = xt + 1;
				}
				else
				{
					r.Position.Y = yt + 1;
					r.Position.X = xt;
				}

				// Place to zero position if report is first
				if (AdHocContext.CurrentReportSet.Reports.Count == 0)
				{
					r.Position.X = 0;
				}

				AdHocContext.CurrentReportSet.Reports.Add(newName, r);

				// Forces a full row-major re-layout in CreateChildControls, which can override the
				// position chosen above.
				_reorderReports = true;

				// Opens the editor for the new report as soon as the page loads, then calls
				// DD_EndReportEdit with the report-set parameter.
				Utility.RegisterStartupScript(
					this,
					"OnReportEdited",
					string.Format(
						"<script type='text/javascript' language='JavaScript'> DD_OnReportEdit(\"{0}\", function() {{ DD_EndReportEdit(\"{0}\", \"" + Teltera.AdHoc.AdHocSettings.ReportNameParameterName + "{1}\"); }}); </script>",
						HttpUtility.JavaScriptStringEncode(newName),
                        ReportSetName == null ? "" : Utility.ReportNameToInternalJavascriptName(ReportSetName)));
			}

			base.OnInit(e);

			string reportExists = Page.Request.Params["reportExists"];
			// Shows the "ReportNameEmployed" message only on a first load with reportExists=1.
			if(!Utility.PageIsPostBack(Page) && (reportExists == "1"))			
			{
				Controls.Add(new LiteralControl(string.Format("<B style = 'color:red'>{0}</B><br>", ManagedResources.Instance["ReportNameEmployed"])));				
			}

			// Child controls are built here, during init, so _reorderReports has already been
			// decided and _webReportButton exists before OnPreRender.
			EnsureChildControls();
		}

		protected override void CreateChildControls()
		{
			// Read after OnInit has stored any posted column count; it is used for the re-layout
			// and for the selector's SelectedIndex.
			int colCount = AdHocContext.CurrentReportSet.ColumnsCount;

			string name;
            string allStyles;
            AdHocStyle.InsertStyles(AdHocContext.CurrentReportSet, Controls,
            								"additionalStyle", false, out name, out allStyles);
            Controls.Add(new LiteralControl(string.Format("<style>{0}</style>", AdHocSettings.ReportCss)));

            if (!string.IsNullOrEmpty(AdHocSettings.FieldValueCssUrl))
                Controls.Add(new LiteralControl(string.Format("<style>@import url({0});</style>", AdHocSettings.FieldValueCssUrl)));

			
			_toolbar.ID = ID + "_Toolbar";
			_toolbar.ShowGoButton = false;
			_toolbar.ShowAddReportButton = true;
			_toolbar.SplitLine = true;

			Controls.Add(_toolbar);

			ToolbarSeparator sep = new ToolbarSeparator();

			sep.ID = "Sep03";			
			_toolbar.Toolbar2.AddItem(sep);

			// Re-lays out every report in ReportOrder. X is index % colCount and Y is index /
			// colCount, so with 3 columns the fifth report (index 4) lands at X 1, Y 1.
			if (_reorderReports)
			{
				ReportSet rs = AdHocContext.CurrentReportSet;
				int index = 0;

				StringCollection stringCollection = rs.ReportOrder;
				foreach (string name1 in stringCollection)
				{
					rs.Reports[name1].Position.X = index % colCount;
					rs.Reports[name1].Position.Y = index / colCount;
					index++;
				}
			}

			Content.Controls.Add(new LiteralControl("<div name='showHideMeInIE6'>"));
			
			// Hidden container holding one editor popup per report; its ClientID is passed to
			// DD_Init.
			var div = new HtmlGenericControl("div");
			div.Style["display"] = "none";
			div.ID = ID + "_MultiPage";
			Controls.Add(div);

			Content.Controls.Add(new LiteralControl("</div>"));

			AdHocContext.CurrentReportSet.ReportDesigner = "DashboardDesigner";

			HtmlButton b;
			var buf = new StringBuilder();

			// buf collects report names, each followed by a comma (e.g. "A,B,"); the list is
			// passed JavaScript-encoded to DD_PopupAddReport.
			for (int i = 0; i < AdHocContext.CurrentReportSet.Reports.Count; i++)
			{
				Report r = AdHocContext.CurrentReportSet.Reports[i];
				string repName = r.Name;

				buf.Append(repName);
				buf.Append(",");

				string repDivName = repName + "_div";
				string repContName = repName + "_containerDiv";

				// Create a container div that will display or hide
				var cont = new LiteralControl(string.Format("<div id='{0}'><div id='{1}' ALIGN='left'>",
				                                            HttpUtility.HtmlAttributeEncode(repContName), HttpUtility.HtmlAttributeEncode(repDivName)));
				div.Controls.Add(cont);

				// Create editors
				ReportType type = AdHocSettings.ReportTypes[r.ReportType];
				// The report type's EditorType must derive from ReportEditorBaseControl, or this
				// cast throws.
				var editor = (ReportEditorBaseControl) Activator.CreateInstance(type.EditorType);
				editor.ReportName = repName;
				editor.ID = repName + "_Fields";			

				// Create tabbed control for the report designer
				TabbedControl tabbedControl = new TabbedControl();
				tabbedControl.ShowNextButton = false;
				tabbedControl.ShowPreviewLinks = false;
				tabbedControl.ID = repName + "_TabbedControl";
				tabbedControl.Style["text-align"] = "left";

				// Tables
				JoinedTablesList selTab = new JoinedTablesList();
				var selTabC = new JoinedTablesListSimple();
				// Both data-source controls are constructed, but only the one matching
				// ShowDataSourcesAsCheckBoxes is configured, tabbed and wired below.
				if (!AdHocSettings.ShowDataSourcesAsCheckBoxes)
				{
					selTab.SelfRegistered = false;
					selTab.ID = repName + "_Tables";
					selTab.ReportName = repName;
				}
				else
				{
					selTabC.SelfRegistered = false;
					selTabC.ID = repName + "_Tables";
					selTabC.ReportName = repName;
				}

				// Filters
				var filterList = new FilterList();
				filterList.ID = repName + "_Filters";
				filterList.ReportName = repName;

				// Only FieldList editors tell the filter list about field changes.
				if (editor is FieldList)
				{
					((FieldList) editor).RegisterOnFieldChangedHandler(filterList);
				}

				// Add controls to tabbed control
				if (!AdHocSettings.ShowDataSourcesAsCheckBoxes)
				{
					tabbedControl.AddTab(selTab, "Data Sources", ManagedResources.Instance["DataSources"]);
				}
				else
				{
					tabbedControl.AddTab(selTabC, "Data Sources", ManagedResources.Instance["DataSources"]);
				}
				tabbedControl.AddTab(editor, type.Name, type.Title);
				tabbedControl.AddTab(filterList, "Filters", ManagedResources.Instance["Filters"]);
				tabbedControl.JavaScriptOnTabChangedFunction = "DD_OnTabChanged()";

				// Add "OK" button
				div.Controls.Add(tabbedControl);

				b = new HtmlButton();
				b.InnerText = "OK";
				b.Attributes["type"] = "button";
				b.Attributes["onclick"] = String.Format("javascript:DD_HideDesigner('{0}')", HttpUtility.JavaScriptStringEncode(repDivName));
				div.Controls.Add(tabbedControl);
				div.Controls.Add(b);

				// Add ending of div
				div.Controls.Add(new LiteralControl("</div></div>"));

				// Table changes in the data-source tab are forwarded to both the editor and the
				// filter list so they stay in step with the chosen tables.
				if (!AdHocSettings.ShowDataSourcesAsCheckBoxes)
				{
					selTab.RegisterOnTableChangedHandler(editor);
					selTab.RegisterOnTableChangedHandler(filterList);
				}
				else
				{
					selTabC.RegisterOnTableChangedHandler(editor);
					selTabC.RegisterOnTableChangedHandler(filterList);
				}
			}

			// Init designer script to set report set
			string name3 = string.Format("<script type='text/javascript'>DD_Init('{0}')</script>", div.ClientID);

			// Inserted at index 0 so the DD_Init script comes before the other controls of this
			// control.
			Controls.AddAt(0, new LiteralControl(name3));

			// Style control
			HtmlGenericControl styleDiv = new HtmlGenericControl("div");
			Controls.Add(styleDiv);
			styleDiv.Style["display"] = "none";

			var styleTable = new HtmlTable();
			styleDiv.Controls.Add(styleTable);
			styleTable.Style["display"] = "none";

			HtmlTableRow tableRow = new HtmlTableRow();
			styleTable.Rows.Add(tableRow);

			HtmlTableCell cell;

			tableRow.Cells.Add(cell = new HtmlTableCell());
			tableRow.Style["text-align"] = "left";

			// The style editor sits in a hidden table. The toolbar "Style" button shows it through
			// DD_ShowStylePopup, and its OK button hides it through DD_HidePopup.
			StyleControl styleControl = new StyleControl();
			styleControl.ShowReportsOrder = false;
			styleControl.BreakeInTheMiddle = true;
			cell.Controls.Add(styleControl);

			styleTable.Rows.Add(tableRow = new HtmlTableRow());
			tableRow.Cells.Add(cell = new HtmlTableCell());
			b = new HtmlButton();
			b.InnerText = "OK";
			b.Attributes["type"] = "button";
			b.Attributes["onclick"] = String.Format("javascript:DD_HidePopup('{0}')", styleTable.ClientID);
			cell.Controls.Add(b);

			var btn = new ToolbarButton(ManagedResources.Instance["Style"], false);
			btn.AutoPostback = false;
			btn.HRef = String.Format("javascript:DD_ShowStylePopup('{0}')", styleTable.ClientID);
			_toolbar.Toolbar2.Items.Add("Style", btn);

			styleDiv = new HtmlGenericControl("div");
			Controls.Add(styleDiv);

			HtmlTable scheduleTable = new HtmlTable();
			scheduleTable.Width = "700px";
			styleDiv.Controls.Add(scheduleTable);
			scheduleTable.Style["display"] = "none";
			scheduleTable.Rows.Add(tableRow = new HtmlTableRow());
			tableRow.Cells.Add(cell = new HtmlTableCell());
			cell.Align = "left";
			cell.Width = "100%";

			// The schedule editor uses the same show/hide pattern and is reached from the toolbar
			// "Misc" button.
			ScheduleControl schedCont = new ScheduleControl();
			cell.Controls.Add(schedCont);

			scheduleTable.Rows.Add(tableRow = new HtmlTableRow());
			tableRow.Cells.Add(cell = new HtmlTableCell());
			b = new HtmlButton();
			b.InnerText = "OK";
			b.Attributes["type"] = "button";
			b.Attributes["onclick"] = String.Format("javascript:DD_HidePopup('{0}')", scheduleTable.ClientID);
			cell.Controls.Add(b);
			btn = new ToolbarButton(ManagedResources.Instance["Misc"], false);
			btn.HRef = String.Format("javascript:DD_ShowStylePopup('{0}')", scheduleTable.ClientID);
			_toolbar.Toolbar2.Items.Add("Misc", btn);

			// Navigate to results cell
			ToolbarItem sep2 = new ToolbarItem();
			ToolbarSeparator sep1 = new ToolbarSeparator();
			sep1.ID = "ResultSeparator";
			_toolbar.Toolbar2.AddItem(sep1);
			_toolbar.Toolbar2.AddItem(sep2);

			var newResultsTable = new HtmlTable();
			newResultsTable.CellPadding = 0;
			newResultsTable.CellSpacing = 0;
			sep2.Content.Controls.Add(newResultsTable);
			HtmlTableRow row;
			HtmlTableCell col;

			newResultsTable.Rows.Add(row = new HtmlTableRow());
			row.Cells.Add(col = new HtmlTableCell());
			col.NoWrap = true;
			col.Attributes["class"] = "teltera-toolbar";
			col.Controls.Add(new LiteralControl(ManagedResources.Instance["PreviewResults"] + "&nbsp;"));

			row.Cells.Add(col = new HtmlTableCell());
			var combo = new ReportSetTopCountControl();
			col.Controls.Add(combo);
			// Ten rows matches the Top of 10 set in UpdateReportSet. Changing the value refreshes
			// all previews through the ids array written in OnPreRender.
			combo.RowCount = 10;
			combo.ShowAllOption = AdHocSettings.ShowAllInPreview;
			combo.OnChange = String.Format("javascript:HORR_UpdateContentMultiple(ids, this.value, '" + Teltera.AdHoc.AdHocSettings.ReportNameParameterName + "{0}')",
                ReportSetName == null ? "" : Utility.ReportNameToWebName(ReportSetName));

			string repName2 = Teltera.AdHoc.Utility.ReportName ?? "";

			HtmlForm webReportForm = Utility.FindForm(Page);
			_webReportButton = new AdHocToolbarButton();
			_webReportButton.Text = ManagedResources.Instance["Preview"];
			// Without a friendly report name in the request the preview URL uses "p=htmlreport";
			// otherwise it carries the report-name parameter and the internal name.
			_webReportButton.RedirectUrl = AdHocSettings.ReportViewerWithDelimiter + (Utility.GetFriendlyRnValue(Page.Request) == null
                ? "p=htmlreport" : Teltera.AdHoc.AdHocSettings.ReportNameParameterName + Utility.ReportNameToInternalJavascriptName(repName2));

			// With non-postback export the preview opens in a new "_blank" window through client
			// script instead of a postback.
			if (AdHocSettings.UseNonPostbackExport)
			{
				_webReportButton.AutoPostback = false;
				_webReportButton.HRef =
					string.Format(
						"javascript:responseServer.OpenUrl('{0}', '{1}', '{2}');",
						Utility.ReportNameToInternalJavascriptName(_webReportButton.RedirectUrl),
						webReportForm.ClientID,
						"_blank");
			}

			_toolbar.Toolbar2.Items.Add("PreviewDashboardButton", _webReportButton);



			// Columns count
			int ind = _toolbar.toolbar.Items.IndexOf("AddReportButton");
			//add columns count drop down control
			var colHolder = new ToolbarItem();
			colHolder.ID = "ColumnsHolder";
			// Inserts the column-count holder two positions after AddReportButton in the first
			// toolbar row.
			_toolbar.toolbar.AddItem(colHolder, ind + 2);

			HtmlTable tab = new HtmlTable();
			tab.CellPadding = 0;
			tab.CellSpacing = 0;
			colHolder.Content.Controls.Add(tab);

			HtmlTableRow tr;
			HtmlTableCell td;

			tab.Rows.Add(tr = new HtmlTableRow());
			tr.Cells.Add(td = new HtmlTableCell());
			td.NoWrap = true;
			td.Attributes["class"] = "teltera-toolbar";
			td.Controls.Add(new LiteralControl("Cols"));

			for (int i = 1; i <= 3; i++)
			{
				_columnsCountDropDown.Items.Add(i.ToString());
			}
			_columnsCountDropDown.Style["display"] = "inline";
			// The items are "1" to "3" at indexes 0 to 2, so colCount must be between 1 and 3 for
			// this index to be valid.
			_columnsCountDropDown.SelectedIndex = colCount - 1;
			_columnsCountDropDown.ID = "ColumnsCountSelector";
			td.Controls.Add(_columnsCountDropDown);

			// A change posts back, and OnInit then reads the new count under UniqueID +
			// "$ColumnsCountSelector".
			_columnsCountDropDown.AutoPostBack = true;

			// Add report button action
			string action = AdHocToolbarNavigation.GetAction();

			// Appends the report-name parameter followed by the literal token "__report_name__".
			action = action + AdHocSettings.ReportNameParameterName + "__report_name__";

			// Hide add button
			string redirectUrl = AdHocSettings.ResponseServerWithDelimiterFull;
			ReportTypeCollection r2 = AdHocSettings.ReportTypes;
			string[] names = new string[r2.Count];
			string[] allKeys = r2.AllKeys;
			string typeDescriptions = "";

			// Builds a semicolon-separated description per report type in AllKeys order. Detail
			// and Grid share one text; unknown types get their trimmed name.
			for (int i = 0, len = AdHocSettings.ReportTypes.Count; i < len; i++)
			{
				names[i] = r2[allKeys[i]].Name;

				if (typeDescriptions != "")
				{
					typeDescriptions += ";";
				}

				switch (names[i].Trim())
				{
					case "Detail":
					case "Grid":
						typeDescriptions += "<b>Detail</b><br>Add a detail report with fields, calculations, formula arithmetic,<br>sorting, subtotals, clickable links and advanced properties";
						break;

					case "Summary":
						typeDescriptions += "<b>Summary</b><br>Add a summary with inverted grids and aggregate calculations and grand totals<br><br>";
						break;

					case "Chart":
						typeDescriptions += "<b>Chart</b><br>Add a trend chart, bar chart, funnel chart, pie chart or<br> scatterplot with legends and interactivity";
						break;

					case "Gauge":
						typeDescriptions += "<b>Gauge</b><br>Add linear or radial gauges<br><br>";
						break;

					default:
						typeDescriptions += names[i].Trim();
						break;
				}
			}

			ToolbarButton addBtn = (ToolbarButton) _toolbar.toolbar.Items["AddReportButton"];
			// The arguments are the control id, the add button's postback event, the form id, the
			// action, the response-server URL, the type keys joined by commas, the report names
			// and the type descriptions.
			string js1 = String.Format(
                "DD_PopupAddReport('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}')",
				ClientID,
				Utility.CorrectPostBackEvent(Teltera.AdHoc.Utility.GetPostBackClientEvent(addBtn, "")),
				webReportForm.ClientID,
				action,
				redirectUrl,
				string.Join(",", allKeys),
				HttpUtility.JavaScriptStringEncode(buf.ToString()),
				typeDescriptions);

			// Without the drop-down, both anchors of the add button open the popup and the href
			// does nothing. The hidden _ReportType field carries the chosen type back to OnInit.
			if (!AdHocSettings.ShowDashboardAddDropDown)
			{
				addBtn.imageAnchor.Attributes["onclick"] = js1;
				addBtn.titleAnchor.Attributes["onclick"] = js1;

				addBtn.HRef = "javascript:;";

				// Hidden
				Utility.RegisterHiddenField(this, ClientID + "_ReportType", "");
			}
			else
			{
				// New report drop down
				var taTest = new HtmlTable();

				Controls.Add(taTest);

				tr = new HtmlTableRow();
				taTest.Rows.Add(tr);

				var tdTest = new HtmlTableCell();
				tr.Cells.Add(tdTest);

				var typeSelector = new HtmlSelect();

				// Each option shows the type's Name with its collection key as the value.
				foreach (string key in AdHocSettings.ReportTypes)
				{
					typeSelector.Items.Add(
						new ListItem(AdHocSettings.ReportTypes[key].Name, key));
				}

				tdTest.Controls.Add(typeSelector);

				// Add button to confirm report adding
				tr.Cells.Add(tdTest = new HtmlTableCell());
				b = new HtmlButton();
				tdTest.Controls.Add(b);
				b.InnerText = "+";
				b.Attributes["style"] = "background-color:LightGray;border:1px solid DarkGray;width:20px";
				b.ID = ID + "_AddReport";
				b.Attributes["onclick"] = String.Format(
					"DD_PromptReportName('{0}', '{1}', '{2}', '{3}')",
					ClientID,
					Utility.CorrectPostBackEvent(Teltera.AdHoc.Utility.GetPostBackClientEvent(addBtn, "")),
					webReportForm.ClientID,
					action);
				b.Attributes["type"] = "button";
			}

			//Hidden
			Utility.RegisterHiddenField(this, ClientID + "_NewReportName", "");

			// An empty report set opens the add-report popup immediately on load.
			if (AdHocContext.CurrentReportSet.Reports.Count == 0)
			{
				Controls.Add(new LiteralControl("<script type='text/javascript' language='JavaScript'>" + js1 + "; </script>"));
			}

			ServerReportArchive _archive = new ServerReportArchive();
			_archive.HideReportList = true;
			Controls.Add(_archive);

			base.CreateChildControls();
		}

		///<summary>
		/// Extends report container table attributes
		///</summary>
		protected override void CreateContentControls()
		{
			{
				// Extends the base attributes before the base class builds the content table, so
				// the grid spans the full width.
				ContentTableAttributes += " width=\"100%\"";
			}

			base.CreateContentControls();
		}

	}
}
