/*
 * Builds and reads back the chart step of a report designer: it renders a chart type selector, a
 * per-slot field grid, optional visualization choices and per-chart property tables, and it copies
 * posted values into a Report. When rendering, UpdateControlState loads the report's chart type,
 * top count and title into this control, and CreateContentControls then emits HTML plus a script
 * that describes every visible chart type to the client-side handlers. On postback, CreateItem
 * rebuilds one Field per posted row, and UpdateReport writes the chart type, visualization, top
 * count, title and chart properties back to the report. Control names are built from ClientID with
 * fixed suffixes, and the read side uses the same suffixes to find posted values. For example,
 * GetUniqueId's ClientID_chartType_key is the name UpdateReport later reads.
 */
namespace Teltera.Web.UI
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Data;
    using System.Linq;
    using System.Text;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using System.Xml.XPath;

    using Teltera.AdHoc;
    using License = Teltera.AdHoc.License;
    using Teltera.AdHoc.Database;
    using Teltera.AdHoc.Toolkits;

    /// <summary>
    /// Editor control for a report's chart settings, built on the base report editor. Its items are
    /// Field objects, one per chart slot.
    /// </summary>
    [ToolboxItem(false)]
    public class ChartControl : ReportEditorBaseControl
    {
        /// <summary>
        /// Chart type key that is posted from the ChartTypeSelect dropdown or loaded from the
        /// report. It is used as a key into AdHocSettings.Charts.
        /// </summary>
        private string _chartType = "";

        /// <summary>
        /// Value of the checked visualization radio, in the form category#name.
        /// </summary>
        private string _visType = "";

        /// <summary>
        /// Set when any report field uses a hidden column. CreateRow then shows "..." instead of
        /// the real column, and UpdateControlState clears ChartType.
        /// </summary>
        private bool _restrictedReport;
        private string _title;

        /// <summary>
        /// Boxed so that null can mean the value has not been read from the request yet. Once set,
        /// the value is an int.
        /// </summary>
        private object _topCount;

        #region Public Properties

        /// <summary>
        /// Lazily read from the posted ClientID_Title parameter, and an empty string when nothing
        /// is posted. After the first read or an explicit set, the request is not consulted again.
        /// </summary>
        public string Title
        {
            get
            {
                if (_title == null)
                {
                    string s = Page.Request.Params.Get(ClientID + "_Title");
                    _title = s ?? "";
                }

                return _title;
            }

            set
            {
                _title = value;
            }
        }

        public string ChartType
        { 
            get
            {
                return _chartType;
            }

            set
            {
                _chartType = value;
            }
        }

        public string VisType
        {
            get
            {
                return _visType;
            }

            set
            {
                _visType = value;
            }
        }

        /// <summary>
        /// Hides the base Items property and exposes InternalItems as the FieldCollection that the
        /// constructor installs.
        /// </summary>
        public new FieldCollection Items 
        {
            get
            {
                return (FieldCollection) InternalItems;
            }

            set
            {
                InternalItems = value;
            }
        }

        #endregion

        #region ReportEditorBaseControl pure methods implementation

        /// <summary>
        /// Name of the client-side JavaScript function that this editor gives the base control for
        /// table-list changes.
        /// </summary>
        public override string TableChangedHandler
        {
            get
            {
                return "teltera.pages.designer.ChartTableList_OnChange";
            }
        }

        public override string FieldChangedHandler
        {
            get
            {
                return "teltera.pages.designer.ChartFieldList_OnChange";
            }
        }

        public override string FieldInitialized
        {
            get
            {
                return "teltera.pages.designer.ChartFieldList_OnInit";
            }
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Lazily parsed from the posted ClientID_TopCount parameter. A missing value or one that
        /// is not a number makes int.Parse throw, and the catch stores int.MinValue.
        /// CreateContentControls shows any negative value as an empty box, so "abc" posts back as
        /// an empty field.
        /// </summary>
        public int TopCount
        {
            get
            {
                if (_topCount == null)
                {
                    string s = Page.Request.Params.Get(ClientID + "_TopCount");
                    try
                    {
                        _topCount = int.Parse(s);
                    }
                    catch
                    {
                        _topCount = int.MinValue;
                    }
                }
                return (int)_topCount;
            }

            set
            {
                _topCount = value;
            }
        }

        #endregion

        public ChartControl()
        {
            // InternalItems must be a FieldCollection before Items is read, because the Items
            // getter casts it.
            InternalItems = new FieldCollection();
            // The base control is told not to create its extra row for this editor.
            CreateExtraRow = false;
        }

        #region Public Create Methods

        /// <summary>
        /// Builds ClientID_chartId_key, for example ctl1_Bar_Stacked. UpdateReport reads posted
        /// chart properties under this same pattern, and CreateChartTypeJsVariables passes these
        /// names to the client.
        /// </summary>
        internal string GetUniqueId(string chartId, string key)
        {
            return ClientID + "_" + chartId + "_" + key;
        }

        #endregion

        #region Private Static Methods

        /// <summary>
        /// Resource lookup by chart name that falls back to the raw name when no localized text
        /// exists.
        /// </summary>
        private static string ChartResourceName(string chartname)
        {
            return ManagedResources.Instance[chartname] ?? chartname;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Get visualization local depend on culture
        /// </summary>
        /// <param name="visCategory"></param>
        /// <returns></returns>
        private string GetInternational(string visCategory)
        {
            // Spaces are removed to form the resource key, so a category "Line Charts" is looked
            // up as "LineCharts". An empty result or any exception falls back to the original
            // text.
            try {
                string resultLocalized = ManagedResources.Instance[visCategory.Replace(" ", "")];
                return string.IsNullOrEmpty(resultLocalized) ? visCategory : resultLocalized;
            } catch (Exception) {
                return visCategory;
            }
        }

        /// <summary>
        /// Renders one label/editor table row for each property of a chart, filled with the
        /// report's current values. It is called once per chart type from CreateContentControls.
        /// </summary>
        private Control CreateChartPropertiesControl(string chartId, Chart chart)
        {
            Report report = AdHocContext.CurrentReportSet[ReportName];

            HtmlTable table = new HtmlTable();
            table.CellPadding = 0;

            HtmlTableRow row;
            HtmlTableCell cell;

            // Ends true only if some non-null report field has the Separator description, because
            // the loop stops at the first match and otherwise keeps overwriting the flag.
            bool useSeparator = false;
            foreach (Field f in report.Fields)
            {
                if (f != null)
                {
                    useSeparator = f.Description == ChartField.Separator;
                    if (useSeparator)
                    {
                        break;
                    }
                }
            }

            // Properties that are switched off in AdHocSettings are skipped entirely, so they get
            // no row and no posted value.
            foreach (string key in chart.Properties.AllKeys)
            {
                if (key == "Stacked" && !AdHocSettings.AllowStackedBarChart)
                {
                    continue;
                }

                if (key == "Horizontal" && !AdHocSettings.AllowHorizontalBarChart)
                {
                    continue;
                }

                if (key == "ShowValuesInCurrencyFormat" && !AdHocSettings.ShowValuesInCurrencyFormat)
                {
                    continue;
                }

                if (key == "ShowLegend" && !AdHocSettings.ShowChartLegend)
                {
                    continue;
                }

                ChartProperty chartProperty = chart.Properties[key];
                // The editor's id matches the name that UpdateReport reads for this chart type and
                // key.
                string uniqueId = GetUniqueId(chartId, key);

                object value = chart.GetChartProperty(report, key);

                if (key == "Mode")
                {
                    continue;
                }

                // When the report has a separator field, the ShowLegend checkbox is enabled
                // explicitly.
                if (key == "ShowLegend" && useSeparator)
                {
                    ((CheckBoxChartProperty) chartProperty).Disabled = false;
                }

                table.Rows.Add(row = new HtmlTableRow());
                // Hidden properties still get a row so their input is posted; only the display is
                // suppressed.
                if (chartProperty.Hidden)
                {
                    row.Style.Add("display", "none");
                }

                row.Cells.Add(cell = new HtmlTableCell());
                cell.Controls.Add(new LiteralControl(chartProperty.Label));

                row.Cells.Add(cell = new HtmlTableCell());
                // Target-report properties need the control's TargetReports list to render their
                // choices.
                if (chartProperty is TargetReportChartProperty)
                {
                    cell.Controls.Add(((TargetReportChartProperty)chartProperty).Render(uniqueId, value, TargetReports));
                }
                else
                {
                    cell.Controls.Add(chartProperty.Render(uniqueId, value));
                }

                // An empty target report or the "..." placeholder hides the Effect property.
                // Because rows are rendered in key order, this only affects Effect rows rendered
                // after this point.
                if (key == "TargetReport")
                {
                    bool isTargetReportEmpty = ((string)value == "" || (string)value == "...");
                    if (chart.Properties.Contains("Effect") && chart.Properties["Effect"] != null)
                    {
                        chart.Properties["Effect"].Hidden = isTargetReportEmpty;
                    }
                }
            }

            return table;
        }

        /// <summary>
        /// Rebuilds the Field for grid row index from posted values named
        /// ClientID_&lt;name&gt;&lt;index&gt;. It returns null for an empty column, an unknown
        /// chart type, or an index beyond the chart's item slots.
        /// </summary>
        protected override object CreateItem(int index)
        {
            NameValueCollection form = Page.Request.Params;

            string idx = index.ToString();

            string column = form.Get(ClientID + "_Column" + idx);
            string function = form.Get(ClientID + "_Function" + idx);

            // NONE is replaced by GROUP except when this is row 0 and Column1 holds a calculated
            // field. In that case row 0 may keep NONE; for example, with index 1 and function
            // NONE, the function becomes GROUP.
            if (index != 0 || form.Get(ClientID + "_Column1") == null || !form.Get(ClientID + "_Column1").StartsWith(Filter.CalcFieldPrefix))
            {
                if (function == StandardAggregateFunctionKey.NONE)
                {
                    function = StandardAggregateFunctionKey.GROUP;
                }
            }

            bool orderAsc = form.Get(ClientID + "_OrderAsc" + idx) != null;
            bool orderDesc = form.Get(ClientID + "_OrderDesc" + idx) != null;
            string format = form.Get(ClientID + "_Format" + idx);
            string value = form.Get(ClientID + "_Value" + idx);
            string valueRange = form.Get(ClientID + "_ValueRange" + idx);

            // ChartType and VisType are refreshed from the form on every row, so UpdateReport sees
            // the posted selection.
            ChartType = form.Get(ClientID + "_ChartTypeSelect");
            VisType = form.Get(ClientID + "_visType");

            // "..." is the placeholder shown for no column selected.
            if (string.IsNullOrEmpty(column) || column == "...")
            {
                return null;
            }

            // Create item
            Chart chart = AdHocSettings.Charts[ChartType];
            if (chart == null || index >= chart.Items.Count)
            {
                return null;
            }
            
            // The slot definition supplies the Description that ties this field to its chart role.
            ChartItem chartItem = chart.Items[index];

            Field field = new Field();
            Report report = AdHocContext.CurrentReportSet.ExistingDetailOrNull;
            // Calculated columns arrive as the prefix plus a GUID. The field is copied from the
            // detail report field with that GUID; if none matches, the blank new Field() is kept.
            if (column.StartsWith(Filter.CalcFieldPrefix) && report != null)
            {
                var calcFieldGuid = column.Substring(Filter.CalcFieldPrefix.Length);
                for (var i = 0; i < report.Fields.Count; i++)
                {
                    Field detailField = report.Fields[i];
                    if (detailField.GUID != calcFieldGuid)
                    {
                        continue;
                    }
                    field = new Field(detailField.DbColumn.FullName);
                    field.CalcDescription = detailField.Description;
                    field.CalcFieldId = calcFieldGuid;
                    field.AggregateFunctionKey = detailField.AggregateFunctionKey;
                    break;
                }
            }
            else
            {
                field = new Field(column);
                field.AggregateFunctionKey = function;
            }
            field.Description = chartItem.FieldName;
            field.ValueString = value;

            // If both sort boxes are posted, DESC wins because it is applied last.
            if (orderAsc)
            {
                field.OrderType = OrderType.ASC;
            }
               
            if (orderDesc)
            {
                field.OrderType = OrderType.DESC;
            }               

            field.FormatString = format;

            // The posted range text is wrapped in a FieldRangeValueInfo.
            field.ValueRanges = new FieldRangeValueInfo(valueRange);
            field.ShouldBeFormatted = false;

            // Only Label and Separator slots using one of these grouping functions are marked for
            // formatting. For date-part groupings such as GROUP_BY_QUARTER, the function key
            // itself becomes the format string; GROUP and GROUP_BY_DATE keep the posted format.
            if (chartItem.FieldName.Equals(ChartField.Label, StringComparison.Ordinal) ||
                chartItem.FieldName.Equals(ChartField.Separator, StringComparison.Ordinal))
            {
                var groups = new List<string>(new string[] {
                                                        StandardAggregateFunctionKey.GROUP,
                                                        StandardAggregateFunctionKey.GROUP_BY_DATE,
                                                        StandardAggregateFunctionKey.GROUP_BY_MONTH_NAME,
                                                        StandardAggregateFunctionKey.GROUP_BY_YEAR_AND_MONTH,
                                                        StandardAggregateFunctionKey.GROUP_BY_YEAR_AND_MONTH_NAME,
                                                        StandardAggregateFunctionKey.GROUP_BY_QUARTER,
                                                        StandardAggregateFunctionKey.GROUP_BY_DAY_OF_WEEK,
                                                        StandardAggregateFunctionKey.GROUP_BY_WEEK
                                                    });
                if (groups.Contains(field.AggregateFunctionKey))
                {
                    field.ShouldBeFormatted = true;
                    if (!field.HasAnyOfFunctionKeys(StandardAggregateFunctionKey.GROUP, StandardAggregateFunctionKey.GROUP_BY_DATE))
                    {
                        field.FormatString = field.AggregateFunctionKey;
                    }
                }
            }           

            return field;
        }

        /// <summary>
        /// Renders one grid row for a chart slot: column, function, format, value range, sort
        /// checkboxes and optional advanced cells. A null field gives an empty template row.
        /// </summary>
        protected override  Control CreateRow(object o, int index)
        {
            Field field = o as Field;

            PlaceHolder controls = new PlaceHolder();

            HtmlGenericControl row = new HtmlGenericControl("tr");

            // The column value is ColumnName plus a quote and the alias table when there is one.
            // For example, Orders.Total with alias o becomes Orders.Total'o. A restricted report
            // always shows "...".
            string selectedColumn = field == null || _restrictedReport ? "..." : field.ColumnName + (string.IsNullOrEmpty(field.AliasTable) ? string.Empty : "'" + field.AliasTable);
            ListItemCollection appended = null;
            // Calculated fields are not in the normal column list, so an extra option
            // "[description](calc)" is appended with the prefixed GUID as its value.
            if (field != null && !string.IsNullOrEmpty(field.CalcFieldId))
            {
                appended = new ListItemCollection();
                selectedColumn = string.Format(Filter.CalcFieldPrefix + "{0}", field.CalcFieldId);
                appended.Add(new ListItem(string.Format("[{0}](calc)", field.CalcDescription.XssHtmlEncode()), selectedColumn));
            }
            row.Controls.Add(CreateLabel(ClientID + "_CHCLabel", ManagedResources.Instance["Value"]));
            // Only the row at index 3 gets the ClientID_FieldValue id on its column cell.
            string appendHtml = index == 3 ? "id=\"" + ClientID + "_FieldValue\"" : "";
            var col = CreateSelectCell("Column", AdHocSettings.ColumnDropDownWidth, selectedColumn, "teltera.pages.designer.ChartColumnSelect_OnChange(this)", appendHtml, appended);
            row.Controls.Add(col);
            row.Controls.Add(CreateHidableTextCell(ManagedResources.Instance["Function"], "1"));
            // Calculated fields and empty rows show the NONE function.
            row.Controls.Add(CreateHidableSelectCell("Function", AdHocSettings.FunctionDropDownWidth, field == null || !string.IsNullOrEmpty(field.CalcFieldId) ? StandardAggregateFunctionKey.NONE : field.AggregateFunctionKey, "1", "teltera.pages.designer.ChartFunctionSelect_OnChange(event,'" + ClientID + "');", false));

            Hashtable formatsTable;
            if (field != null)
            {
                // The format list depends on the output type. It starts from the column's SQL
                // type, and a known aggregate output type replaces it. For a calculated field, the
                // detail report's field with the same GUID is used when it exists.
                SqlType type = SqlType.Unknown;

                Field fieldForType = field;

                if (!string.IsNullOrEmpty(field.CalcFieldId))
                {
                    Report report = AdHocContext.CurrentReportSet.ExistingDetailOrNull;
                    if (report != null)
                    {
                        fieldForType = report.Fields.FirstOrDefault(f => f.GUID == field.CalcFieldId) ?? fieldForType;
                    }
                }

                if (fieldForType.DbColumn != null)
                {
                    type = fieldForType.DbColumn.SqlType;
                }

                if (fieldForType.AggregateFunction != null &&
                    fieldForType.AggregateFunction.OutputType != SqlType.Unknown)
                {
                    type = fieldForType.AggregateFunction.OutputType;
                }

                formatsTable = ResponseServer.GetFormatList(type.GetSqlTypeGroup().ToString(), false);
            }
            else
            {
                // With no field, the format dropdown gets a single "..." option under an empty
                // group key.
                formatsTable = new Hashtable();
                ListItemCollection formatItems = new ListItemCollection();
                formatItems.Add(new ListItem("...", "..."));
                formatsTable.Add("", formatItems);
            }

            row.Controls.Add(CreateHidableTextCell(ManagedResources.Instance["Format"], "1"));

            string format = field == null ? "{0}" : field.FormatString;
            const string onChange = "teltera.pages.designer.FormatSelect_OnChange(event, this)";
            row.Controls.Add(CreateSelectCell("Format", AdHocSettings.FormatDropDownWidth, format, onChange, "", formatsTable));

            row.Controls.Add(new LiteralControl(string.Format("<td colspan=\"5\" visibilitymode=\"3\"><div visibilitymode=\"3\" style=\"white-space:nowrap;\">{0}&nbsp;{1}</div></td>",
                ManagedResources.Instance["ValueRanges"], CreateEdit("ValueRange", Unit.Pixel(200), field == null || field.ValueRanges == null ? "" : field.ValueRanges.RangeValueDescription, "").Text)));

            row.Controls.Add(new LiteralControl(string.Format("<td align=\"left\" visibilitymode=\"2\">{0}</td>", CreateHidableText(ManagedResources.Instance["SortA"], "2").Text)));
            bool ascState = field != null && field.OrderType == OrderType.ASC;
            row.Controls.Add(new LiteralControl(string.Format("<td align=\"left\" visibilitymode=\"2\">{0}</td>",
                CreateHidableCheckbox("OrderAsc",
                    ascState,
                    "2",
                    string.Format("teltera.pages.designer.ChartFieldSortCheckbox_OnChange(this, '{0}')", ClientID)).Text)));

            // Reads ID, not ClientID, which is the same name that CreateContentControls registers
            // the hidden field under. SortD, OrderDesc and the advanced cells are hidden unless it
            // is "true".
            bool advancedButtonPressed = Page.Request.Params[ID + "_AdvancedEnabled"] == "true";            
            row.Controls.Add(new LiteralControl(string.Format("<td align=\"left\" visibilitymode=\"2\">{0}</td>", CreateHidableText(ManagedResources.Instance["SortD"], "Advanced_2", !advancedButtonPressed).Text)));
            bool descState = field != null && field.OrderType == OrderType.DESC;
            row.Controls.Add(new LiteralControl(string.Format("<td align=\"left\" visibilitymode=\"2\">{0}</td>",
                CreateHidableCheckbox("OrderDesc",
                    descState,
                    "Advanced_2",
                    string.Format("teltera.pages.designer.ChartFieldSortCheckbox_OnChange(this, '{0}')", ClientID), !advancedButtonPressed).Text)));

            row.Controls.Add(new LiteralControl(string.Format("<td visibilitymode=\"2\" style=\"width:200px;\"></td>")));

            if (AdHocSettingsNew.ShowChartAdvancedFormat)
            {
                row.Controls.Add(CreateHidableTextCell(ManagedResources.Instance["Format"], "Advanced", !advancedButtonPressed));
                row.Controls.Add(CreateHidableSelectCell("Format", AdHocSettings.FormatDropDownWidth, field == null ? "{0}" : field.FormatString, "Advanced", null, !advancedButtonPressed));
            }

            // The value string editor is offered only for the first two slots, indexes 0 and 1.
            if (AdHocSettingsNew.ChartValueString && index < 2)
            {
                row.Controls.Add(CreateHidableTextCell(ManagedResources.Instance["ValueString"], "Advanced", !advancedButtonPressed));
                row.Controls.Add(CreateHidableEditCell("Value", 100, field == null ? " " : field.ValueString, "Advanced", null, !advancedButtonPressed));
            }

            controls.Controls.Add(row);

            return controls;
        }

        /// <summary>
        /// Writes the chart type dropdown: a "..." option with an empty value, then one option per
        /// chart that is not hidden, labeled through ChartResourceName. Its posted name is the one
        /// CreateItem reads.
        /// </summary>
        private void CreateChartTypeSelect(ChartCollection charts)
        {
            StringBuilder chartRadioStuff = new StringBuilder(
                string.Format(@"{0}
				&nbsp;&nbsp;<select id='{1}_ChartTypeSelect' name='{1}_ChartTypeSelect' onchange=""teltera.pages.designer.ChartTypeSelect_OnChange(this, null, '{1}')"">
					<option value='' selected>...</option>", ManagedResources.Instance["ChartType"], ClientID));

            foreach (string key in charts.AllKeys)
            {
                Chart chart = charts[key];
                if (chart.Hidden)
                {
                    continue;
                }

                chartRadioStuff.AppendFormat("<option value='{0}'>{1}</option>", key, ChartResourceName(chart.Name));
            }
            chartRadioStuff.Append("</select>");

            Content.Controls.Add(new LiteralControl(chartRadioStuff.ToString()));
        }

        /// <summary>
        /// Emits a script that fills teltera.pages.designer.context.ChartTypes with each visible
        /// chart's item descriptors, and ChartTypeInfo with the control names of its checkbox
        /// properties. The client handlers take their data from these objects.
        /// </summary>
        private void CreateChartTypeJsVariables(ChartCollection charts)
        {
            var chartTypes = new StringBuilder(@"<script type='text/javascript'> 
				(function (ns) {
					ns.pages = ns.pages || {};
					ns.pages.designer = ns.pages.designer || {};

					ns.pages.designer.context = ns.pages.designer.context || {};

					var context = ns.pages.designer.context;
					context.ChartTypes = ns.getValue(context.ChartTypes, {});
					context.ChartTypeInfo = ns.getValue(context.ChartTypeInfo, {});");

            foreach (string key in charts.AllKeys)
            {
                Chart chart = charts[key];
                if (chart.Hidden)
                {
                    continue;
                }

                bool haveAdvanced = false;
                foreach (ChartItem item in chart.Items)
                {
                    if (item.Advanced)
                    {
                        haveAdvanced = true;
                        break;
                    }
                }

                // haveProperties is true if the chart has properties and is not "Visualization",
                // or if any of its items is advanced.
                chartTypes.AppendFormat(@"
					var chartItems = [];
					context.ChartTypes[{0}] = chartItems;
					chartItems.haveProperties = {1};
					context.ChartTypeInfo[{0}]= {{
						showLegendControlName: {2},
						checkedControlName: {3},
						showAreaControlName: {4},
						showParetoControlName: {5},
						showRightTitleValueControlName: {6}
					}};",
                    key.GetJsString(),
                    ((chart.Properties.Count > 0 && key != "Visualization") | haveAdvanced).GetJsBool(),
                    GetUniqueId(key, "ShowLegend").GetJsString(),
                    GetUniqueId(key, "Stacked").GetJsString(),
                    GetUniqueId(key, "ShadeAreaUnderLine").GetJsString(),
                    GetUniqueId(key, "Pareto").GetJsString(),
                    GetUniqueId(key, "RightValueTitle").GetJsString() 
                    );

                foreach (ChartItem item in chart.Items)
                {
                    // One object per chart item, pushed in slot order so that array positions
                    // match the grid row indexes used by CreateItem.
                    chartTypes.AppendFormat(@"
						var chartItem = new Object();
						chartItem.label = {0};
						chartItem.filter = {1};
						chartItem.functionVisible = {2};
						chartItem.shouldBeSetted = {3};
						chartItem.canBeSorted = {4};
						chartItem.orderType = {5};
						chartItem.advanced = {6};
						chartItem.numericOnly = {7};
						chartItem.defaultAggregateFunction = {8};
						chartItem.defaultAdvancedTypeGroup = {9};
						chartItem.onChange = {10};
						chartItem.onlySimpleFormats = {11};
						chartItem.forbidAutoSelect = {12};
						chartItem.type = {13};
						chartItems.push(chartItem);",
                            item.Label.GetJsString(),
                            item.Filter.GetJsString(),
                            item.FunctionVisible.GetJsBool(),
                            item.ShouldBeSetted.GetJsBool(),
                            item.CanBeSorted.GetJsBool(),
                            item.OrderType.GetJsString(),
                            item.Advanced.GetJsBool(),
                            item.NumericOnly.GetJsBool(),
                            item.DefaultAggregateFunction.GetJsString(),
                            item.DefaultAdvancedTypeGroup.GetJsString(),
                            item.OnClientChange.GetJsFunction(),
                            item.ShouldBeFormatted.GetJsBool(),
                            item.ForbidAutoSelect.GetJsBool(),
                            item.FieldName.GetJsString()
                        );
                }
            }

            chartTypes.Append("})(window.teltera || (window.teltera = {}));</script>");
            Content.Controls.Add(new LiteralControl(chartTypes.ToString()));
        }
        #endregion
       
        #region ReportEditorBaseControl pure methods implementation
        
        /// <summary>
        /// Builds the full editor in page order: type selector and client data, title and top
        /// count, visualizations when licensed, the hidden properties field, the field grid sized
        /// to the chart, and then the advanced properties tables.
        /// </summary>
        protected override void CreateContentControls()
        {
            // Types           
            ChartCollection charts = AdHocSettings.Charts;

            CreateChartTypeSelect(charts);
            CreateChartTypeJsVariables(charts);

            Content.Controls.Add(new LiteralControl("<br/>"));

            // Title and Top
            StringBuilder chartTitleAndCount = new StringBuilder();
            chartTitleAndCount.AppendFormat("<br><table width=500px><tr><td id=\"{0}_ChartTitleLabel\">", ClientID);            
            chartTitleAndCount.Append(ManagedResources.Instance["Title"]);

            chartTitleAndCount.AppendFormat("</td><td id=\"{0}_ChartTitle\">", ClientID);
            chartTitleAndCount.Append(CreateEdit("Title", 400, Title).Text);

            chartTitleAndCount.AppendFormat("</td><td id=\"{0}_ChartRecordsLabel\">", ClientID);            
            chartTitleAndCount.Append(ManagedResources.Instance["ShowTop"]);

            chartTitleAndCount.AppendFormat("</td><td id=\"{0}_ChartRecords\">", ClientID);
            NameValueCollection collection = new NameValueCollection();
            collection.Add("onkeydown", "if (typeof EBC_ValidateNumberInput != 'undefined') EBC_ValidateNumberInput(event);");
            // Negative values, including the int.MinValue used for unparsable input, are shown as
            // an empty box.
            chartTitleAndCount.Append(CreateEdit("TopCount", Unit.Pixel(50), TopCount >= 0 ? TopCount.ToString() : "", collection).Text);

            chartTitleAndCount.Append("</td></tr></table>");

            LiteralControl chartTitleAndCountHtml = new LiteralControl(chartTitleAndCount.ToString());
            Content.Controls.Add(CreateHidableDiv(chartTitleAndCountHtml, "0", true, string.Format("{0}_ChartTitleDiv", ClientID)));
            
            var report = AdHocContext.CurrentReportSet[ReportName];
            // The visualization gallery is rendered only when the license allows it.
            if (License.Current.VisionAllowed)
            {
                StringBuilder visualizations = new StringBuilder();
                int visCount = 0;
                foreach (string visCategory in VisualizationsStorage.GetCategories())
                {
                    visualizations.Append("<h3>" + GetInternational(visCategory) + "</h3>");
                    visualizations.Append("<table><tr>");
                    int rowCount = 0;
                    // Cells wrap at four per row. For example, six visualizations in one category
                    // give a row of four and then a row of two.
                    foreach (string visName in VisualizationsStorage.GetCharts(visCategory)) {
                        Visualization vis = VisualizationsStorage.GetVisualization(visCategory, visName);
                        if (vis != null) {
                            rowCount += 1;
                            if (rowCount > 4) {
                                rowCount = 1;
                                visualizations.Append("</tr><tr>");
                            }
                            // All radios share the name ClientID_visType, which is the value
                            // CreateItem reads into VisType. visCount keeps the ids unique across
                            // categories.
                            string radioId = ClientID + "_visType";
                            string radioName = radioId + "_" + visCount.ToString();
                            string radioValue = visCategory + "#" + visName;
                            string gif = "";
                            if (!string.IsNullOrEmpty(vis.GifUrl)) {
                                gif = " onmouseover='this.src=\"" + vis.GifUrl + "\";' onmouseout='this.src=\"" + vis.ImgUrl + "\";'";
                            }
                            visualizations.AppendFormat("<td align=\"left\" style=\"padding: 5px;\"><label for=\"{2}\"><img style=\"width: 200px; height: 130px; padding: 4px; cursor:pointer; border-width:1px; border-style:solid; border-color:#A0A0A0;\" {0} src=\"{1}\" /></label><br />", gif, vis.ImgUrl, radioName);
                            string radioChecked = "";
                            // Checked when it matches the report's stored resource. The
                            // Uncategorized "Auto Chart" entry is also always rendered checked.
                            if (report.VisualizationResource == radioValue || (visCategory == "Uncategorized" && visName == "Auto Chart")) {
                                radioChecked = " checked=\"checked\"";
                            }
                            visualizations.AppendFormat("<input style=\"cursor:pointer;\" type=\"radio\" id=\"{0}\" name=\"{1}\" {2} value=\"{3}\" /><label style=\"cursor:pointer;\" for=\"{0}\">{4}</label>",
                                radioName,
                                radioId,
                                radioChecked,
                                radioValue,
                                GetInternational(visName)
                            );
                            if (!string.IsNullOrEmpty(vis.DocUrl)) {
                                visualizations.Append("<div style=\"display: inline-block; float: right; cursor: pointer; border-width: 1px; border-style: solid; border-color: #A0A0A0; width: 20px; height: 20px; background: url(" + AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=question.png) 50% 50% no-repeat;\" onclick=\"javascript:window.open('" + vis.DocUrl + "','_blank');\"></div>");
                            }
                            visualizations.Append("</td>");
                            visCount++;
                        }
                    }
                    visualizations.Append("</tr></table><br />");
                }
                Content.Controls.Add(CreateHidableDiv(new LiteralControl(visualizations.ToString()), "0", true, string.Format("{0}_visualizationsDiv", ClientID)));
            }

            // Properties
            HiddenField visualizationProperties = new HiddenField();
            visualizationProperties.ID = string.Format("{0}_visualizationProperties", ClientID);
            Content.Controls.Add(visualizationProperties);

            Content.Controls.Add(new LiteralControl(string.Format("<table id=\"{0}_radio\">", ClientID)));
            PlaceHolder controls = new PlaceHolder();

            HtmlGenericControl row = new HtmlGenericControl("tr");            
            row.Controls.Add(CreateHidableSelectCell("choice", 120, "", "", "", true));            

            controls.Controls.Add(row);
            Content.Controls.Add(controls);
            Content.Controls.Add(new LiteralControl("</table>"));

            // maxRowCount is the largest item count among all charts. The current chart's own
            // count is used unless it is missing or is "Visualization", in which case the maximum
            // is used.
            int maxRowCount = charts.AllKeys.Select(key => charts[key]).Select(chart =>  chart != null && chart.Items != null ? chart.Items.Count : 0).Max();
            Chart currentChart = charts[report.ChartTypeName];            
            int chartRowCount = currentChart != null && currentChart.Name != "Visualization" ? currentChart.Items.Count: maxRowCount;

            // Min and max are set equal, so the grid has a fixed number of rows for the current
            // chart type.
            MinRowCount = chartRowCount;
            
            MaxRowCount = chartRowCount;
            
            RegisterContentChangeHandlers();
            
            RegisterStartupScripts();

            Content.Controls.Add(new LiteralControl(string.Format("<table id=\"{0}\" min={1} max={2} def={3} {4}>", ClientID, MinRowCount, MaxRowCount, DefaultRowCount, ContentTableAttributes)));

            Content.Controls.Add(CreateHeader());

            // The template loop always renders maxRowCount rows. Each row gets the field whose
            // Description equals the current chart's slot name at that index; indexes past the
            // chart's slots get empty rows.
            var fields = InternalItems.Cast<Field>().ToList();

            // Template Rows
            for (int idx = 0; idx < maxRowCount; idx++)
            {
                Field item = fields.FirstOrDefault(f => currentChart != null && idx < currentChart.Items.Count && f.Description == currentChart.Items[idx].FieldName);

                Control control = CreateRow(item, idx);
                if (control != null)
                {
                    Content.Controls.Add(control);
                }
            }

            Content.Controls.Add(new LiteralControl("</table>"));            
            
            // Properties
            if (AdHocSettings.ShowAdvancedChartingButton)
            {
                Content.Controls.Add(new LiteralControl(string.Format("<div id='{0}_PropertiesDiv' chartName=\"{1}\">", ClientID, ReportName)));
                // When nothing is posted, advanced mode starts on if the report has more than two
                // fields and a Separator or LineValue field, or if any non-hidden property of the
                // current chart differs from its default.
                string strAdvanced = Page.Request.Params[ID + "_AdvancedEnabled"];
                bool advancressed;
                if (strAdvanced == null)
                {
                    advancressed = report.Fields.Count > 2 && fields.Any(f => f.Description.Equals(ChartField.Separator) || f.Description.Equals(ChartField.LineValue));
                    if (currentChart != null && !advancressed)
                    {
                        foreach (string key in currentChart.Properties.AllKeys)
                        {
                            ChartProperty chartProperty = currentChart.Properties[key];
                            object value = currentChart.GetChartProperty(report, key);

                            if (chartProperty is HiddenChartProperty || Equals(chartProperty.DefaultValue, value))
                            {
                                continue;
                            }

                            advancressed = true;
                            break;
                        }
                    }
                }
                else
                {
                    advancressed = strAdvanced == "true";
                }

                // Stores the decision so that later postbacks read it instead of recomputing it.
                Utility.RegisterHiddenField(this, ID + "_AdvancedEnabled", advancressed ? "true" : "false");

                Content.Controls.Add(new LiteralControl(string.Format("<table id=\"{0}_Properties\" style='display:{1}' padding=\"0\" spacing=\"0\">", ClientID, advancressed ? "block" : "none")));

                // Every chart type gets a hidden row tagged with its key and containing its
                // property table.
                foreach (string key in charts.AllKeys)
                {
                    Content.Controls.Add(new LiteralControl(string.Format("<tr chartType='{0}' style=\"display: none;\"><td>", key)));
                    Content.Controls.Add(CreateChartPropertiesControl(key, charts[key]));
                    Content.Controls.Add(new LiteralControl("</td></tr>"));
                }
                Content.Controls.Add(new LiteralControl("</table><br>"));
                // The Advanced Properties button is rendered disabled when advanced mode is
                // already on.
                Content.Controls.Add(new LiteralControl(string.Format("<button type='button' {0} onclick=\"teltera.pages.designer.ChartAdvancedPropertiesButton_OnClick(this, '{1}');\">{2}</button>", advancressed ? "disabled" : "", ClientID, ManagedResources.Instance["AdvancedProperties"])));
                Content.Controls.Add(new LiteralControl("</div>"));
            }
            Content.Controls.Add(new LiteralControl("<br>"));
        }

        protected override void RegisterClientScripts()
        {
            base.RegisterClientScripts();
            // Adds the ChartControl server script after the base scripts.
            Utility.RegisterResponseServerScript("ChartControl");
        }

        protected override void CreateInitClientScripts()
        {
            // Passes the ClientID, the JavaScript-encoded ChartType and the AdvancedEnabled field
            // name to the client init handler.
            Content.Controls.Add(new LiteralControl(string.Format("<script type='text/javascript' language='JavaScript'> teltera.pages.designer.Chart_OnInit('{0}','{1}','{2}'); </script>", ClientID, HttpUtility.JavaScriptStringEncode(ChartType), ID + "_AdvancedEnabled")));
        }

        /// <summary>
        /// Copies the posted chart settings into the report. It relies on CreateItem having set
        /// ChartType and VisType from the form.
        /// </summary>
        protected override void UpdateReport(Report report)
        {
            // Properties from a previous chart type are dropped when the type changes, so they
            // cannot carry over.
            if (report.ChartTypeName != ChartType)
            {
                report.ChartProperties.Clear();
            }

            report.ChartTypeName = ChartType;
            report.VisualizationResource = VisType;
            report.UpdateVisualizationReportSet(null);

            report.Top = TopCount;
            report.Title = Title;

            if (!string.IsNullOrEmpty(report.Name) && HttpContext.Current != null && HttpContext.Current.Request != null)
            {
                // strriplesch is the report name after its first five characters. The first posted
                // key ending in chc<strriplesch>_visualizationProperties supplies the value, and
                // an empty value leaves the report unchanged.
                var strriplesch = report.Name.Substring(5);
                foreach (string key in HttpContext.Current.Request.Params.Keys)
                {
                    if (key.EndsWith(string.Format("chc{0}_visualizationProperties", strriplesch)))
                    {
                        var vValue = HttpContext.Current.Request.Params[key];
                        if (string.IsNullOrEmpty(vValue))
                        {
                            break;
                        }

                        report.VisualizationPropertiesValue = vValue;
                        break;
                    }
                }
            }

            Chart currentChart = AdHocSettings.Charts[ChartType];
            if (currentChart != null)
            {
                NameValueCollection form = Page.Request.Params;
                foreach (string key in currentChart.Properties.AllKeys)
                {
                    ChartProperty chartProperty = currentChart.Properties[key];
                    // Same name that GetUniqueId produced when rendering this chart type's
                    // properties.
                    string postedValue = form.Get(ClientID + "_" + ChartType + "_" + key);
                    var valueChartProperty = chartProperty.GetValue(postedValue);
                    // Scale values are comma-separated. Spaces are removed, integers below 40 are
                    // raised to 40, and a trailing % is kept for numbers. For example, "30,
                    // 50%,abc" becomes "40,50%,abc", and entries that are not numbers are kept as
                    // they are.
                    if (key == "Scale")
                    {
                        string result = "";

                        string scaleValue = valueChartProperty.ToString();
                        if (!string.IsNullOrEmpty(scaleValue))
                        {
                            scaleValue = scaleValue.Replace(" ", "");

                            foreach (string value in scaleValue.Split(','))
                            {
                                string entry = value;
                                bool isPercent = false;

                                if (entry.EndsWith("%"))
                                {
                                    isPercent = true;
                                    entry = entry.Substring(0, entry.Length - 1);
                                }

                                int number;
                                if (!int.TryParse(entry, out number))
                                {
                                    result += entry + ",";
                                    continue;
                                }

                                if (number < 40)
                                {
                                    number = 40; //validate number range
                                }

                                result += number.ToString() + (isPercent ? "%" : "") + ",";
                            }

                            // Removes the trailing comma that each entry adds.
                            result = result.Substring(0, result.Length - 1);
                            valueChartProperty = result;
                        }
                    }
                    
                    report.ChartProperties[key] = valueChartProperty;
                }
            } 
        }
        
        /// <summary>
        /// Loads the report's chart state into the control before rendering.
        /// </summary>
        protected override void UpdateControlState(Report report)
        {
            Hashtable hash = AdHocSettings.HiddenColumnsLower;
            
            foreach (Field f in report.Fields)
            {
                // Any field on a hidden column marks the report as restricted. The chart type is
                // then cleared, and columns are shown as "...".
                if (f.DbColumn == null || !hash.HashtableContainsColumnKey(f.DbColumn))
                {
                    continue;
                }
                _restrictedReport = true;
            }
            ChartType = !_restrictedReport ? report.ChartTypeName : null;

            TopCount = report.Top;
            Title = report.Title;
        }   
        #endregion
    }
}
