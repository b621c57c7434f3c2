using System.Xml;
using System.Diagnostics.CodeAnalysis;
using Aras.TDF.Base;

namespace Aras.Publishing.Rendering
{
/// <summary>
/// Responsible for rendering the a XhtmlTextDataModel content in a XmlElement into a XHTML page.
/// </summary>
public class TextHtmlNodeRenderer : HtmlElementRenderer
{
    private string baseCssClass = "XmlSchemaText";

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the<see cref= "TextHtmlNodeRenderer" /> class.
    /// </summary>
    /// <param name="ownerDocumentRenderer">document renderer</param>
    public TextHtmlNodeRenderer(DocumentRenderer ownerDocumentRenderer) : base(ownerDocumentRenderer) { }

    #endregion

    #region Overriden Methods

    /// <summary>
    /// Gets the class string.
    /// </summary>
    /// <param name="targetNode">The XhtmlNode target.</param>
    /// <returns>A string with the CSS Styles</returns>
    protected override string GetClassString(XmlNode targetNode)
    {
        // The class attribute keeps the inherited classes and adds XmlSchemaText, so "base"
        // becomes "base XmlSchemaText".
        return base.GetClassString(targetNode) + " " + this.baseCssClass;
    }

    /// <summary>
    /// Renders the specified XmlElement into a XHTML content.
    /// </summary>
    /// <param name="schemaNode">a DocumentSchemaNode instance</param>
    /// <param name="writer">the target XmlWriter</param>
    public override void RenderElement(DocumentSchemaNode schemaNode, XmlWriter writer)
    {
        if (schemaNode != null && writer != null)
        {
            // Only text nodes become spans; any other node falls back to the inherited rendering.
            if (schemaNode is DocumentTextNode)
            {
                // Preprocessing runs before the open tag so that any changes it makes show in the
                // attributes.
                this.PreprocessElement(schemaNode);

                this.RenderOpenTag(schemaNode, writer);
                this.RenderInnerContent(schemaNode, writer);
                this.RenderCloseTag(schemaNode, writer);
            }
            else
            {
                base.RenderElement(schemaNode, writer);
            }
        }
    }

    /// <summary>
    /// Renders the open element tag.
    /// </summary>
    /// <param name="schemaNode">a DocumentSchemaNode instance</param>
    /// <param name="writer">The target XmlWriter</param>
    protected override void RenderOpenTag(DocumentSchemaNode schemaNode, XmlWriter writer)
    {
        if (schemaNode != null && writer != null)
        {
            // The text is always wrapped in a span whatever the source element name is, so styling
            // depends only on the class.
            writer.WriteStartElement("span");
            this.RenderAttributes(schemaNode, writer);
        }
    }

    /// <summary>
    /// Renders the attributes.
    /// </summary>
    /// <param name="schemaNode">The DocumentSchemaNode instance.</param>
    /// <param name="writer">The target XmlWriter</param>
    protected override void RenderAttributes(DocumentSchemaNode schemaNode, XmlWriter writer)
    {
        if (schemaNode != null && writer != null)
        {
            // Only the class attribute is written; other source attributes are not copied.
            writer.WriteAttributeString("class", this.GetClassString(schemaNode));
        }
    }

    /// <summary>
    /// Renders the inner content.
    /// </summary>
    /// <param name="schemaNode">The DocumentSchemaNode instance.</param>
    /// <param name="writer">The target XmlWriter</param>
    protected override void RenderInnerContent(DocumentSchemaNode schemaNode, XmlWriter writer)
    {
        DocumentTextNode nodeTextContent = schemaNode as DocumentTextNode;
        if (nodeTextContent != null && writer != null)
        {
            // WriteString escapes markup, so the text is written literally and never as HTML.
            writer.WriteString(nodeTextContent.Text);
        }
    }

    /// <summary>
    /// Renders the close element tag.
    /// </summary>
    /// <param name="schemaNode">The DocumentSchemaNode instance</param>
    /// <param name="writer">The target XmlWriter</param>
    protected override void RenderCloseTag(DocumentSchemaNode schemaNode, XmlWriter writer)
    {
        if (schemaNode != null && writer != null)
        {
            // The full end tag keeps an empty text node as <span ...></span>, since a self-closed
            // span is not valid HTML.
            writer.WriteFullEndElement();
        }
    }
    #endregion
}
}
