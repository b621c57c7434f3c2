/*
 * Abstract callbacks a logger implements to observe report sets being loaded or saved and reports
 * being executed.
 */
using System.Web;

namespace  Teltera.AdHoc
{
    public abstract class AdHocLogger
    {
       public abstract void OnReportLoad(string name, ReportSet report);

       public abstract void OnReportSave(string name, ReportSet report);

       public abstract void OnReportExecute(Report report);
    }
}
