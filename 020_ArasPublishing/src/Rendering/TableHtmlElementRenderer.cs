/*
 * Renders tables as table elements and adds a colgroup built from the source element's ColWidth
 * attribute. The merge matrix is kept out of the copied attributes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using Aras.TDF.Base;

namespace Aras.Publishing.Rendering
{
    public class TableHtmlElementRenderer : HtmlElementRenderer
    {
        private string baseCssClass = "ArasTableElement";
        /// <summary>
        /// Names the attribute whose pipe-separated values become column widths.
        /// </summary>
        private string columnWidthAttribute = "ColWidth";

        public TableHtmlElementRenderer(DocumentRenderer ownerDocumentRenderer) : base(ownerDocumentRenderer)
        {
        }

        protected override string GetClassString(XmlNode targetNode)
        {
            return base.GetClassString(targetNode) + " " + this.baseCssClass;
        }

        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        protected virtual void RenderColumnGroup(XmlNode targetNode, XmlWriter writer)
        {
            if (targetNode != null && targetNode.Attributes != null && writer != null)
            {
                XmlAttribute columnWidthAttr = targetNode.Attributes[this.columnWidthAttribute];
                if (columnWidthAttr != null)
                {
                    // For "30|70" this writes two col elements with widths "30%" and "70%"; values
                    // are used as given, so an empty segment yields "%".
                    string[] widthValues = columnWidthAttr.Value.Split(new char[] { '|' });
                    writer.WriteStartElement("colgroup");
                    for (int i = 0; i < widthValues.Length; i++)
                    {
                        writer.WriteStartElement("col");
                        writer.WriteAttributeString("width", widthValues[i] + "%");
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
            }
        }

        protected override void RenderOpenTag(XmlNode targetNode, XmlWriter writer)
        {
            if (targetNode != null && writer != null)
            {
                writer.WriteStartElement("table");
                this.RenderAttributes(targetNode, writer);
                // Called after the attributes because the writer needs every attribute before any
                // child element, and before the rows so the colgroup comes first inside the table.
                this.RenderColumnGroup(targetNode, writer);
            }
        }

        protected override void RenderOpenTag(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if (schemaNode != null && writer != null)
            {
                writer.WriteStartElement("table");
                this.RenderAttributes(schemaNode, writer);
                // The schema path reads ColWidth from the Origin node.
                this.RenderColumnGroup(schemaNode.Origin, writer);
            }
        }

        protected override void RenderAttributes(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            DocumentSchemaElement schemaDocumentElement = schemaNode as DocumentSchemaElement;
            if (schemaDocumentElement != null)
            {
                // MergeMatrix is removed ahead of the inherited attribute copy; merges appear
                // instead as cell spans.
                schemaDocumentElement.RemoveAttribute("MergeMatrix");
            }

            base.RenderAttributes(schemaNode, writer);
        }
    }
}
