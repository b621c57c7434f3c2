/*
 * A WebClient subclass that keeps one cookie container for all of its requests, asks for gzip and
 * deflate compression and pre-authenticates using the default network credentials. WebToolkit
 * hands out instances through RequestToolkit.PickOrCreate under a composed key.
 */
using System;
using System.ComponentModel;
using System.Net;

namespace Teltera.AdHoc.Toolkits
{
    [DesignerCategory("Code")]
    class WebClientWithCookie : WebClient
    {
        readonly CookieContainer container = new CookieContainer();

        protected override WebRequest GetWebRequest(Uri address)
        {
            // Every HTTP request shares the same container, so cookies returned by one response
            // are sent on later requests; a request that is not HTTP skips cookies and
            // decompression but still gets PreAuthenticate.
            WebRequest request = base.GetWebRequest(address);

            if (null == request)
            {
                return null;
            }

            HttpWebRequest httpRequest = request as HttpWebRequest;

            if (null != httpRequest)
            {
                httpRequest.CookieContainer = container;
                httpRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            }

            request.PreAuthenticate = true;
            return request;
        }

        internal WebClientWithCookie()
        {
            // Any exception while reading the default credentials is swallowed, which leaves the
            // base client's credential settings in place.
            try
            {
                NetworkCredential nc = CredentialCache.DefaultNetworkCredentials;
                if (null != nc)
                {
                    UseDefaultCredentials = false;
                    Credentials = nc;
                }
            }
            catch { }
        }
    }

    static class WebToolkit
    {
        internal static WebClientWithCookie GetVolatileWebClient(string uniqueInstanceKey = "")
        {
            // The key joins a fixed prefix, a separator character and uniqueInstanceKey, so the
            // default empty key always maps to the same entry; the lambda builds a fresh client
            // when one is needed.
            return RequestToolkit.PickOrCreate<WebClientWithCookie>(
                string.Format("{0}{1}{2}", "volatileWebClient", '\u0007', uniqueInstanceKey),
                () => new WebClientWithCookie());
        }
    }
}
