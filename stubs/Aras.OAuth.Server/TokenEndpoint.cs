// Stands in for the OAuth sign-in service's token endpoint and discovery document.
// grant_type=password: the user is checked by the PLM server (ValidateUser with the given user,
// password and database); grant_type=impersonate: the client must give the configured client
// secret. Either way a JWT is issued: iss = serverId, aud = serverId/resources, claims username,
// database, client_id and the asked scopes, signed (RS256) by the configured certificate.
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Text;
using System.Web;
using System.Xml;
using Aras.OAuth.Configuration;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json.Linq;

namespace Aras.OAuth.Server
{
	public class TokenEndpoint : IHttpHandler
	{
		private const int LifetimeSeconds = 3600;

		public bool IsReusable => true;

		public void ProcessRequest(HttpContext context)
		{
			var request = context.Request;
			if (request.HttpMethod != "POST")
			{
				Answer(context, 405, new JObject { ["error"] = "invalid_request" });
				return;
			}
			var reader = new ConfigurationReader();
			var client = reader.GetClientConfiguration();
			var form = request.Form;
			var user = form["username"];
			var database = form["database"];
			if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(database) || form["client_id"] != client.Id)
			{
				Answer(context, 400, new JObject { ["error"] = "invalid_client" });
				return;
			}

			bool granted;
			switch (form["grant_type"])
			{
				case "password":
					granted = ServerAcceptsUser(new Uri(request.Url, ServerUrl()), user, form["password"], database);
					break;
				case "impersonate":
					granted = !string.IsNullOrEmpty(client.Secret) && form["client_secret"] == client.Secret;
					break;
				default:
					Answer(context, 400, new JObject { ["error"] = "unsupported_grant_type" });
					return;
			}
			if (!granted)
			{
				Answer(context, 400, new JObject { ["error"] = "invalid_grant" });
				return;
			}

			var scopes = (form["scope"] ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			var validation = reader.GetTokenValidationConfiguration();
			var claims = new List<Claim> { new Claim("sub", user), new Claim("username", user), new Claim("database", database), new Claim("client_id", client.Id) };
			claims.AddRange(scopes.Select(s => new Claim("scope", s)));
			var issuer = validation.ServerId;
			var token = new JwtSecurityToken(issuer, issuer.TrimEnd('/') + "/resources", claims, DateTime.UtcNow, DateTime.UtcNow.AddSeconds(LifetimeSeconds),
				new SigningCredentials(new X509SecurityKey(validation.Certificate), SecurityAlgorithms.RsaSha256));
			Answer(context, 200, new JObject
			{
				["access_token"] = new JwtSecurityTokenHandler().WriteToken(token),
				["token_type"] = "Bearer",
				["expires_in"] = LifetimeSeconds,
				["scope"] = string.Join(" ", scopes)
			});
		}

		/// <summary>The PLM server the users are checked against: appSetting "InnovatorServerUrl",
		/// relative to this request's URL.</summary>
		private static string ServerUrl()
		{
			return System.Configuration.ConfigurationManager.AppSettings["InnovatorServerUrl"] ?? "/Server/InnovatorServer.aspx";
		}

		private static bool ServerAcceptsUser(Uri serverUrl, string user, string password, string database)
		{
			var request = WebRequest.CreateHttp(serverUrl);
			request.Method = "POST";
			request.ContentType = "text/xml";
			request.Headers["SOAPACTION"] = "ValidateUser";
			request.Headers["AUTHUSER"] = user;
			request.Headers["AUTHPASSWORD"] = password ?? string.Empty;
			request.Headers["DATABASE"] = database;
			var body = Encoding.UTF8.GetBytes("<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body><ValidateUser><Item/></ValidateUser></SOAP-ENV:Body></SOAP-ENV:Envelope>");
			using (var stream = request.GetRequestStream())
				stream.Write(body, 0, body.Length);
			try
			{
				using (var response = request.GetResponse())
				using (var reader = new StreamReader(response.GetResponseStream()))
				{
					var answer = new XmlDocument();
					answer.LoadXml(reader.ReadToEnd());
					return answer.GetElementsByTagName("Fault", "http://schemas.xmlsoap.org/soap/envelope/").Count == 0;
				}
			}
			catch (WebException)
			{
				return false;
			}
			catch (XmlException)
			{
				return false;
			}
		}

		internal static void Answer(HttpContext context, int status, JObject json)
		{
			context.Response.StatusCode = status;
			context.Response.ContentType = "application/json";
			context.Response.Cache.SetNoStore();
			context.Response.Write(json.ToString(Newtonsoft.Json.Formatting.None));
		}
	}

	public class DiscoveryDocument : IHttpHandler
	{
		public bool IsReusable => true;

		public void ProcessRequest(HttpContext context)
		{
			var request = context.Request;
			var root = new Uri(request.Url, request.ApplicationPath.TrimEnd('/') + "/");
			// This stub's discovery document names only the issuer, the token endpoint and two
			// grant types. A discovery document under OpenID Connect Discovery also carries
			// required fields such as jwks_uri, response_types_supported and
			// subject_types_supported. A client that looks for the signing keys here finds no
			// jwks_uri.
			TokenEndpoint.Answer(context, 200, new JObject
			{
				["issuer"] = new ConfigurationReader().GetTokenValidationConfiguration().ServerId,
				["token_endpoint"] = new Uri(root, "connect/token").AbsoluteUri,
				["grant_types_supported"] = new JArray("password", "impersonate")
			});
		}
	}
}
