using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Xml;

namespace Aras.Net
{
    /// <summary>
    /// Helpers that load XML with XmlResolver set to null, so external entities and DTD references
    /// are not fetched during loading.
    /// </summary>
    internal static class XmlHelper
    {
        #region CreateXmlDocument

        /// <summary>
        /// Creates an
        /// <see cref="XmlDocument"/>
        /// </summary>
        /// <exception cref="ArgumentException"> reraise from XmlDocument.XmlResolver = null</exception>
        /// <exception cref="InvalidOperationException">reraise from XmlDocument.XmlResolver = null</exception>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        [SuppressMessage("Aras.Rules", "ArasRule2:DoNotCreateXmlDocument")]
        internal static XmlDocument CreateXmlDocument()
        {
            // With no resolver, loading never fetches external resources.
            return new XmlDocument
            {
                XmlResolver = null
            };
        }

        /// <summary>
        /// Creates an
        /// <see cref="XmlDocument"/>
        /// </summary>
        /// <param name="xml"> xml string</param>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal static XmlDocument CreateXmlDocument(string xml)
        {
            // This throws XmlException for malformed text, as XmlDocument.LoadXml does.
            XmlDocument doc = CreateXmlDocument();
            LoadXml(doc, xml);
            return doc;
        }

        /// <summary>
        /// Creates an
        /// <see cref="XmlDocument"/>
        /// </summary>
        /// <param name="xmlStream"> xml stream</param>
        /// <exception cref="XmlException"> reraise from XmlDocument.Load</exception>
        /// <exception cref="URIFormatException"> reraise from XmlDocument.Load</exception>
        /// <exception cref="XmlSchemaValidationException"> reraise from XmlDocument.Load</exception>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal static XmlDocument CreateXmlDocument(Stream xmlStream)
        {
            // The stream is read from its current position and is left open for the caller to
            // dispose.
            XmlDocument doc = CreateXmlDocument();
            doc.Load(xmlStream);
            return doc;
        }

        #endregion CreateXmlDocument

        /// <summary>
        /// Loads the XML.
        /// </summary>
        /// <param name="xmlDocument"> xml document</param>
        /// <param name="xmlValue">     The value.</param>
        /// <exception cref="ArgumentException">
        ///     <para>reraise from XmlDocument.XmlResolver = null</para>
        ///     ;
        ///     <para>reraise from XmlDocument.LoadXml </para>
        /// </exception>
        /// <exception cref="InvalidOperationException">
        ///     <para>reraise from XmlDocument.XmlResolver = null</para>
        /// </exception>
        /// <exception cref="XmlException"> reraise from XmlDocument.LoadXml</exception>
        /// <exception cref="ArgumentNullException"> reraise from XmlDocument.LoadXml</exception>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal static void LoadXml(XmlDocument xmlDocument, string xmlValue)
        {
            // The resolver is reset here too, so documents not created through CreateXmlDocument
            // are also loaded without one.
            xmlDocument.XmlResolver = null;
            xmlDocument.LoadXml(xmlValue);
        }

        /// <summary>
        /// Loads the XML.
        /// </summary>
        /// <param name="xmlDocument">  xml document</param>
        /// <param name="xmlStreamValue">    The value.</param>
        /// <exception cref="ArgumentException">
        ///     <para>reraise from XmlDocument.XmlResolver = null</para>
        ///     ;
        ///     <para>reraise from XmlDocument.Load</para>
        /// </exception>
        /// <exception cref="InvalidOperationException">
        ///     <para>reraise from XmlDocument.XmlResolver = null</para>
        /// </exception>
        /// <exception cref="XmlException"> reraise from XmlDocument.Load</exception>
        /// <exception cref="URIFormatException"> reraise from XmlDocument.Load</exception>
        /// <exception cref="XmlSchemaValidationException"> reraise from XmlDocument.Load</exception>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal static void LoadXml(XmlDocument xmlDocument, Stream xmlStreamValue)
        {
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(xmlStreamValue);
        }


        /// <summary>
        /// Sets the inner XML.
        /// </summary>
        /// <param name="xmlNode">  Type: <see cref="XmlNode"/></param>
        /// <param name="xmlValue"> The value.</param>
        /// <exception cref="ArgumentException">
        ///     <para>reraise from XmlDocument.XmlResolver = null</para>
        ///     ;
        ///     <para>reraise from XmlDocument.LoadXml </para>
        /// </exception>
        /// <exception cref="InvalidOperationException">
        ///     <para>reraise from XmlDocument.XmlResolver = null</para>
        /// </exception>
        /// <exception cref="XmlException"> reraise from XmlDocument.LoadXml</exception>
        /// <exception cref="ArgumentNullException"> reraise from XmlDocument.LoadXml</exception>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        [SuppressMessage("Aras.Rules", "ArasRule2:DoNotCreateXmlDocument")]
        internal static void SetInnerXml(XmlNode xmlNode, string xmlValue)
        {
            // The fragment takes its whitespace setting from the target's document, so whitespace
            // survives or is dropped the same way in both.
            XmlDocument frag = new XmlDocument
            {
                XmlResolver = null,
                PreserveWhitespace = (xmlNode.OwnerDocument).PreserveWhitespace
            };

            // The wrapper element lets text with several top-level nodes or plain text parse,
            // since a document needs one root. Input with unbalanced tags throws here, before the
            // node is touched.
            frag.LoadXml("<outer>" + xmlValue + "</outer>");

            // Existing content is cleared only after parsing succeeds, so bad input leaves the
            // node unchanged. The node's attributes stay.
            while (xmlNode.FirstChild != null)
            {
                xmlNode.RemoveChild(xmlNode.FirstChild);
            }

            // Nodes are imported into the target's document, since nodes from another document
            // cannot be appended directly; the deep import copies whole subtrees.
            foreach (XmlNode node in frag.DocumentElement.ChildNodes)
            {
                xmlNode.AppendChild(xmlNode.OwnerDocument.ImportNode(node, true));
            }
        }
    }
}
