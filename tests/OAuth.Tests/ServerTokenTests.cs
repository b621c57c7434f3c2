/*
 * Runs against a live server at PLM_BASE_URL, falling back to a local port. Token asks the token
 * endpoint for a password-grant token with a chosen scope. Send posts a ValidateUser SOAP request
 * with an optional Bearer token and extra header pairs, and UserId reads the user id from the
 * reply. The tests compare a token login with a header login, check the 401 and 403 answers and
 * their WWW-Authenticate values, follow the discovery page to the OpenID configuration, and check
 * that the vault gives the same answers.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Xml;
using Newtonsoft.Json.Linq;
using Xunit;

namespace OAuth.Tests
{
	/// <summary>Over HTTP: tokens from the token endpoint against /Server (023's start-up) and /Vault (024's).</summary>
	public class ServerTokenTests
	{
		private static readonly string BaseUrl = (Environment.GetEnvironmentVariable("PLM_BASE_URL") ?? "http://127.0.0.1:8780").TrimEnd('/');
		/// <summary>
		/// Sent as the password both to the token endpoint and in the AUTHPASSWORD header, so both
		/// logins use the same credentials.
		/// </summary>
		private const string AdminPasswordHash = "6007371ab3c0bdd36f7267b34fdf1df4";
		private static readonly HttpClient Client = new HttpClient();

		private static string Token(string scope)
		{
			var form = new FormUrlEncodedContent(new Dictionary<string, string>
			{
				{ "grant_type", "password" }, { "client_id", "IOMApp" }, { "username", "admin" },
				{ "password", AdminPasswordHash }, { "database", "InnovatorSolutions" }, { "scope", scope }
			});
			var response = Client.PostAsync(BaseUrl + "/oauthserver/connect/token", form).Result;
			// The reply is JSON; only access_token is read, and a reply without it gives null.
			return (string)JObject.Parse(response.Content.ReadAsStringAsync().Result)["access_token"];
		}

		private static HttpResponseMessage Send(string path, string token, params string[] headers)
		{
			var request = new HttpRequestMessage(HttpMethod.Post, BaseUrl + path)
			{
				Content = new StringContent("<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body><ValidateUser><Item/></ValidateUser></SOAP-ENV:Body></SOAP-ENV:Envelope>", Encoding.UTF8, "text/xml")
			};
			request.Headers.Add("SOAPACTION", "ValidateUser");
			if (token != null)
				request.Headers.Add("Authorization", "Bearer " + token);
			// headers holds name and value in turn, so its length must be even.
			for (var i = 0; i < headers.Length; i += 2)
				request.Headers.Add(headers[i], headers[i + 1]);
			return Client.SendAsync(request).Result;
		}

		private static string UserId(HttpResponseMessage response)
		{
			var doc = new XmlDocument();
			doc.LoadXml(response.Content.ReadAsStringAsync().Result);
			// Null when the reply has no Result/id element.
			return doc.SelectSingleNode("//Result/id")?.InnerText;
		}

		[Fact]
		public void TokenFromTheEndpointRunsAsItsUser()
		{
			var byToken = Send("/Server/InnovatorServer.aspx", Token("openid Innovator"));
			// A login through AUTHUSER, AUTHPASSWORD and DATABASE headers gives the reference user
			// id that the token login must match.
			var byPassword = Send("/Server/InnovatorServer.aspx", null, "AUTHUSER", "admin", "AUTHPASSWORD", AdminPasswordHash, "DATABASE", "InnovatorSolutions");

			Assert.Equal(HttpStatusCode.OK, byToken.StatusCode);
			Assert.NotNull(UserId(byToken));
			Assert.Equal(UserId(byPassword), UserId(byToken));
		}

		[Fact]
		public void BadTokenGets401()
		{
			var token = Token("Innovator");
			// Replacing the last two characters keeps the shape of a token but spoils its
			// signature. The EndsWith check makes sure the suffix really changes.
			var response = Send("/Server/InnovatorServer.aspx", token.Substring(0, token.Length - 2) + (token.EndsWith("xx") ? "yy" : "xx"));

			Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
			Assert.Equal("Bearer error=\"invalid_token\"", string.Join(",", response.Headers.GetValues("WWW-Authenticate")));
		}

		[Fact]
		public void TokenWithoutTheScopeGets403()
		{
			// A valid token that carries only openid lacks the scope /Server requires, so it gets
			// 403 rather than 401.
			var response = Send("/Server/InnovatorServer.aspx", Token("openid"));

			Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
			Assert.Equal("Bearer error=\"insufficient_scope\"", string.Join(",", response.Headers.GetValues("WWW-Authenticate")));
		}

		[Fact]
		public void AuthenticatePageAnswers403WithoutATokenAnd200WithOne()
		{
			var without = Client.GetAsync(BaseUrl + "/Server/Authenticate.aspx").Result;
			// The Authenticate page needs its own scope; a plain GET with no token gets 403.
			var with = Send("/Server/Authenticate.aspx", Token("InnovatorServer:Authenticate"));

			Assert.Equal(HttpStatusCode.Forbidden, without.StatusCode);
			Assert.Equal(HttpStatusCode.OK, with.StatusCode);
			Assert.NotNull(UserId(with));
		}

		[Fact]
		public void DiscoveryNamesTheOAuthServer()
		{
			var response = Client.GetAsync(BaseUrl + "/Server/OAuthServerDiscovery.aspx").Result;
			// Reads the uri of the first location from the discovery JSON, then fetches the
			// standard OpenID Connect configuration document under it.
			var location = (string)JObject.Parse(response.Content.ReadAsStringAsync().Result)["locations"][0]["uri"];
			var configuration = JObject.Parse(Client.GetStringAsync(location.TrimEnd('/') + "/.well-known/openid-configuration").Result);

			Assert.Equal("application/json", response.Content.Headers.ContentType.MediaType);
			Assert.Equal(BaseUrl + "/oauthserver/", location);
			Assert.EndsWith("/connect/token", (string)configuration["token_endpoint"]);
		}

		[Fact]
		public void VaultValidatesTokens()
		{
			var bad = Send("/Vault/", "not-a-token");
			var narrow = Send("/Vault/", Token("openid"));

			Assert.Equal(HttpStatusCode.Unauthorized, bad.StatusCode);
			Assert.Equal("Bearer error=\"invalid_token\"", string.Join(",", bad.Headers.GetValues("WWW-Authenticate")));
			Assert.Equal(HttpStatusCode.Forbidden, narrow.StatusCode);
			Assert.Equal("Bearer error=\"insufficient_scope\"", string.Join(",", narrow.Headers.GetValues("WWW-Authenticate")));
		}
	}
}
