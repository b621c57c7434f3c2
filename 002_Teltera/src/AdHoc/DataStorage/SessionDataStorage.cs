/*
 * Implements IDataStorage over the ASP.NET session of the current request. SessionNullable yields
 * a session only when an HttpContext exists and its handler declares read-write or read-only
 * session support. Session wraps it and logs an error each time it is null. Most members check for
 * null, so reads return null or false and writes are skipped. ProviderInstanceID and AllKeys use
 * the session directly. Cookieless sessions are rejected on construction.
 */
using System;
using System.Web;
using Teltera.AdHoc;
using System.Web.SessionState;

namespace AdHoc.DataStorage
{
    public class SessionDataStorage : IDataStorage
    {
        private HttpSessionState SessionNullable
        {
            get
            {
                var context = HttpContext.Current;
                // Session state is only set up for handlers marked with one of these interfaces,
                // so any other handler is treated as having no session.
                if (context != null && (context.Handler is IRequiresSessionState || context.Handler is IReadOnlySessionState))
                {
                    return context.Session;
                }
                else
                {
                    return null;
                }
            }
        }

        private HttpSessionState Session
        {
            get
            {
                var session = SessionNullable;
                if (session == null)
                {
                    Log.WriteError("Session data storage provider is not available. HttpContext.Current=" + ((HttpContext.Current != null) ? "{object}" : "{NULL}"), null);
                }

                return session;
            }
        }

        public bool ProviderAvailable
        {
            get
            {
                // Reads SessionNullable rather than Session so that probing availability writes no
                // error to the log.
                return (SessionNullable != null);
            }
        }

        public string ProviderInstanceID
        {
            get { return Session.SessionID; }
        }

        public object Get(string key)
        {
            if (Session == null) return null;

            return Session[key];
        }

        public void Set(string key, object value)
        {
            if (Session != null)
            {
                Session[key] = value;
            }
        }

        public void Remove(string key)
        {
            if (Session != null)
            {
                Session.Remove(key);
            }
        }

        public bool Contains(string key)
        {
            // A key stored with a null value counts as absent.
            return Session != null && Session[key] != null;
        }

        public void Clear()
        {
            if (Session != null)
            {
                Session.Clear();
            }
        }

        public object this[string key]
        {
            get { return Get(key); }
            set { Set(key, value); }
        }

        public string[] AllKeys
        {
            get
            {
                var session = Session;
                var keys = new System.Collections.Generic.List<string>();
                foreach (string key in session.Keys)
                    keys.Add(key);
                return keys.ToArray();
            }
        }

        public SessionDataStorage()
        {
            var session = SessionNullable;
            // Checked only if a session exists at construction time; an instance created outside a
            // session is not rejected.
            if (session != null && session.IsCookieless)
            {
                throw new Exception("CookieLess mode not supported.");
            }
        }
    }
}
