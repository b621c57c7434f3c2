/*
 * Builds the token-validation middleware in process on an OWIN AppBuilder whose end app sets
 * test.Passed, and feeds it hand-made environments. Tokens are JWTs signed with RS256 using a
 * certificate obtained once through ConfigurationReader from a temporary OAuth.config. The same
 * certificate is given to the pipeline as its signing certificate, so the test tokens validate.
 * Run builds a fresh pipeline per request, while Info and Header read what the middleware left
 * behind. The tests cover where the token is taken from, the per-path scope rules, and how long
 * cached results last.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Runtime.Caching;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Aras.OAuth.Configuration;
using Aras.OAuth.Model;
using Aras.OAuth.TokenValidation;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Owin.Builder;
using Microsoft.Owin.Security;
using Owin;
using Xunit;

namespace OAuth.Tests
{
	using AppFunc = Func<IDictionary<string, object>, Task>;

	/// <summary>Drives 011's pipeline (UseTokenValidation) in process, with the scopes /Server asks for.</summary>
	public class TokenValidationPipelineTests
	{
		private const string Issuer = "OAuthServer";
		/// <summary>
		/// Lazy, so the temporary config and its certificate are made once and shared by Token and
		/// Pipeline.
		/// </summary>
		private static readonly Lazy<X509Certificate2> Certificate = new Lazy<X509Certificate2>(MakeCertificate);

		private static X509Certificate2 MakeCertificate()
		{
			var dir = Path.Combine(Path.GetTempPath(), "oauth-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			var config = Path.Combine(dir, "OAuth.config");
			// The serverId written here matches Issuer, the issuer both Token and Pipeline use.
			File.WriteAllText(config, "<OAuth><TokenValidation serverId='" + Issuer + "' certificateFile='signing.p12' certificatePassword='pw'/></OAuth>");
			return new ConfigurationReader(config).GetTokenValidationConfiguration().Certificate;
		}

		internal static string Token(string issuer = Issuer, int lifetimeSeconds = 600, params string[] scopes)
		{
			var claims = new List<Claim> { new Claim("username", "admin"), new Claim("database", "PLM") };
			claims.AddRange(scopes.Select(s => new Claim("scope", s)));
			// notBefore is set 30 minutes in the past so the token is already valid, and expiry is
			// lifetimeSeconds ahead. The audience is the issuer plus /resources, and each scope
			// becomes a separate scope claim.
			var token = new JwtSecurityToken(issuer, issuer + "/resources", claims, DateTime.UtcNow.AddMinutes(-30), DateTime.UtcNow.AddSeconds(lifetimeSeconds),
				new SigningCredentials(new X509SecurityKey(Certificate.Value), SecurityAlgorithms.RsaSha256));
			return new JwtSecurityTokenHandler().WriteToken(token);
		}

		private static AppFunc Pipeline()
		{
			// Clearing the default inbound claim map keeps short claim names such as scope and
			// username as written, instead of mapping them to long claim URIs.
			JwtSecurityTokenHandler.DefaultInboundClaimTypeMap.Clear();
			var app = new AppBuilder();
			app.Properties["builder.DefaultApp"] = (AppFunc)(env => { env["test.Passed"] = true; return Task.FromResult(0); });
			// The first rule limits /Authenticate.aspx to its own scope, and the second rule, with
			// no path, covers every other request; results are cached for 5 minutes.
			app.UseTokenValidation(new TokenValidationOptions
			{
				Issuer = Issuer,
				SigningCertificate = Certificate.Value,
				RequiredScopes = new[] { new RequiredScope("InnovatorServer:Authenticate", "/Authenticate.aspx", null), new RequiredScope("Innovator") },
				EnableCache = true,
				CacheDuration = TimeSpan.FromMinutes(5)
			});
			return (AppFunc)app.Build(typeof(AppFunc));
		}

		private static IDictionary<string, object> Run(string path, string query = "", params string[] headers)
		{
			var requestHeaders = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
			// headers holds name and value pairs; if a name repeats, its last value wins.
			for (var i = 0; i < headers.Length; i += 2)
				requestHeaders[headers[i]] = new[] { headers[i + 1] };
			var env = new Dictionary<string, object>
			{
				{ "owin.RequestPath", path },
				{ "owin.RequestQueryString", query },
				{ "owin.RequestHeaders", requestHeaders },
				{ "owin.ResponseHeaders", new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase) }
			};
			// A new pipeline is built for every call, and only its effect on env is inspected
			// afterwards.
			Pipeline()(env).GetAwaiter().GetResult();
			return env;
		}

		private static TokenValidationInfo Info(IDictionary<string, object> env)
		{
			object info;
			// The key under which the middleware stores what it found; null when nothing was
			// stored.
			return env.TryGetValue("aras:oauth:TokenValidationInfo", out info) ? (TokenValidationInfo)info : null;
		}

		private static string Header(IDictionary<string, object> env, string name)
		{
			string[] values;
			return ((IDictionary<string, string[]>)env["owin.ResponseHeaders"]).TryGetValue(name, out values) ? values[0] : null;
		}

		[Fact]
		public void TokenFromCustomHeaderOrQueryIsTheCustomProtocol()
		{
			var token = Token(scopes: "Innovator");
			// The token reaches the middleware once under the Custom protocol's own header and
			// once as access_token among other query parameters. Both must be recognised as
			// Custom.
			var fromHeader = Run("/InnovatorServer.aspx", "", ProtocolInfo.Custom.AuthorizationHeader, "Bearer " + token);
			var fromQuery = Run("/InnovatorServer.aspx", "a=1&access_token=" + token);

			Assert.Equal(ProtocolType.Custom, Info(fromHeader).ProtocolType);
			Assert.Equal(ProtocolType.Custom, Info(fromQuery).ProtocolType);
			Assert.True(fromQuery.ContainsKey("test.Passed"));
		}

		[Fact]
		public void MissingScopeGets403ByTheFirstMatchingRule()
		{
			var noScope = Run("/InnovatorServer.aspx", "", "Authorization", "Bearer " + Token(scopes: "openid"));
			// Path rules ignore case, so /authenticate.aspx hits the Authenticate rule. A token
			// holding Innovator but not the page scope is refused there.
			var wrongForPage = Run("/Authenticate.aspx", "", "Authorization", "Bearer " + Token(scopes: "Innovator"));
			var rightForPage = Run("/authenticate.aspx", "", "Authorization", "Bearer " + Token(scopes: "InnovatorServer:Authenticate"));

			Assert.Equal(403, noScope["owin.ResponseStatusCode"]);
			Assert.Equal("Bearer error=\"insufficient_scope\"", Header(noScope, "WWW-Authenticate"));
			Assert.False(noScope.ContainsKey("test.Passed"));
			Assert.Equal(403, wrongForPage["owin.ResponseStatusCode"]);
			Assert.True(rightForPage.ContainsKey("test.Passed"));
		}

		[Fact]
		public void CachedResultLastsNoLongerThanTheTokensExpiry()
		{
			// The cache's own duration is 10 minutes, but the entry carries an exp claim 2 seconds
			// ahead, so the shorter exp must decide.
			var cache = new AuthenticateResultCache(TimeSpan.FromMinutes(10), new MemoryCache("test"));
			var soon = DateTimeOffset.UtcNow.AddSeconds(2).ToUnixTimeSeconds();
			cache.Add("t", new AuthenticateResult(new ClaimsIdentity(new[] { new Claim("exp", soon.ToString()) }, "JWT"), null));

			Assert.NotNull(cache.Get("t"));
			// Sleeps the seconds left until exp plus one, about 2 + 1 = 3 right after the add, so
			// Get must then find nothing.
			Thread.Sleep(TimeSpan.FromSeconds(soon - DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 1));
			Assert.Null(cache.Get("t"));
		}
	}
}
