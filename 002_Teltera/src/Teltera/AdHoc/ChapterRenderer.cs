/*
 * Renders into an iTextSharp chapter: elements go straight into it, and each child heading becomes
 * an unnumbered section given to a SectionRenderer parented here.
 */
using iTextSharp.text;

namespace Teltera.AdHoc
{
  internal class ChapterRenderer : ISectionRenderer
  {
    #region ISectionRenderer Members

    private ISectionRenderer parentRenderer;
    internal Chapter         chapter;

    #region ISectionRenderer Members

    public ISectionRenderer ParentRenderer
    {
        get { return this.parentRenderer; }
    }

    public void Render(IElement element)
    {
      this.chapter.Add(element);
    }

    public ISectionRenderer CreateChildRenderer(Paragraph title)
    {
      Section newSection = this.chapter.AddSection(title, 1);
      // Overrides the depth passed to AddSection, so the section heading shows no number.
      newSection.NumberDepth = 0;
      return new SectionRenderer(newSection, this);
    }

    public void CloseChildRenderer(ISectionRenderer renderer)
    {
    }

    #endregion

    public ChapterRenderer(Chapter chapter, ISectionRenderer previous)
    {
      this.parentRenderer = previous;
      this.chapter = chapter;
    }

    #endregion
  }
}
