/*
 * Walks every listed report and loads its report set. It skips any report set that has no
 * schedule, no recipients, no repeat type, or a scheduled UTC time after the stop time. For each
 * report set it keeps, it sets the context's current report set, picks an action and, on Run,
 * builds and mails the message. It then moves the schedule past the stop time and saves the report
 * set. A failure to load or to send is logged or written as that report's status, and the loop
 * goes on to the next report. One HTML line per processed report goes to the caller's writer.
 */
using System;
using System.IO;
using System.Net.Mail;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc
{
    /// <summary>
    /// Runs the scheduled report sets: every saved report set with a schedule, recipients and a
    /// scheduled time before the stop time is exported through its scheduler output, mailed to
    /// its recipients and saved with its next run time.
    /// </summary>
    public static class AdHocScheduler
    {
        /// <summary>
        /// Alerts are sent only when the report set returns rows; every other schedule runs.
        /// </summary>
        public static ScheduleAction GetScheduleAction(ReportSet reportSet)
        {
            // Every repeat type other than the two alert types runs without loading any data.
            if (reportSet.RepeatType != RepeatType.AlertHourly && reportSet.RepeatType != RepeatType.AlertDaily)
                return ScheduleAction.Run;
            try
            {
                // A result counts only when it is non-null and IsOk and has a formatted table with
                // at least one row; the first such table ends the search with Run.
                foreach (Database.ReportQueryExecuteResult res in reportSet.LoadData(ReportOutputOptions.VisualGroups).AllValues)
                {
                    if (res == null || !res.IsOk)
                        continue;
                    foreach (TableFormatResult table in res.FormattedTables)
                        if (table.FormattedData != null && table.FormattedData.Rows.Count > 0)
                            return ScheduleAction.Run;
                }
                // Reached when every result was null, failed or empty, so the alert is not sent.
                return ScheduleAction.SkipAlert;
            }
            catch (Exception ex)
            {
                Log.WriteError(Log.AddStringValue("reportSet", reportSet.ReportName), ex);
                // The caller writes this enum name as the status and still advances and saves the
                // schedule.
                return ScheduleAction.FailedToEvaluate;
            }
        }

        public static void RunScheduledReports(TextWriter output, DateTime stopTime)
        {
            AdHocConfig config = AdHocSettings.AdHocConfig;
            // Converted once so it can be compared with ScheduleUtc in both the filter and the
            // advance loop.
            DateTime stopUtc = stopTime.ToUniversalTime();
            foreach (ReportInfo reportInfo in config.ListReports())
            {
                ReportSet reportSet;
                try
                {
                    reportSet = config.LoadReportSetInternal(reportInfo);
                }
                catch (Exception ex)
                {
                    // Written as the report's status, then the report is skipped without saving,
                    // so its schedule is left unchanged.
                    output.WriteLine("{0}: {1}<br>", reportInfo.FullName, ex.Message);
                    continue;
                }
                // Report sets filtered out here are not saved, so their stored schedule is not
                // touched.
                if (reportSet == null || reportSet.Schedule == DateTimeToolkit.NullDateTime ||
                    string.IsNullOrEmpty(reportSet.Recipients) || reportSet.RepeatType == RepeatType.None ||
                    reportSet.ScheduleUtc > stopUtc)
                    continue;

                reportSet.ReportFullName = reportInfo.FullName;
                // Set before the action is chosen, so data loading and message generation run with
                // this report set as the current one.
                AdHocContext.CurrentReportSet = reportSet;
                string status;
                ScheduleAction action = GetScheduleAction(reportSet);
                if (action == ScheduleAction.Run)
                {
                    try
                    {
                        SendReportSet(reportSet);
                        status = "sent to " + reportSet.Recipients;
                    }
                    catch (Exception ex)
                    {
                        Log.WriteError(Log.AddStringValue("reportSet", reportInfo.FullName), ex);
                        status = "failed: " + ex.Message;
                    }
                }
                else
                {
                    // For example "SkipAlert" or "FailedToEvaluate".
                    status = action.ToString();
                }

                // The next run time is the first repeat after the stop time; a report run once is
                // unscheduled.
                if (reportSet.RepeatType == RepeatType.RunOnce)
                {
                    reportSet.Schedule = DateTimeToolkit.NullDateTime;
                }
                else
                {
                    // The do-while advances at least once, even when the schedule already lies
                    // after the stop time. If each step adds one day, a schedule three days behind
                    // the stop time is moved forward repeatedly until it passes the stop time, so
                    // missed runs are not sent one by one.
                    do
                    {
                        reportSet.Schedule = DateTimeToolkit.GetNextTime(reportSet.Schedule, reportSet.RepeatType).DateTime;
                    } while (reportSet.ScheduleUtc <= stopUtc);
                }
                // The report set is saved whether the send succeeded, failed or was skipped, so a
                // failed send is not retried for the same scheduled time.
                config.SaveReportSet(reportInfo, reportSet);
                // The "<br>" line ending assumes the writer's output is shown as HTML.
                output.WriteLine("{0}: {1}<br>", reportInfo.FullName, status);
            }
        }

        private static void SendReportSet(ReportSet reportSet)
        {
            // The report set's own format wins; the server-wide email format applies only when it
            // is null or empty.
            string key = string.IsNullOrEmpty(reportSet.SendEmailAs) ? AdHocSettings.ServerEmailFormat : reportSet.SendEmailAs;
            ISchedulerOutput output = AdHocSettings.SchedulerOutputTypes[key];
            // The key must name an entry of SchedulerOutputTypes, such as the "HTML" or "CSV"
            // entries that CreateSchedulerOutputTypes registers.
            if (output == null)
                throw new Exception("Unknown scheduler output " + key);
            // The message is built once and the same instance is passed for every recipient.
            MailMessage message = output.GenerateMessage(reportSet, reportSet.IsDashBoard);
            message.Subject = String.Format(AdHocSettings.EmailSubjectFormatString, reportSet.ReportName);
            message.From = new MailAddress(AdHocSettings.EmailFromAddress);
            SmtpClient smtp = new SmtpClient(AdHocSettings.SmtpServer);
            // Recipients are split on commas or semicolons, empty entries are dropped and each one
            // is trimmed; for example "a; b," yields "a" and "b".
            foreach (string recipient in reportSet.Recipients.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                Utility.SendEmailEx(smtp, recipient.Trim(), message, AdHocSettings.SmtpSecureConnection, AdHocSettings.SmtpPort);
        }
    }
}
