/*
 * Renders iTextSharp elements into a Section. Each child is created as a level-1 subsection under
 * the given title and keeps a link to this renderer, so callers can walk back up the nesting.
 */
using iTextSharp.text;
using iTextSharp.text.xml;
using iTextSharp.text.xml.xmp;

namespace Teltera.AdHoc
{
	class SectionRenderer : ISectionRenderer
	{
		private ISectionRenderer parentRenderer;
		private Section section;

		public ISectionRenderer ParentRenderer
		{
			get { return parentRenderer; }
		}

		public void Render(IElement element)
		{
			section.Add(element);
		}

		public ISectionRenderer CreateChildRenderer(Paragraph title)
		{
			Section newSection = section.AddSection(title, 1);
			// A NumberDepth of 0 leaves the subsection title without a number.
			newSection.NumberDepth = 0;
			return new SectionRenderer(newSection, this);
		}

		public void CloseChildRenderer(ISectionRenderer renderer) { }
		public SectionRenderer(Section section, ISectionRenderer previous)
		{
			this.parentRenderer = previous;
			this.section = section;
		}
	}
}
