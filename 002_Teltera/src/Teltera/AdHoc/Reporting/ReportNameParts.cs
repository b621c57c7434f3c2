/*
 * A plain value with three settable properties: an incorrect-name flag, a part name and a report
 * set name.
 */
using System.Web;
using Teltera.AdHoc.Toolkits;
using Teltera.AdHoc.Database;
using WebControls = System.Web.UI.WebControls;

namespace Teltera.AdHoc.Reporting
{
  internal struct ReportNameParts
  {
    internal bool IsIncorrect { get; set; }
    internal string PartName { get; set; }
    internal string ReportSetName { get; set; }
  }
}
