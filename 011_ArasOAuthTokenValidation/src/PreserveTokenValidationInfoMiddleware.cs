using Owin;
using Microsoft.Owin;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Aras.OAuth.Model;

namespace Aras.OAuth.TokenValidation
{
    /// <summary>
    /// This class is implemented to consume the feature of OWIN(aka Open Web Interface for .NET) on Aras.Server.
    /// Please refer to http://owin.org for more details about OWIN, and refer to http://msdn.microsoft.com/en-us/library/microsoft.owin.midlleware.owincontext.aspx
    /// for the details about extensibility of your application.
    /// This middleware read TokenValidationInfo.
    /// </summary>
    internal class PreserveTokenValidationInfoMiddleware
    {
        private readonly System.Func<IDictionary<string, object>, Task> _next;

        public PreserveTokenValidationInfoMiddleware(System.Func<IDictionary<string, object>, Task> next)
        {
            _next = next;
        }

        /// <summary>
        /// Copies the user, database, token, scopes and protocol type out of the validated identity
        /// into a TokenValidationInfo that later code can read.
        /// </summary>
        public async Task Invoke(IDictionary<string, object> env)
        {
            var context = new OwinContext(env);

            var identity = context.Get<System.Security.Claims.ClaimsIdentity>(Constants.OwinEnvironment.BearerIdentity);
            // No identity means the request carried no valid token. It passes through without any
            // TokenValidationInfo, which also makes RequiredScopeMiddleware skip its check.
            if (identity == null)
            {
                await _next(env);
                return;
            }

            var token = context.Get<string>(Constants.OwinEnvironment.Token);
            // A claim that is missing gives a null User or Database, not an error.
            var user = identity.FindFirst("username")?.Value;
            var dbName = identity.FindFirst("database")?.Value;
            // The scopes are evaluated lazily over the identity's claims each time they are
            // enumerated.
            var scopes = identity.FindAll("scope").Select(scopeClaim => scopeClaim.Value);
            // When no token source set a protocol type, this is the enum default.
            ProtocolType protocolType = context.Get<ProtocolType>(Constants.OwinEnvironment.ProtocolType);

            var tokenValidationInfo = new TokenValidationInfo(user, dbName, token, scopes, protocolType);
            context.Set(Constants.OwinEnvironment.TokenValidationInfo, tokenValidationInfo);

            await _next(env);
        }
    }
}
