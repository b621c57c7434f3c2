/*
 * Renders text elements as the inherited div, adding a text class after the base classes.
 */
using Aras.TDF.Base;

using System.Xml;

namespace Aras.Publishing.Rendering
{
    public class TextHtmlElementRenderer : HtmlElementRenderer
    {
        private string baseCssClass = "ArasTextElement";

        public TextHtmlElementRenderer(DocumentRenderer ownerDocumentRenderer)
            : base(ownerDocumentRenderer)
        {
        }

        protected override string GetClassString(XmlNode targetNode)
        {
            return base.GetClassString(targetNode) + " " + baseCssClass;
        }
    }
}
