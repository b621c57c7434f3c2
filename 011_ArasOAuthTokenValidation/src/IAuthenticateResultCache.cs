/*
 * Contract for caching bearer authentication results keyed by the access token.
 */
using Microsoft.Owin.Security;

namespace Aras.OAuth.TokenValidation
{
    internal interface IAuthenticateResultCache
    {
        void Add(string token, AuthenticateResult result);

        AuthenticateResult Get(string token);
    }
}
