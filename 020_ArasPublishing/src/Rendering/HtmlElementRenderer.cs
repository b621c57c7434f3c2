/*
 * Renders XML documentation elements as HTML: each element becomes a div whose class lists the
 * element's local name plus a shared base class, followed by its other attributes, and its
 * children are rendered by renderers looked up on the owning DocumentRenderer. There are two
 * parallel paths, one walking raw XmlNode trees and one walking DocumentSchemaNode trees. The
 * schema path reuses the XmlNode class logic through each schema node's Origin. PreprocessElement
 * runs before rendering and rewrites linkTarget into id, so that value ends up as the div's HTML
 * id.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml;

using Aras.TDF.Base;

namespace Aras.Publishing.Rendering
{
    public class HtmlElementRenderer : XmlElementRenderer
    {
        /// <summary>
        /// CSS class appended after the element name. Derived renderers declare their own private
        /// field, so only this class's GetClassString reads this one.
        /// </summary>
        private string baseCssClass = "ArasXmlElement";

        public HtmlElementRenderer(DocumentRenderer ownerDocumentRenderer) : base(ownerDocumentRenderer)
        {
        }

        /// <summary>
        /// Builds the class attribute as the local name plus the base class; for example, a section
        /// element gives "section ArasXmlElement". A null node yields an empty string.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        protected virtual string GetClassString(XmlNode targetNode)
        {
            if (targetNode == null)
            {
                return string.Empty;
            }

            return targetNode.LocalName + " " + this.baseCssClass;
        }

        /// <summary>
        /// Runs the base preprocessing first, then renames a linkTarget attribute to id. Append on
        /// an XmlAttributeCollection replaces any existing attribute of the same name, so an
        /// earlier id is overwritten and the new one sits at the end of the attribute list.
        /// </summary>
        protected override void PreprocessElement(XmlNode targetNode)
        {
            if (targetNode != null)
            {
                base.PreprocessElement(targetNode);

                // Attributes is null for non-element nodes, hence the guard before the lookup.
                XmlAttribute linkTargetAttribute = targetNode.Attributes != null ? targetNode.Attributes["linkTarget"] : null;
                if (linkTargetAttribute != null)
                {
                    XmlAttribute idAttribute = targetNode.OwnerDocument.CreateAttribute("id");
                    idAttribute.Value = linkTargetAttribute.Value;

                    targetNode.Attributes.Remove(linkTargetAttribute);
                    targetNode.Attributes.Append(idAttribute);
                }
            }
        }

        /// <summary>
        /// Every XML element becomes a div regardless of its name, and other node types write
        /// nothing. Attributes must follow WriteStartElement before any content, or XmlWriter
        /// throws.
        /// </summary>
        protected override void RenderOpenTag(XmlNode targetNode, XmlWriter writer)
        {
            if (targetNode != null && writer != null && targetNode.NodeType == XmlNodeType.Element)
            {
                writer.WriteStartElement("div");
                this.RenderAttributes(targetNode, writer);
            }
        }

        protected override void RenderAttributes(XmlNode targetNode, XmlWriter writer)
        {
            if (targetNode != null && writer != null && targetNode.NodeType == XmlNodeType.Element)
            {
                // The class attribute is written first. The loop then copies each source attribute
                // except those the utility reports as default-namespace attributes.
                writer.WriteAttributeString("class", this.GetClassString(targetNode));

                foreach (XmlAttribute attribute in targetNode.Attributes)
                {
                    if (!DocumentationUtilities.IsDefaultNamespaceAttribute(attribute, this.documentRenderer.NamespaceManager))
                    {
                        // Prefixed attributes are written with their namespace URI so the writer
                        // keeps the prefix bound; unprefixed ones are written by name only.
                        if (!string.IsNullOrEmpty(attribute.Prefix))
                        {
                            writer.WriteAttributeString(attribute.Prefix, attribute.LocalName, attribute.NamespaceURI, attribute.Value);
                        }
                        else
                        {
                            writer.WriteAttributeString(attribute.Name, attribute.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only element and text children are rendered; comments, processing instructions and other
        /// node kinds are dropped. Each child goes to whatever renderer the DocumentRenderer picks
        /// for it, and a child whose renderer is not an HtmlElementRenderer produces no output.
        /// </summary>
        protected override void RenderChildsContent(XmlNode targetNode, XmlWriter writer)
        {
            if (targetNode != null && targetNode.HasChildNodes)
            {
                foreach (XmlNode childNode in targetNode.ChildNodes)
                {
                    if (childNode.NodeType == XmlNodeType.Element || childNode.NodeType == XmlNodeType.Text)
                    {
                        HtmlElementRenderer childElementRenderer =
                            this.documentRenderer.GetElementRenderer(childNode) as HtmlElementRenderer;
                        if (childElementRenderer != null)
                        {
                            childElementRenderer.RenderElement(childNode, writer);
                        }
                    }
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        protected override void RenderCloseTag(XmlNode targetNode, XmlWriter writer)
        {
            if (targetNode != null && writer != null && targetNode.NodeType == XmlNodeType.Element)
            {
                // WriteFullEndElement forces a closing div tag even for an empty element, since
                // HTML parsers do not treat a self-closing div as closed.
                writer.WriteFullEndElement();
            }
        }

        /// <summary>
        /// Schema nodes take their class from the XML node they came from, so both rendering paths
        /// produce the same class string.
        /// </summary>
        protected virtual string GetClassString(DocumentSchemaNode schemaNode)
        {
            if (schemaNode == null)
            {
                return string.Empty;
            }

            return this.GetClassString(schemaNode.Origin);
        }

        protected override void RenderOpenTag(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if (schemaNode != null && writer != null)
            {
                writer.WriteStartElement("div");
                this.RenderAttributes(schemaNode, writer);
            }
        }

        protected override void RenderAttributes(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if (schemaNode != null && writer != null)
            {
                writer.WriteAttributeString("class", this.GetClassString(schemaNode));

                // Attributes are read from the schema node's Origin XML element, not from the
                // schema node itself.
                XmlNode originNode = schemaNode.Origin;
                foreach (XmlAttribute attribute in originNode.Attributes)
                {
                    if (!DocumentationUtilities.IsDefaultNamespaceAttribute(attribute, this.documentRenderer.NamespaceManager))
                    {
                        if (!string.IsNullOrEmpty(attribute.Prefix))
                        {
                            writer.WriteAttributeString(attribute.Prefix, attribute.LocalName, attribute.NamespaceURI, attribute.Value);
                        }
                        else
                        {
                            writer.WriteAttributeString(attribute.Name, attribute.Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks the schema tree's Childs rather than the XML children, so the schema model decides
        /// which nodes appear. No node-type filter is applied on this path.
        /// </summary>
        protected override void RenderChildsContent(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if (schemaNode != null && writer != null && schemaNode.Childs.Count > 0)
            {
                foreach (DocumentSchemaNode childNode in schemaNode.Childs)
                {
                    HtmlElementRenderer childElementRenderer = this.documentRenderer.GetElementRenderer(childNode) as HtmlElementRenderer;
                    if (childElementRenderer != null)
                    {
                        childElementRenderer.RenderElement(childNode, writer);
                    }
                }
            }
        }
    }
}
