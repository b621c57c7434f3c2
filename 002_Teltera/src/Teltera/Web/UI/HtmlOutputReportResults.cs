/*
 * Defines an obsolete ReportViewer subclass adding only an empty parameterless constructor.
 */
using System;
using System.Web.UI;
using Teltera.AdHoc;

namespace Teltera.Web.UI
{
    [System.Obsolete]
    public class HtmlOutputReportResults : ReportViewer
    {
        public HtmlOutputReportResults()
        {
        }
    }
}
