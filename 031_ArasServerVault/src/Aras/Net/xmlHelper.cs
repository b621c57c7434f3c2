/*
 * Creates and loads XmlDocument instances with the XmlResolver cleared, so external DTDs and
 * entities referenced by the markup are not fetched while parsing. The string and stream factories
 * both start from the parameterless factory and then parse the input. The LoadXml overloads clear
 * the resolver on a document the caller supplies before loading into it. SetInnerXml parses a
 * fragment in a scratch document and copies the resulting nodes into the target node's own
 * document.
 */
namespace Aras.Net
{
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Xml;

    internal static class XmlHelper
    {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Aras.Rules", "ArasRule2:DoNotCreateXmlDocument")]
        internal static XmlDocument CreateXmlDocument()
        {
            return new XmlDocument
                {
                    XmlResolver = null
                };
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal static XmlDocument CreateXmlDocument(string xml)
        {
            // This overload parses through LoadXml, which clears the resolver a second time; the
            // stream overload below calls Load directly and relies on the factory's setting.
            XmlDocument xmlDoc = CreateXmlDocument();
            LoadXml(xmlDoc, xml);
            return xmlDoc;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal static XmlDocument CreateXmlDocument(Stream xmlStream)
        {
            XmlDocument xmlDoc = CreateXmlDocument();
            xmlDoc.Load(xmlStream);
            return xmlDoc;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal static void LoadXml(XmlDocument xmlDocument, string xmlValue)
        {
            // The resolver is cleared on every call because the caller's document may have been
            // created elsewhere with a resolver set.
            xmlDocument.XmlResolver = null;
            xmlDocument.LoadXml(xmlValue);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal static void LoadXml(XmlDocument xmlDocument, Stream xmlStreamValue)
        {
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(xmlStreamValue);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Aras.Rules", "ArasRule2:DoNotCreateXmlDocument")]
        internal static void SetInnerXml(XmlNode xmlNode, string xmlValue)
        {
            var xmlDoc = new XmlDocument
            {
                XmlResolver = null,
                PreserveWhitespace = xmlNode.OwnerDocument.PreserveWhitespace
            };

            // Wrapping the value in one root element lets a fragment with several top-level nodes
            // or bare text parse, e.g. "a<b/>" yields a text node and an element; malformed input
            // throws XmlException here, before the target is touched.
            xmlDoc.LoadXml("<outer>" + xmlValue + "</outer>");

            // Existing children are removed before the parsed nodes are imported, so the content
            // is replaced, not appended; the node's attributes stay.
            while (xmlNode.FirstChild != null)
            {
                xmlNode.RemoveChild(xmlNode.FirstChild);
            }
            foreach (XmlNode currentNode in xmlDoc.DocumentElement.ChildNodes)
            {
                // ImportNode makes a deep copy owned by the target's document, since nodes from
                // the scratch document cannot be appended directly.
                xmlNode.AppendChild(xmlNode.OwnerDocument.ImportNode(currentNode, true));
            }
        }
    }
}
