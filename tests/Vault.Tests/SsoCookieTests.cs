/*
 * Checks which request cookies HttpUtilities.GetCookieCollectionFromRequest passes on, and under
 * which domain, for hosts given by name and by IP address.
 */
using System.Linq;
using System.Net;
using System.Web;
using Aras.Utils;
using Xunit;

namespace Vault.Tests
{
	/// <summary>The SSO cookies (SMSESSION) the vault passes on to the main server with each call.</summary>
	public class SsoCookieTests
	{
		private static CookieCollection Cookies(string host)
		{
			var request = new HttpRequest("VaultServer.aspx", "http://" + host + "/Vault/VaultServer.aspx", "");
			request.Cookies.Add(new HttpCookie("SMSESSION", "sso"));
			request.Cookies.Add(new HttpCookie("ASP.NET_SessionId", "own"));
			return HttpUtilities.GetCookieCollectionFromRequest(request, true);
		}

		[Theory]
		[InlineData("app.corp.example", ".corp.example")]
		[InlineData("10.1.2.3.corp.example", ".1.2.3.corp.example")]
		public void NamedHost_PassesSsoCookiesToItsDomainWithoutTheSession(string host, string domain)
		{
			var cookies = Cookies(host).Cast<Cookie>().ToList();
			// Only SMSESSION is passed and ASP.NET_SessionId is dropped. The domain is the host
			// minus its first label, even when the host starts with digits, so
			// 10.1.2.3.corp.example gives .1.2.3.corp.example.
			Assert.Equal(new[] { "SMSESSION" }, cookies.Select(c => c.Name));
			Assert.Equal(domain, cookies[0].Domain);
		}

		[Fact]
		public void IpHost_PassesNoCookies()
		{
			Assert.Equal(0, Cookies("10.1.2.3").Count);
		}
	}
}
