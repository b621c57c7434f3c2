/*
 * Contract for a chart that renders a report into a web control and returns its size.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Teltera.AdHoc
{
    public interface IWebChart
    {
        Control Render(Report report, string mwSet, out Unit width, out Unit height);
    }
}
