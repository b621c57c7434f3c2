/*
 * Renders list items as li elements. The class string adds an item class and, on the schema path,
 * a class derived from the owning list's type, so styles can differ per kind of list.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using Aras.TDF.Base;

namespace Aras.Publishing.Rendering
{
    public class ListItemHtmlElementRenderer : HtmlElementRenderer
    {
        private string baseCssClass = "ArasListItemElement";

        public ListItemHtmlElementRenderer(DocumentRenderer ownerDocumentRenderer) : base(ownerDocumentRenderer)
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
                writer.WriteStartElement("li");
                this.RenderAttributes(targetNode, writer);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        protected override void RenderCloseTag(XmlNode targetNode, XmlWriter writer)
        {
            if (targetNode != null && writer != null && targetNode.NodeType == XmlNodeType.Element)
            {
                // WriteEndElement may self-close an li that has no content.
                writer.WriteEndElement();
            }
        }

        protected override string GetClassString(DocumentSchemaNode schemaNode)
        {
            if (schemaNode == null)
            {
                return string.Empty;
            }

            // Uses the XmlNode overload for the base classes and then appends the list-type class;
            // for example, an element named item with no owning list gets "item ArasXmlElement
            // ArasListItemElement defaultListItem".
            return this.GetClassString(schemaNode.Origin) + " " + GetListItemType(schemaNode);
        }

        /// <summary>
        /// Takes the ListType of the item's List, or "default" when the node is not a
        /// ListItemDocumentElement or has no List, and appends "ListItem".
        /// </summary>
        protected static string GetListItemType(DocumentSchemaNode schemaNode)
        {
            ListItemDocumentElement schemaListItemElement = schemaNode as ListItemDocumentElement;
            return (schemaListItemElement != null && schemaListItemElement.List != null ? schemaListItemElement.List.ListType : "default") + "ListItem";
        }

        protected override void RenderOpenTag(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if (schemaNode != null && writer != null)
            {
                writer.WriteStartElement("li");
                this.RenderAttributes(schemaNode, writer);
            }
        }
    }
}
