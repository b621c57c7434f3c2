using System.Collections.Generic;
using System.Text;
using System.Xml;
using Aras.Publishing.Configuration;
using Aras.Publishing.Rendering;

namespace Aras.Publishing
{
/// <summary>
/// Converts documentation content in html format
/// </summary>
public class HtmlPublishingConverter : PublishingConverter
{
    /// <summary>
    /// The XML declaration is left out because the output is HTML, where a leading "&lt;?xml" line
    /// does not belong.
    /// </summary>
    private XmlWriterSettings _writerSettings = new XmlWriterSettings
                                                    {
                                                        OmitXmlDeclaration = true
                                                    };

    /// <summary>
    /// Initializes a new instance of the <see cref="HtmlPublishingConverter"/> class.
    /// </summary>
    public HtmlPublishingConverter() : base() { }

    /// <summary>
    /// Initializes a new instance of the <see cref="HtmlPublishingConverter"/> class.
    /// </summary>
    /// <param name="vaultManager">Vault Manager library</param>
    /// <param name="configuration">Configuration settings</param>
    public HtmlPublishingConverter(Aras.ConversionFramework.Utilities.VaultManager vaultManager, System.Configuration.Configuration configuration) : base(vaultManager, configuration) { }

    /// <summary>
    /// Overrides the logic for checking available feature license.
    /// </summary>
    protected sealed override void CheckFeatureLicense()
    {
        // Keeps the base license check but is sealed, so HTML subclasses cannot change it.
        base.CheckFeatureLicense();
    }

    ///<inheritdoc />
    protected override DocumentRenderer CreateDocumentRenderer(Aras.IOM.Innovator innovatorInstance)
    {
        return new HtmlDocumentRenderer(innovatorInstance);
    }

    /// <summary>
    /// Converts the basic document
    /// </summary>
    /// <param name="filePath">resulting file path</param>
    /// <param name="documentInfo">File conversion information object</param>
    protected override void ConvertDocument(string filePath, DocumentConversionInfo documentInfo)
    {
        HtmlDocumentRenderer renderer = DocumentRenderer as HtmlDocumentRenderer;
        // If the renderer is not an HtmlDocumentRenderer, nothing is written and no file is
        // created.
        if (documentInfo != null && renderer != null)
        {
            // The writer settings are read at creation time, so ApplySchemaSettings must run
            // before this.
            using (XmlWriter writer = XmlWriter.Create(filePath, _writerSettings))
            {
                renderer.Render(documentInfo, writer);
            }
        }
    }

    /// <summary>
    /// Converts a linked group of documents
    /// </summary>
    /// <param name="filePath">resulting file path</param>
    /// <param name="conversionList">File conversion group infos</param>
    protected override void ConvertDocumentGroup(string filePath, IList<DocumentConversionInfo> conversionList)
    {
        HtmlDocumentRenderer renderer = DocumentRenderer as HtmlDocumentRenderer;
        if (conversionList != null && renderer != null)
        {
            using (XmlWriter writer = XmlWriter.Create(filePath, _writerSettings))
            {
                renderer.RenderGroup(conversionList, writer);
            }
        }
    }

    /// <summary>
    /// Apply style settings based on the content document and output schema
    /// </summary>
    /// <param name="documentInfo">document conversion info</param>
    protected override void ApplySchemaSettings(DocumentConversionInfo documentInfo)
    {
        if (documentInfo == null) { return; }

        StringBuilder styleContentBuilder = new StringBuilder();
        styleContentBuilder.Append("\n/* Base Css Styles */\n");
        // The embedded base stylesheet always comes first, so schema styles appended after it can
        // override it in the cascade.
        styleContentBuilder.Append(System.Text.Encoding.UTF8.GetString(global::Aras.Publishing.Properties.Resources.Publishing));

        Aras.IOM.Item outputSetting = documentInfo.GetSchemaOutputSetting("Html");
        // With no "Html" output setting for the schema, the "Editor" setting is used instead.
        if (outputSetting.getItemCount() < 1)
        {
            outputSetting = documentInfo.GetSchemaOutputSetting("Editor");
        }

        // A stylesheet is added only when exactly one setting matches; zero or several keep only
        // the base CSS.
        if (outputSetting.getItemCount() == 1)
        {
            Aras.IOM.Item stylesheetItem = outputSetting.getPropertyItem("stylesheet_id");
            string additionalStyles = GetStyleContent(stylesheetItem);
            styleContentBuilder.Append(additionalStyles);
        }

        // This is always true, because the base CSS header was appended above.
        if (styleContentBuilder.Length > 0)
        {
            // Dictionary.Add throws if the key is already present, so calling this twice on the
            // same documentInfo fails.
            documentInfo.AdditionalSettings.Add("HtmlCssStyles", styleContentBuilder.ToString());
        }
    }
}
}
