/*
 * Handles the load command for the instant report designer. LoadReportSet takes the report full
 * name as its first argument, loads the filtered report set and converts it to JSON with the
 * report set converter. Missing names, unknown reports and unsupported reports all come back as
 * error JSON, and the exception is logged.
 */
using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace Teltera.AdHoc.Webservices
{
    internal static class WebServiceRequestProcessorInstantReport
    {
        internal static readonly JavaScriptSerializer Jss = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue - 3 };

        /// <summary>
        /// A null argument list throws inside the try block and so also returns error JSON instead
        /// of escaping.
        /// </summary>
        public static string LoadReportSet(List<string> wsArgs)
        {
            LogEnter("LoadReportSet", wsArgs);
            string retval;
            try
            {
                if (wsArgs.Count == 0 || String.IsNullOrEmpty(wsArgs[0]))
                {
                    throw new WebServiceException(String.Format(ManagedResources.Instance["RequestShouldContain1Parameter"], "report full name"));
                }

                string report_file_name = wsArgs[0];

                ReportSet report_set = AdHocSettings.AdHocConfig.LoadFilteredReportSet(report_file_name);
                if (report_set != null)
                {
                    // Only dashboards and reports last saved by the instant report designer are
                    // accepted; any other designer type returns a message that the report was
                    // modified in another designer.
                    if (!report_set.IsDashBoard && report_set.ReportSetDesigner != DesignerType.InstantReport)
                    {
                        throw new WebServiceException(String.Format(ManagedResources.Instance["ReportWasModifiedInOldDesigner"], report_file_name));
                    }
                    var report_set_json = new ReportSetJsonConverter().ReportSetToJson(report_set);
                    retval = WebServiceRequestProcessorBase.CreateOkJson(report_set_json);
                }
                else
                {
                    // The not-found message is formatted with an empty string, so the report name
                    // is not included in it.
                    throw new WebServiceException(String.Format(ManagedResources.Instance["ReportLoadingErrorReportIsNotFound"], ""));
                }
            }
            catch (Exception ex)
            {
                retval = WebServiceRequestProcessorBase.CreateErrorJson(ex);
                Log.WriteError(ex.Message, ex);
            }
            LogExit("LoadReportSet");
            return retval;
        }

        #region Logging

        private static void LogEnter(string methodName, List<string> wsArgs)
        {
            WebServiceRequestProcessorBase.LogEnterBase(nameof(WebServiceRequestProcessorInstantReport), methodName, wsArgs);
        }

        /// <summary>
        /// Always logs a null return value, so the response JSON is never written to the exit log.
        /// </summary>
        private static void LogExit(string methodName)
        {
            WebServiceRequestProcessorBase.LogExitBase(nameof(WebServiceRequestProcessorInstantReport), methodName, null);
        }

        #endregion
    }
}
