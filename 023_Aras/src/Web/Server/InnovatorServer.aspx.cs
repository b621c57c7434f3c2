/*
 * Runs the server's main entry point for each request through a call context that is disposed
 * afterwards.
 */
using Aras.IO;
using Aras.Server.Core;
using System;

namespace Aras.Web.Server
{
    public class InnovatorServer : System.Web.UI.Page
    {
        protected override void OnLoad(EventArgs e)
        {
            using (ICallContextInternal callContext = new CallContextInternal(this.Context))
            {
                callContext.Startup.InnovatorServerMain();
            }
        }
    }
}
