using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Owin;
using Microsoft.Owin;
using Aras.OAuth.Model;

namespace Aras.OAuth.TokenValidation
{
    /// <summary>
    /// This class is implemented to consume the feature of OWIN(aka Open Web Interface for .NET) on Aras.Server.
    /// Please refer to http://owin.org for more details about OWIN, and refer to http://msdn.microsoft.com/en-us/library/microsoft.owin.midlleware.owincontext.aspx
    /// for the details about extensibility of your application.
    /// This middleware checks whether the token contains the required scope, if not this request should be rejected.
    /// </summary>
    internal class RequiredScopeMiddleware
    {
        private readonly System.Func<IDictionary<string, object>, Task> _next;

        private readonly RequiredScopeMiddlewareOptions _options;

        public RequiredScopeMiddleware(System.Func<IDictionary<string, object>, Task> next, RequiredScopeMiddlewareOptions options)
        {
            _next = next;

            _options = options;
        }

        /// <summary>
        /// Requests without TokenValidationInfo, meaning no valid token, are not checked here.
        /// </summary>
        public async Task Invoke(IDictionary<string, object> env)
        {
            var context = new OwinContext(env);

            var tokenValidationInfo = context.Get<TokenValidationInfo>(Constants.OwinEnvironment.TokenValidationInfo);
            if (tokenValidationInfo == null)
            {
                await _next(env);
                return;
            }

            var scopes = tokenValidationInfo.Scopes;
            // The path is compared whole and ignoring case, so the matching is not by prefix.
            var url = context.Request.Path.Value;
            var soapAction = context.Request.Headers.Get("SOAPAction");

            if (CheckRequiredScopes(scopes, url, soapAction))
            {
                await _next(env);
                return;
            }

            // A refusal ends the request with 403 and does not call the next middleware. The
            // challenge header name depends on how the token arrived.
            var protocolInfo = ProtocolInfo.Get(tokenValidationInfo.ProtocolType);
            context.Response.StatusCode = 403;
            context.Response.Headers.Add(protocolInfo.WwwAuthenticateHeader, new[] { "Bearer error=\"insufficient_scope\"" });
        }

        /// <summary>
        /// Only the first RequiredScope that matches decides the outcome, so the order of
        /// RequiredScopes matters when entries overlap.
        /// </summary>
        private bool CheckRequiredScopes(IEnumerable<string> scopes, string url, string soapAction)
        {
            // Check if the token has the required scope to access the requested Aras IOMAPI.
            // If not, this request should be rejected with HTTP 403.
            // If there's no required scopes at all, this check will be ignored.
            foreach (var requiredScope in _options.RequiredScopes)
            {
                // Check if the incoming request matches this requiredScope
                if (IsUrlAndSoapActionMatched(requiredScope, url, soapAction))
                {
                    // Check if the token contains the required scopes for the same IOMAPI
                    if (!ContainsRequiredScope(requiredScope, scopes))
                    {
                        return false;
                    }
                    else 
                    {
                        return true;
                    }
                }
            }

            // The request matches no required scope, so it is rejected.
            return false;
        }

        /// <summary>
        /// Check if the incoming request matches the RequiredScope.
        /// </summary>
        private static bool IsUrlAndSoapActionMatched(RequiredScope requiredScope, string url, string soapAction)
        {
            // Check onUrl
            if (!string.IsNullOrEmpty(requiredScope.OnUrl) && 
                !string.Equals(requiredScope.OnUrl, url, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // Check onSoapAction
            if (!string.IsNullOrEmpty(requiredScope.OnSoapAction) && 
                !string.Equals(requiredScope.OnSoapAction, soapAction, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // Either no condition or all satisified.
            return true;
        }

        /// <summary>
        /// The name comparison is exact and case-sensitive.
        /// </summary>
        private static bool ContainsRequiredScope(RequiredScope requiredScope, IEnumerable<string> scopes)
        {
            return scopes.Contains(requiredScope.Name);
        }
    }
}
