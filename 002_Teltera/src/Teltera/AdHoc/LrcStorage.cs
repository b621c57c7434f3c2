/*
 * Keeps one ListReportsCache for each distinct combination of tenants with either a saved-reports
 * table plus driver connection strings or a report path. The caches live in a process-wide
 * concurrent dictionary keyed by a hash of those inputs. GetOrCreateLrc hashes the inputs with
 * GetLrcKey, adds a cache on the first request and calls EnsureInitialized on every fetch; PickLrc
 * only looks up an existing key. Each method writes entry and exit notes to the caching log.
 */
namespace Teltera.AdHoc
{
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Text;
    using Teltera.AdHoc.Database;
    using Teltera.AdHoc.Toolkits;

    internal static class LrcStorage
    {
        /// <summary>
        /// Shared by all threads; entries are added here but no member here removes them.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ListReportsCache> reportListCaches = new ConcurrentDictionary<string, ListReportsCache>();
        /// <summary>
        /// One-way switch: once set, Active stays false for the rest of the process, since nothing
        /// here clears it.
        /// </summary>
        private static bool listReportsOverridden = false;

        internal static void SetListReportsOverridden()
        {
            listReportsOverridden = true;
        }

        internal static bool Active
        {
            // Cached lists are used only when the setting is on and SetListReportsOverridden has
            // not been called.
            get { return AdHocSettings.UseCachedFilteredLists && !listReportsOverridden; }
        }

        /// <summary>
        /// Joins the table name and each tenant, each followed by a '\a' separator, then appends
        /// the driver's combined connection strings and hashes the text. The separator keeps tenant
        /// boundaries apart: ["ab","c"] gives "ab\ac\a" while ["a","bc"] gives "a\abc\a". tenants
        /// must not be null.
        /// </summary>
        internal static string GetLrcKey(string savedReportsTable, string[] tenants, Driver currentDriver)
        {
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodCallNote, "ReportListCacheStorage", "GetListReportsCacheKey", LogCommand.AddStringValue, "savedReportsTable", savedReportsTable, LogCommand.AddStringArrayBaseDesc, "tenants", tenants, true, true, LogCommand.AddVariableBaseDesc, "currentDriver", currentDriver, false);
            StringBuilder sb = new StringBuilder();
            sb.Append(savedReportsTable + '\a');
            foreach(string tenant in tenants)
            {
                sb.Append(tenant + '\a');
            }
            sb.Append(currentDriver.CombinedConnectionStrings);
            string result = HashingToolkit.GetLiteralHash(sb.ToString());
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ReportListCacheStorage", "GetListReportsCacheKey", LogCommand.AddStringValue, "result", result);
            return result;
        }

        /// <summary>
        /// Same scheme for path-based caches: each tenant followed by '\a', then the report path,
        /// hashed.
        /// </summary>
        internal static string GetLrcKey(string[] tenants, string reportPath)
        {
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodCallNote, "ReportListCacheStorage", "GetListReportsCacheKey", LogCommand.AddStringValue, "reportPath", reportPath, LogCommand.AddStringArrayBaseDesc, "tenants", tenants, true, true);
            StringBuilder sb = new StringBuilder();
            foreach(string tenant in tenants)
            {
                sb.Append(tenant + '\a');
            }
            sb.Append(reportPath);
            string result = HashingToolkit.GetLiteralHash(sb.ToString());
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ReportListCacheStorage", "GetListReportsCacheKey", LogCommand.AddStringValue, "result", result);
            return result;
        }

        /// <summary>
        /// Lookup only: returns null for a null, empty or unknown key, and never creates an entry.
        /// </summary>
        internal static ListReportsCache PickLrc(string reportListKey)
        {
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodCallNote, "ReportListCacheStorage", "FindByKey", LogCommand.AddStringValue, "reportListKey", reportListKey);
            ListReportsCache result;
            if(string.IsNullOrEmpty(reportListKey) || !reportListCaches.TryGetValue(reportListKey, out result))
            {
                result = null;
            }
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ReportListCacheStorage", "FindByKey", LogCommand.AddVariableBaseDesc, "lrc", result, false);
            return result;
        }

        internal static ListReportsCache GetOrCreateLrc(string[] tenants, string savedReportsTable, Driver currentDriver)
        {
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodCallNote, "ReportListCacheStorage", "GetListReportsCache", LogCommand.AddStringValue, "savedReportsTable", savedReportsTable, LogCommand.AddStringArrayBaseDesc, "tenants", tenants, true, true, LogCommand.AddVariableBaseDesc, "currentDriver", currentDriver, false);
            // No cache is created without a table name and a driver; a driver that is not an
            // IFusionDriver must also have a connection string.
            if(string.IsNullOrEmpty(savedReportsTable) || currentDriver == null || (!(currentDriver is Teltera.Fusion.IFusionDriver) && string.IsNullOrEmpty(currentDriver.ConnectionString)))
            {
                Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ReportListCacheStorage", "GetListReportsCache");
                return null;
            }

            string reportListKey = GetLrcKey(savedReportsTable, tenants, currentDriver);
            // GetOrAdd may run the factory more than once under contention, but only one instance
            // is stored and returned to every caller. EnsureInitialized then runs on each fetch,
            // not only after creation.
            ListReportsCache result = reportListCaches.GetOrAdd(reportListKey, k => new ListReportsCache(k, tenants, savedReportsTable, currentDriver));
            result.EnsureInitialized();

            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ReportListCacheStorage", "GetListReportsCache", LogCommand.AddVariableBaseDesc, "lrc", result, false);
            return result;
        }

        internal static ListReportsCache GetOrCreateLrc(string[] tenants, string reportPath)
        {
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodCallNote, "ReportListCacheStorage", "GetListReportsCache", LogCommand.AddStringValue, "reportPath", reportPath, LogCommand.AddStringArrayBaseDesc, "tenants", tenants, true, true);
            // An empty path yields null without touching the dictionary.
            if(string.IsNullOrEmpty(reportPath))
            {
                Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ReportListCacheStorage", "GetListReportsCache");
                return null;
            }

            string reportListKey = GetLrcKey(tenants, reportPath);
            ListReportsCache result = reportListCaches.GetOrAdd(reportListKey, k => new ListReportsCache(k, tenants, reportPath));
            result.EnsureInitialized();

            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ReportListCacheStorage", "GetListReportsCache", LogCommand.AddVariableBaseDesc, "lrc", result, false);
            return result;
        }
    }
}
