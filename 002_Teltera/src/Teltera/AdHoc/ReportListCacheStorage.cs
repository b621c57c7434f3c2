/*
 * Keeps a process-wide store of report-list caches, one for each combination of tenants with
 * either a saved-reports table and driver or a file-system report path. Each call hashes its
 * inputs into an MD5 key, finds the matching cache, and creates it under a lock on first use. It
 * then forwards the work to that cache: listing, filtering, thumbnails, forms, report definitions
 * and invalidation. Creating a cache also runs the configured ListReports once. Active tells
 * callers whether to use this store at all.
 */
using System;
using System.Text;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Teltera.AdHoc.Database;
using Teltera.Fusion;

namespace Teltera.AdHoc
{
    internal static class ReportListCacheStorage
    {
        /// <summary>
        /// Maps the MD5 key to the cache for one tenant set and source. Entries are added on first
        /// use, one request at a time, and never removed here.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ListReportsCache> reportListCaches =
            new ConcurrentDictionary<string, ListReportsCache>();

        /// <summary>
        /// Tells whether cached lists may be used. A configuration class whose parameterless
        /// ListReports is declared outside the three known config types turns caching off;
        /// otherwise the result is UseCachedFilteredLists.
        /// </summary>
        internal static bool Active
        {
            get
            {
                Log.WriteToLog(
                    LogArea.Caching, LogCommand.AddMethodCallNote,
                    "ReportListCacheStorage", "Active_get");
                // Reflection on the runtime type of the current config finds the public
                // parameterless ListReports. DeclaringType names the class that last declared or
                // overrode it, so a subclass that does not override it still reports a base type
                // and keeps caching available.
                var lrDeclaring = AdHocSettings.AdHocConfig.GetType().
                    GetMethod("ListReports", new Type[] { }).DeclaringType;
                Log.WriteToLog(
                    LogArea.Caching, LogCommand.AddVariableBaseDesc,
                    "lrDeclaring", lrDeclaring, true);
                // For a custom ListReports, false is returned whatever UseCachedFilteredLists
                // says, so the store does not serve lists the custom code would not produce.
                if (lrDeclaring != typeof(AdHocConfig) &&
                    lrDeclaring != typeof(DatabaseAdHocConfig) &&
                    lrDeclaring != typeof(FileSystemAdHocConfig))
                {
                    Log.WriteToLog(
                        LogArea.Caching, LogCommand.AddMethodExitNote,
                        "ReportListCacheStorage", "Active_get");
                    return false;
                }
                var result = AdHocSettings.UseCachedFilteredLists;
                Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote,
                    "ReportListCacheStorage", "Active_get",
                    LogCommand.AddVariableBaseDesc, "result", result, true);
                return result;
            }
        }

        /// <summary>
        /// Builds the key for a database-backed cache from the table name, every tenant in order,
        /// and the driver's combined connection strings. For table "Reports", tenants {"a","b"} and
        /// connection "cs", the hashed text is "###Reports#$#a#$#b#$#cs###". Tenant order counts,
        /// so {"b","a"} gives another key. tenants must not be null, because the foreach would
        /// throw. An empty array adds nothing between the table and the connection part.
        /// </summary>
        internal static string GetListReportsCacheKey(
            string savedReportsTable, string[] tenants, Driver currentDriver)
        {
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodCallNote,
                "ReportListCacheStorage", "GetListReportsCacheKey",
                LogCommand.AddStringValue,
                "savedReportsTable", savedReportsTable,
                LogCommand.AddStringArrayBaseDesc,
                "tenants", tenants, true, true,
                LogCommand.AddVariableBaseDesc,
                "currentDriver", currentDriver, false);
            var sb = new StringBuilder();
            // The "#$#" separators keep neighbouring parts apart, so that moving characters from
            // the table name into the first tenant changes the hashed text.
            sb.Append("###" + savedReportsTable + "#$#");
            foreach (var tenant in tenants)
                sb.Append(tenant + "#$#");
            // Two drivers with the same combined connection strings share one cache for the same
            // table and tenants.
            sb.Append(currentDriver.CombinedConnectionStrings + "###");
            // The MD5 digest keeps the key a fixed length however long the connection strings are.
            var result = Utility.GetMd5Sum(sb.ToString());
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote,
                "ReportListCacheStorage", "GetListReportsCacheKey",
                LogCommand.AddStringValue, "result", result);
            return result;
        }

        /// <summary>
        /// Builds the key for a file-system cache. The report path takes the place of the table and
        /// the connection part. For tenants {"t1"} and path "reports", the hashed text is
        /// "###t1#$#reports###". As in the other overload, tenants must be non-null and their order
        /// changes the key.
        /// </summary>
        internal static string GetListReportsCacheKey(
            string[] tenants, string reportPath)
        {
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodCallNote,
                "ReportListCacheStorage", "GetListReportsCacheKey",
                LogCommand.AddStringValue, "reportPath", reportPath,
                LogCommand.AddStringArrayBaseDesc,
                "tenants", tenants, true, true);
            var sb = new StringBuilder();
            sb.Append("###");
            foreach (var tenant in tenants)
                sb.Append(tenant + "#$#");
            sb.Append(reportPath + "###");
            var result = Utility.GetMd5Sum(sb.ToString());
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote,
                "ReportListCacheStorage", "GetListReportsCacheKey",
                LogCommand.AddStringValue, "result", result);
            return result;
        }

        /// <summary>
        /// Only looks the key up and never creates a cache. A null or empty key returns null
        /// without touching the dictionary, which would throw ArgumentNullException on null. A
        /// missing key also returns null.
        /// </summary>
        internal static ListReportsCache FindByKey(string reportListKey)
        {
            Log.WriteToLog(
                LogArea.Caching, LogCommand.AddMethodCallNote,
                "ReportListCacheStorage", "FindByKey",
                LogCommand.AddStringValue, "reportListKey", reportListKey);
            ListReportsCache lrc = null;
            if (!string.IsNullOrEmpty(reportListKey) &&
                !reportListCaches.TryGetValue(reportListKey, out lrc))
                lrc = null;
            Log.WriteToLog(
                LogArea.Caching, LogCommand.AddMethodExitNote,
                "ReportListCacheStorage", "FindByKey",
                LogCommand.AddVariableBaseDesc, "lrc", lrc, false);
            return lrc;
        }

        /// <summary>
        /// Returns null, without creating anything, when there is no table, no driver, or a driver
        /// that is not an IFusionDriver and has an empty ConnectionString. Fusion drivers therefore
        /// need no connection string of their own. The public wrappers below call straight into the
        /// result, so their inputs must pass this check.
        /// </summary>
        private static ListReportsCache GetListReportsCache(
            string[] tenants, string savedReportsTable, Driver currentDriver)
        {
            Log.WriteToLog(
                LogArea.Caching, LogCommand.AddMethodCallNote,
                "ReportListCacheStorage", "GetListReportsCache",
                LogCommand.AddStringValue,
                "savedReportsTable", savedReportsTable,
                LogCommand.AddStringArrayBaseDesc,
                "tenants", tenants, true, true,
                LogCommand.AddVariableBaseDesc,
                "currentDriver", currentDriver, false);
            if (string.IsNullOrEmpty(savedReportsTable) ||
                currentDriver == null ||
                (!(currentDriver is IFusionDriver) &&
                 string.IsNullOrEmpty(currentDriver.ConnectionString)))
            {
                Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote,
                    "ReportListCacheStorage", "GetListReportsCache");
                return null;
            }
            var key = GetListReportsCacheKey(savedReportsTable, tenants, currentDriver);
            ListReportsCache lrc;
            // The lock makes the lookup, the insert and the ListReports call one step per key.
            // Without it, two threads could each build a cache and both run ListReports. Other
            // threads creating caches wait for this step, including the ListReports call.
            lock (reportListCaches)
            if (!reportListCaches.TryGetValue(key, out lrc))
            {
                lrc = new ListReportsCache(key, tenants, savedReportsTable, currentDriver);
                // The new cache is stored before ListReports runs. If that call comes back here on
                // the same thread, the reentrant lock lets it through and it finds this cache
                // instead of making a second one.
                reportListCaches[key] = lrc;
                // if cache was recreated, force list reports
                AdHocSettings.AdHocConfig.ListReports();
            }
            Log.WriteToLog(
                LogArea.Caching, LogCommand.AddMethodExitNote,
                "ReportListCacheStorage", "GetListReportsCache",
                LogCommand.AddVariableBaseDesc, "lrc", lrc, false);
            return lrc;
        }

        /// <summary>
        /// Same find-or-create step for a file-system source. Only an empty or null reportPath
        /// returns null, and the wrappers dereference the result just as they do for the database
        /// overload.
        /// </summary>
        private static ListReportsCache GetListReportsCache(
            string[] tenants, string reportPath)
        {
            Log.WriteToLog(
                LogArea.Caching, LogCommand.AddMethodCallNote,
                "ReportListCacheStorage", "GetListReportsCache",
                LogCommand.AddStringValue, "reportPath", reportPath,
                LogCommand.AddStringArrayBaseDesc,
                "tenants", tenants, true, true);
            if (string.IsNullOrEmpty(reportPath))
            {
                Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote,
                    "ReportListCacheStorage", "GetListReportsCache");
                return null;
            }
            var key = GetListReportsCacheKey(tenants, reportPath);
            ListReportsCache lrc;
            // Shares its lock object with the database overload, so creation for both kinds of
            // source is serialized.
            lock (reportListCaches)
            if (!reportListCaches.TryGetValue(key, out lrc))
            {
                lrc = new ListReportsCache(key, tenants, reportPath);
                reportListCaches[key] = lrc;
                // if cache was recreated, force list reports
                AdHocSettings.AdHocConfig.ListReports();
            }
            Log.WriteToLog(
                LogArea.Caching, LogCommand.AddMethodExitNote,
                "ReportListCacheStorage", "GetListReportsCache",
                LogCommand.AddVariableBaseDesc, "lrc", lrc, false);
            return lrc;
        }

        /// <summary>
        /// Database-backed listing passes the driver to the cache again, while the path-based
        /// overload needs none. The first call for a new key also triggers ListReports through the
        /// creation step.
        /// </summary>
        internal static ReportInfo[] ListReports(
            string[] tenants, string savedReportsTable, Driver currentDriver)
        {
            return GetListReportsCache(tenants, savedReportsTable, currentDriver)
                .ListReports(currentDriver);
        }

        internal static ReportInfo[] ListReports(string[] tenants, string reportPath)
        {
            return GetListReportsCache(tenants, reportPath).ListReports();
        }

        /// <summary>
        /// Returns the filtered reports together with the ReportSet of each, so callers can avoid a
        /// second lookup per report.
        /// </summary>
        internal static Dictionary<ReportInfo, ReportSet> FilteredListReportsDictionary(
            string[] tenants, string savedReportsTable, Driver currentDriver)
        {
            return GetListReportsCache(tenants, savedReportsTable, currentDriver)
                .FilteredListReportsDictionary();
        }

        internal static Dictionary<ReportInfo, ReportSet> FilteredListReportsDictionary(
            string[] tenants, string reportPath)
        {
            return GetListReportsCache(tenants, reportPath).FilteredListReportsDictionary();
        }

        internal static ReportInfo[] FilteredListReports(
            string[] tenants, string savedReportsTable, Driver currentDriver)
        {
            return GetListReportsCache(tenants, savedReportsTable, currentDriver)
                .FilteredListReports();
        }

        internal static ReportInfo[] FilteredListReports(string[] tenants, string reportPath)
        {
            return GetListReportsCache(tenants, reportPath).FilteredListReports();
        }

        internal static ReportSet[] GetReports(
            string[] tenants, string savedReportsTable, Driver currentDriver)
        {
            return GetListReportsCache(tenants, savedReportsTable, currentDriver)
                .GetReports();
        }

        internal static ReportSet[] GetReports(string[] tenants, string reportPath)
        {
            return GetListReportsCache(tenants, reportPath).GetReports();
        }

        /// <summary>
        /// Reading a thumbnail creates the cache if it is missing, while saving and deleting below
        /// do not.
        /// </summary>
        internal static byte[] GetThumbnail(
            string[] tenants, string savedReportsTable, Driver currentDriver,
            ReportInfo reportInfo)
        {
            return GetListReportsCache(tenants, savedReportsTable, currentDriver)
                .GetThumbnail(reportInfo);
        }

        internal static byte[] GetThumbnail(
            string[] tenants, string reportPath, ReportInfo reportInfo)
        {
            return GetListReportsCache(tenants, reportPath).GetThumbnail(reportInfo);
        }

        internal static bool ThumbnailExists(
            string[] tenants, string savedReportsTable, Driver currentDriver,
            ReportInfo reportInfo)
        {
            return GetListReportsCache(tenants, savedReportsTable, currentDriver)
                .ThumbnailExists(reportInfo);
        }

        internal static bool ThumbnailExists(
            string[] tenants, string reportPath, ReportInfo reportInfo)
        {
            return GetListReportsCache(tenants, reportPath).ThumbnailExists(reportInfo);
        }

        /// <summary>
        /// Works only on a cache that already exists under the given key and does nothing when none
        /// exists, so no cache is created and ListReports is not triggered. Unlike FindByKey, a
        /// null key reaches TryGetValue and throws ArgumentNullException.
        /// </summary>
        internal static void SaveThumbnail(
            string assumedListReportsCacheKey, ReportInfo reportInfo, byte[] thumbnail)
        {
            ListReportsCache listReportsCache;
            if (reportListCaches.TryGetValue(
                assumedListReportsCacheKey, out listReportsCache))
                listReportsCache.UpdateThumbnailInCache(reportInfo, thumbnail);
        }

        /// <summary>
        /// Same rule as SaveThumbnail: an unknown key is ignored silently and a null key throws.
        /// </summary>
        internal static void DeleteThumbnail(
            string assumedListReportsCacheKey, ReportInfo reportInfo)
        {
            ListReportsCache listReportsCache;
            if (reportListCaches.TryGetValue(
                assumedListReportsCacheKey, out listReportsCache))
                listReportsCache.RemoveThumbnailFromCache(reportInfo);
        }

        internal static string GetForm(
            string[] tenants, string savedReportsTable, Driver currentDriver,
            ReportInfo reportInfo)
        {
            return GetListReportsCache(tenants, savedReportsTable, currentDriver)
                .GetForm(reportInfo);
        }

        internal static string GetForm(string[] tenants, string reportPath, ReportInfo reportInfo)
        {
            return GetListReportsCache(tenants, reportPath).GetForm(reportInfo);
        }

        /// <summary>
        /// Saving a form goes through the find-or-create step, so it can create the cache and run
        /// ListReports before the form is stored.
        /// </summary>
        internal static void SaveForm(
            string[] tenants, string savedReportsTable, Driver currentDriver,
            ReportInfo reportInfo, string form)
        {
            GetListReportsCache(tenants, savedReportsTable, currentDriver)
                .UpdateFormInCache(reportInfo, form);
        }

        internal static void SaveForm(
            string[] tenants, string reportPath, ReportInfo reportInfo, string form)
        {
            GetListReportsCache(tenants, reportPath).UpdateFormInCache(reportInfo, form);
        }

        /// <summary>
        /// Removes only the cached form for this report. The cache itself stays in the store.
        /// </summary>
        internal static void DeleteForm(
            string[] tenants, string savedReportsTable, Driver currentDriver,
            ReportInfo reportInfo)
        {
            GetListReportsCache(tenants, savedReportsTable, currentDriver).RemoveFormFromCache(reportInfo);
        }

        internal static void DeleteForm(
            string[] tenants, string reportPath, ReportInfo reportInfo)
        {
            GetListReportsCache(tenants, reportPath).RemoveFormFromCache(reportInfo);
        }

        /// <summary>
        /// Reads the report's XML definition from the cache that matches the tenants, table and
        /// driver.
        /// </summary>
        internal static string GetReportDefinition(
            string[] tenants, string savedReportsTable, Driver currentDriver,
            ReportInfo reportInfo)
        {
            return GetListReportsCache(tenants, savedReportsTable, currentDriver)
                .GetReportXmlDef(reportInfo);
        }

        internal static string GetReportDefinition(
            string[] tenants, string reportPath, ReportInfo reportInfo)
        {
            return GetListReportsCache(tenants, reportPath).GetReportXmlDef(reportInfo);
        }

        /// <summary>
        /// Passes the saved ReportSet to the cache so that later definition reads match what was
        /// just written.
        /// </summary>
        internal static void UpdateReportSetAfterSave(
            string[] tenants, string savedReportsTable, Driver currentDriver,
            ReportInfo reportInfo, ReportSet reportSet)
        {
            GetListReportsCache(tenants, savedReportsTable, currentDriver)
                .UpdateReportXmlDefInCache(reportInfo, reportSet);
        }

        internal static void UpdateReportSetAfterSave(
            string[] tenants, string reportPath, ReportInfo reportInfo, ReportSet reportSet)
        {
            GetListReportsCache(tenants, reportPath).UpdateReportXmlDefInCache(reportInfo, reportSet);
        }

        /// <summary>
        /// Removes only the cached definition. The cache entry in the store is kept, because
        /// nothing in this class removes entries.
        /// </summary>
        internal static void DeleteReportSet(
            string[] tenants, string savedReportsTable, Driver currentDriver,
            ReportInfo reportInfo)
        {
            GetListReportsCache(tenants, savedReportsTable, currentDriver).RemoveReportXmlDefFromCache(reportInfo);
        }

        internal static void DeleteReportSet(
            string[] tenants, string reportPath, ReportInfo reportInfo)
        {
            GetListReportsCache(tenants, reportPath).RemoveReportXmlDefFromCache(reportInfo);
        }

        /// <summary>
        /// Invalidates the matching cache but keeps it in the store. If no cache exists yet, one is
        /// created first, which runs ListReports, and is then invalidated.
        /// </summary>
        internal static void Invalidate(
            string[] tenants, string savedReportsTable, Driver currentDriver)
        {
            GetListReportsCache(tenants, savedReportsTable, currentDriver).Invalidate();
        }

        /// <summary>
        /// Path-based counterpart. A null or empty reportPath makes GetListReportsCache return
        /// null, so this call then throws.
        /// </summary>
        internal static void Invalidate(string[] tenants, string reportPath)
        {
            GetListReportsCache(tenants, reportPath).Invalidate();
        }
    }
}
