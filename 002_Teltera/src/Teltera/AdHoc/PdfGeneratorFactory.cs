/*
 * Picks the PDF output generator for a print mode, returning null when no branch matches or a
 * branch's prerequisite is missing. iTextSharp needs its DLL, the Azure service needs a config,
 * and Custom needs a registered exporter.
 */
namespace Teltera.AdHoc
{
	internal static class PdfGeneratorFactory
   {
      public static ReportOutputGenerator Get(PdfMode PdfPrintMode)
      {
         ReportOutputGenerator output = null;
         if (AdHocSettings.ITextSharpDllExists && PdfPrintMode == PdfMode.iTextSharp)
         {
            output = new ITextSharpPdfGenerator();
            ((ITextSharpPdfGenerator)output).OutputType = ITextSharpOutputType.Pdf;
         }
         else if (PdfPrintMode == PdfMode.EOPDF)
         {
            output = new Html2PdfGenerator();
         }
         else if (PdfPrintMode == PdfMode.PhantomJs)
         {
            output = new PhantomJSPdfGenerator();
         }
         else if (PdfPrintMode == PdfMode.EvoPdf)
         {
            output = new EvoPdfGenerator();
         }
         else if (PdfPrintMode == PdfMode.EvoPdfAzureCloudService && AdHocSettings.EvoAzureServiceConfig != null)
         {
            output = new EvoAzurePdfGenerator(AdHocSettings.EvoAzureServiceConfig);
         }
         else if (PdfPrintMode == PdfMode.Custom && AdHocSettings.CustomPdfExporter != null)
         {
            // Custom mode returns the exporter instance held in AdHocSettings rather than a new
            // object, so every caller shares that one instance.
            output = AdHocSettings.CustomPdfExporter;
         }
         return output;
      }
   }
}
