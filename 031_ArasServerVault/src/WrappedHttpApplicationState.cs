/*
 * Exposes ASP.NET application state through IHttpApplicationState. Indexing, enumeration and
 * locking are forwarded directly to the wrapped object.
 */
using System.Collections;
using System.Web;

namespace Aras.Server.Vault
{
    internal class WrappedHttpApplicationState : IHttpApplicationState
    {
        private readonly HttpApplicationState _application;

        public WrappedHttpApplicationState(HttpApplicationState application)
        {
            _application = application;
        }

        public object this[string key] {
            get { return _application[key]; }
            set { _application[key] = value; }
        }

        public IEnumerator GetEnumerator()
        {
            return _application.GetEnumerator();
        }

        /// <summary>
        /// Callers must pair Lock with UnLock, just as they would with HttpApplicationState itself.
        /// </summary>
        public void Lock()
        {
            _application.Lock();
        }

        public void UnLock()
        {
            _application.UnLock();
        }
    }
}
