/*
 * Renders a chart property as a wide multi-line textarea holding the HTML-encoded value. value
 * must be non-null, because Render calls ToString on it.
 */
namespace Teltera.AdHoc
{
	using System;
	using System.Web;
	using System.Web.UI;
    using Teltera.AdHoc.Toolkits;
    
	[Serializable]
	public class TextAreaChartProperty : ChartProperty
	{
		public override object GetValue(string strValue)
		{
			return strValue;
		}

        public override Control Render(string id, object value)
		{
			return new LiteralControl(string.Format(
                "<textarea style='width:100%; min-width: 600px; height: 300px' type='text' name='{0}' >{1}</textarea>", id, StringToolkit.HttpUtilityHtmlEncode(value.ToString())));
		}

		public TextAreaChartProperty(string value, string label)
			: base(value, label)
		{
		}
	}
}
