/*
 * Renders an item element as a bare XML element named after the source element's local name. Inner
 * and child content are suppressed on the XmlNode path, and inner content is suppressed for
 * ItemDocumentElement schema nodes.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml;
using Aras.TDF.Base;


namespace Aras.Publishing.Rendering
{
    public class ItemXmlElementRenderer : XmlElementRenderer
    {
        public ItemXmlElementRenderer(DocumentRenderer ownerDocumentRenderer)
            : base(ownerDocumentRenderer)
        {
        }

        protected override string RenderOpenTag(XmlNode targetNode)
        {
            if (targetNode == null || targetNode.NodeType != XmlNodeType.Element)
            {
                return string.Empty;
            }

            // The string form writes no attributes: an element named part becomes "<part>", and
            // non-elements give an empty string.
            return string.Format(CultureInfo.InvariantCulture, "<{0}>", targetNode.LocalName);
        }

        protected override string RenderInnerContent(XmlNode targetNode)
        {
            return string.Empty;
        }

        [ExcludeFromCodeCoverage]
        protected override string RenderChildsContent(XmlNode targetNode)
        {
            return string.Empty;
        }

        protected override void RenderOpenTag(XmlNode targetNode, XmlWriter writer)
        {
            if (targetNode != null && writer != null)
            {
                // Only the local name is used, so any namespace prefix on the source element is
                // dropped.
                writer.WriteStartElement(targetNode.LocalName);
            }
        }

        protected override void RenderInnerContent(XmlNode targetNode, XmlWriter writer)
        {
        }

        [ExcludeFromCodeCoverage]
        protected override void RenderChildsContent(XmlNode targetNode, XmlWriter writer)
        {

        }

        protected override void RenderInnerContent(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            // Non-item schema nodes fall through to the base inner content.
            if (schemaNode != null && writer != null && !(schemaNode is ItemDocumentElement))
            {
                base.RenderInnerContent(schemaNode, writer);
            }
        }
    }
}
