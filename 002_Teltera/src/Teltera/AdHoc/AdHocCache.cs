/*
 * Stores, reads and removes named values in one of three scopes (Application, Request, Session),
 * picking an in-process hashtable or an external store for each call. When there is no current
 * HttpContext, or Application scope is asked for while the storage provider is unavailable, values
 * go into one of three static AdHocCache instances, each with its own Hashtable. Otherwise
 * Application values go to AdHocContext.Storage or ApplicationCache depending on IsFakeSession,
 * and Request values go to RequestToolkit. Session values go to Storage, or under IsAzure to
 * Storage or ApplicationCache with a key prefixed by the provider instance ID. SetValue, GetValue
 * and Remove share this routing, so a value is found again only while the context and settings
 * flags match those at the time it was stored.
 */
using System;
using System.Collections;
using System.Web;

using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc
{
    [Serializable]
    public class AdHocCache
    {
        /// <summary>
        /// Backing table for one fallback instance; reads take no lock, while writes and removes
        /// lock its SyncRoot.
        /// </summary>
        private readonly Hashtable _cache = new Hashtable();

        /// <summary>
        /// The three fallback instances are static, so every caller in the process shares them:
        /// with no HttpContext, Session and Request values are not separated per user or per
        /// request.
        /// </summary>
        private static readonly AdHocCache Application = new AdHocCache();
        
        private static readonly AdHocCache Session = new AdHocCache();
        
        private static readonly AdHocCache Request = new AdHocCache();

        /// <summary>
        /// True with no HttpContext in any scope, or for Application scope when the provider is
        /// unavailable; with an HttpContext, Request and Session scope always use the external
        /// stores whatever the provider state.
        /// </summary>
        private static bool InnerCache(Scope scope)
        {
            return HttpContext.Current == null || (scope == Scope.Application && !AdHocContext.Storage.ProviderAvailable);
        }
        
        /// <summary>
        /// Reading a name that was never set yields null, because the Hashtable indexer returns
        /// null for a missing key; setting an existing name replaces its value.
        /// </summary>
        private object this[string name]
        {
            get
            {
                return _cache[name];
            }

            set
            {
                lock (_cache.SyncRoot)
                {
                    _cache[name] = value;
                }
            }
        }

        private void Remove(string name)
        {
            lock (_cache.SyncRoot)
            {
                _cache.Remove(name);
            }
        }

        /// <summary>
        /// Each branch mirrors SetValue, so the key built here, including the Azure prefix, matches
        /// the key the value was stored under.
        /// </summary>
        public static void Remove(Scope scope, string name)
        {
            if (InnerCache(scope))
            {
                switch (scope)
                {
                    case Scope.Application:
                        Application.Remove(name);
                        break;
                    case Scope.Request:
                        Request.Remove(name);
                        break;
                    case Scope.Session:
                        Session.Remove(name);
                        break;
                    default:
                        // Reached only for a Scope value outside the three handled cases; the
                        // message is just the parameter name.
                        throw new ArgumentException("scope");
                }                
            }
            else
            {
                switch (scope)
                {
                    case Scope.Application:
                        // With IsFakeSession, Application values live in the same Storage as
                        // non-Azure Session values, so the same name in both scopes refers to one
                        // entry.
                        if (AdHocSettings.IsFakeSession)
                        {
                            AdHocContext.Storage.Remove(name);
                        }
                        else
                        {
                            ApplicationCache.Remove(name);
                        }
                        break;
                    case Scope.Request:
                        RequestToolkit.Remove(name);
                        break;
                    case Scope.Session:
                        // Under Azure the key is ProviderInstanceID followed directly by the name,
                        // with no separator: ID "abc" and name "x" give "abcx".
                        if (AdHocSettings.IsAzure)
                        {
                            if (AdHocSettings.IsFakeSession)
                            {
                                AdHocContext.Storage.Remove(AdHocContext.Storage.ProviderInstanceID + name);
                            }
                            else
                            {
                                ApplicationCache.Remove(AdHocContext.Storage.ProviderInstanceID + name);
                            }                            
                        }
                        else
                        {
                            AdHocContext.Storage.Remove(name);
                        }
                        break;
                    default:
                        throw new ArgumentException("scope");
                }                
            }
        }

        public static void SetValue(Scope scope, string name, object value)
        {
            // Report and ReportSet values are dropped without an error, and whatever was stored
            // earlier under that name stays; null values are not dropped and go on to be stored.
            if (value != null && (value is ReportSet || value is Report))
                return;

            if (InnerCache(scope))
            {
                switch (scope)
                {
                    case Scope.Application:
                        Application[name] = value;
                        break;
                    case Scope.Request:
                        Request[name] = value;
                        break;
                    case Scope.Session:
                        Session[name] = value;
                        break;
                    default:
                        throw new ArgumentException("scope");
                }
            }
            else
            {
                switch (scope)
                {
                    case Scope.Application:
                        // Same IsFakeSession choice as in Remove and GetValue; if the flag changes
                        // between calls, values land in a store the other methods no longer read.
                        if(AdHocSettings.IsFakeSession)
                        {
                            AdHocContext.Storage[name] = value;
                        }
                        else
                        {
                            ApplicationCache.Put(name, value);
                        }

                        break;
                    case Scope.Request:
                        RequestToolkit.Store<object>(name, value);
                        break;
                    case Scope.Session:
                        // Session routing here must match the Session branches in Remove and
                        // GetValue, or stored values become unreachable.
                        if (AdHocSettings.IsAzure)
                        {
                            if (AdHocSettings.IsFakeSession)
                            {
                                AdHocContext.Storage[AdHocContext.Storage.ProviderInstanceID + name] = value;
                            }
                            else
                            {
                                ApplicationCache.Put(AdHocContext.Storage.ProviderInstanceID + name, value);
                            }
                        }
                        else
                        {
                            AdHocContext.Storage[name] = value;
                        }
                        break;
                    default:
                        throw new ArgumentException("scope");
                }
            }
        }

        public static object GetValue(Scope scope, string name)
        {
            // Starts as null, so a name missing from a fallback hashtable comes back as null.
            object value = null;

            if (InnerCache(scope))
            {
                switch (scope)
                {
                    case Scope.Application:
                        value = Application[name];
                        break;
                    case Scope.Request:
                        value = Request[name];
                        break;
                    case Scope.Session:
                        value = Session[name];
                        break;
                    default:
                        throw new ArgumentException("scope");
                }
            }
            else
            {
                switch (scope)
                {
                    case Scope.Application:
                        if(AdHocSettings.IsFakeSession)
                        {
                            value = AdHocContext.Storage[name];
                        }
                        else
                        {
                            value = ApplicationCache.Get(name);
                        }
                        break;
                    case Scope.Request:
                        value = RequestToolkit.PickExistingOrDefault<object>(name);
                        break;
                    case Scope.Session:
                        // Looks up the same prefixed key that SetValue built for Azure sessions.
                        if (AdHocSettings.IsAzure)
                        {
                            if (AdHocSettings.IsFakeSession)
                            {
                                value = AdHocContext.Storage[AdHocContext.Storage.ProviderInstanceID + name];
                            }
                            else
                            {
                                value = ApplicationCache.Get(AdHocContext.Storage.ProviderInstanceID + name);   
                            }
                        }
                        else
                        {
                            value = AdHocContext.Storage[name];
                        }
                        break;
                    default:
                        throw new ArgumentException("scope");
                }
            }

            // Callers receive a plain object and must cast it, and must handle null for names that
            // were never stored or were dropped by SetValue.
            return value;
        }
    }
}
