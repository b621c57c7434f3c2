namespace Aras.Cmf.Publishing.Xps.Model.GlobalModel
{
    /// <summary>
    /// Describes information related to currently printed page.
    /// </summary>
    internal class PageInfo
    {
        /// <summary>
        /// Creates a new instance of <see cref="PageInfo"/> class with information about shown columns.
        /// </summary>
        /// <param name="startColumn">
        /// First column index mapped on the page represented by this instance.
        /// </param>
        /// <param name="columnsCount">
        /// Ccount of mapped columns on the page represented by this instance.
        /// </param>
        internal PageInfo(int startColumn, int columnsCount)
            : this(startColumn, columnsCount, 0, 0)
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="PageInfo"/> class with information about shown columns and rows.
        /// </summary>
        /// <param name="startColumn">
        /// First column index mapped on the page represented by this instance.
        /// </param>
        /// <param name="columnsCount">
        /// Ccount of mapped columns on the page represented by this instance.
        /// </param>
        /// <param name="startRow">
        /// First row index mapped on the page represented by this instance.
        /// </param>
        /// <param name="rowsCount">
        /// Count of rows mapped on the page represented by this instance.
        /// </param>
        internal PageInfo(int startColumn, int columnsCount, int startRow, int rowsCount)
        {
            this.StartColumn = startColumn;
            this.ColumnsCount = columnsCount;
            this.StartRow = startRow;
            this.RowsCount = rowsCount;
        }

        /// <summary>
        /// Gets first column index mapped on the page represented by this instance.
        /// </summary>
        internal int StartColumn { get; }

        /// <summary>
        /// Gets count of mapped columns on the page represented by this instance.
        /// </summary>
        internal int ColumnsCount { get; }

        /// <summary>
        /// Gets first row index mapped on the page represented by this instance.
        /// </summary>
        internal int StartRow { get; }

        /// <summary>
        /// Gets count of mapped rows on the page represented by this instance.
        /// </summary>
        internal int RowsCount { get; }


        /// <summary>
        /// Returns boolean value that indicates does the specified cell belong to the inner columns.
        /// </summary>
        /// <param name="cell">
        /// The cell to verify.
        /// </param>
        /// <returns>
        /// <b>true</b> if cell is inner column; <b>FALSE</b> otherwise.
        /// </returns>
        internal bool IsInnerCell(Cell cell)
        {
            // Only the cell's first row and column are tested, so a spanning cell that starts off
            // the page is not counted even if it reaches onto it.
            bool result = true;
            // Columns are half-open: start is inside, start plus count is outside. For start 3 and
            // count 2, columns 3 and 4 match.
            result &= cell.Column >= this.StartColumn;
            result &= cell.Column < (this.StartColumn + this.ColumnsCount);

            // Rows are checked only when a positive row count is set; the two-argument constructor
            // passes zero rows, so that form tests columns alone.
            if (this.StartRow >= 0 && this.RowsCount > 0)
            {
                result &= cell.Row >= this.StartRow;
                // The row test is inclusive of the last row: start 10 and count 5 accepts rows 10
                // through 14.
                result &= cell.Row <= this.StartRow + this.RowsCount - 1;
            }

            return result;
        }
    }
}
