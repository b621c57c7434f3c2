/*
 * Implements IXmlLoader by handing the document and stream to XmlHelper.LoadXml.
 */
using System.IO;
using System.Xml;
using Aras.Net;

namespace Aras.Server.Vault
{
    internal class XmlLoader : IXmlLoader
    {
        public void Load(XmlDocument document, Stream stream)
        {
            XmlHelper.LoadXml(document, stream);
        }
    }
}
