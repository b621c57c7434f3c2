/*
 * Exports a report set as its RDL XML definition. The report set writes itself into an XmlWriter
 * over a StringBuilder. The text is then passed through AdjustReportOutput, UTF-8 encoded,
 * archived for the recipients and returned as a file.
 */
using System;
using System.Text;
using System.Xml;
using Teltera.Controls;

namespace Teltera.AdHoc
{
    [Serializable]
    public class RdlReportOutputGenerator : ReportOutputGenerator
    {
        public override string FileExtension
        {
            get
            {
                return "rdl";
            }
        }

        public override IContentGenerator GenerateOutput(ReportSet reportSet)
        {
            StringBuilder generator = new StringBuilder();
            XmlWriter writer = XmlWriter.Create(generator);
            reportSet.WriteRdl(writer);
            // Flush and Close must come before reading the builder, or buffered XML would be
            // missing from the output.
            writer.Flush();
            writer.Close();
            byte[] bytes = Encoding.UTF8.GetBytes(AdHocSettings.AdHocConfig.AdjustReportOutput(generator.ToString()));
            AdHocSettings.AdHocConfig.ArchiveReportOutput(reportSet, reportSet.Recipients.Split(new char[] { ',', ';' }), this.FileExtension, bytes);
            // Unlike the other generators here, this one passes no MIME type.
            return new FileContentGenerator(Guid.NewGuid().ToString(), bytes, this.GetOutputFileName(reportSet.ReportNameSafe));
        }
    }
}
