/*
 * Renders list elements as ul instead of div, adding a list class to the inherited classes; the
 * items inside come from their own renderers through the inherited child recursion.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using Aras.TDF.Base;

namespace Aras.Publishing.Rendering
{
    public class ListHtmlElementRenderer : HtmlElementRenderer
    {
        private string baseCssClass = "ArasListElement";

        public ListHtmlElementRenderer(DocumentRenderer ownerDocumentRenderer) : base(ownerDocumentRenderer)
        {
        }

        protected override string GetClassString(XmlNode targetNode)
        {
            return base.GetClassString(targetNode) + " " + this.baseCssClass;
        }

        protected override void RenderOpenTag(XmlNode targetNode, XmlWriter writer)
        {
            if (targetNode != null && writer != null)
            {
                writer.WriteStartElement("ul");
                this.RenderAttributes(targetNode, writer);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        protected override void RenderCloseTag(XmlNode targetNode, XmlWriter writer)
        {
            if (targetNode != null && writer != null && targetNode.NodeType == XmlNodeType.Element)
            {
                // Unlike the base div, this uses WriteEndElement, so a list with no items may be
                // written as a self-closed ul.
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// The schema path also opens ul, with attributes taken from the node's Origin.
        /// </summary>
        protected override void RenderOpenTag(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if (schemaNode != null && writer != null)
            {
                writer.WriteStartElement("ul");
                this.RenderAttributes(schemaNode, writer);
            }
        }
    }
}
