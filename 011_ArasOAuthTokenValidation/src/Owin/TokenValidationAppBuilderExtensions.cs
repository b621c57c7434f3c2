/*
 * Registers token validation on an OWIN app in a fixed order: read the token from the request,
 * configure passive JWT bearer authentication, validate the token (optionally through an in-memory
 * result cache), build a TokenValidationInfo from the identity, and enforce scopes when any are
 * configured. The order matters because each middleware reads environment keys that an earlier one
 * set. The JWT format checks the issuer, an audience derived from the issuer, and the signature
 * against the configured certificate.
 */
using System;
using System.Linq;
using Owin;
using Microsoft.Owin.Extensions;
using Microsoft.Owin.Security.OAuth;
using Aras.OAuth.TokenValidation;

namespace Owin
{
    /// <summary>
    /// This class is implemented to consume the feature of OWIN(aka Open Web Interface for .NET) on Aras.Server.
    /// Please refer to http://owin.org for more details about OWIN, and refer to http://msdn.microsoft.com/en-us/library/microsoft.owin.appbuilder.aspx
    /// for the details about extensibility of your application.
    /// </summary>
    internal static class TokenValidationAppBuilderExtensions
    {
        internal static IAppBuilder UseTokenValidation(this IAppBuilder app, TokenValidationOptions options)
        {
            if (app == null)
                throw new ArgumentNullException("app");

            if (options == null)
                throw new ArgumentNullException("options");

            if (string.IsNullOrEmpty(options.Issuer))
                throw new ArgumentException("Require Issuer option");

            if (options.SigningCertificate == null)
                throw new ArgumentException("Require SigningCertificate option");

            // Turning null into an empty sequence lets the Any() check below skip
            // RequiredScopeMiddleware instead of throwing.
            options.RequiredScopes = options.RequiredScopes ?? Enumerable.Empty<RequiredScope>();

            app.Use(typeof(ReadTokenMiddleware));

            var authenticationOptions = ConfigureLocalValidation(options);

            // Passive mode means this handler does not authenticate requests on its own;
            // ValidateTokenMiddleware calls AuthenticateAsync with the "Bearer" type.
            app.UseOAuthBearerAuthentication(authenticationOptions);

            // With caching off, null is passed and ValidateTokenMiddleware authenticates the token
            // on every request.
            IAuthenticateResultCache cache = null;
            if (options.EnableCache)
            {
                cache = new AuthenticateResultCache(options.CacheDuration);
            }

            app.Use(typeof(ValidateTokenMiddleware), cache);
            app.Use(typeof(PreserveTokenValidationInfoMiddleware));

            if (options.RequiredScopes.Any())
            {
                var requiredScopeOptions = new RequiredScopeMiddlewareOptions() { RequiredScopes = options.RequiredScopes };
                app.Use(typeof(RequiredScopeMiddleware), requiredScopeOptions);
            }

            // Runs the middlewares registered above in the Authenticate stage of the integrated
            // pipeline.
            app.UseStageMarker(PipelineStage.Authenticate);

            return app;
        }

        private static OAuthBearerAuthenticationOptions ConfigureLocalValidation(TokenValidationOptions options)
        {
            // Example: issuers "abc" and "abc/" both give the audience "abc/resources".
            var validAudience = options.Issuer.EndsWith("/", StringComparison.Ordinal) ? options.Issuer : options.Issuer + "/";
            validAudience += "resources";

            var accesstokenFromat = new Microsoft.Owin.Security.Jwt.JwtFormat(new Microsoft.IdentityModel.Tokens.TokenValidationParameters
            {
                ValidIssuer = options.Issuer,
                ValidAudience = validAudience,
                IssuerSigningKey = new Microsoft.IdentityModel.Tokens.X509SecurityKey(options.SigningCertificate)
            });

            var oAuthBearerOptions = new OAuthBearerAuthenticationOptions()
            {
                AccessTokenFormat = accesstokenFromat,
                AuthenticationMode = Microsoft.Owin.Security.AuthenticationMode.Passive,
                AuthenticationType = "Bearer",
                Provider = new CustomTokenProvider()
            };

            return oAuthBearerOptions;
        }


    }
}
