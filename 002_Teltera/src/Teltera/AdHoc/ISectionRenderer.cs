/*
 * Internal contract for a tree of renderers taking iTextSharp elements: each child is created with
 * a Paragraph title, exposes its parent and is handed back to CloseChildRenderer.
 */
using iTextSharp.text;

namespace Teltera.AdHoc
{
    internal interface ISectionRenderer
    {
        ISectionRenderer ParentRenderer { get; }

        ISectionRenderer CreateChildRenderer(Paragraph title);

        void CloseChildRenderer(ISectionRenderer renderer);

        void Render(IElement element);
    }
}
