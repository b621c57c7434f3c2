/*
 * Carries a chart property through a hidden input. Rendering attribute-encodes the value's string
 * form, and reading maps a missing posted value to an empty string.
 */
namespace Teltera.AdHoc
{
	using System;
	using System.Web;
	using System.Web.UI;
    
	[Serializable]
	public class HiddenChartProperty : ChartProperty
	{
		public override object GetValue(string strValue)
		{
            return strValue ?? string.Empty;
		}

        public override Control Render(string id, object value)
		{
			return new LiteralControl(string.Format(
                "<input type=hidden name={0} value=\"{1}\"/>", id, HttpUtility.HtmlAttributeEncode(Convert.ToString(value))));
		}

		public HiddenChartProperty(string value, string label)
			: base(value, label)
		{
		}
	}
}
