/*
 * Renders an item reference as a div with an extra item class while suppressing its inner content:
 * the XmlNode path writes neither inner nor child content, and the schema path skips inner content
 * when the node is an ItemDocumentElement.
 */
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using Aras.TDF.Base;

namespace Aras.Publishing.Rendering
{
    public class ItemHtmlElementRenderer : HtmlElementRenderer
    {
        private string baseCssClass = "ArasItemElement";

        public ItemHtmlElementRenderer(DocumentRenderer ownerDocumentRenderer) : base(ownerDocumentRenderer)
        {
        }
        protected override string GetClassString(XmlNode targetNode)
        {
            return base.GetClassString(targetNode) + " " + this.baseCssClass;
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

        protected override void RenderInnerContent(XmlNode targetNode, XmlWriter writer)
        {
        }

        protected override void RenderInnerContent(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            // Other schema node types still get the base inner content, so only item elements are
            // rendered empty.
            if (schemaNode != null && writer != null && !(schemaNode is ItemDocumentElement))
            {
                base.RenderInnerContent(schemaNode, writer);
            }
        }
    }
}
