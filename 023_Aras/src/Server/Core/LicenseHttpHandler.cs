/*
 * Serves license information as an XML response when the handler's Load event fires; the
 * constructor subscribes to that event.
 */
using Aras.Net;
using Aras.Server.Core;
using System;
using System.Xml;

namespace Aras.Server.Core
{
	public class LicenseHttpHandler : BaseHttpHandler
	{
		public LicenseHttpHandler()
		{
			this.Load += new EventHandler(this.Page_OnLoad);
		}

		#region Events 
		private void Page_OnLoad(object sender, EventArgs e)
		{
			XmlElement varNode = null;
			XmlDocument requestXML = BaseXml.CreateNewXMLDocument();
			XmlDocument responseDom = BaseXml.CreateNewXMLDocument();
			// The method check is ordinal, so only an exact "POST" reads the request body; any
			// other verb, including lowercase "post", gets an empty <Item/> request.
			if (string.Equals(Request.HttpMethod, "POST", StringComparison.Ordinal))
			{
				XmlHelper.LoadXml(requestXML, CallContextInternal.Request.InputStream);
				varNode = Soap.GetNotNullRequestItem(requestXML, CallContextInternal.ErrorLookup);
			}
			else
			{
				XmlHelper.LoadXml(requestXML, "<Item/>");
				varNode = requestXML.DocumentElement;
			}
			InnovatorServerConfig innovatorServerConfig = InnovatorServerConfig.GetServerConfig();
			// GetLicenseInfo fills responseDom in place, and that document is what gets emitted.
			innovatorServerConfig.GetLicenseInfo(varNode, responseDom);
			new XMLResponse(responseDom).EmitResponse(CallContextInternal);
		}
		#endregion
	}
}
