/*
 * Converts the incoming request's cookies into System.Net cookies for a forwarded request. This
 * happens only when the host does not look like an IPv4 address and a cookie named SMSESSION is
 * present. Otherwise an empty collection is returned.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;

namespace Aras.Utils
{
	internal static class HttpUtilities
	{
		internal static CookieCollection GetCookieCollectionFromRequest(HttpRequest request, bool ignoreAspSession = false)
		{
			var result = new CookieCollection();
			var cookieCollection = request.Cookies;
			if (!IsHostIP(request.Url.Host) && HasSmsessionCookie(cookieCollection))
			{
				for (var i = 0; i < cookieCollection.Count; i++)
				{
					var cookie = cookieCollection.Get(i);
					if (ignoreAspSession && cookie.Name == "ASP.NET_SessionId")
					{
						continue;
					}

					// Cookies are copied only when the host has a dot after its first character.
					// The domain is the host from its first dot onward, e.g. a.b.c yields .b.c, so
					// the cookie also matches sibling hosts.
					if (request.Url.Host.IndexOf(".", StringComparison.Ordinal) > 0)
					{
						var netCookie = new Cookie();
						netCookie.Domain = request.Url.Host.Remove(0, request.Url.Host.IndexOf(".", StringComparison.Ordinal));
						netCookie.Expires = cookie.Expires;
						netCookie.Name = cookie.Name;
						netCookie.Path = cookie.Path;
						netCookie.Secure = cookie.Secure;
						netCookie.Value = cookie.Value;
						result.Add(netCookie);
					}
				}
			}                      
			return result;
		}

		private static bool IsHostIP(string host)
		{
			// The pattern is unanchored, so any host containing four dot-separated groups of one
			// to three digits counts as an IP.
			string pattern = @"[\d]{1,3}\.[\d]{1,3}\.[\d]{1,3}\.[\d]{1,3}";
			Regex regex = new Regex(pattern);
			return regex.IsMatch(host);
		}

		private static bool HasSmsessionCookie(HttpCookieCollection cookieCollection)
		{
			for (var i = 0; i < cookieCollection.Count; i++)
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
