/*
 * Renders a block element by emitting only the content of its child nodes, in both the string form
 * and the XmlWriter form, so the block itself adds no markup around them.
 */
using System.Xml;
using Aras.TDF.Base;

namespace Aras.Publishing.Rendering
{
    public class BlockXmlElementRenderer : XmlElementRenderer
    {
        public BlockXmlElementRenderer(DocumentRenderer ownerDocumentRenderer)
            : base(ownerDocumentRenderer)
        {
        }

        public override string RenderElement(XmlNode targetNode)
        {
            return this.RenderChildsContent(targetNode);
        }

        public override void RenderElement(XmlNode targetNode, XmlWriter writer)
        {
            this.RenderChildsContent(targetNode, writer);
        }
    }
}
