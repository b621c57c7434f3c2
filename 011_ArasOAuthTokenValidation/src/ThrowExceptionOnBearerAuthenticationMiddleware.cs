/*
 * OWIN middleware that fails each request carrying a token under the shared Token key by throwing
 * the exception given at construction, wrapped in an AggregateException; requests without a token
 * go on to the next middleware.
 */
using Microsoft.Owin;
using Owin;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Aras.OAuth.TokenValidation
{
    internal class ThrowExceptionOnBearerAuthenticationMiddleware
    {
        private readonly Func<IDictionary<string, object>, Task> _next;

        private readonly Exception _exception;

        public ThrowExceptionOnBearerAuthenticationMiddleware(Func<IDictionary<string, object>, Task> next, Exception exception)
        {
            _next = next;

            _exception = exception;
        }

        public async Task Invoke(IDictionary<string, object> env)
        {
            var context = new OwinContext(env);
            // An empty token string counts as no token.
            if (string.IsNullOrEmpty(context.Get<string>(Constants.OwinEnvironment.Token)))
            {
                await _next(env);
                return;
            }

            throw new AggregateException(_exception);
        }
    }
}
