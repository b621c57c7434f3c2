using System.Linq;
using System.Windows;

namespace Aras.Cmf.Publishing.Xps.Model.GlobalModel
{
    /// <summary>
    /// This class describes a table cell placed in the grid used in printing process.
    /// </summary>
    internal class Cell
    {
        /// <summary>
        /// Creates a new instance of <see cref="Cell"/> class.
        /// </summary>
        /// <param name="contentElement">
        /// The content element that represents table cell's content.
        /// </param>
        /// <param name="row">
        /// Indirect index of cell inside grid. The index is synchronized to closest cell's row start.
        /// </param>
        /// <param name="column">
        /// Indirect index of cell inside grid. The index is synchronized to cell's column start.
        /// </param>
        /// <param name="rowSpan">
        /// The number of rows spanned by table cell represented by this instance.
        /// </param>
        /// <param name="columnSpan">
        /// The number of columns spanned by table cell represented by this instance.
        /// </param>
        /// <param name="padding">
        /// The padding at the corners of the table cell. WPF padding logic value.
        /// </param>
        internal Cell(
            FrameworkElement contentElement,
            int row,
            int column,
            int rowSpan,
            int columnSpan,
            double[] padding)
        {
            // Row and column are the starting grid indices; spans extend right and down from them.
            this.ContentElement = contentElement;
            this.Row = row;
            this.Column = column;
            this.RowSpan = rowSpan;
            this.ColumnSpan = columnSpan;
            // Keeps at most the first four values; a shorter array stays short, so readers must
            // not assume four entries, and a null array throws.
            this.Padding = padding.Take(4).ToArray();
        }

        /// <summary>
        /// Gets an array as contained values represents tables margins at the the corners of the table cell.
        /// </summary>
        internal double[] Padding { get; set; }

        /// <summary>
        /// Gets an element that represents content shown inside the table cells represented by this <see cref="Cell"/> instance.
        /// </summary>
        internal FrameworkElement ContentElement { get; set; }

        /// <summary>
        /// Gets first row index of table cell represented by this <see cref="Cell"/> instance.
        /// </summary>
        internal int Row { get; set; }

        /// <summary>
        /// Gets first column index of table cell represented by this <see cref="Cell"/> instance.
        /// </summary>
        internal int Column { get; set; }

        /// <summary>
        /// Gets count of rows, spanned by table cell represented by this <see cref="Cell"/> instance.
        /// </summary>
        internal int RowSpan { get; set; }

        /// <summary>
        /// Gets count of columns, spanned by table cell represented by this <see cref="Cell"/> instance.
        /// </summary>
        internal int ColumnSpan { get; set; }
    }
}
