/*
 * Internal contract for a holder of the current report set and current report, both settable.
 */
namespace Teltera.AdHoc
{
    internal interface IReportSetContainer
    {
        ReportSet CurrentReportSet { get; set; }
        Report CurrentReport { get; set; }
    }
}
