/*
 * Turns report-set JSON into a ReportSet, saves it and answers with a small status JSON. The
 * shared Jss serializer parses the JSON into a dictionary. GenerateNewReportSet wraps that
 * dictionary as a JsonObject and picks either the dashboard converter or the instant-report
 * converter. The new ReportSet becomes AdHocContext.CurrentReportSet before conversion in both
 * branches. SaveReportSet then marks non-dashboards as instant reports, stores the set by its full
 * name and invalidates the cached instance for that name. Every outcome becomes ok or error JSON,
 * built by the Create*Json helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;

namespace Teltera.AdHoc.Webservices
{
    /// <summary>
    /// Contains common methods for WebServiceRequestProcessor and WebServiceResponseExtractor
    /// </summary>
    internal static class WebServiceRequestProcessorBase
    {
        #region Utils methods

        /// <summary>
        /// Serialized report set and store it for future usage by AdHocContext.CurrentReportPart
        /// </summary>
        /// <param name="wsArgs">wsArgs[0] should contain report set as json.</param>
        /// <returns>JSON {"telteraQueryStatus": "ok"} or {"telteraQueryStatus": "error", "error: "some message"}</returns>
        internal static string SaveReportSet(List<string> wsArgs)
        {
            // Logs the incoming arguments.
            LogEnterBase("WebServiceRequestProcessorBase", "SaveReportSet", wsArgs);
            string result;
            try
            {
                // setCrs is false and updateFromSource is true. If wsArgs is empty, wsArgs[0]
                // throws, and the catch below reports that as error JSON.
                var reportSet = GenerateNewReportSetFromJson(wsArgs[0], false, true, null);
                // Dashboards keep whatever designer type their converter gave them.
                if (!reportSet.IsDashBoard)
                    reportSet.ReportSetDesigner = DesignerType.InstantReport;
                var reportInfo = new ReportInfo(reportSet.ReportFullName);
                AdHocSettings.AdHocConfig.SaveFilteredReportSetInternal(reportInfo, reportSet);
                // Runs only after a successful save; if saving throws, invalidation is skipped.
                AdHocContext.InvalidateCrsInstance(reportSet.ReportFullName);
                result = CreateOkJson();
            }
            catch (Exception exc)
            {
                // Every exception is logged and turned into error JSON carrying its message;
                // nothing is rethrown to the caller.
                Log.WriteError(exc.Message, exc);
                result = CreateErrorJson(exc);
            }
            // The exit is logged without the result string on both the ok and the error path.
            LogExitBase("WebServiceRequestProcessorBase", "SaveReportSet");
            return result;
        }

        /// <summary>
        /// isReportChanged can become true only on the dashboard path, from IsReSaveRequired;
        /// instant reports always leave it false.
        /// </summary>
        internal static ReportSet GenerateNewReportSetFromJson(out bool isReportChanged, string jsonString, bool setCrs = true, bool updateFromSource = false, string reportPartName = null)
        {
            // Null or empty input throws WebServiceException. SaveReportSet catches it and returns
            // it as error JSON.
            if (string.IsNullOrEmpty(jsonString))
                throw new WebServiceException("jsonString parameter couldn't be empty.");
            // A JSON object deserializes to Dictionary<string, object>. A top-level array or
            // scalar makes FromObject throw InvalidCastException.
            var reportSetObj = Jss.DeserializeObject(jsonString);
            var reportSet = GenerateNewReportSet(out isReportChanged, reportSetObj, updateFromSource, reportPartName);
            if (reportSet == null) 
                throw new WebServiceException(string.Format("Failed to generate report set from json, json: {0}", jsonString));
            // Even with setCrs false, GenerateNewReportSet has already assigned this report set as
            // current before converting.
            if (setCrs)
                AdHocContext.CurrentReportSet = reportSet;
            return reportSet;
        }
        /// <summary>
        /// Convenience overload that discards the re-save flag.
        /// </summary>
        internal static ReportSet GenerateNewReportSetFromJson(string jsonString, bool setCrs = true, bool updateFromSource = false, string reportPartName = null)
        {
            bool isReportChanged;
            return GenerateNewReportSetFromJson(out isReportChanged, jsonString, setCrs, updateFromSource, reportPartName);
        }

        private static ReportSet GenerateNewReportSet(out bool isReportChanged, object reportSetJson, bool updateFromSource, string reportPartName = null)
        {
            isReportChanged = false;
            ReportSet result;

            var reportSetJsonDictionary = JsonObject.FromObject(reportSetJson);

            // Only the key's presence counts, not its value, so {"isDashboard": false} still takes
            // the dashboard branch.
            if (reportSetJsonDictionary.ContainsKey("isDashboard"))
            {
                // Dashboard :
                var dashboardConverter = new DashboardJsonConverter(updateFromSource, reportPartName);
                var reportSet = new ReportSet();
                // Assigned before the converter runs, so the new set stays current even if
                // conversion throws.
                AdHocContext.CurrentReportSet = reportSet;
                result = reportSet;
                dashboardConverter.JsonToReportSet(reportSetJsonDictionary, result);
                isReportChanged = dashboardConverter.IsReSaveRequired;
            }
            else
            {
                // Instant Report:
                var converter = new ReportSetJsonConverter();
                var reportSet = new ReportSet();
                AdHocContext.CurrentReportSet = reportSet;
                result = reportSet;
                converter.JsonToReportSet(reportSetJsonDictionary, result);
            }
            return result;
        }

        /// <summary>
        /// Creates {"telteraQueryStatus": "error", "error": "#error message#"} json.
        /// </summary>
        /// <param name="error">The error.</param>
        /// <returns>{"telteraQueryStatus": "error", "error": "#error message#"} json.</returns>
        internal static string CreateErrorJson(Exception error)
        {
            // A null error throws NullReferenceException here, when error.Message is read.
            var json = new JsonObject
                       {
                           {"telteraQueryStatus", "error"},
                           {"error", error.Message}
                       };
            return Jss.Serialize(json);
        }

        /// <summary>
        /// Creates {"telteraQueryStatus": "ok"} json.
        /// </summary>
        /// <returns>{"telteraQueryStatus": "ok"} json.</returns>
        internal static string CreateOkJson()
        {
            var json = new JsonObject
                       {
                           {"telteraQueryStatus", "ok"}
                       };
            return Jss.Serialize(json);
        }

        /// <summary>
        /// data is serialized by Jss under the "result" key, next to the ok status.
        /// </summary>
        internal static string CreateOkJson(object data)
        {
            var json = new JsonObject
                       {
                           {"telteraQueryStatus", "ok"},
                           {"result", data}
                       };
            return Jss.Serialize(json);
        }

        internal static void LogEnterBase(string className, string methodName, List<string> wsArgs)
        {
            // A null argument list logs only the method call note, without any arguments.
            if (wsArgs == null)
                Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, className, methodName);
            else
                Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodCallNote, className, methodName, LogCommand.AddStringListBaseDesc, "wsArgs", wsArgs, true, true);
        }
        internal static void LogExitBase(string className, string methodName, string returnValue = null)
        {
            // A null return value logs a bare exit note.
            if (returnValue == null)
                Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, className, methodName);
            else
                Log.WriteToLog(LogArea.WebService, LogCommand.AddMethodExitNote, className, methodName, LogCommand.AddStringValue, "return", returnValue);
        }

        #endregion

        #region Private fields
        /// <summary>
        /// One static serializer is used for all parsing and writing, with its length limit raised
        /// far above the default.
        /// </summary>
        internal static readonly JavaScriptSerializer Jss = new JavaScriptSerializer
                                                            {
                                                                MaxJsonLength = int.MaxValue - 3
                                                            };
        #endregion
    }
}
