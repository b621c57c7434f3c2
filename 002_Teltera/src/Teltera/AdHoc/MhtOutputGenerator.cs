/*
 * Exports a report set as an MHTML document, saved under the xls extension by the parameterless
 * constructor. For landscape exports to Excel it injects Office namespaces and print settings. The
 * text is then passed through AdjustReportOutput, archived for the recipients and returned as a
 * downloadable file.
 */
using System;
using System.Xml.Serialization;
using Teltera.Controls;

namespace Teltera.AdHoc
{
    [Serializable]
    internal class MhtOutputGenerator : HtmlOutputGenerator
    {
        public override string FileExtension
        {
            get
            {
                return OutputFileExtension;
            }
        }

        public override IContentGenerator GenerateOutput(ReportSet reportSet)
        {
            Mht mht = new Mht();

            // The HTML is converted to MHT first, so the Office replacements below act on the MHT
            // text. Only the exact "<html>" and "</head>" strings match, and string.Replace
            // changes every occurrence.
            string html = mht.ConvertHTMLtoMHT(GenerateHtml(reportSet, false, true, 0, 0));

            // Applies only when landscape printing is on and the volatile ExportToExcel option is
            // truthy.
            if (reportSet.LandscapePrinting && Utility.GetBool(reportSet.GetVolatileOption(StandardVolatileOption.ExportToExcel)))
            {
                html = html.Replace("<html>", "<html xmlns:o='urn:schemas-microsoft-com:office:office'\r\n" +
                    "xmlns:x='urn:schemas-microsoft-com:office:excel'\r\n" +
                    "xmlns='http://www.w3.org/TR/REC-html40'>");

                // Adds a landscape @page rule and, inside an Office conditional comment, worksheet
                // print settings, placed just before </head>.
                html = html.Replace("</head>",
                    "<style>\r\n" +
                    "@page\r\n" +
                        "{margin:.5in .75in .5in .75in;\r\n" +
                        "mso-header-margin:.5in;\r\n" +
                        "mso-footer-margin:.5in;\r\n" +
                        "mso-page-orientation:landscape;}\r\n" +
                        "</style>\r\n" +
                        "<!--[if gte mso 9]><xml>\r\n" +
                        "<x:ExcelWorkbook>\r\n" +
                    "<x:ExcelWorksheets>\r\n" +
                        "<x:ExcelWorksheet>\r\n" +
                        "<x:WorksheetOptions>\r\n" +
                        "<x:Print>\r\n" +
                        "<x:ValidPrinterInfo/>\r\n" +
                        "<x:PaperSizeIndex>9</x:PaperSizeIndex>\r\n" +
                        "<x:HorizontalResolution>600</x:HorizontalResolution>\r\n" +
                        "<x:VerticalResolution>600</x:VerticalResolution>\r\n" +
                        "</x:Print>\r\n" +
                        "</x:WorksheetOptions>\r\n" +
                        "</x:ExcelWorksheet>\r\n" +
                    "</x:ExcelWorksheets>\r\n" +
                    "</x:ExcelWorkbook>\r\n" +
                    "</xml><![endif]--></head>");
            }

            // The same adjusted UTF-8 bytes are archived and returned.
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(AdHocSettings.AdHocConfig.AdjustReportOutput(html));
            // Recipients are split on commas and semicolons; empty entries from doubled or
            // trailing separators are kept.
            AdHocSettings.AdHocConfig.ArchiveReportOutput(reportSet, reportSet.Recipients.Split(new char[] { ',', ';' }), OutputFileExtension, bytes);

            return new FileContentGenerator(Guid.NewGuid().ToString(), bytes, GetOutputFileName(reportSet.ReportNameSafe),
                Utility.GetMIMEType(OutputFileExtension.ToUpper()));
        }

        public MhtOutputGenerator() : base("xls") { }
        public MhtOutputGenerator(string outputFileExtension) : base(outputFileExtension) { }
    }
}
