/*
 * Builds the tabbed report designer, a composite ASP.NET control that holds one editor per part of
 * a report (data sources, fields, filters, summary, description, SQL, style, charts, map and
 * archive), each wrapped in its own SilverPanel. OnInit checks the user and base setup, gives
 * panels their image URL and children fixed IDs, builds the optional dashboard field lists and, on
 * a first load with clear=1, starts a new report set. CreateChildControls then places editors in
 * panels and panels in the designer, guarded by AdHocSettings and License flags. OnPreRender emits
 * localized script strings and styles and pushes image URLs and row limits into the lists. Many
 * public properties only forward to AdHocSettings and store nothing on this control.
 */
using System;
using System.Web.UI;
using System.ComponentModel;
using System.Collections;
using Teltera.AdHoc;
using License = Teltera.AdHoc.License;
using Teltera.AdHoc.Exceptions;
using Teltera.AdHoc.Toolkits;

namespace Teltera.Web.UI 
{
    /// <summary>
    /// Main tabbed UI edit control for ADHOC components
    /// </summary>
    /// <order>510</order>
    [ToolboxItem(false)]
    [Designer(typeof(ReportDesignerDesigner))]
    public class ReportDesigner : AdHocControl, INamingContainer
	{
        /// <summary>
        /// Exposed through HeaderControlsPlaceHolder; being readonly and created with the control,
        /// the same instance is returned on every access, so callers can add header content to it
        /// at any point.
        /// </summary>
        private readonly System.Web.UI.WebControls.PlaceHolder _headerControlsPlaceHolder = new System.Web.UI.WebControls.PlaceHolder();

		/// <summary>
        ///  Place to add content to the header
        /// </summary>
        public System.Web.UI.WebControls.PlaceHolder HeaderControlsPlaceHolder
        {
            get { return _headerControlsPlaceHolder; }
        }
        /// <summary>
        /// Editors for each part of the report are created once with the designer. They get their
        /// IDs in OnInit and are placed into panels in CreateChildControls, and the list editors
        /// receive image URLs and row limits in OnPreRender.
        /// </summary>
        readonly JoinedTablesList _joinedTablesList = new JoinedTablesList();
		/// <summary>
		/// Alternate data source list, chosen over _joinedTablesList when
		/// AdHocSettings.ShowDataSourcesAsCheckBoxes is set; both get IDs and limits, but only one
		/// is put into the data source panel.
		/// </summary>
		readonly JoinedTablesListSimple _joinedTablesListSimple = new JoinedTablesListSimple();
		readonly FieldList _selectionControl = new FieldList();
		readonly FilterList _criteriaControl = new FilterList();
		readonly SummaryControl _summaryControl = new SummaryControl();
		readonly DescriptionControl _descriptionControl = new DescriptionControl();
		readonly ScheduleControl _scheduleControl = new ScheduleControl();
		readonly SqlEditorControl _sqlEditorControl = new SqlEditorControl();
		readonly ReportClassifiers _reportClassifiers = new ReportClassifiers();
		readonly StyleControl _styleControl = new StyleControl();
		/// <summary>
		/// Chart editors keyed by zero-based tab index, filled lazily by Chart(i) because the
		/// number of tabs comes from AdHocSettings.NumChartTabs at runtime.
		/// </summary>
		readonly Hashtable _chartControlList = new Hashtable();
		readonly GaugeControl _gaugeControl = new GaugeControl();
        readonly MapControl _mapControl = new MapControl();
        protected HtmlReportRenderer PreviewControl = new HtmlReportRenderer();

		/// <summary>
		/// One SilverPanel wraps each editor; OnInit sets most panels' image URL and
		/// CreateChildControls puts the editor into the panel and the panel into this control.
		/// </summary>
		readonly Teltera.Controls.SilverPanel _joinedTablesPanel = new Teltera.Controls.SilverPanel();
		readonly Teltera.Controls.SilverPanel _summaryPanel = new Teltera.Controls.SilverPanel();
		readonly Teltera.Controls.SilverPanel _selectionsPanel = new Teltera.Controls.SilverPanel();
		readonly Teltera.Controls.SilverPanel _conditionsPanel = new Teltera.Controls.SilverPanel();
		readonly Teltera.Controls.SilverPanel _archivePanel = new Teltera.Controls.SilverPanel();
		readonly Teltera.Controls.SilverPanel _descriptionPanel = new Teltera.Controls.SilverPanel();
		readonly Teltera.Controls.SilverPanel _sqlEditorPanel = new Teltera.Controls.SilverPanel();
		readonly Teltera.Controls.SilverPanel _stylePanel = new Teltera.Controls.SilverPanel();
        readonly Teltera.Controls.SilverPanel _mapPanel = new Teltera.Controls.SilverPanel();
        /// <summary>
        /// Chart panels keyed by the same zero-based index as _chartControlList; OnInit, the chart
        /// loop and the caption loop in CreateChildControls each add any missing entry, so a lookup
        /// by index never returns null whichever runs first.
        /// </summary>
        readonly Hashtable _chartPanel = new Hashtable();
		readonly Teltera.Controls.SilverPanel _gaugePanel = new Teltera.Controls.SilverPanel();

        /// <summary>
        ///  Get data source panel
        /// </summary>
        internal Teltera.Controls.SilverPanel SourcesPanel
        {
            get { return _joinedTablesPanel; }
        }

        /// <summary>
        /// Get field selections panel
        /// </summary>
        internal Teltera.Controls.SilverPanel SelectionsPanel
        {
            get { return _selectionsPanel; }
        }

        /// <summary>
        /// Get report archive / management panel
        /// </summary>
        internal Teltera.Controls.SilverPanel ArchivePanel
        {
            get { return _archivePanel; }
        }

        /// <summary>
        /// Get data sources list
        /// </summary>
		protected JoinedTablesList JoinedTables
		{
			get{ return _joinedTablesList;}
		}

		internal JoinedTablesListSimple JoinedTablesSimple
		{
			get{ return _joinedTablesListSimple;}
		}
        
		/// <summary>
    /// Get field slection list
    /// </summary>
		protected FieldList Selections
		{
			get{ return _selectionControl;}
		}
        
		/// <summary>
    /// Get criteria/filter list
    /// </summary>
		protected FilterList Criterias
		{
			get{ return _criteriaControl;}
		}
        
    /// <summary>
    /// Get summary list
    /// </summary>
		protected SummaryControl Summary
		{
			get{ return _summaryControl;}
		}
        
    /// <summary>
    /// Get report description / misc control
    /// </summary>
    protected DescriptionControl Description
		{
			get{ return _descriptionControl;}
		}

		/// <summary>
		/// Get report classifiers
		/// </summary>
		protected internal ReportClassifiers ReportClassifiers
		{
			get{return _reportClassifiers;}
		}
        
    /// <summary>
    /// Get report scheduling controlS
    /// </summary>
		protected ScheduleControl Schedule
		{
			get{ return _scheduleControl;}
		}

		/// <summary>
		/// Get sql editor interface
		/// </summary>
		protected SqlEditorControl SqlEditor
		{
			get { return _sqlEditorControl; }
		}
        
    /// <summary>
    /// Get report style control
    /// </summary>
		protected StyleControl Style
		{
			get{ return _styleControl;}
		}
        
    /// <summary>
    /// Get report chart controls
    /// </summary>
		protected ChartControl Chart(int i)
		{
			// Creates the chart editor the first time an index is asked for and caches it, so
			// later calls return the same instance. Example: Chart(0) gets ReportName "Chart",
			// Chart(1) gets "Chart2" and Chart(2) gets "Chart3", since the suffix is i + 1 and
			// index 0 has none.
			if(!_chartControlList.ContainsKey(i))
			{
				ChartControl chart = new ChartControl();
				chart.ReportName = "Chart";
				if(i > 0)
				{ 
					chart.ReportName += (i + 1).ToString();
				}
				_chartControlList.Add(i, chart);
			}
			// The cast is needed because Hashtable stores values as object; every value added
			// above is a ChartControl.
			return (ChartControl)_chartControlList[i];
		}

		/// <summary>
    /// Get gauge chart controls
    /// </summary>
		protected GaugeControl Gauge
		{
			get{ return _gaugeControl;}
		}

        /// <summary>
        /// Get map control
        /// </summary>
        protected MapControl Map
        {
            get { return _mapControl; }
        }

        /// <summary>
        /// Add content to an additional controls holder
        /// </summary>
        private System.Web.UI.WebControls.PlaceHolder _additionalControlHolder;
        /// <summary>
        /// Get an additionalControlHolder content
        /// </summary>
        protected System.Web.UI.WebControls.PlaceHolder AdditionalControlHolder
        {
            // Stays null unless the dashboard fields tab or dashboard mode is on; OnInit creates
            // and fills it in that case.
            get { return _additionalControlHolder; }
        }

        private FieldList[] _additionalControls;
        /// <summary>
        /// Get the set of additional field lists
        /// </summary> 
        protected FieldList[] AdditionalControls
        {
            // After OnInit this holds one field list per dashboard field when enabled, or an empty
            // array otherwise.
            get { return _additionalControls; }
        }

        private ServerReportArchive _serverArchive;
        /// <summary>
        /// Get server report archive
        /// </summary>
        public ServerReportArchive ServerArchive
        {
            get
            {
                // Created on first access so the archive exists whether CreateChildControls or
                // outside code reaches it first; QueryBuilder is set to this designer so the
                // archive works against it.
                if (_serverArchive == null)
                {
                    _serverArchive = new ServerReportArchive();
                    _serverArchive.ID = "ServerArchive";
                    _serverArchive.QueryBuilder = this;
                }

                return _serverArchive;
            }
        }

        /// <summary>
        /// Indicator whether summary tab is shown
        /// </summary>
        [DefaultValue(true)]
        [Description("Indicates whether summary tab should be shown.")]
        [Obsolete("use AdHocSettings.ShowSummaryTab")]
        public bool ShowSummaryTab
        {
            // Reads and writes AdHocSettings directly; nothing is kept on this control, so the
            // getter reflects whatever the setting currently holds.
            get { return AdHocSettings.ShowSummaryTab; }
            set { AdHocSettings.ShowSummaryTab = value; }
        }

        private const bool showSummaryTab = true;
        private const bool showDescription = true;
        private const bool showChartTab = true;

        
        /// <summary>
        /// Indicator whether misc tab should be shown
        /// </summary>
        [DefaultValue(true)]
        [Description("Indicates whether misc tab should be shown.")]
        [Obsolete("use AdHocSettings.ShowDescriptionTab")]
        public bool ShowMisc
        {
            get { return AdHocSettings.ShowMiscTab; }
            set { AdHocSettings.ShowMiscTab = value; }
        }

        /// <summary>
        /// Indicator whether Chart tab should be shown
        /// </summary>
        [DefaultValue(true)]
        [Description("Indicates whether chart tab should be shown.")]
        [Obsolete("use AdHocSettings.ShowChartTab")]
        public bool ShowChartTab
        {
            get { return AdHocSettings.ShowChartTab; }
            set { AdHocSettings.ShowChartTab = value; }
        }

        /// <summary>
        /// Indicator whether all or the visible set of data sources should be shown in the
        /// data source list
        /// </summary>
        [Description("Indicates whether table list should contain all tables.")]
        [DefaultValue(true)]
        [Obsolete]
        public bool ShowAllTables
        {
            get
            {
                // Returns true when the VisibleDataSources array is empty, so an empty list is
                // treated as showing all tables.
                return AdHocSettings.VisibleDataSources.Length == 0;
            }
            set
            {
            }
        }

        /// <summary>
        /// The visible data source list in the data source (JoinedTableList)
        /// control
        /// </summary>
        [Browsable(false)]
        public string[] VisibleDataSources
        {
            get
            {
                // Forwards to AdHocSettings; the value is not copied onto the data source lists by
                // this control.
                return AdHocSettings.VisibleDataSources;
            }
            set
            {
                AdHocSettings.VisibleDataSources = value;
            }
        }

        /// <summary>
        /// Gets or sets AdHocSettings.ViewsOnly
        /// </summary>
        public bool ViewsOnly
        {
            get { return AdHocSettings.ViewsOnly; }
            set { AdHocSettings.ViewsOnly = value; }
        }

        /// <summary>
        /// The image file names here are only names; OnPreRender joins each to the images path and
        /// uses a built-in file name whenever the field is null.
        /// </summary>
        private string _removeImageName;
        /// <summary>
        /// Name of the remove button image
        /// </summary>
        [Description("Name of remove button image.")]
        public string RemoveImageName
        {
            get { return _removeImageName; }
            set { _removeImageName = value; }
        }

        private string _insertAboveImageName;

        /// <summary>
        /// Name of the insert above button image
        /// </summary>
        [Description("Name of insert above button image.")]
        public string InsertAboveImageName
        {
            get { return _insertAboveImageName;}
            set { _insertAboveImageName = value;}
        }

        private string _insertBelowImageName;
        /// <summary>
        /// Name of the insert below button image
        /// </summary>
        [Description("Name of insert below button image.")]
        public string InsertBelowImageName
        {
            get { return _insertBelowImageName;}
            set { _insertBelowImageName = value;}
        }

        private string _moveUpImageName;

        /// <summary>
        /// Name of the move up button image
        /// </summary>
        [Description("Name of insert move up button image.")]
        public string MoveUpImageName
        {
            get { return _moveUpImageName;}
            set { _moveUpImageName = value;}
        }

        private string _moveDownImageName;

        /// <summary>
        /// Name of the move down button image
        /// </summary>
        [Description("Name of insert move down button image.")]
        public string MoveDownImageName
        {
            get { return _moveDownImageName;}
            set { _moveDownImageName = value;}
        }

        /// <summary>
        /// Null by default; OnPreRender fills it from AdHocSettings.ImagesPath on first render, so
        /// a value read after prerender may be the global one rather than one set by the page.
        /// </summary>
        private string _imagesPath;
        /// <summary>
        /// Virutal path of the image folder for images used by the query builder
        /// </summary>
        [Description("Virtual path to the images used by query builder control.")]
        public string ImagesPath
        {
            get { return this._imagesPath; }
            set { this._imagesPath = value; }
        }

        /// <summary>
        /// Minimum and default row counts are kept per designer and copied into the lists in
        /// OnPreRender, while the maximums for data sources and fields live in AdHocSettings.
        /// </summary>
        private int _joinedTablesMinRowCount = 1;
        /// <summary>
        /// Minimum joined table/data source list control to show
        /// </summary>
        [Description("Minimal count of rows in the page with joined tables.")]
        [DefaultValue(1)]
        public int JoinedTablesMinRowCount
        {
            get { return _joinedTablesMinRowCount; }
            set { _joinedTablesMinRowCount = value; }
        }

        /// <summary>
        /// Maximum joined table/data source list control to show
        /// </summary>
        [Description("Maximal count of rows in the page with joined tables.")]
        [DefaultValue(1000)]
        [Obsolete("Please use AdHocSettings.DataSourceLimit instead")]
        public int JoinedTablesMaxRowCount
        {
            // Forwards to AdHocSettings.DataSourceLimit, which OnPreRender copies into both data
            // source lists as their MaxRowCount.
            get { return AdHocSettings.DataSourceLimit; }
            set { AdHocSettings.DataSourceLimit = value; }
        }

        private int _joinedTablesDefaultRowCount = 1;

        private int _selectionMinRowCount = 1;
        /// <summary>
        /// Minimum field selection list control to show
        /// </summary>
        [Description("Minimal count of rows in the selections page.")]
        [DefaultValue(1)]
        public int SelectionMinRowCount
        {
            get { return _selectionMinRowCount; }
            set { _selectionMinRowCount = value; }
        }

        /// <summary>
        /// Maximum field selection list control to show
        /// </summary>
        [Description("Maximal count of rows in the selections page.")]
        [DefaultValue(1000)]
        [Obsolete("Please use AdHocSettings.FieldLimit instead")]
        public int SelectionMaxRowCount
        {
            // Forwards to AdHocSettings.FieldLimit, which OnPreRender gives the field list, every
            // dashboard field list and, before it is overwritten, the summary list.
            get { return AdHocSettings.FieldLimit; }
            set { AdHocSettings.FieldLimit = value; }
        }

        private int _selectionDefaultRowCount = 1;

        private int _criteriaMinRowCount = 1;
        /// <summary>
        /// Minimum filter/criteria list control to show
        /// </summary>
        [Description("Minimal count of rows in the criteria page.")]
        [DefaultValue(1)]
        public int CriteriaMinRowCount
        {
            get { return _criteriaMinRowCount; }
            set { _criteriaMinRowCount = value; }
        }

        /// <summary>
        /// Unlike the data source and field maximums, the criteria and summary maximums are stored
        /// on this control and start at 1000.
        /// </summary>
        private int _criteriaMaxRowCount = 1000;
        /// <summary>
        /// Maximum filter/criteria list control to show
        /// </summary>
        [Description("Maximal count of rows in the criteria page.")]
        [DefaultValue(1000)]
        public int CriteriaMaxRowCount
        {
            get { return _criteriaMaxRowCount; }
            set { _criteriaMaxRowCount = value; }
        }

        private int _criteriaDefaultRowCount = 1;

        private int _summaryMinRowCount = 1;
        /// <summary>
        /// Minimum summary list control to show
        /// </summary>
        [Description("Minimal count of rows in the summary page.")]
        [DefaultValue(1)]
        public int SummaryMinRowCount
        {
            get { return _summaryMinRowCount; }
            set { _summaryMinRowCount = value; }
        }

        private int _summaryMaxRowCount = 1000;
        /// <summary>
        /// Maximum summary list control to show
        /// </summary>
        [Description("Maximal count of rows in the summary page.")]
        [DefaultValue(1000)]
        public int SummaryMaxRowCount
        {
            get { return _summaryMaxRowCount; }
            set { _summaryMaxRowCount = value; }
        }

        private int _summaryDefaultRowCount = 1;

        /// <summary>
        /// Default number of joined tables to show
        /// </summary>
        [Description("Default count of rows in the joined tables page.")]
        [DefaultValue(1)]
        public int JoinedTablesDefaultRowCount
        {
            get { return _joinedTablesDefaultRowCount; }
            set { _joinedTablesDefaultRowCount = value; }
        }

        /// <summary>
        /// Default number of field selections to show
        /// </summary>
        [Description("Default count of rows in the selections page.")]
        [DefaultValue(1)]
        public int SelectionDefaultRowCount
        {
            get { return _selectionDefaultRowCount; }
            set { _selectionDefaultRowCount = value; }
        }

        /// <summary>
        /// Default number of filters to show
        /// </summary>
        [Description("Default count of rows in the criteria page.")]
        [DefaultValue(1)]
        public int CriteriaDefaultRowCount
        {
            get { return _criteriaDefaultRowCount; }
            set { _criteriaDefaultRowCount = value; }
        }

        /// <summary>
        /// Default number of summaries to show
        /// </summary>
        [Description("Default count of rows in the summary page.")]
        [DefaultValue(1)]
        public int SummaryDefaultRowCount
        {
            get { return _summaryDefaultRowCount; }
            set { _summaryDefaultRowCount = value; }
        }

        /// <summary>
        /// Whether to show definition column in the Select Columns control
        /// </summary>
        [Description("Indicates whether Definition column in the field list should be visible.")]
        [DefaultValue(false)]
        public bool ShowDefinition
        {
            // Stored straight on the field selection control, so the value takes effect at once
            // instead of waiting for OnPreRender.
            get { return _selectionControl.ShowDefinition; }
            set { _selectionControl.ShowDefinition = value; }
        }

		/// <summary>
		/// Prepares the designer before child controls are built. IDs are assigned here so the same
		/// controls get the same client IDs on every request, which ASP.NET needs to match posted
		/// values and view state back to them.
		/// </summary>
		protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // On a first (non-postback) request with reportExists=1, a red notice from the
            // ReportNameEmployed resource is added at the top; on postbacks the parameter is
            // ignored.
            string reportExists = Page.Request.Params["reportExists"];
            if (!Utility.PageIsPostBack(Page) && reportExists == "1")
            { 
                this.Controls.Add(new LiteralControl(String.Format("<B style = 'color:red'>{0}</B><br>", ManagedResources.Instance["ReportNameEmployed"])));
            }

            // Both checks run on every request before any panel or editor is configured.
            ServerToolkit.CheckUserAuthentication();
            ServerToolkit.CheckBaseInitialization();

            // Each panel's ImagesUrl is the resource-provider base URL followed by "image=".
            Teltera.Controls.SilverPanel joinedTablesPanel = _joinedTablesPanel;
            if (joinedTablesPanel != null)
                joinedTablesPanel.ImagesUrl = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=";
            Teltera.Controls.SilverPanel selectionsPanel = _selectionsPanel;
            if (selectionsPanel != null)
                selectionsPanel.ImagesUrl = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=";
            Teltera.Controls.SilverPanel conditionsPanel = _conditionsPanel;
            if (conditionsPanel != null)
                conditionsPanel.ImagesUrl = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=";
            Teltera.Controls.SilverPanel archivePanel = _archivePanel;
            if (archivePanel != null)
                archivePanel.ImagesUrl = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=";
            Teltera.Controls.SilverPanel summaryPanel = _summaryPanel;
            if (summaryPanel != null)
                summaryPanel.ImagesUrl = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=";
            Teltera.Controls.SilverPanel descriptionPanel = _descriptionPanel;
            if (descriptionPanel != null)
                descriptionPanel.ImagesUrl = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=";
            // Chained assignment: the SQL editor and style panels receive the same image URL as
            // the others.
            _sqlEditorPanel.ImagesUrl = _stylePanel.ImagesUrl = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=";

            // Chart panels for indexes 0 to NumChartTabs - 1 are created here if missing so they
            // carry the image URL before CreateChildControls adds them; with NumChartTabs 0 no
            // chart panel is made.
            for (int i = 0; i < AdHocSettings.NumChartTabs; ++i)
            {
                if (!_chartPanel.ContainsKey(i))
                {
                    _chartPanel.Add(i, new Teltera.Controls.SilverPanel());
                }
                ((Teltera.Controls.SilverPanel)_chartPanel[i]).ImagesUrl = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=";
            }
            // These short IDs become part of the client IDs of the editors and their inputs, and
            // so of the names posted back; the dashboard lists below use "sc0", "sc1" and so on
            // next to the field list's "sc".
            JoinedTables.ID = "jtc";
			JoinedTablesSimple.ID = "jtcs";
			Selections.ID = "sc";
			Criterias.ID = "cc";
			Summary.ID = "sm";
            if (Map != null) Map.ID = "map";
            if (SqlEditor != null) SqlEditor.ID = "sqleditor";
            // The loop counts from one for the ID suffix but asks Chart for i - 1. Example with
            // NumChartTabs 3: Chart(0) gets ID "chc", Chart(1) "chc2" and Chart(2) "chc3". This is
            // where chart editors are first created.
            for (int i = 1; i <= AdHocSettings.NumChartTabs; i++)
			{
                Chart(i - 1).ID = "chc" + (i > 1 ? i.ToString() : "");
			}			
			Style.ID = "style";
			Gauge.ID = "gauge";
			Description.ID = "description";
			Schedule.ID = "schedule";
			ReportClassifiers.ID = "rclsf";
            Criterias.CorrectOldReports = false;

            Summary.ReportName = "Summary";

            // Dashboard field lists are built when either the dashboard fields tab or dashboard
            // mode is on. Each list gets a localized heading, a unique ID and ReportName and is
            // followed by a horizontal rule; only the first list shows its header.
            if (AdHocSettings.ShowDashboardFieldsTab || AdHocSettings.DashboardMode)
            {
                _additionalControlHolder = new System.Web.UI.WebControls.PlaceHolder();
                _additionalControls = new FieldList[AdHocSettings.DashboardFieldsCount];
                for (int i = 0; i < AdHocSettings.DashboardFieldsCount; i++)
                {
                    // IntToOrdinal may return null, in which case the numeric AdditionalReport1
                    // format is used. Example: for i = 1 the label is built from the ordinal of 2,
                    // or from the number 2 when no ordinal comes back.
                    string iText = Utility.IntToOrdinal(i + 1);

                     string label = iText != null ? string.Format(ManagedResources.Instance["AdditionalReport"], iText) :
                                     string.Format(ManagedResources.Instance["AdditionalReport1"], i + 1);
                     _additionalControlHolder.Controls.Add(new LiteralControl(label));

                    _additionalControls[i] = new FieldList();
                    // Example for i = 2: ReportName "DashboardFields2" and ID "sc2"; both suffixes
                    // are zero-based, unlike the one-based label above.
                    _additionalControls[i].ReportName = String.Format("DashboardFields{0}", i);
                    _additionalControls[i].ID = String.Format("sc{0}", i);
                    _additionalControls[i].ShowAddAllFields = false;
                    if (i != 0) _additionalControls[i].ShowHeader = false;
                    _additionalControlHolder.Controls.Add(_additionalControls[i]);
                    _additionalControlHolder.Controls.Add(new LiteralControl("<hr>"));
                }
            } else
            {
                // An empty array instead of null lets the loops over _additionalControls in
                // OnPreRender simply run zero times.
                _additionalControls = new FieldList[0];
            }

            // A first request with clear=1 starts a fresh report: the schema cache is dropped only
            // when InvalidateSchemaOnNew is set, the local query cache always, and a newly
            // initialized report set replaces the current one. Postbacks carrying the same
            // parameter skip this.
            string clear = Page.Request.Params["clear"];
            if (!Utility.PageIsPostBack(Page) && clear == "1")
            {
                if (AdHocSettings.InvalidateSchemaOnNew)
                {
                    AdHocContext.Driver.InvalidateSchemaCache();
                }
                AdHocContext.Driver.InvalidateQueryCacheLocal();
                AdHocContext.CurrentReportSet = ReportSet.InitializeNew();
            }

            // Registers the field selection control under the "FieldList" key in Settings, so code
            // that looks it up by that key gets this designer's list.
            Settings.SetValueInternal<FieldList>("FieldList", Selections);
		}

        /// <summary>
        /// Adds panels in the order data sources, fields, filters, summary, description, optional
        /// SQL editor, style, charts, archive and optional map, which is also the order ASP.NET
        /// renders them. Each editor goes into its panel before the panel joins the tree; headers
        /// are set at the end from localized resources.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Only one of the two data source lists enters the control tree, chosen by
            // ShowDataSourcesAsCheckBoxes; OnPreRender still sets limits and image URLs on both.
            if (!AdHocSettings.ShowDataSourcesAsCheckBoxes)
            {
                _joinedTablesPanel.Controls.Add(JoinedTables);
            }
            else
			{
				_joinedTablesPanel.Controls.Add(JoinedTablesSimple);
			}			
			this.Controls.Add(_joinedTablesPanel);

			_selectionsPanel.Controls.Add(Selections);
			this.Controls.Add(_selectionsPanel);

			_conditionsPanel.Controls.Add(Criterias);
			this.Controls.Add(_conditionsPanel);

			_summaryPanel.Controls.Add(Summary);
			this.Controls.Add(_summaryPanel);
			
			// The description panel also hosts the schedule and classifier editors when their
			// settings allow.
			_descriptionPanel.Controls.Add(Description);

            if (AdHocSettings.ShowScheduleControls)
				_descriptionPanel.Controls.Add(Schedule);

			if (AdHocSettings.ShowReportClassifiers)
				_descriptionPanel.Controls.Add(ReportClassifiers);
			
			this.Controls.Add(_descriptionPanel);
			
			// The SQL editor tab needs both a license that allows SQL and the ShowSqlEditor
			// setting; if either is missing, neither the panel nor its mouse-down script is added.
			if (License.Current.SqlAllowed && AdHocSettings.ShowSqlEditor)
			{
                _sqlEditorPanel.Controls.Add(SqlEditor);
                this.Controls.Add(_sqlEditorPanel);
                string formId;
                // When FindForm or its result fails, the exception is swallowed and an empty form
                // ID is passed to the script instead.
                try
                {
                    formId = Utility.FindForm(Page).ClientID;
                }
                catch (Exception)
                {
                    formId = "";
                }
            // On mouse down the panel requests the report set's SQL from the server with
            // wscmd=getreportsetsqlquery and writes the response text into the element whose ID is
            // stored in the CustomSqlAreaIdHolder field.
            _sqlEditorPanel.Attributes.Add("onMouseDown", "responseServer.RequestData(responseServer.ResponseServerUrl + 'wscmd=getreportsetsqlquery', function(url, xmlHttpRequest) {" +
                                                                                "\tdocument.getElementById(document.getElementById('CustomSqlAreaIdHolder').value).innerHTML = xmlHttpRequest.responseText; }," +
                                                                          "\ttrue, '" + formId + "');");
            }

            _stylePanel.Controls.Add(Style);
            this.Controls.Add(_stylePanel);
			
			// Reuses chart panels made in OnInit, creating any that are missing, and puts Chart(i)
			// into each panel in index order.
			for (int i = 0; i < AdHocSettings.NumChartTabs; i++)
			{
				Teltera.Controls.SilverPanel tempPanel;
				if(!_chartPanel.ContainsKey(i))
				{
					tempPanel = new Teltera.Controls.SilverPanel();
					_chartPanel.Add(i, tempPanel);
				}
				else
				{
					tempPanel = (Teltera.Controls.SilverPanel)_chartPanel[i];
				}
				tempPanel.Controls.Add(Chart(i));
				this.Controls.Add(tempPanel);
			}

			// ServerArchive is created on this access if nothing has used it before.
			this._archivePanel.Controls.Add(ServerArchive);
			this.Controls.Add(_archivePanel);

			_gaugePanel.Controls.Add(Gauge);

            // The map tab needs both the ShowMapTab setting and a license that allows maps.
            if (AdHocSettings.ShowMapTab && License.Current.MapsAllowed)
			{
                _mapPanel.Controls.Add(Map);
                this.Controls.Add(_mapPanel);
			}

			_joinedTablesPanel.HeaderText = ManagedResources.Instance["DataSources"];
			_selectionsPanel.HeaderText = ManagedResources.Instance["Field"];
			_conditionsPanel.HeaderText = ManagedResources.Instance["Filters"];
			_archivePanel.HeaderText = ManagedResources.Instance["Archive"];
			_summaryPanel.HeaderText = ManagedResources.Instance["Summary"];
			_descriptionPanel.HeaderText = ManagedResources.Instance["Description"];
			_sqlEditorPanel.HeaderText = ManagedResources.Instance["SqlEditor"];
			_stylePanel.HeaderText = ManagedResources.Instance["Style"];

            // Index 0 gets the plain Chart caption and each later index appends its own zero-based
            // number, so with three tabs the captions end in nothing, "1" and "2".
            for (int i = 0; i < AdHocSettings.NumChartTabs; ++i)
			{
				if(!_chartPanel.ContainsKey(i))
				{
                  _chartPanel.Add(i, new Teltera.Controls.SilverPanel());
				}
                string chartCaption = ManagedResources.Instance["Chart"];
                if (i > 0) chartCaption += i.ToString();
                ((Teltera.Controls.SilverPanel)_chartPanel[i]).HeaderText = chartCaption;
			}
			_gaugePanel.HeaderText = ManagedResources.Instance["GaugeFormat"];
        }

        /// <summary>
        /// Replaces each single quote with &amp;quot; so a quote inside a resource string does not
        /// end the single-quoted JavaScript literal it is written into; null and empty input come
        /// back unchanged.
        /// </summary>
        private static string EscapeQuotes(string s)
        {
            if (string.IsNullOrEmpty(s)) { return s; }
            return s.Replace("'", "&quot;");
        }

        /// <summary>
        /// Runs after child controls exist. It first checks the driver's SQL output and the license
        /// state, then emits client script variables and checkbox styles, and last pushes image
        /// URLs and row limits into the list editors.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
		{
            base.OnPreRender(e);

            string sql; IList paramColumns; 
            // A null SQL string from the driver is treated as an invalid license key and stops
            // rendering with an exception.
            AdHocContext.Driver.PrepareSqlCommand(out sql, out paramColumns);
            if (sql == null)
            {
                throw new InvalidLicenseKeyException(ManagedResources.Instance["InvalidLicenseKey"]);
            }
            // A nonzero UseSqlTransactions with ShowWaterMarks off also stops rendering, with an
            // InvalidOperationException.
            if (AdHocContext.UseSqlTransactions != 0 && !AdHocSettings.ShowWaterMarks)
            {
                throw new InvalidOperationException("License Exceeded. Please contact your system administrator to purchase additional licenses.");
            }
            


            // Declares global JavaScript variables holding localized labels for the client
            // scripts; every value except the culture passes through EscapeQuotes because it sits
            // inside single quotes.
            Controls.Add(new LiteralControl(@"
<script type='text/javascript' language='javascript'>
  var ebc_disableEnableFunctions = new Array();
  var serverCulture = '" + AdHocSettings.Culture + @"';
  var fdtFilters = '" + EscapeQuotes(ManagedResources.Instance["Filters"]) + @"';
  var fdtDate = '" + EscapeQuotes(ManagedResources.Instance["Date"]) + @"';
  var fdtSubtotal = '" + EscapeQuotes(ManagedResources.Instance["Subtotal"]) + @"';
  var fdtGrandTotal = '" + EscapeQuotes(ManagedResources.Instance["GrandTotal"]) + @"';
  var fdtRepeater = '" + EscapeQuotes(ManagedResources.Instance["Repeater"]) + @"';
  var fdtSubreport = '" + EscapeQuotes(ManagedResources.Instance["Subreport"]) + @"';
  var fdtColumn = '" + EscapeQuotes(ManagedResources.Instance["Column"]) + @"';
  var fdtField = '" + EscapeQuotes(ManagedResources.Instance["Field"]) + @"';
	var fdtDelete = '" + EscapeQuotes(ManagedResources.Instance["Delete"]) + @"';
  var fdtSmartTag = '" + EscapeQuotes(ManagedResources.Instance["SmartTag"]) + @"';
  var fdtInsert = '" + EscapeQuotes(ManagedResources.Instance["Insert"]) + @"';
  var fdtRemove = '" + EscapeQuotes(ManagedResources.Instance["Remove"]) + @"';
  var fdtAdd = '" + EscapeQuotes(ManagedResources.Instance["Add"]) + @"';
  var fdtPleaseInputText = '" + EscapeQuotes(ManagedResources.Instance["PleaseInputText"]) + @"';
  var fdtPlaceRemoveRepeater = '" + EscapeQuotes(ManagedResources.Instance["PlaceRemoveRepeater"]) + @"';
  var fdtUseRemoveRepeater = '" + EscapeQuotes(ManagedResources.Instance["UseRemoveRepeater"]) + @"';
  var fdtIgnoreWord = '" + EscapeQuotes(ManagedResources.Instance["IgnoreWord"]) + @"';
  var fdtNoSuggestions = '" + EscapeQuotes(ManagedResources.Instance["NoSuggestions"]) + @"';
  var fdtIgnoreAll = '" + EscapeQuotes(ManagedResources.Instance["IgnoreAll"]) + @"';
  var fdtAddToDictionary = '" + EscapeQuotes(ManagedResources.Instance["AddToDictionary"]) + @"';
  var fdtLoading = '" + EscapeQuotes(ManagedResources.Instance["js_Loading"]) + @"';
  var fdtRequestError = '" + EscapeQuotes(ManagedResources.Instance["ThereWasAnErrorProcessingTheRequest"]) + @"';
  var fdtSpellcheckTooltip = '" + EscapeQuotes(ManagedResources.Instance["SpellcheckTooltip"]) + @"';
  var fdtNoIncorrectWords = '" + EscapeQuotes(ManagedResources.Instance["ThereAreNoIncorrectlySpeltWords"]) + @"';
</script>"));

            // Styles for the MultivaluedCheckbox class, with a WebKit-only media query that shifts
            // the inner input up by 2px and a greyed variant for the disabled state.
            Controls.Add(new LiteralControl(@"<style type='text/css'>
.MultivaluedCheckbox {
background-color: white;
line-height: 10px;
vertical-align: baseline;
text-align: center;
border: 1px solid #777;
height: 11px;
width: 11px;
position: relative;
padding:0px;
margin-left: 5px;
}

.MultivaluedCheckbox input {
font-size:12px;
background: none;
vertical-align: top!important;
text-align: center;
line-height: 11px;
height: 12px;
width: 12px;
cursor: pointer;
padding-top: 0px;
border: none;
position: absolute;
left: -1px;
margin: 0px!important;
}

@media screen and (-webkit-min-device-pixel-ratio:0) {  
  .MultivaluedCheckbox input{
	top: -2px;
  }
}

.MultivaluedCheckbox.disabled {
	background-color: #EBEBEB;
	border-color: #B9B9B9;
}
</style>"));


            
            // The path falls back first to AdHocSettings.ImagesPath and then, if that is also
            // null, to the resource-provider URL ending in "image=". Example: with ImagesPath
            // "~/img/" and no RemoveImageName set, each remove button URL becomes
            // "~/img/delete-red.gif".
            if (ImagesPath == null)
			{
                ImagesPath = AdHocSettings.ImagesPath;
			}

            string imagePath = ImagesPath ?? (AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=");
			

			if (imagePath != null)
			{
				string removeImageName = _removeImageName ?? "delete-red.gif";
				JoinedTables.RemoveImageUrl = JoinedTablesSimple.RemoveImageUrl = Selections.RemoveImageUrl = Criterias.RemoveImageUrl = Summary.RemoveImageUrl = imagePath + removeImageName;
				// Dashboard field lists receive the same URL as the main lists; the same pattern
				// repeats for each image below.
				foreach (FieldList fl in _additionalControls)
				{
					fl.RemoveImageUrl = imagePath + removeImageName;
				}

				string insertAboveImageName = _insertAboveImageName ?? "insert-above.gif";
				JoinedTables.InsertAboveImageUrl = JoinedTablesSimple.InsertAboveImageUrl = Selections.InsertAboveImageUrl = Criterias.InsertAboveImageUrl = Summary.InsertAboveImageUrl = imagePath + insertAboveImageName;
				foreach (FieldList fl in _additionalControls)
				{
					fl.InsertAboveImageUrl = imagePath + insertAboveImageName;
				}

				string insertBelowImageName = _insertBelowImageName ?? "insert-below.gif";
				JoinedTables.InsertBelowImageUrl = JoinedTablesSimple.InsertBelowImageUrl = Selections.InsertBelowImageUrl = Criterias.InsertBelowImageUrl = Summary.InsertBelowImageUrl = imagePath + insertBelowImageName;
				foreach (FieldList fl in _additionalControls)
				{
					fl.InsertBelowImageUrl = imagePath + insertBelowImageName;
				}

				string moveUpImageName = _moveUpImageName ?? "move-icon.png";
				JoinedTables.MoveDownImageUrl = JoinedTablesSimple.MoveDownImageUrl = Selections.MoveDownImageUrl = Criterias.MoveDownImageUrl = Summary.MoveDownImageUrl = imagePath + moveUpImageName;
				foreach (FieldList fl in _additionalControls)
				{
					fl.MoveDownImageUrl = imagePath + moveUpImageName;
				}

			}

            // Limits are applied on every prerender, so values changed through properties or
            // AdHocSettings earlier in the request take effect here.
            JoinedTables.MinRowCount = _joinedTablesMinRowCount;
            JoinedTables.MaxRowCount = AdHocSettings.DataSourceLimit;
            JoinedTables.DefaultRowCount = _joinedTablesDefaultRowCount;

            JoinedTablesSimple.MinRowCount = _joinedTablesMinRowCount;
            JoinedTablesSimple.MaxRowCount = AdHocSettings.DataSourceLimit;
            JoinedTablesSimple.DefaultRowCount = _joinedTablesDefaultRowCount;

            Selections.MinRowCount = _selectionMinRowCount;
            Selections.MaxRowCount = AdHocSettings.FieldLimit;
            Selections.DefaultRowCount = _selectionDefaultRowCount;

            // Summary first receives the field selection limits, but the summary-specific
            // assignments at the end of this method run later and are the values that remain.
            Summary.MinRowCount = _selectionMinRowCount;
            Summary.MaxRowCount = AdHocSettings.FieldLimit;
            Summary.DefaultRowCount = _selectionDefaultRowCount;

            foreach (FieldList fl in _additionalControls)
            {
                fl.MinRowCount = _selectionMinRowCount;
                fl.MaxRowCount = AdHocSettings.FieldLimit;
                fl.DefaultRowCount = _selectionDefaultRowCount;
            }

            Criterias.MinRowCount = _criteriaMinRowCount;
            Criterias.MaxRowCount = _criteriaMaxRowCount;
            Criterias.DefaultRowCount = _criteriaDefaultRowCount;

            Summary.MinRowCount = _summaryMinRowCount;
            Summary.MaxRowCount = _summaryMaxRowCount;
            Summary.DefaultRowCount = _summaryDefaultRowCount;


        }

        /// <summary>
        /// After the base handling of a loaded report, this may replace the page with a loading
        /// page and then checks whether the current user may edit the report.
        /// </summary>
        protected override void AfterReportLoaded()
        {
            base.AfterReportLoaded();

            // When ShowLoadingOnDesignerLoad is on and the request lacks fullLoad=1, a loading
            // page built for the current URL is written and Response.End stops the request, so the
            // permission check below does not run on that request.
            if (AdHocSettings.ShowLoadingOnDesignerLoad && System.Web.HttpContext.Current.Request["fullLoad"] != "1")
            {
                var loadingHtml = Utility.RenderLoadingPage(System.Web.HttpContext.Current.Request.Url.ToString());
                System.Web.HttpContext.Current.Response.Write(loadingHtml);
                System.Web.HttpContext.Current.Response.End();

            }

            // Admins and the report's own user pass; any other user gets an exception when the
            // report is view-only or locked, while a report that is neither stays editable by
            // them.
            if (!AdHocSettings.CurrentUserIsAdmin && AdHocContext.CurrentReportSet.UserName != AdHocSettings.CurrentUserName)
            {
                if (AdHocContext.CurrentReportSet.ViewOnly || AdHocContext.CurrentReportSet.IsLocked)
                {
                    throw new Exception(ManagedResources.Instance["js_youCantModifyThisReport"]);
                }
            }
        }
    }
}
