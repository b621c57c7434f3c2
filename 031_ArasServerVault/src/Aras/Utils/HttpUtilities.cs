/*
 * Copies the incoming request's cookies into a System.Net CookieCollection so they can go on an
 * outgoing request, but only for single sign-on sessions. Nothing is copied unless the host is a
 * name rather than a dotted IPv4 address and an SMSESSION cookie is present. Each copied cookie is
 * scoped to the host's parent domain.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;

namespace Aras.Utils
{
    internal static class HttpUtilities
    {
        /// <summary>
        /// Returns an empty collection when either condition fails; ignoreAspSession drops only the
        /// ASP.NET_SessionId cookie.
        /// </summary>
        internal static CookieCollection GetCookieCollectionFromRequest(HttpRequest request, bool ignoreAspSession = false)
        {
            CookieCollection cookieCollection = new CookieCollection();
            HttpCookieCollection cookie = request.Cookies;
            if (!IsHostIP(request.Url.Host) && HasSmsessionCookie(cookie))
            {
                for (int i = 0; i < cookie.Count; i++)
                {
                    var requestCookie = cookie.Get(i);
                    if (!ignoreAspSession || requestCookie.Name != "ASP.NET_SessionId")
                    {
                        // Hosts with no dot, such as "localhost", yield no cookies, since IndexOf
                        // returns -1 there.
                        if (request.Url.Host.IndexOf(".", StringComparison.Ordinal) > 0)
                        {
                            // The domain attribute must allow subdomains for SSO
                            Cookie serverCookie = new Cookie();
                            // Removing up to the first dot keeps the dot, e.g. "vault.example.com"
                            // gives ".example.com".
                            serverCookie.Domain = request.Url.Host.Remove(0, request.Url.Host.IndexOf(".", StringComparison.Ordinal));
                            serverCookie.Expires = requestCookie.Expires;
                            serverCookie.Name = requestCookie.Name;
                            serverCookie.Path = requestCookie.Path;
                            serverCookie.Secure = requestCookie.Secure;
                            serverCookie.Value = requestCookie.Value;
                            cookieCollection.Add(serverCookie);
                        }
                    }
                }
            }
            return cookieCollection;
        }

        private static bool IsHostIP(string host)
        {
            var pattern = @"^[\d]{1,3}\.[\d]{1,3}\.[\d]{1,3}\.[\d]{1,3}$";
            var regex = new Regex(pattern);
            return regex.IsMatch(host);
        }

        private static bool HasSmsessionCookie(HttpCookieCollection cookieCollection)
        {
            for (int i = 0; i < cookieCollection.Count; i++)
            {
                if (cookieCollection[i].Name == "SMSESSION")
                {
                    return true;
                }
            }

            return false;
        }
    }
}
