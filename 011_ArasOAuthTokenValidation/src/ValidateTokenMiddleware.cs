using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Owin;
using Aras.OAuth.Model;

namespace Aras.OAuth.TokenValidation
{
    /// <summary>
    /// This class is implemented to consume the feature of OWIN(aka Open Web Interface for .NET) on Aras.Server.
    /// Please refer to http://owin.org for more details about OWIN, and refer to http://msdn.microsoft.com/en-us/library/microsoft.owin.midlleware.owincontext.aspx
    /// for the details about extensibility of your application.
    /// This middleware validates access tokens AND qualifies the requests based on token validation results.
    /// </summary>
    internal class ValidateTokenMiddleware
    {
        private readonly System.Func<IDictionary<string, object>, Task> _next;

        private readonly IAuthenticateResultCache _cache;

        public ValidateTokenMiddleware(System.Func<IDictionary<string, object>, Task> next, IAuthenticateResultCache cache)
        {
            _next = next;

            _cache = cache;
        }

        /// <summary>
        /// A cached result skips signature and issuer validation until its entry expires.
        /// </summary>
        public async Task Invoke(IDictionary<string, object> env)
        {
            var context = new OwinContext(env);

            var token = context.Get<string>(Constants.OwinEnvironment.Token);
            // ReadTokenMiddleware stores only non-empty tokens, so null here means the request
            // carried none.
            if (token == null)
            {
                await _next(env);
                return;
            }

            AuthenticateResult result = null;
            if (_cache != null)
            {
                result = _cache.Get(token);
            }

            if (result == null)
            {
                result = await context.Authentication.AuthenticateAsync("Bearer");
                if (result == null || result.Identity == null || !result.Identity.IsAuthenticated)
                {
                    // The status code and challenge header follow the protocol the token arrived
                    // by. The response ends here without calling the next middleware.
                    var protocolInfo = ProtocolInfo.Get(context.Get<ProtocolType>(Constants.OwinEnvironment.ProtocolType));
                    context.Response.StatusCode = protocolInfo.UnauthorizedStatusCode;
                    context.Response.Headers.Add(protocolInfo.WwwAuthenticateHeader, new[] { "Bearer error=\"invalid_token\"" });
                    return;
                }

                // Only successful results are cached, so invalid tokens are validated again on
                // every request.
                if (_cache != null)
                {
                    _cache.Add(token, result);
                }
            }
            
            // PreserveTokenValidationInfoMiddleware reads this identity.
            context.Set(Constants.OwinEnvironment.BearerIdentity, result.Identity);

            await _next(env);
        }
    }
}
