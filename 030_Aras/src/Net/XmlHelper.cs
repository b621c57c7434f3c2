/*
 * Builds and loads XmlDocument instances with XmlResolver set to null, so external DTDs and
 * entities named in the input are not fetched. It also replaces a node's children from a markup
 * fragment. The string and stream overloads share one creation path, and SetInnerXml parses the
 * fragment in a scratch document before importing it.
 */
#pragma warning disable 1591

namespace Aras.Net
{
	using System.IO;
	using System.Xml;
	using System.Xml.Xsl;

	/// <summary>
	/// Xml helper.
	/// </summary>
	internal static class XmlHelper
	{
		#region Utils

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Aras.Rules", "ArasRule2:DoNotCreateXmlDocument")]
		internal static XmlDocument CreateXmlDocument()
		{
			// With XmlResolver null from construction, every later load through this document
			// leaves external references unresolved.
			return new XmlDocument { XmlResolver = null };
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal static XmlDocument CreateXmlDocument(string xml)
		{
			var doc = CreateXmlDocument();
			LoadXml(doc, xml);
			return doc;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal static XmlDocument CreateXmlDocument(Stream xmlStream)
		{
			var doc = CreateXmlDocument();
			doc.Load(xmlStream);
			return doc;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal static void LoadXml(XmlDocument xmlDocument, string xmlValue)
		{
			// Reset here because the caller may pass a document created elsewhere whose resolver
			// is still set.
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
			XmlDocument xmlElementNode = new XmlDocument();
			xmlElementNode.XmlResolver = null;
			xmlElementNode.PreserveWhitespace = xmlNode.OwnerDocument.PreserveWhitespace;
			// Wrapping in <outer> lets a fragment with several top-level nodes or bare text parse
			// as one document; for "<a/>x<b/>" the wrapper gets three children. Parsing comes
			// before the removal loop, so malformed input throws while the target node is still
			// unchanged.
			xmlElementNode.LoadXml("<outer>" + xmlValue + "</outer>");

			while (xmlNode.FirstChild != null)
			{
				xmlNode.RemoveChild(xmlNode.FirstChild);
			}
			foreach (XmlNode childNode in xmlElementNode.DocumentElement.ChildNodes)
			{
				// ImportNode makes deep copies owned by the target's document, since nodes of the
				// scratch document cannot be appended directly.
				xmlNode.AppendChild(xmlNode.OwnerDocument.ImportNode(childNode, true));   
			}
        }
		#endregion
	}
}
