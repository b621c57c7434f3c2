/*
 * Builds a URL from a pattern holding $[...] placeholders, using request server variables such as
 * SERVER_NAME, HTTP_HOST, SCRIPT_NAME and URL. It derives two sets of five values. The server set
 * comes from the server name, the secure flag and the server port. The client set comes from the
 * Host header and the HTTPS flag. Each set has a scheme prefix, a host, an optional ":port", a
 * base path and a folder. An optional callback can replace any derived value before the
 * placeholders are substituted.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;

namespace Aras.Server.Core
{
    internal static class CoreCommonUtilities
    {
        #region API

        #region TransformUrlPatternToUrl

        /// <summary>
        /// When urlPattern has no "$" it comes back untouched; otherwise it comes back lowercased
        /// with each of the ten placeholders replaced. Only urlPattern and patternValueCollection
        /// are checked for null, and patternValueProvider may be null.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        internal static String TransformUrlPatternToUrl(String urlPattern, NameValueCollection patternValueCollection, Func<String, String> patternValueProvider)
        {
            if (urlPattern == null)
            {
                throw new ArgumentNullException("urlPattern");
            }
            if (patternValueCollection == null)
            {
                throw new ArgumentNullException("patternValueCollection");
            }

            // This early exit keeps the caller's casing, which the substituting path at the end
            // does not.
            if (urlPattern.IndexOf("$", StringComparison.Ordinal) < 0)
                return urlPattern;

            // HTTP_HOST, SCRIPT_NAME and URL must be present: a missing key reads as null, and the
            // IndexOf and LastIndexOf calls below then throw NullReferenceException.
            var scriptName = patternValueCollection["SCRIPT_NAME"];
            var serverName = patternValueCollection["SERVER_NAME"];
            var serverPort = patternValueCollection["SERVER_PORT"];
            var serverPortSecure = patternValueCollection["SERVER_PORT_SECURE"];
            var httpHost = patternValueCollection["HTTP_HOST"];
            var https = patternValueCollection["HTTPS"];
            var url = patternValueCollection["URL"];

            String httpPrefixServer, httpPortServer, httpPathServer, httpFolderServer;
            String httpPathClient, httpFolderClient;
            String httpHostServer = serverName;
            // Only an exact "0" selects http; any other value, including a missing variable,
            // selects https. The default port for the chosen scheme is dropped, so a secure port
            // of 443 gives "" while 8443 gives ":8443".
            if (String.Equals(serverPortSecure, "0", StringComparison.OrdinalIgnoreCase))
            {
                httpPrefixServer = "http://";
                if(!String.Equals(serverPort, "80", StringComparison.OrdinalIgnoreCase))
                    httpPortServer = ":" + serverPort;
                else
                    httpPortServer = string.Empty;
            }
            else
            {
                httpPrefixServer = "https://";
                if(!String.Equals(serverPort, "443"))
                    httpPortServer = ":" + serverPort;
                else
                    httpPortServer = string.Empty;
            }

            // The Host header is split at its first colon, so "web01:8080" gives host "web01" and
            // port "8080".
            int indexOf = httpHost.IndexOf(":", StringComparison.Ordinal);
            String httpHostClient, httpPortClient;
            if (indexOf < 0)
            {
                httpHostClient = httpHost;
                httpPortClient = string.Empty;
            }
            else
            {
                httpHostClient = httpHost.Substring(0, indexOf);
                httpPortClient = httpHost.Substring(indexOf + 1);
            }

            String httpPrefixClient;
            // Only "off" selects http; any other value, or a missing HTTPS variable, selects
            // https.
            if (String.Equals(https, "off", StringComparison.OrdinalIgnoreCase))
            {
                httpPrefixClient = "http://";
                // With no port in HTTP_HOST the port stays empty, as it does for "80" or "443".
                if (String.Equals(httpPortClient, "80", StringComparison.OrdinalIgnoreCase) || httpPortClient.Length == 0)
                    httpPortClient = string.Empty;
                else
                    httpPortClient = ":" + httpPortClient;
            }
            else
            {
                httpPrefixClient = "https://";
                if (String.Equals(httpPortClient, "443", StringComparison.OrdinalIgnoreCase) || httpPortClient.Length == 0)
                    httpPortClient = string.Empty;
                else
                    httpPortClient = ":" + httpPortClient;
            }

            #region Transform url

            var indexOfLastSlash = -1;
            var scriptNameWork = scriptName;
            // Example: "/a/b/c.aspx" gives path "/a" and folder "/b"; "/b/c.aspx" gives empty path
            // and folder "/b".
            indexOfLastSlash = scriptNameWork.LastIndexOf("/", StringComparison.Ordinal);
            if (indexOfLastSlash > 0)
            {
                // The first cut drops the file name; the second splits what is left at its own
                // last slash into base path and folder.
                scriptNameWork = scriptName.Substring(0, indexOfLastSlash);
                indexOfLastSlash = scriptNameWork.LastIndexOf("/", StringComparison.Ordinal);
                if (indexOfLastSlash > 0)
                {
                    httpPathServer = scriptNameWork.Substring(0, indexOfLastSlash);
                    httpFolderServer = scriptNameWork.Substring(indexOfLastSlash);
                }
                else
                {
                    httpPathServer = string.Empty;
                    httpFolderServer = scriptNameWork;
                }
            }
            else
            {
                // A SCRIPT_NAME with no slash after its first character, such as "/c.aspx", gives
                // path "/" and an empty folder.
                httpPathServer = "/";
                httpFolderServer = string.Empty;
            }

            // The client side splits URL the same way but treats a single folder differently from
            // the server side: "/b/c.aspx" gives path "/" and folder "b" with no leading slash.
            // "/c.aspx" gives path "/" and an empty folder.
            var urlWork = url;
            indexOfLastSlash = urlWork.LastIndexOf("/", StringComparison.Ordinal);
            if (indexOfLastSlash > 0)
            {
                urlWork = url.Substring(0, indexOfLastSlash);
                indexOfLastSlash = urlWork.LastIndexOf("/", StringComparison.Ordinal);
                if (indexOfLastSlash > 0)
                {
                    httpPathClient = urlWork.Substring(0, indexOfLastSlash);
                    httpFolderClient = urlWork.Substring(indexOfLastSlash);
                }
                else
                {
                    httpPathClient = "/";
                    httpFolderClient = urlWork.Substring(1);
                }
            }
            else
            {
                httpPathClient = "/";
                httpFolderClient = string.Empty;
            }

            // Each override applies only when the callback returns non-null. Returning null keeps
            // the derived value, while returning an empty string clears it.
            if (patternValueProvider != null)
            {
                //Load value from provider
                httpPrefixServer = patternValueProvider("HTTP_PREFIX_SERVER") ?? httpPrefixServer;
                httpHostServer = patternValueProvider("HTTP_HOST_SERVER") ?? httpHostServer;
                httpPortServer = patternValueProvider("HTTP_PORT_SERVER") ?? httpPortServer;
                httpPathServer = patternValueProvider("HTTP_PATH_SERVER") ?? httpPathServer;
                httpFolderServer = patternValueProvider("HTTP_FOLDER_SERVER") ?? httpFolderServer;

                httpPrefixClient = patternValueProvider("HTTP_PREFIX_CLIENT") ?? httpPrefixClient;
                httpHostClient = patternValueProvider("HTTP_HOST_CLIENT") ?? httpHostClient;
                httpPortClient = patternValueProvider("HTTP_PORT_CLIENT") ?? httpPortClient;
                httpPathClient = patternValueProvider("HTTP_PATH_CLIENT") ?? httpPathClient;
                httpFolderClient = patternValueProvider("HTTP_FOLDER_CLIENT") ?? httpFolderClient;
            }

            #endregion

            // Lowercasing the whole pattern lets placeholder names match in any case, but literal
            // text in the pattern is lowercased too, while the substituted values keep their own
            // case. The replacements run one after another, so text inserted by an earlier one is
            // scanned by the later ones.
            return urlPattern.ToLowerInvariant()
                .Replace("$[http_prefix_server]", httpPrefixServer)
                .Replace("$[http_host_server]", httpHostServer)
                .Replace("$[http_port_server]", httpPortServer)
                .Replace("$[http_path_server]", httpPathServer)
                .Replace("$[http_folder_server]", httpFolderServer)
                .Replace("$[http_prefix_client]", httpPrefixClient)
                .Replace("$[http_host_client]", httpHostClient)
                .Replace("$[http_port_client]", httpPortClient)
                .Replace("$[http_path_client]", httpPathClient)
                .Replace("$[http_folder_client]", httpFolderClient);
        }

        #endregion

        #endregion
    }
}
