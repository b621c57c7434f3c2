/*
 * Keeps per-session objects in memory, grouped under a key made of the storage provider instance
 * ID and the current user name. Groups idle for more than 20 minutes are dropped. Get and Set only
 * act when the storage provider is available; otherwise Get returns null and Set does nothing.
 * Each access that touches a group restarts that group's stopwatch and then calls CheckTimes,
 * which sweeps for idle groups at most once every five minutes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Collections.Concurrent;
using Teltera.AdHoc;

namespace AdHoc.Collections
{
    /// <summary>
    /// Using ConcurrentDictionary collections to ensure thread safety
    /// </summary>
    internal class StaticSessionContainer<T> where T : class
    {
        /// <summary>
        /// Idle timer per group key. It is restarted by every Set and by every Get that finds the
        /// group.
        /// </summary>
        private readonly ConcurrentDictionary<string, Stopwatch> _sessionTime = new ConcurrentDictionary<string, Stopwatch>();
        /// <summary>
        /// Outer key is the provider-and-user group key; inner key is the item name passed to Get
        /// or Set.
        /// </summary>
        private readonly ConcurrentDictionary<string, ConcurrentDictionary<string, T>> _collection = new ConcurrentDictionary<string, ConcurrentDictionary<string, T>>();
        private DateTime latestCleanup = DateTime.Now;
        private object locker = new object();

        /// <summary>
        /// If reading the setting throws, the name is an empty string, and all such requests on one
        /// provider instance share the group "ID_".
        /// </summary>
        private string CurrentUserName
        {
            get
            {
                var name = string.Empty;
                try
                {
                    name = AdHocSettings.CurrentUserName;
                }
                catch
                {
                    /*empty string by default*/
                }
                return name;
            }
        }

        /// <summary>
        /// The lock only guards the five-minute gate. The first caller past it moves latestCleanup
        /// forward, so concurrent callers return early and only one sweep runs. The sweep itself
        /// runs outside the lock over the concurrent dictionaries.
        /// </summary>
        private void CheckTimes()
        {
            lock (locker)
            {
                if (DateTime.Now.Subtract(latestCleanup).TotalMinutes <= 5d)
                    return;
                latestCleanup = DateTime.Now;
            }
            var minuteTimeout = 20;
            var toRemove = new List<string>();
            foreach (var item in _sessionTime)
            {
                // The cast truncates: a group idle for 20 minutes 59 seconds survives, while one
                // idle for 21 minutes is removed.
                if ((int)item.Value.Elapsed.TotalMinutes > minuteTimeout)
                    toRemove.Add(item.Key);
            }
            foreach (var key in toRemove)
            {
                ConcurrentDictionary<string, T> res;
                _collection.TryRemove(key, out res);
                Stopwatch sw;
                _sessionTime.TryRemove(key, out sw);
            }
        }

        public T Get(string name)
        {
            T result = null;
            if (AdHocContext.Storage.ProviderAvailable)
            {
                // For example, provider instance ID 7 and user bob give the key "7_bob".
                var key = string.Format("{0}_{1}", AdHocContext.Storage.ProviderInstanceID, CurrentUserName);

                ConcurrentDictionary<string, T> value;
                if (!_collection.TryGetValue(key, out value))
                    value = null;

                if (value != null)
                {
                    if (!value.TryGetValue(name, out result))
                    {
                        result = null;
                    }

                    // The timer is only touched when the group exists, so a Get for an unknown
                    // group adds nothing to either dictionary.
                    var watch = _sessionTime.GetOrAdd(key, (k) => { return new Stopwatch(); });
                    watch.Reset();
                    watch.Start();
                }

                CheckTimes();
            }
            return result;
        }

        public void Set(string name, T value)
        {
            if (AdHocContext.Storage.ProviderAvailable)
            {
                var storageProviderKey = string.Format("{0}_{1}", AdHocContext.Storage.ProviderInstanceID, CurrentUserName);
                var innerDict = _collection.GetOrAdd(storageProviderKey, (key) => new ConcurrentDictionary<string, T>());
                // An existing value under the same name is replaced.
                innerDict.AddOrUpdate(name, value, (k, v) => value);

                var watch = _sessionTime.GetOrAdd(storageProviderKey, (key) => { return new Stopwatch(); });
                watch.Reset();
                watch.Start();
                CheckTimes();
            }
        }
    }
}
