/*
 * Renders table rows as tr elements, adding a row class to the inherited classes; the cells inside
 * come from the cell renderer through the inherited child recursion.
 */
using System.Xml;
using Aras.TDF.Base;

namespace Aras.Publishing.Rendering
{
    public class TableRowHtmlElementRenderer : HtmlElementRenderer
    {
        private string baseCssClass = "ArasTableRowElement";

        public TableRowHtmlElementRenderer(DocumentRenderer ownerDocumentRenderer) : base(ownerDocumentRenderer)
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
                writer.WriteStartElement("tr");
                this.RenderAttributes(targetNode, writer);
            }
        }

        /// <summary>
        /// The schema path opens tr the same way, with attributes taken from the node's Origin.
        /// </summary>
        protected override void RenderOpenTag(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if (schemaNode != null && writer != null)
            {
                writer.WriteStartElement("tr");
                this.RenderAttributes(schemaNode, writer);
            }
        }
    }
}
