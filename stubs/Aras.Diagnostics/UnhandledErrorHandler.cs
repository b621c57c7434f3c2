// Stands in for Aras.Diagnostics.UnhandledErrorHandler of the Aras.Diagnostics library: reports an
// exception that a caller is about to rethrow.
using System;
using System.Diagnostics;

namespace Aras.Diagnostics
{
    public static class UnhandledErrorHandler
    {
        public static void HandleException(Exception exception)
        {
            Trace.TraceError(exception == null ? "null exception" : exception.ToString());
        }
    }
}
