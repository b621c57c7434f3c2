/*
 * Writes the server information document as an uncached UTF-8 XML response.
 */
using Aras.Server.Core;
using System;

namespace Aras.Web.Server
{
	public class ServerInfo : System.Web.UI.Page
	{
		#region Events
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

            Response.ContentType = "text/xml";
            Response.Charset = "utf-8";
            Response.Expires = 0;

            // The inner CallContext is built over ic and is disposed before it.
            using (var ic = new CallContextInternal(Context))
            {
                using (var context = new CallContext(ic))
                {
                    Response.Write(InnovatorApplication.ServerInfoXmlDom(context).OuterXml);
                }
            }
		}
		#endregion
	}
}
