/*
 * Provides a scope object that sets SkipConsequentListReportsCalls on the list-reports cache
 * matching the current configuration. The flag is cleared again on disposal or finalization.
 */
namespace Teltera.AdHoc.Toolkits {
	using System;

	using global::AdHoc.DataStorage;
	using LrcCache = global::AdHoc.DataStorage.IDataStorage; //Intended as an abstraction

	#region Interfaces
	#endregion //Interfaces

	static class ReportingCacheToolkit {
		#region UseSkipConsequentListReportsCalls
		internal class UseSkipConsequentListReportsCalls : IDisposable {
			private ListReportsCache lrc = null;

			internal UseSkipConsequentListReportsCalls() {
				// With LrcStorage inactive no cache is picked, so Dispose later does nothing.
				if (!LrcStorage.Active)
					return;

				var adHocConfig = AdHocSettings.AdHocConfig;
				if (adHocConfig is DatabaseAdHocConfig) {
					var config = (DatabaseAdHocConfig)adHocConfig;
					// Database configs key by saved reports table, tenants and driver. File system
					// configs key by tenants and reports path. Any other config picks nothing.
					this.lrc = LrcStorage.PickLrc(LrcStorage.GetLrcKey(AdHocSettings.SavedReportsTable, Teltera.AdHoc.AdHocConfig.ListTenants(true),
						config.CurrentDriver));
				} else if (adHocConfig is FileSystemAdHocConfig)
					this.lrc = LrcStorage.PickLrc(LrcStorage.GetLrcKey(Teltera.AdHoc.AdHocConfig.ListTenants(true), AdHocSettings.ReportsPath));

				if (this.lrc != null)
					this.lrc.SkipConsequentListReportsCalls = true;
			}

			~UseSkipConsequentListReportsCalls() {
				this.Dispose(false);
			}

			#region IDisposable interafce
			public void Dispose() {
				this.Dispose(true);
				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// Clears the flag whether reached from Dispose or the finalizer; repeated calls simply
			/// clear it again.
			/// </summary>
			public void Dispose(bool disposing) {
				if (this.lrc != null)
					this.lrc.SkipConsequentListReportsCalls = false;
			}
			#endregion
		}
		#endregion //UseSkipConsequentListReportsCalls
	}
}
