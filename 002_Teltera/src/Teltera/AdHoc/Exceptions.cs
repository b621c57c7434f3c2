/*
 * Two report exceptions: an invalid-report exception, whose parameterless form takes its message
 * from the "ReportIsInvalid" resource, and ReportExistsException, which carries only the base
 * default message.
 */
using System;

namespace Teltera.AdHoc
{
    public class InvalidReportException : System.Exception
    {
        public InvalidReportException()
            : base(string.Format(ManagedResources.Instance["ReportIsInvalid"]))
        {
        }

        public InvalidReportException(string msg) : base(msg)
        {
        }
    }

    public class ReportExistsException : System.Exception
    {
        public ReportExistsException()
        {
        }
    }
}
