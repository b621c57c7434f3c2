/*
 * Declares a one-member PDF output type enum and a named, hideable scheduler output that builds a
 * MailMessage from a report set.
 */
using System.Net.Mail;

namespace Teltera.AdHoc {
    public enum ITextSharpOutputType {
        Pdf
    }

    public interface ISchedulerOutput
    {
        string Name { get; set; }
        bool Visible { get; set; }
        MailMessage GenerateMessage(ReportSet reportSet, bool isDashboard);
    }
}
