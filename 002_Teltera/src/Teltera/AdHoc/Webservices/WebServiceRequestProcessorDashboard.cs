/*
 * Handles the web service commands for dashboards, each taking its arguments as a positional
 * string list. Every handler logs on entry and runs its work inside a try block. It returns the
 * JSON from CreateOkJson on success, or from CreateErrorJson after logging the exception, so no
 * exception escapes to the caller. The commands load a saved dashboard, render a tile preview with
 * a partial save of filter changes, store a dashboard as the current master, recompute filters,
 * email a dashboard and list dashboards grouped by category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Web.Script.Serialization;

namespace Teltera.AdHoc.Webservices
{
    internal static class WebServiceRequestProcessorDashboard
    {
        /// <summary>
        /// The serializer's length limit is set just under Int32.MaxValue, so large dashboard
        /// payloads are not rejected for size.
        /// </summary>
        internal static readonly JavaScriptSerializer Jss = new JavaScriptSerializer { MaxJsonLength = Int32.MaxValue - 3 };

        /// <summary>
        /// Argument 0 is the full name of the dashboard, and argument 1, when it is exactly "true",
        /// leaves parameter options out of the JSON. An empty list, a missing name, an unknown
        /// report or a report that is not a dashboard all produce error JSON.
        /// </summary>
        internal static string LoadReportSet(List<string> wsArgs)
        {
            LogEnter("LoadReportSet", wsArgs);
            string retval;
            try
            {
                if (wsArgs.Count == 0 || String.IsNullOrEmpty(wsArgs[0]))
                {
                    throw new WebServiceException(String.Format(ManagedResources.Instance["RequestShouldContain1Parameter"], "report full name"));
                }

                string reportFullName = wsArgs[0];
                bool excludeParameterOptions = wsArgs.Count > 1 && wsArgs[1] == "true";

                ReportSet reportSet = AdHocSettings.AdHocConfig.LoadFilteredReportSet(reportFullName);
                if (reportSet != null)
                {
                    if (!reportSet.IsDashBoard)
                        throw new WebServiceException(String.Format("Report '{0}' is not dashboard", reportFullName));
                    retval = WebServiceRequestProcessorBase.CreateOkJson(
                        new DashboardJsonConverter(excludeParameterOptions, null).ReportSetToJson(reportSet));
                }
                else
                {
                    throw new WebServiceException(String.Format(ManagedResources.Instance["ReportLoadingErrorReportIsNotFound"], ""));
                }
            }
            catch (Exception ex)
            {
                retval = WebServiceRequestProcessorBase.CreateErrorJson(ex);
                Log.WriteError(ex.Message, ex);
            }
            LogExit("LoadReportSet", retval);
            return retval;
        }

        /// <summary>
        /// Refreshes each tile of the stored dashboard whose name also exists in the modified set
        /// by reading in that tile's XML. Tiles missing from the modified set stay as stored, and a
        /// null argument makes the method do nothing.
        /// </summary>
        private static void SyncDashboardTilesForAutoSave(ReportSet reportSet, ReportSet modifiedReportSet)
        {
            if (reportSet == null || modifiedReportSet == null) return;
            var unsavedDashboardTiles = reportSet.Reports.All
                .Where(r => modifiedReportSet.Reports.Contains(r.Name));
            foreach (var dashtile in unsavedDashboardTiles)
            {
                dashtile.JoinedTables.Clear();
                dashtile.ReadXml(modifiedReportSet.Reports[dashtile.Name].WriteXmlWithoutAnyChanges());
            }
        }        

        /// <summary>
        /// Argument 0 is the dashboard JSON and argument 1 the tile's unique name; fewer than two
        /// arguments throws inside the try block and returns error JSON. The preview is rendered
        /// from the set just stored as the current master.
        /// </summary>
        internal static string GetDashboardTilePreview(List<string> wsArgs)
        {
            LogEnter("GetDashboardTilePreview", wsArgs);
            string retval;
            try
            {
                string reportJson = wsArgs[0];
                string tileUniqueName = wsArgs[1];

                bool isFilterSyncronized;
                ReportSet new_master_report_set = WebServiceRequestProcessorBase.GenerateNewReportSetFromJson(out isFilterSyncronized, reportJson, true, true, tileUniqueName);

                Utility.StoreReportSetAsCurrentMaster(new_master_report_set);

                retval = WebServiceRequestProcessorBase.CreateOkJson(
                    WebServiceRequestProcessor.GetRenderedReportSetInner(true, false, new_master_report_set));

                if (isFilterSyncronized)
                {
                    // This is a parial save operation, we have to syncronize dashboard tile xml
                    // What we do:
                    // 1. Load latest master dashboard xml
                    // 2. Merge tiles with the same FullName
                    // 3. Save merged dashboard xml
                    var unsavedReportSet = WebServiceRequestProcessorBase.GenerateNewReportSetFromJson(reportJson, false, true, null);
                    // The second parse passes no tile name, unlike the preview parse, and merges
                    // its tiles into the saved dashboard, not the preview set. Nothing is saved if
                    // the JSON gives no set or no saved dashboard exists with that full name.
                    if (unsavedReportSet != null)
                    {
                        var reportSet = AdHocSettings.AdHocConfig.LoadFilteredReportSet(unsavedReportSet.ReportFullName);
                        if (reportSet != null)
                        {
                            SyncDashboardTilesForAutoSave(reportSet, unsavedReportSet);
                            ReportInfo reportInfo = new ReportInfo(reportSet.ReportFullName);
                            AdHocSettings.AdHocConfig.SaveFilteredReportSetInternal(reportInfo, reportSet);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                retval = WebServiceRequestProcessorBase.CreateErrorJson(ex);
                Log.WriteError(ex.Message, ex);
            }
            // The exit log omits the return value, unlike the other handlers.
            LogExit("GetDashboardTilePreview");

            return retval;
        }

        /// <summary>
        /// An empty tile name is turned into null before parsing; the set built from the JSON is
        /// stored as the current master, and the reply carries no data.
        /// </summary>
        internal static string SyncDashboard(List<string> wsArgs)
        {
            LogEnter("SyncDashboard", wsArgs);
            string retval;
            try
            {
                string json = wsArgs[0];
                string tileUniqueName = String.IsNullOrEmpty(wsArgs[1]) ? null : wsArgs[1];

                ReportSet new_master_report_set = WebServiceRequestProcessorBase.GenerateNewReportSetFromJson(json, true, true, tileUniqueName);

                Utility.StoreReportSetAsCurrentMaster(new_master_report_set);

                retval = WebServiceRequestProcessorBase.CreateOkJson();
            }
            catch (Exception ex)
            {
                retval = WebServiceRequestProcessorBase.CreateErrorJson(ex);
                Log.WriteError(ex.Message, ex);
            }
            LogExit("SyncDashboard", retval);
            return retval;
        }

        /// <summary>
        /// Builds a report set from the JSON in argument 0 and returns only its filters converted
        /// to JSON.
        /// </summary>
        internal static string SyncFilters(List<string> wsArgs)
        {
            LogEnter("SyncFilters", wsArgs);
            string retval;
            try
            {
                if (wsArgs == null || wsArgs.Count == 0)
                {
                    throw new WebServiceException("Method \"SyncFilters\" requires 1 parameter.");
                }

                ReportSet reportSet = WebServiceRequestProcessorBase.GenerateNewReportSetFromJson
                    (wsArgs[0], true, false, null);
                var jsonConverter = new DashboardJsonConverter(false, null);
                retval = WebServiceRequestProcessorBase.CreateOkJson(jsonConverter.FiltersToJson(reportSet));
            }
            catch (Exception ex)
            {
                retval = WebServiceRequestProcessorBase.CreateErrorJson(ex);
                Log.WriteError(ex.Message, ex);
            }
            LogExit("SyncFilters", retval);
            return retval;
        }

        /// <summary>
        /// Arguments are the dashboard JSON, an output format key and the recipient. The message
        /// body comes from the scheduler output type registered for that format. Its subject comes
        /// from the subject format string filled with the report name, and its sender from the
        /// configured from-address. SMTP server, port and secure-connection settings all come from
        /// AdHocSettings.
        /// </summary>
        internal static string SendReportViaEmail(List<string> wsArgs)
        {
            LogEnter("SendReportViaEmail", wsArgs);
            string retval;
            try
            {
                if (wsArgs == null || wsArgs.Count < 3)
                {
                    throw new WebServiceException("Method \"SendReportViaEmail\" requires 3 parameters.");
                }
                string report_json = wsArgs[0];
                string format = wsArgs[1];
                string email_to = wsArgs[2];

                ReportSet reportSet = WebServiceRequestProcessorBase.GenerateNewReportSetFromJson(report_json, true, false, null);
                string reportFullName = reportSet.ReportFullName;
                if (!reportSet.IsDashBoard)
                    throw new WebServiceException(String.Format("Report '{0}' is not dashboard", reportFullName));

                var smtp = new SmtpClient(AdHocSettings.SmtpServer);
                var mail_message = AdHocSettings.SchedulerOutputTypes[format].GenerateMessage(reportSet, true);
                mail_message.Subject = string.Format(AdHocSettings.EmailSubjectFormatString, reportSet.ReportName);
                mail_message.From = new MailAddress(AdHocSettings.EmailFromAddress);
                Utility.SendEmailEx(smtp, email_to, mail_message, AdHocSettings.SmtpSecureConnection, AdHocSettings.SmtpPort);

                retval = WebServiceRequestProcessorBase.CreateOkJson();
            }
            catch (Exception ex)
            {
                retval = WebServiceRequestProcessorBase.CreateErrorJson(ex);
                Log.WriteError("Failed to send report email", ex);
            }
            LogExit("SendReportViaEmail", retval);
            return retval;
        }

        /// <summary>
        /// Takes no arguments. For example, dashboards A and C in "Sales" and B with no category
        /// give Sales with A and C, plus the localized uncategorized name with B, before tree
        /// processing runs.
        /// </summary>
        internal static string GetDashboardCategories()
        {
            LogEnter("GetDashboardCategories");
            string retval;
            try
            {
                var reports = AdHocSettings.AdHocConfig.FilteredListReports();
                var uniqueCategories = new Dictionary<string, List<string>>();

                foreach (var report in reports)
                {
                    if (!report.Dashboard) continue;

                    string category = report.Category;
                    if (string.IsNullOrEmpty(category))
                    {
                        category = ManagedResources.Instance["js_Uncategorized"];
                    }

                    if (!uniqueCategories.ContainsKey(category))
                    {
                        uniqueCategories.Add(category, new List<string>());
                    }

                    uniqueCategories[category].Add(report.FullName);
                }

                var categoryReportListTupple = uniqueCategories.Keys
                    .Select(category => Tuple.Create(category, uniqueCategories[category]))
                    .ToList();

                // The reply is built from this list after ProcessDashboardsTree has run, so
                // whatever that call leaves in the list is what is returned.
                AdHocSettings.AdHocConfig.ProcessDashboardsTree(categoryReportListTupple);

                var convertedValues = new Dictionary<string, object>();
                foreach (var categoryReports in categoryReportListTupple)
                {
                    var category = categoryReports.Item1;
                    var reportFullNames = categoryReports.Item2.ToList();
                    // Assigning through the indexer means that if two entries share a category,
                    // the later entry's names replace the earlier ones.
                    convertedValues[category] = reportFullNames;
                }

                retval = WebServiceRequestProcessorBase.CreateOkJson(convertedValues);
            }
            catch (Exception ex)
            {
                retval = WebServiceRequestProcessorBase.CreateErrorJson(ex);
                Log.WriteError("Failed to get dashboard categories", ex);
            }
            LogExit("GetDashboardCategories", retval);
            return retval;
        }

        #region Logging

        /// <summary>
        /// Both helpers pass this class's name to the shared logger so that entries can be traced
        /// to the dashboard handlers.
        /// </summary>
        private static void LogEnter(string methodName, List<string> wsArgs = null)
        {
            WebServiceRequestProcessorBase.LogEnterBase(nameof(WebServiceRequestProcessorDashboard), methodName, wsArgs);
        }

        private static void LogExit(string methodName, string returnValue = null)
        {
            WebServiceRequestProcessorBase.LogExitBase(nameof(WebServiceRequestProcessorDashboard), methodName, returnValue);
        }

        #endregion
    }
}
