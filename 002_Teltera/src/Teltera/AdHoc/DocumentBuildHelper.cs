/*
 * Walks a DocumentNode tree into a PDF target through a current renderer that moves down to a
 * child on each titled node and back up through ParentRenderer when that node ends, so start and
 * end calls must pair up.
 */
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Teltera.AdHoc
{
  internal class DocumentBuildHelper
  {
    private bool createSubSections;

    private ISectionRenderer currentRenderer;

    public void Add(IElement o)
    {
      this.currentRenderer.Render(o);
    }

    /// <summary>
    /// Depth-first: a title opens a subsection and any PdfElement on that node is then ignored;
    /// children that are neither nodes nor chunks are skipped.
    /// </summary>
    public void AddSection(DocumentNode documentNode)
    {
      if (documentNode.Title != null)
      {
        this.StartSubsection(documentNode.Title);
      }
      else if(documentNode.PdfElement != null)
      {
        this.Add(documentNode.PdfElement);
      }
      foreach (object o in documentNode.Childs)
      {
        if (o is DocumentNode)
        {
          this.AddSection((DocumentNode)o);
        }
        else if (o is iTextSharp.text.Chunk)
        {
          this.Add((iTextSharp.text.Chunk)o);
        }
      }
      if (documentNode.Title != null)
      {
        this.EndSubsection();
      }
    }

    public void StartSubsection(Paragraph title)
    {
      // With subsections off the title is added inline and EndSubsection does nothing, so pairing
      // still holds.
      if (!this.createSubSections)
      {
        this.Add(title);
        return;
      }
      this.currentRenderer = this.currentRenderer.CreateChildRenderer(title);
    }

    public void EndSubsection()
    {
      if (!this.createSubSections)
      {
        return;
      }
      // The root renderer has no parent, so an extra end call at the top is ignored.
      if (this.currentRenderer.ParentRenderer != null)
      {
        this.currentRenderer.ParentRenderer.CloseChildRenderer(this.currentRenderer);
        this.currentRenderer = this.currentRenderer.ParentRenderer;
      }
    }

    public DocumentBuildHelper(Document document, bool createSubSections, PdfPCell cell)
    {
      this.createSubSections = createSubSections;
      // Cell output never nests: subsections are forced off and the document argument goes unused.
      if (cell != null)
      {
        this.createSubSections = false;
        this.currentRenderer = new CellRenderer(cell, null);
        return;
      }
      this.currentRenderer = new DocumentRenderer(document);
    }
  }
}
