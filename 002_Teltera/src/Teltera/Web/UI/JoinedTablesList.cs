/*
 * Renders and reads back an editor for the data sources joined in a report, one HTML table row per
 * joined table, with its alias, join column, right table, right column and join type, plus extra
 * rows for additional join constraints. UpdateControlState loads the current report set's joins
 * into Items and adds each additional constraint as its own row right after its owner. CreateRow
 * turns an item into cells wired to JTC_ client-side handlers, and CreateItem rebuilds items on
 * postback from fields named ClientID + "_Name" + index, folding constraint rows back into the
 * item before them. UpdateReportSet writes Items, Distinct and AllowNulls back to the whole report
 * set or to one named report, adjusting join types along the way. Alias edits are held in
 * NewAliasToBeSet until UpdateDatasourceAliases applies them and moves the aliases on join
 * columns, filters and fields to match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Globalization;
using System.ComponentModel;
using System.ComponentModel.Design;
using AdHoc.DataStorage;
using Teltera.AdHoc;
using Teltera.AdHoc.Toolkits;

namespace Teltera.Web.UI
{
    [ToolboxItem(false)]
    public class JoinedTablesList : ReportEditorBaseControl
    {
        /// <summary>
        /// Kept as object rather than bool so that null can mean the value has not yet been read
        /// from the request; the same holds for allowNulls.
        /// </summary>
        private object distinct;
        private object allowNulls;
        /// <summary>
        /// Set up on the first CreateRow call and reused for every later row. As with
        /// JoinOperators, each Hashtable keeps its single list under the key "", which is the key
        /// this code and the select builders use to find it.
        /// </summary>
        private Hashtable TableList;
        private Hashtable RightTableList;
        /// <summary>
        /// Counts how many rows so far share the same table name plus alias text, so that repeated
        /// data sources get distinct values in the right-table list.
        /// </summary>
        private Dictionary<string, int> RightTableCaounts;
        private Hashtable JoinOperators;

        /// <summary>
        /// Drops the last character of ClientID when it ends in "jtc": for example "ctl00_jtc"
        /// becomes "ctl00_jt". Any other ID is returned unchanged.
        /// </summary>
        private string ShortenedClientID
        {
            get
            {
                var res = ClientID;
                if (res.EndsWith("jtc"))
                {
                    res = res.Substring(0, res.Length - 1);
                }
                return res;
            }
        }
        /// <summary>
        /// If the advanced datasources mode is enabled (AdHocSettings.ShowDistinct is true),
        /// this will be checked only if the request has a key that is this control's
        /// client ID + "_DistinctBox".  Otherwise, the method immediately returns AdHocSettings.Distinct.
        /// </summary>
        public bool Distinct
        {
            get
            {
                if (!AdHocSettings.ShowDistinct)
                {
                    return AdHocSettings.Distinct;
                }
                // The posted value is never looked at. A checked box posts its field and an
                // unchecked one posts nothing, so the presence of the key alone means true. The
                // result is cached until the setter replaces it.
                if (this.distinct == null)
                {
                    String str = HttpContext.Current.Request.Params.Get(ClientID + "_DistinctBox");
                    this.distinct = (str != null);
                }
                return (bool)this.distinct;
            }
            set
            {
                this.distinct = value;
            }
        }

        public bool AllowNulls
        {
            get
            {
                // Unlike Distinct, this is always read from the request whatever the settings say.
                // The checkbox is only rendered when the join-type dropdown is hidden.
                if (this.allowNulls == null)
                {
                    String str = HttpContext.Current.Request.Params.Get(ClientID + "_AllowNulls");
                    this.allowNulls = (str != null);
                }
                return (bool)this.allowNulls;
            }
            set
            {
                this.allowNulls = value;
            }
        }

        /// <summary>
        /// Defaults to true, so OnInit registers the control in Settings unless a caller turns this
        /// off before Init.
        /// </summary>
        bool selfRegistered = true;
        public bool SelfRegistered
        {
            get { return selfRegistered; }
            set { selfRegistered = value; }
        }

        public JoinedTableCollection Items
        {
            get
            {
                // The getter casts InternalItems, so assigning the base property any other
                // collection type would make this throw InvalidCastException.
                return (JoinedTableCollection)this.InternalItems;
            }
            set
            {
                this.InternalItems = value;
            }
        }

        /// <summary>
        /// InternalItems gets a JoinedTableCollection at construction, so the Items cast works
        /// before UpdateControlState has run.
        /// </summary>
        public JoinedTablesList()
        {
            // initialize items
            this.InternalItems = new JoinedTableCollection();
            this.InsertAboveImageHint = ManagedResources.Instance["InsertSourceAbove"];
            this.InsertBelowImageHint = ManagedResources.Instance["InsertSourceBelow"];
        }

        protected override void OnInit(EventArgs e)
        {
            // Set before base.OnInit runs, so the base editor sees the value during its own
            // initialization.
            this.CreateExtraRow = false;
            base.OnInit(e);

            if (selfRegistered)
                Settings.SetValueInternal<JoinedTablesList>("JoinedTablesList", this);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // The stored switch request is removed before OnAdvancedClicked runs, so a
            // "switchtoadvanced" request is applied on one load only.
            if (AdHocContext.Storage.ProviderAvailable && StorageUtility.GetStringValue("SwitchDatasourcesMode") == "switchtoadvanced")
            {
                AdHocContext.Storage.Remove("SwitchDatasourcesMode");
                this.OnAdvancedClicked(null, null);
            }
        }

        /// <summary>
        /// Builds the header row. Its conditional groups follow CreateRow's: an operator column
        /// when additional join conditions are shown, the join-condition columns only when no
        /// JoinHints are configured, and a join-type heading only when the dropdown is shown.
        /// </summary>
        protected override Control CreateHeader()
        {
            var headerPlaceHolder = new PlaceHolder();
            headerPlaceHolder.Controls.Add(new LiteralControl("<thead><tr>"));
            headerPlaceHolder.Controls.Add(CreateHeaderCell(""));
            if (AdHocSettings.ShowAdditionalJoinConditions)
            {
                headerPlaceHolder.Controls.Add(CreateHeaderCellTh(""));
            }
            headerPlaceHolder.Controls.Add(CreateHeaderCell(AdHocSettings.ShowJoinAliasTextboxes ? ManagedResources.Instance["JoinAliases"] : "", "", Items.Count > 1, false, null, "", "class=\"alias-header\""));
            headerPlaceHolder.Controls.Add(CreateHeaderCell(AdHocSettings.DataSourceHeading));

            // When JoinHints exist, the join column, right table, right column and join type cells
            // are left out both here and in CreateRow.
            if (AdHocSettings.JoinHints.Count == 0)
            {
                headerPlaceHolder.Controls.Add(CreateHeaderCellTh(""));
                headerPlaceHolder.Controls.Add(CreateHeaderCellTh(ManagedResources.Instance["JoinField"], false, "JoinElementHeader"));
                headerPlaceHolder.Controls.Add(CreateHeaderCellTh(""));
                headerPlaceHolder.Controls.Add(CreateHeaderCellTh(ManagedResources.Instance["ForeignTable"], false, "JoinElementHeader"));
                headerPlaceHolder.Controls.Add(CreateHeaderCellTh(""));
                headerPlaceHolder.Controls.Add(CreateHeaderCellTh(ManagedResources.Instance["Field"], false, "JoinElementHeader"));
                if (AdHocSettings.ShowJoinDropDown)
                {
                    headerPlaceHolder.Controls.Add(CreateHeaderCellTh(ManagedResources.Instance["JoinType"], false, "JoinElementHeader"));
                }
            }

            headerPlaceHolder.Controls.Add(CreateHeaderCellTh(""));
            headerPlaceHolder.Controls.Add(CreateHeaderCellTh(""));
            if (AdHocSettings.ShowAdditionalJoinConditions)
            {
                headerPlaceHolder.Controls.Add(CreateHeaderCellTh(""));
            }
            headerPlaceHolder.Controls.Add(new LiteralControl("</tr></thead>"));
            return headerPlaceHolder;
        }

        /// <summary>
        /// Renders one item as a table row. A null item is a placeholder row for adding a new data
        /// source. The right-table list starts with a single "..." entry and grows as rows are
        /// built, and the row's own entry is appended only after all of its cells exist.
        /// </summary>
        protected override Control CreateRow(object o, int index)
        {
            var item = (JoinedTable)o;
            var row = new PlaceHolder();

            if (TableList == null)
            {
                // Loaded and sorted once per control instance, and the same collection is then
                // shared by every row's table dropdown.
                TableList = ResponseServer.GetTableList();
                TableList = ResponseServer.Sort(TableList);

                RightTableList = new Hashtable();

                ListItemCollection rightList = new ListItemCollection();
                rightList.Add(new ListItem("...", "..."));
                RightTableList.Add("", rightList);

                RightTableCaounts = new Dictionary<string, int>();
            }
            if (JoinOperators == null)
            {
                // Every ConditionOperator name becomes an option in the AND/OR-style operator
                // dropdown shown on additional-constraint rows.
                var operators = Enum.GetNames(typeof(ConditionOperator));
                ListItemCollection col = new ListItemCollection();
                foreach (var op in operators)
                {
                    col.Add(op);
                }
                JoinOperators = new Hashtable();
                JoinOperators.Add("", col);
            }

            bool isNew = item == null;
            bool isFirst = index == 0;
            // For placeholder rows, the first row, rows with no table chosen and cross joins, the
            // join-condition cells get true as their hiding flag, since those rows have no
            // left-to-right column condition.
            bool disable = item == null || (isFirst || item.TableName == null || item.TableName == "..." || item.JoinType == JoinType.CROSS_JOIN);
            bool isAdditionalConstraint = item != null && item.IsAdditionalConstraint;

            // The tableIndex attribute carries the row position for the client script, and
            // additional="true" marks rows that are additional constraints rather than data
            // sources.
            row.Controls.Add(new LiteralControl(String.Format("<tr tableIndex={0} {1}>", index, isAdditionalConstraint ? "additional=\"true\"" : "")));

            if (AdHocSettings.ShowAdditionalJoinConditions)
            {
                row.Controls.Add(CreateHidableSelectCell("ConditionOperator", Unit.Empty, item != null ? item.Operator.ToString() : ConditionOperator.AND.ToString(), "", "javascript: JTC_ShowHideParams(this);", !isAdditionalConstraint, JoinOperators));
            }

            // A hidden copy of the current alias. CreateItem compares it with the edited
            // TableAlias to tell whether the alias changed.
            row.Controls.Add(CreateHidableEditCell("OldTableAlias", 0, (isNew || String.IsNullOrEmpty(item.Alias)) ? "" : item.Alias, "constant", "", true));

            var attrs = new NameValueCollection();
            if (isAdditionalConstraint)
            {
                attrs.Add("disabled", "disabled");
            }
            if (!AdHocSettings.ShowJoinAliasTextboxes)
            {
                attrs.Add("alwayshide", "true");
            }
            // The alias box is hidden for placeholder rows, when alias textboxes are turned off,
            // and when there is only one item.
            row.Controls.Add(CreateHidableEditCell("TableAlias", 120, (isNew || String.IsNullOrEmpty(item.Alias)) ? "" : item.Alias, "constant", "JTC_AliasChanged(this);", !AdHocSettings.ShowJoinAliasTextboxes || isNew || this.Items.Count == 1, attrs));

            var selectTable = CreateSelect(
                "Table",
                AdHocSettings.TableDropDownWidth,
                isNew ? "..." : item.TableName,
                "javascript: JTC_TableChanged(this);",
                isAdditionalConstraint ? "disabled=\"disabled\" additional=\"true\"" : "",
                (ListItemCollection)TableList[""]);
            // Appends a hidden input that records whether the row is an additional constraint.
            // CreateItem reads this flag from a field with this name followed by the row index.
            selectTable = new LiteralControl(selectTable.Text + "<input type=\"hidden\" value=\"" + (isAdditionalConstraint ? "true" : "false") + "\" name=\"" + this.ClientID + "_Table_Additional\">");
            row.Controls.Add(CreateTableCell(selectTable));

            if (AdHocSettings.JoinHints.Count == 0)
            {
                // Left-column choices come from the row's own table, or from "" for a placeholder
                // row.
                Hashtable left = ResponseServer.GetColumnList(new string[] { isNew ? "" : item.TableName }, true, true, StandardAggregateFunctionKey.NONE, false, false, false);
                row.Controls.Add(CreateHidableTextCell(".", "2", disable));
                row.Controls.Add(CreateHidableSelectCell(
                    "Column",
                    AdHocSettings.ColumnDropDownWidth,
                    isNew ? "..." : item.LeftConditionColumn,
                    "2",
                    "javascript: JTC_LeftColumnChanged(event);",
                    disable,
                    left));

                row.Controls.Add(CreateHidableTextCell("=", "2", disable));
                // These values pack the right alias into the dropdown values: the table gets '*' +
                // alias and the column gets an apostrophe + alias. For example, column
                // "[dbo].[Orders].[Id]" with right alias "o2" becomes "[dbo].[Orders].[Id]'o2",
                // which CreateItem splits again.
                string openHaiVal = "...";
                string closedHaiVal = "...";
                if (item != null)
                {
                    openHaiVal = item.RightConditionTable;
                    closedHaiVal = item.RightConditionColumn;
                    if (!String.IsNullOrEmpty(item.RightAlias))
                    {
                        openHaiVal = openHaiVal + '*' + item.RightAlias;
                        closedHaiVal = closedHaiVal + "'" + item.RightAlias;
                    }
                }
                row.Controls.Add(CreateHidableSelectCell(
                    "RightTable",
                    AdHocSettings.TableDropDownWidth,
                    isNew ? "" : openHaiVal,
                    "2",
                    "javascript: JTC_RightTableChanged(this);",
                    disable,
                    RightTableList,
                    isAdditionalConstraint ? "disabled=\"disabled\" additional=\"true\"" : ""
                    ));

                // Right-column choices are looked up with the combined table-and-alias value built
                // above.
                Hashtable rightColumns = Teltera.AdHoc.ResponseServer.GetColumnList(new string[] { isNew ? "" : openHaiVal }, true, true, Teltera.AdHoc.StandardAggregateFunctionKey.NONE, false, false, false);
                row.Controls.Add(CreateHidableTextCell(".", "2", disable));
                row.Controls.Add(CreateHidableSelectCell(
                    "RightColumn",
                    AdHocSettings.ColumnDropDownWidth,
                    isNew ? "..." : closedHaiVal,
                    "2",
                    "javascript: JTC_RightColumnChanged(event);",
                    disable,
                    rightColumns
                    ));
                var orId = "3";
                if (!AdHocSettings.ShowJoinDropDown)
                {
                    orId = "none";
                }
                // The join-type cell is always rendered. It is hidden on the first row, which has
                // nothing to join to, and whenever the join dropdown is turned off.
                row.Controls.Add(CreateHidableSelectCell(
                    "Join",
                    AdHocSettings.JoinDropDownWidth,
                    isNew ? "..." : item.JoinType.ToString(),
                    orId,
                    "javascript: JTC_ShowHideParams(this);",
                    isFirst || !AdHocSettings.ShowJoinDropDown,
                    null,
                    isAdditionalConstraint ? "disabled=\"disabled\" additional=\"true\"" : ""
                    ));
            }

            // The first row cannot be removed, so its remove button is hidden.
            row.Controls.Add(CreateHidableImgCell("RemoveBtn", this.RemoveImageUrl, this.RemoveImageAlt, this.RemoveImageHint, "1", "javascript: JTC_RemoveHandler(this);", isFirst));

            if (AdHocSettings.ShowRowButtons)
            {
                row.Controls.Add(CreateTableCell(CreateHidableDiv(
                    CreateImg("InsertAboveBtn",
                              this.InsertAboveImageUrl,
                              this.InsertAboveImageAlt,
                              this.InsertAboveImageHint,
                              "javascript: EBC_InsertAboveHandler(this);",
                              isAdditionalConstraint ? "display: none;" : ""),
                    "1", isFirst), "class=\"iz-cell-icon\""));

                row.Controls.Add(CreateImgCell("InsertBelowBtn"
                    , "InsertBelowBtn"
                    , this.InsertBelowImageUrl
                    , this.InsertBelowImageAlt
                    , this.InsertBelowImageHint
                    , "javascript: JTC_InsertDataSourceBelow(this);"
                    , isAdditionalConstraint ? "style=\"display: none;\"" : ""));
            }

            if (AdHocSettings.ShowAdditionalJoinConditions)
            {
                // The add-condition button is hidden on the first row and on constraint rows, so
                // constraints can only be added to a joined data source.
                row.Controls.Add(CreateTableCell(CreateHidableDiv(
                        CreateImg("AddConditionBtn",
                            PlusImageUrl, 
                            "+", 
                            ManagedResources.Instance["AddAdditionalConstraint"], 
                            "JTC_AddCondition(this);",
                            isAdditionalConstraint ? "display: none;" : ""),
                        "2", 
                        isAdditionalConstraint || isFirst), "class=\"iz-cell-icon\""));
            }

            //collect alias names for datasources (exclude mocked item)
            if (!isNew)
            {
                // Only tables found in the loaded table list are offered as right tables for later
                // rows.
                ListItem li = ((ListItemCollection)TableList[""]).FindByValue(item.TableName);
                if (li != null)
                {
                    int cnt = 1;
                    if (RightTableCaounts.ContainsKey(item.TableName + item.AliasWithSeparatorOrEmpty))
                    {
                        cnt = RightTableCaounts[item.TableName + item.AliasWithSeparatorOrEmpty] + 1;
                    }
                    // The first occurrence of a table plus alias keeps the plain value and later
                    // ones get "*n". For example, a second unaliased Orders row adds a value
                    // ending in "*2", next to the text "Orders".
                    var indexStr = cnt > 1 ? String.Format("*{0}", cnt) : String.Empty;
                    string li2value = li.Value + item.AliasWithSeparatorOrEmpty + indexStr;
                    // The display text adds " - alias" only when the row has an alias.
                    string li2text = li.Text + ((String.IsNullOrEmpty(item.Alias) ? "" : " - " + item.Alias));
                    RightTableCaounts[item.TableName + item.AliasWithSeparatorOrEmpty] = cnt;

                    ((ListItemCollection)RightTableList[""]).Add(new ListItem(li2text, li2value));
                }
            }

            row.Controls.Add(new LiteralControl("</tr>"));
            return row;
        }

        /// <summary>
        /// Rebuilds one item from the posted fields for row index. It returns null for empty rows
        /// and for additional-constraint rows, which are attached to the item before them instead,
        /// so it relies on rows being read in index order.
        /// </summary>
        protected override object CreateItem(int index)
        {
            NameValueCollection I = Page.Request.Params;

            string tableName = I.Get(ClientID + "_Table" + index.ToString());
            string isAdditionalConstraint = I.Get(ClientID + "_Table_Additional" + index.ToString());
            // A row with no table, or with the "..." placeholder, is skipped unless it is flagged
            // as an additional constraint, since constraint rows have their table select disabled.
            if (tableName == null || tableName == "...")
            {
                if (isAdditionalConstraint != "true")
                {
                    return null;
                }
            }

            string alias = I.Get(ClientID + "_TableAlias" + index.ToString());
            string oldAlias = I.Get(ClientID + "_OldTableAlias" + index.ToString());
            string joinType = I.Get(ClientID + "_Join" + index.ToString());
            string left = I.Get(ClientID + "_Column" + index.ToString());
            string right = I.Get(ClientID + "_RightTable" + index.ToString());
            string rightColumn = I.Get(ClientID + "_RightColumn" + index.ToString());
            string conditionOperator = I.Get(ClientID + "_ConditionOperator" + index.ToString());

            JoinedTable item = null;
            // A constraint row is folded into the last item built so far, and it is dropped if
            // there is none yet. A constraint row that lacks either column falls through and is
            // built as an ordinary item.
            if (isAdditionalConstraint == "true" && !string.IsNullOrEmpty(left) && !string.IsNullOrEmpty(rightColumn))
            {
                if (this.Items.Count > 0)
                {
                    // An apostrophe with no ']' after it starts the packed right alias added by
                    // CreateRow. Here the alias is cut off and not kept. Index 0 is excluded by
                    // the > 0 test.
                    int unclosedQuoteInd = rightColumn.LastIndexOf('\'');
                    if (unclosedQuoteInd > 0 && rightColumn.IndexOf(']', unclosedQuoteInd) < 0)
                    {
                        //remove unclosed quote and part to right with em
                        rightColumn = rightColumn.Substring(0, unclosedQuoteInd);
                    }

                    // An empty operator defaults to AND. Enum.Parse throws ArgumentException on a
                    // posted name that matches no ConditionOperator member.
                    this.Items[this.Items.Count - 1].AddAdditionalConstraint(left, rightColumn,
                        string.IsNullOrEmpty(conditionOperator)
                            ? ConditionOperator.AND
                            : (ConditionOperator)Enum.Parse(typeof(ConditionOperator), conditionOperator));
                }
            }
            else
            {
                item = new JoinedTable();
                item.TableName = tableName;
                // The alias is restored from the hidden old value. A changed, non-empty edit is
                // held in NewAliasToBeSet until UpdateDatasourceAliases applies it, and a blank
                // edit never clears an alias.
                item.Alias = oldAlias;
                if (!String.IsNullOrEmpty(alias) && alias != oldAlias)
                {
                    item.NewAliasToBeSet = alias;
                }
                else
                {
                    item.NewAliasToBeSet = null;
                }
                // The first item has no join type or condition. A missing join type (null) keeps
                // JoinedTable's default, while the "..." placeholder skips the join settings
                // altogether.
                if (index > 0 && joinType != "...")
                {
                    if (joinType != null)
                    {
                        item.JoinType = (JoinType)Enum.Parse(typeof(JoinType), joinType);
                    }

                    if ((item.TableName != null) && (item.TableName != "...") &&
                         (item.JoinType != JoinType.CROSS_JOIN))
                    {
                        item.LeftConditionColumn = left;
                        item.RightConditionColumn = rightColumn;

                        if (right != null &&
                            rightColumn != null)
                        {
                            // Only the part before '*' is kept as the right table. The alias is
                            // taken from the column value instead.
                            string[] parts = right.Split('*');
                            item.RightConditionTable = parts[0];

                            //remove unclosed quote and part to right with em
                            int unclosedQuoteInd = rightColumn.LastIndexOf('\'');
                            // For example, "[dbo].[Customers].[Id]'c2" gives RightAlias "c2" and
                            // column "[dbo].[Customers].[Id]". An apostrophe inside brackets, such
                            // as in "[O'Neil]", is followed by ']' and is left alone.
                            if (unclosedQuoteInd > 0 && rightColumn.IndexOf(']', unclosedQuoteInd) < 0)
                            {
                                item.RightAlias = rightColumn.Substring(unclosedQuoteInd + 1);
                                item.RightConditionColumn = rightColumn.Substring(0, unclosedQuoteInd);
                            }
                        }
                    }
                }
            }
            return item;
        }

        protected override void RegisterClientScripts()
        {
            base.RegisterClientScripts();

            Utility.RegisterResponseServerScript("JoinedTablesList");
        }

        /// <summary>
        /// Passes the settings the client script needs to JTC_Init. The visible-data-source hash is
        /// 0 when no visible data sources are set, and otherwise the absolute hash of their
        /// comma-joined names.
        /// </summary>
        protected override void CreateInitClientScripts()
        {
            int visibleDatasourceHash = 0;
            if (AdHocSettings.VisibleDataSources.Length>0)
            {
                visibleDatasourceHash = Math.Abs(String.Join(",", AdHocSettings.VisibleDataSources).GetHashCode());
            }
            
            base.CreateInitClientScripts();

            Utility.RegisterStartupScript(this, "JTC_Statrtup_Script_" + this.ID,
                    String.Format("<script type='text/javascript'>JTC_Init(\"{0}\", {1}, \"{2}\", {3}, {4});</script>", this.ClientID,
                        AdHocSettings.AutoJoinOnRenderedRows ? "true" : "false", visibleDatasourceHash, 
                        AdHocSettings.AllowDomainJoin ? "true" : "false", !AdHocSettings.ShowDataSourcesTab ? "true" : "false"));
        }

        protected override void CreateContentControls()
        {
            // A hidden field named JTCS_DataSourceTabModeHF with value "advanced" is added to the
            // page, telling the posted form which data-source mode produced it.
            string hidJTCS_DataSourceTabModeHFVar = "\"JTCS_DataSourceTabModeHF\"";
            this.Controls.Add(new LiteralControl("<input type=\"hidden\" name="+ hidJTCS_DataSourceTabModeHFVar + 
                " id="+ hidJTCS_DataSourceTabModeHFVar + " value=\"advanced\" />"));

            if (AdHocSettings.ShowDistinct)
            {
                Content.Controls.Add(CreateCheckbox("DistinctBox", this.Distinct, "", ""));
                Content.Controls.Add(new LiteralControl(ManagedResources.Instance["Distinct"]));
            }

            // The AllowNulls checkbox stands in for the per-row join-type dropdown.
            // UpdateReportSet turns it into LEFT_OUTER or INNER joins.
            if ( !AdHocSettings.ShowJoinDropDown )
            {
                Content.Controls.Add(CreateCheckbox("AllowNulls", this.AllowNulls, "", ManagedResources.Instance["AllowNullsTollTipAnvanced"]));
                Content.Controls.Add(new LiteralControl(ManagedResources.Instance["AllowNulls"]));
            }

            base.CreateContentControls();

            Content.Controls.Add(new LiteralControl("<br>"));

            String formClientId;
            try
            {
                // If the form cannot be found, an empty form ID is passed to the client calls
                // below.
                formClientId = Utility.FindForm(Page).ClientID;
            }
            catch (Exception)
            {
                formClientId = "";
            }
            // When a report is open, its web name is added to the web-service calls as the rn
            // argument, so the commands act on that report.
            string reportNameParam = Utility.ReportName == null ? "" : "&rn=" + Utility.ReportNameToWebNameWithoutID(Utility.ReportName);

            if (AdHocSettings.ShowJoinAliasTextboxes)
            {
                HtmlInputButton updateAliasButton = new HtmlInputButton("button");
                updateAliasButton.ID = "updateAliases";
                updateAliasButton.Value = ManagedResources.Instance["UpdateAliases"];
                // NOTE : _self worked in chrome, IE, FF, Safari, target not working in IE
                updateAliasButton.Attributes["onclick"] = "javascript:responseServer.RequestData(responseServer.ResponseServerUrl + 'wscmd=postreportsetdata&wsarg0=updatealiases" + reportNameParam + "', function(url, xmlHttpRequest) { if (xmlHttpRequest.responseText != 'OK') { alert(xmlHttpRequest.responseText); } else { window.open(window.location.href, '_self'); }}, true, '" + formClientId + "');";
                updateAliasButton.Attributes["class"] = "advancedBtnStyle iz-button";
                updateAliasButton.Attributes["style"] = "background-color:LightGray;border:1px solid DarkGray;";
                this.Controls.Add(updateAliasButton);
            }

            this.Controls.Add(new LiteralControl("&nbsp;&nbsp;"));

            HtmlInputButton standardButton = new HtmlInputButton("button");
            standardButton.ID = "toStandard";
            standardButton.Value = ManagedResources.Instance["Simple"];
            // Asks the server to switch to the simple, checkbox-based data-source mode.
            standardButton.Attributes["onclick"] = "javascript:responseServer.SwitchDatasourcesMode('wscmd=postreportsetdata&wsarg0=switchtosimple" + reportNameParam + "', 'checkbox', '" + formClientId + "');";
            standardButton.Attributes["class"] = "advancedBtnStyle iz-button";
            standardButton.Attributes["style"] = "background-color:LightGray;border:1px solid DarkGray;";
            this.Controls.Add(standardButton);
            this.Controls.Add(new LiteralControl("&nbsp;&nbsp;"));

            // Runs on every content build. It returns at once unless some item holds a pending
            // NewAliasToBeSet.
            UpdateDatasourceAliases();
        }

        /// <summary>
        /// Picks the new alias for a column reference by searching the first maxSearchInd data
        /// sources that contain colName. A match on the old alias or the old automatic alias wins
        /// at once. Otherwise the first data source whose new alias equals currentAlias wins, or
        /// failing that the first data source with the column. If none has the column, currentAlias
        /// is returned unchanged.
        /// </summary>
        private string PickBestTableAlias(
            string colName,
            string currentAlias,
            int maxSearchInd,
            List<string> oldAliases,
            List<string> possibleOldAutoAliases,
            List<string> newAliases,
            List<Dictionary<string, int>> columns)
        {
            string possBestAlias = null;
            bool hasGoodAlias = false;
            for (int i = 0; i < maxSearchInd; i++)
            {
                if (columns[i].ContainsKey(colName))
                {
                    if (!String.IsNullOrEmpty(currentAlias))
                    {
                        //check if there was previously alias in the list
                        if (currentAlias == oldAliases[i])
                        {
                            //there was - return same, to preserve old report
                            return newAliases[i];
                        }
                        else if (currentAlias == possibleOldAutoAliases[i])
                        {
                            //there possibly was auto/legacy alias (i.g. Sales.Products2) marking desired datasource - preserve
                            return newAliases[i];
                        }
                    }
                    // Once hasGoodAlias is set, the pick is fixed, but later data sources can
                    // still return early through the old-alias checks above.
                    if (!hasGoodAlias)
                    {
                        if (!String.IsNullOrEmpty(currentAlias))
                        {
                            if (currentAlias == newAliases[i])
                            {
                                // we hit the newly assigned alias with matching on joined columns
                                hasGoodAlias = true;
                            }
                        }
                        if (possBestAlias == null || hasGoodAlias)
                        {
                            possBestAlias = newAliases[i];
                        }
                    }
                }
            }
            return possBestAlias ?? currentAlias;
        }

        /// <summary>
        /// Applies pending alias edits to the current report set's joins and then re-points every
        /// alias that refers to a data source. Each list below is indexed by join position, and
        /// PickBestTableAlias depends on that.
        /// </summary>
        internal void UpdateDatasourceAliases()
        {
            var preserveOldReportDefinition = true;
            var currentReportSet = AdHocContext.CurrentReportSet;


            var joinList = currentReportSet.JoinedTables;
            List<string> oldAliases = new List<string>();
            List<string> possibleOldAutoAliases = new List<string>();
            List<string> newAliases = new List<string>();
            Dictionary<string, int> usedNames = new Dictionary<string, int>();
            bool aliasSet = false;
            foreach (var join in joinList)
            {
                var autoAlias = "";
                // A repeated table gets an automatic alias. For example, the second
                // "[Sales].[Products]" yields "].[Products]", then ".Products" after the brackets
                // are removed, then ".Products2", and finally "Products2". An unqualified
                // "Products" becomes "Products2" directly.
                if (!usedNames.ContainsKey(join.TableName))
                {
                    usedNames.Add(join.TableName, 1);
                }
                else
                {
                    usedNames[join.TableName] = usedNames[join.TableName] + 1;
                    var lastInd = join.TableName.LastIndexOf("].[");
                    var unqual = StringToolkit.RemoveSubstrings(lastInd < 0 ? join.TableName : join.TableName.Substring(lastInd), new[] { "[", "]" });
                    var ind = usedNames[join.TableName];
                    autoAlias = unqual + ind;

                    //if field is unqualified then replicating JoinList.build logic (removing qualifying '.')
                    if (autoAlias.StartsWith("."))
                    {
                        autoAlias = autoAlias.Substring(1);
                    }
                }

                possibleOldAutoAliases.Add(autoAlias);
                oldAliases.Add(join.Alias);
                if (!string.IsNullOrEmpty(join.NewAliasToBeSet))
                {
                    aliasSet = true;
                    join.Alias = join.NewAliasToBeSet;
                    join.NewAliasToBeSet = null;
                }
                
                newAliases.Add(join.Alias);
            }
            // If no alias changed, nothing else needs rewriting.
            if (!aliasSet)
            {
                return;
            }

            List<Dictionary<string, int>> columns = new List<Dictionary<string, int>>();
            for (int i = 0; i < joinList.Count; i++)
            {
                // Each data source's column full names go into a dictionary used only as a set.
                // The value 0 is not used, and Add throws if a table lists the same full name
                // twice.
                var currColumns = new Dictionary<string, int>();
                columns.Add(currColumns);
                foreach (Teltera.AdHoc.Database.Column col in joinList[i].DbTable.Columns.AllValues)
                {
                    currColumns.Add(col.FullName, 0);
                }
            }

            // The right side of join i can only point to an earlier data source, so the search is
            // limited to the first i entries. Join 0 is skipped.
            for (int i = 1; i < joinList.Count; i++)
            {
                if (!String.IsNullOrEmpty(joinList[i].RightConditionColumn))
                {
                    joinList[i].RightAlias = PickBestTableAlias(joinList[i].RightConditionColumn, joinList[i].RightAlias, i, oldAliases, possibleOldAutoAliases, newAliases, columns);
                }
            }

            // Report-set filters, then each report's fields, extra column, extra column values and
            // filters are searched across all data sources.
            foreach (Filter filter in currentReportSet.Filters)
            {
                if (filter != null && filter.DbColumn != null)
                {
                    filter.AliasTable = PickBestTableAlias(filter.DbColumn.FullName, filter.AliasTable, joinList.Count, oldAliases, possibleOldAutoAliases, newAliases, columns);
                }
            }

            foreach (Report report in currentReportSet.Reports.All)
            {
                foreach (Field col in report.Fields)
                {
                    if (col != null && col.ClearDbColumn != null)
                    {
                        col.AliasTable = PickBestTableAlias(col.ClearDbColumn.FullName, col.AliasTable, joinList.Count, oldAliases, possibleOldAutoAliases, newAliases, columns);
                    }
                }
                if (report.ExtraColumn != null && report.ExtraColumn.ClearDbColumn != null)
                {
                    report.ExtraColumn.AliasTable = PickBestTableAlias(report.ExtraColumn.ClearDbColumn.FullName, report.ExtraColumn.AliasTable, joinList.Count, oldAliases, possibleOldAutoAliases, newAliases, columns);
                }

                foreach (Field col in report.ExtraColumnValue)
                {
                    if (col != null && col.ClearDbColumn != null)
                    {
                        col.AliasTable = PickBestTableAlias(col.ClearDbColumn.FullName, col.AliasTable, joinList.Count, oldAliases, possibleOldAutoAliases, newAliases, columns);
                    }
                }

                foreach (Filter filter in report.Filters)
                {
                    if (filter != null && filter.DbColumn != null)
                    {
                        filter.AliasTable = PickBestTableAlias(filter.DbColumn.FullName, filter.AliasTable, joinList.Count, oldAliases, possibleOldAutoAliases, newAliases, columns);
                    }
                }
            }

            if (preserveOldReportDefinition)
            {
                // preserveOldReportDefinition is set to true above, so this flag is stored
                // whenever aliases were rewritten.
                AdHocContext.Storage["DoNotLoadReportOnNextPageLoad"] = true;
            }
        }

        /// <summary>
        /// The emitted call is guarded by a typeof check, so the page does not fail if the JTC
        /// script is not loaded. Controls with no TableChangedHandler emit nothing.
        /// </summary>
        public void RegisterOnTableChangedHandler(ReportEditorBaseControl control)
        {
            if (control.TableChangedHandler != null)
            {
                this.Controls.Add(new LiteralControl("<script type='text/javascript' language='javascript'>" +
                                                     "if(typeof(JTC_RegisterOnListChangedHandler)!='undefined')" +
                                                     String.Format("JTC_RegisterOnListChangedHandler('{0}', '{1}', {2});", this.ClientID, control.ClientID, control.TableChangedHandler) +
                                                     "</script>"));
            }
        }

        /// <summary>
        /// Looks at each adjacent pair of items. A rule with an empty RightTable matches when
        /// either table of the pair equals LeftTable; otherwise both must match in order. A match
        /// makes the second item of the pair LEFT_OUTER. Only the item names are lower-cased, so
        /// the rule values match only if they are already lower case.
        /// </summary>
        private void FixItemsWithForcedLeftJoins()
        {
            //this method is needed in order to preserve compatibility with pre 6.0 versions where 
            // it was not possible to define Join type between datasources - force left with certain tables
            for (int i = 0; i < Items.Count - 1; i++)
            {
                var hitForcedLeft = false;
                foreach (ForcedLeftOuterJoin leftOuterJoin in AdHocSettings.LeftOuterJoins)
                {
                    if (string.IsNullOrEmpty(leftOuterJoin.RightTable))
                    {
                        //any join type matching the left table
                        if (Items[i].TableName.ToLower() == leftOuterJoin.LeftTable || Items[i + 1].TableName.ToLower() == leftOuterJoin.LeftTable)
                        {
                            hitForcedLeft = true;
                            break;
                        }
                        continue;
                    }

                    //exact match - from to
                    if (Items[i].TableName.ToLower() != leftOuterJoin.LeftTable || Items[i + 1].TableName.ToLower() != leftOuterJoin.RightTable)
                    {
                        continue;
                    }
                    hitForcedLeft = true;
                    break;
                }
                if (hitForcedLeft)
                {
                    Items[i + 1].JoinType = JoinType.LEFT_OUTER;
                }
            }
        }

        /// <summary>
        /// The order of the steps decides the join types: first everything is INNER when the
        /// dropdown is hidden, then the forced left joins are applied, and finally AllowNulls makes
        /// every join LEFT_OUTER, overriding both.
        /// </summary>
        public override void UpdateReportSet()
        {
            ReportSet set = AdHocContext.CurrentReportSet;
            Teltera.AdHoc.Database.Driver driver = AdHocContext.Driver;

            set.Distinct = this.Distinct;
            if (!AdHocSettings.ShowJoinDropDown)
            {
                // set the jointype to inner for all datasources, if the "show dropdown" fields is set to false 
                // (simple advanced datasources page)
                foreach (var item in this.Items)
                {
                    item.JoinType = JoinType.INNER;
                }
            }
            FixItemsWithForcedLeftJoins();
            if (this.AllowNulls)
            {
                foreach (var item in this.Items)
                {
                    item.JoinType = JoinType.LEFT_OUTER;
                }
            }
            // With no ReportName the whole report set is updated and every report's own joins are
            // cleared. Otherwise only the named report gets the joins.
            if (this.ReportName == null)
            {
                foreach (Report report in set.Reports.All)
                {
                    report.Distinct = this.Distinct;
                    report.JoinedTables.Clear();
                }

                //automatically building default joins if no cross-joins defined and no conditions set
                var hasJoinParams = true;
                var k = 0;
                var lst = new List<string>();
                foreach (JoinedTable item in Items)
                {
                    lst.Add(item.TableName);
                    // hasJoinParams stays true only when no item after the first has a complete
                    // join condition and none is a cross join. In that case the driver builds
                    // default joins from the table names alone. For example, Orders followed by
                    // Customers with no columns chosen is auto-joined, while an explicit condition
                    // keeps Items as they are.
                    if ((k != 0 && HasJoinParams(item)) || item.JoinType == JoinType.CROSS_JOIN)
                    {
                        hasJoinParams = false;
                    }
                    k++;
                }
                if (hasJoinParams)
                {
                    set.JoinedTables = driver.CreateJoinedTablesList(lst.ToArray(), set);
                }
                else
                {
                    set.JoinedTables = this.Items;
                }
                set.JoinedTables.AllowNulls = this.AllowNulls;
            }
            else
            {
                set[this.ReportName].Distinct = this.Distinct;

                //automatically building default joins if no cross-joins defined and no conditions set
                var hasJoinParams = true;
                var k = 0;
                var lst = new List<string>();
                foreach (JoinedTable item in Items)
                {
                    lst.Add(item.TableName);
                    if ((k != 0 && HasJoinParams(item)) || item.JoinType == JoinType.CROSS_JOIN)
                    {
                        hasJoinParams = false;
                    }
                    k++;
                }
                if (hasJoinParams)
                {
                    set[this.ReportName].JoinedTables = driver.CreateJoinedTablesList(lst.ToArray(), set);
                }
                else
                {
                    set[this.ReportName].JoinedTables = this.Items;
                }
                set[this.ReportName].JoinedTables.AllowNulls = this.AllowNulls;
            }

            // Saving from this editor switches the report set out of checkbox data-source mode and
            // clears the free-form advanced constraints.
            set.CheckBoxDataSources = false;
            set.AdvancedConstraints = "";
        }

        /// <summary>
        /// Counts as a condition only when the left column, right column and right table all
        /// resolve to database objects with non-empty SQL names.
        /// </summary>
        private bool HasJoinParams(JoinedTable table)
        {
            return table.DbLeftConditionColumn != null
                && !String.IsNullOrEmpty(table.DbLeftConditionColumn.SqlName)
                && (table.DbRightConditionColumn != null)
                && !String.IsNullOrEmpty(table.DbRightConditionColumn.SqlName)
                && (table.DbRightConditionTable != null)
                && !String.IsNullOrEmpty(table.DbRightConditionTable.SqlName);
        }

        /// <summary>
        /// Loads Items and the checkbox states from the report set. It then adds a separate row for
        /// each additional constraint, which is the layout CreateRow renders and CreateItem folds
        /// back.
        /// </summary>
        public override void UpdateControlState()
        {
            ReportSet set = AdHocContext.CurrentReportSet;

            this.Distinct = AdHocSettings.Distinct;
            if (this.ReportName == null)
            {
                Report existingDetailReport = set.ExistingDetailOrNull;
                if (existingDetailReport != null)
                {
                    // An existing detail report's combined joins take precedence over the report
                    // set's own list.
                    Items = existingDetailReport.GetCombinedJoinedTables();
                }
                else
                {
                    Items = set.JoinedTables;
                }

                if (Items.Count == 0)
                {
                    // With no joins yet, a "ds" request parameter can preselect a table. It tries
                    // the exact name, then the bracketed name, then a case-insensitive contains
                    // match. For example, "orders" becomes "[orders]", then "[ORDERS]", which
                    // matches a key such as "[dbo].[Orders]".
                    String q = Page.Request.Params["ds"];
                    if (q != null && q.Trim() != "")
                    {
                        q = q.Trim();
                        Teltera.AdHoc.Database.DatabaseSchema schema = AdHocContext.Driver.DatabaseSchema;
                        using (schema.ReadLockTables)
                        {
                            if (!schema.Tables.Contains(q))
                            {
                                // try bracketing it
                                if (q[0] != '[')
                                {
                                    q = "[" + q;
                                }
                                if (q[q.Length - 1] != ']')
                                {
                                    q = q + "]";
                                }
                                if (!schema.Tables.Contains(q))
                                {
                                    // a friendly case-insensitive comparison
                                    q = q.ToUpper(CultureInfo.InvariantCulture);
                                    foreach (String k in schema.Tables.AllKeys)
                                    {
                                        if (k.ToUpper(CultureInfo.InvariantCulture).LastIndexOf(q) != -1)
                                        {
                                            q = k;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        JoinedTable item = new JoinedTable();
                        // Any exception from setting the table name or adding the item is
                        // swallowed, leaving the list empty.
                        try
                        {
                            item.TableName = q;
                            Items.Add(item);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // Each report overwrites Distinct in turn, so the last report's value wins. With
                // no reports, the setting's value from above stays.
                foreach (Report report in set.Reports.All)
                {
                    this.Distinct = report.Distinct;
                }
            }
            else
            {
                Items = set[this.ReportName].JoinedTables;
                this.Distinct = set[this.ReportName].Distinct;
            }

            if (!AdHocSettings.ShowJoinDropDown)
            {
                // determine, whether the joins are inner or outer. Set AllowNulls, depending on state of the joins
                bool allowNullsTest = false;
                // AllowNulls becomes true as soon as any join is not INNER.
                foreach (var item in Items)
                {
                    allowNullsTest = item.JoinType != JoinType.INNER;
                    if (allowNullsTest)
                    {
                        break;
                    }
                }
                this.AllowNulls = allowNullsTest;
            }

            // check for and add additional constraints
            var extendedList = new JoinedTableCollection();
            foreach (var item in Items)
            {
                extendedList.Add(item);
                if (item.AdditionalConstraints != null && item.AdditionalConstraints.Count > 0)
                {
                    foreach (Teltera.AdHoc.Database.Constraint constr in item.AdditionalConstraints)
                    {
                        var nextItem = new JoinedTable();
                        nextItem.IsAdditionalConstraint = true;
                        nextItem.Operator = constr.Operator;
                        // Each constraint row copies its owner's table, aliases and join type, so
                        // it renders next to the owner. Only the operator and the two condition
                        // columns come from the constraint.
                        nextItem.Alias = item.Alias;
                        nextItem.NewAliasToBeSet = item.NewAliasToBeSet;
                        nextItem.RightAlias = item.RightAlias;
                        nextItem.TableName = item.TableName;
                        nextItem.RightConditionTable = item.RightConditionTable;
                        nextItem.JoinType = item.JoinType;
                        // add additional constraint fields outside of table definition, but keeping em in the order
                        nextItem.LeftConditionColumn = constr.PrimaryColumn.FullName;
                        nextItem.RightConditionColumn = constr.ForeignColumn.FullName;
                        extendedList.Add(nextItem);
                    }
                }
            }

            this.Items = extendedList;
        }

        public void OnAdvancedClicked(object sender, EventArgs e)
        {
            // Leaves checkbox data-source mode, then assigns the report set back through the
            // CurrentReportSet setter.
            AdHocContext.CurrentReportSet.CheckBoxDataSources = false;
            AdHocContext.CurrentReportSet = AdHocContext.CurrentReportSet;
        }
    }
}
