/*
 * Pairs a column's header cell with its initial width and counts the rows filled so far.
 * CreatePrePrintDataCell reads that count as the next row and then raises it.
 */
namespace Aras.Cmf.Publishing.Xps.Model.PrePrintModel
{
    internal class PrePrintColumnData
    {
        internal PrePrintColumnData(PrePrintCell header, double initialWidth)
        {
            this.Header = header;
            this.InitialWidth = initialWidth;
            this.ColumnElementsCount = 0;
        }

        internal PrePrintCell Header { get; private set; }

        internal double InitialWidth { get; private set; }

        internal int ColumnElementsCount { get; set; }
    }
}
