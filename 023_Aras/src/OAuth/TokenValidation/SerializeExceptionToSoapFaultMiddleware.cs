/*
 * Turns any exception thrown further down the OWIN pipeline into a SOAP fault response. The next
 * component runs first and a normal completion returns at once; otherwise the caught exception is
 * written as a text/xml fault document.
 */
using Aras.Server.Core;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Owin;

namespace Aras.OAuth.TokenValidation
{
    internal class SerializeExceptionToSoapFaultMiddleware
    {
        private readonly Func<IDictionary<string, object>, Task> _next;

        public SerializeExceptionToSoapFaultMiddleware(Func<IDictionary<string, object>, Task> next)
        {
            _next = next;
        }

        public async Task Invoke(IDictionary<string, object> env)
        {
            Exception exception;
            try
            {
                await _next(env);
                return;
            }
            catch (AggregateException ex)
            {
                // An AggregateException is unwrapped to its first inner exception, so the fault
                // reports the underlying error.
                exception = ex.InnerException;
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            var context = new OwinContext(env);
            var xmlDocument = BaseXml.CreateNewXMLDocument();
            Soap.SetErrorMessage(xmlDocument, exception, null);
            context.Response.ContentType = "text/xml";
            await context.Response.WriteAsync(xmlDocument.InnerXml);
        }
    }
}
