/*
 * Renders one tab of a settings editor as HTML controls. CreateChildControls sorts the property
 * names in tabContent and decides for each one whether it is shown and whether the licensed
 * edition lets it be changed. It then builds a table row holding a label, helper buttons and an
 * input. Most inputs come from AddRow, which reads the property's static value, lets initialValues
 * override it and emits markup chosen by the property's type. The license key, the constraints,
 * the connection strings and the visible data sources get their own markup. The Hashtable fields
 * are read without null checks, so the caller must fill them before child controls are created.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.Concurrent;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.ComponentModel;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Teltera.AdHoc;
using Teltera.AdHoc.Database;
using Table = Teltera.AdHoc.Database.Table;

namespace Teltera.Web.UI
{
    /// <summary>
    /// Builds its output as LiteralControl and HtmlTable children. Every form element's id is
    /// ClientID plus "_" plus the property name, and its name is the bare property name, so client
    /// script and the posted form can both locate a setting by its name.
    /// </summary>
    internal class SettingsPageControl : AdHocControl
    {
        /// <summary>
        /// Maps property name to a value that replaces the property's live value when rendering.
        /// For example, an entry "PageSize" -&gt; 25 makes the PageSize input show 25 whatever the
        /// static property currently returns.
        /// </summary>
        internal Hashtable initialValues;
        /// <summary>
        /// Maps property name (string key) to the PropertyInfo to render on this tab. Each value is
        /// cast to PropertyInfo, so any other value type throws.
        /// </summary>
        internal Hashtable tabContent;
        /// <summary>
        /// Caption of the tab being rendered. "Database" switches to a two-column layout, and
        /// "Email &amp; Scheduling", "Tabs" and "Constraints" add fixed help text.
        /// </summary>
        internal string tabCaption;
        /// <summary>
        /// Written during rendering. A property locked for the current edition gets an entry set to
        /// false, and a property that is allowed has any earlier entry removed.
        /// </summary>
        internal Hashtable allowChangeProperty;
        /// <summary>
        /// Maps property name to a longer description string, used as the title tooltip and to
        /// decide whether a Details button is shown. A missing entry counts as an empty
        /// description.
        /// </summary>
        internal Hashtable propertyDescriptionTable;
        /// <summary>
        /// CSS class applied to the outer table and, through GenerateClassAttribute, to almost
        /// every generated element. Null or empty means no class attribute at all.
        /// </summary>
        internal string cssClass;
        /// <summary>
        /// Set when the server-type selector and connection string rows have been emitted, so only
        /// one such block is rendered however many connection string properties the tab holds.
        /// Nothing here clears it again.
        /// </summary>
        private bool _isDatabseControlAdded;

        /// <summary>
        /// Gets or sets the CSS class that is stored in cssClass.
        /// </summary>
        public string CssClass
        {
            get { return cssClass; }
            set { cssClass = value; }
        }

        /// <summary>
        /// Wraps already-built HTML in a left-aligned, full-width table cell. The argument is
        /// inserted as is, so callers pass markup or plain text that needs no encoding.
        /// </summary>
        protected string CreateTableCell(string control)
        {
            return string.Format("<td align=\"left\" style=\"width: 100%;\">{0}</td>", control);
        }

        /// <summary>
        /// Returns a LiteralControl holding the input markup for one property, or null when the
        /// property is not both readable and writable or its type string matches none of the cases
        /// below. A null result makes CreateChildControls skip the row entirely.
        /// </summary>
        private Control AddRow(PropertyInfo property, bool likePassword, string disabled)
        {
            Control _cntrl = null;

            // Only read-write properties get an editor, because the page must both show and later
            // set the value.
            if (property.CanRead && property.CanWrite)
            {
                string _str;
                // The default value is looked up by name and is also embedded in each input as the
                // defaultSettingsValue attribute, next to the current value.
                object _defaultValue = Settings.GetPropertyDefaultValue(property.Name);
                object _currentValue = _defaultValue;

                // The property is read as static (null target). If the getter throws, the
                // exception is swallowed and the default value is shown in its place.
                try
                {
                    _currentValue = property.GetValue(null, null);
                }
                catch (Exception)
                {
                }
                // An entry in initialValues wins over both the live value and the default.
                if (initialValues.ContainsKey(property.Name))
                {
                    _currentValue = initialValues[property.Name];
                }
                // The switch matches on the type name string, so a type not listed here falls
                // through and the method returns null.
                string _propertyType = Utility.TypeToString(property.PropertyType);
                switch (_propertyType)
                {
                    case "System.String":
                        {
                            // A null string renders as an empty box. A non-empty value of a
                            // password-like setting is replaced by a fixed row of asterisks, so
                            // the real text never reaches the page.
                            if (_currentValue == null)
                                _currentValue = "";
                            if (likePassword && ((string)_currentValue) != "")
                                _currentValue = "******************************";
                            // Both the current and the default text are HTML-encoded because they
                            // sit inside double-quoted attributes.
                            _str = string.Format("<input id = '{2}_{0}' style='width:100%;' {5} name={0} type=text value=\"{1}\" defaultSettingsValue = \"{4}\" {3}></input>", property.Name, HttpUtility.HtmlEncode(_currentValue.ToString()), ClientID, disabled, _defaultValue == null ? "" : HttpUtility.HtmlEncode(_defaultValue.ToString()), GenerateClassAttribute());
                            _cntrl = new LiteralControl(_str);
                            break;
                        }
                    case "System.String[]":
                        {
                            // String arrays are shown one element per line in a textarea. For
                            // example, {"a","b"} becomes "a\nb\n", with a trailing newline after
                            // the last item.
                            string _curr = "";
                            if (_currentValue != null)
                            {
                                foreach (string _item in ((string[])_currentValue))
                                    _curr = _curr + _item + "\n";
                            }
                            string _def = "";
                            if (_defaultValue != null)
                            {
                                foreach (string _item in ((string[])_defaultValue))
                                    _def = _def + _item + "\n";
                            }
                            _str = string.Format("<textarea id = '{2}_{0}' style='width:100%;' {5} rows =3 name={0} defaultSettingsValue = \"{4}\" {3}>{1}</textarea>"
                                , property.Name, HttpUtility.HtmlEncode(_curr), ClientID, disabled, HttpUtility.HtmlEncode(_def), GenerateClassAttribute());
                            _cntrl = new LiteralControl(_str);
                            break;
                        }
                    // Only the ViewsOnly checkbox gets a click handler, which passes ClientID to
                    // the client function S_ViewsOnly.
                    case "System.Boolean":
                        {
                            string _script = "";
                            if (property.Name == "ViewsOnly")
                                _script = $"onClick = 'javascript:S_ViewsOnly(\"{ClientID}\")'";
                            // A missing default is treated as unchecked so the bool cast below
                            // cannot fail on null. The current value is cast directly, so it must
                            // be a bool.
                            if (_defaultValue == null)
                                _defaultValue = false;
                            // The checked state comes from the current value, while the
                            // defaultSettingsValue attribute holds "checked" or an empty string
                            // taken from the default.
                            _cntrl = new LiteralControl(string.Format("<input id = '{2}_{0}' name={0} type='checkbox' {5} {1} defaultSettingsValue = \"{4}\" {3} {6}></input>", property.Name, ((bool)_currentValue) == true ? "checked" : "", ClientID, disabled, ((bool)_defaultValue) == true ? "checked" : "", GenerateClassAttribute(), _script));
                            break;
                        }
                    case "System.Int32":
                        {
                            // int.MaxValue and int.MinValue are shown as an empty box, the same as
                            // null. For example, a stored value of 2147483647 renders as value=''.
                            if (_currentValue == null || ((int)_currentValue == int.MaxValue) || ((int)_currentValue == int.MinValue))
                                _currentValue = "";
                            if (_defaultValue == null || ((int)_defaultValue == int.MaxValue) || ((int)_defaultValue == int.MinValue))
                                _defaultValue = "";
                            _str = string.Format("<input id = '{2}_{0}' style='width:100%;' {5} name={0} type=text value='{1}' defaultSettingsValue = \"{4}\" {3}></input>", property.Name, _currentValue, ClientID, disabled, _defaultValue, GenerateClassAttribute());
                            _cntrl = new LiteralControl(_str);
                            break;
                        }
                    case "System.Double":
                        {
                            // Double.MaxValue, Double.MinValue and null all render as an empty
                            // box. Any other value is written using its ToString form.
                            if (_currentValue == null || ((double)_currentValue == Double.MaxValue) || ((double)_currentValue == Double.MinValue))
                                _currentValue = "";
                            if (_defaultValue == null || ((double)_defaultValue == Double.MaxValue) || ((double)_defaultValue == Double.MinValue))
                                _defaultValue = "";
                            _str = string.Format("<input id = '{2}_{0}' style='width:100%;' {5} name={0} type=text value='{1}' defaultSettingsValue = \"{4}\" {3}></input>", property.Name, _currentValue, ClientID, disabled, _defaultValue, GenerateClassAttribute());
                            _cntrl = new LiteralControl(_str);
                            break;
                        }
                    // An empty Unit renders as "". Otherwise its ToString form is used, such as
                    // "100px". The default value is passed to string.Format as is, so null gives
                    // an empty attribute.
                    case "System.Web.UI.WebControls.Unit":
                        {
                            if (_currentValue == null)
                                _currentValue = "";
                            else
                            {
                                Unit _unit = (Unit)_currentValue;
                                _currentValue = _unit.IsEmpty ? "" : _unit.ToString();
                            }
                            _str = string.Format("<input id = '{2}_{0}' name={0} {5} type=text value='{1}' defaultSettingsValue = \"{4}\" {3}></input>", property.Name, _currentValue, ClientID, disabled, _defaultValue, GenerateClassAttribute());
                            _cntrl = new LiteralControl(_str);
                            break;
                        }
                    // A Size is flattened to "width , height". For example, Size(800, 600) shows
                    // as "800 , 600", and the default is formatted the same way.
                    case "System.Drawing.Size":
                        {
                            if (_currentValue == null)
                                _currentValue = "";
                            else
                            {
                                Size _Size = (Size)_currentValue;
                                _currentValue = _Size.Width + " , " + _Size.Height;
                            }
                            if (_defaultValue == null)
                                _defaultValue = "";
                            else
                            {
                                Size _Size = (Size)_defaultValue;
                                _defaultValue = _Size.Width + " , " + _Size.Height;
                            }
                            _str = string.Format("<input id = '{2}_{0}' style='width:100%;' {5} name={0} type=text value='{1}' defaultSettingsValue = \"{4}\" {3}></input>", property.Name, _currentValue, ClientID, disabled, _defaultValue, GenerateClassAttribute());
                            _cntrl = new LiteralControl(_str);
                            break;
                        }
                    // A char is shown as its single-character string, HTML-encoded. Null for
                    // either the current or the default value gives an empty string.
                    case "System.Char":
                        {
                            if (_currentValue == null)
                                _currentValue = "";
                            if (_defaultValue == null)
                                _defaultValue = "";

                            _str = string.Format("<input id = '{2}_{0}' style='width:100%;' {5} name={0} type=text value='{1}' defaultSettingsValue = \"{4}\" {3}></input>", property.Name, HttpUtility.HtmlEncode(_currentValue.ToString()), ClientID, disabled, HttpUtility.HtmlEncode(_defaultValue.ToString()), GenerateClassAttribute());
                            _cntrl = new LiteralControl(_str);
                            break;
                        }
                    // Each key of a NameValueCollection becomes a "key = value" line. For example,
                    // {a=1, b=2} renders as "a = 1\nb = 2\n" in the textarea.
                    case "System.Collections.Specialized.NameValueCollection":
                        {
                            string _curr = "";
                            if (_currentValue != null)
                            {
                                foreach (string _str1 in ((NameValueCollection)_currentValue).Keys)
                                    _curr = _curr + _str1 + " = " + ((NameValueCollection)_currentValue)[_str1] + "\n";
                            }
                            string _def = "";
                            if (_defaultValue != null)
                            {
                                foreach (string _str1 in ((NameValueCollection)_defaultValue).Keys)
                                    _def = _def + _str1 + " = " + ((NameValueCollection)_defaultValue)[_str1] + "\n";
                            }
                            _str = string.Format("<textarea id = '{2}_{0}' style='width:100%;' {5} rows =3 name={0} defaultSettingsValue = \"{4}\" {3}>{1}</textarea>"
                                , property.Name, HttpUtility.HtmlEncode(_curr), ClientID, disabled, HttpUtility.HtmlEncode(_def), GenerateClassAttribute());
                            _cntrl = new LiteralControl(_str);
                            break;
                        }
                    // A StringCollection is rendered one item per line, exactly like the string[]
                    // case.
                    case "System.Collections.Specialized.StringCollection":
                        {
                            string _curr = "";
                            if (_currentValue != null)
                            {
                                foreach (string _str1 in (StringCollection)_currentValue)
                                    _curr = _curr + _str1 + "\n";
                            }
                            string _def = "";
                            if (_defaultValue != null)
                            {
                                foreach (string _str1 in (StringCollection)_defaultValue)
                                    _def = _def + _str1 + "\n";
                            }
                            _str = string.Format("<textarea id = '{2}_{0}' style='width:100%;' {5} rows =3 name={0} defaultSettingsValue = \"{4}\" {3}>{1}</textarea>"
                                , property.Name, HttpUtility.HtmlEncode(_curr), ClientID, disabled, HttpUtility.HtmlEncode(_def), GenerateClassAttribute());
                            _cntrl = new LiteralControl(_str);
                            break;
                        }
                    // Enums become a table of radio buttons, one per name from Enum.GetNames. The
                    // table carries type='radioGroup' and the default's name so client script can
                    // treat the group as one setting.
                    case "System.Enum":
                        {
                            string[] _value = Enum.GetNames(property.PropertyType);
                            // The table id follows the same ClientID_PropertyName pattern as the
                            // other inputs, and all radios share the property name so only one can
                            // be selected.
                            _str = $"<table id='{ClientID}_{property.Name}' style='width:100%;' {GenerateClassAttribute()} defaultSettingsValue = \"{(_defaultValue != null ? _defaultValue.ToString() : "")}\" type='radioGroup'>";
                            foreach (string _value1 in _value)
                            {
                                // A radio is pre-checked when its name equals the current value's
                                // ToString. For example, a value of Mode.Fast checks the radio
                                // labelled "Fast".
                                _str += string.Format("<tr><td><input name={0} {3} type='radio' {2} value='{1}'>{1}</input></td></tr>"
                                    , property.Name
                                    , _value1
                                    , _value1 == _currentValue.ToString() ? "checked='true'" : ""
                                    , GenerateClassAttribute());
                            }
                            _str += "</table>";
                            _cntrl = new LiteralControl(_str);
                            break;
                        }
                }
            }
            // Null is returned for unsupported types and for read-only or write-only properties.
            return _cntrl;
        }

        /// <summary>
        /// Orders property names for display. LicenseKey comes first, then UserDefinedConstraints,
        /// then ExistingDatabaseConstraints, and everything else follows by string.Compare.
        /// </summary>
        private class PropertyCompare : IComparer
        {
            public int Compare(object x, object y)
            {
                string _x = (string)x;
                string _y = (string)y;

                if (_x == _y) return 0;

                // Each pinned name is tested on both sides so the order holds whichever argument
                // it arrives in. For example, sorting {"Zeta", "LicenseKey", "Alpha"} gives
                // LicenseKey, Alpha, Zeta.
                if (_x == "LicenseKey") return -1;
                if (_y == "LicenseKey") return 1;

                if (_x == "UserDefinedConstraints") return -1;
                if (_y == "UserDefinedConstraints") return 1;

                if (_x == "ExistingDatabaseConstraints") return -1;
                if (_y == "ExistingDatabaseConstraints") return 1;

                // string.Compare here is culture-sensitive, not ordinal, so the order of the
                // remaining names follows the current culture's rules.
                return string.Compare(_x, _y);
            }
        }

        /// <summary>
        /// Orders schema tables by Name for the data-source checkbox grid.
        /// </summary>
        private class TableCompare : IComparer
        {
            public int Compare(object x, object y)
            {
                Table _x = x as Table;
                Table _y = y as Table;

                if (_x != null && _y != null)
                {
                    return string.Compare((_x).Name, (_y).Name);
                }
                // Any argument that is not a Table, null included, makes the comparison throw,
                // which aborts Array.Sort.
                throw new ArgumentException("Compare Argument");
            }
        }

        /// <summary>
        /// Builds the whole tab in one pass: a header notice, one table row per shown property
        /// (plus two custom rows for the connection string block), an optional constraints note,
        /// and a logo footer.
        /// </summary>
        protected override void CreateChildControls()
        {
            // The red notice is added on every tab, before any tab-specific text.
            Controls.Add(new LiteralControl("<br>"));
            Controls.Add(new LiteralControl("<span style=\"color:red;\">The settings page is intended for trials and evaluations. For a production environment: All new settings, changes made to existing settings, and tests of settings should be implemented via the API in the global.asax - or wherever you instantiate the AdHocSettings class.</span>"));
            Controls.Add(new LiteralControl("<br><br>"));
            // Only two captions get extra guidance lines. Any other caption adds nothing here.
            switch (tabCaption)
            {
                case "Email & Scheduling":
                    Controls.Add(new LiteralControl("<nobr>The user must set adhocreportscheduler.exe as a scheduled task.</nobr><br>"));
                    Controls.Add(new LiteralControl("<nobr>Follows steps 1 & 2 at the following link for details: "));
                    Controls.Add(new LiteralControl("<a href = 'http://www.reports.example/scheduler' target='_blank'>Ad Hoc Report Email Scheduler </a></nobr><br>"));
                    Controls.Add(new LiteralControl("<br>"));
                    break;
                case "Tabs":
                    Controls.Add(new LiteralControl("<nobr>At least one tab should be chosen for the correct work.</nobr><br>"));
                    Controls.Add(new LiteralControl("<br>"));
                    break;
            }
            // This table receives every setting row. Its class comes from cssClass directly rather
            // than through GenerateClassAttribute.
            var _tbl = new HtmlTable();
            _tbl.Attributes["class"] = cssClass;
            // The keys are copied into an array so they can be sorted with PropertyCompare.
            // Hashtable enumeration order is otherwise unspecified.
            string[] _keys = new string[tabContent.Count];
            int i = 0;
            foreach (string _str2 in tabContent.Keys)
            {
                _keys[i] = _str2;
                i++;
            }
            // The sorted order also decides which connection string property is visited first, and
            // that matters for the server-type block below.
            Array.Sort(_keys, new PropertyCompare());
            int _cntr = 0;
            // Enterprise is the edition used when the license key is missing or cannot be parsed.
            var _edition = TelteraAdHocEdition.Enterprise;
            try
            {
                // The edition is read from the second '|'-separated segment of the license key and
                // parsed case-insensitively. A key with fewer segments or an unknown name throws,
                // the empty catch swallows it, and Enterprise stays.
                var lk = AdHocSettings.GetLicenseKey().Split('|');
                _edition = (TelteraAdHocEdition)Enum.Parse(typeof(TelteraAdHocEdition), lk[1], true);
            }
            catch { }
            foreach (var _str in _keys)
            {
                var _property = (PropertyInfo)tabContent[_str];
                bool _show = true;
                bool _likePassword = false;
                string _description = "";
                // SettingsFormat is only honoured when exactly one is found. Otherwise the
                // property is shown, not masked, and has no short description.
                object[] _attributes = _property.GetCustomAttributes(typeof(SettingsFormat), true);
                if (_attributes.Length == 1)
                {
                    SettingsFormat _SettingsFormat = _attributes[0] as SettingsFormat;
                    if (_SettingsFormat != null)
                    {
                        _show = _SettingsFormat.Show;
                        _likePassword = _SettingsFormat.LikePassword;
                        _description = _SettingsFormat.Description;
                    }
                }
                // A setting that Settings reports as unchangeable is hidden even if SettingsFormat
                // asks to show it.
                _show = _show && Settings.IsSettingCanBeChanged(_str);
                bool _enable = false;
                // A property with no edition attribute is enabled for every edition. With
                // attributes, it is enabled only if one of them names the current edition.
                object[] edition = _property.GetCustomAttributes(typeof(PropertySetEditionAttribute), true);
                if (edition.Length == 0)
                    _enable = true;
                else
                    foreach (PropertySetEditionAttribute _a in edition)
                    {
                        if (_a.Edition == _edition)
                        {
                            _enable = true;
                            break;
                        }
                    }

                // allowChangeProperty is updated even for properties that end up hidden, so
                // callers see the edition lock for every property on the tab.
                if (!_enable)
                {
                    allowChangeProperty[_property.Name] = false;
                }
                else
                    allowChangeProperty.Remove(_property.Name);

                Control _cntrl = null;
                // The "disabled" keyword is passed into each input's markup so locked settings
                // still render but cannot be edited.
                string _disabled = _enable ? string.Empty : "disabled";
                // Double quotes become single quotes so the description can sit inside title="..."
                // attributes without closing them early.
                string _descriptionEsc = ((string)propertyDescriptionTable[_property.Name] ?? "").Replace('"', '\'');
                // Hidden properties leave _cntrl null, so no row is added for them below.
                if (_show)
                {
                    switch (_str)
                    {
                        // Existing constraints are shown in a ten-row ListBox, the only server
                        // control here. It has no Default or code buttons (see the later checks).
                        case "ExistingDatabaseConstraints":
                            {
                                var _listBox = new ListBox();
                                string[] _constraints;
                                try
                                {
                                    _constraints = AdHocSettings.ExistingDatabaseConstraints;
                                }
                                catch
                                {
                                    // If reading the constraints throws, the box is simply left
                                    // empty.
                                    _constraints = new string[0];
                                }
                                foreach (string _constraint in _constraints)
                                    _listBox.Items.Add(_constraint);
                                _listBox.Rows = 10;
                                _listBox.Style.Add("width", "100%");
                                _cntrl = _listBox;
                                break;
                            }
                        // Same value resolution and line-per-item layout as the string[] case in
                        // AddRow, but with a ten-row textarea.
                        case "UserDefinedConstraints":
                            {
                                object _defaultValue = Settings.GetPropertyDefaultValue(_property.Name);
                                object _currentValue = _defaultValue;
                                try
                                {
                                    _currentValue = _property.GetValue(null, null);
                                }
                                catch (Exception)
                                {
                                }
                                // As in AddRow, an initialValues entry overrides the live and
                                // default values.
                                if (initialValues.ContainsKey(_property.Name))
                                    _currentValue = initialValues[_property.Name];
                                string _curr = "";
                                if (_currentValue != null)
                                {
                                    foreach (string _item in (string[])_currentValue)
                                        _curr = _curr + _item + "\n";
                                }
                                string _def = "";
                                if (_defaultValue != null)
                                {
                                    foreach (string _item in (string[])_defaultValue)
                                        _def = _def + _item + "\n";
                                }
                                _cntrl = new LiteralControl(string.Format("<textarea id = '{2}_{0}' style='width:100%;' {5} rows =10 name={0} defaultSettingsValue = \"{4}\" {3}>{1}</textarea>"
                                    , _property.Name, HttpUtility.HtmlEncode(_curr), ClientID, _disabled, HttpUtility.HtmlEncode(_def), GenerateClassAttribute()));
                                break;
                            }
                        // The license key is read from AdHocSettings.GetLicenseKey rather than
                        // through the property, and it gets its own input, Test and Request Trial
                        // Key buttons, and a result label.
                        case "LicenseKey":
                            {
                                string _key = AdHocSettings.GetLicenseKey();
                                if (_key == null)
                                    _key = "";
                                // A key is masked unless it starts with "insert_" in any letter
                                // case, so the placeholder text stays readable.
                                if (_likePassword && _key != "" && !_key.ToLower().StartsWith("insert_"))
                                    _key = "******************************";
                                // When there is no configured key, the value kept in
                                // AdHocContext.Storage is shown instead. Masking has already run,
                                // so this stored value appears as stored.
                                if (_key == "" && AdHocContext.Storage["currentsettingslicensekey"] != null)
                                    _key = global::AdHoc.DataStorage.StorageUtility.GetStringValue("currentsettingslicensekey");
                                // With nothing configured and nothing stored, the placeholder text
                                // is shown.
                                if (String.IsNullOrEmpty(_key))
                                    _key = "INSERT_LICENSE_KEY_HERE";
                                string _str1 = string.Format("<input id = '{2}_{0}' style='width:100%;box-sizing:border-box;-moz-box-sizing:border-box;-webkit-box-sizing:border-box;' {4} name={0} type= text value='{1}' {3}></input>"
                                    , _str, HttpUtility.HtmlEncode(_key), ClientID, _disabled, GenerateClassAttribute()) + "<br/>";
                                // A two-cell inner table keeps the buttons on one line in a narrow
                                // cell, and the result text fills the rest.
                                _str1 += "<table style='width: 100%; border-spacing: 0; border-collapse: collapse;'><tr><td style='width: 1%; white-space: nowrap; vertical-align: top;'>";
                                // Test does not call its own handler. It clicks the element whose
                                // buttonid is SaveTelteraConfig, so the test runs as part of
                                // saving.
                                _str1 += string.Format("<input  style='background-color:LightGray;border:1px solid DarkGray;padding:1px 8px 1px 8px;' {2} name=TestLicenseKey type=button value='Test' onClick = 'javascript:getElementByAttribute(\"buttonid\", \"SaveTelteraConfig\", null).click();' {1}></input>", ClientID, _disabled, GenerateClassAttribute());
                                _str1 += string.Format("<input  style='margin-left:4px;background-color:LightGray;border:1px solid DarkGray;padding:1px 8px 1px 8px;' {2} type=button value='Request Trial Key' onClick = 'javascript:window.location.href=\"mailto:sales@reports.example?subject=Key Request\";' {1}></input>", ClientID, _disabled, GenerateClassAttribute());
                                _str1 += "</td><td>";
                                // The result label shows nothing until a test result is stored.
                                // "ok" gives green "Success", and any other non-empty value gives
                                // red "Failure".
                                string _res = "DarkGreen";
                                string _mess = "";
                                if (AdHocContext.Storage["currentsettingslicensekeytestres"] != null && !String.IsNullOrEmpty(global::AdHoc.DataStorage.StorageUtility.GetStringValue("currentsettingslicensekeytestres")))
                                {
                                    if (global::AdHoc.DataStorage.StorageUtility.GetStringValue("currentsettingslicensekeytestres") == "ok")
                                    {
                                        _mess = "  Success";
                                    }
                                    else
                                    {
                                        _res = "DarkRed";
                                        _mess = "  Failure";
                                    }
                                }
                                _str1 += string.Format("<div readonly id = \"{1}_{0}\" style='margin-left:4px; display: inline-block; font-weight: bolder; color:{3}; border:0;' {2} name={0}>{4}</div>"
                                    , "KeyTestResult", ClientID, GenerateClassAttribute(), _res, _mess);
                                _str1 += "</td></tr></table>";
                                _cntrl = new LiteralControl(_str1);
                                break;
                            }
                        // The five connection string properties share one block: a server-type
                        // dropdown plus a single ConnectionString input, rendered at most once per
                        // control.
                        case "Db2ConnectionString":
                        case "MySqlConnectionString":
                        case "OracleConnectionString":
                        case "SqlServerConnectionString":
                        case "PostgreSQLConnectionString":
                            {
                                // _cntr counts how many of these five have been visited while
                                // shown, in sorted order.
                                _cntr++;
                                object _currValue = _property.GetValue(null, null);
                                object _currValueOriginal = _currValue;
                                //currValue for connection wizard connection string
                                if (_currValue == null || String.IsNullOrEmpty(_currValue.ToString()))
                                {
                                    if (AdHocContext.Storage["currentsettingsservertype"] != null &&
                                        !String.IsNullOrEmpty(AdHocContext.Storage["currentsettingsservertype"].ToString()))
                                    {
                                        // A stored wizard connection string only fills in the
                                        // property whose name is the stored server type plus
                                        // "ConnectionString". For example, server type "MySql"
                                        // applies it to MySqlConnectionString.
                                        if (_str == AdHocContext.Storage["currentsettingsservertype"].ToString() + "ConnectionString" &&
                                            AdHocContext.Storage["currentsettingsconnectionstring"] != null &&
                                            !String.IsNullOrEmpty(AdHocContext.Storage["currentsettingsconnectionstring"].ToString()))
                                        {
                                            _currValue = AdHocContext.Storage["currentsettingsconnectionstring"].ToString();
                                        }
                                    }
                                }
                                // The block is emitted for the first visited property that has a
                                // value. If none has one, it is emitted on the fifth visit, so if
                                // fewer than five are shown and all are empty, no block appears.
                                if (_isDatabseControlAdded ||
                                    (_cntr != 5 && (_currValue == null || !((string)_currValue != ""))))
                                {
                                    break;
                                }
                                // The flag is set before building so later connection string
                                // properties hit the early break above.
                                _isDatabseControlAdded = true;
                                // One "selected" slot per option, in the order Db2, MySql, Oracle,
                                // SqlServer, PostgreSQL, matching the option list in the select
                                // markup.
                                string[] _s1 = { "", "", "", "", "" };
                                if (_currValue != null && (string)_currValue != "")
                                {
                                    if (_str == "Db2ConnectionString") _s1[0] = "selected";
                                    if (_str == "MySqlConnectionString") _s1[1] = "selected";
                                    if (_str == "OracleConnectionString") _s1[2] = "selected";
                                    if (_str == "SqlServerConnectionString") _s1[3] = "selected";
                                    if (_str == "PostgreSQLConnectionString") _s1[4] = "selected";
                                }
                                else
                                {
                                    // With no connection string anywhere, SqlServer is the
                                    // preselected server type.
                                    _s1[3] = "selected";
                                }
                                // The dropdown is named ServerType rather than after the property,
                                // and changing it calls S_ToggleWizardVisibility.
                                string _str1 = string.Format(@"<select id=""{6}_{0}"" {8}  name=""{0}"" {7} onchange=""javascript:S_ToggleWizardVisibility(this);""><option value='Db2' {1}>Db2</option><option value='MySql' {2}>MySql</option><option value='Oracle' {3}>Oracle</option><option value='SqlServer' {4}>SqlServer</option><option value='PostgreSQL' {5}>PostgreSQL</option></select>"
                                    , "ServerType"
                                    , _s1[0], _s1[1], _s1[2], _s1[3], _s1[4], ClientID, _disabled, GenerateClassAttribute());
                                _cntrl = new LiteralControl(_str1);
                                // This case adds its own rows directly to _tbl and leaves _cntrl
                                // null (see the end of the case), so the generic row builder below
                                // does not add another.
                                _tbl.Rows.Add(new HtmlTableRow());
                                _tbl.Rows[_tbl.Rows.Count - 1].Cells.Add(new HtmlTableCell());
                                _tbl.Rows[_tbl.Rows.Count - 1].Cells[0].InnerHtml = "<nobr>DB Server Type</nobr>";
                                _tbl.Rows[_tbl.Rows.Count - 1].Cells[0].Style.Add("vertical-align", "top");
                                // Outside the Database tab, three empty cells keep this row
                                // aligned with the five-column layout used by the generic rows.
                                if (tabCaption != "Database")
                                {
                                    _tbl.Rows[_tbl.Rows.Count - 1].Cells.Add(new HtmlTableCell());
                                    _tbl.Rows[_tbl.Rows.Count - 1].Cells.Add(new HtmlTableCell());
                                    _tbl.Rows[_tbl.Rows.Count - 1].Cells.Add(new HtmlTableCell());
                                }
                                _tbl.Rows[_tbl.Rows.Count - 1].Cells.Add(new HtmlTableCell());
                                // The value cell is index 4 in the five-column layout and index 1
                                // in the two-column Database layout.
                                _tbl.Rows[_tbl.Rows.Count - 1].Cells[tabCaption != "Database" ? 4 : 1].Width = "100%";
                                _tbl.Rows[_tbl.Rows.Count - 1].Cells[tabCaption != "Database" ? 4 : 1].Controls.Add(_cntrl);
                                if (_currValue == null)
                                    _currValue = "";
                                // Masking checks the property's own value, not the stored wizard
                                // value. A connection string that came only from storage is
                                // therefore shown unmasked.
                                if (_likePassword && _currValueOriginal != null && ((string)_currValueOriginal) != "" && !((string)_currValueOriginal).ToLower().StartsWith("insert_"))
                                    _currValue = "******************************";
                                // An empty value is replaced with a placeholder so the input is
                                // never blank.
                                if ((string)_currValue == "")
                                    _currValue = "INSERT_CONNECTION_STRING_HERE";

                                // Whichever property triggered the block, the input is named
                                // ConnectionString, so the posted form carries a single connection
                                // string plus the ServerType choice.
                                _str1 = string.Format(@"<input id=""{2}_{0}"" style='width:100%;box-sizing:border-box;-moz-box-sizing:border-box;-webkit-box-sizing:border-box;' {4} name=""{0}"" type=""text"" value='{1}' {3}></input>"
                                    , "ConnectionString", HttpUtility.HtmlEncode(_currValue.ToString()), ClientID, _disabled, GenerateClassAttribute());
                                _cntrl = new LiteralControl(_str1);
                                _tbl.Rows.Add(new HtmlTableRow());
                                _tbl.Rows[_tbl.Rows.Count - 1].Cells.Add(new HtmlTableCell());
                                _tbl.Rows[_tbl.Rows.Count - 1].Cells[0].InnerHtml = "<nobr title=\"" + _descriptionEsc + "\">Connection String</nobr>";
                                _tbl.Rows[_tbl.Rows.Count - 1].Cells[0].Style.Add("vertical-align", "top");
                                // On non-Database tabs, the C# and VB buttons for ConnectionString
                                // go in cell 3, the same column the generic rows use for them.
                                if (tabCaption != "Database")
                                {
                                    _tbl.Rows[_tbl.Rows.Count - 1].Cells.Add(new HtmlTableCell());
                                    _tbl.Rows[_tbl.Rows.Count - 1].Cells.Add(new HtmlTableCell());
                                    _tbl.Rows[_tbl.Rows.Count - 1].Cells.Add(new HtmlTableCell());
                                    _tbl.Rows[_tbl.Rows.Count - 1].Cells[tabCaption != "Database" ? 3 : 0].InnerHtml = "<nobr>";
                                    _tbl.Rows[_tbl.Rows.Count - 1].Cells[tabCaption != "Database" ? 3 : 0].InnerHtml += string.Format("<input {2} name=GenerateC type=button style='padding:1px 8px 1px 8px;' value='C#' onClick = 'javascript:S_GenerateExampleCode(\"{1}\",\"{0}\", false)'></input>", ClientID, "ConnectionString", GenerateClassAttribute());
                                    _tbl.Rows[_tbl.Rows.Count - 1].Cells[tabCaption != "Database" ? 3 : 0].InnerHtml += string.Format("<input {2} style='padding:1px 8px 1px 8px;' name=GenerateVB type=button value='VB' onClick = 'javascript:S_GenerateExampleCode(\"{1}\",\"{0}\", true)'></input>", ClientID, "ConnectionString", GenerateClassAttribute());
                                    _tbl.Rows[_tbl.Rows.Count - 1].Cells[tabCaption != "Database" ? 3 : 0].InnerHtml += "</nobr>";
                                }
                                _tbl.Rows[_tbl.Rows.Count - 1].Cells.Add(new HtmlTableCell());
                                _tbl.Rows[_tbl.Rows.Count - 1].Cells[tabCaption != "Database" ? 4 : 1].Width = "100%";
                                _tbl.Rows[_tbl.Rows.Count - 1].Cells[tabCaption != "Database" ? 4 : 1].Controls.Add(_cntrl);
                                _tbl.Rows[_tbl.Rows.Count - 1].Cells[tabCaption != "Database" ? 4 : 1].Controls.Add(new LiteralControl("<br>"));
                                _tbl.Rows[_tbl.Rows.Count - 1].Cells[tabCaption != "Database" ? 4 : 1].Controls.Add(new LiteralControl("<table style='width: 100%; border-spacing: 0; border-collapse: collapse;'><tr><td style='width: 1%; white-space: nowrap; vertical-align: top;'>"));
                                // Generate opens the connection wizard dialog. Test, like the
                                // license key test, clicks the save button so the test happens
                                // during saving.
                                _str1 = string.Format(@"<input style=""background-color:LightGray;border:1px solid DarkGray;padding:1px 8px 1px 8px;"" id=""csvShowWizardButton"" {0} name=""csvShowWizardButton"" type=""button"" value=""Generate"" onClick=""javascript:S_SelectConnectionShowDialog();"" />", GenerateClassAttribute());
                                _str1 += string.Format("<input  style='margin-left:4px;background-color:LightGray;border:1px solid DarkGray;padding:1px 8px 1px 8px;' {2} name=TestConnection type=button value='Test' onClick = 'javascript:getElementByAttribute(\"buttonid\", \"SaveTelteraConfig\", null).click();' {1}></input>", ClientID, _disabled, GenerateClassAttribute());
                                _cntrl = new LiteralControl(_str1);
                                _tbl.Rows[_tbl.Rows.Count - 1].Cells[tabCaption != "Database" ? 4 : 1].Controls.Add(_cntrl);
                                _str1 = string.Format("<input  style='margin-left:4px;background-color:LightGray;border:1px solid DarkGray;padding:1px 8px 1px 8px;' {2} type=button value='Help' onClick = 'javascript:window.location.href=\"mailto:support@reports.example?subject=Connection String Assistance\";' {1}></input>", ClientID, _disabled, GenerateClassAttribute());
                                _cntrl = new LiteralControl(_str1);
                                _tbl.Rows[_tbl.Rows.Count - 1].Cells[tabCaption != "Database" ? 4 : 1].Controls.Add(_cntrl);
                                _tbl.Rows[_tbl.Rows.Count - 1].Cells[tabCaption != "Database" ? 4 : 1].Controls.Add(new LiteralControl("</td><td>"));
                                // The connection test result uses the same green and red scheme as
                                // the license key. On failure, the stored text is HTML-encoded and
                                // appended in parentheses.
                                string _res = "DarkGreen";
                                string _mess = "";
                                if (AdHocContext.Storage["currentsettingsconnectionstringtestres"] != null && !String.IsNullOrEmpty(global::AdHoc.DataStorage.StorageUtility.GetStringValue("currentsettingsconnectionstringtestres")))
                                {
                                    if (global::AdHoc.DataStorage.StorageUtility.GetStringValue("currentsettingsconnectionstringtestres") == "ok")
                                    {
                                        _mess = "  Success";
                                    }
                                    else
                                    {
                                        _res = "DarkRed";
                                        var detailInfo = global::AdHoc.DataStorage.StorageUtility.GetStringValue("currentsettingsconnectionstringtestres");
                                        if (!String.IsNullOrEmpty(detailInfo))
                                        {
                                            detailInfo = " (" + HttpUtility.HtmlEncode(detailInfo) + ")";
                                        }
                                        _mess = "  Failure" + detailInfo;
                                    }
                                }
                                _str1 = string.Format("<div readonly id = \"{1}_{0}\" style='margin-left:4px; display: inline-block; font-weight: bolder; color:{3}; border:0; cursor:default;' {2} name={0}>{4}</div>"
                                    , "TestResult", ClientID, GenerateClassAttribute(), _res, _mess);
                                _cntrl = new LiteralControl(_str1);
                                _tbl.Rows[_tbl.Rows.Count - 1].Cells[tabCaption != "Database" ? 4 : 1].Controls.Add(_cntrl);
                                _tbl.Rows[_tbl.Rows.Count - 1].Cells[tabCaption != "Database" ? 4 : 1].Controls.Add(new LiteralControl("</td></tr></table>"));
                                // _cntrl is cleared so the generic row code skips this property.
                                // _cntr is reset to 4, but the flag set earlier already stops any
                                // repeat.
                                _cntrl = null;
                                _cntr = 4;
                                // Builds the connection wizard as a hidden, absolutely positioned
                                // panel inside the value cell. It holds inputs for server,
                                // database, authentication, login, password and extra options.
                                var connWizardContainerSb = new StringBuilder("");
                                connWizardContainerSb.Append("<div id=\"cswConnectionWizardContainer\" style=\"padding: 5px 15px; border:darkgray 1px outset; height:auto; color:black; background-color:white; position:absolute; width:300px; display:none;\">");
                                connWizardContainerSb.Append("<table><tbody><tr>");
                                connWizardContainerSb.Append("<td align=\"center\" style=\"font-weight:bold;\" colspan=\"2\">Database Connection</td>");
                                connWizardContainerSb.Append("</tr><tr id=\"cswServerNameRow\">");
                                connWizardContainerSb.Append(CreateTableCell("Server name"));
                                _str1 = string.Format("<input id=\"{0}\" style='width:200px;' name=\"{0}\" type=\"text\" value=\"\" />", "cswServerName");
                                connWizardContainerSb.Append(CreateTableCell(_str1));
                                connWizardContainerSb.Append("</tr><tr id=\"cswDatabaseRow\">");
                                connWizardContainerSb.Append(CreateTableCell("Database"));
                                _str1 = string.Format("<input id=\"{0}\" style='width:200px;' name=\"{0}\" type=\"text\" value=\"\" />", "cswDatabase");
                                connWizardContainerSb.Append(CreateTableCell(_str1));
                                connWizardContainerSb.Append("</tr><tr id=\"cswAuthTypeRow\">");
                                connWizardContainerSb.Append(CreateTableCell("Authentication"));
                                // The authentication dropdown calls S_AuthTypeChange, which lets
                                // client script react to switching between the login and system
                                // options.
                                _str1 = string.Format("<select id=\"{0}\" name=\"{0}\" style=\"width:200px;\" onchange=\"javascript:S_AuthTypeChange(this);\"><option value='login' select>SQL Server Authentication</option><option value='system' >Windows Authentication</option></select>", "cswAuthType");
                                connWizardContainerSb.Append(CreateTableCell(_str1));
                                connWizardContainerSb.Append("</tr>");
                                connWizardContainerSb.Append("<tr id=\"cswLoginRow\">");
                                connWizardContainerSb.Append(CreateTableCell("Login"));
                                _str1 = string.Format("<input id=\"{0}\" style='width:200px;' name=\"{0}\" type=\"text\" value=\"\" />", "cswLogin");
                                connWizardContainerSb.Append(CreateTableCell(_str1));
                                connWizardContainerSb.Append("</tr>");
                                connWizardContainerSb.Append("<tr id=\"cswPasswordRow\">");
                                connWizardContainerSb.Append(CreateTableCell("Password"));
                                _str1 = string.Format("<input id=\"{0}\" style='width:200px;' name={0} type=\"password\" value=\"\" />", "cswPassword");
                                connWizardContainerSb.Append(CreateTableCell(_str1));
                                connWizardContainerSb.Append("</tr><tr>");
                                connWizardContainerSb.Append("<tr>");
                                connWizardContainerSb.Append(CreateTableCell("Options"));
                                _str1 = string.Format("<input id=\"{0}\" style='width:200px;' name={0} type=\"text\" value=\"\" />", "cswAdditionalSettings");
                                connWizardContainerSb.Append(CreateTableCell(_str1));
                                connWizardContainerSb.Append("</tr><tr>");
                                // OK passes the client id of the ConnectionString input to
                                // S_WizardOk. The button captions come from ManagedResources.
                                _str1 = string.Format("<input id=\"{0}\" type=\"button\" name=\"{0}\" value=\"{1}\" onclick='javascript:S_WizardOk(\"{3}\");' style=\"background-color:LightGray;border:1px solid DarkGray;padding:1px 8px 1px 8px;\"/>", "cswOk", ManagedResources.Instance["jsOK"], ClientID + "_ServerType", ClientID + "_ConnectionString");
                                _str1 += string.Format("<input id=\"{0}\" type=\"button\" name=\"{0}\" value=\"{1}\" onclick=\"javascript:S_WizardCancel();\" style=\"background-color:LightGray;border:1px solid DarkGray; margin-left:15px;padding:1px 8px 1px 8px;\"/>", "cswCancel", ManagedResources.Instance["jsCancel"]);
                                connWizardContainerSb.AppendFormat("<td align=\"center\" colspan=\"2\">{0}</td>", _str1);
                                connWizardContainerSb.Append("</tr>");
                                connWizardContainerSb.Append("</tbody></table></div>");
                                _tbl.Rows[_tbl.Rows.Count - 1].Cells[tabCaption != "Database" ? 4 : 1].Controls.Add(new LiteralControl(connWizardContainerSb.ToString()));
                                break;
                            }
                        // Lists every schema table and view as a checkbox, three per row, with an
                        // "All Tables & Views" toggle. Nothing is rendered when no driver is set.
                        case "VisibleDataSources":
                            {
                                var driver = AdHocContext.Driver;
                                if (driver == null) break;
                                string _html = "";
                                string _str1 = "";
                                try
                                {
                                    Table[] tables;
                                    // The schema's read lock is held only while the tables are
                                    // copied to an array. Sorting and rendering run on the copy
                                    // after the lock is released.
                                    using (driver.DatabaseSchema.ReadLockTables)
                                    {
                                        tables = driver.DatabaseSchema.Tables.AllValues.Cast<Table>().ToArray();
                                    }
                                    // Tables are sorted by name so the grid order is stable across
                                    // requests.
                                    Array.Sort(tables, new TableCompare());
                                    int cnt = 0;
                                    foreach (Table _table in tables)
                                    {
                                        if (_table != null)
                                        {
                                            bool check = false;
                                            // A table is checked when any VisibleDataSources entry
                                            // matches its Name or FullName, ignoring case. An
                                            // empty list checks nothing here, and the All toggle
                                            // covers that case instead.
                                            if (AdHocSettings.VisibleDataSources.Length != 0)
                                            {
                                                foreach (string t in AdHocSettings.VisibleDataSources)
                                                {
                                                    if ((t.ToLower() == _table.Name.ToLower()) || (t.ToLower() == _table.FullName.ToLower()))
                                                    {
                                                        check = true;
                                                        break;
                                                    }
                                                }
                                            }
                                            var disabledTable = _disabled;
                                            // With ViewsOnly on, plain tables are disabled so only
                                            // views stay selectable. This applies only when the
                                            // whole setting is not already disabled.
                                            if ((_disabled == String.Empty) && AdHocSettings.ViewsOnly && _table.Type == TableType.Table)
                                                disabledTable = "disabled";
                                            // Spaces in the table name become '+' in the checkbox
                                            // name, so "Order Details" posts as
                                            // VisibleDataSources_Order+Details. A disabled box is
                                            // never rendered checked.
                                            _str1 = string.Format("<td><input name={0} {5} type=checkbox {1} onClick = 'javascript:S_ShowTableClick(\"{3}\")' {4} isView={6}>{2}</input></td>"
                                                , "VisibleDataSources_" + _table.Name.Replace(' ', '+')
                                                , (check && disabledTable == String.Empty) ? "checked" : ""
                                                , HttpUtility.HtmlEncode(_table.Name)
                                                , ClientID
                                                , disabledTable
                                                , GenerateClassAttribute()
                                                , _table.Type == TableType.View);
                                            _html += _str1;
                                            cnt++;
                                            // A row is closed after every third checkbox. For
                                            // example, seven tables give rows of 3, 3 and 1.
                                            if (cnt % 3 == 0)
                                                _html += "</tr><tr>";
                                        }
                                    }
                                    // With no tables, _html stays empty and _cntrl stays null, so
                                    // no row is added for this setting.
                                    if (_html != "")
                                    {
                                        _html = string.Format("<table id = \"{0}_{1}\" {4} {3}><tr>{2}</tr></table>", ClientID, "VisibleDataSources", _html, _disabled, GenerateClassAttribute());
                                        // "All Tables & Views" is checked when VisibleDataSources
                                        // is empty, meaning no per-table restriction is
                                        // configured.
                                        string _str2 = string.Format("<input name={0} type=checkbox {1} {5} onClick = 'javascript:S_ShowAllTablesClick(\"{3}\")' {4}>{2}</input>", "AllTablesSelected", (AdHocSettings.VisibleDataSources.Length == 0) ? "checked" : "", "All Tables & Views", ClientID, _disabled, GenerateClassAttribute());
                                        _html = string.Format("<table {3} {4}><tr><td>{0}</td></tr><tr><td>{2}</td></tr><tr><td>{1}</td></tr></table>", _str2, _html, "<nobr>Tables & Views connected to</nobr>", _disabled, GenerateClassAttribute());
                                        _cntrl = new LiteralControl(_html);
                                    }
                                }
                                catch (Exception)
                                {
                                    // Any failure while reading or rendering the schema replaces
                                    // the grid with a red notice instead of stopping the page.
                                    _cntrl = new LiteralControl("<font color = red>Can not retrieve data sources because connection is invalid or missing</font>");
                                }

                                break;
                            }
                            
                        // Handled the same way as every other property, through AddRow.
                        case "NumChartTabs":
                            {
                                _cntrl = AddRow(_property, _likePassword, _disabled);
                                break;
                            }
                        default:
                            {
                                _cntrl = AddRow(_property, _likePassword, _disabled);
                                break;
                            }
                    }
                }
                // Generic row: cell 0 holds the label. Outside the Database tab, cells 1 to 3 hold
                // the Details, Default and C#/VB buttons, and the last cell holds the input.
                if (_cntrl != null)
                {
                    _tbl.Rows.Add(new HtmlTableRow());
                    _tbl.Rows[_tbl.Rows.Count - 1].Cells.Add(new HtmlTableCell());
                    // Most labels are the humanized property name. A setting attribute carries the
                    // raw name, and title carries the escaped description.
                    switch (_property.Name)
                    {
                        case "VisibleDataSources":
                            {
                                _tbl.Rows[_tbl.Rows.Count - 1].Cells[0].Style.Add("vertical-align", "top");
                                _tbl.Rows[_tbl.Rows.Count - 1].Cells[0].InnerHtml =
                                    $"<nobr setting='VisibleDataSources' title=\"{_descriptionEsc}\">Visible Tables<br>and Views</nobr>";
                                break;
                            }
                        case "ShowDatabaseTypes":
                            {
                                _tbl.Rows[_tbl.Rows.Count - 1].Cells[0].InnerHtml =
                                    $"<nobr setting='ShowDatabaseTypes' title=\"{_descriptionEsc}\">Show Database Field Types</nobr>";
                                break;
                            }
                        case "LicenseKey":
                            {
                                _tbl.Rows[_tbl.Rows.Count - 1].Cells[0].Style.Add("vertical-align", "top");
                                // LicenseKey uses the humanized name like the default case but
                                // aligns to the top, because its input spans several lines of
                                // buttons.
                                _tbl.Rows[_tbl.Rows.Count - 1].Cells[0].InnerHtml = string.Format("<nobr setting='LicenseKey' title =\"{1}\">{0}</nobr>", Utility.Humanize(_property.Name), _descriptionEsc);
                                break;
                            }
                        default:
                            {
                                _tbl.Rows[_tbl.Rows.Count - 1].Cells[0].InnerHtml = string.Format("<nobr setting='{2}' title =\"{1}\">{0}</nobr>", Utility.Humanize(_property.Name), _descriptionEsc, _property.Name);
                                break;
                            }
                    }

                    // A short SettingsFormat description is shown under the label in small text
                    // and parentheses.
                    if (_description != "")
                        _tbl.Rows[_tbl.Rows.Count - 1].Cells[0].InnerHtml =
                            _tbl.Rows[_tbl.Rows.Count - 1].Cells[0].InnerHtml + "<br><a style = 'Font-Size:0.8em;'>(" + _description + ")</a>";
                    // The Details button appears only when propertyDescriptionTable has a
                    // non-empty description. It shows that text as its tooltip and calls
                    // S_ShowDetails.
                    if (tabCaption != "Database")
                    {
                        _tbl.Rows[_tbl.Rows.Count - 1].Cells.Add(new HtmlTableCell());
                        if (_property.Name == "VisibleDataSources")
                            _tbl.Rows[_tbl.Rows.Count - 1].Cells[1].Style.Add("vertical-align", "top");
                        _tbl.Rows[_tbl.Rows.Count - 1].Cells[1].InnerHtml = "<nobr>";
                        if (!string.IsNullOrEmpty(_descriptionEsc))
                            _tbl.Rows[_tbl.Rows.Count - 1].Cells[1].InnerHtml += string.Format("<input style='padding:1px 8px 1px 8px;' {2} title=\"{3}\" name='Details' type=button value='{1}' onClick='javascript:S_ShowDetails(event)'></input>", ClientID, ManagedResources.Instance["Details"], GenerateClassAttribute(), _descriptionEsc);
                        _tbl.Rows[_tbl.Rows.Count - 1].Cells[1].InnerHtml += "</nobr>";
                    }
                    if (tabCaption != "Database")
                    {
                        _tbl.Rows[_tbl.Rows.Count - 1].Cells.Add(new HtmlTableCell());
                        if (_property.Name == "VisibleDataSources")
                            _tbl.Rows[_tbl.Rows.Count - 1].Cells[2].Style.Add("vertical-align", "top");
                        _tbl.Rows[_tbl.Rows.Count - 1].Cells[2].InnerHtml = "<nobr>";
                        // No Default button for the license key or the two constraint settings.
                        // The other rows call S_GetDefaultValue with the property name.
                        if (_property.Name != "LicenseKey" &&
                            _property.Name != "UserDefinedConstraints" &&
                            _property.Name != "ExistingDatabaseConstraints")
                            _tbl.Rows[_tbl.Rows.Count - 1].Cells[2].InnerHtml +=
                                string.Format(
                                    "<input style='padding:1px 8px 1px 8px;' {2} name='Default' type=button value='{3}' onClick='javascript:S_GetDefaultValue(\"{1}\",\"{0}\")'></input>"
                                    , ClientID
                                    , _property.Name
                                    , GenerateClassAttribute()
                                    , ManagedResources.Instance["Default"]);
                        _tbl.Rows[_tbl.Rows.Count - 1].Cells[2].InnerHtml += "</nobr>";
                    }

                    if (tabCaption != "Database")
                    {
                        _tbl.Rows[_tbl.Rows.Count - 1].Cells.Add(new HtmlTableCell());
                        if (_property.Name == "VisibleDataSources")
                            _tbl.Rows[_tbl.Rows.Count - 1].Cells[3].Style.Add("vertical-align", "top");
                        _tbl.Rows[_tbl.Rows.Count - 1].Cells[3].InnerHtml = "<nobr>";
                        // C# and VB example-code buttons are left out only for the two constraint
                        // settings.
                        if (_property.Name != "UserDefinedConstraints" && _property.Name != "ExistingDatabaseConstraints")
                            _tbl.Rows[_tbl.Rows.Count - 1].Cells[3].InnerHtml +=
                                string.Format(
                                    "<input style='padding:1px 8px 1px 8px;' {2} name='GenerateC' type=button value='C#' onClick='javascript:S_GenerateExampleCode(\"{1}\",\"{0}\", false)'></input>"
                                    , ClientID, _property.Name, GenerateClassAttribute());
                        if (_property.Name != "UserDefinedConstraints" && _property.Name != "ExistingDatabaseConstraints")
                            _tbl.Rows[_tbl.Rows.Count - 1].Cells[3].InnerHtml +=
                                string.Format(
                                    "<input style='padding:1px 8px 1px 8px;' {2} name='GenerateVB' type=button value='VB' onClick='javascript:S_GenerateExampleCode(\"{1}\",\"{0}\", true)'></input>"
                                    , ClientID, _property.Name, GenerateClassAttribute());
                        _tbl.Rows[_tbl.Rows.Count - 1].Cells[3].InnerHtml += "</nobr>";
                    }
                    // This last cell takes all remaining width and receives the control built
                    // above.
                    _tbl.Rows[_tbl.Rows.Count - 1].Cells.Add(new HtmlTableCell());
                    _tbl.Rows[_tbl.Rows.Count - 1].Cells[tabCaption != "Database" ? 4 : 1].Width = "100%";
                    _tbl.Rows[_tbl.Rows.Count - 1].Cells[tabCaption != "Database" ? 4 : 1].Controls.Add(_cntrl);
                }
            }
            // The settings table is added after the header notices and before the optional
            // constraints help and the logo.
            Controls.Add(_tbl);
            // On the Constraints tab, a fixed note explains the constraint syntax, using * as a
            // wildcard and a leading '-' for exceptions.
            if (tabCaption == "Constraints")
                Controls.Add(
                    new LiteralControl(
                        "Constraints can be defined either in the database, or via AdHocContext.Driver.AddConstraint() in the ConfigureSettings() method of the Global.asax, or here in the contriaints tab.<br>You may use * as a wild card for all tables or fields.  Place a negative sign before the line for exceptions to a previous rule.  Here are some examples:<br>Account.Id=*.AccountID<br>User.Id=*.OwnerId<br>-Account.Id=User2.AccountID<br>"));
            // Footer: a fixed-size logo served through the resources provider URL, wrapped in a
            // link and centred in a full-width table.
            var img = new System.Web.UI.HtmlControls.HtmlImage();
            img.Alt = "Powered By Teltera";
            img.Src = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=TelteraNewLogoBlueTRP.png";
            img.Border = 0;
            img.Width = 150;
            img.Height = 75;
            var anchor = new HtmlAnchor();
            anchor.HRef = "http://www.reports.example";
            anchor.Controls.Add(img);
            var tbl = new HtmlTable();
            tbl.Rows.Add(new HtmlTableRow());
            tbl.Rows[tbl.Rows.Count - 1].Cells.Add(new HtmlTableCell());
            tbl.Rows[tbl.Rows.Count - 1].Cells[0].Align = "center";
            tbl.Rows[tbl.Rows.Count - 1].Cells[0].Width = "100%";
            tbl.Rows[tbl.Rows.Count - 1].Cells[0].Controls.Add(anchor);
            tbl.Width = "100%";
            Controls.Add(tbl);
        }

        /// <summary>
        /// Returns the class attribute fragment with spaces on both sides so it can be dropped
        /// between other attributes. It returns an empty string when cssClass is null or empty.
        /// </summary>
        private string GenerateClassAttribute()
        {
            if (cssClass == "" || cssClass == null) return "";
            return string.Format(" class=\"{0}\" ", cssClass);
        }
    }
}
