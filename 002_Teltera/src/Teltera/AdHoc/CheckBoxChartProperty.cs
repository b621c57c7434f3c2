/*
 * Renders a chart property as an HTML checkbox and turns the posted form value back into a bool.
 */
namespace Teltera.AdHoc
{
	using System;
	using System.Web.UI;

	[Serializable]
	public class CheckBoxChartProperty : ChartProperty
	{
		private string onChange;
		private bool disabled;

		public bool Disabled
		{
			set { disabled = value; }
		}

		/// <summary>
		/// Browsers post a checkbox only when it is checked, so any non-null string, even an empty
		/// one, means true.
		/// </summary>
		public override object GetValue(string strValue)
		{
			return strValue != null;
		}

        /// <summary>
        /// value must be a boxed bool or the cast throws. An empty onChange adds nothing to the
        /// tag, and neither does a false disabled flag.
        /// </summary>
        public override Control Render(string id, object value)
		{
            return new LiteralControl(string.Format
                (
                    "<input type=checkbox name={0} {1} {2} {3}/>",
                    id,
                    ((bool)value) ? "checked" : "",
                    string.IsNullOrEmpty(onChange) ? "" : string.Format("onChange='{0}'", onChange),
                    disabled ? "disabled" : ""
                ));
		}

		public CheckBoxChartProperty(bool value, string label)
			: this(value, label, null)
		{
		}

		public CheckBoxChartProperty(bool value, string label, bool disabled)
			: this(value, label, null, disabled)
		{
		}
		
		public CheckBoxChartProperty(bool value, string label, string onChange)
			: base(value, label)
		{
			this.onChange = onChange;
		}

		public CheckBoxChartProperty(bool value, string label, string onChange, bool disabled)
			: base(value, label)
		{
			this.onChange = onChange;
			this.disabled = disabled;
		}
	}
}
