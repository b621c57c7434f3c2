/*
 * OWIN startup that installs OAuth bearer token validation for the reporting application. The
 * issuer, signing certificate and cache settings come from the configuration reader, and the
 * "Innovator" scope is required. If any setup step throws, a warning is written to the event log
 * and two fallback middlewares are registered instead, the second receiving the caught exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IdentityModel.Tokens.Jwt;
using Aras.OAuth.Configuration;
using Aras.OAuth.TokenValidation;
using Owin;

namespace Aras.Teltera.Reporting
{
    class Startup
    {
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static void Configuration(IAppBuilder app)
        {
            try
            {
                // Clearing the map keeps JWT claim names as they appear in the token instead of
                // mapping them to long URI claim types.
                JwtSecurityTokenHandler.DefaultInboundClaimTypeMap.Clear();

                var configurationReader = new ConfigurationReader();
                var tokenValidationConfiguration = configurationReader.GetTokenValidationConfiguration();

                IEnumerable<RequiredScope> requiredScopes = new [] { new RequiredScope("Innovator") };

                CacheConfiguration cacheConfiguration = tokenValidationConfiguration.CacheConfiguration;

                app.UseTokenValidation(new TokenValidationOptions
                {
                    Issuer = tokenValidationConfiguration.ServerId,
                    SigningCertificate = tokenValidationConfiguration.Certificate,
                    RequiredScopes = requiredScopes,
                    EnableCache = cacheConfiguration.Enabled,
                    CacheDuration = cacheConfiguration.Duration
                });
            }
            catch (Exception ex)
            {
                WriteToEventLog(
                    InnovatorUtility.FormatInvariant("Failed to install OAuth token validation for SelfServiceReporting:{0}{0}{1}", Environment.NewLine, ex),
                    EventLogEntryType.Warning);

                // OWIN runs middleware in registration order, so ReadTokenMiddleware comes before
                // the middleware built from the setup exception.
                app.Use<ReadTokenMiddleware>();
                app.Use<ThrowExceptionOnBearerAuthenticationMiddleware>(ex);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static void WriteToEventLog(string message, EventLogEntryType type)
        {
            try
            {
                // Entries are written under the "Aras Innovator" event source.
                EventLog.WriteEntry("Aras Innovator", message, type);
            }
            catch (Exception)
            {
                // The user running the app (e.g. app pool identity) must have rights to write to event log.
                // If unable to write to event log, simply ignore and continue.
            }
        }
    }
}
