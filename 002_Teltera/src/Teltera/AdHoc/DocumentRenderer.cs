/*
 * Top-level renderer that writes straight to the iTextSharp document; it has no parent and opens
 * each heading as an unnumbered chapter.
 */
using iTextSharp.text;

namespace Teltera.AdHoc
{
  internal class DocumentRenderer : ISectionRenderer
  {
    #region ISectionRenderer Members

    private Document document;

    #region ISectionRenderer Members

    public ISectionRenderer ParentRenderer
    {
        get { return null; }
    }

    public void Render(IElement element)
    {
      this.document.Add(element);
    }

    public ISectionRenderer CreateChildRenderer(Paragraph title)
    {
      Chapter chapter = new Chapter(title, 0);
      chapter.NumberDepth = 0;
      return new ChapterRenderer(chapter, this);
    }

    /// <summary>
    /// A chapter reaches the document only here; a child that is not a ChapterRenderer makes the
    /// cast throw.
    /// </summary>
    public void CloseChildRenderer(ISectionRenderer renderer)
    {
      this.document.Add(((ChapterRenderer)renderer).chapter);
    }

    #endregion
    public DocumentRenderer(Document document)
    {
      this.document = document;
    }

    #endregion
  }
}
