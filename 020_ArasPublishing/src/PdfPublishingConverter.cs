/*
 * Turns a publishing document and its linked documents into PDF by rendering them to XHTML and
 * passing that to a Prince conversion tool. Convert registers the main document in a conversion
 * group, builds the tool from the configured path, and gives it the license key that
 * CheckFeatureLicense stored. It then calls ExecuteConversion, which either zips one PDF per
 * document or writes one combined PDF, and uploads the result to the vault. The tool's stylesheet
 * list is shared state: ApplySchemaSettings resets it and fills it again before each render.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Aras.ConversionFramework.Converter;
using Aras.ConversionFramework.Utilities;
using Aras.IOM;
using Aras.Net;
using Aras.Publishing.Configuration;
using Aras.Publishing.Rendering;
using Ionic.Zip;

namespace Aras.Publishing
{
/// <summary>
/// PDF converter base class
/// </summary>
public class PdfPublishingConverter : PublishingConverter
{
    /// <summary>
    /// License server's key
    /// </summary>
    private string ConversionToolLicenseKey;

    /// <summary>
    /// CheckFeatureLicense consumes a license under this name, and the id it gets back is used to
    /// look up the key.
    /// </summary>
    internal override string FeatureName
    {
        get
        {
            return "Aras.HTMLtoPDFConverter";
        }
    }

    /// <summary>
    /// Gets or sets the conversion tool handler
    /// </summary>
    protected Prince ConversionTool { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="PdfPublishingConverter"/> class.
    /// </summary>
    public PdfPublishingConverter() { }

    /// <summary>
    /// Initializes a new instance of the <see cref="PdfPublishingConverter"/> class.
    /// </summary>
    /// <param name="vaultManager">Vault Manager library</param>
    /// <param name="configuration">Configuration settings</param>
    public PdfPublishingConverter(Aras.ConversionFramework.Utilities.VaultManager vaultManager, System.Configuration.Configuration configuration) : base(vaultManager, configuration) { }

    /// <summary>
    /// check required file converters license
    /// </summary>
    protected sealed override void CheckFeatureLicense()
    {
        // The license id that is returned feeds GetLicenseKey, and the key is kept in a field
        // until Convert passes it to the tool.
        string licId = InnovatorInstance.ConsumeLicense(FeatureName);
        this.ConversionToolLicenseKey = GetLicenseKey(licId);
    }

    /// <summary>
    /// Gets the license key XML.
    /// </summary>
    /// <param name="licenseId">license identifier</param>
    /// <returns>The license string</returns>
    private string GetLicenseKey(string licenseId)
    {
        // Runs the server method on a Feature License item for this license id; an error result
        // throws and includes the server's error string.
        Item licenseKeyData = this.InnovatorInstance.newItem("Feature License", "tp_GetPDFConverterLicenseData");
        licenseKeyData.setProperty("id", licenseId);
        licenseKeyData = licenseKeyData.apply();
        if (licenseKeyData.isError())
        {
            throw new System.Exception(string.Format(CultureInfo.InvariantCulture, "Error getting additionalLicenseData: {0}", licenseKeyData.getErrorString()));
        }

        string licenseData = licenseKeyData.getProperty("additional_license_data");
        // Missing or empty license data gives an empty key instead of an exception.
        if (string.IsNullOrEmpty(licenseData))
        {
            return string.Empty;
        }

        var xmlLic = new XmlDocument();
        XmlHelper.LoadXml(xmlLic, licenseData);
        // Only the data/key element whose version attribute is '11' is read; if there is no such
        // element, the key is empty.
        var licNode = xmlLic.SelectSingleNode("//data/key[@version='11']");
        if (licNode == null)
        {
            return string.Empty;
        }

        return licNode.InnerText;
    }

    ///<inheritdoc />
    public override IList<FileConversionResult> Convert(ConversionContext context)
    {
        // The list stays empty when Initialize returns false or when the conversion produces no
        // output path.
        var result = new List<FileConversionResult>();
        if (this.Initialize(context))
        {
            var conversionInfo = new DocumentConversionInfo(this.InnovatorInstance, this.ConversionSettings.DocumentId, this.ConversionSettings.LanguageCode, this.ConversionSettings, 1);
            // The main document joins the conversion group, and ExecuteConversion reads that group
            // back through GetConversionList.
            this.AddToConversionGroup(conversionInfo);

            var converterConfig = (PdfConverterConfig)this.ConverterConfiguration.GetSection("ConverterSettings/PdfPublishingConverter");
            // A new tool is created on every Convert call from the converter section's configured
            // path, and it is set to treat its input as HTML.
            this.ConversionTool = new Prince(converterConfig.ConvertionTool.Path);
            this.ConversionTool.SetLicensekey(this.ConversionToolLicenseKey);
            this.ConversionTool.SetHTML(true);
            // The file root is set to the conversion directory only in Standalone resource
            // allocation.
            if (this.ConversionSettings.ResourceAllocation == ResourceAllocationType.Standalone)
            {
                this.ConversionTool.SetFileRoot(this.ConversionDirectory.FullName);
            }

            string output = this.ExecuteConversion();
            if (!string.IsNullOrEmpty(output))
            {
                result.Add(new FileConversionResult(output, "success"));
            }
        }

        return result;
    }

    /// <summary>
    /// Executes the conversion process
    /// </summary>
    /// <returns></returns>
    protected override string ExecuteConversion()
    {
        var conversionList = this.GetConversionList();

        // With Separate allocation, each document becomes its own file inside a zip. For example,
        // with FileExtension ".pdf", the archive gets the main document's id plus ".zip" and holds
        // one ".pdf" per document. Any other allocation writes one combined file with the
        // configured extension.
        bool zipOutput = this.ConversionSettings.DocumentAllocation == LinkedDocumentAllocationType.Separate;
        string fileExtension = zipOutput ? ".zip" : this.ConversionSettings.FileExtension;
        string outputFileName = this.GenerateConversionFilePath(string.Empty, this.ConversionSettings.DocumentId, this.ConversionSettings.LanguageCode, fileExtension);

        if (zipOutput)
        {
            using (ZipFile zip = new ZipFile(outputFileName))
            {
                foreach (DocumentConversionInfo documentInfo in conversionList)
                {
                    // Blocked documents are left out of the archive entirely.
                    if (documentInfo.IsBlocked)
                    {
                        continue;
                    }

                    // The temporary PDF and HTML paths for each document are built from that
                    // document's id and the shared language code.
                    var tempOutput = this.GenerateConversionFilePath(string.Empty, documentInfo.DocumentId, this.ConversionSettings.LanguageCode, this.ConversionSettings.FileExtension);
                    var tempRenderFile = this.GenerateConversionFilePath(string.Empty, documentInfo.DocumentId, this.ConversionSettings.LanguageCode, ".html");

                    // Stylesheets are rebuilt for every document, because each document carries
                    // its own schema output settings.
                    this.ApplySchemaSettings(documentInfo);
                    this.ConvertDocument(tempRenderFile, documentInfo);
                    this.ConversionTool.Convert(tempRenderFile, tempOutput, null);

                    // An empty directory name puts each PDF at the root of the archive.
                    zip.AddFile(tempOutput, string.Empty);
                }

                if (this.ConversionSettings.ResourceAllocation == ResourceAllocationType.Standalone)
                {
                    // The shared Resources folder is added only in Standalone mode, so the
                    // "./Resources" paths inside the archive resolve.
                    zip.AddDirectory(this.ResourceDirectory.FullName, "Resources");
                }

                // Saving inside the using block writes the archive to outputFileName before it is
                // disposed, and the upload that follows reads that file.
                zip.Save();
            }
        }
        else
        {
            // In combined mode, the first document's schema settings style the whole group.
            this.ApplySchemaSettings(conversionList[0]);
            this.ConvertDocumentGroup(outputFileName, conversionList);
        }

        // Convert treats a null or empty path from the upload as no result.
        return this.UploadFileOnVault(outputFileName);
    }

    /// <inheritdoc />
    protected override DocumentRenderer CreateDocumentRenderer(Aras.IOM.Innovator innovatorInstance)
    {
        // ConvertDocument and ConvertDocumentGroup both cast to this renderer type; with any other
        // type they write nothing.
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
        if (documentInfo != null && renderer != null)
        {
            // Disposing the writer flushes the HTML to disk before ExecuteConversion hands the
            // file to the tool.
            using (XmlWriter writer = XmlWriter.Create(filePath))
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
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]
    protected override void ConvertDocumentGroup(string filePath, IList<DocumentConversionInfo> conversionList)
    {
        HtmlDocumentRenderer renderer = DocumentRenderer as HtmlDocumentRenderer;
        if (conversionList != null && renderer != null)
        {
            // The XHTML is buffered in memory, and the tool streams the PDF straight into the
            // target file.
            using (FileStream target = new FileStream(filePath, FileMode.Create))
            {
                using (MemoryStream source = new MemoryStream())
                {
                    using (XmlWriter writer = XmlWriter.Create(source))
                    {
                        // This repeats the ApplySchemaSettings call from ExecuteConversion,
                        // resetting the stylesheets to the first document's settings.
                        this.ApplySchemaSettings(conversionList[0]);
                        renderer.RenderGroup(conversionList, writer);
                        // Flush and then rewind, so the tool reads the whole rendered XHTML from
                        // position zero; without the Seek it would start reading at the end of the
                        // stream.
                        writer.Flush();
                        source.Seek(0, System.IO.SeekOrigin.Begin);
                        this.ConversionTool.Convert(source, target, null);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Apply CSS style based on the schema and document settings
    /// </summary>
    /// <param name="documentInfo">document information instance</param>
    protected override void ApplySchemaSettings(DocumentConversionInfo documentInfo)
    {
        // A null document leaves the current stylesheets untouched.
        if (documentInfo == null) { return; }

        // Clearing first stops the previous document's stylesheets from building up.
        this.ConversionTool.ClearStyleSheets();

        // The embedded base stylesheet is written to a new file with a fresh id on each call. It
        // is added before the schema stylesheet, so under CSS cascade order the schema rules win
        // when specificity is equal.
        var publishingStyleSheetFile = this.GenerateConversionFilePath(string.Empty, this.GenerateFileId(), string.Empty, ".css");
        using (FileStream fileStream = new FileStream(publishingStyleSheetFile, FileMode.Create))
        {
            fileStream.Write(global::Aras.Publishing.Properties.Resources.Publishing, 0, global::Aras.Publishing.Properties.Resources.Publishing.Length);
        }
        this.ConversionTool.AddStyleSheet(publishingStyleSheetFile);

        // PDF output settings are preferred, and Editor settings are used only when there is no
        // PDF setting. A schema stylesheet is applied only when exactly one setting is found.
        Item outputSetting = documentInfo.GetSchemaOutputSetting("PDF");
        if (outputSetting.getItemCount() < 1)
        {
            outputSetting = documentInfo.GetSchemaOutputSetting("Editor");
        }

        if (outputSetting.getItemCount() == 1)
        {
            Item stylesheetItem = outputSetting.getPropertyItem("stylesheet_id");
            string styleContent = this.GetStyleContent(stylesheetItem);
            // Empty style content adds nothing beyond the base stylesheet.
            if (!string.IsNullOrEmpty(styleContent))
            {
                // The file is named after the stylesheet item id and written only once, so later
                // documents that share that stylesheet reuse the existing file.
                var targetStyleSheetFile = this.GenerateConversionFilePath(string.Empty, stylesheetItem.getID(), string.Empty, ".css");
                if (!File.Exists(targetStyleSheetFile))
                {
                    using (StreamWriter writer = new StreamWriter(targetStyleSheetFile))
                    {
                        writer.Write(styleContent);
                    }
                }

                this.ConversionTool.AddStyleSheet(targetStyleSheetFile);
            }
        }
    }
}
}
