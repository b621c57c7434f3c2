/*
 * Adapts an ASP.NET HttpContext to IHttpContext. The application state, request and response
 * wrappers are built once in the constructor and reused. Cache and Trace are read from the context
 * on each access.
 */
using System.Web;
using System.Web.Caching;

namespace Aras.Server.Vault
{
    internal class WrappedHttpContext : IHttpContext
    {
        private readonly HttpContext _context;

        public WrappedHttpContext(HttpContext context)
        {
            _context = context;

            Application = new WrappedHttpApplicationState(context.Application);
            Request = new WrappedHttpRequest(context.Request);
            Response = new WrappedHttpResponse(context.Response);
        }

        public IHttpApplicationState Application { get; }
        public Cache Cache {
            get { return _context.Cache; }
        }

        public IHttpRequest Request { get; }

        public IHttpResponse Response { get; }

        public TraceContext Trace {
            get { return _context.Trace; }
        }
    }
}
