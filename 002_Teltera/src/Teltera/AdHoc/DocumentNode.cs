/*
 * Node of the tree DocumentBuildHelper.AddSection walks; Childs may hold nested nodes or Chunk
 * objects.
 */
using iTextSharp.text;
using System.Collections;

namespace Teltera.AdHoc
{
  internal class DocumentNode
  {
    public ArrayList Childs = new ArrayList();

    public IElement PdfElement;

    public Paragraph Title;

    public DocumentNode(IElement element, Paragraph title)
    {
      this.PdfElement = element;
      this.Title = title;
    }
  }
}
