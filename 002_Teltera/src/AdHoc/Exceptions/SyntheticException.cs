/*
 * Exception that reports a stack trace string given at construction in place of the runtime trace.
 */
using System;

namespace AdHoc.Exceptions
{
    public class SyntheticException : Exception
    {
        private readonly string _oldStackTrace;
        public SyntheticException(string message, string stackTrace)
            : base(message)
        {
            _oldStackTrace = stackTrace;
        }

        public override string StackTrace
        {
            get { return _oldStackTrace; }
        }
    }
}
