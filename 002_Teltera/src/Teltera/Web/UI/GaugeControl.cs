/*
 * Builds the editor panel for a gauge report: up to three field rows (name, value and sort), plus
 * a block of gauge settings beneath them. It moves those settings between posted form fields and a
 * Report. Most properties read the request parameter named ClientID plus a suffix and keep the
 * result in a backing field, so a posted value can replace one assigned from a stored report.
 * UpdateControlState copies a loaded report into the properties. CreateRow and
 * CreateContentControls render them as inputs under matching names, and on postback CreateItem and
 * UpdateReport turn the posted values back into Field objects and report settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Teltera.AdHoc;
using Teltera.AdHoc.Toolkits;


namespace Teltera.Web.UI
{
    /// <summary>
    /// Gauge editor built on ReportEditorBaseControl; its item store is a FieldCollection, which
    /// the Items property casts back to.
    /// </summary>
    [ToolboxItem(false)]
    public class GaugeControl : ReportEditorBaseControl
    {
        /// <summary>
        /// Format string for gauge values, "{0}" by default. CreateItem overwrites it with the
        /// posted _FormatValue2 and UpdateControlState with the report's GaugeValueFormatString.
        /// UpdateReport writes it back to that report property.
        /// </summary>
        public string FormatValue = "{0}";
        /// <summary>
        /// Set by UpdateControlState when any report field's DbColumn is in the hidden-columns
        /// table. CreateRow then shows "..." in the column dropdown for every row whose field is
        /// not a calculated field.
        /// </summary>
        private bool _restrictedReport;

        /// <summary>
        /// Names the base report "Gauges", stores items in a FieldCollection and limits the editor
        /// to three or four rows, three by default, without an extra blank row.
        /// </summary>
        public GaugeControl()
        {
            ReportName = "Gauges";
            InternalItems = new FieldCollection();
            CreateExtraRow = false;
            MinRowCount = 3;
            MaxRowCount = 4;
            DefaultRowCount = 3;
        }

        /// <summary>
        /// Text for the Minimum, Maximum and Color inputs. Only CreateRow's value row (index 1)
        /// sets these. CreateContentControls runs base.CreateContentControls first and then writes
        /// them into the inputs, so they stay empty unless that row was built before then.
        /// </summary>
        private string _sGaugeMin = "";
        private string _sGaugeMax = "";
        private string _sGaugeColor = "";
        private string _sKPILow = "";
        private string _sKPIHigh = "";
        private string _sAutoUpdate = "";

        #region Properties

        /// <summary>
        /// Lazily loads the selectable target reports. One GetReports call returns both lists, so
        /// the report dictionary is cached too, but only when empty, so a value assigned through
        /// AllReports is not replaced.
        /// </summary>
        public ListItemCollection TargetReports
        {
            get
            {
                if (_targetReports == null)
                {
                    Dictionary<ReportInfo, ReportSet> loadedAll;
                    Teltera.AdHoc.Utility.GetReports(out loadedAll, out _targetReports);
                    if (_allReports == null)
                        _allReports = loadedAll;
                }
                return _targetReports;
            }
            set { _targetReports = value; }
        }

        /// <summary>
        /// Mirror of TargetReports: loads on first use and fills the target list from the same call
        /// only if that list is still unset.
        /// </summary>
        public Dictionary<ReportInfo, ReportSet> AllReports
        {
            get
            {
                if (_allReports == null)
                {
                    ListItemCollection loadedTarget;
                    Teltera.AdHoc.Utility.GetReports(out _allReports, out loadedTarget);
                    if (_targetReports == null)
                        _targetReports = loadedTarget;
                }
                return _allReports;
            }
            set { _allReports = value; }
        }
        #region Private Members

        /// <summary>
        /// Backing caches for TargetReports and AllReports; null means not loaded yet.
        /// </summary>
        private ListItemCollection _targetReports;
        private Dictionary<ReportInfo, ReportSet> _allReports;


        #endregion

        /// <summary>
        /// A non-empty posted _TargetReport wins and is stored; otherwise the last assigned value
        /// is kept. For example, with "A" assigned from a stored field and "B" posted, the getter
        /// returns "B" and remembers it. Returns "" when nothing was ever set.
        /// </summary>
        public string TargetReport
        {
            get
            {
                var s = Page.Request.Params.Get(ClientID + "_TargetReport");
                if (!String.IsNullOrEmpty(s))
                    _targetReport = s;
                if (_targetReport == null) return "";
                return (string)_targetReport;
            }
            set { _targetReport = value; }
        }

        /// <summary>
        /// Like TargetReport, but the "..." placeholder is not accepted from the request, and "..."
        /// is returned when nothing is set. A posted "..." therefore cannot replace an assigned
        /// effect.
        /// </summary>
        public string TargetEffect
        {
            get
            {
                var s = Page.Request.Params.Get(ClientID + "_TargetEffect");
                if (!String.IsNullOrEmpty(s) && (s != "..."))
                    _targetEffect = s;
                if (_targetEffect == null) return "...";
                return (string)_targetEffect;
            }
            set { _targetEffect = value; }
        }
        /// <summary>
        /// Typed as object but only hold strings; null means nothing assigned or posted yet.
        /// </summary>
        private object _targetReport;
        private object _targetEffect;

        /// <summary>
        /// Unlike TargetReport, the request is read only while _title is null. After the first
        /// read, or after UpdateControlState assigns a title, the posted _Title0 is no longer
        /// consulted. A missing parameter becomes "".
        /// </summary>
        public string Title
        {
            get
            {
                if (_title == null)
                {
                    var s = Page.Request.Params.Get(ClientID + "_Title0");
                    _title = s ?? "";
                }
                return _title;
            }
            set { _title = value; }
        }
        private string _title;

        #region Override ReportEditorBaseControl

        /// <summary>
        /// Typed view of the base class's InternalItems; the getter cast expects the
        /// FieldCollection created in the constructor.
        /// </summary>
        public FieldCollection Items
        {
            get { return (FieldCollection)InternalItems; }
            set { InternalItems = value; }
        }

        /// <summary>
        /// Names of client-side handlers the base class attaches to the table and field lists, all
        /// in the GC_ function family this control's markup calls.
        /// </summary>
        public override string TableChangedHandler
        {
            get { return "GC_OnTableListChangedHandler"; }
        }

        public override string FieldChangedHandler
        {
            get { return "GC_OnFieldsListChangedHandler"; }
        }

        public override string FieldInitialized
        {
            get { return "GC_OnFieldsListInitialized"; }
        }

        #endregion

        /// <summary>
        /// Read once from _TopCount0; a missing parameter gives -1. The boxed int in _topCount lets
        /// null mean not read yet. A value set by UpdateControlState skips the request entirely.
        /// </summary>
        public int TopCount
        {
            get
            {
                if (_topCount == null)
                {
                    var s = Page.Request.Params.Get(ClientID + "_TopCount0");
                    if (s != null)
                        _topCount = int.Parse(s);
                    else
                        _topCount = -1;
                }
                return (int)_topCount;
            }
            set { _topCount = value; }
        }
        #region Private Members

        /// <summary>
        /// Currency flag: CreateItem sets it from the presence of the posted checkbox, CreateRow's
        /// value row sets it from the field, and CreateContentControls renders it.
        /// </summary>
        private bool _showValueInCurrencyFormat;
        private object _topCount;
        private object _format;
        private object _gaugeStyle;
        private string _redValue;

        #endregion

        /// <summary>
        /// Reads _Format once, then maps it to a format name. "Linear" and "GaugeDashboardLinear"
        /// both give "GaugeDashboardLinear", and the logarithmic pair likewise. Anything else,
        /// including null or a radial style name such as "Radial 2", gives "GaugeDashboard".
        /// </summary>
        public string Format
        {
            get
            {
                if (_format == null)
                {

                    var s = Page.Request.Params.Get(ClientID + "_Format");
                    _format = s;
                }
                if ((string)_format == "GaugeDashboardLinear" || (string)_format == "Linear")
                    return "GaugeDashboardLinear";
                if ((string)_format == "GaugeDashboardLogarithmic" || (string)_format == "Logarithmic")
                    return "GaugeDashboardLogarithmic";
                return "GaugeDashboard";
            }
            set { _format = value; }
        }

        /// <summary>
        /// Reads the same _Format parameter as Format, once. When it equals
        /// StringConsts.GaugeStyleGlass, the posted shape and theme selectors are appended, so a
        /// value X becomes X_shape_theme. With nothing posted or assigned, Linear and Logarithmic
        /// are derived from Format, and any other case falls back to the configured default radial
        /// style name.
        /// </summary>
        public string GaugeStyle
        {
            get
            {
                if (_gaugeStyle == null)
                {

                    var s = Page.Request.Params.Get(ClientID + "_Format");
                    _gaugeStyle = s;

                    if (s == StringConsts.GaugeStyleGlass)
                    {
                        var shape = Page.Request.Params.Get(ClientID + "_ShapeSelector");
                        var theme = Page.Request.Params.Get(ClientID + "_ThemeSelector");
                        _gaugeStyle += "_" + shape;
                        _gaugeStyle += "_" + theme;
                    }
                }
                if (_gaugeStyle == null && Format == "GaugeDashboardLinear")
                    return "Linear";
                if (_gaugeStyle == null && Format == "GaugeDashboardLogarithmic")
                    return "Logarithmic";
                if (_gaugeStyle == null)
                    return AdHocSettings.RadialGaugeDrawerCollection.DefaultRadialGaugeStyleName;
                return (string)_gaugeStyle;
            }
            set { _gaugeStyle = value; }
        }

        #endregion

        #region ReportEditorBaseControl members

        /// <summary>
        /// Builds the Field for one posted row; here rows are numbered 1 to 3 (name, value, sort),
        /// matching CreateRow's 0 to 2. A missing column or the "..." placeholder yields null for
        /// that row.
        /// </summary>
        protected override object CreateItem(int index)
        {
            var requestParameters = Page.Request.Params;
            var indexStr = index.ToString();
            var column = requestParameters.Get(ClientID + "_Column" + indexStr);
            var function = requestParameters.Get(ClientID + "_Function" + indexStr);
            var formatValue = requestParameters.Get(ClientID + "_FormatValue" + indexStr);
            if (string.IsNullOrEmpty(column) || column == "...")
                return null;

            // The current report's detail, if any, is the source for calculated fields referred to
            // by GUID.
            var report = AdHocContext.CurrentReportSet.ExistingDetailOrNull;
            var field = new Field();

            var foundField = false;
            // A calculated field is posted as CalcFieldPrefix plus its GUID. The matching field is
            // cloned with its description and ID attached. If the following field carries an
            // operator, that field goes along as AdditionalFields so the pair stays together. With
            // no report or no GUID match, the code falls through to a plain Field named by the
            // posted text.
            if (column.StartsWith(Filter.CalcFieldPrefix))
            {
                var calcFieldId = column.Substring(Filter.CalcFieldPrefix.Length);

                if (report != null)
                {
                    for (var i = 0; i < report.Fields.Count; ++i)
                    {
                        if (report.Fields[i].GUID == calcFieldId)
                        {
                            column = report.Fields[i].Description;
                            field = (Field)report.Fields[i].Clone();
                            field.CalcDescription = column;
                            field.CalcFieldId = calcFieldId;
                            field.Master = false;
                            if ((i + 1 < report.Fields.Count) && (report.Fields[i + 1].Operator != FieldOperator.None))
                            {
                                field.HasNextOperatedField = true;
                                field.AdditionalFields = new[] { report.Fields[i + 1] };
                            }
                            foundField = true;
                            break;
                        }
                    }
                }
            }
            if (!foundField)
            {
                field = new Field(column);
                field.AggregateFunctionKey = function;
            }

            // Each row index gets its own description, which UpdateReport and UpdateControlState
            // later rely on ("Sort" is hidden, and fields[1] is read as the value field).
            switch (index)
            {
                // Name row: it is grouped whenever the value row (_Function2) has an aggregate
                // other than NONE, so names are grouped while values are aggregated.
                case 1:
                    field.Description = "Name";
                    if (requestParameters.Get(ClientID + "_Function2") != StandardAggregateFunctionKey.NONE)
                        field.GroupBy = true;

                    var column2 = requestParameters.Get(ClientID + "_Column2");
                    // When the value column is a calculated field, the calculated field's own
                    // aggregate decides grouping instead. Grouping applies only when that
                    // aggregate is set, not "none", not NOT_SELECTED, resolvable and non-scalar. A
                    // missing calculated field leaves the earlier decision.
                    if (column2.StartsWith(Filter.CalcFieldPrefix))
                    {
                        var fieldGuid = column2.Substring(Filter.CalcFieldPrefix.Length);
                        var calcField = report != null ? ((IEnumerable<Field>)report.Fields).FirstOrDefault(f => f.GUID == fieldGuid) : null;
                        if (calcField != null)
                        {
                            field.GroupBy =
                                !string.IsNullOrEmpty(calcField.AggregateFunctionKey) &&
                                calcField.HasNoneAggregateFunction == false &&
                                calcField.AggregateFunctionKey != SpecialFunctionKey.NOT_SELECTED &&
                                calcField.AggregateFunction != null &&
                                calcField.AggregateFunction.IsScalar == false;
                        }
                    }

                    // The drill-through target and effect are stored only on the name field;
                    // CreateRow's first row reads them back from there.
                    field.GaugeTargetReport = TargetReport;
                    field.GaugeTargetEffect = TargetEffect;
                    break;
                case 2:
                    FormatValue = formatValue;
                    _showValueInCurrencyFormat = requestParameters.Get(ClientID + "_ShowValuesInCurrencyFormat") != null;
                    if (_showValueInCurrencyFormat)
                        field.GaugeValuesInCurrencyFormat = true;
                    field.Description = "Value";
                    field.FormatString = Format;
                    field.GaugeStyle = GaugeStyle;
                    field.GaugeMin = double.MinValue;
                    field.GaugeMax = double.MaxValue;
                    field.GaugeColor = null;
                    var gaugeMin = requestParameters.Get(ClientID + "_GaugeMin");
                    if (gaugeMin != null)
                    {
                        gaugeMin = gaugeMin.Trim();
                        try
                        {
                            field.GaugeMin = Convert.ToDouble(gaugeMin);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // The color text is parsed by FieldHighlightInfo; if its constructor throws,
                    // the color stays null. A disabled color input (Radial 3) is not posted by
                    // browsers, which also leaves it null.
                    var gaugeColor = requestParameters.Get(ClientID + "_GaugeColor");
                    if (gaugeColor != null)
                    {
                        gaugeColor = gaugeColor.Trim();
                        try
                        {
                            field.GaugeColor = new FieldHighlightInfo(gaugeColor);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    var gaugeMax = requestParameters.Get(ClientID + "_GaugeMax");
                    if (gaugeMax != null)
                    {
                        gaugeMax = gaugeMax.Trim();
                        try
                        {
                            field.GaugeMax = Convert.ToDouble(gaugeMax);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    break;
                case 3:
                    // Sort row: ascending unless the _SortD3 checkbox posts "on", the value
                    // browsers send for a checked box without a value attribute.
                    field.Description = "Sort";
                    field.OrderType = OrderType.ASC;
                    if (requestParameters.Get(ClientID + "_SortD" + indexStr) == "on")
                        field.OrderType = OrderType.DESC;
                    break;
            }
            return field;
        }

        /// <summary>
        /// Renders one editor row into a PlaceHolder; the first row adds a Title/Results row above
        /// it. The column shows "..." with no field or for a restricted report.
        /// </summary>
        protected override Control CreateRow(object o, int index)
        {
            var field = o as Field;

            var ph = new PlaceHolder();
            var tr = new HtmlGenericControl("tr");

            var columnName = field == null || _restrictedReport ? "..." : field.ColumnName;
            ListItemCollection calcFields = null;
            // For a calculated field, the dropdown gets one extra option, labelled
            // "[description](calc)" with the description HTML-encoded and valued prefix plus ID.
            // Selecting it posts the form that CreateItem's calculated-field branch expects.
            if ((field != null) && (string.IsNullOrEmpty(field.CalcFieldId) == false))
            {
                calcFields = new ListItemCollection();
                columnName = string.Format(Filter.CalcFieldPrefix + "{0}", field.CalcFieldId);
                calcFields.Add(new ListItem(string.Format("[{0}](calc)", StringToolkit.XssHtmlEncode(field.CalcDescription)), columnName));
            }

            switch (index)
            {
                // Name row: copies the stored target report and effect into the properties for
                // CreateContentControls. A non-empty posted value still wins in their getters.
                case 0:
                    if (field != null)
                    {
                        TargetReport = field.GaugeTargetReport;
                        TargetEffect = field.GaugeTargetEffect;
                    }
                    var row4 = new HtmlGenericControl("tr");
                    row4.Controls.Add(CreateLabel("", ManagedResources.Instance["Title"]));
                    row4.Controls.Add(CreateEditCell("Title", AdHocSettings.ColumnDropDownWidth, Title, ""));
                    row4.Controls.Add(CreateLabel("Results", ManagedResources.Instance["Results"]));
                    // Results choices are 1 to 12. The -1 that TopCount returns when nothing was
                    // posted or loaded matches none of them.
                    var numbers = new ListItemCollection();
                    for (int i = 1; i <= 12; i++)
                        numbers.Add(i.ToString());
                    row4.Controls.Add(CreateSelectCell("TopCount", Unit.Empty, TopCount.ToString(), "", "", numbers));
                    ph.Controls.Add(row4);

                    tr.Controls.Add(CreateLabel("GCLabel", ManagedResources.Instance["Name"]));
                    tr.Controls.Add(CreateSelectCell("Column", AdHocSettings.ColumnDropDownWidth, columnName, "javascript:GC_OnColumnChangedHandler(this)", "", calcFields));
                    tr.Controls.Add(CreateHidableTextCell(ManagedResources.Instance["Function"], "1", true));
                    tr.Controls.Add(CreateHidableSelectCell("Function", AdHocSettings.FunctionDropDownWidth,
                                                            field == null ? StandardAggregateFunctionKey.NONE : field.AggregateFunctionKey,
                                                            "1", null, true));
                    break;

                case 1:
                    // Value row: restores the currency flag and the gauge input texts. The format
                    // dropdown shows the control-level FormatValue, not a value from the field,
                    // and "{0}" when there is no field.
                    _showValueInCurrencyFormat = field == null ? false : field.GaugeValuesInCurrencyFormat;

                    tr.Controls.Add(CreateLabel("GCLabel", ManagedResources.Instance["Value"]));
                    tr.Controls.Add(CreateSelectCell("Column", AdHocSettings.ColumnDropDownWidth, columnName, "javascript:GC_OnColumnChangedHandler(this)", "", calcFields));
                    tr.Controls.Add(CreateHidableTextCell(ManagedResources.Instance["Function"], "1", false));
                    tr.Controls.Add(CreateHidableSelectCell("Function", AdHocSettings.FunctionDropDownWidth,
                                                            field == null ? StandardAggregateFunctionKey.NONE : field.AggregateFunctionKey,
                                                            "1", "GC_OnAggregateFunctionChanged(event,'" + ClientID + "');", false));
                    tr.Controls.Add(CreateHidableTextCell(ManagedResources.Instance["Format"], "1", false));
                    tr.Controls.Add(CreateHidableSelectCell("FormatValue", AdHocSettings.FormatDropDownWidth,
                                                            field == null ? "{0}" : FormatValue,
                                                            "1", null, false));

                    // The markers become empty text, so an unset minimum shows a blank box. For
                    // example, GaugeMin 0 shows "0", while double.MinValue shows "".
                    if (field != null && field.GaugeMin != double.MinValue)
                        _sGaugeMin = Convert.ToString(field.GaugeMin);
                    else
                        _sGaugeMin = "";

                    // Without a stored color, the input is pre-filled with a two-stop gradient
                    // from 0% to 100%.
                    if (field != null && field.GaugeColor != null)
                        _sGaugeColor = field.GaugeColor.HighlightDescription;
                    else
                        _sGaugeColor = "0%:CornflowerBlue;100%:AliceBlue";

                    if (field != null && field.GaugeMax != double.MaxValue)
                        _sGaugeMax = Convert.ToString(field.GaugeMax);
                    else
                        _sGaugeMax = "";

                    break;
                // Sort row: the descending checkbox is ticked only for a stored field ordered
                // DESC.
                case 2:
                    tr.Controls.Add(CreateLabel("GCLabel", ManagedResources.Instance["Sort"]));
                    tr.Controls.Add(CreateSelectCell("Column", AdHocSettings.ColumnDropDownWidth, columnName, "javascript:GC_OnColumnChangedHandler(this)", "", calcFields));
                    tr.Controls.Add(CreateHidableTextCell(ManagedResources.Instance["Function"], "1", false));
                    tr.Controls.Add(CreateHidableSelectCell("Function", AdHocSettings.FunctionDropDownWidth,
                                                            field == null ? StandardAggregateFunctionKey.NONE : field.AggregateFunctionKey,
                                                            "1", null, false));
                    tr.Controls.Add(CreateLabel("GCLabel1", ManagedResources.Instance["SortD"]));
                    tr.Controls.Add(CreateCheckboxCell("SortD", field != null && field.OrderType == OrderType.DESC, ""));
                    break;
            }
            ph.Controls.Add(tr);
            return ph;
        }

        /// <summary>
        /// KPILow, KPIHigh and AutoUpdate all re-read the request on every get. A non-empty posted
        /// value replaces the stored one, and ?? "" covers a null assigned through the setter.
        /// </summary>
        public string KPILow
        {
            get
            {
                var s = Page.Request.Params.Get(ClientID + "_KPILow");
                if (!String.IsNullOrEmpty(s))
                    _sKPILow = s;
                return _sKPILow ?? "";
            }
            set { _sKPILow = value; }
        }

        public string KPIHigh
        {
            get
            {
                var s = Page.Request.Params.Get(ClientID + "_KPIHigh");
                if (!String.IsNullOrEmpty(s))
                    _sKPIHigh = s;
                return _sKPIHigh ?? "";
            }
            set { _sKPIHigh = value; }
        }

        public string AutoUpdate
        {
            get
            {
                var s = Page.Request.Params.Get(ClientID + "_AutoUpdate");
                if (!String.IsNullOrEmpty(s))
                    _sAutoUpdate = s;
                return _sAutoUpdate ?? "";
            }
            set { _sAutoUpdate = value; }
        }

        /// <summary>
        /// Reads _RedValue only on postback, so on a first load it returns whatever
        /// UpdateControlState assigned, possibly null. The radio rendering treats any value other
        /// than "Low" or "High" as "Hide".
        /// </summary>
        public string RedValue
        {
            get
            {
                var isPostBack = Utility.PageIsPostBack(Page);
                if (isPostBack)
                {
                    var s = Page.Request.Params.Get(ClientID + "_RedValue");
                    if (!String.IsNullOrEmpty(s))
                        _redValue = s;
                }
                return _redValue;
            }
            set { _redValue = value; }
        }

        /// <summary>
        /// Appends the gauge settings table after the base content: minimum and maximum, color,
        /// style radios, animated-gauge options, the currency checkbox and the target report/effect
        /// pair. Inputs are named through CreateNameAttribute so they post under the keys the
        /// properties read.
        /// </summary>
        protected override void CreateContentControls()
        {
            base.CreateContentControls();

            var divTable = new HtmlGenericControl("table");
            var divTr = new HtmlGenericControl("tr");
            divTable.Controls.Add(divTr);
            var div1 = new HtmlGenericControl("td");
            divTr.Controls.Add(div1);
            div1.Controls.Add(new LiteralControl(ManagedResources.Instance["Minimum"]));
            div1 = new HtmlGenericControl("td");
            divTr.Controls.Add(div1);
            div1.Controls.Add(new LiteralControl(string.Format("<input {0} {2} value ='{1}' />", CreateNameAttribute("GaugeMin"), _sGaugeMin, CreateWidthAttribute(Teltera.AdHoc.AdHocSettings.FunctionDropDownWidth))));
            div1 = new HtmlGenericControl("td");
            divTr.Controls.Add(div1);
            div1.Controls.Add(new LiteralControl(ManagedResources.Instance["Maximum"]));
            div1 = new HtmlGenericControl("td");
            divTr.Controls.Add(div1);
            div1.Controls.Add(new LiteralControl(string.Format("<input {0} {2} value ='{1}' />", CreateNameAttribute("GaugeMax"), _sGaugeMax, CreateWidthAttribute(Teltera.AdHoc.AdHocSettings.FunctionDropDownWidth))));

            divTr = new HtmlGenericControl("tr");
            divTr.Attributes["class"] = "gaugeColorSelector";
            div1 = new HtmlGenericControl("td");
            divTr.Controls.Add(div1);
            div1.Controls.Add(new LiteralControl(ManagedResources.Instance["Color"]));
            div1 = new HtmlGenericControl("td");
            divTr.Controls.Add(div1);
            // The color input is disabled for "Radial 3", the style whose radio uses the
            // AnimatedHalfCircle label and GC_AnimateClicked.
            var disabled = "";
            if (GaugeStyle == "Radial 3")
                disabled = "disabled";
            div1.Controls.Add(new LiteralControl(string.Format("<input {0} {2} value ='{1}' {3}/>", CreateNameAttribute("GaugeColor"), HttpUtility.HtmlEncode(_sGaugeColor), CreateWidthAttribute(new Unit("388px")), disabled)));
            div1.Attributes["colspan"] = "3";

            divTable.Controls.Add(divTr);

            divTr = new HtmlGenericControl("tr");
            divTable.Controls.Add(divTr);
            div1 = new HtmlGenericControl("td");
            div1.Attributes.Add("colspan", "4");
            divTr.Controls.Add(div1);
            var divTable2 = new HtmlGenericControl("table");
            div1.Controls.Add(divTable2);

            divTr = new HtmlGenericControl("tr");
            divTable2.Controls.Add(divTr);
            div1 = new HtmlGenericControl("td");
            divTr.Controls.Add(div1);
            div1.Controls.Add(new LiteralControl(ManagedResources.Instance["GaugeStyle"]));
            div1 = new HtmlGenericControl("td");
            divTr.Controls.Add(div1);
            // With no configured GaugeStyles, five fixed radios share the Format name, so the
            // choice posts as _Format for both Format and GaugeStyle. A radio is checked only when
            // both properties agree. For "Radial 2", Format maps to "GaugeDashboard" and
            // GaugeStyle returns "Radial 2", so that radio is checked.
            if ((AdHocSettings.GaugeStyles == null) || (AdHocSettings.GaugeStyles.Length == 0))
            {
                div1.Controls.Add(new LiteralControl(string.Format("<nobr><input type=radio onClick='GC_OtherClicked(this)' style='border:none' {1} {2} value = '{3}'/>&nbsp;{0}</nobr>", ManagedResources.Instance["Radial"],
                                                                   CreateNameAttribute("Format"), (Format == "GaugeDashboard" && GaugeStyle == "Radial 1") ? "checked" : "", "Radial 1")));
                div1 = new HtmlGenericControl("td");
                divTr.Controls.Add(div1);
                div1.Controls.Add(new LiteralControl(string.Format("<nobr><input type=radio onClick='GC_OtherClicked(this)' style='border:none' {1} {2} value = '{3}'/>&nbsp;{0}</nobr>", ManagedResources.Instance["Radial"] + " 2",
                                                                   CreateNameAttribute("Format"), (Format == "GaugeDashboard" && GaugeStyle == "Radial 2") ? "checked" : "", "Radial 2")));
                div1 = new HtmlGenericControl("td");
                divTr.Controls.Add(div1);
                div1.Controls.Add(new LiteralControl(string.Format("<nobr><input type=radio onClick='GC_AnimateClicked(this)' style='border:none' {1} {2} value = '{3}'/>&nbsp;{0}</nobr>",
                    ManagedResources.Instance["AnimatedHalfCircle"],
                    CreateNameAttribute("Format"),
                    (Format == "GaugeDashboard" && GaugeStyle == "Radial 3") ? "checked" : "", "Radial 3")));
                div1 = new HtmlGenericControl("td");
                divTr.Controls.Add(div1);
                div1.Controls.Add(new LiteralControl(string.Format("<nobr><input type=radio onClick='GC_OtherClicked(this)' style='border:none' {1} {2} value = '{3}'/>&nbsp;{0}</nobr>", ManagedResources.Instance["Linear"],
                                                                   CreateNameAttribute("Format"), Format == "GaugeDashboardLinear" && GaugeStyle == "Linear" ? "checked" : "", "Linear")));
                div1 = new HtmlGenericControl("td");
                divTr.Controls.Add(div1);
                div1.Controls.Add(new LiteralControl(string.Format("<nobr><input type=radio onClick='GC_OtherClicked(this)' style='border:none' {1} {2} value = '{3}'/>&nbsp;{0}</nobr>", ManagedResources.Instance["Logarithmic"],
                                                                   CreateNameAttribute("Format"), Format == "GaugeDashboardLogarithmic" && GaugeStyle == "Logarithmic" ? "checked" : "", "Logarithmic")));

                // The four animated-gauge rows are rendered for every style but styled
                // display:none unless Radial 3 is selected. Their inputs are still submitted with
                // the form.
                var isAnimated = GaugeStyle == "Radial 3";
                var isAnimatedStr = isAnimated ? "" : "display: none;";

                divTr = new HtmlGenericControl("tr");
                divTr.Attributes["style"] = isAnimatedStr;
                divTr.Attributes["class"] = "animateGaugePropertyes";
                divTable2.Controls.Add(divTr);
                div1 = new HtmlGenericControl("td");
                divTr.Controls.Add(div1);
                div1.Controls.Add(new LiteralControl(ManagedResources.Instance["KpiLow"]));
                div1 = new HtmlGenericControl("td");
                divTr.Controls.Add(div1);
                div1.Attributes.Add("colspan", "2");
                div1.Controls.Add(new LiteralControl(string.Format("<input {0} value ='{1}' />", CreateNameAttribute("KPILow"), HttpUtility.HtmlEncode(KPILow))));

                divTr = new HtmlGenericControl("tr");
                divTr.Attributes["class"] = "animateGaugePropertyes";
                divTr.Attributes["style"] = isAnimatedStr;
                divTable2.Controls.Add(divTr);
                div1 = new HtmlGenericControl("td");
                divTr.Controls.Add(div1);
                div1.Controls.Add(new LiteralControl(ManagedResources.Instance["KpiHigh"]));
                div1 = new HtmlGenericControl("td");
                divTr.Controls.Add(div1);
                div1.Attributes.Add("colspan", "2");
                div1.Controls.Add(new LiteralControl(string.Format("<input {0} value ='{1}' />", CreateNameAttribute("KPIHigh"), HttpUtility.HtmlEncode(KPIHigh))));

                divTr = new HtmlGenericControl("tr");
                divTr.Attributes["class"] = "animateGaugePropertyes";
                divTr.Attributes["style"] = isAnimatedStr;
                divTable2.Controls.Add(divTr);
                div1 = new HtmlGenericControl("td");
                divTr.Controls.Add(div1);
                div1.Controls.Add(new LiteralControl(ManagedResources.Instance["Update"]));
                div1 = new HtmlGenericControl("td");
                divTr.Controls.Add(div1);
                div1.Attributes.Add("colspan", "2");
                div1.Controls.Add(new LiteralControl(string.Format("<input {0} value ='{1}' />", CreateNameAttribute("AutoUpdate"), HttpUtility.HtmlEncode(AutoUpdate))));
                div1 = new HtmlGenericControl("td");
                divTr.Controls.Add(div1);
                div1.Controls.Add(new LiteralControl(ManagedResources.Instance["SecondsShort"]));

                divTr = new HtmlGenericControl("tr");
                divTr.Attributes["class"] = "animateGaugePropertyes";
                divTr.Attributes["style"] = isAnimatedStr;
                divTable2.Controls.Add(divTr);
                div1 = new HtmlGenericControl("td");
                divTr.Controls.Add(div1);
                div1.Controls.Add(new LiteralControl(ManagedResources.Instance["RedValues"]));
                div1 = new HtmlGenericControl("td");
                divTr.Controls.Add(div1);
                // Three RedValue radios; "Hide" is checked for any value other than Low or High,
                // including null.
                div1.Controls.Add(new LiteralControl(string.Format("<nobr><input type=radio style='border:none' {1} {2} value = '{3}'/>&nbsp;{0}</nobr>", ManagedResources.Instance["Hide"],
                    CreateNameAttribute("RedValue"),
                    RedValue != "Low" && RedValue != "High" ? "checked" : "", "Hide")));
                div1 = new HtmlGenericControl("td");
                divTr.Controls.Add(div1);
                div1.Controls.Add(new LiteralControl(string.Format("<nobr><input type=radio style='border:none' {1} {2} value = '{3}'/>&nbsp;{0}</nobr>", ManagedResources.Instance["Low"],
                    CreateNameAttribute("RedValue"),
                    RedValue == "Low" ? "checked" : "", "Low")));
                div1 = new HtmlGenericControl("td");
                divTr.Controls.Add(div1);
                div1.Controls.Add(new LiteralControl(string.Format("<nobr><input type=radio style='border:none' {1} {2} value = '{3}'/>&nbsp;{0}</nobr>", ManagedResources.Instance["High"],
                    CreateNameAttribute("RedValue"),
                    RedValue == "High" ? "checked" : "", "High")));
            }
            else
            {
                // With configured styles, one radio is rendered per style name, with that name as
                // its value. It is checked by GaugeStyle alone, and no KPI, update or red-value
                // inputs are rendered.
                foreach (var style in AdHocSettings.GaugeStyles)
                {
                    div1.Controls.Add(new LiteralControl(string.Format("<nobr><input type=radio style='border:none' {1} {2} value = '{3}'/>&nbsp;{0}</nobr>", style,
                                                                       CreateNameAttribute("Format"), GaugeStyle == style ? "checked" : "", style)));
                }
            }

            // The currency checkbox appears only when the setting is on. CreateItem treats any
            // posted value under its name as checked.
            if (AdHocSettings.ShowValuesInCurrencyFormat)
            {
                divTable.Controls.Add(divTr = new HtmlGenericControl("tr"));
                divTr.Controls.Add(div1 = new HtmlGenericControl("td"));
                div1.Attributes["colspan"] = "2";
                div1.Controls.Add(CreateCheckbox("ShowValuesInCurrencyFormat", _showValueInCurrencyFormat, ""));
                div1.Controls.Add(new LiteralControl(ManagedResources.Instance["ShowValuesInCurrencyFormat"]));
            }

            divTable.Controls.Add(divTr = new HtmlGenericControl("tr"));

            divTr.Controls.Add(div1 = new HtmlGenericControl("td"));
            div1.Attributes["colspan"] = "2";
            div1.Controls.Add(new LiteralControl("&nbsp;"));

            // The target-report select is built by hand with encoded option values and texts.
            // found becomes true only when a non-empty option value equals TargetReport, so a
            // matching empty "none" option does not count.
            var fieldName = ClientID + "_TargetReport";
            var fieldValue = TargetReport;
            var sb = new StringBuilder(string.Format("<select {1}{2} name={0}>", fieldName, "onchange='javascript:GC_TargetReportChanged(this);'", CreateWidthAttribute(AdHocSettings.ColumnDropDownWidth)));
            var found = false;
            if (TargetReports != null)
            {
                foreach (ListItem item in TargetReports)
                {
                    sb.AppendFormat("<option value=\"{0}\" {1}>{2}</option>", HttpUtility.HtmlEncode(item.Value), item.Value == fieldValue ? "selected" : "", HttpUtility.HtmlEncode(item.Text));
                    if (string.IsNullOrEmpty(item.Value) == false)
                        found |= (item.Value == fieldValue);
                }
            }
            sb.Append("</select>");

            // Effect options come from MapSettings.EffectTypes; the three known effects get
            // localized labels and any other is shown by its own name.
            var effectValue = TargetEffect;
            var effectItems = new ListItemCollection();
            foreach (var effect in MapSettings.EffectTypes)
            {
                string text;
                switch (effect)
                {
                    case "PopUp":
                        text = ManagedResources.Instance["Popup"];
                        break;
                    case "Link":
                        text = ManagedResources.Instance["Link"];
                        break;
                    case "Hover":
                        text = ManagedResources.Instance["Hover"];
                        break;
                    default:
                        text = effect;
                        break;
                }
                var item = new ListItem(text, effect);
                if (effectValue == effect)
                    item.Selected = true;
                effectItems.Add(item);
            }

            var literalControl = new LiteralControl(sb.ToString());
            var effectsControl = CreateSelect("TargetEffect", new Unit("183px"), TargetEffect, null, null, effectItems, true);
            var tableRow = new HtmlTableRow();
            HtmlTableCell cell;
            tableRow.Cells.Add(cell = new HtmlTableCell());
            cell.Controls.Add(new LiteralControl(ManagedResources.Instance["TargetReport"]));
            tableRow.Cells.Add(cell = new HtmlTableCell());
            cell.Controls.Add(literalControl);
            tableRow.Cells.Add(cell = new HtmlTableCell());
            cell.Controls.Add(new LiteralControl(ManagedResources.Instance["Effect"]));

            // Without a selected target report, the Effect label cell and the effect select cell
            // are hidden with visibility, which keeps their space in the layout.
            if (found == false)
                cell.Style["visibility"] = "hidden";
            tableRow.Cells.Add(cell = new HtmlTableCell());
            cell.Controls.Add(effectsControl);
            if (found == false)
                cell.Style["visibility"] = "hidden";

            divTable.Controls.Add(tableRow);
            Content.Controls.Add(divTable);
        }

        protected override void RegisterClientScripts()
        {
            base.RegisterClientScripts();
            // Registers the GaugeControl client script that provides the GC_ functions named in
            // this markup.
            Teltera.AdHoc.Utility.RegisterResponseServerScript("GaugeControl");
        }

        protected override void CreateInitClientScripts()
        {
            // Starts the client side with ClientID, the prefix of every input name rendered here.
            Content.Controls.Add(new LiteralControl(string.Format("<script type='text/javascript' language='JavaScript'> GC_Init('{0}'); </script>", ClientID)));
        }

        /// <summary>
        /// The sort field only orders rows and is made invisible before the base update. The report
        /// is then set up as inverted, with the value format, top count and title. ChartProperties
        /// is cleared and refilled with the four keys UpdateControlState reads back.
        /// </summary>
        protected override void UpdateReport(Report report)
        {
            foreach (var field in report.Fields)
            {
                if (field.Description == "Sort")
                    field.Visible = false;
            }
            base.UpdateReport(report);
            report.Invert = true;
            report.GaugeValueFormatString = FormatValue;
            report.Top = TopCount;
            report.Title = Title;
            // Top becomes 4 when report.CombinedTop is negative, for example after the -1 TopCount
            // gives when no Results value was posted.
            if (report.CombinedTop < 0)
                report.Top = 4;
            report.ColumnsLimit = 4;
            report.ChartProperties.Clear();
            report.ChartProperties.Add("KPILow", KPILow);
            report.ChartProperties.Add("KPIHigh", KPIHigh);
            report.ChartProperties.Add("AutoUpdate", AutoUpdate);
            report.ChartProperties.Add("RedValue", RedValue);
        }

        /// <summary>
        /// Reverse of UpdateReport: loads a stored report into the control's properties before
        /// rendering. Assigning Title, TopCount, Format and GaugeStyle here means their getters no
        /// longer read the request.
        /// </summary>
        protected override void UpdateControlState(Report report)
        {
            base.UpdateControlState(report);
            var hiddenColumnsLower = AdHocSettings.HiddenColumnsLower;
            // Any field whose DbColumn is in the hidden-columns table marks the report as
            // restricted, hiding column names in CreateRow.
            foreach (var field in report.Fields)
            {
                if (Utility.HashtableContainsColumnKey(hiddenColumnsLower, field.DbColumn))
                    _restrictedReport = true;
            }

            FormatValue = report.GaugeValueFormatString;
            TopCount = report.Top;
            Title = report.Title;

            // Missing or empty chart properties become "", and RedValue becomes "Hide". Because
            // these getters re-read the request, a non-empty posted value still overrides them on
            // a postback.
            KPILow = (string)report.ChartProperties["KPILow"];
            if (string.IsNullOrEmpty(KPILow))
                KPILow = "";
            KPIHigh = (string)report.ChartProperties["KPIHigh"];
            if (string.IsNullOrEmpty(KPIHigh))
                KPIHigh = "";
            AutoUpdate = (string)report.ChartProperties["AutoUpdate"];
            if (string.IsNullOrEmpty(AutoUpdate))
                AutoUpdate = "";
            RedValue = (string)report.ChartProperties["RedValue"];
            if (string.IsNullOrEmpty(RedValue))
                RedValue = "Hide";


            // fields[1] is taken as the value field, whose FormatString and GaugeStyle CreateItem
            // set. With fewer than two fields, both properties keep resolving from the request or
            // their defaults.
            var fields = report.Fields;
            if (fields.Count > 1)
            {
                Format = fields[1].FormatString;
                GaugeStyle = fields[1].GaugeStyle;
            }
        }
        #endregion
    }
}
