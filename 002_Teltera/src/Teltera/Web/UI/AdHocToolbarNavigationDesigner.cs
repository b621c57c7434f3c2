/*
 * Exposes the QueryBuilder data binding at design time as a string property: reading returns the
 * binding expression, and writing adds, updates or removes the binding.
 */
namespace Teltera.Web.UI
{
	using System.Web.UI;
	using System.Web.UI.Design;

	internal class AdHocToolbarNavigationDesigner : ControlDesigner
	{
		public AdHocToolbarNavigationDesigner() : base()
		{
		}

		public string QueryBuilder
		{
			get
			{
				DataBinding item = this.DataBindings["QueryBuilder"];
				if (item != null)
				{
					return item.Expression;
				}
				// No binding reads as an empty string, never null.
				return string.Empty;
			}
			set
			{
				// Null or empty removes the binding rather than storing an empty expression.
				if (value == null || value.Length == 0)
				{
					this.DataBindings.Remove("QueryBuilder");
					return;
				}
				DataBinding item = this.DataBindings["QueryBuilder"];
				if (item == null)
				{
					item = new DataBinding("QueryBuilder", typeof(ReportDesigner), value);
				}
				else
				{
					item.Expression = value;
				}
				this.DataBindings.Add(item);
			}
		}
	}
}
