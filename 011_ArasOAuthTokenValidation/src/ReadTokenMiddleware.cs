using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Owin;
using Owin;
using Aras.OAuth.Model;

namespace Aras.OAuth.TokenValidation
{
    /// <summary>
    /// This class is implemented to consume the feature of OWIN(aka Open Web Interface for .NET) on Aras.Server.
    /// Please refer to http://owin.org for more details about OWIN, and refer to http://msdn.microsoft.com/en-us/library/microsoft.owin.midlleware.owincontext.aspx
    /// for the details about extensibility of your application.
    /// This middleware read access tokens from HTTP request.
    /// </summary>
    internal class ReadTokenMiddleware
    {
        private readonly System.Func<IDictionary<string, object>, Task> _next;

        public ReadTokenMiddleware(System.Func<IDictionary<string, object>, Task> next)
        {
            _next = next;
        }

        /// <summary>
        /// Stores only a non-empty token, so later stages can test for null or empty to mean "no
        /// token".
        /// </summary>
        public async Task Invoke(IDictionary<string, object> env)
        {
            var context = new OwinContext(env);

            var token = await ReadTokenAsync(context);
            if (!string.IsNullOrEmpty(token))
            {
                context.Set(Constants.OwinEnvironment.Token, token);
            }

            await _next(env);
        }

        /// <summary>
        /// The sources are tried in order: the standard header, then the custom header, then the
        /// "access_token" query parameter. The first hit wins and also sets the protocol type that
        /// is used later for error responses.
        /// </summary>
        private static async Task<string> ReadTokenAsync(OwinContext context)
        {
            string requestToken = null;

            // Headers.Get is case insensitive and IE preserves the case of header tokens it sends.
            if (BearerToken.TryParse(context.Request.Headers.Get(ProtocolInfo.Standard.AuthorizationHeader), out requestToken))
            {
                context.Set(Constants.OwinEnvironment.ProtocolType, ProtocolType.Standard);
                return await Task.FromResult(requestToken);
            }

            if (BearerToken.TryParse(context.Request.Headers.Get(ProtocolInfo.Custom.AuthorizationHeader), out requestToken))
            {
                context.Set(Constants.OwinEnvironment.ProtocolType, ProtocolType.Custom);
                return await Task.FromResult(requestToken);
            }

            // A token from the query string is treated as the Custom protocol.
            requestToken = context.Request.Query["access_token"];
            if (!string.IsNullOrEmpty(requestToken))
            {
                context.Set(Constants.OwinEnvironment.ProtocolType, ProtocolType.Custom);
                return await Task.FromResult(requestToken);
            }

            // Reaching this point means null or empty, that is, no token was found.
            return requestToken;
        }
    }
}
