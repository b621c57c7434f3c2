// Stands in for Aras.Diagnostics.WebUnhandledErrorHandler of the Aras.Diagnostics library: writes the
// exceptions of a web application to a log file in the folder given at start.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace Aras.Diagnostics
{
    public static class WebUnhandledErrorHandler
    {
        private static readonly object Sync = new object();
        private static string _logFolder;

        public static void Init(string logFolder)
        {
            _logFolder = logFolder;
        }

        public static void LogException(Exception exception)
        {
            var text = exception == null ? "null exception" : exception.ToString();
            Trace.TraceError(text);
            if (string.IsNullOrEmpty(_logFolder))
                return;
            lock (Sync)
            {
                Directory.CreateDirectory(_logFolder);
                File.AppendAllText(Path.Combine(_logFolder, "UnhandledErrors.log"),
                    DateTime.UtcNow.ToString("s", CultureInfo.InvariantCulture) + " " + text + Environment.NewLine);
            }
        }
    }
}
