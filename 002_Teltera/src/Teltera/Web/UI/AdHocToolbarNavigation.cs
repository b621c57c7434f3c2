/*
 * Builds and drives the ad hoc reporting toolbar for a Web Forms page. OnInit forces
 * CreateChildControls early, which reads settings, the current report set and the request to add
 * navigation, save, output, email, publish and admin buttons. These go into one toolbar, or two
 * when SplitLine is set. PreRender handlers then wire the save buttons to a client-side name
 * prompt. Render registers those anchors for event validation. On postback,
 * TelteraToolbarButtonClick saves the report, checks for concurrent edits, emails it or redirects
 * to an export URL. Static server commands cover emailing and RDL publishing without a postback.
 */
using Microsoft.Security.Application;
using Teltera.AdHoc.Toolkits;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Teltera.AdHoc;
using System.Linq;
using Microsoft.SqlServer.ReportingServices2005;
using System.Net;
using System.Net.Mail;
using Teltera.Controls;

namespace Teltera.Web.UI
{
	/// <summary>
	/// Provides navigation control for the ad hoc reporting toolbar, including Save/SaveAs buttons, output selection panel and report run/print/email.
	/// </summary>
	[System.ComponentModel.ToolboxItem(false)]
	public class AdHocToolbarNavigation : AdHocControl
	{
		/// <summary>
		/// Set in CreateChildControls from the posted "AdHoc_SaveOrSaveAsButtonPressed" field in
		/// MVC apps; OnPreRender reads it to replay the save click, because MVC pages do not raise
		/// the anchor's server event.
		/// </summary>
		private bool _saveButtonAtMvcPressed;

		/// <summary>
		/// Backing value for ShowPrintButton.
		/// </summary>
		private bool _showPrintHtml;

		/// <summary>
		/// References kept so OnPreRender can set images and the PreRender and click handlers can
		/// reach the same instances; they stay null when their button is not created.
		/// </summary>
		private ToolbarButton _newButton;
		private ToolbarButton _saveButton;
		private ToolbarButton _saveAsButton;
		private ToolbarButton _saveAsRdlButton;
		/// <summary>
		/// Unlike the conditional buttons, this one is always created in CreateChildControls, so
		/// OnPreRender can set its image without a null check even when it is not added to a
		/// toolbar.
		/// </summary>
		private AdHocToolbarButton _webReportButton;
		/// <summary>
		/// Both email buttons are always created, whether or not they are added, for the same
		/// reason as _webReportButton.
		/// </summary>
		private ToolbarButton _eMailServerButton;
		private ToolbarButton _eMailClientButton;
		/// <summary>
		/// Created only when ShowAddReportButton is true; this code gives it no link or click
		/// handler.
		/// </summary>
		private ToolbarButton _addReportButton;

		///<summary>
		///Gets or sets 'Go' button.
		///</summary>
		private bool _showGoButton = true;
		/// <summary>
		/// Exposes _showPrintHtml; CreateChildControls does not read it.
		/// </summary>
		public bool ShowPrintButton { get { return _showPrintHtml; } set { _showPrintHtml = value; } }
		public bool ShowGoButton { get { return _showGoButton; } set { _showGoButton = value; } }

		///<summary>
		///Gets or sets buttons to the right, such as email, pdf, html, excel, etc.
		///</summary>
		private bool _showExportButtons = true;
		public bool ShowExportButtons { get { return _showExportButtons; } set { _showExportButtons = value; } }

		/// <summary>
		/// Gets or sets 'Back' button.
		/// </summary>
		private bool _showBackButton = true;
		public bool ShowBackButton { get { return _showBackButton; } set { _showBackButton = value; } }

		/// <summary>
		/// Gets or sets whether the control is on the report viewer page.
		/// </summary>
		private bool _isReportViewerControl = false;
		public bool IsReportViewerControl { get { return _isReportViewerControl; } set { _isReportViewerControl = value; } }

		/// <summary>
		/// Gets or sets administration settings button ('gear' icon).
		/// </summary>
		private bool _showAdminButton = true;
		public bool ShowAdminButton { get { return _showAdminButton; } set { _showAdminButton = value; } }

		/// <summary>
		/// Gets or sets 'New' button (create new report).
		/// </summary>
		private bool _showNewButton = true;
		public bool ShowNewButton { get { return _showNewButton; } set { _showNewButton = value; } }

		/// <summary>
		/// Gets or Sets type of 'New' button (if the 'New' button exists)
		/// </summary>
		private Teltera.AdHoc.ReportSetType _newButtonType = Teltera.AdHoc.ReportSetType.ReportDesigner;
		public Teltera.AdHoc.ReportSetType NewButtonType { get { return _newButtonType; } set { _newButtonType = value; } }


		/// <summary>
		/// Gets or sets 'Save' button.
		/// </summary>
		private bool _showSaveButton = true;
		public bool ShowSaveButton { get { return _showSaveButton; } set { _showSaveButton = value; } }

		/// <summary>
		/// Gets or sets whether the SaveAs Button Caption is altered.
		/// </summary>
		private string _alterSaveAsButtonCaption = "";
		public string AlterSaveAsButtonCaption { get { return _alterSaveAsButtonCaption; } set { _alterSaveAsButtonCaption = value; } }

		/// <summary>
		/// Gets or sets 'SaveAs' button.
		/// </summary>
		private bool _showSaveAsButton = true;
		public bool ShowSaveAsButton { get { return _showSaveAsButton; } set { _showSaveAsButton = value; } }

		/// <summary>
		/// Gets or sets whether split the toolbar to two lines
		/// </summary>
		private bool _splitLines = false;
		public bool SplitLine { get { return _splitLines; } set { _splitLines = value; } }

		/// <summary>
		/// Gets or sets whether show add report button.
		/// </summary>
		private bool _showAddReportButton = false;
		public bool ShowAddReportButton { get { return _showAddReportButton; } set { _showAddReportButton = value; } }

		/// <summary>
		/// Provides access to the toolbar object.
		/// </summary>
		internal Toolbar toolbar = new Toolbar();
		/// <summary>
		/// Second toolbar for the right-hand items; a separate Toolbar when SplitLine is true,
		/// otherwise the same instance as toolbar, so every item lands on one line.
		/// </summary>
		internal Toolbar Toolbar2;

		/// <summary>
		/// Items added through this property before CreateChildControls runs share the collection
		/// that CreateChildControls appends to.
		/// </summary>
		public Toolbar Toolbar { get { return toolbar; } }

		/// <summary>
		/// Provides access to individual items of the toolbar.
		/// </summary>
		public ToolbarItemsCollection Items { get { return toolbar.Items; } }


		/// <summary>
		/// Provides initial initialization
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInit(System.EventArgs e)
		{
			// Routes toolbar-level clicks to the shared handler; save buttons reach the same
			// handler through their anchors instead.
			toolbar.ButtonClick += new EventHandler(TelteraToolbarButtonClick);

			//
			// We should "force" creation of the children controls, since variables are ShowGotButton/ShowBackButton
			// are not initialized at the Load() stage. Some child controls are created inside the OnLoad, due to
			// AfterAccessCheck implementation. Since we are creating child controls at OnInit stage, we need to
			// create update children controls (added to the Controls collection at OnInit) and at the parent.
			//
			EnsureChildControls();
		}

		/// <summary>
		/// Cuts a URL at its first '?' and then at its first '&amp;', leaving only the path; for
		/// example "Designer.aspx?rn=A&amp;x=1" becomes "Designer.aspx". The path must not be null,
		/// because Contains is called on it directly.
		/// </summary>
		private static string GetAbsolutePath(string path)
		{
			string ret = path;
			if (ret.Contains("?")) ret = ret.Substring(0, ret.IndexOf('?'));
			if (ret.Contains("&")) ret = ret.Substring(0, ret.IndexOf("&"));
			return ret;
		}

		internal static string GetAction()
		{
			// The current page is matched against the dashboard designer, then the report viewer,
			// using case-insensitive substring tests in both directions, so a relative setting
			// still matches a longer absolute request path. Anything else falls back to the report
			// designer.
			string currentModule = HttpContext.Current.Request.Url.AbsolutePath;
			string dashBoard = GetAbsolutePath(AdHocSettings.DashboardDesignerUrl);
			string reportDesigner = GetAbsolutePath(AdHocSettings.ReportDesignerUrl);
			string reportViewer = GetAbsolutePath(AdHocSettings.ReportViewer);

			if (currentModule.IndexOf(dashBoard, System.StringComparison.OrdinalIgnoreCase) >= 0 || dashBoard.IndexOf(currentModule, StringComparison.OrdinalIgnoreCase) >= 0)
				currentModule = dashBoard;
			else if (currentModule.IndexOf(reportViewer, System.StringComparison.OrdinalIgnoreCase) >= 0 || reportViewer.IndexOf(currentModule, StringComparison.OrdinalIgnoreCase) >= 0)
				currentModule = reportViewer;
			else
				currentModule = reportDesigner;

			return GetAction(currentModule);
		}

		/// <summary>
		/// Rebuilds the current query string onto target, dropping report-specific keys so the new
		/// URL does not carry the old report name, tab or clear flag. Each kept pair ends with the
		/// separator, so callers can append further parameters directly. With delimiter "?",
		/// separator "&amp;" and query "rn=X&amp;a=1", target "Designer.aspx" gives
		/// "Designer.aspx?a=1&amp;". An empty query gives just the path and delimiter.
		/// </summary>
		internal static string GetAction(string target)
		{
			StringBuilder qs = new StringBuilder();
			foreach (string key in HttpContext.Current.Request.QueryString.Keys)
			{
				if (key != "rn" && key != "tab" && key != "clear" && key != "reportExists" && key != "rid")
#pragma warning disable 618
                    qs.AppendFormat("{0}={1}{2}", HttpUtility.UrlEncode(key), HttpUtility.UrlEncode(HttpContext.Current.Request.QueryString[key]), AdHocSettings.UrlParametersSeparator);
#pragma warning restore 618
            }
			// The target is stripped of its own query before the current one is appended, so
			// parameters are not duplicated.
			string action = GetAbsolutePath(target);
			action += AdHocSettings.UrlParametersDelimiter;
			if (qs.Length != 0)
				action += qs;
			return action;
		}

		/// <summary>
		/// Adds one button per configured output generator; leftOnly picks generators flagged
		/// LeftPart. CreateChildControls calls it with true for the left toolbar and, when exports
		/// are shown, with false for toolbar2, so each generator appears at most once.
		/// </summary>
		private void AddOutputTypes(Teltera.Web.UI.ToolbarItemsCollection items, HtmlForm form, bool leftOnly)
		{
			// When a logo image exists it is registered with the response server, and its token is
			// later used to show that image in place of an export when watermarked exports are
			// disabled.
			System.Drawing.Image image = Report.GenerateLogoImage(false, false);
			string imgTokem = null;
			if (image != null)
			{
				imgTokem = Teltera.AdHoc.ResponseServer.Add(new ImageContentGenerator(image));
			}

			bool isDashboardDesigner = AdHocContext.CurrentReportSet.ReportSetType == ReportSetType.DashboardDesigner;
			// The reader lock guards the shared output type collection while it is cloned and
			// read; the finally block releases it even if creating a button throws.
			Teltera.AdHoc.ReportOutputGeneratorCollection.Locker.AcquireReaderLock(int.MaxValue);
			try
			{
			ReportOutputGeneratorCollection generatorCollection = Teltera.AdHoc.Utility.Clone(AdHocSettings.OutputTypes);
			foreach (string key in generatorCollection)
			{
				// On mobile devices every output type is skipped, so no export buttons are added
				// there.
				if (Utility.IsMobileDevice) continue;
				// CSV and BULKCSV are mutually exclusive, and UseBulkCSV picks which one can
				// appear.
				if (key == "CSV" && AdHocSettings.UseBulkCSV) continue;
				if (key == "BULKCSV" && !AdHocSettings.UseBulkCSV) continue;
				// Reports limited to CSV output offer only the CSV, bulk CSV, XML and SQL outputs.
				if (AdHocContext.CurrentReportSet.CsvOnly && (key != "CSV" && key != "BULKCSV" && key != "XML" && key != "SQL")) continue;

				ReportOutputGenerator generator = generatorCollection[key];

				if (leftOnly && !generator.LeftPart) continue;
				if (!leftOnly && generator.LeftPart) continue;
				if (!generator.ShowInToolbar || generator.Hidden) continue;
				if (IsReportViewerControl && !generator.ShowInExplorer) continue;
				if (key == "PDF" && isDashboardDesigner && AdHocSettings.PdfPrintMode == PdfMode.Client) continue;
				if (key == "XLS(MIME)" && !AdHocSettings.ShowXLSButton) continue;
				if (key == "DOC" && !AdHocSettings.ShowDOCButton) continue;
				if (key == "CSV" && !AdHocSettings.ShowCSVButton) continue;
				if (key == "HTML" && !AdHocSettings.ShowHtmlButton) continue;
				if (key == "PDF" && !AdHocSettings.ShowPDFButton) continue;
				if (key == "SQL" && !AdHocSettings.ShowSqlOutputIcon) continue;
				if (key == "RDL" && !AdHocSettings.ShowRdlOutputIcon) continue;
				if (key == "ODT" && !AdHocSettings.ShowOpenOfficeButton) continue;

				bool isHtmlReport = key == "HTMLREPORT";
				// Most outputs are requested as "output=KEY" from the response server; the HTML
				// report instead asks for the printable HTML report page.
				string type = "output=" + key;
				if (isHtmlReport)
					type = "p=htmlreport&print=1";
				if (key == "PDF" && !AdHocSettings.ShowPDFButton) continue;
				if (key == "HTMLREPORT" && !AdHocSettings.ShowHtmlButton) continue;

				AdHocToolbarButton htmlButton = new AdHocToolbarButton();
				htmlButton.ToolTip = generator.ToolTip;
#pragma warning disable 618 
				// Frame redirects are loaded into the hidden reportFrame iframe by
				// TelteraToolbarButtonClick after a postback; the HRef assignments below replace
				// that postback path in two cases.
				htmlButton.RedirectMethod = RedirectMethod.Frame;
#pragma warning restore 618
				htmlButton.RedirectUrl = AdHocSettings.ResponseServerWithDelimiter + type;
				htmlButton.ImageUrl = generator.ImageUrl;
				htmlButton.Text = generator.ToolbarText;

				items.Add(key + "Button", htmlButton);
				if (generator.ShowSeparator)
				{
					ToolbarSeparator separator = new ToolbarSeparator();
					separator.ID = "Sep_" + key;
					toolbar.AddItem(separator);
				}

				if (!AdHocSettings.ShowWatermarkedExports && imgTokem != null)
				{
					// With watermarked exports disabled and a logo present, the button shows the
					// logo image popup instead of exporting and does not post back.
					htmlButton.HRef = string.Format("javascript:TB_ShowUnsupportedImagePopup('{0}')", AdHocSettings.ResponseServerWithDelimiter + "fid=" + imgTokem);
					htmlButton.AutoPostback = false;
				}
				else if (AdHocSettings.UseNonPostbackExport && form != null)
				{
					// Non-postback export runs in the browser. Pages whose license allows forms
					// use the newer modal dialog, and the HTML report opens in the same tab.
					htmlButton.AutoPostback = false;
					//HTML exports should be opened in the same browser tab
					string method = "responseServer.OpenUrlWithModalDialog";
					//test that new popups are available (same as GridLayout does):
					if (License.Current.FormsAllowed) method = "responseServer.OpenUrlWithModalDialogNew";
					if (isHtmlReport) method = "responseServer.OpenUrl";

					// The doubled braces survive the first Format as "{0}", "{1}" and "{2}", so
					// the second Format fills in the URL, the form's client ID and the target
					// frame. The frame is left empty for the HTML report.
					string fString = string.Format("javascript:ExtendReportExport({0},'{{0}}','{{1}}','{{2}}');", method);
					htmlButton.HRef = string.Format(fString, htmlButton.RedirectUrl, form.ClientID, isHtmlReport ? "" : "reportFrame");
				} 
			}

			}
			finally
			{
				Teltera.AdHoc.ReportOutputGeneratorCollection.Locker.ReleaseReaderLock();
			}
        }

        /// <summary>
        /// Removes every item whose key, text or tooltip contains the given string, ignoring case.
        /// RemoveButton("save") removes "SaveButton", "SaveAsButton" and "SaveAsRdl". The loop runs
        /// backwards so a removal never shifts items that have not been checked yet.
        /// </summary>
        public void RemoveButton(string button)
        {
            string key = button.ToLowerInvariant();
            for (int i = Items.Count - 1; i > -1; i--)
            {
                bool remove = false;
                string name = Items[i].Key as string;
                // Only ToolbarButton items are tested on text and tooltip; separators and other
                // items can match only by key.
                if (!string.IsNullOrEmpty(name) && name.ToLowerInvariant().Contains(key))
                {
                    remove = true;
                }
                else
                {
                    ToolbarButton toolButton = Items[i].Value as ToolbarButton;
                    if (toolButton != null)
                    {
                        remove = ((!string.IsNullOrEmpty(toolButton.Text) && toolButton.Text.ToLowerInvariant().Contains(key)) ||
                            (!string.IsNullOrEmpty(toolButton.ToolTip) && toolButton.ToolTip.ToLowerInvariant().Contains(key)));
                    }
                }
                if (remove) Items.Remove(Items[i].Key as string);
            }
        }

		/// <summary>
		/// Creates child controls.
		/// </summary>
		protected override void CreateChildControls()
		{
#pragma warning disable 618
            // Hidden iframe that receives frame-redirected exports. Its id comes from
            // ReportFrameID and its name is the literal "reportFrame", which the non-postback
            // export script also targets.
            LiteralControl responseServer = new LiteralControl(string.Format(
				"<iframe style='DISPLAY: none' name='reportFrame' id='{1}' width='0' height='0' src='{0}'></iframe>",
				AdHocSettings.ResponseServerWithDelimiter + "p=BLANK" + RequestToolkit.GetPidParameterWithDelimiterCached("izpid"),
				ReportFrameID));
			this.Controls.Add(responseServer);
#pragma warning restore 618

            // Hidden field holding the current report name, which the save prompt scripts read by
            // this ID; it must be set before the PreRender handlers use it.
            _savedReportNameField = this.ID + "_SavedReportName";
			string currentReportName = Teltera.AdHoc.Utility.ReportName ?? "";
			// Spaces become '+', and the loop then collapses doubled backslashes until none
			// remain. For example, "a\\\\b" becomes "a\\b" and then "a\b".
			currentReportName = currentReportName.Replace(" ", "+");
			string notEscaped;
			for (notEscaped = currentReportName.Replace(@"\\", @"\"); notEscaped != currentReportName; currentReportName = notEscaped, notEscaped = currentReportName.Replace(@"\\", @"\"));

			Teltera.AdHoc.Utility.RegisterHiddenField(this, _savedReportNameField, currentReportName);

			//let's try to get original page, where this report is linked to. (Users can save it to local file and open it from any location, in such case we will use default 'back' url, that was defined in the Settings).
			string referrer;
			// On the first request the back target is the HTTP referrer. If the referrer is this
			// same page, ignoring the query, the stored GoBackPage is used instead. On postback
			// the value comes from the hidden GoBackPage field registered below.
			if (!Utility.PageIsPostBack(Page))
			{
				//This is the first report run
				referrer = Page.Request.ServerVariables["HTTP_REFERER"];
				if (referrer != null && Page.Request.Url.AbsoluteUri.Split('?')[0] == referrer.Split('?')[0])
				{
					referrer = global::AdHoc.DataStorage.StorageUtility.GetStringValue("GoBackPage");
				}
			}
			else referrer = Page.Request.Params["GoBackPage"]; //this is a report form post back, get the referrer from URL.

			ToolbarButton backButton = null;
			ToolbarSeparator backSeparator = null;
			ToolbarSeparator separator = null;


			if (!string.IsNullOrEmpty(referrer) && AdHocSettings.ShowBackButton && this.ShowBackButton)
			{
				// Stored both as a hidden field, for the next postback, and in storage, for a
				// later first load whose referrer is this page.
				Utility.RegisterHiddenField(this, "GoBackPage", referrer);
				AdHocContext.Storage["GoBackPage"] = referrer;
				backButton = new ToolbarButton(ManagedResources.Instance["Back"], false);
				backButton.ToolTip = ManagedResources.Instance["GoBack"];
				backButton.HRef = string.Format("javascript:window.open('{0}', '_self')", Utility.ReportNameToInternalJavascriptName(referrer));
				backButton.ImageUrl = Utility.GetImageUrl("back.gif");
				toolbar.Items.Add("BackButton", backButton);
				backSeparator = new ToolbarSeparator();
				backSeparator.ID = "Sep1";
				toolbar.Items.Add("backSeparator", backSeparator);
			}

			//Report List button.
			ToolbarButton reportListButton = new ToolbarButton();
			reportListButton.AutoPostback = false;
			if (AdHocSettings.ChangParentUrlWhenRedirect && !string.IsNullOrEmpty(AdHocSettings.ParentReportListUrl))
			{
				reportListButton.Target = "_parent";
				reportListButton.HRef = Utility.AppendIzPidParameter(AdHocSettings.ParentReportListUrl);
			}
			else
				reportListButton.HRef = Utility.AppendIzPidParameter(AdHocSettings.ReportList);
			reportListButton.ID = "ReportListButton";
			reportListButton.Text = ManagedResources.Instance["ReportList"];
			reportListButton.ToolTip = ManagedResources.Instance["ReportList"];
			reportListButton.ImageUrl = Utility.GetImageUrl("reportlist.gif");
			ToolbarSeparator reportListSep = new ToolbarSeparator();
			reportListSep.ID = "ReportListSep";
			// The Report List button is added only when a non-blank link was resolved, which
			// happens only if the configured URLs are non-empty.
			if (!string.IsNullOrEmpty(reportListButton.HRef) && !string.IsNullOrEmpty(reportListButton.HRef.Trim()))
			{
				toolbar.Items.Add("ReportListButton", reportListButton);
				toolbar.AddItem(reportListSep);
			}

			HtmlForm form = Utility.FindForm(Page);

			///New button.
			if (ShowNewButton && AdHocSettings.ShowNewButton)
			{
				_newButton = new ToolbarButton();
				_newButton.Text = ManagedResources.Instance["New"];
				_newButton.ToolTip = NewButtonType == Teltera.AdHoc.ReportSetType.ReportDesigner ? ManagedResources.Instance["CreateNewReport"] : ManagedResources.Instance["CreateNewDashboard"];
				_newButton.AutoPostback = false;
				string url = AdHocSettings.DashboardDesignerUrl;
				if (NewButtonType == Teltera.AdHoc.ReportSetType.ReportDesigner)
				{
					url = AdHocSettings.ChangParentUrlWhenRedirect && !string.IsNullOrEmpty(AdHocSettings.ParentReportDesignerUrl) ? AdHocSettings.ParentReportDesignerUrl : AdHocSettings.ReportDesignerUrl;
				}
				// GetAction removes the current rn, tab and clear values, so the new report starts
				// clean with clear=1 and opens on the Data Sources tab.
				_newButton.HRef = Utility.AppendIzPidParameter(GetAction(url) + "clear=1" + AdHocSettings.UrlParametersSeparator + "tab=Data+Sources");
				if (AdHocSettings.ChangParentUrlWhenRedirect && !string.IsNullOrEmpty(AdHocSettings.ParentReportDesignerUrl)) _newButton.Target = "_parent";
				toolbar.Items.Add("NewButton", _newButton);
			}

			///Save button.
			Teltera.AdHoc.ReportSet rs = AdHocContext.CurrentReportSet;
			// A report with an empty owner counts as nobody's. Saving is blocked when another
			// user's read-only report is opened by a non-admin, when a global report is opened by
			// a non-global-admin, or when the report uses hidden columns.
			bool reportByOtherUser = (rs.UserName != "") && (rs.UserName != AdHocSettings.CurrentUserName);
			bool isReadOnlyByOtherUser = rs.ReadOnly && !AdHocSettings.CurrentUserIsAdmin && reportByOtherUser;
			bool isProhibitedToUpdate = rs.Global && !AdHocSettings.CurrentUserIsGlobalAdministrator;

			_saveButtonAtMvcPressed = false;
			if (AdHocSettings.IsMVCApp)
			{
				// The posted flag is read first and then the hidden field is re-registered as "0",
				// so the replayed click in OnPreRender fires only for the request that set it.
				_saveButtonAtMvcPressed = System.Web.HttpContext.Current.Request.Params["AdHoc_SaveOrSaveAsButtonPressed"] == "1";
				Utility.RegisterHiddenField(this, "AdHoc_SaveOrSaveAsButtonPressed", "0");
			}

			if (AdHocSettings.ShowSaveControls && form != null && ShowSaveButton)
			{
				_saveButton = new ToolbarButton(ManagedResources.Instance["Save"], false);
				_saveButton.Enabled = !isReadOnlyByOtherUser && !isProhibitedToUpdate && !rs.UsesHiddenColumns;
				_saveButton.ToolTip = ManagedResources.Instance["SaveReport"];
                // The PreRender handlers build the client-side prompt link; the anchors'
                // ServerClick handlers receive the postback that the prompt triggers.
                _saveButton.PreRender += new EventHandler(SaveButtonPreRender);
                _saveButton.titleAnchor.ServerClick += new System.EventHandler(SaveButtonButtonClick);
                _saveButton.imageAnchor.ServerClick += new System.EventHandler(SaveButtonButtonClick);
				toolbar.Items.Add("SaveButton", _saveButton);

				// An already named report is saved through Save As only, unless overwriting is
				// allowed.
				if (!String.IsNullOrEmpty(currentReportName) && !AdHocSettings.AllowOverwritingReports)
				{
					_saveButton.Visible = false;
				}
			}

			///SaveAs button
			if (form != null && AdHocSettings.ShowSaveControls && AdHocSettings.ShowSaveAsToolbarButton && ShowSaveAsButton)
			{
				_saveAsButton = String.IsNullOrEmpty(_alterSaveAsButtonCaption) ? new ToolbarButton(ManagedResources.Instance["SaveAs"], false) : new ToolbarButton(_alterSaveAsButtonCaption, false);
				_saveAsButton.ToolTip = ManagedResources.Instance["SaveReportAs"];
                _saveAsButton.PreRender += new EventHandler(SaveAsButtonPreRender);
                _saveAsButton.titleAnchor.ServerClick += new System.EventHandler(SaveButtonButtonClick);
                _saveAsButton.imageAnchor.ServerClick += new System.EventHandler(SaveButtonButtonClick);
				toolbar.Items.Add("SaveAsButton", _saveAsButton);
			}


            AddOutputTypes(toolbar.Items, form, true);

            if (ShowAddReportButton)
            {
                this._addReportButton = new ToolbarButton();
                this._addReportButton.AutoPostback = false;
                this._addReportButton.Text = ManagedResources.Instance["Add"];
                this._addReportButton.ImageUrl = Utility.GetImageUrl("addreport.gif");
                separator = new ToolbarSeparator();
                separator.ID = "AddReportSeparator";
                toolbar.Items.Add("AddReportSeparator", separator);
                toolbar.Items.Add("AddReportButton", this._addReportButton);
            }

			///Save as rdl
			if (form != null && AdHocSettings.ShowSaveControls && AdHocSettings.ShowSaveRdlToolbarButton)
			{
				_saveAsRdlButton = new ToolbarButton(ManagedResources.Instance["SaveAsRDL"], false);
				_saveAsRdlButton.ToolTip = ManagedResources.Instance["SaveAsRDL"];
				_saveAsRdlButton.HRef = "javascript:TB_SaveReportRDL();";
				toolbar.Items.Add("SaveAsRdl", _saveAsRdlButton);
				separator = new ToolbarSeparator();
				separator.ID = "SaveAsRdlSep";
				toolbar.Items.Add("Sep2", separator);
			}


			Toolbar toolbar2;

			// With SplitLine, the first toolbar is added to Controls now, so it renders above
			// toolbar2, which is added at the end.
			if (SplitLine)
			{
				toolbar.ID = "tb0";
				this.Controls.Add(toolbar);

				this.Toolbar2 = toolbar2 = new Toolbar();
			}
			else
			{
				this.Toolbar2 = toolbar2 = toolbar;
			}

			_webReportButton = new AdHocToolbarButton();
			if (AdHocSettings.ShowGoButton && ShowGoButton)
			{
				_webReportButton.Text = ManagedResources.Instance["GO"];
				_webReportButton.ToolTip = ManagedResources.Instance["RunReportInTheReportViewerInANewBrowserWindow"];
				// Without a friendly rn value in the request, the viewer is opened on the HTML
				// report page; otherwise the current report name is passed in the URL.
				_webReportButton.RedirectUrl = AdHocSettings.ReportViewerWithDelimiter +
											   (Teltera.AdHoc.Utility.GetFriendlyRnValue(Page.Request) == null ?
													"p=htmlreport" : 
													AdHocSettings.ReportNameParameterName + Utility.ReportNameToWebName(currentReportName));
				_webReportButton.RedirectUrl = Utility.AppendIzPidParameter(_webReportButton.RedirectUrl);
				// In non-postback mode the viewer opens in a new window from the client; otherwise
				// the postback handler opens it through RedirectUrl.
				if (AdHocSettings.UseNonPostbackExport && form != null)
				{
					_webReportButton.AutoPostback = false;
					_webReportButton.HRef = string.Format("javascript:responseServer.OpenUrl('{0}', '{1}', '{2}');",
						Utility.ReportNameToInternalJavascriptName(_webReportButton.RedirectUrl), form.ClientID, "_blank");
				}
				toolbar2.Items.Add("WebReportButton", _webReportButton);
				if (!Utility.IsMobileDevice)
				{
					separator = new ToolbarSeparator();
					separator.ID = "Sep3";
					toolbar2.AddItem(separator);
				}
			}

			_eMailServerButton = new ToolbarButton();
			_eMailClientButton = new ToolbarButton();
			_eMailServerButton.ToolTip = ManagedResources.Instance["EMailReportFromServer"];
			_eMailClientButton.ToolTip = ManagedResources.Instance["EMailReportFromClient"];
			// Empty hidden field that the postback email script fills with the address, and that
			// the EMailServerButton case reads back.
			Utility.RegisterHiddenField(this, "TB_EMail", "");

			if (AdHocSettings.UseNonPostbackServerEmailing)
			{
				_eMailServerButton.AutoPostback = false;
				_eMailServerButton.HRef = string.Format("javascript:TB_EMailReportNoPostback('{0}');", Utility.ReportNameToInternalJavascriptName(currentReportName));
				// Registers SendEmail(NameValueCollection) as the response server's "sendEmail"
				// command, which the non-postback script calls.
				ResponseServer.SetServerCommand("sendEmail", SendEmail);
			}
			else
			{
				_eMailServerButton.AutoPostback = true;
				_eMailServerButton.HRef = string.Format("javascript:TB_EMailReportServer('{0}');", Utility.ReportNameToInternalJavascriptName(currentReportName));
			}

			_eMailClientButton.AutoPostback = false;

            // Body link is the full viewer URL for this report. Its '&' characters become "%26"
            // before URL encoding, so the link stays whole in the mail body.
            string rptWebViewer = AdHocSettings.ReportViewerWithDelimiterFull + AdHocSettings.ReportNameParameterName 
                + Utility.ReportNameToWebName(currentReportName);

            string refStr = String.Format(AdHocSettings.UrlParametersDelimiter + "subject={0}" + AdHocSettings.UrlParametersSeparator + "body={1}",
				string.Format(AdHocSettings.EmailSubjectFormatString, Utility.ReportNameToInternalJavascriptName(currentReportName).Replace("+", "%20")), 
                HttpUtility.UrlEncode(rptWebViewer.Replace("&", "%26")));

			// On mobile a plain mailto link is used, but only once the report has a name; an
			// unnamed report shows an alert instead.
			if (!Utility.IsMobileDevice)
				_eMailClientButton.HRef = string.Format("javascript:TB_EMailReport('{0}', '{1}');", Utility.ReportNameToInternalJavascriptName(currentReportName), refStr);
			else if (!string.IsNullOrEmpty(currentReportName))
                _eMailClientButton.HRef = string.Format("mailto:{0}", refStr);
			else
				_eMailClientButton.HRef = "javascript:alert('" + ManagedResources.Instance["jsYouMustSaveAReportBeforeItCanBeEmailed"] + "');";


			///Database diagram
			if (!string.IsNullOrEmpty(AdHocSettings.DatabaseDiagramImageUrl) && ShowExportButtons && AdHocSettings.ShowDatabaseDiagramIcon)
			{
				ToolbarButton databaseDiagramButton = new ToolbarButton();
				databaseDiagramButton.AutoPostback = false;
				databaseDiagramButton.HRef = string.Format("javascript:TB_ShowImagePopup('{0}')", AdHocSettings.DatabaseDiagramImageUrl);
				databaseDiagramButton.ToolTip = ManagedResources.Instance["DatabaseDiagram"];
				databaseDiagramButton.ID = "DatabaseDiagram";
				databaseDiagramButton.ImageUrl = Utility.GetImageUrl("classdiagramicon.gif");
				toolbar2.Items.Add("DatabaseDiagram", databaseDiagramButton);
			}

			///Publish RDL
			if (AdHocSettings.ShowPublishRdlButton && ShowExportButtons)
			{
				ToolbarButton publishRdlButton = new ToolbarButton();
				publishRdlButton.AutoPostback = false;
				publishRdlButton.HRef = string.Format("javascript:TB_PublishRdlNoPostback('{0}');", Utility.ReportNameToInternalJavascriptName(currentReportName));
				publishRdlButton.ToolTip = ManagedResources.Instance["PublishRdl"];
				publishRdlButton.ID = "PublishRdlButton";
				publishRdlButton.ImageUrl = Utility.GetImageUrl("rdl-publish.gif");
				toolbar2.Items.Add("PublishRdlButton", publishRdlButton);
				// Registers PublishRdl as the "publishRdl" command called by the button's script.
				ResponseServer.SetServerCommand("publishRdl", PublishRdl);
			}

			if (ShowExportButtons)
				AddOutputTypes(toolbar2.Items, form, false);
			// Sep4 starts hidden and is shown only when at least one email button follows it.
			separator = new ToolbarSeparator();
			separator.ID = "Sep4";
			toolbar2.AddItem(separator);

			separator.Visible = false;
			if (AdHocSettings.ShowServerEmailButton && ShowExportButtons)
			{
				toolbar2.Items.Add("EMailServerButton", _eMailServerButton);
				separator.Visible = true;
			}
			if (AdHocSettings.ShowClientEmailButton && ShowExportButtons)
			{
				toolbar2.Items.Add("EMailClientButton", _eMailClientButton);
				separator.Visible = true;
			}

			if (ShowAdminButton && AdHocSettings.ShowSettingsButton)
			{
				if ((AdHocSettings.ShowSettingsButtonForNonAdmins || AdHocSettings.CurrentUserIsAdmin) && !Utility.IsMobileDevice)
				{
					ToolbarButton adminButton = new ToolbarButton();
					adminButton.AutoPostback = false;
					adminButton.ToolTip = ManagedResources.Instance["AdHocAdministrativeSettings"];
					// Without a configured images path, the gear icon is served by the resources
					// provider.
					adminButton.ImageUrl = string.IsNullOrEmpty(AdHocSettings.ImagesPath) ? AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=gear.gif" : AdHocSettings.ImagesPath + "gear.gif";
					adminButton.HRef = AdHocSettings.ChangParentUrlWhenRedirect && !string.IsNullOrEmpty(AdHocSettings.ParentReportListUrl) ? AdHocSettings.ParentSettingsUrl : AdHocSettings.SettingsPageUrl;
					adminButton.HRef = Utility.AppendIzPidParameter(adminButton.HRef);
					adminButton.Target = "_blank";
					toolbar2.Items.Add("AdminButton", adminButton);
				}
			}

			// toolbar2 always gets ID "tb". With SplitLine the first toolbar is "tb0"; otherwise
			// both names refer to the same instance.
			toolbar2.ID = "tb";
			this.Controls.Add(toolbar2);
			if (backButton != null && ShowBackButton)
			{
				// Script that hides the back button and its separator when the page has an opener
				// window; backSeparator is always set together with backButton.
				this.Controls.Add(
					new LiteralControl(
						String.Format(@"
					<script type='text/javascript'>
						EBC_HideIfOpenerPresents('{0}');
						EBC_HideIfOpenerPresents('{1}');
					</script>", backButton.ClientID, backSeparator.ClientID)
					)
					);
			}
		}

		/// <summary>
		/// Walks up from the clicked anchor to the enclosing ToolbarItem, so the shared handler can
		/// switch on the button's ID. If none is found, null is passed and the handler returns
		/// without action.
		/// </summary>
		private void SaveButtonButtonClick(object sender, System.EventArgs e)
		{
			Control button = (Control)sender;
			while (button != null && !(button is ToolbarItem))
				button = button.Parent;

			TelteraToolbarButtonClick(button, e);
		}

		/// <summary>
		/// ID of the hidden report-name field; set in CreateChildControls and read by both
		/// PreRender handlers.
		/// </summary>
		private string _savedReportNameField;
		private void SaveButtonPreRender(object sender, EventArgs e)
		{
			HtmlForm form = Teltera.AdHoc.Utility.FindForm(Page);
			ToolbarButton saveButton = (ToolbarButton)sender;
            // "__report_name__" is a placeholder the client prompt replaces with the chosen name.
            // Apostrophes, raw and encoded, are escaped because the URL is embedded in a
            // single-quoted JavaScript string.
            string action = GetAction();
			action += AdHocSettings.ReportNameParameterName + "__report_name__";
			action = action.Replace("'", @"\'").Replace(@"%27", @"\%27");
            // The ServerClick handlers are detached at PreRender, after this request's postback
            // events have already been raised.
            saveButton.titleAnchor.ServerClick -= new System.EventHandler(SaveButtonButtonClick);
            saveButton.imageAnchor.ServerClick -= new System.EventHandler(SaveButtonButtonClick);
            bool reportByOtherUser = (Teltera.AdHoc.AdHocContext.CurrentReportSet.UserName != "") && (Teltera.AdHoc.AdHocContext.CurrentReportSet.UserName != Teltera.AdHoc.AdHocSettings.CurrentUserName);
			bool isReadOnlyByOtherUser = Teltera.AdHoc.AdHocContext.CurrentReportSet.ReadOnly && !Teltera.AdHoc.AdHocSettings.CurrentUserIsAdmin && reportByOtherUser;
            // Postback reference for the title anchor. The prompt runs it after the name is
            // entered, and Render registers the same anchor for event validation.
            string postBackEvent = Utility.GetPostBackClientEvent(saveButton.titleAnchor, "");
            // The fourth argument forces a new name when the settings require it or when the
            // report is another user's read-only one. The last argument is the inverse of
            // AllowCreateNewCategory.
            saveButton.HRef = String.Format("javascript:TB_PropmtReportName('{0}', '{1}', '{2}', {3}, '{4}', {5}, null, {6});", _savedReportNameField, form.ClientID, action, (AdHocSettings.ForceNewNameOnSave || isReadOnlyByOtherUser) ? "true" : "false", Utility.CorrectPostBackEvent(postBackEvent), AdHocSettings.ShowCategoryTextboxInSaveDialog ? "true" : "false", AdHocSettings.AllowCreateNewCategory ? "false" : "true");
		}

		private void SaveAsButtonPreRender(object sender, EventArgs e)
		{
			HtmlForm form = Teltera.AdHoc.Utility.FindForm(Page);
			ToolbarButton saveAsButton = (ToolbarButton)sender;
            string action = GetAction();
			action += AdHocSettings.ReportNameParameterName + "__report_name__";
			// On the viewer page the old report name travels as oldrn, so the save handler can
			// find the open report set and strip the parameter afterwards. The otrn placeholder is
			// always added.
			if (_isReportViewerControl)
				action += AdHocSettings.UrlParametersSeparator + "oldrn=__old_report_name__";
			action += AdHocSettings.UrlParametersSeparator + "otrn=__old_tplrep_name__";
			action = action.Replace("'", @"\'").Replace(@"%27", @"\%27");
            saveAsButton.titleAnchor.ServerClick -= new System.EventHandler(SaveButtonButtonClick);
            saveAsButton.imageAnchor.ServerClick -= new System.EventHandler(SaveButtonButtonClick);
            var postBackEvent = Utility.GetPostBackClientEvent(saveAsButton.titleAnchor, "");
            // Save As always passes "true" for forcing a new name.
            saveAsButton.HRef = String.Format("javascript:TB_PropmtReportName('{0}', '{1}', '{2}', {3}, '{4}', {5}, null, {6});", _savedReportNameField, form.ClientID, action, "true", Utility.CorrectPostBackEvent(postBackEvent), AdHocSettings.ShowCategoryTextboxInSaveDialog ? "true" : "false", AdHocSettings.AllowCreateNewCategory ? "false" : "true");
		}

		/// <summary>
		/// Script-triggered postbacks from the save anchors must pass event validation, and ASP.NET
		/// only accepts RegisterForEventValidation during Render, so it is done here before the
		/// base rendering.
		/// </summary>
		protected override void Render(System.Web.UI.HtmlTextWriter writer)
		{
            if (_saveButton != null)
            {
                Page.ClientScript.RegisterForEventValidation(_saveButton.titleAnchor.UniqueID, "");
            }
            if (_saveAsButton != null)
            {
                Page.ClientScript.RegisterForEventValidation(_saveAsButton.titleAnchor.UniqueID, "");
            }
            base.Render(writer);
		}

		protected override void OnPreRender(System.EventArgs e)
		{
			// In MVC apps the save click is replayed here from the posted flag. If no SaveButton
			// exists, the lookup gives null and the click handler does nothing.
			if (AdHocSettings.IsMVCApp && _saveButtonAtMvcPressed)
			{
				this.SaveButtonButtonClick(toolbar.Items["SaveButton"], e);
			}

			// Publishes the response server and resources provider URLs as global script variables
			// used by the toolbar's client functions.
			string sectionScript =
				"\r\n				<Script type='text/javascript'>" +
				"\r\n					responseServerWithDelimeter='" + AdHocSettings.ResponseServerWithDelimiter + "';" +
				"\r\n					resourcesProviderWithDelimeter='" + AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "';" +
				"\r\n				</Script>";
			this.Controls.Add(new LiteralControl(sectionScript));

			Teltera.AdHoc.Utility.RegisterResponseServerScript("AdHocToolbarNavigation");

			if (_newButton != null)
				_newButton.ImageUrl = Teltera.AdHoc.Utility.GetImageUrl("new.gif");

			if (_saveButton != null)
				_saveButton.ImageUrl = Teltera.AdHoc.Utility.GetImageUrl("save.gif");

			if (_saveAsButton != null)
				_saveAsButton.ImageUrl = Teltera.AdHoc.Utility.GetImageUrl("save.gif");

			if (_saveAsRdlButton != null)
				_saveAsRdlButton.ImageUrl = Teltera.AdHoc.Utility.GetImageUrl("save.gif");

			// Internet Explorer gets a different icon for the Go button than other browsers.
			_webReportButton.ImageUrl = Teltera.AdHoc.Utility.BrowserType == Teltera.AdHoc.BrowserType.IE ?
				Teltera.AdHoc.Utility.GetImageUrl("html.gif") : Teltera.AdHoc.Utility.GetImageUrl("html-firefox.gif");

			_eMailServerButton.ImageUrl = Utility.GetImageUrl("email.gif");
			_eMailClientButton.ImageUrl = Utility.GetImageUrl("email.gif");
		}

		/// <summary>
		/// Looks up a toolbar item by key in the first toolbar only; items added to a separate
		/// toolbar2 are not found here.
		/// </summary>
		public ToolbarItem this[string id]
		{
			get { return toolbar.Items[id]; }
		}

		/// <summary>
		/// Handles postbacks from toolbar buttons. Save and Save As persist the report, the server
		/// email button sends mail, and any AdHocToolbarButton with a RedirectUrl is then opened by
		/// a startup script.
		/// </summary>
		private void TelteraToolbarButtonClick(object sender, EventArgs ea)
		{
			ToolbarButton button = sender as ToolbarButton;
			if (button == null)
				return;

			string redirectUrl = null;
			RedirectMethod redirectMethod = RedirectMethod.Window;

			switch (button.ID)
			{
				case "SaveButton":
				case "SaveAsButton":
					string name = Teltera.AdHoc.Utility.ReportName;
					bool needsRestoring = false;
					// A string signature is stored when the report was last loaded or saved. Its
					// presence means the stored copy can be reloaded and compared to detect edits
					// by someone else.
					var oldSetSignature = Teltera.AdHoc.AdHocContext.CurrentReportSet.GetVolatileOption(StandardVolatileOption.MySignatureBeforeEdit);
					if (oldSetSignature is string)
					{
						Teltera.AdHoc.ReportSet rs = Teltera.AdHoc.AdHocSettings.AdHocConfig.LoadFilteredReportSet(new ReportInfo(name));
						if (rs != null)
						{
							if (rs.UsesHiddenColumns)
							{
								// A stored report that uses hidden columns is not saved. The break
								// leaves the switch, and since save buttons are not
								// AdHocToolbarButtons, the method then returns.
								Utility.RegisterStartupScript(this, "Prohibition", "<script type='text/javascript' language='javascript'>ReportingServices.showOk('" + ManagedResources.Instance["js_reportSetUsesHiddenColumns"] + "');</script>");
								break;
							}

							//Did someone else modify the report while it was editing on this account?
							string newSignature1, newSignature2;
							Teltera.AdHoc.FusionCache.ReportSetSignature(rs, "######", "######", out newSignature1, out newSignature2);
							if ((string)oldSetSignature != newSignature1)
							{
								needsRestoring = true;
							}
						}
					}
					bool forceSaveChangedReport = false;
					if (HttpContext.Current != null && HttpContext.Current.Request != null && HttpContext.Current.Request["forceSaveChangedReport"] == "yes")
					{
						//Yes, user confirms that overwriting other user's changes is OK.
						forceSaveChangedReport = true;
					}

					// Saves when there is no conflict, when the user confirmed an overwrite, or
					// when conflict messages are disabled; otherwise it asks for confirmation
					// first.
					if (!needsRestoring || forceSaveChangedReport || !AdHocSettings.ShowModifiedReportMessage)
					{
						// Both path separators are mapped to the configured category character.
						// With '|' configured, "Sales/Q1" becomes "Sales|Q1".
						if (AdHocSettings.CategoryCharacter != '/') name = name.Replace('/', AdHocSettings.CategoryCharacter);
						if (AdHocSettings.CategoryCharacter != '\\') name = name.Replace('\\', AdHocSettings.CategoryCharacter);
						if (!string.IsNullOrEmpty(name))
						{
							try
							{
								string url = string.Empty;

								// From the viewer's Save As, oldrn names the report set that is
								// open. Its parameters are removed from the current URL so a later
								// redirect does not carry them.
								string oldReportName = Page.Request["oldrn"];
								Teltera.AdHoc.ReportSet oldReportSet = null;
								if (!string.IsNullOrEmpty(oldReportName))
								{
									oldReportName = oldReportName.Replace(" ", "+");
									url = Page.Request.Url.ToString();
									url = url.Replace(string.Format(AdHocSettings.UrlParametersSeparator + "oldrn={0}", oldReportName), "").Replace(string.Format(AdHocSettings.UrlParametersSeparator + "otrn={0}", oldReportName), "");
									try
									{
										// Looks up the session copy of the old report. Any failure
										// is swallowed, and the current report set is used
										// instead.
										oldReportSet = AdHocContext.PeekReportSet((string.Format("CurrentReportSet{0}", Teltera.AdHoc.Toolkits.StringToolkit.UnifyReportName(oldReportName))));
									}
									catch { }
								}
								if (oldReportSet == null)
								{
									oldReportSet = AdHocContext.CurrentReportSet;
								}

								ReportInfo reportInfo = new ReportInfo(name);

								// The current set takes the new category and name before the old
								// set object is saved. When no old set was found, both refer to
								// the same object.
								AdHocContext.CurrentReportSet.ReportCategory = reportInfo.Category;
								AdHocContext.CurrentReportSet.ReportName = reportInfo.Name;

								if (!string.IsNullOrEmpty(Page.Request["otrn"]))
									oldReportSet.OldReportSetNameForForms = Page.Request["otrn"];

								// Flags a rename when the form's original name and the new name
								// differ after unification, which forms use to follow the report.
								if (!String.IsNullOrEmpty(oldReportSet.OldReportSetNameForForms) && !String.IsNullOrEmpty(name) && Teltera.AdHoc.Toolkits.StringToolkit.UnifyReportName(oldReportSet.OldReportSetNameForForms) != Teltera.AdHoc.Toolkits.StringToolkit.UnifyReportName(name))
									oldReportSet.NameChangedDuringSave = true;

								oldReportSet.ReportSetDesigner = DesignerType.ReportDesigner;
								AdHocSettings.AdHocConfig.SaveFilteredReportSetInternal(reportInfo, oldReportSet);

								//Store current signature of the report, so we can check if it was modified soon.
								string signature1, signature2;
								Teltera.AdHoc.FusionCache.ReportSetSignature(Teltera.AdHoc.AdHocContext.CurrentReportSet, "######", "######", out signature1, out signature2);
								// Stores the new signature so the next save can tell whether
								// someone else changed the report in between.
								AdHocContext.CurrentReportSet.SetVolatileOption(StandardVolatileOption.MySignatureBeforeEdit, signature1);


								// With report IDs enabled, the rn value in the URL is replaced by
								// the saved report's ID, so the reloaded page addresses the report
								// by ID.
								if (AdHocSettings.UseReportID && oldReportSet != null)
								{
									if (string.IsNullOrEmpty(url))
										url = Page.Request.Url.ToString();
									if (!string.IsNullOrEmpty(Page.Request["otrn"]))
										url = url.Replace(string.Format(AdHocSettings.UrlParametersSeparator + "otrn={0}", Page.Request["otrn"]), "");

									var value = Teltera.AdHoc.Utility.GetFriendlyRnValue(Page.Request);
									url = url.Replace(string.Format(AdHocSettings.ReportNameParameterName + "{0}", value.Replace(" ", "+")), string.Format(AdHocSettings.ReportNameParameterName + "{0}", Utility.ReportNameToWebName(oldReportSet.ReportID)));
								}

								if (!string.IsNullOrEmpty(AdHocSettings.SaveReportSetNextUrl))
								{
									string messageUrl = AdHocSettings.SaveReportSetNextUrl;
									// Appends rn with '?' or '&', depending on whether the next
									// URL already has a query.
									messageUrl += messageUrl.Contains("?") ? "&" : "?";
									messageUrl += "rn=";
									messageUrl += Teltera.AdHoc.Utility.ReportNameToWebName(name);

									Page.Response.Redirect(messageUrl);
								}
								else if (!string.IsNullOrEmpty(url))
								{
									// Other pages do not redirect after saving and simply
									// re-render with the saved report.
									if (IsReportViewerControl || AdHocSettings.UseReportID)
										Page.Response.Redirect(url);
								}
							}
							catch (InvalidReportException ex)
							{
								string errorMessage;
								if (!AdHocSettings.ShowDetailedSaveErrors)
								{
									errorMessage = "<script type='text/javascript'>ReportingServices.showOk('" +
										ManagedResources.Instance["CouldNotSaveThisReportBecauseItIsInvalid"] +
										 "');</script>";
								}
								else
								{
									// Apostrophes in the message become backticks so they cannot
									// end the JavaScript string.
									errorMessage = "<script type='text/javascript'>ReportingServices.showOk('" +
										ManagedResources.Instance["CouldNotSaveThisReportBecauseItIsInvalid"] +
										": " + ex.Message.Replace("'", "`") + "');</script>";
								}
								Teltera.AdHoc.Utility.RegisterStartupScript(this, "ErrorSavingReport",
										errorMessage);
							}
						}
					}
					else
					{
						// The confirmation sets the forceSaveChangedReport field to "yes" and
						// clicks the save anchor again, so the next postback skips this check.
						string warning = "<script type='text/javascript'>ReportingServices.showConfirm('ReportSet was changed on server side by another user while you were modifying it. Are you sure to overwrite those changes?', function(result) { if (result == jsResources.OK) { document.getElementById('forceSaveChangedReport').value='yes'; document.getElementById('" + (_saveButton.titleAnchor.ClientID) + "').click(); };});</script>";
						Teltera.AdHoc.Utility.RegisterStartupScript(this, "WarningSavingReport", warning);
					}
					break;

				case "EMailServerButton":
					// Postback emailing takes the address from the hidden TB_EMail field and sends
					// the report by its current name.
					SendEmail(Page.Request.Params["TB_EMail"], Teltera.AdHoc.Utility.ReportName);
					break;
			}

			AdHocToolbarButton adHocButton = button as AdHocToolbarButton;
			if (adHocButton != null)
			{
				redirectUrl = adHocButton.RedirectUrl;
				redirectMethod = adHocButton.RedirectMethod;
			}

			// Only AdHocToolbarButtons carry a RedirectUrl, so other buttons stop here.
			if (redirectUrl == null)
				return;

			switch (redirectMethod)
			{
				case RedirectMethod.Window:
					Utility.RegisterStartupScript(this, "AdHocToolbarNavigation:" + this.ClientID,
						string.Format("<script type='text/javascript' language='JavaScript'>window.open('{0}', '_blank');</script>",
						redirectUrl));
					break;
				case RedirectMethod.Frame:
					// Frame redirects load the URL into the hidden report iframe, which suits
					// downloads that should not open a window.
					Utility.RegisterStartupScript(this, "CSV_Click" + this.ClientID,
						String.Format("<script type='text/javascript' langauge='javascript'>document.getElementById('{0}').src='{1}';</script>", ReportFrameID, redirectUrl));
					break;
			}

		}

		/// <summary>
		/// Must match the id of the iframe built in CreateChildControls, which the Frame redirect
		/// script looks up.
		/// </summary>
		private const string ReportFrameID = "reportFrame";

		#region InternalMethods

		#region Email

		/// <summary>
		/// Entry point for the "sendEmail" server command; reads the "address" and "reportName"
		/// parameters.
		/// </summary>
		public static void SendEmail(NameValueCollection param)
		{
			SendEmail(param["address"], param["reportName"]);
		}

		private static void SendEmail(string eMailAddress, string reportName)
		{
			// Does nothing when the address or report name is empty.
			if (string.IsNullOrEmpty(eMailAddress) || string.IsNullOrEmpty(reportName)) return;

			Teltera.AdHoc.ReportSet r = Teltera.AdHoc.AdHocContext.CurrentReportSet;
			// The stored report is loaded by name when emailing without postback, when no report
			// has any fields, or when the current set is invalid, so unsaved edits are not sent.
			if (AdHocSettings.UseNonPostbackServerEmailing || r.Reports.All.All(rep => rep.Fields.Count <= 0) || !r.IsValid)
			{
				//new in 6.3: CurrentReportSet could be already modified by the user! We should not allow user to email a not-yet-saved report. 
				//We have the report name in postback data, so we can always restore it from the storage.
				r = Teltera.AdHoc.AdHocSettings.AdHocConfig.LoadFilteredReportSet(reportName);
			}
			// Builds the message with the scheduler output type chosen by ServerEmailFormat, then
			// sets the subject from the format string and the sender from settings.
			MailMessage message = Teltera.AdHoc.AdHocSettings.SchedulerOutputTypes[Teltera.AdHoc.AdHocSettings.ServerEmailFormat].GenerateMessage(r, r.IsDashBoard);
			message.Subject = string.Format(Teltera.AdHoc.AdHocSettings.EmailSubjectFormatString, reportName);
			message.From = new System.Net.Mail.MailAddress(AdHocSettings.EmailFromAddress);
			Teltera.AdHoc.Utility.SendEmailEx(new SmtpClient(AdHocSettings.SmtpServer), eMailAddress, message, AdHocSettings.SmtpSecureConnection, AdHocSettings.SmtpPort);
		}

		#endregion Email

		#region PublishRdl

		/// <summary>
		/// Creates or overwrites a report of the given name in the folder on the Reporting Services
		/// server, using the current report set's RDL encoded as UTF-8. Nothing happens when
		/// reportName is empty, and an empty folderName targets the root "/".
		/// </summary>
		private static void PublishRdl(NameValueCollection param)
		{
			string reportName = param["reportName"];
			string folderName = param["folderName"];

			if (!String.IsNullOrEmpty(reportName))
			{
				ReportingService2005 rs = new ReportingService2005();
				// Authenticates to the report server with the process's default credentials.
				rs.Credentials = CredentialCache.DefaultCredentials;
				rs.Url = AdHocSettings.ReportingService2005Url;
				string rdlWithDescription = AdHocContext.CurrentReportSet.WriteRdl();
				Byte[] byteArray = Encoding.UTF8.GetBytes(rdlWithDescription);
				rs.CreateReport(reportName, "/" + folderName, true, byteArray, null);
			}
		}
		#endregion
		#endregion
	}
}
