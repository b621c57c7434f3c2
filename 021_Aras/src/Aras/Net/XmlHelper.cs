using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.XPath;

namespace Aras.Net
{
	/// <summary>
	/// Utility class that centralizes XML manipulation code
	/// </summary>
	internal static class XmlHelper
	{
		/// <summary>
		/// Creates a new instance of XmlDocument and prohibits external entities
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		[SuppressMessage("Aras.Rules", "ArasRule2:DoNotCreateXmlDocument")]
		internal static XmlDocument CreateXmlDocument()
		{
			return new XmlDocument()
			{
				XmlResolver = null
			};
		}

		/// <summary>
		/// Creates a new instance of XmlDocument with the Xml loaded with the given string xml and prohibits external entities
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal static XmlDocument CreateXmlDocument(string xml)
		{
			XmlDocument doc = CreateXmlDocument();
			LoadXml(doc, xml);
			return doc;
		}

		/// <summary>
		/// Creates a new instance of XmlDocument with the Xml loaded with the given steam and prohibits external entities
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal static XmlDocument CreateXmlDocument(Stream xmlStream)
		{
			// Sets no resolver again, relying on the one set by CreateXmlDocument().
			XmlDocument doc = CreateXmlDocument();
			doc.Load(xmlStream);
			return doc;
		}

		/// <summary>
		/// Sets the xml value in a Xml document prohibiting external entities
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal static void LoadXml(XmlDocument xmlDocument, string xmlValue)
		{
			// The resolver is cleared again because the document passed in may have been created
			// elsewhere.
			xmlDocument.XmlResolver = null;
			xmlDocument.LoadXml(xmlValue);
		}

		/// <summary>
		/// Loads the xml document with a given stream value and prohibits the use of external entities
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal static void LoadXml(XmlDocument xmlDocument, Stream xmlStreamValue)
		{
			xmlDocument.XmlResolver = null;
			xmlDocument.Load(xmlStreamValue);
		}

		/// <summary>
		/// Sets the inner xml value in a Xml element prohibiting external entities
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		[SuppressMessage("Aras.Rules", "ArasRule2:DoNotCreateXmlDocument")]
		internal static void SetInnerXml(XmlNode xmlNode, string xmlValue)
		{
			// Wrapping in an outer element lets a fragment with several roots or bare text parse.
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			// Copies the target's whitespace setting so imported text keeps the same spacing.
			doc.PreserveWhitespace = xmlNode.OwnerDocument.PreserveWhitespace;
			doc.LoadXml("<outer>" + xmlValue + "</outer>");
			// Only the node's children are removed; its attributes stay.
			while (xmlNode.FirstChild != null)
				xmlNode.RemoveChild(xmlNode.FirstChild);
			foreach (XmlNode n in doc.DocumentElement.ChildNodes)
				xmlNode.AppendChild(xmlNode.OwnerDocument.ImportNode(n, true));
		}
	}
}
