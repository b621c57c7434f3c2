/*
 * Renders PDF elements into a table cell. Each element goes into its own borderless cell, in a
 * one-column table that is kept as the first item of the outer cell's phrase. A child renderer is
 * a ParagraphRenderer over a new paragraph, which is rendered into this cell first. A target that
 * is not a PdfPCell makes Render throw NotSupportedException.
 */
using System;
using iTextSharp.text.pdf;
using iTextSharp.text;
using Teltera.Web.UI;

namespace Teltera.AdHoc
{
  internal class CellRenderer : ISectionRenderer 
  {
    #region ISectionRenderer Members
  
    private object           cell;
    private ISectionRenderer parent;

    #region ISectionRenderer Members

    public ISectionRenderer ParentRenderer
    {
        get { return parent; }
    }

    public ISectionRenderer CreateChildRenderer(Paragraph title)
    {
        Paragraph p = new Paragraph();
        p.Add(title);
        // A new paragraph holding the title is rendered into the cell, and the child renderer
        // wraps it.
        Render(p);
        return new ParagraphRenderer(p, this);
    }

    public void CloseChildRenderer(ISectionRenderer renderer)
    {
    }

    public void Render(IElement element)
    {
      // Only a PdfPCell target can receive content; any other kind passed to the constructor fails
      // on the first render.
      if (this.cell is PdfPCell)
      {
        PdfPCell outerCell = this.cell as PdfPCell;
        if(outerCell.Phrase == null)
        {
          outerCell.Phrase = new Phrase();
        }
        // The one-column table is created lazily on the first render. Later calls append rows to
        // it, so elements stack vertically in call order.
        if(outerCell.Phrase.Count == 0)
        {
          outerCell.Phrase.Add(new PdfPTable(1));
        }
        // Relies on the phrase's first item being the inner table created above.
        PdfPTable inner = (PdfPTable)outerCell.Phrase[0];
        PdfPCell cell;
        if (element is PdfPTable)
        {
          cell = new PdfPCell((PdfPTable)element);
        }
        else if (element is Image)
        {
          cell = new PdfPCell((Image)element);
        }
        else
        {
          cell = new PdfPCell();
          cell.AddElement(element);
        }
        // Zero border keeps the nested rows from drawing lines inside the outer cell.
        cell.Border = 0;
        inner.AddCell(cell);
      }
      else
      {
        throw new NotSupportedException();
      }
    }

    #endregion

    public CellRenderer(object cell, ISectionRenderer parent)
    {
      this.cell = cell;
      this.parent = parent;
    }

    #endregion
  }
}
