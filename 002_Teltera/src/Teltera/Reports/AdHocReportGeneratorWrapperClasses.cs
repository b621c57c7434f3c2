using Teltera.Web.UI;
using System.Web.UI;

namespace Teltera.Reports
{
    public class AdHocReportDesigner : Teltera.Web.UI.AdHocReportDesigner
    {        
        // no members
    }

    public class DashboardDesigner : Teltera.Web.UI.DashboardDesigner
    {
        // no members
    }

    public class DatabaseAdHocConfig : Teltera.AdHoc.DatabaseAdHocConfig
    {
        // no members
    }

    public class ReportDesignerWithHelp : Teltera.Web.UI.ReportDesignerWithHelp
    {
        // no members
    }

    public class ReportViewer : Teltera.Web.UI.ReportViewer
    {
        // no members
    }

    public class HtmlOuputReportResults : Teltera.Web.UI.HtmlOutputReportResults
    {
        // no members
    }

    public class ReportInfo : Teltera.AdHoc.ReportInfo
    {
        // no members
    }

    public class ReportList : Teltera.Web.UI.ReportList
    {
        // no members
    }

    public class ReportSet : Teltera.AdHoc.ReportSet
    {
        // no members
    }

    public class ResponseServer : Teltera.AdHoc.ResponseServer
    {
        // no members
    }
}
