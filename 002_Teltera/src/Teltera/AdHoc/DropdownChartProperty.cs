/*
 * Renders a chart property as an HTML select built from a name/value collection, and returns the
 * posted option value unchanged.
 */
namespace Teltera.AdHoc
{
	using System;
    using System.Collections.Specialized;
	using System.Web.UI;
    using System.Text;
    
	[Serializable]
	public class DropdownChartProperty : ChartProperty
	{
		private NameValueCollection items;

		public override object GetValue(string strValue)
		{
			return strValue;
		}
		
        /// <summary>
        /// Each collection key becomes an option value, with its entry as the visible text. The
        /// option whose key equals value is marked selected, and null items give an empty select.
        /// </summary>
        public override Control Render(string id, object value)
		{
            StringBuilder html = new StringBuilder(string.Format("<select name={0}>", id));
            if (items != null)
            {
                foreach (string key in items.Keys)
                {
                    html.AppendFormat("<option value=\"{0}\" {1}>{2}</option>", key, key == (string)value ? "selected" : "", items.Get(key));
                }
            }
            html.Append("</select>");
            return new LiteralControl(html.ToString());
		}

        public DropdownChartProperty(string value, string label, NameValueCollection items)
            : base(value, label)
		{
            this.items = items;
        }
	}
}
