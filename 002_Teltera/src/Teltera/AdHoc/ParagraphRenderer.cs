using iTextSharp.text;
using iTextSharp.text.xml;
using iTextSharp.text.xml.xmp;

namespace Teltera.AdHoc
{
	/// <summary>
	/// Collects elements into one Paragraph. Child renderers write to their own new Paragraph and
	/// keep this renderer as their parent.
	/// </summary>
	class ParagraphRenderer : ISectionRenderer
	{
		private Paragraph paragraph;
		private ISectionRenderer parent;

		public ISectionRenderer ParentRenderer
		{
			get { return parent; }
		}

		public ISectionRenderer CreateChildRenderer(Paragraph title)
		{
			Paragraph newParagraph = new Paragraph();
			newParagraph.Add(title);

			return new ParagraphRenderer(newParagraph, this);
		}

		public void CloseChildRenderer(ISectionRenderer renderer)
		{
			// The child's paragraph, starting with the title, goes into this paragraph once the
			// child is closed, because adding a paragraph copies what it holds at that moment.
			Render(((ParagraphRenderer)renderer).paragraph);
		}

		public void Render(IElement element)
		{
			paragraph.Add(element);
		}

		public ParagraphRenderer(Paragraph paragraph, ISectionRenderer parent)
		{
			this.paragraph = paragraph;
			this.parent = parent;
		}
	}
}
