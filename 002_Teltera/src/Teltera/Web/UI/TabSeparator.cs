namespace Teltera.Web.UI
{
	/// <summary>
	/// A tab separator.
	/// </summary>
	public class TabSeparator : Tab
	{
		/// <summary>
		/// Renders as a spacer cell and, having no click handler, cannot be activated.
		/// </summary>
		public TabSeparator()
		{
		}
	}
}
