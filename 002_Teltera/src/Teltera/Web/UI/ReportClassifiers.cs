/*
 * Edits a report set's sharing, visibility, ownership, exposed-data-source and drill-down-key
 * settings inside the report editor. CreateChildControls, run through EnsureChildControls in
 * OnInit, builds two HTML tables from AdHocContext.CurrentReportSet and AdHocSettings. Posted
 * values are read lazily by properties that first try the request and then fall back to the report
 * set, caching the result. On postback, OnInit and OnLoad copy the posted choices back into the
 * shared report set. OnPreRender emits the client init script and refreshes the visibility fields.
 * UpdateReportSet and UpdateControlState move the data-source and drill-down values between
 * control and report set in either direction.
 */
using System;
using System.Collections;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Teltera.AdHoc;

namespace Teltera.Web.UI
{
    /// <summary>
    /// Report editor section for report-level classification settings rather than a list of rows;
    /// the base row machinery is switched off.
    /// </summary>
    public class ReportClassifiers : ReportEditorBaseControl
    {

        #region Constructor
        /// <summary>
        /// Zero minimum, maximum and default rows with no extra row, because CreateRow and
        /// CreateItem below never produce rows.
        /// </summary>
        public ReportClassifiers(){
            InternalItems = new ArrayList(0);
            CreateExtraRow = false;
            MinRowCount = 0;
            MaxRowCount = 0;
            DefaultRowCount = 0;
        }
        #endregion

        #region Instance Variables

        DropDownList visibilityDropDownList = new DropDownList();
        CheckBox readOnlyCheckbox = new CheckBox();
        CheckBox viewOnlyCheckbox = new CheckBox();
        CheckBox globalCheckbox = new CheckBox();
        TextBox categoryText = new TextBox();
        TextBox ownerTextBox = new TextBox();
        TextBox visibilityTextBox = new TextBox();
        Label visibleTo = new Label();
        /// <summary>
        /// One cache slot per drill-down key; null means the key has not been resolved yet in this
        /// request.
        /// </summary>
        object[] drillDownKeys = new object[AdHocSettings.DdkValuesMaxAmount];
        /// <summary>
        /// Boxed caches for the lazy properties below; null means "not read yet", so a stored false
        /// or empty string still counts as resolved.
        /// </summary>
        object _exposeAsDatasource = null;
        object _exposedTable = null;

        #endregion

        #region Properties

        /// <summary>
        /// Filled from the report set by GetVisibilityFromReportSet and written back to it in
        /// OnLoad; GetRights gives it priority over ViewOnly.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return readOnly;
            }
            set
            {
                readOnly = value;
            }
        }

        public bool ViewOnly
        {
            get
            {
                return viewOnly;
            }
            set
            {
                viewOnly = value;
            }
        }
        
        /// <summary>
        /// Only assigned from the report set when the current user is a global administrator.
        /// </summary>
        public bool Global
        {
            get
            {
                return global;
            }
            set
            {
                global = value;
            }
        }

        /// <summary>
        /// The setter also selects the matching item in the visibility dropdown, so only values
        /// present in that list should go through it.
        /// </summary>
        public String Visibility
        {
            get
            {
                return visibility;
            }
            set
            {
                this.visibilityDropDownList.SelectedValue = value;
                this.visibility = value;
            }
        }

        /// <summary>
        /// Backed by the category text box, so the value follows whatever the text box holds,
        /// including loaded post data.
        /// </summary>
        public String Category
        {
            get
            {            
                return categoryText.Text;
            }
            set
            {
                categoryText.Text = value;
            }
        }

        /// <summary>
        /// Backed by the owner text box, which CreateChildControls fills from the report set's user
        /// name.
        /// </summary>
        public String Owner
        {
            get
            {
                return ownerTextBox.Text;
            }
            set
            {
                ownerTextBox.Text = value;
            }
        }

        /// <summary>
        /// Same client id that OnPreRender passes as the first argument to RC_Init.
        /// </summary>
        public String CategoryClientID
        {
            get { return categoryText.ClientID; }
        }

        /// <summary>
        /// Resolves a key once per request: cached value first, then the posted field
        /// "&lt;ClientID&gt;_DrillDownKey&lt;index&gt;List", then the report set's stored key. For
        /// example, index 1 with ClientID "rc" reads "rc_DrillDownKey1List". A posted empty string
        /// also falls back to the report set. Index must be below AdHocSettings.DdkValuesMaxAmount,
        /// the cache size.
        /// </summary>
        public String GetDrillDownKey(int index)
        {
            if (drillDownKeys[index] == null)
            {
                String ddk = Page.Request.Params.Get(ClientID + "_DrillDownKey" + index + "List");
                if (String.IsNullOrEmpty(ddk))
                {
                    drillDownKeys[index] = AdHocContext.CurrentReportSet.DrillDownKeys[index];
                }
                else
                {
                    drillDownKeys[index] = ddk;
                }
            }
            return (String)drillDownKeys[index];
        }

        /// <summary>
        /// Pre-fills the cache so a later GetDrillDownKey returns this value without looking at the
        /// request.
        /// </summary>
        public void SetDrillDownKey(int index, String val)
        {
            drillDownKeys[index] = val;
        }

        /// <summary>
        /// A checkbox posts "on" only when checked, so a missing field on a postback means
        /// unchecked (false). A missing field on first load means nothing was posted, so the report
        /// set's value is used. The result is cached until the setter replaces it.
        /// </summary>
        public bool ExposeAsDatasource
        {
            get
            {
                if (_exposeAsDatasource == null)
                {
                    String temp = Page.Request.Params.Get(ClientID + "_ExposeAsDatasource");
                    if (temp == null)
                    {
                        if (!Utility.PageIsPostBack(Page))
                        {
                            _exposeAsDatasource = Teltera.AdHoc.AdHocContext.CurrentReportSet.ExposeAsDatasource;
                        }
                        else
                        {
                            _exposeAsDatasource = false;
                        }
                    }
                    else
                    {
                        _exposeAsDatasource = (temp == "on");
                    }
                }
                return (bool)_exposeAsDatasource;
            }
            set
            {
                _exposeAsDatasource = value;
            }
        }

        /// <summary>
        /// Same pattern as ExposeAsDatasource: posted text wins, a postback without the field gives
        /// "", and a first load takes the report set's exposed table.
        /// </summary>
        public string ExposedTable
        {
            get
            {
                if (_exposedTable == null)
                {
                    String temp = Page.Request.Params.Get(ClientID + "_ExposedTable");
                    if (temp == null)
                    {
                        if (!Utility.PageIsPostBack(Page))
                        {
                            _exposedTable = AdHocContext.CurrentReportSet._exposedTable;
                        }
                        else
                        {
                            _exposedTable = "";
                        }
                    }
                    else
                    {
                        _exposedTable = temp;
                    }
                }
                return (string)_exposedTable;
            }
            set
            {
                _exposedTable = value;
            }
        }

        /// <summary>
        /// Cache for IgnoreDdkValue1, using the same null-means-unread convention as the other lazy
        /// properties.
        /// </summary>
        object ignoreDdk1 = null;
        /// <summary>
        /// Read like ExposeAsDatasource: "on" means checked, a field missing on postback means
        /// false, and a first load uses the report set.
        /// </summary>
        public bool IgnoreDdkValue1
        {
            get
            {
                if (ignoreDdk1 == null)
                {
                    String temp = Page.Request.Params.Get(ClientID + "_IgnoreDdkValue1");
                    if (temp == null)
                    {
                        if (!Utility.PageIsPostBack(Page))
                        {
                            ignoreDdk1 = AdHocContext.CurrentReportSet.IgnoreDdkValue1;
                        }
                        else
                        {
                            ignoreDdk1 = false;
                        }
                    }
                    else
                    {
                        ignoreDdk1 = (temp == "on");
                    }
                }
                return (bool)ignoreDdk1;
            }
            set
            {
                ignoreDdk1 = value;
            }
        }
        #endregion
        #region Virtual Method Overides

        /// <summary>
        /// Name of the client-side function the base editor wires to table-list changes.
        /// </summary>
        public override string TableChangedHandler
        {
            get { return "RC_OnTableListChangedHandler"; }
        }

        bool readOnly;
        bool viewOnly;
        bool global;
        String visibility;

        #endregion
        #region List Utils

        /// <summary>
        /// Shortcut for options whose visible text and value are the same string.
        /// </summary>
        public String GenerateDropDownItem(String name, String selected)
        {
            return GenerateDropDownItem(name, name, selected);
        }

        /// <summary>
        /// Marks the option selected only when its value equals selected exactly. For example,
        /// ("Read Only", "Read Only", "Read Only") gives &lt;option value="Read Only" selected&gt;
        /// Read Only &lt;/option&gt;.
        /// </summary>
        public String GenerateDropDownItem(String name, String value, String selected)
        {
            return String.Format("<option value=\"{0}\" {1}> {2} </option>", value, value == selected ? "selected" : "", name);
        }

        /// <summary>
        /// Builds a select named and identified "&lt;type&gt;_&lt;ControlNumber&gt;", such as
        /// "share_0" or "rights_2". These are the request keys GetVisibility reads back. Every
        /// select starts with a "..." placeholder, which GetVisibility skips. Only the "rights" and
        /// "share" types add further options.
        /// </summary>
        private String GenerateDropDownControl(int ControlNumber, String type, String selected)
        {
            // NameValueCollection keeps insertion order, so rights appear as None, Full Access,
            // Read Only, View Only, Locked. The keys become option values in the form
            // GetRightLevel ranks; the localized strings are only display text.
            System.Collections.Specialized.NameValueCollection namevalues = new System.Collections.Specialized.NameValueCollection();
            namevalues.Add("None", ManagedResources.Instance["None"]);
            namevalues.Add("Full Access", ManagedResources.Instance["FullAccess"]);
            namevalues.Add("Read Only", ManagedResources.Instance["ReadOnly"]);
            namevalues.Add("View Only", ManagedResources.Instance["ViewOnly"]);
            namevalues.Add("Locked", ManagedResources.Instance["Locked"]);
            System.Text.StringBuilder returnHtml = new System.Text.StringBuilder();

            returnHtml.Append("<NOBR>");
            returnHtml.AppendFormat("<select name=\"{0}_{1}\" id=\"{0}_{1}\"  style=\"width:200px;\">", type, ControlNumber);
            returnHtml.Append("<option value=\"...\" >...</option>");
                 
            if (type == "rights")
            {
                foreach (String x in namevalues.AllKeys)
                {
                    returnHtml.Append(GenerateDropDownItem(namevalues[x], x, selected));
                }
            }

            // Share options are Everyone plus each configured shared-with name.
            if (type == "share")
            {
                returnHtml.Append(GenerateDropDownItem( ManagedResources.Instance["Everyone"], "Everyone", selected));
                if (AdHocSettings.SharedWithValues != null)
                {
                    foreach (String x in AdHocSettings.SharedWithValues)
                    {
                        // An owner is not offered their own user name as a share target.
                        if(!IsOwner || x != AdHocSettings.CurrentUserName)
                        {
                            returnHtml.Append(GenerateDropDownItem(x, selected));
                        }
                    }
                }
            }

            returnHtml.Append("</select>");
            returnHtml.Append("</NOBR>");
            return returnHtml.ToString();
        }

        /// <summary>
        /// One grid row holding a share select and a rights select. Only row 0 with empty
        /// selections defaults to Everyone/None. Other empty rows match no option, so the "..."
        /// placeholder shows.
        /// </summary>
        private LiteralControl CreateVisiblityControlItem(int controlNumber, string selectedShare, string selectedRights)
        {
            return new LiteralControl(
                    String.Format("<tr><td>{0}</td><td>{1}</td></tr>",
                                    GenerateDropDownControl(controlNumber, "share",
                                                            selectedShare == "" && controlNumber == 0 ? "Everyone" :
                                                                                                        selectedShare),
                                    GenerateDropDownControl(controlNumber, "rights",
                                                            selectedRights == "" && controlNumber == 0 ? "None" :
                                                                                                        selectedRights)
                                    )
                            );
        }

        /// <summary>
        /// Rights for the single default row when nothing is shared yet: Read Only if ReadOnly is
        /// set, else View Only if ViewOnly is set, else the configured default.
        /// </summary>
        private string GetRights()
        {
            var rights = AdHocSettings.DefaultSharingRights;
            if (ReadOnly)
                rights = "Read Only";
            else if (ViewOnly)
                rights = "View Only";
            return rights;
        }
        #endregion
        #region Event Handlers

        /// <summary>
        /// On postback, the report set's visibility is reset to "OnlyMe" and its sharing map is
        /// rebuilt from the posted share/rights selects before EnsureChildControls runs.
        /// CreateChildControls therefore renders the sharing grid from the choices just posted.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            if (Utility.PageIsPostBack(Page))
            {
                ReportSet rInfo = AdHocContext.CurrentReportSet;
                rInfo.Visibility = "OnlyMe";
                rInfo.ReportVisibility = GetVisibility();
            }

            base.OnInit(e);
            EnsureChildControls();
        }

        /// <summary>
        /// Set in CreateChildControls and read by GenerateDropDownControl, which runs inside it.
        /// Stays true when there is no current report set.
        /// </summary>
        bool IsOwner;
        /// <summary>
        /// Builds the first table, holding the sharing grid, the hidden visibility dropdown and
        /// checkboxes, the visible-to text box and the owner row. It then builds the second table,
        /// holding the exposed-data-source and drill-down-key settings.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            this.Controls.Add(new LiteralControl("<br>"));
            HtmlTable ht = new HtmlTable();
            ht.CellSpacing = 0;
            ht.CellPadding = 0;
            this.Controls.Add(ht);
            // Browsers reported as Other get a wider table and a top margin; the same rule is
            // repeated for the second table.
            String chartWidth = "663";
            if (Utility.BrowserType == BrowserType.Other)
            {
                chartWidth = "672";
                ht.Style["margin-top"] = "5px";
            }
            ht.Width = chartWidth;

            HtmlTableRow hr = new HtmlTableRow();
            ht.Rows.Add(hr);
            HtmlTableCell td;
            hr.Cells.Add(td = new HtmlTableCell());

            IsOwner = true;

            if (AdHocContext.CurrentReportSet != null)
            {
                Owner = AdHocContext.CurrentReportSet.UserName;
                IsOwner = Owner == AdHocSettings.CurrentUserName;
            }

            // The sharing and visibility section is built only for a signed-in user or an
            // administrator.
            if (!string.IsNullOrEmpty(AdHocSettings.CurrentUserName) || AdHocSettings.CurrentUserIsAdmin)
            {
                td.ColSpan = 1;
                GetVisibilityFromReportSet(AdHocContext.CurrentReportSet);
                td.Controls.Add(new LiteralControl("<table><tr><td><b>" + ManagedResources.Instance["ShareWith"] + "</b></td><td><b>" + ManagedResources.Instance["Rights"] + "</b></td></tr>"));
                int controlNumber = 0;
                // Saved sharing entries become rows. The current user's own entry is skipped for
                // an owner. "Everyone" always gets a row, and other names get one only if they
                // appear in SharedWithValues.
                if (AdHocContext.CurrentReportSet.ReportVisibility.Count > 0)
                {
                    foreach (String user in AdHocContext.CurrentReportSet.ReportVisibility.Keys)
                    {
                        if (!IsOwner || user != AdHocSettings.CurrentUserName)
                        {
                            //Always show everyone
                            if (user == "Everyone")
                            {
                                td.Controls.Add(CreateVisiblityControlItem(controlNumber, user.ToString(), AdHocContext.CurrentReportSet.ReportVisibility[user].ToString()));
                                controlNumber++;
                            }

                            if (AdHocSettings.SharedWithValues != null)
                            {
                                foreach (String val in AdHocSettings.SharedWithValues)
                                {
                                    if (val == user.ToString())
                                    {
                                        td.Controls.Add(CreateVisiblityControlItem(controlNumber, user.ToString(), AdHocContext.CurrentReportSet.ReportVisibility[user].ToString()));
                                        controlNumber++;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With no saved sharing, a single Everyone row carries the rights from
                    // GetRights.
                    td.Controls.Add(CreateVisiblityControlItem(controlNumber, "Everyone", GetRights()));
                    controlNumber++;
                }
                // Blank rows fill up to NumSharedDropdowns, but only while the row number stays
                // below the number of share names plus one. For example, with NumSharedDropdowns
                // 5, two shared-with names and one filled row, blank rows 1 and 2 are added, for 3
                // rows in all. Null SharedWithValues adds no blank rows.
                for (; controlNumber < AdHocSettings.NumSharedDropdowns; controlNumber++)
                {
                    if (AdHocSettings.SharedWithValues != null && controlNumber < AdHocSettings.SharedWithValues.Length + 1)
                    {
                        td.Controls.Add(CreateVisiblityControlItem(controlNumber, "", ""));
                    }
                }
                td.Controls.Add(new LiteralControl("</table>"));
                // The rows are built either way; this only decides whether the grid is rendered.
                td.Visible = AdHocSettings.ShowSharingControl;

                // Visibility choices in order: OnlyMe, each non-empty role of the user, the
                // report's current value for admins when it is not already listed, Everyone, and
                // Multiple when enabled.
                ListItem temp = new ListItem();
                temp.Value = "OnlyMe";
                temp.Text = ManagedResources.Instance["OnlyMe"];
                visibilityDropDownList.Items.Add(temp);
                string[] roles = AdHocSettings.CurrentUserRoles;
                String v = AdHocContext.CurrentReportSet.Visibility;
                bool roleContained = false;
                if (roles != null && roles.Length != 0)
                {
                    foreach (String role in roles)
                    {
                        if (!string.IsNullOrEmpty(role))
                        {
                            // Remembers that the report's current visibility is one of the user's
                            // roles, so the admin branch below does not list it twice.
                            if (role == v)
                            {
                                roleContained = true;
                            }

                            temp = new ListItem();
                            temp.Value = role;
                            temp.Text = "[" + role + "]";
                            visibilityDropDownList.Items.Add(temp);
                        }
                    }
                }
                // Lets an admin keep a report's group visibility selectable even when the admin
                // does not hold that role.
                if (AdHocSettings.CurrentUserIsAdmin && v != "Everyone" && v != "OnlyMe" && !roleContained)
                {
                    temp = new ListItem();
                    temp.Value = v;
                    temp.Text = "[" + v + "]";
                    visibilityDropDownList.Items.Add(temp);
                }

                temp = new ListItem();
                temp.Value = "Everyone";
                temp.Text = ManagedResources.Instance["Everyone"];
                visibilityDropDownList.Items.Add(temp);

                if (AdHocSettingsNew.ShowMultipleVisibility)
                {
                    temp = new ListItem();
                    temp.Value = "Multiple";
                    temp.Text = ManagedResources.Instance["Multiple"];
                    visibilityDropDownList.Items.Add(temp);
                }

                hr.Cells.Add(td = new HtmlTableCell());
                // The dropdown and both checkboxes are added with Visible false, so they do not
                // render; ReadOnly, ViewOnly and Visibility therefore come from the report set
                // rather than from post data.
                visibilityDropDownList.Visible = false;
                td.Controls.Add(visibilityDropDownList);
                hr.Cells.Add(td = new HtmlTableCell());
                td.Align = "left";
                if (AdHocSettings.CurrentUserIsAdmin || IsOwner)
                {
                    td.Controls.Add(new LiteralControl("<nobr>"));
                    viewOnlyCheckbox.InputAttributes.Add("Style", "border:none;");
                    viewOnlyCheckbox.Visible = false;
                    td.Controls.Add(viewOnlyCheckbox);
                    td.Controls.Add(new LiteralControl("</nobr>"));
                }
                td.Controls.Add(new LiteralControl("<nobr>"));
                readOnlyCheckbox.InputAttributes.Add("Style", "border:none;");
                readOnlyCheckbox.Visible = false;
                td.Controls.Add(readOnlyCheckbox);
                td.Controls.Add(new LiteralControl("</nobr>"));
                td.ColSpan = 4;
                ht.Rows.Add(hr = new HtmlTableRow());
                hr.Cells.Add(td = new HtmlTableCell());
                visibleTo.Text = ManagedResources.Instance["VisibleTo"];
                // Hidden with CSS rather than Visible, so the label and text box are still
                // rendered and client script can reveal them. GetVisibilityFromReportSet shows
                // them for comma-separated visibility.
                visibleTo.Style["visibility"] = "hidden";
                td.Controls.Add(visibleTo);
                hr.Cells.Add(td = new HtmlTableCell());
                td.ColSpan = 3;
                visibilityTextBox.Text = ManagedResources.Instance["UsersAndGroupsSeparatedByCommas"];
                visibilityTextBox.Style["visibility"] = "hidden";
                visibilityTextBox.Attributes["onfocus"] = "RC_OnVisibilityTextBoxActivate(this);";
                visibilityTextBox.Width = new Unit("100%");
                td.Controls.Add(visibilityTextBox);
                // The client handler receives the label and text box client ids so it can toggle
                // them when the choice changes.
                visibilityDropDownList.Attributes["onchange"] = String.Format("RC_OnVisibilityDropDownListChange(this, '{0}', '{1}');", visibleTo.ClientID, visibilityTextBox.ClientID);
            }

            // Admins get an owner text box spanning two cells, non-admin owners get two empty
            // cells, and everyone else gets an empty row.
            ht.Rows.Add(hr = new HtmlTableRow());
            if (AdHocSettings.CurrentUserIsAdmin || IsOwner)
            {
                if (AdHocSettings.CurrentUserIsAdmin)
                {
                    hr.Cells.Add(td = new HtmlTableCell());
                    td.Align = "left";
                    td.Controls.Add(new LiteralControl("<nobr>" + ManagedResources.Instance["Owner"] + "</nobr>"));
                    td.Controls.Add(new LiteralControl("&nbsp;&nbsp;&nbsp;"));
                    categoryText.Attributes["size"] = "25";
                    td.Controls.Add(ownerTextBox);
                    td.ColSpan = 2;
                }
                else
                {
                    hr.Cells.Add(td = new HtmlTableCell());
                    hr.Cells.Add(td = new HtmlTableCell());
                }
            }

            Controls.Add(new LiteralControl("<br>"));
            ht = new HtmlTable();
            ht.CellSpacing = 0;
            ht.CellPadding = 0;
            Controls.Add(ht);
            chartWidth = "663";
            if (Utility.BrowserType == BrowserType.Other)
            {
                chartWidth = "672";
                ht.Style["margin-top"] = "5px";
            }
            ht.Width = chartWidth;
            ht.Rows.Add(hr = new HtmlTableRow());

            // The row is hidden with display:none but still rendered, so its fields keep posting
            // their values.
            if (!AdHocSettings.AllowVirtualDataSources)
            {
                hr.Style.Add(HtmlTextWriterStyle.Display, "none");
            }

            hr.Cells.Add(td = new HtmlTableCell());
            td.ColSpan = 3;
            // The names "ExposeAsDatasource" and "ExposedTable" match the suffixes the lazy
            // properties look up in the request.
            td.Controls.Add(CreateCheckbox("ExposeAsDatasource", ExposeAsDatasource, "", ManagedResources.Instance["ExposeAsDatasource"]));
            td.Controls.Add(new LiteralControl(ManagedResources.Instance["ExposeAsDatasource"]));
            td.Controls.Add(CreateHidableEdit("ExposedTable", 0, ExposedTable, "constant", "", true));


            ht.Rows.Add(hr = new HtmlTableRow());
            hr.Cells.Add(td = new HtmlTableCell());
            td.Controls.Add(new LiteralControl("<nobr><span title=\"" + ManagedResources.Instance["SelectKeyFieldToMakeThisReportDrillDownTarget"] + "\">" + ManagedResources.Instance["DrillDownKeys"] + "&nbsp;&nbsp;</span></nobr>"));
            hr.Cells.Add(td = new HtmlTableCell());
            // One select per drill-down key named DrillDownKey<i>List, matching GetDrillDownKey
            // and the ids handed to RC_Init in OnPreRender.
            for (int i = 0; i < AdHocSettings.DdkValuesMaxAmount; i++)
            {
                td.Controls.Add(CreateSelect("DrillDownKey" + i + "List", 0, GetDrillDownKey(i), null, true));
                td.Controls.Add(new LiteralControl("<br />"));
            }
            hr.Cells.Add(td = new HtmlTableCell());
            td.Controls.Add(CreateCheckbox("IgnoreDdkValue1", IgnoreDdkValue1, "", ManagedResources.Instance["IgnoreFirstKey"]));
            td.Controls.Add(new LiteralControl(ManagedResources.Instance["IgnoreFirstKey"]));
        }

        /// <summary>
        /// Ranks rights case-insensitively: Locked 1, Read Only 2, View Only 3, Full Access 4, and
        /// anything else, including None, 0.
        /// </summary>
        private int GetRightLevel(String right)
        {
            int returnVal;
            switch (right.ToLowerInvariant())
            {
                case "locked":
                    returnVal = 1;
                    break;
                case "read only":
                    returnVal = 2;
                    break;
                case "view only":
                    returnVal = 3;
                    break;
                case "full access":
                    returnVal = 4;
                    break;
                default:
                    returnVal = 0;
                    break;
            }
            return returnVal;
        }

        /// <summary>
        /// Returns the higher-ranked right, with ties going to right1. For example, ("Read Only",
        /// "View Only") compares 2 with 3 and returns "View Only".
        /// </summary>
        private String GetUpperRight(String right1, String right2)
        {
            int iright1 = GetRightLevel(right1);
            int iright2 = GetRightLevel(right2);
            if (iright1 >= iright2)
                return right1;
            return right2;
        }
        /// <summary>
        /// Reads share_i and rights_i from the current request for each i below NumSharedDropdowns.
        /// A pair is skipped if either value is missing or still the "..." placeholder. When the
        /// same share name is posted twice, the higher right wins. For example, Everyone/Read Only
        /// plus Everyone/Full Access stores Everyone as Full Access. "None" is kept as a right.
        /// </summary>
        private Hashtable GetVisibility()
        {
            Hashtable returnval = new Hashtable();

            for (int x = 0; x < AdHocSettings.NumSharedDropdowns; x++)
            {
                Object share = System.Web.HttpContext.Current.Request[string.Format("share_{0}", x)];
                Object rights = System.Web.HttpContext.Current.Request[string.Format("rights_{0}", x)];
                if (share != null && rights != null)
                {
                    String s = share.ToString();
                    String r = rights.ToString();

                    if (s != "..." && r != "...")
                    {
                        if (returnval.ContainsKey(s))
                        {
                            String existingRights = returnval[s] as String;
                            String upperRights = GetUpperRight(r, existingRights);
                            returnval[s] = upperRights;
                        }
                        else
                        {
                            returnval.Add(s, r);
                        }
                    }
                }
            }
            return returnval;
        }

        /// <summary>
        /// On postback, copies the control's values into the shared report set: visibility, the
        /// sharing map again from the same request, flags, owner, each drill-down key, and the
        /// data-source settings.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ReportSet reportSet = AdHocContext.CurrentReportSet;
            if (Utility.PageIsPostBack(Page))
            {
                reportSet.Visibility = Visibility;
                reportSet.ReportVisibility = GetVisibility();
                reportSet.ReadOnly = ReadOnly;
                reportSet.ViewOnly = ViewOnly;
                // For non-admins the owner text box is not in the control tree, so Owner keeps the
                // report set's user name assigned in CreateChildControls.
                reportSet.UserName = Owner;
                for (int i = 0; i < AdHocSettings.DdkValuesMaxAmount; i++)
                {
                    reportSet.DrillDownKeys[i] = GetDrillDownKey(i);
                }
                reportSet.IgnoreDdkValue1 = IgnoreDdkValue1;
                reportSet.ExposeAsDatasource = ExposeAsDatasource;
                reportSet._exposedTable = ExposedTable;
            }
        }

        /// <summary>
        /// Registers the client script, starts it with the category box id and the drill-down
        /// select ids, then re-reads visibility from the report set so rendering reflects what
        /// OnLoad stored.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Utility.RegisterResponseServerScript("ReportClassifiers");
            String initValue = "[";
            // Builds a JavaScript array literal. With two keys and ClientID "rc" it becomes
            // ['rc_DrillDownKey0List', 'rc_DrillDownKey1List'].
            for (int i = 0; i < AdHocSettings.DdkValuesMaxAmount; i++)
            {
                initValue += "'" + ClientID + "_DrillDownKey" + i + "List', ";
            }
            // Trims the trailing ", " only when at least one id was added; with zero keys the
            // result stays "[]".
            if (initValue.Length > 1)
            {
                initValue = initValue.Substring(0, initValue.Length - 2);
            }
            initValue += "]";
            String script = String.Format("<script type='text/javascript'>RC_Init('{0}', {1})</script>", categoryText.ClientID, initValue);
            Controls.Add(new LiteralControl(script));
            ReportSet reportSet = AdHocContext.CurrentReportSet;
            GetVisibilityFromReportSet(reportSet);
        }

        #endregion
        #region Helper Methods

        /// <summary>
        /// Normalizes a null visibility to "" on the report set itself. A value without a comma is
        /// a single choice, and "" means Everyone. A comma-separated value is a list of users and
        /// groups, so "Multiple" is chosen and the raw list is shown in the visible-to text box. It
        /// then copies the ReadOnly, ViewOnly and owner values, and copies Global only for global
        /// administrators.
        /// </summary>
        void GetVisibilityFromReportSet(ReportSet reportSet)
        {
            if (reportSet.Visibility == null)
            {
                reportSet.Visibility = "";
            }

            if (reportSet.Visibility.IndexOf(",") == -1)
            {
                if (reportSet.Visibility == "")
                {
                    Visibility = "Everyone";
                }
                else
                {
                    Visibility = reportSet.Visibility;
                }
            }
            else
            {
                // The Multiple item exists only when ShowMultipleVisibility is set; otherwise only
                // the backing field is assigned and the dropdown selection is left alone.
                if (AdHocSettingsNew.ShowMultipleVisibility)
                    Visibility = "Multiple";
                else
                    visibility = "Multiple";
                visibilityTextBox.Text = reportSet.Visibility;
                visibleTo.Style["visibility"] = "visible";
                visibilityTextBox.Style["visibility"] = "visible";
            }
            ReadOnly = reportSet.ReadOnly;
            ViewOnly = reportSet.ViewOnly;
            Owner = reportSet.UserName;

            if (AdHocSettings.CurrentUserIsGlobalAdministrator)
            {
                Global = reportSet.Global;
            }
        }
        #endregion

        /// <summary>
        /// Returns no row, since this control does not use the base list rows.
        /// </summary>
        protected override Control CreateRow(object o, int index)
        {
            return null;
        }

        /// <summary>
        /// Writes only the drill-down and exposed-data-source settings to the report set; sharing
        /// and visibility are saved in OnLoad.
        /// </summary>
        public override void UpdateReportSet()
        {
            for (int i = 0; i < AdHocSettings.DdkValuesMaxAmount; i++)
            {
                AdHocContext.CurrentReportSet.DrillDownKeys[i] = GetDrillDownKey(i);
            }
            AdHocContext.CurrentReportSet.IgnoreDdkValue1 = IgnoreDdkValue1;
            AdHocContext.CurrentReportSet.ExposeAsDatasource = ExposeAsDatasource;
            AdHocContext.CurrentReportSet._exposedTable = ExposedTable;
        }

        /// <summary>
        /// Pushes the report set's drill-down and data-source values into the control's caches, so
        /// later getters return them instead of reading the request.
        /// </summary>
        public override void UpdateControlState()
        {
            for (int i = 0; i < AdHocSettings.DdkValuesMaxAmount; i++)
            {
                SetDrillDownKey(i, AdHocContext.CurrentReportSet.DrillDownKeys[i]);
            }
            IgnoreDdkValue1 = AdHocContext.CurrentReportSet.IgnoreDdkValue1;
            ExposeAsDatasource = AdHocContext.CurrentReportSet.ExposeAsDatasource;
            ExposedTable = AdHocContext.CurrentReportSet._exposedTable;
        }

        /// <summary>
        /// Returns no item, matching the zero row counts set in the constructor.
        /// </summary>
        protected override object CreateItem(int index)
        {
            return null;
        }
    }
}
