/*
 * Stamps watermark templates onto a PDF taken from the vault and uploads the result. Convert first
 * consumes a license feature, fetches encrypted PDFNet license data through a server method and
 * decrypts it with CryptoManager; every failure before processing returns an empty result list.
 * Convert then reads the source file id and configuration id from the task's JSON user data,
 * downloads the PDF and loads the configuration's template relationships. It deletes existing
 * stamps, applies underlays and then overlays through ApplyWMTemplatesByUsageType, saves over the
 * source file and uploads it. ApplyWMTemplate caches template files in a folder next to the
 * conversion temp folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using System.Xml;
using Aras.ConversionFramework.Converter;
using Aras.ConversionFramework.Utilities;
using Aras.IOM;
using Aras.Net;
using pdftron;
using pdftron.PDF;
using pdftron.SDF;

namespace Aras.PDF.Watermarking
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
    public class PdfWatermarkConverter : IConverter, IDisposable
    {
        /// <summary>
        /// License feature consumed before any PDF work; a failure surfaces as a SoapException,
        /// which is caught below.
        /// </summary>
        private const string FeatureName = "Aras.PDFWatermark";
        /// <summary>
        /// Server method whose result holds the encrypted PDFNet license text in a Result element.
        /// </summary>
        private const string MethodName = "GetPDFTronLicenseData";
        /// <summary>
        /// Folder name for the template cache, created as a sibling of each conversion temp folder
        /// so it outlives a single conversion.
        /// </summary>
        private const string rootCacheFolderName = "Watermarking.Templates.Cache";
        /// <summary>
        /// Set by Convert before any ApplyWMTemplate call reads it, so the stamping helpers only
        /// work once Convert has reached the vault step.
        /// </summary>
        private string cachedTemplatesFolder;

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Aras.Rules", "ArasRule9:DoNotUseLoadXml")]
        public IList<FileConversionResult> Convert(ConversionContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // The same Innovator instance is used for licensing and for reading the watermark
            // configuration further down.
            var innovator = IomFactory.CreateInnovator(context.Connection);

            try
            {
                innovator.ConsumeLicense(FeatureName);
                var pdfTronLicenseData = innovator.applyMethod(MethodName, null);
                // A server error, an empty decrypted string or a SoapException all give an empty
                // list rather than an exception, so the task just yields no files.
                if (pdfTronLicenseData.isError())
                {
                    return new List<FileConversionResult>();
                }

                // The decrypted Result text is passed to PDFNet.Initialize; DecryptWithPublicKey
                // throws on empty input and that exception is not caught here.
                XmlNode node = XmlHelper.CreateXmlDocument(pdfTronLicenseData.dom.OuterXml).SelectSingleNode("//Result");
                string licenseData = CryptoManager.GetCryptoManager().DecryptWithPublicKey(node.InnerText);
                if (string.IsNullOrWhiteSpace(licenseData))
                {
                    return new List<FileConversionResult>();
                }

                PDFNet.Initialize(licenseData);
            }
            catch (System.Web.Services.Protocols.SoapException)
            {
                return new List<FileConversionResult>();
            }

            var serializer = new JavaScriptSerializer();
            // UserData is a JSON object of string values; both keys read below must be present and
            // non-blank or nothing is converted.
            var userDataValues = serializer.Deserialize<Dictionary<string, string>>(context.ConversionTask.UserData);

            string sourceFileId = null;
            userDataValues.TryGetValue("source_content_id", out sourceFileId);
            if (string.IsNullOrWhiteSpace(sourceFileId))
            {
                return new List<FileConversionResult>();
            }

            string watermarkContainerId = null;
            userDataValues.TryGetValue("wm_container_id", out watermarkContainerId);
            if (string.IsNullOrWhiteSpace(watermarkContainerId))
            {
                return new List<FileConversionResult>();
            }

            // The vault manager downloads into the conversion temp folder and is disposed only
            // after upload, so the source file stays available for overwriting.
            using (var vaultManager = new VaultManager(context.Connection, context.ConversionTempFolder))
            {
                //Directory for cached wm templates
                cachedTemplatesFolder = Path.Combine(Directory.GetParent(context.ConversionTempFolder).FullName, rootCacheFolderName);
                if (!Directory.Exists(cachedTemplatesFolder))
                {
                    Directory.CreateDirectory(cachedTemplatesFolder);
                }

                // The returned map is keyed by file id, so the source file is looked up again by
                // the same id.
                IDictionary<string, FileInfo> sourceFiles = vaultManager.DownloadFiles(new List<string> { sourceFileId });

                using (var pdfDoc = new PDFDoc(sourceFiles[sourceFileId].FullName))
                {
                    int numPages = pdfDoc.GetPageCount();

                    //Find WM configuration
                    Item getWMConfigAction = innovator.newItem("PDFWMConfiguration", "get");
                    // Loads the configuration by id together with all of its PDFWMTemplates
                    // relationships in a single apply.
                    getWMConfigAction.setAttribute("id", watermarkContainerId);

                    Item wmTemplateSearchAction = innovator.newItem("PDFWMTemplates", "get");
                    getWMConfigAction.addRelationship(wmTemplateSearchAction);

                    Item wmRelationships = getWMConfigAction.apply().getRelationships("PDFWMTemplates");

                    // With no templates the PDF is still saved and uploaded unchanged, keeping any
                    // stamps it already has.
                    if (wmRelationships.getItemCount() > 0)
                    {
                        //First delete all existing stamps from the PDF
                        using (var ps = new PageSet(1, numPages, PageSet.Filter.e_all))
                        {
                            // Existing stamps are removed from every page first, so reprocessing
                            // replaces the old watermarks instead of adding to them.
                            Stamper.DeleteStamps(pdfDoc, ps);
                        }

                        //Apply underlay templates
                        ApplyWMTemplatesByUsageType(pdfDoc, vaultManager, wmRelationships, "Underlay");

                        //Apply overlay templates
                        ApplyWMTemplatesByUsageType(pdfDoc, vaultManager, wmRelationships, "Overlay");
                    }

                    // The output path is the downloaded source path, so the original download is
                    // overwritten in place.
                    var outPutFilePath = sourceFiles[sourceFileId].FullName;

                    //Save through overwriting existing PDF
                    pdfDoc.Save(outPutFilePath, SDFDoc.SaveOptions.e_linearized);

                    var conversionFileInfo = new FileInfo(outPutFilePath);

                    // Upload returns a map from file to new file id; each id becomes one PDF
                    // result.
                    IDictionary<FileInfo, string> convertedFiles = vaultManager.UploadFiles(new List<FileInfo>() { conversionFileInfo });

                    return convertedFiles.Select(file => new FileConversionResult(file.Value, "PDF")).ToList();
                }
            }

        }

        /// <summary>
        /// Gives each page the most specific page type that has templates for this usage type, in
        /// this order: First Page, Last Page, Odd Pages, Even Pages, Middle Pages, then All Pages
        /// for whatever is left. pageNumbers tracks pages still unstamped. Example with 5 pages,
        /// First and Last templates only: pageNumbers goes 1–5 to 2,3,4; odd and even find nothing;
        /// Middle Pages uses all of pages 2–4. If no Middle Pages template exists either, All Pages
        /// stamps 2, 3 and 4.
        /// </summary>
        private void ApplyWMTemplatesByUsageType(PDFDoc pdfDoc, VaultManager vaultManager, Item relationships, string usageType)
        {
            int numPages = pdfDoc.GetPageCount();

            List<int> pageNumbers = new List<int>();

            for (int pageNum = 1; pageNum <= numPages; ++pageNum)
            {
                pageNumbers.Add(pageNum);
            }

            // These bounds narrow the odd/even range once the first or last page has been claimed
            // by its own template.
            int docPageStartCountIndex = 1;
            int docPageCount = numPages;

            //Apply first page WM templates
            using (var fps = new PageSet(1))
            {
                if (ApplyWMTemplate(pdfDoc, vaultManager, relationships, usageType, "First Page", fps))
                {
                    docPageStartCountIndex = 2;
                    pageNumbers.Remove(1);
                }
            }

            //Apply last page WM templates
            if (numPages > 1)
            {
                // A one-page document is handled only as a first page, so a last-page template
                // never stamps page 1 a second time.
                using (var lps = new PageSet(numPages))
                {
                    if (ApplyWMTemplate(pdfDoc, vaultManager, relationships, usageType, "Last Page", lps))
                    {
                        docPageCount = numPages - 1;
                        pageNumbers.Remove(numPages);
                    }
                }
            }

            //Apply odd page WM templates
            bool oddPages = false;
            using (var ops = new PageSet(docPageStartCountIndex, docPageCount, PageSet.Filter.e_odd))
            {
                oddPages = ApplyWMTemplate(pdfDoc, vaultManager, relationships, usageType, "Odd Pages", ops);
                if (oddPages)
                {
                    // Removes odd numbers throughout the list; page 1 and the last page are
                    // already gone whenever their own templates applied.
                    pageNumbers.RemoveAll(pageNum => (pageNum % 2 == 1));
                }
            }

            //Apply even page WM templates
            bool evenPages = false;
            // With one page the even range would be empty, so the even pass is skipped.
            if (numPages > 1)
            {
                using (var eps = new PageSet(docPageStartCountIndex, docPageCount, PageSet.Filter.e_even))
                {
                    evenPages = ApplyWMTemplate(pdfDoc, vaultManager, relationships, usageType, "Even Pages", eps);
                    if (evenPages)
                    {
                        pageNumbers.RemoveAll(pageNum => (pageNum % 2 == 0));
                    }
                }
            }

            // Runs after the odd and even passes because it picks its page filter from which of
            // those applied.
            ApplyWMTemplatesToMiddlePages(pdfDoc, vaultManager, relationships, usageType, oddPages, evenPages, pageNumbers);

            //Create second page set with remaining page numbers
            if (pageNumbers.Count() > 0)
            {
                // The PageSet is built page by page because the remaining pages need not form a
                // contiguous range.
                using (var aps = new PageSet())
                {
                    foreach (int pageNum in pageNumbers)
                    {
                        aps.AddPage(pageNum);
                    }

                    ApplyWMTemplate(pdfDoc, vaultManager, relationships, usageType, "All Pages", aps);
                }
            }
        }

        /// <summary>
        /// Only for documents of three or more pages, using pages 2 to count−1 however the first
        /// and last pages were stamped. If only odd templates applied it stamps the even middle
        /// pages, if only even applied the odd middle pages, if neither then all middle pages; if
        /// both applied it does nothing. pageNumbers is pruned in place for the caller.
        /// </summary>
        private void ApplyWMTemplatesToMiddlePages(PDFDoc pdfDoc, VaultManager vaultManager, Item relationships, string usageType, bool oddPages, bool evenPages, List<int> pageNumbers)
        {
            int docPageCount = pdfDoc.GetPageCount();

            if (docPageCount > 2)
            {
                if (oddPages)
                {
                    if (!evenPages)
                    {
                        using (var mps = new PageSet(2, docPageCount - 1, PageSet.Filter.e_even))
                        {
                            // Apply library stamp to even pages
                            if (ApplyWMTemplate(pdfDoc, vaultManager, relationships, usageType, "Middle Pages", mps))
                            {
                                // Example for 6 pages: the range is 2–5, so pages 2 and 4 are
                                // removed.
                                pageNumbers.RemoveAll(pageNum => (pageNum > 1 && pageNum < docPageCount && pageNum % 2 == 0));
                            }
                        }
                    }
                }
                else if (evenPages)
                {
                    using (var mps = new PageSet(2, docPageCount - 1, PageSet.Filter.e_odd))
                    {
                        //Apply library stamp to odd pages
                        if (ApplyWMTemplate(pdfDoc, vaultManager, relationships, usageType, "Middle Pages", mps))
                        {
                            pageNumbers.RemoveAll(pageNum => (pageNum > 1 && pageNum < docPageCount && pageNum % 2 == 1));
                        }
                    }
                }
                else
                {
                    using (var mps = new PageSet(2, docPageCount - 1, PageSet.Filter.e_all))
                    {
                        //Apply library stamp to all middle pages
                        if (ApplyWMTemplate(pdfDoc, vaultManager, relationships, usageType, "Middle Pages", mps))
                        {
                            pageNumbers.RemoveAll(pageNum => (pageNum > 1 && pageNum < docPageCount));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gathers relationships whose usage_type and page_type match exactly and stamps their
        /// templates on curPageSet, returning true when at least one matching relationship exists,
        /// even if none of them has a template file.
        /// </summary>
        private bool ApplyWMTemplate(PDFDoc pdfDoc, VaultManager vaultManager, Item relationships, string usageType, string pageType, PageSet curPageSet)
        {
            //Find WM templates for the current page type
            SortedDictionary<int, List<Item>> curPageTemplatesMap = new SortedDictionary<int, List<Item>>();
            // The map is sorted by usage_order, so lower orders are stamped first and later stamps
            // land on top; equal orders keep relationship order.
            int relCount = relationships.getItemCount();
            if (relCount > 0)
            {
                List<Item> templatesByOrder = null;

                for (int i = 0; i < relCount; i++)
                {
                    Item curItem = relationships.getItemByIndex(i);

                    if (usageType.Equals(curItem.getProperty("usage_type")) && pageType.Equals(curItem.getProperty("page_type")))
                    {
                        int usageOrder = 1;
                        string usageOrderStr = curItem.getProperty("usage_order");
                        try
                        {
                            // A non-numeric usage_order or a negative one falls back to 1;
                            // Convert.ToInt32 returns 0 for a null string, so a missing order
                            // sorts before order 1.
                            usageOrder = System.Convert.ToInt32(usageOrderStr, CultureInfo.CurrentCulture);
                            if (usageOrder < 0)
                            {
                                usageOrder = 1;
                            }
                        }
                        catch (FormatException) { usageOrder = 1; }

                        if (curPageTemplatesMap.ContainsKey(usageOrder))
                        {
                            templatesByOrder = curPageTemplatesMap[usageOrder];
                        }
                        else
                        {
                            templatesByOrder = new List<Item>();
                            curPageTemplatesMap.Add(usageOrder, templatesByOrder);
                        }

                        templatesByOrder.Add(curItem);
                    }
                }
            }

            // Check if any template exists
            if (curPageTemplatesMap.Count() > 0)
            {
                // Relative scale 1 with centered alignment sizes the template page to fill each
                // target page and centers it.
                using (Stamper s = new Stamper(Stamper.SizeType.e_relative_scale, 1, 1))
                {
                    s.SetOpacity(1);
                    s.SetAlignment(Stamper.HorizontalAlignment.e_horizontal_center, Stamper.VerticalAlignment.e_vertical_center);

                    string templateFileId = null;

                    List<string> fileIdsToDownload = new List<string>();
                    Dictionary<string, FileInfo> downloadedFilesMap = new Dictionary<string, FileInfo>();

                    //Check template files cached or not
                    foreach (List<Item> itemsList in curPageTemplatesMap.Values)
                    {
                        foreach (Item curItem in itemsList)
                        {
                            templateFileId = curItem.getProperty("template_file");
                            if (!string.IsNullOrWhiteSpace(templateFileId))
                            {
                                // The cache stores each template in a folder named by its file id,
                                // and the first file found in that folder is used.
                                var fileInCachePath = Path.Combine(cachedTemplatesFolder, templateFileId);

                                if (Directory.Exists(fileInCachePath))
                                {
                                    var filesInCachePath = Directory.GetFiles(fileInCachePath);

                                    if (filesInCachePath.Length > 0)
                                    {
                                        downloadedFilesMap.Add(templateFileId, new FileInfo(filesInCachePath[0]));
                                    }
                                    else
                                    {
                                        // An empty cache folder counts as not cached and is
                                        // downloaded again.
                                        fileIdsToDownload.Add(templateFileId);
                                    }
                                }
                                else
                                {
                                    fileIdsToDownload.Add(templateFileId);
                                }
                            }
                        }
                    }

                    IDictionary<string, FileInfo> downloadedFiles = null;
                    if (fileIdsToDownload.Count() > 0)
                    {
                        //Download WM template files which are not cached previously
                        downloadedFiles = vaultManager.DownloadFiles(fileIdsToDownload);

                        foreach (var downFileId in fileIdsToDownload) // Cache not downloaded PW template files
                        {
                            var cachedFilePath = Path.Combine(cachedTemplatesFolder, downFileId);
                            // A file is copied into the cache only when its folder does not exist
                            // yet; an existing empty folder stays empty.
                            if (!Directory.Exists(cachedFilePath))
                            {
                                Directory.CreateDirectory(cachedFilePath);
                                File.Copy(downloadedFiles[downFileId].FullName, Path.Combine(cachedFilePath, downloadedFiles[downFileId].Name));
                            }
                        }
                    }
                    else
                    {
                        downloadedFiles = new Dictionary<string, FileInfo>();
                    }

                    // Combines cached and freshly downloaded files into one map keyed by file id
                    // for the stamping loop.
                    foreach (var downloadedFileId in downloadedFilesMap.Keys) // Append cached PW template files with newly downloaded
                    {
                        downloadedFiles[downloadedFileId] = downloadedFilesMap[downloadedFileId];
                    }

                    foreach (int orderNum in curPageTemplatesMap.Keys)
                    {
                        foreach (Item curItem in curPageTemplatesMap[orderNum])
                        {
                            templateFileId = curItem.getProperty("template_file");
                            if (!string.IsNullOrWhiteSpace(templateFileId))
                            {
                                // Each template file is opened again for every relationship that
                                // points to it.
                                using (PDFDoc stampTemplatePdfDoc = new PDFDoc(downloadedFiles[templateFileId].FullName))
                                {
                                    // Used 'SetAsBackground' method to set WM type to overlay or underlay
                                    // ("SetAsBackground(true)" will result "Underlay" WM type otherwise "Overlay" WM type)
                                    if ("Overlay".Equals(usageType))
                                    {
                                        s.SetAsBackground(false);
                                    }
                                    else
                                    {
                                        s.SetAsBackground(true);
                                    }

                                    // Only the first page of a template file is stamped; any
                                    // further pages are ignored.
                                    Page stampPdfPage = stampTemplatePdfDoc.GetPage(1);
                                    s.StampPage(pdfDoc, stampPdfPage, curPageSet);
                                }
                            }
                        }
                    }

                    return true;
                }
            }

            return false;
        }
    }
}
