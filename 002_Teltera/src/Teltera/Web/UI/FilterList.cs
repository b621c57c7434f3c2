/*
 * Renders the filter grid used on the report designer, the dashboard designer and the viewer
 * pages, and reads it back from the posted form. UpdateControlState loads the filters, joined
 * table names and calculated fields from the current report set. CreateHeader and CreateRow then
 * emit one HTML row per filter, with every value editor present. CreateItem later rebuilds a
 * Filter from posted fields that use the same names and the same operator encoding.
 * UpdateReportSet writes the rebuilt items, the filter logic, the required-value mode and the
 * show-parameters flag back to the report set. Several properties fall back lazily to posted
 * request values and cache the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;

using Teltera.AdHoc;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;

namespace Teltera.Web.UI
{
    /// <summary>
    /// Keeps the control out of the toolbox. The overrides below plug into ReportEditorBaseControl,
    /// which supplies InternalItems and the CreateSelect, CreateEditCell and hidable-editor helpers
    /// they use.
    /// </summary>
    [ToolboxItem(false)]
    public class FilterList : ReportEditorBaseControl
    {
        /// <summary>
        /// Table names of the current report, with repeats numbered, filled by UpdateControlState.
        /// When CreateRow first builds the column list it passes them to
        /// ResponseServer.GetColumnList. A null value gives an empty column list.
        /// </summary>
        private string[] _joinedTables;
        /// <summary>
        /// Calculated fields of the detail report, as chosen by isFieldCalculated. CreateRow offers
        /// them as extra column choices when ShowFilterFunctions is on.
        /// </summary>
        private Field[] _detailedFields;
        private bool simple = false;
        /// <summary>
        /// Cached answer of IsViewer. _isViewerSetted marks it as computed, so the URL comparison
        /// runs once per control instance.
        /// </summary>
        private bool _isViewer;
        private bool _isViewerSetted;
        private string _onClientFilterChanged = null;
        /// <summary>
        /// A boxed bool held as object, so that null can mean not yet resolved. The
        /// ShowReportParameters getter fills it from the request on the first read.
        /// </summary>
        private object _showReportParameters;
        /// <summary>
        /// Number of filters in the report set when UpdateControlState ran. CreateContentControls
        /// hides the show-parameters table when it is zero.
        /// </summary>
        private int _filterCoont;
        /// <summary>
        /// Column choices keyed by group and shared by the rows of one control. CreateRow builds
        /// the list on first use and reuses it, except in SimpleMode, where each bound row replaces
        /// it with a one-column list.
        /// </summary>
        private Hashtable _columnList;
        /// <summary>
        /// Empty text means not yet known, so the getter then tries the posted field.
        /// </summary>
        private string _filterLogicValue = "";
        /// <summary>
        /// Holds the name of a FilterValue member or a posted option value. The text of
        /// FilterValue.None also serves as the unset marker that makes the getter consult the
        /// request.
        /// </summary>
        private string _fValue = FilterValue.None.ToString();

        /// <summary>
        /// In SimpleMode the rows show the bound column and operator as disabled selects, no extra
        /// blank row is created, and UpdateReportSet copies values by position instead of replacing
        /// the filter collection.
        /// </summary>
        public bool SimpleMode
        {
            get
            {
                return simple;
            }
            set
            {
                simple = value;
            }
        }

        /// <summary>
        /// True on any page whose last path segment differs from both designer page names, compared
        /// without query string and without case. Example: request path /app/ReportDesigner.aspx
        /// against a designer URL of ReportDesigner.aspx?x=1 gives REPORTDESIGNER.ASPX on both
        /// sides, so IsViewer is false.
        /// </summary>
        private bool IsViewer
        {
            get
            {
                if (_isViewerSetted)
                {
                    return _isViewer;
                }

                var pageUpperName = GetPageUpperName(HttpContext.Current.Request.Path);
                var reportDesignerUpperName = GetPageUpperName(AdHocSettings.ReportDesignerUrl);
                var dashboardDesignerUpperName = GetPageUpperName(AdHocSettings.DashboardDesignerUrl);

                _isViewer = (pageUpperName != reportDesignerUpperName) && (pageUpperName != dashboardDesignerUpperName);
                _isViewerSetted = true;

                return _isViewer;
            }
        }

        /// <summary>
        /// Reduces a URL to its upper-cased last path segment; null or empty input comes back
        /// unchanged. Example: "/app/designer/?a=1" loses the query to become "/app/designer/", is
        /// upper-cased and trimmed to "/APP/DESIGNER", and returns "DESIGNER".
        /// </summary>
        private static string GetPageUpperName(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }

            // remove request parameters
            var parametersIndex = url.IndexOf("?");
            if (parametersIndex >= 0)
            {
                url = url.Substring(0, parametersIndex);
            }

            // remove final slash
            url = url.ToUpperInvariant().TrimEnd('/');

            // remove all folders
            var folderWithPageIndex = url.LastIndexOf("/");
            return folderWithPageIndex >= 0 ? url.Substring(folderWithPageIndex + 1) : url;
        }

        /// <summary>
        /// Script to run after a filter value changes. It reads as empty text whenever
        /// AutoPostBackOnFilterChange is off. It can read as null when that setting is on but
        /// nothing was assigned, a case CreateRow tests for separately.
        /// </summary>
        public string OnClientFilterChanged
        {
            get
            {
                if (!AdHocSettings.AutoPostBackOnFilterChange)
                    return "";

                return _onClientFilterChanged;
            }
            set
            {
                _onClientFilterChanged = value;
            }
        }

        /// <summary>
        /// Expression that combines filters by their 1-based row numbers. While the stored text is
        /// empty, the getter adopts the posted &lt;ClientID&gt;_FilterLogicValue field and routes
        /// it through the setter, so the setter's filtering applies to posted text too.
        /// </summary>
        public string FilterLogicValue
        {
            get
            {
                if (_filterLogicValue == "")
                {
                    string str = HttpContext.Current.Request.Params.Get(ClientID + "_FilterLogicValue");
                    if (str != null)
                        FilterLogicValue = str;
                }

                return _filterLogicValue;
            }
            set
            {
                var valueLower = value;
                if (valueLower != null)
                {
                    valueLower = valueLower.ToUpperInvariant();
                    // Any text that starts with EX, in any case, counts as no logic. This discards
                    // the sample text "Ex:(1 OR 2) AND (3 OR 4)" that FilterLogic puts into an
                    // empty box when it is posted back unchanged. Other text is kept in its
                    // original case.
                    _filterLogicValue = valueLower.StartsWith("EX") ? "" : value;
                }
                else
                {
                    _filterLogicValue = "";
                }
            }
        }

        /// <summary>
        /// Text of the required-value mode. While it still equals the name of FilterValue.None, the
        /// getter adopts the posted &lt;ClientID&gt;_FilterValue field, which carries an option
        /// value rendered by FiltredValueShouldBe. Once it holds anything else, the request is no
        /// longer read.
        /// </summary>
        public string FValue
        {
            get
            {
                if (_fValue == FilterValue.None.ToString())
                {
                    var str = HttpContext.Current.Request.Params.Get(ClientID + "_FilterValue");
                    if (str != null)
                        _fValue = str;
                }

                return _fValue;
            }
            set
            {
                _fValue = value;
            }
        }

        /// <summary>
        /// On the first read without an assigned value, the result is true only when the posted
        /// &lt;ClientID&gt;_ShowReportParameters field is exactly "on". It is false when the field
        /// is absent or holds anything else, and that result is cached.
        /// </summary>
        public bool ShowReportParameters
        {
            get
            {
                if (_showReportParameters == null)
                {
                    var requestValue = HttpContext.Current.Request.Params.Get(ClientID + "_ShowReportParameters");
                    _showReportParameters = requestValue != null ? requestValue == "on" : false;
                }

                return (bool)_showReportParameters;
            }
            set
            {
                _showReportParameters = value;
            }
        }

        /// <summary>
        /// Typed view of the base class's InternalItems. The constructor seeds it with an empty
        /// FilterCollection, and the cast in the getter requires it to stay a FilterCollection.
        /// </summary>
        public FilterCollection Items
        {
            get { return (FilterCollection)InternalItems; }
            set { InternalItems = value; }
        }

        /// <summary>
        /// Names of client functions that the base control attaches to its table and field
        /// selectors.
        /// </summary>
        public override string TableChangedHandler
        {
            get
            {
                return "teltera.pages.designer.FilterTableList_OnChange";
            }
        }

        public override string TableInitialized
        {
            get
            {
                return "teltera.pages.designer.FilterTableList_OnInit";
            }
        }

        /// <summary>
        /// The two field hooks return null when ShowFilterFunctions is off, while the two table
        /// hooks are always returned.
        /// </summary>
        public override string FieldChangedHandler
        {
            get
            {
                if (!AdHocSettings.ShowFilterFunctions)
                {
                    return null;
                }
                return "teltera.pages.designer.FilterFieldList_OnChange";
            }
        }

        public override string FieldInitialized
        {
            get
            {
                if (!AdHocSettings.ShowFilterFunctions)
                {
                    return null;
                }
                return "teltera.pages.designer.FilterFieldList_OnInit";
            }
        }

        /// <summary>
        /// Emits the header row, whose cells must line up with the cells CreateRow appends. It
        /// holds an optional row-number cell, then field, operator and values. Outside SimpleMode,
        /// format, alias, blank, parameter and require follow, then four empty headings above the
        /// row button cells.
        /// </summary>
        protected override Control CreateHeader()
        {
            // Create the PlaceHolder to hold the header rows.
            PlaceHolder table = new PlaceHolder();

            // Create Header Rows (TH)
            table.Controls.Add(
                new LiteralControl("<thead><tr>")
            );

            // Uses the same condition as the row-number cell in CreateRow, so the columns stay
            // aligned.
            if (AdHocSettings.ShowFilterLogic && !IsViewer)
                table.Controls.Add(CreateHeaderCell(" "));

            table.Controls.Add(
                CreateHeaderCellTh(ManagedResources.Instance["FilterField"],
                                        ManagedResources.Instance["TheFieldThatWillBeFiltered"]));

            table.Controls.Add(
                CreateHeaderCellTh(ManagedResources.Instance["Operator"],
                                        ManagedResources.Instance["TheTypeOfFilterOperationToPerform"]));

            table.Controls.Add(
                CreateHeaderCellTh(ManagedResources.Instance["Values"],
                                   ManagedResources.Instance["ValuesSeparatedByCommas"],
                                   true, false, null, "", "name=\"filter-value-header\""));

            if (!SimpleMode)
            {
                // The format heading is hidden by the same ShowReportParameters switch that hides
                // each row's DisplayFormat cell.
                table.Controls.Add(
                    CreateHeaderCellTh(ManagedResources.Instance["Format"],
                                            ManagedResources.Instance["DisplayFormatMessage"],
                                            true, false, null, "", "name=\"filter-format-header\"" + (ShowReportParameters ? "" : " style=\"display:none;\"")));

                table.Controls.Add(
                    CreateHeaderCellTh(ManagedResources.Instance["Alias"]));

                table.Controls.Add(
                    CreateHeaderCellTh(ManagedResources.Instance["Blank"],
                                            ManagedResources.Instance["ThisFieldMayAlsoBeBlank"]));
                // The parameter heading is built by hand so that its label text appears only in
                // design mode. Outside design mode the cell keeps its title tooltip but shows an
                // empty span.
                var temp = new LiteralControl(string.Format("<td {1}>{0}</td>",
                                                            string.Format("<SPAN style='{1}'>{0}</SPAN>",
                                                            DesignMode ? ManagedResources.Instance["Param"] : "",
                                                            AdHocSettings.HeaderStyle),
                                                            CreateAttribute("title",
                                                                            ManagedResources.Instance["ThisFieldIsAParameterInTheReportViewer"])));
                table.Controls.Add(temp);
                table.Controls.Add(
                    CreateHeaderCellTh(ManagedResources.Instance["Require"],
                                       ManagedResources.Instance["Require"]));

                table.Controls.Add(
                    CreateHeaderCellTh(""));

                table.Controls.Add(
                    CreateHeaderCellTh(""));

                table.Controls.Add(
                    CreateHeaderCellTh(""));

                table.Controls.Add(
                    CreateHeaderCellTh(""));
            }

            table.Controls.Add(new LiteralControl("</tr></thead>"));

            return table;
        }

        /// <summary>
        /// Wraps a control's markup in a span with class Filter; in SimpleMode this is applied to
        /// each value editor.
        /// </summary>
        private void WrapFilterContentToSpan(LiteralControl control)
        {
            control.Text = string.Format("<span class=\"Filter\">{0}</span>", control.Text);
        }

        /// <summary>
        /// Builds the markup for one filter row, or for the blank row when o is null. Column
        /// choices come from the _columnList cache, and the operator list depends on the column's
        /// SQL type. The stored value is placed into the editor that matches its operator, but
        /// every editor kind is written into the value cell so CreateItem can read them back under
        /// the same names. Returns null for hidden filters.
        /// </summary>
        protected override Control CreateRow(object o, int index)
        {
            // Column and operator selects are editable on designer pages, and on viewer pages only
            // when LockViewer is off.
            var isUpdateReportSet = !IsViewer || !AdHocSettings.LockViewer;

            Filter f = (o == null) ? null : (Filter) o;

            // In SimpleMode each bound row gets its own one-item column list, replacing the cache
            // so the row's select offers only that column. Because _columnList is then non-null,
            // the shared list below is not built.
            if (SimpleMode && f != null && f.DbColumn != null)
            {
                _columnList = new Hashtable();
                var collection = new ListItemCollection();
                var item = new ListItem();
                item.Value = f.DbColumn.FullName;
                item.Attributes["dataType"] = f.DbColumn.SqlType.ToString();
                SqlTypeGroup sqlTypeGroup = Utility.GetSqlTypeGroup(f.DbColumn.SqlType);
                item.Attributes["dataTypeGroup"] = sqlTypeGroup.ToString();
                collection.Add(item);
                // The label is the column alias, prefixed with the table's data source alias when
                // ShowTableNames is on. The table alias is looked up by table name, then by full
                // name, and falls back to the table name itself.
                string la = FieldsToolkit.GetFieldAlias(f.DbColumn.Name, f.DbColumn.FullName, f.DbColumn.Name);
                string tableAlias = AdHocSettings.DataSourceAliases[f.DbColumn.Table.Name] ??
                                    AdHocSettings.DataSourceAliases[f.DbColumn.Table.FullName];
                if (tableAlias == null)
                {
                    tableAlias = f.DbColumn.Table.Name;
                }
                string dataSourceAlias = tableAlias;
                item.Text = AdHocSettings.ShowTableNames
                                ? string.Format(AdHocSettings.ColumnWithTableFormat, dataSourceAlias, la)
                                : la;

                // With ShowDatabaseTypes on, the column's native type is appended in parentheses
                // after the label.
                if (AdHocSettings.ShowDatabaseTypes)
                {
                    item.Text = item.Text + "(" + f.DbColumn.NativeType + ")";
                }
                // Stored under an empty key, the only group in this list.
                _columnList.Add("", collection);
            }

            // The shared list is built on the first row that reaches here and reused for later
            // rows of this control.
            if (_columnList == null)
            {
                // _isSpUsed becomes true if any joined table is a stored procedure; the loop stops
                // at the first one. GetOperatorList below receives the flag for every row.
                _isSpUsed = false;
                if (_joinedTables != null)
                {
                    _columnList = ResponseServer.GetColumnList(_joinedTables, true, false, StandardAggregateFunctionKey.NONE,
                                                               AdHocSettings.ShowTableNames, false, true);
                    for (int i = 0; i < _joinedTables.Length && !_isSpUsed; i++)
                    {
                        _isSpUsed = new JoinedTable {TableName = _joinedTables[i]}.DbTable.Type ==
                                    Teltera.AdHoc.Database.TableType.StoredProcedure;
                    }
                }
                else
                {
                    _columnList = new Hashtable();
                }

                // Calculated fields are offered as an extra group. Each option has text like
                // [Total](calc), with the description HTML-encoded, and a value of CalcFieldPrefix
                // plus the field GUID. CreateItem recognises that prefix and stores the rest as
                // CalcFieldId.
                if (AdHocSettings.ShowFilterFunctions && _detailedFields != null && _detailedFields.Length != 0)
                {
                    var calcCollection = new ListItemCollection();

                    for (int j = 0; j < _detailedFields.Length; j++)
                    {
                        Field fl = _detailedFields[j];
                        var item = new ListItem(
                            "[" + StringToolkit.XssHtmlEncode(fl.Description) + "](calc)",
                            Filter.CalcFieldPrefix + fl.GUID);

                        // An ExpressionType that is empty or "..." leaves the option without type
                        // attributes. Otherwise it is parsed as a SqlTypeGroup name, and the
                        // driver maps that group to a concrete SQL type for the dataType
                        // attribute.
                        if (!string.IsNullOrEmpty(fl.ExpressionType) && fl.ExpressionType != "...")
                        {
                            item.Attributes["dataTypeGroup"] = fl.ExpressionType;
                            SqlTypeGroup typeGroup =
                                (SqlTypeGroup)Enum.Parse(typeof(SqlTypeGroup), fl.ExpressionType);
                            item.Attributes["dataType"] =
                                AdHocContext.Driver.GetAppropriateSqlTypeFromTypeGroup(typeGroup).ToString();
                        }
                        calcCollection.Add(item);
                    }
                    _columnList.Add("zzz@CalcFilerValues", calcCollection);
                }
            }

            // Checked only after the column list is built, so a hidden first filter still fills
            // the cache for the rows after it.
            if (f != null && f.Hidden)
            {   // Hidden filters are not shown in the UI
                return null;
            }

            PlaceHolder table = new PlaceHolder();

            // Create row
            string selectedOperator = "...";
            string timePeriod = "CurrentQuarter";
            string Edit1Value = "";
            string Edit2Value = "";
            string selectValue = "...";
            string displayFormat = (f == null) ? "..." : f.DisplayFormatString;
            string aliasStr = (f == null) ? "" : f.Alias;
            bool orIsBlank = false;
            bool parameter = (f == null) || f.Parameter;
            bool required = false;
            string equalsDateJQ = "";
            string bcStartDateJQ = "";
            string bcEndDateJQ = "";

            if (f != null)
            {
                // Operator text encodes the filter flags. For example, Not true, Equals and
                // FieldFilter true give "NotEqualsField". CreateItem strips the Not prefix and the
                // Field suffix to recover all three.
                selectedOperator = (f.Not ? "Not" : "") + f.Operator + (f.FieldFilter ? "Field" : "");
            }

            // Outside design mode, rows that are not parameters are still rendered, hidden with
            // display:none. Hidden inputs are still submitted with the form, so CreateItem can
            // rebuild those filters.
            if (parameter || DesignMode)
            {
                // Row class alternates by the 1-based number: index 0 gives 1 and iz-row-even,
                // index 1 gives 2 and iz-row-odd.
                table.Controls.Add(new LiteralControl(string.Format("<tr class=\"teltera-field {0}\">", ((index + 1) % 2 == 0) ? "iz-row-odd" : "iz-row-even")));
            }
            else
            {
                table.Controls.Add(new LiteralControl("<tr style='display:none'>"));
            }

            // Read-only box showing the 1-based row number that filter logic expressions refer to.
            if (AdHocSettings.ShowFilterLogic && !IsViewer)
            {
                var attrs = new NameValueCollection();
                attrs.Add("readonly", "true");
                attrs.Add("style", "border:none; width:1.5em");
                table.Controls.Add(CreateEditCell("FilterNumber", Unit.Empty, String.Format("{0}", index + 1), attrs));
            }
            
            // The column value joins the column name and the table alias with an apostrophe, so
            // column C with alias A gives C'A, which CreateItem splits apart again. A filter with
            // no column and no table alias falls back to the prefixed calculated field id.
            string selectedColumnValue = "...";
            if (f != null)
            {
                selectedColumnValue = f.Column;
                if (!string.IsNullOrEmpty(f.AliasTable))
                {
                    selectedColumnValue = selectedColumnValue + "'" + f.AliasTable;
                }
                if (selectedColumnValue == null)
                    selectedColumnValue = Filter.CalcFieldPrefix + f.CalcFieldId;
            }

            // Built only with auto postback on and a handler set. The script skips the first
            // change while the select still carries pendingForAutoUpdate="true" (added through
            // multipleAttr below) and clears that flag; later changes run the handler. The handler
            // also runs only when HORR_NotMultilySelect returns true.
            string alternateChangeHandler = (!AdHocSettings.AutoPostBackOnFilterChange || OnClientFilterChanged == null) ?
                "" : "if (HORR_NotMultilySelect(this)){if (this.getAttribute('pendingForAutoUpdate') == 'true') {this.setAttribute('pendingForAutoUpdate', false); return;}" + OnClientFilterChanged + "}";

            // report is used again for IsLocked, for loading existing values and for the expected
            // value types below.
            ReportSet report = AdHocContext.CurrentReportSet;

            // In SimpleMode no change handler is attached and the select is disabled. Disabled
            // selects are not submitted with a form, so CreateItem falls back to stored filters
            // for column and operator.
            LiteralControl ctrlColumn = CreateSelect("Column", AdHocSettings.ColumnDropDownWidth, 
                                    (f == null) ? "..." : selectedColumnValue,
                                    SimpleMode ? null : "teltera.pages.designer.FilterColumnSelect_OnChange(this);",
                                    SimpleMode || !isUpdateReportSet || report.IsLocked ? "disabled=true" : "", _columnList, true);

            // SimpleMode wraps the column markup in a FilterLabel span and marks its cell with the
            // filterColumn class.
            if (SimpleMode)
            {
                ctrlColumn.Text = "<span class=\"FilterLabel\">" + ctrlColumn.Text + "</span>";
            }
            ctrlColumn.Text = "<td align='left' " +
                              (SimpleMode ? "class='filterColumn'" : "") +
                              ">" + ctrlColumn.Text + "</td>";
            table.Controls.Add(ctrlColumn);

            Hashtable operators;
            // Operator choices depend on the column's SQL type and on whether a stored procedure
            // is joined; the blank row uses SqlType.Null.
            if (f != null && f.DbColumn != null)
                operators = ResponseServer.GetOperatorList(f.DbColumn.SqlType, _isSpUsed, f.DbColumn.FullName);
            else
                operators = ResponseServer.GetOperatorList(Teltera.AdHoc.Database.SqlType.Null, _isSpUsed, "");

            table.Controls.Add(CreateSelectCell("Operator",
                                    AdHocSettings.ColumnDropDownWidth,
                                    selectedOperator,
                                    String.Format("javascript:{0}{1}",
                                        "teltera.pages.designer.FilterOperatorSelect_OnChange(this);",
                                        ""),
                                    SimpleMode || !isUpdateReportSet || report.IsLocked ? "disabled=true" : "", operators,
                                        SimpleMode ? "class='filterOperator'" : ""));

            // Value editors call FilterValue_OnChange, preceded by the external change handler
            // when one is set.
            string valueChangeHandler = string.IsNullOrEmpty(OnClientFilterChanged) ?
                "teltera.pages.designer.FilterValue_OnChange(this)" :
                string.Format("{0};{1}", OnClientFilterChanged, "teltera.pages.designer.FilterValue_OnChange(this)");

            // selectValueList stays null in three cases: for the blank row, for stored-procedure
            // columns unless AllowEqualsSelectForStoredProcedures is set, and when loading fails.
            Hashtable selectValueList = null;
            if (f != null)
            {
                try
                {
                    if (f.DbColumn == null || f.DbColumn.Table == null ||
                        f.DbColumn.Table.Type != Teltera.AdHoc.Database.TableType.StoredProcedure || AdHocSettings.AllowEqualsSelectForStoredProcedures)
                    {
                        // A field filter compares against another column, so the column list
                        // itself is offered. Other filters load existing column values, capped at
                        // EqualsSelectLimit, and only for operators that FiltersToolkit reports as
                        // needing them.
                        if (f.FieldFilter)
                            selectValueList = _columnList;
                        else if (Teltera.AdHoc.Toolkits.FiltersToolkit.IsValuesRequedOperator(f.Operator))
                            selectValueList = ResponseServer.GetExistentValuesList(selectedColumnValue, AdHocSettings.EqualsSelectLimit, report);                        
                    }
                }
                catch (Exception ex)
                {
                    // Failures are only logged, so the row still renders with an empty select.
                    Log.WriteError(ex.Message, ex);
                }
                OperatorTypes currentOperator = f.Operator;
                // When fields are shown as a value dropdown, a field filter using Equals,
                // GreaterThan or LessThan is presented through the select editor. CreateItem
                // applies the same mapping, so the value is read back from SelectValue.
                if (f.FieldFilter && AdHocSettings.ShowFieldAsValueDropDown)
                {
                    switch (currentOperator)
                    {
                        case OperatorTypes.Equals:
                        case OperatorTypes.GreaterThan:
                        case OperatorTypes.LessThan:
                            currentOperator = OperatorTypes.Equals_Select;
                            break;
                    }
                }

                // The stored value goes to the editor that matches the operator. Operators not
                // listed leave every editor at its default.
                string value = StringToolkit.ToStringOrDefault(f.Value, "");
                switch (currentOperator)
                {
                    case OperatorTypes.Equals:
                    case OperatorTypes.Like:
                    case OperatorTypes.BeginsWith:
                    case OperatorTypes.EndsWith:
                    case OperatorTypes.LessThan:
                    case OperatorTypes.GreaterThan:
                    case OperatorTypes.LessThanNot:
                    case OperatorTypes.GreaterThanNot:
                    case OperatorTypes.LessThan_DaysOld:
                    case OperatorTypes.GreaterThan_DaysOld:
                    case OperatorTypes.Equals_DaysOld:
                    case OperatorTypes.Equals_TextArea:
                    case OperatorTypes.Equals_Autocomplete:
                    case OperatorTypes.Equals_TreeView:
                        Edit1Value = value;
                        break;
                    case OperatorTypes.Equals_Select:
                    case OperatorTypes.Equals_Multiple:
                    case OperatorTypes.EqualsPopup:
                    case OperatorTypes.Equals_CheckBoxes:
                        // A select-style value is kept in two cases: when it holds a comma, which
                        // is taken as a multi-value list without checking, or when it matches an
                        // option value exactly. Otherwise the select shows "...". Example: with
                        // options A and B, the value C gives "...", and the value A,C keeps A,C.
                        var isContains = false;
                        var isItemFind = value.Contains(",");
                        if (selectValueList != null && selectValueList.Count > 0 && f.Value != null && !isItemFind)
                        {
                            foreach (ListItemCollection item in selectValueList.Values)
                            {
                                if (isContains)
                                {
                                    break;
                                }

                                if (item != null)
                                {
                                    foreach (var it in item)
                                    {
                                        if (((ListItem) it).Value == value)
                                        {
                                            isContains = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // && binds tighter than ||, so this reads (f.Value != null && isItemFind)
                        // || isContains.
                        selectValue = StringToolkit.ToStringOrDefault(f.Value != null && isItemFind || isContains ? f.Value : null, "...");
                        break;
                    // Between keeps its two bounds at positions 0 and 1 of Values, the same slots
                    // CreateItem writes.
                    case OperatorTypes.Between:
                        Edit1Value = StringToolkit.ToStringOrDefault(f.Values.GetValue(0), "");
                        Edit2Value = StringToolkit.ToStringOrDefault(f.Values.GetValue(1), "");
                        break;
                    // Date-range and calendar values are stored in US form and converted to the
                    // local display form here. CreateItem converts them back with DateLocToUs,
                    // using the same true flag.
                    case OperatorTypes.BetweenTwoDates:
                        bcStartDateJQ = StringToolkit.ToStringOrDefault(f.Values.GetValue(0), "");
                        bcEndDateJQ = StringToolkit.ToStringOrDefault(f.Values.GetValue(1), "");

                        bcStartDateJQ = DateTimeToolkit.DateUsToLoc(bcStartDateJQ, true);
                        bcEndDateJQ = DateTimeToolkit.DateUsToLoc(bcEndDateJQ, true);
                        break;
                    case OperatorTypes.InTimePeriod:
                        timePeriod = value;
                        break;
                    case OperatorTypes.EqualsCalendar:
                        equalsDateJQ = (DateTimeToolkit.DateUsToLoc(value, true));

                        break;

                }
                orIsBlank = f.OrIsBlank;
                parameter = f.Parameter;
                required = f.Required;

                // For filters that expect DateTime, the plain edit values get the same conversion
                // with the false flag. It runs after the switch, so it covers both the Between
                // bounds and the single values.
                if (f.GetExpectedValueType(report) == typeof(DateTime))
                {
                    Edit1Value = DateTimeToolkit.DateUsToLoc(Edit1Value, false);
                    Edit2Value = DateTimeToolkit.DateUsToLoc(Edit2Value, false);
                }
            }

            // One cell holds every value editor in a fixed order; the operator only decides which
            // preset each editor receives. Each editor gets a short code string, and related parts
            // share one, such as Edit2 and the "and" text before it, or the two range pickers and
            // their "and".
            PlaceHolder phValue = new PlaceHolder();

            table.Controls.Add(phValue);
            phValue.Controls.Add(new LiteralControl("<td " + (SimpleMode ? "class='filterValue'" : "") + ">"));

            #region TextBox TextArea
            // The text-area editor scrolls inside a box whose height comes from
            // FilterTextAreaHeight.
            var divStyle = string.Format("display: block; overflow-y: scroll; overflow-x: hidden; height:{0}px;",
                                 AdHocSettings.FilterTextAreaHeight);
            //Edit1 textarea
            LiteralControl ctrl1Ta = CreateHidableTextArea("Edit1Ta",
                "teltera-filter-control teltera-filter-list",
                AdHocSettings.FilterParameterWidth,
                Edit1Value,
                "7",
                valueChangeHandler,
                false,
                divStyle,
                2,
                20);                

            if (SimpleMode)
            {
                WrapFilterContentToSpan(ctrl1Ta);
            }
            phValue.Controls.Add(ctrl1Ta);
            #endregion

            #region TextBox Edits
            // Edit 1
            LiteralControl ctrl1 = CreateHidableEditWithStyle("Edit1",
                "teltera-filter-control teltera-filter-equals",
                AdHocSettings.FilterParameterWidth,
                Edit1Value,
                "1",
                valueChangeHandler,
                true,
                "");

            if (SimpleMode)
            {
                WrapFilterContentToSpan(ctrl1);
            }

            phValue.Controls.Add(ctrl1);

            phValue.Controls.Add(
                CreateHidableText("&nbsp;" + ManagedResources.Instance["And"] + "&nbsp;", "2", true));

            // Edit 2
            LiteralControl ctrl2 = CreateHidableEditWithStyle("Edit2",
                "teltera-filter-control teltera-filter-equals",
                AdHocSettings.FilterParameterWidth,
                Edit2Value,
                "2",
                valueChangeHandler,
                true,
                "");

            if (SimpleMode)
            {
                WrapFilterContentToSpan(ctrl2);
            }

            phValue.Controls.Add(ctrl2);
            #endregion

            #region SelectValue CheckBoxSelect
            // Equals_Multiple and Equals_CheckBoxes get a multi-select five rows high with the
            // filter-multiple class; other operators get a single select. Every value select
            // carries pendingForAutoUpdate="true".
            bool isMultiCheckBoxValue = (f != null && (f.Operator == OperatorTypes.Equals_Multiple || f.Operator == OperatorTypes.Equals_CheckBoxes));
            // SelectValue
            var multipleAttr = (isMultiCheckBoxValue ? "multiple=\"\"  size=\"5\"" : "") + " pendingForAutoUpdate=\"true\"";
            string contrlSelectValueStateClosure = string.Format("teltera-filter-control teltera-filter-{0}", isMultiCheckBoxValue ? "multiple" : "select");
            // The preset value is HTML-encoded before it reaches the select helper.
            LiteralControl ctrlSelectValue = CreateHidableSelect("SelectValue",
                                              contrlSelectValueStateClosure,
                                              AdHocSettings.SelectValueDropDownWidth,
                                              StringToolkit.HttpUtilityHtmlEncode(selectValue),
                                              "3",
                                              String.Format("javascript:{0}{1}",
                                              "teltera.pages.designer.FilterSelectValue_OnChange(this);", alternateChangeHandler + ";"),
                                              true,
                                              selectValueList,
                                              multipleAttr);

            if (SimpleMode)
            {
                WrapFilterContentToSpan(ctrlSelectValue);
            }

            phValue.Controls.Add(ctrlSelectValue);

            //CheckBoxSelect container
            var boxesInner = new StringBuilder();
            // Container for the checkbox list, named with the client id, holding one checkbox per
            // loaded value.
            boxesInner.AppendFormat("<div style=\"width: {0}px; max-height: {1}px;\" name=\"{2}\">", AdHocSettings.SelectValueDropDownWidth.Value, "108", ClientID + "_CheckBoxSelectInner");
            
            // Checked state comes from splitting a string value on commas and comparing each part,
            // ignoring case, with each decoded option value. For example, the value "a,B" checks
            // options A and b. Non-string values check nothing.
            var valuesArray = new string[] {};
            if (f != null && f.Value is string)
                valuesArray = ((string)f.Value).Split(',');

            if (selectValueList != null && selectValueList.Count > 0)
            {
                foreach (ListItemCollection item in selectValueList.Values)
                {
                    if (item != null)
                    {
                        foreach (ListItem it in item)
                        {
                            // Options with null text or the "..." placeholder get no checkbox.
                            if (it.Text != null && it.Text != "...")
                            {
                                var itemValue = HttpUtility.HtmlDecode(it.Value).ToLowerInvariant();
                                var valueIsSelected = false;
                                for (int i = 0; i < valuesArray.Length && !valueIsSelected; i++)
                                {
                                    valueIsSelected = valuesArray[i].ToLowerInvariant() == itemValue;
                                }
                                // The option text is decoded before it is encoded, so text that is
                                // already entity-encoded is not encoded twice. The value is
                                // encoded as it stands.
                                boxesInner.AppendLine(string.Format("<label style=\"display: block;\"><input type=\"checkbox\" {2} value=\"{1}\" onclick=\"teltera.pages.designer.FilterCheckBoxValue_OnChange(this)\">{0}</label>", StringToolkit.HttpUtilityHtmlEncode(HttpUtility.HtmlDecode(it.Text)), StringToolkit.HttpUtilityHtmlEncode(it.Value), valueIsSelected ? "checked=\"yes\"" : ""));
                            }
                        }
                    }
                }
            }
            boxesInner.AppendLine("</div>");

            LiteralControl checkBoxesCollection = new LiteralControl(boxesInner.ToString());
            LiteralControl ctrlBoxesSelect = CreateHidableDiv(checkBoxesCollection, "8", true, ClientID + "_CheckBoxSelect",
                "teltera-filter-control teltera-filter-checkbox");

            if (SimpleMode)
            {
                WrapFilterContentToSpan(ctrlBoxesSelect);
            }

            phValue.Controls.Add(ctrlBoxesSelect);
            #endregion

            #region SelectTimePeriod
            // SelectTimePeriod
            LiteralControl ctrlTimePeriod = CreateHidableSelect(
                "TimePeriod",
                AdHocSettings.TimePeriodDropDownWidth,
                timePeriod,
                "4",
                "teltera.pages.designer.FilterValue_OnChange(this)",
                true,
                ResponseServer.GetPeriodList());

            if (SimpleMode)
            {
                WrapFilterContentToSpan(ctrlTimePeriod);
            }

            phValue.Controls.Add(ctrlTimePeriod);
            #endregion

            #region DatePickers
            // Calendar (container div)
            LiteralControl ctrlDivCalendar = CreateHidableDiv(
                new LiteralControl(CreateEdit("equalsDateJQ", AdHocSettings.FilterParameterWidth, equalsDateJQ, valueChangeHandler + ";checkDateFormat(this);", "equalsDateJQ_" + index.ToString()).Text),
                "9", true, null,
                "teltera-filter-control teltera-filter-calendar");

            if (SimpleMode)
            {
                WrapFilterContentToSpan(ctrlDivCalendar);
            }

            phValue.Controls.Add(ctrlDivCalendar);

            // Calendar Timeperiod (container div)
            LiteralControl ctrlDivTimePeriod1 = CreateHidableDiv(
                new LiteralControl(CreateEdit("bcStartDateJQ", AdHocSettings.FilterParameterWidth, bcStartDateJQ, valueChangeHandler + ";checkDatesInterval(this); checkDateFormat(this);", "bcStartDateJQ_" + index.ToString()).Text),
                "5", true, null,
                "teltera-filter-control teltera-filter-calendar");

            if (SimpleMode)
            {
                WrapFilterContentToSpan(ctrlDivTimePeriod1);
            }

            phValue.Controls.Add(ctrlDivTimePeriod1);

            phValue.Controls.Add(
                CreateHidableText("&nbsp;" + ManagedResources.Instance["And"] + "&nbsp;", "5", true));

            LiteralControl ctrlDivTimePeriod2 = CreateHidableDiv(
                new LiteralControl(CreateEdit("bcEndDateJQ", AdHocSettings.FilterParameterWidth, bcEndDateJQ, valueChangeHandler + ";checkDatesInterval(this); checkDateFormat(this);", "bcEndDateJQ_" + index.ToString()).Text),
                "5", true, null,
                "teltera-filter-control teltera-filter-calendar");

            if (SimpleMode)
            {
                WrapFilterContentToSpan(ctrlDivTimePeriod2);
            }

            phValue.Controls.Add(ctrlDivTimePeriod2);
            #endregion

            #region Popup and TreeView
            //Popup button
            LiteralControl ctrlPopup = CreateHidableButton("EqualsPopup",
                "teltera-filter-control teltera-filter-popup",
                "...",
                "6",
                "teltera.pages.designer.FilterEqualsPopupButton_OnClick(this)",
                true,
                string.Format("width: {0};", AdHocSettings.FilterParameterWidth));

            //Popup input
            LiteralControl ctrlPopupForValue = new LiteralControl(
                string.Format("<input type=\"hidden\" name=\"popup_value_handler\" value=\"{0}\">", StringToolkit.XssHtmlEncode(selectValue)));

            if (SimpleMode)
            {
                WrapFilterContentToSpan(ctrlPopup);
            }

            phValue.Controls.Add(ctrlPopup);
            phValue.Controls.Add(ctrlPopupForValue);

            //TreeView container
            LiteralControl ctrlTreeView = CreateHidableDiv(
                new LiteralControl("<div class=\"comboboxTreeMultyselect\"></div>"),
                "11", true, ClientID + "_TreeViewSelect",
                "teltera-filter-control teltera-filter-tree");
            phValue.Controls.Add(ctrlTreeView);
            #endregion

            phValue.Controls.Add(new LiteralControl("</td>"));

            // The format, alias, blank, parameter, require and row button cells exist only outside
            // SimpleMode, matching CreateHeader.
            if (!SimpleMode)
            {
                Hashtable formats;
                // Format choices follow the value type group the filter expects; the blank row
                // offers only "...".
                if (f != null)
                {
                    SqlTypeGroup groupToUse = f.GetExpectedValueSqlTypeGroup(report);
                    formats = ResponseServer.GetFormatList(groupToUse.ToString(), true);
                }
                else
                {
                    formats = new Hashtable();
                    var items = new ListItemCollection();
                    items.Add(new ListItem("...", "..."));
                    formats.Add("", items);
                }

                table.Controls.Add(CreateSelectCell("DisplayFormat",
                                            AdHocSettings.FormatDropDownWidth,
                                            displayFormat,
                                            "",
                                            "",
                                            formats,
                                            ShowReportParameters ? "" : "style=\"display:none;\""));

                table.Controls.Add(CreateEditCell("Alias",
                                                AdHocSettings.FormatDropDownWidth,
                                                aliasStr, ""));

                table.Controls.Add(CreateCheckboxCell("OrIsBlank",
                                                orIsBlank,
                                                null));

                // Parameter and Required are hidable checkboxes whose hide argument is
                // !DesignMode.
                table.Controls.Add(CreateHidableCheckboxCell("Parameter",
                                                parameter,
                                                "_b",
                                                null,
                                                !DesignMode));
                table.Controls.Add(CreateHidableCheckboxCell("Required",
                                                required,
                                                "_b",
                                                null,
                                                !DesignMode));

                // The remove button calls EBC_RemoveNotLastRowHandler with the Column field name.
                table.Controls.Add(
                    CreateImgCell("RemoveBtn",
                                    RemoveImageUrl,
                                    RemoveImageAlt,
                                    RemoveImageHint,
                                    "javascript: EBC_RemoveNotLastRowHandler('Column', this);"));

                if (AdHocSettings.ShowRowButtons)
                {
                    // Insert buttons appear on designer pages, or in the viewer when
                    // AllowNewFiltersInReportViewer is set.
                    if (!IsViewer || AdHocSettings.AllowNewFiltersInReportViewer)
                    {
                        // insert above button
                        table.Controls.Add(
                            CreateImgCell("InsertAboveBtn",
                                            InsertAboveImageUrl,
                                            InsertAboveImageAlt,
                                            InsertAboveImageHint,
                                            "javascript:EBC_InsertAboveHandler(event);"));

                        // insert below button
                        table.Controls.Add(
                            CreateImgCell("InsertBelowBtn",
                                            InsertBelowImageUrl,
                                            InsertBelowImageAlt,
                                            InsertBelowImageHint,
                                            "javascript:EBC_InsertBelowHandler(event);"));
                    }
                }
            }

            // move button
            if (!SimpleMode && AdHocSettings.ShowRowButtons)
            {
                table.Controls.Add(CreateImgCell("dragIcon",
                                                "MoveBtn",
                                                Utility.GetImageUrl("move-icon.png"),
                                                "MOVE",
                                                ManagedResources.Instance["DragThisToChangeFieldsOrder"],
                                                null));
            }
            table.Controls.Add(new LiteralControl("</tr>"));

            return table;
        }

        /// <summary>
        /// Rebuilds the filter for row index from posted fields named
        /// &lt;ClientID&gt;_&lt;part&gt;&lt;index&gt;. Outside SimpleMode, a row whose column or
        /// operator is missing or "..." yields null. In SimpleMode, missing values fall back to the
        /// dashboard common filters or to the report set's filters at the same index, because the
        /// disabled selects are not posted.
        /// </summary>
        protected override object CreateItem(int index)
        {
            NameValueCollection parameters = Page.Request.Params;
            string indexString = index.ToString();
            string tempColumn = parameters.Get(ClientID + "_Column" + indexString);
            // Any posted column shows that the table was submitted. UpdateReportSet replaces the
            // filter collection only in that case.
            if (tempColumn != null)
            {
                wereNotNullColumns = true;
            }

            if (tempColumn == null || tempColumn == "...")
            {
                if (!SimpleMode)
                {
                    return null;
                }
            }

            string op = parameters.Get(ClientID + "_Operator" + indexString);
            if (op == null || op == "...")
            {
                if (!SimpleMode)
                {
                    return null;
                }
            }

            ReportSet reportSet = AdHocContext.CurrentReportSet;
            // In SimpleMode outside the dashboard designer, rows past the report set's filter
            // count are ignored. This also keeps the reportSet.Filters[index] lookup further down
            // within range.
            if (SimpleMode && 
                index >= reportSet.Filters.Count &&
                reportSet.ReportSetType != ReportSetType.DashboardDesigner)
            {
                return null;
            }

            // retrieving fields from form
            string editValueTextArea = parameters.Get(ClientID + "_Edit1Ta" + indexString);
            string editValue1 = parameters.Get(ClientID + "_Edit1" + indexString);
            string editValue2 = parameters.Get(ClientID + "_Edit2" + indexString);
            string selectValue = parameters.Get(ClientID + "_SelectValue" + indexString);
            string popupValue = parameters.Get("popup_value_handler" + indexString);
            string timePeriod = parameters.Get(ClientID + "_TimePeriod" + indexString);
            string displayFormat = parameters.Get(ClientID + "_DisplayFormat" + indexString);
            string aliasStr = parameters.Get(ClientID + "_Alias" + indexString);
            string equalsDateJQ = parameters.Get(ClientID + "_equalsDateJQ" + indexString);
            string bcStartDateJQ = parameters.Get(ClientID + "_bcStartDateJQ" + indexString);
            string bcEndDateJQ = parameters.Get(ClientID + "_bcEndDateJQ" + indexString);

            // Fallback source for column and operator when the row's selects were not posted.
            FilterCollection filters = FiltersToolkit.GetDashboardCommonFilters(reportSet);


            // create new filter
            Filter f = new Filter();

            if (tempColumn != null)
            {
                // Splits the posted value at the apostrophe into at most two parts, so C'A gives
                // column C and AliasTable A. Without an apostrophe the table alias stays null.
                var splitArr = DatabaseToolkit.SplitTablesFromDesignerParam(tempColumn, new[] {'\''}, true, 2);
                string tablePrefix = null;
                if(splitArr.Length > 1)
                {
                    tempColumn = splitArr[0];
                    tablePrefix = splitArr[1];
                }

                f.AliasTable = tablePrefix;
                
                // Values carrying the calculated-field prefix, written by CreateRow, identify a
                // calculated field rather than a column.
                if (tempColumn.StartsWith(Filter.CalcFieldPrefix))
                {
                    f.CalcFieldId = tempColumn.Substring(Filter.CalcFieldPrefix.Length);
                }
                else
                {
                    f.Column = tempColumn;
                }
            }
            else if (index < filters.Count)
            {
                f.Column = filters[index].Column;
            }

            // Decodes the operator text written by CreateRow. "NotEqualsField" sets Not and drops
            // three characters to give "EqualsField", then sets FieldFilter and drops five to give
            // "Equals", which is parsed as the enum name.
            if (op != null)
            {
                // pick up the filter flags not, equals_multiple, etc.
                if (op.StartsWith("Not"))
                {
                    f.Not = true;
                    op = op.Substring(3, op.Length - 3);
                }
                if (op.EndsWith("Field"))
                {
                    f.FieldFilter = true;
                    op = op.Substring(0, op.Length - 5);
                }

                f.Operator = (OperatorTypes)Enum.Parse(typeof(OperatorTypes), op);
            }
            else if (index < filters.Count)
            {
                f.Not = filters[index].Not;
                f.FieldFilter = filters[index].FieldFilter;
                f.Operator = filters[index].Operator;
            }
            else
            {
                f.Operator = reportSet.Filters[index].Operator;
            }

            // A format of "..." means none and is stored as empty.
            f.DisplayFormatString = (displayFormat == "...") ? "" : displayFormat;
            f.Alias = aliasStr;
            // Checkbox fields are posted only when checked, so presence alone sets each flag.
            f.OrIsBlank = parameters.Get(ClientID + "_OrIsBlank" + indexString) != null;
            f.Parameter = parameters.Get(ClientID + "_Parameter" + indexString) != null;
            f.Required = parameters.Get(ClientID + "_Required" + indexString) != null;

            // Edit values arrive in local date form and are stored in US form, the reverse of
            // CreateRow.
            if (f.GetExpectedValueType(reportSet) == typeof(DateTime))
            {
                editValue1 = DateTimeToolkit.DateLocToUs(editValue1, false);
                editValue2 = DateTimeToolkit.DateLocToUs(editValue2, false);
            }

            // Applies the same select mapping as CreateRow, so field filters shown as a dropdown
            // are read from SelectValue.
            OperatorTypes ot = f.Operator;
            if (f.FieldFilter && AdHocSettings.ShowFieldAsValueDropDown)
            {
                switch (ot)
                {
                    case OperatorTypes.Equals:
                    case OperatorTypes.GreaterThan:
                    case OperatorTypes.LessThan:
                        ot = OperatorTypes.Equals_Select;
                        break;
                }
            }
            // Each operator takes its value from the editor that CreateRow filled for it.
            // Operators not listed leave Value unset.
            switch (ot)
            {
                case OperatorTypes.Equals_TextArea:
                    // The pasted text is analysed, with a flag set when the column is DateTime.
                    f.Value = Utility.AnalyzeForCopyPaste(editValueTextArea, f.DbColumn != null && f.DbColumn.SqlType == Teltera.AdHoc.Database.SqlType.DateTime);
                    break;
                case OperatorTypes.Equals:
                case OperatorTypes.Like:
                case OperatorTypes.BeginsWith:
                case OperatorTypes.EndsWith:
                case OperatorTypes.LessThan:
                case OperatorTypes.GreaterThan:
                case OperatorTypes.LessThanNot:
                case OperatorTypes.GreaterThanNot:
                case OperatorTypes.LessThan_DaysOld:
                case OperatorTypes.GreaterThan_DaysOld:
                case OperatorTypes.Equals_DaysOld:
                case OperatorTypes.Equals_Autocomplete:
                case OperatorTypes.Equals_TreeView:
                    f.Value = editValue1;
                    break;
                case OperatorTypes.EqualsPopup:
                    f.Value = popupValue;
                    break;
                case OperatorTypes.Between:
                    f.Values.SetValue(editValue1, 0);
                    f.Values.SetValue(editValue2, 1);
                    break;
                case OperatorTypes.Equals_Select:
                case OperatorTypes.Equals_Multiple:
                    f.Value = selectValue;
                    break;
                case OperatorTypes.Equals_CheckBoxes:
                    // Checkbox values come from the select when it was posted non-empty, and from
                    // Edit1 otherwise.
                    f.Value = string.IsNullOrEmpty(selectValue) ? editValue1 : selectValue;
                    break;
                case OperatorTypes.InTimePeriod:
                    f.Value = timePeriod;
                    break;
                case OperatorTypes.BetweenTwoDates:
                    bcStartDateJQ = DateTimeToolkit.DateLocToUs(bcStartDateJQ, true);
                    bcEndDateJQ = DateTimeToolkit.DateLocToUs(bcEndDateJQ, true);

                    f.Values.SetValue(bcStartDateJQ, 0);
                    f.Values.SetValue(bcEndDateJQ, 1);
                    break;
                case OperatorTypes.EqualsCalendar:
                     equalsDateJQ = DateTimeToolkit.DateLocToUs(equalsDateJQ, true);

                    f.Value = equalsDateJQ;
                    break;

            }

            return f;
        }

        /// <summary>
        /// Adds this control's response-server script and the jQuery UI stylesheet on top of the
        /// base scripts.
        /// </summary>
        protected override void RegisterClientScripts()
        {
            base.RegisterClientScripts();

            Teltera.AdHoc.Utility.RegisterResponseServerScript("FilterList");
            Teltera.AdHoc.Utility.RegisterCss(Page, "ModernStyles.jquery-ui", this);
        }

        /// <summary>
        /// Emits the start-up call that initialises the client filter table. It passes the client
        /// id, the field-as-dropdown and new-filter switches, the culture's short date pattern
        /// converted to picker format, and whether pickers show time. The same date format and time
        /// switch are also set as page globals.
        /// </summary>
        protected override void CreateInitClientScripts()
        {
            bool allowUpdateFilter = AdHocSettings.AllowNewFiltersInReportViewer;
            Content.Controls.Add(
                new LiteralControl(String.Format(
                    "<script type='text/javascript' language='JavaScript'>jq$(function() {{ teltera.pages.designer.InitFilterTable(\"{0}\", {1}, {2}, \"{3}\", {4}); }});</script>",
                    ClientID,
                    AdHocSettings.ShowFieldAsValueDropDown ? "true" : "false",
                    allowUpdateFilter ? "true" : "false",
                    Utility.DotNetToJQueryDateFormat(AdHocSettings.Culture.DateTimeFormat.ShortDatePattern),
                    AdHocSettings.ShowTimeInFilterPickers ? "true" : "false")));

            Controls.Add(new LiteralControl(string.Format("<script type='text/javascript'>var ebc_jqDateFormat = '{0}'; var ebc_jqShowTimeInPicker = {1};</script>",
                Utility.DotNetToJQueryDateFormat(AdHocSettings.Culture.DateTimeFormat.ShortDatePattern),
                AdHocSettings.ShowTimeInFilterPickers ? "true" : "false")));
        }

        /// <summary>
        /// Writes the posted filters back to the current report set. Without ReportName, the
        /// dashboard designer only copies values into matching filters of every report. Other
        /// report sets clear each report's own filters and then replace the set's filters, or in
        /// SimpleMode copy values by position. With ReportName, the named report is updated in the
        /// same way. Filter logic, the required-value mode and the show-parameters flag are saved
        /// only on the report designer.
        /// </summary>
        public override void UpdateReportSet()
        {
            ReportSet report = AdHocContext.CurrentReportSet;
            // An empty logic value keeps the report set's current logic.
            string filterLogicValue = String.IsNullOrEmpty(FilterLogicValue) ?
                report.Filters.FilterLogicValueSafe : FilterLogicValue;
            if (ReportName == null)
            {
                if (report.ReportSetType == ReportSetType.DashboardDesigner)
                {
                    // Every posted item is compared with every filter of every report, and each
                    // match takes the item's Value and Values. One dashboard filter can therefore
                    // update several reports.
                    foreach (Report rep in report.Reports.All)
                    {
                        foreach (Filter filter in Items)
                        {
                            var filters = rep.Filters;
                            foreach (Filter f in filters)
                            {
                                if(FiltersToolkit.FiltersMatch(filter, f))
                                {
                                    f.Value = filter.Value;
                                    f.Values = filter.Values;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Each report's own filters and logic are emptied before the set-level
                    // collection is written.
                    foreach (Report rep in report.Reports.All)
                    {
                        rep.Filters.Clear();
                        rep.Filters.FilterLogicValue = "";
                    }
                    if (SimpleMode)
                    {
                        // Copies by position, so Items needs at least as many entries as
                        // report.Filters, and row i must correspond to filter i.
                        for (int i = 0; i < report.Filters.Count; i++)
                        {
                            report.Filters[i].Value = Items[i].Value;
                            report.Filters[i].Values = Items[i].Values;
                        }
                    }
                    else if (wereNotNullColumns)
                    {
                        report.Filters = Items;
                        report.Filters.FilterLogicValue = filterLogicValue;
                    }
                }
            }
            else
            {
                if (SimpleMode)
                {
                    // Same positional copy as above, against the named report's filters.
                    for (int i = 0; i < report[ReportName].Filters.Count; i++)
                    {
                        report[ReportName].Filters[i].Value = Items[i].Value;
                        report[ReportName].Filters[i].Values = Items[i].Values;
                    }
                }
                else if (wereNotNullColumns)
                {
                    report[ReportName].Filters = Items;
                    report[ReportName].Filters.FilterLogicValue = filterLogicValue;
                }
            }
            // On URLs that contain the report designer URL, logic and FilterValue are overwritten
            // from the posted values. The stored FValue text has its spaces removed to match an
            // enum name, and if parsing fails FilterValue is reset to None.
            try
            {
                HttpContext context = HttpContext.Current;
                if (context != null &&
                    context.Request != null &&
                    context.Request.Url != null &&
                    !string.IsNullOrEmpty(context.Request.Url.AbsoluteUri) &&
                    context.Request.Url.AbsoluteUri.ToUpperInvariant().Contains(AdHocSettings.ReportDesignerUrl.ToUpperInvariant()))
                {
                    report.Filters.FilterLogicValue = FilterLogicValue;
                    report.FilterValue = (FilterValue)Enum.Parse(typeof(FilterValue), FValue.Replace(" ", ""));
                }
            }
            catch (Exception)
            {
                report.FilterValue = FilterValue.None;
            }

            // ShowReportParameters is saved only when the page name matches the report designer;
            // any exception sets it to false.
            try
            {
                HttpContext context = HttpContext.Current;
                if (context == null || context.Request == null || context.Request.Url == null || string.IsNullOrEmpty(context.Request.Url.AbsoluteUri))
                {
                    return;
                }

                if (this.IsReportDesignerPage(context.Request.Url.AbsoluteUri))
                {
                    // save to report only when filter list was initialized on report designer page
                    report.ShowReportParameters = this.ShowReportParameters;
                }
            }
            catch (Exception)
            {
                report.ShowReportParameters = false;
            }
        }

        /// <summary>
        /// Compares last path segments, ignoring query string and case.
        /// </summary>
        private bool IsReportDesignerPage(string url)
        {
            return GetPageUpperName(url) == GetPageUpperName(AdHocSettings.ReportDesignerUrl);
        }

        /// <summary>
        /// Loads state from the current report set: the filter items, joined table names,
        /// calculated fields offered as columns, and the logic, required-value and show-parameters
        /// settings. It also resets wereNotNullColumns, which CreateItem sets again when a column
        /// is posted.
        /// </summary>
        public override void UpdateControlState()
        {
            wereNotNullColumns = false;
            if (SimpleMode)
            {
                ContentTableAttributes += " class='simpleFilters'";
                Teltera.AdHoc.Utility.RegisterStyle(this, "SimpleFilter", String.Format("@import url({0});", AdHocSettings.SimpleFilterCssUrl));
            }
            Teltera.AdHoc.Utility.RegisterStyle(this, "TagitCss", String.Format("@import url({0});", AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "css=tagit"));

            ReportSet report = AdHocContext.CurrentReportSet;
            Report reportDetail = null;
            // With CorrectOldReports on, the detail report's combined filters are used when a
            // detail report exists, and the set's filters otherwise. With it off, the dashboard
            // designer leaves Items as they are, and a named report that does not exist also
            // leaves them unchanged.
            if (CorrectOldReports)
            {
                reportDetail = report.ExistingDetailOrNull;
                if (reportDetail != null)
                {
                    Items = reportDetail.GetCombinedFilters();
                }
                else
                {
                    Items = report.Filters;
                }
            }
            else
            {
                if (report.ReportSetType != ReportSetType.DashboardDesigner)
                {
                    if (ReportName != null)
                    {
                        reportDetail = report.GetExistingReportOrNull(ReportName);
                        if (reportDetail != null)
                        {
                            Items = reportDetail.Filters;
                        }
                    }
                    else
                    {
                        Items = report.Filters;
                    }
                }
            }

            // Joined tables and calculated fields come from the detail report even when Items came
            // from the set.
            if (reportDetail == null)
                reportDetail = report.ExistingDetailOrNull;

            JoinedTableCollection jtc =
            (reportDetail != null) ? reportDetail.GetCombinedJoinedTables() : report.JoinedTables;
            

            // Repeated table keys are numbered from the second occurrence: tables A, A, B give A,
            // A*2, B, and a third A gives A*3. The dictionary holds the last number used for each
            // key.
            if (jtc != null)
            {
                _joinedTables = new string[jtc.Count];
                var dct = new Dictionary<string, int>();
                for (int i = 0; i < jtc.Count; i++)
                {
                    var alias = 1;
                    string keyStr = jtc[i].TableName + jtc[i].AliasWithSeparatorOrEmpty;
                    if (dct.ContainsKey(keyStr))
                    {
                        alias = dct[keyStr] + 1;
                    }
                    _joinedTables[i] = String.Format("{0}{1}",
                                                    keyStr,
                                                    alias > 1 ? String.Format("*{0}", alias) : String.Empty);
                    dct[keyStr] = alias;
                }
            }
            // Collects the calculated fields, skipping duplicates. _detailedFields stays as it was
            // when there is no detail report.
            if (reportDetail != null)
            {
                var detailedFields = new List<Field>();
                for (int i = 0; i < reportDetail.Fields.Count; ++i)
                {
                    Field f = reportDetail.Fields[i];

                    if (!detailedFields.Contains(f) &&
                         isFieldCalculated(reportDetail.Fields, i))
                    {
                        detailedFields.Add(f);
                    }
                }
                _detailedFields = detailedFields.ToArray();
            }

            // FilterLogicValue goes through its setter, so stored logic that starts with EX is
            // dropped.
            FValue = report.FilterValue.ToString();
            FilterLogicValue = report.Filters.FilterLogicValueSafe;

            _filterCoont = report.Filters.Count;

            ShowReportParameters = report.ShowReportParameters;
        }

        /// <summary>
        /// A field counts as calculated when it has a description and no operator of its own, and
        /// meets one more condition. It has an aggregate other than NONE or GROUP, has a
        /// coefficient, or is followed by a field with an operator, which makes it the head of an
        /// expression. Example: in X then Y, where only Y has an operator, X is calculated and Y is
        /// not.
        /// </summary>
        private bool isFieldCalculated(FieldCollection fields, int i)
        {
            var field = fields[i];
            if (field.Operator != FieldOperator.None || String.IsNullOrEmpty(field.Description))
            {
                return false;
            }

            if ((!String.IsNullOrEmpty(field.AggregateFunctionKey) &&
                !field.HasAnyOfFunctionKeys(StandardAggregateFunctionKey.NONE, StandardAggregateFunctionKey.GROUP)) ||
                !String.IsNullOrEmpty(field.Coefficient))
            {
                return true;
            }

            // check signs on next field - if next field has sign value
            if (i + 1 < fields.Count && field.Operator == FieldOperator.None &&
                    fields[i + 1].Operator != FieldOperator.None)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// After the base table it adds two hidden inputs, &lt;ClientID&gt;_EditColumnId and
        /// _EditValueId. On designer pages it then adds the show-parameters checkbox, the
        /// required-value selector and, if enabled, the filter logic box. A hidable reference edit
        /// comes last.
        /// </summary>
        protected override void CreateContentControls()
        {
            // The extra blank row for adding filters is requested only outside SimpleMode, and
            // this is set before the base call.
            CreateExtraRow = !SimpleMode;
            base.CreateContentControls();

            // Create hidden variables for edit column and value id's
            string editColumnIdStr = ClientID + "_EditColumnId";
            LiteralControl editColumnIdCtrl = new LiteralControl(string.Format("<input style=\"visibility:hidden;\" name=\"{0}\" id=\"{0}\" type=text value=\"\" />", editColumnIdStr));
            Content.Controls.Add(editColumnIdCtrl);
            string editValueIdStr = ClientID + "_EditValueId";
            LiteralControl editValueIdCtrl = new LiteralControl(string.Format("<input style=\"visibility:hidden;\" name=\"{0}\" id=\"{0}\" type=text value=\"\" />", editValueIdStr));
            Content.Controls.Add(editValueIdCtrl);

            if (!IsViewer)
            {
                // The checkbox table stays hidden while the report set has no filters.
                var reportParameterTableDisplayValue = _filterCoont > 0 ? "" : "none";
                Content.Controls.Add(new LiteralControl(string.Format("<table id=\"{0}_ShowReportParametersTable\" style=\"display:{1}\">", ClientID, reportParameterTableDisplayValue)));
                Content.Controls.Add(new LiteralControl("<tr><td>"));
                Content.Controls.Add(CreateCheckbox("ShowReportParameters", ShowReportParameters, "teltera.pages.designer.ShowFiltersInReportDescription_OnChange(this)", ""));
                Content.Controls.Add(new LiteralControl("</td><td>"));
                Content.Controls.Add(new LiteralControl(ManagedResources.Instance["ShowReportParameters"]));
                Content.Controls.Add(new LiteralControl("</td></tr></table>"));

                Content.Controls.Add(FiltredValueShouldBe());

                if (AdHocSettings.ShowFilterLogic)
                    Content.Controls.Add(FilterLogic());
            }

            Content.Controls.Add(new LiteralControl("<br>"));
            if (Content != null)
            {
                Content.Controls.Add(CreateHidableEdit("Iz-TextArea-ReferenceControl", 
                    AdHocSettings.FilterParameterWidth, "", "1",
                    "teltera.pages.designer.FilterValue_OnChange(this)", true));
            }
        }

        /// <summary>
        /// Builds the required-value row: a select that starts with "...", then one option per
        /// FilterValue member except None. Each option is labelled from resources, or with the
        /// humanised name, and valued with the humanised name. FValue is humanised the same way to
        /// preselect it, and UpdateReportSet strips spaces to parse it back.
        /// </summary>
        private Control FiltredValueShouldBe()
        {
            Control filtredValueShouldBe = new Control();
            filtredValueShouldBe.Controls.Add(
                new LiteralControl(string.Format("<table id = {0}_{1} >", ClientID, "TableValuesShouldBe")));
            filtredValueShouldBe.Controls.Add(
                new LiteralControl(string.Format("<tr>")));
            filtredValueShouldBe.Controls.Add(
                    CreateTextCell(ManagedResources.Instance["Require"]));

            var items = new ListItemCollection();
            items.Add("...");

            var allEnums =
                Enum.GetValues(typeof(FilterValue));
			for (int i = 0; i < allEnums.Length; ++i)
				{
                    FilterValue item = (FilterValue) allEnums.GetValue(i);
                    if (item == FilterValue.None)
					    continue;

                    var enumItem = ManagedResources.Instance[item.ToString()];
                    if (string.IsNullOrEmpty(enumItem)) enumItem = Utility.Humanize(item.ToString());
                    items.Add(new ListItem(enumItem, Utility.Humanize(item.ToString())));
				}
            filtredValueShouldBe.Controls.Add(CreateSelectCell("FilterValue",
                                        AdHocSettings.FunctionDropDownWidth,
                                       Utility.Humanize(FValue),
                                       "",
                                       "",
                                       items));

            filtredValueShouldBe.Controls.Add(CreateTextCell(ManagedResources.Instance["ParametersInViewer"]));
            filtredValueShouldBe.Controls.Add(new LiteralControl("</tr>"));
            filtredValueShouldBe.Controls.Add(new LiteralControl("</table>"));
            return filtredValueShouldBe;
        }

        /// <summary>
        /// Edit box for the logic expression, with FilterLogicEdit_OnChange run on blur. When the
        /// value is empty it shows the sample text, which the FilterLogicValue setter discards if
        /// that text is posted back.
        /// </summary>
        private Control FilterLogic()
        {
            Control filterLogic = new Control();
            filterLogic.Controls.Add(
                new LiteralControl(string.Format("<table id = {0}_{1} >", ClientID, "FilterLogic")));
            filterLogic.Controls.Add(
                new LiteralControl(string.Format("<tr>")));
            filterLogic.Controls.Add(
                CreateTextCell(ManagedResources.Instance["FilterLogic"]));

            var attributes = new NameValueCollection();
            attributes.Add("onblur", "teltera.pages.designer.FilterLogicEdit_OnChange();");

            filterLogic.Controls.Add(
                CreateEditCell("FilterLogicValue",
                                        AdHocSettings.FilterParameterWidth,
                                        (FilterLogicValue == "")
                                            ? "Ex:(1 OR 2) AND (3 OR 4)"
                                            : FilterLogicValue, attributes));
            filterLogic.Controls.Add(new LiteralControl("</tr>"));
            filterLogic.Controls.Add(new LiteralControl("</table>"));
            return filterLogic;
        }
        /// <summary>
        /// When true, UpdateControlState takes filters from the detail report's combined filters if
        /// a detail report exists.
        /// </summary>
        public bool CorrectOldReports = true;
        /// <summary>
        /// Set when CreateRow builds the shared column list, and passed to GetOperatorList for
        /// every row.
        /// </summary>
        private bool _isSpUsed;
        /// <summary>
        /// Set by CreateItem when any row posts a column, and reset by UpdateControlState; it gates
        /// collection replacement in UpdateReportSet.
        /// </summary>
        private bool wereNotNullColumns;

        /// <summary>
        /// Starts with an empty FilterCollection and with filter-specific hints for the insert and
        /// move buttons.
        /// </summary>
        public FilterList()
        {
            InternalItems = new FilterCollection();
            InsertAboveImageHint = ManagedResources.Instance["InsertFilterAbove"];
            InsertBelowImageHint = ManagedResources.Instance["InsertFilterBelow"];
            MoveDownImageHint = ManagedResources.Instance["MoveThisFilterDownOneRow"];
        }

        /// <summary>
        /// Adds the iz-table-filters class to the content table, plus simpleFilters in SimpleMode.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            string tableClass = "iz-table-filters";
            if (SimpleMode)
            {
                tableClass += " simpleFilters";
            }
            ContentTableAttributes += String.Format(" class=\"{0}\"", tableClass);
        }
    }
}
