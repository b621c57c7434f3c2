/*
 * Copies the page size, padding, size unit, border widths and header mode out of a parsed
 * IncomeData, and adds the output file name. The setters are private, so the values stay as the
 * constructor copied them. IncomeData has already checked that the measures are positive.
 */
namespace Aras.Cmf.Publishing.Xps.Model.GlobalModel
{
    internal class PrinterSettings
    {
        internal PrinterSettings(IncomeData data, string fileName)
        {
            this.PageWidth = data.PageWidth;
            this.PageHeight = data.PageHeight;
            this.PagePadding = data.PagePadding;
            this.SizeType = data.SizeType;
            this.OuterBorderWidth = data.OuterBorderWidth;
            this.InnerBorderWidth = data.InnerBorderWidth;
            this.HeaderPrintingType = data.HeaderPrintingType;
            this.FileName = fileName;
        }

        internal double PageWidth { get; private set; }

        internal double PageHeight { get; private set; }

        internal double PagePadding { get; private set; }

        internal SizeType SizeType { get; private set; }

        internal double OuterBorderWidth { get; private set; }

        internal double InnerBorderWidth { get; private set; }

        internal HeaderPrintingType HeaderPrintingType { get; private set; }

        internal string FileName { get; private set; }
    }
}
