/*
 * Writes the server's database list as an uncached UTF-8 XML response, taken from the server
 * configuration.
 */
using Aras.Server.Core;
using System;
using System.Text;
using System.Web.UI;

namespace Aras.Web.Server
{
    public class DbList : Page
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Response.ContentType = "text/xml";

            Response.Charset = Encoding.UTF8.WebName; //  "utf-8";
            // An Expires value of zero marks the response as already expired, so clients fetch the
            // list again.
            Response.Expires = 0;

            InnovatorServerConfig serverConfig = InnovatorServerConfig.GetServerConfig();

            Response.Write(serverConfig.GetDBListAsXml());
        }
    }
}
