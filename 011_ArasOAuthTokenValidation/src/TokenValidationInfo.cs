/*
 * Holds the per-request result of token validation (user name, database, scope claims, raw token
 * and protocol type) and lets ASP.NET code read it from the OWIN environment where
 * PreserveTokenValidationInfoMiddleware stored it. The HttpContext overloads find that environment
 * through the "owin.Environment" entry of HttpContext.Items.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using Microsoft.Owin;
using Aras.OAuth.Model;

namespace Aras.OAuth.TokenValidation
{
    public class TokenValidationInfo
    {
        private const string OwinEnvironmentKey = "owin.Environment";

        internal string User { get; }

        internal string Database { get; }

        internal string Token { get; }

        internal IEnumerable<string> Scopes { get; }

        internal ProtocolType ProtocolType { get; set; }

        /// <summary>
        /// Leaves every property at its default: null strings and scopes, and the default
        /// ProtocolType value.
        /// </summary>
        internal TokenValidationInfo() { }

        internal TokenValidationInfo(string user, string database, string token, IEnumerable<string> scopes, ProtocolType protocolType)
        {
            User = user;
            Database = database;
            Token = token;
            Scopes = scopes;
            ProtocolType = protocolType;
        }

        internal static TokenValidationInfo Get(HttpContextBase context)
        {
            var owinContext = GetOwinContext(context);
            // Returns null when no identity was validated on this request, because the middleware
            // stores the info only when a bearer identity exists.
            return owinContext.Get<TokenValidationInfo>(Constants.OwinEnvironment.TokenValidationInfo);
        }

        internal static TokenValidationInfo Get(HttpContext context)
        {
            return Get(new HttpContextWrapper(context));
        }

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "owin")]
		static internal IOwinContext GetOwinContext(HttpContextBase context)
		{
			// Must be the same as that in Microsoft.Owin.Host.SystemWeb.Owin.OwinHttpContextAccessorExtensions
			var _owinEnvironment = (IDictionary<string, object>)context.Items[OwinEnvironmentKey];
			if (_owinEnvironment == null)
			{
				// Without this environment no OWIN value can be read, so the caller gets an
				// exception instead of null.
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "No {0} item was found in the context.", OwinEnvironmentKey));
			}

			return new OwinContext(_owinEnvironment);
		}

	}
}
