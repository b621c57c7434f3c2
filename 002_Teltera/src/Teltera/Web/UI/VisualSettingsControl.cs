/*
 * Builds an editable HTML table of the public static AdHocSettings properties, writes posted form
 * values back into those properties, and can produce a pasteable C# or VB.NET block for the
 * settings that changed. On the first render CreateChildControls stores each property's value in
 * AdHocContext.Storage["InitialValues"]. Later renders compare against that snapshot and colour
 * changed names red. On postback OnInit runs ApplySettings before EnsureChildControls, so the
 * table is built from the updated values. GenerateCode compares the same snapshot with the current
 * values, registers the text with ResponseServer, and the button handlers point a hidden iframe at
 * it.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Teltera.AdHoc;
using System.Collections.Generic;
using Teltera.AdHoc.Toolkits;

namespace Teltera.Web.UI
{
	/// <summary>
	/// Settings editor control; the properties, the posted fields and the generated code all share
	/// one reflection filter: readable, writable and not marked Obsolete.
	/// </summary>
	public class VisualSettingsControl : AdHocControl
	{
        /// <summary>
        /// Read only in OnInit, so ShowPreview must be set before init runs to change the toolbar.
        /// </summary>
        private bool showPreview = true;

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			// Hidden frame named reportFrame; the code buttons later set its src to download the
			// generated file without leaving the page.
			LiteralControl frame = new LiteralControl(String.Format("<iframe style='DISPLAY: none' name='reportFrame' id='reportFrame' width='0' height='0' src='{0}'></iframe>",
				AdHocSettings.ResponseServerWithDelimiter + "p=BLANK" + RequestToolkit.GetPidParameterWithDelimiterCached("izpid")));
			Controls.Add(frame);
			Toolbar toolbar = new Toolbar();
            if(showPreview)
            {
                ToolbarButton PreviewButton = new ToolbarButton("Preview", true);
                PreviewButton.ID = "Preview";
                PreviewButton.ButtonClick += new EventHandler(previewButton_ButtonClick);
                toolbar.AddItem(PreviewButton);
            }
        
			ToolbarButton cshButton = new ToolbarButton("Generate C# Code", true);
			cshButton.ID = "GenerateCshCode";
			cshButton.ButtonClick += new EventHandler(cshCode_ButtonClick);
            toolbar.AddItem(cshButton);
			ToolbarButton vbButton = new ToolbarButton("Generate VB.NET Code", true);
			vbButton.ID = "GenerateVBNETCode";
			vbButton.ButtonClick += new EventHandler(vbCode_ButtonClick);
			toolbar.AddItem(vbButton);
			
			Controls.Add(toolbar);
			// Posted values must be applied before the child controls are built, or the table and
			// its red marks would show the old values.
			if (Utility.PageIsPostBack(Page))
			{
				ApplySettings();
			}
			EnsureChildControls();
		}

        public bool ShowPreview
        {
            get
            {
                return showPreview;
            }
            set
            {
                showPreview = value;
            }
        }

		/// <summary>
		/// Emits one assignment per property whose current value differs from the snapshot in
		/// AdHocContext.Storage. It expects that snapshot to exist, which CreateChildControls
		/// creates on first render. It returns the id that ResponseServer gives the file.
		/// </summary>
		private string GenerateCode(bool vb)
		{
			Hashtable initialValues = AdHocContext.Storage["InitialValues"] as Hashtable;
			StringBuilder code = new StringBuilder();
			if (vb)
				code.Append("'");
			else
				code.Append("//");
			code.AppendFormat("Paste this code block into ConfigureSettings() in global.asax{0}", Environment.NewLine);
			string nullString = "null";
			if (vb)
				nullString = "Nothing";
			PropertyInfo[] properties = typeof(AdHocSettings).GetProperties(BindingFlags.Static | BindingFlags.Public);
			// Name order keeps the output in the same order as the table rows.
			Array.Sort(properties, new PropertyInfoComparer());
			string prefix = "Teltera.AdHoc.AdHocSettings.";
			foreach (PropertyInfo property in properties)
			{
				if (property.CanRead && property.CanWrite && Attribute.GetCustomAttribute(property, typeof(ObsoleteAttribute)) == null)
				{
					object current = property.GetValue(null, null);
					object initial = initialValues[property.Name];
					Type type = property.PropertyType;
					string name = property.Name;
					bool valueWasModified = false;
					if (type == typeof(bool))
					{
						bool bCurrent = (bool)current;
						if (bCurrent != (bool)initial)
						{
							// For example, a flag changed to true emits "True" for VB and "true"
							// for C#.
							string temp = vb ? bCurrent ? "True" : "False" : bCurrent ? "true" : "false";
							code.AppendFormat("{0}{1} = {2}", prefix, name, temp);
							valueWasModified = true;
						}
					}
					else if (type == typeof(string))
					{
						string tCurrent = (string)current;
						if (tCurrent != (string)initial)
						{
							if (tCurrent != null)
								code.AppendFormat("{0}{1} = \"{2}\"", prefix, name, vb ? tCurrent.Replace("\"", "\"\"") : tCurrent.Replace("\\", "\\\\").Replace("\"", "\\\""));
							else
								code.AppendFormat("{0}{1} = {2}", prefix, name, nullString);
							valueWasModified = true;
						}
					}
					else if (type.IsEnum)
					{
						if (current.ToString() != initial.ToString())
						{
							// Enums are written fully qualified as namespace.type.member, so the
							// pasted code needs no using directive.
							code.AppendFormat("{0}{1} = {2}.{3}.{4}", prefix, name, type.Namespace, type.Name, current);
							valueWasModified = true;
						}
					}
					else if (initial is IConvertible)
					{
						IConvertible iCurrent = (IConvertible)current;
						if (iCurrent.ToString() != initial.ToString())
						{
							code.AppendFormat("{0}{1} = {2}", prefix, name, iCurrent);
							valueWasModified = true;
						}
					}
					else if (type.IsArray && type.GetElementType() == typeof(string))
					{
						string[] arrayCurrent = (string[])current;
						string[] arrayInitial = (string[])initial;
						// Both arrays are compared as ", "-joined text, because array references
						// from different requests would never be equal.
						if (arrayCurrent != null || arrayInitial != null)
						{	//not both null
							if (arrayInitial == null || string.Join(", ", arrayCurrent) != string.Join(", ", arrayInitial))
							{   //not both same
								if (vb)
                                    code.AppendFormat("{0}{1} = New String() {{ ", prefix, name);
								else
                                    code.AppendFormat("{0}{1} = new string[] {{ ", prefix, name);
								foreach (string cur in arrayCurrent)
								{
									code.AppendFormat("\"{0}\", ", cur);
								}
								// Drops the trailing ", " left after the last element.
								code.Length -= 2;
                                code.Append(" }");
								valueWasModified = true;
							}
						}
					}
					// VB statements end at the line break; C# statements also need a semicolon.
					if (valueWasModified)
					{
						if (vb)
							code.Append(Environment.NewLine);
						else
							code.Append(";" + Environment.NewLine);
					}
				}
			}
			// A new GUID names each entry, so repeated clicks never collide; the file is offered
			// as Code.txt.
			return ResponseServer.Add(new Teltera.Controls.FileContentGenerator(Guid.NewGuid().ToString(), Encoding.UTF8.GetBytes(code.ToString()), "Code.txt"));
		}

		private void vbCode_ButtonClick(object sender, EventArgs e)
		{
			string id = GenerateCode(true);
			// The startup script points the hidden reportFrame at the response server with fid set
			// to the new id, which starts the download.
			Utility.RegisterStartupScript(this, "vbCode_ButtonClick" + this.ClientID, String.Format(@"<script type='text/javascript' langauge='javascript'>document.getElementById('reportFrame').src='{0}';</script>", AdHocSettings.ResponseServerWithDelimiter + "fid=" + id));
		}

		private void cshCode_ButtonClick(object sender, EventArgs e)
		{
			string id = GenerateCode(false);
			Utility.RegisterStartupScript(this, "cshCode_ButtonClick" + this.ClientID, String.Format(@"<script type='text/javascript' langauge='javascript'>document.getElementById('reportFrame').src='{0}';</script>", AdHocSettings.ResponseServerWithDelimiter + "fid=" + id));
		}

		/// <summary>
		/// Maps each request parameter named after a property back onto that property.
		/// HttpRequest.Params merges query string, form, cookies and server variables.
		/// </summary>
		private void ApplySettings()
		{
			PropertyInfo[] properties = typeof(AdHocSettings).GetProperties(BindingFlags.Static | BindingFlags.Public);
			System.Collections.Specialized.NameValueCollection parameters = HttpContext.Current.Request.Params;
			foreach (PropertyInfo property in properties)
			{
				if (property.CanRead && property.CanWrite && Attribute.GetCustomAttribute(property, typeof(ObsoleteAttribute)) == null)
				{
					string strValue = parameters[property.Name];
					Object current = property.GetValue(null, null);
					Type type = property.PropertyType;
					if (type == typeof(bool))
					{
						// A checkbox is posted only when it is checked, so a missing parameter
						// means false.
						bool value = strValue != null;
						if (value != (bool)current)
						{
							property.SetValue(null, value, null);
						}
					}
					else if (type == typeof(string))
					{
						string value = strValue;
						// An empty text box posts "". When the property was null this is kept as
						// null, so it does not count as a change.
						if (value == "" && current == null)
							value = null;
						if (value != (string)current)
						{
							property.SetValue(null, value, null);
						}
					}
					else if (type.IsEnum)
					{
						// The select posts the member name, which Enum.Parse turns back into the
						// enum value.
						Enum value = (Enum)Enum.Parse(type, strValue);
						if (value != (Enum)current)
						{
							property.SetValue(null, value, null);
						}
					}
					else if (current is IConvertible)
					{
						IConvertible value = null;
						// The table writes the double extremes as these words, so they are
						// translated back here before ChangeType sees them.
						if (current is double)
						{
							if (strValue == "double.MaxValue")
								value = double.MaxValue;
							else if (strValue == "double.MinValue")
								value = double.MinValue;
						}
						if (value == null)
							value = (IConvertible)Convert.ChangeType(strValue, type);
						if (value != (IConvertible)current)
						{
							property.SetValue(null, value, null);
						}
					}
					else if (type.IsArray && type.GetElementType() == typeof(string))
					{
						string arrayStringCur = null;
						if (current == null)
							arrayStringCur = "";
						else
							arrayStringCur = string.Join(", ", (string[])current);
						// For example, "a, b ,c" becomes ["a","b","c"]. The raw text is compared
						// with the current items joined by ", ", so "a,b" against a current "a, b"
						// counts as a change.
						string[] items = strValue.Split(',');
						for (int i = 0; i < items.Length; i++)
						{
							items[i] = items[i].Trim();
						}
						if (strValue != arrayStringCur)
						{
							property.SetValue(null, items, null);
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds a two-column table with the property name on the left and an input named after
		/// the property on the right. The posted field names match what ApplySettings reads.
		/// </summary>
		protected override void CreateChildControls()
		{
			base.CreateChildControls();
			PropertyInfo[] properties = typeof(AdHocSettings).GetProperties(BindingFlags.Static | BindingFlags.Public);
			Array.Sort(properties, new PropertyInfoComparer());
			HtmlTable table = new HtmlTable();
			table.Border = 1;
			table.Style["border-collapse"] = "collapse";
			Hashtable initialValues;
			HtmlTableRow row;
			HtmlTableCell cell;
			// The snapshot survives from an earlier request, so its presence marks every render
			// after the first.
			bool restore = AdHocContext.Storage["InitialValues"] != null;
			if (restore)
				initialValues = AdHocContext.Storage["InitialValues"] as Hashtable;
			else
				initialValues = new Hashtable(properties.Length);
			foreach (PropertyInfo property in properties)
			{
				if (property.CanRead && property.CanWrite && Attribute.GetCustomAttribute(property, typeof(ObsoleteAttribute)) == null)
				{
					Type type = property.PropertyType;
					object current = property.GetValue(null, null);
					Control control = null;
					if (type.IsArray && type.GetElementType() == typeof(string))
					{
						// Arrays are edited as one text box joined with ", ", the same format
						// ApplySettings splits.
						control = new LiteralControl(String.Format("<input style='width:100%' name={0} type=text value='{1}'></input>", property.Name, HttpUtility.HtmlAttributeEncode(current == null ? "" : string.Join(", ", (string[])current))));
					}
					else if (type.IsEnum)
					{
						StringBuilder sb = new StringBuilder();
						foreach (string enumName in Enum.GetNames(type))
						{
							// Marks the option whose name equals the current value as selected.
							sb.AppendFormat("<option value=\"{0}\" {1}>{0}</option>", enumName, enumName == current.ToString() ? "selected" : "");
						}
						control = new LiteralControl(String.Format("<select name={0}>{1}</select>", property.Name, sb));
					}
					else if (type == typeof(bool))
					{
						// No value attribute is given, so a checked box posts the browser default,
						// and ApplySettings only tests for presence.
						control = new LiteralControl(String.Format("<input name={0} type=checkbox {1}></input>", property.Name, (bool)current ? "checked" : ""));
					}
					else if (type == typeof(string) || current is IConvertible)
					{
						object value = current;
						// The double extremes are shown as words, which ApplySettings recognises.
						if (current is double)
						{
							if ((double)current == double.MaxValue)
								value = "double.MaxValue";
							else if ((double)current == double.MinValue)
								value = "double.MinValue";
						}
						control = new LiteralControl(String.Format("<input style='width:100%' name={0} type=text value='{1}'></input>", property.Name, HttpUtility.HtmlAttributeEncode(Convert.ToString(value))));
					}
					if (control != null)
					{
						table.Rows.Add(row = new HtmlTableRow());
						row.Cells.Add(cell = new HtmlTableCell());
						cell.InnerText = property.Name;
						// The first render records each value. Later renders compare against the
						// recorded value instead.
						if (!restore)
						{
							initialValues.Add(property.Name, current);
						}
						else
						{
							object initial = initialValues[property.Name];

							// ToString alone cannot tell string arrays apart, since it yields the
							// type name for both. The extra join comparison catches changes such
							// as {"a"} to {"a","b"}.
							if (initial != null || current != null)
							{
								if ((initial == null && current != null) || (initial != null && current == null) ||
									initial.ToString() != current.ToString() || 
									(type.IsArray && type.GetElementType() == typeof(string) && 
										string.Join(", ", (string[])initial) != string.Join(", ", (string[])current)))
								{
									cell.Style["color"] = "red";
								}
							}
						}
						row.Cells.Add(cell = new HtmlTableCell());
						cell.Width = "100%";
						cell.Controls.Add(control);
					}
				}
			}
			Controls.Add(table);
			// Stored only on the first render, so the snapshot keeps the values the page first
			// showed.
			if(!restore)
				AdHocContext.Storage["InitialValues"] = initialValues;
		}

		private void previewButton_ButtonClick(object sender, EventArgs e)
		{
			string redirectScriptTemplate = "<script type='text/javascript' language='JavaScript'>window.open('{0}', '_blank');</script>";
			// Opens ReportDesignerUrl in a new browser window. The script key includes the control
			// ID so that each instance registers its own script.
			Utility.RegisterStartupScript(this, "RedirectScript_" + ID, string.Format(redirectScriptTemplate, AdHocSettings.ReportDesignerUrl));
		}
	}
	/// <summary>
	/// Orders PropertyInfo objects by Name with string.CompareTo, which both the table and
	/// GenerateCode use for row order.
	/// </summary>
	class PropertyInfoComparer : IComparer
	{
		public int Compare(object x, object y)
		{
			return ((PropertyInfo)x).Name.CompareTo(((PropertyInfo)y).Name);
		}
	}
}
