/*
 * Renders string elements as inline HTML: a span normally, or an a element with an href when the
 * element is marked as a link. The class string extends the base one with string and link classes.
 * The url attribute becomes href and is removed before the base attribute copy runs, and only the
 * element's own text is emitted. As in the base class, an XmlNode path and a DocumentSchemaNode
 * path run side by side, the latter using StringDocumentElement's IsLink, Text and attribute
 * methods.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Xml;

using Aras.TDF.Base;

namespace Aras.Publishing.Rendering
{
    public class StringHtmlElementRenderer : HtmlElementRenderer
    {
        /// <summary>
        /// Separate from the base class's private field of the same name, so both class names end
        /// up in the class attribute.
        /// </summary>
        private string baseCssClass = "ArasStringElement";
        private string baseLinkCssClass = "ArasLinkElement";

        public StringHtmlElementRenderer(DocumentRenderer ownerDocumentRenderer) : base(ownerDocumentRenderer)
        {
        }

        /// <summary>
        /// A node counts as a link whenever it has a link attribute at all; the attribute's value
        /// is not inspected.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        protected static bool IsLinkNode(XmlNode targetNode)
        {
            return targetNode != null && targetNode.Attributes["link"] != null;
        }

        /// <summary>
        /// Appends to the base string. For example, a term element with a link attribute yields
        /// "term ArasXmlElement ArasStringElement ArasLinkElement", while a null node yields "
        /// ArasStringElement".
        /// </summary>
        protected override string GetClassString(XmlNode targetNode)
        {
            StringBuilder classBuilder = new StringBuilder();
            classBuilder.Append(base.GetClassString(targetNode)).Append(" ").Append(this.baseCssClass);

            if (IsLinkNode(targetNode))
            {
                classBuilder.Append(" ").Append(this.baseLinkCssClass);
            }

            return classBuilder.ToString();
        }

        /// <summary>
        /// Unlike the base override, this does not check that the node is an element before writing
        /// the tag.
        /// </summary>
        protected override void RenderOpenTag(XmlNode targetNode, XmlWriter writer)
        {
            if (targetNode != null && writer != null)
            {
                writer.WriteStartElement(IsLinkNode(targetNode) ? "a" : "span");
                this.RenderAttributes(targetNode, writer);
            }
        }

        protected override void RenderAttributes(XmlNode targetNode, XmlWriter writer)
        {
            if (targetNode != null && writer != null)
            {
                // url is written as href and then removed from the source node, so the base loop
                // does not copy it again as a plain attribute. The node stays changed after
                // rendering.
                if (IsLinkNode(targetNode))
                {
                    XmlAttribute urlAttr = targetNode.Attributes["url"];
                    if (urlAttr != null)
                    {
                        writer.WriteAttributeString("href", urlAttr.Value);
                        targetNode.Attributes.Remove(urlAttr);
                    }
                }

                base.RenderAttributes(targetNode, writer);
            }
        }

        /// <summary>
        /// Left empty so this step writes nothing; text comes only from RenderChildsContent.
        /// </summary>
        protected override void RenderInnerContent(XmlNode targetNode, XmlWriter writer)
        {
        }

        /// <summary>
        /// Only direct text children are written, escaped by WriteString. Child elements and any
        /// text inside them are not rendered.
        /// </summary>
        protected override void RenderChildsContent(XmlNode targetNode, XmlWriter writer)
        {
            if (targetNode != null && writer != null && targetNode.HasChildNodes)
            {
                foreach (XmlNode childNode in targetNode.ChildNodes)
                {
                    if (childNode.NodeType == XmlNodeType.Text)
                    {
                        writer.WriteString(childNode.Value);
                    }
                }
            }
        }

        protected override void RenderOpenTag(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if (schemaNode != null && writer != null)
            {
                StringDocumentElement schemaStringElement = schemaNode as StringDocumentElement;
                if (schemaStringElement != null)
                {
                    writer.WriteStartElement(schemaStringElement.IsLink ? "a" : "span");
                    this.RenderAttributes(schemaStringElement, writer);
                }
                else
                {
                    // Schema nodes that are not string elements fall back to the XmlNode path
                    // through their Origin, where link status comes from the link attribute.
                    this.RenderOpenTag(schemaNode.Origin, writer);
                }
            }
        }

        protected override void RenderAttributes(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if (schemaNode != null && writer != null)
            {
                StringDocumentElement schemaStringElement = schemaNode as StringDocumentElement;
                if (schemaStringElement != null && schemaStringElement.IsLink)
                {
                    // href is written before base.RenderAttributes adds class. url and linktype
                    // are removed through RemoveAttribute before the base copies the remaining
                    // attributes.
                    writer.WriteAttributeString("href", schemaStringElement.GetAttribute("url"));
                    schemaStringElement.RemoveAttribute("url");
                    schemaStringElement.RemoveAttribute("linktype");
                }

                base.RenderAttributes(schemaNode, writer);
            }
        }

        /// <summary>
        /// Non-string schema nodes produce no content here; string elements write their Text
        /// property, escaped by WriteString.
        /// </summary>
        protected override void RenderChildsContent(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if (schemaNode != null && writer != null)
            {
                StringDocumentElement schemaStringElement = schemaNode as StringDocumentElement;
                if (schemaStringElement != null)
                {
                    writer.WriteString(schemaStringElement.Text);
                }
            }
        }
    }
}
