/*
 * Builds editor markup as HTML strings wrapped in LiteralControl objects, which derived editors
 * combine into table rows. Most helpers come as layered overloads. A bare element (select, text
 * input, textarea, checkbox, radio, button, image or date field) is built first. It can then be
 * wrapped in a hidable div carrying a visibilityMode attribute, and then in a table cell, each
 * layer reading the Text of the previous one. Field names and ids are prefixed with the control's
 * ClientID, and the two report collections are loaded lazily through Utility and cached in fields.
 * During pre-render the control checks that the database schema has tables: with none, it
 * redirects admins or throws for other users; otherwise it registers styles and scripts, then
 * calls the derived class's init-script hook.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Teltera.AdHoc;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;

namespace Teltera.Web.UI
{
	/// <summary>
	/// Derived classes call the protected Create* helpers to produce their markup; INamingContainer
	/// makes this control a naming scope for the IDs of its child controls.
	/// </summary>
	abstract public class EditorBaseControl : AdHocControl, INamingContainer
	{

		/// <summary>
		/// Used in filters: list of tables which currently has selected fields (saved into session)
		/// Used in table row: list of tables which are available for selection(related to a base table)
		/// </summary>
		private ListItemCollection targetReports;

		/// <summary>
		/// Used in filters: all reports which were selected in selected fields; Dictionary: reportInfo => ReportSet (which contains this report)
		/// </summary>
		private Dictionary<ReportInfo, ReportSet> allReports;

		#region rendering for TR/TD

		/// <summary>
		/// Create TD because inside TR
		/// </summary>
		protected LiteralControl CreateTableCell(LiteralControl control) {
			// Only the Text of the given literal is copied into the cell, so any other state of
			// that control is dropped; this cell always carries the teltera-row-value class and
			// left alignment.
			return new LiteralControl(string.Format("<td class=\"teltera-row-value\" align='left'>{0}</td>", control.Text));
		}

		/// <summary>
		/// Loads both report collections in one Utility call but assigns each field only while it
		/// is still null, so a collection already given through a property setter is kept when
		/// reading the other property triggers the load.
		/// </summary>
		private void GetRepots()
		{
			Dictionary<ReportInfo, ReportSet> loadedAll;
			ListItemCollection loadedTarget;
			Utility.GetReports(out loadedAll, out loadedTarget);
			if (allReports == null)
				allReports = loadedAll;
			if (targetReports == null)
				targetReports = loadedTarget;
		}

		/// <summary>
		/// The first read calls GetRepots, and later reads return the cached collection until the
		/// setter replaces it; setting null makes the next read load again.
		/// </summary>
		public ListItemCollection TargetReports
		{
			get
			{
				if (targetReports == null)
					GetRepots();
				return targetReports;
			}
			set { targetReports = value; }
		}
		/// <summary>
		/// Follows the same lazy pattern as TargetReports; reading either property fills whichever
		/// of the two fields is still null.
		/// </summary>
		public Dictionary<ReportInfo, ReportSet> AllReports
		{
			get
			{
				if (allReports == null)
					GetRepots();
				return allReports;
			}
			set { allReports = value; }
		}
		/// <summary>
		/// Create TD because inside TR
		/// </summary>
		/// <param name="control"></param>
		/// <param name="additionalAttributes"></param>
		/// <returns></returns>
		protected LiteralControl CreateTableCell(LiteralControl control, string additionalAttributes) {
				// Unlike the one-argument overload, this cell gets no class; a null attribute
				// string becomes empty, and the attributes are inserted verbatim after align.
				return new LiteralControl(
					string.Format("<td align='left' {1}>{0}</td>", control.Text, additionalAttributes ?? ""));
		}

		/// <summary>
		/// Each optional part is dropped when blank, and the class and visibilityMode values are
		/// trimmed. Example: id "x", className " a ", visibilityMode "m" and hide true give &lt;div
		/// id="x" class="a" style="display:none;vertical-align:inherit;" visibilityMode="m"&gt;,
		/// with the content and a closing div after it. With hide false the style holds only
		/// vertical-align:inherit;.
		/// </summary>
		internal LiteralControl CreateHidableDiv(LiteralControl control, string visibilityMode, bool hide, string id = null, string className = null) {
			string idStr = string.IsNullOrWhiteSpace(id) ? string.Empty : string.Format(" id=\"{0}\"", id);
			string classStr = string.IsNullOrWhiteSpace(className) ? string.Empty : string.Format(" class=\"{0}\"", className.Trim());
			string styleStr = string.Format(" style=\"{0}vertical-align:inherit;\"", hide ? "display:none;" : "");
            string modeStr = visibilityMode == null || visibilityMode.Trim() == "" ? string.Empty : string.Format(" visibilityMode=\"{0}\"", visibilityMode.Trim());
			string content = control.Text;

			return new LiteralControl(string.Format("<div{0}{1}{2}{3}>{4}</div>", idStr, classStr, styleStr, modeStr, content));
		}

		/// <summary>
		/// Produces name="{ClientID}_{name}"; for example, ClientID ctl00_Editor and name Table
		/// give name="ctl00_Editor_Table", and the posted form value is keyed by that full name.
		/// </summary>
		protected string CreateNameAttribute(string name)
		{
			//For UI purposes inside function

			return string.Format("name=\"{0}_{1}\"", ClientID, name);
		}
		/// <summary>
		/// Applies the same ClientID prefix as the name attribute, so a field built with both has
		/// equal id and name values.
		/// </summary>
		protected string CreateIdAttribute(string name)
		{
			//For UI purposes inside function

			return string.Format("id=\"{0}_{1}\"", ClientID, name);
		}
		/// <summary>
		/// Returns an empty string for a null or empty value, so callers can pass optional handlers
		/// or tooltips without emitting empty attributes. The value is HTML-attribute-encoded only
		/// when it contains a double quote and is otherwise written as given. The result starts
		/// with a space, e.g. ' title="Sort"'.
		/// </summary>
		public string CreateAttribute(string attributeName, string attributeValue)
		{
			if (string.IsNullOrEmpty(attributeValue))
				return "";
			return string.Format(" {0}=\"{1}\"", attributeName,
				(attributeValue.Contains("\"") ? HttpUtility.HtmlAttributeEncode(attributeValue) : attributeValue));
		}

		/// <summary>
		/// Integer width rule: -1 means full width (width:100%), any other value of zero or below
		/// emits nothing, and a positive value is in pixels, so 150 gives style="width:150px".
		/// </summary>
		private static string CreateWidthAttribute(int width)
		{
			//For UI purposes inside function

			if (width == -1)
			{
				return " style=\"width:100%\"";
			}
			if (width <= 0)
				return "";
			return string.Format(" style=\"width:{0}px\"", width);
		}

		/// <summary>
		/// Unit width rule: Unit.Pixel(-1) is the full-width marker and an empty Unit emits
		/// nothing. Anything else is written with the Unit's own text form, so Unit.Percentage(50)
		/// gives width:50% and Unit.Pixel(120) gives width:120px.
		/// </summary>
		internal string CreateWidthAttribute(Unit width)
		{
			//For UI purposes inside function

			if (width == Unit.Pixel(-1))
			{
				return " style=\"width:100%\"";
			}
			if (width.IsEmpty)
				return "";
			return string.Format(" style=\"width:{0}\"", width);
		}

		/// <summary>
		/// Puts additionalStyle before the width inside one style attribute, so the caller's text
		/// needs a trailing semicolon to stay apart from width. For example, "color:red;" with
		/// Unit.Pixel(80) gives style="color:red;width:80px". A style attribute is emitted even
		/// when the width is empty.
		/// </summary>
		internal string CreateWidthAttributeWithStyle(Unit width, string additionalStyle) {
			//For UI purposes inside function

			if (width == Unit.Pixel(-1)) 
			{
				return " style=\"" + additionalStyle + "width:100%\"";
			}
			if (width.IsEmpty)
				return "style=\"" + additionalStyle + "\"";

			return string.Format(" style=\"" + additionalStyle + "width:{0}\"", width);
		}

		/// <summary>
		/// Joins every key of the collection as key:value; pairs, so color=red and width=5px give
		/// "color:red;width:5px;"; a null collection yields an empty string.
		/// </summary>
		private string CreateStyleAttributes(NameValueCollection styleAttributes) {
			//For UI purposes inside function

			string result = "";
			if (styleAttributes != null)
			{
				foreach (string key in styleAttributes)
					result += key + ":" + styleAttributes[key] + ";";
			}
			return result;
		}

		/// <summary>
		/// Builds a select with exactly one pre-selected option, whose value is the encoded current
		/// value (or ... when encoding yields null) and whose label is text. The format slots are
		/// out of order: slot 3 is the option value, slot 4 the optional id, slot 6 the label and
		/// slot 7 the extra attributes.
		/// </summary>
		protected LiteralControl CreateSelect(string name, int width, string value, string onchange, string onclick,
											  string text, string additionalAttributes, bool generateId) {
			return new LiteralControl(
											   string.Format(
											   "<select align='left' {0} {1} {2} {4} {5} {7}><option value=\"{3}\" selected>{6}</option></select>",
											   CreateNameAttribute(name), CreateWidthAttribute(width), CreateAttribute("onchange", onchange),
											   StringToolkit.XssHtmlEncode(value) ?? "...", generateId ? CreateIdAttribute(name) : "",
											   CreateAttribute("onclick", onclick), text, additionalAttributes)
										);
		}
		/// <summary>
		/// The int-width overloads below each fill in one more default: empty extra attributes,
		/// then the label Loading ..., then no onclick, then no id attribute.
		/// </summary>
		protected LiteralControl CreateSelect(string name, int width, string value, string onchange, string onclick, string text, bool generateId)
		{
			return CreateSelect(name, width, value, onchange, onclick, text, "", generateId);
		}
		protected LiteralControl CreateSelect(string name, int width, string value, string onchange, string onclick, bool generateId)
		{
			return CreateSelect(name, width, value, onchange, onclick, "Loading ...", generateId);
		}
		protected LiteralControl CreateSelect(string name, int width, string value, string onchange, bool generateId)
		{
			return CreateSelect(name, width, value, onchange, null, generateId);
		}
		protected LiteralControl CreateSelect(string name, int width, string value, string onchange) {
			return CreateSelect(name, width, value, onchange, false);
		}
		/// <summary>
		/// The Unit-width chain passes empty attributes and then a null Hashtable, which renders
		/// the Loading placeholder instead of a real option list.
		/// </summary>
		protected LiteralControl CreateSelect(string name, Unit width, string value, string onchange) {
			return CreateSelect(name, width, value, onchange, "");
		}
		protected LiteralControl CreateSelect(string name, Unit width, string value, string onchange, string attributes) {
			return CreateSelect(name, width, value, onchange, attributes, (Hashtable)null);
		}
		protected LiteralControl CreateSelect(string name, Unit width, string value, string onchange, string attributes, ListItemCollection content) {
			return CreateSelect(name, width, value, onchange, attributes, content, false);
		}
		/// <summary>
		/// Puts a flat item list under the empty group key, so the Hashtable overload renders it
		/// without an optgroup; a null list stays null and renders the Loading placeholder.
		/// </summary>
		protected LiteralControl CreateSelect(string name, Unit width, string value, string onchange, string attributes, ListItemCollection content, bool generateId) {
			Hashtable contentData = null;
			if (content != null)
			{
				contentData = new Hashtable();
				contentData.Add("", content);
			}
			return CreateSelect(name, width, value, onchange, attributes, contentData, generateId);
		}
		protected LiteralControl CreateSelect(string name, Unit width, string value, string onchange, string attributes, Hashtable content) {
			return CreateSelect(name, width, value, onchange, attributes, content, false);
		}
		/// <summary>
		/// Renders a select from a Hashtable that maps group names to ListItemCollection values;
		/// items are written group by group, and each non-empty group key opens an optgroup.
		/// </summary>
		protected LiteralControl CreateSelect(string name, Unit width, string value, string onchange, string attributes, Hashtable content, bool generateId) {
			string optionList;
			// content equal to null means that page is just loaded and content data is not loaded yet
			if (content == null)
			{
				// With null content the select holds a single selected option that carries the
				// encoded current value under the label Loading ..., so a post still returns the
				// current value.
				optionList = string.Format("<option value=\"{0}\" selected>Loading ...</option>",
							   StringToolkit.HttpUtilityHtmlEncode(value) ?? "...");
			}
			else
			{
                // For these four names the current value is lowercased here, and each item value
                // is lowercased below, so selection matching ignores case for these selects only;
                // the emitted option value keeps the item's original case.
                if (name == "Table" || name == "Column" || name == "RightTable" || name == "RightColumn")
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        value = value.ToLower();
                    }
                }
                var optionListBuilder = new StringBuilder();
				// Group keys are cast to string and sorted, so the empty key of a flat list comes
				// first and named groups follow in sorted order; a key that is not a string makes
				// the cast throw.
				var groups = content.Keys.Cast<string>().ToArray();
				Array.Sort(groups);
				// A comma-separated value is split into several selections, and the whole value is
				// also kept as a candidate, so an item whose own value contains commas can still
				// match. Example: "a,b" gives the candidates a, b and a,b, while "a" gives just a.
				// A null value selects nothing.
				var selected = (value == null ? new string[0] : value.Split(','))
							   .ToList();
				if (!string.IsNullOrEmpty(value)) {
					if (!selected.Contains(value))
						selected.Add(value);
				}
				foreach (string group in groups)
				{
					if (group != "") 
					{
						// That one group key is shown under the localized ManagedResources text
						// for js_calcFields instead of its raw key; every other key is used
						// directly as the label.
						string label = group == "zzz@CalcFilerValues" ? ManagedResources.Instance["js_calcFields"] : group;
						optionListBuilder.AppendFormat("<optgroup label=\"{0}\">", label);
					}
					foreach (ListItem item in (ListItemCollection)content[group])
					{
						var attributesBuilder = new StringBuilder();
						// Every non-empty item attribute is copied onto the option, the encoded
						// marker included.
						foreach (string key in item.Attributes.Keys) {
							string attributeValue = item.Attributes[key];
							if (!string.IsNullOrEmpty(attributeValue))
								attributesBuilder.AppendFormat("{0}=\"{1}\" ", key, attributeValue);
						}
						string itemValue = item.Value;
                        if (name == "Table" || name == "Column" || name == "RightTable" || name == "RightColumn")
                        {
                            if (!string.IsNullOrEmpty(itemValue))
                            {
                                itemValue = itemValue.ToLower();
                            }
                        }
						// Selection checks both the raw item value (lowercased for the four names)
						// and its HTML-encoded form, so a current value that was stored already
						// encoded still selects the item.
						string htmlEncodedValue = StringToolkit.HttpUtilityHtmlEncode(itemValue);
						string disabled = item.Enabled ? "" : " disabled";
						// When the item's encoded attribute is 1, item.Value is treated as already
						// encoded and written as is; otherwise it is encoded here. Items with
						// Enabled false get the disabled flag, and item.Text goes in as the label.
						optionListBuilder.AppendFormat("<option value=\"{0}\" {1} {3} {4}>{2}</option>", 
													   item.Attributes["encoded"] == "1" ? item.Value : StringToolkit.HttpUtilityHtmlEncode(item.Value),
													   selected.Contains(itemValue) || selected.Contains(htmlEncodedValue) ? "selected" : "", item.Text, attributesBuilder, disabled);
					}
					if (group != "" && group != "zzz@CalcFilerValues")
						optionListBuilder.AppendFormat("</optgroup>");
				}
				optionList = optionListBuilder.ToString();
			}

			// The optional id is ClientID, an underscore and name, which matches
			// CreateIdAttribute's value, and the extra attributes are appended verbatim at the
			// end.
			return new LiteralControl(
											   string.Format(
											   "<select align='left' {0}{1}{2}{4} {5}>{3}</select>",
											   CreateNameAttribute(name), CreateWidthAttribute(width),
											   (onchange == null ? "" : CreateAttribute("onchange", onchange)), optionList, 
											   generateId ? CreateAttribute("id", ClientID+"_"+name) : "", attributes)
										);
		}

		/// <summary>
		/// The cell variants wrap the select in a teltera-row-value cell; this int-width one goes
		/// through the single-option overload.
		/// </summary>
		protected LiteralControl CreateSelectCell(string name, int width, string value, string onchange) {
			return CreateTableCell(CreateSelect(name, width, value, onchange));
		}
		protected LiteralControl CreateSelectCell(string name, Unit width, string value, string onchange) {
			return CreateTableCell(CreateSelect(name, width, value, onchange));
		}
		protected LiteralControl CreateSelectCell(string name, Unit width, string value, string onchange, string attributes) {
			return CreateTableCell(CreateSelect(name, width, value, onchange, attributes));
		}
		/// <summary>
		/// A true flag is passed on as the extra select attribute disabled=true.
		/// </summary>
		protected LiteralControl CreateSelectCell(string name, Unit width, string value, string onchange, bool disabled) {
			return CreateTableCell(CreateSelect(name, width, value, onchange, disabled ? "disabled=true" : ""));
		}
		/// <summary>
		/// The overloads that take content force an id onto the select, which the plain Unit-width
		/// path does not.
		/// </summary>
		protected LiteralControl CreateSelectCell(string name, Unit width, string value, string onchange, string attributes,
		                                          ListItemCollection content) {
												  return CreateTableCell(CreateSelect(name, width, value, onchange, attributes, content, true));
		}
		protected LiteralControl CreateSelectCell(string name, Unit width, string value, string onchange,
		                                          string attributes, Hashtable content) {
												  return CreateTableCell(CreateSelect(name, width, value, onchange, attributes, content, true));
		}
		protected LiteralControl CreateSelectCell(string name, Unit width, string value, string onchange,
												  string attributes, Hashtable content, string cellAttributes) {
												  // Uses the two-argument cell builder, so the cell
												  // gets cellAttributes but no class.
												  return CreateTableCell(CreateSelect(name, width, value, onchange, attributes, content, true), cellAttributes);
		}

		/// <summary>
		/// The hidable variants put the select in a div with no id or class; only the overload that
		/// takes className sets a class on that div.
		/// </summary>
		protected LiteralControl CreateHidableSelect(string name, int width, string value, string visibilityMode, string onchange, bool hide) {
			return CreateHidableDiv(CreateSelect(name, width, value, onchange), visibilityMode, hide);
		}
		protected LiteralControl CreateHidableSelect(string name, Unit width, string value, string visibilityMode, string onchange, bool hide)
		{
            return CreateHidableDiv(CreateSelect(name, width, value, onchange), visibilityMode, hide);
		}
		protected LiteralControl CreateHidableSelect(string name, string className, Unit width, string value, string visibilityMode, string onchange, bool hide, Hashtable content, string attributes)
		{
			return CreateHidableDiv(CreateSelect(name, width, value, onchange, attributes, content), visibilityMode, hide, null, className);
		}
		protected LiteralControl CreateHidableSelect(string name, Unit width, string value, string visibilityMode, string onchange, bool hide, Hashtable content)
		{
			return CreateHidableSelect(name, null, width, value, visibilityMode, onchange, hide, content, "");
		}

		protected LiteralControl CreateHidableSelectCell(string name, int width, string value, string visibilityMode, string onchange, bool hide)
		{

            return CreateTableCell(CreateHidableSelect(name, width, value, visibilityMode, onchange, hide));
		}
		protected LiteralControl CreateHidableSelectCell(string name, Unit width, string value, string visibilityMode, string onchange, bool hide)
		{
            return CreateTableCell(CreateHidableSelect(name, width, value, visibilityMode, onchange, hide));
		}
		protected LiteralControl CreateHidableSelectCell(string name, Unit width, string value, string visibilityMode, string onchange, bool hide, Hashtable content, string attributes)
		{
			return CreateTableCell(CreateHidableSelect(name, null, width, value, visibilityMode, onchange, hide, content, attributes));
		}
		protected LiteralControl CreateHidableSelectCell(string name, Unit width, string value, string visibilityMode, string onchange, bool hide, Hashtable content)
		{
			return CreateTableCell(CreateHidableSelect(name, width, value, visibilityMode, onchange, hide, content));
		}
		/// <summary>
		/// Wraps the flat list the same way as the ListItemCollection select overload: items go
		/// under the empty key, so no optgroup is written, and null keeps the Loading placeholder.
		/// </summary>
		protected LiteralControl CreateHidableSelectCell(string name, Unit width, string value, string visibilityMode, string onchange, bool hide, ListItemCollection content)
		{
			Hashtable data = null;
			if (content != null)
			{
				data = new Hashtable();
				data.Add("", content);
			}

			return CreateTableCell(CreateHidableSelect(name, width, value, visibilityMode, onchange, hide, data));
		}

		/// <summary>
		/// Builds a text input with no id unless the attributes collection supplies one. The value
		/// is XSS-encoded, or left empty when encoding yields null. Each entry of the collection
		/// becomes an attribute through CreateAttribute, so entries with null values vanish.
		/// </summary>
		protected LiteralControl CreateEdit(string name, Unit width, string value, NameValueCollection attributes)
		{
			return new LiteralControl(string.Format("<input {0} type=\"text\" value=\"{1}\" {2} {3}/>",
											   CreateNameAttribute(name), StringToolkit.XssHtmlEncode(value) ?? "", CreateWidthAttribute(width),
											   CreateAttributes(attributes)));
		}
		/// <summary>
		/// The int width becomes Unit.Pixel(width), so -1 still gives 100% but 0 gives width:0px,
		/// because a pixel Unit is never empty; this differs from the int rule in
		/// CreateWidthAttribute. A null onchange is omitted.
		/// </summary>
		protected LiteralControl CreateEdit(string name, int width, string value, string onchange = null) {
			var attributes = new NameValueCollection {{"onchange", onchange}};
			return CreateEdit(name, Unit.Pixel(width), value, attributes);
		}
		protected LiteralControl CreateEdit(string name, Unit width, string value, string onchange)
		{
			var attributes = new NameValueCollection { { "onchange", onchange } };
			return CreateEdit(name, width, value, attributes);
		}
		/// <summary>
		/// Passing id through the collection yields an id attribute only when id is non-empty.
		/// </summary>
		protected LiteralControl CreateEdit(string name, Unit width, string value, string onchange, string id) {
			var attributes = new NameValueCollection {{"onchange", onchange}, {"id", id}};
			return CreateEdit(name, width, value, attributes);
		}
        /// <summary>
        /// The textarea always gets matching name and id, and its inline style turns off resizing
        /// and scrollbars. additionalStyle comes before the width part, the width follows the Unit
        /// rule with Pixel(-1) meaning 100%, and onchange is written only when non-empty.
        /// </summary>
        protected LiteralControl CreateTextArea(string name, Unit width, string value, string onchange, string additionalStyle, int rows, int cols)
        {
            string w;
            if (width == Unit.Pixel(-1))
                w = "width:100%;";
            else
                w = !width.IsEmpty ? string.Format("width:{0};", width) : "";
            string style = "style=\"resize:none; overflow:hidden;overflow-y:hidden;overflow-x:hidden;" + additionalStyle + w + "\"";

            return new LiteralControl(string.Format("<textarea {0} {4} rows={5} cols={6} {1} {3}>{2}</textarea>", 
                                               CreateNameAttribute(name), style, StringToolkit.XssHtmlEncode(value) ?? "", 
                                               CreateAttribute("onchange", onchange), CreateIdAttribute(name), rows, cols));
        }
		/// <summary>
		/// Unlike CreateEdit, this input always gets an id, and width and additionalStyle share one
		/// style attribute built by CreateWidthAttributeWithStyle.
		/// </summary>
		protected LiteralControl CreateEditWithStyle(string name, Unit width, string value, NameValueCollection attributes, string additionalStyle) {
			return new LiteralControl(string.Format("<input {0} {1} type=\"text\" value=\"{2}\" {3} {4}/>",
											   CreateIdAttribute(name), CreateNameAttribute(name), StringToolkit.XssHtmlEncode(value) ?? "", CreateWidthAttributeWithStyle(width, additionalStyle),
											   CreateAttributes(attributes)));
		}
		protected LiteralControl CreateEditWithStyle(string name, Unit width, string value, string onchange, string additionalStyle) {
			var attributes = new NameValueCollection { { "onchange", onchange } };
			return CreateEditWithStyle(name, width, value, attributes, additionalStyle);
		}
		/// <summary>
		/// Get returns all values of a key joined by commas, so a key added twice gives one
		/// attribute holding both values.
		/// </summary>
		private string CreateAttributes(NameValueCollection attributes) {
			var result = new StringBuilder();
			foreach (string key in attributes.Keys) {
				result.Append(CreateAttribute(key, attributes.Get(key)));
			}
			return result.ToString();
		}
		protected LiteralControl CreateEditCell(string name, int width, string value, string onchange) {
			return CreateTableCell(CreateEdit(name, width, value, onchange));
		}
		protected LiteralControl CreateEditCell(string name, Unit width, string value, string onchange) {
			return CreateTableCell(CreateEdit(name, width, value, onchange));
		}
        protected LiteralControl CreateEditCell(string name, Unit width, string value, NameValueCollection attributes, string additionlaStyle)
        {
            return CreateTableCell(CreateEditWithStyle(name, width, value, attributes, additionlaStyle));
        }
		protected LiteralControl CreateEditCell(string name, Unit width, string value, NameValueCollection attributes) {
			return CreateTableCell(CreateEdit(name, width, value, attributes));
		}

		protected LiteralControl CreateHidableEdit(string name, int width, string value, string visibilityMode, string onchange, bool hide) {
			return CreateHidableDiv(CreateEdit(name, width, value, onchange), visibilityMode, hide);
		}
		/// <summary>
		/// When the caller's collection has no onchange it is written into that collection, so the
		/// collection is changed after the call; an onchange already present wins over the
		/// argument. new Unit(width) creates a pixel Unit.
		/// </summary>
		protected LiteralControl CreateHidableEdit(string name, int width, string value, string visibilityMode, string onchange, bool hide, NameValueCollection attributes)
		{
			if (attributes["onchange"] == null)
				attributes["onchange"] = onchange;
			return CreateHidableDiv(CreateEdit(name, new Unit(width), value, attributes), visibilityMode, hide);
		}
		protected LiteralControl CreateHidableEdit(string name, Unit width, string value, string visibilityMode, string onchange, bool hide)
		{
			return CreateHidableDiv(CreateEdit(name, width, value, onchange), visibilityMode, hide);
		}
		protected LiteralControl CreateHidableEdit(string name, Unit width, string value, string visibilityMode, string onchange, bool hide, string id)
		{
			return CreateHidableDiv(CreateEdit(name, width, value, onchange, id), visibilityMode, hide);
		}
		internal LiteralControl CreateHidableEditWithStyle(string name, string className, Unit width, string value, string visibilityMode, string onchange, bool hide, string additionalStyle) {
			return CreateHidableDiv(CreateEditWithStyle(name, width, value, onchange, additionalStyle), visibilityMode, hide, null, className);
		}
		internal LiteralControl CreateHidableTextArea(string name, string className, Unit width, string value, string visibilityMode, string onchange, bool hide, string additionalStyle, int rows, int cols) {
			return CreateHidableDiv(CreateTextArea(name, width, value, onchange, additionalStyle, rows, cols), visibilityMode, hide, null, className);
		}
		/// <summary>
		/// The button gets no tooltip, and style is passed on as given; only a null style falls
		/// back to the gray default in CreateButton.
		/// </summary>
		protected LiteralControl CreateHidableButton(string name, string className, string text, string visibilityMode, string onclick, bool hide, string style) {
			return CreateHidableDiv(CreateButton(name, text, "", onclick, style), visibilityMode, hide, null, className);
		}
		protected LiteralControl CreateHidableEditCell(string name, int width, string value, string visibilityMode, string onchange, bool hide) {
			return CreateTableCell(CreateHidableEdit(name, width, value, visibilityMode, onchange, hide));
		}
		protected LiteralControl CreateHidableEditCell(string name, int width, string value, string visibilityMode, string onchange, bool hide, NameValueCollection attributes)
		{
			return CreateTableCell(CreateHidableEdit(name, width, value, visibilityMode, onchange, hide, attributes));
		}

		protected LiteralControl CreateTextAreaEditCell(string name, Unit width, string value, NameValueCollection attributes, int rows, int cols)
		{
            return CreateTableCell(CreateTextArea(name, width, value, attributes, rows, cols));
		}

        protected LiteralControl CreateTextAreaEditCell(string name, Unit width, string value, int rows, int cols)
        {
            return CreateTableCell(CreateTextArea(name, width, value, rows, cols));
        }

        /// <summary>
        /// This variant has no onchange, and an empty string fills slot 3.
        /// </summary>
        protected LiteralControl CreateTextArea(string name, Unit width, string value, int rows, int cols)
        {
            string w;
            if (width == Unit.Pixel(-1))
                w = "width:100%;";
            else
                w = !width.IsEmpty ? string.Format("width:{0};", width) : "";

            string htmlEncodedValue = StringToolkit.XssHtmlEncode(value) ?? "";
            string style = "style=\"resize:none; overflow:hidden;overflow-y:hidden;overflow-x:hidden;" + w + "\"";

            return new LiteralControl(string.Format("<textarea {0} {4} rows={5} cols={6} {1} {3}>{2}</textarea>",
                                               CreateNameAttribute(name), style, htmlEncodedValue, "", CreateIdAttribute(name), rows, cols));
        }

        /// <summary>
        /// In this variant the whole attribute collection fills slot 3, and no additionalStyle is
        /// taken.
        /// </summary>
        protected LiteralControl CreateTextArea(string name, Unit width, string value, NameValueCollection attributes, int rows, int cols)
        {
            string w;
            if (width == Unit.Pixel(-1))
                w = "width:100%;";
            else
                w = !width.IsEmpty ? string.Format("width:{0};", width) : "";

            string htmlEncodedValue = StringToolkit.XssHtmlEncode(value) ?? "";
            string style = "style=\"resize:none; overflow:hidden;overflow-y:hidden;overflow-x:hidden;" + w + "\"";

            return new LiteralControl(string.Format("<textarea {0} {4} rows={5} cols={6} {1} {3}>{2}</textarea>",
                                               CreateNameAttribute(name), style, htmlEncodedValue, CreateAttributes(attributes), CreateIdAttribute(name), rows, cols));
        }

		/// <summary>
		/// Create TD because inside TR
		/// </summary>
		protected Control CreateTextCell(string text) {
			// The cell tag defaults to td, with no tooltip, no centring, no onclick and no extra
			// attributes.
			return CreateTextCell(text, "td");
		}
		private LiteralControl CreateTextCell(string text, string tagName) {
			return CreateTextCell(text, tagName, "");
		}
		private LiteralControl CreateTextCell(string text, string tagName, string tooltip) {
			return CreateTextCell(text, tagName, tooltip, false);
		}
		private LiteralControl CreateTextCell(string text, string tagName, string tooltip, bool centred) {
			return CreateTextCell(text, tagName, tooltip, centred, null);
		}

		protected LiteralControl CreateTextCell(string text, string tagName, string tooltip, bool centred, string onclick) {
			return CreateTextCell(text, tagName, tooltip, centred, onclick, "");
		}

		/// <summary>
		/// A null text is shown as ...; the text is inserted as markup, which lets the header
		/// helpers pass in a styled span. Centring adds an inline text-align:center style.
		/// </summary>
		protected LiteralControl CreateTextCell(string text, string tagName, string tooltip, bool centred, string onclick, string additionalAttributes) {
			return new LiteralControl(
											   string.Format(
											   "<{1} {2} {3} {4} {5}>{0}</{1}>",
											   text ?? "...", tagName, CreateAttribute("title", tooltip),
												 centred ? CreateAttribute("style", "text-align:center") : "", CreateAttribute("onclick", onclick), additionalAttributes)
										);
		}

		// Cell with style for header
		protected LiteralControl CreateHeaderCellTh(string text)
		{
			// The th variants build the td markup and then replace every <td and </td> in the
			// whole string, including any within the text, which turns the cell into a th.
			LiteralControl newControl = CreateHeaderCell(text);
			newControl.Text = newControl.Text.Replace("<td", "<th").Replace("</td>", "</th>");
			return newControl;
		}
		/// <summary>
		/// Create TD because inside TR
		/// </summary>
		protected LiteralControl CreateHeaderCell(string text) {
			return CreateHeaderCell(text, true);
		}
		protected LiteralControl CreateHeaderCellTh(string text, bool visible)
		{
			LiteralControl newControl = CreateHeaderCell(text, visible);
			newControl.Text = newControl.Text.Replace("<td", "<th").Replace("</td>", "</th>");
			return newControl;
		}
        /// <summary>
	    /// Create TD because inside TR
	    /// </summary>
        protected LiteralControl CreateHeaderCell(string text, bool visible) {
			return CreateHeaderCell(text, visible, false);
		}
		protected LiteralControl CreateHeaderCellTh(string text, string tooltip)
		{
			LiteralControl newControl = CreateHeaderCell(text, tooltip, true, false, null);
			newControl.Text = newControl.Text.Replace("<td", "<th").Replace("</td>", "</th>");
			return newControl;
		}
        /// <summary>
        /// Create TD because inside TR
        /// </summary>
		protected LiteralControl CreateHeaderCell(string text, string tooltip) {
			return CreateHeaderCell(text, tooltip, true, false, null);
		}
        /// <summary>
        /// Create TD because inside TR
        /// </summary>
		protected LiteralControl CreateHeaderCell(string text, bool visible, bool centred) {
			return CreateHeaderCell(text, "", visible, centred, null);
		}
		protected LiteralControl CreateHeaderCellTh(string text, bool visible, string visibilityMode)
		{
			LiteralControl newControl = CreateHeaderCell(text, "", visible, false, visibilityMode);
			newControl.Text = newControl.Text.Replace("<td", "<th").Replace("</td>", "</th>");
			return newControl;
		}
        /// <summary>
        /// Create TD because inside TR
        /// </summary>
        protected LiteralControl CreateHeaderCell(string text, bool visible, string visibilityMode) {
            return CreateHeaderCell(text, "", visible, false, visibilityMode);
	    }
        /// <summary>
        /// Create TD because inside TR
        /// </summary>
		protected LiteralControl CreateHeaderCell(string text, string tooltip, bool visible, bool centred) {
			return CreateHeaderCell(text, tooltip, visible, centred, null);
		}
		protected LiteralControl CreateHeaderCellTh(string text, string tooltip, bool visible, bool centred, string visibiltyMode, string additionalStyleAttributes)
		{
			LiteralControl newControl = CreateHeaderCell(text, tooltip, visible, centred, visibiltyMode, additionalStyleAttributes, "");
			newControl.Text = newControl.Text.Replace("<td", "<th").Replace("</td>", "</th>");
			return newControl;
		}
		/// <summary>
		/// Builds its own span instead of calling CreateHeaderCell: the attributes go onto the cell
		/// and no iz-label class is added, whereas the td header puts the extra attributes on the
		/// span.
		/// </summary>
		protected LiteralControl CreateHeaderCellTh(string text, string tooltip, bool visible, bool centred, string visibiltyMode, string additionalStyleAttributes, string attributes)
		{
			string visibilityStr = "";
			if (!visible)
                visibilityStr = "display:none;";

            string visibilityMode = string.IsNullOrEmpty(visibiltyMode) ? "" : " visibilityMode='" + visibiltyMode + "'";
            LiteralControl r = CreateTextCell("<SPAN style='" + visibilityStr + AdHocSettings.HeaderStyle + ";" + additionalStyleAttributes + "'" + visibilityMode + ">" + text + "</SPAN>", "td", tooltip, centred, "", attributes);
			r.Text = r.Text.Replace("<td", "<th").Replace("</td>", "</th>");
			return r;
		}
		protected LiteralControl CreateHeaderCell(string text, string tooltip, bool visible, bool centred, string visibiltyMode, string additionalStyleAttributes)
		{
			return CreateHeaderCell(text, tooltip, visible, centred, visibiltyMode, additionalStyleAttributes, "");
		}
		/// <summary>
		/// The span's style joins display:none; when hidden, AdHocSettings.HeaderStyle, a semicolon
		/// and the extra style, and visibilityMode becomes an attribute when non-empty. Example:
		/// hidden with extra style color:red gives style='display:none;' followed by HeaderStyle
		/// and ';color:red'. The cell itself gets the iz-label class.
		/// </summary>
		protected LiteralControl CreateHeaderCell(string text, string tooltip, bool visible, bool centred, string visibiltyMode, string additionalStyleAttributes, string additionalAttributes)
		{
			string visibilityStr = "";
			if (!visible)
				visibilityStr = "display:none;";

			string visibilityMode = string.IsNullOrEmpty(visibiltyMode) ? "" : " visibilityMode='" + visibiltyMode + "'";
			LiteralControl r = CreateTextCell("<SPAN style='" + visibilityStr + AdHocSettings.HeaderStyle + ";" + additionalStyleAttributes + "'" + visibilityMode + additionalAttributes + ">" + text + "</SPAN>", "td", tooltip, centred,  "", "class=\"iz-label\"");
			return r;
		}

		/// <summary>
		/// Create TD because inside TR
		/// </summary>
		protected LiteralControl CreateHeaderCell(string text, string tooltip, bool visible, bool centred, string visibiltyMode) {
			return CreateHeaderCell(text, tooltip, visible, centred, visibiltyMode, "");
		}
		/// <summary>
		/// Wraps raw text in a hidable div; hide defaults to false.
		/// </summary>
		protected LiteralControl CreateHidableText(string text, string visibilityMode, bool hide = false)
		{
            return CreateHidableDiv(new LiteralControl(text), visibilityMode, hide);
		}
		/// <summary>
		/// Create TD because inside TR
		/// </summary>
		protected LiteralControl CreateHidableTextCell(string text, string visibilityMode, bool hide = false) {
			return CreateTableCell(CreateHidableText(text, visibilityMode, hide));
		}

		protected LiteralControl CreateCheckbox(string name, bool chckd, string onclick) {
			return CreateCheckbox(name, chckd, onclick, "");
		}
		protected LiteralControl CreateCheckbox(string name, bool chckd, string onclick, string tooltip) {
			return CreateCheckbox(name, chckd, onclick, tooltip, false);
		}
		protected LiteralControl CreateCheckbox(string name, bool chckd, string onclick, string tooltip, bool disabled) {
			return CreateCheckbox(name, chckd, onclick, tooltip, disabled, "");
		}

		/// <summary>
		/// The checked flag writes checked, the disabled flag writes disabled=true, and the
		/// attributes are appended last, verbatim.
		/// </summary>
		protected LiteralControl CreateCheckbox(string name, bool chckd, string onclick, string tooltip, bool disabled, string attributes) {
			return
				new LiteralControl(string.Format(
							"<input {0} type=\"checkbox\" {1} {2} {3} {4} {5}/>",
							CreateNameAttribute(name), chckd ? "checked" : "", CreateAttribute("onclick", onclick), CreateAttribute("title", tooltip), 
							disabled ? "disabled=true" : "", attributes)
							);
		}

		protected LiteralControl CreateCheckboxCell(string name, bool chckd, string onclick) {
			return CreateTableCell(CreateCheckbox(name, chckd, onclick));
		}
		protected LiteralControl CreateCheckboxCell(string name, bool chckd, string onclick, string tooltip) {
			return CreateTableCell(CreateCheckbox(name, chckd, onclick, tooltip));
		}
		protected LiteralControl CreateCheckboxCell(string name, bool chckd, string onclick, string tooltip, bool disabled) {
			return CreateTableCell(CreateCheckbox(name, chckd, onclick, tooltip, disabled));
		}

        protected LiteralControl CreateHidableCheckbox(string name, bool chckd, string visibilityMode, string onclick, bool hide = false)
        {
            return CreateHidableDiv(CreateCheckbox(name, chckd, onclick), visibilityMode, hide);
        }
        protected LiteralControl CreateHidableCheckboxCell(string name, bool chckd, string visibilityMode, string onclick, bool hide)
        {
            return CreateTableCell(CreateHidableCheckbox(name, chckd, visibilityMode, onclick, hide));
        }

		/// <summary>
		/// The name gets the ClientID prefix, so radios built with the same name form one group;
		/// the value is written in single quotes as given.
		/// </summary>
		protected LiteralControl CreateRadioButton(string name, string value, bool chckd, string onclick) {
			return new LiteralControl(string.Format("<input {0} type=\"radio\" {1}{2} value='{3}'/>", CreateNameAttribute(name), chckd ? "checked" : "", CreateAttribute("onclick", onclick), value));
		}

		protected LiteralControl CreateRadioButtonCell(string name, string value, bool chckd, string onclick) {
			return CreateTableCell(CreateRadioButton(name, value, chckd, onclick));
		}

		/// <summary>
		/// Unlike the other helpers, the name is used as given for both name and id, with no
		/// ClientID prefix, and the result is already wrapped in a cell.
		/// </summary>
		protected LiteralControl CreateLabel(string name, string text) {
			return CreateTableCell(new LiteralControl(string.Format("<div name='{0}' id='{0}'>{1}</div>", name, text)));
		}

		/// <summary>
		/// Only a null style uses the gray default; an empty string gives an empty style attribute.
		/// The value, title and onclick attributes are omitted when empty.
		/// </summary>
		protected LiteralControl CreateButton(string name, string text, string tooltip, string onclick, string style = null) {
			string defaultStyle = "background-color:LightGray;border:1px solid DarkGray;";
			string styleStr = String.Format("style=\"{0}\"", style ?? defaultStyle);

			return new LiteralControl(string.Format("<input {0} type=\"button\" class=\"iz-button\" {1}{2}{3}{4} />", 
				CreateNameAttribute(name), CreateAttribute("value", text), CreateAttribute("title", tooltip), CreateAttribute("onclick", onclick), styleStr));
		}

		protected LiteralControl CreateButtonCell(string name, string text, string tooltip, string onclick) {
			return CreateTableCell(CreateButton(name, text, tooltip, onclick));
		}

		/// <summary>
		/// A null url falls back to a button whose caption is alt. The style always starts with
		/// cursor:pointer; and ends with a semicolon, so style "" gives cursor:pointer;;.
		/// </summary>
		protected LiteralControl CreateImg(string name, string url, string alt, string tooltip, string onclick, string style)
		{
            //For UI purposes inside function

			if (url == null)
			{
				return CreateButton(name, alt, tooltip, onclick);
			}
			return new LiteralControl(string.Format(
											   "<img {0} border=0 {1}{2}{3} {5} {4}/>",
											   CreateNameAttribute(name), CreateAttribute("src", url), CreateAttribute("alt", alt), 
											   CreateAttribute("title", tooltip), CreateAttribute("onclick", onclick), CreateAttribute("style", "cursor:pointer;"+ style + ";"))
										);
		}
		protected LiteralControl CreateImg(string name, string url, string alt, string tooltip, string onclick) {
			return CreateImg(name, url, alt, tooltip, onclick, "");
		}

		protected LiteralControl CreateImgCell(string cellName, string imgName, string url, string alt, string tooltip, string onclick)
		{
			return CreateImgCell(cellName, imgName, url, alt, tooltip, onclick, "");
		}

		/// <summary>
		/// The cell attributes are an optional name, then class iz-cell-icon, then the extras; for
		/// example, cellName c gives name='c' class="iz-cell-icon" followed by the extras.
		/// </summary>
		protected LiteralControl CreateImgCell(string cellName, string imgName, string url, string alt, string tooltip, string onclick, string attributes)
		{
			string realCellAttributes = String.IsNullOrEmpty(cellName) ? "" : String.Format("name='{0}'", cellName);
            realCellAttributes += " class=\"iz-cell-icon\"";
            realCellAttributes = realCellAttributes + " " + attributes;

			return CreateTableCell(CreateImg(imgName, url, alt, tooltip, onclick), realCellAttributes);
		}

		protected LiteralControl CreateImgCell(string name, string url, string alt, string tooltip, string onclick)
		{
            return CreateTableCell(CreateImg(name, url, alt, tooltip, onclick), "class=\"iz-cell-icon\"");
		}

		protected LiteralControl CreateHidableImg(string name, string url, string alt, string tooltip, string visibilityMode, string onclick, bool hide)
		{
			//For UI purposes inside function
            return CreateHidableDiv(CreateImg(name, url, alt, tooltip, onclick), visibilityMode, hide);
		}
		protected LiteralControl CreateHidableImgCell(string name, string url, string alt, string tooltip, string visibilityMode, string onclick, bool hide)
		{
			//For UI purposes inside function

			return CreateTableCell(CreateHidableImg(name, url, alt, tooltip, visibilityMode, onclick, hide), "class=\"iz-cell-icon\"");
		}

		/// <summary>
		/// Registers the DateTimeField script, then emits a div holding a two-cell table with ids
		/// {name}_td1 and {name}_td2 and an inline script that calls DTF_Init on each cell. Each
		/// picker gets half the width minus 20 pixels, using integer division, so both 300 and 301
		/// give 130. Both values are XSS-encoded into the script call.
		/// </summary>
		protected LiteralControl CreateDateField(string name, int width, string value1, string value2) {
			Utility.RegisterResponseServerScript("DateTimeField");

			string script = string.Format("<script type='text/javascript' language='JavaScript'>DTF_Init('{0}_td1',{1},'startDate','{2}');DTF_Init('{0}_td2',{1},'endDate','{3}');</script>",
					name, (width / 2 - 20), StringToolkit.XssHtmlEncode(value1), StringToolkit.XssHtmlEncode(value2));

			return new LiteralControl(
													string.Format(
													"<div id='{0}' style='width:{1}px;'><table style='width:100%;cellpadding:0px;cellspacing:0px;'><tr><td id='{0}_td1'></td><td id='{0}_td2'></td></tr></table></div>",
													name, width) + script
												);
		}
		/// <summary>
		/// Copies the date field's text into a new literal and wraps it in a hidable div; the
		/// DateTimeField script is still registered inside CreateDateField.
		/// </summary>
		protected LiteralControl CreateHidableDateField(string name, int width, string value1, string value2, string visibilityMode, string onchange, bool hide) {
			return
				CreateHidableDiv(new LiteralControl(CreateDateField(name, width, value1, value2).Text), visibilityMode, hide);
		}

        /// <summary>
        /// To be overridden in derived classes to write some code, using Page.RegisterJsBlock method
        /// It is called at the end of OnPreRender
        /// </summary>
        protected virtual void CreateInitClientScripts()
        {
        }

		/// <summary>
		/// Registers two CSS imports under fixed keys and then the common scripts; each import URL
		/// is AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter followed by css= and the style
		/// name. OnPreRender calls this after its table check passes.
		/// </summary>
		protected virtual void RegisterClientScripts()
		{
            Utility.RegisterStyle(this, "ModalDialogCss", string.Format("@import url({0});", AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "css=ModalDialogStyle"));
			Utility.RegisterStyle(this, "reportThumbnailCss", string.Format("@import url({0});", AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "css=reportThumbnail"));
            Utility.RegisterCommonScripts(this);
		}

		protected override void CreateChildControls()
		{
            //Make sure that the base class controls are created
			base.CreateChildControls();
		}

		protected override void OnInit(EventArgs e)
		{
            base.OnInit(e);
		}

		#endregion

		/// <summary>
		/// Runs base pre-render first, then the schema check, then style and script registration,
		/// and calls the derived CreateInitClientScripts last, after the common scripts are
		/// registered.
		/// </summary>
		protected override void OnPreRender(EventArgs e) {
			base.OnPreRender(e);
			// Check control for tables
			try
			{
			    // Check tables existence
                var dbSchema = AdHocContext.Driver.DatabaseSchema;
			    int tablesCount;
			    // The table count is read under the schema's read lock, and the using block
			    // releases that lock before any redirect or exception.
			    using (dbSchema.ReadLockTables) {
                    tablesCount = dbSchema.Tables.Count;
			    }
			    if (tablesCount == 0)
				{
					// Report error
					if (AdHocSettings.CurrentUserIsAdmin)
					{
						// Redirect to Database Connector - if we not at it already
						string currAddress = Page.Request.Url.ToString().ToUpperInvariant();
						string databasePage = AdHocSettings.NoDataSourcePage.ToUpperInvariant();
						// Both URLs are uppercased and compared by containment in either
						// direction, so an admin who is already on the no-data-source page is not
						// redirected again.
						if (!currAddress.Contains(databasePage) && !databasePage.Contains(currAddress))
						{
							// The query starts with the delimiter when the configured page has no
							// question mark, otherwise with the separator, followed by about=1 and
							// warning=notables. Passing true ends the response, so nothing after
							// this runs for the request.
							Page.Response.Redirect(AdHocSettings.NoDataSourcePage + (AdHocSettings.NoDataSourcePage.IndexOf('?') == -1 ? AdHocSettings.UrlParametersDelimiter : AdHocSettings.UrlParametersSeparator) + "about=1" + AdHocSettings.UrlParametersSeparator + "warning=notables", true);
						}
					}
					else
					{
						// Users who are not admins get a general Exception, which the
						// ArgumentException handler below does not catch.
						throw new Exception("Current user doesn't have access to any tables.");
					}
					// Returns without registering any scripts when the schema has no tables.
					return; // No need to go further here
				}
			}
			catch (ArgumentException)
			{
			}

			// An ArgumentException raised during the schema check is swallowed, and rendering
			// carries on to script registration as if tables existed.
			RegisterClientScripts();
            CreateInitClientScripts();
        }
	}
}
