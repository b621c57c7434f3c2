/*
 * Caches the report records (ReportInfo) of one report list in memory, loading them per tenant
 * either from a database table or from XML files under a base folder. When LrcStorage is inactive,
 * ListReports reloads everything from the source on every call and leaves the cache fields
 * untouched. When it is active, ListReports refreshes at most once per request after a timeout,
 * fetches only records changed since the newest modification time already loaded, and merges them
 * through ProcessReportsList into a sorted array. That array and the key-to-position dictionary
 * are shared state guarded by one lock, and the dictionary is rebuilt whenever the array is
 * re-sorted or shrinks. The thumbnail, form and XML getters first trigger the configured
 * ListReports unless SkipConsequentListReportsCalls is set, which FilteredListReportsDictionary
 * does while it loads every report.
 */
using System;
using System.Web;
using System.Data;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using Teltera.AdHoc.Database;
using System.Collections;
using System.Runtime.Serialization;
using System.IO;
using Teltera.AdHoc.Toolkits;
using Teltera.AdHoc.Thumbnails;
using Teltera.Fusion;

namespace Teltera.AdHoc
{
    /// <summary>
    /// Instances can be serialized; the lock is excluded and rebuilt in
    /// InstantiateNonSerializedFields, so all cached records and timestamps travel with the object.
    /// </summary>
    [Serializable]
    internal class ListReportsCache
    {
        /// <summary>
        /// Earliest timestamp used as a lower bound: asking for records changed since baseDate
        /// amounts to a full load, and both timestamps start from it.
        /// </summary>
        static readonly DateTime baseDate = new DateTime(1990, 1, 1);
        
        #region Instance fields
        
        /// <summary>
        /// Only EnsureInitialized reads and sets this flag, so its configuration call runs once per
        /// instance.
        /// </summary>
        bool initialized;
        /// <summary>
        /// Stamped onto every ReportInfo loaded, from the database or from disk.
        /// </summary>
        readonly string reportListKey;
        /// <summary>
        /// Each tenant is scanned in turn; a "_global_" entry is treated specially by both loaders.
        /// </summary>
        readonly string[] tenants;
        /// <summary>
        /// Set only by the database constructor and stays null for a disk-backed cache;
        /// reportsBasePath is the reverse.
        /// </summary>
        readonly string savedReportsTable;
        readonly string reportsBasePath;

        /// <summary>
        /// Time of the last incremental refresh; ListReports compares it with
        /// ListReportsRefreshTimeout to decide whether to query the source again.
        /// </summary>
        DateTime latestRefreshTime = baseDate;
        /// <summary>
        /// Largest ModifiedDate among loaded records, passed as the lower bound of the next
        /// incremental query so that only newer changes are fetched.
        /// </summary>
        DateTime mostRecentReportLoaded = baseDate;

        /// <summary>
        /// Kept sorted with Array.Sort whenever records are added; reportInfoToIndex must always
        /// point into this exact array.
        /// </summary>
        ReportInfo[] reportRecordCacheInfos = new ReportInfo[0];
        /// <summary>
        /// Maps GetReportInfoKey() of each cached record to its position in reportRecordCacheInfos;
        /// rebuilt after every sort or removal, because positions shift.
        /// </summary>
        Dictionary<string, int> reportInfoToIndex = new Dictionary<string, int>();
        
        /// <summary>
        /// While true, the thumbnail, form and XML getters skip the ListReports refresh; this field
        /// is read and written outside the lock.
        /// </summary>
        internal bool SkipConsequentListReportsCalls;

        /// <summary>
        /// Field initializers do not run during deserialization, so InstantiateNonSerializedFields
        /// creates the lock again.
        /// </summary>
        [NonSerialized]
        ReaderWriterLockSlim locker = new ReaderWriterLockSlim();

        /// <summary>
        /// Wraps the shared lock in a new EntityLocker with the flag false; each use sits in a
        /// using block so the wrapper is disposed when the block ends.
        /// </summary>
        EntityLocker ReadLock
        {
            get { return new EntityLocker(false, locker); }
        }

        /// <summary>
        /// Same wrapper with the flag true; every method that replaces or mutates the cached array
        /// or dictionary goes through this one.
        /// </summary>
        EntityLocker WriteLock
        {
            get { return new EntityLocker(true, locker); }
        }

        #endregion
        #region Constructors

        /// <summary>
        /// Database-backed cache: when AllowArchivedReportTableCreation is on, a table name is
        /// given and the driver is a non-Fusion driver with a connection string, it creates the
        /// saved-reports table if it is missing and then makes sure its columns and meta are
        /// present.
        /// </summary>
        internal ListReportsCache(string reportListKey, string[] tenants, string savedReportsTable, Driver currentDriver)
        {
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodCallNote, "ListReportsCache", "ListReportsCache_con"
                , LogCommand.AddStringValue, "reportListKey", reportListKey
                , LogCommand.AddStringArrayBaseDesc, "tenants", tenants, true, true
                , LogCommand.AddStringValue, "savedReportsTable", savedReportsTable
                , LogCommand.AddVariableBaseDesc, "currentDriver", currentDriver, false);
            this.reportListKey = reportListKey;
            this.tenants = tenants;
            this.savedReportsTable = savedReportsTable;

            if (AdHocSettings.AllowArchivedReportTableCreation
                && !String.IsNullOrEmpty(savedReportsTable)
                && currentDriver != null
                && !(currentDriver is FusionDriver)
                && !String.IsNullOrEmpty(currentDriver.ConnectionString))
            {
                // Creation runs only when the driver reports that the table is absent; an existing
                // table still gets the column and meta checks below.
                if (!currentDriver.ContainsTableName(savedReportsTable))
                {
                    string createCommand = currentDriver.GetCreateArchiveTableCommand(savedReportsTable);
                    if (String.IsNullOrEmpty(createCommand))
                    {
                        // An empty create command ends the constructor here, which skips the
                        // column and meta checks and the exit log entry.
                        return;
                    }
                    currentDriver.ExecuteNonQueryRW(createCommand);
                    // Clears the driver's schema cache right after the create command, before
                    // EnsureAllColumnsExist inspects the table.
                    currentDriver.InvalidateSchemaCache();
                }
                // Runs for both new and existing tables, so an older table layout is brought up to
                // date each time a cache is built.
                ReportsTableManager.EnsureAllColumnsExist(currentDriver, savedReportsTable);
                ReportsTableManager.EnsureCorrectMetaExist(currentDriver, savedReportsTable);
            }
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ListReportsCache", "ListReportsCache_con");
        }

        /// <summary>
        /// Disk-backed cache: it only stores the arguments; no folder is touched until a load runs.
        /// </summary>
        internal ListReportsCache(string reportListKey, string[] tenants, string reportsBasePath)
        {
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodCallNote, "ListReportsCache", "ListReportsCache_con"
                , LogCommand.AddStringValue, "reportListKey", reportListKey
                , LogCommand.AddStringArrayBaseDesc, "tenants", tenants, true, true
                , LogCommand.AddStringValue, "reportsBasePath", reportsBasePath);
            this.reportListKey = reportListKey;
            this.tenants = tenants;
            this.reportsBasePath = reportsBasePath;
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ListReportsCache", "ListReportsCache_con");
        }

        /// <summary>
        /// Because the flag is set before FilteredListReports is called, a nested call to
        /// EnsureInitialized made during that call returns at once instead of recursing.
        /// </summary>
        internal void EnsureInitialized()
        {
            if (initialized)
            {
                return;
            }
            initialized = true;
            AdHocSettings.AdHocConfig.FilteredListReports();
        }

        /// <summary>
        /// Runs before the fields are filled during deserialization, so the lock exists before
        /// anything can use it.
        /// </summary>
        [OnDeserializing]
        private void InstantiateNonSerializedFields(StreamingContext context)
        {
            if (locker == null)
            {
                locker = new ReaderWriterLockSlim();
            }
        }

        #endregion
        #region Local helper methods

        /// <summary>
        /// Looks up the plain key first, then the variant from GetReportInfoKey(true); on a double
        /// miss index is left at 0 by TryGetValue and the result is false.
        /// </summary>
        bool TryGetIndexByReportInfo(ReportInfo reportInfo, out int index)
        {
            if (reportInfoToIndex.TryGetValue(reportInfo.GetReportInfoKey()
                , out index))
            {
                return true;
            }

            if (reportInfoToIndex.TryGetValue(reportInfo.GetReportInfoKey(true)
                , out index))
            {
                return true;
            }
            
            return false;
        }
        #endregion


        /// <summary>
        /// Queries each tenant with the driver's list-reports command bounded by startingFrom,
        /// turns every row into a ReportInfo with its thumbnail and form, and merges same-named
        /// reports across tenants; rows without a ReportInfo or with empty XML are dropped.
        /// </summary>
        private ReportInfo[] GetChangedReportsFromDb(Driver driver, DateTime startingFrom)
        {
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodCallNote, "ListReportsCache", "GetChangedReportsFromDb"
                , LogCommand.AddVariableBaseDesc, "driver", driver, false);
            bool useReportID = AdHocSettings.UseReportID;
            bool lrcStorageActive = LrcStorage.Active;
            Dictionary<string, List<ReportInfo>> toRet = new Dictionary<string, List<ReportInfo>>();
            foreach (string tenant in tenants)
            {
                // With several tenants "_global_" is never queried here, so global records reach
                // this path only when it is the only tenant.
                if (tenant == "_global_" && tenants.Length > 1)
                {
                    // _global_ could exist with other tenants. But if it is the only tenant, we need it.
                    continue;
                }

                IDbCommand command = driver.GetListReportsCommand(savedReportsTable, startingFrom, tenant);
                DataSet ds = driver.GetDataSet(command, "");
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    // useReportID is read once before the loop and passed on, so every row of
                    // every tenant is built with the same setting.
                    ReportInfo reportInfo = driver.GetReportInfo(row, tenant, useReportID);
                    if (reportInfo == null || String.IsNullOrEmpty(reportInfo.ReportSetXml))
                    {
                        continue;
                    }
                    reportInfo.ReportListKey = reportListKey;

                    #region Set Thumbnail
                    try
                    {
                        object thumbnailValue = row["Thumbnail"];
                        if (thumbnailValue != null && !Convert.IsDBNull(thumbnailValue))
                        {
                            // On PostgreSQL the thumbnail column is read as Base64 text and
                            // decoded; on other DBMS it is taken as a byte array, and a value of
                            // another type becomes null through the as-cast.
                            if (driver.TargetDBMS == DBMS.PostgreSQL)
                                reportInfo.Thumbnail = Convert.FromBase64String(thumbnailValue.ToString());
                            else
                                reportInfo.Thumbnail = thumbnailValue as byte[];
                        }
                    }
                    catch
                    {
                        // Any failure, a missing column or bad Base64 for example, stores the
                        // single-byte NotFound marker instead of throwing.
                        reportInfo.Thumbnail = new byte[] { ThumbnailStatus.NotFound };
                    }
                    if (!lrcStorageActive)
                    {
                        // Without LrcStorage the thumbnail is handed to
                        // ThumbnailManager.SetThumbnailForNoSession, because no long-lived cache
                        // keeps it.
                        ThumbnailManager.SetThumbnailForNoSession(reportInfo);
                    }
                    #endregion

                    #region Set Form
                    try
                    {
                        object formValue = row["Form"];
                        if (formValue != null && !Convert.IsDBNull(formValue))
                        {
                            reportInfo.Form = formValue as string;
                        }
                    }
                    catch
                    {
                        // A missing Form column or a read failure leaves the form null rather than
                        // aborting the whole load.
                        reportInfo.Form = null;
                    }
                    #endregion
    
                    List<ReportInfo> storedReportInfos;
                    // Records are grouped by FullName: the first one seen starts the group.
                    if (!toRet.TryGetValue(reportInfo.FullName, out storedReportInfos))
                    {
                        storedReportInfos = new List<ReportInfo>();
                        storedReportInfos.Add(reportInfo);
                        toRet.Add(reportInfo.FullName, storedReportInfos);
                    }
                    else
                    {
                        // overlapping tenants
                        if (reportInfo.TenantID != "_global_")
                        {
                            if (storedReportInfos.Count > 0 && storedReportInfos[0].TenantID == "_global_")
                            {
                                storedReportInfos.RemoveAt(0);
                            }

                            storedReportInfos.Add(reportInfo);
                        }
                    }
                }
            }
            // The flattened order follows dictionary enumeration, which is not a sort order;
            // ListReports and ProcessReportsList sort afterwards.
            List<ReportInfo> listResult = new List<ReportInfo>();
            foreach (List<ReportInfo> reports in toRet.Values)
            {
                listResult.AddRange(reports);
            }

            ReportInfo[] result = listResult.ToArray();
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ListReportsCache", "GetChangedReportsFromDb"
                , LogCommand.AddArrayBaseDesc, "result", result, false, false);
            return result;
        }

        /// <summary>
        /// Collects *.xml files recursively, skipping subfolders whose name starts with "~", which
        /// is the prefix of tenant folders, so a global scan does not take in tenant reports.
        /// </summary>
        private static void GetAllXmlFiles(DirectoryInfo dir, ArrayList files)
        {
            try
            {
                files.AddRange(dir.GetFiles("*.xml"));

                foreach (DirectoryInfo subDir in dir.GetDirectories())
                {
                    if (subDir.Name.StartsWith("~"))
                    {
                        continue;
                    }
                    GetAllXmlFiles(subDir, files);
                }
            }
            catch (UnauthorizedAccessException)
            {
                // skip any folders the app might not be allowed to access
            }
        }

        /// <summary>
        /// Builds ReportInfo records from XML files changed after startingFrom, reading each file's
        /// text plus its thumbnail file and form template, and merges same-named reports across
        /// tenants just as the database loader does.
        /// </summary>
        private ReportInfo[] GetChangedReportsFromDisk(DateTime startingFrom)
        {
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodCallNote, "ListReportsCache", "GetChangedReportsFromDisk");
            string templatesPath = AdHocSettings.TemplatesPath;
            string currentUserTenantId = AdHocSettings.CurrentUserTenantId;
            string mapPath = null;
            if (HttpContext.Current != null && HttpContext.Current.Server != null)
            {
                mapPath = HttpContext.Current.Server.MapPath("~");
            }
            FileSystemAdHocConfig fsAdHocConfig = (FileSystemAdHocConfig)AdHocSettings.AdHocConfig;
            string thumbnailPath = AdHocSettings.ReportsPath;
            char categoryCharacter = AdHocSettings.CategoryCharacter;
            string categoryStringForSplit = AdHocSettings.CategoryCharacter.ToString();
            bool useReportID = AdHocSettings.UseReportID;
            bool lrcStorageActive = LrcStorage.Active;
            Dictionary<string, List<ReportInfo>> toRet = new Dictionary<string, List<ReportInfo>>();
            foreach (string tenant in tenants)
            {
                DirectoryInfo di;
                // "_global_" maps to the base folder itself and any other tenant to "~" plus the
                // tenant name. Example: base C:\Reports with tenant A gives C:\Reports\~A.
                string reportsLookupPath = Path.GetFullPath(Path.Combine(reportsBasePath
                    , tenant == "_global_" ? "" : "~" + tenant));
                // After normalization a tenant path that leaves the base folder, such as one built
                // from "..", is skipped. The check is case-insensitive.
                if (!reportsLookupPath.StartsWith(reportsBasePath, StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                try
                {
                    // A path the DirectoryInfo constructor rejects makes this tenant be skipped
                    // instead of failing the load.
                    di = new DirectoryInfo(reportsLookupPath);
                }
                catch
                {
                    continue;
                }

                if (!di.Exists)
                {
                    continue;
                }

                string basePathFullName = Path.GetFullPath(di.FullName);
                ArrayList fileInfos = new ArrayList();
                GetAllXmlFiles(di, fileInfos);
                foreach (FileInfo fi in fileInfos)
                {
                    // GetFiles("*.xml") can also return files whose extension only starts with
                    // ".xml"; this exact, case-sensitive test keeps only ".xml", so a file ending
                    // in ".XML" is skipped too.
                    if (fi.Extension != ".xml")
                        continue;
                    try
                    {
                        // Files that vanished or are empty are skipped; an error while reading
                        // their state skips them as well.
                        if (!fi.Exists || fi.Length == 0)
                        {
                            continue;
                        }
                    }
                    catch
                    {
                        continue;
                    }

                    // Only files written strictly after startingFrom pass, so a file stamped
                    // exactly at mostRecentReportLoaded is not loaded again.
                    if (fi.LastWriteTime.CompareTo(startingFrom) <= 0)
                    {
                        continue;
                    }

                    bool isReadOnly = fi.IsReadOnly;
                    string fiFullName = Path.GetFullPath(fi.FullName);

                    // The report name is the path relative to the tenant folder with ".xml"
                    // removed and directory separators turned into the category character.
                    // Example: C:\Reports\~A\Sales\Q1.xml under C:\Reports\~A gives Sales\Q1, then
                    // Sales|Q1 if the category character is '|'.
                    ReportInfo reportInfo = new ReportInfo(
                        StringHelper.TrimEnd(fiFullName.Substring(basePathFullName.Length 
                                        + (basePathFullName.EndsWith(Path.DirectorySeparatorChar.ToString()) ? 0 : 1))
                            , ".xml")
                        .Replace(Path.DirectorySeparatorChar, categoryCharacter), isReadOnly
                        , fi.CreationTime, fi.LastWriteTime
                        , currentUserTenantId, useReportID, categoryCharacter, fsAdHocConfig);
                    reportInfo.ReportListKey = reportListKey;
                    // The tenant folder sets the tenant, which the ReportInfo constructor only
                    // gets as the current user's tenant id.
                    reportInfo.SetTenantID(tenant);

                    using (StreamReader reader = new StreamReader(fiFullName))
                    {
                        // The whole file becomes ReportSetXml; read errors here are not caught and
                        // leave the method, and text that turns out empty skips the record.
                        reportInfo.ReportSetXml = reader.ReadToEnd();
                    }
                    if (String.IsNullOrEmpty(reportInfo.ReportSetXml))
                    {
                        continue;
                    }

                    try
                    {
                        String thumbFileName = ThumbnailManager.GetThumbnailFilePath(reportInfo, thumbnailPath, currentUserTenantId, mapPath);
                        // With no thumbnail file the record keeps whatever thumbnail the
                        // constructor set; only an exception stores the NotFound marker.
                        if (File.Exists(thumbFileName))
                        {
                            reportInfo.Thumbnail = File.ReadAllBytes(thumbFileName);
                        }
                    }
                    catch
                    {
                        reportInfo.Thumbnail = new byte[] { ThumbnailStatus.NotFound };
                    }
                    if (!lrcStorageActive)
                    {
                        ThumbnailManager.SetThumbnailForNoSession(reportInfo);
                    }

                    try
                    {
                        // The form comes from the report's template file when ReportTemplateName
                        // returns a path; any failure leaves the form null.
                        string formFileName = fsAdHocConfig.ReportTemplateName(reportInfo, true, templatesPath, currentUserTenantId, mapPath);
                        if (!String.IsNullOrEmpty(formFileName))
                        {
                            using (StreamReader reader = new StreamReader(formFileName))
                            {
                                reportInfo.Form = reader.ReadToEnd();
                            }
                        }
                    }
                    catch
                    {
                        reportInfo.Form = null;
                    }

                    List<ReportInfo> storedReportInfos;
                    // Same tenant merge as in GetChangedReportsFromDb, but here "_global_" is
                    // scanned even alongside other tenants, so the displacing of global records
                    // does happen.
                    if (!toRet.TryGetValue(reportInfo.FullName, out storedReportInfos))
                    {
                        storedReportInfos = new List<ReportInfo>();
                        storedReportInfos.Add(reportInfo);
                        toRet.Add(reportInfo.FullName, storedReportInfos);
                    }
                    else
                    {
                        // overlapping tenants
                        if (reportInfo.TenantID != "_global_")
                        {
                            if (storedReportInfos.Count > 0 && storedReportInfos[0].TenantID == "_global_")
                            {
                                storedReportInfos.RemoveAt(0);
                            }

                            storedReportInfos.Add(reportInfo);
                        }
                    }
                }
            }
            List<ReportInfo> listResult = new List<ReportInfo>();
            foreach (List<ReportInfo> reports in toRet.Values)
            {
                listResult.AddRange(reports);
            }

            ReportInfo[] result = listResult.ToArray();
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ListReportsCache", "GetChangedReportsFromDisk"
                , LogCommand.AddArrayBaseDesc, "result", result, false, false);
            return result;
        }

        /// <summary>
        /// Merges freshly loaded records into the cache; the caller must hold the write lock.
        /// Records whose plain key is already cached replace the old object in place, which moves
        /// nothing, so the index stays valid; others are appended, then the array is re-sorted and
        /// the index rebuilt.
        /// </summary>
        private void ProcessReportsList(ReportInfo[] rawList)
        {
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodCallNote, "ListReportsCache", "ProcessReportsList"
                , LogCommand.AddArrayBaseDesc, "rawList", rawList, false, false);
            List<ReportInfo> newReports = new List<ReportInfo>();
            foreach (ReportInfo ri in rawList)
            {
                int riIndex;
                if (reportInfoToIndex.TryGetValue(ri.GetReportInfoKey(), out riIndex))
                {
                    reportRecordCacheInfos[riIndex] = ri;
                    continue;
                }

                newReports.Add(ri);
            }

            Log.WriteToLog(LogArea.Caching, LogCommand.AddSimpleMessage, "newReports.Count = " + newReports.Count);
            if (newReports.Count > 0)
            {
                // Example: a cache of 3 and a raw list of 2 where one key is known gives one
                // in-place replacement and a new array of 3 + 1 = 4, sorted and re-indexed.
                ReportInfo[] newReportRecordCacheInfos = new ReportInfo[reportRecordCacheInfos.Length + newReports.Count];
                reportRecordCacheInfos.CopyTo(newReportRecordCacheInfos, 0);

                int i = reportRecordCacheInfos.Length;
                foreach (ReportInfo ri in newReports)
                {
                    newReportRecordCacheInfos[i] = ri;
                    ++i;
                }

                reportRecordCacheInfos = newReportRecordCacheInfos;
                Array.Sort(reportRecordCacheInfos);

                reportInfoToIndex = new Dictionary<string, int>();
                for (i = 0; i < newReportRecordCacheInfos.Length; ++i)
                {
                    // If two new records share a key, both stay in the array and the dictionary
                    // keeps the position of the one sorted last.
                    reportInfoToIndex[newReportRecordCacheInfos[i].GetReportInfoKey()] = i;
                }
            }
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ListReportsCache", "ProcessReportsList");
        }

        #region Internal convenience methods

        /// <summary>
        /// Returns the filtered report list; currentDriver null means loading from disk, otherwise
        /// from the database through that driver.
        /// </summary>
        internal ReportInfo[] ListReports(Driver currentDriver = null)
        {
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodCallNote, "ListReportsCache", "ListReports"
                , LogCommand.AddVariableBaseDesc, "currentDriver", currentDriver, false);

            ReportInfo[] result;
            #region no LRC storage
            if (!LrcStorage.Active)
            {
                // Without LrcStorage every call reloads all records since baseDate and sorts them;
                // the cache fields are never touched on this path.
                ReportInfo[] fromSource = currentDriver == null 
                    ? GetChangedReportsFromDisk(baseDate) 
                    : GetChangedReportsFromDb(currentDriver, baseDate);
                Array.Sort(fromSource);

                result = FilterReportsCategories(fromSource);
                Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ListReportsCache", "ListReports"
                    , LogCommand.AddArrayBaseDesc, "result", result, false, false);
                return result;
            }
            #endregion

            #region with LRC storage
            // The timestamps are copied under the read lock so the refresh decision and the query
            // bound do not hold the lock while the slow load runs.
            DateTime rlrt, mrrl;
            using (ReadLock)
            {
                rlrt = latestRefreshTime;
                mrrl = mostRecentReportLoaded;
            }
            HttpContext httpContext = HttpContext.Current;

            // A refresh runs only when more than ListReportsRefreshTimeout seconds have passed and
            // this HTTP request has not refreshed yet. Example: timeout 60 and last refresh 90 s
            // ago in a fresh request means reload; a second call in that request skips it.
            if (DateTime.Now.Subtract(rlrt).TotalSeconds > AdHocSettings.ListReportsRefreshTimeout
                && !RequestToolkit.PickExistingOrDefault<bool>("ListReportsWasCalledOnce", httpContext)
                )
            {
                // The load happens outside any lock, so two requests can load the same changes at
                // once; ProcessReportsList then replaces the duplicates by key.
                ReportInfo[] changedReports = currentDriver == null 
                    ? GetChangedReportsFromDisk(mrrl) 
                    : GetChangedReportsFromDb(currentDriver, mrrl);
                Log.WriteToLog(LogArea.Caching, LogCommand.AddArrayBaseDesc, "changedReports", changedReports
                    , false, false);

                DateTime? mostRecentReport = null;
                if (changedReports.Length > 0)
                {
                    mostRecentReport = changedReports.Max(ri => ri.ModifiedDate);
                }
                using (WriteLock)
                {
                    // The refresh time advances even when nothing changed, so the timeout restarts
                    // after every check.
                    latestRefreshTime = DateTime.Now;
                    if (mostRecentReport.HasValue)
                    {
                        mostRecentReportLoaded = mostRecentReport.Value;
                    }
                    if (changedReports.Length > 0)
                    {
                        ProcessReportsList(changedReports);
                    }
                }
                // Marks this request so later ListReports calls within it go straight to the
                // cache.
                RequestToolkit.Store<bool>("ListReportsWasCalledOnce", true, httpContext);
            }

            using (ReadLock)
            {
                // In storage mode the filter always builds a new array, so callers get their own
                // array but share the cached ReportInfo objects.
                result = FilterReportsCategories(reportRecordCacheInfos);
                Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ListReportsCache", "ListReports"
                    , LogCommand.AddArrayBaseDesc, "result", result, false, false);
                return result;
            }
            #endregion
        }

        /// <summary>
        /// Drops reports where any segment of the category, split on the category character, is
        /// hidden for the current user, compared case-insensitively. Example: hidden "hr" removes a
        /// report in category "Sales|HR".
        /// </summary>
        private ReportInfo[] FilterReportsCategories(ReportInfo[] reports)
        {
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodCallNote, "ListReportsCache", "FilterReportsCategories"
                , LogCommand.AddArrayBaseDesc, "reports", reports, false, false);
            string[] hiddenCategoriesForCurrentUser = AdHocSettings.HiddenCategoriesPerUser[AdHocSettings.CurrentUserName];

            // Only when storage is off and nothing is hidden is the input array returned itself;
            // every other path returns a copy.
            if (!LrcStorage.Active && hiddenCategoriesForCurrentUser == null)
            {
                Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ListReportsCache", "FilterReportsCategories");
                return reports;
            }

            List<ReportInfo> toRet = new List<ReportInfo>();
            if (hiddenCategoriesForCurrentUser != null)
            {
                HashSet<string> hcDict = new HashSet<string>();
                foreach (string hc in hiddenCategoriesForCurrentUser)
                {
                    // Upper-casing both the hidden names and the category segments makes the
                    // comparison case-insensitive.
                    hcDict.Add(hc.ToUpperInvariant());
                }

                char categoryChar = AdHocSettings.CategoryCharacter;
                foreach (ReportInfo ri in reports)
                {
                    if (ri.Category.Split(categoryChar)            
                        .Any(cat => hcDict.Contains(cat.ToUpperInvariant())))
                    {
                        continue;
                    }
                    toRet.Add(ri);
                }
            }
            else
            {
                toRet.AddRange(reports);
            }
            ReportInfo[] result = toRet.ToArray(); 
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ListReportsCache", "FilterReportsCategories"
                , LogCommand.AddArrayBaseDesc, "toRet", result, false, false);
            return result;
        }

        /// <summary>
        /// Lists the reports through the configured ListReports, loads the report set for each one
        /// and keeps only those that bind to the schema, load without error and may be loaded by
        /// the current user, keyed by the listed ReportInfo.
        /// </summary>
        internal Dictionary<ReportInfo, ReportSet> FilteredListReportsDictionary()
        {
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodCallNote, "ListReportsCache", "FilteredListReportsDictionary");
            var toRet = new Dictionary<ReportInfo, ReportSet>();

            ReportInfo[] list = AdHocSettings.AdHocConfig.ListReports();
            Log.WriteToLog(LogArea.Caching, LogCommand.AddArrayBaseDesc, "list", list, false, false);

            try
            {
                // Raised before the loop so that the getters reached from LoadReportSetInternal do
                // not start ListReports again for every report.
                SkipConsequentListReportsCalls = true;

                // One aux object is reused for all reports, so SchemaBindingFailed is cleared
                // before each load to avoid carrying a failure over.
                ReportListAuxData rlad = new ReportListAuxData() { ForReportsListing = true };
                // User settings are read once and then used for every permission check in the
                // loop.
                bool checkUserPermission = AdHocSettings.CheckUserPermission;
                string currentUserName = AdHocSettings.CurrentUserName;
                bool currentUserIsAdmin = AdHocSettings.CurrentUserIsAdmin;
                string[] currentUserRoles = AdHocSettings.CurrentUserRoles;

                foreach (ReportInfo riAsListed in list)
                {
                    ReportSet reportSet;
                    try
                    {
                        rlad.SchemaBindingFailed = false;
                        reportSet = rlad.AdHocConfig.LoadReportSetInternal(riAsListed, rlad);
                        if (rlad.SchemaBindingFailed)
                        {
                            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddSimpleMessage, "Schema binding failed for reportSet"
                                , LogCommand.AddReportInfoData, "ri", riAsListed, true);
                            reportSet = null;
                        }
                    }
                    catch
                    {
                        // just ignore errors (like missing report templates or missing category directories) and go on
                        reportSet = null;
                    }

                    if (reportSet != null 
                        && !reportSet.CanBeLoadedInternal(checkUserPermission, currentUserName, currentUserIsAdmin, currentUserRoles))
                    {
                        reportSet = null;
                    }

                    if (reportSet != null)
                    {
                        if (String.IsNullOrEmpty(riAsListed.OwnerName))
                        {
                            // Fills a missing owner from the loaded report set; in storage mode
                            // the listed object is the cached one, so the owner is stored in the
                            // cache too.
                            riAsListed.OwnerName = reportSet.Owner;
                        }

                        toRet.Add(riAsListed, reportSet);
                    }
                }
            }
            finally
            {
                // Cleared in finally so an exception cannot leave the getters skipping refreshes.
                SkipConsequentListReportsCalls = false;
            }

            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ListReportsCache", "FilteredListReportsDictionary"
                , LogCommand.AddSimpleMessage, "result.Count=" + toRet.Count);
            return toRet;
        }

        /// <summary>
        /// Keeps only the keys of the dictionary, so every call repeats the full load and
        /// permission check of every report.
        /// </summary>
        internal ReportInfo[] FilteredListReports()
        {
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodCallNote, "ListReportsCache", "FilteredListReports");
            ReportInfo[] listResult = AdHocSettings.AdHocConfig
                .FilteredListReportsDictionary()
                .Select(kvp => kvp.Key)
                .ToArray();
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ListReportsCache", "FilteredListReports"
                , LogCommand.AddArrayBaseDesc, "listResult", listResult, false, false);
            return listResult;
        }

        /// <summary>
        /// Same work as FilteredListReports, keeping the loaded ReportSet objects instead of their
        /// keys.
        /// </summary>
        internal ReportSet[] GetReports()
        {
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodCallNote, "ListReportsCache", "GetReports");
            ReportSet[] listResult = AdHocSettings.AdHocConfig
                .FilteredListReportsDictionary()
                .Select(kvp => kvp.Value)
                .ToArray();
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ListReportsCache", "GetReports"
                , LogCommand.AddArrayBaseDesc, "listResult", listResult, false, false);
            return listResult;
        }
        #endregion
        #region Thumbnail methods

        /// <summary>
        /// Does not refresh the list first; an unknown report yields the single-byte NotFound
        /// marker, and a known one yields the cached array itself, not a copy.
        /// </summary>
        internal byte[] GetThumbnail(ReportInfo reportInfo)
        {
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodCallNote, "ListReportsCache", "GetThumbnail"
                , LogCommand.AddReportInfoData, "reportInfo", reportInfo, false);
            int riIndex;
            byte[] result;
            using (ReadLock)
            {
                if (TryGetIndexByReportInfo(reportInfo, out riIndex))
                {
                    result = reportRecordCacheInfos[riIndex].Thumbnail;
                }
                else
                {
                    result = new byte[] { ThumbnailStatus.NotFound };
                }
            }
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ListReportsCache", "GetThumbnail"
                , LogCommand.AddVariableBaseDesc, "riIndex", riIndex, true
                , LogCommand.AddSimpleMessage, "result.Length=" + result.Length);
            return result;
        }

        /// <summary>
        /// Refreshes unless skipping, then reports true only when the cached thumbnail holds data
        /// or a generating status; an unknown report gives false.
        /// </summary>
        internal bool ThumbnailExists(ReportInfo reportInfo)
        {
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodCallNote, "ListReportsCache", "ThumbnailExists"
                , LogCommand.AddReportInfoData, "reportInfo", reportInfo, false);
            if (!SkipConsequentListReportsCalls)
            {
                AdHocSettings.AdHocConfig.ListReports();
            }

            int riIndex;
            bool toRet = false;
            using (ReadLock)
            {
                if (TryGetIndexByReportInfo(reportInfo, out riIndex))
                {
                    toRet = ThumbnailStatus.IsThumbnailDataOrGeneratingStatus(reportRecordCacheInfos[riIndex].Thumbnail);
                }
            }
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ListReportsCache", "ThumbnailExists"
                , LogCommand.AddVariableBaseDesc, "riIndex", riIndex, true
                , LogCommand.AddVariableBaseDesc, "result", toRet, true);
            return toRet;
        }

        /// <summary>
        /// Copies the bytes into a new array so that later changes to the caller's buffer do not
        /// reach the cache; an unknown report is left alone and not added.
        /// </summary>
        internal void UpdateThumbnailInCache(ReportInfo reportInfo, byte[] thumbnail)
        {
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodCallNote, "ListReportsCache", "SaveThumbnail"
                , LogCommand.AddReportInfoData, "reportInfo", reportInfo, false
                , LogCommand.AddSimpleMessage, "thumbnail.Length=" + thumbnail.Length);
            int riIndex;
            using (WriteLock)
            {
                if (TryGetIndexByReportInfo(reportInfo, out riIndex))
                {
                    reportRecordCacheInfos[riIndex].Thumbnail = new byte[thumbnail.Length];
                    Array.Copy(thumbnail, reportRecordCacheInfos[riIndex].Thumbnail, thumbnail.Length);
                }
            }
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ListReportsCache", "SaveThumbnail"
                , LogCommand.AddVariableBaseDesc, "riIndex", riIndex, true);
        }

        /// <summary>
        /// Sets the NotFound marker on the record instead of removing it, so the report stays
        /// listed.
        /// </summary>
        internal void RemoveThumbnailFromCache(ReportInfo reportInfo)
        {
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodCallNote, "ListReportsCache", "DeleteThumbnail"
                , LogCommand.AddReportInfoData, "reportInfo", reportInfo, false);
            int riIndex;
            using (WriteLock)
            {
                if (TryGetIndexByReportInfo(reportInfo, out riIndex))
                {
                    reportRecordCacheInfos[riIndex].Thumbnail = new byte[] { ThumbnailStatus.NotFound };
                }
            }
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ListReportsCache", "DeleteThumbnail"
                , LogCommand.AddVariableBaseDesc, "riIndex", riIndex, true);
        }
        #endregion
        #region Report Form methods

        /// <summary>
        /// Refreshes unless skipping and returns the cached form, or null when the report is
        /// unknown or has no form.
        /// </summary>
        internal string GetForm(ReportInfo reportInfo)
        {
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodCallNote, "ListReportsCache", "GetForm"
                , LogCommand.AddReportInfoData, "reportInfo", reportInfo, false);
            if (!SkipConsequentListReportsCalls)
            {
                AdHocSettings.AdHocConfig.ListReports();
            }

            int riIndex;
            string toRet = null;
            using (ReadLock)
            {
                if (TryGetIndexByReportInfo(reportInfo, out riIndex))
                {
                    toRet = reportRecordCacheInfos[riIndex].Form;
                }
            }
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ListReportsCache", "GetForm"
                , LogCommand.AddVariableBaseDesc, "riIndex", riIndex, true
                , LogCommand.AddStringValue, "result", toRet);
            return toRet;
        }

        /// <summary>
        /// Changes only records already cached; a form for an unknown report is dropped.
        /// </summary>
        internal void UpdateFormInCache(ReportInfo reportInfo, string form)
        {
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodCallNote, "ListReportsCache", "SaveForm"
                , LogCommand.AddReportInfoData, "reportInfo", reportInfo, false
                , LogCommand.AddStringValue, "form", form);
            int riIndex;
            using (WriteLock)
            {
                if (TryGetIndexByReportInfo(reportInfo, out riIndex))
                {
                    reportRecordCacheInfos[riIndex].Form = form;
                }
            }
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ListReportsCache", "SaveForm"
                , LogCommand.AddVariableBaseDesc, "riIndex", riIndex, true);
        }

        /// <summary>
        /// Clears the form while the record itself stays in the cache.
        /// </summary>
        internal void RemoveFormFromCache(ReportInfo reportInfo)
        {
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodCallNote, "ListReportsCache", "DeleteForm"
                , LogCommand.AddReportInfoData, "reportInfo", reportInfo, false);
            int riIndex;
            using (WriteLock)
            {
                if (TryGetIndexByReportInfo(reportInfo, out riIndex))
                {
                    reportRecordCacheInfos[riIndex].Form = null;
                }
            }
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ListReportsCache", "DeleteForm"
                , LogCommand.AddVariableBaseDesc, "riIndex", riIndex, true);
        }
        #endregion
        #region Report info and Report xml def methods

        /// <summary>
        /// Returns null at once when the aux data says storage is off, so the caller must read the
        /// definition from its source. Otherwise it refreshes through the aux config and returns
        /// the cached XML.
        /// </summary>
        internal string GetReportXmlDef(ReportInfo reportInfo, ReportListAuxData auxData)
        {
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodCallNote, "ListReportsCache", "GetReportDefinition"
                , LogCommand.AddReportInfoData, "reportInfo", reportInfo, false
                , LogCommand.AddVariableBaseDesc, "auxData", auxData, false);
            if (!auxData.ReportListCacheStorageActive)
            {
                Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ListReportsCache", "GetReportDefinition");
                // only check cache when using storage. Otherwise, always load the report
                return null;
            }

            if (!SkipConsequentListReportsCalls)
            {
                auxData.AdHocConfig.ListReports();
            }

            int riIndex;
            string toRet = null;
            using (ReadLock)
            {
                if (TryGetIndexByReportInfo(reportInfo, out riIndex))
                {
                    // Copies the cached creation date onto the caller's ReportInfo as a side
                    // effect of a successful lookup.
                    reportInfo.CreatedDate = reportRecordCacheInfos[riIndex].CreatedDate;
                    toRet = reportRecordCacheInfos[riIndex].ReportSetXml;
                }
            }
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ListReportsCache", "GetReportDefinition"
                , LogCommand.AddVariableBaseDesc, "riIndex", riIndex, true
                , LogCommand.AddStringValue, "result", toRet);
            return toRet;
        }

        /// <summary>
        /// Unlike the overload above it does not check whether storage is active and refreshes
        /// through AdHocSettings.AdHocConfig instead of the aux data's config.
        /// </summary>
        internal string GetReportXmlDef(ReportInfo reportInfo)
        {
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodCallNote, "ListReportsCache", "GetReportDefinition"
                , LogCommand.AddReportInfoData, "reportInfo", reportInfo, false);
            if (!SkipConsequentListReportsCalls)
            {
                AdHocSettings.AdHocConfig.ListReports();
            }

            int riIndex;
            string toRet = null;
            using (ReadLock)
            {
                if (TryGetIndexByReportInfo(reportInfo, out riIndex))
                {
                    reportInfo.CreatedDate = reportRecordCacheInfos[riIndex].CreatedDate;
                    toRet = reportRecordCacheInfos[riIndex].ReportSetXml;
                }
            }
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ListReportsCache", "GetReportDefinition"
                , LogCommand.AddVariableBaseDesc, "riIndex", riIndex, true
                , LogCommand.AddStringValue, "result", toRet);
            return toRet;
        }

        /// <summary>
        /// Adds the caller's ReportInfo object to the cache only when its plain key is absent, then
        /// re-sorts and re-indexes; an entry that is already cached is left as it is.
        /// </summary>
        internal void UpdateReportXmlDefInCache(ReportInfo reportInfo, ReportSet reportSet)
        {
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodCallNote, "ListReportsCache", "UpdateReportSetAfterSave"
                , LogCommand.AddReportInfoData, "reportInfo", reportInfo, false
                , LogCommand.AddVariableBaseDesc, "reportSet", reportSet, false);
            int riIndex;
            using (WriteLock)
            {
                if (!reportInfoToIndex.TryGetValue(reportInfo.GetReportInfoKey()
                    , out riIndex))
                {
                    reportRecordCacheInfos = reportRecordCacheInfos.Concat(new ReportInfo[] { reportInfo }).ToArray();
                    Array.Sort(reportRecordCacheInfos);

                    // The existing dictionary is overwritten key by key rather than replaced,
                    // which comes to the same thing because entries are only added here.
                    for (int i = 0; i < reportRecordCacheInfos.Length; ++i)
                    {
                        reportInfoToIndex[reportRecordCacheInfos[i].GetReportInfoKey()] = i;
                    }
                }
            }
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ListReportsCache", "UpdateReportSetAfterSave"
                , LogCommand.AddVariableBaseDesc, "riIndex", riIndex, true);
        }

        /// <summary>
        /// Removes one record found by either key and shifts the later records down by one.
        /// Example: length 5 and index 2 copies positions 0–1, then 3–4 into 2–3.
        /// </summary>
        internal void RemoveReportXmlDefFromCache(ReportInfo reportInfo)
        {
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodCallNote, "ListReportsCache", "DeleteReportSet"
                , LogCommand.AddReportInfoData, "reportInfo", reportInfo, false);
            int riIndex;
            using (WriteLock)
            {
                if (!TryGetIndexByReportInfo(reportInfo, out riIndex))
                {
                    Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ListReportsCache", "DeleteReportSet");
                    return;
                }
                ReportInfo[] newReportRecordCacheInfos = new ReportInfo[reportRecordCacheInfos.Length - 1];
                if (riIndex > 0)
                {
                    Array.Copy(reportRecordCacheInfos, 0, newReportRecordCacheInfos, 0
                        , riIndex);
                }
                if (riIndex < reportRecordCacheInfos.Length - 1)
                {
                    Array.Copy(reportRecordCacheInfos, riIndex + 1, newReportRecordCacheInfos, riIndex
                        , reportRecordCacheInfos.Length - riIndex - 1);
                }

                // Every position after the removed one has moved, so the index is rebuilt from
                // scratch before the new array is published.
                reportInfoToIndex = new Dictionary<string, int>();
                for (int i = 0; i < newReportRecordCacheInfos.Length; ++i)
                {
                    reportInfoToIndex[newReportRecordCacheInfos[i].GetReportInfoKey()] = i;
                }
                reportRecordCacheInfos = newReportRecordCacheInfos;
            }
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ListReportsCache", "DeleteReportSet"
                , LogCommand.AddVariableBaseDesc, "indexToDelete", riIndex, true);
        }
        #endregion

        /// <summary>
        /// Empties the array and index and resets both timestamps to the 1990 base date, so the
        /// next refresh outside the current request reloads everything.
        /// </summary>
        internal void Invalidate()
        {
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodCallNote, "ListReportsCache", "Invalidate");
            using (WriteLock)
            {
                reportRecordCacheInfos = new ReportInfo[0];
                reportInfoToIndex = new Dictionary<string, int>();
                latestRefreshTime = new DateTime(1990, 1, 1);
                mostRecentReportLoaded = new DateTime(1990, 1, 1);
            }
            Log.WriteToLog(LogArea.Caching, LogCommand.AddMethodExitNote, "ListReportsCache", "Invalidate"
                , LogCommand.AddSimpleMessage, "ListReportsCache invalidated");
        }
    }
}
