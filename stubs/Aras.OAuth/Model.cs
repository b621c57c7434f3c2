// Stands in for Aras.OAuth.Model: how a bearer token travels (protocol types and their header
// names and status codes) and parsing "Bearer <token>" header values.
using System;

namespace Aras.OAuth.Model
{
	public enum ProtocolType
	{
		Standard,
		Custom,
		New,
		Server,
	}

	public class ProtocolInfo
	{
		public static readonly ProtocolInfo Standard = new ProtocolInfo("Authorization", "WWW-Authenticate", 401);

		public static readonly ProtocolInfo Custom = new ProtocolInfo("X-Authorization", "X-WWW-Authenticate", 401);

		private ProtocolInfo(string authorizationHeader, string wwwAuthenticateHeader, int unauthorizedStatusCode)
		{
			AuthorizationHeader = authorizationHeader;
			WwwAuthenticateHeader = wwwAuthenticateHeader;
			UnauthorizedStatusCode = unauthorizedStatusCode;
		}

		public string AuthorizationHeader { get; }

		public string WwwAuthenticateHeader { get; }

		public int UnauthorizedStatusCode { get; }

		/// <summary>Custom uses its own headers; the others use the standard ones.</summary>
		public static ProtocolInfo Get(ProtocolType protocolType)
		{
			return protocolType == ProtocolType.Custom ? Custom : Standard;
		}
	}

	public static class BearerToken
	{
		private const string Scheme = "Bearer";

		/// <summary>True for "Bearer &lt;token&gt;" (scheme in any case) with a non-empty token.</summary>
		public static bool TryParse(string headerValue, out string token)
		{
			token = null;
			if (string.IsNullOrEmpty(headerValue) || headerValue.Length <= Scheme.Length
				|| !headerValue.StartsWith(Scheme, StringComparison.OrdinalIgnoreCase) || !char.IsWhiteSpace(headerValue[Scheme.Length]))
				return false;
			token = headerValue.Substring(Scheme.Length).Trim();
			if (token.Length == 0)
			{
				token = null;
				return false;
			}
			return true;
		}
	}
}
