namespace Aras.Cmf.Publishing.Xps.Model.GlobalModel
{
    /// <summary>
    /// Metric type of size.
    /// </summary>
    internal enum SizeType
    {
        /// <summary>
        /// Dots size metric.
        /// </summary>
        Dots = 0,

        /// <summary>
        /// Inches size metric.
        /// </summary>
        Inches
    }

    /// <summary>
    /// Table cell type.
    /// </summary>
    internal enum CellType
    {
        /// <summary>
        /// Cell contains only data.
        /// </summary>
        Data = 0,

        /// <summary>
        /// Cell is header cell.
        /// </summary>
        Header,

        /// <summary>
        /// Cell is band cell.
        /// </summary>
        Band
    }

    /// <summary>
    /// Type of head printing.
    /// </summary>
    internal enum HeaderPrintingType
    {
        /// <summary>
        /// Print header only one time.
        /// </summary>
        Single = 0,

        /// <summary>
        /// Print head on each page.
        /// </summary>
        ForEachPage
    }
}
