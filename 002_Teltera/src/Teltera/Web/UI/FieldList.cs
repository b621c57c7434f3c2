/*
 * Renders and reads back the field grid of a report designer. Each report field gets one table row
 * with column, description, sort, grouping, arithmetic, function and format controls, plus a
 * hidden panel of advanced settings. Below the grid sit subtotal, delta, invert, hide-grid, pivot
 * and bulk add/remove controls. UpdateControlState copies the report's settings into the control
 * and builds the joined-table names, column list and lower-cased column lookup that CreateRow and
 * CreateExtraColumn read, so it has to run before those render. On postback, CreateItem rebuilds
 * one Field per posted row index from request keys named ClientID, underscore, control name and
 * index, and UpdateReport writes the page-level options and the pivot column with its value fields
 * back to the report.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Text;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Teltera.AdHoc;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;
using System.Linq;

namespace Teltera.Web.UI
{
    /// <summary>
    /// Hidden from the designer toolbox. Supplies the base editor control's header, row,
    /// posted-item, script, init and report-update overrides for a collection of Field objects.
    /// </summary>
    [ToolboxItem(false)]
    public class FieldList : ReportEditorBaseControl
    {
        /// <summary>
        /// Works together with AdHocSettings.AllowVisualGroups: only when both are true do the VG
        /// header cell and the per-row Master checkbox appear.
        /// </summary>
        public bool ShowVisualGroups { get { return _showVisualGroups; } set { _showVisualGroups = value; } }
        /// <summary>
        /// When true, UpdateReport takes grand and pivot totals from the posted checkboxes. When
        /// false, grand totals are on exactly when SubtotalsFunction is anything other than NONE,
        /// and pivot totals are left as they were.
        /// </summary>
        public bool ShowAddTotalsCheckbox { get { return _showAddTotalsCheckbox; } set { _showAddTotalsCheckbox = value; } }
        /// <summary>
        /// Both this and AdHocSettings.ShowArithmeticOperations must be true for the arithmetic
        /// column to appear, in the header and in every row.
        /// </summary>
        public bool ShowArithmeticOperations { get { return _showArithmeticOperations; } set { _showArithmeticOperations = value; } }

        /// <summary>
        /// Still read by UpdateReport. Only while this is true is SubtotalsFunction copied into the
        /// report's TotalsFunctionKey; otherwise that key is set to NONE.
        /// </summary>
        [Obsolete]
        public bool ShowTotalsFunctions
        {
            get
            {
                return _showTotalsFunctions;
            }
            set
            {
                _showTotalsFunctions = value;
            }
        }
        /// <summary>
        /// OnInit overwrites this with AdHocSettings.AllowDeltas, so a value assigned before
        /// initialization does not survive it.
        /// </summary>
        public bool ShowAddDeltas { get { return _showAddDeltas; } set { _showAddDeltas = value; } }
        public bool AllowSummaryDeltas
        {
            get
            {
                return _allowSummaryDeltas;
            }
            set
            {
                _allowSummaryDeltas = value;
            }
        }
        /// <summary>
        /// Off by default. When on, an Invert checkbox is rendered, and its posted state is what
        /// the Invert property reads on first access.
        /// </summary>
        public bool ShowInvertCheckbox
        {
            get
            {
                return _showInvertCheckbox;
            }
            set
            {
                _showInvertCheckbox = value;
            }
        }
        /// <summary>
        /// Defaults to AdHocSettings.ShowPivot. When true, several things change together: the
        /// pivot table, pivot subtotal checkbox and pivot button are rendered; the per-row Pivot
        /// checkbox column is dropped; the client table handlers switch to their ExtraColumns
        /// variants; and UpdateReport reads the pivot fields from the form.
        /// </summary>
        public bool ShowExtraColumn { get { return _showExtraColumn; } set { _showExtraColumn = value; } }
        /// <summary>
        /// OnInit replaces this with AdHocSettings.ShowTopInFields. When true, a numeric Show Top
        /// box bound to TopCount is rendered above the grid.
        /// </summary>
        public bool ShowTopResults { get; set; }
        [Obsolete]
        public bool ShowAllFieldsCheckBox { get; set; }
        /// <summary>
        /// When true, a 400px Title text box prefilled from the Title property is rendered in the
        /// bar above the grid.
        /// </summary>
        public bool ShowTitle { get; set; }

        /// <summary>
        /// A null value falls back to the localized resource on every read, while an empty string
        /// is kept as set. TotalsLabel2 works the same way with its own resource.
        /// </summary>
        public string TotalsLabel1
        {
            get
            {
                if (_totalsLabel1 == null)
                    return ManagedResources.Instance["AddSubtotalsUsing"];
                return _totalsLabel1;
            }
            set
            {
                _totalsLabel1 = value;
            }
        }
        public string TotalsLabel2
        {
            get
            {
                if (_totalsLabel2 == null)
                    return ManagedResources.Instance["UsingFunction"];
                return _totalsLabel2;
            }
            set
            {
                _totalsLabel2 = value;
            }
        }

        /// <summary>
        /// Its only use here is as the third argument of the client InitFieldTable call, rendered
        /// as true or false.
        /// </summary>
        public bool MustGroupOrFunction
        {
            get
            {
                return _mustGroupOrFunction;
            }
            set
            {
                _mustGroupOrFunction = value;
            }
        }

        /// <summary>
        /// The backing field is an object so that null can mean "not yet known". On first read the
        /// value becomes true exactly when the request carries the key ClientID_AddSubtotalsBox,
        /// which a browser posts only for a checked box. A value assigned earlier, for example by
        /// UpdateControlState, is returned without looking at the request.
        /// </summary>
        public bool AddTotals
        {
            get
            {
                if (_addTotals == null)
                {
                    string param = HttpContext.Current.Request.Params.Get(ClientID + "_AddSubtotalsBox");
                    _addTotals = (param != null);
                }
                return (bool)_addTotals;
            }
            set
            {
                _addTotals = value;
            }
        }
        /// <summary>
        /// Same lazy pattern as AddTotals, keyed on the pivot subtotal checkbox. That checkbox is
        /// rendered only when ShowAddTotalsCheckbox and ShowExtraColumn are both on.
        /// </summary>
        public bool AddPivotTotals
        {
            get
            {
                if (_addPivotTotals == null)
                {
                    string param = HttpContext.Current.Request.Params.Get(ClientID + "_AddPivotSubtotalsBox");
                    _addPivotTotals = (param != null);
                }
                return (bool)_addPivotTotals;
            }
            set
            {
                _addPivotTotals = value;
            }
        }
        /// <summary>
        /// Same lazy pattern, keyed on ClientID_Invert. That checkbox exists only when
        /// ShowInvertCheckbox is on, so otherwise an unassigned Invert reads as false on postback.
        /// </summary>
        public bool Invert
        {
            get
            {
                if (_invert == null)
                {
                    string param = HttpContext.Current.Request.Params.Get(ClientID + "_Invert");
                    _invert = (param != null);
                }
                return (bool)_invert;
            }
            set
            {
                _invert = value;
            }
        }
        /// <summary>
        /// Same lazy pattern, keyed on the AddDeltas checkbox rendered when ShowAddDeltas is on.
        /// </summary>
        public bool AddDeltas
        {
            get
            {
                if (_addDeltas == null)
                {
                    string param = HttpContext.Current.Request.Params.Get(ClientID + "_AddDeltas");
                    _addDeltas = (param != null);
                }
                return (bool)_addDeltas;
            }
            set
            {
                _addDeltas = value;
            }
        }
        /// <summary>
        /// Same lazy pattern. Its Hide grid checkbox is rendered on every CreateContentControls
        /// pass, not behind a display switch.
        /// </summary>
        public bool HideInRender
        {
            get
            {
                if (_hideInRender == null)
                {
                    string param = HttpContext.Current.Request.Params.Get(ClientID + "_HideInRender");
                    _hideInRender = (param != null);
                }
                return (bool)_hideInRender;
            }
            set
            {
                _hideInRender = value;
            }
        }
        /// <summary>
        /// Unlike the flags above, this has no separate unset state. NONE is the initial value, and
        /// every read that finds NONE consults the posted ClientID_subtotalsFunction value. Once a
        /// different key is stored, whether by a set or from the request, the request is ignored.
        /// Assigning NONE therefore does not stop a later read from picking up a posted value.
        /// </summary>
        public string SubtotalsFunction
        {
            get
            {
                if (_subtotalsFunction == (string)StandardAggregateFunctionKey.NONE)
                {
                    string subtotalsFunction = HttpContext.Current.Request.Params.Get(ClientID + "_subtotalsFunction");
                    if (subtotalsFunction != null)
                        _subtotalsFunction = subtotalsFunction;
                }
                return _subtotalsFunction;
            }
            set
            {
                _subtotalsFunction = value;
            }
        }
        /// <summary>
        /// On first access this reads the posted ClientID_Title through Page.Request. An absent
        /// value becomes an empty string, which is cached so later reads skip the request.
        /// </summary>
        public string Title
        {
            get
            {
                if (_title == null)
                {
                    string param = Page.Request.Params.Get(ClientID + "_Title");
                    _title = param ?? "";
                }
                return _title;
            }
            set
            {
                _title = value;
            }
        }
        /// <summary>
        /// int.MinValue stands for "no limit entered". On first read, an empty or missing posted
        /// value keeps that sentinel, and any text int.Parse rejects (letters, or a number outside
        /// the Int32 range) falls back to it through the catch. Examples: "25" gives 25; "abc"
        /// gives int.MinValue; "-5" gives -5. Both of the last two render as an empty box, because
        /// the value is negative.
        /// </summary>
        public int TopCount
        {
            get
            {
                if (_topCount == null)
                {
                    _topCount = int.MinValue;
                    string param = Page.Request.Params.Get(ClientID + "_TopCount");
                    try
                    {
                        if (!string.IsNullOrEmpty(param))
                            _topCount = int.Parse(param);
                    }
                    catch { _topCount = int.MinValue; }
                }
                return (int)_topCount;
            }
            set
            {
                _topCount = value;
            }
        }
        /// <summary>
        /// Typed view over the base class's InternalItems, which the constructor sets to a
        /// FieldCollection. FixFieldsOrder reorders this collection in place during OnInit.
        /// </summary>
        public FieldCollection Items
        {
            get
            {
                return (FieldCollection)InternalItems;
            }
            set
            {
                InternalItems = value;
            }
        }
        /// <summary>
        /// When true, both field rows and pivot value rows get a Definition box in their advanced
        /// panel, and UpdateReport copies the posted pivot definitions into the value fields.
        /// </summary>
        public bool ShowDefinition
        {
            get
            {
                return _showDefinition;
            }
            set
            {
                _showDefinition = value;
            }
        }

        /// <summary>
        /// Controls the advanced-settings button and its hidden properties table in field rows and
        /// pivot value rows. UpdateReport reads the pivot rows' advanced values only while this is
        /// true, so turning it off leaves those Field properties at the defaults of a new Field.
        /// </summary>
        public bool ShowAdvancedButton
        {
            get
            {
                return _showAdvancedButton;
            }
            set
            {
                _showAdvancedButton = value;
            }
        }

        /// <summary>
        /// Gates the Quick Add button and the add-all/remove-all block. Add all and Remove all each
        /// also need their own AdHocSettings switch.
        /// </summary>
        public bool ShowAddAllFields
        {
            get
            {
                return _showAddAllFields;
            }
            set
            {
                _showAddAllFields = value;
            }
        }

        /// <summary>
        /// Names the client function that handles table changes. The ExtraColumns variant is chosen
        /// whenever the pivot table is shown, and TableInitialized below follows the same choice
        /// for the init handler.
        /// </summary>
        public override string TableChangedHandler
        {
            get
            {
                if (!ShowExtraColumn)
                    return "teltera.pages.designer.TableList_OnChange";
                else
                    return "teltera.pages.designer.TableListWithExtraColumns_OnChange";
            }
        }

        public override string TableInitialized
        {
            get
            {
                if (!ShowExtraColumn)
                    return "teltera.pages.designer.TableList_OnInit";
                else
                    return "teltera.pages.designer.TableListWithExtraColumns_OnInit";
            }
        }

        /// <summary>
        /// Builds the header row as raw literals inside a PlaceHolder. The optional cells (Group,
        /// VG, Pivot, Arithmetic) use the same conditions as the matching cells in CreateRow, so
        /// header and row columns line up. Changing a condition in one place means changing it in
        /// the other.
        /// </summary>
        protected override Control CreateHeader()
        {
            PlaceHolder ph = new PlaceHolder();
            // With ShowHeader off, the thead is still emitted, only with zero height and hidden,
            // so the column structure stays in the markup.
            ph.Controls.Add(ShowHeader ? new LiteralControl("<thead><tr>") : new LiteralControl("<thead style='height:0px;visibility:hidden'><tr>"));
            ph.Controls.Add(CreateHeaderCellTh(ManagedResources.Instance["Field"]));
            ph.Controls.Add(CreateHeaderCellTh(ManagedResources.Instance["Description"]));
            ph.Controls.Add(CreateHeaderCellTh(ManagedResources.Instance["SortA"], ManagedResources.Instance["SortTheResultsByThisFieldInAscendingOrder"]));
            // When grouping is offered inside the function dropdown instead, neither the header
            // nor the rows get a separate Group column.
            if (!AdHocSettings.ShowGroupInFunctionDropdown)
                ph.Controls.Add(CreateHeaderCellTh(ManagedResources.Instance["Group"]));
            if (AdHocSettings.AllowVisualGroups && ShowVisualGroups)
                ph.Controls.Add(CreateHeaderCellTh(ManagedResources.Instance["VG"],
                    ManagedResources.Instance["VisualGroups"]));
            // The per-row Pivot column exists only when the separate pivot table is not shown.
            if (AdHocSettings.ShowPivot && !ShowExtraColumn && AdHocSettingsNew.ShowPivotCheckboxInSummary)
                ph.Controls.Add(CreateHeaderCellTh(ManagedResources.Instance["P"], ManagedResources.Instance["Pivot"]));
            if (AdHocSettings.ShowArithmeticOperations && ShowArithmeticOperations)
                ph.Controls.Add(CreateHeaderCellTh(ManagedResources.Instance["A"],
                    ManagedResources.Instance["Arithmetic"],
                    true,
                    false,
                    (string)null,
                    "margin-left:5px;"));
            // Receives AdHocSettings.ShowFunctions, the same setting whose false value makes
            // CreateRow render its Function select as hidden.
            ph.Controls.Add(CreateHeaderCellTh(ManagedResources.Instance["Function"], AdHocSettings.ShowFunctions));
            ph.Controls.Add(CreateHeaderCellTh(ManagedResources.Instance["Format"]));
            // The unlabelled cells sit above the trailing per-row cells: remove, insert, advanced
            // button and panel, drag icon and the hidden field id.
            ph.Controls.Add(CreateHeaderCellTh(""));

            ph.Controls.Add(CreateHeaderCellTh(""));
            ph.Controls.Add(CreateHeaderCellTh(""));
            ph.Controls.Add(CreateHeaderCellTh(""));
            ph.Controls.Add(CreateHeaderCellTh(""));
            ph.Controls.Add(CreateHeaderCellTh(""));
            ph.Controls.Add(CreateHeaderCellTh(""));
            ph.Controls.Add(CreateHeaderCellTh("", false));

            ph.Controls.Add(new LiteralControl("</tr></thead>"));
            return ph;
        }

        /// <summary>
        /// Adds the title/top bar to Content before calling the base, then, after the base call,
        /// appends the pivot table, option checkboxes, message spans and bulk buttons to Controls.
        /// The checkbox names used here are the suffixes that the lazy properties look up on
        /// postback.
        /// </summary>
        protected override void CreateContentControls()
        {
            if (ShowTitle || ShowTopResults)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("<table><tr>");
                if (ShowTitle)
                {
                    sb.Append("<td>");
                    sb.Append(ManagedResources.Instance["Title"]);
                    sb.Append("</td><td>");
                    // CreateEdit's Text is spliced into the string builder, so the whole title/top
                    // bar becomes a single literal control.
                    sb.Append(CreateEdit("Title", 400, Title, (string)null).Text);
                    sb.Append("</td>");
                }
                if (ShowTopResults)
                {
                    sb.Append("<td>");
                    sb.Append(ManagedResources.Instance["ShowTop"]);
                    sb.Append("</td><td>");
                    NameValueCollection attributes = new NameValueCollection();
                    // The keydown hook is guarded with a typeof test, so typing causes no script
                    // error when EBC_ValidateNumberInput is not defined on the page.
                    attributes.Add("onkeydown", "if (typeof EBC_ValidateNumberInput != 'undefined') EBC_ValidateNumberInput(event);");
                    // A negative TopCount, including the int.MinValue sentinel, renders as an
                    // empty box.
                    sb.Append(CreateEdit("TopCount", Unit.Pixel(50), TopCount < 0 ? "" : TopCount.ToString(), attributes).Text);
                    sb.Append("</td>");
                }
                sb.Append("</tr></table>");
                Content.Controls.Add(new LiteralControl(sb.ToString()));
            }
            base.CreateContentControls();

            // The pivot table goes after the base content. The script passes ClientID_ExtraColumn,
            // the same id CreateExtraColumn gives the table.
            if (ShowExtraColumn)
            {
                Controls.Add(CreateExtraColumn());
                Controls.Add(new LiteralControl(string.Format("<script type='text/javascript' language='JavaScript'> teltera.pages.designer.InitPivotTable(\"{0}\"); </script>", (ClientID + "_ExtraColumn"))));
            }

            // The opening and closing div literals bracket only the subtotals table, so
            // ClientID_TotalsDiv covers that area and none of the option tables that follow.
            Controls.Add(new LiteralControl(string.Format("<div id='{0}_TotalsDiv'>", ClientID)));
            HtmlTable ht = new HtmlTable();
            Controls.Add(ht);
            ht.CellPadding = 0;
            ht.CellSpacing = 0;
            HtmlTableRow tr = new HtmlTableRow();
            ht.Rows.Add(tr);
            if (ShowAddTotalsCheckbox)
            {
                // Each option table starts with the same 1px empty cell, followed by a checkbox
                // cell and a label cell.
                HtmlTableCell td = new HtmlTableCell();
                td.Width = "1px";
                tr.Cells.Add(td);
                tr.Cells.Add(td = new HtmlTableCell());
                // The checkbox name AddSubtotalsBox matches the key AddTotals reads, so the
                // checked state round-trips through the post.
                td.Controls.Add(CreateCheckbox("AddSubtotalsBox", AddTotals, "", ""));
                tr.Cells.Add(td = new HtmlTableCell());
                td.Controls.Add(new LiteralControl(
                    ManagedResources.Instance["AddSubtotals"]
                    ));
                if (ShowExtraColumn)
                {
                    td = new HtmlTableCell();
                    td.Width = "10px";
                    tr.Cells.Add(td);
                    tr.Cells.Add(td = new HtmlTableCell());
                    HtmlTable hExtra = new HtmlTable();
                    hExtra.ID = "ExtraColumn_Subtotal";
                    td.Controls.Add(hExtra);
                    // tr is reassigned to the nested table's row, so the cells added next go into
                    // ExtraColumn_Subtotal rather than the outer row.
                    hExtra.Rows.Add(tr = new HtmlTableRow());
                    tr.Cells.Add(td = new HtmlTableCell());
                    td.Controls.Add(CreateCheckbox("AddPivotSubtotalsBox", AddPivotTotals, "", ""));
                    tr.Cells.Add(td = new HtmlTableCell());
                    td.Controls.Add(new LiteralControl(
                        ManagedResources.Instance["AddPivotSubtotals"]
                        ));
                    // Without a pivot column, the pivot subtotal option is still rendered but
                    // hidden with display:none.
                    if (_extraColumn == null)
                        hExtra.Style["display"] = "none";
                }
            }
            Controls.Add(new LiteralControl("</div>"));

            // ShowAddDeltas is taken from AdHocSettings.AllowDeltas in OnInit. The checkbox name
            // pairs with the key the AddDeltas property reads.
            if (ShowAddDeltas)
            {
                ht = new HtmlTable();
                Controls.Add(ht);
                ht.CellSpacing = 0;
                ht.CellPadding = 0;
                tr = new HtmlTableRow();
                ht.Rows.Add(tr);
                HtmlTableCell td = new HtmlTableCell();
                td.Width = "1px";
                tr.Cells.Add(td);
                tr.Cells.Add(td = new HtmlTableCell());
                td.Controls.Add(CreateCheckbox("AddDeltas", AddDeltas, (string)null));
                tr.Cells.Add(td = new HtmlTableCell());
                td.Controls.Add(new LiteralControl(
                    ManagedResources.Instance["AddDeltas"]
                    ));
            }
            if (ShowInvertCheckbox)
            {
                ht = new HtmlTable();
                Controls.Add(ht);
                ht.CellSpacing = 0;
                ht.CellPadding = 0;
                ht.Rows.Add(tr = new HtmlTableRow());
                HtmlTableCell td = new HtmlTableCell();
                td.Width = "1px";
                tr.Cells.Add(td);
                tr.Cells.Add(td = new HtmlTableCell());
                td.Controls.Add(CreateCheckbox("Invert", Invert, (string)null));
                tr.Cells.Add(td = new HtmlTableCell());
                td.Controls.Add(new LiteralControl(
                    ManagedResources.Instance["Invert"]
                    ));
            }
            // Rendered unconditionally; its state comes from, and posts back to, HideInRender.
            ht = new HtmlTable();
            Controls.Add(ht);
            ht.CellSpacing = 0;
            ht.CellPadding = 0;
            ht.Rows.Add(tr = new HtmlTableRow());
            HtmlTableCell td2 = new HtmlTableCell();
            td2.Width = "1px";
            tr.Cells.Add(td2);
            tr.Cells.Add(td2 = new HtmlTableCell());
            td2.Controls.Add(CreateCheckbox("HideInRender", HideInRender, (string)null));
            tr.Cells.Add(td2 = new HtmlTableCell());
            td2.Controls.Add(new LiteralControl(
                ManagedResources.Instance["HideGrid"]
                ));

            // Starts empty and hidden; nothing on the server writes into this span.
            LiteralControl control = new LiteralControl(string.Format("<span id={0}_Message style='display:none;width:100%;font-weight:bold;color:red'></span>", ClientID));
            Controls.Add(control);

            // Shown when the current report set flags its fields as reordered. The message is
            // fixed English text, not a resource.
            if (AdHocContext.CurrentReportSet.FieldsOrderChanged)
            {
                LiteralControl control1 = new LiteralControl(string.Format("<span id={0}_MessageReorder style='display:block;width:100%;font-weight:bold;color:red'>We have detected that you have fields in nested repeaters. In order to maintain your report's integrity, they have been automatically sorted. If you intended on ordering the the columns differently, you will need to update your form so that each level of fields in the nested repeaters reflects the proper order and save the report again.</span>", ClientID));
                Controls.Add(control1);

            }

            // FixFieldsOrder sets _vgFieldsChanged during OnInit, so this notice appears on the
            // render after visual-group fields were moved to the front or had an ascending sort
            // forced on them.
            if (_vgFieldsChanged)
            {
                LiteralControl control1 = new LiteralControl(string.Format("<span id={0}_MessageVgFixed style='display:block;width:100%;font-weight:bold;color:red'>Visual Group Fields have been reordered and sorted because VG fields must be listed first and have sort enabled.</span>", ClientID));
                Controls.Add(control1);
            }

            // Hidden by default. Its text comes from a resource, unlike the two fixed notices
            // above.
            LiteralControl control1_Totals = new LiteralControl(string.Format("<span id={0}_MessageTotals style='display:none;width:100%;font-weight:bold;color:red'>{1}</span>", ClientID, ManagedResources.Instance["SortingShouldPresentIfSubtotalsIsUsed"]));
            Controls.Add(control1_Totals);

            Controls.Add(new LiteralControl("<br>"));

            if (ShowAddAllFields)
            {
                // The QuickAdd client handler receives the checkbox-list column count, the minimum
                // elements per column and the field width from settings, inserted as bare script
                // literals.
                Controls.Add(CreateButton("QuickAdd", ManagedResources.Instance["QuickAdd"], ManagedResources.Instance["QuickAdd"], string.Format("teltera.pages.designer.QuickAddButton_OnClick('{0}',{1},{2}, {3})", ClientID, AdHocSettings.CheckBoxListColumns, AdHocSettings.QuickAddMinElementsInColumn, AdHocSettings.QuickAddFieldWidth), null));
                Controls.Add(new LiteralControl("&nbsp;"));
            }

            if (ShowExtraColumn)
            {
                // The button's label starts as the remove-pivot text and switches to the add-pivot
                // text when the report has no pivot column. Its handler gets the pivot table id
                // and the button itself.
                HtmlInputButton button = new HtmlInputButton("button");
                button.ID = "ShowPivot";
                button.Value = ManagedResources.Instance["jsRemovePivot"];
                button.Attributes["onclick"] = string.Format("teltera.pages.designer.PivotButton_OnClick('{0}_ExtraColumn', this)", ClientID);
                button.Attributes["style"] = "background-color:LightGray;border:1px solid DarkGray";
                button.Attributes["class"] = "iz-button";
                if (_extraColumn == null)
                    button.Attributes["value"] = ManagedResources.Instance["jsAddPivot"];
                Controls.Add(button);
                Controls.Add(new LiteralControl("&nbsp;"));
            }

            if (ShowAddAllFields)
            {
                if (AdHocSettings.ShowAddAll)
                {
                    // Options come from the entry under the empty-string key of GetUsedTablesList.
                    // With no joined tables, or no such entry, the select is rendered with no
                    // options.
                    string availableTables = "";
                    if (_joinedTables != null)
                        foreach (ListItem item in (ResponseServer.GetUsedTablesList(_joinedTables)[""] as ListItemCollection) ?? new ListItemCollection())
                            availableTables += string.Format("<option value=\"{0}\">{1}</option>", item.Value, item.Text);
                    Controls.Add(new LiteralControl(string.Format("<span>{0}</span>&nbsp;&nbsp;<select name=\"{1}_AllTables\" id=\"{1}_AllTables\">{2}</select>", ManagedResources.Instance["AddAllFieldsFrom"], ClientID, availableTables)));
                    Controls.Add(CreateButton("Ok", ManagedResources.Instance["AddAll"], ManagedResources.Instance["AddAllFields"], string.Format("teltera.pages.designer.AddAllButton_OnClick('{0}')", ClientID), null));
                    Controls.Add(new LiteralControl("&nbsp;"));
                }

                if (AdHocSettings.ShowRemoveAll)
                {
                    Controls.Add(CreateButton("RemoveAll", ManagedResources.Instance["RemoveAll"], ManagedResources.Instance["RemovesAllFields"], string.Format("teltera.pages.designer.RemoveAllButton_OnClick('{0}')", ClientID), null));

                    Controls.Add(new LiteralControl("&nbsp;"));
                }

                // Exposes AdHocSettings.AddAllFilterRegex to client script as the global variable
                // addAllFilterRegexp.
                Controls.Add(new LiteralControl(string.Format("<script type='text/javascript'>var addAllFilterRegexp = '{0}';</script>", AdHocSettings.AddAllFilterRegex)));
            }
        }
        /// <summary>
        /// By default the display switches show visual groups, the subtotals checkbox, arithmetic
        /// and deltas, and hide the totals function, summary deltas and invert options.
        /// </summary>
        private bool _showVisualGroups = true;
        private bool _showAddTotalsCheckbox = true;
        private bool _showArithmeticOperations = true;
        private bool _showTotalsFunctions = false;
        private bool _showAddDeltas = true;
        private bool _allowSummaryDeltas = false;
        private bool _showInvertCheckbox = false;
        /// <summary>
        /// Reset and set only by FixFieldsOrder; read only when deciding whether to render the VG
        /// reorder notice.
        /// </summary>
        private bool _vgFieldsChanged = false;
        /// <summary>
        /// Read from AdHocSettings.ShowPivot when the control instance is created.
        /// </summary>
        private bool _showExtraColumn = AdHocSettings.ShowPivot;
        /// <summary>
        /// Table names of the report's joins, built in UpdateControlState with a *n suffix on
        /// repeats. Source of both the column list and the add-all table list.
        /// </summary>
        private string[] _joinedTables;
        /// <summary>
        /// Maps a group key to a ListItemCollection of selectable columns, as UpdateControlState
        /// enumerates it.
        /// </summary>
        private Hashtable _columnList;
        /// <summary>
        /// Used as a set of the lower-cased column values from _columnList; the stored int is
        /// always 0. Null until UpdateControlState builds it, and CreateRow and CreateExtraColumn
        /// dereference it.
        /// </summary>
        private Dictionary<string, int> _columnDict = null;
        private string _totalsLabel1;
        private string _totalsLabel2;
        private bool _mustGroupOrFunction = false;
        /// <summary>
        /// Object-typed so that null marks "not assigned and not yet read from the request". The
        /// lazy properties unbox these as bool, and _topCount as int.
        /// </summary>
        private object _addTotals;
        private object _addPivotTotals;
        private object _invert;
        private object _addDeltas;
        private object _hideInRender;
        /// <summary>
        /// NONE doubles as the "not set" marker for SubtotalsFunction's request lookup.
        /// </summary>
        private string _subtotalsFunction = (string)StandardAggregateFunctionKey.NONE;
        private bool _showDefinition = false;
        private string _title;
        private object _topCount;
        /// <summary>
        /// The pivot column and its value fields, both taken from the report in UpdateControlState.
        /// CreateExtraColumn needs _extraColumnValue to be non-null.
        /// </summary>
        private Field _extraColumn;
        private FieldCollection _extraColumnValue;
        private bool _showAddAllFields = true;
        private bool _showAdvancedButton = true;

        /// <summary>
        /// Moves every visual-group (Master) field to the front, keeping the relative order within
        /// both groups, and gives any Master field without a sort an ascending one. The backward
        /// scan collects Master fields last-first, and inserting each at index 0 reverses that
        /// again. Example: [A, V1, B, V2] collects [V2, V1] and leaves [A, B]; the inserts give
        /// [V2, A, B], then [V1, V2, A, B]. Null entries are skipped and stay among the non-Master
        /// fields.
        /// </summary>
        private void FixFieldsOrder()
        {
            _vgFieldsChanged = false;
            List<Field> vgFields = new List<Field>();
            bool fieldsExist = false;
            // Scanning backwards means RemoveAt(i) only shifts entries that were already visited.
            for (int i = Items.Count - 1; i >= 0; i--)
            {
                Field field = Items[i];
                if (field != null)
                {
                    if (field.Master)
                    {
                        if (field.OrderType == OrderType.NONE)
                        {
                            field.OrderType = OrderType.ASC;
                            _vgFieldsChanged = true;
                        }
                        vgFields.Add(field);
                        Items.RemoveAt(i);
                        fieldsExist = true;
                    }
                    else
                    {
                        // fieldsExist means a Master field was already seen at a higher index, so
                        // this non-Master field stood ahead of it and the order really changes.
                        if (fieldsExist)
                            _vgFieldsChanged = true;
                    }
                }
            }
            foreach (Field vgField in vgFields)
            {
                Items.Insert(0, vgField);
            }
        }

        /// <summary>
        /// Builds the pivot editor as raw literal markup inside a plain Control. It has one header
        /// row choosing the pivot column and its function, then one row per value field with
        /// column, function, format, optional label and an advanced panel much like the field rows
        /// have. It reads _columnDict and _extraColumnValue, which only UpdateControlState assigns.
        /// Control names carry the Extra prefix that UpdateReport reads back.
        /// </summary>
        private Control CreateExtraColumn()
        {
            Control fake = new Control();
            string tableId = ClientID + "_ExtraColumn";
            // min='2' and eventID are custom attributes on the table markup; the id matches the
            // one passed to InitPivotTable.
            fake.Controls.Add(new LiteralControl(string.Format("<table id = {0} min='2' eventID = '{1}' class=\"iz-table-extrafield\">", tableId, ClientID)));
            // Normally already filled by UpdateControlState; this check only builds the list from
            // _joinedTables if it is still missing.
            if (_columnList == null)
                _columnList = ResponseServer.GetColumnList(_joinedTables);

            // Keys are the column name, plus an apostrophe and the table alias when one exists,
            // lower-cased, the same form _columnDict holds; for example, column Amount with alias
            // o gives "amount'o". inList is true when at least one value field refers to an
            // available column, and false when there are no value fields.
            bool inList = _extraColumnValue.Any(f => f != null && _columnDict.ContainsKey((f.ColumnName + (string.IsNullOrEmpty(f.AliasTable) ? "" : "'" + f.AliasTable)).ToLower()));

            string columnValue = "...";
            string display = "none";
            // The rows stay hidden unless some value field is available and the pivot column
            // itself is found in _columnDict. columnValue keeps its original casing for the
            // select, while the lookup lowers it.
            if (inList && (_extraColumn != null))
            {
                columnValue = _extraColumn.ColumnName;
                if (!string.IsNullOrEmpty(_extraColumn.AliasTable))
                    columnValue += "'" + _extraColumn.AliasTable;
                if (_columnDict.ContainsKey(columnValue.ToLower()))
                    display = "";
            }

            // userChanged is emitted only when a pivot column exists; the value rows below set it
            // per value field the same way.
            bool isChanged = _extraColumn != null;
            fake.Controls.Add(new LiteralControl(string.Format("<tr style='display:{0}'{1}>", display, isChanged ? " userChanged = 'true'" : "")));
            fake.Controls.Add(CreateTextCell(string.Format("<nobr>{0}</nobr>", ManagedResources.Instance["AddPivotColumnsFor"])));
            fake.Controls.Add(CreateSelectCell("ExtraColumn", AdHocSettings.ColumnDropDownWidth, columnValue, "teltera.pages.designer.PivotColumn_OnChange(event, this, 'ExtraColumn')", "", _columnList));
            fake.Controls.Add(CreateTextCell(string.Format("<a id={0}_valueWord >{1}</a>", tableId, ManagedResources.Instance["Using"])));
            Hashtable functionList;
            // The function choices depend on the pivot column's SQL type group. Without a column
            // or its DbColumn, a list holding only "..." under the empty key is used instead; the
            // same placeholder is built for every list below that has nothing to offer.
            if (_extraColumn != null && _extraColumn.DbColumn != null)
                functionList = ResponseServer.GetFunctionList(Utility.GetSqlTypeGroup(_extraColumn.DbColumn.SqlType).ToString(), "", null, true, false, true, false, false);
            else
            {
                functionList = new Hashtable(); ListItemCollection list = new ListItemCollection(); list.Add(new ListItem("...", "...")); functionList.Add("", list);
            }
            // Without a pivot column the function select is preset to NONE.
            fake.Controls.Add(CreateSelectCell("ExtraFunction", AdHocSettings.FunctionDropDownWidth, (_extraColumn == null) ? (string)StandardAggregateFunctionKey.NONE : _extraColumn.AggregateFunctionKey, "", "", functionList));
            fake.Controls.Add(CreateTextCell(string.Format("<a id={0}_functionWord >{1}</a>", tableId, ManagedResources.Instance["FunctionCapital"])));
            fake.Controls.Add(new LiteralControl("</tr>"));
            {
                // Math.Max makes one blank value row render when there are no value fields yet.
                int count = Math.Max(_extraColumnValue.Count, 1);
                for (int i = 0; i < count; i++)
                {
                    columnValue = "...";
                    // Index positions beyond the existing value fields, possible only in the
                    // single-blank-row case, map to a null field.
                    Field f = (i < _extraColumnValue.Count) ? _extraColumnValue[i] : null;
                    if (f != null)
                    {
                        columnValue = f.ColumnName;
                        if (!string.IsNullOrEmpty(f.AliasTable))
                            columnValue += "'" + f.AliasTable;
                    }
                    isChanged = f != null;
                    // Every value row shares the id ClientID_ExtraColumn_valueTR, carries
                    // multyPivots='1' and uses the same display value as the header row.
                    fake.Controls.Add(new LiteralControl(string.Format("<tr id={0}_valueTR style='display:{1}'{2}{3}>", tableId, display, isChanged ? " userChanged = 'true'" : "", " multyPivots='1'")));
                    fake.Controls.Add(CreateTextCell(string.Format("<nobr>{0}</nobr>", ManagedResources.Instance["CalculateCellValuesOn"])));
                    fake.Controls.Add(CreateSelectCell("ExtraValue", AdHocSettings.ColumnDropDownWidth, columnValue, "teltera.pages.designer.PivotColumn_OnChange(event, this, 'ExtraValue')", "", _columnList));
                    fake.Controls.Add(CreateTextCell(string.Format("<nobr>{0}</nobr>", ManagedResources.Instance["FieldWith"])));
                    // Value functions use a different flag set and the "..." extra argument
                    // compared with the pivot column's function list above.
                    if (f != null && f.DbColumn != null)
                        functionList = ResponseServer.GetFunctionList(Utility.GetSqlTypeGroup(f.DbColumn.SqlType).ToString(), "", "...", true, false, false, false, false);
                    else
                    {
                        functionList = new Hashtable(); ListItemCollection list = new ListItemCollection(); list.Add(new ListItem("...", "...")); functionList.Add("", list);
                    }
                    string value = (f == null) ? (string)StandardAggregateFunctionKey.NONE : f.AggregateFunctionKey;
                    string onchange = "teltera.pages.designer.FunctionSelect_OnChange(event, this, 'ExtraValue', 'ExtraValueFunction', 'ExtraFormat')";
                    fake.Controls.Add(CreateSelectCell("ExtraValueFunction", AdHocSettings.FunctionDropDownWidth, value, onchange, "", functionList));
                    fake.Controls.Add(CreateTextCell(string.Format("<nobr>{0}</nobr>", ManagedResources.Instance["FunctionAnd"])));
                    // The format list follows the value field's column type, but a known output
                    // type of its aggregate function takes precedence. A function that turns text
                    // into a number therefore gets numeric formats.
                    if (f != null)
                    {
                        SqlType sqlType = SqlType.Unknown;
                        if (f.DbColumn != null)
                            sqlType = f.DbColumn.SqlType;
                        if (f.AggregateFunction != null && f.AggregateFunction.OutputType != SqlType.Unknown)
                            sqlType = f.AggregateFunction.OutputType;
                        functionList = ResponseServer.GetFormatList(Utility.GetSqlTypeGroup(sqlType).ToString(), false);
                    }
                    else
                    {
                        functionList = new Hashtable(); ListItemCollection list = new ListItemCollection(); list.Add(new ListItem("...", "...")); functionList.Add("", list);
                    }
                    // Blank rows default to the "{0}" format string, which shows the value
                    // unchanged.
                    fake.Controls.Add(CreateSelectCell("ExtraFormat", AdHocSettings.FormatDropDownWidth, (f == null) ? "{0}" : f.FormatString, "", "", functionList));
                    fake.Controls.Add(CreateTextCell(ManagedResources.Instance["FormatDot"]));
                    // The "And with" and "label." text around the description box, and the box
                    // itself, are shown only when there are two or more value fields.
                    fake.Controls.Add(CreateTextCell(string.Format("<span class=\"{1}_ExtraDescription_Label1\" style=\"display:{0}\"> And with</span>",
                        _extraColumnValue.Count > 1 ? "inline" : "none", ClientID)));
                    NameValueCollection attr = new NameValueCollection();
                    attr.Add("class", string.Format("{0}_ExtraDescription", ClientID));
                    fake.Controls.Add(CreateEditCell("ExtraDescription", AdHocSettings.DescriptionWidth, (f == null || string.IsNullOrEmpty(f.Description)) ? "" : f.Description,
                        attr, string.Format("display:{0}", _extraColumnValue.Count > 1 ? "inline;" : "none;")));
                    fake.Controls.Add(CreateTextCell(string.Format("<span class=\"{1}_ExtraDescription_Label2\" style=\"display:{0}\">label.</span>",
                        _extraColumnValue.Count > 1 ? "inline" : "none", ClientID)));

                    // The remove and insert-below buttons call pivot-specific client handlers, not
                    // the EBC_ handlers used by field rows.
                    fake.Controls.Add(CreateImgCell("RemoveBtn", RemoveImageUrl, RemoveImageAlt, RemoveImageHint,
                        string.Format("teltera.pages.designer.PivotRowRemoveButton_OnClick(event, '{0}', true)", ClientID)));
                    fake.Controls.Add(CreateImgCell("InsertBelowBtn", InsertBelowImageUrl, InsertBelowImageAlt, InsertBelowImageHint,
                        string.Format("teltera.pages.designer.PivotRowInsertBelowButton_OnClick(event, '{0}')", ClientID)));
                    if (ShowAdvancedButton)
                    {
                        // field refers to the same possibly-null f. Every setting below falls back
                        // to an empty or example value for the blank template row.
                        Field field = f;
                        fake.Controls.Add(CreateImgCell("AdvancedButton", string.IsNullOrEmpty(AdHocSettings.ImagesPath) ? AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=advanced-settings.png" : AdHocSettings.ImagesPath + "advanced-settings.png", ManagedResources.Instance["AdvancedFieldSettings"], ManagedResources.Instance["AdvancedFieldSettings"],
                            string.Format("teltera.pages.designer.AdvancedPropertiesButton_OnClick(event, '{0}')", ClientID)));
                        // Every input in the advanced panel uses the same 260px width.
                        Unit collapsableCellWidth = Unit.Pixel(260);
                        StringBuilder propertiesTable = new StringBuilder("");
                        propertiesTable.AppendFormat("<table class=\"iz-table-properties\" align = 'left' style='display:none;' {0} {1}><tr>",
                            CreateNameAttribute("PropertiesTable"), CreateIdAttribute("PropertiesTable"));

                        propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["HideThisField"], ManagedResources.Instance["InvisibleDoNotShowThisFieldInTheReportOutput"]).Text);
                        // The checkbox left margin is 2px, or -2px when Utility.BrowserType
                        // reports IE. The same value is recomputed before later checkboxes.
                        int elementFix = 2;
                        if(Utility.BrowserType == Teltera.AdHoc.BrowserType.IE)
                        {
                            elementFix = -2;
                        }
                        LiteralControl checkBoxInvisible = CreateTableCell(CreateCheckbox("ExtraInvisible", field != null && !field.Visible, (string)null, "", false, string.Format("style=\"margin-left:{0}px\"", elementFix)));
                        propertiesTable.Append(checkBoxInvisible.Text);

                        propertiesTable.Append("</tr><tr>");
                        propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["Italic"]).Text);
                        LiteralControl checkBoxItalic = CreateTableCell(CreateCheckbox("ExtraItalic", field != null && field.IsItalic, "", "", false, string.Format("style=\"margin-left:{0}px\"", elementFix)));
                        propertiesTable.Append(checkBoxItalic.Text);

                        propertiesTable.Append("</tr><tr>");
                        propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["Bold"]).Text);
                        LiteralControl checkBoxBold = CreateTableCell(CreateCheckbox("ExtraBold", field != null && field.IsBold, "", "", false, string.Format("style=\"margin-left:{0}px\"", elementFix)));
                        propertiesTable.Append(checkBoxBold.Text);

                        propertiesTable.Append("</tr><tr>");
                        propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["Width"]).Text);
                        // An empty Unit is passed as null rather than its string form, so no width
                        // text is supplied.
                        LiteralControl editCellWidth = CreateEditCell("ExtraWidth", collapsableCellWidth, field == null ? "" : (field.Width.IsEmpty ? null : field.Width.ToString()), "");
                        propertiesTable.Append(editCellWidth.Text);

                        // Example text shown in the coefficient box when the field has no real
                        // coefficient.
                        const string exampleDefinition = @"example: COUNT(A) + SUM(B)";
                        propertiesTable.Append("</tr>");

                        if (AdHocSettings.ShowJustification)
                        {
                            // Defaults for a blank row: label centered, value alignment NotSet.
                            HorizontalAlign extraLabelAlign = field != null ? field.LabelJustification : HorizontalAlign.Center;
                            HorizontalAlign extraAlign = field != null ? field.Justification : HorizontalAlign.NotSet;
                            propertiesTable.Append("<tr>");
                            propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["LabelJustification"]).Text);
                            propertiesTable.Append(CreateTableCell(new MultivaluedCheckbox(ClientID + "_ExtraLabelJustification", AlignToolkit.AlignToString(extraLabelAlign), "labelJustification", true)).Text);
                            propertiesTable.Append("</tr>");

                            propertiesTable.Append("<tr>");
                            propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["ValueJustification"]).Text);
                            propertiesTable.Append(CreateTableCell(new MultivaluedCheckbox(ClientID + "_ExtraJustification", AlignToolkit.AlignToString(extraAlign), "justification", true)).Text);
                            propertiesTable.Append("</tr>");
                        }
                        if (_showDefinition)
                        {
                            propertiesTable.Append("<tr>");
                            propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["Definition"]).Text);
                            LiteralControl editCellDef = CreateEditCell("ExtraDefinition", collapsableCellWidth, field == null ? "" : field.Definition, "");
                            propertiesTable.Append(editCellDef.Text);
                            propertiesTable.Append("</tr>");
                        }

                        // A subreport counts as chosen when TargetReport is neither empty nor the
                        // "..." placeholder. That choice enables the drill-down style select and
                        // disables the Url box.
                        bool subreportExists = (field != null &&
                            ((field.TargetReport != "") && (field.TargetReport != "...")));
                        // With AdHocSettings.UseReportID, the stored web name is converted back
                        // for display; UpdateReport applies the reverse conversion to the posted
                        // value.
                        string selectedValue = field == null ? "..." : (AdHocSettings.UseReportID ? Utility.ReportWebNameToNormal(field.TargetReport) : field.TargetReport);
                        string onTargetReportChange = "teltera.pages.designer.SubreportSelect_OnChange(this)";
                        propertiesTable.Append("<tr>");
                        propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["Subreport"]).Text);
                        LiteralControl selectCellTargetReport = CreateTableCell(CreateSelect("ExtraSubreport", collapsableCellWidth, selectedValue, onTargetReportChange, (string)null, TargetReports));
                        propertiesTable.Append("<td><table style = 'width:100%'><tr>" + selectCellTargetReport.Text + "</tr></table></td>");
                        propertiesTable.Append("</tr>");
                        
                        string ExtraDrillDownDisplay = subreportExists ? "" : "disabled=true";
                        propertiesTable.Append("<tr>");
                        propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["DrillDownStyle"]).Text);
                        var list = Utility.GetDrilDownStyleList();
                        // When the target is this same report or "(AUTO)", only the EmbeddedDetail
                        // option is disabled and every other drill-down style stays enabled.
                        if (field != null && field.TargetReport != "")
                        {
                            if ((AdHocContext.CurrentReportSet.ReportFullName == field.TargetReport) || field.TargetReport == "(AUTO)")
                            {
                                foreach (ListItem item in list)
                                {
                                    item.Enabled = item.Value != "EmbeddedDetail";
                                }
                            }
                        }
                        LiteralControl selectTableTargetReport = CreateTableCell(CreateSelect("ExtraDrillDownStyle", collapsableCellWidth, field == null ? "" : field.DrillDownStyle, (string)null, ExtraDrillDownDisplay, list));
                        propertiesTable.Append(string.Format("<td><table style = 'width:100%'><tr>{0}</tr></table></td>", selectTableTargetReport.Text));
                        propertiesTable.Append("</tr>");
                        propertiesTable.Append("<tr>");
                        propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["Url"]).Text);
                        var editCellUrlAttr = new NameValueCollection();
                        // The example puts the configured parameter separator between the {0} and
                        // {1} parts. It serves as the initial text for blank rows and as the
                        // data-default attribute.
                        var exampleText = "example: Page.aspx?id={0}" + AdHocSettings.UrlParametersSeparator + "value={1}";
                        editCellUrlAttr.Add("data-default", exampleText);
                        if (subreportExists)
                            editCellUrlAttr.Add("disabled", "disabled");
                        LiteralControl editCellUrl = CreateEditCell("ExtraUrl", collapsableCellWidth, field == null ? exampleText : field.Url, editCellUrlAttr);
                        propertiesTable.Append(editCellUrl.Text);

                        propertiesTable.Append("</tr>");

                        // Subtotal title and value string rows appear only when AdHocSettingsNew
                        // enables them; UpdateReport applies the posted values under the same
                        // switches.
                        if (AdHocSettingsNew.ShowSubtotalTitle)
                        {
                            propertiesTable.Append("<tr>");
                            propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["SubtotalTitle"]).Text);
                            LiteralControl editCellSubTot = CreateEditCell("ExtraSubtotalTitle", collapsableCellWidth, field == null ? "" : field.SubtotalTitle, "");
                            propertiesTable.Append(editCellSubTot.Text);
                            propertiesTable.Append("</tr>");
                        }

                        if (AdHocSettingsNew.ShowValueString)
                        {
                            propertiesTable.Append("<tr>");
                            propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["ValueString"]).Text);
                            LiteralControl editCellValueString = CreateEditCell("ExtraValueString", collapsableCellWidth, field == null ? "" : field.ValueString, "");
                            propertiesTable.Append(editCellValueString.Text);
                            propertiesTable.Append("</tr>");
                        }

                        // Subtotal function choices come from the value column's type group, with
                        // a different flag set than the main function list.
                        if (field != null && field.DbColumn != null)
                            functionList = ResponseServer.GetFunctionList(Utility.GetSqlTypeGroup(field.DbColumn.SqlType).ToString(), "", null, false, true, false, false, false);
                        else
                        {
                            functionList = new Hashtable(); ListItemCollection list1 = new ListItemCollection(); list1.Add(new ListItem("...", "...")); functionList.Add("", list1);
                        }
                        propertiesTable.Append("<tr>");
                        propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["SubtotalFunction"]).Text);
                        // Blank rows preselect the DEFAULT subtotal function.
                        LiteralControl selectCellSubtF = CreateTableCell(CreateSelect("ExtraSubtotalFunction", collapsableCellWidth, field == null ? (string)SpecialFunctionKey.DEFAULT : field.SubtotalFunctionKey, "teltera.pages.designer.SubtotalFunctionSelect_OnChange(this)", "", functionList));
                        propertiesTable.Append("<td class=\"teltera-row-value\"><table style = 'width:100%'><tr>" + selectCellSubtF.Text + "</tr></table></td>");
                        propertiesTable.Append("</tr>");
                        // The subtotal expression row is visible only for blank rows or when the
                        // subtotal function is EXPRESSION.
                        propertiesTable.Append(string.Format("<tr {0}>", field == null || field.SubtotalFunctionKey == (string)SpecialFunctionKey.EXPRESSION ? "" : "style=\"display:none;\""));
                        propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["SubtotalExpression"]).Text);
                        propertiesTable.Append(CreateTextAreaEditCell("ExtraSubtotalExpression", collapsableCellWidth, field == null ? "" : field.SubtotalExpression, 4, 50).Text);

                        propertiesTable.Append("</tr>");

                        propertiesTable.Append("<tr>");
                        propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["GradientCellsShading"], ManagedResources.Instance["ShadeGradientDescription"]).Text);
                        elementFix = 2;
                        if (Utility.BrowserType == Teltera.AdHoc.BrowserType.IE)
                        {
                            elementFix = -2;
                        }
                        LiteralControl checkBoxGradient = CreateTableCell(CreateCheckbox("ExtraGradient", field != null && field.Gradient, (string)null, "", false, string.Format("style=\"margin-left:{0}px\"", elementFix)));
                        propertiesTable.Append(checkBoxGradient.Text);

                        propertiesTable.Append("</tr>");

                        propertiesTable.Append("<tr>");
                        propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["TextHighlight"]).Text);
                        NameValueCollection textHighlightCollection = new NameValueCollection();
                        // The data-default attribute holds the HTML-encoded example, while the box
                        // text for fields without a highlight uses the raw example.
                        textHighlightCollection.Add("data-default", StringToolkit.XssHtmlEncode(@"example: 5 to 6:Blue;""some\""s text"":Red"));
                        propertiesTable.Append(CreateEditCell("ExtraTextHighlight", collapsableCellWidth, field == null || field.TextHighlight == null ? @"example: 5 to 6:Blue;""some\""s text"":Red" : field.TextHighlight.HighlightDescription, textHighlightCollection).Text);
                        propertiesTable.Append("</tr>");
                        propertiesTable.Append("<tr>");
                        propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["CellHighlight"]).Text);
                        NameValueCollection highlightCollection = new NameValueCollection();
                        highlightCollection.Add("data-default", StringToolkit.XssHtmlEncode(@"example: 5 to 6:Blue;""some\""s text"":Red"));
                        propertiesTable.Append(CreateEditCell("ExtraCellHighlight", collapsableCellWidth, field == null || field.Highlight == null ? @"example: 5 to 6:Blue;""some\""s text"":Red" : field.Highlight.HighlightDescription, highlightCollection).Text);
                        propertiesTable.Append("</tr>");
                        propertiesTable.Append("<tr>");
                        propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["ValueRanges"]).Text);
                        propertiesTable.Append(CreateEditCell("ExtraValueRanges", collapsableCellWidth, field == null || field.ValueRanges == null ?
                            "example: 0 to 10:Under 10;10 to 100:10-100;100 to 10000:100+" : field.ValueRanges.RangeValueDescription, "").Text);
                        propertiesTable.Append("</tr>");

                        propertiesTable.Append("<tr>");
                        propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["ExpressionCoef"]).Text);
                        // The coefficient box shows the example definition unless the field has a
                        // coefficient that is non-empty and not "1" after trimming.
                        string exampleCoef = exampleDefinition;
                        if (field != null && !string.IsNullOrEmpty(field.Coefficient) && field.Coefficient.Trim() != "1")
                            exampleCoef = field.Coefficient;
                        propertiesTable.Append(CreateTextAreaEditCell("ExtraCoefficient", collapsableCellWidth, exampleCoef, 4, 50).Text);
                        propertiesTable.Append("</tr>");

                        propertiesTable.Append("</table>");
                        // The whole advanced panel is assembled as one string and added as a
                        // single literal cell.
                        fake.Controls.Add(CreateTableCell(new LiteralControl(propertiesTable.ToString())));
                    }
                    fake.Controls.Add(new LiteralControl("</tr>"));
                }
            }
            fake.Controls.Add(new LiteralControl("</table>"));
            return fake;
        }

        /// <summary>
        /// Renders one field as a table row. It returns null instead of markup when the field's
        /// column is not among the columns of the current joined tables. A null item is a blank
        /// template row whose column key is "...", so that row renders only if the column list
        /// contains a "..." value. A field with an arithmetic operator gets its description, sort,
        /// group, visual-group, invisible and format controls disabled, and its checkboxes
        /// unchecked.
        /// </summary>
        protected override Control CreateRow(object o, int index)
        {
            Field item = o as Field;
            PlaceHolder ph = new PlaceHolder();
            string columnValue = "...";
            if (item != null)
            {
                columnValue = item.ColumnName;
                if (!string.IsNullOrEmpty(item.AliasTable))
                    columnValue += "'" + item.AliasTable;
            }
            if (!_columnDict.ContainsKey(columnValue.ToLower()))
                return null;

            // index is zero-based here. The first row (index 0, (0+1)%2 == 1) gets iz-row-even,
            // and the second (index 1, (1+1)%2 == 0) gets iz-row-odd.
            ph.Controls.Add(new LiteralControl(string.Format("<tr class=\"teltera-field {0}\">", (index + 1) % 2 == 0 ? "iz-row-odd" : "iz-row-even")));

            // oldValue records the column selected at render time next to the select.
            ph.Controls.Add(CreateSelectCell("Column", AdHocSettings.ColumnDropDownWidth, columnValue, "teltera.pages.designer.ColumnSelect_OnChange(event, this)",
                string.Format("oldValue=\"{0}\"", columnValue), _columnList));
            var attr = new NameValueCollection();
            attr.Set("onchange", "teltera.pages.designer.DescriptionEdit_OnChange(event)");
            // FirstModification is false only for blank rows. htmlallowed marks the description
            // input, whose posted text CreateItem HTML-decodes.
            attr.Set("FirstModification", item == null ? "false" : "true");
            attr.Set("htmlallowed", "true");
            if (item != null && item.Operator != FieldOperator.None)
                attr.Set("disabled", "disabled");
            ph.Controls.Add(CreateEditCell("Description", AdHocSettings.DescriptionWidth, item == null ? "" : item.ClearDescription, attr));
            ph.Controls.Add(CreateCheckboxCell("Order", item != null && item.OrderType == OrderType.ASC && item.Operator == FieldOperator.None, "teltera.pages.designer.SortCheckbox_OnChange(event)", "", item != null && item.Operator != FieldOperator.None));
            if (!AdHocSettings.ShowGroupInFunctionDropdown)
                ph.Controls.Add(CreateCheckboxCell("Group", item != null && item.GroupBy && item.Operator == FieldOperator.None, "teltera.pages.designer.GroupCheckbox_OnChange(event)", "", item != null && item.Operator != FieldOperator.None));
            // This mutates the field itself: a grouped field with no aggregate function is given
            // the GROUP key, so the function dropdown shows the grouping, since there is no Group
            // checkbox in this mode.
            if (item != null && AdHocSettings.ShowGroupInFunctionDropdown && item.GroupBy && item.HasNoneAggregateFunction)
                item.AggregateFunctionKey = (string)StandardAggregateFunctionKey.GROUP;
            if (AdHocSettings.AllowVisualGroups && ShowVisualGroups)
                ph.Controls.Add(CreateCheckboxCell("Master", item != null && item.Master && item.Operator == FieldOperator.None, "teltera.pages.designer.VisualGroupCheckbox_OnChange(event)", "", item != null && item.Operator != FieldOperator.None));
            // The Pivot checkbox mirrors Master, the same flag as the VG checkbox. CreateItem
            // reads Master only from the Master checkbox.
            if (AdHocSettings.ShowPivot && !ShowExtraColumn && AdHocSettingsNew.ShowPivotCheckboxInSummary)
                ph.Controls.Add(CreateCheckboxCell("Pivot", item != null && item.Master, (string)null));
            if (AdHocSettings.ShowArithmeticOperations && ShowArithmeticOperations)
            {
                // Maps each operator to the symbol the client checkbox cycles through; the same
                // symbols, including "&lt;" and "&gt;", are parsed back in CreateItem.
                string onService = "&nbsp;";
                // arithmetic1 to arithmetic6 select the option set the MultivaluedCheckbox offers.
                // Numeric columns and COUNT/COUNT_DISTINCT use 1 or 2, date-time columns 5 or 6,
                // and anything else 3 or 4; the first of each pair is chosen when
                // AllowComparativeArithmetic is on. Rows without a field or DbColumn keep
                // arithmetic1.
                string arithmeticType = "arithmetic1";
                if (item != null)
                {
                    switch (item.Operator)
                    {
                        case FieldOperator.Minus: onService = "-"; break;
                        case FieldOperator.Plus: onService = "+"; break;
                        case FieldOperator.Product: onService = "*"; break;
                        case FieldOperator.Ratio: onService = "÷"; break;
                        case FieldOperator.Equal: onService = @"="; break;
                        case FieldOperator.Less: onService = "&lt;"; break;
                        case FieldOperator.Greater: onService = "&gt;"; break;
                    }
                    if (item.DbColumn != null)
                    {
                        string functionKey = item.AggregateFunctionKey;
                        SqlTypeGroup sqlTypeGroup = Utility.GetSqlTypeGroup(item.DbColumn.SqlType);
                        if (SqlToolkit.IsNumericSqlTypeGroup(sqlTypeGroup) ||
                            BaseFunctionKey.IsEquals(functionKey, StandardAggregateFunctionKey.COUNT, StandardAggregateFunctionKey.COUNT_DISTINCT))
                        {
                            arithmeticType = AdHocSettings.AllowComparativeArithmetic ? "arithmetic1" : "arithmetic2";
                        }
                        else if (sqlTypeGroup == SqlTypeGroup.DateTime)
                        {
                            arithmeticType = AdHocSettings.AllowComparativeArithmetic ? "arithmetic5" : "arithmetic6";
                        }
                        else
                        {
                            arithmeticType = AdHocSettings.AllowComparativeArithmetic ? "arithmetic3" : "arithmetic4";
                        }
                    }
                }
                ph.Controls.Add(CreateTableCell(new MultivaluedCheckbox(ClientID + "_ArithmeticOperation", onService, arithmeticType)));
            }
            Hashtable functionList;
            // Function choices follow the type group the field's value is expected to have. The
            // format list below asks for it with the first flag true, so the two lists can differ
            // for the same field.
            if (item != null && item.DbColumn != null)
                functionList = ResponseServer.GetFunctionList(item.GetExpectedValueSqlTypeGroup(false, false).ToString(), "", "...", true, false, false, false, false);
            else
            {
                functionList = new Hashtable(); ListItemCollection list = new ListItemCollection(); list.Add(new ListItem("...", "...")); functionList.Add("", list);
            }
            string svalue = (item == null) ? (string)StandardAggregateFunctionKey.NONE : item.AggregateFunctionKey;
            string sonchange = "teltera.pages.designer.FunctionSelect_OnChange(event, this)";
            // Rendered hidden rather than left out when AdHocSettings.ShowFunctions is false, so
            // the posted Function value still reaches CreateItem.
            ph.Controls.Add(CreateHidableSelectCell("Function", AdHocSettings.FunctionDropDownWidth, svalue, "Functions", sonchange, !AdHocSettings.ShowFunctions, functionList));
            if (item != null)
                functionList = ResponseServer.GetFormatList(item.GetExpectedValueSqlTypeGroup(true, false).ToString(), false);
            else
            {
                functionList = new Hashtable(); ListItemCollection list = new ListItemCollection(); list.Add(new ListItem("...", "...")); functionList.Add("", list);
            }
            string formatValue = (item == null) ? "{0}" : item.FormatString;
            string formatOnChange = "teltera.pages.designer.FormatSelect_OnChange(event, this)";
            // Format is locked for rows with an arithmetic operator, like the description.
            string formatDisabled = (item == null || item.Operator == FieldOperator.None) ? "" : @"disabled=""disabled""";
            ph.Controls.Add(CreateSelectCell("Format", AdHocSettings.FormatDropDownWidth, formatValue, formatOnChange, formatDisabled, functionList));

            // Field rows use the shared EBC_ client handlers for remove and, with ShowRowButtons,
            // insert above and below.
            ph.Controls.Add(CreateImgCell("RemoveBtn", RemoveImageUrl, RemoveImageAlt, RemoveImageHint,
                "javascript: EBC_RemoveNotLastRowHandler('Column', event);"));
            if (AdHocSettings.ShowRowButtons)
            {
                ph.Controls.Add(CreateImgCell("InsertAboveBtn", InsertAboveImageUrl, InsertAboveImageAlt, InsertAboveImageHint,
                    "javascript:EBC_InsertAboveHandler(event);"));
                ph.Controls.Add(CreateImgCell("InsertBelowBtn", InsertBelowImageUrl, InsertBelowImageAlt, InsertBelowImageHint,
                    "javascript:EBC_InsertBelowHandler(event);"));
            }
            if (ShowAdvancedButton)
            {
                ph.Controls.Add(CreateImgCell("AdvancedButton", string.IsNullOrEmpty(AdHocSettings.ImagesPath) ? AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=advanced-settings.png" : AdHocSettings.ImagesPath + "advanced-settings.png", ManagedResources.Instance["AdvancedFieldSettings"], ManagedResources.Instance["AdvancedFieldSettings"],
                    string.Format("teltera.pages.designer.AdvancedPropertiesButton_OnClick(event, '{0}')", ClientID)));
                // Panel built in the same way as the pivot rows' panel, but with field-only
                // settings such as column group, page break, multiline header, separator and
                // descending sort, and without the Extra prefix.
                Unit collapsableCellWidth = Unit.Pixel(260);
                int elementFix = 2;
                if(Utility.BrowserType == Teltera.AdHoc.BrowserType.IE)
                {
                    elementFix = -2;
                }
                StringBuilder propertiesTable = new StringBuilder("");
                propertiesTable.AppendFormat("<table class=\"iz-table-properties\" align = 'left' style='display:none;' {0} {1}><tr>",
                    CreateNameAttribute("PropertiesTable"), CreateIdAttribute("PropertiesTable"));

                propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["ColumnGroup"], ManagedResources.Instance["WillVisuallyCombineColumns"]).Text);

                NameValueCollection columnGroupExtraAttributes = new NameValueCollection
                    {
                        {
                            "htmlallowed", "true"
                        }
                    };

                // A missing column group is rendered as an empty box; CreateItem HTML-decodes the
                // posted value.
                string columnGroupValue = item == null || string.IsNullOrEmpty(item.ColumnGroup) ? "" : item.ColumnGroup;
                LiteralControl editCellColGroup = CreateEditCell("ColumnGroup", collapsableCellWidth,
                  columnGroupValue, columnGroupExtraAttributes);
                propertiesTable.Append(editCellColGroup.Text);

                propertiesTable.Append("</tr><tr>");
                propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["BreakPageAfterVisualGroup"], ManagedResources.Instance["BreakPageAfterVisualGroup"]).Text);
                // Page break and separator apply only to visual-group fields, so both checkboxes
                // are disabled for blank rows and non-Master fields.
                LiteralControl checkBoxPageBreak = CreateTableCell(CreateCheckbox("BreakPage", item != null && item.PageBreak, "", "", item == null || !item.Master, string.Format("style=\"margin-left:{0}px\"", elementFix)));
                propertiesTable.Append(checkBoxPageBreak.Text);

                propertiesTable.Append("</tr><tr>");
                propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["js_MultilineHeader"], ManagedResources.Instance["js_MultilineHeader"]).Text);
                LiteralControl checkBoxMultilineHeader = CreateTableCell(CreateCheckbox("IsMultilineHeader", item != null && item.IsMultilineHeader, "", "", false, string.Format("style=\"margin-left:{0}px\"", elementFix)));
                propertiesTable.Append(checkBoxMultilineHeader.Text);

                propertiesTable.Append("</tr><tr>");
                propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["HideThisField"], ManagedResources.Instance["InvisibleDoNotShowThisFieldInTheReportOutput"]).Text);
                // Invisible is unchecked and disabled for rows with an arithmetic operator, like
                // the sort and group checkboxes.
                LiteralControl checkBoxInvisible = CreateTableCell(CreateCheckbox("Invisible", item != null && !item.Visible && item.Operator == FieldOperator.None, (string)null, "",
                    item != null && item.Operator != FieldOperator.None, string.Format("style=\"margin-left:{0}px{1}\"", elementFix, "")));
                propertiesTable.Append(checkBoxInvisible.Text);

                propertiesTable.Append("</tr><tr>");
                propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["VGSeparator"], ManagedResources.Instance["SeparateGridByThisField"]).Text);
                LiteralControl checkBoxSeparator = CreateTableCell(CreateCheckbox("Separator", item != null && item.Separator, (string)null, "",
                    item == null || !item.Master, string.Format("style=\"margin-left:{0}px\"", elementFix)));
                propertiesTable.Append(checkBoxSeparator.Text);

                propertiesTable.Append("</tr><tr>");
                propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["SortD"], ManagedResources.Instance["SortTheResultsByThisFieldInDescendingOrder"]).Text);
                // Descending sort lives in the panel, while ascending is the main Order checkbox.
                // CreateItem lets descending win when both are posted.
                LiteralControl checkBoxOrderDesc = CreateTableCell(CreateCheckbox("OrderDesc", item != null && item.OrderType == OrderType.DESC && item.Operator == FieldOperator.None,
                    "", "", item != null && item.Operator != FieldOperator.None,
                    string.Format("style=\"margin-left:{0}px\"", elementFix)));
                propertiesTable.Append(checkBoxOrderDesc.Text);

                propertiesTable.Append("</tr><tr>");
                propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["Italic"]).Text);
                LiteralControl checkBoxItalic = CreateTableCell(CreateCheckbox("Italic", item != null && item.IsItalic, "", "", false, string.Format("style=\"margin-left:{0}px\"", elementFix)));
                propertiesTable.Append(checkBoxItalic.Text);

                propertiesTable.Append("</tr><tr>");
                propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["Bold"]).Text);
                LiteralControl checkBoxBold = CreateTableCell(CreateCheckbox("Bold", item != null && item.IsBold, "", "", false, string.Format("style=\"margin-left:{0}px\"", elementFix)));
                propertiesTable.Append(checkBoxBold.Text);

                propertiesTable.Append("</tr><tr>");
                propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["Width"]).Text);
                LiteralControl editCellWidth = CreateEditCell("Width", collapsableCellWidth, item == null ? "" : (item.Width.IsEmpty ? null : item.Width.ToString()), "");
                propertiesTable.Append(editCellWidth.Text);
                propertiesTable.Append("</tr>");

                if (AdHocSettings.ShowJustification)
                {
                    // Blank rows default to a centered label and NotSet value alignment;
                    // CreateItem falls back to Left for missing posted values.
                    HorizontalAlign labelAlign = item != null ? item.LabelJustification : HorizontalAlign.Center;
                    HorizontalAlign align = item != null ? item.Justification : HorizontalAlign.NotSet;
                    propertiesTable.Append("<tr>");
                    propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["LabelJustification"]).Text);
                    propertiesTable.Append(CreateTableCell(new MultivaluedCheckbox(ClientID + "_LabelJustification", AlignToolkit.AlignToString(labelAlign), "labelJustification", true)).Text);
                    propertiesTable.Append("</tr>");
                    propertiesTable.Append("<tr>");
                    propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["ValueJustification"]).Text);
                    propertiesTable.Append(CreateTableCell(new MultivaluedCheckbox(ClientID + "_Justification", AlignToolkit.AlignToString(align), "justification", true)).Text);
                    propertiesTable.Append("</tr>");
                }
                if (_showDefinition)
                {
                    propertiesTable.Append("<tr>");
                    propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["Definition"]).Text);
                    LiteralControl editCellDef = CreateEditCell("Definition", collapsableCellWidth, item == null ? "" : item.Definition, "");
                    propertiesTable.Append(editCellDef.Text);
                    propertiesTable.Append("</tr>");
                }
                // Same subreport rule as in the pivot rows: a non-empty TargetReport other than
                // "..." enables drill-down style and disables Url.
                bool subreportExists = (item != null &&
                    ((item.TargetReport != "") && (item.TargetReport != "...")));
                string selectedValue = item == null ? "..." : (AdHocSettings.UseReportID ? Utility.ReportWebNameToNormal(item.TargetReport) : item.TargetReport);
                string onTargetReportChange = @"onchange=""teltera.pages.designer.SubreportSelect_OnChange(this);""";
                propertiesTable.Append("<tr>");
                propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["Subreport"]).Text);
                // Here the onchange script is handed over as a complete attribute string in a
                // different argument position than in the pivot panel.
                LiteralControl selectCellTargetReport = CreateTableCell(CreateSelect("Subreport", collapsableCellWidth, selectedValue, "", onTargetReportChange, TargetReports));
                propertiesTable.Append("<td class=\"teltera-row-value\"><div style='position: relative;'><table style = 'width:100%;'><tr>" + selectCellTargetReport.Text + "</tr></table></div></td>");
                propertiesTable.Append("</tr>");

                string drillDownDisplay = subreportExists ? "" : "disabled=true";
                propertiesTable.Append("<tr>");
                propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["DrillDownStyle"]).Text);
                var list = Utility.GetDrilDownStyleList();
                // Targeting this same report or "(AUTO)" disables only the EmbeddedDetail
                // drill-down option.
                if (item != null && item.TargetReport != "")
                {
                    if ((AdHocContext.CurrentReportSet.ReportFullName == item.TargetReport) || item.TargetReport == "(AUTO)")
                    {
                        foreach (ListItem itemTemp in list)
                        {
                            itemTemp.Enabled = itemTemp.Value != "EmbeddedDetail";
                        }
                    }
                }
                LiteralControl selectCellDrillDown = CreateTableCell(CreateSelect("DrillDownStyle", collapsableCellWidth, item == null ? "" : item.DrillDownStyle, (string)null, drillDownDisplay, list));
                propertiesTable.Append(string.Format("<td class=\"teltera-row-value\"><table style = 'width:100%'><tr>{0}</tr></table></td>", selectCellDrillDown.Text));
                propertiesTable.Append("</tr>");
                propertiesTable.Append("<tr>");
                propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["Url"]).Text);
                var editCellUrlAttr = new NameValueCollection();
                var exampleText = "example: Page.aspx?id={0}" + AdHocSettings.UrlParametersSeparator + "value={1}";
                editCellUrlAttr.Add("data-default", exampleText);
                if (subreportExists)
                    editCellUrlAttr.Add("disabled", "disabled");
                LiteralControl editCellUrl = CreateEditCell("Url", collapsableCellWidth, item == null ? exampleText : item.Url, editCellUrlAttr);
                propertiesTable.Append(editCellUrl.Text);
                propertiesTable.Append("</tr>");

                if (AdHocSettingsNew.ShowSubtotalTitle)
                {
                    propertiesTable.Append("<tr>");
                    propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["SubtotalTitle"]).Text);
                    LiteralControl editCellSubTot = CreateEditCell("SubtotalTitle", collapsableCellWidth, item == null ? "" : item.SubtotalTitle, "");
                    propertiesTable.Append(editCellSubTot.Text);
                    propertiesTable.Append("</tr>");
                }

                if (AdHocSettingsNew.ShowValueString)
                {
                    propertiesTable.Append("<tr>");
                    propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["ValueString"]).Text);
                    LiteralControl editCellValueString = CreateEditCell("ValueString", collapsableCellWidth, item == null ? "" : item.ValueString, "");
                    propertiesTable.Append(editCellValueString.Text);
                    propertiesTable.Append("</tr>");
                }

                // The subtotal function list follows the aggregate function's output type group
                // when that group is known (neither None nor Other), and the column's own type
                // group otherwise.
                if (item != null && item.DbColumn != null)
                {
                    string typeGroup = Utility.GetSqlTypeGroup(item.DbColumn.SqlType).ToString();
                    if (item.AggregateFunction != null)
                    {
                        SqlTypeGroup sqlFunctionReturnGroup = Utility.GetSqlTypeGroup(item.AggregateFunction.OutputType);
                        if (sqlFunctionReturnGroup != SqlTypeGroup.None && sqlFunctionReturnGroup != SqlTypeGroup.Other)
                            typeGroup = sqlFunctionReturnGroup.ToString();
                    }
                    functionList = ResponseServer.GetFunctionList(typeGroup, "", null, false, true, false, false, false);
                }
                else
                {
                    functionList = new Hashtable(); ListItemCollection list1 = new ListItemCollection(); list1.Add(new ListItem("...", "...")); functionList.Add("", list1);
                }
                propertiesTable.Append("<tr>");
                propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["SubtotalFunction"]).Text);
                LiteralControl selectCellSubtF = CreateTableCell(CreateSelect("SubtotalFunction", collapsableCellWidth, item == null ? (string)SpecialFunctionKey.DEFAULT : item.SubtotalFunctionKey, "teltera.pages.designer.SubtotalFunctionSelect_OnChange(this)", "", functionList));
                propertiesTable.Append("<td><table style = 'width:100%'><tr>" + selectCellSubtF.Text + "</tr></table></td>");
                propertiesTable.Append("</tr>");
                // Shown only for blank rows or when the subtotal function is EXPRESSION;
                // CreateItem keeps the posted expression only in that case.
                propertiesTable.Append(string.Format("<tr {0}>", item == null || item.SubtotalFunctionKey == (string)SpecialFunctionKey.EXPRESSION ? "" : "style=\"display:none;\""));
                propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["SubtotalExpression"]).Text);
                propertiesTable.Append(CreateTextAreaEditCell("SubtotalExpression", collapsableCellWidth, item == null ? "" : item.SubtotalExpression, 4, 50).Text);
                propertiesTable.Append("</tr>");

                propertiesTable.Append("<tr>");
                propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["GradientCellsShading"], ManagedResources.Instance["ShadeGradientDescription"]).Text);
                elementFix = 2;
                if (Utility.BrowserType == Teltera.AdHoc.BrowserType.IE)
                {
                    elementFix = -2;
                }
                LiteralControl checkBoxGradient = CreateTableCell(CreateCheckbox("Gradient", item != null && item.Gradient, (string)null, "", false, string.Format("style=\"margin-left:{0}px\"", elementFix)));
                propertiesTable.Append(checkBoxGradient.Text);

                propertiesTable.Append("</tr>");
                propertiesTable.Append("<tr>");
                propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["TextHighlight"]).Text);
                NameValueCollection textHighlightCollection = new NameValueCollection();
                textHighlightCollection.Add("data-default", StringToolkit.XssHtmlEncode(@"example: 5 to 6:Blue;""some\""s text"":Red"));
                // Fields without a highlight show the raw example; data-default holds its
                // HTML-encoded form.
                propertiesTable.Append(CreateEditCell("TextHighlight", collapsableCellWidth, item == null || item.TextHighlight == null ? @"example: 5 to 6:Blue;""some\""s text"":Red" : item.TextHighlight.HighlightDescription, textHighlightCollection).Text);
                propertiesTable.Append("</tr>");
                propertiesTable.Append("<tr>");
                propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["CellHighlight"]).Text);
                NameValueCollection highlightCollection = new NameValueCollection();
                highlightCollection.Add("data-default", StringToolkit.XssHtmlEncode(@"example: 5 to 6:Blue;""some\""s text"":Red"));
                propertiesTable.Append(CreateEditCell("CellHighlight", collapsableCellWidth, item == null || item.Highlight == null ? @"example: 5 to 6:Blue;""some\""s text"":Red" : item.Highlight.HighlightDescription, highlightCollection).Text);
                propertiesTable.Append("</tr>");
                propertiesTable.Append("<tr>");
                propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["ValueRanges"]).Text);
                NameValueCollection valueRangeCollection = new NameValueCollection();
                // Unlike the pivot panel, the value ranges box here also gets the example as
                // data-default.
                valueRangeCollection.Add("data-default", "example: 0 to 10:Under 10;10 to 100:10-100;100 to 10000:100+");
                propertiesTable.Append(CreateEditCell("ValueRanges", collapsableCellWidth, item == null || item.ValueRanges == null ?
                    "example: 0 to 10:Under 10;10 to 100:10-100;100 to 10000:100+" : item.ValueRanges.RangeValueDescription,
                     valueRangeCollection).Text);
                propertiesTable.Append("</tr>");

                // True when the field has a coefficient that is non-empty and not "1" after
                // trimming. It decides whether the textarea shows the coefficient or the example,
                // and whether Expression type is enabled.
                bool extCoefNotEmit = item != null && (!string.IsNullOrEmpty(item.Coefficient) && (item.Coefficient.Trim() != "1"));
                propertiesTable.Append("<tr>");
                propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["ExpressionCoef"]).Text);
                string exampleCoef = @"example: COUNT(A) + SUM(B)";
                // data-default keeps the example text, and onkeyup calls the expression handler on
                // each key release.
                var attributes = new NameValueCollection();
                attributes.Add("data-default", exampleCoef);
                attributes.Set("htmlallowed", "true");
                attributes.Add("onkeyup", "teltera.pages.designer.ExpressionEdit_OnChange(this);");
                if (extCoefNotEmit)
                    exampleCoef = item.Coefficient;
                propertiesTable.Append(CreateTextAreaEditCell("Coefficient", collapsableCellWidth, exampleCoef, attributes, 4, 50).Text);
                propertiesTable.Append("</tr>");

                //Function Type
                var functionTypeList = ResponseServer.GetTypeGroupsList(true);
                propertiesTable.Append("<tr>");
                propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["ExpressionType"]).Text);
                // The expression type select stays disabled unless the field has a real
                // coefficient.
                LiteralControl selectCellexpType = CreateTableCell(CreateSelect("ExpressionType", collapsableCellWidth, item == null ? "..." : item.ExpressionType, "", extCoefNotEmit == false ? "disabled=\"true\"" : "", functionTypeList));
                propertiesTable.Append("<td class=\"teltera-row-value\"><table style = 'width:100%'><tr>" + selectCellexpType.Text + "</tr></table></td>");
                propertiesTable.Append("</tr>");

                //Expression add into Group By
                propertiesTable.Append("<tr>");
                propertiesTable.Append(CreateHeaderCell(ManagedResources.Instance["GroupByExpression"]).Text);
                elementFix = 2;
                if (Utility.BrowserType == Teltera.AdHoc.BrowserType.IE)
                {
                    elementFix = -2;
                }
                // Same 2px/-2px margin rule as the other panel checkboxes.
                LiteralControl checkBoxGroupByExpression = CreateTableCell(CreateCheckbox("GroupByExpression", item != null && item.GroupByExpression, "", "", false, string.Format("style=\"margin-left:{0}px\"", elementFix)));
                propertiesTable.Append(checkBoxGroupByExpression.Text);

                propertiesTable.Append("</tr>");

                propertiesTable.Append("</table>");
                ph.Controls.Add(CreateTableCell(new LiteralControl(propertiesTable.ToString())));
            }
            // The drag handle appears only together with the insert buttons, under
            // AdHocSettings.ShowRowButtons.
            if (AdHocSettings.ShowRowButtons)
                ph.Controls.Add(CreateImgCell("dragIcon", "MoveBtn", Utility.GetImageUrl("move-icon.png"), "MOVE",
                    ManagedResources.Instance["DragThisToChangeFieldsOrder"], (string)null));
            // The hidden FldId carries each field's GUID through the round trip. Blank rows get a
            // fresh GUID at render time, which CreateItem copies into the new Field.
            ph.Controls.Add(CreateHidableEditCell("FldId", 0, item == null ? Guid.NewGuid().ToString() : item.GUID, (string)null, (string)null, true));
            ph.Controls.Add(new LiteralControl("</tr>"));
            return ph;
        }

        /// <summary>
        /// Rebuilds the Field for the given row index from Page.Request.Params, each key being
        /// ClientID, underscore, control name and index. It returns null for a row whose column
        /// select is missing or still "...". A checkbox counts as true when its key is present at
        /// all, and missing text values stay null on the Field.
        /// </summary>
        protected override object CreateItem(int index)
        {
            NameValueCollection poster = Page.Request.Params;
            string ind = index.ToString();
            string column = poster.Get(ClientID + "_Column" + ind);
            if (column == null || column == "...")
                return null;
            string fieldGuid = poster.Get(ClientID + "_FldId" + ind) ?? "";
            // A missing description becomes an empty string before being HTML-decoded.
            string description = HttpUtility.HtmlDecode(poster.Get(ClientID + "_Description" + ind) ?? "");
            bool order = poster.Get(ClientID + "_Order" + ind) != null;
            bool pagebreak = poster.Get(ClientID + "_BreakPage" + ind) != null;
            bool ismultiline =poster.Get(ClientID + "_IsMultilineHeader" + ind) != null;
            bool orderDesc = poster.Get(ClientID + "_OrderDesc" + ind) != null;
            bool isItalic = poster.Get(ClientID + "_Italic" + ind) != null;
            bool isBold = poster.Get(ClientID + "_Bold" + ind) != null;
            bool groupBy = poster.Get(ClientID + "_Group" + ind) != null;
            bool invisble = poster.Get(ClientID + "_Invisible" + ind) != null;
            bool separator = poster.Get(ClientID + "_Separator" + ind) != null;
            string function = poster.Get(ClientID + "_Function" + ind);
            string width = poster.Get(ClientID + "_Width" + ind);
            string definition = poster.Get(ClientID + "_Definition" + ind);
            string drilldownstyle = poster.Get(ClientID + "_DrillDownStyle" + ind);
            string format = poster.Get(ClientID + "_Format" + ind);
            bool master = poster.Get(ClientID + "_Master" + ind) != null;
            // Missing justification values fall back to Left.
            HorizontalAlign labelJustification = AlignToolkit.StringToAlign(poster.Get(ClientID + "_LabelJustificationCurrentValue" + ind), HorizontalAlign.Left);
            HorizontalAlign justification = AlignToolkit.StringToAlign(poster.Get(ClientID + "_JustificationCurrentValue" + ind), HorizontalAlign.Left);
            string arithmeticOperation = poster.Get(ClientID + "_ArithmeticOperationCurrentValue" + ind);
            // With UseReportID, the displayed report name is turned back into its web name, the
            // reverse of the conversion CreateRow applies.
            string targetReport = AdHocSettings.UseReportID ? Utility.ReportNameToWebName(poster.Get(ClientID + "_Subreport" + ind)) : poster.Get(ClientID + "_Subreport" + ind);
            string url = poster.Get(ClientID + "_Url" + ind);
            string subtotalTitle = poster.Get(ClientID + "_SubtotalTitle" + ind);
            string valueString = poster.Get(ClientID + "_ValueString" + ind);
            string subtotalFunction = poster.Get(ClientID + "_SubtotalFunction" + ind);
            string subtotalExpression = poster.Get(ClientID + "_SubtotalExpression" + ind);
            bool gradient = poster.Get(ClientID + "_Gradient" + ind) != null;
            string coefficient = poster.Get(ClientID + "_Coefficient" + ind);
            // Text starting with "example:" is the placeholder shown in the box, so it is treated
            // as no coefficient; a posted "1" is cleared further down as well.
            if (!string.IsNullOrEmpty(coefficient) && coefficient.StartsWith("example:"))
                coefficient = "";
            bool groupByExpression = poster.Get(ClientID + "_GroupByExpression" + ind) != null;
            string textHighlight = poster.Get(ClientID + "_TextHighlight" + ind);
            string highlight = poster.Get(ClientID + "_CellHighlight" + ind);
            string valueRanges = poster.Get(ClientID + "_ValueRanges" + ind);
            string columnGroup = HttpUtility.HtmlDecode(poster.Get(ClientID + "_ColumnGroup" + ind));
            
            string expressionType = poster.Get(ClientID + "_ExpressionType" + ind);

            // A posted "-" column means an empty column name.
            if (column == "-")
                column = "";

            Field item = new Field(column);
            item.Description = description;
            item.GUID = fieldGuid;
            item.PageBreak = pagebreak;
            item.IsMultilineHeader = ismultiline;
            // Descending wins when both sort boxes are ticked; when neither is ticked the result
            // is NONE.
            item.OrderType = orderDesc ? OrderType.DESC : (order ? OrderType.ASC : OrderType.NONE);
            item.IsItalic = isItalic;
            item.IsBold = isBold;
            item.GroupBy = groupBy;
            item.Separator = separator;
            item.Visible = !invisble;
            if (coefficient == "1")
                coefficient = "";
            // The coefficient is HTML-unescaped before being stored.
            item.Coefficient = HtmlToolkit.GetHTMLUnescaped(coefficient);
            item.GroupByExpression = groupByExpression;
            item.Master = master;
            item.TargetReport = targetReport;
            item.Url = url;
            item.SubtotalTitle = subtotalTitle;
            // A missing function falls back to NONE.
            item.AggregateFunctionKey = function ?? (string)StandardAggregateFunctionKey.NONE;
            item.ValueString = valueString;
            item.SubtotalFunctionKey = subtotalFunction;
            // The subtotal expression is kept only with the EXPRESSION subtotal function and is
            // emptied otherwise.
            item.SubtotalExpression = subtotalFunction == (string)SpecialFunctionKey.EXPRESSION ? subtotalExpression : string.Empty;
            item.Justification = justification;
            item.LabelJustification = labelJustification;
            // Reverses CreateRow's symbol mapping, accepting both the raw and the entity-escaped
            // less and greater signs. Any other value, such as the &nbsp; shown for no operator,
            // leaves Operator as the new Field set it.
            switch (arithmeticOperation)
            {
                case "*": item.Operator = FieldOperator.Product; break;
                case "÷": item.Operator = FieldOperator.Ratio; break;
                case "+": item.Operator = FieldOperator.Plus; break;
                case "-": item.Operator = FieldOperator.Minus; break;
                case "=": item.Operator = FieldOperator.Equal; break;
                case "&lt;":
                case "<": item.Operator = FieldOperator.Less; break;
                case "&gt;":
                case ">": item.Operator = FieldOperator.Greater; break;
            }
            // A width Unit.Parse rejects, or a missing one, is ignored, and the Field keeps its
            // default width.
            try
            {
                item.Width = Unit.Parse(width);
            }
            catch { }
            item.Definition = definition;
            item.DrillDownStyle = drilldownstyle;
            item.FormatString = format;
            item.Gradient = gradient;
            // Each highlight and range setting is first reset to null and then rebuilt only from
            // non-empty posted text.
            item.TextHighlight = null;
            if (!string.IsNullOrEmpty(textHighlight))
                item.TextHighlight = new FieldHighlightInfo(textHighlight);
            item.Highlight = null;
            if (!string.IsNullOrEmpty(highlight))
                item.Highlight = new FieldHighlightInfo(highlight);
            item.ValueRanges = null;
            if (!string.IsNullOrEmpty(valueRanges))
                item.ValueRanges = new FieldRangeValueInfo(valueRanges);
            item.ColumnGroup = columnGroup;

            item.ExpressionType = expressionType;

            return item;
        }

        protected override void RegisterClientScripts()
        {
            base.RegisterClientScripts();
            // Registers the FieldList response-server script after whatever the base registers.
            Utility.RegisterResponseServerScript("FieldList");
        }

        protected override void CreateInitClientScripts()
        {
            // Initializes the client table with ClientID, a fixed false, MustGroupOrFunction,
            // AllowComparativeArithmetic, and a string that joins the GROUP key and the driver's
            // month date-name expression with a $ sign.
            Content.Controls.Add(new LiteralControl(string.Format("<script type='text/javascript' language='JavaScript'> teltera.pages.designer.InitFieldTable(\"{0}\", {1}, {2}, {3}, \"{4}\"); </script>",
                                ClientID, "false", MustGroupOrFunction ? "true" : "false", AdHocSettings.AllowComparativeArithmetic ? "true" : "false", (string)StandardAggregateFunctionKey.GROUP + "$" + AdHocContext.Driver.GetDateNameExpression("month", null))));
        }

        /// <summary>
        /// Copies the page-level options into the report and rebuilds its pivot column and values
        /// from the posted form. The pivot part is cleared on every call, so with ShowExtraColumn
        /// off, or no pivot column chosen, the report ends up with no pivot.
        /// </summary>
        protected override void UpdateReport(Report report)
        {
            if (ShowAddTotalsCheckbox)
            {
                report.AddGrandTotals = AddTotals;
                report.AddPivotTotals = AddPivotTotals;
            }
            else
                report.AddGrandTotals = SubtotalsFunction != (string)StandardAggregateFunctionKey.NONE;
            report.TotalsFunctionKey = _showTotalsFunctions ? SubtotalsFunction : (string)StandardAggregateFunctionKey.NONE;
            report.Invert = Invert;
            report.AddDeltas = AddDeltas;
            // Receives int.MinValue when no valid number was posted.
            report.Top = TopCount;
            report.HideInRender = HideInRender;
            report.ExtraColumn = null;
            report.ExtraColumnValue = new FieldCollection();
            NameValueCollection form = Page.Request.Params;
            if (ShowExtraColumn)
            {
                // The pivot column and its function post at index 0; the value rows are read from
                // index 1 upward.
                string extColumn = form.Get(ClientID + "_ExtraColumn0");
                string extFunction = form.Get(ClientID + "_ExtraFunction0");
                // "-" means an empty column name, while "..." or a missing value means no pivot
                // column was chosen.
                if (extColumn == "-")
                    extColumn = "";
                if ((extColumn != "...") && (extColumn != null))
                {
                    Field temp = new Field(extColumn);
                    temp.AggregateFunctionKey = extFunction ?? (string)StandardAggregateFunctionKey.NONE;
                    // The pivot column is always sorted ascending, and gets NONE when no function
                    // was posted.
                    temp.OrderType = OrderType.ASC;
                    report.ExtraColumn = temp;
                    // count ends at the first index with no ExtraValue key, and the loop then runs
                    // through that index too, where nothing is posted and the row is skipped.
                    // Example: values at 1 and 2 give count 3 and iterations 1, 2 and 3, the last
                    // ignored. A gap in the numbering stops the scan at the gap.
                    int count = 1;
                    while (form.GetValues(ClientID + "_ExtraValue" + count.ToString()) != null)
                        count++;
                    for (int i = 1; i < count + 1; i++)
                    {
                        string extCCValue = form.Get(ClientID + "_ExtraValue" + i.ToString());
                        string extCCFunc = form.Get(ClientID + "_ExtraValueFunction" + i.ToString());
                        string extFormat = form.Get(ClientID + "_ExtraFormat" + i.ToString());
                        // Apostrophes in a pivot description become spaces, so "Year's total" is
                        // stored as "Year s total".
                        string extDesc = form.Get(ClientID + "_ExtraDescription" + i.ToString()) == null ? null : form.Get(ClientID + "_ExtraDescription" + i.ToString());
                        if (!string.IsNullOrEmpty(extDesc) && extDesc.Contains(@"'"))
                        {
                            extDesc = extDesc.Replace('\'', ' ');
                        }
                        if (extCCValue == "-")
                            extCCValue = "";
                        // Empty, "-" and "..." value selections add no value field.
                        if (!string.IsNullOrEmpty(extCCValue) && (extCCValue != "..."))
                        {
                            temp = new Field(extCCValue);
                            temp.AggregateFunctionKey = extCCFunc ?? (string)StandardAggregateFunctionKey.NONE;
                            temp.FormatString = extFormat;
                            temp.Description = extDesc;

                            // The advanced settings are read only while the panel that posts them
                            // is rendered.
                            if (ShowAdvancedButton)
                            {
                                bool extOrder = form.Get(ClientID + "_ExtraOrder" + i.ToString()) != null;
                                bool extOrderDesc = form.Get(ClientID + "_ExtraOrderDesc" + i.ToString()) != null;
                                bool extIsItalic = form.Get(ClientID + "_ExtraItalic" + i.ToString()) != null;
                                bool extIsBold = form.Get(ClientID + "_ExtraBold" + i.ToString()) != null;
                                bool extIsInvisible = form.Get(ClientID + "_ExtraInvisible" + i.ToString()) != null;
                                string extWidth = form.Get(ClientID + "_ExtraWidth" + i.ToString());
                                string extDefinition = form.Get(ClientID + "_ExtraDefinition" + i.ToString());
                                string extDrillDownStyle = form.Get(ClientID + "_ExtraDrillDownStyle" + i.ToString());
                                HorizontalAlign extLabelAlign = AlignToolkit.StringToAlign(form.Get(ClientID + "_ExtraLabelJustificationCurrentValue" + i.ToString()), HorizontalAlign.Left);
                                HorizontalAlign extAlign = AlignToolkit.StringToAlign(form.Get(ClientID + "_ExtraJustificationCurrentValue" + i.ToString()), HorizontalAlign.Left);
                                string extTargetReport = AdHocSettings.UseReportID ? Utility.ReportNameToWebName(form.Get(ClientID + "_ExtraSubreport" + i.ToString())) : form.Get(ClientID + "_ExtraSubreport" + i.ToString());
                                string extUrl = form.Get(ClientID + "_ExtraUrl" + i.ToString());
                                string extSubtotalTitle = form.Get(ClientID + "_ExtraSubtotalTitle" + i.ToString());
                                string extValueString = form.Get(ClientID + "_ExtraValueString" + i.ToString());
                                string extSubtotalFunction = form.Get(ClientID + "_ExtraSubtotalFunction" + i.ToString());
                                string extSubtotalExpression = form.Get(ClientID + "_ExtraSubtotalExpression" + i.ToString());
                                bool extGradient = form.Get(ClientID + "_ExtraGradient" + i.ToString()) != null;
                                string extCoefficient = form.Get(ClientID + "_ExtraCoefficient" + i.ToString());
                                // Placeholder example text and a posted "1" both end up as an
                                // empty coefficient, as in CreateItem.
                                if (!string.IsNullOrEmpty(extCoefficient) && extCoefficient.StartsWith("example:"))
                                    extCoefficient = "";
                                // The variable names are crossed: extHighlight holds the posted
                                // text highlight and extTextHighlight the cell highlight, and they
                                // are assigned to TextHighlight and Highlight accordingly.
                                string extHighlight = form.Get(ClientID + "_ExtraTextHighlight" + i.ToString());
                                string extTextHighlight = form.Get(ClientID + "_ExtraCellHighlight" + i.ToString());
                                string extValueRanges = form.Get(ClientID + "_ExtraValueRanges" + i.ToString());

                                // Descending wins over ascending when both keys are present.
                                temp.OrderType = extOrderDesc ? OrderType.DESC : (extOrder ? OrderType.ASC : OrderType.NONE);
                                temp.IsItalic = extIsItalic;
                                temp.IsBold = extIsBold;
                                temp.Visible = !extIsInvisible;
                                if (extCoefficient == "1")
                                    extCoefficient = "";
                                temp.Coefficient = extCoefficient;
                                temp.TargetReport = extTargetReport;
                                temp.Url = extUrl;
                                // Subtotal title, value string, justification and definition are
                                // copied only when their inputs are rendered; otherwise the new
                                // Field keeps its defaults.
                                if (AdHocSettingsNew.ShowSubtotalTitle)
                                    temp.SubtotalTitle = extSubtotalTitle;
                                if (AdHocSettingsNew.ShowValueString)
                                    temp.ValueString = extValueString;
                                temp.SubtotalFunctionKey = extSubtotalFunction;
                                // NOT_SELECTED is normalized to DEFAULT.
                                if (temp.SubtotalFunctionKey == (string)SpecialFunctionKey.NOT_SELECTED)
                                    temp.SubtotalFunctionKey = (string)SpecialFunctionKey.DEFAULT;
                                temp.SubtotalExpression = extSubtotalExpression;

                                if (AdHocSettings.ShowJustification)
                                {
                                    temp.Justification = extAlign;
                                    temp.LabelJustification = extLabelAlign;
                                }
                                // A width that cannot be parsed is ignored.
                                try
                                {
                                    temp.Width = Unit.Parse(extWidth);
                                }
                                catch { }
                                if (_showDefinition)
                                {
                                    temp.Definition = extDefinition;
                                }
                                temp.DrillDownStyle = extDrillDownStyle;
                                temp.Gradient = extGradient;
                                temp.TextHighlight = null;
                                if (!string.IsNullOrEmpty(extHighlight))
                                    temp.TextHighlight = new FieldHighlightInfo(extHighlight);
                                temp.Highlight = null;
                                if (!string.IsNullOrEmpty(extTextHighlight))
                                    temp.Highlight = new FieldHighlightInfo(extTextHighlight);
                                temp.ValueRanges = null;
                                if (!string.IsNullOrEmpty(extValueRanges))
                                    temp.ValueRanges = new FieldRangeValueInfo(extValueRanges);
                            }
                            report.ExtraColumnValue.Add(temp);
                        }
                    }
                    // As soon as one value field exists, every report field without an aggregate
                    // function is switched to GROUP.
                    if (report.ExtraColumnValue.Count > 0)
                        foreach (Field field in report.Fields)
                            if (field.HasNoneAggregateFunction)
                                field.AggregateFunctionKey = (string)StandardAggregateFunctionKey.GROUP;
                }
            }
        }

        /// <summary>
        /// Loads the control from a report. On the first request it restores Top from the cached
        /// report set. It then builds the joined table names, the column list and the column
        /// lookup, and copies totals, invert, deltas, top and hide-grid into the lazy properties.
        /// CreateRow and CreateExtraColumn depend on the fields filled here.
        /// </summary>
        protected override void UpdateControlState(Report report)
        {
            // Only on the first request is Top replaced, using the filtered report set loaded for
            // the current report name, and only if that set contains a report of the same name.
            if (!Utility.PageIsPostBack(Page))
            {
                ReportSet cachedRS = AdHocSettings.AdHocConfig.LoadFilteredReportSet(AdHocContext.CurrentReportSet.ReportFullName);
                if (cachedRS != null && cachedRS.Reports.Contains(report.Name))
                {
                    Report cachedReport = cachedRS.Reports[report.Name];
                    int top = cachedReport.Top;
                    report.Top = top;
                }
            }
            JoinedTableCollection joinedTables = report.GetCombinedJoinedTables();
            _joinedTables = new string[joinedTables.Count];
            Dictionary<string, int> duplicatedTables = new Dictionary<string, int>();
            // Repeated table-plus-alias names get a *n suffix counting their occurrence. Example:
            // Orders, Customers, Orders become Orders, Customers, Orders*2; a third Orders would
            // be Orders*3.
            for (int i = 0; i < joinedTables.Count; i++)
            {
                int tcount = 1;
                string selectedTableName = joinedTables[i].TableName + joinedTables[i].AliasWithSeparatorOrEmpty;
                if (duplicatedTables.ContainsKey(selectedTableName))
                    tcount = duplicatedTables[selectedTableName] + 1;
                _joinedTables[i] = string.Format("{0}{1}", selectedTableName,
                    ((tcount > 1) ? string.Format("*{0}", tcount) : string.Empty));
                duplicatedTables[selectedTableName] = tcount;
            }

            // Built only once per control; CreateExtraColumn reuses the same list.
            if (_columnList == null)
                _columnList = ResponseServer.GetColumnList(_joinedTables);

            // Built once per control from every ListItem value in every group of _columnList,
            // lower-cased, with duplicates skipped; only the keys are used.
            if (_columnDict == null)
            {
                _columnDict = new Dictionary<string, int>();
                foreach (DictionaryEntry tee in _columnList)
                    foreach (ListItem item in (ListItemCollection)tee.Value)
                        if (!_columnDict.ContainsKey(item.Value.ToLower()))
                            _columnDict.Add(item.Value.ToLower(), 0);
            }

            // These references feed CreateExtraColumn and the pivot button label, subtotal option
            // and row visibility in CreateContentControls.
            _extraColumn = report.ExtraColumn;
            _extraColumnValue = report.ExtraColumnValue;

            // SubtotalsFunction is set first and then forced to NONE when grand totals are off, so
            // a stored totals function shows only together with grand totals.
            SubtotalsFunction = report.TotalsFunctionKey;
            AddTotals = report.AddGrandTotals;
            AddPivotTotals = report.AddPivotTotals;
            if (!report.AddGrandTotals)
                SubtotalsFunction = (string)StandardAggregateFunctionKey.NONE;

            // Assigning these non-null values ends the request lookup in the lazy getters;
            // SubtotalsFunction still reads the request whenever its value is NONE.
            Invert = report.Invert;
            AddDeltas = report.AddDeltas;
            TopCount = report.Top;
            HideInRender = report.HideInRender;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Runs FixFieldsOrder on Items once the base initialization has finished, before the
            // display switches are overwritten from settings.
            FixFieldsOrder();
            ShowAddDeltas = AdHocSettings.AllowDeltas;
            ShowTopResults = AdHocSettings.ShowTopInFields;
            // Appends the iz-table-fields class to whatever attributes the content table already
            // has.
            ContentTableAttributes += @" class=""iz-table-fields""";
        }

        public FieldList()
        {
            // InternalItems must be a FieldCollection for the Items cast to succeed.
            InternalItems = new FieldCollection();
            InsertAboveImageHint = ManagedResources.Instance["InsertFieldAbove"];
            InsertBelowImageHint = ManagedResources.Instance["InsertFieldBelow"];
            MoveDownImageHint = ManagedResources.Instance["MoveThisFieldDownOneRow"];
            // ReportName is fixed to "Detail"; the insert and move hints come from localized
            // resources.
            ReportName = "Detail";
        }

        /// <summary>
        /// Lets another editor control follow this field list on the client. Its
        /// FieldChangedHandler is registered for function-select changes and its FieldInitialized
        /// for column-select initialization, each in a script block carrying this list's and that
        /// control's client ids. The handler values are written unquoted, so they must be valid
        /// JavaScript expressions such as function names.
        /// </summary>
        internal void RegisterOnFieldChangedHandler(ReportEditorBaseControl control)
        {
            if (control.FieldChangedHandler != null)
            {
                Controls.Add(new LiteralControl(string.Format("<script type='text/javascript' language='javascript'>teltera.pages.designer.FunctionSelect_OnChange_RegisterHandler('{0}', '{1}', {2});</script>", ClientID, control.ClientID, control.FieldChangedHandler)));
            }
            // Each registration is skipped when the other control's handler is null, so either,
            // both or neither script may be emitted.
            if (control.FieldInitialized != null)
            {
                Controls.Add(new LiteralControl(string.Format("<script type='text/javascript' language='javascript'>teltera.pages.designer.ColumnSelect_OnInit_RegisterHandler('{0}', '{1}', {2});</script>", ClientID, control.ClientID, control.FieldInitialized)));
            }
        }
    }
}
