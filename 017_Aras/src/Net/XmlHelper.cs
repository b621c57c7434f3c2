/*
 * Creates and fills XmlDocument instances with the XmlResolver cleared, so parsing strings or
 * streams does not resolve external DTDs or entities. The string and stream factories start from
 * the parameterless factory and then load. LoadXml clears the resolver on a document the caller
 * supplies before loading into it. SetInnerXml parses a markup fragment into a scratch document
 * and copies its nodes into a node of another document.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace Aras.Net
{
    internal static class XmlHelper
    {
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        [SuppressMessage("Aras.Rules", "ArasRule2:DoNotCreateXmlDocument")]
        internal static XmlDocument CreateXmlDocument()
        {
            return new XmlDocument
            {
                XmlResolver = null
            };
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal static XmlDocument CreateXmlDocument(string xml)
        {
            XmlDocument xmlDocument = CreateXmlDocument();
            LoadXml(xmlDocument, xml);
            return xmlDocument;
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal static XmlDocument CreateXmlDocument(Stream xmlStream)
        {
            XmlDocument xmlDocument = CreateXmlDocument();
#pragma warning disable 0618
            xmlDocument.Load(xmlStream);
#pragma warning restore 0618
            return xmlDocument;
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal static void LoadXml(XmlDocument xmlDocument, string xmlValue)
        {
            // This replaces any resolver the caller's document had, and it is set before loading
            // so that it applies to this parse.
            xmlDocument.XmlResolver = null;

#pragma warning disable 0618
            xmlDocument.LoadXml(xmlValue);
#pragma warning restore 0618
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal static void LoadXml(XmlDocument xmlDocument, Stream xmlStreamValue)
        {
            xmlDocument.XmlResolver = null;
#pragma warning disable 0618
            xmlDocument.Load(xmlStreamValue);
#pragma warning restore 0618
        }


        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        [SuppressMessage("Aras.Rules", "ArasRule2:DoNotCreateXmlDocument")]
        internal static void SetInnerXml(XmlNode xmlNode, string xmlValue)
        {
            // The fragment is parsed separately and takes the target's whitespace setting, so
            // whitespace between elements is kept or dropped the same way.
            var xmlDocument = new XmlDocument()
            {
                XmlResolver = null,
                PreserveWhitespace = xmlNode.OwnerDocument.PreserveWhitespace
            };
#pragma warning disable 0618
            // The wrapper lets fragments with several top-level nodes or bare text parse. For
            // example, "a<b/>" gives two children, text "a" and element b, and the wrapper itself
            // is never copied.
            xmlDocument.LoadXml("<outer>" + xmlValue + "</outer>");
#pragma warning restore 0618
            // All existing children of the target are removed before the new content is added;
            // its attributes stay.
            while (xmlNode.FirstChild != null)
            {
                xmlNode.RemoveChild(xmlNode.FirstChild);
            }
            foreach (XmlNode childNode in xmlDocument.DocumentElement.ChildNodes)
            {   // Use '.OwnerDocument.ImportNode()' to transfer nodes between documents
                // ImportNode makes a deep copy owned by the target's document, so the scratch
                // document's child list is unchanged while it is being iterated.
                xmlNode.AppendChild(xmlNode.OwnerDocument.ImportNode(childNode, true));
            }
        }
    }
}
