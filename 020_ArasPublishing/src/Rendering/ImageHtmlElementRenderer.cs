using System.Diagnostics.CodeAnalysis;
using System.Xml;
using Aras.Net;
using Aras.TDF.Base;

namespace Aras.Publishing.Rendering
{
/// <summary>
/// Responsible for rendering XHTML image documentation nodes into the XHTML content page
/// </summary>
public class ImageHtmlElementRenderer : HtmlElementRenderer
{
    private string baseCssClass = "ArasImageElement";

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref= "ImageHtmlElementRenderer" /> class.
    /// </summary>
    /// <param name="ownerDocumentRenderer">document renderer</param>
    public ImageHtmlElementRenderer(DocumentRenderer ownerDocumentRenderer) : base(ownerDocumentRenderer) { }

    #endregion

    #region Overriden Methods
    /// <summary>
    /// Gets the class string.
    /// </summary>
    /// <param name="targetNode">The XhtmlNode target.</param>
    /// <returns>A string with the CSS Styles</returns>
    protected override string GetClassString(XmlNode targetNode)
    {
        // The result holds the inherited classes plus ArasImageElement.
        return base.GetClassString(targetNode) + " " + this.baseCssClass;
    }

    /// <summary>
    /// Renders the open element tag.
    /// </summary>
    /// <param name="targetNode">The XmlNode instance.</param>
    /// <param name="writer">The target XmlWriter</param>
    protected override void RenderOpenTag(XmlNode targetNode, XmlWriter writer)
    {
        if (targetNode != null && writer != null)
        {
            // Every image node is written as an img element whatever its source name is.
            writer.WriteStartElement("img");
            this.RenderAttributes(targetNode, writer);
        }
    }

    /// <summary>
    /// Renders the close element tag.
    /// </summary>
    /// <param name="targetNode">The xhtml node.</param>
    /// <param name="writer">The target XmlWriter</param>
    [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
    protected override void RenderCloseTag(XmlNode targetNode, XmlWriter writer)
    {
        // Only element nodes are closed, which matches the open tag written for them.
        if (targetNode != null && writer != null && targetNode.NodeType == XmlNodeType.Element)
        {
            // WriteEndElement lets the img element self-close when it has no content.
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Renders the open tag for the rich text node
    /// </summary>
    /// <param name="schemaNode">The schema node instance.</param>
    /// <param name="writer">The target XmlWriter</param>
    protected override void RenderOpenTag(DocumentSchemaNode schemaNode, XmlWriter writer)
    {
        if (schemaNode != null && writer != null)
        {
            // The schema-node path also opens an img tag, so both input forms give the same
            // markup.
            writer.WriteStartElement("img");
            this.RenderAttributes(schemaNode, writer);
        }
    }
    #endregion
}
}
