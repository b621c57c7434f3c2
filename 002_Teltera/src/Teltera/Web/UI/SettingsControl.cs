/*
 * Renders a settings editor page. Access can be gated by an optional settings key. Posted license
 * key and connection string values, with their server-side test results, go into
 * AdHocContext.Storage, and a toolbar is built. CreateChildControls reflects over the public
 * static, non-obsolete properties of AdHocSettings, groups them into tabs by SettingsFormat
 * category, orders the tabs with PageCompare and adds descriptions read from an embedded XML
 * resource. Toolbar handlers save settings (only when both stored test results are "ok"), preview
 * them, or produce C#/VB code for values that differ from defaults; three ResponseServer commands
 * answer client requests directly. OnInit must run before CreateChildControls, because the
 * keyRequied flag it leaves set makes the tab build return early, and OnPreRender replays the save
 * for MVC apps.
 */
#region Usings

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using AdHoc.DataStorage;
using Teltera.AdHoc;
using Teltera.AdHoc.Toolkits;
using Teltera.Controls;

#endregion

namespace Teltera.Web.UI
{
	/// <summary>
	/// Request flow across the overrides: OnInit handles the key gate, captures posted values and
	/// builds the toolbar; CreateChildControls builds the tabs unless the key form is showing;
	/// OnPreRender runs the MVC save and registers the tab CSS.
	/// </summary>
	public class SettingsControl : EditorBaseControl
	{
        #region Variables

        /// <summary>
        /// Set in CreateChildControls when the posted hidden field AdHoc_SaveButtonPressed equals
        /// "1". OnPreRender then calls the save handler directly instead of waiting for a toolbar
        /// click event.
        /// </summary>
        private bool _saveButtonAtMvcPressed;
        /// <summary>
        /// True after ProcessSettingsKey has rendered the key entry form; CreateChildControls then
        /// returns at once, so no settings tabs are built for that request.
        /// </summary>
        private bool keyRequied;

        #endregion Variables
        
        #region Fields

        /// <summary>
        /// Filled and added to Controls in OnInit. OnPreRender looks up the save button in its
        /// Items by that button's ID, so the two uses of the ID must stay in sync.
        /// </summary>
        internal Toolbar toolbar = new Toolbar();

        /// <summary>
        /// Orders tab category names: Database first, then Constraints, then Features, Other last,
        /// Toolbar just before Tabs, and all other names by string.Compare. For example, Other,
        /// Appearance, Database, Features sorts to Database, Features, Appearance, Other.
        /// </summary>
        private class PageCompare : IComparer
        {
            #region Methods

            /// <summary>
            /// Casts both arguments to string, so it only fits arrays of strings such as the
            /// caption array. Equal strings return 0 before any rule, so an item compared with
            /// itself stays consistent.
            /// </summary>
            public int Compare(object x, object y)
            {
                var xString = (string)x;
                var yString = (string)y;

                if (xString == yString)
                {
                    return 0;
                }

                // The checks run in priority order. Database beats every other name, Constraints
                // beats everything except Database, and so on, whichever argument holds the name.
                if (xString == "Database")
                {
                    return -1;
                }

                if (yString == "Database")
                {
                    return 1;
                }

                if (xString == "Constraints")
                {
                    return -1;
                }

                if (yString == "Constraints")
                {
                    return 1;
                }

                if (xString == "Features")
                {
                    return -1;
                }

                if (yString == "Features")
                {
                    return 1;
                }

                // Other sorts after every name that reaches this point; Database, Constraints and
                // Features are already handled above, so they still precede it.
                if (xString == "Other")
                {
                    return 1;
                }

                if (yString == "Other")
                {
                    return -1;
                }

                // Plain string comparison would put Tabs before Toolbar, so this pair is inverted
                // explicitly in both argument orders.
                if (xString == "Toolbar" && yString == "Tabs")
                {
                    return -1;
                }

                if (yString == "Toolbar" && xString == "Tabs")
                {
                    return 1;
                }

                // The fallback uses string.Compare(string, string), which compares with the
                // current culture.
                return string.Compare(xString, yString);
            }

            #endregion
        }

        /// <summary>
        /// Sorts PropertyInfo objects by Name with string.CompareTo; GenerateCode uses it so the
        /// emitted assignments come out in alphabetical order.
        /// </summary>
        private class PropertyInfoComparer : IComparer
        {
            #region Methods

            public int Compare(object x, object y)
            {
                var xx = (PropertyInfo)x;
                var yy = (PropertyInfo)y;

                return xx.Name.CompareTo(yy.Name);
            }

            #endregion
        }

        #endregion Fields

        #region Methods

        /// <summary>
        /// Order matters. The key gate runs first; posted settings are captured only on a non-key
        /// postback; then the server commands, the hidden iframe and the toolbar are added, and
        /// caching is turned off.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // A true result means the key form has replaced the page. Returning here skips the
            // toolbar, the iframe and the ResponseServer command registration for this request.
            if (ProcessSettingsKey())
            {
                return;
            }

            // When this form field is present, the postback is a key submission, so the settings
            // capture below is skipped.
            var userKeyForSettingsPageParamValue = Page.Request.Params["userKeyForSettingsPage"];

            //Check if reques post and don't get New Key
            if ((Page != null) &&
                (Page.Request != null) &&
                (Page.Request.Params != null) &&
                Teltera.AdHoc.Utility.PageIsPostBack(Page) &&
                (userKeyForSettingsPageParamValue == null))
            {
                // A posted value equal to the asterisk placeholder is treated as unchanged, and
                // the configured key is carried into storage if it is non-empty. Any other posted
                // value, null included, is stored as given.
                if (Page.Request.Params["LicenseKey"] != "******************************")
                {
                    AdHocContext.Storage["currentsettingslicensekey"] =
                        Page.Request.Params["LicenseKey"];
                }
                else
                {
                    if (!string.IsNullOrEmpty(AdHocSettings.GetLicenseKey()))
                    {
                        AdHocContext.Storage["currentsettingslicensekey"] =
                            AdHocSettings.GetLicenseKey();
                    }
                }
                // The test runs on every settings postback; saveButton_ButtonClick later requires
                // this stored result to be exactly "ok".
                AdHocContext.Storage["currentsettingslicensekeytestres"] =
                    ResponseServer.TestLicenseKeyServer(StorageUtility.GetStringValue("currentsettingslicensekey"));

                // The same placeholder rule applies to ConnectionString. Posted text stores the
                // posted ServerType with it; otherwise the server type comes from the first
                // non-empty configured string in the order SqlServer, MySql, Oracle, Db2,
                // PostgreSQL. With MySql and Oracle set and SqlServer empty, MySql is chosen; with
                // all of them empty, storage keeps its earlier values.
                if (Page.Request.Params["ConnectionString"] != "******************************")
                {
                    AdHocContext.Storage["currentsettingsservertype"] =
                        Page.Request.Params["ServerType"];
                    AdHocContext.Storage["currentsettingsconnectionstring"] =
                        Page.Request.Params["ConnectionString"];
                }
                else
                {
                    if (!string.IsNullOrEmpty(AdHocSettings.SqlServerConnectionString))
                    {
                        AdHocContext.Storage["currentsettingsservertype"] = "SqlServer";
                        AdHocContext.Storage["currentsettingsconnectionstring"] = AdHocSettings.SqlServerConnectionString;
                    }

                    else if (!string.IsNullOrEmpty(AdHocSettings.MySqlConnectionString))
                    {
                        AdHocContext.Storage["currentsettingsservertype"] = "MySql";
                        AdHocContext.Storage["currentsettingsconnectionstring"] = AdHocSettings.MySqlConnectionString;
                    }

                    else if (!string.IsNullOrEmpty(AdHocSettings.OracleConnectionString))
                    {
                        AdHocContext.Storage["currentsettingsservertype"] = "Oracle";
                        AdHocContext.Storage["currentsettingsconnectionstring"] = AdHocSettings.OracleConnectionString;
                    }

                    else if (!string.IsNullOrEmpty(AdHocSettings.Db2ConnectionString))
                    {
                        AdHocContext.Storage["currentsettingsservertype"] = "Db2";
                        AdHocContext.Storage["currentsettingsconnectionstring"] = AdHocSettings.Db2ConnectionString;
                    }

                    else if (!string.IsNullOrEmpty(AdHocSettings.PostgreSQLConnectionString))
                    {
                        AdHocContext.Storage["currentsettingsservertype"] = "PostgreSQL";
                        AdHocContext.Storage["currentsettingsconnectionstring"] = AdHocSettings.PostgreSQLConnectionString;
                    }
                }

                // The test is given the ServerType from the request, not the stored server type,
                // together with the stored connection string; the save handler reads the result.
                AdHocContext.Storage["currentsettingsconnectionstringtestres"] =
                    ResponseServer.TestConnectioStringServer(Page.Request.Params["ServerType"], StorageUtility.GetStringValue("currentsettingsconnectionstring"));
            }

            // Cleared here because ProcessSettingsKey returned false; the handler call then copies
            // any posted key into storage. It ignores its arguments, so null is passed for both.
            keyRequied = false;
            keyEnterButton_ButtonClick(null, null);

            // Each registered handler is called by name from client script. It writes its reply
            // straight to the response and ends the response.
            ResponseServer.SetServerCommand("generateExampleCode", GenerateExampleCode);
            ResponseServer.SetServerCommand("getSettingDefaultValue", GetSettingDefaultValue);
            ResponseServer.SetServerCommand("updateSchema", UpdateSchema);

            // The hidden reportFrame iframe is the download target: the code-generation handlers
            // point its src at the generated file. Its initial src asks the response server for
            // p=BLANK.
            var iframe =
                new LiteralControl(
                    string.Format(
                        "<iframe style='DISPLAY: none' name='reportFrame' id='reportFrame' width='0' height='0' src='{0}'></iframe>",
                        AdHocSettings.ResponseServerWithDelimiter + "p=BLANK" + RequestToolkit.GetPidParameterWithDelimiterCached("izpid")));
            Controls.Add(iframe);

            #region Toolbar buttons
            // Only admins see the error counter. With, say, 3 errors it reads "Recorded 3 errors"
            // and links to the showrecordederrors command in a new window; with 0 errors it has no
            // link and shows the other image.
            if (AdHocSettings.CurrentUserIsAdmin)
            {
                int errors = Log.ErrorsRecorded;
                ToolbarButton showErrorsButton = new ToolbarButton();
                showErrorsButton.AutoPostback = false;
                showErrorsButton.ID = "ShowErrorsButton";
                showErrorsButton.Text =
                    "Recorded " + errors.ToString() + " errors";
                if (errors > 0)
                {
                    showErrorsButton.Target = "_blank";
                    showErrorsButton.HRef = AdHocSettings.ResponseServerWithDelimiter + "wscmd=showrecordederrors";
                    showErrorsButton.ImageUrl = Teltera.AdHoc.Utility.GetImageUrl("exclamation.png");
                }
                else
                {
                    showErrorsButton.ImageUrl = Teltera.AdHoc.Utility.GetImageUrl("drop-yes.gif");
                }

                toolbar.AddItem(showErrorsButton);
            }

            ToolbarButton reportDesignerButton = new ToolbarButton();
            reportDesignerButton.AutoPostback = false;
            // When ChangParentUrlWhenRedirect is on and a parent URL is configured, the link
            // targets _parent so the enclosing frame navigates; otherwise it opens the local
            // designer URL in place.
            if (AdHocSettings.ChangParentUrlWhenRedirect && !string.IsNullOrEmpty(AdHocSettings.ParentReportDesignerUrl))
            {
                reportDesignerButton.Target = "_parent";
                reportDesignerButton.HRef = AdHocSettings.ParentReportDesignerUrl;
            }
            else
            {
                reportDesignerButton.HRef = AdHocSettings.ReportDesignerUrl;
            }
            reportDesignerButton.ID = "ReportDesignerButton";
            reportDesignerButton.ToolTip = ManagedResources.Instance["NewReport"];
            reportDesignerButton.Text = ManagedResources.Instance["NewReport"];
            reportDesignerButton.ImageUrl = Teltera.AdHoc.Utility.GetImageUrl("pencil.gif");
            toolbar.AddItem(reportDesignerButton);

            ToolbarButton reportListButton = new ToolbarButton();
            reportListButton.AutoPostback = false;
            if (AdHocSettings.ChangParentUrlWhenRedirect && !string.IsNullOrEmpty(AdHocSettings.ParentReportListUrl))
            {
                reportListButton.Target = "_parent";
                reportListButton.HRef = AdHocSettings.ParentReportListUrl;
            }
            else
            {
                reportListButton.HRef = AdHocSettings.ReportList;
            }

            // Items appear in the order they are added, so this separator lands between the
            // designer and list buttons even though the list button was configured first.
            var toolbarSeparator = new ToolbarSeparator();
            toolbarSeparator.ID = "Separator0";
            toolbar.AddItem(toolbarSeparator);

            reportListButton.ID = "ReportListButton";
            reportListButton.ToolTip = ManagedResources.Instance["ReportList"];
            reportListButton.Text = ManagedResources.Instance["ReportList"];
            reportListButton.ImageUrl = Teltera.AdHoc.Utility.GetImageUrl("reportlist.gif");
            toolbar.AddItem(reportListButton);



            toolbarSeparator = new ToolbarSeparator();
            toolbarSeparator.ID = "Separator1";
            toolbar.AddItem(toolbarSeparator);

            // A server click runs saveButton_ButtonClick, and the client onclick also calls
            // TriggerMvcSave. OnPreRender finds this button again by its ID for the MVC path.
            ToolbarButton saveConfigButton = new ToolbarButton("Save to Teltera.config", true);
            saveConfigButton.ToolTip = "To save these settings permanently, please make sure NETWORK SERVICE or ASPNET have write permissions to the Teltera.config";
            saveConfigButton.ID = "SaveTelteraConfig";
            saveConfigButton.ButtonClick += saveButton_ButtonClick;
            saveConfigButton.ImageUrl = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=save.gif";
            saveConfigButton.Attributes.Add("onclick", "TriggerMvcSave();");
            toolbar.AddItem(saveConfigButton);

            toolbarSeparator = new ToolbarSeparator();
            toolbarSeparator.ID = "Separator2";
            toolbar.AddItem(toolbarSeparator);

            // This button has no server handler; its href only calls the client function
            // S_UpdateSchema. The server-side schema refresh is the updateSchema command
            // registered above.
            ToolbarButton updateSchemaButton = new ToolbarButton("Update Schema", false);
            updateSchemaButton.HRef = "javascript:S_UpdateSchema()";
            updateSchemaButton.ID = "UpdateSchema";
            toolbar.AddItem(updateSchemaButton);

            toolbarSeparator = new ToolbarSeparator();
            toolbarSeparator.ID = "Separator3";
            toolbar.AddItem(toolbarSeparator);

            // Runs GenerateCode in C# mode and points the hidden iframe at the resulting file.
            ToolbarButton generateCSHCodeButton = new ToolbarButton("Generate C# Code", true);
            generateCSHCodeButton.ID = "GenerateCshCode";
            generateCSHCodeButton.ButtonClick += cshCode_ButtonClick;
            toolbar.AddItem(generateCSHCodeButton);

            toolbarSeparator = new ToolbarSeparator();
            toolbarSeparator.ID = "Separator4";
            toolbar.AddItem(toolbarSeparator);

            // Same flow as the C# button, with VB.NET syntax.
            ToolbarButton generateVBNETCodeButton = new ToolbarButton("Generate VB.NET Code", true);
            generateVBNETCodeButton.ID = "GenerateVBNETCode";
            generateVBNETCodeButton.ButtonClick += vbCode_ButtonClick;
            toolbar.AddItem(generateVBNETCodeButton);

            toolbarSeparator = new ToolbarSeparator();
            toolbarSeparator.ID = "Separator5";
            toolbar.AddItem(toolbarSeparator);

            // previewButton_ButtonClick applies the posted settings and opens the designer in a
            // new window.
            ToolbarButton previewButton = new ToolbarButton("Preview (Requires clearing browser cache)", true);
            previewButton.ToolTip = "Preview";
            previewButton.ID = "Preview";
            previewButton.ButtonClick += previewButton_ButtonClick;
            toolbar.AddItem(previewButton);
            #endregion

            Controls.Add(toolbar);

            // Expiry 0, no server caching and no store make every request rebuild the page from
            // the current settings and storage.
            Page.Response.Expires = 0;
            Page.Response.Cache.SetNoServerCaching();
            Page.Response.Cache.SetNoStore();
        }

        /// <summary>
        /// Does nothing unless AdHocSettings.SettingsKey is non-empty. With a key configured, it
        /// builds the entry form and returns true when the stored key is missing or differs; it
        /// returns false when the key matches or none is configured.
        /// </summary>
        private bool ProcessSettingsKey()
        {

            if (!string.IsNullOrEmpty(AdHocSettings.SettingsKey))
            {
                // Copies a key posted in this same request into storage before the comparison, so
                // a correct submission is accepted immediately.
                SetSettingsKey();
                
                var table = new HtmlTable { Align = "center" };
                HtmlTableRow row;
                HtmlTableCell cell;

                var enteredKey = StorageUtility.GetStringValue("userKeyForSettingsPage");

                // The comparison is exact and case-sensitive. With a configured key of abc, a
                // first visit with no key shows a plain form, and a posted abd shows the form with
                // the wrong-key notice.
                if ((enteredKey == null) || (enteredKey != AdHocSettings.SettingsKey))
                {
                    Controls.Add(table);

                    table.Rows.Add(row = new HtmlTableRow());
                    row.Height = "20px";
                    row.Cells.Add(new HtmlTableCell());

                    table.Rows.Add(row = new HtmlTableRow());
                    row.Cells.Add(cell = new HtmlTableCell());
                    cell.Controls.Add(new LiteralControl("<a>Please enter the settings key</a>"));

                    table.Rows.Add(row = new HtmlTableRow());
                    row.Cells.Add(cell = new HtmlTableCell());
                    cell.Controls.Add(
                        new LiteralControl(
                            "<input name = 'userKeyForSettingsPage' style='width:100%'  type=text value=''></input>"));

                    table.Rows.Add(row = new HtmlTableRow());
                    row.Cells.Add(cell = new HtmlTableCell());
                    cell.Align = "center";
                    // The Ok button's server click also runs keyEnterButton_ButtonClick. The
                    // posted key is already stored by SetSettingsKey above, so the check does not
                    // depend on this event.
                    var keyOkButton = new HtmlInputButton("button");
                    keyOkButton.Style["align"] = "center";
                    keyOkButton.Style["background-color"] = "White";
                    keyOkButton.Style["border"] = "1px  solid DarkGray";
                    keyOkButton.Value = "Ok";
                    keyOkButton.ServerClick += keyEnterButton_ButtonClick;
                    cell.Controls.Add(keyOkButton);

                    // A non-null key at this point is a wrong key. The notice is shown and the
                    // stored value is removed, so the next request starts without a key.
                    if (enteredKey != null)
                    {
                        table.Rows.Add(row = new HtmlTableRow());
                        row.Cells.Add(cell = new HtmlTableCell());
                        cell.Align = "center";
                        cell.Controls.Add(new LiteralControl("<a style='color:red'>(wrong key)</a>"));
                        AdHocContext.Storage.Remove("userKeyForSettingsPage");
                    }

                    table.Rows.Add(row = new HtmlTableRow());
                    row.Height = "100px";
                    row.Cells.Add(new HtmlTableCell());

                    // Branding footer shown under the key form; it is built only when the form is
                    // displayed.
                    var image = new HtmlImage();
                    image.Alt = "Powered By Teltera";
                    image.Src = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=TelteraNewLogoBlueTRP.png";
                    image.Border = 0;

                    var anchor = new HtmlAnchor();
                    anchor.HRef = "http://www.teltera.example";
                    anchor.Controls.Add(image);

                    var copyRightTable = new HtmlTable();
                    HtmlTableRow copyRightRow;
                    copyRightTable.Rows.Add(copyRightRow = new HtmlTableRow());
                    HtmlTableCell copyRightTableCell;
                    copyRightRow.Cells.Add(copyRightTableCell = new HtmlTableCell());
                    copyRightTableCell.Align = "center";
                    copyRightTableCell.Width = "100%";
                    copyRightTableCell.Controls.Add(anchor);
                    copyRightTable.Width = "100%";
                    this.Controls.Add(copyRightTable);
                    // Makes CreateChildControls skip the settings tabs while the form is shown.
                    keyRequied = true;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Casts tabContent to Hashtable, so callers must pass a category table from pages, which
        /// maps property names to PropertyInfo. All pages share the same initialValues,
        /// allowChangeProperty and description instances.
        /// </summary>
        private static SettingsPageControl CreatePage(string name, object tabContent, Hashtable initialValues, Hashtable allowChangeProperty, Hashtable propertyDescriptionTable)
        {
            return new SettingsPageControl
            {
                tabContent = (Hashtable)tabContent,
                initialValues = initialValues,
                tabCaption = name,
                allowChangeProperty = allowChangeProperty,
                propertyDescriptionTable = propertyDescriptionTable
            };
        }

        protected override void CreateChildControls()
        {
            if (keyRequied)
            {
                return;
            }

            // Reset on every build. In MVC mode the posted flag is read first, then the hidden
            // field is registered again with "0", so a later post reads as not pressed unless
            // client script sets it.
            _saveButtonAtMvcPressed = false;

            if (AdHocSettings.IsMVCApp)
            {
                _saveButtonAtMvcPressed = HttpContext.Current.Request.Params["AdHoc_SaveButtonPressed"] == "1";

                Teltera.AdHoc.Utility.RegisterHiddenField(this, "AdHoc_SaveButtonPressed", "0");
            }

            Teltera.AdHoc.Utility.RegisterStyle(this, "ModalDialogCss", string.Format("@import url({0});", AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "css=ModalDialogStyle"));
            Teltera.AdHoc.Utility.RegisterStyle(this, "reportThumbnailCss", string.Format("@import url({0});", AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "css=reportThumbnail"));

            Teltera.AdHoc.Utility.RegisterCommonScripts(this);
            Teltera.AdHoc.Utility.RegisterResponseServerScript("Settings");

            // Only public static properties are collected, and any marked Obsolete is filtered out
            // before grouping.
            var properties = typeof(AdHocSettings).GetProperties(BindingFlags.Static | BindingFlags.Public);

            var result = new List<PropertyInfo>();

            foreach (PropertyInfo property in properties)
            {
                if (Attribute.GetCustomAttribute(property, typeof(ObsoleteAttribute)) == null)
                {
                    result.Add(property);
                }
            }

            properties = result.ToArray();

            // Reuses the table kept in storage if there is one, otherwise creates one sized to the
            // property count. It is written back to storage after the tabs are built, and
            // GenerateCode clears and refills that same stored instance.
            var initialValues = AdHocContext.Storage["InitialValues"] as Hashtable ?? new Hashtable(properties.Length);

            // Created and stored at once if absent, so every page gets the instance kept in
            // storage.
            var allowChangeProperty = AdHocContext.Storage["AllowChangeProperty"] as Hashtable;

            if (allowChangeProperty == null)
            {
                allowChangeProperty = new Hashtable();
                AdHocContext.Storage["AllowChangeProperty"] = allowChangeProperty;
            }

            var pages = new Hashtable();

            foreach (PropertyInfo property in properties)
            {
                // A property without exactly one SettingsFormat attribute falls into the Other
                // tab.
                string category = "Other";

                var attributes = property.GetCustomAttributes(typeof(SettingsFormat), true);

                if (attributes.Length == 1)
                {
                    var settingsFormat = attributes[0] as SettingsFormat;

                    if (settingsFormat != null)
                    {
                        category = settingsFormat.Category;
                    }
                }

                if (!pages.ContainsKey(category))
                {
                    pages.Add(category, new Hashtable());
                }

                ((Hashtable)pages[category])[property.Name] = property;
            }

            var control = new TabbedControl();
            control.CssClass = "teltera-settings";
            control.ShowPreviewLinks = false;

            // Hashtable key order is undefined, so the captions are copied out and sorted with
            // PageCompare.
            var caption = new string[pages.Count];

            var i = 0;
            foreach (string s in pages.Keys)
            {
                caption[i] = s;

                i++;
            }

            Array.Sort(caption, new PageCompare());

            // Moves Viewer from its sorted place to just after Features. For example, Database,
            // Features, Appearance, Viewer, Other becomes Database, Features, Viewer, Appearance,
            // Other.
            var captionOrdered = new string[caption.Length];
            var x = 0;
            foreach (var s in caption)
            {
                if (s != "Viewer")
                {
                    captionOrdered[x] = s;

                    if (s == "Features" && pages.Contains("Viewer"))
                    {
                        captionOrdered[++x] = "Viewer";
                    }
                    x++;
                }
            }
            caption = captionOrdered;

            // The system info control becomes a Status & Utils tab, inserted once, right after the
            // first tab that is actually shown; systemInfoPageShown guards this.
            var ctrl = new global::AdHoc.Controls.SystemInfoControl(false);

            var systemInfoPageShown = false;

            var propertyDescriptionTable = new Hashtable();
            // The embedded resource is read fully into a string and parsed with the secured reader
            // settings. The expected shape is a Settings root of Setting elements, each with a
            // Name attribute and an optional Description child; if the resource is absent, no
            // descriptions are shown.
            var settingsStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("AdHoc.Resources.Settings.xml");
            if (settingsStream != null)
            {
                var settingsStreamReader = new StreamReader(settingsStream);
                var configToLoad = settingsStreamReader.ReadToEnd();
                settingsStreamReader.Close();
                settingsStream.Close();
                var xr = XmlReader.Create(new StringReader(configToLoad), XmlToolkit.GetSecuredXmlReaderSettings);
                if (xr.IsStartElement("Settings"))
                {
                    xr.ReadStartElement();

                    // The loop stops at the first sibling that is not a Setting element, so later
                    // entries after such an element are ignored.
                    while (xr.IsStartElement("Setting"))
                    {
                        var settingName = xr.GetAttribute("Name");
                        xr.ReadStartElement();

                        // For a non-empty Description, Read moves to its text, a second Read moves
                        // to the closing tag, and ReadEndElement consumes it. An empty Description
                        // needs only one Read, and the ReadEndElement below then closes the
                        // Setting.
                        if (xr.IsStartElement("Description"))
                        {
                            if (!xr.IsEmptyElement)
                            {
                                xr.Read();

                                var description = xr.Value;

                                // Blank or whitespace-only names and descriptions are skipped;
                                // when a name appears twice, the later description replaces the
                                // earlier one.
                                if ((settingName != null) && ((settingName.Trim() != "")) && (description != null) && ((description.Trim() != "")))
                                {
                                    if (propertyDescriptionTable.ContainsKey(settingName))
                                    {
                                        propertyDescriptionTable[settingName] = description;
                                    }
                                    else
                                    {
                                        propertyDescriptionTable.Add(settingName, description);
                                    }
                                }

                                xr.Read();
                                xr.ReadEndElement();
                            }
                            else
                            {
                                xr.Read();
                            }
                        }
                        xr.ReadEndElement();
                    }
                }
            }

            foreach (var tabName in caption)
            {
                var show = true;

                // An optional bool property named Show plus the tab name plus Settings, such as
                // ShowDatabaseSettings, can hide a tab; when no such property exists, the tab is
                // shown.
                var showProperty = typeof(AdHocSettings).GetProperty("Show" + tabName + "Settings", typeof(bool));

                if (showProperty != null)
                {
                    show = (bool)showProperty.GetValue(null, null);
                }

                if (show)
                {
                    var page = CreatePage(tabName, pages[tabName], initialValues, allowChangeProperty, propertyDescriptionTable);

                    page.CssClass = control.CssClass;
                    // The title is the humanized category name, except that Database is shown as
                    // Key & DB Connection; the raw category name stays as the tab key.
                    var tabTitle = Teltera.AdHoc.Utility.Humanize(tabName);
                    if (tabTitle == "Database")
                    {
                        tabTitle = "Key & DB Connection";
                    }

                    control.AddTab(page, tabName, tabTitle);

                    if (!systemInfoPageShown)
                    {
                        systemInfoPageShown = true;
                        control.AddTab(ctrl, "Status & Utils", "Status & Utils");
                    }
                }
            }

            // Saves the shared table so later requests, and GenerateCode, work on the same
            // instance.
            AdHocContext.Storage["InitialValues"] = initialValues;

            this.Controls.Add(control);

            // The stored failure text is converted with ReportNameToWebName and removed, so it is
            // shown only once, then displayed through the client function S_ShowErrorMessage.
            if (AdHocContext.Storage.Contains("FaildToSaveConfig"))
            {
                var message = StorageUtility.GetStringValue("FaildToSaveConfig");
                message = Teltera.AdHoc.Utility.ReportNameToWebName(message);
                AdHocContext.Storage.Remove("FaildToSaveConfig");
                this.Controls.Add(new LiteralControl("<script type='text/javascript' language'=JavaScript'>S_ShowErrorMessage(\"" + message + "\")</script>"));
            }

            // Emits the client flag allTabsFilled as true after all tabs have been added.
            this.Controls.Add(new LiteralControl("<script type='text/javascript'>var allTabsFilled = true;</script>"));
        }

        /// <summary>
        /// Saves only when both test results stored in OnInit equal "ok"; otherwise it returns
        /// without saving or reporting anything. Sender and arguments are ignored, which lets
        /// OnPreRender call it directly.
        /// </summary>
        private void saveButton_ButtonClick(object sender, EventArgs e)
        {
            var licenseTest = false;
            var connectionStringTest = false;
            if (StorageUtility.GetStringValue("currentsettingslicensekeytestres") == "ok")
                licenseTest = true;
            if (StorageUtility.GetStringValue("currentsettingsconnectionstringtestres") == "ok")
                connectionStringTest = true;

            if (licenseTest && connectionStringTest)
            {
                Teltera.AdHoc.Utility.SaveSettings(Page);

                // The schema cache is invalidated only when a new connection string was posted,
                // not the asterisk placeholder.
                if (Page.Request.Params["ConnectionString"] != "******************************")
                {
                    AdHocContext.Driver.InvalidateSchemaCache();
                }
            }
        }

        /// <summary>
        /// Applies the settings XML built from the posted page, then registers a startup script
        /// that opens the designer URL with clear=1 in a new window; the script key includes ID so
        /// that two instances do not clash.
        /// </summary>
        private void previewButton_ButtonClick(object sender, EventArgs e)
        {
            Teltera.AdHoc.Utility.ApplyChanges(Teltera.AdHoc.Utility.GenerateXMlSettings(false, Page));

            var script = "<script type='text/javascript' language='JavaScript'>window.open('{0}', '_blank');</script>";
            Teltera.AdHoc.Utility.RegisterStartupScript(this, "RedirectScript_" + ID, string.Format(script, AdHocSettings.ReportDesignerUrlWithDelimiter + "clear=1"));
        }

        /// <summary>
        /// For each readable, writable, non-obsolete, shown property in name order, it compares the
        /// posted value with the default to decide whether to emit an assignment, and with the
        /// current configured value to decide whether to record it in InitialValues. The code text
        /// is registered with ResponseServer, and the returned id is used as the fid parameter.
        /// </summary>
        private string GenerateCode(bool vb)
        {
            var initialValues = AdHocContext.Storage["InitialValues"] as Hashtable;

            if (initialValues == null)
            {
                initialValues = new Hashtable();

                AdHocContext.Storage["InitialValues"] = initialValues;
            }

            // The stored table is cleared, so after this call it holds only entries from the
            // current post that differ from the configured values.
            initialValues.Clear();

            var code = new StringBuilder();
            // The header line is a comment in the target language: an apostrophe for VB, two
            // slashes for C#.
            if (vb)
                code.Append("'");
            else
                code.Append("//");

            code.AppendFormat("Paste this code block into ConfigureSettings() in global.asax{0}", Environment.NewLine);

            var properties = typeof(AdHocSettings).GetProperties(BindingFlags.Static | BindingFlags.Public);
            Array.Sort(properties, new PropertyInfoComparer());

            var propertyPrefix = "Teltera.AdHoc.AdHocSettings.";
            foreach (var prop in properties)
            {
                if (prop.CanRead && prop.CanWrite && (Attribute.GetCustomAttribute(prop, typeof(ObsoleteAttribute)) == null))
                {
                    var show = true;

                    var attributeList = prop.GetCustomAttributes(typeof(SettingsFormat), true);

                    if (attributeList.Length == 1)
                    {
                        var settingsFormat = attributeList[0] as SettingsFormat;

                        if (settingsFormat != null)
                        {
                            // SettingsFormat.Show set to false leaves the setting out of the
                            // generated code.
                            show = settingsFormat.Show;
                        }
                    }

                    if (!show)
                        continue;

                    var name = prop.Name;
                    var defaultValue = Teltera.AdHoc.Settings.GetPropertyDefaultValue(name);
                    var configValue = prop.GetValue(null, null);
                    var requestedValue = Page.Request.Params[name];
                    var typeString = Teltera.AdHoc.Utility.TypeToString(prop.PropertyType);

                    // HTML forms do not submit unchecked checkboxes, so a missing Boolean value
                    // means false and is still processed. A missing value of any other type skips
                    // the setting.
                    if (requestedValue == null && typeString != "System.Boolean") continue;

                    var valueChanged = false;
                    switch (typeString)
                    {
                        // A line is emitted when the default is null and the posted value is
                        // non-empty, or when the default differs. Separately, the value is
                        // recorded when it differs from the configured one.
                        case "System.String":
                            if ((defaultValue == null && requestedValue != "" ||
                                defaultValue != null && ((string)defaultValue) != requestedValue))
                            {
                                code.AppendFormat("{0}{1} = \"{2}\"", propertyPrefix, name, requestedValue);
                                initialValues[name] = requestedValue;
                                valueChanged = true;
                            }

                            if (configValue == null || ((string)configValue) != requestedValue)
                            {
                                initialValues[name] = requestedValue;
                            }
                            break;
                        case "System.String[]":
                            var value = "";
                            // The list is split on newlines and commas and each part trimmed;
                            // blank parts are dropped from the emitted text. For example, a, b,
                            // blank line, c gives "a", "b", "c".
                            var stringValues = requestedValue.Split(new[] { '\n', ',' });
                            {
                                for (var i = 0; i < stringValues.Length; i++)
                                {
                                    stringValues[i] = stringValues[i].Trim();
                                }
                            }

                            var okData = false;

                            foreach (var s in stringValues)
                            {
                                var data = s.Trim();
                                if (data != "")
                                {
                                    if (okData)
                                    {
                                        value += ", ";
                                    }
                                    else
                                    {
                                        okData = true;
                                    }
                                    value += string.Format("\"{0}\"", data);
                                }
                            }
                            var ok = true;

                            // The default array is joined in the same quoted form, so an unchanged
                            // list emits nothing. An empty default joins to an empty string, which
                            // matches an empty posted list.
                            if (defaultValue != null)
                            {
                                var tmp = string.Join("\", \"", (string[])defaultValue);
                                if (tmp != "")
                                    tmp = "\"" + tmp + "\"";

                                ok = tmp != value;
                            }

                            if (ok)
                            {
                                // The doubled braces in the format strings produce literal braces
                                // around the array items.
                                if (vb)
                                    code.AppendFormat("{0}{1} = New String() {{{2}}}", propertyPrefix, name, value);
                                else
                                    code.AppendFormat("{0}{1} = new string[] {{{2}}} ", propertyPrefix, name, value);
                                valueChanged = true;
                            }

                            ok = true;
                            if (configValue != null)
                            {
                                var tmp = string.Join("\", \"", (string[])configValue);
                                tmp = "\"" + tmp + "\"";
                                ok = tmp != value;
                            }

                            if (ok)
                            {
                                // The recorded value is the trimmed split array, which can still
                                // hold empty entries from blank parts.
                                initialValues[name] = stringValues;
                            }
                            break;

                        case "System.Boolean":
                            {
                                // Checkboxes post on when checked; the comparison is
                                // case-insensitive, and anything else counts as false.
                                var b = requestedValue != null && requestedValue.ToUpper(CultureInfo.InvariantCulture) == "ON";
                                if (b != ((bool)defaultValue))
                                {
                                    var str = vb ? (b ? "True" : "False") : (b ? "true" : "false");
                                    code.AppendFormat("{0}{1} = {2}", propertyPrefix, name, str);
                                    valueChanged = true;
                                }

                                if (b != ((bool)configValue))
                                {
                                    initialValues[name] = b;
                                }
                                break;
                            }
                        case "System.Int32":
                            // Convert.ToInt32 returns 0 for null and throws on non-numeric text.
                            // The catch skips the setting silently, and a failing cast of the
                            // default or configured value is also caught here.
                            try
                            {
                                var number = Convert.ToInt32(requestedValue);
                                if (number != ((int)defaultValue))
                                {
                                    code.AppendFormat("{0}{1} = {2}", propertyPrefix, name, number);
                                    valueChanged = true;
                                }

                                if (number != ((int)configValue))
                                {
                                    initialValues[name] = number;
                                }
                            }
                            catch (Exception)
                            {
                            }
                            break;
                        case "System.Double":
                            try
                            {
                                // Parsing and the number written into the code both follow the
                                // current culture.
                                var number = Convert.ToDouble(requestedValue);
                                if (number != ((double)defaultValue))
                                {
                                    code.AppendFormat("{0}{1} = {2}", propertyPrefix, name, number);
                                    valueChanged = true;
                                }

                                if (number != ((double)configValue))
                                {
                                    initialValues[name] = number;
                                }
                            }
                            catch (Exception)
                            {
                            }
                            break;
                        case "System.Web.UI.WebControls.Unit":
                            try
                            {
                                // Unit.Parse failures are caught, so unparsable text is skipped.
                                // Emitted and recorded values are compared with Unit.Equals.
                                var unit = Unit.Parse(requestedValue);
                                if (!unit.Equals((Unit)defaultValue))
                                {
                                    code.AppendFormat("{0}{1} = {2}", propertyPrefix, name, unit);
                                    valueChanged = true;
                                }

                                if (!unit.Equals((Unit)configValue))
                                {
                                    initialValues[name] = unit;
                                }
                            }
                            catch (Exception)
                            {
                            }
                            break;
                        // Only the first posted character is used, so ab becomes 'a'; an empty
                        // posted value skips the setting.
                        case "System.Char":
                            if (requestedValue.Length > 0)
                            {
                                var c = requestedValue[0];
                                if (c != ((char)defaultValue))
                                {
                                    code.AppendFormat("{0}{1} = '{2}'", propertyPrefix, name, c);
                                    initialValues[name] = c;
                                    valueChanged = true;
                                }

                                if (c != ((char)configValue))
                                {
                                    initialValues[name] = c;
                                }
                            }
                            break;
                        // Enum.Parse accepts a case-sensitive member name or a number. The line is
                        // written with the full type name and the posted text, and parse failures
                        // are swallowed.
                        case "System.Enum":
                            try
                            {
                                var enumValue = Enum.Parse(prop.PropertyType, requestedValue) as Enum;
                                if (enumValue != null)
                                {
                                    if (defaultValue == null || (enumValue.ToString() != defaultValue.ToString()))
                                    {
                                        code.AppendFormat("{0}{1} = {2}.{3}",
                                            propertyPrefix,
                                            name, prop.PropertyType, requestedValue);
                                        valueChanged = true;
                                    }
                                }

                                if (enumValue != null)
                                {
                                    if (configValue == null || (enumValue.ToString() != configValue.ToString()))
                                    {
                                        initialValues[name] = enumValue;
                                    }
                                }
                            }
                            catch { }
                            break;
                    }

                    // A terminator is added only when a line was written: a newline for VB, a
                    // semicolon plus newline for C#.
                    if (valueChanged)
                    {
                        if (vb)
                            code.Append(Environment.NewLine);
                        else
                            code.Append(";" + Environment.NewLine);
                    }
                }
            }

            // The text is stored as UTF-8 bytes named Code.txt under a new Guid. The returned
            // value is what the button handlers put after fid=.
            return ResponseServer.Add(new FileContentGenerator(Guid.NewGuid().ToString(), Encoding.UTF8.GetBytes(code.ToString()), "Code.txt"));
        }

        /// <summary>
        /// The startup script points the hidden reportFrame at the response server with fid set, so
        /// the browser fetches the generated file; the script key includes ClientID.
        /// </summary>
        private void cshCode_ButtonClick(object sender, EventArgs e)
        {
            var path = GenerateCode(false);

            Teltera.AdHoc.Utility.RegisterStartupScript(this, "cshCode_ButtonClick" + ClientID, string.Format("<script type='text/javascript' langauge='javascript'>document.getElementById('reportFrame').src='{0}';</script>",
                AdHocSettings.ResponseServerWithDelimiter + "fid=" + path));
        }

        private void vbCode_ButtonClick(object sender, EventArgs e)
        {
            var path = GenerateCode(true);

            Teltera.AdHoc.Utility.RegisterStartupScript(
                this, "vbCode_ButtonClick" + ClientID, string.Format(
                    "<script type='text/javascript' langauge='javascript'>document.getElementById('reportFrame').src='{0}';</script>",
                    AdHocSettings.ResponseServerWithDelimiter + "fid=" + path));
        }

        /// <summary>
        /// Reads Property and Value from the request, and vb counts as set whenever it is present
        /// at all. Value must arrive wrapped in one extra character at each end, which is stripped;
        /// for example, '42' becomes 42. The reply is HTML prefixed with ok_.
        /// </summary>
        private static void GenerateExampleCode(NameValueCollection param)
        {
            var propName = param["Property"];
            var propValue = param["Value"];
            var vb = param["vb"] != null;

            var result = new StringBuilder();
            result.Append("<b>");
            if (vb) result.Append("VB.NET ");
            else result.Append("C# ");
            result.Append("sample for " + HttpUtility.HtmlEncode(Teltera.AdHoc.Utility.Humanize(propName)));
            result.Append("</b><br><br>");

            var code = "";
            var propertyPrefix = "Teltera.AdHoc.AdHocSettings.";
            if (propName == "LicenseKey")
                code = string.Format(string.Format("{0}{1} = \"{2}\"", propertyPrefix, propName, "INSERT_LICENSE_KEY_HERE"));

            // For ConnectionString, the stripped server type plus ConnectionString names the
            // target property; for example, 'MySql' gives MySqlConnectionString. When no server
            // type is given, the reply asks the user to select one.
            if (propName == "ConnectionString")
            {
                code = "<a style = 'color:Red'>Select server type</a>";

                if (propValue != null)
                {
                    if (propValue.Length > 1)
                    {
                        propValue = propValue.Substring(1, propValue.Length - 1);
                        propValue = propValue.Substring(0, propValue.Length - 1);
                    }

                    if (propValue.Trim() != "")
                    {
                        propValue += "ConnectionString"; // make a valid property name for panels
                        code = string.Format("{0}{1} = \"{2}\"", propertyPrefix, HttpUtility.HtmlEncode(propValue), "INSERT_CONNECTION_STRING_HERE");
                    }
                }
            }
            else
            {
                var property = typeof(AdHocSettings).GetProperty(propName);

                // Other settings need a readable, writable AdHocSettings property and a Value
                // longer than one character before any sample is built.
                if ((property != null) && (property.CanRead) && (property.CanWrite) && (propValue != null))
                {
                    var typeString = Teltera.AdHoc.Utility.TypeToString(property.PropertyType);

                    if (propValue.Length > 1)
                    {
                        propValue = propValue.Substring(1, propValue.Length - 1);
                        propValue = propValue.Substring(0, propValue.Length - 1);

                        switch (typeString)
                        {
                            case "System.String":
                                code = string.Format("{0}{1} = \"{2}\"", propertyPrefix, propName, HttpUtility.HtmlEncode(propValue));
                                break;
                            case "System.String[]":
                                var str = "";
                                var strTmp = "";
                                // Items are split on '|' and ','. Once the pending text passes 30
                                // characters, it is flushed with a br tag, so long lists wrap
                                // after a comma in the HTML sample.
                                var stringValues = propValue.Split(new[] { '|', ',' });
                                {
                                    var tmpOk = false;
                                    foreach (var s in stringValues)
                                    {
                                        var data = s.Trim();
                                        if (data != "")
                                        {
                                            if (tmpOk)
                                            {
                                                strTmp += ", ";
                                            }
                                            else
                                            {
                                                tmpOk = true;
                                            }
                                            if (strTmp.Length > 30)
                                            {
                                                str += strTmp + "<br>";
                                                strTmp = "";
                                            }
                                            strTmp += string.Format("\"{0}\"", HttpUtility.HtmlEncode(data));
                                        }
                                    }
                                }
                                str += strTmp;
                                if (vb)
                                    code = string.Format("{0}{1} = New String() {{{2}}}", propertyPrefix, propName, str);
                                else
                                    code = string.Format("{0}{1} = new string[] {{{2}}} ", propertyPrefix, propName, str);
                                break;

                            case "System.Boolean":
                                // Only true in any letter case gives true; every other text gives
                                // false.
                                var b = propValue.ToUpper(CultureInfo.InvariantCulture) == "TRUE";
                                var val = vb ? (b ? "True" : "False") : (b ? "true" : "false");
                                code = string.Format("{0}{1} = {2}", propertyPrefix, propName, val);
                                break;
                            case "System.Int32":
                                // Parse failures leave code empty, so the reply becomes the not
                                // available message.
                                try
                                {
                                    var number = Convert.ToInt32(propValue);
                                    code = string.Format("{0}{1} = {2}", propertyPrefix, propName, number);
                                }
                                catch (Exception)
                                {
                                }
                                break;
                            case "System.Double":
                                try
                                {
                                    var number = Convert.ToDouble(propValue);
                                    code = string.Format("{0}{1} = {2}", propertyPrefix, propName, number);
                                }
                                catch (Exception)
                                {
                                }
                                break;
                            case "System.Char":
                                if (propValue.Length > 0)
                                {
                                    var c = propValue[0];
                                    code = string.Format("{0}{1} = '{2}'", propertyPrefix, propName, HttpUtility.HtmlEncode(c.ToString()));
                                }
                                break;
                            case "System.Enum":
                                try
                                {
                                    var enumValue = Enum.Parse(property.PropertyType, propValue) as Enum;
                                    if (enumValue != null)
                                    {
                                        code = string.Format("{0}{1} = {2}.{3}", propertyPrefix, propName, property.PropertyType, enumValue.ToString());
                                    }
                                }
                                catch { }
                                break;
                        }
                    }
                }
            }

            // An empty sample becomes a red not available message with no terminator; otherwise
            // the language terminator is appended as in GenerateCode.
            if (code == "")
            {
                code = "<a style = 'color:Red'>Not available for this setting</a>";
                result.Append(code);
            }
            else
            {

                result.Append(code);
                if (vb)
                    result.Append(Environment.NewLine);
                else
                    result.Append(";" + Environment.NewLine);
            }
            result.Append("<br><br>");

            var response = HttpContext.Current.Response;
            // The ok_ prefix marks a handled reply. Ending the response keeps the rest of the page
            // out of the output; HttpResponse.End throws ThreadAbortException to stop the request.
            response.Output.Write("ok_" + result);
            response.End();
        }

        /// <summary>
        /// Replies with ok_ plus the default as text: simple types use ToString, and a null default
        /// gives an empty string. StringCollection and string arrays are joined with newlines,
        /// matching the newline split used when code is generated.
        /// </summary>
        private void GetSettingDefaultValue(NameValueCollection param)
        {
            var settingName = param["settingName"];

            // Stays "null" when the property is not both readable and writable, when a collection
            // or array default is null, or when an enum default is null.
            var value = "null";

            var property = typeof(AdHocSettings).GetProperty(settingName);

            if (property.CanRead && property.CanWrite)
            {
                var defaultValue = Teltera.AdHoc.Settings.GetPropertyDefaultValue(settingName);

                var typeString = Teltera.AdHoc.Utility.TypeToString(property.PropertyType);

                switch (typeString)
                {
                    case "System.Web.UI.WebControls.Unit":
                    case "System.String":
                    case "System.Boolean":
                    case "System.Int32":
                    case "System.Double":
                    case "System.Char":
                        if (defaultValue != null) { value = defaultValue.ToString(); }
                        else { value = ""; }
                        break;
                    case "System.Collections.Specialized.StringCollection":
                        if (defaultValue == null) break;

                        var collection = defaultValue as StringCollection;

                        value = "";

                        foreach (string str in collection)
                        {
                            if (value != "")
                            {
                                value += "\n";
                            }

                            value += str;
                        }
                        break;

                    case "System.String[]":
                        if (defaultValue == null) break;
                        var arrayVal = (string[])defaultValue;

                        value = "";

                        for (var i = 0; i < arrayVal.Length; i++)
                        {
                            if (value != "")
                            {
                                value += "\n";
                            }

                            value += arrayVal[i];
                        }
                        break;
                    case "System.Enum":
                        if (defaultValue != null) { value = defaultValue.ToString(); }
                        break;
                }
            }

            var response = HttpContext.Current.Response;
            response.Output.Write("ok_" + value);
            response.End();
        }

        /// <summary>
        /// Invalidates the schema cache and replies with a success or failure HTML fragment; any
        /// exception from the invalidation is turned into the failure message.
        /// </summary>
        private static void UpdateSchema(NameValueCollection param)
        {
            string message;
            try
            {
                AdHocContext.Driver.InvalidateSchemaCache();
                message = "<a>Schema updated successfully</a>";
            }
            catch (Exception)
            {
                message = "<a style='color:red;'>Schema update failed</a>";
            }
            // The response is ended outside the try, so the ThreadAbortException from End is not
            // caught by the catch above.
            var response = HttpContext.Current.Response;
            response.Output.Write(message);
            response.End();
        }

        /// <summary>
        /// Ignores its arguments, which is why OnInit can call it with nulls.
        /// </summary>
        private void keyEnterButton_ButtonClick(object sender, EventArgs e)
        {
            SetSettingsKey();
        }

        /// <summary>
        /// Copies the posted key field into storage only when it was posted; otherwise a key stored
        /// earlier is kept.
        /// </summary>
        private void SetSettingsKey()
        {
            var enteredKey = Page.Request.Params["userKeyForSettingsPage"];

            if (enteredKey != null)
            {
                AdHocContext.Storage["userKeyForSettingsPage"] = enteredKey;
            }
        }

        /// <summary>
        /// Exceptions from the base pre-render are swallowed. The MVC save then runs, and the tab
        /// CSS is registered last.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            try
            {
                base.OnPreRender(e);
            }
            catch (Exception)
            {
            }

            if (AdHocSettings.IsMVCApp && _saveButtonAtMvcPressed)
            {
                // The toolbar item is passed as the sender, but the handler ignores its arguments;
                // the save still requires both stored test results to be "ok".
                saveButton_ButtonClick(toolbar.Items["SaveTelteraConfig"], e);
            }

            Teltera.AdHoc.Utility.RegisterStyle(this, "TabsCss", AdHocSettings.TabsCss);
        }
        #endregion Methods
    }
}
