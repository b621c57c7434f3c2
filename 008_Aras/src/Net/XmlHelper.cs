/*
 * Builds and fills XmlDocument instances with XmlResolver set to null, so external DTDs and
 * entities are not resolved while parsing. The string and stream overloads of CreateXmlDocument
 * start from the parameterless one. LoadXml clears the resolver on a caller's document before
 * parsing into it. SetInnerXml parses a fragment in a separate document and copies the result into
 * an existing node.
 */
using System.Xml;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace Aras.Net
{
    internal static class XmlHelper
    {
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        [SuppressMessage("Aras.Rules", "ArasRule2:DoNotCreateXmlDocument")]
        internal static XmlDocument CreateXmlDocument()
        {
            return new XmlDocument { XmlResolver = null };
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal static XmlDocument CreateXmlDocument(string xml)
        {
            XmlDocument result = XmlHelper.CreateXmlDocument();
            XmlHelper.LoadXml(result, xml);
            return result;
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal static XmlDocument CreateXmlDocument(Stream xmlStream)
        {
            XmlDocument result = XmlHelper.CreateXmlDocument();
            result.Load(xmlStream);
            return result;
        }


        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal static void LoadXml(XmlDocument xmlDocument, string xmlValue)
        {
            xmlDocument.XmlResolver = null;
            xmlDocument.LoadXml(xmlValue);
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal static void LoadXml(XmlDocument xmlDocument, Stream xmlStreamValue)
        {
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(xmlStreamValue);
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        [SuppressMessage("Aras.Rules", "ArasRule2:DoNotCreateXmlDocument")]
        internal static void SetInnerXml(XmlNode xmlNode, string xmlValue)
        {
            // PreserveWhitespace is copied so the fragment keeps or drops whitespace the same way
            // the target document does.
            XmlDocument document = new XmlDocument { XmlResolver = null, PreserveWhitespace = xmlNode.OwnerDocument.PreserveWhitespace };
            // The wrapper gives the fragment the single root that LoadXml requires, so "a<b/>"
            // becomes two child nodes: a text node and an element.
            document.LoadXml("<outer>" + xmlValue + "</outer>");
            // Old children are removed only after parsing succeeds, so malformed input throws and
            // leaves xmlNode unchanged.
            while (xmlNode.FirstChild != null)
            {
                xmlNode.RemoveChild(xmlNode.FirstChild);
            }

            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                // ImportNode deep-copies each node into the target's owner document, because a
                // node from another document cannot be appended directly.
                xmlNode.AppendChild(xmlNode.OwnerDocument.ImportNode(node, true));
            }
        }
    }
}
