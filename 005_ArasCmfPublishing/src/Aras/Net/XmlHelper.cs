using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Diagnostics.CodeAnalysis;

namespace Aras.Net
{
    /// <summary>
    /// Every XmlDocument created or loaded here has XmlResolver set to null, so DTDs and external
    /// entities are never resolved over the file system or network.
    /// </summary>
    internal static class XmlHelper
    {
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        [SuppressMessage("Aras.Rules", "ArasRule2:DoNotCreateXmlDocument")]
        internal static XmlDocument CreateXmlDocument()
        {
            // This is the single place that constructs a resolver-free document. The other helpers
            // build on it.
            return new XmlDocument
            {
                XmlResolver = null
            };
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal static XmlDocument CreateXmlDocument(string xml)
        {
            var xmlDocument = CreateXmlDocument();
            LoadXml(xmlDocument, xml);

            return xmlDocument;
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal static XmlDocument CreateXmlDocument(Stream xmlStream)
        {
            var xmlDocument = CreateXmlDocument();
            // The document from CreateXmlDocument already has a null resolver, so setting it again
            // before Load is not needed here.
            xmlDocument.Load(xmlStream);

            return xmlDocument;
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal static void LoadXml(XmlDocument xmlDocument, string xmlValue)
        {
            xmlDocument.XmlResolver = null;    // prevent DTD path foolishness
            xmlDocument.LoadXml(xmlValue);
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal static void LoadXml(XmlDocument xmlDocument, Stream xmlStreamValue)
        {
            xmlDocument.XmlResolver = null;    // prevent DTD path foolishness
            xmlDocument.Load(xmlStreamValue);
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        [SuppressMessage("Aras.Rules", "ArasRule2:DoNotCreateXmlDocument")]
        internal static void SetInnerXml(XmlNode xmlNode, string xmlValue)
        {
            // XmlNode.InnerXml property is rather limited and does not allow complete "atomization" of content
            // we have to implement our own logic of it
            XmlDocument srcDoc = new XmlDocument()
            {
                XmlResolver = null,
                PreserveWhitespace = xmlNode.OwnerDocument.PreserveWhitespace
            };

            // pass through XML processing to guarantee XML validity and make PARSER to undestand <CDATA[]] > pasted as '
            srcDoc.LoadXml("<outer>" + xmlValue + "</outer>");

            // The new content is parsed before the node is cleared, so malformed input throws with
            // the original content still in place.
            while (xmlNode.FirstChild != null)    // clear-up of the source node's children
            {
                xmlNode.RemoveChild(xmlNode.FirstChild);
            }

            foreach (XmlNode child in srcDoc.DocumentElement.ChildNodes)
            {
                // copy/import each child from our temporary XmlDocument to the original node being modified
                xmlNode.AppendChild(xmlNode.OwnerDocument.ImportNode(child, true /*deep*/));
            }
        }
    }

}
