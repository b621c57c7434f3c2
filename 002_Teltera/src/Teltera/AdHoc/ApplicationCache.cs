using System;
using System.Collections.Generic;
using System.Web;
using CacheItemPriority = System.Web.Caching.CacheItemPriority;

namespace Teltera.AdHoc
{
    /// <summary>
    /// Wraps HttpContext.Cache. Without an HttpContext, reads return null and writes and removals
    /// do nothing.
    /// </summary>
    internal static class ApplicationCache
    {
        /// <summary>
        /// Mono's cache list breaks when two requests replace entries at once, so the engine's
        /// reads and writes go through it one at a time.
        /// </summary>
        private static readonly object Sync = new object();

        internal static object Get(String key, HttpContext currentCtx = null)
        {
            if (currentCtx == null)
            {
                currentCtx = System.Web.HttpContext.Current;
            }
            if (currentCtx == null)
            {
                return null;
            }
            lock (Sync)
                return currentCtx.Cache.Get(key);
        }
        internal static void Put(string key, object value, HttpContext currentCtx = null)
        {
            if (currentCtx == null)
            {
                currentCtx = System.Web.HttpContext.Current;
            }
            if (currentCtx == null)
            {
                return;
            }
            // Inserted with no expiry and NotRemovable, so the entry stays until it is removed or
            // the application restarts. Mono's cache fails to replace an existing entry in place, so
            // the old one is removed first (here and below).
            lock (Sync)
            {
                currentCtx.Cache.Remove(key);
                currentCtx.Cache.Insert(key, value, null, System.Web.Caching.Cache.NoAbsoluteExpiration, System.Web.Caching.Cache.NoSlidingExpiration, CacheItemPriority.NotRemovable, null);
            }
        }
        /// <summary>
        /// Unlike the other overload, this never falls back to HttpContext.Current; a null context
        /// means nothing is stored.
        /// </summary>
        internal static void Put(string key, object value, DateTime absExpiration, HttpContext currentCtx, CacheItemPriority priority = CacheItemPriority.Normal)
        {
            if (currentCtx == null)
            {
                return;
            }
            lock (Sync)
            {
                currentCtx.Cache.Remove(key);
                currentCtx.Cache.Insert(key, value, null, absExpiration, System.Web.Caching.Cache.NoSlidingExpiration, priority, null);
            }
        }
        internal static void Remove(string key)
        {
            var ctx = System.Web.HttpContext.Current;
            if (ctx == null)
            {
                return;
            }
            lock (Sync)
                ctx.Cache.Remove(key);
        }

        internal static void RemoveMultiple(Func<string, bool> predicate)
        {
            var ctx = System.Web.HttpContext.Current;
            if (ctx == null)
            {
                return;
            }

            // Keys are collected first and removed afterwards, so the cache is not changed while
            // it is being enumerated. Empty or non-string keys are never passed to the predicate.
            var keys = new List<string>();
            lock (Sync)
            {
                var enumerator = ctx.Cache.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    string key = enumerator.Key as string;
                    if (!string.IsNullOrEmpty(key) && predicate(key))
                    {
                        keys.Add(key);
                    }
                }
                foreach (var key in keys)
                {
                    ctx.Cache.Remove(key);
                }
            }
        }
    }
}
