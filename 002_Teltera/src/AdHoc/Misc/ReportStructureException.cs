/*
 * Exception for an invalid report structure. Its message always starts with the localized
 * ReportInvalidMessage resource and a newline, followed by the caller's message, optionally
 * prefixed with a title and a colon.
 */
using System;
using Teltera.AdHoc;

namespace AdHoc.Misc
{
    /// <summary>
    /// Represents an exception, which has occured because of
    /// a report structure.
    /// </summary>
    class ReportStructureException : Exception
    {
        public ReportStructureException(string message)
            : base(GetMessage(message))
        {
        }

        public ReportStructureException(string message, string title)
            : base(GetMessage(message, title))
        {
        }

        public ReportStructureException(string message, Exception innerException)
            : base(GetMessage(message), innerException)
        {
        }

        public ReportStructureException(string message, string title, Exception innerException)
            : base(GetMessage(message, title), innerException)
        { 
        }

        public static string GetMessage(string message)
        {
            string invalidMessage = ManagedResources.Instance["ReportInvalidMessage"];
            return invalidMessage + Environment.NewLine + message;
        }

        /// <summary>
        /// For example, title "Filter" and message "x" give the resource text, a newline, then
        /// "Filter: x".
        /// </summary>
        public static string GetMessage(string message, string title)
        {
            string invalidMessage = ManagedResources.Instance["ReportInvalidMessage"];
            return invalidMessage + Environment.NewLine + title + ": " + message;
        }
    }
}
