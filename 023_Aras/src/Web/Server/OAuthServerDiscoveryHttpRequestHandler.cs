/*
 * Builds a JSON document listing the OAuth server locations a client may use. The URL list is
 * fixed when the handler is constructed. Each request resolves every URL pattern against that
 * request's server variables and writes the result as compact, uncached UTF-8 JSON.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.UI;
using Aras.Server.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using HttpRequestMessage = System.Net.Http.HttpRequestMessage;
using HttpResponseMessage = System.Net.Http.HttpResponseMessage;

namespace Aras.Web.Server
{
    internal class OAuthServerDiscoveryHttpRequestHandler : IHttpRequestHandler
    {
        private readonly IEnumerable<OAuthServerUrl> _oauthServerUrls;

        internal OAuthServerDiscoveryHttpRequestHandler(IEnumerable<OAuthServerUrl> oauthServerUrls)
        {
            if (oauthServerUrls == null)
            {
                throw new ArgumentNullException(nameof(oauthServerUrls));
            }
            _oauthServerUrls = oauthServerUrls;
        }

        public void HandleRequest(HttpRequestBase request, HttpResponseBase response)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }
            if (response == null)
            {
                throw new ArgumentNullException(nameof(response));
            }

            response.ContentType = "application/json";
            response.Charset = Encoding.UTF8.WebName;
            response.Expires = 0;
            var responseContent = BuildJsonResponse(request);
            response.Write(responseContent);
        }

        /// <summary>
        /// Produces {"locations":[{"uri":...},...]} with one entry per configured URL, in list
        /// order; an empty list yields {"locations":[]}.
        /// </summary>
        private string BuildJsonResponse(HttpRequestBase request)
        {
            var httpContextRequestProps = request.ServerVariables;
            var json = new JObject();
            var jsonArray = new JArray();
            json["locations"] = jsonArray;
            foreach (var item in _oauthServerUrls)
            {
                var itemObj = new JObject()
                {
                    ["uri"] = CoreCommonUtilities.TransformUrlPatternToUrl(item.Value, httpContextRequestProps, null)
                };
                jsonArray.Add(itemObj);
            }
            // Formatting.None writes the JSON on one line without indentation.
            return json.ToString(Formatting.None);
        }
    }
}
