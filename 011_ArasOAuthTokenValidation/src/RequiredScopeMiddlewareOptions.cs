/*
 * Carries scope rules to RequiredScopeMiddleware, where the first rule matching a request decides.
 */
using System.Collections.Generic;

namespace Aras.OAuth.TokenValidation
{
    internal class RequiredScopeMiddlewareOptions
    {
        internal IEnumerable<RequiredScope> RequiredScopes { get; set; }
    }
}
