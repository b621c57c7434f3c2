/*
 * Relays report-set lifecycle events (execute, save and load, each before and after) to every
 * non-null watcher in list order, then to the ad hoc config when
 * AdHocSettings.TryGetAdHocConfigOrCreateAndSetNewIfFailure returns true. Each relay runs inside
 * one try block, so an exception from a watcher skips the remaining watchers and the config for
 * that event, and it is logged rather than passed to the caller. The typed indexer, Add and Insert
 * drop null instead of storing it.
 */
using System;
using System.Collections;

namespace Teltera.AdHoc {
    [Serializable]
    public class ReportSetEventWatcherCollection : CollectionBase {
        /// <summary>
        /// Watchers run before the config, so the config is called after every watcher has handled
        /// reportSet.
        /// </summary>
        public void PreExecuteReportSet(ReportSet reportSet) {
            try {
                for (var i = 0; i < Count; i++) {
                    var item = this[i];
                    // Skips null slots so that one missing entry does not end the loop through the
                    // catch below.
                    if (item != null)
                        item.PreExecuteReportSet(reportSet);
                }

                AdHocConfig adhocConfig;
                // The config hook runs only when the lookup reports success; otherwise the event
                // ends after the watchers.
                if (AdHocSettings.TryGetAdHocConfigOrCreateAndSetNewIfFailure(out adhocConfig))
                    adhocConfig.PreExecuteReportSet(reportSet);
            } catch (Exception ex) {
                Log.WriteError("", ex);
            }
        }

        public void PostExecuteReportSet(ReportSet reportSet) {
            try {
                for (var i = 0; i < Count; i++) {
                    var item = this[i];
                    if (item != null)
                        item.PostExecuteReportSet(reportSet);
                }

                AdHocConfig adhocConfig;
                if (AdHocSettings.TryGetAdHocConfigOrCreateAndSetNewIfFailure(out adhocConfig))
                    adhocConfig.PostExecuteReportSet(reportSet);
            } catch (Exception ex) {
                Log.WriteError("", ex);
            }
        }

        public void PreSaveReportSet(string name, ReportSet reportSet) {
            try {
                for (var i = 0; i < Count; i++) {
                    var item = this[i];
                    if (item != null)
                        item.PreSaveReportSet(name, reportSet);
                }

                AdHocConfig adhocConfig;
                if (AdHocSettings.TryGetAdHocConfigOrCreateAndSetNewIfFailure(out adhocConfig))
                    adhocConfig.PreSaveReportSet(name, reportSet);
            } catch (Exception ex) {
                Log.WriteError("", ex);
            }
        }

        public void PostSaveReportSet(string name, ReportSet reportSet) {
            try {
                for (var i = 0; i < Count; i++) {
                    var item = this[i];
                    if (item != null)
                        item.PostSaveReportSet(name, reportSet);
                }

                AdHocConfig adhocConfig;
                if (AdHocSettings.TryGetAdHocConfigOrCreateAndSetNewIfFailure(out adhocConfig))
                    adhocConfig.PostSaveReportSet(name, reportSet);
            } catch (Exception ex) {
                Log.WriteError("", ex);
            }
        }

        /// <summary>
        /// Passes only the name; PostLoadReportSet is the first load event that carries a report
        /// set.
        /// </summary>
        public void PreLoadReportSet(string name) {
            try {
                for (var i = 0; i < Count; i++) {
                    var item = this[i];
                    if (item != null)
                        item.PreLoadReportSet(name);
                }

                AdHocConfig adhocConfig;
                if (AdHocSettings.TryGetAdHocConfigOrCreateAndSetNewIfFailure(out adhocConfig))
                    adhocConfig.PreLoadReportSet(name);
            } catch (Exception ex) {
                Log.WriteError("", ex);
            }
        }

        public void PostLoadReportSet(string name, ReportSet reportSet) {
            try {
                for (var i = 0; i < Count; i++) {
                    var item = this[i];
                    if (item != null)
                        item.PostLoadReportSet(name, reportSet);
                }

                AdHocConfig adhocConfig;
                if (AdHocSettings.TryGetAdHocConfigOrCreateAndSetNewIfFailure(out adhocConfig))
                    adhocConfig.PostLoadReportSet(name, reportSet);
            } catch (Exception ex) {
                Log.WriteError("", ex);
            }
        }

        public IReportSetEventWatcher this[int index] {
            get { return ((IReportSetEventWatcher)(List[index])); }
            // Assigning null is silently ignored and leaves the existing entry in place.
            set {
                if (value != null)
                    List[index] = value;
            }
        }

        /// <summary>
        /// Returns -1 for null without adding anything; otherwise it returns the index at which
        /// List.Add placed the watcher.
        /// </summary>
        public int Add(IReportSetEventWatcher value) {
            if (value == null)
                return -1;
            return List.Add(value);
        }

        public int IndexOf(IReportSetEventWatcher value) {
            return List.IndexOf(value);
        }

        /// <summary>
        /// Null is silently ignored, so the list length stays unchanged.
        /// </summary>
        public void Insert(int index, IReportSetEventWatcher value) {
            if (value == null)
                return;
            List.Insert(index, value);
        }

        /// <summary>
        /// CollectionBase raises ArgumentException when the watcher is not in the list.
        /// </summary>
        public void Remove(IReportSetEventWatcher value) {
            List.Remove(value);
        }

        public bool Contains(IReportSetEventWatcher value) {
            return List.Contains(value);
        }
    }
}
