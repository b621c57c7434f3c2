// Stands in for Aras.OAuth.TokenClient: finds the OAuth server of a PLM server (its
// OAuthServerDiscovery.aspx, then the server's discovery document) and gets impersonation tokens
// from the token endpoint with the OAuth client's credentials.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Aras.OAuth.Configuration;
using Aras.OAuth.Model;
using Newtonsoft.Json.Linq;

namespace Aras.OAuth.TokenClient
{
	public class ServerDiscoveryInfo
	{
		public string Issuer { get; set; }

		public Uri TokenEndpoint { get; set; }

		public ProtocolType ProtocolType { get; set; }
	}

	public class ServerDiscoveryInfoProvider
	{
		private readonly string _serverUrl;

		/// <param name="serverUrl">The PLM server's URL (its folder or a page in it, e.g. InnovatorServer.aspx).</param>
		public ServerDiscoveryInfoProvider(string serverUrl)
		{
			if (string.IsNullOrEmpty(serverUrl)) throw new ArgumentNullException(nameof(serverUrl));
			_serverUrl = serverUrl;
		}

		public ServerDiscoveryInfo Get()
		{
			var serverUri = new Uri(_serverUrl);
			if (!serverUri.AbsolutePath.EndsWith("/", StringComparison.Ordinal) && !Path.HasExtension(serverUri.AbsolutePath))
				serverUri = new Uri(serverUri.AbsoluteUri + "/");
			var locations = JObject.Parse(Http.Get(new Uri(serverUri, "OAuthServerDiscovery.aspx")))["locations"] as JArray;
			var location = locations?.FirstOrDefault()?["uri"]?.ToString();
			if (string.IsNullOrEmpty(location))
				throw new InvalidOperationException("The server at " + _serverUrl + " names no OAuth server.");
			var configuration = JObject.Parse(Http.Get(new Uri(location.TrimEnd('/') + "/.well-known/openid-configuration")));
			return new ServerDiscoveryInfo
			{
				Issuer = (string)configuration["issuer"],
				TokenEndpoint = new Uri((string)configuration["token_endpoint"]),
				ProtocolType = ProtocolType.Standard
			};
		}
	}

	/// <summary>Gives an access token, getting a new one when the last has expired.</summary>
	public interface ITokenProvider
	{
		string GetToken();
	}

	public static class TokenProviderFactory
	{
		public static ITokenProvider CreateImpersonateTokenProvider(Uri tokenEndpoint, string user, string database)
		{
			return CreateImpersonateTokenProvider(tokenEndpoint, user, database, new ConfigurationReader().GetClientConfiguration());
		}

		public static ITokenProvider CreateImpersonateTokenProvider(Uri tokenEndpoint, string user, string database, ClientConfiguration clientConfiguration)
		{
			if (tokenEndpoint == null) throw new ArgumentNullException(nameof(tokenEndpoint));
			if (clientConfiguration == null) throw new ArgumentNullException(nameof(clientConfiguration));
			return new ImpersonateTokenProvider(tokenEndpoint, user, database, clientConfiguration);
		}
	}

	internal class ImpersonateTokenProvider : ITokenProvider
	{
		private readonly Uri _tokenEndpoint;
		private readonly IDictionary<string, string> _form;
		private string _token;
		private DateTime _expiresUtc;

		internal ImpersonateTokenProvider(Uri tokenEndpoint, string user, string database, ClientConfiguration client)
		{
			_tokenEndpoint = tokenEndpoint;
			_form = new Dictionary<string, string>
			{
				{ "grant_type", "impersonate" },
				{ "client_id", client.Id },
				{ "client_secret", client.Secret },
				{ "username", user },
				{ "database", database },
				{ "scope", "Innovator" }
			};
		}

		public string GetToken()
		{
			lock (_form)
			{
				if (_token == null || DateTime.UtcNow >= _expiresUtc)
				{
					var response = JObject.Parse(Http.PostForm(_tokenEndpoint, _form));
					_token = (string)response["access_token"];
					_expiresUtc = DateTime.UtcNow.AddSeconds(((int?)response["expires_in"] ?? 0) - 30);
				}
				return _token;
			}
		}
	}

	internal static class Http
	{
		internal static string Get(Uri uri)
		{
			var request = WebRequest.CreateHttp(uri);
			return Read(request);
		}

		internal static string PostForm(Uri uri, IDictionary<string, string> form)
		{
			var body = Encoding.UTF8.GetBytes(string.Join("&", form.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value ?? string.Empty))));
			var request = WebRequest.CreateHttp(uri);
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			using (var stream = request.GetRequestStream())
				stream.Write(body, 0, body.Length);
			return Read(request);
		}

		private static string Read(HttpWebRequest request)
		{
			try
			{
				using (var response = request.GetResponse())
				using (var reader = new StreamReader(response.GetResponseStream()))
					return reader.ReadToEnd();
			}
			catch (WebException ex) when (ex.Response != null)
			{
				using (var reader = new StreamReader(ex.Response.GetResponseStream()))
					throw new InvalidOperationException(request.RequestUri + " answered " + (int)((HttpWebResponse)ex.Response).StatusCode + ": " + reader.ReadToEnd(), ex);
			}
		}
	}
}
