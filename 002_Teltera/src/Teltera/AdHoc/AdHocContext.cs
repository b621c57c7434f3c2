/*
 * Holds process-wide static state for the reporting engine: logging switches, caches, the storage
 * backend, the database driver, license figures and diagnostic results. Most values are read first
 * from StaticSharedStorage and then from AdHocCache at session, request or application scope, and
 * most setters try the shared store before falling back to the cache. The current report set is
 * resolved through a chain: a custom container, then either the in-process ReportSets table or the
 * storage backend keyed by GetCrsKey, then (web requests only) loading by report name, then an
 * "emptyreport" slot, and finally a fresh ReportSet that is written back. Outside a web request a
 * fixed console-app slot stands in for the per-request key.
 */
using AdHoc.Cache.DataCache;
using AdHoc.Collections;
using AdHoc.DataStorage;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;

namespace Teltera.AdHoc
{
    public class AdHocContext
    {
        public static bool DisableLogging { get; set; }
        public static CustomLogsHandler CustomLogsHandler = null;
        private static List<LogArea> logActiveAreas;
        private static List<LogArea> logRestrictedAreas;
        /// <summary>
        /// Created lazily, so reading never yields null; assigning null makes the next read start a
        /// new empty list.
        /// </summary>
        public static List<LogArea> LogActiveAreas
        {
            get
            {
                if (logActiveAreas == null)
                    logActiveAreas = new List<LogArea>();
                return logActiveAreas;
            }
            set { logActiveAreas = value; }
        }
        public static List<LogArea> LogRestrictedAreas
        {
            get
            {
                if (logRestrictedAreas == null)
                    logRestrictedAreas = new List<LogArea>();
                return logRestrictedAreas;
            }
            set { logRestrictedAreas = value; }
        }
        private static DataCacheRepository _caches;
        /// <summary>
        /// Created on first read; assigning replaces the repository for every later caller in the
        /// process.
        /// </summary>
        public static DataCacheRepository Caches
        {
            get
            {
                if (_caches == null)
                    _caches = new DataCacheRepository();
                return _caches;
            }
            set { _caches = value; }
        }

        private static IDataStorage _storage;
        /// <summary>
        /// Defaults to SessionDataStorage on first read. Replacing it changes where report sets,
        /// the initialized flag and everything else written through Storage go from then on.
        /// </summary>
        public static IDataStorage Storage
        {
            get
            {
                if (_storage == null)
                    _storage = new SessionDataStorage();
                return _storage;
            }
            set { _storage = value; }
        }

        /// <summary>
        /// With no storage provider this reports true unconditionally, so a missing provider never
        /// blocks on initialization. Otherwise both the application-cache entry under ConfigId and
        /// the initialized flag must be present.
        /// </summary>
        public static bool Initialized
        {
            get
            {
                if (!Storage.ProviderAvailable)
                {
                    return true;
                }
                var cfgId = StaticSharedStorage.ConfigId;
                bool contig = ApplicationCache.Get(cfgId) != null;
                bool isInit;
                // The flag comes from StaticSharedStorage when it holds one; otherwise any
                // non-null Storage value under ConfigId counts as initialized.
                if (!StaticSharedStorage.TryGetReportingInitialized(out isInit))
                {
                    isInit = Storage[cfgId] != null;
                }
                return isInit && contig;
            }
            // The assigned value is not read: any assignment records true in the application cache
            // and then in the shared store, or in Storage if the shared store declines and a
            // provider exists.
            set
            {
                var cfgId = StaticSharedStorage.ConfigId;
                ApplicationCache.Put(cfgId, true);
                if (!StaticSharedStorage.TrySetReportingInitialized(true))
                {
                    if (Storage.ProviderAvailable)
                    {
                        Storage[cfgId] = true;
                    }
                }
            }
        }

        /// <summary>
        /// Per-name report-set holder used instead of Storage when
        /// StoreCurrentReportSetInApplication is set.
        /// </summary>
        internal static StaticSessionContainer<ReportSet> CurrentReportSetSessionContainer = new StaticSessionContainer<ReportSet>();

        /// <summary>
        /// A container in the shared store wins; the session cache is only consulted when the
        /// shared store has none. While this returns non-null, all current-report-set reads and
        /// writes go through it.
        /// </summary>
        internal static IReportSetContainer CustomReportSetContainer
        {
            get
            {
                var data = StaticSharedStorage.Entity("CustomReportSetContainer") as IReportSetContainer;
                if (data != null)
                {
                    return data;
                }
                else
                {
                    return AdHocCache.GetValue(Scope.Session, "CustomReportSetContainer") as IReportSetContainer;
                }
            }
            set
            {
                // The session cache is written only when the shared store refuses the entity.
                if (!StaticSharedStorage.TrySetEntity("CustomReportSetContainer", value))
                    AdHocCache.SetValue(Scope.Session, "CustomReportSetContainer", value);
            }
        }
        /// <summary>
        /// Storage-mode keys get a "crssc_" prefix, e.g. name "CurrentReportSet" is read from
        /// "crssc_CurrentReportSet". Returns null when no storage provider is available.
        /// </summary>
        internal static ReportSet PeekReportSet(string name)
        {
            if (AdHocSettings.StoreCurrentReportSetInApplication)
            {
                return CurrentReportSetSessionContainer.Get(name);
            }
            else
            {
                if (!Storage.ProviderAvailable)
                {
                    return null;
                }
                return Storage[("crssc_" + name)] as ReportSet;
            }
        }
        /// <summary>
        /// With no storage provider the set is dropped, so a later PeekReportSet for the same name
        /// returns null.
        /// </summary>
        internal static void StoreReportSet(string name, ReportSet rs)
        {
            if (AdHocSettings.StoreCurrentReportSetInApplication)
            {
                CurrentReportSetSessionContainer.Set(name, rs);
            }
            else
            {
                if (Storage.ProviderAvailable)
                {
                    Storage[("crssc_" + name)] = rs;
                }
            }
        }

        internal static int UseSqlTransactions
        {
            get
            {
                // Shared storage is checked first, then the cache lookup; a missing or non-int
                // value yields 5.
                object value = StaticSharedStorage.Entity("UseSqlTransactions") ?? Utility.FindCacheValue("UseSqlTransactions");
                if (value != null && value is int)
                    return (int)value;
                else return 5;
            }
            set
            {
                // The application-scope value is always written; the session copy only when the
                // shared store rejects the entry.
                AdHocCache.SetValue(Scope.Application, "UseSqlTransactions", value);
                if (!StaticSharedStorage.TrySetEntity("UseSqlTransactions", value))
                    AdHocCache.SetValue(Scope.Session, "UseSqlTransactions", value);
            }
        }

        public static string CurrentUserName
        {
            get { return AdHocSettings.CurrentUserName; }
            set { AdHocSettings.CurrentUserName = value; }
        }

        /// <summary>
        /// One collector per request: the first access creates it and caches it at request scope,
        /// so later calls in the same request share that instance.
        /// </summary>
        internal static ScriptCollector ScriptCollector
        {
            get
            {
                var value = (ScriptCollector)AdHocCache.GetValue(Scope.Request, "ScriptDownloadManager");
                if (value != null)
                    return value;
                value = new ScriptCollector();
                AdHocCache.SetValue(Scope.Request, "ScriptDownloadManager", value);
                return value;
            }
        }

        internal static int TransactionCount
        {
            get
            {
                // Session-scoped counter; a missing or non-int entry reads as 0.
                object value = AdHocCache.GetValue(Scope.Session, "TransactionCount");
                if (value != null && value is int)
                    return (int)value;
                else return 0;
            }
            set
            {
                AdHocCache.SetValue(Scope.Session, "TransactionCount", value);
            }
        }

        private static string GetReportName(ReportSet reportSet)
        {
            // Outside a web request the name comes from the report set itself (empty when
            // ReportNameSafe is null), so reportSet must be non-null there; inside a request the
            // set is ignored and the name comes from the request.
            return HttpContext.Current == null ? reportSet.ReportNameSafe ?? "" : ReportName;
        }

        /// <summary>
        /// Sources in order: the request's own friendly name value; otherwise, only for URLs
        /// containing "rs.aspx" in any case, a name from the referrer and then a friendly value
        /// from the referrer. Yields an empty name, normalised by ReportWebNameToNormal, when
        /// nothing matches.
        /// </summary>
        private static string ReportName
        {
            get
            {
                var reportName = "";
                var value = Utility.GetFriendlyRnValue(HttpContext.Current.Request);
                if (value != null)
                {
                    reportName = Utility.GetFriendlyRnValue(HttpContext.Current.Request);
                }
                else if (HttpContext.Current.Request.Url.AbsoluteUri.ToLower().Contains("rs.aspx"))
                {
                    // A referrer pointing at the report designer URL is not used as a name source,
                    // so the lookup falls through to the friendly value below.
                    if (HttpContext.Current.Request.UrlReferrer != null && !HttpContext.Current.Request.UrlReferrer.AbsoluteUri.ToUpperInvariant().Contains(AdHocSettings.ReportDesignerUrl.ToUpperInvariant()))
                    {
                        reportName = HttpUtility.UrlDecode(GetReferrerReportName()) ?? "";
                    }

                    // Reached when the referrer gave no name or was skipped above.
                    if (string.IsNullOrEmpty(reportName))
                    {
                        var friendlyUrl = Utility.GetFriendlyRnValueFromRef(HttpContext.Current.Request);
                        reportName = HttpUtility.UrlDecode(friendlyUrl) ?? "";
                    }
                }
                return Utility.ReportWebNameToNormal(reportName);
            }
        }

        private static string GetReferrerReportName()
        {
            // No referrer yields an empty name rather than a lookup.
            return HttpContext.Current.Request.UrlReferrer == null ? ""
                : Utility.GetFriendlyReferrerRnValue(HttpContext.Current.Request);
        }

        public static int ReportSetCount { get; set; }

        /// <summary>
        /// Key = "CurrentReportSet" + unified name + izpid + anpid, so the same report opened with
        /// different pid parameters gets separate entries. With UseReportID an id is mapped to its
        /// name, keeping the id if no name is found. Outside a web request the name is empty in
        /// static-memory mode; in storage mode ReportName throws there, and that throw is what
        /// sends the getters to the console-app slot.
        /// </summary>
        internal static string GetCrsKey(string rnValue = null)
        {
            var rn = rnValue == null ? (StoreInStaticMemory && HttpContext.Current == null ? "" : ReportName)
                : (AdHocSettings.UseReportID ? (AdHocSettings.AdHocConfig.GetReportNameById(rnValue) ?? rnValue)
                : rnValue);
            // Concatenating with "" turns a null pid result into an empty string, so the key is
            // built even when neither pid parameter exists.
            var izpid = "" + RequestToolkit.GetPidParameterWithDelimiterCached("izpid");
            var anpid = "" + RequestToolkit.GetPidParameterWithDelimiterCached("anpid");
            var srt = StringToolkit.UnifyReportName(rn);
            return string.Format("CurrentReportSet{0}{1}", srt, izpid + anpid);
        }

        /// <summary>
        /// Clears the slot GetCrsKey derives for the given name; outside a web request in storage
        /// mode nothing is cleared.
        /// </summary>
        internal static void InvalidateCrsInstance(string reportName)
        {
            if (StoreInStaticMemory)
            {
                // The entry is set to null rather than removed; the Hashtable indexer then returns
                // null, so the getters treat the slot as empty and rebuild. Keys are prefixed with
                // the provider instance id, e.g. "P1###CurrentReportSetX", so providers sharing
                // this table stay apart.
                ReportSets[Storage.ProviderInstanceID + "###" + GetCrsKey(reportName)] = null;
            }
            else
            {
                if (HttpContext.Current != null)
                    StoreReportSet(GetCrsKey(reportName), null);
            }
        }

        /// <summary>
        /// Same lookup chain as CurrentReportSet except it never loads a report by name from
        /// configuration; a miss falls straight to the emptyreport slot and then a fresh set.
        /// </summary>
        internal static ReportSet CurrentReportSetNoLoadInside
        {
            get
            {
                if (CustomReportSetContainer != null && CustomReportSetContainer.CurrentReportSet != null)
                {
                    return CustomReportSetContainer.CurrentReportSet;
                }
                ReportSet retReportSet;
                if (StoreInStaticMemory)
                {
                    retReportSet = ReportSets[Storage.ProviderInstanceID + "###" + GetCrsKey()] as ReportSet;
                }
                else
                {
                    try
                    {
                        retReportSet = PeekReportSet(GetCrsKey());
                    }
                    catch
                    {
                        retReportSet = null;
                        if (HttpContext.Current == null && ReportSets.Contains("ConsoleAppReportSet"))
                        {
                            retReportSet = ReportSets["ConsoleAppReportSet"] as ReportSet;
                        }
                    }
                }
                // With emptyreport=1 the entry stored under the literal name "CurrentReportSet" is
                // read, not the keyed one, so in storage mode this is "crssc_CurrentReportSet".
                if (retReportSet == null && HttpContext.Current != null && HttpContext.Current.Request.Params["emptyreport"] == "1")
                {
                    try
                    {
                        retReportSet = PeekReportSet("CurrentReportSet");
                    }
                    catch (Exception pe)
                    {
                        Log.WriteError("CurrentReportSet PeekReportSet error.", pe);
                    }
                }
                if (retReportSet == null)
                {
                    retReportSet = ReportSet.InitializeNew();
                    // Writing the fresh set back makes the next read in the same scope find it
                    // instead of creating another.
                    CurrentReportSet = retReportSet;
                }
                return retReportSet;
            }
            // A custom container takes the value exclusively, leaving static memory and Storage
            // untouched. In storage mode outside a web request the value goes to the single
            // console-app slot.
            set
            {
                if (CustomReportSetContainer != null)
                {
                    CustomReportSetContainer.CurrentReportSet = value;
                }
                else
                {
                    if (StoreInStaticMemory)
                    {
                        ReportSets[Storage.ProviderInstanceID + "###" + GetCrsKey(GetReportName(value))] = value;
                    }
                    else
                    {
                        if (HttpContext.Current != null)
                        {
                            StoreReportSet(GetCrsKey(GetReportName(value)), value);
                        }
                        else
                        {
                            ReportSets["ConsoleAppReportSet"] = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Public entry point for the active report set; the getter never returns null because the
        /// last step creates and stores a new set.
        /// </summary>
        public static ReportSet CurrentReportSet
        {
            get
            {
                if (CustomReportSetContainer != null && CustomReportSetContainer.CurrentReportSet != null)
                {
                    return CustomReportSetContainer.CurrentReportSet;
                }
                ReportSet retReportSet;
                if (StoreInStaticMemory)
                {
                    retReportSet = ReportSets[Storage.ProviderInstanceID + "###" + GetCrsKey()] as ReportSet;
                }
                else
                {
                    try
                    {
                        retReportSet = PeekReportSet(GetCrsKey());
                    }
                    catch
                    {
                        retReportSet = null;
                        if (HttpContext.Current == null && ReportSets.Contains("ConsoleAppReportSet"))
                        {
                            retReportSet = ReportSets["ConsoleAppReportSet"] as ReportSet;
                        }
                    }
                }
                // Loading by name happens only inside a web request and only when the request
                // yields a non-empty report name.
                if (HttpContext.Current != null)
                {
                    var rn = ReportName;
                    if (retReportSet == null && !string.IsNullOrEmpty(rn))
                    {
                        try
                        {
                            // A load failure is logged and treated like a miss, so the chain
                            // continues to the emptyreport slot and the fresh-set fallback.
                            retReportSet = AdHocSettings.AdHocConfig.LoadFilteredReportSet(rn);
                            Utility.ExcludeParts(retReportSet, "-");
                        }
                        catch (Exception le)
                        {
                            Log.WriteError("CurrentReportSet load report error.", le);
                        }
                        if (retReportSet != null)
                        {
                            // The loaded set is stored through the setter and returned at once,
                            // skipping the remaining fallbacks.
                            CurrentReportSet = retReportSet;
                            return retReportSet;
                        }
                    }
                }
                if (retReportSet == null && HttpContext.Current != null && HttpContext.Current.Request.Params["emptyreport"] == "1")
                {
                    try
                    {
                        retReportSet = PeekReportSet("CurrentReportSet");
                    }
                    catch (Exception pe)
                    {
                        Log.WriteError("CurrentReportSet PeekReportSet error.", pe);
                    }
                }
                if (retReportSet == null)
                {
                    retReportSet = ReportSet.InitializeNew();
                    CurrentReportSet = retReportSet;
                }
                return retReportSet;
            }
            // Same routing as CurrentReportSetNoLoadInside's setter; the key comes from
            // GetReportName, so outside a request the set's own name decides the static-memory
            // slot.
            set
            {
                if (CustomReportSetContainer != null)
                {
                    CustomReportSetContainer.CurrentReportSet = value;
                }
                else
                {
                    if (StoreInStaticMemory)
                    {
                        ReportSets[Storage.ProviderInstanceID + "###" + GetCrsKey(GetReportName(value))] = value;
                    }
                    else
                    {
                        if (HttpContext.Current != null)
                        {
                            StoreReportSet(GetCrsKey(GetReportName(value)), value);
                        }
                        else
                        {
                            ReportSets["ConsoleAppReportSet"] = value;
                        }
                    }
                }
            }
        }

        public static bool DriverExists
        {
            get
            {
                // Checks both places without creating anything, unlike Driver, whose getter
                // creates and stores a default.
                return (StaticSharedStorage.Driver ?? AdHocCache.GetValue(Scope.Session, "Driver") as Driver) != null;
            }
        }
        /// <summary>
        /// Looks in the shared store, then the session; if both are empty an MSSQLDriver is
        /// created, flagged as already checked and assigned through the setter, so the
        /// authentication check below is skipped for this default.
        /// </summary>
        public static Driver Driver
        {
            get
            {
                var driver = StaticSharedStorage.Driver;
                if (driver == null)
                {
                    driver = AdHocCache.GetValue(Scope.Session, "Driver") as Driver;
                    if (driver == null)
                    {
                        driver = new MSSQLDriver();
                        driver.NoNeedToCheckLimitations = true;
                        Driver = driver;
                    }
                }
                return driver;
            }
            set
            {
                // Only the four listed driver types pass by default; a Fusion driver interface
                // rejects the value even if it is also one of those types.
                bool allowed = value is MSSQLDriver ||
                    value is OracleDriver ||
                    value is MySqlDriver ||
                    value is Db2Driver;
                if (value is Teltera.Fusion.IFusionDriver)
                {
                    allowed = false;
                }
                // A license allowing Fusion, or a trial license, permits any driver.
                if (License.Current.FusionAllowed || License.Current.IsTrial)
                {
                    allowed = true;
                }
                if (!allowed)
                {
                    // Thrown before anything is stored, so a rejected driver never replaces the
                    // current one.
                    throw new Exception("Fusion Extension Required.");
                }
                // The session cache is used only when the shared store refuses the driver.
                if (!StaticSharedStorage.TrySetDriver(value))
                {
                    AdHocCache.SetValue(Scope.Session, "Driver", value);
                }
                // The authentication check runs once per driver instance: after it the flag is
                // set, so assigning the same instance again skips it.
                if (!value.NoNeedToCheckLimitations)
                {
                    ServerToolkit.CheckUserAuthentication();
                    value.NoNeedToCheckLimitations = true;
                }
            }
        }
        /// <summary>
        /// These members read straight from License.Current on each access; none is cached here.
        /// </summary>
        public static bool DashboardsAllowed
        {
            get { return License.Current.DashboardAllowed; }
        }
        public static int ProcessorLicenses
        {
            get { return License.Current.ProcessorsLimit; }
        }
        public static int ClientLicenses
        {
            get { return License.Current.DesignersLimit; }
        }
        public static int ViewerLicenses
        {
            get { return License.Current.ViewersLimit; }
        }
        public static UsersCountModel UsersCountModel
        {
            get { return License.Current.UserCountModel; }
        }
        internal static string Company
        {
            get { return License.Current.LicenseKey.CompanyName; }
        }
        internal static DateTime KeyDate
        {
            get { return License.Current.LicenseKey.GenerationDate; }
        }

        internal static int DiagnosticFailures
        {
            get
            {
                // Counts entries whose value is boolean false; true and non-boolean values are
                // ignored, e.g. {Connection String: false, Cache: true, Note: "x"} gives 1. A null
                // table gives 0.
                var failures = 0;

                if (TestResults != null)
                    foreach (DictionaryEntry t in TestResults)
                        if ((t.Value is bool) && ((bool)t.Value == false))
                            failures += 1;

                return failures;
            }
        }

        internal static bool ConnectionStringIsBroken
        {
            get
            {
                // True only when the "Connection String" entry exists and is boolean false; a
                // missing entry or null table reads as not broken.
                return TestResults != null &&
                    TestResults.Contains("Connection String") &&
                    TestResults["Connection String"] is bool &&
                    (bool)TestResults["Connection String"] == false;
            }
        }

        /// <summary>
        /// Starts empty; assigning null through DiagnosticTestResults is tolerated by both readers
        /// above.
        /// </summary>
        private static ListDictionary TestResults = new ListDictionary();

        internal static ListDictionary DiagnosticTestResults
        {
            get { return TestResults; }
            set { TestResults = value; }
        }
        /// <summary>
        /// Chooses between the ReportSets table and the Storage backend for every
        /// current-report-set read, write and invalidation.
        /// </summary>
        public static bool StoreInStaticMemory = false;
        /// <summary>
        /// Shared by every request and thread in the process and synchronized for that. It holds
        /// both provider-prefixed keyed entries and the "ConsoleAppReportSet" slot; missing keys
        /// read as null.
        /// </summary>
        private static readonly Hashtable ReportSets = Hashtable.Synchronized(new Hashtable());
        public static bool SchedulerExecuting
        {
            get
            {
                // Session-scoped flag; a missing entry means false, and a stored value is cast to
                // bool, as SetSchedulerExecuting always stores one.
                var schedValue = AdHocCache.GetValue(Scope.Session, "SchedulerExecuting");
                return schedValue != null && (bool)schedValue;
            }
        }

        public static void SetSchedulerExecuting(bool isSchedulerExecuting)
        {
            AdHocCache.SetValue(Scope.Session, "SchedulerExecuting", isSchedulerExecuting);
        }
    }
}
