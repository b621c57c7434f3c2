/*
 * Wraps one worksheet part so callers can write styled text cells, set column widths and merge
 * cell ranges. Callers address columns by 1-based number, which is turned into a letter name such
 * as "AB" and joined with the row to form a cell reference. Cell writes find or create the row and
 * the cell under SheetData. Merges are added to a MergeCells element that is created on the first
 * merge. The Columns element is ensured when the wrapper is built, so the worksheet must already
 * contain a SheetData element.
 */
using System;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Linq;
using System.Globalization;

namespace Aras.Cmf.Publishing.Excel
{
    #region ExcelWorksheetWrapper

    internal class ExcelWorksheetWrapper
    {
        private readonly Worksheet _worksheet;
        private readonly SheetData _sheetData;
        /// <summary>
        /// Found or created once in the constructor, so every AddColumn call appends to the same
        /// collection.
        /// </summary>
        private readonly Columns _columns;

        public ExcelWorksheetWrapper(WorksheetPart worksheetPart)
        {
            _worksheet = worksheetPart.Worksheet;
            _sheetData = _worksheet.GetFirstChild<SheetData>();
            _columns = GetColumnsCollection(_worksheet);
        }

        public Worksheet Worksheet
        {
            get { return _worksheet; }
        }

        /// <summary>
        /// Returns the existing Columns element, or inserts a new one directly before SheetData so
        /// it keeps its required place ahead of the sheet data; First throws if the worksheet has
        /// no SheetData.
        /// </summary>
        private static Columns GetColumnsCollection(Worksheet worksheet)
        {
            Columns columns = worksheet.Elements<Columns>().FirstOrDefault();
            
            if (columns == null)
            {
                columns = new Columns();
                worksheet.InsertBefore(columns, worksheet.Elements<SheetData>().First());
            }

            return columns;
        }

        /// <summary>
        /// Filled lazily by the first MergeCells call, so worksheets that merge nothing get no
        /// empty MergeCells element.
        /// </summary>
        private MergeCells _mergeCells;

        public void MergeCells(string firstColumn, int firstRow, string secondColumn, int secondRow)
        {
            if (_mergeCells == null)
            {
                _mergeCells = GetMergeCells(_worksheet);
            }

            // For example, ("A", 1, "C", 2) gives the range "A1:C2".
            _mergeCells.Append(new MergeCell() { Reference = string.Format(CultureInfo.InvariantCulture, "{0}{1}:{2}{3}", firstColumn, firstRow, secondColumn, secondRow) });
            // Keeps the Count attribute equal to the number of MergeCell children, since each call
            // appends exactly one.
            _mergeCells.Count++;
        }

        /// <summary>
        /// Converts the 1-based column numbers to letters first, so (1, 1, 3, 2) merges "A1:C2".
        /// </summary>
        public void MergeCells(uint firstColumnIndex, int firstRow, uint secondColumnIndex, int secondRow)
        {
            MergeCells(GetColumnName(firstColumnIndex), firstRow, GetColumnName(secondColumnIndex), secondRow);
        }

        /// <summary>
        /// Reuses the first existing MergeCells element; otherwise the branches below place a new
        /// one after the latest sibling that may precede it, falling back to SheetData.
        /// </summary>
        private static MergeCells GetMergeCells(Worksheet worksheet)
        {
            MergeCells mergeCells;
            if (worksheet.Elements<MergeCells>().Any())
            {
                mergeCells = worksheet.Elements<MergeCells>().First();
            }
            else
            {
                mergeCells = new MergeCells() { Count = 0 };

                #region Insert Worksheet element after worksheet element correct

                /*
                 * OpenXml has error when element MergeCells is not in correct position.
                 * we have to insert MergeCells element to correct position in element Worksheet.
                 * otherwise will caused error when open document.
                 */
                
                if (worksheet.Elements<CustomSheetViews>().Any())
                {
                    worksheet.InsertAfter(mergeCells, worksheet.Elements<CustomSheetViews>().First());
                }
                else if (worksheet.Elements<DataConsolidate>().Any())
                {
                    worksheet.InsertAfter(mergeCells, worksheet.Elements<DataConsolidate>().First());
                }
                else if (worksheet.Elements<SortState>().Any())
                {
                    worksheet.InsertAfter(mergeCells, worksheet.Elements<SortState>().First());
                }
                else if (worksheet.Elements<AutoFilter>().Any())
                {
                    worksheet.InsertAfter(mergeCells, worksheet.Elements<AutoFilter>().First());
                }
                else if (worksheet.Elements<Scenarios>().Any())
                {
                    worksheet.InsertAfter(mergeCells, worksheet.Elements<Scenarios>().First());
                }
                else if (worksheet.Elements<ProtectedRanges>().Any())
                {
                    worksheet.InsertAfter(mergeCells, worksheet.Elements<ProtectedRanges>().First());
                }
                else if (worksheet.Elements<SheetProtection>().Any())
                {
                    worksheet.InsertAfter(mergeCells, worksheet.Elements<SheetProtection>().First());
                }
                else if (worksheet.Elements<SheetCalculationProperties>().Any())
                {
                    worksheet.InsertAfter(mergeCells,worksheet.Elements<SheetCalculationProperties>().First());
                }
                else
                {
                    worksheet.InsertAfter(mergeCells, worksheet.Elements<SheetData>().First());
                }    
                #endregion
            }
            return mergeCells;
        }

        static void SetStringCellValue(Cell cell, string value)
        {
            cell.CellValue = new CellValue(value);
            cell.DataType = new EnumValue<CellValues>(CellValues.String);
        }

        public Cell GetCell(uint columnIndex, int rowIndex)
        {
            return GetCell(_sheetData, GetColumnName(columnIndex), rowIndex);
        }

        /// <summary>
        /// Looks up, or creates, the row with this RowIndex and then the cell with this exact
        /// reference; repeated calls for the same cell return the same element.
        /// </summary>
        static Cell GetCell(SheetData sheetData, string columnName, int rowIndex)
        {
            string cellReference = columnName + rowIndex;

            // If the worksheet does not contain a row with the specified row index, insert one.
            Row row = sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex == rowIndex);
            if (row == null)
            {
                row = new Row() { RowIndex = (uint)rowIndex }; ;
                // A new row goes at the end of SheetData regardless of its index.
                sheetData.Append(row);
            }

            // If there is not a cell with the specified column name, insert one.  
            Cell cell = row.Elements<Cell>().FirstOrDefault(c => c.CellReference == cellReference);
            if (cell == null)
            {
                cell = new Cell() { CellReference = cellReference };

                // Insert the new cell, ensuring that the cells are in the correct column order.
                Cell refCell = row.Elements<Cell>().FirstOrDefault(c => c.CellReference.Value.Length > cellReference.Length
                    || (c.CellReference.Value.Length == cellReference.Length && string.Compare(c.CellReference.Value, cellReference, StringComparison.OrdinalIgnoreCase) > 0));
                row.InsertBefore(cell, refCell);
            }

            return cell;
        }

        /// <summary>
        /// Converts a 1-based column number to letters recursively: 28 becomes 27 after the
        /// decrement, 27 / 26 = 1 gives "A", and 27 % 26 + 1 = 2 gives "B", so the result is "AB".
        /// </summary>
        private static string GetColumnName(uint columnId)
        {
            if (columnId < 1)
            {
                throw new ArgumentException("The column # can't be less then 1.");
            }
            columnId--;

            if (columnId >= 0 && columnId < 26) /* A-Z */
            {
                return ((char)('A' + columnId)).ToString(CultureInfo.InvariantCulture);
            }
            else if (columnId > 25 ) /* AA-ZZ */
            {
                return GetColumnName(columnId / 26) + GetColumnName((columnId % 26) + 1);
            }
            else
            {
                throw new ArgumentException("Invalid Column #" + (columnId + 1));
            }
        }

        /// <summary>
        /// Setting Min and Max to the same index limits the width to that single column.
        /// </summary>
        public void AddColumn(uint columnIndex, int width)
        {
            _columns.Append(new Column() { Min = columnIndex, Max = columnIndex, Width = width });
        }

        /// <summary>
        /// Stores the text directly in the cell with the String data type rather than through the
        /// shared string table, then applies the style index.
        /// </summary>
        public void SetCellValue(uint column, int row, string value, uint styleIndex)
        {
            Cell cell = GetCell(column, row);
            SetStringCellValue(cell, value);
            cell.StyleIndex = styleIndex;
        }
    }

    #endregion
}
