/*
 * Declares an ASP.NET user control that adds no members to UserControl.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Teltera.AdHoc
{
    public class HighChartControl : System.Web.UI.UserControl
    {
    }
}
