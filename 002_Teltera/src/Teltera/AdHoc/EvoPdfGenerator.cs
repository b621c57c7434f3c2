/*
 * Turns a report set into a PDF with the EvoPdf HTML-to-PDF converter, then archives the bytes and
 * returns them as a downloadable file. GenerateOutput builds the report HTML, inserts a style rule
 * and passes the result to ConvertHtmlToPdf. ConvertHtmlToPdf sizes the converter from the
 * configured page size and margins, maps the page size to EvoPdf's enumeration and calls
 * RenderHeaderAndFooter before converting the body. RenderHeaderAndFooter measures the header and
 * footer by converting each one on that same converter, so it has to run before the body
 * conversion.
 */
using System;
using EvoPdf;
using Teltera.Controls;
using Newtonsoft.Json;
using System.Security.Cryptography;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc
{
    [Serializable]
    public class EvoPdfGenerator : PdfGeneratorBase
    {
        /// <summary>
        /// Runs the inherited placeholder processing first, then swaps the page-number and
        /// total-pages placeholders for the converter's page tokens. Only the exact capitalised and
        /// lower-case spellings are matched, so "[Pagenumber]" passes through unchanged. Null or
        /// empty input is returned as is, without calling the inherited step.
        /// </summary>
        private string ProcessHeadersAndFootersFull(string item)
        {
            if (string.IsNullOrEmpty(item))
                return item;

            item = ProcessHeadersAndFooters(item);

            return item
                .Replace("[PageNumber]", "&p;")
                .Replace("[pagenumber]", "&p;")
                .Replace("[totalpages]", "&P;")
                .Replace("[TotalPages]", "&P;");
        }

        /// <summary>
        /// Builds the full report HTML, converts it to PDF bytes, archives them for the recipients,
        /// clears the PrintTo volatile option and returns the bytes under a new GUID id, with a
        /// file name and MIME type taken from FileExtension.
        /// </summary>
        public override IContentGenerator GenerateOutput(ReportSet reportSet)
        {
            string html = PrepareReportSetHtml(reportSet, true, true);
            // The match is case-sensitive and finds only the first "<head>". The +6 skips the
            // tag's six characters, so the style goes just inside it and table heads and feet
            // render in place as ordinary row groups. Without a lowercase "<head>" the HTML is
            // left unchanged.
            int headIndex = html.IndexOf("<head>");
            if (headIndex >= 0)
            {
                html = html.Insert(headIndex + 6, @"<style>thead, tfoot {display: table-row-group;}</style>");
            }
            byte[] data = ConvertHtmlToPdf(AdHocSettings.AdHocConfig.AdjustReportOutput(html), reportSet);

            // Recipients are split on both commas and semicolons. Split is called without
            // RemoveEmptyEntries, so "a@x;;b@x" yields three entries, one of them empty.
            AdHocSettings.AdHocConfig.ArchiveReportOutput(reportSet, reportSet.Recipients.Split(new char[] { ',', ';' }), this.FileExtension, data);
			reportSet.RemoveVolatileOption(StandardVolatileOption.PrintTo);

            return new FileContentGenerator(Guid.NewGuid().ToString(), data, GetOutputFileName(reportSet.ReportNameSafe), Utility.GetMIMEType(FileExtension.ToUpper()));
        }

        /// <summary>
        /// Builds the page header and footer elements and sizes their bands. Each piece of HTML is
        /// first converted on its own with the same converter, and the height of the last page that
        /// conversion produced becomes the header or footer height. Elements are attached, and
        /// their bands switched on, only after both measurements and only for non-empty parts. If a
        /// measurement throws, it is ignored: the height keeps whatever value the converter already
        /// held, and the element is still attached.
        /// </summary>
        private void RenderHeaderAndFooter(HtmlToPdfConverter htmlToPdfConverter, ReportSet reportSet)
        {
            var processedPageHeader = reportSet.ProcessedPageHeader;
            var headerDateTime = "";
            // Adds a two-cell strip: date and time on the left, page number on the right. For
            // example, with only ShowPageNumber set, the left cell is empty and the right cell
            // holds "Page [PageNumber]". The placeholders are resolved later by
            // ProcessHeadersAndFootersFull.
            if (reportSet.ShowDateTime || reportSet.ShowPageNumber)
            {
                headerDateTime = string.Format(@"<table style=""width:100%""><tr><td style=""text-align: left;"">{0}</td><td style=""text-align: right;"">{1}</td></tr></table>",
                                                                   (reportSet.ShowDateTime ? "[Date] - [Time]" : ""),
                                                                   (reportSet.ShowPageNumber ? "Page [PageNumber]" : ""));
            }

            // The strip goes above the report's own header text. As a result the header is
            // non-empty whenever either flag is set, even if ProcessedPageHeader is null or empty.
            processedPageHeader = headerDateTime + processedPageHeader;

            HtmlToPdfVariableElement pageHeaderHtml = null;
            if (!string.IsNullOrEmpty(processedPageHeader))
            {
                var headerToRender = ProcessHeadersAndFootersFull(processedPageHeader);
                pageHeaderHtml = new HtmlToPdfVariableElement(headerToRender, null);
                pageHeaderHtml.Height = 0;
                // Five units of spacing under the header keep the body from touching it; the
                // footer gets the same gap above it.
                pageHeaderHtml.BottomSpacing = 5;

                try
                {
                    htmlToPdfConverter.ConvertHtml(headerToRender, null);
                    htmlToPdfConverter.PdfHeaderOptions.HeaderHeight = htmlToPdfConverter.ConversionSummary.LastPageRectangle.Height;
                }
                catch
                {
                }
            }

            var processedPageFooter = reportSet.ProcessedFooter;
            HtmlToPdfVariableElement pageFooterHtml = null;
            if (!string.IsNullOrEmpty(processedPageFooter))
            {
                // The footer is wrapped in a div whose text-align comes from
                // FooterJustificationInner, so its alignment holds inside the footer band.
                string footerToRender = string.Format("<div style=\"text-align:{1};\">{0}</div>", ProcessHeadersAndFootersFull(processedPageFooter), AlignToolkit.AlignToCssTextAlign(reportSet.FooterJustificationInner, false));
                pageFooterHtml = new HtmlToPdfVariableElement(footerToRender, null);
                pageFooterHtml.Height = 0;
                pageFooterHtml.TopSpacing = 5;

                try
                {
                    htmlToPdfConverter.ConvertHtml(footerToRender, null);
                    htmlToPdfConverter.PdfFooterOptions.FooterHeight = htmlToPdfConverter.ConversionSummary.LastPageRectangle.Height;
                }
                catch { }
            }

            // Attaching happens only here, after both trial conversions, so the measuring runs do
            // not render the header or footer.
            if(pageHeaderHtml != null)
            {
                htmlToPdfConverter.PdfDocumentOptions.ShowHeader = true;
                htmlToPdfConverter.PdfHeaderOptions.AddElement(pageHeaderHtml);
            }
            if(pageFooterHtml != null)
            {
                htmlToPdfConverter.PdfDocumentOptions.ShowFooter = true;
                htmlToPdfConverter.PdfFooterOptions.AddElement(pageFooterHtml);
            }
        }

        /// <summary>
        /// The page size is multiplied by 72, so it is taken in inches and turned into points;
        /// margins are then subtracted, and the result is scaled by 96/72 to CSS pixels for the
        /// converter viewport. Example: an 8.5 x 11 page with 36-point margins gives 612-72 = 540
        /// by 792-72 = 720 points, which become viewports of 720 and 960 pixels.
        /// </summary>
        private byte[] ConvertHtmlToPdf(string html, ReportSet reportSet)
        {
            var pdfPageSize = AdHocSettings.PdfPageSize;
            var pdfPageMargin = AdHocSettings.PdfPageMargin;
            byte[] result = null;

            var pdfContentWidth = (int)Math.Truncate(pdfPageSize.Width * 72d - pdfPageMargin.Left - pdfPageMargin.Right);
            var pdfContentHeight = (int)Math.Truncate(pdfPageSize.Height * 72d - pdfPageMargin.Top - pdfPageMargin.Bottom);
            var pdfViewportWidth = (int)Math.Truncate(pdfContentWidth * 96d / 72d);
            var pdfViewportHeight = (int)Math.Truncate(pdfContentHeight * 96d / 72d);

            HtmlToPdfConverter htmlToPdfConverter = null;
            // In landscape the rendered width is the page's long side, so the viewport built from
            // the content height is used (960 pixels in the example above).
            if (reportSet.LandscapePrinting)
            {
                htmlToPdfConverter = new HtmlToPdfConverter(pdfViewportHeight);
            }
            else
            {
                htmlToPdfConverter = new HtmlToPdfConverter(pdfViewportWidth);
            }
            // The license key is looked up by name in KeyStorage before any conversion, including
            // the trial header and footer conversions.
            htmlToPdfConverter.LicenseKey = KeyStorage.GetKey("EvoKey");
            // The size is always passed in its portrait form; rotation comes only from
            // PdfPageOrientation on the next line.
            htmlToPdfConverter.PdfDocumentOptions.PdfPageSize = GetEvoPdfPageSize(pdfPageSize);
            htmlToPdfConverter.PdfDocumentOptions.PdfPageOrientation = reportSet.LandscapePrinting ? PdfPageOrientation.Landscape : PdfPageOrientation.Portrait;
            htmlToPdfConverter.PdfDocumentOptions.AvoidImageBreak = true;
            htmlToPdfConverter.PdfDocumentOptions.AvoidTextBreak = true;
            htmlToPdfConverter.PdfDocumentOptions.TopMargin = pdfPageMargin.Top;
            htmlToPdfConverter.PdfDocumentOptions.BottomMargin = pdfPageMargin.Bottom;
            htmlToPdfConverter.PdfDocumentOptions.LeftMargin = pdfPageMargin.Left;
            htmlToPdfConverter.PdfDocumentOptions.RightMargin = pdfPageMargin.Right;
            // Keeps each table row whole on one page instead of splitting it across a page break.
            htmlToPdfConverter.PdfDocumentOptions.AvoidHtmlElementsBreakSelectors = new string[] { "tr" };
            // The || short-circuits, so Detail is read only when HasDetail is true.
            htmlToPdfConverter.PdfDocumentOptions.TableHeaderRepeatEnabled = !reportSet.HasDetail || reportSet.Detail.ExtraColumn == null; // Headers only supported when no list box

            // Must run before the body conversion below: it performs trial conversions on this
            // converter and sets the header and footer options that the body conversion then uses.
            RenderHeaderAndFooter(htmlToPdfConverter, reportSet);
            try
            {
            	// The error is logged under this method's name and rethrown with throw;, so
            	// callers get the original exception and stack trace.
            	result = htmlToPdfConverter.ConvertHtml(html, null);
            }
            catch(Exception err)
            {
            	result = null;
            	Log.WriteError("EvoPdfGenerator::ConvertHtmlToPdf", err);
            	throw;
            }
            
			return result;
        }

        /// <summary>
        /// Maps each listed size to the EvoPdf size of the same name by equality checks in turn.
        /// Any value not listed falls through to A4.
        /// </summary>
        private static EvoPdf.PdfPageSize GetEvoPdfPageSize(Teltera.AdHoc.PdfPageSize pdfPageSize)
        {
            if (pdfPageSize == PdfPageSize.A4)
                return EvoPdf.PdfPageSize.A4;
            if (pdfPageSize == PdfPageSize.Flsa)
                return EvoPdf.PdfPageSize.Flsa;
            if (pdfPageSize == PdfPageSize.HalfLetter)
                return EvoPdf.PdfPageSize.HalfLetter;
            if (pdfPageSize == PdfPageSize.Ledger)
                return EvoPdf.PdfPageSize.Ledger;
            if (pdfPageSize == PdfPageSize.Legal)
                return EvoPdf.PdfPageSize.Legal;
            if (pdfPageSize == PdfPageSize.Letter)
                return EvoPdf.PdfPageSize.Letter;
            if (pdfPageSize == PdfPageSize.Letter11x17)
                return EvoPdf.PdfPageSize.Letter11x17;
            if (pdfPageSize == PdfPageSize.Note)
                return EvoPdf.PdfPageSize.Note;
            if (pdfPageSize == PdfPageSize.A0)
                return EvoPdf.PdfPageSize.A0;
            if (pdfPageSize == PdfPageSize.A1)
                return EvoPdf.PdfPageSize.A1;
            if (pdfPageSize == PdfPageSize.A2)
                return EvoPdf.PdfPageSize.A2;
            if (pdfPageSize == PdfPageSize.A3)
                return EvoPdf.PdfPageSize.A3;
            if (pdfPageSize == PdfPageSize.A5)
                return EvoPdf.PdfPageSize.A5;
            if (pdfPageSize == PdfPageSize.A6)
                return EvoPdf.PdfPageSize.A6;
            if (pdfPageSize == PdfPageSize.A7)
                return EvoPdf.PdfPageSize.A7;
            if (pdfPageSize == PdfPageSize.A8)
                return EvoPdf.PdfPageSize.A8;
            if (pdfPageSize == PdfPageSize.A9)
                return EvoPdf.PdfPageSize.A9;
            if (pdfPageSize == PdfPageSize.A10)
                return EvoPdf.PdfPageSize.A10;
            if (pdfPageSize == PdfPageSize.B0)
                return EvoPdf.PdfPageSize.B0;
            if (pdfPageSize == PdfPageSize.B1)
                return EvoPdf.PdfPageSize.B1;
            if (pdfPageSize == PdfPageSize.B2)
                return EvoPdf.PdfPageSize.B2;
            if (pdfPageSize == PdfPageSize.B3)
                return EvoPdf.PdfPageSize.B3;
            if (pdfPageSize == PdfPageSize.B4)
                return EvoPdf.PdfPageSize.B4;
            if (pdfPageSize == PdfPageSize.B5)
                return EvoPdf.PdfPageSize.B5;
            if (pdfPageSize == PdfPageSize.ArchA)
                return EvoPdf.PdfPageSize.ArchA;
            if (pdfPageSize == PdfPageSize.ArchB)
                return EvoPdf.PdfPageSize.ArchB;
            if (pdfPageSize == PdfPageSize.ArchC)
                return EvoPdf.PdfPageSize.ArchC;
            if (pdfPageSize == PdfPageSize.ArchD)
                return EvoPdf.PdfPageSize.ArchD;
            if (pdfPageSize == PdfPageSize.ArchE)
                return EvoPdf.PdfPageSize.ArchE;

            return EvoPdf.PdfPageSize.A4;
        }
    }
}
