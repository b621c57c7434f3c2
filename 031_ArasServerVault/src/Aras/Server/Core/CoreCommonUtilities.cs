/*
 * Expands $[...] placeholders in a URL pattern into URL parts derived from request server
 * variables held in the collection. Two sets of parts are built: the "server" set from
 * SERVER_PORT_SECURE, SERVER_PORT, SERVER_NAME and SCRIPT_NAME, and the "client" set from HTTPS,
 * HTTP_HOST and URL. An optional provider can replace any single part by name. Placeholders are
 * then matched case-insensitively and replaced with those parts.
 */
namespace Aras.Server.Core
{
    using System;
    using System.Collections.Specialized;
    using System.Diagnostics.CodeAnalysis;

    internal static class CoreCommonUtilities
    {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        internal static string TransformUrlPatternToUrl(string urlPattern, NameValueCollection patternValueCollection, Func<string, string> patternValueProvider)
        {
            if (urlPattern == null)
            {
                throw new ArgumentNullException("urlPattern");
            }

            if (patternValueCollection == null)
            {
                throw new ArgumentNullException("patternValueCollection");
            }

            // A pattern with no "$" is returned as is, so the collection's contents are never read
            // for it.
            if (urlPattern.IndexOf("$", StringComparison.Ordinal) < 0)
            {
                return urlPattern;
            }

            // Missing keys give null; SCRIPT_NAME, HTTP_HOST and URL must be present, or the
            // string calls below throw NullReferenceException.
            string scriptName = patternValueCollection["SCRIPT_NAME"];
            string serverName = patternValueCollection["SERVER_NAME"];
            string port = patternValueCollection["SERVER_PORT"];
            string securePort = patternValueCollection["SERVER_PORT_SECURE"];
            string httpHost = patternValueCollection["HTTP_HOST"];
            string https = patternValueCollection["HTTPS"];
            string url = patternValueCollection["URL"];

            string portPrefixServer;
            string portServer;
            string pathServer;
            string pathFolderServer;

            // httpHostClient keeps the original SERVER_NAME and feeds $[http_host_server];
            // serverName is reused below to hold the host part of HTTP_HOST.
            string httpHostClient = serverName;
            // Only SERVER_PORT_SECURE "0" selects http; any other value, including a missing one,
            // selects https. Port "8080" gives ":8080", while the scheme's default port gives an
            // empty string.
            if (string.Equals(securePort, "0", StringComparison.OrdinalIgnoreCase))
            {
                portPrefixServer = "http://";
                if (!string.Equals(port, "80", StringComparison.OrdinalIgnoreCase))
                {
                    portServer = ":" + port;
                }
                else
                {
                    portServer = string.Empty;
                }
            }
            else
            {
                portPrefixServer = "https://";
                if (!string.Equals(port, "443"))
                {
                    portServer = ":" + port;
                }
                else
                {
                    portServer = string.Empty;
                }
            }

            // HTTP_HOST "host:8443" splits into host "host" and port "8443"; without a colon the
            // whole value is the host and the port is empty.
            int osn = httpHost.IndexOf(":", StringComparison.Ordinal);
            string portHostClient;
            if (osn < 0)
            {
                serverName = httpHost;
                portHostClient = string.Empty;
            }
            else
            {
                serverName = httpHost.Substring(0, osn);
                portHostClient = httpHost.Substring(osn + 1);
            }

            string portPrefixClient;
            // Only HTTPS "off" selects http; "on", any other value or a missing key selects https.
            if (string.Equals(https, "off", StringComparison.OrdinalIgnoreCase))
            {
                portPrefixClient = "http://";
                // With no port in HTTP_HOST the client port stays empty, as it does for "80" or
                // "443".
                if (string.Equals(portHostClient, "80", StringComparison.OrdinalIgnoreCase) || portHostClient.Length == 0)
                {
                    portHostClient = string.Empty;
                }
                else
                {
                    portHostClient = ":" + portHostClient;
                }
            }
            else
            {
                portPrefixClient = "https://";
                if (string.Equals(portHostClient, "443", StringComparison.OrdinalIgnoreCase) || portHostClient.Length == 0)
                {
                    portHostClient = string.Empty;
                }
                else
                {
                    portHostClient = ":" + portHostClient;
                }
            }

            // SCRIPT_NAME "/a/b/c.aspx" gives path "/a" and folder "/b"; "/b/c.aspx" gives path ""
            // and folder "/b"; a name with no inner slash gives path "/".
            int i = scriptName.LastIndexOf("/", StringComparison.Ordinal);
            if (i > 0)
            {
                string ss = scriptName.Substring(0, i);
                i = ss.LastIndexOf("/", StringComparison.Ordinal);

                if (i > 0)
                {
                    pathServer = ss.Substring(0, i);
                    pathFolderServer = ss.Substring(i);
                }
                else
                {
                    pathServer = string.Empty;
                    pathFolderServer = ss;
                }
            }
            else
            {
                pathServer = "/";
                pathFolderServer = string.Empty;
            }

            string pathClient;
            string pathFolderClient;
            // Unlike the server path, the single-folder case drops the folder's leading slash:
            // "/b/c.aspx" gives path "/" and folder "b", "/a/b/c.aspx" gives path "/a" and folder
            // "/b", and "/c.aspx" gives path "/" and an empty folder.
            i = url.LastIndexOf("/", StringComparison.Ordinal);
            if (i > 0)
            {
                string ss = url.Substring(0, i);
                i = ss.LastIndexOf("/", StringComparison.Ordinal);

                if (i > 0)
                {
                    pathClient = ss.Substring(0, i);
                    pathFolderClient = ss.Substring(i);
                }
                else
                {
                    pathClient = "/";
                    pathFolderClient = ss.Substring(1);
                }
            }
            else
            {
                pathClient = "/";
                pathFolderClient = string.Empty;
            }

            // Each override applies only when the provider returns non-null, so an empty string
            // does replace a computed part.
            if (patternValueProvider != null)
            {
                portPrefixServer = patternValueProvider("HTTP_PREFIX_SERVER") ?? portPrefixServer;
                httpHostClient = patternValueProvider("HTTP_HOST_SERVER") ?? httpHostClient;
                portServer = patternValueProvider("HTTP_PORT_SERVER") ?? portServer;
                pathServer = patternValueProvider("HTTP_PATH_SERVER") ?? pathServer;
                pathFolderServer = patternValueProvider("HTTP_FOLDER_SERVER") ?? pathFolderServer;

                portPrefixClient = patternValueProvider("HTTP_PREFIX_CLIENT") ?? portPrefixClient;
                // HTTP_HOST_CLIENT overrides the host taken from HTTP_HOST, and HTTP_HOST_SERVER
                // above overrides SERVER_NAME.
                serverName = patternValueProvider("HTTP_HOST_CLIENT") ?? serverName;
                portHostClient = patternValueProvider("HTTP_PORT_CLIENT") ?? portHostClient;
                pathClient = patternValueProvider("HTTP_PATH_CLIENT") ?? pathClient;
                pathFolderClient = patternValueProvider("HTTP_FOLDER_CLIENT") ?? pathFolderClient;
            }

            // The placeholders are lowercased before replacement, so they match in any case;
            // literal text and substituted values keep their own case (paths are case-sensitive
            // on some hosts).
            string transformedUrl = System.Text.RegularExpressions.Regex.Replace(urlPattern, @"\$\[[^\]]*\]", m => m.Value.ToLowerInvariant())
                .Replace("$[http_prefix_server]", portPrefixServer)
                .Replace("$[http_host_server]", httpHostClient)
                .Replace("$[http_port_server]", portServer)
                .Replace("$[http_path_server]", pathServer)
                .Replace("$[http_folder_server]", pathFolderServer)
                
                .Replace("$[http_prefix_client]", portPrefixClient)
                .Replace("$[http_host_client]", serverName)
                .Replace("$[http_port_client]", portHostClient)
                .Replace("$[http_path_client]", pathClient)
                .Replace("$[http_folder_client]", pathFolderClient);

            return transformedUrl;
        }
    }
}
