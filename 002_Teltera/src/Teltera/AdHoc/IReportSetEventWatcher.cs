/*
 * Pre and Post hooks for executing, saving and loading a report set; the save and load hooks also
 * receive the name, and PreLoadReportSet receives only the name.
 */
namespace Teltera.AdHoc
{
    public interface IReportSetEventWatcher
    {
        void PreExecuteReportSet(ReportSet reportSet);
        void PostExecuteReportSet(ReportSet reportSet);
        void PreSaveReportSet(string name, ReportSet reportSet);
        void PostSaveReportSet(string name, ReportSet reportSet);
        void PreLoadReportSet(string name);
        void PostLoadReportSet(string name, ReportSet reportSet);
    }
}
