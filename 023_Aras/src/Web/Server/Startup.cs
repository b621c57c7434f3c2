/*
 * Configures the OWIN pipeline at startup. The SOAP fault middleware is registered first, so it
 * wraps every component added after it. OAuth token validation is then installed from the
 * configuration reader. If any step of that setup throws, the error is logged as a warning and two
 * fallback middlewares are added instead, so the server still starts.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using Aras.OAuth.TokenValidation;
using Owin;
using Aras.OAuth.Configuration;
using Microsoft.Owin;
using Aras.Server.Core;

namespace Aras.Web.Server
{
	internal class Startup
	{
		[SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "OAuth")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Aras.Web.Server.Startup.WriteToEventLog(System.String,System.Diagnostics.EventLogEntryType)")]
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "To allow start Innovator Server in any case because OAuth functional is not mandatory in SP12")]
		public void Configuration(IAppBuilder app)
		{
			app.Use<SerializeExceptionToSoapFaultMiddleware>();

			try
			{
				// Clearing the default map keeps JWT claim types under the names used in the
				// token, instead of remapping them to longer claim type URIs.
				JwtSecurityTokenHandler.DefaultInboundClaimTypeMap.Clear();
				TokenValidationConfiguration configuration = ((IConfigurationReader)new ConfigurationReader()).GetTokenValidationConfiguration();
				// There are two scopes: one tied to the /Authenticate.aspx path, and the general
				// Innovator scope.
				var requiredScopes = new[]
				{
                    // required scope - Authenticate
					new RequiredScope("InnovatorServer:Authenticate", "/Authenticate.aspx", null),
                    // required scope - APIs 
					new RequiredScope("Innovator")
				};
				CacheConfiguration cacheConfiguration = configuration.CacheConfiguration;
				TokenValidationOptions tokenValidationOptions = new TokenValidationOptions()
				{
					Issuer = configuration.ServerId,
					SigningCertificate = configuration.Certificate,
					EnableCache = cacheConfiguration.Enabled,
					CacheDuration = cacheConfiguration.Duration,
					RequiredScopes = requiredScopes
				};
				app.UseTokenValidation(tokenValidationOptions);
			}
			catch (Exception ex)
			{
				WriteToEventLog(string.Format(CultureInfo.InvariantCulture,
					"Failed to install OAuth token validation for Innovator:" + "{0}{0}" + "{1}",
					Environment.NewLine, ex.ToString()), EventLogEntryType.Warning);
				app.Use<ReadTokenMiddleware>();
				// The caught exception is passed to this middleware as a constructor argument.
				app.Use<ThrowExceptionOnBearerAuthenticationMiddleware>(ex);
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private static void WriteToEventLog(string message, EventLogEntryType type)
		{
			try
			{
				EventLog.WriteEntry("Aras Innovator", message, type);
			}
			catch (Exception)
			{
			}
		}
	}
}
