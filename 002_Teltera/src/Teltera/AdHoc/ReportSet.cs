/*
 * Holds one complete ad hoc report definition: named sub-reports such as Detail, Summary, Chart
 * and Maps, the shared joined tables and filters, layout, scheduling and sharing settings, plus a
 * per-instance store of volatile options that is never written out. LoadData processes the form
 * template, consults the rendered-results cache, then runs each visible report in ReportOrder
 * order, collecting one result or error per report and building the processed title, header and
 * footer text. ReadXml and WriteXml round-trip the definition as a ReportSet element whose
 * attributes are followed by visibility, joined-table, filter and report elements in a fixed
 * order. A lighter read path only recovers the exposed table. Load permission and maximum rights
 * come from ReportVisibility, or from the Visibility string when that table is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Drawing;
using System.Drawing.Imaging;
using System.Xml.Serialization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text.RegularExpressions;
using System.Linq;
using Teltera.AdHoc;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;
using Teltera.AdHoc.Exceptions;
using global::AdHoc.Misc;

namespace Teltera.AdHoc
{
	/// <remarks>
	/// Represents a complete AdHoc report.
	/// </remarks>
	[Serializable]
	public class ReportSet : IXmlSerializableEx, IXmlSerializable
	{
		/// <summary>
		/// Keyed per-instance options that WriteXml never saves; the enum overloads use the enum
		/// member's name as the key, so a StandardVolatileOption and its string name reach the same
		/// entry.
		/// </summary>
		private readonly Dictionary<string, object> _volatileOptions = new Dictionary<string, object>();

		#region Paper Presets For Document Points and Twips Conversion

        /// <summary>
        /// The output area is the page less the left and top offsets on both sides: 8.27 − 2 × 0.50
        /// = 7.27 wide and 11.69 − 2 × 0.50 = 10.69 high; none of these six fields is read by
        /// ReadXml or written by WriteXml.
        /// </summary>
        public float PageWidth = 8.27f;
        public float PageHeight = 11.69f;
        public float OutputAreaWidth = 7.27f;
        public float OutputAreaHeight = 10.69f;
        public float OutputAreaLeft = 0.50f;
        public float OutputAreaTop = 0.50f;
		#endregion
		
		/// <summary>
		/// When this is non-empty and LoadData gets the CheckCustomFiltersBlocker option, LoadData
		/// returns null without running any query.
		/// </summary>
		[NonSerialized]
		public string FiltersNotSpecifiedMsg;
		internal List<Teltera.AdHoc.Webservices.SubreportFiltersCollection> _subreportsFilters;
		public bool IsTemplateSubreport = false;
		public bool IsSubreport = false;
		internal bool AutoDrillDown;
		public DesignerType ReportSetDesigner;
		public IFormatter CustomFormatter;
		public string TemplateHtml;
		/// <summary>
		/// ReadXml sets this to true only when the stored ReportSet element has no Distinct
		/// attribute.
		/// </summary>
		internal bool TakeDistinctFromReports;
		[NonSerialized]
		public ReportSetResults Results;
		private bool _missingParameters;
		
		private ReportCollection _reports = new ReportCollection();

		public ReportCollection Reports
		{
			// Both accessors attach this set to the collection, the getter on every read, so a
			// collection swapped in from elsewhere points back at the set it is reached through.
			get
			{
				_reports.ReportSet = this;
				return _reports;
			}
			set
			{
				_reports = value;
				_reports.ReportSet = this;
			}
		}
		/// <summary>
		/// Allows indexing into the Reports property.
		/// </summary>
		public Report this[string key]
		{
			get 
			{
				return Reports[key];
			}
			set 
			{ 
				// The key overwrites the report's own Name so the collection key and Report.Name
				// cannot disagree.
				value.Name = key;
				Reports[key] = value;
			}
		}
		/// <summary>
		/// The enum-keyed overloads forward through option.ToString(), so they share entries with
		/// the string-keyed methods.
		/// </summary>
		internal object GetVolatileOption(StandardVolatileOption option)
		{
		    return GetVolatileOption(option.ToString());
		}

		internal void SetVolatileOption(StandardVolatileOption option, object value)
		{
		    SetVolatileOption(option.ToString(), value);
		}

	    internal void RemoveVolatileOption(StandardVolatileOption option)
	    {
            RemoveVolatileOption(option.ToString());
	    }

		/// <summary>
		/// Unlike GetVolatileOption, this tells a stored null apart from a missing key.
		/// </summary>
		internal bool TryGetVolatileOption(StandardVolatileOption option, out object value)
		{
		    return _volatileOptions.TryGetValue(option.ToString(), out value);
		}

	    /// <summary>
	    /// Only options present on rs are copied; an option rs lacks leaves this set's current
	    /// value in place rather than clearing it.
	    /// </summary>
	    internal void CloneVolatileOptionsFrom(StandardVolatileOption[] options, ReportSet rs)
	    {
	        foreach (StandardVolatileOption option in options)
	        {
	            object value;
                if (rs.TryGetVolatileOption(option, out value))
                    SetVolatileOption(option, value);
	        }
	    }

        /// <summary>
        /// Gets the volatile option.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        public object GetVolatileOption(string key)
        {
            // A missing key yields null instead of the KeyNotFoundException the dictionary indexer
            // would throw, so callers cannot tell a missing key from a stored null here.
            if (!_volatileOptions.ContainsKey(key))
                return null;

            return _volatileOptions[key];
        }

        /// <summary>
        /// Sets the volatile option.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        public void SetVolatileOption(string key, object value)
        {
            // Inserting a null placeholder and then assigning gives insert-or-overwrite; null is a
            // valid stored value.
            if (!_volatileOptions.ContainsKey(key))
            {
                _volatileOptions.Add(key, null);
            }
            _volatileOptions[key] = value;
        }

	    public void RemoveVolatileOption(string key)
	    {
	        // Removing a key that is not present does nothing.
	        if (_volatileOptions.ContainsKey(key))
	        {
	            _volatileOptions.Remove(key);
	        }
	    }

		/// <summary>
		/// Each entry overwrites the same key on the target, keys only the target has are kept, and
		/// reference-type values end up shared by both sets.
		/// </summary>
		internal void CopyVolatileOptionsTo(ReportSet reportSet)
		{
			foreach (string k in this._volatileOptions.Keys)
			{
				reportSet.SetVolatileOption(k, this._volatileOptions[k]);
			}
		}
		
		/// <summary>
		/// Defaults to 2; ReadXml turns any stored value below 1, including a missing attribute,
		/// back into 2.
		/// </summary>
		private int _fieldValueColumnPairs = 2;
		public int FieldValueColumnPairs
		{
			get { return _fieldValueColumnPairs; }
			set
			{
				_fieldValueColumnPairs = value;
				// The value is pushed into every report currently in the set; reports added
				// afterwards keep their own setting.
				foreach (Report report in this.Reports.All) report.FieldValueColumnPairs = value;
			}
		}

        public ReportSetType ReportSetType { get; set; }

        public bool IsDashBoard
        {
            // Dashboards force pagination and grid width minimization off and the responsive grid
            // on in the getters below.
            get { return ReportSetType == ReportSetType.DashboardDesigner; }
        }

        private string _reportId;
        public string ReportID
		{
			get
			{
                // The first read of an empty id assigns a new one from AdHocConfig.NewReportSetID,
                // so the id stays stable for this instance and is what WriteXml saves.
                if (string.IsNullOrEmpty(_reportId)) _reportId = AdHocSettings.AdHocConfig.NewReportSetID;
                return _reportId;
			}
			set { _reportId = value; }
		}
		
		/// <summary>
		/// Returns the default instead of throwing when no name is known, unlike ReportName.
		/// </summary>
		internal string SafeReportName(string defaultValue)
		{
		    if (ReportNameSafe == null)
		        return defaultValue;
		    return ReportNameSafe;
		}
		
		public string ReportNameSafe {get; set;}
		
        public string ReportName
        {
            get
            {
                // Throws while the name is unknown; code that may run before a name is set should
                // read ReportNameSafe or call SafeReportName.
                if (ReportNameSafe == null)
                    throw new Exception("ReportName property unknown. Please set in LoadReport event.");
                return ReportNameSafe;
            }
            set { ReportNameSafe = value; }
        }

        public DateTime DateModified { get; internal set; }
        public DateTime DateCreated { get; internal set; }
		
		/// <summary>
		/// Starts at Utility.ReportVersion; ReadXml parses the stored Version (5 when absent, the
		/// current version when unparsable) but sets it back to Utility.ReportVersion once reading
		/// succeeds, so the stored value is visible only during the read.
		/// </summary>
		private int _version = Utility.ReportVersion;
		/// <remarks>
		/// Read Only, Set by ReadXml.
		/// </remarks>
		public int Version
		{
			get { return _version; }
		}
		
		internal string SafeReportCategory(string defaultValue)
		{
		    // Returns the default instead of throwing when no category is known, unlike
		    // ReportCategory.
		    if (ReportCategorySafe == null)
		        return defaultValue;
		    return ReportCategorySafe;
		}
		
		internal string ReportCategorySafe {get; set;}
		
		/// <remarks>Report category is used for sorting reports by category on the report list page.
		/// This property can be set in the LoadReport event.
		/// </remarks>
		public string ReportCategory
		{
			get
			{
                if (ReportCategorySafe == null)
                    throw new Exception("ReportCategory property unknown. Please set in LoadReport event.");
                return ReportCategorySafe;
			}
			set { ReportCategorySafe = value; }
		}
		
		/// <summary>
		/// Gets category and name concatenated. The inverse of GetNameParts.
		/// </summary>
		internal string ReportFullName
		{
			// Reads the backing properties, so it never throws; with an empty category the result
			// is just the trimmed name.
			get { return GetFullName(ReportCategorySafe, ReportNameSafe); }
			set
			{
				string category, name;
				// Splits on the last category character and assigns through the throwing
				// properties, so both parts end up set; a value with no separator gives an empty
				// category.
				GetNameParts(value, out category, out name);
				ReportName = name;
				ReportCategory = category;
			}
		}
		
		internal bool TryGetFullName(out string name)
		{
			// Returns false whenever the name part is empty, even if a category is set, because
			// GetFullName then yields an empty string.
			name = ReportFullName;
			return !string.IsNullOrEmpty(name);
		}

		public bool ReadOnly{get; set;}

        public bool ViewOnly { get; set; }

        public bool IsLocked { get; set; }

		public bool ExposeAsDatasource{get; set;}
		public bool AllFieldHeadersBold{get; set;}
		public bool SplitAllColumns{get; set;}
		public bool PageBreakOnSplit{get; set;}
		public bool AllFieldHeadersItalic{get; set;}
		public bool PageBreakAfterVisualGroups{get; set;}

		/// <summary>
		/// Created once by each constructor; ReadXml loads its attributes and WriteXml writes them.
		/// </summary>
		private readonly AdHocStyle _style;
		/// <remarks>
		/// Controls how a report appears in Web View.
		/// </remarks>
		public AdHocStyle Style
		{
			get { return _style; }
		}
		/// <summary>
		/// The source table name for the report.  
		/// This property calls into JoinedTables[0].TableName.
		/// </summary>
		public string Source
		{
			get 
			{
				// An empty string stands for no source, whether the table list is empty or its
				// first entry is null.
				if (JoinedTables == null || JoinedTables.Count == 0)
					return "";
				JoinedTable joinedTable = JoinedTables[0];
				return joinedTable != null ? joinedTable.TableName : "";
			}
			set 
			{
				// Only the first joined table is renamed, so its join conditions stay; with no
				// tables a bare JoinedTable becomes the first entry.
				value = ReportArchiveConverter.ConvertTableName(value);
				JoinedTable joinedTable;
				if (JoinedTables.Count > 0)
				{
					joinedTable = JoinedTables[0];
					joinedTable.TableName = value;
				}
				else
				{
					joinedTable = new JoinedTable();
					joinedTable.TableName = value;
					JoinedTables.Add(joinedTable);
				}
			}
		}
		public FilterCollection Filters{get; set;}
        public FilterValue FilterValue { get; set; }
        
        public string HeaderJustification
        {
			// These string views parse through AlignToolkit with Left as the fallback for
			// unrecognized text; ReadXml and WriteXml work on the Inner fields directly.
			get { return AlignToolkit.AlignToString(HeaderJustificationInner); }
			set	{ HeaderJustificationInner = AlignToolkit.StringToAlign(value, HorizontalAlign.Left); }
        }

        public string FooterJustification
        {
			get { return AlignToolkit.AlignToString(FooterJustificationInner); }
			set	{ FooterJustificationInner = AlignToolkit.StringToAlign(value, HorizontalAlign.Left); }
        }

		public string DescriptionJustification
		{
			get { return AlignToolkit.AlignToString(DescriptionJustificationInner); }
			set	{ DescriptionJustificationInner = AlignToolkit.StringToAlign(value, HorizontalAlign.Left); }
		}

		public string TitleJustification
		{
			get { return AlignToolkit.AlignToString(TitleJustificationInner); }
			set	{ TitleJustificationInner = AlignToolkit.StringToAlign(value, HorizontalAlign.Left); }
		}

		public string HeaderImageJustification
		{
			get { return AlignToolkit.AlignToString(HeaderImageJustificationInner); }
			set { HeaderImageJustificationInner = AlignToolkit.StringToAlign(value, HorizontalAlign.Left); }
		}

        internal HorizontalAlign HeaderJustificationInner = HorizontalAlign.Left;

        internal HorizontalAlign FooterJustificationInner = HorizontalAlign.Left;

        internal HorizontalAlign DescriptionJustificationInner = HorizontalAlign.Left;

		internal HorizontalAlign TitleJustificationInner = HorizontalAlign.Left;

		internal HorizontalAlign HeaderImageJustificationInner = HorizontalAlign.Left;

        /// <summary>
        /// The header at the top of the report.
        /// </summary>
        public string Header{get; set;}
        public string PageHeader { get; set; }
        /// <summary>
        /// The footer at the bottom of the report.
        /// </summary>
        public string Footer { get; set; }
        /// <summary>
        /// The CSS to be added to the style sheet on the report viewer.
        /// </summary>
        public string CustomCss { get; set; }

		/// <summary>
		/// Base64 of the binary-serialized table, or an empty string for none; WriteXml stores it
		/// verbatim in the ExposedTable attribute.
		/// </summary>
		internal string _exposedTable = "";
		/// <summary>
		/// All the columns used by this report set, tables, report set filers, calculated fields from all the reports. 
		/// Send null to remove exposed table.
		/// </summary>
		public Teltera.AdHoc.Database.Table ExposedTable
		{
			set
			{
				// Passing null clears the table and turns ExposeAsDatasource off, whereas a
				// serialization failure only clears the string and leaves ExposeAsDatasource as it
				// was.
				if (value == null)
				{
					_exposedTable = "";
					ExposeAsDatasource = false;
					return;
				}
				MemoryStream stream = new MemoryStream();
				System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bformatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				try
				{
                    bformatter.Serialize(stream, value);
				}
				catch
				{
					_exposedTable = "";
					return;
				}
				finally
				{
					stream.Close();
				}
				// MemoryStream.ToArray still returns the buffer after Close, so reading it after
				// the finally block works.
				_exposedTable = Convert.ToBase64String(stream.ToArray());
			}
		}
		
		public bool CsvOnly{get; set;}
		public bool RemoveCsvHeaders{get; set;}
		
		/// <summary>
		/// The title of the report.
		/// </summary>
		public string Title
		{
			get;set;
		}
		
		[Obsolete("Use 'Title' property instead of this.")]
		public string RowTitle
		{
			get { return Title; }
			set { Title = value; }
		}

		private bool distinct = false;
		/// <summary>
		/// Nulls the reports fields.  This property affects all included reports.
		/// </summary>
		internal void FixDistinctByReport(bool value)
		{
			// Sets only the set-level flag; the Distinct setter also overwrites every report's
			// Distinct.
			this.distinct = value;
		}
		public bool Distinct
		{
			get { return this.distinct; }
			set
			{
				this.distinct = value;
				// Every current report takes the same value, so a per-report Distinct is lost when
				// this is set.
				foreach (Report report in this.Reports.All) report.Distinct = value;
			}
		}

		public string Description{get; set;}

		public bool LandscapePrinting{get; set;}
		public bool ShowPageNumber{get; set;}
		public bool ShowDateTime{get; set;}

		private bool _usePaginationInWebView = true;
		public bool UsePaginationInWebView
		{
			get
			{
				// always ignore this property for pivot, they are not compatitable
				if (VisualGroupStyle == VisualGroupStyle.AnalysisGrid 
                    || VisualGroupStyle == VisualGroupStyle.VGHierarchy
                    || IsDashBoard)
					return false;
				// The stored value survives while the style or dashboard override applies, but
				// WriteXml writes this getter, so such a set saves False.
				return _usePaginationInWebView;
			}
			set
			{
				_usePaginationInWebView = value;
			}
		}
		
		public bool AddBookmarkForVisualGroup { get; set; }

        private bool _minimizeGridWidth = true;
        public bool MinimizeGridWidth
        {
            get
            {
                // As with pagination, WriteXml saves this getter, so a dashboard is written as
                // False even if the field is true.
                if (IsDashBoard)
                    return false;
                return _minimizeGridWidth;
            }

            set
            {
                _minimizeGridWidth = value;
            }
        }
		
		/// <summary>
		/// The number of rows to display on each page.
		/// </summary>
		public int ItemsPerPage { get; set; }
		
		/// <summary>
		/// used internal to bypass any pagination queries
		/// </summary>
		internal void PreventPagination()
		{
			// The flag is stored before the clamp below; ItemsPerPageForRendering does not read
			// it, so the limit still comes from paging and export state.
			SetVolatileOption(StandardVolatileOption.PreventPagination, true);

			int itemsPerPage = ItemsPerPageForRendering;

			Report det = ExistingDetailOrNull;
			if (det != null)
			{
				// Negative Tops, including the unset int.MinValue, and Tops above the page size
				// become the page size: with 20 rows per page a Top of 500 or −1 becomes 20 and a
				// Top of 10 stays.
				if (det.Top < 0 || det.Top > itemsPerPage)
					det.Top = itemsPerPage;
			}

			Report sum = ExistingSummaryOrNull;
			if (sum != null)
			{
				if (sum.Top < 0 || sum.Top > itemsPerPage)
					sum.Top = itemsPerPage;
			}
		}
		
		internal int ItemsPerPageForRendering
		{
			get
			{
				// Utility.GetBool converts whatever is stored for Exporting; a missing option
				// reads as null.
				Boolean exporting = Utility.GetBool(GetVolatileOption(StandardVolatileOption.Exporting));

				// Paging applies only in web view and when not exporting; otherwise a fixed large
				// row count is returned.
				if (UsePaginationInWebView && !exporting)
				{
					return ItemsPerPage;
				}
				return 2147483605;
			}
			set
			{
				ItemsPerPage = value;
			}
		}
		
		public int ColumnsInPivotGroup { get; set; }

		/// <summary>
		/// Set to true to show visual group data labels.  This only applies to 
		///  pie, area, bar graphs, line graphs, and timeline charts.
		/// </summary>
		[Obsolete("Use the visual group style dropdown to set whether labels are shown")]
		public bool ShowVisualGroupLabels{get; set;}
		
		[Obsolete]
		public string Database {get; set;}
		
		/// <summary>
		/// The VisualGroup style property controls whether the subrecords of a 
		/// VisualGroup are shown as a CommaDelimited list or as Columns.  It is not a 
		/// separate option or toggle. 
		/// </summary>
		public VisualGroupStyle VisualGroupStyle{get; set;}

        internal bool HasValidAnalysisGridReport
        {
            get
            {
                // False when there is no Detail report at all.
                Report test = ExistingDetailOrNull;
                return (test != null) && (test.IsValidAnalysisGrid);
            }
        }

		[Obsolete("Use DrillDownKeys property instead")]
		public string DrillDownKey
		{
			// These map to slots 0 and 1 of DrillDownKeys; WriteXml writes these attribute names
			// empty and saves the whole collection under DrillDownKeys.
			get { return DrillDownKeys[0]; }
			set { DrillDownKeys[0] = value; }
		}

		[Obsolete("Use DrillDownKeys property instead")]
		public string DrillDownKey2
		{
			get { return DrillDownKeys[1]; }
			set { DrillDownKeys[1] = value; }
		}

        private DrillDownKeys _drillDownKeys = new DrillDownKeys();
        public DrillDownKeys DrillDownKeys
        {
            get { return _drillDownKeys; }
        }

		public bool IgnoreDdkValue1{get; set;}
		
		/// <summary>
		/// DateTimeToolkit.NullDateTime marks a set with no schedule time.
		/// </summary>
		public DateTime Schedule = DateTimeToolkit.NullDateTime;
		
		private string schedulerTimeZoneId;
        public string SchedulerTimeZoneId
		{
            get
            {
                // With no id stored but a known offset, a zone implied by that offset is looked up
                // and cached here, so later reads and WriteXml return it.
                if (string.IsNullOrEmpty(schedulerTimeZoneId) && ScheduleTimeZone != -1)
                {
                    // try to find timezone id based on "ScheduleTimeZone" and set it
                    TimeZoneInfo tzi = TimeZoneResolver.GetImpliedTimeZoneInfoForOffset(ScheduleTimeZone);
                    if (tzi != null)
                    {
                        schedulerTimeZoneId = tzi.Id;
                    }
                }
                
                return schedulerTimeZoneId;
            }
            set
            {
                schedulerTimeZoneId = value;
                
                // When the id resolves, ScheduleTimeZone is overwritten with the zone's base
                // offset in minutes, for example 330 for a +05:30 zone; BaseUtcOffset leaves out
                // daylight saving, and an unresolved id keeps the old offset.
                TimeZoneInfo timeZone = TimeZoneResolver.GetTimeZoneFromId(schedulerTimeZoneId);
                if (!string.IsNullOrEmpty(value) && timeZone != null)
                {
                    ScheduleTimeZone = (int) timeZone.BaseUtcOffset.TotalMinutes;
                }
            }
		}
		
		/// <summary>
		/// Minutes from UTC; −1 means no offset is known.
		/// </summary>
		public int ScheduleTimeZone = -1;
		
		public DateTime ScheduleUtc
		{
		    get
		    {
		        // The conversion uses both the minute offset and the resolved zone id, so setting
		        // either one changes the result.
		        return TimeZoneResolver.GetUtcDateTime(
		                            Schedule,
		                            ScheduleTimeZone,
		                            SchedulerTimeZoneId
		                        );
		    }
		}

		private string _recipients;
		/// <summary>
		/// Gets or Sets the recipients in the case of a schedule report.  This will have all 
		///  of the carriage returns and linefeeds stripped out of it.
		/// </summary>
		public string Recipients
		{
			get
			{
				// A stored null reads as an empty string.
				if (_recipients == null)
					return "";
				return _recipients;
			}
			set
			{
				// Null and empty values are stored unchanged; otherwise every CR and LF is
				// removed, so "one;\r\ntwo" becomes "one;two".
				_recipients = string.IsNullOrEmpty(value) ? value : value.Replace("\r", "").Replace("\n", "");
			}
		}

		public RepeatType RepeatType;
		public string SendEmailAs;
		public string ReportDesigner = "AdHocReportDesigner";
        /// <summary>
        /// Gets or Sets the Owner of the report.
        /// </summary>
        public string Owner
        {
            // Owner is only another name for the UserName field.
            get { return UserName; }
            set { UserName = value; }
        }
		/// <summary>
		/// A single rights word or a comma-separated list of users and roles; CanBeLoadedInternal
		/// uses it only when ReportVisibility is empty.
		/// </summary>
		public string Visibility;
		public string UserName;
		public bool Global = false;
		
		[Obsolete]
		public int ColumnsCount { get; set; }

		public string ProcessedDescription
		{
			get
			{
				// Each Processed getter prefers the text the last LoadData built and otherwise
				// runs the raw property through ProcessResponseText, with ?? mapping a null result
				// to an empty string on that fallback path.
				if (string.IsNullOrEmpty(_processedDescription))
					return StringToolkit.ProcessResponseText(Description) ?? "";
				return StringToolkit.ProcessResponseText(_processedDescription);
			}
		}
        
        public string ProcessedTitle
        {
			get
			{
				if (string.IsNullOrEmpty(_processedTitle))
					return StringToolkit.ProcessResponseText(Title) ?? "";
				return StringToolkit.ProcessResponseText(_processedTitle);
			}
        }
		public string ProcessedHeader
		{
			get
			{
				if (string.IsNullOrEmpty(_processedHeader))
					return StringToolkit.ProcessResponseText(Header) ?? "";
				return StringToolkit.ProcessResponseText(_processedHeader);
			}
		}
		public string ProcessedPageHeader
		{
			get
			{
				if (string.IsNullOrEmpty(_processedPageHeader))
					return StringToolkit.ProcessResponseText(PageHeader) ?? "";
				return StringToolkit.ProcessResponseText(_processedPageHeader);
			}
		}
		public string ProcessedFooter
		{
			get
			{
				// The test is inverted compared with the other four getters, but it picks the same
				// source.
				if (!string.IsNullOrEmpty(_processedFooter))
					return StringToolkit.ProcessResponseText(_processedFooter);
				return StringToolkit.ProcessResponseText(Footer) ?? "";
			}
		}
		
		/// <summary>
		/// Empty until LoadData fills them, so before any run the getters fall back to the raw
		/// properties; LoadData may also set them to null, which falls back the same way.
		/// </summary>
		private string _processedDescription = string.Empty;
		private string _processedTitle = string.Empty;
		private string _processedHeader = string.Empty;
		private string _processedPageHeader = string.Empty;
		private string _processedFooter = string.Empty;
		
		/// <summary>
		/// Checks Contains first, so a missing name gives null instead of going through the
		/// collection's indexer as Detail, Summary, Chart and Map do.
		/// </summary>
		internal Report GetExistingReportOrNull(string reportName)
		{
			// make sure this is silent, since it will be called for previously stored reports
			return Reports.Contains(reportName) ? Reports[reportName] : null;
		}

		internal Report ExistingDetailOrNull
		{
			get { return GetExistingReportOrNull("Detail"); }	
		}

		internal Report ExistingSummaryOrNull
		{
			get { return GetExistingReportOrNull("Summary"); }	
		}

		public Report Detail
		{
			get { return Reports["Detail"]; }	
			set { Reports["Detail"] = value; }
		}
		internal bool HasDetail
		{
			get { return Reports.Contains("Detail"); }
		}
		public Report Summary
		{
			get { return Reports["Summary"]; }
			set { Reports["Summary"] = value; }
		}
		internal bool HasSummary
		{
			get { return Reports.Contains("Summary"); }
		}

		public Report Chart 
		{ 
			get { return Reports["Chart"]; }
			set { Reports["Chart"] = value; }
		}
		internal bool HasCharts
		{
			get 
            {
                // Looks at IsChart on every report, not at the Chart key.
                foreach (Report report in Reports.All)
                    if (report.IsChart) return true;
                return false;
			}
		}

		internal Report ExistingMapOrNull
		{
			get { return GetExistingReportOrNull("Maps"); }	
		}

		public Report Map 
		{ 
			get { return Reports["Maps"]; }
			set { Reports["Maps"] = value; }
		}
		internal bool HasMaps
		{
			get { return Reports.Contains("Maps"); }
		}

		/// <remarks>
		/// This property represents the order in which the reports are shown.  A report set
		///  can contain many reports.  If this property returns a StringCollection in which 
		///  the detail report is the first element, subsequent elements show the additional 
		///  reports.
		///  Offset and FalseOffset nomenclature is in preparation for considering totals
		///  and subtotals as part of visual group ordering.
		/// </remarks>
		public StringCollection ReportOrder
		{
			get
			{
				// Position.X acts as the column and Position.Y as the row of a grid that is read
				// row by row.
				int maxOffset = -1;
				int maxFalseOffset = -1;
				foreach (Report r in Reports.All)
				{
					maxOffset = maxOffset > r.Position.X ? maxOffset : r.Position.X;
					maxFalseOffset = maxFalseOffset > r.Position.Y ? maxFalseOffset : r.Position.Y;
				}
				// A report that shares both coordinates with an earlier one moves to a new row
				// past the current maximum; reading the order therefore rewrites positions.
				for (int i=0;i<Reports.Count;i++)
				{
					for (int j=i+1; j<Reports.Count; j++)
					{
						if ((_reports[i].Position.X == _reports[j].Position.X)
							&&(_reports[i].Position.Y == _reports[j].Position.Y))
						{
							maxFalseOffset++;
							_reports[j].Position.Y = maxFalseOffset;
						}
					}
				}
				// Example: A at (0,0), B at (0,0) and C at (0,1) give maxOffset 0 and
				// maxFalseOffset 1; B moves to row 2, the 1 × 3 grid holds A, C, B, and that is
				// the order returned.
				string[] reports = new string[(maxOffset + 1) * (maxFalseOffset + 1)];
				foreach (Report r in Reports.All)
				{
					reports[r.Position.Y * (maxOffset + 1) + r.Position.X] = r.Name;
				}
				StringCollection output = new StringCollection();
				for (int i=0; i < reports.Length; i++)
				{
					// Empty grid cells are skipped, so gaps in positions do not show up as
					// entries.
					if (reports[i] != null)
						output.Add(reports[i]);
				}
				return output;
			}
			set
			{
				// Reports are placed at (0, i) in list order; a name with no report still uses an
				// index, which leaves a gap but keeps the relative order.
				int i = 0;
				foreach (string reportName in value)
				{
					if (Reports.Contains(reportName))
					{
						Reports[reportName].Position = new Position(0, i, 0, 0);
					}
					i++;
				}
			}
		}
		
		internal bool CanBeLoadedInternal(bool checkUserPermission,
		                                    string currentUserName,
		                                    bool currentUserIsAdmin,
		                                    string[] currentUserRoles)
		{
			// With permission checks off, every set can be loaded.
			if (!checkUserPermission)
				return true;

			Hashtable hashtable = new Hashtable();
			// When the rights table has entries, only keys whose rights are not "None" count as
			// grants.
			if (ReportVisibility.Count > 0)
			{
				foreach (string key in ReportVisibility.Keys)
				{
					if (ReportVisibility[key].ToString() != "None")
						hashtable[key] = key;
				}

				// The owner and administrators may load any set, before any entry is looked at.
				if ((UserName == currentUserName) | currentUserIsAdmin)
					return true;

				if (hashtable.Contains(currentUserName))
					return true;

				// A role passes only if it is a key with rights other than "None".
				foreach (string role in currentUserRoles)
				{
					if (hashtable.Contains(role) && ReportVisibility[role].ToString() != "None")
						return true;
				}

				// An Everyone entry with rights other than "None" opens the set to all users.
				if (hashtable.Contains("Everyone") && (string)ReportVisibility["Everyone"] != "None")
					return true;

				return false;
			}

			// With an empty rights table the Visibility string decides; a comma list such as
			// "Sales,Support" is turned into keys, while a single value is compared directly in
			// the switch below.
			if (Visibility.IndexOf(",") != -1)
			{
				foreach (string s in Visibility.Split(','))
					hashtable[s] = hashtable;
			}
			if ((UserName == currentUserName) | currentUserIsAdmin)
                return true;

			if (hashtable.Contains(currentUserName))
				return true;

			// "Everyone" admits all users and "OnlyMe" only the owner; any other value admits a
			// user having a role equal to it or listed in it.
			switch (Visibility)
			{
				case "Everyone":
					return true;
				case "OnlyMe":
					return (UserName == currentUserName);
                default:
				    foreach (string role in currentUserRoles)
				        if (Visibility == role || hashtable.Contains(role))
				            return true;
				    break;
			}

			return false;
		}
		
		public bool CanBeLoaded
		{
			get
			{
				return CanBeLoadedInternal(AdHocSettings.CheckUserPermission,
				                            AdHocSettings.CurrentUserName,
                                            AdHocSettings.CurrentUserIsAdmin,
				                            AdHocSettings.CurrentUserRoles);
			}
		}
		
		/// <summary>
		/// fullName must be non-empty, since its first character is read.
		/// </summary>
		public string[] GetColumnNameArray(string fullName)
		{
			if (fullName[0] == '[')
				fullName = fullName.Substring(1);

			// Splitting on '[' and then dropping each trailing '.' except on the last part turns
			// "[dbo].[Orders].[Id]" into dbo, Orders and Id; an unbracketed "Orders.Id" stays one
			// part.
			string[] columnParts = fullName.Split('[');
			for (int i = 0; i < columnParts.Length; i++)
			{
				if (i < columnParts.Length - 1 && columnParts[i][columnParts[i].Length - 1] == '.')
					columnParts[i] = columnParts[i].Substring(0, columnParts[i].Length - 1);
				columnParts[i] = columnParts[i].RemoveSubstrings("[", "]");
			}
			return columnParts;
		}
		/// <summary>
		/// Get the name like in the database (schema.table.columnname)
		/// </summary>
		/// <param name="columnName">[columnname or table.columnname or schema.table.columnname]</param>
		/// <returns>schena.table.columnname or throw exception if not found</returns>
		public string GetQualifiedName(string columnName)
		{
			string sqlName = null;
			DatabaseSchema schema = AdHocContext.Driver.DatabaseSchema;
			string[] columnParts = GetColumnNameArray(columnName);
			if (columnParts.Length == 3)
			{
				Column column;
				// The schema's table read lock is held only while the table and column are looked
				// up.
				using (schema.ReadLockTables)
					column = schema.Tables[String.Format("[{0}].[{1}]", columnParts[0], columnParts[1])].Columns[columnParts[2]];
				if (column != null)
					return columnName;
			}
			// With no joined tables there is nothing to search, so the name is reported as not
			// found.
			if (JoinedTables.Count == 0)
                throw new Exception(columnName + " not found in Report Table Collection");
            using (schema.ReadLockTables)
            {
                foreach (JoinedTable joinedTable in JoinedTables)
                {
                    // A "*" first part is never looked up.
                    if (columnParts[0] != "*")
                    {
                        Column column = schema.Tables[joinedTable.TableName].Columns[columnParts[0]];
                        // The first joined table holding a matching column wins, and its SqlName
                        // is returned.
                        if (column != null && sqlName == null)
                            sqlName = column.SqlName;
                    }
                }
            }
            if (sqlName == null)
                throw new Exception(columnName + " not found in Report Table Collection");
			return sqlName;
		}

		internal string GetMaxRights()
		{
			return GetMaxRights(new ReportListAuxData());
		}

		internal string GetMaxRights(ReportListAuxData auxData)
		{
			// Administrators and the owner always get Full Access, whatever the rights table says.
			if (auxData.Setting_CurrentUserIsAdmin || (auxData.Setting_CurrentUserName == UserName))
				return "Full Access";

			if (ReportVisibility.Count > 0)
			{
				StringBuilder sb = new StringBuilder();
				// The user's own entry is collected even when it is "None"; role entries and
				// Everyone are collected only when not "None".
				sb.Append("None,");
				
				Hashtable rv = ReportVisibility;
				if (rv.Contains(auxData.Setting_CurrentUserName))
				{
					sb.AppendFormat("{0},", rv[auxData.Setting_CurrentUserName].ToString());
				}
				foreach (string role in auxData.Setting_CurrentUserRoles)
				{
					if (rv.Contains(role) && ReportVisibility[role].ToString() != "None")
					{
						sb.AppendFormat("{0},", rv[role].ToString());
					}
				}
				if (rv.Contains("Everyone") && ((string)ReportVisibility["Everyone"]) != "None")
				{
					sb.AppendFormat("{0},", rv["Everyone"]);
				}
				// The strongest collected right wins in the fixed order Full Access, Read Only,
				// View Only, Locked: a role granting View Only and Everyone granting Read Only
				// gives Read Only.
				if (sb.ToString().Contains("Full Access"))
				{
					return "Full Access";
				}
				if (sb.ToString().Contains("Read Only"))
				{
					return "Read Only";
				}
                if (sb.ToString().Contains("View Only"))
                {
                    return "View Only";
                }
                if (sb.ToString().Contains("Locked"))
                {
                    return "Locked";
                }
			}
			// An empty rights table also gives None here, since the Visibility string is not
			// consulted.
			return "None";
		}

		internal ReportSetSettings Settings {get; set;}
		
		/// <summary>
		/// Gets the SQL to run for this reportset. This is a combination
		///  of the SQL for the Detail and Summary tables.
		/// </summary>
		public string SQL
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				// Follows ReportOrder, which may renumber positions as a side effect.
				foreach (string s in ReportOrder)
				{
					Report report = Reports[s];
                    // Only reports with fields or with extra column values contribute, each as a
                    // "-- Name" line, its SQL and a semicolon, followed by a "-- Name Totals"
                    // block when totals SQL exists.
                    if (report != null && (report.Fields.Count > 0 || (report.ExtraColumn != null && report.ExtraColumnValue.Count > 0)))
					{
						sb.Append("-- " + s + Environment.NewLine + report.SQL + ";" + Environment.NewLine + Environment.NewLine);
						string totalsSQL = report.TotalsSQL;
						if (!string.IsNullOrEmpty(totalsSQL))
						{
							sb.Append("-- " + s + " Totals" + Environment.NewLine + totalsSQL + ";" + Environment.NewLine + Environment.NewLine);
						}
					}
				}
				return sb.ToString();
			}
		}

		internal string IsValidEx
		{
			get
			{
				// Reports without fields are skipped; the first non-empty message is returned and
				// an empty string means every checked report is valid.
				foreach (Report report in Reports.All)
				{
                    if (report.Fields.Count > 0)
                    {
    					string sValid = report.IsValidEx;
    					if (!string.IsNullOrEmpty(sValid))
    						return sValid;
                    }
				}
				return "";
			}
		}
		public bool IsValid
		{
			get
			{
				foreach (Report report in Reports.All)
				{
					// Reports without fields are never validated, so an all-empty set counts as
					// valid.
					if (report.Fields.Count > 0 && !report.IsValid)
						return false;
				}
				return true;
			}
		}

		private bool enableResponsiveGrid = true;
		public bool EnableResponsiveGrid 
		{
			get 
            {
                // A dashboard is always responsive, and a set-level false wins over any report's
                // value.
                if (IsDashBoard)
                    return true;

				if (!enableResponsiveGrid)
					return false;

				// Otherwise the Detail report's setting applies, then the first report's, then
				// true for an empty set.
				Report detailReport = ExistingDetailOrNull;
				if (detailReport != null)
					return detailReport.EnableResponsiveGrid;

				return Reports.Count > 0 ? Reports[0].EnableResponsiveGrid : true;
			}
			set
			{
				enableResponsiveGrid = value;
				// The setter pushes the value into every current report.
				foreach (Report report in this.Reports.All) report.EnableResponsiveGrid = value;
			}
		}
		
		/// <summary>
		/// A hashtable of report or user name to AdHoc permission specifying when the report
		/// can be loaded, read only, can be edited etc.
		/// </summary>
		public Hashtable ReportVisibility{get; set;}
		
		public bool IsRenderingToPicture { get; set; }

		private string[] _ownerTenantId = new string[0];
		/// <summary>
		/// ReadXml fills this from a ';'-separated attribute with empty entries dropped, defaulting
		/// to "_global_"; WriteXml may add the current tenant when this is empty.
		/// </summary>
		public string[] OwnerTenantID { get { return _ownerTenantId; } set { _ownerTenantId = value; } }

		internal string AdvancedConstraints
        {
            get { return advancedConstraints; }
            set
            {
                // Changing the text drops the cached constraint list so the next
                // GenerateAdvancedConstraints parses it again.
                advancedConstraints = value;
                generatedAdvancedConstraints = null;
            }
        }

        private List<Constraint> generatedAdvancedConstraints;

        internal List<Constraint> GenerateAdvancedConstraints(DatabaseSchema schema)
	    {
            // The list is built once and then cached, so a later call with a different schema
            // still gets the columns found in the first one.
            if (generatedAdvancedConstraints == null)
            {
                generatedAdvancedConstraints = new List<Constraint>();
                if (!string.IsNullOrEmpty(AdvancedConstraints))
                {
                    HashSet<string> checkedConstraints = new HashSet<string>();
                    // The text is split on "#$#" with empty pieces dropped, and must give a
                    // non-zero even count; only odd-indexed pieces are constraint specs, so
                    // "k1#$#L$#$R#$#k2#$#L2$#$R2$#$LEFT_OUTER" yields an INNER constraint and a
                    // LEFT_OUTER one.
                    string[] constraintParts = AdvancedConstraints.Split(new string[] { "#$#" }, StringSplitOptions.RemoveEmptyEntries);
                    if ((constraintParts.Length > 0) && (constraintParts.Length % 2 == 0))
                    {
                        for (int i = 1; i < constraintParts.Length; i += 2)
                        {
                            // we had two identical items in AdvancedConstraints
                            if (checkedConstraints.Contains(constraintParts[i]))
                                continue;
                            string[] parts = constraintParts[i].Split(new string[] { "$#$" }, StringSplitOptions.RemoveEmptyEntries);
                            // Each spec is "left$#$right" with an optional third join-type part; a
                            // pair whose columns cannot both be found is dropped without error.
                            var leftColumn = schema.FindColumn(parts[0]);
                            var rightColumn= schema.FindColumn(parts[1]);
                            if ((leftColumn != null) && (rightColumn != null))
                            {
                                Constraint constraint = new Constraint(leftColumn, rightColumn);
                                constraint.IsAdvanced = true;
                                constraint.AdvancedType = JoinType.INNER;
                                JoinType joinType;
                                if ((parts.Length == 3) && Enum.TryParse<JoinType>(parts[2], out joinType))
                                    constraint.AdvancedType = joinType;
                                generatedAdvancedConstraints.Add(constraint);
                            }
                            // Recording the spec text means a repeated spec is skipped even when
                            // its columns were not found the first time.
                            checkedConstraints.Add(constraintParts[i]);
                        }
                    }
                }
            }
            return generatedAdvancedConstraints;
        }

		/// <summary>
		/// Assigning this field directly rather than through AdvancedConstraints leaves any
		/// previously generated list in place.
		/// </summary>
		internal string advancedConstraints = "";

        private static string GetFieldName(Field field)
        {
            // The identity used when ordering template fields: the bound column's full name, or
            // ColumnName when no column is bound.
            return field.DbColumn == null ? field.ColumnName : field.DbColumn.FullName;
        }

		public ReportSetResults LoadData(ReportOutputOptions options)
		{
			string htmlCacheSignature, paginationSignature;
			object renderedReportSet;
			CacheRecordOptions cacheOptions;
			// No caching, no export and no designer preview; the out values are discarded and
			// hidden filters are removed after the run.
			return LoadData(options, false, false, false, false, out htmlCacheSignature, out paginationSignature, out renderedReportSet, out cacheOptions, "", "");
		}

		internal ReportSetResults LoadData(ReportOutputOptions options, bool useCache, bool invalidateInCache, bool export, bool previewInDesigner, out string htmlCacheSignature, out string paginationSitgnature, out object renderedReportSet, out CacheRecordOptions cacheOptions, string htmlCacheKey, string paginationKey)
		{
			return LoadData(options, useCache, invalidateInCache, export, previewInDesigner, out htmlCacheSignature, out paginationSitgnature, out renderedReportSet, out cacheOptions, htmlCacheKey, paginationKey, true);
		}

		internal ReportSetResults LoadData(ReportOutputOptions options, bool useCache, bool invalidateInCache, bool export, bool previewInDesigner, out string htmlCacheSignature, out string paginationSitgnature, out object renderedReportSet, out CacheRecordOptions cacheOptions, string htmlCacheKey, string paginationKey, bool removeHiddenFilters)
		{
			// Template errors are held, not thrown: the first report that reaches the query stage
			// gets this exception as its result and the loop stops there, so later reports get no
			// entry.
			Exception templateException = null;
			try
			{
				ProcessReportSetTemplate();
			}
			catch (Exception ex)
			{
				templateException = ex;
			}

			ReportSetResults results = new ReportSetResults();
			// The pre-execute notification runs before the filter blocker check, which sits
			// outside the try block below.
			AdHocSettings.ReportSetEventWatchers.PreExecuteReportSet(this);

			// Returns null rather than an empty result set when required custom filters are
			// missing.
			if ((options & ReportOutputOptions.CheckCustomFiltersBlocker) != 0 && !string.IsNullOrEmpty(FiltersNotSpecifiedMsg))
			{
				htmlCacheSignature = "";
				paginationSitgnature = "";
				renderedReportSet = "";
				cacheOptions = null;
				return null;
			}

			try
			{
				cacheOptions = null;
				renderedReportSet = null;
				// Both signatures are computed on every call; the HTML signature is cleared below
				// when caching is off, while the pagination signature is kept.
				FusionCache.ReportSetSignature(this, htmlCacheKey, paginationKey, out htmlCacheSignature, out paginationSitgnature);
				if (useCache && AdHocSettings.DataCacheInterval > 0)
				{
					// Invalidation and designer preview remove the cached render first, so the
					// lookup below misses and the set is run again.
					if (invalidateInCache || previewInDesigner)
						AdHocContext.Caches.RenderedResultsCache.Remove(htmlCacheSignature);
					renderedReportSet = FusionCache.GetFromCache(htmlCacheSignature, export, out cacheOptions);
					// A cache hit returns null with renderedReportSet filled in, so a caller tells
					// it from the blocker case by checking renderedReportSet.
					if (renderedReportSet != null)
					{
						AdHocSettings.ReportSetEventWatchers.PostExecuteReportSet(this);
						return null;
					}
				}
				else
				{
					htmlCacheSignature = "";
				}

				// Reports are gathered in ReportOrder order by matching names against the
				// collection.
				List<Report> orderedReports = new List<Report>();
				StringCollection order = ReportOrder;
				foreach (string reportName in order)
				{
					foreach (Report report in Reports.All)
					{
						if (report.Name == reportName)
							orderedReports.Add(report);
					}
				}

				foreach (Report report in orderedReports)
				{
					// Unnamed reports, reports no longer in the collection and hidden reports get
					// no entry.
					if (report.Name == null || Reports[report.Name] == null || !report.Visible)
						continue;

					if (report.IsVisualization)
					{
						// Visualizations get an empty formatted result without any query.
						results.Add(report.Name, new ReportQueryExecuteResult(report, new TableFormatResultCollection()));
						continue;
					}

					// A report with no fields, no extra column values and no UseAllFields gets no
					// entry at all.
					if (report.Fields.Count == 0 && (report.ExtraColumn == null || report.ExtraColumnValue.Count == 0) && !report.UseAllFields)
						continue;

					// Charts are run only when the Graphics option is set.
					if (report.IsChart && (options & ReportOutputOptions.Graphics) == 0)
						continue;

					if (templateException != null)
					{
						results.Add(report.Name, new ReportQueryExecuteResult(report, templateException));
						break;
					}

					TableFormatResultCollection formattedResults = null;
					Exception error = null;
					// Grids lose their hidden fields and still run; any other report that had
					// hidden fields is skipped below; the report objects are changed in place.
					bool hiddenFieldsRemoved = report.Fields.HiddenFieldsPresent;
					if (hiddenFieldsRemoved && report.IsGrid)
						report.Fields.RemoveHiddenFields();

					if (report.IsDetail && report.ExtraColumn != null)
					{
						// If the extra column itself is hidden, all its values are dropped;
						// otherwise only hidden values go, and an extra column left with no values
						// is removed.
						if (Utility.HashtableContainsColumnKey(AdHocSettings.HiddenColumnsLower, report.ExtraColumn.DbColumn))
						{
							report.ExtraColumnValue.Clear();
							hiddenFieldsRemoved = true;
						}
						else if (report.ExtraColumnValue.HiddenFieldsPresent)
						{
							report.ExtraColumnValue.RemoveHiddenFields();
							hiddenFieldsRemoved = true;
						}
						if (report.ExtraColumnValue.Count <= 0)
							report.ExtraColumn = null;
					}

					if (hiddenFieldsRemoved && !report.IsGrid)
						continue;

					// Flags an analysis grid that has a master field and an expression while the
					// last field in the loop has no aggregate, for example fields Region (master),
					// Sales (expression, Sum) and Count (no aggregate).
					if (report.IsDetail && report.VisualGroupStyle == VisualGroupStyle.AnalysisGrid)
					{
						bool hasMaster = false;
						bool lastHasAggregate = false;
						bool hasExpression = false;
						foreach (Field field in report.Fields)
						{
							if (field.Master)
								hasMaster = true;
							lastHasAggregate = !field.HasNoneAggregateFunction;
							if (!string.IsNullOrEmpty(field.FormattedCoefficient))
								hasExpression = true;
						}
						if (hasMaster && hasExpression && !lastHasAggregate)
							error = new ReportStructureException("Please specify Aggregate functions for all Fields in the list if Expression is used.", "Analysis Grid error");
					}

					if (error == null)
					{
						try
						{
							// When an earlier grid consumed rows of the shared interval, the
							// window shifts back by that count and the tracking is reset: Start
							// 21, End 40 with 15 processed becomes Start 6, End 25, with Start
							// never below 1.
							if (report.IsGrid && GetVolatileOption(StandardVolatileOption.ResultsInterval) is Interval)
							{
								Interval interval = (Interval)GetVolatileOption(StandardVolatileOption.ResultsInterval);
								if (interval.ProcessedRowsCount > 0 && !string.IsNullOrEmpty(interval.ProcessedReportName) && interval.ProcessedReportName != report.Name)
								{
									interval.Start = Math.Max(interval.Start - interval.ProcessedRowsCount, 1);
									interval.End = interval.End - interval.ProcessedRowsCount;
									interval.ProcessedRowsCount = 0;
									interval.ProcessedReportName = null;
									SetVolatileOption(StandardVolatileOption.ResultsInterval, interval);
								}
							}
							// The Chart and Visualization flags go on a per-report copy, so later
							// reports still start from the caller's options.
							ReportOutputOptions reportOptions = options;
							if (report.IsChart)
								reportOptions |= ReportOutputOptions.Chart;
							if (report.IsVisualization)
								reportOptions |= ReportOutputOptions.Visualization;
							formattedResults = report.LoadAndFormatData(reportOptions);
						}
						catch (Exception ex)
						{
							error = ex;
						}
					}

					// A Distinct query failing for any reason other than the listed exception
					// types or a preview timeout is tried once more without Distinct, and Distinct
					// is set back to true afterwards.
					if (report.Distinct && error != null && !(error is NoJoinPathException) && !(error is ReportStructureException)
						&& !(error is AdHocDatabaseException) && error.Message != ManagedResources.Instance["PreviewTimedOut"])
					{
						try
						{
							error = null;
							report.Distinct = false;
							formattedResults = report.LoadAndFormatData(options);
						}
						catch (Exception ex)
						{
							error = ex;
						}
						finally
						{
							report.Distinct = true;
						}
					}

					// A SQL failure in a charted report is wrapped with guidance, keeping the
					// original as the inner exception, when some field without an aggregate has
					// additional fields or an additional field has no aggregate.
					if (error != null && !(error is ReportStructureException) && error.InnerException is System.Data.SqlClient.SqlException && !string.IsNullOrEmpty(report.ChartTypeName))
					{
						bool calculatedWithoutAggregate = false;
						foreach (Field field in report.Fields)
						{
							if (field.HasNoneAggregateFunction && field.AdditionalFields.Length != 0)
							{
								calculatedWithoutAggregate = true;
								break;
							}
							foreach (Field additionalField in field.AdditionalFields)
							{
								if (additionalField.HasNoneAggregateFunction)
								{
									calculatedWithoutAggregate = true;
									break;
								}
							}
						}
						if (calculatedWithoutAggregate)
							error = new Exception(string.Format("Aggregates must be used in fields tab when using calculated fields in charts.<br><br>Details:<br>{0}", error.Message), error);
					}

					// Each report that reaches this point gets exactly one entry holding either
					// its formatted data or its error.
					results.Add(report.Name, error == null ? new ReportQueryExecuteResult(report, formattedResults) : new ReportQueryExecuteResult(report, error));
				}

				string customHeader, customPageHeader, customFooter;
				// Configuration hooks may supply a header, page header or footer for this run;
				// null means the stored text is used.
				AdHocSettings.AdHocConfig.GetCustomHeader(this, results, export, out customHeader);
				AdHocSettings.AdHocConfig.GetCustomPageHeader(this, results, export, out customPageHeader);
				AdHocSettings.AdHocConfig.GetCustomFooter(this, results, export, out customFooter);

				// Field placeholders can only be resolved when some report has fields; otherwise
				// title and description fall back to their raw text and headers take only the hook
				// values.
				if (Reports.All.Any(r => r.Fields.Count > 0))
				{
					bool temporaryDetail = false;
					Report detailReport = ExistingDetailOrNull;
					if (detailReport == null)
					{
						// A Detail report is created only to run ReplaceFields and is removed
						// again below, so the set's reports are unchanged afterwards.
						detailReport = Reports.CreateNewReport("Detail", AdHocSettings.DefaultReportOrder);
						temporaryDetail = true;
					}
					_processedDescription = detailReport.ReplaceFields(Description);
					// The filter summary is added to the description on its own line, after any
					// existing text.
					if (ShowReportParameters)
					{
						string filtersText = FiltersToolkit.StringifyFilters(this);
						if (!string.IsNullOrEmpty(filtersText))
						{
							if (!string.IsNullOrEmpty(_processedDescription))
								_processedDescription += Environment.NewLine;
							_processedDescription += filtersText;
						}
					}
					_processedTitle = detailReport.ReplaceFields(Title);
					_processedHeader = detailReport.ReplaceFields(customHeader ?? Header);
					_processedPageHeader = detailReport.ReplaceFields(customPageHeader ?? PageHeader);
					_processedFooter = detailReport.ReplaceFields(customFooter ?? Footer);
					if (temporaryDetail)
						Reports.Remove("Detail");
				}
				else
				{
					_processedDescription = null;
					_processedTitle = null;
					_processedHeader = customHeader;
					_processedPageHeader = customPageHeader;
					_processedFooter = customFooter;
				}

				// Removing hidden filters changes the set and every report permanently, so a later
				// WriteXml of this instance no longer has them.
				if (removeHiddenFilters)
				{
					foreach (Report report in Reports.All)
						report.Filters.RemoveAll(f => f.Hidden);
					Filters.RemoveAll(f => f.Hidden);
				}
			}
			finally
			{
				// Runs after every path through the try block, including exceptions, so watchers
				// always see the post-execute notification.
				AdHocSettings.ReportSetEventWatchers.PostExecuteReportSet(this);
			}
			return results;
		}
#region ReadXML, WriteXML, GET FIELDS AND TABLES

		internal static void GetNameParts(string fullName, out string category, out string name)
		{
			// With no separator, LastIndexOf gives −1, so the whole text becomes the name and the
			// category is empty; trailing separators are trimmed from the category and doubled
			// backslashes collapsed.
			int i = fullName.LastIndexOf(AdHocSettings.CategoryCharacter);
			name = fullName.Substring(i + 1, fullName.Length - i - 1);
			category = fullName.Substring(0, i + 1).TrimEnd(new char[] { AdHocSettings.CategoryCharacter }).Replace("\\\\", "\\");
		}

		internal static string GetFullName(string category, string name)
		{
			// Both parts are trimmed and joined with the category character only when both are
			// non-empty; a category without a name yields an empty string.
			string n = (name ?? "").Trim();
			string c = (category ?? "").Trim();
			return !string.IsNullOrEmpty(c) && !string.IsNullOrEmpty(n) ? c + AdHocSettings.CategoryCharacter + n : n;
		}

		private List<string> GetReferencedSubreports(Report report)
		{
			List<string> referencedSubreportNames = new List<string>();
            // Collects EmbeddedDetail drill-down targets other than "(AUTO)", then every [[Name]]
            // in the set's template, keeping first-seen order without duplicates; the lazy pattern
            // makes "[[A]] and [[B]]" give A and B.
            foreach (Field field in report.Fields)
                if (!string.IsNullOrEmpty(field.TargetReport) && field.TargetReport != "(AUTO)" && field.DrillDownStyle == "EmbeddedDetail" && !referencedSubreportNames.Contains(field.TargetReport))
                    referencedSubreportNames.Add(field.TargetReport);

            if (!string.IsNullOrEmpty(TemplateHtml))
                foreach (Match match in Regex.Matches(TemplateHtml, @"\[\[(.*?)\]\]"))
                    if (!referencedSubreportNames.Contains(match.Groups[1].Value))
                        referencedSubreportNames.Add(match.Groups[1].Value);

			return referencedSubreportNames;
		}

		internal List<string> GetReferencedSubreports()
		{
		    // For dashboards each report's list is appended as it is, and the set-level template
		    // is scanned once per report.
		    if (IsDashBoard)
		    {
		        var result = new List<string>();
		        foreach (Report report in Reports.All)
		        {
		            var part = GetReferencedSubreports(report);
		            result.AddRange(part);
		        }
		        return result;
		    }

            Report detailReport = ExistingDetailOrNull;
            // Other sets look only at the Detail report and return an empty list when it is
            // missing or has no fields.
            if (detailReport == null || detailReport.Fields.Count == 0)
                return new List<string>();
		    return GetReferencedSubreports(detailReport);
		}
		
		internal void ProcessReportSetTemplate()
        {
            // Cleared first, so every early return leaves it false.
            FieldsOrderChanged = false;

			// Without the forms license the template is ignored and no fields are added or moved.
			if (!License.Current.FormsAllowed)
			{
				return;
			}
			Log.WriteToLog(LogArea.Common, LogCommand.AddMethodCallNote, "ReportSet", "ProcessReportSetTemplate");

			string template = TemplateHtml;

			if (string.IsNullOrEmpty(template))
			{
				Log.WriteToLog(LogArea.Common, LogCommand.AddMethodExitNote, "ReportSet", "ProcessReportSetTemplate", LogCommand.AddStringValue, "template", template);
				return;
			}

			Report report = ExistingDetailOrNull;

			if (report == null)
			{
				Log.WriteToLog(LogArea.Common, LogCommand.AddMethodExitNote, "ReportSet", "ProcessReportSetTemplate", LogCommand.AddSimpleMessage, "Detail report not found");
				return;
			}

			string origTemplate = template;

			Dictionary<string, int> templateFieldNames = new Dictionary<string, int>();

			// [[...]] sub-report markers are swapped for sentinel strings so the single-bracket
			// scan sees only field placeholders; they are swapped back after the scan.
			template = template.Replace("[[", "^$^#");
			template = template.Replace("]]", "#^$^");

			// Each [name] placeholder is recorded in lower case with escaped brackets restored,
			// then rewritten as #name# so the next bracket search cannot find it again; "Total:
			// [Amount] by [Region]" records amount and region.
			int templatePos = FormRenderer.GetNextBracket(template, 0, "[");
			while (templatePos >= 0)
			{
				int endPos = FormRenderer.GetNextBracket(template, templatePos, "]");
				if (endPos > 0)
				{
					string tmpName = template.Substring(templatePos + 1, endPos - templatePos - 1).ToLower();
                    string tmpName2 = tmpName.Replace("\\[", "[").Replace("\\]", "]");
					if (!templateFieldNames.ContainsKey(tmpName2))
					{
						templateFieldNames.Add(tmpName2, 0);
					}
					string sub = "#" + tmpName + "#";
					template = template.Substring(0, templatePos) + sub + template.Substring(endPos + 1);
					endPos = templatePos + sub.Length;
					templatePos = FormRenderer.GetNextBracket(template, endPos, "[");
				}
				else
				{
					templatePos = -1;
				}
			}

			template = template.Replace("^$^#", "[[");
			template = template.Replace("#^$^", "]]");

			Dictionary<string, int> reportFieldNames = new Dictionary<string, int>();
            Dictionary<string, string> reportFieldDescriptions = new Dictionary<string, string>();
			// Names already covered by the report: each field's description, column name and alias
			// in lower case.
			foreach (Field field in report.Fields)
			{
				if (!reportFieldNames.ContainsKey(field.Description.ToLower()))
				{
					reportFieldNames.Add(field.Description.ToLower(), 0);
				}
				if (!reportFieldNames.ContainsKey(field.DbColumn.Name.ToLower()))
				{
					reportFieldNames.Add(field.DbColumn.Name.ToLower(), 0);
				}
				string alias = FieldsToolkit.GetFieldAlias(field.DbColumn.Name, field.DbColumn.FullName);
                if (!string.IsNullOrEmpty(alias) && !reportFieldNames.ContainsKey(alias.ToLower()))
				{
					reportFieldNames.Add(alias.ToLower(), 0);
				}
			}

		    // Every column of every joined table, by lower-case name and alias, mapped to its full
		    // name, so placeholders can name columns the report has not selected yet.
		    foreach (JoinedTable t in JoinedTables)
			{
                foreach(var column in t.DbTable.Columns.AllValues)
				{
			        if (!reportFieldDescriptions.ContainsKey(column.Name.ToLower()))
			        {
                        reportFieldDescriptions.Add(column.Name.ToLower(), column.FullName);
			        }
					string alias = FieldsToolkit.GetFieldAlias(column.Name, column.FullName);
					if (!string.IsNullOrEmpty(alias) && !reportFieldDescriptions.ContainsKey(alias.ToLower()))
                    {
                        reportFieldDescriptions.Add(alias.ToLower(), column.FullName);
					}
				}
			} 

            foreach (string key in templateFieldNames.Keys)
            {
                // A placeholder not yet covered, not one of date, filters, repeater or /repeater,
                // and matching a joined column becomes a new field whose description is the full
                // name's last part without brackets, quotes or backticks, for example ShipCity.
                if (!reportFieldNames.ContainsKey(key) && key.ToLower() != "date" && key.ToLower() != "filters" && key.ToLower() != "repeater" && key.ToLower() != "/repeater" && reportFieldDescriptions.ContainsKey(key))
                {
                    Field f = new Field(reportFieldDescriptions[key]);
                    string[] nameParts = reportFieldDescriptions[key].Split('.');
                    f.Description = nameParts[nameParts.Length - 1].RemoveSubstrings("[", "]", "\"", "`");
                    report.Fields.Add(f);
                }
            }

			// Snapshot taken after the additions, so FieldsOrderChanged reflects moves only.
			List<string> originalOrder = new List<string>();
			for (int fieldIndex = 0; fieldIndex < report.Fields.Count; fieldIndex++)
			{
				originalOrder.Add(GetFieldName(report.Fields[fieldIndex]));
			}

			List<List<Field>> formFieldSets = new List<List<Field>>();
			string tBefore, tTemplate, tAfter;
			// The form blocks form a chain through Repeater; each block yields the report fields
			// whose lower-case last column-name part or description is among the block's
			// LastValues keys.
			FormRenderer.SplitHtmlAndTags(origTemplate, out tBefore, out tTemplate, out tAfter);
			FormBlock formBlock = FormRenderer.ParseForm(tBefore, null);
			
			while (formBlock != null)
			{
				List<Field> newFormFieldSet = new List<Field>();
				formFieldSets.Add(newFormFieldSet);
				for (int i = 0; i < report.Fields.Count; i++)
				{
                    string[] names = report.Fields[i].DbColumn.FullName.Split('.');
                    string tmpLastName = names[names.Length - 1].RemoveSubstrings("[", "]").ToLower();
                    string tmpName2 = report.Fields[i].Description.ToLower();
					foreach (string columnName in formBlock.LastValues.Keys)
					{
						if (columnName == tmpLastName || columnName == tmpName2)
						{
							newFormFieldSet.Add(report.Fields[i]);
							break;
						}
					}
				}
				formBlock = formBlock.Repeater;
			}

			// The last form set is never processed itself; it only serves as a following section
			// for the sets before it.
			for (int setIndex = 0; setIndex < formFieldSets.Count - 1; setIndex++)
			{
				for (int setFieldIndex = 0; setFieldIndex < formFieldSets[setIndex].Count; setFieldIndex++)
				{
					string currFieldName = GetFieldName(formFieldSets[setIndex][setFieldIndex]);

					// Searching from the end means the last occurrence of a duplicated field marks
					// the end of the form.
					int fieldNumberInReport = report.Fields.Count - 1;
					while (fieldNumberInReport >= 0 && GetFieldName(report.Fields[fieldNumberInReport]) != currFieldName)
                        fieldNumberInReport--;

					if (fieldNumberInReport < 0)
					{
						Log.WriteError("Form field " + currFieldName + " was not found in selections. Skipped.", null);
						continue;
					}
					int formEnd = fieldNumberInReport;

					Dictionary<int, int> fieldsBelowFormInSameSection = new Dictionary<int, int>();
					List<int> fieldsNeedMovingToThisForm = new List<int>();

					// Fields above the form are moved below it if they belong to a later form set,
					// or if they are sorted and belong to no form set up to the current one;
					// unsorted fields outside later sets stay.
					while (fieldNumberInReport > 0)
					{
						fieldNumberInReport--;
						string checkFieldName = GetFieldName(report.Fields[fieldNumberInReport]);

						bool needsMove = true;
						if (report.Fields[fieldNumberInReport].OrderType != OrderType.NONE) needsMove = false;

						bool foundInFollowingSection = false;
						for (int repeaterIndex = setIndex + 1; repeaterIndex < formFieldSets.Count && !foundInFollowingSection;repeaterIndex++)
						{
							for (int repeaterFieldIndex = 0; repeaterFieldIndex < formFieldSets[repeaterIndex].Count && !foundInFollowingSection; repeaterFieldIndex++)
							{
								if (GetFieldName(formFieldSets[repeaterIndex][repeaterFieldIndex]) == checkFieldName)
								{
									needsMove = false;
									foundInFollowingSection = true;
								}
							}
						}

						if (!needsMove)
						{
							bool foundInCurrentSection = true;
							
							if (!foundInFollowingSection)
							{
								for (int repeaterIndex = 0; repeaterIndex <= setIndex & foundInCurrentSection; repeaterIndex++)
								{
									for (int repeaterFieldIndex = 0; repeaterFieldIndex < formFieldSets[repeaterIndex].Count & foundInCurrentSection; repeaterFieldIndex++)
									{
										if (GetFieldName(formFieldSets[repeaterIndex][repeaterFieldIndex]) == checkFieldName)
										{
											foundInCurrentSection = false;
										}
									}
								}
							}
							
							if (foundInCurrentSection)
							{
								fieldsBelowFormInSameSection.Add(fieldNumberInReport, 0);
								fieldsNeedMovingToThisForm.Add(fieldNumberInReport);
							}
						}
					}

					// Example: fields A (in the next set), B (sorted, in no set) and C (the
					// current form field) become C, A, B: the form field first, then the moved
					// fields in their original top-to-bottom order.
					if (fieldsBelowFormInSameSection.Count > 0)
					{
						FieldCollection newFields = new FieldCollection();
						fieldNumberInReport = 0;
						while (fieldNumberInReport <= formEnd)
						{
							if (!fieldsBelowFormInSameSection.ContainsKey(fieldNumberInReport))
							{ 
								newFields.Add(report.Fields[fieldNumberInReport]);
							}
							fieldNumberInReport++;
						}
						// do the reverse so they collapse down in reverse order, that way
						//  they will appear in the order in which they were touched
						for (int i = fieldsNeedMovingToThisForm.Count - 1; i >= 0; i--)
						{
							newFields.Add(report.Fields[fieldsNeedMovingToThisForm[i]]);
						}
						fieldNumberInReport = formEnd + 1;
						while (fieldNumberInReport < report.Fields.Count)
						{
							newFields.Add(report.Fields[fieldNumberInReport]);
							fieldNumberInReport++;
						}
						// The report's field list is replaced each time, and later iterations
						// index the new list.
						report.Fields = newFields;
					}
				}
			}

			List<string> newOrder = new List<string>();
			for (int fieldIndex = 0; fieldIndex < report.Fields.Count; fieldIndex++)
			{
				newOrder.Add(GetFieldName(report.Fields[fieldIndex]));
			}

			bool orderChanged = false;
			if (newOrder.Count != originalOrder.Count)
			{
				orderChanged = true;
			}
			else
			{
				for (int i = 0; i < originalOrder.Count; i++)
				{
					if (originalOrder[i] != newOrder[i])
					{
						orderChanged = true;
						break;
					}
				}
			}
            // The flag is set only when a form move changed the order of fields.
            FieldsOrderChanged = orderChanged;

			Log.WriteToLog(LogArea.Common, LogCommand.AddMethodExitNote, "ReportSet", "ProcessReportSetTemplate");
		}
		
		public XmlSchema GetSchema() { return null; }

		internal void ReadReportVisibility(XmlReader reader)
		{
			// The Public attribute becomes an Everyone entry whose rights follow ReadOnly and
			// ViewOnly, so those flags must be read before this; Hashtable.Add throws if Everyone
			// is already a key.
			object o = reader.GetAttribute("Public");
			if (o != null)
			{
				if (Utility.GetBool(o))
				{
					if (ReadOnly)
					{
						ReportVisibility.Add("Everyone", "Read Only");
					}
					else if (ViewOnly)
					{
				        ReportVisibility.Add("Everyone", "View Only");
				    }
					else
					{
						ReportVisibility.Add("Everyone", "Full Access");
					}
				}
				else
				{
					ReportVisibility.Add("Everyone", "None");
				}
			}
			else
			{
		        // Without Public, the Visibility attribute is read instead, and a missing one
		        // becomes whatever Utility.GetString returns for null.
		        Visibility = Utility.GetString(reader.GetAttribute("Visibility"));
		    }
		}
		
		internal void ReadXml(XmlReader reader, ReportListAuxData auxData)
		{
			// Without a schema only the exposed table and sharing data are read, through the
			// lighter path.
			if (auxData.DatabaseSchema == null)
			{
				GetExposedTable(reader, auxData);
				return;
			}

	        bool isRecoveringRead = false;
			try
			{
				// A reader not on a plain ReportSet start element, or one carrying z:Id or xmlns:z
				// attributes, is advanced to the next ReportSet element; the read then counts as
				// recovering.
				if (!(reader.IsStartElement("ReportSet") &&
						reader.GetAttribute("z:Id") == null &&
						reader.GetAttribute("xmlns:z") == null))
				{
					isRecoveringRead = true;
					bool isStarted = false;
					while (!isStarted && reader.Read())
					{
						if (reader.IsStartElement("ReportSet"))
							isStarted = true;
					}
					if (!isStarted)
					{
						throw new Exception(ManagedResources.Instance["InvalidXMLStructure"]);
					}
				}

                string ownerTenantID = reader.GetAttribute("OwnerTenantID")??"_global_";
                _ownerTenantId = ownerTenantID.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

				// The title goes through the obsolete RowTitle alias, which sets Title.
				RowTitle = reader.GetAttribute("Title") ?? "";

				string val = reader.GetAttribute("Version");
				
				if (string.IsNullOrEmpty(val))
				{
					_version = 5;
				}
				else
				{
					try {_version = Int32.Parse(val);}
					catch (Exception)
					{
						_version = Utility.ReportVersion;
					}
				}
				
				// A stored ID replaces the current one; with none, the ReportID getter generates
				// one on first use.
				string id = reader.GetAttribute("ID");
				if (!string.IsNullOrEmpty(id))
				{
					ReportID = id;
				}
				
				DateModified = DateTimeToolkit.GetDateTime(reader.GetAttribute("DateModified"));
				ShowReportParameters = (reader.GetAttribute("ShowReportParameters") == "True");
				Description = reader.GetAttribute("Description") ?? "";

				Header = reader.GetAttribute("Header") ?? "";
				PageHeader = reader.GetAttribute("PageHeader") ?? "";
				Footer = reader.GetAttribute("Footer") ?? "";
				CustomCss = reader.GetAttribute("CustomCss") ?? "";

				string encodedCustomSQL = reader.GetAttribute("CustomSQL");
				if (!string.IsNullOrEmpty(encodedCustomSQL))
				{
					try
					{
						// CustomSQL is kept as base64 of UTF-8 text; text that does not decode
						// becomes an empty string.
						CustomSQL = Encoding.UTF8.GetString(Convert.FromBase64String(encodedCustomSQL));
					}
					catch
					{
						CustomSQL = "";
					}
				}
				else
				{
					CustomSQL = "";
				}

				// Assigned through the property so any cached constraint list is dropped.
				AdvancedConstraints = reader.GetAttribute("AdvancedConstraints") ?? "";

                HeaderJustificationInner = AlignToolkit.StringToAlign(reader.GetAttribute("HeaderJustification"), HorizontalAlign.Left);
                FooterJustificationInner = AlignToolkit.StringToAlign(reader.GetAttribute("FooterJustification"), HorizontalAlign.Left);
                TitleJustificationInner = AlignToolkit.StringToAlign(reader.GetAttribute("TitleJustification"), HorizontalAlign.Left);
                DescriptionJustificationInner = AlignToolkit.StringToAlign(reader.GetAttribute("DescriptionJustification"), HorizontalAlign.Left);
				HeaderImageJustificationInner = AlignToolkit.StringToAlign(reader.GetAttribute("HeaderImageJustification"), HorizontalAlign.Left);

				CsvOnly = (reader.GetAttribute("CsvOnly") == "True");
				RemoveCsvHeaders = (reader.GetAttribute("RemoveCsvHeaders") == "True");
				
				// report set type must be read before reading in the external table
				string reportSetTypeS = reader.GetAttribute("ReportSetType");
				// With no ReportSetType attribute, the IsDashboard attribute chooses between the
				// two designers; "DashboardDesigner2" is read as DashboardDesigner and an
				// unparsable value keeps the current type.
				if (string.IsNullOrEmpty(reportSetTypeS))
				{
					bool isDashboard = reader.GetAttribute("IsDashboard") == "True";
                    ReportSetType = isDashboard ? ReportSetType.DashboardDesigner : ReportSetType.ReportDesigner;
				}
				else
				{
                    if (reportSetTypeS == "DashboardDesigner2")
                        reportSetTypeS = ReportSetType.DashboardDesigner.ToString();
					try 
					{
						ReportSetType = (ReportSetType)Enum.Parse(typeof(ReportSetType), reportSetTypeS);
					} 
					catch (Exception)
					{}
				}

				// Flags compared with "True" default to false when the attribute is missing; those
				// compared with not "False", such as UsePaginationInWebView, ShowPageNumber and
				// ShowDateTime, default to true.
				ReadOnly = (reader.GetAttribute("ReadOnly") == "True");
				ViewOnly = (reader.GetAttribute("ViewOnly") == "True");
				LandscapePrinting = (reader.GetAttribute("LandscapePrinting") == "True");
				ShowVisualGroupLabels = (reader.GetAttribute("ShowVisualGroupLabels") == "True");
				Database = reader.GetAttribute("Database");
				UsePaginationInWebView = reader.GetAttribute("UsePaginationInWebView") != "False";

				string distinctS = reader.GetAttribute("Distinct");
				if (distinctS != null)
				{
					// bool.Parse accepts only true or false in any letter case and throws
					// FormatException otherwise; no reports are loaded yet, so the setter only
					// changes the set-level flag here.
					Distinct = bool.Parse(distinctS);

					// We need the distinct option from reports only when the reportset doesn't have 
					// the distinct attribute. If there is, all information comes from it.
					this.TakeDistinctFromReports = false;
				}
				else
				{
					this.TakeDistinctFromReports = true;
				}

				ShowPageNumber = (reader.GetAttribute("ShowPageNumber") != "False");
				ShowDateTime = (reader.GetAttribute("ShowDateTime") != "False");
                MinimizeGridWidth = (reader.GetAttribute("MinimizeGridWidth") == "True");
				
				try
				{
					if (reader.GetAttribute("VisualGroupStyle") != null)
					{
						VisualGroupStyle = (VisualGroupStyle)Enum.Parse(typeof(VisualGroupStyle), reader.GetAttribute("VisualGroupStyle"));
					}
				}
				catch (Exception)
				{
				}
				CheckBoxDataSources = (reader.GetAttribute("CheckBoxDataSources") == "True");
				// Convert.ToInt32 turns a missing attribute into 0, which the next line replaces
				// with 2; non-numeric text throws FormatException.
				FieldValueColumnPairs = Convert.ToInt32(reader.GetAttribute("FieldValueColumnPairs"));
				if (FieldValueColumnPairs < 1) FieldValueColumnPairs = 2;
				
				// A missing or non-positive page size takes auxData's default.
				ItemsPerPage = Utility.GetInt(reader.GetAttribute("ItemsPerPage"), -1);
				if (ItemsPerPage <= 0)
					ItemsPerPage = auxData.Setting_DefaultItemsPerPage;

				AddBookmarkForVisualGroup = Utility.GetBool(reader.GetAttribute("AddBookmarkForVisualGroup"));
				PageBreakAfterVisualGroups = Utility.GetBool(reader.GetAttribute("PageBreakAfterVisualGroups"));

				ExposeAsDatasource = Utility.GetBool(reader.GetAttribute("ExposeAsDatasource"));
				AllFieldHeadersBold = Utility.GetBool(reader.GetAttribute("AllFieldHeadersBold"));
				SplitAllColumns = Utility.GetBool(reader.GetAttribute("SplitAllColumns"));
				PageBreakOnSplit = Utility.GetBool(reader.GetAttribute("PageBreakOnSplit"));
				AllFieldHeadersItalic = Utility.GetBool(reader.GetAttribute("AllFieldHeadersItalic"));

				// The serialized table is kept as base64 text and is not deserialized on this
				// path.
				_exposedTable = reader.GetAttribute("ExposedTable") ?? "";
				Schedule = DateTimeToolkit.GetDateTime(reader.GetAttribute("Schedule"));
				ScheduleTimeZone = Utility.GetInt(reader.GetAttribute("ScheduleTimeZone"), -1);

				// Older files spelled the attribute as "ScheduleTimeZome".
				if (ScheduleTimeZone == -1)
				{
					ScheduleTimeZone = Utility.GetInt(reader.GetAttribute("ScheduleTimeZome"), -1);
				}
				// The minute offset is read first, so a zone id that resolves overwrites it
				// through the SchedulerTimeZoneId setter.
				SchedulerTimeZoneId = Utility.GetString(reader.GetAttribute("SchedulerTimeZoneId"));
                Recipients = reader.GetAttribute("Recipients");
				SendEmailAs = reader.GetAttribute("SendEmailAs");
				ReportDesigner = reader.GetAttribute("Designer");

				// The TopCount attribute changes Top only when it parses as an integer; WriteXml
				// writes it only when hidden filters are saved.
				string top = reader.GetAttribute("TopCount");
				if (!string.IsNullOrEmpty(top))
				{
					int topValue;
					if (int.TryParse(top, out topValue))
					{
						Top = topValue;
					}
				}
				
				// template is stored as base64 encoded string since it can contain xml special characters
				string encodedTemplateHtml = reader.GetAttribute("TemplateHtml");
				if (!string.IsNullOrEmpty(encodedTemplateHtml))
				{
					try
					{
						TemplateHtml = Encoding.UTF8.GetString(Convert.FromBase64String(encodedTemplateHtml));
					}
					catch
					{
						TemplateHtml = "";
					}
				}
				else
				{
					TemplateHtml = "";
				}

				// Parsing ignores letter case; a missing or unknown value gives ReportDesigner.
				if (!Enum.TryParse<DesignerType>(reader.GetAttribute("ReportSetDesigner"), true, out ReportSetDesigner))
				{
				    ReportSetDesigner = DesignerType.ReportDesigner;
				}

				// The full DrillDownKeys string is read first, then non-empty DrillDownKey and
				// DrillDownKey2 attributes overwrite slots 0 and 1.
				string drillDownKeys = reader.GetAttribute("DrillDownKeys");
				if (!string.IsNullOrEmpty(drillDownKeys))
				{
				    DrillDownKeys.DeserializeFromString(drillDownKeys);
				}

				string ddk = reader.GetAttribute("DrillDownKey");
				if (string.IsNullOrEmpty(ddk)) ddk = "";
				if (!string.IsNullOrEmpty(ddk))
				{
                    DrillDownKey = ddk;
				}

				string ddk2 = reader.GetAttribute("DrillDownKey2");
				if (string.IsNullOrEmpty(ddk2)) ddk2 = "";
				if (!string.IsNullOrEmpty(ddk2))
				{
                    DrillDownKey2 = ddk2;
				}

				DrillDownKeys.ConvertFusionColumnNames(auxData);

				string sIgnoreDdkValue1 = reader.GetAttribute("IgnoreDdkValue1");
				if (!string.IsNullOrEmpty(sIgnoreDdkValue1))
				{
					IgnoreDdkValue1 = sIgnoreDdkValue1 == "True";
				}

				// enable Report Set selection on Views tab
				if (string.IsNullOrEmpty(ReportDesigner))
				{
					ReportDesigner = "AdHocReportDesigner";
				}
				// Defaults to 1 when missing, though SetDefaultValues uses 2.
				ColumnsCount = Utility.GetInt(reader.GetAttribute("ColumnsCount"), 1);
				string filterValue = reader.GetAttribute("FilterValue");
				FilterValue = Teltera.AdHoc.FilterValue.None;
				
				if (filterValue != null)
				{
					try
					{
						FilterValue = (FilterValue)Enum.Parse(typeof(FilterValue), filterValue);
					}
					catch (Exception)
					{
						FilterValue = Teltera.AdHoc.FilterValue.None;
					}
				}
				ColumnsInPivotGroup = Utility.GetInt(reader.GetAttribute("ColumnsInPivotGroup"), 0);
				MinDate = DateTimeToolkit.GetDateTime(reader.GetAttribute("MinDate"));
				MaxDate = DateTimeToolkit.GetDateTime(reader.GetAttribute("MaxDate"));

				// prevent hidden filters with empty valid range
				if (MinDate == DateTimeToolkit.NullDateTime || MaxDate == DateTimeToolkit.NullDateTime)
				{
					MinDate = DateTime.Now.AddDays(1);
					MaxDate = DateTime.Now.AddDays(-1);
				}

				string filterLogicValue = reader.GetAttribute("FilterLogicValue");
				if (!string.IsNullOrEmpty(filterLogicValue))
				{
					// A FilterLogicValue attribute on the set element is passed on to the filter
					// collection.
					Filters.FromPreviousVersion = filterLogicValue;
				}
				
				try
				{
					// Enum.Parse throws on a missing or unknown value, so RepeatType then keeps
					// its current value.
					RepeatType = (RepeatType)Enum.Parse(typeof(RepeatType), reader.GetAttribute("RepeatType"));
				}
				catch
				{
				}

				string enableResponsiveGridS = reader.GetAttribute("EnableResponsiveGrid");
				if (enableResponsiveGridS != null)
				{
					// Applied only when present; its setter pushes into reports, which are not
					// loaded yet at this point.
					EnableResponsiveGrid = (enableResponsiveGridS != "False");
				}
				
				ReadReportVisibility(reader);
				UserName = Utility.GetString(reader.GetAttribute("UserName"));
				
				// Every attribute must be read before ReadStartElement below moves the reader past
				// the ReportSet element.
				Style.LoadFromXml(reader);
				reader.ReadStartElement();
				reader.ReadWhitespaceXmlElement();

				// The reader is forward-only, so child elements must follow in this order:
				// optional ReportOrder, optional ReportVisibility, joined tables, filters, then
				// reports; WriteXml writes no ReportOrder.
				StringCollection reportOrder = null;
				if (reader.IsStartElement("ReportOrder"))
				{
					reportOrder = new StringCollection();
					reader.ReadStartElement();
					reader.ReadWhitespaceXmlElement();
					reportOrder.Clear();
					string reportName;
					while (reader.IsStartElement("ReportOrderItem"))
					{
						reportName = reader.ReadElementString("ReportOrderItem");
						// A report stored as "graph" in any letter case is loaded under the name
						// Chart.
						if (reportName.ToLower() == "graph")
							reportName = "Chart";
						reportOrder.Add(reportName);
						reader.ReadWhitespaceXmlElement();
					}
					reader.ReadEndElement();
				}

				if (reader.IsStartElement("ReportVisibility"))
				{
					reader.ReadStartElement("ReportVisibility");
					reader.ReadWhitespaceXmlElement();
					// Replaces any Everyone entry made from the Public attribute, then recomputes
					// ReadOnly, ViewOnly and IsLocked for the current user from the full table.
					ReportVisibility.Clear();
					string sWith;
					string rights;
					while (reader.IsStartElement("Property"))
					{
						sWith = reader.GetAttribute("SharedWith");
						rights = reader.GetAttribute("Rights");
						ReportVisibility.Add(sWith, rights);
						reader.Skip();
					}
					reader.ReadEndElement();
					string str = GetMaxRights(auxData);
					ReadOnly = (str == "Read Only");
                    ViewOnly = (str == "View Only");
                    IsLocked = (str == "Locked");
				}
				
				JoinedTables.ReadXml(reader, auxData);
				Filters.ReadXml(reader, auxData);
				
				// With a ReportOrder list, the reports are read in that order, named from the list
				// and placed at (0, pos), and a failing report ends the read.
				if (reportOrder != null)
				{
					int pos = 0;
					foreach (string reportName in reportOrder)
					{
						Reports[reportName] = new Report(auxData);
						Reports[reportName].ReadXml(reader, auxData);
						Reports[reportName].Position = new Position(0, pos);
						Reports[reportName].Name = reportName;
						pos++;
					}
				}
				else
				{
					int numReports = 0;
					// Otherwise each Report element is read under its own name, and a
					// FormatException skips that report without stopping the read.
					while (reader.IsStartElement("Report"))
					{
						try
						{
							Report readReport = new Report(auxData);
                            readReport.ParentReportSet = this;
							readReport.ReadXml(reader, auxData);
							// A report with no filters shares the set's filter collection object;
							// one without its own logic value takes the set's logic text.
							if (Filters != null && !string.IsNullOrEmpty(Filters.FilterLogicValue))
							{
								if (readReport.Filters == null)
								{
									readReport.Filters = Filters;
								}
								else if (string.IsNullOrEmpty(readReport.Filters.FilterLogicValue))
								{
									readReport.Filters.FilterLogicValue = Filters.FilterLogicValue;
								}
							}
							Reports[readReport.Name] = readReport;
							++numReports;

						}
						catch (FormatException)
						{
						}
						catch (Teltera.Web.UI.ElementNotAllowedException)
						{
							// ElementNotAllowedException is tolerated only while the set has no
							// joined tables and no filters.
							if (JoinedTables.Count != 0 || Filters.Count != 0)
							{
								throw;
							}
						}
					}
					
					// A set from which no report could be read is rejected.
					if (numReports == 0)
						throw new Exception("Reports not found.");
				}
				
				// Old reports generated from ReportArchive
				foreach (Report report in _reports.All)
				{
					foreach (Field field in report.Fields)
					{
						// The description of a CustomUrl or CustomUrlPopup field becomes its Url
						// and the format becomes "{0}".
						if (field.FormatString == "CustomUrl" || field.FormatString == "CustomUrlPopup")
						{
							if (!string.IsNullOrEmpty(field.Description))
							{
								field.FormatString = "{0}";
								field.Url = field.Description;
							}
						}
					}				
				}

			    ReportArchiveConverter.ConvertCalcFieldReferences(this);

				_version = Utility.ReportVersion;		// Hardcode the version number once converted from an archived report
			}
            catch
            {
				// Failures are swallowed only for a recovering read while IsAzure is set; all
				// other failures are rethrown.
				if (!isRecoveringRead || !AdHocSettings.IsAzure)
                    throw;
			}
		}
		
		/// <summary>
		/// Overloads without auxData build a fresh ReportListAuxData; the string overloads parse
		/// with XmlToolkit.GetSecuredXmlReaderSettings.
		/// </summary>
		public void ReadXml(XmlReader reader) { ReadXml(reader, new ReportListAuxData()); }
		public void ReadXml(string xml, ReportListAuxData auxData)
		{
			XmlReader reader = XmlReader.Create(new StringReader(xml), XmlToolkit.GetSecuredXmlReaderSettings);
			ReadXml(reader, auxData);
		}
		public void ReadXml(string xml) { ReadXml(xml, new ReportListAuxData()); }
		
		/// <summary>
		/// Reads only the tenant, version, access flags, sharing data and exposed table, and
		/// returns silently on any failure, so a broken element leaves the set partly filled and no
		/// table deserialized.
		/// </summary>
		private void GetExposedTable(XmlReader reader, ReportListAuxData auxData)
		{
			string serializedTable = null;
			try
			{
				if (!(reader.IsStartElement("ReportSet") && reader.GetAttribute("z:Id") == null && reader.GetAttribute("xmlns:z") == null))
				{
					bool isStarted = false;
					while (!isStarted && reader.Read())
					{
						if (reader.IsStartElement("ReportSet"))
							isStarted = true;
					}

					if (!isStarted)
						return;
				}

                string ownerTenantID = reader.GetAttribute("OwnerTenantID") ?? "_global_";
                _ownerTenantId = ownerTenantID.Split(new[]{';'}, StringSplitOptions.RemoveEmptyEntries);

				string val = reader.GetAttribute("Version");
				if (string.IsNullOrEmpty(val))
				{
					_version = 5;
				}
				else
				{
					try { _version = Int32.Parse(val); }
					catch(Exception)
					{
						_version = Utility.ReportVersion;
					}
				}
				
				ReadOnly = (reader.GetAttribute("ReadOnly") == "True");
                ViewOnly = (reader.GetAttribute("ViewOnly") == "True");
				ExposeAsDatasource = Utility.GetBool(reader.GetAttribute("ExposeAsDatasource"));
				// Sets not exposed as data sources stop here, so no table is deserialized for
				// them.
				if (!ExposeAsDatasource)
					return;

				serializedTable = reader.GetAttribute("ExposedTable");

				ReadReportVisibility(reader);
				UserName = Utility.GetString(reader.GetAttribute("UserName"));
				
				reader.ReadStartElement();
				reader.ReadWhitespaceXmlElement();

				if (reader.IsStartElement("ReportOrder"))
				{
					reader.ReadStartElement();
					reader.ReadWhitespaceXmlElement();
					while (reader.IsStartElement("ReportOrderItem"))
					{
						// ReportOrder items are skipped only to reach the ReportVisibility element
						// after them.
						reader.Skip();
						reader.ReadWhitespaceXmlElement();
					}
					reader.ReadEndElement();
				}

				if (reader.IsStartElement("ReportVisibility"))
				{
					reader.ReadStartElement("ReportVisibility");
					reader.ReadWhitespaceXmlElement();

					ReportVisibility.Clear();
					while (reader.IsStartElement("Property"))
					{
						string sWith = reader.GetAttribute("SharedWith");
						string rights = reader.GetAttribute("Rights");
						ReportVisibility.Add(sWith, rights);
						reader.Skip();
					}
					
					reader.ReadEndElement();
					// Access flags are recomputed for the current user exactly as in the full
					// read.
					string str = GetMaxRights(auxData);
					ReadOnly = (str == "Read Only");
                    ViewOnly = (str == "View Only");
                    IsLocked = (str == "Locked");
				}

				_version = Utility.ReportVersion;		// Hardcode the version number once converted from an archived report
			}
            catch
            {
				return;
			}
			
			TryDeserializeExposedTable(serializedTable, auxData);
		}

		internal void TryDeserializeExposedTable(string serializedTable, ReportListAuxData auxData)
		{
			if (string.IsNullOrEmpty(serializedTable))
				return;

			// The text must be valid base64: decoding happens before the try block, so bad text
			// throws to the caller.
			MemoryStream stream = new MemoryStream(Convert.FromBase64String(serializedTable));
			try
			{
				System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bformatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				bformatter.Binder = new ExposedTableBinder();
				DeserializedExposedTable = (Teltera.AdHoc.Database.Table)bformatter.Deserialize(stream);
			}
			catch
			{
				// A deserialization failure returns without touching DeserializedExposedTable, so
				// it keeps any earlier value.
				return;
			}
			finally
			{
				stream.Close();
			}

			if (DeserializedExposedTable != null)
			{
				string convertedTableName = ReportArchiveConverter.ConvertFusionTableName(DeserializedExposedTable.FullName, auxData);
				if (convertedTableName != DeserializedExposedTable.FullName)
				{
					// try to save schema, fixes many cases, the "schema" might be something different than it used to be in archive version
					int pos = convertedTableName.IndexOf(".[" + DeserializedExposedTable.Name + "]");
					if (pos > 0)
					{
						DeserializedExposedTable.Schema = convertedTableName.Substring(1, pos - 2);
						// SchemaLower is refreshed only when it already had a value.
						if (!string.IsNullOrEmpty(DeserializedExposedTable.SchemaLower))
							DeserializedExposedTable.SchemaLower = DeserializedExposedTable.Schema.ToLower();
					}
				}
				// The table receives the owner, Visibility string and rights table for its
				// visibility checks.
				DeserializedExposedTable.SetVirtualVisibilityData(UserName, Visibility, ReportVisibility);
			}
		}

		internal Teltera.AdHoc.Database.Table DeserializedExposedTable;

		/// <summary>
		/// The exposed table comes from report XML, so only the types a table is made of are read:
		/// this assembly's, primitives, strings, enums and the non-generic framework collections.
		/// </summary>
		private sealed class ExposedTableBinder : System.Runtime.Serialization.SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				// An array type is checked by its innermost element type, so string[][] is judged
				// as string; a name that cannot be resolved falls through to the exception.
				Type type = Type.GetType(typeName + ", " + assemblyName, false);
				Type element = type;
				while (element != null && element.HasElementType)
					element = element.GetElementType();
				// Non-generic types from System.Collections, System.Collections.Specialized and
				// System.Globalization pass, but generic framework types such as List<T> do not,
				// while any type from this assembly passes.
				if (element != null && (element.Assembly == typeof(ReportSet).Assembly || element.IsPrimitive || element.IsEnum
					|| element == typeof(string) || element == typeof(decimal) || element == typeof(DateTime)
					|| (!element.IsGenericType && (element.Namespace == "System.Collections" || element.Namespace == "System.Collections.Specialized" || element.Namespace == "System.Globalization"))))
					return type;
				throw new System.Runtime.Serialization.SerializationException("Unexpected type in exposed table: " + typeName);
			}
		}

		/// <remarks>
		/// reports and Filters will be serialized to XML,
		/// not written as the object value of the reportset 
		/// and reports properties in the database.
		/// </remarks>
		public string WriteXml()
		{
			// Saving through this overload stamps DateModified with the current time and leaves
			// out hidden filters.
			return WriteXml(true);
		}
        internal string WriteXml(bool updateDateTime)
        {
            return WriteXml(updateDateTime, false);
        }
        internal bool NameChangedDuringSave = false;
        /// <summary>
        /// Set by ProcessReportSetTemplate when form handling reordered the Detail report's fields.
        /// </summary>
        internal bool FieldsOrderChanged = false;
	    internal bool ForInstantReports = false;
        internal string WriteXml(bool updateDateTime, bool saveHiddenFilters)
		{
			string retVal = "";
			using (StringWriter sw = new StringWriter())
			{
				using (XmlTextWriter writer = new XmlTextWriter(sw))
				{
					writer.Formatting = Formatting.Indented;
					writer.Indentation = 1;
					writer.IndentChar = '\t';
                    // The string form writes indented XML with one tab per level.
                    WriteXml(writer, updateDateTime, saveHiddenFilters, true, true, false);
				}
				retVal = sw.ToString();
			}
			return retVal;
		}
        public string WriteXmlWithoutAnyChanges(bool updateDateTime, bool saveHiddenFilters)
        {
            return WriteXmlWithoutAnyChanges(updateDateTime, saveHiddenFilters, true);
        }
        internal string WriteXmlWithoutAnyChanges(bool updateDateTime, bool saveHiddenFilters, bool writeGUIDs)
        {
            string retVal = "";
            using (StringWriter sw = new StringWriter())
            {
                using (XmlTextWriter writer = new XmlTextWriter(sw))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.Indentation = 1;
                    writer.IndentChar = '\t';
                    // Unlike WriteXml, this never assigns the current tenant, and passes
                    // withoutAnyChanges through to each report's WriteXml.
                    WriteXml(writer, updateDateTime, saveHiddenFilters, false, writeGUIDs, true);
                }
                retVal = sw.ToString();
            }
            return retVal;
        }
        internal string WriteXmlWithoutAnyChanges()
        {
            // Leaves DateModified untouched and keeps hidden filters out.
            return WriteXmlWithoutAnyChanges(false, false);
        }

		public void WriteXml(XmlWriter writer)
		{
			// This overload stamps DateModified and writes its own ReportSet element.
			WriteXml(writer, true);
		}
        private void WriteXml(XmlWriter writer, bool updateDateTime)
        {
            WriteXml(writer, updateDateTime, false, true, true, false);
        }
        private void WriteXml(XmlWriter writer, bool updateDateTime, bool saveHiddenFilters, bool updateTenant, bool writeGUIDs, bool withoutAnyChanges)
        {
            writer.WriteStartElement("ReportSet");

            #region Write Tenant

            var ownerTenantID = "";
            var tenantID = AdHocSettings.CurrentUserTenantId;
            // With tenant updating on, a set with no owners is claimed by the current user's
            // tenant; otherwise the stored owners are written ';'-joined, or an empty attribute
            // when there are none.
            if (updateTenant && tenantID != null)
            {
                if(_ownerTenantId == null || _ownerTenantId.Length == 0)
                {
                    _ownerTenantId = new string[] { tenantID };
                }
            }
            
            if(_ownerTenantId != null && _ownerTenantId.Length > 0)
            {
                ownerTenantID = string.Join(";", _ownerTenantId);                
            }
            writer.WriteAttributeString("OwnerTenantID", ownerTenantID); 

            #endregion

			// Version is always the current version once a read succeeded, since ReadXml resets it
			// at the end.
			writer.WriteAttributeString("Version", Version.ToString());
		
			writer.WriteAttributeString("ID", ReportID);

			if (updateDateTime)
				DateModified = DateTime.Now;
            writer.WriteAttributeString("DateModified", Utility.GetString(DateModified));

			writer.WriteAttributeString("Title", RowTitle);
			writer.WriteAttributeString("ShowReportParameters", ShowReportParameters ? "True" : "False");
			writer.WriteAttributeString("Description", Description);

			writer.WriteAttributeString("Header", Header);
			writer.WriteAttributeString("PageHeader", PageHeader);
			writer.WriteAttributeString("CustomCss", CustomCss);

			// CustomSQL is stored as base64 encoded string to avoid breaking the xml
			string encodedCustomSQL = "";
			if (!string.IsNullOrEmpty(CustomSQL))
			{
				try
				{
					// CustomSQL and TemplateHtml are written as base64 of their UTF-8 bytes, which
					// ReadXml decodes.
					encodedCustomSQL = Convert.ToBase64String(Encoding.UTF8.GetBytes(CustomSQL));
				}
				catch
				{
					encodedCustomSQL = "";
				}
			}
			writer.WriteAttributeString("CustomSQL", encodedCustomSQL);

			writer.WriteAttributeString("AdvancedConstraints", AdvancedConstraints ?? "");
			writer.WriteAttributeString("ReportSetType", ReportSetType.ToString());
			writer.WriteAttributeString("ReadOnly", ReadOnly ? "True" : "False");
            writer.WriteAttributeString("ViewOnly", ViewOnly ? "True" : "False");
            writer.WriteAttributeString("LandscapePrinting", LandscapePrinting ? "True" : "False");
			writer.WriteAttributeString("FieldValueColumnPairs", FieldValueColumnPairs.ToString());
			writer.WriteAttributeString("ItemsPerPage", ItemsPerPage.ToString());
			writer.WriteAttributeString("AddBookmarkForVisualGroup", AddBookmarkForVisualGroup.ToString());
			writer.WriteAttributeString("PageBreakAfterVisualGroups", PageBreakAfterVisualGroups.ToString());

			writer.WriteAttributeString("ExposeAsDatasource", ExposeAsDatasource.ToString());
			writer.WriteAttributeString("AllFieldHeadersBold", AllFieldHeadersBold.ToString());
			writer.WriteAttributeString("SplitAllColumns", SplitAllColumns.ToString());
			writer.WriteAttributeString("PageBreakOnSplit", PageBreakOnSplit.ToString());
			writer.WriteAttributeString("AllFieldHeadersItalic", AllFieldHeadersItalic.ToString());

			writer.WriteAttributeString("ExposedTable", _exposedTable);
			writer.WriteAttributeString("Footer", Footer);
            writer.WriteAttributeString("HeaderJustification", AlignToolkit.AlignToString(HeaderJustificationInner));
            writer.WriteAttributeString("FooterJustification", AlignToolkit.AlignToString(FooterJustificationInner));

            writer.WriteAttributeString("TitleJustification", AlignToolkit.AlignToString(TitleJustificationInner));
            writer.WriteAttributeString("DescriptionJustification", AlignToolkit.AlignToString(DescriptionJustificationInner));
			writer.WriteAttributeString("HeaderImageJustification", AlignToolkit.AlignToString(HeaderImageJustificationInner));
			writer.WriteAttributeString("CsvOnly", CsvOnly.ToString());
			writer.WriteAttributeString("RemoveCsvHeaders", RemoveCsvHeaders.ToString());
			writer.WriteAttributeString("ShowVisualGroupLabels", ShowVisualGroupLabels.ToString());
			writer.WriteAttributeString("Database",Database);
			// These flags are written through their getters, so dashboard and pivot overrides are
			// what gets saved.
			writer.WriteAttributeString("UsePaginationInWebView", UsePaginationInWebView.ToString());
            writer.WriteAttributeString("Distinct", Distinct.ToString());
			writer.WriteAttributeString("ShowPageNumber", ShowPageNumber.ToString());
			writer.WriteAttributeString("ShowDateTime", ShowDateTime.ToString());
            writer.WriteAttributeString("MinimizeGridWidth", MinimizeGridWidth.ToString());
			writer.WriteAttributeString("VisualGroupStyle", VisualGroupStyle.ToString());
			writer.WriteAttributeString("CheckBoxDataSources", CheckBoxDataSources.ToString());
			
			writer.WriteAttributeString("Schedule", Schedule.ToString("yyyy-MM-dd HH:mm:ss"));
			writer.WriteAttributeString("ScheduleTimeZone", ScheduleTimeZone.ToString());
			writer.WriteAttributeString("SchedulerTimeZoneId", SchedulerTimeZoneId);
			
			writer.WriteAttributeString("Recipients", Recipients);
			writer.WriteAttributeString("RepeatType", RepeatType.ToString());
			writer.WriteAttributeString("SendEmailAs", SendEmailAs);
			
			writer.WriteAttributeString("UserName", UserName);
			writer.WriteAttributeString("ColumnsInPivotGroup", ColumnsInPivotGroup.ToString());
			writer.WriteAttributeString("Visibility", Visibility);
			writer.WriteAttributeString("Designer", ReportDesigner);

			// TopCount is written only together with hidden filters.
			if (saveHiddenFilters)
			{
			    writer.WriteAttributeString("TopCount", Top.ToString());
			}

			// template is stored as base64 encoded string since it can contain xml special characters
			string encodedTemplateHtml = "";
			if (!string.IsNullOrEmpty(TemplateHtml))
			{
				try
				{
					encodedTemplateHtml = Convert.ToBase64String(Encoding.UTF8.GetBytes(TemplateHtml));
				}
				catch
				{
					encodedTemplateHtml = "";
				}
			}
			writer.WriteAttributeString("TemplateHtml", encodedTemplateHtml);
			writer.WriteAttributeString("ReportSetDesigner", ReportSetDesigner.ToString());

			writer.WriteAttributeString("DrillDownKeys", DrillDownKeys.SerializeToString());
			// The single-key drill-down attributes are written empty so that ReadXml takes its
			// values from DrillDownKeys.
			writer.WriteAttributeString("DrillDownKey", "");
			writer.WriteAttributeString("DrillDownKey2", "");
			
			writer.WriteAttributeString("IgnoreDdkValue1", IgnoreDdkValue1.ToString());
			writer.WriteAttributeString("ColumnsCount", ColumnsCount.ToString());
			writer.WriteAttributeString("FilterValue", FilterValue.ToString());
			writer.WriteAttributeString("MinDate", Utility.GetString(MinDate));
			writer.WriteAttributeString("MaxDate", Utility.GetString(MaxDate));
			
			Style.RenderXml(writer, false);
			
			if (ReportVisibility.Count > 0)
			{
				writer.WriteStartElement("ReportVisibility");

				// sort keys before saving
				List<string> sortedKeys = new List<string>();
				foreach (string s in ReportVisibility.Keys)
				    sortedKeys.Add(s);

				string[] keys = sortedKeys.ToArray();
				Array.Sort(keys);

				foreach (string s in keys)
				{
					object o = ReportVisibility[s];
					writer.WriteStartElement("Property");
					writer.WriteAttributeString("SharedWith", s);
					writer.WriteAttributeString("Rights", Utility.GetString(o));
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}

			// Joined tables and filters are written only when present; ReadXml expects their
			// elements before the reports.
			if (JoinedTables != null && JoinedTables.Count > 0)
			{
				JoinedTables.WriteXml(writer);
			}
			if (Filters != null && Filters.Count > 0)
			{
				Filters.WriteXml(writer, saveHiddenFilters, writeGUIDs);
			}

            // Reports are written in name order; positions are not saved here as a ReportOrder
            // element.
            string[] keysReports = Reports.ToArray();
            Array.Sort(keysReports);
            foreach (string s in keysReports)
            {
                Reports[s].WriteXml(writer, saveHiddenFilters, withoutAnyChanges, writeGUIDs);
            }
            writer.WriteEndElement();
		}
		
		public void WriteRdl(XmlWriter writer)
		{
			// The XML declaration is written by hand before XmlSerializer writes the converted
			// Rdl.Report.
			writer.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"utf-8\"");
			RdlConverter converter = new RdlConverter();
			var report = converter.Convert(this);
			var serializer = new XmlSerializer(typeof(Rdl.Report));
			serializer.Serialize(writer, report);
			writer.Flush();
		}

		[Obsolete]
		public void WriteRdlOld(XmlWriter writer)
		{
			writer.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"utf-8\"");
			writer.WriteStartElement(null, "Report", "http://schemas.microsoft.com/sqlserver/reporting/2003/10/reportdefinition");
			writer.WriteElementString("Width", "6in");
			
			writer.WriteStartElement("DataSources");
			writer.WriteStartElement("DataSource");
			writer.WriteAttributeString("Name", null, "DataSource1");
			writer.WriteStartElement("ConnectionProperties");
			writer.WriteElementString("DataProvider", "SQL");
			writer.WriteElementString("ConnectString", AdHocContext.Driver.ConnectionString);
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.WriteEndElement();
			
			writer.WriteStartElement("DataSets");
			
			foreach (Report report in Reports.All)
			{
				if (report.Fields.Count > 0)
				{
					writer.WriteStartElement("DataSet");
					writer.WriteAttributeString("Name", null, report.Name);
					writer.WriteStartElement("Query");
					writer.WriteElementString("DataSourceName", "DataSource1");
					writer.WriteElementString("CommandType", "Text");
					writer.WriteElementString("CommandText", report.SQL);
					writer.WriteElementString("Timeout", AdHocSettings.PreviewTimeout.ToString());
					writer.WriteEndElement();

					writer.WriteStartElement("Fields");
					foreach (Field field in report.Fields)
					{
						writer.WriteStartElement("Field");
						writer.WriteAttributeString("Name", null, field.DbColumn.Name);
						writer.WriteElementString("DataField", null, field.Description);
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
					writer.WriteEndElement();
				}
			}
			
			writer.WriteEndElement();
			
			writer.WriteStartElement("Body");
			writer.WriteElementString("Height", "5in");
			writer.WriteStartElement("ReportItems");
			
			foreach (Report report in Reports.All)
			{
				if (report.Fields.Count > 0)
				{
					writer.WriteStartElement("Table");
					writer.WriteAttributeString("Name", null, report.Name + "Table");
					writer.WriteElementString("DataSetName", report.Name);
					writer.WriteElementString("Top", (report.Position.X * 0.5).ToString() + "in");
					writer.WriteElementString("Left", (report.Position.X * 0.5).ToString() + "in");
					// Each field gets a 1.5 column, so four fields give a table width of "6in".
					writer.WriteElementString("Width", (report.Fields.Count * 1.5).ToString() + "in");
					
					writer.WriteStartElement("TableColumns");
					foreach (Field field in report.Fields)
					{
						writer.WriteStartElement("TableColumn");
						writer.WriteElementString("Width", "1.5in");
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
					writer.WriteStartElement("Header");
					writer.WriteStartElement("TableRows");
					writer.WriteStartElement("TableRow");
					
					writer.WriteElementString("Height", ".25in");
					writer.WriteStartElement("TableCells");
					foreach (Field field in report.Fields)
					{
						writer.WriteStartElement("TableCell");
						writer.WriteStartElement("ReportItems");
						writer.WriteStartElement("Textbox");
						writer.WriteAttributeString("Name", null, "Header" + report.Name + field.DbColumn.Name);
						writer.WriteStartElement("Style");
						writer.WriteElementString("TextDecoration", "Underline");
						writer.WriteEndElement();
						writer.WriteElementString("Top", "0in");
						writer.WriteElementString("Left", "0in");
						writer.WriteElementString("Height", ".5in");
						writer.WriteElementString("Width", "1.5in");
						writer.WriteElementString("Value", field.Description);
						writer.WriteEndElement();
						writer.WriteEndElement();
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
					writer.WriteEndElement();
					writer.WriteEndElement();
					writer.WriteEndElement();
					writer.WriteStartElement("Details");
					writer.WriteStartElement("TableRows");
					writer.WriteStartElement("TableRow");
					writer.WriteElementString("Height", ".25in");
					writer.WriteStartElement("TableCells");
					foreach (Field field in report.Fields)
					{
						writer.WriteStartElement("TableCell");
						writer.WriteStartElement("ReportItems");
						writer.WriteStartElement("Textbox");
						writer.WriteAttributeString("Name", null, report.Name + field.DbColumn.Name);
						writer.WriteStartElement("Style");
						writer.WriteEndElement();
						writer.WriteElementString("Top", "0in");
						writer.WriteElementString("Left", "0in");
						writer.WriteElementString("Height", ".5in");
						writer.WriteElementString("Width", "1.5in");
						writer.WriteElementString("Value", "=Fields!" + field.DbColumn.Name + ".Value");
						writer.WriteEndElement();
						writer.WriteEndElement();
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
					writer.WriteEndElement();
					writer.WriteEndElement();
					writer.WriteEndElement();
					writer.WriteEndElement();
				}
			}
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.WriteEndElement();
		}

		public string WriteRdl()
		{
			// The writer is flushed and closed before the buffered text is read back.
			StringWriter sw = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(sw);
			writer.Formatting = Formatting.Indented;
			writer.Indentation = 1;
			writer.IndentChar = '\t';
			WriteRdl(writer);
			writer.Flush();
			writer.Close();
			return sw.ToString();
		}
#endregion

#region 2.1 Legacy

		// ***** Reportset Properties & Methods Supported by ReportBurster  *****/
		/// <summary>
		/// Adds a source for the report. (Use Report.DatabaseName.TableName format names)
		/// </summary>
		public void AddSource(string sourceTableName)
		{
			// A plain source has no join columns and uses LEFT_OUTER as its join type.
			AddSource(sourceTableName, null, null, null, JoinType.LEFT_OUTER);
		}

		public void AddSource(string sourceTableName, string fieldName, string joinFieldName, string foreignTableName, JoinType joinType)
		{
			// A new joined table is always appended after name conversion; the existing first
			// table (Source) is not replaced.
			sourceTableName = ReportArchiveConverter.ConvertTableName(sourceTableName);
			JoinedTable joinedTable = new JoinedTable();
			joinedTable.TableName = sourceTableName;
			joinedTable.LeftConditionColumn = fieldName;
			joinedTable.RightConditionTable = foreignTableName;
			joinedTable.RightConditionColumn = joinFieldName;
			joinedTable.JoinType = joinType;
			
			JoinedTables.Add(joinedTable);
		}
        
		public Field AddFieldToReport(Report r, string fieldName, string description, bool isOrderByField,
			bool isGroupByField, string aggregateFunction, int width, string formatString)
		{
			fieldName = ReportArchiveConverter.ConvertColumnName(fieldName);
			Field field;
			// With no description, the part after the last '.' is humanized, so "Orders.ShipCity"
			// is described from ShipCity.
			if (description == null)
			{
				int index = fieldName.LastIndexOf(".");
				description = fieldName.Substring(index + 1);
				description = Utility.Humanize(description);
			}
			field = new Field(fieldName, description, formatString, width);
			field.OrderType = isOrderByField ? OrderType.ASC : OrderType.NONE;
			field.GroupBy = isGroupByField;
			field.AggregateFunctionKey = aggregateFunction;
			// With a null report the field is created and returned but attached to nothing.
			if (r != null)
			{
				r.Fields.Add(field);
			}
			return field;
		}
		
		/// <summary>
		/// Adds a field to the report.  (Use TableName.ColumName or SchemaName.TableName.ColumnName format names)
		/// </summary>
		public void AddField(string fieldName, string description, bool isOrderByField, bool isGroupByField,
			string aggregateFunction, int width, string formatString)
		{
			// Targets the Detail report; without one the field is discarded.
			AddFieldToReport(ExistingDetailOrNull, fieldName, description, isOrderByField, isGroupByField, aggregateFunction, width, formatString);
		}
		
		private static Field AddFieldToReport(Report r, string tableName, string fieldName)
		{
			// A table name is joined to the field name with '.' before column name conversion.
			Field field = new Field(ReportArchiveConverter.ConvertColumnName(tableName == null ? fieldName : tableName + "." + fieldName), Utility.Humanize(fieldName));
			if (r != null) r.Fields.Add(field);
			return field;
		}

		public Field AddField(string tableName, string fieldName)
		{
			return AddFieldToReport(ExistingDetailOrNull, tableName, fieldName);
		}
		
		public Field AddField(string fieldName)
		{
			return AddField(null, fieldName);
		}
		
		/// <summary>
		/// Adds a field to the summary report.
		/// </summary>
		/// <param name="tableName">Use Report.DatabaseName.TableName format names</param>
		public Field AddSummaryField(string tableName, string fieldName)
		{
			// Targets the Summary report; without one the field is returned unattached.
			return AddFieldToReport(ExistingSummaryOrNull, tableName, fieldName);
		}
		
		public void AddSummaryField(string fieldName)
		{
			AddSummaryField(null, fieldName);
		}
		
		public void AddSummaryField(string fieldName, string description, bool isOrderByField, bool isGroupByField,
			string aggregateFunction, int width, string formatString)
		{
			AddFieldToReport(ExistingSummaryOrNull, fieldName, description, isOrderByField, isGroupByField, aggregateFunction, width, formatString);
		}
		public void SetAllFilterParameters(bool b)
		{
			// Changes only the set-level filters, not those of each report.
			foreach (Filter f in Filters)
			{
				f.Parameter = b;
			}
		}
		/// <summary>
		/// Hidden equality filter; LoadData strips hidden filters after a run when asked to.
		/// </summary>
		public Filter AddHiddenFilter(string fieldName, object value)
		{
			fieldName = ReportArchiveConverter.ConvertColumnName(fieldName);
			Filter filter = new Filter(fieldName);
			filter.Value = value;
			filter.Operator = OperatorTypes.Equals;
			filter.Hidden = true;
			Filters.Add(filter);
			return filter;
		}
		
		/// <summary>
		/// Adds a filter to the report set.  (Use TableName.ColumnName or SchemaName.TableName.ColumnName format names)
		/// </summary>
		public Filter AddFilter(string fieldName)
		{
			fieldName = ReportArchiveConverter.ConvertColumnName(fieldName);
			Filter filter = new Filter(fieldName);
			Filters.Add(filter);
			return filter;
		}
		public Filter AddFilter(string fieldName, object value)
		{
			fieldName = ReportArchiveConverter.ConvertColumnName(fieldName);
			Filter filter = new Filter(fieldName);
			filter.Value = value;
			Filters.Add(filter);
			return filter;
		}
		public void AddFilter(string fieldName, bool value)
		{
			fieldName = ReportArchiveConverter.ConvertColumnName(fieldName);
			Filter filter = new Filter(fieldName);
			filter.Operator = OperatorTypes.True;
			// A true/false test filter: value false sets Not, so the filter matches false.
			filter.Not = !value;
			Filters.Add(filter);
		}
		public void AddFilter(string fieldName, OperatorTypes operatorType, bool not, object value)
		{
			fieldName = ReportArchiveConverter.ConvertColumnName(fieldName);
			Filter filter = new Filter(fieldName);
			filter.Value = value;
			filter.Not = not;
			filter.Operator = operatorType;
			Filters.Add(filter);
		}
		public void AddFilter(string fieldName, OperatorTypes operatorType, bool orIsBlank, bool isParameter, object[] values)
		{
			fieldName = ReportArchiveConverter.ConvertColumnName(fieldName);
			Filter filter = new Filter(fieldName);
			filter.Operator = operatorType;
			filter.OrIsBlank = orIsBlank;
			filter.Parameter = isParameter;
			filter.Values = values;
			Filters.Add(filter);
		}

#endregion

		public IEnumerable<Column> CommonParameterFilters
		{
			get 
			{
				// Each column appears once, keyed by full name: the set's filters come first, then
				// each report's in order, and filters without a bound column are ignored.
				List<Column> result = new List<Column>();
				List<string> colNames = new List<string>();
                foreach (Filter filter in Filters)
                {
                    if (filter.DbColumn != null && !colNames.Contains(filter.DbColumn.FullName))
                    {
                        result.Add(filter.DbColumn);
                        colNames.Add(filter.DbColumn.FullName);
                    }
                }
				foreach (Report r in Reports.All)
				{
                    foreach (Filter filter in r.Filters)
    				{
						if (filter.DbColumn != null && !colNames.Contains(filter.DbColumn.FullName))
						{
							result.Add(filter.DbColumn);
							colNames.Add(filter.DbColumn.FullName);
						}
					}
				}
				return result;
			}
		}

        internal string RenderHtml(bool withoutThumbnails, bool preserveJs, bool applyExportLimit, bool forPrint, int width, int height)
        {
			// An export-limited render leaves an unset Top alone; GenerateHtml then sets it to the
			// export limit, while a Top the set was saved with stays as it is.
			if (!forPrint && !applyExportLimit && !((HttpContext.Current != null) && (HttpContext.Current.Request.Params["wscmd"] == "renderedreportpart")) &&
					(Top == int.MinValue) && (this.ReportSetType == ReportSetType.ReportDesigner))
			{
				// This writes Top on the set itself, so the preview default remains after
				// rendering.
				Top = AdHocSettings.ReportViewerDefaultPreviewResults;
			}
            HtmlOutputGenerator generator = new HtmlOutputGenerator("html");
            // The logo is always off; thumbnails and print mode follow the arguments.
            generator.RenderingOptions.WithoutThumbnails = withoutThumbnails;
            generator.RenderingOptions.ShowLogo = false;
            generator.RenderingOptions.ForPrint = forPrint;
            return generator.GenerateHtml(this, preserveJs, applyExportLimit, width, height);
        }
        public string RenderHtml()
        {
			// A print render with the export limit, no thumbnails, no preserved script and zero
			// width and height; print mode means the Top default above never applies.
			return RenderHtml(true, false, true, true, 0, 0);
        }
        
		/// <summary>
		/// Returns a new ReportSet with a single Detail report.
		/// </summary>
		public static ReportSet InitializeNew()
		{
			// Adds no report itself; when a default table is configured it becomes the first
			// joined table through Source.
			ReportSet reportSet = new ReportSet();
			if (!string.IsNullOrEmpty(AdHocSettings.DefaultTable))
			{
				reportSet.Source = AdHocSettings.DefaultTable;
			}
			return reportSet;
		}
		
		[Obsolete]
		public bool MissingParameters
		{
			get { return _missingParameters; }
			set { _missingParameters = value; }
		}
		
		public bool HasAggregateFormats()
		{
		    // True if any field of any report uses one of these format strings.
		    var formatFilter = new[]
                                    {
                                        "PercentOfGroup",
                                        "PercentOfGroupWithRounding",
                                        "Gauge",
                                        "GaugeVariable",
                                        "GaugeDashboard"
                                    };

            foreach (Report report in Reports.All)
                foreach (Field field in report.Fields)
                        if (formatFilter.Contains(field.FormatString))
                            return true;
			return false;
		}
		
		internal void SetDefaultValues()
		{
            // Called first by both constructors; calling it on a loaded set would replace its
            // rights table and filters with empty ones.
            ReportSetType = ReportSetType.ReportDesigner;
			DateCreated = DateTime.Now;
			DateModified = DateTime.Now;
			Title = "";
			Description = "";
			Database = "";
			VisualGroupStyle = VisualGroupStyle.CommaDelimited;
			ColumnsCount = 2;
			ReportVisibility = new Hashtable();
			FilterValue = FilterValue.None;
			Filters = new FilterCollection();
			ColumnsInPivotGroup = 0;
		}

		/// <summary>
		/// The first entry is what Source reads and writes.
		/// </summary>
		public JoinedTableCollection JoinedTables = new JoinedTableCollection();
		
		/// <summary>
		/// Starts as an inverted range, tomorrow and yesterday as of construction.
		/// </summary>
		internal DateTime MinDate = DateTime.Now.AddDays(1);
		internal DateTime MaxDate = DateTime.Now.AddDays(-1);
		
		internal string OldReportSetNameForForms = "";

		#region Find HIDDENCOLUMNS and apply

		/// <summary>
		/// Determine if any of the selected columns will be hidden later in rendering
		/// </summary>
		internal void CheckHiddenColumnsUsage()
		{
			var hiddenColumns = AdHocSettings.HiddenColumnsLower;
		    // All three results are rebuilt from scratch on each call.
		    ReportsWithHiddenColumns = new HashSet<string>();
			UsesHiddenColumns = false;
			HasVisibleColumns = false;

			foreach (Report report in Reports.All)
			{
				if (report == null)
					continue;
				
				bool reportUsesHiddenColumns = report.Fields.HiddenFieldsPresent;
				if (report.Fields.HiddenFieldsPresent)
				{
                    ReportsWithHiddenColumns.Add(report.Name);
				}
				// A report counts as using hidden columns when its fields include hidden ones or,
				// for a Detail report, when its extra column or extra values do.
				UsesHiddenColumns |= reportUsesHiddenColumns;
				HasVisibleColumns |= report.Fields.VisibleFieldsPresent;
				
				if (report.IsDetail && report.ExtraColumn != null)
				{
					if (Utility.HashtableContainsColumnKey(hiddenColumns, report.ExtraColumn.DbColumn))
					{
						UsesHiddenColumns = true;
						ReportsWithHiddenColumns.Add(report.Name);
					}
					else
					{
						UsesHiddenColumns |= report.ExtraColumnValue.HiddenFieldsPresent;
						if (UsesHiddenColumns)
						{
							ReportsWithHiddenColumns.Add(report.Name);
						}
						HasVisibleColumns |= report.ExtraColumnValue.VisibleFieldsPresent;
					}
				}
			}
		}

        internal bool UsesHiddenColumns { get; private set; }
        internal HashSet<string> ReportsWithHiddenColumns { get; private set; }
        internal bool HasVisibleColumns { get; private set; }

        /// <summary>
		/// Deep copies the fields in the list, except HiddenColumns
		/// </summary>
		/// <param name="fields"></param>
		/// <returns></returns>
		internal static FieldCollection GetVisibleColumns(IEnumerable<Field> fields)
		{
			// Removing hidden entries from the new collection leaves the caller's collection
			// unchanged.
			FieldCollection output = new FieldCollection();
			output.AddRange(fields);
			output.RemoveHiddenFields();
			return output;
		}

		#endregion
        
        #region Grid Options
        
		internal bool CheckBoxDataSources;
		public String CustomSQL = "";
		public Boolean ShowReportParameters = false;

		/// <summary>
		/// int.MinValue means unset: RenderHtml replaces it with the preview default and
		/// PreventPagination treats it as negative and clamps it.
		/// </summary>
		public int Top = int.MinValue;
		#endregion
		
		public ReportSet()
		{
			// Defaults are set first, then the owner, visibility, label setting and page size come
			// from AdHocSettings; administrators start with "Everyone" visibility.
			SetDefaultValues();
            ReportsWithHiddenColumns = new HashSet<string>();
		    HasVisibleColumns = true;
			_style = new AdHocStyle();
			UserName = AdHocSettings.CurrentUserName;
			Visibility = AdHocSettings.CurrentUserIsAdmin ? "Everyone" : AdHocSettings.DefaultVisibilityForNonAdmins;
			ShowVisualGroupLabels = AdHocSettings.ShowVisualGroupLabels;
			ItemsPerPage = AdHocSettings.DefaultItemsPerPage;
		}
		public ReportSet(ReportListAuxData auxData)
		{
			// Takes the same per-user defaults from auxData's Setting_ values instead of
			// AdHocSettings.
			SetDefaultValues();
            ReportsWithHiddenColumns = new HashSet<string>();
		    HasVisibleColumns = true;
		    _style = new AdHocStyle(auxData);
			UserName = auxData.Setting_CurrentUserName;
			Visibility = auxData.Setting_CurrentUserIsAdmin ? "Everyone" : auxData.Setting_DefaultVisibilityForNonAdmins;
			ShowVisualGroupLabels = auxData.Setting_ShowVisualGroupLabels;
			ItemsPerPage = auxData.Setting_DefaultItemsPerPage;
		}
		
		#region Deprecated
		[Obsolete("Use ReportName instead.")]
		public string Name {get{return ReportName;}}
		[Obsolete("Use ReportCategory instead.")]
		public string Category {get{return ReportCategory;}}
		[Obsolete("Use ReportVisibility instead.")]
		public bool Shared 
		{
			get 
			{
				// True only when Everyone has Full Access; setting false writes "None" rather than
				// removing the entry.
				return ReportVisibility["Everyone"] != null && ((string) ReportVisibility["Everyone"]) == "Full Access";
			}
			set
			{
				ReportVisibility["Everyone"] = value ? "Full Access" : "None";
			}
		}
		#endregion
	}
}
