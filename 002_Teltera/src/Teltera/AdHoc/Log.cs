/*
 * Configures a log4net-backed LogHandler from an XML file, keeps an in-memory ring of the last
 * 1000 errors, and turns diagnostic objects into compact text records. ConfigureLogger must run
 * before any output can reach log4net, because WriteError and WriteToLogUnsafe check
 * loggerConfigured first. CheckConfigFileForChange later rehashes the same file and reloads it
 * when its content changes. WriteToLogUnsafe walks a params array of LogCommand markers, each
 * followed by a fixed number of arguments, and concatenates the fragments returned by the Add*
 * helpers. Each finished record goes to log4net when enabled, to Utility.LogToMem when
 * PushInfoLogsToMem is set, and to AdHocContext.CustomLogsHandler when one is assigned.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using AdHoc.DataStorage;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;
using Teltera.Fusion;
using log4net;
using System.Diagnostics;
using System.Web;
using System.Threading;
using System.Xml;
using Filter = Teltera.AdHoc.Filter;

namespace Teltera.AdHoc
{
    /// <summary>
    /// Holds only static state, so every caller in the process shares one Logger, one error ring
    /// and one set of switches. Only the error ring is accessed under errorsLocker.
    /// </summary>
    static class Log
    {
        /// <summary>
        /// Turns true only after ConfigureLogger has loaded a configuration file that exists; the
        /// in-memory fallback leaves it false. WriteError, WriteToLogUnsafe and
        /// CheckConfigFileForChange test it before using log4net, and ConfigureLogger returns early
        /// once it is set.
        /// </summary>
        static bool loggerConfigured = false;
        /// <summary>
        /// Hash of the configuration file's text as of the last load or refresh.
        /// CheckConfigFileForChange compares a fresh hash against it to decide whether to reload.
        /// </summary>
        private static string configDataHash;
        /// <summary>
        /// Path of the log4net XML file picked by ConfigureLogger. It stays null when no
        /// HttpContext was present, and it is also the file that CheckConfigFileForChange rehashes.
        /// </summary>
        private static string xmlConfigFile = null;

        /// <summary>
        /// When true, both info and error records are also handed to Utility.LogToMem.
        /// WriteToLogUnsafe then builds messages even if log4net is not configured or its info
        /// level is off.
        /// </summary>
        internal static bool PushInfoLogsToMem = false;
        /// <summary>
        /// Substring filter for info records sent to memory: null or empty lets every record
        /// through, otherwise only records containing it are kept. WriteError does not consult it,
        /// so errors always go to memory while the push is on.
        /// </summary>
        internal static string MatchForMem = "";
        /// <summary>
        /// Index of the slot the next error will occupy. The newest entry sits one slot before it,
        /// wrapping to loopSize - 1 when it is 0.
        /// </summary>
        private static int loopStart = 0;
        /// <summary>
        /// Capacity of the error ring. It must stay declared above errorsOccurred: static
        /// initializers run in text order, so moving it below would size the array from the default
        /// value 0.
        /// </summary>
        private static int loopSize = 1000;
        /// <summary>
        /// Circular buffer of formatted error lines, written by WriteError and read newest first by
        /// GetErrorsHistory. Once it is full, each new error overwrites the oldest one.
        /// </summary>
        private static string[] errorsOccurred = new string[loopSize];
        /// <summary>
        /// Guards errorsOccurred, loopStart and ErrorsRecorded together. It is taken through
        /// EntityLocker, with true in WriteError and false in GetErrorsHistory.
        /// </summary>
        private static ReaderWriterLockSlim errorsLocker = new ReaderWriterLockSlim();
        /// <summary>
        /// Number of valid entries in the ring. It grows by one per error until it reaches loopSize
        /// and then stays there, and GetErrorsHistory prints exactly this many lines.
        /// </summary>
        internal static int ErrorsRecorded = 0;

        /// <summary>
        /// Reads the whole configuration file and returns its hash from
        /// HashingToolkit.GetLiteralHash. An empty file gives an empty string. Any exception, such
        /// as a null path, a missing file or an access failure, is swallowed and also gives an
        /// empty string, so callers never see a throw from here.
        /// </summary>
        private static string GetConfigFileHash()
        {
            try
            {
                string content;

                // The using block disposes the reader right after ReadToEnd, so the file is not
                // held open between checks.
                using (var sr = new StreamReader(xmlConfigFile))
                    content = sr.ReadToEnd();

                if (!string.IsNullOrEmpty(content))
                    return HashingToolkit.GetLiteralHash(content);
                else
                    return "";
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Reloads the log4net configuration when the file's content hash differs from the stored
        /// one, and returns a status sentence saying what happened. It does nothing until
        /// ConfigureLogger has loaded a real file, so the in-memory fallback configuration is never
        /// replaced from here.
        /// </summary>
        internal static string CheckConfigFileForChange()
        {
            if (AdHocContext.DisableLogging)
                return "Disabled";

            if (!loggerConfigured || !File.Exists(xmlConfigFile))
                return "Either log4net not initialized yet, or config file doesn't exist";

            // A failed read returns an empty hash. That differs from any non-empty stored hash and
            // so leads into the reload below.
            var currentConfigDataHash = GetConfigFileHash();

            if (currentConfigDataHash == configDataHash)
                return "No changes were found in config file";
            
            // Applies the file through log4net's XmlConfigurator. The stored hash is updated only
            // after this call returns, so if it throws, the next check sees a change again and
            // retries.
            log4net.Config.XmlConfigurator.Configure(new FileInfo(xmlConfigFile));
            configDataHash = currentConfigDataHash;
            return "Log4net configuration was refreshed successfully";
        }

        /// <summary>
        /// Sets up Logger once per process. It picks a config path (a stored LoggingConfigLocation
        /// setting, otherwise log4net.xml in the web root) and loads the file if it exists.
        /// Otherwise it installs an in-memory event-log configuration and records a fatal warning.
        /// Because loggerConfigured stays false on the fallback path, later calls repeat the whole
        /// attempt until a file is found.
        /// </summary>
        internal static void ConfigureLogger()
        {
            // With logging disabled nothing is configured, and Logger keeps whatever value it had:
            // null if it was never assigned.
            if (AdHocContext.DisableLogging)
                return;

            // Skips repeat calls after a successful file load, so a changed path setting is not
            // read again. Changes to the content of the same file are handled by
            // CheckConfigFileForChange instead.
            if (loggerConfigured)
                return;

            // The path can only be resolved inside a web request, since both the storage lookup
            // and the application-root mapping run in this branch. Outside a request,
            // xmlConfigFile keeps its previous value.
            if (HttpContext.Current != null)
            {
                // An explicit LoggingConfigLocation from storage wins over the default location,
                // but only when a storage provider is available and the value is non-empty.
                if (AdHocContext.Storage.ProviderAvailable && !String.IsNullOrEmpty(StorageUtility.GetStringValue("LoggingConfigLocation")))
                {
                    xmlConfigFile = StorageUtility.GetStringValue("LoggingConfigLocation");
                }
                else
                {
                    if (HttpContext.Current.Server != null)
                    {
                        // MapPath("~/") returns the physical application root. When it is empty
                        // the bare file name is used, which File.Exists then resolves against the
                        // process's current directory.
                        string webAppRoot = HttpContext.Current.Server.MapPath("~/");
                        if (!string.IsNullOrEmpty(webAppRoot))
                            xmlConfigFile = Path.Combine(webAppRoot, "log4net.xml");
                        else
                            xmlConfigFile = "log4net.xml";
                    }
                }
            }

            // Text of the fatal message recorded through the fallback configuration. It stays null
            // only on the success path, which returns before it is used.
            string xmlConfigShortWarning = null;
            // The checks run in this order: with no request context no path could be resolved;
            // otherwise an existing file is loaded and the method returns; otherwise the missing
            // path is reported. The first and last cases both fall through to the fallback
            // configuration built below.
            if (HttpContext.Current == null)
                xmlConfigShortWarning = "Unable to find proper log4net configuration file location because HttpContext does not exist at the moment of log4net initialization";
            else if (xmlConfigFile != null && File.Exists(xmlConfigFile))
            {
                // The LogHandler receives the repository and logger names plus the file.
                // loggerConfigured is set only after it is constructed, so a throw here leaves the
                // flag false.
                Logger = new LogHandler("TelteraRepository", "TelteraLog", new FileInfo(xmlConfigFile));
                // The hash is taken right after loading, so the first CheckConfigFileForChange
                // call reports no change unless the file has been edited since.
                configDataHash = GetConfigFileHash();
                loggerConfigured = true;
                return;
            }
            else
                xmlConfigShortWarning = "Could not find log4net configuration file at: " + xmlConfigFile;
            // Builds the fallback configuration entirely in memory: a log4net element holding one
            // appender with applicationName and a pattern layout, plus a root element with a level
            // and an appender-ref.
            var configDocument = new XmlDocument();

            XmlElement log4netElement = configDocument.CreateElement("log4net");
            configDocument.AppendChild(log4netElement);

            XmlElement appenderElement = configDocument.CreateElement("appender");
            log4netElement.AppendChild(appenderElement);

            // The appender writes through log4net's EventLogAppender. The appender-ref added under
            // root points to it by this same name, so the two strings must match.
            appenderElement.SetAttribute("name", "EventLogAppender");
            appenderElement.SetAttribute("type", "log4net.Appender.EventLogAppender");

            XmlElement applicationNameElement = configDocument.CreateElement("applicationName");
            appenderElement.AppendChild(applicationNameElement);
            applicationNameElement.SetAttribute("value", "Teltera");

            XmlElement layoutElement = configDocument.CreateElement("layout");
            appenderElement.AppendChild(layoutElement);
            layoutElement.SetAttribute("type", "log4net.Layout.PatternLayout");

            XmlElement conversionPatternElement = configDocument.CreateElement("conversionPattern");
            layoutElement.AppendChild(conversionPatternElement);
            // Each line renders as the date, the thread in brackets, the level padded to five
            // characters, the logger name, the NDC property in brackets, then the message and a
            // newline.
            conversionPatternElement.SetAttribute("value", "%date [%thread] %-5level %logger [%property{NDC}] - %message%newline");

            XmlElement rootElement = configDocument.CreateElement("root");
            log4netElement.AppendChild(rootElement);

            XmlElement levelElement = configDocument.CreateElement("level");
            rootElement.AppendChild(levelElement);
            levelElement.SetAttribute("value", "OFF");

            XmlElement appenderRefElement = configDocument.CreateElement("appender-ref");
            rootElement.AppendChild(appenderRefElement);
            appenderRefElement.SetAttribute("ref", "EventLogAppender");

            // The handler is built from the element, not from a file. loggerConfigured is not set
            // here, so the next ConfigureLogger call starts the search again.
            Logger = new LogHandler("TelteraRepository", "TelteraLog", log4netElement);
            Logger.Fatal(xmlConfigShortWarning);
        }

        /// <summary>
        /// The active LogHandler. Only ConfigureLogger assigns it, so it is null until that method
        /// has run with logging enabled. WriteError and WriteToLogUnsafe reach it only after
        /// checking loggerConfigured.
        /// </summary>
        internal static LogHandler Logger;

        #region Errors_Logging

        /// <summary>
        /// Returns the buffered error lines newest first, one per line, or the word Unavailable
        /// when the current user is not an administrator. The walk starts at loopStart - 1 and
        /// steps backwards ErrorsRecorded times, wrapping from 0 to loopSize - 1.
        /// </summary>
        internal static string GetErrorsHistory
        {
            get
            {
                if (!AdHocSettings.CurrentUserIsAdmin)
                    return "Unavailable";
                var sb = new StringBuilder();
                // The EntityLocker spans the whole walk, so WriteError cannot move loopStart or
                // overwrite slots mid-read. It is taken with false here, against true in
                // WriteError, and the using block closes it after the loop.
                using (new EntityLocker(false, errorsLocker))
                {
                    // Example: after 1003 errors, loopStart is 3 and ErrorsRecorded is 1000, so
                    // the slots visited are 2, 1, 0, 999, 998 and on down to 3, which holds the
                    // oldest surviving entry. After 2 errors, loopStart is 2 and the walk prints
                    // slot 1, then slot 0.
                    for (int i = 0, pos = loopStart - 1; i < ErrorsRecorded; i++, pos--)
                    {
                        // The wrap happens before the read, so pos is never negative. It also
                        // covers the case loopStart = 0, where the first slot read is loopSize -
                        // 1.
                        if (pos < 0)
                            pos = loopSize - 1;
                        sb.AppendLine(errorsOccurred[pos]);
                    }
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Returns a snapshot of the current call stack, one line per frame in the form method,
        /// file:line, starting with this method's own frame. Any failure while capturing or
        /// formatting becomes a descriptive string instead of propagating.
        /// </summary>
        internal static string GetStacktrace()
        {
            try
            {
                // Passing true asks StackTrace to capture file and line details. Without debug
                // symbols, GetFileName returns null, which string.Format renders as empty, and
                // GetFileLineNumber returns 0.
                StackFrame[] frames = new StackTrace(true).GetFrames();
                var result = new StringBuilder();
                for (int i = 0, c = frames.Length; i < c; i++)
                {
                    result.AppendLine(string.Format("{0}, {1}:{2}", frames[i].GetMethod(),
                        frames[i].GetFileName(), frames[i].GetFileLineNumber()));
                }
                return result.ToString();
            }
            catch (Exception ex)
            {
                // The fallback text embeds the failure's own message and stack trace, so the
                // caller still gets something it can log.
                return string.Format("Failed to generate stacktrace snapshot. " +
                    "Exception message: {0}; Exception stacktrace: {1};", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Records an error in up to four places: the in-memory ring (always, even with logging
        /// disabled), log4net when enabled and configured, the memory log when PushInfoLogsToMem is
        /// set, and the custom handler when assigned. A null exception is allowed; in that case a
        /// stack trace of the current call path is generated so the record still shows its origin.
        /// </summary>
        internal static void WriteError(string msg, Exception e)
        {
            // Only the ring update runs under the write lock. The slower stack-trace capture and
            // the output calls happen after it is released.
            using (new EntityLocker(true, errorsLocker))
            {
                // Waning: For some reason DateTime.ToString() may provide incorrect results in some locales.
                // In this case server side issues must be resolved.
                errorsOccurred[loopStart] = String.Concat(DateTime.Now.ToString(), " : ",
                    "Exception=", e == null ? "[none]" : e.Message, "; ", "AdditionalInfo=" + msg);
                // Advances the write slot and wraps it. With loopSize 1000, a write to slot 999
                // sets loopStart to 1000, which is reset to 0, so the next error overwrites the
                // oldest.
                loopStart++;
                if (loopStart >= loopSize)
                    loopStart = 0;
                // The count stops at loopSize. Once the ring is full, it means that every slot
                // holds an entry.
                if (ErrorsRecorded < loopSize)
                    ErrorsRecorded++;
            }

            // Uses the exception's own trace when there is one. Otherwise GetStacktrace captures
            // the path that led to WriteError.
            string stacktraceData = e != null ? e.StackTrace : GetStacktrace();

            // With no exception, the message and the generated trace are folded into one string.
            // With an exception, log4net receives the exception as a separate argument.
            if (!AdHocContext.DisableLogging && loggerConfigured)
            {
                if (e == null)
                    Logger.Error(string.Concat("Teltera msg={", msg, "}; Stacktrace={", stacktraceData, "}"));
                else
                    Logger.Error(msg, e);
            }

            // extraMessage is a string.Format template: {0} receives the stack trace, and doubled
            // braces print as single ones. The exception message is spliced into the template, so
            // its braces are doubled first; otherwise a message like 'bad {x}' would make Format
            // throw. Example: 'a{b}' becomes 'a{{b}}' in the template and prints as 'a{b}'.
            string extraMessage;
            if (e == null)
                extraMessage = "Exception={{NULL, custom stacktrace={{{0}}}}};";
            else
                extraMessage = "Exception={{.Message={{" + (e.Message ?? "").Replace("{", "{{").Replace("}", "}}") + "}} .Stacktrace={{{0}}}}};";

            // msg is concatenated outside the template, so it needs no escaping. For a null
            // exception the result reads ' ERROR ... msg={text}; Exception={NULL, custom
            // stacktrace={trace}};'.
            var composedMsg = " ERROR Teltera msg={" + msg + "}; " + string.Format(extraMessage, stacktraceData);

            // Errors go to memory whenever the push is on. Unlike info records, they are not
            // filtered by MatchForMem.
            if (PushInfoLogsToMem)
                Utility.LogToMem(composedMsg);

            // The custom handler receives the same composed text tagged RecordSeverityLevel.Error,
            // whatever DisableLogging and the log4net configuration say.
            if (AdHocContext.CustomLogsHandler != null)
                AdHocContext.CustomLogsHandler.Invoke(RecordSeverityLevel.Error, composedMsg);
        }

        #endregion

        #region Complex_Logging_Operations

        /// <summary>
        /// Entry point that never throws. Any failure while decoding the parameters or writing,
        /// such as a wrong argument type after a command, is swallowed and the record is dropped.
        /// </summary>
        internal static void WriteToLog(params object[] parameters)
        {
            try
            {
                WriteToLogUnsafe(parameters);
            }
            catch { }
        }

        /// <summary>
        /// Builds one info record from a params array and sends it to log4net, the memory log and
        /// the custom handler. The array may start with a LogArea, which is checked against the
        /// active and restricted area lists. The rest is a sequence of LogCommand values, each
        /// followed by a fixed number of arguments cast to the expected types, so a mismatch throws
        /// InvalidCastException or IndexOutOfRangeException to the caller.
        /// </summary>
        internal static void WriteToLogUnsafe(params object[] parameters)
        {
            // Skips all message building when there is no other sink and log4net cannot take info
            // records. Logger.IsInfoEnabled is read only once loggerConfigured is known to be
            // true. DisableLogging is not checked here, only at the log4net write below.
            if (!PushInfoLogsToMem && AdHocContext.CustomLogsHandler == null)
            {
                if (!loggerConfigured)
                    return;
                if (!Logger.IsInfoEnabled)
                    return;
            }

            string msg = "";
            int paramIndex = 0;
            // Area filtering applies only when the first element is a LogArea. Calls without one
            // are never filtered.
            if (parameters.Length > 0 && parameters[0] is LogArea)
            {
                LogArea logArea = (LogArea)parameters[0];
                // The record is dropped when the active list is non-empty and holds neither
                // LogArea.All nor this area, or when the restricted list is non-empty and holds
                // this area or LogArea.All. Example: an active list of {A} drops an area-B call,
                // and a restricted list of {All} drops every area-tagged call even if the active
                // list admits it.
                if ((AdHocContext.LogActiveAreas != null && AdHocContext.LogActiveAreas.Count > 0 &&
                     !AdHocContext.LogActiveAreas.Contains(LogArea.All) && !AdHocContext.LogActiveAreas.Contains(logArea)) ||
                    (AdHocContext.LogRestrictedAreas != null && AdHocContext.LogRestrictedAreas.Count > 0 &&
                     (AdHocContext.LogRestrictedAreas.Contains(logArea) || AdHocContext.LogRestrictedAreas.Contains(LogArea.All))))
                    return;
                // The area has been consumed, so command decoding starts at the second element.
                paramIndex = 1;
            }
            // Each case appends a fragment and moves paramIndex past the command and its
            // arguments. The step must equal one plus the number of arguments read; otherwise
            // decoding falls out of step with the array.
            while (paramIndex < parameters.Length)
            {
                // An element that is not a LogCommand is treated as None and skipped one slot at a
                // time, so stray values between commands are ignored rather than causing a
                // failure.
                LogCommand command = parameters[paramIndex] is LogCommand ? (LogCommand)parameters[paramIndex] : LogCommand.None;
                switch (command)
                {
                    case LogCommand.AddNameValueCollection:
                        // Layout: command, name, collection, checkForNulls, addStringValues, hence
                        // the step of five. Example: (AddNameValueCollection, "q", nvc, true,
                        // false) with two non-null keys yields 'q::{{count=2; k1:{object};
                        // k2:{object}; }}; '.
                        msg += AddNameValueCollection((string)parameters[paramIndex + 1], (NameValueCollection)parameters[paramIndex + 2], (bool)parameters[paramIndex + 3], (bool)parameters[paramIndex + 4]);
                        paramIndex += 5;
                        break;
                    case LogCommand.AddStringArrayBaseDesc:
                        msg += AddStringArrayBaseDesc((string)parameters[paramIndex + 1], (string[])parameters[paramIndex + 2], (bool)parameters[paramIndex + 3], (bool)parameters[paramIndex + 4]);
                        paramIndex += 5;
                        break;

                    case LogCommand.AddReportInfoData:
                        // ReportInfo takes one flag, so this command spans four slots.
                        msg += AddReportInfoData((string)parameters[paramIndex + 1], (ReportInfo)parameters[paramIndex + 2], (bool)parameters[paramIndex + 3]);
                        paramIndex += 4;
                        break;
                    case LogCommand.AddReportSetData:
                        // No flag follows a ReportSet, so this command spans three slots in total.
                        msg += AddReportSetData((string)parameters[paramIndex + 1], (ReportSet)parameters[paramIndex + 2]);
                        paramIndex += 3;
                        break;
                    case LogCommand.AddColumnListData:
                        msg += AddColumnListData((string)parameters[paramIndex + 1], (List<Column>)parameters[paramIndex + 2], (bool)parameters[paramIndex + 3]);
                        paramIndex += 4;
                        break;

                    case LogCommand.AddMethodCallNote:
                        // Example: (AddMethodCallNote, "Cls", "Run") appends 'Cls.Run called; '.
                        msg += AddMethodCallNote((string)parameters[paramIndex + 1], (string)parameters[paramIndex + 2]);
                        paramIndex += 3;
                        break;
                    case LogCommand.AddMethodExitNote:
                        // Unlike the neighbouring cases, 'as string' turns a non-string argument
                        // into null instead of throwing. Null names then print as empty text in
                        // the concatenation.
                        msg += AddMethodExitNote(parameters[paramIndex + 1] as string, parameters[paramIndex + 2] as string);
                        paramIndex += 3;
                        break;
                    case LogCommand.AddStringValue:
                        msg += AddStringValue((string)parameters[paramIndex + 1], (string)parameters[paramIndex + 2]);
                        paramIndex += 3;
                        break;
                    case LogCommand.AddBase64StringValue:
                        msg += AddBase64StringValue((string)parameters[paramIndex + 1], (string)parameters[paramIndex + 2]);
                        paramIndex += 3;
                        break;
                    case LogCommand.AddStringValues:
                        // The single argument is a string[] of alternating names and values, which
                        // AddStringValues pairs up itself, so this command spans two slots.
                        msg += AddStringValues((string[])parameters[paramIndex + 1]);
                        paramIndex += 2;
                        break;
                    case LogCommand.AddVariableBaseDesc:
                        // The variable slot is passed as object without a cast, so any type,
                        // including null, is accepted.
                        msg += AddVariableBaseDesc((string)parameters[paramIndex + 1], parameters[paramIndex + 2], (bool)parameters[paramIndex + 3]);
                        paramIndex += 4;
                        break;
                    case LogCommand.AddStringListBaseDesc:
                        msg += AddStringListBaseDesc((string)parameters[paramIndex + 1], (List<string>)parameters[paramIndex + 2], (bool)parameters[paramIndex + 3], (bool)parameters[paramIndex + 4]);
                        paramIndex += 5;
                        break;
                    case LogCommand.AddListBaseDesc:
                        msg += AddListBaseDesc((string)parameters[paramIndex + 1], (List<object>)parameters[paramIndex + 2], (bool)parameters[paramIndex + 3], (bool)parameters[paramIndex + 4]);
                        paramIndex += 5;
                        break;
                    case LogCommand.AddArrayBaseDesc:
                        msg += AddArrayBaseDesc((string)parameters[paramIndex + 1], (object[])parameters[paramIndex + 2], (bool)parameters[paramIndex + 3], (bool)parameters[paramIndex + 4]);
                        paramIndex += 5;
                        break;
                    case LogCommand.AddArrayBaseDescArray:
                        // Takes System.Array, so arrays of value types such as int[], which cannot
                        // be cast to object[], can still be listed element by element.
                        msg += AddArrayBaseDescArray((string)parameters[paramIndex + 1], (Array)parameters[paramIndex + 2], (bool)parameters[paramIndex + 3], (bool)parameters[paramIndex + 4]);
                        paramIndex += 5;
                        break;
                    case LogCommand.AddIDbCommandData:
                        msg += AddIDbCommandData((string)parameters[paramIndex + 1], (IDbCommand)parameters[paramIndex + 2]);
                        paramIndex += 3;
                        break;
                    case LogCommand.AddReportData:
                        msg += AddReportData((string)parameters[paramIndex + 1], (Report)parameters[paramIndex + 2]);
                        paramIndex += 3;
                        break;
                    case LogCommand.AddRowData:
                        // The row may be a DataRow or an AdHocDataRow. Anything else, null
                        // included, adds no text, but all five slots are still consumed so
                        // decoding stays aligned.
                        if (parameters[paramIndex + 2] is DataRow)
                            msg += AddRowData((string)parameters[paramIndex + 1], (DataRow)parameters[paramIndex + 2], (bool)parameters[paramIndex + 3], (bool)parameters[paramIndex + 4]);
                        else if (parameters[paramIndex + 2] is AdHocDataRow)
                            msg += AddRowData((string)parameters[paramIndex + 1], (AdHocDataRow)parameters[paramIndex + 2], (bool)parameters[paramIndex + 3], (bool)parameters[paramIndex + 4]);
                        paramIndex += 5;
                        break;

                    case LogCommand.AddFilterData:
                        msg += AddFilterData((string)parameters[paramIndex + 1], (Filter)parameters[paramIndex + 2], (bool)parameters[paramIndex + 3]);
                        paramIndex += 4;
                        break;
                    case LogCommand.AddFilterCollectionData:
                        msg += AddFilterCollectionData((string)parameters[paramIndex + 1], (FilterCollection)parameters[paramIndex + 2], (bool)parameters[paramIndex + 3]);
                        paramIndex += 4;
                        break;
                    case LogCommand.AddFilterListData:
                        msg += AddFilterListData((string)parameters[paramIndex + 1], (List<Filter>)parameters[paramIndex + 2], (bool)parameters[paramIndex + 3]);
                        paramIndex += 4;
                        break;
                    case LogCommand.AddJoinedTableData:
                        msg += AddJoinedTableData((string)parameters[paramIndex + 1], (JoinedTable)parameters[paramIndex + 2], (bool)parameters[paramIndex + 3]);
                        paramIndex += 4;
                        break;
                    case LogCommand.AddJoinedTableCollectionData:
                        msg += AddJoinedTableCollectionData((string)parameters[paramIndex + 1], (JoinedTableCollection)parameters[paramIndex + 2], (bool)parameters[paramIndex + 3]);
                        paramIndex += 4;
                        break;
                    case LogCommand.AddFieldData:
                        msg += AddFieldData((string)parameters[paramIndex + 1], (Field)parameters[paramIndex + 2], (bool)parameters[paramIndex + 3]);
                        paramIndex += 4;
                        break;
                    case LogCommand.AddFieldCollectionData:
                        msg += AddFieldCollectionData((string)parameters[paramIndex + 1], (FieldCollection)parameters[paramIndex + 2], (bool)parameters[paramIndex + 3]);
                        paramIndex += 4;
                        break;

                    case LogCommand.AddColumnData:
                        msg += AddColumnData((string)parameters[paramIndex + 1], (Column)parameters[paramIndex + 2], (bool)parameters[paramIndex + 3]);
                        paramIndex += 4;
                        break;
                    case LogCommand.AddColumnCollectionData:
                        msg += AddColumnCollectionData((string)parameters[paramIndex + 1], (ColumnCollection)parameters[paramIndex + 2], (bool)parameters[paramIndex + 3]);
                        paramIndex += 4;
                        break;
                    case LogCommand.AddColumnArrayData:
                        msg += AddColumnArrayData((string)parameters[paramIndex + 1], (Column[])parameters[paramIndex + 2], (bool)parameters[paramIndex + 3]);
                        paramIndex += 4;
                        break;
                    case LogCommand.AddTableData:
                        msg += AddTableData((string)parameters[paramIndex + 1], (Table)parameters[paramIndex + 2], (bool)parameters[paramIndex + 3]);
                        paramIndex += 4;
                        break;
                    case LogCommand.AddParamData:
                        msg += AddParamData((string)parameters[paramIndex + 1], (Param)parameters[paramIndex + 2], (bool)parameters[paramIndex + 3]);
                        paramIndex += 4;
                        break;
                    case LogCommand.AddParamCollectionData:
                        msg += AddParamCollectionData((string)parameters[paramIndex + 1], (ParamCollection)parameters[paramIndex + 2], (bool)parameters[paramIndex + 3]);
                        paramIndex += 4;
                        break;
                    case LogCommand.AddStoredProcedureData:
                        msg += AddStoredProcedureData((string)parameters[paramIndex + 1], (StoredProcedure)parameters[paramIndex + 2], (bool)parameters[paramIndex + 3]);
                        paramIndex += 4;
                        break;
                    case LogCommand.AddStoredProcedureListData:
                        msg += AddStoredProcedureListData((string)parameters[paramIndex + 1], (List<StoredProcedure>)parameters[paramIndex + 2], (bool)parameters[paramIndex + 3]);
                        paramIndex += 4;
                        break;

                    case LogCommand.AddFusionConnectionData:
                        msg += AddFusionConnectionData((string)parameters[paramIndex + 1], (FusionConnection)parameters[paramIndex + 2]);
                        paramIndex += 3;
                        break;
                    case LogCommand.AddFusionConnectionListData:
                        msg += AddFusionConnectionListData((string)parameters[paramIndex + 1], (List<FusionConnection>)parameters[paramIndex + 2]);
                        paramIndex += 3;
                        break;
                    case LogCommand.AddDataSourceAssignationData:
                        msg += AddDataSourceAssignationData((string)parameters[paramIndex + 1], (DataSourceAssignation)parameters[paramIndex + 2]);
                        paramIndex += 3;
                        break;
                    case LogCommand.AddDataSourceAssignationListData:
                        msg += AddDataSourceAssignationListData((string)parameters[paramIndex + 1], (List<DataSourceAssignation>)parameters[paramIndex + 2]);
                        paramIndex += 3;
                        break;
                    case LogCommand.AddIdbConnectionData:
                        msg += AddIdbConnectionData((string)parameters[paramIndex + 1], (IDbConnection)parameters[paramIndex + 2]);
                        paramIndex += 3;
                        break;
                    case LogCommand.AddFusionColumnData:
                        msg += AddFusionColumnData((string)parameters[paramIndex + 1], (FusionColumn)parameters[paramIndex + 2], (bool)parameters[paramIndex + 3]);
                        paramIndex += 4;
                        break;
                    case LogCommand.AddFusionColumnArrayData:
                        msg += AddFusionColumnArrayData((string)parameters[paramIndex + 1], (FusionColumn[])parameters[paramIndex + 2], (bool)parameters[paramIndex + 3]);
                        paramIndex += 4;
                        break;
                    case LogCommand.AddFusionColumnListData:
                        msg += AddFusionColumnListData((string)parameters[paramIndex + 1], (List<FusionColumn>)parameters[paramIndex + 2], (bool)parameters[paramIndex + 3]);
                        paramIndex += 4;
                        break;
                    case LogCommand.AddFusionTableData:
                        msg += AddFusionTableData((string)parameters[paramIndex + 1], (FusionTable)parameters[paramIndex + 2], (bool)parameters[paramIndex + 3]);
                        paramIndex += 4;
                        break;
                    case LogCommand.AddExtractedColumnData:
                        msg += AddExtractedColumnData((string)parameters[paramIndex + 1], (ExtractedColumn)parameters[paramIndex + 2], (bool)parameters[paramIndex + 3]);
                        paramIndex += 4;
                        break;
                    case LogCommand.AddExtractedColumnListData:
                        msg += AddExtractedColumnListData((string)parameters[paramIndex + 1], (List<ExtractedColumn>)parameters[paramIndex + 2], (bool)parameters[paramIndex + 3]);
                        paramIndex += 4;
                        break;
                    case LogCommand.AddExtractedTableData:
                        msg += AddExtractedTableData((string)parameters[paramIndex + 1], (ExtractedTable)parameters[paramIndex + 2], (bool)parameters[paramIndex + 3]);
                        paramIndex += 4;
                        break;
                    case LogCommand.AddExtractedTableListData:
                        msg += AddExtractedTableListData((string)parameters[paramIndex + 1], (List<ExtractedTable>)parameters[paramIndex + 2], (bool)parameters[paramIndex + 3]);
                        paramIndex += 4;
                        break;
                    case LogCommand.AddExtractedConstraintData:
                        // The single-constraint form has no flag and spans three slots, while the
                        // list form below takes one flag and spans four.
                        msg += AddExtractedConstraintData((string)parameters[paramIndex + 1], (ExtractedConstraint)parameters[paramIndex + 2]);
                        paramIndex += 3;
                        break;
                    case LogCommand.AddExtractedConstraintListData:
                        msg += AddExtractedConstraintListData((string)parameters[paramIndex + 1], (List<ExtractedConstraint>)parameters[paramIndex + 2], (bool)parameters[paramIndex + 3]);
                        paramIndex += 4;
                        break;

                    case LogCommand.AddDataSetNote:
                        msg += AddDataSetNote((string)parameters[paramIndex + 1], (DataSet)parameters[paramIndex + 2]);
                        paramIndex += 3;
                        break;
                    case LogCommand.AddSimpleMessage:
                        // Free-text message taking two slots.
                        msg += AddSimpleMessage((string)parameters[paramIndex + 1]);
                        paramIndex += 2;
                        break;
                    case LogCommand.AddSettingSetterNote:
                        // Emits only 'AdHocSettings.name = ' with no terminator, so the next
                        // command's fragment reads as the assigned value. Example: followed by
                        // AddSimpleMessage with '5', it gives 'AdHocSettings.X = SM:{5}; '.
                        msg += AddSettingSetterNote((string)parameters[paramIndex + 1]);
                        paramIndex += 2;
                        break;
                    // None and any unlisted command advance by one, so the loop always makes
                    // progress and ends.
                    case LogCommand.None:
                        paramIndex++;
                        break;
                    default:
                        paramIndex++;
                        break;
                }
            }

            // Every record is prefixed with the ASP.NET session ID when a request with session
            // state is active, and with UNDEFINED otherwise. Example: 'SID:{abc}; a={b}; '.
            string prefix;
            if (HttpContext.Current != null && HttpContext.Current.Session != null)
                prefix = "SID:{" + HttpContext.Current.Session.SessionID + "}; ";
            else
                prefix = "SID:{UNDEFINED}; ";
                
            msg = prefix + msg;

            // Info reaches log4net only when logging is enabled, a file configuration has been
            // loaded and info is enabled on the logger. The two sinks below do not depend on these
            // checks.
            if (!AdHocContext.DisableLogging && loggerConfigured && Logger.IsInfoEnabled)
                Logger.Info(msg);

            // The memory log gets the prefixed message, so MatchForMem can also match against the
            // session ID part.
            if (PushInfoLogsToMem)
                if (string.IsNullOrEmpty(MatchForMem) || msg.Contains(MatchForMem))
                    Utility.LogToMem(msg);

            // The custom handler receives every record that got this far, tagged
            // RecordSeverityLevel.Info; only the area filter or an exception stops it earlier.
            if (AdHocContext.CustomLogsHandler != null)
                AdHocContext.CustomLogsHandler.Invoke(RecordSeverityLevel.Info, msg);
        }

        #endregion

        #region Helper_methods

        /// <summary>
        /// Summarises a DataSet without its data: the table count plus each table's row count.
        /// Example: two tables with 3 and 0 rows give 'ds:{dataset with 2 tables; records
        /// numbers=[3; 0; ] }; ', and a null set gives 'ds:{null}; '.
        /// </summary>
        internal static string AddDataSetNote(string name, DataSet ds)
        {
            string res = name + ":{";
            if (ds == null)
                res += "null";
            else
            {
                res += "dataset with " + ds.Tables.Count.ToString() + " tables; records numbers=[";
                // A null table entry is reported as <null> in its position instead of being read
                // through Rows.
                foreach (DataTable dt in ds.Tables)
                    if (dt == null)
                        res += "<null>; ";
                    else
                        res += dt.Rows.Count.ToString() + "; ";
                res += "] ";
            }
            res += "}; ";
            return res;
        }

        /// <summary>
        /// Fragment marking entry into className.methodName, e.g. 'Cls.Run called; '. Null parts
        /// print as empty text.
        /// </summary>
        internal static string AddMethodCallNote(string className, string methodName)
        {
            return className + "." + methodName + " called; ";
        }

        /// <summary>
        /// Matching exit fragment, e.g. 'Cls.Run returns; '.
        /// </summary>
        internal static string AddMethodExitNote(string className, string methodName)
        {
            return className + "." + methodName + " returns; ";
        }

        /// <summary>
        /// Basic name/value fragment that most other helpers build on: 'name={value}; '. A null
        /// value shows as [null], and any other value is copied verbatim, braces included.
        /// </summary>
        internal static string AddStringValue(string name, string value)
        {
            return name + "={" + (value ?? "[null]") + "}; ";
        }

        /// <summary>
        /// Describes a NameValueCollection by its count. With checkForNulls it also describes each
        /// key's value through AddVariableBaseDesc, and addStringValues decides whether the value
        /// text is included or only its null/object state. For a key with several values, the
        /// indexer returns them joined by commas.
        /// </summary>
        internal static string AddNameValueCollection(string name, NameValueCollection collection, bool checkForNulls,
                                                      bool addStringValues)
        {
            // Collection fragments open with '::{{' and close with '}}; '. These braces stay
            // doubled in the output because the string never passes through string.Format.
            string res = name + "::{{";
            if (collection == null)
            {
                res += "null}}; ";
                return res;
            }
            res += "count=" + collection.Count.ToString();
            if (checkForNulls)
            {
                res += "; ";
                foreach (var key in collection.AllKeys)
                    res += AddVariableBaseDesc(key, collection[key], addStringValues);
            }
            res += "}}; ";
            return res;
        }

        /// <summary>
        /// Encodes the value's UTF-8 bytes as Base64, so line breaks, braces or markup inside it
        /// cannot disturb the record's own delimiters, and adds a _B64 suffix to the name. Example:
        /// 'hi' under name n becomes 'n_B64={aGk=}; '.
        /// </summary>
        internal static string AddBase64StringValue(string name, string value)
        {
            // Null or empty values are not encoded and keep the plain name, so they show as [null]
            // or as empty braces.
            if (string.IsNullOrEmpty(value))
                return AddStringValue(name, value);

            string base64Value = Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
            return Log.AddStringValue(name + "_B64", base64Value);
        }

        /// <summary>
        /// Turns a flat array of alternating names and values into consecutive AddStringValue
        /// fragments. Example: ["a","1","b","2"] gives 'a={1}; b={2}; '. Null or empty input yields
        /// an empty string.
        /// </summary>
        internal static string AddStringValues(params string[] list)
        {
            if ((list == null) || (list.Length == 0))
                return "";
            // An odd count cannot be paired. Throwing and catching gives the exception a stack
            // trace before it is passed to Logger.Error, and the method then returns an empty
            // fragment.
            if (list.Length%2 != 0)
            {
                try
                {
                    throw new Exception("Odd number of arguments in AddStringValues");
                }
                catch (Exception e)
                {
                    Logger.Error("", e);
                }
                return "";
            }
            // i advances by two and always lands on a name. The even length checked above keeps i
            // + 1 in range.
            int i = 0;
            string res = "";
            while (i < list.Length)
            {
                res += AddStringValue(list[i], list[i + 1]);
                i += 2;
            }
            return res;
        }

        /// <summary>
        /// Describes any value without assuming its type: 'name:{null}; ', 'name:{dbNull}; ' for
        /// DBNull, or 'name:{object}; ', extended to 'name:{object='text'}; ' when addStringValue
        /// is true. Example: ("x", 5, true) gives 'x:{object='5'}; '.
        /// </summary>
        internal static string AddVariableBaseDesc(string name, object variable, bool addStringValue)
        {
            string res = name + ":{";
            if (variable == null)
                res += "null";
            else if (Convert.IsDBNull(variable))
                res += "dbNull";
            else
            {
                res += "object";
                if (addStringValue)
                {
                    string strValueAsWritten;
                    // A ToString override that throws does not abort the record; its exception
                    // message appears in square brackets in place of the quoted text.
                    try
                    {
                        strValueAsWritten = "'" + variable.ToString() + "'";
                    }
                    catch (Exception ex)
                    {
                        strValueAsWritten = "[" + ex.Message + "]";
                    }
                    res += "=" + strValueAsWritten;
                }
            }
            res += "}; ";
            return res;
        }

        /// <summary>
        /// List form of the element listing: the count first, then, only when checkForNulls is set,
        /// one '#index' entry per item through AddVariableBaseDesc. Example: ["a", null] with both
        /// flags gives 'l::{{count=2; #0:{object='a'}; #1:{null}; }}; '.
        /// </summary>
        internal static string AddStringListBaseDesc(string name, List<string> list, bool checkForNulls, bool addStringValues)
        {
            string res = name + "::{{";
            if (list == null)
            {
                res += "null}}; ";
                return res;
            }
            res += "count=" + list.Count.ToString();
            if (checkForNulls)
            {
                res += "; ";
                for (int i = 0; i < list.Count; i++)
                    res += AddVariableBaseDesc("#" + i.ToString(), list[i], addStringValues);
            }
            res += "}}; ";
            return res;
        }

        /// <summary>
        /// Same shape as AddStringListBaseDesc for string arrays, reporting 'length=' instead of
        /// 'count='.
        /// </summary>
        internal static string AddStringArrayBaseDesc(string name, string[] sArr, bool checkForNulls, bool addStringValues)
        {
            string res = name + "::{{";
            if (sArr == null)
            {
                res += "null}}; ";
                return res;
            }
            res += "length=" + sArr.Length.ToString();
            if (checkForNulls)
            {
                res += "; ";
                for (int i = 0; i < sArr.Length; i++)
                    res += AddVariableBaseDesc("#" + i.ToString(), sArr[i], addStringValues);
            }
            res += "}}; ";
            return res;
        }

        /// <summary>
        /// Same listing for a List&lt;object&gt;. Elements of any type are described through
        /// AddVariableBaseDesc.
        /// </summary>
        internal static string AddListBaseDesc(string name, List<object> list, bool checkForNulls, bool addStringValues)
        {
            string res = name + "::{{";
            if (list == null)
            {
                res += "null}}; ";
                return res;
            }
            res += "count=" + list.Count.ToString();
            if (checkForNulls)
            {
                res += "; ";
                for (int i = 0; i < list.Count; i++)
                    res += AddVariableBaseDesc("#" + i.ToString(), list[i], addStringValues);
            }
            res += "}}; ";
            return res;
        }

        /// <summary>
        /// Same listing for object[]. Arrays of value types are not convertible to object[] and go
        /// through AddArrayBaseDescArray instead.
        /// </summary>
        internal static string AddArrayBaseDesc(string name, object[] array, bool checkForNulls, bool addStringValues)
        {
            string res = name + "::{{";
            if (array == null)
            {
                res += "null}}; ";
                return res;
            }
            res += "length=" + array.Length.ToString();
            if (checkForNulls)
            {
                res += "; ";
                for (int i = 0; i < array.Length; i++)
                    res += AddVariableBaseDesc("#" + i.ToString(), array[i], addStringValues);
            }
            res += "}}; ";
            return res;
        }

        /// <summary>
        /// Same listing over System.Array. Each element is read with GetValue(i), which boxes
        /// value-type elements; GetValue with a single index requires a one-dimensional array.
        /// </summary>
        internal static string AddArrayBaseDescArray(string name, Array array, bool checkForNulls, bool addStringValues)
        {
            string res = name + "::{{";
            if (array == null)
            {
                res += "null}}; ";
                return res;
            }
            res += "length=" + array.Length.ToString();
            if (checkForNulls)
            {
                res += "; ";
                for (int i = 0; i < array.Length; i++)
                    res += AddVariableBaseDesc("#" + i.ToString(), array.GetValue(i), addStringValues);
            }
            res += "}}; ";
            return res;
        }

        /// <summary>
        /// Describes a database command: whether it is set, then an '_internals' block with the
        /// connection (only whether it is set), the command text, the timeout and each parameter's
        /// name and value. Each property is read in its own try block, so a getter that throws adds
        /// a '[failure]' entry with its message and the remaining properties are still logged.
        /// </summary>
        internal static string AddIDbCommandData(string name, IDbCommand command)
        {
            // The header states only whether the command is null; false keeps its ToString out of
            // the record.
            string res = AddVariableBaseDesc(name, command, false);
            if (command != null)
            {
                res += name + "_internals:{";
                try
                {
                    res += AddVariableBaseDesc(".Connection", command.Connection, false);
                }
                catch (Exception ex)
                {
                    res += AddStringValue(".Connection[failure]", ex.Message);
                }
                try
                {
                    res += AddVariableBaseDesc(".CommandText", command.CommandText, true);
                }
                catch (Exception ex)
                {
                    res += AddStringValue(".CommandText[failure]", ex.Message);
                }
                try
                {
                    res += AddVariableBaseDesc(".CommandTimeout", command.CommandTimeout, true);
                }
                catch (Exception ex)
                {
                    res += AddStringValue(".CommandTimeout[failure]", ex.Message);
                }
                try
                {
                    // If enumerating the parameters fails partway, the fragments already appended
                    // stay and the failure entry follows them.
                    res += ".Parameters:{";
                    // Each parameter prints as '{Name={p}; ; Value:{object='v'}; }'. Its value
                    // text is included because addStringValue is true.
                    foreach (IDataParameter param in command.Parameters)
                        res += "{" + Log.AddStringValue("Name", param.ParameterName) + "; " +
                               Log.AddVariableBaseDesc("Value", param.Value, true) + "}";
                    res += "}; ";
                }
                catch (Exception ex)
                {
                    res += AddStringValue(".Parameters[failure]", ex.Message);
                }
                res += "}; ";
            }
            return res;
        }

        /// <summary>
        /// Describes report metadata: the name and category always. With addExpandedMembersData it
        /// adds the dates, flags, owner and identifiers, plus the string arrays of data sources,
        /// fields and filter tables, each listed with its values.
        /// </summary>
        internal static string AddReportInfoData(string name, ReportInfo ri, bool addExpandedMembersData)
        {
            string res = AddVariableBaseDesc(name, ri, false);
            if (ri != null)
            {
                res += AddStringValue(".Name", ri.Name);
                res += AddStringValue(".Category", ri.Category);
                if (addExpandedMembersData)
                {
                    res += AddVariableBaseDesc(".CreatedDate", ri.CreatedDate, true);
                    res += AddVariableBaseDesc(".Dashboard", ri.Dashboard, true);
                    res += AddStringArrayBaseDesc(".DataSourcesUsed", ri.DataSourcesUsed, true, true);
                    res += AddStringArrayBaseDesc(".FieldsUsed", ri.FieldsUsed, true, true);
                    res += AddStringArrayBaseDesc(".FilterTables", ri.FilterTables, true, true);
                    res += AddStringValue(".ImgUrl", ri.ImgUrl);
                    res += AddVariableBaseDesc(".IsLocked", ri.IsLocked, true);
                    res += AddVariableBaseDesc(".ModifiedDate", ri.ModifiedDate, true);
                    res += AddStringValue(".OwnerName", ri.OwnerName);
                    res += AddVariableBaseDesc(".ReadOnly", ri.ReadOnly, true);
                    res += AddStringValue(".ReportID", ri.ReportID);
                    res += AddStringValue(".TenantID", ri.TenantID);
                    res += AddStringValue(".UrlEncodedName", ri.UrlEncodedName);
                    res += AddVariableBaseDesc(".ViewOnly", ri.ViewOnly, true);
                }
            }
            return res;
        }

        /// <summary>
        /// Logs the whole report as XML, Base64-encoded from UTF-8, under the name plus '_B64XML'.
        /// When serialization throws, '[failure]' is appended to the name and the exception message
        /// is logged unencoded in place of the XML.
        /// </summary>
        internal static string AddReportData(string name, Report report)
        {
            string res = AddVariableBaseDesc(name, report, false);
            if (report != null)
            {
                // base64 is needed to avoid any possible problems with xml tags
                string extendedName = name + "_B64XML";
                string base64XmlValue;
                try
                {
                    base64XmlValue = Convert.ToBase64String(Encoding.UTF8.GetBytes(report.WriteXmlWithoutAnyChanges()));
                }
                catch (Exception ex)
                {
                    extendedName += "[failure]";
                    base64XmlValue = ex.Message;
                }
                res += Log.AddStringValue(extendedName, base64XmlValue);
            }
            return res;
        }

        /// <summary>
        /// Same Base64 XML capture as AddReportData, applied to a ReportSet through
        /// WriteXmlWithoutAnyChanges(false, true).
        /// </summary>
        internal static string AddReportSetData(string name, ReportSet reportSet)
        {
            string res = AddVariableBaseDesc(name, reportSet, false);
            if (reportSet != null)
            {
                // base64 is needed to avoid any possible problems with xml tags
                string extendedName = name + "_B64XML";
                string base64XmlValue;
                try
                {
                    base64XmlValue = Convert.ToBase64String(Encoding.UTF8.GetBytes(reportSet.WriteXmlWithoutAnyChanges(false, true)));
                }
                catch (Exception ex)
                {
                    extendedName += "[failure]";
                    base64XmlValue = ex.Message;
                }
                res += Log.AddStringValue(extendedName, base64XmlValue);
            }
            return res;
        }

        /// <summary>
        /// Describes a DataRow. When checkForNulls is set, it also describes each ItemArray cell as
        /// '#index' through AddVariableBaseDesc, with the cell text only if addStringValues is set.
        /// </summary>
        internal static string AddRowData(string name, DataRow row, bool checkForNulls, bool addStringValues)
        {
            string res = AddVariableBaseDesc(name, row, false);
            // Both operands of '&' are evaluated, and the body runs only for a non-null row with
            // checkForNulls true.
            if ((row != null) & checkForNulls)
            {
                res += name + "_items:{";
                for (int i = 0; i < row.ItemArray.Length; i++)
                    res += AddVariableBaseDesc("#" + i.ToString(), row.ItemArray[i], addStringValues);
                res += "}; ";
            }
            return res;
        }

        /// <summary>
        /// Overload for AdHocDataRow that walks its Items list instead of ItemArray. The output
        /// layout matches the DataRow version.
        /// </summary>
        internal static string AddRowData(string name, AdHocDataRow row, bool checkForNulls, bool addStringValues)
        {
            string res = AddVariableBaseDesc(name, row, false);
            if ((row != null) & checkForNulls)
            {
                res += name + "_items:{";
                for (int i = 0; i < row.Items.Count; i++)
                    res += AddVariableBaseDesc("#" + i.ToString(), row.Items[i], addStringValues);
                res += "}; ";
            }
            return res;
        }

        /// <summary>
        /// Describes a filter: the column, the single value and the Values array (listed with text)
        /// always. With addExpandedMembersData it adds the calculated-field ID, flags, operator,
        /// parameter and SQL overrides. DbColumn is shown only as null or object, without its text.
        /// </summary>
        internal static string AddFilterData(string name, Filter filter, bool addExpandedMembersData)
        {
            string res = name + ":{";
            if (filter == null)
                res += "null";
            else
            {
                res += AddStringValue(".Column", filter.Column);
                res += AddVariableBaseDesc(".Value", filter.Value, true);
                res += AddArrayBaseDescArray(".Values", filter.Values, true, true);
                if (addExpandedMembersData)
                {
                    res += AddStringValue(".CalcFieldId", filter.CalcFieldId);
                    res += AddVariableBaseDesc(".Hidden", filter.Hidden, true);
                    res += AddVariableBaseDesc(".Not", filter.Not, true);
                    res += AddVariableBaseDesc(".Operator", filter.Operator, true);
                    res += AddVariableBaseDesc(".Or", filter.Or, true);
                    res += AddVariableBaseDesc(".Parameter", filter.Parameter, true);
                    res += AddVariableBaseDesc(".SqlOverride", filter.SqlOverride, true);
                    res += AddVariableBaseDesc(".CalcSqlOverride", filter.CalcSqlOverride, true);
                    res += AddVariableBaseDesc(".dbColumn", filter.DbColumn, false);
                }
            }
            res += "}; ";
            return res;
        }

        /// <summary>
        /// Lists a FilterCollection as 'length=n' followed by one '#index' AddFilterData fragment
        /// per entry; no flag suppresses the items. The first item follows the length directly,
        /// e.g. 'f::{{length=1#0:{...}; }}; '.
        /// </summary>
        internal static string AddFilterCollectionData(string name, FilterCollection collection, bool addExpandedMembersData)
        {
            string res = name + "::{{";
            if (collection == null)
            {
                res += "null}}; ";
                return res;
            }
            res += "length=" + collection.Count.ToString();
            for (int i = 0; i < collection.Count; i++)
                res += AddFilterData("#" + i.ToString(), collection[i], addExpandedMembersData);
            res += "}}; ";
            return res;
        }

        /// <summary>
        /// List&lt;Filter&gt; counterpart of AddFilterCollectionData, with the same output.
        /// </summary>
        internal static string AddFilterListData(string name, List<Filter> collection, bool addExpandedMembersData)
        {
            string res = name + "::{{";
            if (collection == null)
            {
                res += "null}}; ";
                return res;
            }
            res += "length=" + collection.Count.ToString();
            for (int i = 0; i < collection.Count; i++)
                res += AddFilterData("#" + i.ToString(), collection[i], addExpandedMembersData);
            res += "}}; ";
            return res;
        }

        /// <summary>
        /// Joined table: its name always; the right table and both join columns only with
        /// addExpandedMembersData.
        /// </summary>
        internal static string AddJoinedTableData(string name, JoinedTable jt, bool addExpandedMembersData)
        {
            string res = name + ":{";
            if (jt == null)
                res += "null";
            else
            {
                res += AddStringValue(".TableName", jt.TableName);
                if (addExpandedMembersData)
                {
                    res += AddStringValue(".RightConditionTable", jt.RightConditionTable);
                    res += AddStringValue(".LeftConditionColumn", jt.LeftConditionColumn);
                    res += AddStringValue(".RightConditionColumn", jt.RightConditionColumn);
                }
            }
            res += "}; ";
            return res;
        }

        /// <summary>
        /// Lists each joined table of the collection through AddJoinedTableData and passes the
        /// expanded flag through.
        /// </summary>
        internal static string AddJoinedTableCollectionData(string name, JoinedTableCollection collection,
                                                            bool addExpandedMembersData)
        {
            string res = name + "::{{";
            if (collection == null)
            {
                res += "null}}; ";
                return res;
            }
            res += "length=" + collection.Count.ToString();
            for (int i = 0; i < collection.Count; i++)
                res += AddJoinedTableData("#" + i.ToString(), collection[i], addExpandedMembersData);
            res += "}}; ";
            return res;
        }

        /// <summary>
        /// Field: the column name and description always. Aggregate, format, ordering, subtotal and
        /// target-report details appear only with addExpandedMembersData. Non-string members go
        /// through AddVariableBaseDesc with text, so their value is recorded and not just whether
        /// they are set.
        /// </summary>
        internal static string AddFieldData(string name, Field field, bool addExpandedMembersData)
        {
            string res = name + ":{";
            if (field == null)
                res += "null";
            else
            {
                res += AddStringValue(".ColumnName", field.ColumnName);
                res += AddStringValue(".Description", field.Description);
                if (addExpandedMembersData)
                {
                    res += AddStringValue(".AggregateFunctionKey", field.AggregateFunctionKey);
                    res += AddStringValue(".Coefficient", field.Coefficient);
                    res += AddVariableBaseDesc(".ExtraField", field.ExtraField, true);
                    res += AddStringValue(".FormatString", field.FormatString);
                    res += AddVariableBaseDesc(".Master", field.Master, true);
                    res += AddVariableBaseDesc(".Operator", field.Operator, true);
                    res += AddVariableBaseDesc(".OrderType", field.OrderType, true);
                    res += AddStringValue(".SqlOverride", field.SqlOverride);
                    res += AddVariableBaseDesc(".SubtotalFunction", field.SubtotalFunctionKey, true);
                    res += AddStringValue(".SubtotalTitle", field.SubtotalTitle);
                    res += AddStringValue(".TargetReport", field.TargetReport);
                }
            }
            res += "}; ";
            return res;
        }

        /// <summary>
        /// Lists every field of the collection as '#index' entries after the length.
        /// </summary>
        internal static string AddFieldCollectionData(string name, FieldCollection collection, bool addExpandedMembersData)
        {
            string res = name + "::{{";
            if (collection == null)
            {
                res += "null}}; ";
                return res;
            }
            res += "length=" + collection.Count.ToString();
            for (int i = 0; i < collection.Count; i++)
                res += AddFieldData("#" + i.ToString(), collection[i], addExpandedMembersData);
            res += "}}; ";
            return res;
        }

        /// <summary>
        /// Column: the full name always; the native type and SQL type only with
        /// addExpandedMembersData.
        /// </summary>
        internal static string AddColumnData(string name, Column column, bool addExpandedMembersData)
        {
            string res = name + ":{";
            if (column == null)
                res += "null";
            else
            {
                res += AddStringValue(".FullName", column.FullName);
                if (addExpandedMembersData)
                {
                    res += AddStringValue(".NativeType", column.NativeType);
                    res += AddVariableBaseDesc(".SqlType", column.SqlType, true);
                }
            }
            res += "}; ";
            return res;
        }

        /// <summary>
        /// Column collection listing. AddTableData and AddStoredProcedureData also use it with the
        /// expanded flag off, so nested columns show only their full names.
        /// </summary>
        internal static string AddColumnCollectionData(string name, ColumnCollection collection, bool addExpandedMembersData)
        {
            string res = name + "::{{";
            if (collection == null)
            {
                res += "null}}; ";
                return res;
            }
            res += "length=" + collection.Count.ToString();
            for (int i = 0; i < collection.Count; i++)
                res += AddColumnData("#" + i.ToString(), collection[i], addExpandedMembersData);
            res += "}}; ";
            return res;
        }

        /// <summary>
        /// List&lt;Column&gt; counterpart of AddColumnCollectionData.
        /// </summary>
        internal static string AddColumnListData(string name, List<Column> list, bool addExpandedMembersData)
        {
            string res = name + "::{{";
            if (list == null)
            {
                res += "null}}; ";
                return res;
            }
            res += "length=" + list.Count.ToString();
            for (int i = 0; i < list.Count; i++)
                res += AddColumnData("#" + i.ToString(), list[i], addExpandedMembersData);
            res += "}}; ";
            return res;
        }

        /// <summary>
        /// Column[] counterpart of AddColumnCollectionData.
        /// </summary>
        internal static string AddColumnArrayData(string name, Column[] array, bool addExpandedMembersData)
        {
            string res = name + "::{{";
            if (array == null)
            {
                res += "null}}; ";
                return res;
            }
            res += "length=" + array.Length.ToString();
            for (int i = 0; i < array.Length; i++)
                res += AddColumnData("#" + i.ToString(), array[i], addExpandedMembersData);
            res += "}}; ";
            return res;
        }

        /// <summary>
        /// Table: the full name always. With addExpandedMembersData it adds the type and the
        /// RealColumns collection, whose columns are listed by full name only.
        /// </summary>
        internal static string AddTableData(string name, Table table, bool addExpandedMembersData)
        {
            string res = name + ":{";
            if (table == null)
                res += "null";
            else
            {
                res += AddStringValue(".FullName", table.FullName);
                if (addExpandedMembersData)
                {
                    res += AddVariableBaseDesc(".Type", table.Type, true);
                    res += AddColumnCollectionData(".Columns", table.RealColumns, false);
                }
            }
            res += "}; ";
            return res;
        }

        /// <summary>
        /// Parameter: the name always; the database column type, direction flag and SQL type only
        /// with addExpandedMembersData.
        /// </summary>
        internal static string AddParamData(string name, Param param, bool addExpandedMembersData)
        {
            string res = name + ":{";
            if (param == null)
                res += "null";
            else
            {
                res += AddStringValue(".Name", param.Name);
                if (addExpandedMembersData)
                {
                    res += AddStringValue(".DBColumnType", param.DBColumnType);
                    res += AddVariableBaseDesc(".IsOut", param.IsOut, true);
                    res += AddVariableBaseDesc(".SqlType", param.SqlType, true);
                }
            }
            res += "}; ";
            return res;
        }

        /// <summary>
        /// Lists each parameter of the collection through AddParamData.
        /// </summary>
        internal static string AddParamCollectionData(string name, ParamCollection collection, bool addExpandedMembersData)
        {
            string res = name + "::{{";
            if (collection == null)
            {
                res += "null}}; ";
                return res;
            }
            res += "length=" + collection.Count.ToString();
            for (int i = 0; i < collection.Count; i++)
                res += AddParamData("#" + i.ToString(), collection[i], addExpandedMembersData);
            res += "}}; ";
            return res;
        }

        /// <summary>
        /// Stored procedure: the full name always. With addExpandedMembersData it adds the
        /// parameters and result columns, both in non-expanded form.
        /// </summary>
        internal static string AddStoredProcedureData(string name, StoredProcedure sp, bool addExpandedMembersData)
        {
            string res = name + ":{";
            if (sp == null)
                res += "null";
            else
            {
                res += AddStringValue(".FullName", sp.FullName);
                if (addExpandedMembersData)
                {
                    res += AddParamCollectionData(".Params", sp.Params, false);
                    res += AddColumnCollectionData(".Columns", sp.Columns, false);
                }
            }
            res += "}; ";
            return res;
        }

        /// <summary>
        /// Unlike most list helpers, this one puts '; ' after the count, so items are separated
        /// from it: 'sp::{{count=1; #0:{...}; }}; '.
        /// </summary>
        internal static string AddStoredProcedureListData(string name, List<StoredProcedure> spList, bool addExpandedMembersData)
        {
            string res = name + "::{{";
            if (spList == null)
            {
                res += "null}}; ";
                return res;
            }
            res += "count=" + spList.Count.ToString() + "; ";
            for (int i = 0; i < spList.Count; i++)
                res += AddStoredProcedureData("#" + i.ToString(), spList[i], addExpandedMembersData);
            res += "}}; ";
            return res;
        }

        /// <summary>
        /// Fusion connection reduced to its alias, or 'null'.
        /// </summary>
        internal static string AddFusionConnectionData(string name, FusionConnection connection)
        {
            string res = name + ":{";
            if (connection == null)
                res += "null";
            else
                res += AddStringValue(".Alias", connection.Alias);
            res += "}; ";
            return res;
        }

        /// <summary>
        /// Lists each connection by alias, with '; ' after the count as in
        /// AddStoredProcedureListData.
        /// </summary>
        internal static string AddFusionConnectionListData(string name, List<FusionConnection> list)
        {
            string res = name + "::{{";
            if (list == null)
            {
                res += "null}}; ";
                return res;
            }
            res += "count=" + list.Count.ToString() + "; ";
            for (int i = 0; i < list.Count; i++)
                res += AddFusionConnectionData("#" + i.ToString(), list[i]);
            res += "}}; ";
            return res;
        }

        /// <summary>
        /// Data source assignation: the active flag with its value, the connection alias, and the
        /// source and local temporary table names with their schemas.
        /// </summary>
        internal static string AddDataSourceAssignationData(string name, DataSourceAssignation assignation)
        {
            string res = name + ":{";
            if (assignation == null)
                res += "null";
            else
            {
                res += AddVariableBaseDesc(".Active", assignation.Active, true);
                res += AddStringValue(".ConnectionAlias", assignation.ConnectionAlias);
                res += AddStringValue(".LocalTmpTableName", assignation.LocalTmpTableName);
                res += AddStringValue(".LocalTmpTableSchema", assignation.LocalTmpTableSchema);
                res += AddStringValue(".TableName", assignation.TableName);
                res += AddStringValue(".TableSchema", assignation.TableSchema);
            }
            res += "}; ";
            return res;
        }

        /// <summary>
        /// Lists each assignation through AddDataSourceAssignationData.
        /// </summary>
        internal static string AddDataSourceAssignationListData(string name, List<DataSourceAssignation> list)
        {
            string res = name + "::{{";
            if (list == null)
            {
                res += "null}}; ";
                return res;
            }
            res += "count=" + list.Count.ToString() + "; ";
            for (int i = 0; i < list.Count; i++)
                res += AddDataSourceAssignationData("#" + i.ToString(), list[i]);
            res += "}}; ";
            return res;
        }

        /// <summary>
        /// Describes a connection only by its connection string, which goes through
        /// Utility.ConcealString before it is logged and is included as text. A null connection
        /// yields 'name:{null}; '.
        /// </summary>
        internal static string AddIdbConnectionData(string name, IDbConnection connection)
        {
            string res = name + ":{";
            if (connection == null)
                res += "null";
            else
                res += AddVariableBaseDesc(".ConnectionString", Utility.ConcealString(connection.ConnectionString), true);
            res += "}; ";
            return res;
        }

        /// <summary>
        /// Fusion column: the name always; the DbType and SqlType only with addExpandedMembersData.
        /// </summary>
        internal static string AddFusionColumnData(string name, FusionColumn column, bool addExpandedMembersData)
        {
            string res = name + ":{";
            if (column == null)
                res += "null";
            else
            {
                res += AddStringValue(".Name", column.Name);
                if (addExpandedMembersData)
                {
                    res += AddStringValue(".DbType", column.DbType);
                    res += AddStringValue(".SqlType", column.SqlType);
                }
            }
            res += "}; ";
            return res;
        }

        /// <summary>
        /// Array form of the fusion column listing.
        /// </summary>
        internal static string AddFusionColumnArrayData(string name, FusionColumn[] array, bool addExpandedMembersData)
        {
            string res = name + "::{{";
            if (array == null)
            {
                res += "null}}; ";
                return res;
            }
            res += "length=" + array.Length.ToString();
            for (int i = 0; i < array.Length; i++)
                res += AddFusionColumnData("#" + i.ToString(), array[i], addExpandedMembersData);
            res += "}}; ";
            return res;
        }

        /// <summary>
        /// List form of the fusion column listing, also used by AddFusionTableData.
        /// </summary>
        internal static string AddFusionColumnListData(string name, List<FusionColumn> list, bool addExpandedMembersData)
        {
            string res = name + "::{{";
            if (list == null)
            {
                res += "null}}; ";
                return res;
            }
            res += "length=" + list.Count.ToString();
            for (int i = 0; i < list.Count; i++)
                res += AddFusionColumnData("#" + i.ToString(), list[i], addExpandedMembersData);
            res += "}}; ";
            return res;
        }

        /// <summary>
        /// Fusion table: schema and name. With addExpandedMembersData it adds the columns, which
        /// then also show their expanded DbType and SqlType because the same flag is passed down.
        /// </summary>
        internal static string AddFusionTableData(string name, FusionTable table, bool addExpandedMembersData)
        {
            string res = name + ":{";
            if (table == null)
                res += "null";
            else
            {
                res += AddStringValue(".Schema", table.Schema);
                res += AddStringValue(".Name", table.Name);
                if (addExpandedMembersData)
                    res += AddFusionColumnListData(".Columns", table.Columns, addExpandedMembersData);
            }
            res += "}; ";
            return res;
        }

        /// <summary>
        /// Extracted column: the name always; the DbType and SqlType only with
        /// addExpandedMembersData.
        /// </summary>
        internal static string AddExtractedColumnData(string name, ExtractedColumn column, bool addExpandedMembersData)
        {
            string res = name + ":{";
            if (column == null)
                res += "null";
            else
            {
                res += AddStringValue(".Name", column.Name);
                if (addExpandedMembersData)
                {
                    res += AddStringValue(".DbType", column.DbType);
                    res += AddStringValue(".SqlType", column.SqlType);
                }
            }
            res += "}; ";
            return res;
        }

        /// <summary>
        /// Lists each extracted column through AddExtractedColumnData.
        /// </summary>
        internal static string AddExtractedColumnListData(string name, List<ExtractedColumn> list, bool addExpandedMembersData)
        {
            string res = name + "::{{";
            if (list == null)
            {
                res += "null}}; ";
                return res;
            }
            res += "length=" + list.Count.ToString();
            for (int i = 0; i < list.Count; i++)
                res += AddExtractedColumnData("#" + i.ToString(), list[i], addExpandedMembersData);
            res += "}}; ";
            return res;
        }

        /// <summary>
        /// Extracted table: schema and name. With addExpandedMembersData it adds the columns, also
        /// in expanded form.
        /// </summary>
        internal static string AddExtractedTableData(string name, ExtractedTable table, bool addExpandedMembersData)
        {
            string res = name + ":{";
            if (table == null)
                res += "null";
            else
            {
                res += AddStringValue(".Schema", table.Schema);
                res += AddStringValue(".Name", table.Name);
                if (addExpandedMembersData)
                    res += AddExtractedColumnListData(".Columns", table.Columns, addExpandedMembersData);
            }
            res += "}; ";
            return res;
        }

        /// <summary>
        /// Lists each extracted table, passing the expanded flag down to the tables and their
        /// columns.
        /// </summary>
        internal static string AddExtractedTableListData(string name, List<ExtractedTable> list, bool addExpandedMembersData)
        {
            string res = name + "::{{";
            if (list == null)
            {
                res += "null}}; ";
                return res;
            }
            res += "length=" + list.Count.ToString();
            for (int i = 0; i < list.Count; i++)
                res += AddExtractedTableData("#" + i.ToString(), list[i], addExpandedMembersData);
            res += "}}; ";
            return res;
        }

        /// <summary>
        /// Constraint: schema, table and column for both the primary and the foreign side.
        /// </summary>
        internal static string AddExtractedConstraintData(string name, ExtractedConstraint constraint)
        {
            string res = name + ":{";
            if (constraint == null)
                res += "null";
            else
            {
                res += AddStringValue(".PrimarySchema", constraint.PrimarySchema);
                res += AddStringValue(".PrimaryTable", constraint.PrimaryTable);
                res += AddStringValue(".PrimaryColumn", constraint.PrimaryColumn);
                res += AddStringValue(".ForeignSchema", constraint.ForeignSchema);
                res += AddStringValue(".ForeignTable", constraint.ForeignTable);
                res += AddStringValue(".ForeignColumn", constraint.ForeignColumn);
            }
            res += "}; ";
            return res;
        }

        /// <summary>
        /// Here the flag decides whether constraints are listed at all: false gives only the
        /// length, and true adds each constraint in full.
        /// </summary>
        internal static string AddExtractedConstraintListData(string name, List<ExtractedConstraint> list, bool addExpandedMembersData)
        {
            string res = name + "::{{";
            if (list == null)
            {
                res += "null}}; ";
                return res;
            }
            res += "length=" + list.Count.ToString();
            if (addExpandedMembersData)
                for (int i = 0; i < list.Count; i++)
                    res += AddExtractedConstraintData("#" + i.ToString(), list[i]);
            res += "}}; ";
            return res;
        }

        /// <summary>
        /// Wraps free text as 'SM:{text}; ' without escaping, so braces inside the text stay as
        /// they are.
        /// </summary>
        internal static string AddSimpleMessage(string msg)
        {
            return "SM:{" + msg + "}; ";
        }

        /// <summary>
        /// Returns 'AdHocSettings.name = ' with no trailing separator; the fragment that follows in
        /// the same record supplies the value.
        /// </summary>
        internal static string AddSettingSetterNote(string name)
        {
            return "AdHocSettings." + name + " = ";
        }

        #endregion

    }
}
