/*
 * Renders table cells as td elements and handles merged cells. Only the cell where a merge starts
 * is written, with colspan and rowspan from its merge size, and its content gathers the children
 * of every cell the merge covers. Cells covered by a merge but not its origin write nothing, which
 * keeps the HTML grid aligned with the spans.
 */
using System;
using System.Globalization;
using System.Xml;

using Aras.TDF.Base;

namespace Aras.Publishing.Rendering
{
    public class TableCellHtmlElementRenderer : HtmlElementRenderer
    {
        private string baseCssClass = "ArasTableCellElement";

        public TableCellHtmlElementRenderer(DocumentRenderer ownerDocumentRenderer)
            : base(ownerDocumentRenderer)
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
                writer.WriteStartElement("td");
                this.RenderAttributes(targetNode, writer);
            }
        }

        /// <summary>
        /// Nodes that are not TableCellDocumentElement render normally. A cell elsewhere in a
        /// merged block is skipped entirely, since the origin cell's spans already cover its
        /// position.
        /// </summary>
        public override void RenderElement(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            TableCellDocumentElement cellElement = schemaNode as TableCellDocumentElement;
            if (cellElement == null || cellElement.IsMergeOrigin())
            {
                base.RenderElement(schemaNode, writer);
            }
        }

        protected override void RenderOpenTag(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if (schemaNode != null && writer != null)
            {
                writer.WriteStartElement("td");
                this.RenderAttributes(schemaNode, writer);
            }
        }

        protected override void RenderAttributes(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            if (schemaNode != null && writer != null)
            {
                TableCellDocumentElement cellElement = schemaNode as TableCellDocumentElement;
                if (cellElement != null)
                {
                    // MergeInfo sizes count the extra cells beyond the origin, so Width 2 gives
                    // colspan 3; a size of 0 writes no attribute.
                    if (cellElement.MergeInfo.Width > 0)
                    {
                        writer.WriteAttributeString("colspan", (cellElement.MergeInfo.Width + 1).ToString(CultureInfo.InvariantCulture));
                    }

                    if (cellElement.MergeInfo.Height > 0)
                    {
                        writer.WriteAttributeString("rowspan", (cellElement.MergeInfo.Height + 1).ToString(CultureInfo.InvariantCulture));
                    }
                }

                base.RenderAttributes(schemaNode, writer);
            }
        }

        protected override void RenderChildsContent(DocumentSchemaNode schemaNode, XmlWriter writer)
        {
            TableCellDocumentElement cellElement = schemaNode as TableCellDocumentElement;
            if (cellElement != null && cellElement.Row != null)
            {
                TableRowDocumentElement rowElement = cellElement.Row;
                TableDocumentElement tableElement = rowElement.Table;
                // The merged block spans rows startRow..endRow and columns startColumn..endColumn
                // inclusive; for example, a cell at column 1, row 2 with Width 1 and Height 1
                // covers rows 2-3 and columns 1-2.
                int startColumn = cellElement.Index;
                int endColumn = startColumn + cellElement.MergeInfo.Width;
                int startRow = rowElement.Index;
                int endRow = startRow + cellElement.MergeInfo.Height;

                if (tableElement != null)
                {
                    // Children are gathered row by row, left to right, including the origin cell
                    // itself.
                    for (int i = startRow; i <= endRow; i++)
                    {
                        rowElement = tableElement.Rows[i];

                        for (int j = startColumn; j <= endColumn; j++)
                        {
                            TableCellDocumentElement targetCell = rowElement.Cells[j];
                            // The base method renders only that cell's own children, so the merge
                            // is not expanded again for each covered cell.
                            base.RenderChildsContent(targetCell, writer);
                        }
                    }
                }
                else
                {
                    // With no owning table only the current row is walked, so only Width is
                    // applied.
                    for (int j = startColumn; j <= endColumn; j++)
                    {
                        TableCellDocumentElement targetCell = rowElement.Cells[j];
                        base.RenderChildsContent(targetCell, writer);
                    }
                }
            }
            else
            {
                // Cells with no row, and non-cell nodes, just render their own children.
                base.RenderChildsContent(schemaNode, writer);
            }
        }
    }
}
