/*
 * Placeholder chart property that renders only a non-breaking space and returns the posted string
 * as is; the three-argument constructor can also mark it hidden.
 */
namespace Teltera.AdHoc
{
	using System;
	using System.Web.UI;
    
	[Serializable]
	public class EmptyChartProperty : ChartProperty
	{
		public override object GetValue(string strValue)
		{
			return strValue;
		}

        public override Control Render(string id, object value)
		{
            return new LiteralControl("&nbsp;");
		}

		public EmptyChartProperty(object value, string label)
			: base(value, label)
		{
		}

		public EmptyChartProperty(object value, string label, bool hidden)
			: base(value, label)
		{
			Hidden = hidden;
		}
	}
}
