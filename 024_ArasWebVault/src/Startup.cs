#define CODE_ANALYSIS

using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IdentityModel.Tokens.Jwt;
using System.Globalization;
using Aras.OAuth.Configuration;
using Aras.OAuth.TokenValidation;
using Owin;

namespace Aras.Web.Vault
{
  internal class Startup
  {
    [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "OAuth")]
    [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Aras.Web.Vault.Startup.WriteToEventLog(System.String,System.Diagnostics.EventLogEntryType)")]
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
    public void Configuration(IAppBuilder app)
    {
      // Any failure while reading configuration or installing validation is caught, so the
      // pipeline is still built and startup does not abort.
      try
      {
        //clearing the inbound claim type map releases the mapping of the Thinktecture 'actor' claim type
        //to the 'ClaimTypes.Actor'. With this map release the 'actor' claim type can be used by other frameworks,
        //like WS-Federation, that does not recognize the Thinktecture 'actor' value.
        JwtSecurityTokenHandler.DefaultInboundClaimTypeMap.Clear();

        IConfigurationReader configReader = new ConfigurationReader();
        TokenValidationConfiguration tokenValidationConfig = configReader.GetTokenValidationConfiguration();

        // Tokens must carry the Innovator scope to pass validation.
        var requiredScopes = new[]
        {
          new RequiredScope("Innovator", null, null)
        };

        // Caching and its duration come from configuration, so validation may reuse earlier
        // results instead of rechecking every token.
        var cacheConfig = tokenValidationConfig.CacheConfiguration;

        app.UseTokenValidation(new TokenValidationOptions()
        {
          Issuer = tokenValidationConfig.ServerId,
          SigningCertificate = tokenValidationConfig.Certificate,
          RequiredScopes = requiredScopes,
          EnableCache = cacheConfig.Enabled,
          CacheDuration = cacheConfig.Duration
        });
      }
      catch (Exception ex)
      {
        WriteToEventLog(string.Format(CultureInfo.InvariantCulture, "Failed to install OAuth token validation for Vault:{0}{0}{1}", Environment.NewLine, ex.ToString()), EventLogEntryType.Warning);
        // The fallback reads tokens and then fails bearer requests with the setup exception, so
        // those requests are rejected rather than let through unchecked.
        app.Use<ReadTokenMiddleware>();
        app.Use<ThrowExceptionOnBearerAuthenticationMiddleware>(ex);
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    static private void WriteToEventLog(string message, EventLogEntryType type)
    {
      // Logging is best effort; a failure here must not hide the original setup error or stop the
      // fallback middleware from being added.
      try
      {
        EventLog.WriteEntry("Aras Innovator", message, type);
      }
      catch (Exception)
      {
        //Catching all exceptions as we don't want to be bothered by a failure to write to the event log
      }
    }
  }
}
