/*
 * Answers OAuth server discovery by running OAuthServerDiscoveryHttpRequestHandler over the
 * configured OAuth server URLs.
 */
using Aras.OAuth.TokenValidation;
using System;
using Aras.Server.Core;
using System.Web;
using System.Web.UI;
using System.Net.Http;

namespace Aras.Web.Server
{
    public class OAuthServerDiscovery : Page
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The wrappers adapt the page objects to the HttpRequestBase and HttpResponseBase
            // types the handler takes.
            var requestBase = new HttpRequestWrapper(Request);
            var responseBase = new HttpResponseWrapper(Response);
            var requestWrapper = new OAuthServerDiscoveryHttpRequestHandler(InnovatorServerConfig.GetServerConfig().GetOAuthServerUrls());
            requestWrapper.HandleRequest(requestBase, responseBase);
        }
    }
}
