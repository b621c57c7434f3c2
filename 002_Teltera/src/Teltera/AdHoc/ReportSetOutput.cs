using System;

namespace Teltera.AdHoc
{
    /// <summary>
    /// Exports a report set through the output generator registered in AdHocSettings.OutputTypes
    /// under the output key (as rs.aspx does, "XLS" meaning "XLS(MIME)").
    /// </summary>
    internal static class ReportSetOutput
    {
        internal static byte[] GenerateOutput(this ReportSet reportSet, string output)
        {
            string key = string.Equals(output, "XLS", StringComparison.OrdinalIgnoreCase) ? "XLS(MIME)" : output;
            ReportOutputGenerator generator = AdHocSettings.OutputTypes[key];
            if (generator == null)
                throw new ArgumentException("Unknown output type " + output, "output");
            return generator.GenerateOutput(reportSet).Content;
        }
    }
}
