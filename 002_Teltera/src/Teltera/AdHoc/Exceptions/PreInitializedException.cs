/*
 * Ad hoc exception that can carry a stack trace captured elsewhere as a string.
 */
using System;

namespace Teltera.AdHoc.Exceptions
{
    public class PreInitializedException : AdHocException
    {
        public PreInitializedException(string message) : base(message) { }
        public PreInitializedException(string message, Exception innerException) : base(message, innerException) { }
        public PreInitializedException(string message, string stackTrace) : base(message)
        {
            _stackTrace = stackTrace;
        }

        private string _stackTrace = null;

        public override string StackTrace
        {
            get
            {
                // A null or empty saved trace falls back to the runtime's own trace, so the
                // two-string constructor with an empty trace behaves like the one-string
                // constructor.
                if (!string.IsNullOrEmpty(_stackTrace))
                    return _stackTrace;
                return base.StackTrace;
            }
        }
    }
}
