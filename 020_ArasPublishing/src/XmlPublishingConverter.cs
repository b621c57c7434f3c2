using System.Collections.Generic;
using System.Xml;
using Aras.Publishing.Rendering;

namespace Aras.Publishing
{
/// <summary>
/// Converts documentation content as plain xml
/// </summary>
public class XmlPublishingConverter : PublishingConverter
{
    /// <summary>
    /// Starts with default settings; ApplySchemaSettings replaces it before each render.
    /// </summary>
    private XmlWriterSettings _writerSettings = new XmlWriterSettings();

    /// <summary>
    /// Initializes a new instance of the <see cref="XmlPublishingConverter"/> class.
    /// </summary>
    public XmlPublishingConverter() : base() { }

    /// <summary>
    /// Initializes a new instance of the <see cref="XmlPublishingConverter"/> class.
    /// </summary>
    /// <param name="vaultManager">Vault Manager library</param>
    /// <param name="configuration">Configuration settings</param>
    public XmlPublishingConverter(Aras.ConversionFramework.Utilities.VaultManager vaultManager, System.Configuration.Configuration configuration) : base(vaultManager, configuration) { }

    /// <summary>
    /// Overrides the logic for checking available feature license.
    /// </summary>
    protected sealed override void CheckFeatureLicense()
    {
        // Sealed, so XML subclasses cannot change the license check.
        base.CheckFeatureLicense();
    }

    ///<inheritdoc />
    protected override DocumentRenderer CreateDocumentRenderer(Aras.IOM.Innovator innovatorInstance)
    {
        return new XmlDocumentRenderer(innovatorInstance);
    }

    /// <summary>
    /// Converts the basic document
    /// </summary>
    /// <param name="filePath">resulting file path</param>
    /// <param name="documentInfo">File conversion information object</param>
    protected override void ConvertDocument(string filePath, DocumentConversionInfo documentInfo)
    {
        XmlDocumentRenderer renderer = DocumentRenderer as XmlDocumentRenderer;
        if (documentInfo != null && renderer != null)
        {
            // This uses whatever _writerSettings the last ApplySchemaSettings call left behind.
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
        XmlDocumentRenderer renderer = DocumentRenderer as XmlDocumentRenderer;
        if (conversionList != null && renderer != null)
        {
            using (XmlWriter writer = XmlWriter.Create(filePath, _writerSettings))
            {
                renderer.RenderGroup(conversionList, writer);
            }
        }
    }

    /// <summary>
    /// Apply defined settings to the xml writer
    /// </summary>
    /// <param name="documentInfo">The DocumentConversionInfo instance</param>
    protected override void ApplySchemaSettings(DocumentConversionInfo documentInfo)
    {
        if (documentInfo == null) { return; }

        // New settings are built on every call, so options from an earlier document do not carry
        // over.
        XmlWriterSettings writerSettings = new XmlWriterSettings();
        Aras.IOM.Item outputSetting = documentInfo.GetSchemaOutputSetting("Xml");
        // Unless exactly one "Xml" setting exists, the defaults are used: a declaration is written
        // and output is not indented.
        if (outputSetting.getItemCount() == 1)
        {
            // Only the string "1" enables an option; any other value, including a missing one,
            // disables it.
            writerSettings.OmitXmlDeclaration = outputSetting.getProperty("omit_xml_declaration") == "1";
            writerSettings.Indent = outputSetting.getProperty("indentation") == "1";
        }

        // This replaces the field, so it affects every later write by this converter instance.
        this._writerSettings = writerSettings;
    }
}
}
