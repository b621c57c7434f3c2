/*
 * A web-form control that lets the user pick report datasources by checkbox and that saves the
 * picks into the current report set. On a request it lazily reads the Distinct, Allow Nulls and
 * advanced-constraint values from the posted form. CreateChildControls renders a
 * recent-combinations combo, a categorized three-column checkbox grid and a button that switches
 * to advanced mode. UpdateControlState loads the report set into fields and into the
 * initialDatasources string that the startup script hands to JTCS_Init. UpdateReportSet parses the
 * posted table/alias pairs back into joined tables. OnStandartClicked flattens existing joins into
 * the AdvancedConstraints string when switching to this mode.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Text;
using Teltera.AdHoc;
using Teltera.AdHoc.Toolkits;
using Teltera.AdHoc.Database;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Globalization;
using Teltera.Fusion;
namespace Teltera.Web.UI
{
	/// <summary>
	/// Collection of datasources with their joins
	/// </summary>
	[ToolboxItem(false)]
    internal class JoinedTablesListSimple : ReportEditorBaseControl
    {
        #region SelfRegistering
        /// <summary>
        /// When true, OnInit publishes this instance in Settings under the key
        /// "JoinedTablesListSimple"; it must be cleared before OnInit runs to take effect.
        /// </summary>
        private bool selfRegistered = true;
        public bool SelfRegistered
        {
            get
            {
                return selfRegistered;
            }
            set
            {
                selfRegistered = value;
            }
        }
        /// <summary>
        /// Sets CreateExtraRow to false ahead of base.OnInit, then registers the control if
        /// self-registration is on.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            CreateExtraRow = false;
            base.OnInit(e);
            if (selfRegistered)
            {
                Settings.SetValueInternal("JoinedTablesListSimple", this);
            }
        }
        #endregion

        /// <summary>
        /// A "switchtosimple" value in SwitchDatasourcesMode is a one-shot request: it is removed
        /// from storage before OnStandartClicked runs, so the conversion happens on a single load
        /// only.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (AdHocContext.Storage.ProviderAvailable)
            {
                if (global::AdHoc.DataStorage.StorageUtility.GetStringValue("SwitchDatasourcesMode") == "switchtosimple")
                {
                    AdHocContext.Storage.Remove("SwitchDatasourcesMode");
                    OnStandartClicked(null, null);
                }
            }
        }

        public JoinedTablesListSimple()
        {
            InternalItems = new JoinedTableCollection();
        }

        /// <summary>
        /// Marker that stands for a comma inside a table or alias name, so that the comma-separated
        /// lists exchanged with the client split correctly; UpdateControlState writes it and
        /// UpdateReportSet turns it back into a comma.
        /// </summary>
        private const string commaReplace = "-=_comma_=-";

        /// <summary>
        /// Table/alias list built by UpdateControlState and passed to JTCS_Init; it stays null
        /// until UpdateControlState runs.
        /// </summary>
        private string initialDatasources;

        /// <summary>
        /// Boxed so that null means "not read from the request yet"; once a value is read or
        /// assigned, it is cached for the rest of the request.
        /// </summary>
        private object allowNulls = null;
        public bool AllowNulls
        {
            get
            {
                if (allowNulls == null)
                {
                    // Browsers post a checkbox only when it is checked, so the presence of the
                    // parameter alone means true; its value is ignored.
                    string s = HttpContext.Current.Request.Params.Get(this.ClientID+"_AllowNulls");
                    allowNulls = (s != null);
                }

                return (bool)allowNulls;
            }
            set
            {
                allowNulls = value;
            }
        }

        
        /// <summary>
        /// Drops the last two characters when the client id ends with "jtcs", e.g. "x_jtcs" becomes
        /// "x_jt"; both the hidden AdvancedConstraints input and its reader use this id, so they
        /// must stay in step.
        /// </summary>
        private string ShortenedClientID
        {
            get
            {
                string clientID = ClientID;
                if (clientID.EndsWith("jtcs"))
                {
                    clientID = clientID.Substring(0, clientID.Length - 2);
                }
                return clientID;
            }
        }
        private string advancedConstraints = null;
        public string AdvancedConstraints
        {
            get
            {
                if (advancedConstraints == null)
                {
                    // Unlike the checkbox flags, a missing parameter leaves the field null, so the
                    // request is read again on each access until a value is found or set.
                    string s = HttpContext.Current.Request.Params.Get(ShortenedClientID+"_AdvancedConstraints");
                    advancedConstraints = s;
                }

                return advancedConstraints;
            }
            set
            {
                advancedConstraints = value;
            }
        }

        private object distinct = null;
        public bool Distinct
        {
            get
            {
                // When the Distinct box is hidden, the global setting wins and any assigned or
                // posted value is ignored.
                if (!AdHocSettings.ShowDistinct)
                {
                    return AdHocSettings.Distinct;
                }
                if (distinct == null)
                {
                    string s = HttpContext.Current.Request.Params.Get(this.ClientID + "_DistinctBox");
                    distinct = (s != null);
                }

                return (bool)distinct;
            }
            set
            {
                distinct = value;
            }
        }

        #region Recent

        /// <summary>
        /// Builds a key for one combination of tables by sorting the names and joining them with
        /// '#', then counts how often it occurs. For ["Orders","Customers"], the key is
        /// "Customers#Orders". The count is stored under the lowercase key, and the first casing
        /// seen is kept in joinsWithCase for display. An empty list adds nothing.
        /// </summary>
        private static void ProcessJoinedTables(List<string> joinedTables, Dictionary<string, int> joins, Dictionary<string, string> joinsWithCase)
        {
            if (joinedTables.Count == 0) { return; }

            string[] sortedTables = joinedTables.ToArray();
            Array.Sort(sortedTables);
            string joinedTablesPacked = "";
            for (int i = 0; i < sortedTables.Length; i++)
            {
                joinedTablesPacked += sortedTables[i];
                if (i < sortedTables.Length - 1)
                {
                    joinedTablesPacked += '#';
                }
            }

            if (string.IsNullOrEmpty(joinedTablesPacked)) { return; }

            if (!joins.ContainsKey(joinedTablesPacked.ToLower()))
            {
                joins.Add(joinedTablesPacked.ToLower(), 0);
                joinsWithCase.Add(joinedTablesPacked.ToLower(), joinedTablesPacked);
            }

            joins[joinedTablesPacked.ToLower()] += 1;
        }


        /// <summary>
        /// Turns a '#'-packed key into a display label. Each table's last dot-separated part has
        /// its brackets stripped, and an alias is looked up first by that short name and then by
        /// the full name. Without aliases, "[dbo].[Customers]#[dbo].[Orders]" becomes "Customers
        /// &amp; Orders". The final Substring removes the trailing " &amp; ".
        /// </summary>
        private static string FriendlyDatasourceName(string name)
        {
            string res = "";

            string[] joinedTables = name.Split('#');
            foreach (string joinedTable in joinedTables)
            {
                string[] parts = joinedTable.Split('.');
                string tableName = StringToolkit.RemoveSubstrings(parts[parts.Length - 1], new string[] { "[", "]" });

                string friendly = AdHocSettings.DataSourceAliasesLower[tableName.ToLower()]
                        ?? AdHocSettings.DataSourceAliasesLower[joinedTable.ToLower()];
                if (friendly == null) { friendly = tableName; }

                res += friendly + " & ";
            }

            return res.Substring(0, res.Length - " & ".Length);
        }

        /// <summary>
        /// Collects the table combinations used by the report set and every report in all reports,
        /// and returns them as combo items whose value is the lowercase key and whose text is the
        /// friendly name.
        /// </summary>
        private ListItemCollection GetPopularAndRecent()
        {
            ListItemCollection ds = new ListItemCollection();
            Dictionary<string, int> joins = new Dictionary<string, int>();
            Dictionary<string, string> joinsWithCase = new Dictionary<string, string>();

            // find popular
            foreach (KeyValuePair<ReportInfo, ReportSet> item in AllReports)
            {
                ReportSet reportSet = item.Value;

                // override, non-override
                if (reportSet.JoinedTables.Count > 1 && !reportSet.JoinedTables.UseAutoConditions)
                {
                    continue;
                }

                List<string> joinedTables = new List<string>();
                foreach (JoinedTable joinedTable in reportSet.JoinedTables)
                {
                    joinedTables.Add(joinedTable.TableName);
                }
                ProcessJoinedTables(joinedTables, joins, joinsWithCase);

                foreach (Report report in reportSet.Reports.All)
                {
                    joinedTables.Clear();
                    foreach (JoinedTable joinedTable in report.JoinedTables)
                    {
                        // override, non-override
                        if (report.JoinedTables.Count > 1 && !report.JoinedTables.UseAutoConditions)
                        {
                            continue;
                        }

                        joinedTables.Add(joinedTable.TableName);
                    }
                    ProcessJoinedTables(joinedTables, joins, joinsWithCase);
                }
            }

            // last 3 popular into collection
            if (joins.Count >= 3)
            {
                List<string> joinList = new List<string>();

                foreach (var join in joins)
                {
                    // Keys whose original-case form is longer than 100 characters are left out.
                    if (!string.IsNullOrEmpty(joinsWithCase[join.Key]) && joinsWithCase[join.Key].Length <= 100)
                    {
                        joinList.Add(join.Key);
                    }
                }

                string[] sorted = joinList.ToArray();
                // The order is alphabetical by lowercase key; the counts in joins do not affect
                // which items appear or where.
                Array.Sort(sorted);

                for (int i = 0; i < sorted.Length; i++)
                {
                    ds.Add(new ListItem(FriendlyDatasourceName(joinsWithCase[sorted[i]]), sorted[i]));
                }
            }

            return ds;
        }

        #endregion

        #region Generation

        /// <summary>
        /// Emits a raw select element whose first option "..." works as a no-selection placeholder
        /// ahead of the given items.
        /// </summary>
        private static LiteralControl GenerateDatasourcesCombo(string comboId, string onChange, ListItemCollection items)
        {
            LiteralControl res = new LiteralControl();

            res.Text = "<select align='left' id='" + comboId + "' " + onChange + " style='width:auto;'>";

            res.Text += "<option value=\"...\">...</option>";

            foreach (ListItem item in items)
            {
                res.Text += "<option value=\"" + item.Value + "\">" + item.Text + "</option>";
            }

            res.Text += "</select>";

            return res;
        }

        /// <summary>
        /// Renders the datasource checkboxes as an HTML table grouped by category. The client
        /// script finds each box through its tfn attribute, which holds the datasource value.
        /// </summary>
        private static LiteralControl GenerateCheckboxList(string listId, string onClick, ListItemCollection items)
        {
            Driver driver = AdHocContext.Driver;
            string[] connectionAliases = null;
            if (driver is IFusionDriverInternal)
            {
                connectionAliases = ((IFusionDriverInternal)driver).GetAllConnectionAliases();
            }

            var datasources = new Dictionary<string, SortedList>();

            // Maps each table full name to a sorted list of report names that use it; the keys of
            // the SortedList carry the names and the values are unused. Tables whose DbTable
            // lookup throws or has no name are skipped.
            if (AdHocSettings.AllowVirtualDataSources)
            {
                foreach (ReportSet report in AdHocSettings.AdHocConfig.FilteredListReportsDictionary().Values)
                {
                    var reportName = report.ReportFullName;

                    // Get all he report joined tables
                    foreach (JoinedTable table in report.JoinedTables)
                    {
                        string tableName;
                        try
                        {
                            tableName = table.DbTable.FullName;
                        }
                        catch
                        {
                            tableName = null;
                        }

                        if (string.IsNullOrEmpty(tableName))
                        {
                            continue;
                        }

                        // Add table full name to the datasources
                        if (!datasources.ContainsKey(tableName))
                        {
                            datasources.Add(tableName, new SortedList());
                        }
                        // Put report name into the reports related to the table
                        if (!datasources[tableName].ContainsKey(reportName))
                        {
                            datasources[tableName].Add(reportName, null);
                        }
                    }

                    // Get all the report join tables
                    foreach (Report subreport in report.Reports.All)
                    {
                        foreach (JoinedTable table in subreport.JoinedTables)
                        {
                            string tableName;
                            try
                            {
                                tableName = table.DbTable.FullName;
                            }
                            catch
                            {
                                tableName = null;
                            }

                            if (string.IsNullOrEmpty(tableName))
                            {
                                continue;
                            }

                            // Add table full name to the datasources
                            if (!datasources.ContainsKey(tableName))
                            {
                                datasources.Add(tableName, new SortedList());
                            }
                            // The table belongs to same report, so just move to the next table
                            if (datasources[tableName].ContainsKey(reportName))
                            {
                                continue;
                            }
                            // Put report name into the reports related to the table
                            datasources[tableName].Add(reportName, null);
                        }
                    }
                }
            }


            // Items matched by any category are remembered in priorityItems, so they are left out
            // of the uncategorized group.
            var priorityItems = new List<ListItem>();
            var categorized = new SortedList<string, List<ListItem>>();
            foreach (string key in AdHocSettings.DataSourceCategories.Keys)
            {
                foreach (string val in AdHocSettings.DataSourceCategories[key])
                {
                    if (!categorized.ContainsKey(key))
                    {
                        categorized.Add(key, new List<ListItem>());
                    }
                    foreach (ListItem item in Teltera.AdHoc.Utility.FindByValue(items, val, false, connectionAliases))
                    {
                        categorized[key].Add(item);
                        priorityItems.Add(item);
                    }
                }
            }

            // The uncategorized group uses the empty key; the SortedList orders it ahead of any
            // named category, so it is drawn first.
            string empty = "";
            categorized.Add(empty, new List<ListItem>());
            foreach (ListItem item in items)
            {
                if (!priorityItems.Contains(item))
                {
                    categorized[empty].Add(item);
                }
            }

            // Replaces each group with a copy sorted by ListItemComparer; the lists are rebuilt
            // rather than sorted in place.
            for (int i = 0; i < categorized.Count; i++)
            {
                var list = categorized[categorized.Keys[i]].ToArray();
                Array.Sort(list, new ListItemComparer());
                categorized[categorized.Keys[i]] = new List<ListItem>(list);
            }

            StringBuilder sb = new StringBuilder();

            string table_id = listId;
            sb.Append("<table id=\"" + table_id + "\" border=\"0\" style=\"width:100%;\" " + onClick + "><tbody>");

            // j counts rendered checkboxes across all groups, so ids of the form listId_j stay
            // unique and a spacer row is added only once a checkbox precedes the group.
            int j = 0;
            foreach (KeyValuePair<string, List<ListItem>> cat in categorized)
            {
                if (cat.Value.Count == 0)
                {
                    continue;
                }

                // Skips an uncategorized group that holds nothing but the "..." placeholder.
                if (cat.Key == string.Empty && cat.Value.Count == 1 && cat.Value[0].Value == "...")
                {
                    continue;
                }

                if (j > 0)
                {
                    sb.Append("<tr><td colspan=\"3\">&nbsp;</td></tr>");
                }
                sb.Append("<tr><td colspan=\"3\" style=\"font-weight:bold;\">" + cat.Key + "</td></tr>");

                int i = -1;
                sb.Append("<tr>");
                foreach (var item in cat.Value)
                {
                    if (item.Text == "...")
                    {
                        continue;
                    }

                    // i counts the cells of the current row; after three cells a new row starts,
                    // so eight items give rows of 3, 3 and 2.
                    i++; if (i >= 3) { sb.Append("</tr><tr>"); i = 0; }

                    string dsName = item.Text;
                    string wwLayoutStyle;
                    // A label without spaces gets break-all, so a single long name can still wrap
                    // inside its cell.
                    if (dsName.IndexOf(' ') < 0)
                    {
                        wwLayoutStyle = "word-break: break-all;";
                    }
                    else
                    {
                        wwLayoutStyle = "word-break: break-word;";
                    }

                    // For tables used by reports, the label becomes a link that opens a dialog
                    // listing those reports; the quotes are escaped as \' because the HTML is
                    // placed inside a single-quoted JavaScript string.
                    if (datasources.ContainsKey(item.Value))
                    {
                        StringBuilder title = new StringBuilder();
                        title.Append("Reports using this datasource:<br /><hr>");
                        foreach (string reportName in datasources[item.Value].GetKeyList())
                        {
                            title.Append(string.Format("<span style=\\'float:left;\\'>{0}</span><br />", Utility.ReportNameToInternalJavascriptName(reportName)));
                        }
                        dsName = string.Format("<a href=\"#\" onclick=\"event.preventDefault ? event.preventDefault() : event.returnValue = false; ReportingServices.showOk('{0}');\">{1}</a>", title.ToString(), dsName);
                    }

                    // The name attribute swaps '_' for '$' in the list id, following the ASP.NET
                    // naming form.
                    sb.Append(string.Format("<td><span nic=\"false\" tfn=\"{0}\"><input id=\"{1}_{2}\" type=\"checkbox\" name=\"{3}${4}\" title=\"{5}\">",
                        HttpUtility.HtmlAttributeEncode(item.Value), table_id, j, table_id.Replace("_", "$"), j, HttpUtility.HtmlAttributeEncode(item.Text)));
                    sb.Append(string.Format("<label for=\"{0}_{1}\" title=\"{2}\" style=\"{3}\">{4}</label></span></td>", table_id, j, HttpUtility.HtmlAttributeEncode(item.Text), wwLayoutStyle, dsName));
                    ++j;
                }
                sb.Append("</tr>");
            }

            sb.Append("</tbody></table>");

            return new LiteralControl(sb.ToString());
        }

        #endregion

        protected override void CreateContentControls()
        {
            // Hidden input that carries AdvancedConstraints through a postback under the shortened
            // id that the property getter reads.
            Content.Controls.Add(new LiteralControl("<input style=\"display:none;\" type=\"text\" name=\"" + ShortenedClientID + "_AdvancedConstraints\" id=\"" + ShortenedClientID + "_AdvancedConstraints\" value=\"" + HttpUtility.HtmlAttributeEncode(AdvancedConstraints) + "\" />"));
            
            if (AdHocSettings.ShowDistinct)
            {
                Content.Controls.Add(CreateCheckbox("DistinctBox", Distinct, "", ""));
                Content.Controls.Add(new LiteralControl(ManagedResources.Instance["Distinct"]));
            }

            Content.Controls.Add(new LiteralControl("<div id='" + ClientID + "_AllowNullsDiv' style='display:inline;'>"));
            Content.Controls.Add(CreateCheckbox("AllowNulls", AllowNulls, "", ManagedResources.Instance["AllowNullsTollTipSimple"]));
            Content.Controls.Add(new LiteralControl(ManagedResources.Instance["AllowNulls"]));
            Content.Controls.Add(new LiteralControl("</div>"));

            Content.Controls.Add(new LiteralControl("<br>"));

            base.CreateContentControls();
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // The client fills this field with the selections that UpdateReportSet parses.
            string hiddenFieldNameValueQuoted = "\"" + ClientID + "_SelectedDatasources\"";
            this.Controls.Add(new LiteralControl("<input type=\"hidden\" name=" + hiddenFieldNameValueQuoted + " id=" + hiddenFieldNameValueQuoted + " />"));

            string jtcsDSModeName = "\"JTCS_DataSourceTabModeHF\"";
            this.Controls.Add(new LiteralControl("<input type=\"hidden\" name=" + jtcsDSModeName + " id=" + jtcsDSModeName + " value=\"checkbox\" />"));

            // The recent combo appears only when the setting is on and GetPopularAndRecent
            // returned items.
            if (AdHocSettings.ShowRecentDatasources)
            {
                ListItemCollection popularAndRecent = GetPopularAndRecent();
                if (popularAndRecent.Count > 0)
                {
                    this.Controls.Add(new LiteralControl("<br>"));
                    this.Controls.Add(new LiteralControl("<span style=\"font-weight:bold;\">" + ManagedResources.Instance["RecentDataSources"] + "</span>"));
                    this.Controls.Add(new LiteralControl("<br>"));
                    LiteralControl popularAndRecentCombo = GenerateDatasourcesCombo(ClientID + "_ct664", "onchange=\"JTCS_SelectJoinPresetFromCombo('" + ClientID + "');\"", popularAndRecent);
                    this.Controls.Add(popularAndRecentCombo);
                    this.Controls.Add(new LiteralControl("<br>"));
                }
            }

            this.Controls.Add(new LiteralControl("<br>"));

            // The list under the empty key of the sorted table list feeds the checkbox grid.
            var dataSources = ResponseServer.GetTableList();
            dataSources = ResponseServer.Sort(dataSources);
            LiteralControl checkBoxList = GenerateCheckboxList(ClientID + "_ct666", "onclick=\"JTCS_UpdateDatasourcesAvailability('" + ClientID + "', false);\"", (ListItemCollection)dataSources[""]);
            this.Controls.Add(checkBoxList);

            this.Controls.Add(new LiteralControl("<br>"));
            string fid;
            // If no form is found, the id stays empty and the button passes an empty form id.
            try
            {
                // Suppress exceptions on the FindForm
                fid = Utility.FindForm(this.Page).ClientID;
            }
            catch (Exception)
            {
                fid = "";
            }
            // Adds an rn argument only when a report name is set, so the switch request keeps the
            // current report.
            string rn = Utility.ReportName == null ? "" : "&rn=" + Utility.ReportNameToWebNameWithoutID(Utility.ReportName);
            var advancedButton = new HtmlInputButton("button");
            advancedButton.ID = "toAdvanced";
            advancedButton.Value = ManagedResources.Instance["Advanced"];
            advancedButton.Attributes["onclick"] = "javascript:";
            advancedButton.Attributes["onclick"] = "javascript:responseServer.SwitchDatasourcesMode('wscmd=postreportsetdata&wsarg0=switchtoadvanced" + rn + "', 'advanced', '" + fid + "');";
            advancedButton.Attributes["class"] = "advancedBtnStyle";
            advancedButton.Attributes["style"] = "background-color:LightGray;border:1px solid DarkGray";
            this.Controls.Add(advancedButton);
            this.Controls.Add(new LiteralControl("&nbsp;&nbsp;"));
        }
        /// <summary>
        /// Returns no row: this control builds its own markup in CreateChildControls instead of
        /// per-item rows.
        /// </summary>
        protected override Control CreateRow(object o, int index)
        {
            return null;
        }
        protected override object CreateItem(int index)
        {
            return null;
        }
        protected override void RegisterClientScripts()
        {
            base.RegisterClientScripts();
            Teltera.AdHoc.Utility.RegisterResponseServerScript("JoinedTablesListSimple");
        }

        protected override void CreateInitClientScripts()
        {
            base.CreateInitClientScripts();
            // The startup script key includes the control ID, so each instance registers its own
            // script once. JTCS_Init runs on document ready with the control's element ids, the
            // initial selections and the datasource limit.
            Teltera.AdHoc.Utility.RegisterStartupScript(
                this,
                "JTCS_Statrtup_Script_" + this.ID,
                string.Format("<script type='text/javascript'>jq$(function() {{ JTCS_Init('{0}', '{1}', '{2}', '{3}', '{4}', '{5}'); }});</script>", this.ClientID, this.ClientID + "_ct666", this.ClientID + "_ct665", this.ClientID + "_ct664", initialDatasources, AdHocSettings.DataSourceLimit)
            );
        }

        /// <summary>
        /// Writes the form state into the current report set. In checkbox mode the joined tables
        /// are rebuilt by the driver from the selected table names, and the aliases are copied back
        /// by table name.
        /// </summary>
        public override void UpdateReportSet()
        {
            var reportSet = AdHocContext.CurrentReportSet;

            reportSet.AdvancedConstraints = AdvancedConstraints;

            JoinedTableCollection newJoinedTables = reportSet.JoinedTables;
                            
            if (Utility.CurrentReportAllowsCheckboxDataSources(reportSet))
            {
                var newTables = new List<string>();

                var names = new List<string>(); // join names
                var used = new Dictionary<string, int>(); // map to delete doubles

                // When the datasources tab is hidden and tables already exist, the current tables
                // and aliases are reused and the request is not read.
                if (!AdHocSettings.ShowDataSourcesTab && newJoinedTables.Count > 0)
                {
                    for (int i = 0; i < newJoinedTables.Count; ++i)
                    {
                        newTables.Add(newJoinedTables[i].TableName);
                        names.Add(newJoinedTables[i].Alias);
                    }
                }
                else
                {
                    var ss = Page.Request.Params.Get(ClientID + "_SelectedDatasources");

                    // split substrings excluding strings with commas inside brackets
                    var parts = Regex.Replace(ss, @"(?!\[[^\]]*)(,)(?=[^\[]*\])", commaReplace).Split(',');
                    // The loop steps two parts per pair; an empty table name also skips its alias,
                    // which keeps newTables and names the same length and aligned.
                    for (int i = 0; i < parts.Length - 1; ++i)
                    {
                        parts[i] = parts[i].Replace(commaReplace, ",");
                        if (string.IsNullOrEmpty(parts[i]))
                        {
                            i++; // skip
                        }
                        else
                        {
                            newTables.Add(parts[i]);

                            i++;

                            names.Add(parts[i]);
                        }
                    }
                }

                // Each table name maps to the index of its first occurrence, so with duplicate
                // tables the first alias wins.
                for (int i = 0; i < newTables.Count; ++i)
                {
                    if (!used.ContainsKey(newTables[i]))
                    {
                        used.Add(newTables[i], i);
                    }
                }

                newJoinedTables = AdHocContext.Driver.CreateJoinedTablesList(newTables.ToArray(), reportSet);
                for (int i = 0; i < newJoinedTables.Count; ++i)
                {
                    int ii;
                    // names in lists have to be unique
                    if (!string.IsNullOrEmpty(newJoinedTables[i].TableName) && used.TryGetValue(newJoinedTables[i].TableName, out ii))
                    {
                        newJoinedTables[i].Alias = names[ii];
                    }
                    // The right side of a join gets the alias of its table in the same way,
                    // through the same index map.
                    if (!string.IsNullOrEmpty(newJoinedTables[i].RightConditionTable) && used.TryGetValue(newJoinedTables[i].RightConditionTable, out ii))
                    {
                        newJoinedTables[i].RightAlias= names[ii];
                    }
                }
            }

            if (AdHocSettings.ShowDataSourcesTab)
            {
                reportSet.Distinct = Distinct;

                // Allow Nulls turns every join into a full outer join.
                if (AllowNulls)
                {
                    foreach (JoinedTable jt in newJoinedTables)
                    {
                        jt.JoinType = JoinType.FULL_OUTER;
                    }
                }

                newJoinedTables.AllowNulls = AllowNulls;
            }

            // Without a report name, the tables go to the whole set; each report's own joined
            // tables are cleared and its Distinct updated. With a name, only that report changes.
            if (ReportName == null)
            {
                foreach (Report report in reportSet.Reports.All)
                {
                    report.Distinct = Distinct;
                    report.JoinedTables.Clear();
                }

                reportSet.JoinedTables = newJoinedTables;
            }
            else
            {
                reportSet[ReportName].Distinct = Distinct;
                reportSet[ReportName].JoinedTables = newJoinedTables;
            }
        }


        /// <summary>
        /// Loads the control's state from the current report set and builds initialDatasources for
        /// the client script.
        /// </summary>
        public override void UpdateControlState()
        {
            // Do not use Utility.GetDetailReportSelected() here because we'll need reportset variable below anyway
            var reportSet = AdHocContext.CurrentReportSet;

            AdvancedConstraints = reportSet.AdvancedConstraints;

            // The global default applies first; report values below replace it.
            Distinct = AdHocSettings.Distinct; // over by report's

            JoinedTableCollection jtc;
            if (ReportName == null)
            {
                var detailReport = reportSet.ExistingDetailOrNull;
                if (detailReport != null)
                {
                    jtc = detailReport.GetCombinedJoinedTables();
                }
                else
                {
                    jtc = reportSet.JoinedTables;
                }

                // Select datasource if available.
                if (jtc.Count == 0)
                {
                    string datasource = Page.Request.Params["ds"];
                    if (datasource != null && datasource.Trim() != "")
                    {
                        datasource = datasource.Trim();
                        var schema = AdHocContext.Driver.DatabaseSchema;
                        // The name lookups run while the schema's table read lock is held.
                        using (schema.ReadLockTables)
                        {
                            if (!schema.Tables.Contains(datasource))
                            {
                                if (datasource[0] != '[')
                                {
                                    datasource = "[" + datasource;
                                }
                                if (datasource[datasource.Length - 1] != ']')
                                {
                                    datasource += "]";
                                }

                                if (!schema.Tables.Contains(datasource))
                                {
                                    // try to find a datasource that contains the datasource name
                                    datasource = datasource.ToUpper(CultureInfo.InvariantCulture);
                                    foreach (string tableName in schema.Tables.AllKeys)
                                    {
                                        if (tableName.ToUpper(CultureInfo.InvariantCulture).LastIndexOf(datasource) != -1)
                                        {
                                            datasource = tableName;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        JoinedTable jt = new JoinedTable();
                        // If setting the name or adding the table throws, the error is swallowed
                        // and the list stays as it was.
                        try
                        {
                            jt.TableName = datasource;
                            jtc.Add(jt);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                // Each report overwrites Distinct in turn, so the last report's value wins; with
                // no reports, the global default remains.
                foreach (Report report in reportSet.Reports.All)
                {
                    Distinct = report.Distinct;
                }
            }
            else
            {
                jtc = reportSet[ReportName].JoinedTables;

                Distinct = reportSet[ReportName].Distinct;
            }

            AllowNulls = jtc.AllowNulls;


            // Produces "table,alias" pairs joined by commas. Backslashes and quotes are escaped
            // for a single-quoted JavaScript string, and commas become the marker. For example,
            // table [O'Neil] with alias o gives "[O\'Neil],o".
            initialDatasources = "";
            for (int i = 0; i < jtc.Count; ++i)
            {
                initialDatasources += jtc[i].TableName.Replace("\\", "\\\\").Replace(",", commaReplace).Replace("'", "\\'");
                initialDatasources += "," + jtc[i].Alias.Replace("\\", "\\\\").Replace(",", commaReplace).Replace("'", "\\'");

                if (i < jtc.Count - 1)
                {
                    initialDatasources += ",";
                }
            }
        }

        /// <summary>
        /// Adds an inline script that links another control's change handler to this list; the
        /// typeof guard makes it do nothing when JTCS_RegisterOnListChangedHandler is undefined.
        /// </summary>
        public void RegisterOnTableChangedHandler(ReportEditorBaseControl control)
        {
            if (control.TableChangedHandler != null)
            {
                this.Controls.Add(new LiteralControl(string.Format("<script type='text/javascript' language='javascript'>if(typeof(JTCS_RegisterOnListChangedHandler)!='undefined')JTCS_RegisterOnListChangedHandler('{0}', '{1}', {2});</script>", ClientID, control.ClientID, control.TableChangedHandler)));
            }
        }

        /// <summary>
        /// Switches the current report set to checkbox mode and rebuilds AdvancedConstraints from
        /// its joins. Names of tables that occur more than once are collected for a warning dialog.
        /// </summary>
        public void OnStandartClicked(object sender, EventArgs e)
        {
            HashSet<string> selectedNames = new HashSet<string>();

            string join = "";
            // Do not use Utility.GetDetailReportSelected() here because we'll need reportset variable below anyway
            var reportSet = AdHocContext.CurrentReportSet;
            reportSet.CheckBoxDataSources = true;

            JoinedTableCollection jtc;

            var report = reportSet.ExistingDetailOrNull;
            if (report != null)
            {
                jtc = report.GetCombinedJoinedTables();
            }
            else
            {
                jtc = reportSet.JoinedTables;
            }

            // Cleared first, so the "#$#" separator below is added only between entries, never
            // before the first.
            reportSet.AdvancedConstraints = "";

            foreach (JoinedTable jt in jtc)
            {
                // HashSet.Add returns false on a repeat, so the first instance is not listed and
                // each later instance is, with its alias when it has one.
                if (!selectedNames.Add(jt.TableName))
                {
                    string aliasSuffix = !string.IsNullOrEmpty(jt.Alias) ? " (" + jt.Alias + ")" : "";
                    join += StringToolkit.XssHtmlEncode(jt.TableName + aliasSuffix) + "<br>";
                }

                // Each joined table with a right condition table adds
                // "right$#$table#$#rightColumn$#$leftColumn$#$joinType"; each of its additional
                // constraints adds "primaryTable$#$foreignTable#$#primaryColumn$#$foreignColumn"
                // without a join type.
                if (!string.IsNullOrEmpty(jt.RightConditionTable))
                {
                    if (!string.IsNullOrEmpty(reportSet.AdvancedConstraints))
                    {
                        reportSet.AdvancedConstraints += "#$#";
                    }

                    string part1 = string.Format("{0}$#${1}", jt.RightConditionTable, jt.TableName);
                    string part2 = string.Format("{0}$#${1}$#${2}", jt.RightConditionColumn, jt.LeftConditionColumn, jt.JoinType.ToString());
                    reportSet.AdvancedConstraints += string.Format("{0}#$#{1}", part1, part2);

                    if (jt.AdditionalConstraints != null)
                    {
                        foreach (Constraint constraint in jt.AdditionalConstraints)
                        {
                            part1 = string.Format("{0}$#${1}", constraint.PrimaryColumn.Table.FullName, constraint.ForeignColumn.Table.FullName);
                            part2 = string.Format("{0}$#${1}", constraint.PrimaryColumn.FullName, constraint.ForeignColumn.FullName);
                            reportSet.AdvancedConstraints += "#$#" + string.Format("{0}#$#{1}", part1, part2);
                        }
                    }
                }
            }

            // Assigns the report set back to the context after its edits.
            AdHocContext.CurrentReportSet = reportSet;

            if (!string.IsNullOrEmpty(join))
            {
                Utility.RegisterStartupScript(this, "JTCS_SJRWarning_" + ID, string.Format("<script type='text/javascript' language='javascript'>ReportingServices.showOk('Self-joined datasources are not supported in Simple mode.<br>Duplicating instances of following datasources were removed from reportset:<br><b>{0}</b>');</script>", join));
            }
        }
    }
}
