// Stand-in for the PLM server core: InternalUtils, the XML helpers the agent (part 017) calls.
using System.Xml;

namespace Aras.Server.Core
{
	public static class InternalUtils
	{
		public static XmlDocument CreateXmlDocument()
		{
			return BaseXml.CreateNewXMLDocument();
		}

		public static void LoadXmlFromString(XmlDocument doc, string xml)
		{
			doc.LoadXml(xml);
		}
	}
}
