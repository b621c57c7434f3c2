/*
 * Makes the bearer authentication middleware use the token already stored under the shared Token
 * key; when none is stored, the context's token is left as the handler set it.
 */
using Microsoft.Owin.Security.OAuth;
using System.Threading.Tasks;

namespace Aras.OAuth.TokenValidation
{
    public class CustomTokenProvider : OAuthBearerAuthenticationProvider
    {
        public CustomTokenProvider()
        {
            OnRequestToken = context =>
            {
                string token = context.OwinContext.Get<string>(Constants.OwinEnvironment.Token);
                if (!string.IsNullOrEmpty(token))
                {
                    context.Token = token;
                }
                return Task.FromResult(token);
            };
        }
    }
}
