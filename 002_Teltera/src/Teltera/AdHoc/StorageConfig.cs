/*
 * Holds one session's reporting state: user identity, roles, tenant, license key, database driver,
 * template and custom-entity caches, visible data sources and hidden filters. Every property get
 * or set stamps latestUsage with DateTime.Now, so any access keeps the session alive.
 * StorageExpired compares the time since that stamp against storageTimeout to tell when the whole
 * object can be dropped. Reading StorageExpired itself does not refresh the stamp.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

using Teltera.AdHoc.Database;

namespace Teltera.AdHoc {
	internal class StorageConfig {
		/// <summary>
		/// The check uses strict greater-than, so an object last touched exactly 20 minutes ago is
		/// not yet expired, while at 21 minutes it is.
		/// </summary>
		private int storageTimeout = 20; // minutes
		/// <summary>
		/// Uses local clock time and starts at construction, so a new object counts as freshly
		/// used.
		/// </summary>
		private DateTime latestUsage = DateTime.Now;

		/// <summary>
		/// Returns true if specified amount of time passed since the last storage access
		/// </summary>
		internal bool StorageExpired {
			get {
				// TotalMinutes is fractional, so 20.5 idle minutes already exceeds the 20-minute
				// limit.
				var diff = DateTime.Now.Subtract(latestUsage);
				return diff.TotalMinutes > storageTimeout;
			}
		}

		private string licenseKey;
		private bool reportingInitialized;
		/// <summary>
		/// Until a caller sets them, a session acts as an administrator named DefaultAdministrator,
		/// while roles, tenant, license key and driver stay null.
		/// </summary>
		private string userName = "DefaultAdministrator";
		private bool userIsAdmin = true;
		private string[] userRoles;
		private string userTenantId;
		/// <summary>
		/// Concurrent requests on the same session share these.
		/// </summary>
		private ConcurrentDictionary<string, string> templates = new ConcurrentDictionary<string, string>();
		private ConcurrentDictionary<string, object> customEntities = new ConcurrentDictionary<string, object>();
		/// <summary>
		/// The three visible-data-source fields are stored independently, and setting one through
		/// its property does not update the other two, so callers must keep them consistent
		/// themselves.
		/// </summary>
		private string[] visibleDataSources = new string[] { };
		private string[] visibleDataSourcesLower = new string[] { };
		private HashSet<string> visibleDataSourcesDict = new HashSet<string>();
		private HiddenFilterCollection hiddenFilters = new HiddenFilterCollection();
		private Driver driver;

		internal bool ReportingInitialized {
			get {
				latestUsage = DateTime.Now;
				return reportingInitialized;
			}
			set {
				latestUsage = DateTime.Now;
				reportingInitialized = value;
			}
		}
		internal string UserName {
			get {
				latestUsage = DateTime.Now;
				return userName;
			}
			set {
				latestUsage = DateTime.Now;
				userName = value;
			}
		}
		internal bool UserIsAdmin {
			get {
				latestUsage = DateTime.Now;
				return userIsAdmin;
			}
			set {
				latestUsage = DateTime.Now;
				userIsAdmin = value;
			}
		}
		internal Driver Driver {
			get {
				latestUsage = DateTime.Now;
				return driver;
			}
			set {
				latestUsage = DateTime.Now;
				driver = value;
			}
		}
		internal string[] UserRoles {
			get {
				latestUsage = DateTime.Now;
				return userRoles;
			}
			set {
				latestUsage = DateTime.Now;
				userRoles = value;
			}
		}
		internal string UserTenantId {
			get {
				latestUsage = DateTime.Now;
				return userTenantId;
			}
			set {
				latestUsage = DateTime.Now;
				userTenantId = value;
			}
		}
		/// <summary>
		/// Only the property access refreshes the usage stamp; later adds or removes on the
		/// returned dictionary do not count as usage.
		/// </summary>
		internal ConcurrentDictionary<string, string> Templates {
			get {
				latestUsage = DateTime.Now;
				return templates;
			}
			set {
				latestUsage = DateTime.Now;
				templates = value;
			}
		}
		internal ConcurrentDictionary<string, object> CustomEntities {
			get {
				latestUsage = DateTime.Now;
				return customEntities;
			}
			set {
				latestUsage = DateTime.Now;
				customEntities = value;
			}
		}
		internal string[] VisibleDataSources {
			get {
				latestUsage = DateTime.Now;
				return visibleDataSources;
			}
			set {
				latestUsage = DateTime.Now;
				visibleDataSources = value;
			}
		}
		internal string[] VisibleDataSourcesLower {
			get {
				latestUsage = DateTime.Now;
				return visibleDataSourcesLower;
			}
			set {
				latestUsage = DateTime.Now;
				visibleDataSourcesLower = value;
			}
		}
		internal HashSet<string> VisibleDataSourcesDict {
			get {
				latestUsage = DateTime.Now;
				return visibleDataSourcesDict;
			}
			set {
				latestUsage = DateTime.Now;
				visibleDataSourcesDict = value;
			}
		}
		/// <summary>
		/// This property has no setter, so the same collection instance lives as long as this
		/// object.
		/// </summary>
		internal HiddenFilterCollection HiddenFilters {
			get {
				latestUsage = DateTime.Now;
				return hiddenFilters;
			}
		}
		internal string LicenseKey {
			get {
				latestUsage = DateTime.Now;
				return licenseKey;
			}
			set {
				latestUsage = DateTime.Now;
				licenseKey = value;
			}
		}
	}
}
