/*
 * Lays out a table of cells over fixed-size WPF pages and renders each page as a FixedPage that
 * holds a Grid. Callers set the page size in the constructor, add column widths and row heights in
 * inches, add header rows and cells, and then call GetPages. GetPages first groups columns into
 * strips at boundaries that no body cell spans. It then walks the rows, and when a row would pass
 * the page height it cuts that row in two, along with every cell that crosses it: text is split by
 * measured lines, bitmaps are cropped, and other content moves whole to one piece. Each resulting
 * column-range by row-range PageInfo is drawn by DrawPage. The rows, cells and headerCells lists
 * are rewritten in place during this work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Aras.Cmf.Publishing.Xps.Model;
using GlobalModel = Aras.Cmf.Publishing.Xps.Model.GlobalModel;
using Border = System.Windows.Controls.Border;
using ColumnDefinition = System.Windows.Controls.ColumnDefinition;
using Grid = System.Windows.Controls.Grid;
using Image = System.Windows.Controls.Image;
using RowDefinition = System.Windows.Controls.RowDefinition;
using Size = System.Windows.Size;
using TextBlock = System.Windows.Controls.TextBlock;

namespace Aras.Cmf.Publishing.Xps.Printer
{
    internal class FixedGridContainerPaginator
    {
        /// <summary>
        /// WPF measures in device-independent units of 1/96 inch, so inch values are multiplied by
        /// this.
        /// </summary>
        internal const double Dpi = 96.0;

        /// <summary>
        /// Page geometry in device-independent units, converted once by the constructor.
        /// </summary>
        private readonly double pageWidth;
        private readonly double pageHeight;
        private readonly double pagePadding;

        /// <summary>
        /// Body row heights in device-independent units. SplitRowsIntoPages inserts rows here and
        /// CheckHeight grows them, so indices and values can differ from what AddRow received.
        /// </summary>
        private readonly List<double> rows;
        /// <summary>
        /// Header row heights, stored as passed to AddHeaderRow without the Dpi factor.
        /// </summary>
        private readonly List<double> headerRows;
        private readonly List<double> columns;
        /// <summary>
        /// Body cells. Row pagination removes each cell it cuts, appends the two pieces, and shifts
        /// the Row of cells below the cut.
        /// </summary>
        private readonly List<GlobalModel.Cell> cells;
        /// <summary>
        /// Header cells. A cell that straddles a column-strip boundary is cut into two cells, one
        /// on each strip.
        /// </summary>
        private readonly List<GlobalModel.Cell> headerCells;
        private readonly GlobalModel.Template template;

        /// <summary>
        /// Usable width inside the padding on both sides.
        /// </summary>
        private double GetWorkingPageWidth()
        {
            return pageWidth - 2 * pagePadding;
        }

        /// <summary>
        /// Usable height for body rows. For example, with a page height of 1056, padding of 48,
        /// header rows of 30 and 20, and a header border of 2, the result is 1056 - 96 - 50 - 2 =
        /// 908 on pages that show headers.
        /// </summary>
        private double GetWorkingPageHeight(int verticalPagesCount, GlobalModel.HeaderPrintingType printingType)
        {
            double workingPageHeight = pageHeight - 2 * pagePadding;
            // Headers take room only where DrawPage draws them: on the first row page, or on every
            // page when ForEachPage is set.
            if (verticalPagesCount == 0 || printingType == GlobalModel.HeaderPrintingType.ForEachPage)
            {
                // Subtracts the header heights and the header borders between them; there is one
                // fewer border than there are rows.
                workingPageHeight -= headerRows.Sum() + (headerRows.Count - 1) * template.HeaderBorderWidth;
            }

            return workingPageHeight;
        }

        /// <summary>
        /// Values are in inches when type is Inches; otherwise they are taken as device-independent
        /// units.
        /// </summary>
        internal FixedGridContainerPaginator(double pageWidth, double pageHeight, double pagePadding, GlobalModel.SizeType type, GlobalModel.Template template)
        {
            if (type == GlobalModel.SizeType.Inches)
            {
                pageWidth *= Dpi;
                pageHeight *= Dpi;
                pagePadding *= Dpi;
            }

            // Rejects a page whose smaller side, after padding, cannot hold the widest of the
            // three border kinds on both edges. For example, 8.5 by 11 inches with 0.5 inch
            // padding gives 720 = 816 - 96 before the borders are subtracted.
            if (Math.Min(pageWidth, pageHeight) - 2 * pagePadding - 2 * Math.Max(Math.Max(template.BorderWidth, template.HeaderBorderWidth), template.TableBorderWidth) <= 0)
            {
                throw new ArgumentException("Size parameters of page are invalid.");
            }

            this.pageWidth = pageWidth;
            this.pageHeight = pageHeight;
            this.pagePadding = pagePadding;
            this.template = template;
            rows = new List<double>();
            columns = new List<double>();
            cells = new List<GlobalModel.Cell>();
            headerRows = new List<double>();
            headerCells = new List<GlobalModel.Cell>();
        }

        /// <summary>
        /// Widths arrive in inches and are stored in device-independent units.
        /// </summary>
        internal void AddColumn(double width)
        {
            columns.Add(width * Dpi);
        }

        internal void AddRow(double height)
        {
            rows.Add(height * Dpi);
        }

        /// <summary>
        /// The new row is added before the check, so it remains in the list when this throws.
        /// </summary>
        internal void AddHeaderRow(double height)
        {
            headerRows.Add(height);

            // The height left after padding, all header rows with one header border each, and one
            // inner border must stay positive.
            if (pageHeight - 2 * pagePadding - headerRows.Sum() - headerRows.Count * template.HeaderBorderWidth - template.BorderWidth <= 0)
            {
                throw new ArgumentException("Total height of headers is greater than height of the page.");
            }
        }

        /// <summary>
        /// The padding array is ordered left, top, right, bottom, as WrapBorder uses it. Row and
        /// column are body grid indices. The array is kept by reference, and SplitImageCell changes
        /// it in place.
        /// </summary>
        internal void AddCell(FrameworkElement content, int row, int column, double[] padding, int rowSpan = 1, int columnSpan = 1)
        {
            cells.Add(new GlobalModel.Cell(content, row, column, rowSpan, columnSpan, padding));
        }

        internal void AddHeaderCell(FrameworkElement content, int headerRow, int column, double[] padding, int rowSpan = 1, int columnSpan = 1)
        {
            headerCells.Add(new GlobalModel.Cell(content, headerRow, column, rowSpan, columnSpan, padding));
        }

        /// <summary>
        /// Columns are split first so that the row pass can emit every column strip for each row
        /// band. The result runs band by band, with strips left to right inside each band. This
        /// rewrites the rows, cells and headerCells lists.
        /// </summary>
        internal List<FixedPage> GetPages(GlobalModel.HeaderPrintingType printingType)
        {
            List<GlobalModel.PageInfo> pagesList = SplitColumnsIntoVerticalPages();
            pagesList = SplitRowsIntoPages(pagesList, printingType);

            return pagesList.Select(info => DrawPage(info, printingType)).ToList();
        }

        /// <summary>
        /// Greedily fills each strip with columns, breaking only after a column where no body cell
        /// continues to the right.
        /// </summary>
        private List<GlobalModel.PageInfo> SplitColumnsIntoVerticalPages()
        {
            List<GlobalModel.PageInfo> results = new List<GlobalModel.PageInfo>();
            // Running width of the current strip, starting with the outer left table border.
            double totalWidth = template.TableBorderWidth;
            // Strip width up to and including the last allowed break point; it is subtracted when
            // a new strip starts.
            double abortedWidth = 0;
            int currentIndex = 0;
            // -1 means the current strip has no break point yet. While it stays -1, an overflowing
            // column stays on the strip, which is then wider than the page.
            int lastFullIndex = -1;
            var activeCells = new List<GlobalModel.Cell>();

            for (int i = 0; i < columns.Count; i++)
            {
                // Adds the column and its right border: the outer table border after the last
                // column, an inner border otherwise.
                double width = totalWidth + columns[i] + (i == columns.Count - 1 ? template.TableBorderWidth : template.BorderWidth);

                if (width > GetWorkingPageWidth() && lastFullIndex >= 0) //We've already found a column which fits page
                {
                    results.Add(new GlobalModel.PageInfo(currentIndex, lastFullIndex - currentIndex + 1));
                    // Keeps only the columns after the break point and adds an inner left border
                    // for the new strip. For example, with columns of 300 each, a table border of
                    // 2, an inner border of 1 and room for 700: 2+300+1 = 303, then 604, then 906
                    // > 700. The first strip holds columns 0 and 1, and the new strip starts at
                    // 906 - 604 + 1 = 303.
                    width -= abortedWidth;
                    width += template.BorderWidth;
                    abortedWidth = 0;
                    currentIndex = lastFullIndex + 1;

                    var cellsToAdd = new List<GlobalModel.Cell>();
                    // Header cells that start on the closing strip but end past its last column.
                    foreach (var headerCell in headerCells.Where(h => h.Column <= lastFullIndex && h.Column + h.ColumnSpan - 1 > lastFullIndex))
                    {
                        // The clone takes the columns after the break. For example, Column 2 with
                        // span 4 and a break after column 3 becomes span 2 at column 2 plus span 2
                        // at column 4.
                        var splittedCell = new GlobalModel.Cell(headerCell.ContentElement.Clone(), headerCell.Row, headerCell.Column, headerCell.RowSpan, headerCell.ColumnSpan, headerCell.Padding);
                        headerCell.ColumnSpan = lastFullIndex - headerCell.Column + 1;
                        splittedCell.Column = lastFullIndex + 1;
                        splittedCell.ColumnSpan -= headerCell.ColumnSpan;
                        cellsToAdd.Add(splittedCell);
                    }

                    // Added after the loop because adding to headerCells while the Where query
                    // enumerates it would throw.
                    headerCells.AddRange(cellsToAdd);
                    lastFullIndex = -1;
                }

                totalWidth = width;

                // Tracks body cells that have started and still extend past column i.
                activeCells.AddRange(cells.Where(c => c.Column == i));
                activeCells = activeCells.Where(c => c.Column + c.ColumnSpan - 1 > i).ToList();
                // A break after column i is allowed only when no body cell crosses it.
                if (activeCells.Count == 0) //can split after column i
                {
                    lastFullIndex = i;
                    abortedWidth = totalWidth;
                }
            }

            // Emits the final strip with the columns that remain.
            if (totalWidth > 0)
            {
                results.Add(new GlobalModel.PageInfo(currentIndex, columns.Count - currentIndex));
            }

            return results;
        }

        /// <summary>
        /// Walks the rows, tracking the vertical offset. When a row's bottom reaches the usable
        /// height, the row is cut into a part that fits and a remainder, and the cells that cross
        /// the cut are split.
        /// </summary>
        private List<GlobalModel.PageInfo> SplitRowsIntoPages(List<GlobalModel.PageInfo> pagesList, GlobalModel.HeaderPrintingType printingType)
        {
            // With no body rows, the column strips are returned unchanged.
            if (rows.Count == 0)
            {
                return pagesList;
            }

            var results = new List<GlobalModel.PageInfo>();
            int startRow = 0;
            // Pairs each open cell with the vertical offset at which it started on the current
            // page.
            var cellsContainer = new List<Tuple<GlobalModel.Cell, double>>();

            // Offset of the top of row i, starting below the outer top border.
            double currentRowHeight = template.TableBorderWidth;
            // Number of row pages closed so far; it decides whether headers reduce the usable
            // height.
            int verticalPagesCount = 0;
            for (int i = 0; i < rows.Count; i++)
            {
                // Bottom border of row i: the outer table border for the last row, an inner border
                // otherwise.
                double height = i == rows.Count - 1 ? template.TableBorderWidth : template.BorderWidth;

                cellsContainer.AddRange(cells.Where(c => c.Row == i).Select(c => new Tuple<GlobalModel.Cell, double>(c, currentRowHeight)));

                double repositionedCurrentRowHeight = currentRowHeight + rows[i] + height;
                // Reaching the limit exactly also triggers a cut.
                if (repositionedCurrentRowHeight >= GetWorkingPageHeight(verticalPagesCount, printingType))
                {
                    // Row i becomes the part that fits and the old row moves to i+1 with the rest.
                    // For example, with rows of 200 each, borders of 2 and 1, and room for 500,
                    // row 2 ends at 404+200+2 = 606. It becomes 94 = 500-404-2 followed by 106.
                    rows[i] -= GetWorkingPageHeight(verticalPagesCount, printingType) - currentRowHeight - height;
                    rows.Insert(i, GetWorkingPageHeight(verticalPagesCount, printingType) - currentRowHeight - height);

                    // Cells being cut are dropped and replaced by the pieces SplitCell appends.
                    cells.RemoveAll(c => cellsContainer.Any(cell => cell.Item1 == c));
                    // The inserted row pushes later cells down by one; the pieces appended
                    // afterwards already carry their final rows.
                    foreach (var cell in cells.Where(c => c.Row > i))
                    {
                        cell.Row++;
                    }

                    foreach (Tuple<GlobalModel.Cell, double> container in cellsContainer)
                    {
                        GlobalModel.Cell cell = container.Item1;
                        // The span grows first because the cell now also covers the inserted row;
                        // SplitCell relies on this.
                        container.Item1.RowSpan++;
                        double currentCellHeight = container.Item2;
                        // Height of the cell's part that lies on the current page, measured from
                        // where the cell started.
                        double firstRowHeight = GetWorkingPageHeight(verticalPagesCount, printingType) - currentCellHeight - template.BorderWidth;
                        SplitCell(cell, firstRowHeight, i);
                    }

                    // The lower pieces start at row i+1 and are collected again there by the
                    // AddRange above.
                    cellsContainer.Clear();

                    // Closes rows startRow..i as one page for every column strip.
                    results.AddRange(pagesList.Select(pageInfo => new GlobalModel.PageInfo(pageInfo.StartColumn, pageInfo.ColumnsCount, startRow, i - startRow + 1)));

                    // The next page starts at offset 0.
                    repositionedCurrentRowHeight = 0;
                    startRow = i + 1;
                    verticalPagesCount++;
                }

                currentRowHeight = repositionedCurrentRowHeight;
                cellsContainer = cellsContainer.Where(c => c.Item1.Row + c.Item1.RowSpan - 1 > i).ToList(); //remove cells ending in the row i
            }

            // Any rows after the last cut form the final row page.
            if (startRow < rows.Count)
            {
                results.AddRange(pagesList.Select(pageInfo => new GlobalModel.PageInfo(pageInfo.StartColumn, pageInfo.ColumnsCount, startRow, rows.Count - startRow)));
            }

            return results;
        }

        /// <summary>
        /// Called after RowSpan has been increased, so the cell covers rows Row..Row+RowSpan-1
        /// including the inserted row. The upper piece ends at currentRow and the lower piece
        /// starts at currentRow+1.
        /// </summary>
        private void SplitCell(GlobalModel.Cell cell, double firstRowHeight, int currentRow)
        {
            // Total height of the spanned rows, without inner borders.
            var firstRowCellHeight = rows.Skip(cell.Row).Take(cell.RowSpan).Sum();
            var cellWidth = columns.Skip(cell.Column).Take(cell.ColumnSpan).Sum();
            if (cell.ContentElement is TextBlock textBlock)
            {
                SplitTextCell(textBlock, cellWidth, firstRowHeight, cell.Row, cell.Column, cell.RowSpan, cell.ColumnSpan, cell.Padding, currentRow);
                return;
            }

            // Images whose Source is not a BitmapSource fall through and move whole.
            if (cell.ContentElement is Image imgCell && SplitImageCell(imgCell, cellWidth, firstRowHeight, cell.Row, cell.Column, cell.RowSpan, cell.ColumnSpan, cell.Padding, currentRow))
            {
                return;
            }

            var upperCell = new GlobalModel.Cell(null, cell.Row, cell.Column, currentRow - cell.Row + 1, cell.ColumnSpan, cell.Padding);
            var lowerCell = new GlobalModel.Cell(null, currentRow + 1, cell.Column, cell.RowSpan - (currentRow - cell.Row + 1), cell.ColumnSpan, cell.Padding);
            // The content goes to the taller part. For example, for a total of 300 and a first
            // part of 120, 120 is not greater than 180, so the lower piece gets it.
            if (firstRowHeight > firstRowCellHeight - firstRowHeight)
            {
                upperCell.ContentElement = cell.ContentElement;
            }
            else
            {
                lowerCell.ContentElement = cell.ContentElement;
            }

            cells.Add(upperCell);
            cells.Add(lowerCell);
        }

        /// <summary>
        /// Returns false when the image cannot be cropped, so SplitCell moves it whole instead.
        /// </summary>
        private bool SplitImageCell(Image imageCell, double fullCellWidth, double firstRowHeight, int row, int column, int rowSpan, int columnSpan, double[] padding, int currentRow)
        {
            var bitmapSource = imageCell.Source as BitmapSource;
            if (bitmapSource == null)
            {
                return false;
            }

            // Padding indices are 0 for left, 1 for top, 2 for right and 3 for bottom.
            double preferableCellWidth = fullCellWidth - padding[0] - padding[2];
            // Full height, including the inner borders between spanned rows.
            double fullCellHeight = rows.Skip(row).Take(rowSpan).Sum() + template.BorderWidth * (rowSpan - 1);
            double secondRowCellHeight = fullCellHeight - firstRowHeight;
            double preferableCellHeight = fullCellHeight - padding[1] - padding[3];
            double imageHeight;
            double imageWidth;
            // Fits the image inside the content box while keeping its aspect ratio. For example, a
            // 200x100 box and a 400x400 source give 100x100, because the box is relatively wider.
            if (preferableCellWidth / preferableCellHeight > imageCell.Source.Width / imageCell.Source.Height)
            {
                imageHeight = preferableCellHeight;
                imageWidth = preferableCellHeight / imageCell.Source.Height * imageCell.Source.Width;
            }
            else
            {
                imageWidth = preferableCellWidth;
                imageHeight = preferableCellWidth / imageCell.Source.Width * imageCell.Source.Height;
            }

            imageCell.Width = imageWidth;
            imageCell.Height = imageHeight;

            // Centers the image by growing the padding. This writes into the original cell's
            // padding array.
            padding[0] += (preferableCellWidth - imageWidth) / 2;
            padding[2] += (preferableCellWidth - imageWidth) / 2;
            padding[1] += (preferableCellHeight - imageHeight) / 2;
            padding[3] += (preferableCellHeight - imageHeight) / 2;
            // Part of the image above the cut. For example, an image 100 high with a first part of
            // 60 and a top padding of 10 gives 50, so each share is 0.5.
            double firstRowPreferableCellHeight = firstRowHeight - padding[1];
            double firstRowImageShare = firstRowPreferableCellHeight / imageHeight;
            double secondRowImageShare = (imageHeight - firstRowPreferableCellHeight) / imageHeight;
            var secondRowCell = imageCell.Clone();
            // Crops by pixel rows in the shares computed above. With a 400-pixel source, the upper
            // piece gets rows 0-199 and the lower piece gets rows from 200 on.
            secondRowCell.Source = new CroppedBitmap(bitmapSource, new Int32Rect(0, (int)Math.Round(bitmapSource.PixelHeight * firstRowImageShare), bitmapSource.PixelWidth, (int)Math.Round(bitmapSource.PixelHeight * secondRowImageShare)));
            imageCell.Source = new CroppedBitmap(bitmapSource, new Int32Rect(0, 0, bitmapSource.PixelWidth, (int)Math.Round(bitmapSource.PixelHeight * firstRowImageShare)));
            // Each piece keeps only the part of the outer padding that falls inside it, clamped at
            // zero.
            var upperCell = new GlobalModel.Cell(null, row, column, currentRow - row + 1, columnSpan, new double[] { padding[0], padding[1], padding[2], Math.Max(0, padding[3] - secondRowCellHeight) });
            var lowerCell = new GlobalModel.Cell(null, currentRow + 1, column, rowSpan - (currentRow - row + 1), columnSpan, new[] { padding[0], Math.Max(0, padding[1] - firstRowHeight), padding[2], padding[3] });
            // The lower piece shows the image only if the bottom padding leaves room in it; the
            // upper piece follows the same rule below.
            if (padding[3] < secondRowCellHeight)
            {
                lowerCell.ContentElement = secondRowCell;
            }

            if (padding[1] < firstRowHeight)
            {
                upperCell.ContentElement = imageCell;
            }

            cells.Add(upperCell);
            cells.Add(lowerCell);

            return true;
        }

        /// <summary>
        /// Cuts the text after the last whole line that fits above the cut, measured at the cell's
        /// content width.
        /// </summary>
        private void SplitTextCell(TextBlock currentCell, double fullCellWidth, double firstRowHeight, int row, int column, int rowSpan, int columnSpan, double[] padding, int currentRow)
        {
            // Each piece gets its own copy, and the original is used only for measuring.
            var firstRowText = currentCell.Clone();
            var secondRowText = currentCell.Clone();
            var text = currentCell.Text;
            // Measuring with unbounded height lays out all lines, which GetRowsFromFormattedText
            // then reads.
            currentCell.Measure(new Size(fullCellWidth - padding[0] - padding[2], Double.PositiveInfinity));

            var splittedText = GetRowsFromFormattedText(currentCell);

            var height = firstRowHeight - padding[1] - padding[3];
            double totalHeight = 0;
            int rowCount = 0;
            // Counts the lines whose cumulative height stays strictly below the available height.
            for (; rowCount < splittedText.Count && totalHeight + splittedText[rowCount].Height < height; totalHeight += splittedText[rowCount].Height, rowCount++)
            {
            }

            int symbolsFit = splittedText.Take(rowCount).Sum(l => l.Length);
            // Clamped so that the Substring calls stay within the text.
            symbolsFit = Math.Min(symbolsFit, text.Length);
            var firstRowTextValue = text.Substring(0, symbolsFit);
            var secondRowTextValue = string.Empty;
            if (symbolsFit != text.Length)
            {
                secondRowTextValue = text.Substring(symbolsFit);
            }

            // Both pieces share the original padding array unless replaced below.
            var upperCell = new GlobalModel.Cell(null, row, column, currentRow - row + 1, columnSpan, padding);
            var lowerCell = new GlobalModel.Cell(null, currentRow + 1, column, rowSpan - (currentRow - row + 1), columnSpan, padding);

            if (!string.IsNullOrWhiteSpace(firstRowTextValue))
            {
                firstRowText.Text = firstRowTextValue;
                upperCell.ContentElement = firstRowText;
            }
            else
            {
                // A piece without visible text gets zero padding.
                upperCell.Padding = new double[4];
            }

            if (!string.IsNullOrWhiteSpace(secondRowTextValue))
            {
                secondRowText.Text = secondRowTextValue;
                lowerCell.ContentElement = secondRowText;
            }
            else
            {
                lowerCell.Padding = new double[4];
            }

            // Grows the lower piece's rows if its text needs more height. Those rows come after
            // the cut, so the row loop sees the new heights when it reaches them.
            CheckHeight(lowerCell, fullCellWidth);
            cells.Add(upperCell);
            cells.Add(lowerCell);
        }

        /// <summary>
        /// Spreads any height shortfall of a text piece evenly over the rows it spans.
        /// </summary>
        private void CheckHeight(GlobalModel.Cell secondCell, double fullCellWidth)
        {
            // Measures a clone so that the element placed in the cell is not changed; content that
            // is not a TextBlock is left alone.
            var text = secondCell.ContentElement.Clone() as TextBlock;
            if (text == null)
            {
                return;
            }

            text.Measure(new Size(fullCellWidth - secondCell.Padding[0] - secondCell.Padding[2], Double.PositiveInfinity));

            var requiredHeight = text.DesiredSize.Height;
            // Space available: the spanned rows plus the inner borders between them, minus
            // vertical padding.
            var availableHeight = rows.Skip(secondCell.Row).Take(secondCell.RowSpan).Sum() + (secondCell.RowSpan - 1) * template.BorderWidth;
            availableHeight -= secondCell.Padding[1] + secondCell.Padding[3];

            if (availableHeight < requiredHeight)
            {
                double difference = requiredHeight - availableHeight;
                // For example, 90 required against 60 available over 2 rows adds 15 to each row.
                double step = difference / secondCell.RowSpan;
                for (int i = secondCell.Row; i < secondCell.Row + secondCell.RowSpan; i++)
                {
                    rows[i] += step;
                }
            }
        }

        /// <summary>
        /// Returns left, top, right, bottom. A left or top edge gets a width only at the page or
        /// table edge, because inside the grid the neighbour's right or bottom border draws that
        /// line.
        /// </summary>
        private double[] GetBorders(int column, int row, int columnSpan, int rowSpan, int pageStartX, int pageStartY, bool hasHeader)
        {
            double[] result = new double[4];
            if (column == pageStartX)
            {
                result[0] = template.BorderWidth;
            }

            // The table's first column overrides the page-edge value with the outer border.
            if (column == 0)
            {
                result[0] = template.TableBorderWidth;
            }

            // When a header is drawn, the line above the first body row is the header's bottom
            // border.
            if (!hasHeader && row == pageStartY)
            {
                result[1] = template.BorderWidth;
            }

            if (!hasHeader && row == 0)
            {
                result[1] = template.TableBorderWidth;
            }

            // Right and bottom edges use an inner border, or the outer border at the table's last
            // column or row.
            result[2] = result[3] = template.BorderWidth;

            if (column + columnSpan == columns.Count)
            {
                result[2] = template.TableBorderWidth;
            }

            if (row + rowSpan == rows.Count)
            {
                result[3] = template.TableBorderWidth;
            }

            return result;
        }

        /// <summary>
        /// Builds one page: header cells if this page shows headers, then body cells, then empty
        /// bordered fillers for grid slots no cell covers.
        /// </summary>
        private FixedPage DrawPage(GlobalModel.PageInfo pageInfo, GlobalModel.HeaderPrintingType printingType)
        {
            FixedPage page = new FixedPage
            {
                Background = Brushes.White, Width = pageWidth, Height = pageHeight
            };

            Grid tableControl = InitializeGrid(page, pageInfo, printingType);
            int headerRows = 0;
            if (pageInfo.StartRow == 0 || printingType == GlobalModel.HeaderPrintingType.ForEachPage)
            {
                // Header cells whose starting column lies in this strip; straddling cells were cut
                // earlier, so each piece belongs to one strip.
                foreach (GlobalModel.Cell cell in headerCells.Where(c => c.Column >= pageInfo.StartColumn && !(c.Column > pageInfo.StartColumn + pageInfo.ColumnsCount - 1)))
                {
                    double[] border = GetHeaderBorder(pageInfo, cell);
                    // Cloned because the same header appears on several pages, and a WPF element
                    // can have only one parent.
                    AddToGrid(tableControl, cell.ContentElement.Clone(), cell.Column - pageInfo.StartColumn, cell.Row, cell.ColumnSpan, cell.RowSpan, border, cell.Padding);
                }

                // Body rows are shifted down past the header rows in the grid.
                headerRows = this.headerRows.Count;
            }

            // Coverage count for each local column and row slot of the page, used to find the
            // slots that need fillers.
            byte[] matrix = new byte[pageInfo.ColumnsCount * pageInfo.RowsCount];
            foreach (GlobalModel.Cell cell in cells.Where(pageInfo.IsInnerCell))
            {
                int localColumn = cell.Column - pageInfo.StartColumn;
                int localRow = cell.Row - pageInfo.StartRow;
                double[] border = GetBorders(cell.Column, cell.Row, cell.ColumnSpan, cell.RowSpan, pageInfo.StartColumn, pageInfo.StartRow, headerRows > 0);
                AddToGrid(tableControl, cell.ContentElement, localColumn, headerRows + localRow, cell.ColumnSpan, cell.RowSpan, border, cell.Padding);

                for (int i = 0; i < cell.ColumnSpan; i++)
                {
                    for (int j = 0; j < cell.RowSpan; j++)
                    {
                        matrix[(localRow + j) * pageInfo.ColumnsCount + localColumn + i]++;
                    }
                }
            }

            // Each uncovered slot gets an empty Border so that its grid lines are still drawn.
            for (int i = 0; i < matrix.Length; i++)
            {
                if (matrix[i] == 0)
                {
                    int localColumn = i % pageInfo.ColumnsCount;
                    int localRow = i / pageInfo.ColumnsCount;
                    double[] border = GetBorders(pageInfo.StartColumn + localColumn, pageInfo.StartRow + localRow, 1, 1, pageInfo.StartColumn, pageInfo.StartRow, headerRows > 0);
                    AddToGrid(tableControl, null, localColumn, headerRows + localRow, 1, 1, border, new double[] { 0, 0, 0, 0 });
                }
            }

            return page;
        }

        /// <summary>
        /// Header borders are left, top, right, bottom. The default is no left or top, an inner
        /// border on the right, and the header border on the bottom.
        /// </summary>
        private double[] GetHeaderBorder(GlobalModel.PageInfo pageInfo, GlobalModel.Cell headerCell)
        {
            double[] result = { 0, 0, template.BorderWidth, template.HeaderBorderWidth };
            if (headerCell.Column == pageInfo.StartColumn)
            {
                result[0] = template.BorderWidth;
            }

            if (headerCell.Column == 0)
            {
                result[0] = template.TableBorderWidth;
            }

            // Only the first header row gets a top line: the outer border on the first row page,
            // an inner border on repeated headers.
            if (headerCell.Row == 0)
            {
                result[1] = template.BorderWidth;
                if (pageInfo.StartRow == 0)
                {
                    result[1] = template.TableBorderWidth;
                }
            }

            if (headerCell.Column + headerCell.ColumnSpan == columns.Count)
            {
                result[2] = template.TableBorderWidth;
            }

            return result;
        }

        /// <summary>
        /// Creates the Grid at the padding offset and sizes its rows and columns so that each
        /// cell's size includes its border share.
        /// </summary>
        private Grid InitializeGrid(FixedPage page, GlobalModel.PageInfo pageInfo, GlobalModel.HeaderPrintingType printingType)
        {
            Grid grid = new Grid()
            {
                HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Bottom, ShowGridLines = false
            };

            FixedPage.SetLeft(grid, pagePadding);
            FixedPage.SetTop(grid, pagePadding);
            page.Children.Add(grid);
            if (pageInfo.StartRow == 0 || printingType == GlobalModel.HeaderPrintingType.ForEachPage)
            {
                for (int i = 0; i < headerRows.Count; i++)
                {
                    // Header grid row height is the header height plus a header border, plus the
                    // outer border for the first row on the first page or another header border
                    // otherwise.
                    double width = headerRows[i];
                    width += template.HeaderBorderWidth;
                    if (pageInfo.StartRow == 0 && i == 0)
                    {
                        width += template.TableBorderWidth;
                    }
                    else
                    {
                        width += template.HeaderBorderWidth;
                    }

                    RowDefinition gridRow = new RowDefinition();
                    gridRow.Height = new GridLength(width);

                    grid.RowDefinitions.Add(gridRow);
                }
            }

            // Adds one grid row for each body row of this page.
            for (int i = pageInfo.StartRow; i < pageInfo.StartRow + pageInfo.RowsCount; i++)
            {
                double width = rows[i];

                RowDefinition row = new RowDefinition();
                // A zero-height row keeps the RowDefinition default height.
                if (width > 0)
                {
                    // Border share of the row: an inner border at the page's first row, the header
                    // border at table row 0, plus the row's bottom border.
                    double bottomShare = 0;
                    if (i == pageInfo.StartRow)
                    {
                        bottomShare = template.BorderWidth;
                    }

                    if (i == 0)
                    {
                        bottomShare = template.HeaderBorderWidth;
                    }

                    bottomShare += i == rows.Count - 1 ? template.TableBorderWidth : template.BorderWidth;
                    width += bottomShare;
                    row.Height = new GridLength(width);
                }

                grid.RowDefinitions.Add(row);
            }

            // Columns follow the same scheme as rows, with the header border at table column 0.
            for (int i = pageInfo.StartColumn; i < pageInfo.StartColumn + pageInfo.ColumnsCount; i++)
            {
                double width = columns[i];

                ColumnDefinition column = new ColumnDefinition();
                if (width > 0)
                {
                    double rightBorderWidth = 0;
                    if (i == pageInfo.StartColumn)
                    {
                        rightBorderWidth = template.BorderWidth;
                    }

                    if (i == 0)
                    {
                        rightBorderWidth = template.HeaderBorderWidth;
                    }

                    rightBorderWidth += i == columns.Count - 1 ? template.TableBorderWidth : template.BorderWidth;
                    width += rightBorderWidth;
                    column.Width = new GridLength(width);
                }

                grid.ColumnDefinitions.Add(column);
            }

            return grid;
        }

        /// <summary>
        /// Places the content, wrapped in its bordered cell, at the given local grid position and
        /// span.
        /// </summary>
        private static void AddToGrid(Grid grid, FrameworkElement contentElement, int localColumn, int localRow, int columnSpan, int rowSpan, double[] borders, double[] padding)
        {
            Border cellBorder = WrapBorder(contentElement, padding, borders);
            Grid.SetColumnSpan(cellBorder, columnSpan);
            Grid.SetRowSpan(cellBorder, rowSpan);
            Grid.SetColumn(cellBorder, localColumn);
            Grid.SetRow(cellBorder, localRow);
            grid.Children.Add(cellBorder);
        }

        /// <summary>
        /// Draws black borders of the given widths around the padded content.
        /// </summary>
        private static Border WrapBorder(FrameworkElement element, double[] padding, double[] borders)
        {
            return new Border()
            {
                BorderThickness = new Thickness(borders[0], borders[1], borders[2], borders[3]),
                Padding = new Thickness(padding[0], padding[1], padding[2], padding[3]),
                BorderBrush = new SolidColorBrush(Colors.Black),
                Child = element,
                Background = GetBackgroundBrush(element)
            };
        }

        /// <summary>
        /// Copies a TextBlock's background to the whole cell, padding included; other content gives
        /// no background.
        /// </summary>
        private static Brush GetBackgroundBrush(FrameworkElement element)
        {
            return (element as TextBlock)?.Background;
        }

        /// <summary>
        /// Reflection is used because there are no other options.
        /// </summary>
        private static List<GlobalModel.Line> GetRowsFromFormattedText(TextBlock text)
        {
            // Reads the line layout from the last Measure call, which SplitTextCell makes first at
            // the content width.
            object firstLine = text.GetType().GetField("_firstLine", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).GetValue(text);
            var result = new List<GlobalModel.Line>();
            result.Add(GetLineFromLineMetrics(firstLine));
            var enumerable = text.GetType().GetField("_subsequentLines", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).GetValue(text) as System.Collections.IEnumerable;
            if (enumerable != null)
            {
                foreach (var subsequentLine in enumerable)
                {
                    result.Add(GetLineFromLineMetrics(subsequentLine));
                }
            }

            return result;
        }

        private static GlobalModel.Line GetLineFromLineMetrics(object metrics)
        {
            // Height and character length of one laid-out line, read from non-public properties.
            double height = (double)metrics.GetType().GetProperty("Height", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).GetValue(metrics);
            return new GlobalModel.Line((int)metrics.GetType().GetProperty("Length", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance).GetValue(metrics), height);
        }
    }
}
