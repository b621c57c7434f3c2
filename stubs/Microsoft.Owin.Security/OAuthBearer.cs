// Stands in for Microsoft.Owin.Security.OAuth's bearer authentication: options, provider, request
// token context, the middleware (hooked on "security.Authenticate") and UseOAuthBearerAuthentication.
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.OAuth;

namespace Microsoft.Owin.Security.OAuth
{
	public class OAuthBearerAuthenticationOptions : AuthenticationOptions
	{
		public OAuthBearerAuthenticationOptions() : base("Bearer")
		{
			AuthenticationMode = AuthenticationMode.Active;
		}

		public ISecureDataFormat<AuthenticationTicket> AccessTokenFormat { get; set; }

		public OAuthBearerAuthenticationProvider Provider { get; set; }
	}

	public class OAuthRequestTokenContext
	{
		public OAuthRequestTokenContext(IOwinContext context, string token)
		{
			OwinContext = context;
			Token = token;
		}

		public IOwinContext OwinContext { get; }

		public string Token { get; set; }
	}

	public class OAuthBearerAuthenticationProvider
	{
		public OAuthBearerAuthenticationProvider()
		{
			OnRequestToken = context => Task.FromResult<object>(null);
		}

		public Func<OAuthRequestTokenContext, Task> OnRequestToken { get; set; }

		public virtual Task RequestToken(OAuthRequestTokenContext context) => OnRequestToken(context);
	}

	internal class OAuthBearerAuthenticationMiddleware
	{
		private readonly Func<IDictionary<string, object>, Task> _next;
		private readonly OAuthBearerAuthenticationOptions _options;

		public OAuthBearerAuthenticationMiddleware(Func<IDictionary<string, object>, Task> next, OAuthBearerAuthenticationOptions options)
		{
			_next = next;
			_options = options;
		}

		/// <summary>
		/// This stub only answers security.Authenticate calls. It never sets the request user, even
		/// though the options are Active, and it never adds a WWW-Authenticate challenge on a 401
		/// response. Katana's bearer middleware does both.
		/// </summary>
		public Task Invoke(IDictionary<string, object> env)
		{
			var context = new OwinContext(env);
			var prior = context.Get<Func<string[], Action<IIdentity, IDictionary<string, string>, IDictionary<string, object>, object>, object, Task>>("security.Authenticate");
			context.Set<Func<string[], Action<IIdentity, IDictionary<string, string>, IDictionary<string, object>, object>, object, Task>>("security.Authenticate",
				async (types, callback, state) =>
				{
					if (types == null || Array.IndexOf(types, _options.AuthenticationType) >= 0)
					{
						var ticket = await AuthenticateAsync(context);
						if (ticket != null)
							callback(ticket.Identity, ticket.Properties.Dictionary, new Dictionary<string, object> { { "AuthenticationType", _options.AuthenticationType } }, state);
					}
					if (prior != null)
						await prior(types, callback, state);
				});
			return _next(env);
		}

		/// <summary>Reads the token (Authorization: Bearer, or what the provider supplies) and
		/// returns its ticket, or null when it is missing, invalid or expired.</summary>
		private async Task<AuthenticationTicket> AuthenticateAsync(IOwinContext context)
		{
			string token = null;
			var authorization = context.Request.Headers.Get("Authorization");
			if (!string.IsNullOrEmpty(authorization) && authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
				token = authorization.Substring("Bearer ".Length).Trim();

			var requestToken = new OAuthRequestTokenContext(context, token);
			if (_options.Provider != null)
				await _options.Provider.RequestToken(requestToken);
			if (string.IsNullOrEmpty(requestToken.Token))
				return null;

			var ticket = _options.AccessTokenFormat.Unprotect(requestToken.Token);
			if (ticket == null || ticket.Identity == null)
				return null;
			if (ticket.Properties.ExpiresUtc.HasValue && ticket.Properties.ExpiresUtc.Value < DateTimeOffset.UtcNow)
				return null;
			return ticket;
		}
	}
}

namespace Owin
{
	public static class OAuthBearerAuthenticationExtensions
	{
		public static IAppBuilder UseOAuthBearerAuthentication(this IAppBuilder app, OAuthBearerAuthenticationOptions options)
		{
			if (app == null) throw new ArgumentNullException(nameof(app));
			if (options == null) throw new ArgumentNullException(nameof(options));
			return app.Use(typeof(OAuthBearerAuthenticationMiddleware), options);
		}
	}
}
