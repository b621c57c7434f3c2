namespace Teltera.Etl
{
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	/// <summary>
	///	Summary description for LoadData.
	/// </summary>
	public class LoadDataControl : System.Web.UI.UserControl
	{
	}
}
