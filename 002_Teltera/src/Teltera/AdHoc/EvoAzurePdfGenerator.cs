/*
 * Turns a report set into a PDF by sending its HTML to a remote EvoPdf HTML-to-PDF service, then
 * archives the bytes and wraps them as downloadable file content. GenerateOutput prepares the HTML
 * and calls ExportHtmlToService. That method builds a converter from the stored service settings
 * and the global page settings. RenderHeaderAndFooter then attaches header and footer HTML whose
 * tokens have been rewritten, and the converted bytes flow back for archiving. The PrintTo
 * volatile option is cleared on both the success and the failure path. Each call builds its own
 * converter, so calls share only the service configuration.
 */
using EvoPdf.HtmlToPdfClient;
using Teltera.Controls;
using System;

namespace Teltera.AdHoc
{
	[Serializable]
   public class EvoAzurePdfGenerator : PdfGeneratorBase
	{
	   /// <summary>
	   /// Holds the address, port and optional password of the conversion service; the constructor
	   /// guarantees it is non-null with a non-empty IP, but the port is not checked.
	   /// </summary>
	   public EvoPdfAzureCloudServiceConfig CloudServiceConfig { get; set; }

		/// <summary>
		/// Null or empty input comes back unchanged. Otherwise the base processing runs first, then
		/// the page tokens are rewritten to the &amp;p; and &amp;P; forms. Only the exact casings
		/// listed are matched, so "[PAGENUMBER]" passes through untouched.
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

		public EvoAzurePdfGenerator(EvoPdfAzureCloudServiceConfig cloudServiceConfig)
		{
			// A null config and a config without an IP fail with the same localized message, so
			// the exception text does not tell the two cases apart.
			if (cloudServiceConfig == null)
			   throw new Exception(ManagedResources.Instance["EvoCloudServiceConfigInvalid"]);
		   if (string.IsNullOrEmpty(cloudServiceConfig.WebServiceIp))
            throw new Exception(ManagedResources.Instance["EvoCloudServiceConfigInvalid"]);

		   this.CloudServiceConfig = cloudServiceConfig;
		}

	   private void RenderHeaderAndFooter(HtmlToPdfConverter htmlToPdfConverter, ReportSet reportSet)
      {
         string header = reportSet.ProcessedPageHeader;
         string datetimepageheader = "";
         // With ShowDateTime true and ShowPageNumber false, the table holds "[Date] - [Time]" on
         // the left and an empty right cell. With both false, nothing is prepended.
         if (reportSet.ShowDateTime || reportSet.ShowPageNumber)
         {
            datetimepageheader = string.Format("<table style=\"width:100%\"><tr><td style=\"text-align: left;\">{0}</td><td style=\"text-align: right;\">{1}</td></tr></table>",
               reportSet.ShowDateTime ? "[Date] - [Time]" : "",
               reportSet.ShowPageNumber ? "Page [PageNumber]" : "");
         }
         // The date and page table goes above the report's own header, so a report with no header
         // of its own still gets a header when either flag is set.
         header = datetimepageheader + header;
         if (!string.IsNullOrEmpty(header))
         {
            // The header is switched on only when there is header text, so an empty header leaves
            // the converter's default in place.
            htmlToPdfConverter.PdfDocumentOptions.ShowHeader = true;
            HtmlToPdfVariableElement vHeaderElement =
               new HtmlToPdfVariableElement(ProcessHeadersAndFootersFull(header), null);
            
            // The 5-unit spacing below the header and above the footer separates them from the
            // page body. Only the header receives the date and page table; the footer is used as
            // given.
            vHeaderElement.Height = 0;
            vHeaderElement.BottomSpacing = 5;
            htmlToPdfConverter.PdfHeaderOptions.AddElement(vHeaderElement);
         }
         string footer = reportSet.ProcessedFooter;
         if (!string.IsNullOrEmpty(footer))
         {
            htmlToPdfConverter.PdfDocumentOptions.ShowFooter = true;
            HtmlToPdfVariableElement vFooterElement =
               new HtmlToPdfVariableElement(ProcessHeadersAndFootersFull(footer), null);

            vFooterElement.Height = 0;
            vFooterElement.TopSpacing = 5;
            htmlToPdfConverter.PdfFooterOptions.AddElement(vFooterElement);
         }
      }

      /// <summary>
      /// Conversion errors are logged and rethrown, so no empty file is archived or returned
      /// as content; the caller gets the exception instead.
      /// </summary>
      public override IContentGenerator GenerateOutput(ReportSet reportSet)
      {
         string html = PrepareReportSetHtml(reportSet, true, true);
         byte[] file = null;
         try
         {
            // The HTML passes through AdjustReportOutput before conversion, so the PDF reflects
            // that final adjustment and not the raw prepared HTML.
            file = ExportHtmlToService(AdHocSettings.AdHocConfig.AdjustReportOutput(html), reportSet);
         }
         catch (Exception e)
         {
            Log.WriteError("EvoAzurePdfGenerator::GenerateOutput", e);
            // PrintTo must be cleared before rethrowing as well, or it would stay set on the
            // report set after a failed export.
            reportSet.RemoveVolatileOption(StandardVolatileOption.PrintTo);
            throw;
         }
         AdHocSettings.AdHocConfig.ArchiveReportOutput(reportSet, reportSet.Recipients.Split(new char[] { ',', ';' }), FileExtension, file);
         reportSet.RemoveVolatileOption(StandardVolatileOption.PrintTo);
         // A fresh GUID becomes the content identifier, so repeated exports of the same report
         // never share an id.
         return new FileContentGenerator(System.Guid.NewGuid().ToString(),
                                         file,
                                         GetOutputFileName(reportSet.ReportNameSafe),
                                         Utility.GetMIMEType(FileExtension.ToUpper()));
      }

      private byte[] ExportHtmlToService(string html, ReportSet reportSet)
      {
         // Page size and margins come from global settings and apply to every report; only the
         // orientation is taken from the report set.
         PdfPageSize pageSize = AdHocSettings.PdfPageSize;
         PdfPageMargin margin = AdHocSettings.PdfPageMargin;
         byte[] ret = null;

         HtmlToPdfConverter converter =
            new HtmlToPdfConverter(
               CloudServiceConfig.WebServiceIp,
               CloudServiceConfig.WebServicePort);
         // The password is sent only when one is configured; an empty value leaves the converter's
         // own default.
         if (!string.IsNullOrEmpty(CloudServiceConfig.WebServicePassword))
         {
            converter.ServicePassword = CloudServiceConfig.WebServicePassword;
         }
         converter.LicenseKey = KeyStorage.GetKey("EvoKey");
         converter.PdfDocumentOptions.PdfPageSize = GetEvoPdfPageSize(pageSize);
         converter.PdfDocumentOptions.PdfPageOrientation =
            reportSet.LandscapePrinting ? EvoPdf.HtmlToPdfClient.PdfPageOrientation.Landscape : EvoPdf.HtmlToPdfClient.PdfPageOrientation.Portrait;

         // Turn AvoidTextBreak and AvoidImageBreak mode on
         converter.PdfDocumentOptions.AvoidImageBreak = true;
         converter.PdfDocumentOptions.AvoidTextBreak = true;

         converter.PdfDocumentOptions.TopMargin = margin.Top;
         converter.PdfDocumentOptions.BottomMargin = margin.Bottom;
         converter.PdfDocumentOptions.LeftMargin = margin.Left;
         converter.PdfDocumentOptions.RightMargin = margin.Right;

         // Table rows are kept whole across page breaks, which together with the text and image
         // settings stops a row being cut between pages.
         converter.PdfDocumentOptions.AvoidHtmlElementsBreakSelectors = new string[] {"tr"};
         // The header and footer must be attached before ConvertHtml runs, because the conversion
         // reads them from the converter options.
         RenderHeaderAndFooter(converter, reportSet);
         try
         {
            ret = converter.ConvertHtml(html, null);
         }
         catch (Exception e)
         {
            ret = null;
            // The failure is logged here under its own tag and then again by GenerateOutput, so
            // one failed conversion produces two error entries.
            Log.WriteError("EvoAzurePdfGenerator::ConvertHtmlToPdf", e);
            throw;
         }
         return ret;
      }

      /// <summary>
      /// Maps each local page size to the EvoPdf value of the same name. Any value not listed,
      /// including one added later to the local enum, silently falls back to A4.
      /// </summary>
      private static EvoPdf.HtmlToPdfClient.PdfPageSize GetEvoPdfPageSize(PdfPageSize pdfPageSize)
      {
         if (pdfPageSize == PdfPageSize.A4) return EvoPdf.HtmlToPdfClient.PdfPageSize.A4;
         if (pdfPageSize == PdfPageSize.Flsa) return EvoPdf.HtmlToPdfClient.PdfPageSize.Flsa;
         if (pdfPageSize == PdfPageSize.HalfLetter) return EvoPdf.HtmlToPdfClient.PdfPageSize.HalfLetter;
         if (pdfPageSize == PdfPageSize.Ledger) return EvoPdf.HtmlToPdfClient.PdfPageSize.Ledger;
         if (pdfPageSize == PdfPageSize.Legal) return EvoPdf.HtmlToPdfClient.PdfPageSize.Legal;
         if (pdfPageSize == PdfPageSize.Letter) return EvoPdf.HtmlToPdfClient.PdfPageSize.Letter;
         if (pdfPageSize == PdfPageSize.Letter11x17) return EvoPdf.HtmlToPdfClient.PdfPageSize.Letter11x17;
         if (pdfPageSize == PdfPageSize.Note) return EvoPdf.HtmlToPdfClient.PdfPageSize.Note;
         if (pdfPageSize == PdfPageSize.A0) return EvoPdf.HtmlToPdfClient.PdfPageSize.A0;
         if (pdfPageSize == PdfPageSize.A1) return EvoPdf.HtmlToPdfClient.PdfPageSize.A1;
         if (pdfPageSize == PdfPageSize.A2) return EvoPdf.HtmlToPdfClient.PdfPageSize.A2;
         if (pdfPageSize == PdfPageSize.A3) return EvoPdf.HtmlToPdfClient.PdfPageSize.A3;
         if (pdfPageSize == PdfPageSize.A5) return EvoPdf.HtmlToPdfClient.PdfPageSize.A5;
         if (pdfPageSize == PdfPageSize.A6) return EvoPdf.HtmlToPdfClient.PdfPageSize.A6;
         if (pdfPageSize == PdfPageSize.A7) return EvoPdf.HtmlToPdfClient.PdfPageSize.A7;
         if (pdfPageSize == PdfPageSize.A8) return EvoPdf.HtmlToPdfClient.PdfPageSize.A8;
         if (pdfPageSize == PdfPageSize.A9) return EvoPdf.HtmlToPdfClient.PdfPageSize.A9;
         if (pdfPageSize == PdfPageSize.A10) return EvoPdf.HtmlToPdfClient.PdfPageSize.A10;
         if (pdfPageSize == PdfPageSize.B0) return EvoPdf.HtmlToPdfClient.PdfPageSize.B0;
         if (pdfPageSize == PdfPageSize.B1) return EvoPdf.HtmlToPdfClient.PdfPageSize.B1;
         if (pdfPageSize == PdfPageSize.B2) return EvoPdf.HtmlToPdfClient.PdfPageSize.B2;
         if (pdfPageSize == PdfPageSize.B3) return EvoPdf.HtmlToPdfClient.PdfPageSize.B3;
         if (pdfPageSize == PdfPageSize.B4) return EvoPdf.HtmlToPdfClient.PdfPageSize.B4;
         if (pdfPageSize == PdfPageSize.B5) return EvoPdf.HtmlToPdfClient.PdfPageSize.B5;
         if (pdfPageSize == PdfPageSize.ArchA) return EvoPdf.HtmlToPdfClient.PdfPageSize.ArchA;
         if (pdfPageSize == PdfPageSize.ArchB) return EvoPdf.HtmlToPdfClient.PdfPageSize.ArchB;
         if (pdfPageSize == PdfPageSize.ArchC) return EvoPdf.HtmlToPdfClient.PdfPageSize.ArchC;
         if (pdfPageSize == PdfPageSize.ArchD) return EvoPdf.HtmlToPdfClient.PdfPageSize.ArchD;
         if (pdfPageSize == PdfPageSize.ArchE) return EvoPdf.HtmlToPdfClient.PdfPageSize.ArchE;
         return EvoPdf.HtmlToPdfClient.PdfPageSize.A4;
      }

   }
}
