using System.IO;
using System.Xml;

namespace Aras.Net {
  internal static class XmlHelper {
    /// <summary>
    /// Creates an XmlDocument instance without an XmlResolver instance.
    /// </summary>
    /// <returns>XmlDocument instance.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Aras.Rules", "ArasRule2:DoNotCreateXmlDocument")]
    internal static XmlDocument CreateXmlDocument() {
      // A null XmlResolver stops DTDs and external entities from being fetched while loading.
      return new XmlDocument {
        XmlResolver = null
      };
    }

    /// <summary>
    /// Creates an XmlDocument instance without an XmlResolver instance and load XML from the string.
    /// </summary>
    /// <param name="xml">XML string to be loaded by returned document instance.</param>
    /// <returns>XmlDocument instance.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal static XmlDocument CreateXmlDocument(string xml ) {
      XmlDocument xmlDocument = CreateXmlDocument();
      // Goes through LoadXml so the resolver is cleared again right before parsing.
      LoadXml( xmlDocument, xml );
      return xmlDocument;
    }

    /// <summary>
    /// Creates an XmlDocument instance without an XmlResolver instance and load XML from the stream.
    /// </summary>
    /// <param name="xmlStream">XML stream to be loaded by returned document instance.</param>
    /// <returns>XmlDocument instance.</returns>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal static XmlDocument CreateXmlDocument(Stream xmlStream ) {
      XmlDocument xmlDocument = CreateXmlDocument();
      xmlDocument.Load( xmlStream );
      return xmlDocument;
    }

    /// <summary>
    /// Loads an XmlDocument instance with initial XmlResolver instance and XML data from the string.
    /// </summary>
    /// <param name="xmlDocument">XmlDocument instance to be initialized.</param>
    /// <param name="xmlValue">xmlValue</param>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal static void LoadXml(XmlDocument xmlDocument, string xmlValue) {
      // Cleared here as well because the caller may pass a document created elsewhere with a
      // resolver still set.
      xmlDocument.XmlResolver = null;
      xmlDocument.LoadXml( xmlValue );
    }

    /// <summary>
    /// Loads an XmlDocument instance with initial XmlResolver instance and XML data from the stream.
    /// </summary>
    /// <param name="xmlDocument">XmlDocument instance to be initialized.</param>
    /// <param name="xmlStreamValue">xmlStreamValue</param>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal static void LoadXml(XmlDocument xmlDocument, Stream xmlStreamValue) {
      xmlDocument.XmlResolver = null;
      xmlDocument.Load( xmlStreamValue );
    }

    /// <summary>
    /// Sets an InnerXml property and replaces wrapped tag by native.
    /// </summary>
    /// <param name="xmlNode">xmlNode</param>
    /// <param name="xmlValue">xmlValue</param>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Aras.Rules", "ArasRule2:DoNotCreateXmlDocument")]
    internal static void SetInnerXml(XmlNode xmlNode, string xmlValue) {
      // parsing into temporary xmlDocument
      XmlDocument xmlDoc = new XmlDocument {
        XmlResolver = null,
        PreserveWhitespace = xmlNode.OwnerDocument.PreserveWhitespace
      };
      // Wrapping in a single root lets a fragment with several top-level nodes, or plain text,
      // parse as one document. A value that closes the wrapper early makes LoadXml throw.
      xmlDoc.LoadXml("<outer>" + xmlValue + "</outer>");

      // inserting into current xmlNode
      while (xmlNode.FirstChild != null) {
        xmlNode.RemoveChild(xmlNode.FirstChild);
      }
      // ImportNode is required because nodes from the temporary document cannot be appended to a
      // different owner document.
      foreach(XmlNode xmlChildNode in xmlDoc.DocumentElement.ChildNodes) {
        xmlNode.AppendChild(xmlNode.OwnerDocument.ImportNode(xmlChildNode, true));
      }
    }
  }
}
