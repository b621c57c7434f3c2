/*
 * Builds a chart property whose editor is an HTML drop-down of target reports, emitted as raw
 * markup in a LiteralControl, with the current value preselected and an optional onchange
 * attribute placed in the select tag.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;

namespace Teltera.AdHoc
{
    [Serializable]
    public class TargetReportChartProperty : ChartProperty
    {
        /// <summary>
        /// Stays empty unless the two-argument constructor runs, so the select tag gets no handler
        /// by default.
        /// </summary>
        private string onChange = "";

        public TargetReportChartProperty(string label)
            : base("", label)
        {
        }

        public TargetReportChartProperty(string label, string onChange)
            : base("", label)
        {
            // Stored as a whole attribute so Render can insert it directly into the opening tag.
            this.onChange = string.Format("onchange=\"{0}\"", onChange);
        }

        public override object GetValue(string strValue)
        {
            // The posted option value is kept as a string, matching the string comparison Render
            // makes.
            return strValue;
        }

        public Control Render(string id, object value, ListItemCollection targetReports)
        {
            StringBuilder html = new StringBuilder(string.Format("<select {1} name={0}>", id, onChange));
            if (targetReports != null)
            {
                foreach (ListItem item in targetReports)
                {
                    // An option is marked selected when its Value equals value cast to string. For
                    // example, value "r2" selects the item whose Value is "r2". Duplicate values
                    // are all marked, and a non-string value makes the cast throw.
                    html.AppendFormat("<option value=\"{0}\" {1}>{2}</option>", System.Web.HttpUtility.HtmlEncode(item.Value), item.Value == (string)value ? "selected" : "", System.Web.HttpUtility.HtmlEncode(item.Text));
                }
            }
            html.Append("</select>");
            return new LiteralControl(html.ToString());
        }

        public override Control Render(string id, object value)
        {
            // With no list supplied, this produces an empty select.
            return Render(id, value, null);
        }
    }
}
