// Stands in for Microsoft.Owin.Security.Jwt's JwtFormat: the token checks (signature, issuer,
// audience, lifetime) are done by the served System.IdentityModel.Tokens.Jwt handler.
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using Microsoft.IdentityModel.Tokens;

namespace Microsoft.Owin.Security.Jwt
{
	public class JwtFormat : ISecureDataFormat<AuthenticationTicket>
	{
		private readonly TokenValidationParameters _validationParameters;

		public JwtFormat(TokenValidationParameters validationParameters)
		{
			if (validationParameters == null) throw new ArgumentNullException(nameof(validationParameters));
			_validationParameters = validationParameters;
		}

		public string Protect(AuthenticationTicket data)
		{
			throw new NotSupportedException();
		}

		/// <summary>Returns null for a token that fails any check.</summary>
		public AuthenticationTicket Unprotect(string protectedText)
		{
			if (string.IsNullOrWhiteSpace(protectedText))
				throw new ArgumentNullException(nameof(protectedText));
			ClaimsPrincipal principal;
			SecurityToken token;
			try
			{
				principal = new JwtSecurityTokenHandler().ValidateToken(protectedText, _validationParameters, out token);
			}
			catch (ArgumentException)
			{
				return null;
			}
			catch (SecurityTokenException)
			{
				return null;
			}
			var properties = new AuthenticationProperties();
			// IssuedUtc stays unset in this stub. Katana's JwtFormat also fills it from the
			// token's ValidFrom.
			if (token.ValidTo > DateTime.MinValue)
				properties.ExpiresUtc = new DateTimeOffset(token.ValidTo, TimeSpan.Zero);
			return new AuthenticationTicket(principal.Identities.First(), properties);
		}
	}
}
