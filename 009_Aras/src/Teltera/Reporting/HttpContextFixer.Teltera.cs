/*
 * An IIS HTTP module that, on each request whose path ends in /RS.ASPX, takes the first
 * 32-hex-digit id from the wsarg0 request value. It stores that id in the request's Items under
 * "ITEMID" so that later code in the same request can read it.
 */
using System;
using System.Diagnostics;
using System.Web;

namespace Aras.Teltera.Reporting
{
    public class HttpContextFixer : IHttpModule
    {
        public void Dispose()
        {
        }

        public void Init(HttpApplication context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            context.BeginRequest += this.context_BeginRequest;
        }

        private void context_BeginRequest(object sender, EventArgs e)
        {
            var context = ((HttpApplication)sender).Context;
            var filePath = context.Request.FilePath;
            if (!filePath.EndsWith("/RS.ASPX", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }
            
            var wsArg = context.Request["wsarg0"];                      
            if (string.IsNullOrWhiteSpace(wsArg))
            {
                return;
            }

            // The value is uppercased before matching, so the stored id is always uppercase. If
            // wsarg0 holds no run of 32 hex digits, Match yields an empty string and nothing is
            // stored.
            var itemId = InnovatorUtility.IdRegex.Match(wsArg.ToUpperInvariant()).Value;
            Trace.WriteLine("context_BeginRequest: " + itemId);
            if (string.IsNullOrWhiteSpace(itemId))
            {
                return;
            }
            
            HttpContext.Current.Items["ITEMID"] = itemId;
        }
    }
}
