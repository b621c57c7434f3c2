/*
 * Renders a report set to PDF with EO.Pdf in two passes. First, the header and footer HTML are
 * converted into a scratch document just to measure their heights. Then the output area is shrunk
 * by those heights, and the report body is converted with the header, and in repeating mode the
 * footer, drawn on each page. All converter settings live on the static EO.Pdf.HtmlToPdf.Options,
 * so each step in GenerateOutput depends on what the earlier steps set. The license is registered
 * once, guarded by a static flag, and the finished PDF is archived and returned as a file.
 */
using System;
using System.Linq;
using System.Drawing;
using EO.Pdf;
using Teltera.Controls;
using System.IO;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc
{
    [Serializable]
    public class Html2PdfGenerator : ReportOutputGenerator
	{
        [Obsolete]
		public int[] RenderedResults = null;
		
        [Obsolete]
        public bool? AllowPaging = null;

        [Obsolete]
        public Interval ResultsInterval = new Interval("");

        /// <summary>
        /// When true, the body goes through page-break processing, tables repeat their heads and
        /// feet, and a report footer is drawn on every page instead of inline. GenerateOutput sets
        /// it to false for dashboards.
        /// </summary>
        public bool RepeatTableHeaderAndFooter = true;

		public override string FileExtension
		{
			get { return "pdf"; }
		}
		
        /// <summary>
        /// Static, so every instance in the process shares it: once one call has registered the
        /// license, later calls skip the registration.
        /// </summary>
        private static bool licenseConfigured = false;
        
        private const int MillisecondsInSecond = 1000;

        /// <summary>
        /// Read fresh on every access, so each Replace below reads the clock again. The value is
        /// UTC shifted by the configured offset in hours; for example, an offset of -5 turns 15:00
        /// UTC into 10:00.
        /// </summary>
        private static DateTime CurrentDate
        {
            get
            {
                return DateTime.UtcNow.AddHours(AdHocSettings.ReportTimeStampTimeZoneOffset);
            }
        }
        
        /// <summary>
        /// Page placeholders become EO.Pdf's {page_number} and {total_pages} tokens, which are
        /// filled in per page. Date and time are written out now as text, using the configured
        /// culture's short patterns. Only the capitalised and lower-case spellings are matched.
        /// </summary>
        private static string ProcessHeadersAndFooters(string item)
        {
            return item
                .Replace("[PageNumber]", "{page_number}")
                .Replace("[pagenumber]", "{page_number}")
                .Replace("[Date]", CurrentDate.ToString(AdHocSettings.Culture.DateTimeFormat.ShortDatePattern))
                .Replace("[date]", CurrentDate.ToString(AdHocSettings.Culture.DateTimeFormat.ShortDatePattern))
                .Replace("[Time]", CurrentDate.ToString(AdHocSettings.Culture.DateTimeFormat.ShortTimePattern))
                .Replace("[time]", CurrentDate.ToString(AdHocSettings.Culture.DateTimeFormat.ShortTimePattern))
                .Replace("[totalpages]", "{total_pages}")
                .Replace("[TotalPages]", "{total_pages}");

        }
        
        /// <summary>
        /// Prepends the same date/time and page-number strip as the PDF header, then resolves the
        /// placeholders. When neither flag is set and the header is null, the concatenation yields
        /// an empty string, not null.
        /// </summary>
        private static string CustomPageHeader(ReportSet reportSet)
        {
            var processedPageHeader = reportSet.ProcessedPageHeader;

            var headerDateTime = "";
            if (reportSet.ShowDateTime || reportSet.ShowPageNumber)
            {
                headerDateTime = string.Format(@"<table width=100%><tr><td style=""text-align:left;"">{0}</td><td style=""text-align:right;"">{1}</td></tr></table>",
                                                                    (reportSet.ShowDateTime ? "[Date] - [Time]" : ""),
                                                                    (reportSet.ShowPageNumber ? "Page [PageNumber]" : ""));
            }

            processedPageHeader = headerDateTime + processedPageHeader;

            if (!string.IsNullOrEmpty(processedPageHeader))
            {
                processedPageHeader = ProcessHeadersAndFooters(processedPageHeader);
            }

            return processedPageHeader;
        }
        
        /// <summary>
        /// Always returns a div, even when the footer text is empty; the footer measurement and
        /// FooterHtmlFormat therefore get an empty aligned block in that case.
        /// </summary>
        private static string CustomPageFooter(ReportSet reportSet)
        {
            var processedPageFooter = reportSet.ProcessedFooter;

            if (!string.IsNullOrEmpty(processedPageFooter))
            {
                processedPageFooter = ProcessHeadersAndFooters(processedPageFooter);
            }

            // ensure that html elements of the footer are aligned correctly
            // css is used for that purpose
            var toAlignExtenstion = AlignToolkit.AlignToCssTextAlign(reportSet.FooterJustificationInner, false);
            processedPageFooter = "<div style='text-align:" + toAlignExtenstion + "'>" + processedPageFooter + "</div>";
            return processedPageFooter;
        }

        /// <summary>
        /// The order of steps matters: register the license, set the page geometry, measure the
        /// header and footer, shrink the output area, set the footer and repeat mode, convert the
        /// body, add bookmarks, save, archive, and clear PrintTo.
        /// </summary>
        public override IContentGenerator GenerateOutput(ReportSet reportSet)
        {
            if (!licenseConfigured)
            {
                var key = KeyStorage.GetKey("EoOldKey");
                try
                {
                    var assembly = System.Reflection.Assembly.GetAssembly(typeof(EO.Pdf.Runtime));
                    var version = assembly.GetName().Version;

                    // EO.Pdf assemblies above major version 3 use a different stored key. If
                    // reading the version throws, the key chosen earlier is kept.
                    if (version.Major > 3)
                    {
                        key = KeyStorage.GetKey("EoNewKey");
                    }
                }
                catch { }

                // A custom license key from the settings overrides both stored keys.
                if (!string.IsNullOrEmpty(AdHocSettings.CustomEoPdfLicenseKey))
                {
                    key = AdHocSettings.CustomEoPdfLicenseKey;
                }

                EO.Pdf.Runtime.AddLicense(key);
                licenseConfigured = true;
            }

            EO.Pdf.HtmlToPdf.Options.MaxLoadWaitTime = int.MaxValue;

            // necessary calculations for EO pdf
            float pageHeight = reportSet.PageHeight, pageWidth = reportSet.PageWidth,
                outputAreaHeight = reportSet.OutputAreaHeight, outputAreaWidth = reportSet.OutputAreaWidth,
                outputAreaLeft = reportSet.OutputAreaLeft, outputAreaTop = reportSet.OutputAreaTop;

            EO.Pdf.HtmlToPdf.Options.NoScript = false;
            // The ReportSet values describe the portrait page, so landscape swaps them. For
            // example, width 8.5 and height 11 give PageSize 11 x 8.5, and the output area's x and
            // width come from its top and height.
            if (reportSet.LandscapePrinting)
            {
                EO.Pdf.HtmlToPdf.Options.HeaderHtmlPosition = outputAreaLeft;
                EO.Pdf.HtmlToPdf.Options.OutputArea = new RectangleF(outputAreaTop, outputAreaLeft, outputAreaHeight, outputAreaWidth);
                EO.Pdf.HtmlToPdf.Options.PageSize = new SizeF(pageHeight, pageWidth);
            }
            else
            {
                EO.Pdf.HtmlToPdf.Options.HeaderHtmlPosition = outputAreaTop;
                EO.Pdf.HtmlToPdf.Options.OutputArea = new RectangleF(outputAreaLeft, outputAreaTop, outputAreaWidth, outputAreaHeight);
                EO.Pdf.HtmlToPdf.Options.PageSize = new SizeF(pageWidth, pageHeight);
            }

            // at first generate header only
            PdfDocument pdfHeaderHtml = new PdfDocument();
            string pageHeaderHtml = CustomPageHeader(reportSet);
            pageHeaderHtml = Utility.FixImgTagUrlsForLocalhost(pageHeaderHtml);
            // Both measurements write into the same scratch document, which is never saved. The
            // extra 0.1 adds a small gap to each measured height.
            float headerHeight = EO.Pdf.HtmlToPdf.ConvertHtml(pageHeaderHtml, pdfHeaderHtml).LastPosition + 0.1f;

            string pageFooterHtml = CustomPageFooter(reportSet);
            pageFooterHtml = Utility.FixImgTagUrlsForLocalhost(pageFooterHtml);
            float footerHeight = EO.Pdf.HtmlToPdf.ConvertHtml(pageFooterHtml, pdfHeaderHtml).LastPosition + 0.1f;

            var html = Utility.PrepareEncapsulatedReportHtml(reportSet, true, true);

            // The option stays set through conversion and archiving and is removed only after
            // ArchiveReportOutput.
            reportSet.SetVolatileOption(StandardVolatileOption.PrintTo, "eo.pdf");

            // then generate everything with header
            EO.Pdf.HtmlToPdf.Options.HeaderHtmlFormat = pageHeaderHtml;
            // Reserves bands for the header and footer. Example, portrait: top 0.5, height 10,
            // header 0.6, footer 0.4 give top 1.1, height 9.0, and the footer at 10.1. Landscape
            // does the same on left and width, because on the rotated page those values run down
            // it.
            if (reportSet.LandscapePrinting)
            {
                EO.Pdf.HtmlToPdf.Options.HeaderHtmlPosition = outputAreaLeft;
                outputAreaLeft += headerHeight;
                outputAreaWidth = outputAreaWidth - headerHeight - footerHeight;
                EO.Pdf.HtmlToPdf.Options.FooterHtmlPosition = outputAreaLeft + outputAreaWidth;
                EO.Pdf.HtmlToPdf.Options.OutputArea = new RectangleF(outputAreaTop, outputAreaLeft, outputAreaHeight, outputAreaWidth);
                EO.Pdf.HtmlToPdf.Options.PageSize = new SizeF(pageHeight, pageWidth);
            }
            else
            {
                EO.Pdf.HtmlToPdf.Options.HeaderHtmlPosition = outputAreaTop;
                outputAreaTop += headerHeight;
                outputAreaHeight = outputAreaHeight - headerHeight - footerHeight;
                EO.Pdf.HtmlToPdf.Options.FooterHtmlPosition = outputAreaTop + outputAreaHeight;
                EO.Pdf.HtmlToPdf.Options.OutputArea = new RectangleF(outputAreaLeft, outputAreaTop, outputAreaWidth, outputAreaHeight);
                EO.Pdf.HtmlToPdf.Options.PageSize = new SizeF(pageWidth, pageHeight);
            }

            // generate pdf with configured header
            PdfDocument pdfWithHeader = new PdfDocument();

            if (reportSet.IsDashBoard)
            {
                RepeatTableHeaderAndFooter = false;
            }
            EO.Pdf.HtmlToPdf.Options.RepeatTableHeaderAndFooter = RepeatTableHeaderAndFooter;

            // Options is static, so resetting to null here keeps a footer set by an earlier call
            // from carrying over when this report has none or is not in repeating mode.
            EO.Pdf.HtmlToPdf.Options.FooterHtmlFormat = null;
            var renderingHtml = html;
            if (RepeatTableHeaderAndFooter)
            {
                renderingHtml = PdfToolkit.ProcessHtmlPageBreaks(reportSet, html);
                if (!string.IsNullOrEmpty(reportSet.ProcessedFooter))
                {
                    EO.Pdf.HtmlToPdf.Options.FooterHtmlFormat = pageFooterHtml;

                    // Because the footer is drawn per page, the inline footer span in the body is
                    // cut from its opening tag up to the next "</span>", so the footer does not
                    // print twice. A match at index 0 is not cut.
                    var pageFooterIndex = renderingHtml.IndexOf("<span class='Footer'>");
                    if (pageFooterIndex > 0)
                    {
                        renderingHtml = renderingHtml.Substring(0, pageFooterIndex) + renderingHtml.Substring(renderingHtml.IndexOf("</span>", pageFooterIndex));
                    }
                }
            }

            var headIndex = renderingHtml.IndexOf("<head>");
            if (headIndex >= 0)
            {
                // Same head insertion as the EvoPdf path: table heads and feet render in place as
                // row groups.
                renderingHtml = renderingHtml.Insert(headIndex + 6, @"<style>thead, tfoot {display: table-row-group;}</style>");
            }

            // The setting is in seconds and the option takes milliseconds; for example, 3 becomes
            // 3000.
            EO.Pdf.HtmlToPdf.Options.MinLoadWaitTime = AdHocSettings.EOPdfLoadWaitTime * MillisecondsInSecond;
            // The body is passed through AppendBlockNetworkActivityFlag and then
            // AdjustReportOutput before conversion.
            var builderResult = EO.Pdf.HtmlToPdf.ConvertHtml(AdHocSettings.AdHocConfig.AdjustReportOutput(HtmlToolkit.AppendBlockNetworkActivityFlag(renderingHtml)), pdfWithHeader);

            var groupElements = builderResult.HtmlDocument.GetElementsByClassName("VisualGroup");
            if (reportSet.AddBookmarkForVisualGroup)
            {
                foreach (var group in groupElements)
                {
                    // Each element with class VisualGroup gets a bookmark titled with its first
                    // child's inner text.
                    pdfWithHeader.Bookmarks.Add(group.CreateBookmark(group.ChildElements[0].InnerText));
                }
            }

            // write pdf to memory stream
            byte[] data;
            using (var memoryStream = new MemoryStream())
            {
                pdfWithHeader.Save(memoryStream);
                data = memoryStream.ToArray();
            }

            AdHocSettings.AdHocConfig.ArchiveReportOutput(reportSet, reportSet.Recipients.Split(new char[] { ',', ';' }), this.FileExtension, data);
			reportSet.RemoveVolatileOption(StandardVolatileOption.PrintTo);

            return new FileContentGenerator(Guid.NewGuid().ToString(), data, GetOutputFileName(reportSet.ReportNameSafe), Utility.GetMIMEType(FileExtension.ToUpper()));
        }
    }
}
