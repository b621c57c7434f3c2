/*
 * String keys under which the token-validation middlewares share per-request values in the OWIN
 * environment dictionary.
 */
namespace Aras.OAuth.TokenValidation
{
    internal static class Constants
    {
        internal static class AuthenticationType
        {
            internal const string Jwt = "JWT";
        }

        /// <summary>
        /// ReadTokenMiddleware writes Token and ProtocolType, and ValidateTokenMiddleware writes
        /// BearerIdentity, which later middlewares read.
        /// </summary>
        internal static class OwinEnvironment
        {
            internal const string ProtocolType          = "aras:oauth:ProtocolType";
            internal const string Token                 = "aras:oauth:Token";
            internal const string TokenValidationInfo   = "aras:oauth:TokenValidationInfo";
            internal const string BearerIdentity        = "aras:oauth:BearerIdentity";
        }
    }
}
