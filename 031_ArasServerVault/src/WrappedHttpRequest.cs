/*
 * Adapts an ASP.NET HttpRequest to IHttpRequest, passing most members straight through.
 * SetRequestFormProperty can replace Form; until it is called, or after it is given null, the
 * request's own form is returned.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using System.Web.Routing;

namespace Aras.Server.Vault
{
    internal class WrappedHttpRequest : IHttpRequest
    {
        /// <summary>
        /// The replacement form collection; null means the request's own form is used.
        /// </summary>
        private NameValueCollection _rewrittenRequestFormProperty;

        public WrappedHttpRequest(HttpRequest request)
        {
            if (request == null) throw new ArgumentException("Request can't be null");
            HttpRequest = request;
        }

        public HttpRequest HttpRequest { get; }

        /// <summary>
        /// Each access builds a new wrapper around the same underlying file collection.
        /// </summary>
        public HttpFileCollectionBase Files
        {
            get { return new HttpFileCollectionWrapper(HttpRequest.Files); }
        }

        public NameValueCollection Form
        {
            get
            {
                return _rewrittenRequestFormProperty ?? HttpRequest.Form;
            }
        }

        public NameValueCollection Headers {
            get { return HttpRequest.Headers; }
        }

        public string HttpMethod {
            get { return HttpRequest.HttpMethod; }
        }

        public Stream InputStream {
            get { return HttpRequest.InputStream; }
        }

        /// <summary>
        /// Params is passed through unchanged, so it does not show a form replaced through
        /// SetRequestFormProperty.
        /// </summary>
        public NameValueCollection Params {
            get { return HttpRequest.Params; }
        }

        public NameValueCollection QueryString {
            get { return HttpRequest.QueryString; }
        }

        public NameValueCollection ServerVariables {
            get { return HttpRequest.ServerVariables; }
        }

        public Uri Url {
            get { return HttpRequest.Url; }
        }

        public RequestContext RequestContext {
            get { return HttpRequest.RequestContext; }
        }

        public void SetRequestFormProperty(NameValueCollection formPropertyValue)
        {
            _rewrittenRequestFormProperty = formPropertyValue;
        }
    }
}
