/*
 * Defines a report inside a report set: its settings, XML persistence, SQL generation, and the
 * pipeline that loads rows through the current driver and turns them into formatted result tables.
 * LoadAndFormatData builds a command through GenerateCommand, which briefly installs this report
 * and its parent set as the context container. It then adds pivot fields built from distinct
 * ExtraColumn values, fetches and formats the data, and splits rows into visual-group tables.
 * Grand totals, deltas, inversion, field/value division, line splitting and column limits are
 * applied after that. Many getters fall back to the parent ReportSet, and reading ParentReportSet
 * creates a one-report set when none is attached. Pivot fields are temporary:
 * AddPivotColumnsToReport and RemovePivotColumnsFromReport are paired through _pivotAdded, and
 * ReadXml reads elements in the order WriteXml writes them.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.Security;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.Script.Serialization;
using System.Xml.XPath;
using System.Xml.Schema;

using Teltera.AdHoc.Database;
using Teltera.AdHoc.Exceptions;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc {
	/// <summary>
	/// Several members (IsValidEx, SQL, TotalsSQL, ReplaceFields, LoadAndFormatData) change this
	/// instance's own Top, filters, fields or flags while they run and set them back afterwards, so
	/// the report is not a read-only description during those calls.
	/// </summary>
	[Serializable]
	public class Report : IXmlSerializableEx, IXmlSerializable {
		#region Constants
		/// <summary>
		/// These strings serve two roles. They are ReportType values compared by Top, CombinedTop,
		/// InnerTopCount and LoadAndFormatData, and they are Name prefixes tested by IsDetail,
		/// IsSummary, IsMap and IsGauge. DEFAULTCHART replaces a stored name of "graph" in
		/// ReadReportAttributes.
		/// </summary>
		internal const string DETAIL = "Detail";
		internal const string SUMMARY = "Summary";
		internal const string DEFAULTCHART = "Chart";
		internal const string MAP = "Maps";
		internal const string GAUGE = "Gauges";
		#endregion

		#region Fields
		[NonSerialized]
		internal Dictionary<string, Database.Column> FieldsFromExpressionsForGrouping;
		[NonSerialized]
		internal List<string> ExpressionsForGrouping = new List<string>();
		internal Unit WidthFromChart = 0, HeightFromChart = 0;
		internal bool UseOrderBy = true;
		internal bool Visible = true;
		/// <summary>
		/// SQL and TotalsSQL set this to false while they generate text, and set it back to true
		/// (not to the earlier value) once generation returns.
		/// </summary>
		internal bool UseDescriptionID = true;
		/// <summary>
		/// Raw row limit. int.MinValue means unset, and ReadReportOptionsExceptDistinct also turns
		/// a stored 0 into it. Top and CombinedTop apply the gauge clamp when read, while
		/// WriteReportOptions and GetCommandForPivotValues use this raw value.
		/// </summary>
		internal int _top = int.MinValue;
		/// <summary>
		/// A value of 0 or below makes FieldValueColumnPairs fall back to the parent set; only
		/// positive values are written to XML.
		/// </summary>
		int _fieldValueColumnPairs = -1;
		/// <summary>
		/// Per-request cache of pivot value tables, keyed by the serialized command.
		/// PeekPivotResultsSalt holds the request id the cache belongs to, and a different id
		/// empties the cache. NonSerialized keeps the cache out of binary serialization.
		/// </summary>
		[NonSerialized]
		Dictionary<string, AdHocDataTable> pivotResults;
		string PeekPivotResultsSalt;
		/// <summary>
		/// Row count of the last main query in LoadAndFormatData. That method resets it to null
		/// unless the request carries a results range or ReplaceFields is running.
		/// </summary>
		internal int? FullRowsNumber = null;
		internal bool ForceSizeFromChart = false;
		/// <summary>
		/// True only while ReplaceFields runs its one-off load; it stops LoadAndFormatData from
		/// clearing FullRowsNumber.
		/// </summary>
		internal bool ForReplaceFields = false;
		/// <summary>
		/// Links AddPivotColumnsToReport with RemovePivotColumnsFromReport and
		/// ClearExtraColumnList. A second add while this is true is logged and adds nothing.
		/// </summary>
		internal bool _pivotAdded = false;
		internal bool SomeFiltersNotSpecified = false;

		/// <summary>
		/// Set by AddPivotColumnsToReport once PivotFieldLimit is used up. The next visual-group
		/// table built appends the limit notice to its name and clears the flag.
		/// </summary>
		internal bool PivotLimitExceed = false;
		/// <summary>
		/// Written to and read from the Options element like the other report options.
		/// </summary>
		internal bool StoreResults = false;
		internal bool ForInstantReports = false;
		/// <summary>
		/// Read in LoadAndFormatData to set FullyPulled on the last group table. FullyPulled stays
		/// false only when the array length equals the field descriptor count, every descriptor is
		/// a FieldFormatDescriptor, and every Master field position holds true.
		/// </summary>
		[NonSerialized]
		internal bool[] AfterLastRowCellsMatch;
		#endregion

		#region Serialized properties

		// ReSharper disable once InconsistentNaming
		[Obsolete("Not used.")]
		public string Code = "";

		// ReSharper disable once InconsistentNaming
		public string Title = "";

		// ReSharper disable once MemberCanBePrivate.Global
		// ReSharper disable once InconsistentNaming
		public string Description = "";

		// ReSharper disable once MemberCanBePrivate.Global
		// ReSharper disable once InconsistentNaming
		[Obsolete("Use CustomizeChart to add a legend to a chart")]
		public string CustomChartLegend = "";

		// ReSharper disable once InconsistentNaming
		[Obsolete("Columns are aliased individually.")]
		public bool AliasColumns = true;

		[Obsolete("Hidden columns are always in the select statement.")]
		public bool SelectVisibleColumns = true;
		/// <summary>
		/// Turns on the totals query in LoadAndFormatData for the Detail report type (when not an
		/// analysis grid) and for Summary; each result then gets a totals row appended.
		/// </summary>
		public bool AddGrandTotals;
		/// <summary>
		/// Makes AddPivotColumnsToReport append one bold total field per value field after the
		/// pivot fields, provided at least one pivot value exists.
		/// </summary>
		public bool AddPivotTotals;
		public string ChartTypeName;
		/// <summary>
		/// Key into AdHocSettings.AggregateFunctions read by TotalsFunction. With COUNT or
		/// COUNT_DISTINCT, LoadAndFormatData neither rebuilds pivot fields after the totals fetch
		/// nor formats the single totals table.
		/// </summary>
		public string TotalsFunctionKey = StandardAggregateFunctionKey.NONE;
		/// <summary>
		/// Whether inversion actually happens is decided by InvertApplied, which lets FieldValue
		/// and Master fields override this flag.
		/// </summary>
		public bool Invert;
		public bool FieldValue;
		/// <summary>
		/// Makes LoadAndFormatData pass every group table through Utility.AddDeltas and append the
		/// returned delta text to odd formatted rows.
		/// </summary>
		public bool AddDeltas;

		// ReSharper disable once InconsistentNaming
		[Obsolete("Not used.")]
		public string Key = "";

		/// <summary>
		/// ReadXml passes the stored value through ReportArchiveConverter.ConvertReportType before
		/// assigning it here.
		/// </summary>
		public string ReportType = DETAIL;

		public bool DashScrollBar = true;
		/// <summary>
		/// Values above 0 split each result table through Utility.LimitColumns at the end of
		/// LoadAndFormatData; -1 and 0 leave tables whole.
		/// </summary>
		public int ColumnsLimit = -1;

		public bool EnableResponsiveGrid = true;

		// ReSharper disable once InconsistentNaming
		[Obsolete("Gauge formatting is set with the formatters collection.")]
		public string GaugeValueFormatString = "";

		/// <summary>
		/// Own values only; an empty string makes TemplateHtml and Css fall back to the parent set.
		/// </summary>
		string _templateHtml = "";
		string css = "";
		#endregion

		#region PeekPivotResults
		/// <summary>
		/// Runs the pivot-value command once per request and per distinct serialized command; the
		/// whole cache is dropped when RequestToolkit.CurrentRequestId differs from the stored
		/// salt. Column 0 is put through DatabaseToolkit.RemoveRowsWithDupValue before the table is
		/// cached. The caller gets a Copy, because GetFormattedExtraValues removes duplicate rows
		/// from the table it receives and would otherwise change the cached one.
		/// </summary>
		internal AdHocDataTable PeekPivotResults(IDbCommand cmd, Report report, Driver driver) {
			if (pivotResults == null) pivotResults = new Dictionary<string, AdHocDataTable>();
			var newPeekPivotResultsSalt = RequestToolkit.CurrentRequestId;
			if (this.PeekPivotResultsSalt != newPeekPivotResultsSalt) {
				this.PeekPivotResultsSalt = newPeekPivotResultsSalt;
				pivotResults.Clear();
			}
			var key = SerializationToolkit.SerializeIDbCommand(cmd);
			AdHocDataTable result;
			if (!pivotResults.TryGetValue(key, out result)) {
				result = new AdHocDataTable(driver.GetDataTable(report, cmd));
				DatabaseToolkit.RemoveRowsWithDupValue(result, 0);
				pivotResults.Add(key, result);
			}
			return result.Copy();
		}
		#endregion

		#region Properties
		/// <summary>
		/// Title passed through StringToolkit.ProcessResponseText on every read; the stored Title
		/// stays as it is.
		/// </summary>
		public string ProcessedTitle {
			get { return Teltera.AdHoc.Toolkits.StringToolkit.ProcessResponseText(this.Title); }
		}
		#endregion

		#region Constructors
		public Report()
			: this(null) {
		}

		/// <summary>
		/// auxData supplies the style and the default lines-per-item when a report comes from a
		/// report list. The public constructor passes null, which uses AdHocStyle's default
		/// constructor and AdHocSettings.DefaultLinesPerItem. Collections start empty rather than
		/// null; Source's setter and Distinct read JoinedTables.Count without a null check.
		/// </summary>
		internal Report(ReportListAuxData auxData) {
			Style = auxData == null ? new AdHocStyle() : new AdHocStyle(auxData);
			ChartProperties = new Hashtable();
			this.MapSettings = new MapSettings();
			this.Position = new Position();
			LinesPerItem = auxData == null ? AdHocSettings.DefaultLinesPerItem : auxData.Setting_DefaultLinesPerItem;

			JoinedTables = new JoinedTableCollection();
			Filters = new FilterCollection();
			ExtraColumnValue = new FieldCollection();
			Fields = new FieldCollection();
		}
		#endregion

		#region Public properties - not serialized
		[XmlIgnore]
		internal bool IsRenderingToPictureProcessing { get; set; }
		/// <summary>
		/// RenderHtml sets this on the chart report in the copied set it renders.
		/// </summary>
		[XmlIgnore]
		public bool IsRenderingToPicture { get; set; }
		[XmlIgnore]
		public bool IsPdfPrint { get; set; }
		/// <summary>
		/// Apply values to the chart width by calling RenderReport
		/// </summary>
		[XmlIgnore, Obsolete("Use RenderReport to set the width and height of the report")]
		public int? Width { get; set; }
		/// <summary>
		/// Apply values to the chart height by calling RenderReport
		/// </summary>
		[XmlIgnore, Obsolete("Use RenderReport to set the width and height of the report")]
		public int? Height { get; set; }
		#endregion

		#region Public properties - serialized
		/// <summary>
		/// Assigned only by the constructor; ReadXml loads into the existing instance through
		/// LoadFromXml.
		/// </summary>
		public AdHocStyle Style { get; private set; }
		public Teltera.AdHoc.FieldCollection Fields { get; set; }
		[Obsolete("Use the Quick Add feature of the report designer instead.")]
		// ReSharper disable once InconsistentNaming
		public bool UseAllFields { get; set; }
		[Obsolete("Use the sort controls on the fields tab when designing the report instead.")]
		// ReSharper disable once InconsistentNaming
		public Teltera.AdHoc.Field SortByFieldWhenUsedAllFields { get; set; }
		[Obsolete("Use the VG controls on the fields tab when designing the report instead.")]
		// ReSharper disable once InconsistentNaming
		public Teltera.AdHoc.Field GroupByFieldWhenUsedAllFields { get; set; }
		public Field ExtraColumn { get; set; }
		public string VisualizationResource { get; set; }
		public string VisualizationReportSet { get; set; }
		public Teltera.AdHoc.FieldCollection ExtraColumnValue { get; set; }
		public Teltera.AdHoc.FilterCollection Filters { get; set; }
		public Teltera.AdHoc.JoinedTableCollection JoinedTables { get; set; }
		public int LinesPerItem { get; set; }
		public Position Position { get; set; }
		public MapSettings MapSettings { get; set; }
		/// <summary>
		/// Maps property name to value. ReadChartProperties clears and refills it, and
		/// WriteProperties writes it sorted by key. Values are strings, or bools when the
		/// registered chart declares a bool default.
		/// </summary>
		public Hashtable ChartProperties { get; private set; }
		public string VisualizationPropertiesValue { get; set; }
		public Unit ColumnsWidth { get; set; }
		public bool HideInRender { get; set; }
		#endregion

		#region Public properties - VG handling
		/// <summary>
		/// Decides whether both LoadAndFormatData overloads transpose result tables with
		/// Utility.Invert. When it is true, they also enforce InvertedGridLimit rows per table and
		/// throw above it.
		/// </summary>
		internal bool InvertApplied {
			get {
				if (!Invert) 
					return false;

				// FieldValue triumphs over Invert
				if (FieldValue) 
					return false;
				
				// VG handling takes precedence over Invert
				var isVGHandlingField = Fields.Any(f => f != null && f.Master);

				return !isVGHandlingField;
			}
		}
		#endregion

		#region Derived and extended properties
		/// <summary>
		/// Built on each read by joining the static fragments first, second and third with "AdHoc".
		/// </summary>
		internal static string ProjectTitle {
			get {
				return first + second + third + "AdHoc";
			}
		}

		/// <summary>
		/// A non-empty own template wins; otherwise the attached parent's template is used,
		/// otherwise "". _parentReportSet is read directly, so this getter never creates a parent
		/// set.
		/// </summary>
		internal String TemplateHtml {
			get {
				if (!string.IsNullOrEmpty(_templateHtml))
					return _templateHtml;
				if (_parentReportSet != null)
					return _parentReportSet.TemplateHtml;
				return "";
			}
			set {
				_templateHtml = value;
			}
		}

		/// <summary>
		/// A null css returns "" without asking the parent, while an empty one falls back to the
		/// parent's CustomCss. WriteReportOptions writes this getter's value, so an inherited
		/// stylesheet is stored into the report's own XML.
		/// </summary>
		internal string Css {
			get {
				if (css == null)
					return "";
				if (!string.Empty.Equals(css))
					return css;
				if (_parentReportSet != null) {
					return _parentReportSet.CustomCss ?? "";
				}
				return "";
			}
			set { css = value; }
		}

		internal ReportSet _parentReportSet;
		/// <summary>
		/// Creates on first read a standalone set holding only this report. The report is keyed by
		/// Name, or "Report" when Name is empty, and TakeDistinctFromReports is on so the Distinct
		/// setter reaches the set. Because the getter never yields null, code that must not create
		/// a set tests ParentReportSetEmpty or _parentReportSet instead.
		/// </summary>
		public ReportSet ParentReportSet {
			get {
				if (this._parentReportSet == null) {
					this._parentReportSet = new ReportSet();
					this._parentReportSet.TakeDistinctFromReports = true;
					this._parentReportSet.Reports.Add(string.IsNullOrEmpty(this.Name) ? "Report" : this.Name, this);
				}
				return this._parentReportSet;
			}
			set { this._parentReportSet = value; }
		}

		VisualGroupStyle _visualGroupStyle;
		/// <summary>
		/// Without an attached parent, the own value is returned. With one, the parent's style is
		/// used whenever the own value is the enum's zero member or the parent's ReportSetType is
		/// zero; otherwise the own value wins. The setter only stores the own value.
		/// </summary>
		public VisualGroupStyle VisualGroupStyle {
			get {
				if (_parentReportSet == null) {
					return _visualGroupStyle;
				}
				if (_visualGroupStyle == 0 || _parentReportSet.ReportSetType == 0) {
					return _parentReportSet.VisualGroupStyle;
				}
				return _visualGroupStyle;
			}
			set { this._visualGroupStyle = value; }
		}

		string name;
		/// <summary>
		/// When the stored name contains "@" and a slash or backslash, that separator is swapped
		/// for AdHocSettings.CategoryCharacter on read. Backslash is checked first, and only one
		/// kind is replaced. Example with CategoryCharacter '|': "Sales\Q1@x" reads as
		/// "Sales|Q1@x". A null name reads as "".
		/// </summary>
		public string Name {
			get {
				if (!string.IsNullOrEmpty(name)) {
					if (name.Contains("@")) {
						if (name.Contains("\\") && AdHocSettings.CategoryCharacter != '\\')
							return name.Replace('\\', AdHocSettings.CategoryCharacter);
						if (name.Contains("/") && AdHocSettings.CategoryCharacter != '/')
							return name.Replace('/', AdHocSettings.CategoryCharacter);
					}
				}
				return name ?? "";
			}
			set { name = value; }
		}

		bool distinct = false;
		/// <summary>
		/// With its own joined tables the report keeps its own flag; without them the value comes
		/// from the parent set. Setting without joined tables stores the value and passes it to the
		/// parent only when the parent takes distinct from reports; otherwise the passed value is
		/// ignored and the parent's is copied. ReadXml therefore assigns Distinct only after
		/// JoinedTables are loaded.
		/// </summary>
		public bool Distinct {
			get {
				return JoinedTables.Count > 0 ? distinct : this.ParentReportSet.Distinct;
			}
			set {
				if (JoinedTables.Count > 0)
					distinct = value;
				else {
					if (this.ParentReportSet.TakeDistinctFromReports) {
						distinct = value;
						this.ParentReportSet.FixDistinctByReport(value);
					} else
						distinct = this.ParentReportSet.Distinct;
				}
			}
		}

		/// <summary>
		/// Requires ChartTypeName to be exactly "Visualization"; IsChart only needs a non-empty
		/// ChartTypeName.
		/// </summary>
		public bool IsVisualization {
			get { return IsChart && ChartTypeName == "Visualization"; }
		}

		public bool IsChart {
			get {
				return !string.IsNullOrEmpty(this.ChartTypeName);
			}
		}

		/// <summary>
		/// The report kind here is tested by Name prefix, while Top, CombinedTop and
		/// LoadAndFormatData compare ReportType with GAUGE. A report whose name and type differ can
		/// therefore pass one test and fail the other.
		/// </summary>
		public bool IsGauge {
			get {
				return this.Name != null && this.Name.StartsWith(GAUGE);
			}
		}

		public bool IsMap {
			get {
				return this.Name != null && this.Name.StartsWith(MAP);
			}
		}

		public bool IsDetail {
			get {
				return this.Name != null && this.Name.StartsWith(DETAIL);
			}
		}

		public bool IsSummary {
			get {
				return this.Name != null && this.Name.StartsWith(SUMMARY);
			}
		}

		public bool IsGrid {
			get {
				return this.IsDetail || this.IsSummary;
			}
		}

		/// <summary>
		/// Validates that a report meets the requirements to have Visual Group styling rendered for it.
		/// </summary>
		internal bool IsVisualGroupReport {
			// True as soon as one non-null field is Master; null entries in Fields are skipped.
			get {
				foreach (Field field in Fields) {
					if (field != null && field.Master) {
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// All three conditions must hold. VisualGroupStyle may come from the parent set, as that
		/// property's getter decides.
		/// </summary>
		internal bool IsValidAnalysisGrid {
			get {
				return IsDetail && this.VisualGroupStyle == VisualGroupStyle.AnalysisGrid && IsVisualGroupReport;
			}
		}

		internal bool IsValidVGHierarchy {
			get {
				return IsDetail && this.VisualGroupStyle == VisualGroupStyle.VGHierarchy;
			}
		}

		/// <summary>
		/// Name of the first joined table. The setter converts the name through
		/// ReportArchiveConverter and either renames the first table in place or adds a new table
		/// when the collection is empty.
		/// </summary>
		public string Source {
			get {
				if (JoinedTables == null || JoinedTables.Count == 0)
					return "";
				JoinedTable table = JoinedTables[0];
				if (table != null)
					return table.TableName;
				return "";
			}
			set {
				value = ReportArchiveConverter.ConvertTableName(value);
				if (JoinedTables.Count > 0) {
					JoinedTables[0].TableName = value;
					return;
				}
				JoinedTable table = new JoinedTable();
				table.TableName = value;
				JoinedTables.Add(table);
			}
		}

		public bool ParentReportSetEmpty {
			get { return _parentReportSet == null; }
		}

		/// <summary>
		/// Looks the key up in AdHocSettings.AggregateFunctions on every read; a null key yields
		/// null.
		/// </summary>
		public IAggregateFunction TotalsFunction {
			get {
				if (TotalsFunctionKey != null)
					return AdHocSettings.AggregateFunctions[TotalsFunctionKey];
				return null;
			}
		}

		/// <summary>
		/// Generates SQL text through the current driver with UseDescriptionID false and each
		/// field's ParentReport pointing here. The local alias of this is needed only because
		/// GenerateSQL takes the report by ref. Parameters are discarded. Unlike the private
		/// GenerateCommand, this does not install a context container.
		/// </summary>
		public string SQL {
			get {
				string sql = null;
				IList parameters;
				Report report = this;
				report.UseDescriptionID = false;
				foreach (Field field in Fields) {
					if (field != null)
						field.ParentReport = report;
				}
				AdHocContext.Driver.GenerateSQL(ref report, true, ref sql, out parameters);
				report.UseDescriptionID = true;
				return sql;
			}
		}

		/// <summary>
		/// Works like SQL but produces the totals statement. RemovePivotColumnsFromReport runs
		/// afterwards, so any pivot fields present are removed from Fields and _pivotAdded is
		/// reset.
		/// </summary>
		public string TotalsSQL {
			get {
				string sql = null;
				IList parameters;
				Report report = this;
				report.UseDescriptionID = false;
				foreach (Field field in Fields) {
					if (field != null)
						field.ParentReport = report;
				}
				AdHocContext.Driver.GenerateTotalsSQL(ref report, true, ref sql, out parameters);
				RemovePivotColumnsFromReport(report);
				report.UseDescriptionID = true;
				return sql;
			}
		}

		/// <summary>
		/// Runs the report as a probe and returns "" on success or the error text. Top is forced to
		/// 1 on the report and its set. A hidden filter with SqlOverride "1=0" is added on the
		/// first column of the first table or view, so the query reaches the database but no row
		/// qualifies. If the first attempt fails while Distinct is on, a second attempt runs with
		/// Distinct off. The finally block restores both Top values and removes the last filter if
		/// its override is "1=0", on the early returns as well.
		/// </summary>
		internal string IsValidEx {
			get {
				string errors = "";
				int oldTop = Top;
				int oldSetTop = ParentReportSet.Top;
				Top = 1;
				ParentReportSet.Top = 1;
				JoinedTableCollection joinedTables = GetCombinedJoinedTables();
				if (joinedTables != null && joinedTables.Count > 0) {
					Database.Table table = joinedTables[0].DbTable;
					if (table.Type == Database.TableType.Table || table.Type == Database.TableType.View) {
						Filter filter = null;
						// Only the first column enumerated is needed, so the loop stops after one
						// pass. A table with no columns gets no probe filter.
						foreach (Database.Column column in table.Columns.AllValues) {
							filter = new Filter(column.FullName);
							break;
						}
						if (filter != null) {
							filter.SqlOverride = "1=0";
							filter.CalcFieldId = null;
							filter.Hidden = true;
							Filters.Add(filter);
						}
					}
				}
				Report report = this;
				try {
					IDbCommand command = GenerateCommand(ref report, false);
					AdHocContext.Driver.PrepareData(this);
					AdHocContext.Driver.GetDataTable(this, command);
					AdHocContext.Driver.UnPrepareData(this);
				} catch (Exception ex) {
					errors = errors + "First try: " + ex.Message + ".";
					// Without Distinct there is no second variant to try, so the first error is
					// returned; the finally block still restores Top and removes the probe filter.
					if (!Distinct)
						return errors;
					Distinct = false;
					try {
						IDbCommand command = GenerateCommand(ref report, false);
						AdHocContext.Driver.PrepareData(this);
						AdHocContext.Driver.GetDataTable(this, command);
						AdHocContext.Driver.UnPrepareData(this);
					} catch (Exception secondEx) {
						return errors + " Second try: " + secondEx.Message;
					}
				} finally {
					ParentReportSet.Top = oldSetTop;
					Top = oldTop;
					if (Filters.Count > 0 && Filters[Filters.Count - 1].SqlOverride == "1=0")
						Filters.RemoveAt(Filters.Count - 1);
				}
				return "";
			}
		}

		/// <summary>
		/// Runs the whole IsValidEx probe on every read, so each call executes a query.
		/// </summary>
		public bool IsValid {
			get { return string.IsNullOrEmpty(IsValidEx); }
		}

		/// <summary>
		/// Values of 0 or below defer to the parent set, which the ParentReportSet getter creates
		/// when missing. ReadXml assigns this only from a non-empty attribute.
		/// </summary>
		public int FieldValueColumnPairs {
			get {
				if (_fieldValueColumnPairs <= 0) {
					if (ParentReportSet == null)
						return 2;
					return ParentReportSet.FieldValueColumnPairs;
				}
				return _fieldValueColumnPairs;
			}
			set { _fieldValueColumnPairs = value; }
		}

		/// <summary>
		/// True only for a grid (Detail or Summary name) with none of the following: a Master
		/// field, an embedded-detail drilldown with a target report, a column group, a pivot
		/// column, field/value layout, a visualization, an analysis grid, a VG hierarchy, or the
		/// Invert flag.
		/// </summary>
		public bool IsSimpleGridReport {
			get {
				bool hasComplexField = false;
				foreach (Field field in Fields) {
					if (field.Master || (field.DrillDownStyle == "EmbeddedDetail" && !string.IsNullOrEmpty(field.TargetReport)) || !string.IsNullOrEmpty(field.ColumnGroup)) {
						hasComplexField = true;
						break;
					}
				}
				return IsGrid && !hasComplexField && ExtraColumn == null && !FieldValue && !IsVisualization && !IsValidAnalysisGrid && !IsValidVGHierarchy && !Invert;
			}
		}

		/// <summary>
		/// For the GAUGE report type the value is kept only inside 1..16, and anything outside,
		/// including an unset int.MinValue, reads as 16: _top 20 reads 16, _top 5 reads 5. Other
		/// types return _top unchanged, so an unset limit stays int.MinValue.
		/// </summary>
		public int Top {
			get {
				int top = _top;
				if (this.ReportType == GAUGE) {
					if (top >= 1 && top <= 16)
						return top;
					return 16;
				}
				return top;
			}
			set { _top = value; }
		}

		/// <summary>
		/// The smaller of the set's and the report's limits when both are set. A negative set limit
		/// leaves the report's _top, and a negative report limit takes the set's. Examples: set 100
		/// and report 10 give 10; set -1 and report 10 give 10; set 50 and report int.MinValue give
		/// 50. The gauge clamp then applies as in Top.
		/// </summary>
		public int CombinedTop {
			get {
				int top = ParentReportSet.Top < 0 ? _top : (_top < 0 ? ParentReportSet.Top : Math.Min(ParentReportSet.Top, _top));
				if (this.ReportType == GAUGE) {
					if (top >= 1 && top <= 16)
						return top;
					return 16;
				}
				return top;
			}
		}

		/// <summary>
		/// Starts from CombinedTop and narrows it only inside an HTTP request that carries a
		/// resultCount parameter. The range comes from the "results" parameter, or else from the
		/// set's ResultsInterval option. Its end replaces top when smaller, or when top is unset
		/// during HTML rendering. Without a range, an unset top or one above
		/// ItemsPerPageForRendering becomes ItemsPerPageForRendering. Example: top 100 with results
		/// "1-50" gives 50. Any parse or cast failure is swallowed and leaves top unchanged.
		/// </summary>
		internal int InnerTopCount {
			get {
				int top = CombinedTop;
				if (HttpContext.Current != null) {
					string resultCount = HttpContext.Current.Request.Params["resultCount"];
					bool isHtmlRender = !ParentReportSetEmpty && ParentReportSet != null && Utility.GetBool(ParentReportSet.GetVolatileOption(StandardVolatileOption.IsHtmlRender));
					if (resultCount != null) {
						try {
							string results = HttpContext.Current.Request.Params["results"];
							if (results == null && !ParentReportSetEmpty) {
								Interval interval = (Interval)ParentReportSet.GetVolatileOption(StandardVolatileOption.ResultsInterval);
								results = interval.Start.ToString() + "-" + interval.End.ToString();
							}
							if (results != null) {
								int end = int.Parse(results.Split('-')[1]);
								if (end < top || (isHtmlRender && top == int.MinValue))
									top = end;
							} else if (top == int.MinValue || top > ParentReportSet.ItemsPerPageForRendering) {
								top = ParentReportSet.ItemsPerPageForRendering;
							}
						} catch {
						}
					}
				}
				if (this.ReportType == GAUGE) {
					if (top >= 1 && top <= 16)
						return top;
					return 16;
				}
				return top;
			}
		}
		#endregion

		#region WriteXML/ReadXML
		/// <summary>
		/// Serializes through the public WriteXml(XmlWriter), so pivot extra fields are cleared and
		/// hidden filters are left out. Output is indented with one tab per level. A report with
		/// nothing to write yields "", because no Report element is produced.
		/// </summary>
		public string WriteXml() {
			using (StringWriter writer = new StringWriter()) {
				using (XmlTextWriter textWriter = new XmlTextWriter(writer)) {
					textWriter.Formatting = Formatting.Indented;
					textWriter.Indentation = 1;
					textWriter.IndentChar = '\t';
					this.WriteXml(textWriter);
					return writer.ToString();
				}
			}
		}
		/// <summary>
		/// Same formatting as WriteXml(), but extra fields stay in Fields and hidden filters are
		/// written.
		/// </summary>
		internal string WriteXmlWithoutAnyChanges() {
			using (StringWriter writer = new StringWriter()) {
				using (XmlTextWriter textWriter = new XmlTextWriter(writer)) {
					textWriter.Formatting = Formatting.Indented;
					textWriter.Indentation = 1;
					textWriter.IndentChar = '\t';
					this.WriteXmlWithoutAnyChanges(textWriter);
					return writer.ToString();
				}
			}
		}

		/// <summary>
		/// Clears the extra column section out before writing the xml.  
		/// This is meant so that it won't be written into a dashboard or something.
		/// </summary>
		public void WriteXml(XmlWriter writer) {
			// Public form: clears extra columns, leaves out hidden filters and writes GUIDs.
			WriteXml(writer, false, false, true);
		}
		internal void WriteXmlWithoutAnyChanges(XmlWriter writer) {
			WriteXml(writer, true, true, true);
		}
		/// <summary>
		/// Writes in the order ReadXml expects: attributes, Style, Options, UseAllFields, Position,
		/// JoinedTables, Filters, Fields, ChartProperties/VisualizationProperties, ExtraColumn.
		/// Null entries are removed from the Fields collection itself before writing. A report with
		/// no fields, no pivot values and no visualization writes nothing at all.
		/// </summary>
		internal void WriteXml(XmlWriter writer, bool saveHiddenFilters, bool withoutAnyChanges, bool writeGUIDs) {
			if (!withoutAnyChanges)
				ClearExtraColumnList();

			if (Fields.Count == 0 && (ExtraColumn == null || ExtraColumnValue.Count == 0) && !this.IsVisualization) return;
			for (int i = Fields.Count - 1; i > -1; i--) {
				if (Fields[i] == null) Fields.RemoveAt(i);
			}

			using (new UseXmlElement(writer, "Report")) {
				this.WriteReportAttributes(writer);

				// Style xml
				Style.RenderXml(writer, false);

				this.WriteReportOptions(writer);
				this.WriteUseAllFields(writer);
				this.Position.WriteXml(writer);

				// JoinedTables and Filters are written only when non-empty; ReadXml still calls
				// both of their readers on every load.
				if (JoinedTables != null && JoinedTables.Count != 0) {
					JoinedTables.WriteXml(writer);
				}
				if (Filters != null && Filters.Count != 0) {
					Filters.WriteXml(writer, saveHiddenFilters, writeGUIDs);
				}
				Fields.WriteXml(writer, writeGUIDs);

				this.WriteChartProperties(writer);
				this.WriteExtraColumn(writer, writeGUIDs);
			}
		}

		/// <summary>
		/// Source is not written here. ReadReportAttributes still accepts a Source attribute and
		/// passes it through the archive converters.
		/// </summary>
		private void WriteReportAttributes(XmlWriter writer) {
			writer.WriteAttributeString("Title", this.Title);
			writer.WriteAttributeString("Description", this.Description);
			writer.WriteAttributeString("Code", this.Code);
			writer.WriteAttributeString("Name", this.Name);
		}

		/// <summary>
		/// Top is written from raw _top, not from the gauge-clamped getter. Map attributes are
		/// added only for Map-named reports, and Css and TemplateHtml only for Detail-named
		/// reports, all as Base64 of UTF-8 where encoded. On reading, map options are read only for
		/// map names, while Css and TemplateHtml are read whenever the attributes are present.
		/// </summary>
		private void WriteReportOptions(XmlWriter writer) {
			using (new UseXmlElement(writer, "Options")) {
				writer.WriteAttributeString("Distinct", this.Distinct.ToString());
				writer.WriteAttributeString("Top", _top.ToString());
				writer.WriteAttributeString("StoreResults", this.StoreResults.ToString());
				writer.WriteAttributeString("SelectVisibleColumns", this.SelectVisibleColumns.ToString());
				writer.WriteAttributeString("ChartTypeName", this.ChartTypeName);

				writer.WriteAttributeString("AddGrandTotals", this.AddGrandTotals.ToString());
				writer.WriteAttributeString("AddPivotTotals", this.AddPivotTotals.ToString());
				writer.WriteAttributeString("TotalsFunction", this.TotalsFunctionKey);
				writer.WriteAttributeString("Invert", this.Invert.ToString());
				writer.WriteAttributeString("FieldValue", this.FieldValue.ToString());
				writer.WriteAttributeString("AddDeltas", this.AddDeltas.ToString());
				writer.WriteAttributeString("EnableResponsiveGrid", this.EnableResponsiveGrid.ToString());

				writer.WriteAttributeString("LinesPerItem", this.LinesPerItem.ToString());
				writer.WriteAttributeString("ColumnsLimit", this.ColumnsLimit.ToString());
				writer.WriteAttributeString("GaugeValueFormatString", this.GaugeValueFormatString);

				writer.WriteAttributeString("ReportType", this.ReportType);
				writer.WriteAttributeString("HideInRender", this.HideInRender.ToString());

				string customChartLegendBase64 = "";
				if (!string.IsNullOrEmpty(CustomChartLegend)) {
					try {
						customChartLegendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(CustomChartLegend));
					} catch {
						customChartLegendBase64 = "";
					}
				}
				writer.WriteAttributeString("CustomChartLegend", customChartLegendBase64);

				if (this.IsMap) {
					this.WriteReportMapOptions(writer);
				}

				writer.WriteAttributeString("DashboardScroll", this.DashScrollBar.ToString());
				// Written through the getter, so a style inherited from the parent set is stored
				// as the report's own.
				writer.WriteAttributeString("VisualGroupStyle", this.VisualGroupStyle.ToString());
				if (_fieldValueColumnPairs > 0)
					writer.WriteAttributeString("FieldValueColumnPairs", _fieldValueColumnPairs.ToString());
				writer.WriteAttributeString("ColumnsWidth", this.ColumnsWidth.ToString());

				if (this.IsDetail) {
					writer.WriteAttributeString("Css", Convert.ToBase64String(Encoding.UTF8.GetBytes(this.Css)));
					string encodedTemplateHtml = "";
					if (!string.IsNullOrEmpty(this.TemplateHtml)) {
						try {
							encodedTemplateHtml = Convert.ToBase64String(Encoding.UTF8.GetBytes(this.TemplateHtml));
						} catch {
							encodedTemplateHtml = "";
						}
					}
					writer.WriteAttributeString("TemplateHtml", encodedTemplateHtml);
				}
			}
		}

		private void WriteReportMapOptions(XmlWriter writer) {
			writer.WriteAttributeString("MapType", this.MapSettings.MapType);
			writer.WriteAttributeString("ShadingDdEffect", this.MapSettings.ShadingDdEffect);
			writer.WriteAttributeString("ValueDdEffect", this.MapSettings.ValueDdEffect);
			writer.WriteAttributeString("FillFromColor", this.MapSettings.FillFromColor);
			writer.WriteAttributeString("FillToColor", this.MapSettings.FillToColor);
			writer.WriteAttributeString("ShadingLabel", this.MapSettings.ShadingLabel);
			writer.WriteAttributeString("IndicatorLabel", this.MapSettings.IndicatorLabel);
			writer.WriteAttributeString("AutoZoom", this.MapSettings.AutoZoom.ToString());
		}

		/// <summary>
		/// Writes the element only when UseAllFields is on; ReadUseAllFields sets UseAllFields from
		/// whether this element is present.
		/// </summary>
		private void WriteUseAllFields(XmlWriter writer) {
			if (!UseAllFields) return;

			using (new UseXmlElement(writer, "UseAllFields")) {
				if (SortByFieldWhenUsedAllFields != null) writer.WriteAttributeString("Sort", SortByFieldWhenUsedAllFields.ColumnName);
				if (GroupByFieldWhenUsedAllFields != null) writer.WriteAttributeString("Group", GroupByFieldWhenUsedAllFields.ColumnName);
			}
		}

		/// <summary>
		/// Runs for charts and gauge-named reports. A non-gauge whose ChartTypeName is not
		/// registered in AdHocSettings.Charts writes nothing, and neither does a non-visualization
		/// with no properties. The visualization resource and report set are written as property
		/// elements and picked up again by name in ReadChartProperties.
		/// </summary>
		private void WriteChartProperties(XmlWriter writer) {
			if (this.IsChart || this.IsGauge) {
				if ((AdHocSettings.Charts[ChartTypeName] == null && !this.IsGauge) || (ChartProperties.Count <= 0 && !this.IsVisualization)) return;
				
				using (new UseXmlElement(writer, "ChartProperties")) {
					if (this.ChartTypeName == "Visualization") {
						XmlToolkit.WritePropertyElement(writer, "VisualizationResource", this.VisualizationResource);
						XmlToolkit.WritePropertyElement(writer, "VisualizationReportSet", this.VisualizationReportSet);
					}
					this.WriteProperties(writer, ChartProperties);
				}

				if (this.ChartTypeName == "Visualization") {
					using (new UseXmlElement(writer, "VisualizationProperties")) {
						if (!string.IsNullOrEmpty(this.VisualizationPropertiesValue)) {
							writer.WriteAttributeString("Value", this.VisualizationPropertiesValue);
						}
					}
				}
			}
		}

		/// <summary>
		/// The first Selection is the pivot column and each following Selection a value field;
		/// ReadExtraColumn depends on that order.
		/// </summary>
		private void WriteExtraColumn(XmlWriter writer, bool writeGUID) {
			if (ExtraColumn == null) {
				return;
			}

			using (new UseXmlElement(writer, "ExtraColumn")) {
				using (new UseXmlElement(writer, "Selection")) {
					ExtraColumn.WriteXmlInternal(writer, writeGUID);
				}

				foreach (Field extraColumnValueField in ExtraColumnValue) {
					using (new UseXmlElement(writer, "Selection")) {
						extraColumnValueField.WriteXmlInternal(writer, writeGUID);
					}
				}
			}
		}

		/// <summary>
		/// Keys are sorted so the output order does not depend on Hashtable ordering; values pass
		/// through Utility.GetString.
		/// </summary>
		private void WriteProperties(XmlWriter writer, Hashtable properties) {
			string[] keys = new string[properties.Keys.Count];
			properties.Keys.CopyTo(keys, 0);

			Array.Sort(keys);
			foreach (string key in keys) {
				XmlToolkit.WritePropertyElement(writer, key, Utility.GetString(properties[key]));
			}
		}

		/// <summary>
		/// Both public loaders start from an empty ReportListAuxData.
		/// </summary>
		public void ReadXml(string xml) {
			this.ReadXml(xml, new ReportListAuxData());
		}
		public void ReadXml(XmlReader reader) {
			this.ReadXml(reader, new ReportListAuxData());
		}

		internal void ReadXml(string xml, ReportListAuxData auxData) {
			ReadXml(XmlReader.Create(new StringReader(xml), XmlToolkit.GetSecuredXmlReaderSettings), auxData);
		}

		/// <summary>
		/// Accepts one leading node before &lt;Report&gt; and throws on any other structure.
		/// Attributes and style are read while the reader sits on the start tag, before
		/// ReadStartElement moves inside. Options must be the first child, and the following
		/// readers each advance past their own element in WriteXml's order. A chart whose fields or
		/// filters reported errors throws FormatException; other report kinds finish loading.
		/// </summary>
		internal void ReadXml(XmlReader reader, ReportListAuxData auxData) {
			if (!reader.IsStartElement("Report")) reader.Read();
			if (!reader.IsStartElement("Report")) throw new Exception(ManagedResources.Instance["InvalidXMLStructure"]);
			this.ReadReportAttributes(reader, auxData);

			// Style
			this.Style.LoadFromXml(reader);

			reader.ReadStartElement();
			Utility.ReadWhitespaceXmlElement(reader);

			if (!reader.IsStartElement("Options")) throw new Exception(ManagedResources.Instance["InvalidXMLStructure"]);

			// Distinct is captured now but assigned only after JoinedTables are read, because the
			// setter branches on JoinedTables.Count and may pass the value to the parent set.
			var distinct = Utility.GetBool(reader.GetAttribute("Distinct"));
			this.ReadReportOptionsExceptDistinct(reader);

			// Read before Skip moves the reader off the Options element and its attributes.
			this.ColumnsWidth = Unit.Parse(reader.GetAttribute("ColumnsWidth"));

			reader.Skip();

			this.ReadUseAllFields(reader);
			this.Position.ReadXml(reader);
			JoinedTables.ReadXml(reader, auxData);
			Filters.ReadXml(reader, auxData);
			Fields.ReadXml(reader, auxData);
			Utility.ReadWhitespaceXmlElement(reader);

			this.Distinct = distinct;

			ReadChartProperties(reader);
			ReadExtraColumn(reader, auxData);
			reader.ReadEndElement();

			if (Fields.HasErrors || Filters.HasErrors) {
				if (IsChart) throw new FormatException();
			}
		}

		/// <summary>
		/// Name has to be set here, before the options, because IsMap and IsGauge test its prefix
		/// inside ReadReportMapOptions and ReadChartProperties. A stored name of "graph", in any
		/// letter case, becomes DEFAULTCHART.
		/// </summary>
		private void ReadReportAttributes(XmlReader reader, ReportListAuxData auxData) {
			var source = reader.GetAttribute("Source");
			if (source != null) {
				this.Source = ReportArchiveConverter.ConvertTableName(ReportArchiveConverter.ConvertFusionTableName(source, auxData));
			}
			this.Title = reader.GetAttribute("Title") ?? "";
			this.Description = reader.GetAttribute("Description") ?? "";
			this.Code = reader.GetAttribute("Code") ?? "";
			this.Name = reader.GetAttribute("Name");

			if (this.Name != null && string.Equals(this.Name, "graph", StringComparison.OrdinalIgnoreCase)) {
				this.Name = DEFAULTCHART;
			}
		}

		/// <summary>
		/// Missing numbers take defaults: Top becomes int.MinValue (a stored 0 does too),
		/// LinesPerItem 1 and ColumnsLimit -1. A missing EnableResponsiveGrid is taken from the
		/// parent set, which the getter creates if needed. Base64 that fails to decode for the
		/// legend, Css or template becomes "".
		/// </summary>
		private void ReadReportOptionsExceptDistinct(XmlReader reader) {
			this.Top = Utility.GetInt(reader.GetAttribute("Top"), int.MinValue);
			if (this._top == 0) {
				this._top = int.MinValue;
			}
			this.StoreResults = Utility.GetBool(reader.GetAttribute("StoreResults"));
			this.SelectVisibleColumns = Utility.GetBool(reader.GetAttribute("SelectVisibleColumns"));
			this.ChartTypeName = reader.GetAttribute("ChartTypeName");

			this.AddGrandTotals = Utility.GetBool(reader.GetAttribute("AddGrandTotals"));
			this.AddPivotTotals = Utility.GetBool(reader.GetAttribute("AddPivotTotals"));
			this.TotalsFunctionKey = reader.GetAttribute("TotalsFunction");
			this.Invert = Utility.GetBool(reader.GetAttribute("Invert"));
			this.FieldValue = Utility.GetBool(reader.GetAttribute("FieldValue"));
			this.AddDeltas = Utility.GetBool(reader.GetAttribute("AddDeltas"));
			string enableResponsiveGridStr = reader.GetAttribute("EnableResponsiveGrid");
			this.EnableResponsiveGrid = enableResponsiveGridStr != null
				? Utility.GetBool(enableResponsiveGridStr)
				: (this.ParentReportSet == null || this.ParentReportSet.EnableResponsiveGrid); // Take value from the parent ReportSet when option is not set

			this.LinesPerItem = Utility.GetInt(reader.GetAttribute("LinesPerItem"), 1);
			this.ColumnsLimit = Utility.GetInt(reader.GetAttribute("ColumnsLimit"), -1);
			this.GaugeValueFormatString = reader.GetAttribute("GaugeValueFormatString") ?? "";

			this.ReportType = ReportArchiveConverter.ConvertReportType(reader.GetAttribute("ReportType"));
			this.HideInRender = Utility.GetBool(reader.GetAttribute("HideInRender"));

			string customChartLegendBase64 = reader.GetAttribute("CustomChartLegend");
			if (!string.IsNullOrEmpty(customChartLegendBase64)) {
				try {
					CustomChartLegend = Encoding.UTF8.GetString(Convert.FromBase64String(customChartLegendBase64));
				} catch {
					this.CustomChartLegend = "";
				}
			} else this.CustomChartLegend = "";

			this.ReadReportMapOptions(reader);

			this.DashScrollBar = Utility.GetBool(reader.GetAttribute("DashboardScroll"), true);
			this.VisualGroupStyle = Utility.GetEnum<VisualGroupStyle>(reader.GetAttribute("VisualGroupStyle"));
			string fieldValuePairString = reader.GetAttribute("FieldValueColumnPairs");
			if (!string.IsNullOrEmpty(fieldValuePairString))
				FieldValueColumnPairs = Convert.ToInt32(fieldValuePairString);

			string encodedCss = reader.GetAttribute("Css");
			if (!string.IsNullOrEmpty(encodedCss)) {
				try {
					this.Css = Encoding.UTF8.GetString(Convert.FromBase64String(encodedCss));
				} catch {
					this.Css = "";
				}
			} else this.Css = "";

			string encodedTemplateHtml = reader.GetAttribute("TemplateHtml");
			if (!string.IsNullOrEmpty(encodedTemplateHtml)) {
				try {
					this.TemplateHtml = Encoding.UTF8.GetString(Convert.FromBase64String(encodedTemplateHtml));
				} catch {
					this.TemplateHtml = "";
				}
			} else this.TemplateHtml = "";
		}

		private void ReadReportMapOptions(XmlReader reader) {
			// Runs only for Map-named reports. It replaces MapSettings with a new object, and
			// missing attributes take the literal defaults shown, with labels "" and AutoZoom
			// false.
			if (!this.IsMap) return;

			this.MapSettings = new MapSettings();
			this.MapSettings.MapType = reader.GetAttribute("MapType") ?? "...";
			this.MapSettings.ShadingDdEffect = reader.GetAttribute("ShadingDdEffect") ?? "...";
			this.MapSettings.ValueDdEffect = reader.GetAttribute("ValueDdEffect") ?? "...";
			this.MapSettings.FillFromColor = reader.GetAttribute("FillFromColor") ?? "...";
			this.MapSettings.FillToColor = reader.GetAttribute("FillToColor") ?? "...";
			this.MapSettings.ShadingLabel = reader.GetAttribute("ShadingLabel") ?? "";
			this.MapSettings.IndicatorLabel = reader.GetAttribute("IndicatorLabel") ?? "";
			this.MapSettings.AutoZoom = Utility.GetBool(reader.GetAttribute("AutoZoom"), false);
		}

		private void ReadUseAllFields(XmlReader reader) {
			// UseAllFields is assigned from the presence test inside the condition, so a missing
			// element also turns it off. Sort and Group become new Field objects built from the
			// column name alone.
			if (!(this.UseAllFields = reader.IsStartElement("UseAllFields"))) return;

			string sortAttr = reader.GetAttribute("Sort");
			if (!string.IsNullOrEmpty(sortAttr)) {
				SortByFieldWhenUsedAllFields = new Field(sortAttr);
			}

			string groupAttr = reader.GetAttribute("Group");
			if (!string.IsNullOrEmpty(groupAttr)) {
				GroupByFieldWhenUsedAllFields = new Field(groupAttr);
			}
			reader.Skip();
		}


		/// <summary>
		/// Runs after the options, so ChartTypeName already selects the registered chart. Gauge
		/// properties are kept as read. For other charts, only names the chart declares are kept,
		/// converted to bool when the declared default is bool. VisualizationResource and
		/// VisualizationReportSet go to their properties, and any other name is dropped. A repeated
		/// name throws from Hashtable.Add. CombineBottom is added as "0" when absent.
		/// </summary>
		private void ReadChartProperties(XmlReader reader) {
			if (!reader.IsStartElement("ChartProperties")) return;

			Chart chart = AdHocSettings.Charts[this.ChartTypeName];
			var chartProperties = chart == null ? null : chart.Properties;

			reader.ReadStartElement("ChartProperties");
			Utility.ReadWhitespaceXmlElement(reader);
			ChartProperties.Clear();
			while (reader.IsStartElement("Property")) {
				string name = reader.GetAttribute("Name");
				string val = Convert.ToString(reader.GetAttribute("Value"));
				if (name != null) {
					if (this.IsGauge) { // gauge chart properties are not from AdHocSettings.Charts
						ChartProperties.Add(name, val);
					} else if (chartProperties != null && chartProperties.Contains(name)) {
						ChartProperties.Add(name, chart.Properties[name].DefaultValue is bool ? (object)Utility.GetBool(val) : val);
					} else if (name == "VisualizationResource") {
						this.VisualizationResource = val;
					} else if (name == "VisualizationReportSet") {
						VisualizationReportSet = val;
					}
				}
				reader.Skip();
			}
			if (!ChartProperties.ContainsKey("CombineBottom")) {
				ChartProperties.Add("CombineBottom", "0");
			}
			reader.ReadEndElement();
			Utility.ReadWhitespaceXmlElement(reader);

			// The stored JSON is parsed into a Hashtable, its nodePath entry removed, and the
			// table serialized again. A parse failure is logged and the original text kept. Child
			// Property elements are skipped, and ReadEndElement runs only when at least one was
			// found.
			if (reader.IsStartElement("VisualizationProperties")) {
				this.VisualizationPropertiesValue = reader.GetAttribute("Value");
				if (!string.IsNullOrEmpty(this.VisualizationPropertiesValue)) {
					try {
						var js = new JavaScriptSerializer();
						var ht = js.Deserialize<Hashtable>(VisualizationPropertiesValue);
						if (ht.ContainsKey("nodePath")) {
							ht.Remove("nodePath");
						}
						this.VisualizationPropertiesValue = js.Serialize(ht);
					} catch (Exception ex) {
						Log.WriteError("Failed to clear volatile Visualization properties", ex);
					}
				}
				reader.ReadStartElement("VisualizationProperties");
				bool found = false;
				while (reader.IsStartElement("Property")) {
					found = true;
					reader.Skip();
				}
				if (found) reader.ReadEndElement();
			}
		}

		/// <summary>
		/// ExtraColumnValue is always replaced with an empty collection, even when no ExtraColumn
		/// element follows; ExtraColumn itself is left as it was in that case. Inside the element,
		/// the first Selection becomes ExtraColumn and every further one a value field, with each
		/// Field constructor reading its own element.
		/// </summary>
		private void ReadExtraColumn(XmlReader reader, ReportListAuxData auxData) {
			ExtraColumnValue = new FieldCollection();

			if (reader.IsStartElement("ExtraColumn")) {
				reader.Read();

				if (reader.IsStartElement("Selection")) {
					ExtraColumn = new Field(reader, auxData);
					Utility.ReadWhitespaceXmlElement(reader);
					while (reader.IsStartElement("Selection")) {
						ExtraColumnValue.Add(new Field(reader, auxData));
					}
					reader.ReadEndElement();
				}

				Utility.ReadWhitespaceXmlElement(reader);
			}
		}

		#region XmlSchema Methods
		#region IXmlSerializable Members

		public XmlSchema GetSchema() {
			return null;
		}
		#endregion
		#endregion
		#endregion

		#region Methods
		/// <summary>
		/// Builds the command directly through the driver, without the context container used by
		/// the private GenerateCommand and without PrepareData or UnPrepareData. The returned
		/// reader is the caller's to close.
		/// </summary>
		public IDataReader GetDataReader() {
			var report = this;
			var driver = AdHocContext.Driver;
			var command = driver.GenerateCommand(ref report, false);
			return driver.GetDataReader(command);
		}

		[Obsolete("Use LoadAndFormatData instead")]
		public DataSet LoadDataSet(bool graphicsAllowed) {
			// Brackets the fetch with PrepareData and UnPrepareData and returns the driver's
			// cached DataSet without any formatting or pivot handling.
			Report report = this;
			IDbCommand command = AdHocContext.Driver.GenerateCommand(ref report, false);
			AdHocContext.Driver.PrepareData(this);
			DataSet dataSet = AdHocContext.Driver.GetDataSetCached(command);
			AdHocContext.Driver.UnPrepareData(this);
			return dataSet;
		}

		#region Common internal commands methods

		/// <summary>
		/// Generates either detail or totals command in reportSet context
		/// </summary>
		/// <param name="report">Report object instance</param>
		/// <param name="totalsCommand">Flag that show what command will be generated: false - detail, true - totals</param>
		/// <param name="firstIgnored">Specifies the number of columns to skip</param>
		/// <returns>Detail or Totals command to be executed</returns>
		static IDbCommand GenerateCommand(ref Report report, bool totalsCommand, int? firstIgnored = null) {
			// A new SimpleReportSetContainer holding this report and its parent set replaces
			// AdHocContext.CustomReportSetContainer while the driver builds the command. The
			// previous container is put back in finally, also when generation throws. firstIgnored
			// selects the totals overload that takes a skip count; the analysis-grid path passes
			// one value per level.
			var oldContainer = AdHocContext.CustomReportSetContainer;
			try {
				AdHocContext.CustomReportSetContainer = new SimpleReportSetContainer();
				AdHocContext.CustomReportSetContainer.CurrentReportSet = report.ParentReportSet;
				AdHocContext.CustomReportSetContainer.CurrentReport = report;
				if (!totalsCommand) {
					return AdHocContext.Driver.GenerateCommand(ref report, false);
				} else {
					return firstIgnored == null 
						? AdHocContext.Driver.GenerateTotalsCommand(ref report)
						: AdHocContext.Driver.GenerateTotalsCommand(ref report, firstIgnored.Value);
				}
			} finally {
				AdHocContext.CustomReportSetContainer = oldContainer;
			}
		}
		#endregion

		#region Common internal pivot methods

		/// <summary>
		/// Generates command for selecting all distinct pivot field values.
		/// </summary>
		/// <param name="report">Report instance to processed</param>
		/// <param name="grandTotalCommand"></param>
		/// <param name="driver"> </param>
		/// <returns>New pivot command text and new report instance that the text was generated against</returns>
		internal static Tuple<IDbCommand, Report> GetCommandForPivotValues(Report report, bool grandTotalCommand, Driver driver) {
			// Builds a temporary Detail report that lists distinct pivot values. It shares the
			// report's joined table and filter objects and takes filter logic from the report, or
			// else from its set. Its first field is the ExtraColumn with aliasing off, followed by
			// the fields of the matching detail report from an XML copy of the parent set, with
			// ordering cleared. That copied set keeps only the temporary report. Top and Distinct
			// are cleared, and ForPivotColumnsList is set only while the command is generated.
			// Afterwards every field but the first is removed, so the returned report describes
			// only the pivot column.
			Report extraReport = new Report();
			if (report.Top == 1) {
				extraReport.Top = 1;
			}
			foreach (JoinedTable table in report.JoinedTables) {
				extraReport.JoinedTables.Add(table);
			}
			foreach (Filter filter in report.Filters) {
				extraReport.Filters.Add(filter);
			}
			if (!string.IsNullOrEmpty(report.Filters.FilterLogicValue)) {
				extraReport.Filters.FilterLogicValue = report.Filters.FilterLogicValue;
			} else if (!report.ParentReportSetEmpty) {
				extraReport.Filters.FilterLogicValue = report.ParentReportSet.Filters.FilterLogicValue;
			}
			// Fields[0] is the report's own ExtraColumn object, so AliasColumn is switched off on
			// that object as well.
			extraReport.Fields.Add(report.ExtraColumn);
			extraReport.Fields[0].AliasColumn = false;
			ReportSet extraReportSet = new ReportSet();
			if (!report.ParentReportSetEmpty) {
				extraReportSet.ReadXml(report.ParentReportSet.WriteXmlWithoutAnyChanges(false, true, true));
			}
			// A detail report is matched by its own name; any other kind takes the set's existing
			// detail report, if any. These fields come from the XML copy, so clearing OrderType
			// leaves the original fields unchanged.
			Teltera.AdHoc.Report originalReportFromParentReportSet = report.IsDetail ? extraReportSet.Reports[report.Name] : extraReportSet.ExistingDetailOrNull;
			if (originalReportFromParentReportSet != null) {
				foreach (Field field in originalReportFromParentReportSet.Fields) {
					field.OrderType = OrderType.NONE;
					extraReport.Fields.Add(field);
				}
			}
			extraReportSet.Reports.Clear();
			extraReport.name = DETAIL;
			extraReportSet.Reports.Add(DETAIL, extraReport);
			extraReport.ParentReportSet = extraReportSet;
			int oldTop = report._top;
			int oldSetTop = !report.ParentReportSetEmpty ? report.ParentReportSet.Top : -1;

			extraReport._top = int.MinValue;

			extraReport.ParentReportSet.Top = int.MinValue;
			extraReport.ParentReportSet.SetVolatileOption(StandardVolatileOption.ForPivotColumnsList, true);
			extraReportSet.Distinct = false;
			extraReport.Distinct = false;

			IDbCommand extraCommand = GenerateCommand(ref extraReport, false);

			extraReport.ParentReportSet.RemoveVolatileOption(StandardVolatileOption.ForPivotColumnsList);

			while (extraReport.Fields.Count > 1) {
				extraReport.Fields.RemoveAt(extraReport.Fields.Count - 1);
			}
			report._top = oldTop;
			if (!report.ParentReportSetEmpty) {
				report.ParentReportSet.Top = oldSetTop;
			}
			return new Tuple<IDbCommand, Report>(extraCommand, extraReport);
		}

		/// <summary>
		/// Remove fields that were added to the report to be used as pivot columns
		/// </summary>
		/// <param name="report">Report instance to remove pivot columns from</param>
		internal static void RemovePivotColumnsFromReport(Report report) {
			// Removes only fields that are both named "-Expression-" and flagged ExtraField,
			// walking backwards so removals do not shift indices still to be visited. _pivotAdded
			// is reset either way, so the next AddPivotColumnsToReport can run.
			for (int i = report.Fields.Count - 1; i >= 0; i--) {
				if (report.Fields[i].ColumnName == "-Expression-" && report.Fields[i].ExtraField) {
					report.Fields.RemoveAt(i);
				}
			}
			report._pivotAdded = false;
		}

		/// <summary>
		/// Add fields to serve as pivot columns
		/// </summary>
		/// <param name="report">Report instance to process</param>
		/// <param name="driver"> </param>
		/// <returns>Array of actual names of the pivot columns for the report</returns>
		internal static string[] AddPivotColumnsToReport(Report report, Driver driver) {
			// A second add before a removal is logged and returns no names. _pivotAdded is set
			// before the no-pivot check, so a report without a usable ExtraColumn or value fields
			// also counts as added until removal.
			if (report._pivotAdded) {
				Log.WriteError("Attempt to add pivot columns to report before removal of already existing ones was made.", null);
				return new string[0];
			}
			List<string> resultPivotColumnNames = new List<string>();
			report._pivotAdded = true;
			if (report.ExtraColumn == null || string.IsNullOrEmpty(report.ExtraColumn.ColumnName) || report.ExtraColumn.ColumnName == "..." || report.ExtraColumnValue.Count <= 0) {
				return new string[0];
			}
			// Distinct pivot values come from the temporary report's command through the
			// per-request cache. GetFormattedExtraValues then turns them into column names and
			// drops rows whose names repeat.
			Tuple<IDbCommand, Report> generatedCommand = GetCommandForPivotValues(report, false, driver);
			IDbCommand extraCommand = generatedCommand.Item1;
			Report extraReport = generatedCommand.Item2;

			driver.PrepareData(extraReport);
			AdHocDataTable extraWorkTable = report.PeekPivotResults(extraCommand, extraReport, driver);
			driver.UnPrepareData(extraReport);

			List<string> formattedExtraValues = GetFormattedExtraValues(extraWorkTable, report);
			DatabaseSchema schema = driver.FusionSchema ?? driver.DatabaseSchema;
			int pivotFieldLimit = AdHocSettings.PivotFieldLimit;
			// Adds one field per pivot row and value field. The index i*Count+k expects
			// formattedExtraValues to hold Count names per row, in row order. PivotFieldLimit
			// counts down per field across all rows; once it goes negative, PivotLimitExceed is
			// set and every later inner loop stops at its first field. Example: a limit of 5 with
			// 2 value fields adds rows 0 and 1 fully plus the first field of row 2.
			for (int i = 0; i < extraWorkTable.Rows.Count; i++) {
				int extraIndex = 0;
				extraIndex = i * report.ExtraColumnValue.Count;
				foreach (Field extraValueField in report.ExtraColumnValue) {
					pivotFieldLimit--;
					if (pivotFieldLimit < 0) {
						report.PivotLimitExceed = true;
						break;
					}
					string extraValueFieldName = formattedExtraValues[extraIndex];
					extraIndex++;
					// Each pivot field is an expression column whose SQL is the driver's string
					// constant for "Pivot Field". It is described by its formatted value and takes
					// display settings and the DbColumn from its value field. A failed schema
					// lookup clears report.ExtraColumn instead of throwing.
					Field field = new Field("-Expression-");
					field.SqlOverride = driver.GetStringConst("Pivot Field");
					field.Description = extraValueFieldName;
					field.ExtraField = true;
					if (extraValueField != null) {
						CopyFieldProperties(field, extraValueField);
						try {
							field.DbColumn = schema.FindColumn(extraValueField.ColumnName);
							field.AliasTable = extraValueField.AliasTable;
							report.Fields.Add(field);
							field.ParentReport = report;
							resultPivotColumnNames.Add(field.ClearDescription);
						} catch {
							report.ExtraColumn = null;
						}
					}
				}
			}

			// Pivot totals add one bold field per value field, described by the localized "Total",
			// or "Description@Total" when there are several value fields. These fields are not
			// returned in the name list and get no ParentReport.
			if (extraWorkTable.Rows.Count >= 1 && report.AddPivotTotals) { // Add pivot totals
				foreach (Field extraValueField in report.ExtraColumnValue) {
					string total = ManagedResources.Instance["Total"];
					if (report.ExtraColumnValue.Count > 1) {
						total = string.Format("{0}@{1}", extraValueField.Description, total);
					}
					Field field = new Field("-Expression-");
					field.SqlOverride = driver.GetStringConst("Pivot Field");
					field.Description = total;
					CopyFieldProperties(field, extraValueField);
					field.ExtraField = true;
					field.IsBold = true;
					try {
						field.DbColumn = schema.FindColumn(extraValueField.ColumnName);
						field.AliasTable = extraValueField.AliasTable;
						report.Fields.Add(field);
					} catch {
						report.ExtraColumn = null;
					}
				}
			} // End - Add pivot totals
			return resultPivotColumnNames.ToArray();
		}

		/// <summary>
		/// Copies view properties of one field to another.
		/// </summary>
		/// <param name="targetField">Field to set properties to</param>
		/// <param name="sourceField">Field to take properties from</param>
		internal static void CopyFieldProperties(Field targetField, Field sourceField) {
			// Copies formatting, layout, drill-down, highlighting and aggregate settings.
			// ColumnName, Description, SqlOverride, DbColumn and ExtraField are not copied;
			// AddPivotColumnsToReport sets those itself.
			targetField.IsItalic = sourceField.IsItalic;
			targetField.IsBold = sourceField.IsBold;
			targetField.Separator = sourceField.Separator;
			targetField.Visible = sourceField.Visible;
			targetField.TargetReport = sourceField.TargetReport;
			targetField.Url = sourceField.Url;
			targetField.SubtotalTitle = sourceField.SubtotalTitle;
			targetField.ValueString = sourceField.ValueString;
			targetField.SubtotalFunctionKey = sourceField.SubtotalFunctionKey;
			targetField.SubtotalExpression = sourceField.SubtotalExpression;

			targetField.Justification = sourceField.Justification;
			targetField.LabelJustification = sourceField.LabelJustification;
			targetField.Width = sourceField.Width;

			targetField.Definition = sourceField.Definition;
			targetField.DrillDownStyle = sourceField.DrillDownStyle;
			targetField.Gradient = sourceField.Gradient;
			targetField.Coefficient = sourceField.Coefficient;
			targetField.TextHighlight = sourceField.TextHighlight;
			targetField.ValueRanges = sourceField.ValueRanges;
			targetField.Highlight = sourceField.Highlight;

			targetField.FormatString = sourceField.FormatString;
			targetField.AggregateFunctionKey = sourceField.AggregateFunctionKey;
			targetField.Justification = sourceField.Justification;
			targetField.LabelJustification = sourceField.LabelJustification;
		}

		/// <summary>
		/// Gets formatted names for the pivot columns
		/// </summary>
		/// <param name="extraWorkTable">A table containing formatted data to get values from</param>
		/// <param name="report">Report instance to process</param>
		/// <returns>List of formatted column names</returns>
		internal static List<string> GetFormattedExtraValues(AdHocDataTable extraWorkTable, Report report) {
			// Returns the pivot column names for the rows of extraWorkTable (its column 0) and
			// removes from that table every row whose name repeats, so rows and names stay aligned
			// for AddPivotColumnsToReport. The formatter comes from the ExtraColumn's aggregate
			// function: its first formatter when value fields exist, else the default DateTime
			// format when the function outputs DateTime, else a plain "{0}" formatter for a
			// grouping function over a date-typed column. With no formatter, raw values are used.
			int pivotValuesCount = extraWorkTable.Rows.Count;
			List<object> extraValuesList = new List<object>(pivotValuesCount);
			List<string> extraFormattedValuesList;

			IFormatter formatter = null;
			var aggregateFunction = AdHocSettings.AggregateFunctions[report.ExtraColumn.AggregateFunctionKey];
			if (report.ExtraColumnValue.Count > 0 && aggregateFunction != null
				&& aggregateFunction.Formatters != null && aggregateFunction.Formatters.Length > 0) {
				// use first formatter
				formatter = aggregateFunction.Formatters[0];
			} else if (aggregateFunction != null && aggregateFunction.OutputType == SqlType.DateTime)
				formatter = AdHocSettings.Formats.GetDefaultFormatForType(SqlType.DateTime).CreateFormatters()[0];
			else if (aggregateFunction.IsGroup) {
				if (report.ExtraColumn.DbColumn.SqlType == SqlType.DateTime || report.ExtraColumn.DbColumn.SqlType == SqlType.Date || report.ExtraColumn.DbColumn.SqlType == SqlType.SmallDateTime)
					formatter = new SimpleFormatter("{0}");
			}
			if (formatter != null) {
				var newExtraFormatter = formatter as IAdHocFormatter;
				var newExtraFormat = newExtraFormatter != null;
				var table = newExtraFormat ? null : extraWorkTable.GetDataTable();
				// A WeekFormatter is switched to IncludeYear for this formatting and restored in
				// finally, because the instance comes from the aggregate function registered in
				// AdHocSettings.
				var weekFormatter = formatter as WeekFormatter;
				var initialOption = false;
				if (weekFormatter != null) {
					initialOption = weekFormatter.IncludeYear;
					weekFormatter.IncludeYear = true;
				}
				try {
					for (int i = 0; i < pivotValuesCount; i++) {
						var result = newExtraFormat
							? newExtraFormatter.Format(extraWorkTable, i, 0, report.ExtraColumn, null, null)
							: formatter.Format(table, i, 0, report.ExtraColumn, null, null);
						extraValuesList.Add(result);
					}
				} finally {
					if (weekFormatter != null)
					{
						weekFormatter.IncludeYear = initialOption;
					}
				}
			} else {
				extraValuesList = extraWorkTable.Rows.Select(row => row[0]).ToList();
			}

			// True when some non-null value is blank or whitespace-only; only then are nulls named
			// "(NULL)", unless ConvertNullToEmptyString is set. Example: [null, "", "A"] gives
			// "(NULL)", " ", "A", while [null, "A"] gives " ", "A". A blank value always becomes a
			// single space.
			bool hasBlankOrNull = extraValuesList.Any(p => p != null && !Convert.IsDBNull(p) && p.ToString().Trim() == string.Empty);

			// set up duplicates
			HashSet<string> duplicates = new HashSet<string>();
			List<int> duplicateRowsToRemove = new List<int>();
			for (int i = 0; i < pivotValuesCount; i++) {
				object extraValueObject = extraValuesList[i];
				bool isNullOrEmptyString = extraValueObject == null || Convert.IsDBNull(extraValueObject);
				string extraFormattedValueString = " ";
				if (isNullOrEmptyString) {
					if (hasBlankOrNull && !AdHocSettings.ConvertNullToEmptyString) {
						extraFormattedValueString = "(NULL)";
					}
				} else {
					extraFormattedValueString = extraValueObject.ToString();
					if (extraFormattedValueString.Trim() == "") {
						extraFormattedValueString = " ";
					}
				}

				bool isDuplicate = false;
				// With several value fields, each row adds one "Description@value" name per field,
				// using the DbColumn name when Description is empty, for example "Sales@East" and
				// "Qty@East". A row counts as a duplicate if any of its names was already seen.
				// With one value field, the bare value is the name.
				if (report.ExtraColumnValue.Count > 1) {
					foreach (Field extraValue in report.ExtraColumnValue) {
						string extraValueDescription = string.IsNullOrEmpty(extraValue.Description) ? extraValue.DbColumn.Name : extraValue.Description;
						string extraColumnFormattedValueString = string.Format("{0}@{1}", extraValueDescription, extraFormattedValueString);
						if (!duplicates.Contains(extraColumnFormattedValueString)) {
							duplicates.Add(extraColumnFormattedValueString);
						} else {
							isDuplicate = true;
						}
					}
				} else {
					string item = extraFormattedValueString;
					if (!duplicates.Contains(item)) {
						duplicates.Add(item);
					} else {
						isDuplicate = true;
					}
				}
				if (isDuplicate) {
					duplicateRowsToRemove.Add(i);
				}
			}
			// Rows are removed from the highest index down so earlier indices stay valid. The
			// returned list is the set of distinct names, not one entry per original row.
			for (int i = duplicateRowsToRemove.Count - 1; i >= 0; i--) {
				extraWorkTable.Rows.RemoveAt(duplicateRowsToRemove[i]);
			}
			extraFormattedValuesList = duplicates.ToList();
			return extraFormattedValuesList;
		}


		/// <summary>
		/// Converts description back to field name taking into account translations and hash values 
		/// </summary>
		/// <param name="description"></param>
		/// <returns></returns>
		internal string RestoreDescription(string description) {
			// Maps a generated column name back to readable text. A field's DescriptionID becomes
			// its Description, the short hash of "(NULL)" becomes "(NULL)", and anything else is
			// returned unchanged. RestoreDescriptions applies this to every column name in place.
			foreach (Field field in Fields) {
				if (description == field.DescriptionID) {
					return field.Description;
				}
			}
			if (description == HashingToolkit.GetShortHash("(NULL)"))
				return "(NULL)";

			return description;
		}

		/// <summary>
		/// Restores column names from hashes or friendly descyription
		/// </summary>
		/// <param name="workTable">What table to restore column names in</param>
		internal void RestoreDescriptions(DataTable workTable) {
			foreach (DataColumn column in workTable.Columns) {
				column.ColumnName = this.RestoreDescription(column.ColumnName);
			}
		}
		#endregion

		#region Report loading
		public TableFormatResultCollection LoadAndFormatData() {
			return LoadAndFormatData(ReportOutputOptions.Default);
		}

		public TableFormatResultCollection LoadAndFormatData(ReportOutputOptions options) {
			// AdditionalFields is emptied on each field before a new run. An active HttpContext is
			// required, because the results parameter is read from the current request.
			foreach (Field field in Fields) {
				if(field != null) {
					field.AdditionalFields = new Field[0];
				}
			}
			if (string.IsNullOrEmpty(HttpContext.Current.Request.Params["results"]) && !ForReplaceFields) {
				FullRowsNumber = null;
			}
			// For charts, every field is passed to the registered chart's
			// DataGenerator.PrepareField before the command is generated.
			if (IsChart) {
				Chart chart = AdHocSettings.Charts[ChartTypeName];
				foreach (Field field in Fields) {
					chart.DataGenerator.PrepareField(field);
				}
			}
			// A three-field gauge hides its third field here, and its third result column is
			// dropped near the end.
			if (ReportType == GAUGE && Fields.Count == 3)
				Fields[2].Visible = false;
			var report = this;
			var driver = AdHocContext.Driver;
			// The data command is generated before pivot fields are added. The pivot fields join
			// Fields after PrepareData and before the fetch, so every FormatTable call below sees
			// them.
			var command = GenerateCommand(ref report, false);

			SerializationToolkit.DeserializeIDbCommand(SerializationToolkit.SerializeIDbCommand(command), driver);

			driver.PrepareData(this);
			// The names from this first add are what results.PivotColumns reports.
			string[] pivotColumns = AddPivotColumnsToReport(this, driver);
			AdHocDataTable workTable = new AdHocDataTable(driver.GetDataTable(this, command));

			// Counts the rows returned, before grouping, paging or totals. AfterLastRowCellsMatch
			// is captured here for the FullyPulled check after grouping.
			FullRowsNumber = workTable.Rows.Count;
			var tempFormattedCellsMatch = AfterLastRowCellsMatch;

			// Maps with City and Country fields get a ShadingValue per country. A copy of the
			// report, read from the parent set's XML, keeps only Country and ShadingValue and is
			// loaded with this same method. That copy has no City field, so the nesting stops
			// after one level. Each row takes the ShadingValue of the first copy row with the same
			// Country; rows without a match keep their own value.
			if (IsMap && Fields.Any(f => f.Description == "City") && Fields.Any(f => f.Description == "Country")) {
				var tempRs = new ReportSet();
				tempRs.ReadXml(ParentReportSet.WriteXmlWithoutAnyChanges());
				var tempReport = tempRs.Reports[this.Name];
				tempReport.Fields.RemoveAll(f => f.Description != "Country" && f.Description != "ShadingValue");

				var countryPairs = tempReport.LoadAndFormatData(options).Source;
				foreach (AdHocDataRow row in workTable.Rows) {
					var country = row["Country"] as string;
					var shadingRow = countryPairs.Rows.Where(r => (r["Country"] as string) == country).FirstOrDefault();
					if (shadingRow != null)
						row["ShadingValue"] = shadingRow["ShadingValue"];
				}
			}

			// The unformatted copy becomes results.Source. Its formatted version supplies the
			// field descriptors, the Master-field titles and the row order for grouping. Pivot
			// fields are removed right after this first format.
			var tempSortedFormatTable = workTable.Copy();
			var formattedSortedTable = FormatTable(tempSortedFormatTable, false, options, false, null);
			RemovePivotColumnsFromReport(this);
			var rawFormattedSortedTable = formattedSortedTable;
			// With ShowHtmlAsCode on, a grid in a set that contains a visualization is formatted a
			// second time with ReportOutputOptions.IgnoreSafetyFormatter, and that result becomes
			// results.FormattedSource.
			if (AdHocSettings.ShowHtmlAsCode && this.IsGrid && this.ParentReportSet != null && this.ParentReportSet.Reports.All.Any(candidate => candidate.IsVisualization)) {
				rawFormattedSortedTable = FormatTable(tempSortedFormatTable, false, options | ReportOutputOptions.IgnoreSafetyFormatter, false, null);
			}
			driver.UnPrepareData(this);

			AdHocDataTable originalTable = null;
			// Grand totals run the totals command for the Detail type (unless it is a valid
			// analysis grid) and for Summary. For totals functions other than COUNT and
			// COUNT_DISTINCT, pivot fields are rebuilt after the fetch, then removed again before
			// the common re-add below. A database error starting with "The column" is rethrown as
			// the unique-descriptions message; other database errors pass through.
			if (AddGrandTotals) {
				if ((this.ReportType == DETAIL && !this.IsValidAnalysisGrid) || this.ReportType == SUMMARY) {
					IDbCommand originalCommand = GenerateCommand(ref report, true);
					if (originalCommand != null) {
						try {
							driver.PrepareData(this);
							originalTable = new AdHocDataTable(driver.GetDataTable(this, originalCommand));
							driver.UnPrepareData(this);
							if (!BaseFunctionKey.IsEquals(TotalsFunctionKey, StandardAggregateFunctionKey.COUNT, StandardAggregateFunctionKey.COUNT_DISTINCT)) {
								RemovePivotColumnsFromReport(report);
								AddPivotColumnsToReport(this, driver);
							}
						} catch (AdHocDatabaseException ex) {
							if (ex.Message.StartsWith("The column")) {
								throw new Exception(ManagedResources.Instance["AllFieldDescriptionsMustBeUnique"], ex);
							} else throw;
						}
					} 
					RemovePivotColumnsFromReport(this);
				}
			}
			// Pivot fields go back into Fields for the grouping and formatting below and stay
			// until the final removal.
			AddPivotColumnsToReport(this, driver);
			TableFormatResult formattedSource = formattedSortedTable;
			var formattedResult = formattedSource.FormattedData;
			bool containsPoG = false;
			var fields = formattedSource.FormatContext.FieldFormatDescriptors;
			foreach (var fd in fields)
			{
				foreach (object formatter in ((FieldFormatDescriptor)fd).Formatters) {
					if (formatter is PercentOfGroupFormatter) {
						containsPoG = true;
					}
				}
			}
			// Percent-of-group formatting is rejected for analysis grids before any grouping work
			// starts.
			if (this.VisualGroupStyle == VisualGroupStyle.AnalysisGrid && containsPoG) {
				throw new Exception("Analysis grid is not compatible with \"Percent of Group\" formats.");
			}
			int formattedPos = 0;
			AdHocDataTableTitle[] visualGroupTitles = new AdHocDataTableTitle[formattedResult.Rows.Count];
			AdHocDataTableTitle[] visibleTitles = new AdHocDataTableTitle[formattedResult.Rows.Count];
			AdHocDataTableTitle[] invisibleTitles = new AdHocDataTableTitle[formattedResult.Rows.Count];
			AdHocDataTableTitle[] separatorTitles = new AdHocDataTableTitle[formattedResult.Rows.Count];
			// For each formatted row, four parallel title arrays are built from the Master fields:
			// all of them, the visible non-separator ones, the rest, and the separators. A title
			// starts from the cell in the formatted row, is replaced by a non-empty range value,
			// is wrapped in a color span when a text color applies, then in b and i tags. Groups
			// later begin wherever the full title changes.
			for (int rowIndex = 0; rowIndex < formattedResult.Rows.Count; rowIndex++) {
				AdHocDataRow row = formattedResult.Rows[rowIndex];
				if (formattedPos >= visualGroupTitles.Length || formattedPos >= visibleTitles.Length || formattedPos >= invisibleTitles.Length || formattedPos >= separatorTitles.Length) break;
				visualGroupTitles[formattedPos] = new AdHocDataTableTitle();
				visibleTitles[formattedPos] = new AdHocDataTableTitle();
				invisibleTitles[formattedPos] = new AdHocDataTableTitle();
				separatorTitles[formattedPos] = new AdHocDataTableTitle();
				foreach (FieldFormatDescriptor field in formattedSource.FormatContext.FieldFormatDescriptors) {
					if (field.Field.Master && this.ParentReportSet != null) {
						string formattedValue = field.FormatContext.SourceData.Rows[rowIndex][field.TargetDataColumn.Name].ToString();
						string unformattedValue = row[field.TargetDataColumn].ToString();
						// Add data range info and text color info here

						string title = unformattedValue;
						if (field.RangeValueDescriptor != null) {
							var rangeValue = field.GetRangeValue(formattedPos);
							if (!string.IsNullOrEmpty(rangeValue)) {
								title = rangeValue;
							}
						}
						if (field.TextColorDescriptor != null) {
							var textColor = field.GetTextColor(formattedPos);
							if (textColor != System.Drawing.Color.Empty) {
								// The color becomes a six-digit hex code: R=255, G=0, B=0 gives
								// style color:#FF0000.
								title = string.Format("<span style=\"color:#{1:X2}{2:X2}{3:X2};\">{0}</span>", title, textColor.R, textColor.G, textColor.B);
							}
						}

						// Add rich text info if any
						if (field.Field.IsBold)
							title = "<b>" + title + "</b>";
						if (field.Field.IsItalic)
							title = "<i>" + title + "</i>";

						AdHocDataTableTitlePart titlePart = new AdHocDataTableTitlePart(field.TargetDataColumn.Name, formattedValue, unformattedValue, title);
						visualGroupTitles[formattedPos].Add(titlePart);
						if (field.Field.Visible && !field.Field.Separator) {
							visibleTitles[formattedPos].Add(titlePart);
						} else {
							invisibleTitles[formattedPos].Add(titlePart);
						}
						if (field.Field.Separator) {
							separatorTitles[formattedPos].Add(titlePart);
						}
					}
				}
				formattedPos++;
			}
			ArrayList extraFormattedValuesList = new ArrayList();
			var workTableExtraColumnValueMapping = new Dictionary<string, string>();
			int dynamiclyAddedHiddenCols = 0; // Used for VG hierarchy. - This keeps track of columns that were added automatically.
			// SplitPivotsIntoGroups divides the pivot columns into named groups of
			// ColumnsInPivotGroup columns (or ItemsPerPageForRendering, or DefaultItemsPerPage
			// when there is no set). Master columns are counted as hidden, and non-pivot columns
			// are skipped unless SplitAllColumns is on. Example with 2 per group and pivot columns
			// A, B, C, D: the groups are "A - B" and "C - D", and columnGroupMapping maps A and B
			// to group 0 and C and D to group 1.
			if ((options & ReportOutputOptions.SplitPivotsIntoGroups) == ReportOutputOptions.SplitPivotsIntoGroups) {
				var completeSource = FormatTable(workTable, false, options, false, null);
				var completeTable = completeSource.FormattedData;
				Dictionary<string, int> columnGroupMapping = new Dictionary<string, int>();
				string groupingFieldsCommaSeparated = "";
				int groupFieldsTraveled = 0;
				int numberOfColumnsPerGroup = this.ParentReportSet != null ? (this.ParentReportSet.ColumnsInPivotGroup > 0 ? this.ParentReportSet.ColumnsInPivotGroup : this.ParentReportSet.ItemsPerPageForRendering) : AdHocSettings.DefaultItemsPerPage;
				bool splitAllColumns = this.ParentReportSet != null ? this.ParentReportSet.SplitAllColumns : false;
				for (int col = 0; col < completeTable.Columns.Count; col++) {
					if (completeSource.FormatContext.FieldFormatDescriptors[col] is FieldFormatDescriptor && ((FieldFormatDescriptor)completeSource.FormatContext.FieldFormatDescriptors[col]).Field != null) {
						if (((FieldFormatDescriptor)completeSource.FormatContext.FieldFormatDescriptors[col]).Field.Master) {
							dynamiclyAddedHiddenCols++;
						} else if (((FieldFormatDescriptor)completeSource.FormatContext.FieldFormatDescriptors[col]).Field.ColumnName != "-Expression-" && !splitAllColumns) {
							// Fields which should not be separated from the field table.
							continue;
						} else {
							groupFieldsTraveled++;
							if (!columnGroupMapping.ContainsKey(completeTable.Columns[col].Name)) {
								columnGroupMapping.Add(completeTable.Columns[col].Name, extraFormattedValuesList.Count);
							}
							if (groupFieldsTraveled < numberOfColumnsPerGroup) {
								groupingFieldsCommaSeparated = groupFieldsTraveled == 1 ? completeTable.Columns[col].Name : groupingFieldsCommaSeparated;
							} else {
								groupingFieldsCommaSeparated = groupingFieldsCommaSeparated + (string.IsNullOrWhiteSpace(groupingFieldsCommaSeparated) ? "" : " - ") + completeTable.Columns[col].Name;
								extraFormattedValuesList.Add(groupingFieldsCommaSeparated);
								groupingFieldsCommaSeparated = "";
								groupFieldsTraveled = 0;
							}
							// Add the last group if it has less than numberOfColumnsPerGroup columns.
							if (col == completeTable.Columns.Count - 1 && !string.IsNullOrEmpty(groupingFieldsCommaSeparated)) {
								groupingFieldsCommaSeparated = groupingFieldsCommaSeparated + (string.IsNullOrWhiteSpace(groupingFieldsCommaSeparated) ? "" : " - ") + completeTable.Columns[col].Name;
								extraFormattedValuesList.Add(groupingFieldsCommaSeparated);
							}
						}
					}
				}
				// Duplicate values exist in extraFormattedValuesList - make sure we are keeping only the unique.
				foreach (string key in columnGroupMapping.Keys) {
					if (!workTableExtraColumnValueMapping.ContainsKey(key)) {
						workTableExtraColumnValueMapping.Add(key, extraFormattedValuesList[columnGroupMapping[key]] as string);
					}
				}
				// With more than one group, workTable is rebuilt with a leading
				// -PivotsGroupColumn- holding the group name, and every original row is repeated
				// once per group, group by group: 2 groups over 10 rows give 20 rows. The title
				// arrays grow the same way at index f + g*length, and the group name is inserted
				// as the first part in every title array except the visible one.
				if (extraFormattedValuesList.Count > 1) {
					var splittedTable = workTable.Clone();
					splittedTable.Rows.Clear();
					splittedTable.Columns.Clear();
					splittedTable.Columns.Add(new AdHocDataColumn("-PivotsGroupColumn-", typeof(object)));
					foreach (AdHocDataColumn newCol in workTable.Columns) {
						splittedTable.Columns.Add(new AdHocDataColumn(newCol.Name, newCol.DataType));
					}
					for (int g = 0; g < extraFormattedValuesList.Count; g++) {
						foreach (AdHocDataRow dataRow in workTable.Rows) {
							List<object> rows = new List<object>();
							rows.Add(extraFormattedValuesList[g]);
							foreach (var item in dataRow.Items) {
								rows.Add(item);
							}
							splittedTable.Rows.Add(new AdHocDataRow(rows, null));
						}
					}
					workTable = splittedTable;

					AdHocDataTableTitle[] splittedVisualGroupTitles = new AdHocDataTableTitle[workTable.Rows.Count];
					AdHocDataTableTitle[] splittedVisibleTitles = new AdHocDataTableTitle[workTable.Rows.Count];
					AdHocDataTableTitle[] splittedInvisibileTitles = new AdHocDataTableTitle[workTable.Rows.Count];
					AdHocDataTableTitle[] splittedSeparatorTitles = new AdHocDataTableTitle[workTable.Rows.Count];
					for (int r = 0; r < workTable.Rows.Count; r++) {
						for (int g = 0; g < extraFormattedValuesList.Count; g++) {
							string groupName = extraFormattedValuesList[g] as string;
							for (int f = 0; f < visualGroupTitles.Length; f++) {
								AdHocDataTableTitlePart reportTitlePart = new AdHocDataTableTitlePart("-PivotsGroupColumn-", null, groupName, groupName);
								splittedVisualGroupTitles[f + (g * visualGroupTitles.Length)] = new AdHocDataTableTitle(visualGroupTitles[f]);
								splittedVisualGroupTitles[f + (g * visualGroupTitles.Length)].Insert(0, reportTitlePart);
								splittedVisibleTitles[f + (g * visibleTitles.Length)] = new AdHocDataTableTitle(visibleTitles[f]);
								splittedInvisibileTitles[f + (g * invisibleTitles.Length)] = new AdHocDataTableTitle(invisibleTitles[f]);
								splittedInvisibileTitles[f + (g * invisibleTitles.Length)].Insert(0, reportTitlePart);
								splittedSeparatorTitles[f + (g * separatorTitles.Length)] = new AdHocDataTableTitle(separatorTitles[f]);
								splittedSeparatorTitles[f + (g * separatorTitles.Length)].Insert(0, reportTitlePart);
							}
						}
					}
					visualGroupTitles = splittedVisualGroupTitles;
					visibleTitles = splittedVisibleTitles;
					invisibleTitles = splittedInvisibileTitles;
					separatorTitles = splittedSeparatorTitles;
				}
			}

			AdHocDataTable[] formattedSortedTables = null;
			int visualGroupTitlesCount = 0; // VGs can have different number of titles, so calculating maximum
			// The first row's title count is taken as the number of visual-group levels for
			// everything below.
			if (visualGroupTitles.Length > 0 && visualGroupTitles[0] != null) {
				visualGroupTitlesCount = visualGroupTitles[0].Count;
			}
			int[] rowsProcessed = null;

			// Analysis grids reject ComboKey drilldowns and grouping aggregates on non-Master
			// fields, except the days-old sums and averages. One totals table is then fetched per
			// level, slot pos using firstIgnored = levels - pos, so with 2 levels slots 0, 1 and 2
			// pass 2, 1 and 0. Pivot fields are removed after each fetch and added back once at
			// the end.
			if (ParentReportSet != null && IsValidAnalysisGrid) {
				foreach (Field field in report.Fields) {
					if (field.DrillDownStyle.Equals("ComboKey")) {
						throw new Exception(ManagedResources.Instance["InvalidAgComboKeyNotSupportedMessage"]);
					}
					if (!field.Master && field.AggregateFunction != null && field.AggregateFunction.IsGroup 
						&& !field.HasAnyOfFunctionKeys(StandardAggregateFunctionKey.SUM_DAYS_OLD, StandardAggregateFunctionKey.AVG_DAYS_OLD)) {
						throw new Exception(ManagedResources.Instance["InvalidAgMessage"]);
					}
				}
				//Analysis Grid - do processing on reports
				formattedSortedTables = new AdHocDataTable[visualGroupTitlesCount + 1];
				rowsProcessed = new int[visualGroupTitlesCount + 1];

				for (int pos = 0; pos <= visualGroupTitlesCount; pos++) {
					rowsProcessed[pos] = 0;
					IDbCommand totalsCommand = GenerateCommand(ref report, true, visualGroupTitlesCount - pos);
					if (totalsCommand != null) {
						try {
							driver.PrepareData(this);
							DataTable originalWorkTable = driver.GetDataTable(this, totalsCommand);
							driver.UnPrepareData(this);
							formattedSortedTables[pos] = new AdHocDataTable(originalWorkTable);
						} catch (AdHocDatabaseException ex) {
							if (ex.Message.StartsWith("The column")) {
								throw new Exception(ManagedResources.Instance["AllFieldDescriptionsMustBeUnique"], ex);
							} else throw;
						}
					}
					RemovePivotColumnsFromReport(report);
				}
				AddPivotColumnsToReport(this, driver);
			}

			// Removes Master columns from workTable (they stay for VG hierarchy), walking fields
			// and columns together; j starts at 1 when the group column leads. Only visible or
			// Master fields with no operator advance j, so columns are expected to line up with
			// those fields in order.
			int extraKeyColumns = extraFormattedValuesList.Count > 1 ? 1 : 0;
			for (int i = 0, j = extraKeyColumns; i < Fields.Count && j < workTable.Columns.Count; i++) {
				AdHocDataColumn col = workTable.Columns[j];
				if (Fields[i].Visible || Fields[i].Master) {
					if (Fields[i].Operator == FieldOperator.None) {
						if (Fields[i].Master && this.ParentReportSet != null && this.VisualGroupStyle != VisualGroupStyle.VGHierarchy) {
							workTable.Columns.Remove(col);
							j--;
						}
						j++;
					}
				}
			}
			// The group column is dropped again once the titles carry the group name.
			if (extraFormattedValuesList.Count > 1) {
				var colRemovePos = -1;
				for (var loopPos = 0; loopPos < workTable.Columns.Count; loopPos++) {
					if (workTable.Columns[loopPos].Name == "-PivotsGroupColumn-") {
						colRemovePos = loopPos;
					}
				}
				if (colRemovePos >= 0) {
					workTable.Columns.RemoveAt(colRemovePos);
				}
			}

			// Begin - Visual group behaviour processing
			bool hasGrandTotals = originalTable != null && originalTable.Rows.Count > 0;
			DataTableCollection tables = new DataTableCollection();
			DataTableCollection grandTotalTables = new DataTableCollection();
			AdHocDataTableTitle lastVisualGroupTitle = null;
			AdHocDataTableTitle lastSeparatorTitle = null;
			AdHocDataTable groupTable = null;
			AdHocDataTable grandTotalTable = null;

			// AutoDetect if string comparison is case-sensitive.
			bool caseSensitive = this.VisualGroupStyle != VisualGroupStyle.VGHierarchy
				&& (workTable.CaseSensitive || driver is OracleDriver);
			// Case sensitivity and the driver kind are both passed to AdHocDataTableTitle.Equals;
			// VG hierarchy always turns case sensitivity off.
			bool isMsSqlDriver = driver is MSSQLDriver;
			formattedPos = 0;
			int previousResultsNumber = -1;
			// Walks the data rows in order and opens a new group table whenever the row's full
			// title differs from the previous one. Each group is contiguous only when rows arrive
			// sorted by the Master fields. Closing a group adds it to tables and, with grand
			// totals, formats its totals row against the closed group.
			foreach (AdHocDataRow row in workTable.Rows) {
				if (formattedPos >= visualGroupTitles.Length || formattedPos >= visibleTitles.Length || formattedPos >= invisibleTitles.Length) break;
				if (formattedPos >= separatorTitles.Length) break;

				if (!AdHocDataTableTitle.Equals(lastVisualGroupTitle, visualGroupTitles[formattedPos], caseSensitive, isMsSqlDriver)) {
					previousResultsNumber++;
					if (groupTable != null) {
						tables.Add(groupTable);
						// Fill grandTotalTables adding at same positions as in tables
						if (grandTotalTable != null) {
							grandTotalTable = FormatTable(grandTotalTable, true, options, true, groupTable).FormattedData;
							grandTotalTables.Add(grandTotalTable);
						}
					}
					groupTable = workTable.Clone();
					if (hasGrandTotals) {
						grandTotalTable = originalTable.Clone();
						// Totals rows are picked by group number modulo the totals row count: with
						// 3 totals rows, the fifth group (index 4) uses row 1.
						grandTotalTable.Rows.Add(new AdHocDataRow(originalTable.Rows[previousResultsNumber % originalTable.Rows.Count].Items, grandTotalTable));
					}
					// With pivot groups, each group table keeps only columns outside any group or
					// belonging to the group named in its first title part. FormattingIndices
					// records the kept positions shifted by the hidden Master columns (no shift
					// for VG hierarchy): position 3 with 2 hidden columns is recorded as "5,".
					if (extraFormattedValuesList.Count > 1) {
						int staticHiddenCols = this.VisualGroupStyle != VisualGroupStyle.VGHierarchy ? dynamiclyAddedHiddenCols : 0;
						List<AdHocDataColumn> cols = new List<AdHocDataColumn>();
						List<AdHocDataColumn> grandTotalCols = new List<AdHocDataColumn>();
						string formattingIndices = "";
						string grandTotalFormattingIndices = "";
						for (var colPos = 0; colPos < groupTable.Columns.Count; colPos++) {
							AdHocDataColumn col = groupTable.Columns[colPos];
							AdHocDataTableTitlePart reportTitlePart = visualGroupTitles[formattedPos][0];
							if (!workTableExtraColumnValueMapping.ContainsKey(col.Name) || reportTitlePart.Title == workTableExtraColumnValueMapping[col.Name]) {
								cols.Add(col);
								formattingIndices = formattingIndices + (colPos + staticHiddenCols).ToString() + ",";
								if (grandTotalTable != null) {
									grandTotalCols.Add(grandTotalTable.Columns[colPos]);
									grandTotalFormattingIndices = grandTotalFormattingIndices + (colPos + staticHiddenCols).ToString() + ",";
								}
							}
						}
						groupTable.Columns.Clear();
						var newCols = new AdHocDataColumnsCollection(groupTable, cols);
						groupTable.Columns = newCols;
						groupTable.ExtendedProperties["FormattingIndices"] = formattingIndices;
						if (grandTotalTable != null) {
							grandTotalTable.UpdateSchema(grandTotalCols.ToArray());
							grandTotalTable.ExtendedProperties["FormattingIndices"] = grandTotalFormattingIndices;
						}
					}
					groupTable.ExtendedProperties["Titles"] = visualGroupTitles[formattedPos];
					groupTable.ExtendedProperties["VisibleTitles"] = visibleTitles[formattedPos];
					groupTable.ExtendedProperties["HiddenTitles"] = invisibleTitles[formattedPos];
					groupTable.ExtendedProperties["SeparatorTitles"] = separatorTitles[formattedPos];

					bool addNullFormattedValuesForTitles = false;
					switch (this.VisualGroupStyle) {
						case VisualGroupStyle.CommaDelimitedWithLabels:
						case VisualGroupStyle.LineDelimitedWithLabels:
						case VisualGroupStyle.MultiLevelWithLabels:
						case VisualGroupStyle.AnalysisGrid:
							addNullFormattedValuesForTitles = true;
							break;
					}
					groupTable.Name = AdHocDataTableToolkit.GetFlatTableTitle(groupTable, addNullFormattedValuesForTitles);
					// The limit notice is added to the first group built after the limit was hit,
					// and the flag is cleared right after.
					if (this.PivotLimitExceed) {
						if (groupTable.Name == null) {
							groupTable.Name = "";
						}
						groupTable.Name = groupTable.Name + string.Format(" (Pivot reports are limited to {0} pivot columns.)", AdHocSettings.PivotFieldLimit);
						this.PivotLimitExceed = false;
					}
					// visualGroupTitlePos counts the leading title parts equal to the previous
					// group's, and rowsToAdd is the level count minus that. The first group also
					// imports the grand total from the last slot, and subtotal rows are then
					// imported from slot levels-pos2 with a cursor per slot. Example with 2
					// levels: after (East, NY), the group (East, LA) shares 1 part and imports
					// nothing, while (West, SF) shares 0 and imports the next row of slot 1.
					if (IsValidAnalysisGrid) {
						int visualGroupTitlePos = 0;
						for (; visualGroupTitlePos < visualGroupTitlesCount; visualGroupTitlePos++) {
							if (lastVisualGroupTitle == null || !AdHocDataTableTitlePart.Equals(lastVisualGroupTitle[visualGroupTitlePos], visualGroupTitles[formattedPos][visualGroupTitlePos])) break;
						}
						if (extraFormattedValuesList.Count > 1 && visualGroupTitlePos > 0) visualGroupTitlePos--; // Count the votals only ONCE per column group

						// SplitLevel records the first separator part that changed and stays unset
						// when all separator parts match.
						int visualGroupSeparatorTitlePos = 0;
						for (; visualGroupSeparatorTitlePos < separatorTitles[0].Count; visualGroupSeparatorTitlePos++) {
							if (lastSeparatorTitle == null || !AdHocDataTableTitlePart.Equals(lastSeparatorTitle[visualGroupSeparatorTitlePos], separatorTitles[formattedPos][visualGroupSeparatorTitlePos])) break;
						}
						if (visualGroupSeparatorTitlePos < separatorTitles[0].Count) {
							groupTable.ExtendedProperties["SplitLevel"] = visualGroupSeparatorTitlePos;
						}
						int rowsToAdd = visualGroupTitlesCount - visualGroupTitlePos;
						if (lastVisualGroupTitle == null) {
							groupTable.ExtendedProperties["AddedRows"] = rowsToAdd + 1;
							AdHocDataTable table3 = formattedSortedTables[visualGroupTitlesCount];
							if (table3 != null) {
								groupTable.ImportRow(formattedSortedTables[visualGroupTitlesCount].Rows[0]);
							}
						} else {
							groupTable.ExtendedProperties["AddedRows"] = rowsToAdd;
						}
						for (int visualGroupTitlePos2 = visualGroupTitlePos + 1; visualGroupTitlePos2 < visualGroupTitlesCount - (extraFormattedValuesList.Count > 1 ? 1 : 0); visualGroupTitlePos2++) {
							int i = visualGroupTitlesCount - visualGroupTitlePos2;
							if (formattedSortedTables[i] != null) {
								groupTable.ImportRow(formattedSortedTables[i].Rows[rowsProcessed[i]]);
							}
							rowsProcessed[i]++;
						}
					}
					lastVisualGroupTitle = visualGroupTitles[formattedPos];
					lastSeparatorTitle = separatorTitles[formattedPos];
					// The FieldValue visual-group style places, before each group's data, a
					// one-row table of its title parts split by Utility.Divide into
					// FieldValueColumnPairs pairs. Tables marked Divided are later turned into
					// GridHeader results without formatting.
					if (this.VisualGroupStyle == VisualGroupStyle.FieldValue) {
						AdHocDataTable table3 = new AdHocDataTable();
						object[] itemArray = new object[visualGroupTitles[formattedPos].Count];
						int itemCounter = 0;
						foreach (AdHocDataTableTitlePart reportTitlePart in visualGroupTitles[formattedPos]) {
							table3.Columns.Add(new AdHocDataColumn(reportTitlePart.ColumnName, typeof(string)));
							itemArray[itemCounter++] = reportTitlePart.Title;
						}
						table3.Rows.Add(new AdHocDataRow(itemArray, null));
						if (itemCounter > 0) {
							tables.Add(Utility.Divide(table3, FieldValueColumnPairs, this));
						}
					}
				}
				groupTable.ImportRow(row);
				formattedPos++;
				// With pivot groups, every rows-divided-by-groups rows ends one group's pass, and
				// the analysis-grid cursors and previous titles are reset so the next pass starts
				// fresh. Example: 20 rows in 2 groups reset after rows 10 and 20.
				if (extraFormattedValuesList.Count > 1 && formattedPos % (workTable.Rows.Count / extraFormattedValuesList.Count) == 0) {
					if (rowsProcessed != null) {
						lastVisualGroupTitle = null;
						lastSeparatorTitle = null;
						for (var p = 0; p < rowsProcessed.Length; p++) {
							rowsProcessed[p] = 0;
						}
					}
				}
			}
			// With no rows at all, groupTable becomes an empty unnamed copy of workTable; it is
			// not added, since only tables with rows are.
			if (groupTable == null) {
				groupTable = workTable.Copy();
				groupTable.Name = "";
				groupTable.Rows.Clear();
			}
			if (groupTable.Rows.Count > 0) {
				// Only the last group table gets FullyPulled, as described on
				// AfterLastRowCellsMatch.
				if (tempFormattedCellsMatch != null) {
					groupTable.FullyPulled = !(fields.Count == tempFormattedCellsMatch.Length);

					for (var fieldPos = 0; fieldPos < fields.Count && !groupTable.FullyPulled; fieldPos++) {
						var descriptor = fields[fieldPos] as FieldFormatDescriptor;
						if (descriptor == null) {
							groupTable.FullyPulled = true;
						} else if (descriptor.Field.Master && !tempFormattedCellsMatch[fieldPos]) {
							groupTable.FullyPulled = true;
						}
					}
				}
				tables.Add(groupTable);
			}
			if (grandTotalTable != null && grandTotalTable.Rows.Count > 0) {
				grandTotalTable = FormatTable(grandTotalTable, true, options, true, groupTable).FormattedData;
				grandTotalTables.Add(grandTotalTable);
			}

			DataTableCollection nextTables = tables;

			// Begin - AddDeltas cells processing
			var gridSetsCount = nextTables.Count;
			var deltaTablesData = new object[gridSetsCount][];
			// Utility.AddDeltas returns the tables to format and fills deltaTablesData[k], which
			// is read after formatting.
			if (AddDeltas) {
				DataTableCollection deltaTables = new DataTableCollection();
				for (int k = 0; k < gridSetsCount; k++) {
					deltaTables.Add(Utility.AddDeltas(nextTables[k], ref deltaTablesData[k], Fields));
				}
				nextTables = deltaTables;
			}
			// Each table is formatted with a ResultsInterval relative to its own first row,
			// counting the rows of earlier tables; header tables do not count. Example: interval
			// 11-30 with tables of 8 and 15 rows gives 11-30 for the first and 3-22 for the
			// second. The set's ResultsInterval option is left holding the last table's range.
			var interval = new Interval(1, this.CombinedTop);
			if (!ParentReportSetEmpty && this.ParentReportSet.GetVolatileOption(StandardVolatileOption.ResultsInterval) is Interval) {
				interval = (Interval)ParentReportSet.GetVolatileOption(StandardVolatileOption.ResultsInterval);
			}
			TableFormatResultCollection results = new TableFormatResultCollection();
			int c = 0;
			foreach (AdHocDataTable templateTable in nextTables) {
				if (templateTable.ExtendedProperties["Divided"] != null) { // FieldValue for visual groups
					TableFormatResult r = new TableFormatResult(templateTable, null);
					r.FieldValue = true;
					r.GridHeader = true;
					results.Add(r);
				} else {
					int startRow = 1;
					int endRow = interval.End;
					if (c < interval.Start - 1) {
						startRow = interval.Start - c;
					}
					if (c < interval.End) {
						endRow = interval.End - c;
					}
					c = c + templateTable.Rows.Count;
					if (!ParentReportSetEmpty) {
						ParentReportSet.SetVolatileOption(StandardVolatileOption.ResultsInterval, new Interval(startRow, endRow));
					}
					TableFormatResult formatResult = FormatTable(templateTable, true, options, false, null);
					if (IsChart) {
						ApplyChartRangeValue(formatResult);
					}
					results.Add(formatResult);
				}
			}
			// Numeric columns become text, and delta text from deltaData[(j-1)/2] is appended to
			// odd rows, so row 3 takes entry 1. Image columns are left alone.
			if (AddDeltas) {
				for (int k = 0; k < gridSetsCount; k++) {
					AdHocDataTable data = results[k].FormattedData;
					AdHocDataTable newData = new AdHocDataTable(data.Name);
					newData.ExtendedProperties["Titles"] = data.ExtendedProperties["Titles"];
					object[] deltaData = deltaTablesData[k];
					foreach (AdHocDataColumn dataColumn in data.Columns) {
						newData.Columns.Add(new AdHocDataColumn(dataColumn.Name, Utility.IsNumeric(dataColumn.DataType) ? typeof(string) : dataColumn.DataType));
					}
					int colCount = newData.Columns.Count;
					int rowCount = data.Rows.Count;
					for (int j = 0; j < rowCount; j++) {
						object[] rowsData = new object[colCount];
						for (int i = 0; i < colCount; i++) {
							rowsData[i] = Utility.IsNumeric(data.Columns[i].DataType) ? data.Rows[j][i].ToString() : data.Rows[j][i];
							if (j % 2 != 0 && deltaData[(j - 1) / 2] != null && ((object[])deltaData[(j - 1) / 2])[i] != null && data.Columns[i].DataType != typeof(System.Drawing.Image))
								rowsData[i] = string.Format("{0}{1}", rowsData[i], ((object[])deltaData[(j - 1) / 2])[i]);
						}
						newData.Rows.Add(new AdHocDataRow(rowsData, null));
						results[k].FormattedData = newData;
					}
				}
			}
			// End    - AddDeltas cells processing

			// Begin - Grand Totals processing
			if (AddGrandTotals && this.VisualGroupStyle == VisualGroupStyle.VGHierarchy && this.ReportType == DETAIL) {
				// This VG hierarchy restriction is checked only here, after all data work has run.
				throw new Exception("Subtotals are not compatible with VGHierarchy.");
			}
			// Per-group totals from grandTotalTables are appended, in order, to each
			// non-FieldValue result. Otherwise totals rows map to result sets one to one, and the
			// FieldValue style counts only odd results (2j+1), since header tables sit between
			// them. A column whose totals cell is non-empty is retyped as string to hold the
			// formatted text. More sets than totals rows throws the message that visual-group
			// fields must come first and be sorted.
			if (originalTable != null && originalTable.Rows.Count > 0) {
				if (grandTotalTables.Count > 0) {
					int tablePos = 0;
					for (int i = 0; i < results.Count; i++) {
						TableFormatResult result = results[i];
						if (!result.FieldValue) {
							AdHocDataTable totalTable = grandTotalTables[tablePos];
							AdHocDataTable newTable = result.FormattedData.Clone();
							newTable.Name = result.FormattedData.Name;
							AdHocDataRow itemRow = totalTable.Rows[0];
							for (int colIndex = 0; colIndex < newTable.Columns.Count; colIndex++) {
								if (!string.IsNullOrEmpty(itemRow[colIndex].ToString())) {
									newTable.Columns[colIndex].DataType = typeof(string);
								}
							}
							foreach (AdHocDataRow row in result.FormattedData.Rows) {
								newTable.ImportRow(row);
							}
							result.FormattedData = newTable;
							result.FormattedData.ImportRow(totalTable.Rows[0]);
							tablePos++;
						}
					}
				} else {
					var setCount = gridSetsCount;
					if (this.VisualGroupStyle == VisualGroupStyle.FieldValue) {
						setCount = setCount / 2;
					}
					if (setCount == 0) {
						setCount = 1;
					}
					if (setCount > originalTable.Rows.Count) {
						throw new Exception(ManagedResources.Instance["YourVisualGroupFieldsMustBeFirstAndSorted"]);
					}
					if (!BaseFunctionKey.IsEquals(this.TotalsFunctionKey, StandardAggregateFunctionKey.COUNT, StandardAggregateFunctionKey.COUNT_DISTINCT)) {
						originalTable = FormatTable(originalTable, true, options, true, null).FormattedData;
					}
					for (int j = 0; j < setCount; j++) {
						int setIndex = j;
						if (this.VisualGroupStyle == VisualGroupStyle.FieldValue) {
							setIndex = (setIndex * 2) + 1;
						}
						if (setIndex + 1 <= results.Count) {
							AdHocDataTable newTable = results[setIndex].FormattedData.Clone();
							newTable.Name = results[setIndex].FormattedData.Name;
							for (int k = 0; k < originalTable.Rows[j].Items.Count; k++) {
								if (!string.IsNullOrEmpty(originalTable.Rows[j][k].ToString())) {
									newTable.Columns[k].DataType = typeof(string);
								}
							}
							foreach (AdHocDataRow row in results[setIndex].FormattedData.Rows) {
								newTable.ImportRow(row);
							}
							results[setIndex].FormattedData = newTable;
							results[setIndex].FormattedData.ImportRow(originalTable.Rows[j]);
						}
					}
				}
			}
			// End   - Grand Totals processing
			if (this.ReportType == GAUGE) {
				// Post-processing runs in this order: the gauge's third column is dropped,
				// inversion with the InvertedGridLimit check, field/value division without columns
				// hidden from the user, LinesPerItem splitting, then ColumnsLimit splitting. Each
				// step may replace results or their FormattedData.
				foreach (TableFormatResult result in results) {
					if (result.FormattedData.Columns.Count == 3)
						result.FormattedData.Columns.RemoveAt(2);
				}
			}
			if (InvertApplied) {
				foreach (TableFormatResult result in results) {
					if (result.FormattedData.Rows.Count > AdHocSettings.InvertedGridLimit) {
						throw new Exception(string.Format(ManagedResources.Instance["InvertedGridLimitReached"], AdHocSettings.InvertedGridLimit));
					}
					result.FormattedData = Utility.Invert(result.FormattedData, this.ReportType != GAUGE);
				}
			}
			if (FieldValue) {
				TableFormatResultCollection dividedResults = new TableFormatResultCollection();
				foreach (TableFormatResult result in results) {
					var copiedFormattedData = result.FormattedData.Copy();
					foreach (object field in result.FormatContext.FieldFormatDescriptors) {
						FieldFormatDescriptor desc;
						if (field is FieldFormatDescriptor) {
							desc = (FieldFormatDescriptor)field;
							if (!desc.UserVisible)
								copiedFormattedData.Columns.Remove(copiedFormattedData.Columns.First(column => column.Name == desc.TargetDataColumn.Name));
						}
					}
					foreach (AdHocDataTable divided in Utility.Divide(copiedFormattedData, this.FieldValueColumnPairs, this)) {
						TableFormatResult r = new TableFormatResult(divided, result.FormatContext);
						r.FormattedData.ExtendedProperties["VisibleTitles"] = result.FormattedData.ExtendedProperties["VisibleTitles"];
						r.FieldValue = true;
						dividedResults.Add(r);
					}
				}
				results = dividedResults;
			}
			if (LinesPerItem != 1) {
				foreach (TableFormatResult result in results) {
					result.FormattedData = Utility.SplitToLines(result.FormattedData, LinesPerItem);
				}
			}
			if (ColumnsLimit > 0) {
				TableFormatResultCollection limitedResults = new TableFormatResultCollection();
				foreach (TableFormatResult result in results) {
					foreach (AdHocDataTable limited in Utility.LimitColumns(result.FormattedData, ColumnsLimit)) {
						limitedResults.Add(new TableFormatResult(limited, result.FormatContext));
					}
				}
				results = limitedResults;
			}
			// Source is the unformatted copy, FormattedSource the sorted formatting (the raw one
			// when the ShowHtmlAsCode branch ran), and PivotColumns the names from the first pivot
			// add. Pivot fields are removed last, so Fields no longer holds them when the method
			// returns.
			results.Source = tempSortedFormatTable;
			results.FormattedSource = rawFormattedSortedTable.FormattedData;
			results.PivotColumns = pivotColumns;
			// Drops the local title arrays and tables before asking MemoryToolkit to clear managed
			// memory.
			if (AdHocSettings.ClearManagedMemoryOnRender) {
				separatorTitles = null;
				invisibleTitles = null;
				visibleTitles = null;
				visualGroupTitles = null;
				tables = null;
				MemoryToolkit.ClearManagedMemory(5);
			}
			RemovePivotColumnsFromReport(this);
			return results;
		}

		void ApplyChartRangeValue(TableFormatResult formattedResult)
		{
			// Replaces each chart cell that has a range descriptor with its non-empty range value,
			// in place on the formatted data.
			foreach (AdHocDataRow rowPieces in formattedResult.FormattedData.Rows) {
				foreach (FieldFormatDescriptor desc in formattedResult.FormatContext.FieldFormatDescriptors) {
					if (desc.RangeValueDescriptor != null) {
						var rangeValue = desc.RangeValueDescriptor.GetValue(rowPieces[desc.TargetDataColumn]);
						if (!string.IsNullOrEmpty(rangeValue)) {
							rowPieces[desc.TargetDataColumn] = rangeValue;
						}
					}
				}
			}
		}

		#region RenderHtml

		public string RenderHtml() {
			return this.RenderHtml(0, 0);
		}

		/// <summary>
		/// Renders a copy of the parent set cut down to this report, so the live set is not
		/// changed. The set goes through an XML round trip and keeps its Top, name and category.
		/// Reports with other names are dropped, walking backwards. The kept report takes the set's
		/// Top when its own is 0 or less, and charts are marked to render as pictures. The
		/// parameterless overload passes width and height 0.
		/// </summary>
		public string RenderHtml(int width, int height) {
			ReportSet fullReportSet = this.ParentReportSet;
			// Check to see if there is a container
			if (fullReportSet == null) {
				fullReportSet = ReportSet.InitializeNew();
				fullReportSet.Reports.Add(this.Name, this);
			} else {
				ReportSet temporaryReportSet = ReportSet.InitializeNew();
				temporaryReportSet.ReadXml(fullReportSet.WriteXmlWithoutAnyChanges());
				temporaryReportSet.Top = fullReportSet.Top;
				temporaryReportSet.ReportName = fullReportSet.ReportName;
				temporaryReportSet.ReportCategory = fullReportSet.ReportCategory;
				fullReportSet = temporaryReportSet;
				for (int i = fullReportSet.Reports.Count - 1; i > -1; i--) {
					if (fullReportSet.Reports[i].Name != this.Name) {
						fullReportSet.Reports.Remove(i);
					} else {
						if (fullReportSet.Reports[i].Top <= 0) {
							fullReportSet.Reports[i].Top = fullReportSet.Top;
						}
						if (fullReportSet.Reports[i].IsChart) {
							fullReportSet.Reports[i].IsRenderingToPicture = true;
						}
					}
				}
			}
			return fullReportSet.RenderHtml(true, false, true, true, width, height);
		}
		#endregion

		/// <summary>
		/// Applies only to visualizations outside dashboards. The set name comes from
		/// reportInfo.FullName, else "category#name" from the parent set, else the rn or
		/// _SavedReportName request parameter with CategoryCharacter turned into "#". Example:
		/// category Sales and name Q1 give "Sales#Q1", and with CategoryCharacter '|' a parameter
		/// "Sales|Q1" gives the same.
		/// </summary>
		internal void UpdateVisualizationReportSet(ReportInfo reportInfo) {
			if (string.IsNullOrEmpty(VisualizationResource) || ParentReportSet.IsDashBoard)
				return;
			string reportSetName;
			if (reportInfo != null) {
				reportSetName = reportInfo.FullName;
			} else {
				string category = ParentReportSet.ReportCategorySafe;
				reportSetName = ParentReportSet.ReportNameSafe ?? "";
				if (!string.IsNullOrEmpty(reportSetName) && !string.IsNullOrEmpty(category)) {
					reportSetName = category + "#" + reportSetName;
				}
				if (string.IsNullOrEmpty(reportSetName) && HttpContext.Current != null && HttpContext.Current.Request != null) {
					if (!string.IsNullOrEmpty(HttpContext.Current.Request.Params["rn"])) {
						reportSetName = HttpContext.Current.Request.Params["rn"].Replace(AdHocSettings.CategoryCharacter.ToString(), "#");
					}
					if (string.IsNullOrEmpty(reportSetName) && !string.IsNullOrEmpty(HttpContext.Current.Request.Params["_SavedReportName"])) {
						reportSetName = HttpContext.Current.Request.Params["_SavedReportName"].Replace(AdHocSettings.CategoryCharacter.ToString(), "#");
					}
				}
			}
			VisualizationReportSet = reportSetName;
		}

		#endregion

		#region GetFormattedData

		/// <summary>
		/// Formats a data table.
		/// </summary>
		/// <param name="table">Table to format</param>
		/// <param name="totals">Table contains total information</param>
		/// <param name="options">What formatting options need to be applied</param>
		/// <returns></returns>
		public Teltera.AdHoc.TableFormatResult FormatTable(AdHocDataTable table, bool totals, ReportOutputOptions options, bool summaryLine, AdHocDataTable originalTable = null) {
			// The format context is built from originalTable when one is given (totals rows are
			// formatted against their group) and from the table itself otherwise; the table's
			// CaseSensitive flag is carried onto the result.
			FormatContext context = ReportFormatter.InitializeFormatContext(this, originalTable ?? table, totals, options, summaryLine);
			var result = ReportFormatter.PerformFormat(context, table);
			result.CaseSensitive = table.CaseSensitive;
			return new TableFormatResult(result, context);
		}
		#endregion

		#region Formatting

		/// <summary>
		/// Groups and formats a table that was already fetched, without pivot fields, paging
		/// intervals, grand-total queries or map shading. Titles come only from Master fields
		/// outside VG hierarchy and carry bold and italic but no range or color. Groups split with
		/// Object.Equals on the title objects rather than the case-aware
		/// AdHocDataTableTitle.Equals. Only visible fields with no operator advance the walk that
		/// removes Master columns.
		/// </summary>
		public TableFormatResultCollection LoadAndFormatData(ReportOutputOptions options, AdHocDataTable workTable) {
			TableFormatResult formattedSource = FormatTable(workTable, false, options, false, null);
			AdHocDataTable formattedResult = formattedSource.FormattedData;
			bool containsPoG = false;
			foreach (var fd in formattedSource.FormatContext.FieldFormatDescriptors) {
				foreach (object formatter in ((FieldFormatDescriptor)fd).Formatters) {
					if (formatter is PercentOfGroupFormatter) {
						containsPoG = true;
					}
				}
			}
			if (this.VisualGroupStyle == VisualGroupStyle.AnalysisGrid && containsPoG) {
				throw new Exception("Analysis grid is not compatible with \"Percent of Group\" formats.");
			}
			AdHocDataTableTitle[] visualGroupTitles = new AdHocDataTableTitle[formattedResult.Rows.Count];
			for (int rowIndex = 0; rowIndex < formattedResult.Rows.Count; rowIndex++) {
				AdHocDataRow row = formattedResult.Rows[rowIndex];
				visualGroupTitles[rowIndex] = new AdHocDataTableTitle();
				foreach (FieldFormatDescriptor field in formattedSource.FormatContext.FieldFormatDescriptors) {
					if (field.Field.Master && this.ParentReportSet != null && this.VisualGroupStyle != VisualGroupStyle.VGHierarchy) {
						string formattedValue = field.FormatContext.SourceData.Rows[rowIndex][field.TargetDataColumn.Name].ToString();
						string unformattedValue = row[field.TargetDataColumn].ToString();
						string title = unformattedValue;
						if (field.Field.IsBold)
							title = "<b>" + title + "</b>";
						if (field.Field.IsItalic)
							title = "<i>" + title + "</i>";

						AdHocDataTableTitlePart titlePart = new AdHocDataTableTitlePart(field.TargetDataColumn.Name, formattedValue, unformattedValue, title);
						visualGroupTitles[rowIndex].Add(titlePart);
					}
				}
			}
			AdHocDataTable[] formattedSortedTables = null;
			int maxTitles = 0; // VGs can have different number of titles, so calculating maximum
			if (visualGroupTitles.Length > 0 && visualGroupTitles[0] != null) {
				maxTitles = visualGroupTitles[0].Count;
			}
			formattedSortedTables = new AdHocDataTable[maxTitles + 1];
			int[] pos = new int[maxTitles + 1];
			int formattedPos;
			AdHocDataTable groupTable;
			int extra = 0;
			for (int i = 0, j = extra; i < Fields.Count && j < workTable.Columns.Count; i++) {
				AdHocDataColumn col = workTable.Columns[j];
				if (Fields[i].Visible && Fields[i].Operator == FieldOperator.None) {
					if (Fields[i].Master && this.ParentReportSet != null && this.VisualGroupStyle != VisualGroupStyle.VGHierarchy) {
						workTable.Columns.Remove(col);
						j--;
					}
					j++;
				}
			}
			DataTableCollection tables = new DataTableCollection();
			AdHocDataTableTitle lastVisualGroupTitle = null;
			groupTable = null;
			AdHocDataTable grandTotalTable = null;
			formattedPos = 0;
			foreach (AdHocDataRow row in workTable.Rows) {
				if (!Object.Equals(lastVisualGroupTitle, visualGroupTitles[formattedPos])) {
					if (groupTable != null) {
						tables.Add(groupTable);
					}
					groupTable = workTable.Clone();
					groupTable.ExtendedProperties["Titles"] = visualGroupTitles[formattedPos];
					bool addNullFormattedValuesForTitles = false;
					switch (this.VisualGroupStyle) {
						case VisualGroupStyle.CommaDelimitedWithLabels:
						case VisualGroupStyle.LineDelimitedWithLabels:
						case VisualGroupStyle.MultiLevelWithLabels:
						case VisualGroupStyle.AnalysisGrid:
							addNullFormattedValuesForTitles = true;
							break;
					}
					groupTable.Name = AdHocDataTableToolkit.GetFlatTableTitle(groupTable, addNullFormattedValuesForTitles);
					if (this.PivotLimitExceed) {
						if (groupTable.Name == null) {
							groupTable.Name = "";
						}
						groupTable.Name = groupTable.Name + string.Format(" (Pivot reports are limited to {0} pivot columns.)", AdHocSettings.PivotFieldLimit);
						this.PivotLimitExceed = false;
					}
					if (IsValidAnalysisGrid) {
						int visualGroupTitlePos = 0;
						for (; visualGroupTitlePos < maxTitles; visualGroupTitlePos++) {
							if (lastVisualGroupTitle == null || !AdHocDataTableTitlePart.Equals(lastVisualGroupTitle[visualGroupTitlePos], visualGroupTitles[formattedPos][visualGroupTitlePos])) break;
						}

						if (lastVisualGroupTitle == null) {
							groupTable.ExtendedProperties["AddedRows"] = maxTitles - visualGroupTitlePos + 1; // Add totals as well
						} else {
							groupTable.ExtendedProperties["AddedRows"] = maxTitles - visualGroupTitlePos;
						}
						
						AdHocDataTable tempTable = formattedSortedTables[maxTitles];
						if (lastVisualGroupTitle == null && tempTable != null) {
							groupTable.ImportRow(formattedSortedTables[maxTitles].Rows[0]);
						}
						for (int sortedTablePos = maxTitles - visualGroupTitlePos - 1; sortedTablePos >= 0; sortedTablePos--) {
							if (formattedSortedTables[sortedTablePos] != null) {
								groupTable.ImportRow(formattedSortedTables[sortedTablePos].Rows[pos[sortedTablePos]]);
							}
							pos[sortedTablePos]++;
						}
					}
					lastVisualGroupTitle = visualGroupTitles[formattedPos];
					if (this.VisualGroupStyle == VisualGroupStyle.FieldValue) {
						AdHocDataTable titleTable = new AdHocDataTable();
						object[] itemArray = new object[visualGroupTitles[formattedPos].Count];
						int itemCounter = 0;
						foreach (AdHocDataTableTitlePart reportTitlePart in visualGroupTitles[formattedPos]) {
							titleTable.Columns.Add(new AdHocDataColumn(reportTitlePart.ColumnName, typeof(string)));
							itemArray[itemCounter++] = reportTitlePart.Title;
						}
						titleTable.Rows.Add(new AdHocDataRow(itemArray, null));
						tables.Add(Utility.Divide(titleTable, FieldValueColumnPairs, this));
					}
				}
				groupTable.ImportRow(row);
				formattedPos++;
			}
			if (groupTable == null) {
				groupTable = workTable.Copy();
				groupTable.Name = "";
				groupTable.Rows.Clear();
			}
			if (groupTable.Rows.Count > 0) {
				tables.Add(groupTable);
			}
			DataTableCollection nextTables = tables;
			int setCount = nextTables.Count;
			object[][] deltaData = new object[setCount][];
			if (AddDeltas) {
				DataTableCollection deltaTables = new DataTableCollection();
				for (int k = 0; k < setCount; k++) {
					deltaTables.Add(Utility.AddDeltas(nextTables[k], ref deltaData[k], Fields));
				}
				nextTables = deltaTables;
			}
			TableFormatResultCollection results = new TableFormatResultCollection();
			foreach (AdHocDataTable templateTable in nextTables) {
				if (templateTable.ExtendedProperties["Divided"] != null) { // FieldValue for visual groups
					TableFormatResult r = new TableFormatResult(templateTable, null);
					r.FieldValue = true;
					r.GridHeader = true;
					results.Add(r);
				} else {
					TableFormatResult formatResult = FormatTable(templateTable, true, options, false, null);
					results.Add(formatResult);
				}
			}
			if (grandTotalTable != null && grandTotalTable.Rows.Count > 0) {
				if (setCount > grandTotalTable.Rows.Count) {
					throw new Exception(ManagedResources.Instance["YourVisualGroupFieldsMustBeFirstAndSorted"]);
				}
				for (int j = 0; j < setCount; j++) {
					AdHocDataTable newTable = results[j].FormattedData.Clone();
					for (int k = 0; k < grandTotalTable.Rows[j].Items.Count; k++) {
						if (!string.IsNullOrEmpty(grandTotalTable.Rows[j][k].ToString())) {
							newTable.Columns[k].DataType = typeof(string);
						}
					}
					foreach (AdHocDataRow row in results[j].FormattedData.Rows) {
						newTable.ImportRow(row);
					}
					results[j].FormattedData = newTable;
					results[j].FormattedData.ImportRow(grandTotalTable.Rows[j]);
				}
			}
			if (this.ReportType == GAUGE) {
				foreach (TableFormatResult result in results) {
					if (result.FormattedData.Columns.Count == 3)
						result.FormattedData.Columns.RemoveAt(2);
				}
			}
			if (InvertApplied) {
				foreach (TableFormatResult result in results) {
					if (result.FormattedData.Rows.Count > AdHocSettings.InvertedGridLimit) {
						throw new Exception(string.Format(ManagedResources.Instance["InvertedGridLimitReached"], AdHocSettings.InvertedGridLimit));
					}
					result.FormattedData = Utility.Invert(result.FormattedData, this.ReportType != GAUGE);
				}
			}
			if (FieldValue) {
				TableFormatResultCollection dividedResults = new TableFormatResultCollection();
				foreach (TableFormatResult result in results) {
					foreach (AdHocDataTable divided in Utility.Divide(result.FormattedData, this.FieldValueColumnPairs, this)) {
						TableFormatResult r = new TableFormatResult(divided, result.FormatContext);
						r.FieldValue = true;
						dividedResults.Add(r);
					}
				}
				results = dividedResults;
			}
			if (LinesPerItem != 1) {
				foreach (TableFormatResult result in results) {
					result.FormattedData = Utility.SplitToLines(result.FormattedData, LinesPerItem);
				}
			}
			if (ColumnsLimit > 0) {
				TableFormatResultCollection limitedResults = new TableFormatResultCollection();
				foreach (TableFormatResult result in results) {
					foreach (AdHocDataTable limited in Utility.LimitColumns(result.FormattedData, ColumnsLimit)) {
						limitedResults.Add(new TableFormatResult(limited, result.FormatContext));
					}
				}
				results = limitedResults;
			}
			return results;
		}

		#endregion

		#region "Empty list"

		/// <summary>
		/// Removes null fields and every field flagged ExtraField, whatever its ColumnName, then
		/// resets _pivotAdded. A null Fields collection is left as it is.
		/// </summary>
		public void ClearExtraColumnList() {
			if (Fields == null) {
				return;
			}

			for (int i = Fields.Count - 1; i > -1; i--) {
				if (Fields[i] == null || Fields[i].ExtraField) {
					Fields.RemoveAt(i);
				}
			}

			_pivotAdded = false;
		}
		#endregion

		#region GetCombined fields
		/// <summary>
		/// Report filters come before set filters in one new collection. Filter logic comes from
		/// the set unless the report has filters of its own with a non-empty logic string. Reading
		/// ParentReportSet here creates a set when none is attached.
		/// </summary>
		public FilterCollection GetCombinedFilters() {
			var newFilters = new FilterCollection();
			newFilters.AddRange(this.Filters);
			newFilters.AddRange(this.ParentReportSet.Filters);
			newFilters.FilterLogicValue = this.ParentReportSet.Filters.FilterLogicValue;
			if (this.Filters != null && this.Filters.Count > 0 && !string.IsNullOrEmpty(this.Filters.FilterLogicValue)) {
				newFilters.FilterLogicValue = this.Filters.FilterLogicValue;
			}
			return newFilters;
		}
		/// <summary>
		/// 	Returns joined tables.  Used for subqueries.
		/// </summary>
		/// <returns></returns>
		public JoinedTableCollection GetCombinedJoinedTables() {
			// The report's own tables replace the set's entirely when present; the two lists are
			// never merged.
			return JoinedTables != null && JoinedTables.Count > 0
				? JoinedTables
				: this.ParentReportSet.JoinedTables;
		}
		#endregion

		#region ReplaceFields
		/// <summary>
		/// 	Replaces all of the fields that are in the text value of:  [fieldName]
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public string ReplaceFields(string str) {
			// Fills [name] tokens in str with values from the first row of each result table of a
			// one-off load. Fields, ExtraColumn, FieldValue, Distinct and VisualGroupStyle are
			// swapped for a temporary setup (Distinct on, comma-delimited groups, no pivot) and
			// restored at the end. Null or empty input returns "".
			if (string.IsNullOrEmpty(str)) {
				return string.Empty;
			}

			var fieldsBackup = Fields;
			var extraColumnBackup = ExtraColumn;
			ExtraColumn = null;
			var isFieldValueApplied = FieldValue;
			var isDistinct = Distinct;
			var visualGroupStyle = this.VisualGroupStyle;
			Distinct = true;
			FieldValue = false;

			bool useDate = false;
			bool useTime = false;
			Fields = new FieldCollection();
			VisualGroupStyle = VisualGroupStyle.CommaDelimited;
			List<string> badFieldDescriptions = new List<string>();
			var aliases = AdHocSettings.FieldAliases;
			var nextBracket = FormRenderer.GetNextBracket(str, 0, "[");
			// Scans bracket pairs with FormRenderer.GetNextBracket, turning \[ and \] inside a
			// token back into brackets. [date] and [time] become timestamps only when no column
			// has that name, and [pagenumber] and [totalpages] are left in the text untouched.
			while (nextBracket >= 0) {
				var nextParen = FormRenderer.GetNextBracket(str, nextBracket, "]");
				if (nextParen > -1) {
					var field = str.Substring(nextBracket + 1, nextParen - nextBracket - 1).Replace("\\[", "[").Replace("\\]", "]");

					if (field.ToLower() == "date" || field.ToLower() == "time") {
						// Check for Date field or Time field
						DatabaseSchema schema = AdHocContext.Driver.DatabaseSchema;
						Database.Column column = schema.FindColumn(field);
						if (column == null) {
							if (string.Equals(field, "date", StringComparison.InvariantCultureIgnoreCase)) {
								useDate = true;
							} else {
								useTime = true;
							}
							nextBracket = FormRenderer.GetNextBracket(str, nextParen, "[");
							continue;
						}
					} else if (field.ToLower() == "pagenumber" || field.ToLower() =="totalpages") {
						nextBracket = FormRenderer.GetNextBracket(str, nextParen, "[");
						continue;
					}

					// With AllowDataFieldsInDescription on, a token matching an alias value
					// (case-insensitive) is looked up by the alias key but keeps the token as its
					// description. Tokens without a database column are collected and later
					// rewritten as "[name] not found". With the setting off, tokens other than
					// date and time are neither resolved nor marked.
					if (AdHocSettings.AllowDataFieldsInDescription) {
						try {
							var name = field;
							for (var index = 0; index < aliases.Count; index++) {
								if (string.Equals(aliases[index], name, StringComparison.InvariantCultureIgnoreCase)) {
									name = aliases.GetKey(index);
									break;
								}
							}
							Field f = new Field(name, field);
							if (f.DbColumn != null) {
								Fields.Add(f);
							} else {
								throw new Exception("Field not found");
							}
						} catch {
							badFieldDescriptions.Add(field);
						}
					}
					nextBracket = FormRenderer.GetNextBracket(str, nextParen, "[");
				} else {
					nextBracket = -1;
				}
			}


			// Columns used by hidden filters on the report or its set are collected in lower case.
			// Their values print as HIDDEN unless the field's column is one of the set's
			// drill-down keys.
			var hiddenFilterFields = new HashSet<string>();
			foreach (var filter in this.Filters) {
				if (filter.Hidden && filter.DbColumn != null) {
					hiddenFilterFields.Add(filter.DbColumn.Name.ToLower());
				}
			}
			foreach (var filter in this.ParentReportSet.Filters) {
				if (filter.Hidden && filter.DbColumn != null) {
					hiddenFilterFields.Add(filter.DbColumn.Name.ToLower());
				}
			}

			// Data is loaded only when some token resolved to a field, and ForReplaceFields keeps
			// FullRowsNumber intact during the load. Each result table's first row replaces tokens
			// by field description with brackets escaped again, so "[Region]" with East in the
			// first row becomes "East".
			if (Fields.Count > 0) {
				this.ForReplaceFields = true;
				var result = LoadAndFormatData(ReportOutputOptions.None);
				this.ForReplaceFields = false;
				
				if (result.Count > 0) {
					for (int tableIndex = 0; tableIndex < result.Count; tableIndex++) {
						var data = result[tableIndex].FormattedData;
						if (data.Rows.Count > 0) {
							var row = data.Rows[0];
							for (int colIndex = 0; colIndex < row.Items.Count; colIndex++) {
								var value = row[colIndex];
								var name = data.Columns[colIndex].Name;
								var field = Fields[name];

								bool fieldIsFromHiddenFilter = hiddenFilterFields.Contains(name.ToLower());
								if (fieldIsFromHiddenFilter) {
									if (field == null 
										|| (field != null && field.DbColumn != null && !(ParentReportSet.DrillDownKeys.Contains(field.DbColumn.FullName)))
										)
										{value = "HIDDEN";}
								}
								str =
									str.Replace(
										"[" +
										field.Description.Replace("[", "\\[").Replace("]", "\\]") + "]",
										value.ToString());
							}
						}
					}
				}
			}

			// The timestamp is UTC shifted by ReportTimeStampTimeZoneOffset hours and printed with
			// the current culture's short date and time patterns; the date and time tokens match
			// in any letter case.
			DateTime now = DateTime.UtcNow.AddHours(AdHocSettings.ReportTimeStampTimeZoneOffset);
			if (useDate) {
				str = System.Text.RegularExpressions.Regex.Replace(str, "\\[date\\]", now.ToShortDateString(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			}
			if (useTime) {
				str = System.Text.RegularExpressions.Regex.Replace(str, "\\[time\\]", now.ToShortTimeString(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			}

			foreach (string field in badFieldDescriptions) {
				str = str.Replace("[" + field + "]", string.Format("[{0}] not found", field));
			}

			// Escapes are removed last, after every replacement, and the swapped report state is
			// then restored.
			str = FormRenderer.UnescapeFormString(str);
			Distinct = isDistinct;
			Fields = fieldsBackup;
			FieldValue = isFieldValueApplied;
			ExtraColumn = extraColumnBackup;
			this.VisualGroupStyle = visualGroupStyle;
			return str;
		}
		#endregion

		#region Images
		/// <summary>
		/// Maps AdHocContext.UseSqlTransactions, compared with VerifyingKeyCode values, to a
		/// watermark message; Successful and any code not listed give null. When the code is not
		/// Successful and ShowWaterMarks is off, an InvalidOperationException is thrown instead of
		/// returning a message.
		/// </summary>
		internal static string GetLogoText() {
			if (AdHocContext.UseSqlTransactions != Teltera.AdHoc.VerifyingKeyCode.Successful && !AdHocSettings.ShowWaterMarks)
				throw new InvalidOperationException("License Exceeded. Please contact your system administrator to purchase additional licenses.");

			switch (AdHocContext.UseSqlTransactions) {
				case VerifyingKeyCode.InvalidKey:
					return "Invalid license key.";
				case VerifyingKeyCode.ClientCountExceed:
					return "Client count exceed.";
				case VerifyingKeyCode.LicenseKeyMissing:
					return "License Key Missing.";
				case VerifyingKeyCode.KeyExpired:
					return "Key Expired. Contact Teltera to get a FREE Express key or buy.";
				case VerifyingKeyCode.CurrentUserNameNotSetOnNamedModel:
					return "AdHocSettings.CurrentUserName must be set under named license model.";
			}

			return null;
		}

		/// <summary>
		/// Renders a watermark image that contains a watermark message.
		/// </summary>
		/// <returns>Image object that represents the watermark, or null when no watermark is needed.</returns>
		internal static System.Drawing.Image GenerateLogoImage(bool small, bool forDashboard) {
			// With no message, an embedded expired-key picture is returned when
			// Utility.KeyIsExpired is true and the image is not for a dashboard; otherwise null is
			// returned. With a message, the text is drawn in translucent grey on a white canvas
			// below the logo bitmap, or below a strip one pixel high and 150 or 400 wide. The
			// caller owns the returned bitmap.
			string str = GetLogoText();
			if (str == null) {
				if (Teltera.AdHoc.Utility.KeyIsExpired() && !forDashboard) {
					using (var expStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("AdHoc.Resources.AdExpired.png")) {
						if (expStream != null) {
							return new System.Drawing.Bitmap(expStream);
						}
					}
				}
				return null;
			}
			using (var font = new System.Drawing.Font("Arial", small ? 14 : 34, System.Drawing.FontStyle.Bold)) {
				using (var file = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(small ? "AdHoc.Resources.logo-small.jpg" : "AdHoc.Resources.logo.jpg")) {
					// The logo images are not embedded in this build: the text is drawn on a blank strip.
					using (var bitmap = file != null ? new System.Drawing.Bitmap(file) : new System.Drawing.Bitmap(small ? 150 : 400, 1)) {
						// The text is measured wrapped to the logo width. The canvas adds the text
						// height plus 10 pixels, and the text starts 5 pixels below the logo.
						// Example: a 400x1 strip with text 40 pixels high gives a 400x51 image
						// with the text at y=6.
						System.Drawing.SizeF stringSize;
						using (var tmpBitmap = new System.Drawing.Bitmap(bitmap.Width, bitmap.Height)) {
							using (var graphics = System.Drawing.Graphics.FromImage(tmpBitmap)) {
								stringSize = graphics.MeasureString(str, font, bitmap.Width);
							}
						}
						var resultBitmap = new System.Drawing.Bitmap(
							bitmap.Width,
							(int)Convert.ChangeType(bitmap.Height + stringSize.Height + 10, typeof(int)));
						using (var graphics = System.Drawing.Graphics.FromImage(resultBitmap)) {
							using (var brush = new System.Drawing.SolidBrush(System.Drawing.Color.White)) {
								graphics.FillRectangle(brush, new System.Drawing.Rectangle(0, 0, resultBitmap.Width, resultBitmap.Height));
							}
							graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
							graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
							graphics.DrawImage(bitmap, 0, 0, bitmap.Width, bitmap.Height);
							using (var brush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(200, 200, 200, 200))) {
								graphics.DrawString(str, font, brush, new System.Drawing.RectangleF(new System.Drawing.PointF(0, bitmap.Height + 5), stringSize));
							}
							return resultBitmap;
						}
					}
				}
			}
		}

		/// <summary>
		/// Saves an image as a file on the hard drive, reducing its quality to 70% of the original.
		/// </summary>
		internal static void SaveImageToFile(System.Drawing.Image image, string fileName) {
			// Passes an encoder Quality parameter of 70. The encoder is the first whose
			// FormatDescription lower-cases to "png"; if none matches, info holds the last encoder
			// listed.
			var parameters = new System.Drawing.Imaging.EncoderParameters(1);
			parameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (byte)70);
			System.Drawing.Imaging.ImageCodecInfo info = null;
			foreach (var encoder in System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders()) {
				if ((info = encoder).FormatDescription.ToLower() == "png") {
					break;
				}
			}
			image.Save(fileName, info, parameters);
		}
		#endregion


		#region GrandTotals & ExtraColumn
		/// <summary>
		/// Fragments that ProjectTitle joins with "AdHoc".
		/// </summary>
		internal static string first = "Re";
		// ReSharper disable once InconsistentNaming
		internal static string dummyFirst = "###";
		internal static string second = "po";
		// ReSharper disable once InconsistentNaming
		internal static string dummySecond = "$$$";
		internal static string third = "rt";
		#endregion

		#region Internal helper classes
		internal class TotalsModifierGroupByColumn {
			public TotalsModifierGroupByColumn(Field field, string alias) {
				this.Field = field;
				this.Alias = alias;
			}
			public string Alias { get; set; }
			public Field Field { get; set; }
		}
		/// <summary>
		/// The constructor creates TotalsModifierGroupByColumns empty, and because its setter is
		/// private, callers fill it only through the list itself.
		/// </summary>
		public class TotalsModifier {
			public TotalsModifier(bool modify) {
				TotalsModifierGroupByColumns = new ArrayList();
				Modify = modify;
			}
			/// <summary>
			/// Gets or sets value indicating whether we should modify current command of no.
			/// </summary>
			public bool Modify { get; set; }
			/// <summary>
			/// Gets existing group by columns.
			/// </summary>
			public ArrayList TotalsModifierGroupByColumns { get; private set; }
		}
		#endregion
		#endregion
	}
}
