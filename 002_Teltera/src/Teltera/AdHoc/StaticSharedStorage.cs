/*
 * Keeps per-session report settings in process-wide static dictionaries, keyed by a config id
 * built from the storage provider's instance id and the request's izpid parameter. The id is
 * worked out once per request and cached through RequestToolkit, and each accessor looks up the
 * StorageConfig for the current id: getters return null, and Try methods return false, until
 * Activate has registered one. Activate also starts a timer that drops configs whose StorageConfig
 * reports them expired. Setters therefore have no effect before Activate runs for that id.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Timers;

using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc {
	public static class StaticSharedStorage {
		private const string nullContextConfigId = "NULLSTORAGECONTEXT";
		/// <summary>
		/// Joins the provider instance id, a control-character separator and the first
		/// comma-separated part of izpid; e.g. provider id P and izpid "7,9" give P, the separator,
		/// then "7". With no provider the first part is the NULLSTORAGECONTEXT constant, and with
		/// no izpid the last part is empty.
		/// </summary>
		private static string EvaluateConfigId(HttpContext context) {
			var izpid = HttpContext.Current.Request.Params["izpid"] ?? "";
			izpid = izpid.Split(new[] { ',' })[0];
			var providerInstanceId = nullContextConfigId;
			if (AdHocContext.Storage.ProviderAvailable) {
				AdHocContext.Storage["dummy"] = "dummy";
				providerInstanceId = AdHocContext.Storage.ProviderInstanceID;
			}
			string result = string.Format("{0}{1}{2}", providerInstanceId, '\u0007', izpid);
			// Caches the id for the rest of the request, so ConfigId returns it without rebuilding
			// it.
			RequestToolkit.Store("sssConfigId", result, context);
			return result;
		}
		/// <summary>
		/// Outside a request, when there is no HttpContext, every caller shares the single
		/// NULLSTORAGECONTEXT id.
		/// </summary>
		public static string ConfigId {
			get {
				var context = HttpContext.Current;
				if (context == null) {
					return nullContextConfigId;
				}
				var configCalculatedAlready = RequestToolkit.PickExistingOrDefault<string>("sssConfigId", context);
				if (!string.IsNullOrEmpty(configCalculatedAlready)) { 
					return configCalculatedAlready;
				}
				return EvaluateConfigId(context);
			}
		}
		private static bool initialized = false;
		/// <summary>
		/// The flag is set before the timer is created, so repeated Activate calls in one process
		/// leave a single cleanup timer.
		/// </summary>
		private static void InitializeStorage() {
			if (initialized) {
				return;
			}
			initialized = true;
			cleanupTimer = new Timer();
			// This matches StorageConfig's 20-minute expiry, so an idle config is removed
			// somewhere between about 20 and 40 minutes after its last use, depending on where
			// that use falls between two passes.
			cleanupTimer.Interval = 1200000; // 20 Minutes
			cleanupTimer.Elapsed += CleanupStorage;
			cleanupTimer.Start();
		}
		/// <summary>
		/// Registers an empty StorageConfig for the current id only if none exists; TryAdd would
		/// leave an existing entry untouched anyway.
		/// </summary>
		public static void Activate() {
			InitializeStorage();
			if (!Active) {
				storageConfigs.TryAdd(ConfigId, new StorageConfig());
			}
		}
		private static Timer cleanupTimer = null;
		private static readonly ConcurrentDictionary<string, StorageConfig> storageConfigs = new ConcurrentDictionary<string, StorageConfig>();
		/// <summary>
		/// Keyed by license key rather than config id, so every config holding the same key gets
		/// the same manager.
		/// </summary>
		private static readonly ConcurrentDictionary<string, LicenseManager> licenseManagers = new ConcurrentDictionary<string, LicenseManager>();
		internal static bool Active {
			get {
				return storageConfigs.ContainsKey(ConfigId);
			}
		}

		internal static string[] Statistics {
			get {
				return new List<string>() {
					"Unique sessions active at this moment: " + storageConfigs.Count,
					"Number of LicenseManager objects: " + licenseManagers.Count
				}.ToArray();
			}
		}
		private static void CleanupStorage(object sender, ElapsedEventArgs elapsedEventArgs) {
			// The timer is stopped during the scan and restarted at the end, so the next interval
			// counts from the end of this pass and passes do not overlap.
			cleanupTimer.Stop();
			var expiredIds = new List<string>();
			foreach (var kvp in storageConfigs) {
				// Reading StorageExpired does not update the last-use time, so this check does not
				// itself keep a config alive.
				if (kvp.Value.StorageExpired) {
					expiredIds.Add(kvp.Key);
				}
			}
			foreach (var id in expiredIds) {
				StorageConfig deletedItem;
				storageConfigs.TryRemove(id, out deletedItem);
				LicenseManager lm;
				licenseManagers.TryRemove(id, out lm);
			}
			cleanupTimer.Start();
		}

		/// <summary>
		/// Null when no config is active for the current id, or when no key has been set yet.
		/// </summary>
		internal static string LicenseKey {
			get {
				StorageConfig sc;
				if (!storageConfigs.TryGetValue(ConfigId, out sc)) {
					return null;
				}
				return sc.LicenseKey;
			}
		}
		internal static bool TrySetLicenseKey(string licenseKey) {
			StorageConfig sc;
			if (!storageConfigs.TryGetValue(ConfigId, out sc)) {
				return false;
			}
			sc.LicenseKey = licenseKey;
			return true;
		}

		/// <summary>
		/// Two lookups: first the current config's license key, then the manager stored under that
		/// key; the result is null if either one is missing or the key is empty.
		/// </summary>
		internal static LicenseManager LicenseManager {
			get {
				var licenseKey = LicenseKey;
				LicenseManager manager;
				if (string.IsNullOrEmpty(licenseKey) || !licenseManagers.TryGetValue(licenseKey, out manager)) {
					return null;
				}
				return manager;
			}
		}
		/// <summary>
		/// Fails until a license key is set, so TrySetLicenseKey has to come first. TryAdd keeps
		/// the first manager stored for a key, and a later one is ignored while this still returns
		/// true.
		/// </summary>
		internal static bool TrySetLicenseManager(LicenseManager lm) {
			var licenseKey = LicenseKey;
			if (string.IsNullOrEmpty(licenseKey)) {
				return false;
			}
			licenseManagers.TryAdd(licenseKey, lm);
			return true;
		}

		/// <summary>
		/// When no config is active this returns false and the out value is false, not a stored
		/// value.
		/// </summary>
		internal static bool TryGetReportingInitialized(out bool initialized) {
			initialized = false;
			StorageConfig sc;
			if (!storageConfigs.TryGetValue(ConfigId, out sc)) {
				return false;
			}
			initialized = sc.ReportingInitialized;
			return true;
		}
		internal static bool TrySetReportingInitialized(bool reportingInitialized) {
			StorageConfig sc;
			if (!storageConfigs.TryGetValue(ConfigId, out sc)) {
				return false;
			}
			sc.ReportingInitialized = reportingInitialized;
			return true;
		}

		/// <summary>
		/// Each remaining getter returns null, and each Try setter returns false, when no config is
		/// registered for the current id; every access also refreshes that config's last-use time
		/// through StorageConfig's accessors.
		/// </summary>
		internal static Driver Driver {
			get {
				StorageConfig sc;
				if (!storageConfigs.TryGetValue(ConfigId, out sc)) {
					return null;
				}
				return sc.Driver;
			}
		}
		internal static bool TrySetDriver(Driver driver) {
			StorageConfig sc;
			if (!storageConfigs.TryGetValue(ConfigId, out sc)) {
				return false;
			}
			sc.Driver = driver;
			return true;
		}

		/// <summary>
		/// The plain, lower-case and set forms of the visible data sources are stored
		/// independently; setting one does not update the others.
		/// </summary>
		internal static string[] VisibleDatasources {
			get {
				StorageConfig sc;
				if (!storageConfigs.TryGetValue(ConfigId, out sc)) {
					return null;
				}
				return sc.VisibleDataSources;
			}
		}
		internal static bool TrySetVisibleDatasources(string[] vds) {
			StorageConfig sc;
			if (!storageConfigs.TryGetValue(ConfigId, out sc)) {
				return false;
			}
			sc.VisibleDataSources = vds;
			return true;
		}
		internal static string[] VisibleDatasourcesLower {
			get {
				StorageConfig sc;
				if (!storageConfigs.TryGetValue(ConfigId, out sc)) {
					return null;
				}
				return sc.VisibleDataSourcesLower;
			}
		}
		internal static bool TrySetVisibleDatasourcesLower(string[] vdsLower) {
			StorageConfig sc;
			if (!storageConfigs.TryGetValue(ConfigId, out sc)) {
				return false;
			}
			sc.VisibleDataSourcesLower = vdsLower;
			return true;
		}
		internal static HashSet<string> VisibleDatasourcesDict {
			get {
				StorageConfig sc;
				if (!storageConfigs.TryGetValue(ConfigId, out sc)) {
					return null;
				}
				return sc.VisibleDataSourcesDict;
			}
		}
		internal static bool TrySetVisibleDatasourcesDict(HashSet<string> vdsDict) {
			StorageConfig sc;
			if (!storageConfigs.TryGetValue(ConfigId, out sc)) {
				return false;
			}
			sc.VisibleDataSourcesDict = vdsDict;
			return true;
		}

		/// <summary>
		/// There is no setter here: the config's own collection is returned, so all callers with
		/// the same config id share it.
		/// </summary>
		internal static HiddenFilterCollection HiddenFilters {
			get {
				StorageConfig sc;
				if (!storageConfigs.TryGetValue(ConfigId, out sc)) {
					return null;
				}
				return sc.HiddenFilters;
			}
		}

		/// <summary>
		/// A new config reports DefaultAdministrator here, and true from TryGetUserIsAdmin, until a
		/// value is set.
		/// </summary>
		internal static string UserName {
			get {
				StorageConfig sc;
				if (!storageConfigs.TryGetValue(ConfigId, out sc)) {
					return null;
				}
				return sc.UserName;
			}
		}
		internal static bool TrySetUserName(string userName) {
			StorageConfig sc;
			if (!storageConfigs.TryGetValue(ConfigId, out sc)) {
				return false;
			}
			sc.UserName = userName;
			return true;
		}
		internal static bool TryGetUserIsAdmin(out bool admin) {
			admin = false;
			StorageConfig sc;
			if (!storageConfigs.TryGetValue(ConfigId, out sc)) {
				return false;
			}
			admin = sc.UserIsAdmin;
			return true;
		}
		internal static bool TrySetUserIsAdmin(bool userIsAdmin) {
			StorageConfig sc;
			if (!storageConfigs.TryGetValue(ConfigId, out sc)) {
				return false;
			}
			sc.UserIsAdmin = userIsAdmin;
			return true;
		}
		internal static string[] UserRoles {
			get {
				StorageConfig sc;
				if (!storageConfigs.TryGetValue(ConfigId, out sc)) {
					return null;
				}
				return sc.UserRoles;
			}
		}
		internal static bool TrySetUserRoles(string[] userRoles) {
			StorageConfig sc;
			if (!storageConfigs.TryGetValue(ConfigId, out sc)) {
				return false;
			}
			sc.UserRoles = userRoles;
			return true;
		}
		internal static string UserTenantId {
			get {
				StorageConfig sc;
				if (!storageConfigs.TryGetValue(ConfigId, out sc)) {
					return null;
				}
				return sc.UserTenantId;
			}
		}
		internal static bool TrySetUserTenantId(string userTenantId) {
			StorageConfig sc;
			if (!storageConfigs.TryGetValue(ConfigId, out sc)) {
				return false;
			}
			sc.UserTenantId = userTenantId;
			return true;
		}

		/// <summary>
		/// Returns null both when no config is active and when the template id is unknown.
		/// </summary>
		internal static string Template(string templateId) {
			StorageConfig sc;
			string result;
			if (!storageConfigs.TryGetValue(ConfigId, out sc) || !sc.Templates.TryGetValue(templateId, out result)) {
				return null;
			}
			return result;
		}
		internal static bool TrySetTemplate(string templateId, string template) {
			StorageConfig sc;
			if (!storageConfigs.TryGetValue(ConfigId, out sc)) {
				return false;
			}
			// Indexer assignment overwrites any template already stored under the same id.
			sc.Templates[templateId] = template;
			return true;
		}

		internal static object Entity(string entityId) {
			StorageConfig sc;
			object result;
			// Returns null both when no config is active and when no entity is stored under the
			// id.
			if (!storageConfigs.TryGetValue(ConfigId, out sc) || !sc.CustomEntities.TryGetValue(entityId, out result)) {
				return null;
			}
			return result;
		}
		internal static bool TrySetEntity(string id, object value) {
			StorageConfig sc;
			if (!storageConfigs.TryGetValue(ConfigId, out sc)) {
				return false;
			}
			// Overwrites any entity already stored under the same id.
			sc.CustomEntities[id] = value;
			return true;
		}
	}
}
