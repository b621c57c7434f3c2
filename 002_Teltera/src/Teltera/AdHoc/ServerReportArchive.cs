/*
 * Renders a saved-reports panel for the ad hoc designer. It shows a report list or a drop-down of
 * saved reports, a name box with a save button, and a row for saving the current report as a
 * database view. OnInit builds the designer URLs from the current query string, then creates and
 * fills the saved-reports control. CreateChildControls lays the controls out in a table.
 * OnPreRender writes the client globals and the onclick and onchange handlers used by the SRA_
 * script functions. SaveReport drops the cached ReportRecords so the drop-down is refilled from
 * fresh data.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Drawing;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Teltera.AdHoc.Database;

namespace Teltera.AdHoc
{
	[System.ComponentModel.ToolboxItem(false)]
	public class ServerReportArchive : Teltera.Web.UI.AdHocControl, INamingContainer
	{
    #region Inner fields

    private readonly TextBox _reportNameTextBox = new TextBox();
    private readonly HtmlButton _saveReport = new HtmlButton();
    private readonly TextBox _viewNameTextBox = new TextBox();
    private readonly Button _saveAsViewButton = new Button();
    private readonly Label _errorMessage = new Label();
    private readonly string _viewsList = string.Empty;
    private readonly string _error = string.Empty;
    /// <summary>
    /// All three must be true for the name box and save button row to be built: this flag,
    /// ShowSaveControls and ShowSaveControlsInReportsTab.
    /// </summary>
    public bool AllowSaving = true;

    private string _title;
    
    /// <summary>
    /// When true, CreateChildControls adds no table, so none of these controls appear, although
    /// OnInit still creates and wires them.
    /// </summary>
    internal bool HideReportList = false;

    private Teltera.Web.UI.ReportDesigner _queryBuilder;

    private Control _savedReports;

    private AdHocConfig _adHocConfig;
    private Dictionary<ReportInfo, ReportSet> _reportRecords;

    /// <summary>
    /// Designer URL followed by the current query string without rn, tab, clear and reportExists;
    /// set in OnInit and passed to SRA_ReportSelect.
    /// </summary>
    private string _designReportUrl = null;
    /// <summary>
    /// Passed to SRA_SaveReportClick. It is the bare designer URL when no other query parameters
    /// remain; otherwise it is _designReportUrl with one more separator appended.
    /// </summary>
    private string _newAction;

    private bool _allowSaveAsView = false;

    /// <summary>
    /// Boxed bool so that null can mean "not set"; ListMode then falls back to the global
    /// ShowReportsListAsDropDown setting.
    /// </summary>
    private object _listMode;

    #endregion
    #region Public fields

    public string Title
    {
      get { return _title; }
      set { _title = value; }
    }

    [System.ComponentModel.Browsable(false)]
    public Teltera.Web.UI.ReportDesigner QueryBuilder
    {
      get { return _queryBuilder; }
      set { _queryBuilder = value; }
    }

    public bool AllowSaveAsView
    {
      get { return _allowSaveAsView; }
      set { _allowSaveAsView = value; }
    }

    /// <summary>
    /// True builds a ReportList and false a DropDownList; it must be set before OnInit, because
    /// InitSavedReportsControl reads it there.
    /// </summary>
    public bool ListMode
    {
      get
      {
        if (_listMode == null)
          return !AdHocSettings.ShowReportsListAsDropDown;
        else
          return (bool)_listMode;
      }
      set
      {
        _listMode = value;
      }
    }
    [System.ComponentModel.Browsable(false)]
    public AdHocConfig AdHocConfig
    {
      // Falls back to the global configuration on first read unless a value was assigned, and
      // keeps it afterwards.
      get { return _adHocConfig ?? (_adHocConfig = AdHocSettings.AdHocConfig); }
      set { _adHocConfig = value; }
    }
      
    /// <summary>
    /// The filtered dictionary is cached after the first successful load, and SaveReport clears the
    /// cache to force a reload. With no config, or when loading throws, an empty dictionary is
    /// returned and nothing is cached, so the next read tries again.
    /// </summary>
    public Dictionary<ReportInfo, ReportSet> ReportRecords
    {
      get
      {
        if (AdHocConfig != null)
        {
          try
          {
            return _reportRecords ?? (_reportRecords = AdHocConfig.FilteredListReportsDictionary());
          }catch
          {
            return new Dictionary<ReportInfo, ReportSet>();
          }
        }
        return new Dictionary<ReportInfo, ReportSet>();
      }
      set { _reportRecords = value; }
    }

    #endregion
    #region Protected methods

    protected override void OnInit(EventArgs e)
    {
      base.OnInit(e);

      System.Text.StringBuilder sb = new System.Text.StringBuilder();
      // Copies each query pair as key=value plus the separator, skipping the four keys that
      // describe the current report or tab, so that links keep the other parameters; ?rn=A&x=1
      // yields "x=1" followed by one separator.
      foreach (string qsKey in System.Web.HttpContext.Current.Request.QueryString.Keys)
      {
        if (qsKey != "rn" && qsKey != "tab" && qsKey != "clear" && qsKey != "reportExists")
          sb.AppendFormat("{0}={1}" + AdHocSettings.UrlParametersSeparator, qsKey, System.Web.HttpContext.Current.Request.QueryString[qsKey]);
      }

      _designReportUrl = AdHocSettings.ReportDesignerUrlWithDelimiter + sb;

      if (sb.Length == 0)
        _newAction = AdHocSettings.ReportDesignerUrlWithDelimiter;
      else
        _newAction = _designReportUrl + AdHocSettings.UrlParametersSeparator;

      // Must run before FillSavedReportsControl, which fills the control only when it is a
      // DropDownList.
      InitSavedReportsControl();
      FillSavedReportsControl();

      _reportNameTextBox.ID = "ReportName";
      _reportNameTextBox.Width = 200;

      _saveReport.InnerText = ManagedResources.Instance["SaveReport"];
      _saveReport.ID = "saveReport";
      // ServerClick fires only on a postback raised through this button; OnPreRender later sets
      // its type to button and its onclick to SRA_SaveReportClick.
      _saveReport.ServerClick += OnSaveReportClick;

      _errorMessage.Font.Bold = true;
      _errorMessage.ForeColor = Color.Red;

      _viewNameTextBox.ID = "ViewName";
      _viewNameTextBox.Width = 200;
      _saveAsViewButton.Text = ManagedResources.Instance["SaveAsView"];
      _saveAsViewButton.Click += OnSaveAsViewClick;
    }
    protected override void CreateChildControls()
    {
      base.CreateChildControls();

      if (!HideReportList)
      {
        HtmlTable root = new HtmlTable();
        root.Border = 0;
        root.CellPadding = 0;
        root.CellSpacing = 0;
        root.Width = "100%";
        HtmlTableRow row;
        HtmlTableCell cell;

        // Title is inserted as HTML markup rather than as text.
        if (Title != null)
        {
          root.Rows.Add(row = new HtmlTableRow());
          cell = new HtmlTableCell();
          row.Cells.Add(cell);
          cell.Width = "100%";
          cell.InnerHtml = Title;
        }

        root.Rows.Add(row = new HtmlTableRow());

        cell = new HtmlTableCell();
        cell.Width = "100%";
        row.Cells.Add(cell = new HtmlTableCell());
        cell.ColSpan = 3;
        cell.Controls.Add(_savedReports);

        if (AllowSaving && AdHocSettings.ShowSaveControls && AdHocSettings.ShowSaveControlsInReportsTab)
        {
          HtmlTableRow subrow2 = new HtmlTableRow();

          cell = new HtmlTableCell();
          subrow2.Cells.Add(cell);

          cell.Controls.Add(_reportNameTextBox);
          cell.Controls.Add(_saveReport);

          root.Rows.Add(subrow2);
        }

        // The last row always holds the error label, the view name box and the save-as-view
        // button; OnPreRender hides all three unless AllowSaveAsView is true.
        root.Rows.Add(row = new HtmlTableRow());

        cell = new HtmlTableCell();
        row.Cells.Add(cell);
        cell.Width = "200";
        cell.Controls.Add(_errorMessage);

        cell = new HtmlTableCell();
        row.Cells.Add(cell);
        cell.Controls.Add(_viewNameTextBox);

        cell = new HtmlTableCell();
        row.Cells.Add(cell);
        cell.Controls.Add(_saveAsViewButton);

        Controls.Add(root);
      }
    }
    /// <summary>
    /// Lets a containing control run this control's pre-render work directly.
    /// </summary>
    internal void OnPreRenderManualy(EventArgs e)
    {
      OnPreRender(e);
    }
    protected override void OnPreRender(EventArgs e)
    {
      base.OnPreRender(e);

      Utility.RegisterResponseServerScript("ServerReportArchive");

      // Works on a copy so that AppendUnavailableReports adds its entries to the copy and not to
      // the cached ReportRecords.
      Dictionary<ReportInfo, ReportSet> reportsDictionary = new Dictionary<ReportInfo,ReportSet>(ReportRecords);
      if (reportsDictionary != null)
      {
        Toolkits.ReportingToolkit.AppendUnavailableReports(reportsDictionary);
        string[] paths;
        Toolkits.Pair<string, bool>[] reports = Toolkits.ReportingToolkit.GetViewableReports(reportsDictionary, out paths);

        // Puts an empty path first unless one is already present, so the root category is always
        // in the client list.
        List<string> listPaths = new List<string>(paths);
        if (!listPaths.Contains(""))
          listPaths.Insert(0, "");

        paths = listPaths.ToArray();

        for (int i = 0; i < paths.Length; i++)
          paths[i] = HttpUtility.JavaScriptStringEncode(paths[i]);

        string[] reportsStrings = new string[reports.Length];

        // Each report becomes "name|flag" with the name JavaScript-encoded; a pair ("Sales", true)
        // gives "Sales|True", because bool.ToString yields True.
        for (int i = 0; i < reports.Length; i++)
          reportsStrings[i] = string.Format("{0}|{1}", HttpUtility.JavaScriptStringEncode(reports[i].First), reports[i].Second);

        // Report names and category paths are sent to the client as comma-joined strings. For a
        // non-native culture, stripping of invalid characters is turned off and allowing them is
        // forced on. A backslash category character is doubled so it stays a single backslash
        // inside the quoted JavaScript literal.
        string reportScript = string.Format(
          @"
						<script type='text/javascript' language='javascript'>
							reportNames = ""{0}""; 
							reportCategories = ""{3}""
							allowOverwriting = {1}; 
							stripInvalidCharacters = {2};
							allowInvalidCharacters = {4};
							categoryCharacter = '{5}';
						</script>"
          , string.Join(",", reportsStrings)
          , AdHocSettings.AllowOverwritingReports ? "true" : "false"
          , ((AdHocSettings.StripInvalidCharacters && !ManagedResources.Instance.NotNativeCulture)).ToString().ToLower()
          , string.Join(",", paths)
          , ((AdHocSettings.AllowInvalidCharacters || ManagedResources.Instance.NotNativeCulture)).ToString().ToLower()
          , AdHocSettings.CategoryCharacter == '\\' ? "\\\\" : AdHocSettings.CategoryCharacter.ToString()
        );

        AdHocContext.ScriptCollector.RegisterStartupScript("ServerReportArchiveReports", reportScript);
      }

      string sFolderId = "";
      // folderId stays empty unless classifiers are shown and a designer is attached; in that case
      // it is the client ID of the designer's category control.
      if (AdHocSettings.ShowReportClassifiers && this.QueryBuilder != null)
        sFolderId = this.QueryBuilder.ReportClassifiers.CategoryClientID;

      Utility.RegisterClientScriptBlock(this, "ServerReportFolderId", string.Format(
          @"
						<script type='text/javascript' language='javascript'>
							folderId = '{0}'; 
						</script>"
          , sFolderId
        ));


      
      if (!string.IsNullOrEmpty(_error))
      {
        string startup = string.Format("<script type='text/javascript'>ReportingServices.showOk('{0}');</script>", _error);
        Utility.RegisterStartupScript(this, "ErrorLoadingReport", startup);
      }

      HtmlForm form = Utility.FindForm(Page);

      // Type button keeps the browser from submitting the form directly; the client handler
      // receives the name box ID, the form ID and the encoded _newAction.
      _saveReport.Attributes["type"] = "button";
      _saveReport.Attributes["onclick"] = string.Format("SRA_SaveReportClick(event, '{0}', '{1}', '{2}');", _reportNameTextBox.ClientID, form.ClientID, HttpUtility.JavaScriptStringEncode(_newAction));

      // Only drop-down mode gets an onchange handler; ReportList builds its own links from
      // ViewUrlTemplate.
      DropDownList savedReportsList = _savedReports as DropDownList;

      if (savedReportsList != null)
      {
        savedReportsList.Attributes["onchange"] = string.Format("SRA_ReportSelect('{0}', '{1}', '{2}');"
          , savedReportsList.ClientID, _reportNameTextBox.ClientID, HttpUtility.JavaScriptStringEncode(_designReportUrl));
      }

      if (AllowSaveAsView)
      {
        _saveAsViewButton.Attributes["onclick"] = string.Format("javascript:SRA_SaveAsView('{0}', '{1}')",
          _viewNameTextBox.ClientID, _viewsList);
      }
      else
      {
        _viewNameTextBox.Visible = false;
        _saveAsViewButton.Visible = false;
        _errorMessage.Visible = false;
      }
    }
    
    /// <summary>
    /// Virtual, so a subclass can supply a different saved-reports control; FillSavedReportsControl
    /// acts on it only when it is a DropDownList.
    /// </summary>
    protected virtual void InitSavedReportsControl()
    {

      if (ListMode)
      {
        Teltera.Web.UI.ReportList list = new Teltera.Web.UI.ReportList();

        // The template has two format slots: {0} is the bold link text and {1} follows the
        // report-name parameter in the NavigateReport call, which also receives 0 and the response
        // server URL.
        list.ViewUrlTemplate = "<a href=\"javascript:AdHoc.Utility.NavigateReport('[DesignerUrl]" + AdHocSettings.ReportNameParameterName + "{1}', 0, '" + AdHocSettings.ResponseServerWithDelimiter + "');\"><b>{0}</b></a>";
        list.DesignUrlTemplate = "";
        list.InReportsTab = true;
        list.ShowDesignNew = false;

        _savedReports = list;
      }
      else
      {
        DropDownList list = new DropDownList();
        
        list.ID = "SavedReports";
        list.Width = 200;

        _savedReports = list;

        // The hidden RefererAnchor element is added only in drop-down mode, directly to this
        // control's Controls during OnInit.
        this.Controls.Add(new LiteralControl("<a style='display:none' id='RefererAnchor'></a>"));
      }
    }
    protected virtual void FillSavedReportsControl()
    {
      DropDownList list = _savedReports as DropDownList;

      if (list != null)
      {
        // Clears the list first so a refill after saving does not duplicate entries; records whose
        // Name is null are skipped, and each item uses FullName as both its text and its value.
        list.Items.Clear();

        foreach (KeyValuePair<ReportInfo, ReportSet> record in ReportRecords)
        {
          ReportInfo report = record.Key;

          if (report.Name != null)
            list.Items.Add(new ListItem(report.FullName, report.FullName));
        }

        // The "..." placeholder goes at the top only when no item already has that text.
        if (list.Items.FindByText("...") == null)
          list.Items.Insert(0, new ListItem("...", "..."));
      }
    }
    
    /// <summary>
    /// Saves the current report set under the given name. An InvalidReportException is shown
    /// through an OK dialog script, and any other exception propagates. After an invalid report,
    /// the cache is still dropped and the drop-down refilled.
    /// </summary>
    public void SaveReport(string reportName)
    {
      try
      {
        AdHocConfig.SaveFilteredReportSetInternal(new ReportInfo(reportName), AdHocContext.CurrentReportSet);
      }
      catch( InvalidReportException )
      {
        string saveFailScript = "<script type='text/javascript'>ReportingServices.showOk('" + ManagedResources.Instance["CouldNotSaveThisReportBecauseItIsInvalid"] + "');</script>";
        Utility.RegisterStartupScript(this, "ErrorSavingReport", saveFailScript);
      }

      _reportRecords = null;

      FillSavedReportsControl();
    }
    
    private void OnSaveReportClick(object sender, EventArgs e)
    {
      SaveReport(_reportNameTextBox.Text);
      // The box keeps only the last segment of the name split on the category character;
      // "Sales\Q1" with '\' leaves "Q1".
      string[] path = _reportNameTextBox.Text.Split(AdHocSettings.CategoryCharacter);
      _reportNameTextBox.Text = path[path.Length - 1];
    }
    private void OnSaveAsViewClick(object sender, EventArgs e)
    {
      _errorMessage.Text = "";
      // Does nothing unless the current report set has an existing detail report.
      Report report = AdHocContext.CurrentReportSet.ExistingDetailOrNull;
      if (report == null)
        return;
      string viewName = _viewNameTextBox.Text ?? "";
      // Accepts only names made entirely of word characters (letters, digits, underscore); an
      // empty name fails the match.
      if (!Regex.IsMatch(viewName, @"^\w+$"))
      {
        _errorMessage.Text = ManagedResources.Instance["ViewWasNotCreated"];
        return;
      }
      string sqlView = string.Format("CREATE VIEW {0} AS {1}", viewName, report.SQL);
      try
      {
        // After executing, the code counts matching rows in INFORMATION_SCHEMA.VIEWS; a count of
        // zero shows ViewWasNotCreated, and the message of any exception goes to the label.
        AdHocContext.Driver.ExecuteNonQueryRW(sqlView);
        if (Convert.ToInt32(AdHocContext.Driver.GetScalar("select count(*) from INFORMATION_SCHEMA.VIEWS where table_name = '" + viewName + "'")) == 0)
          _errorMessage.Text = ManagedResources.Instance["ViewWasNotCreated"];
      }
      catch (Exception exc)
      {
        _errorMessage.Text = exc.Message;
      }
    }
    #endregion
	}
}
