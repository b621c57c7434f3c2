/*
 * Exports one spreadsheet view of an item to a local XPS file. PrintToLocalFile fetches the view
 * data, and Prepare turns it into header cells, data cells and row heights in the shared
 * prePrintData field. Print then reads that field, feeds columns, rows and cells to a
 * FixedGridContainerPaginator, and writes the resulting pages to disk. Prepare must run before
 * Print, which runs on a separate STA thread whose exception is rethrown on the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;
using Aras.Cmf.Publishing.Core;
using Aras.Cmf.Publishing.Xps.DAL;
using Aras.Cmf.Publishing.Xps.Model.GlobalModel;
using Aras.Cmf.Publishing.Xps.Model.PrePrintModel;

namespace Aras.Cmf.Publishing.Xps.Printer
{
	/// <summary>
	///     Prints xps.
	/// </summary>
	internal class XpsPrinter
	{
		/// <summary>
		/// Indices 0 and 2 are added to each column width, and indices 1 and 3 to each row height.
		/// Data cells therefore gain 4 units each way, while header rows gain 16 in height.
		/// </summary>
		private static readonly double[] DefaultDataPadding = { 2, 2, 2, 2 };
		private static readonly double[] DefaultHeaderPadding = { 2, 8, 2, 8 };
		private readonly PrinterSettings settings;
		/// <summary>
		/// Filled by Prepare and read only by Print, so one printer instance serves one export.
		/// </summary>
		private PrePrintData prePrintData = new PrePrintData();

		private XpsPrinter(PrinterSettings settings)
		{
			this.settings = settings;
		}

		private void Prepare(SpreadsheetData spreadsheetData, IDataAccessController dataAccessController)
		{
			// With no spreadsheet, prePrintData stays empty.
			if (spreadsheetData == null)
			{
				return;
			}

			// Drops duplicate properties and renumbers columnOrder to a contiguous range; orders
			// 3, 7 and 10 become 0, 1 and 2.
			var columns = spreadsheetData.columnGroupCollection.ColumnGroups.SelectMany(c => c.properties)
				.Distinct()
				.OrderBy(c => c.columnOrder)
				.ToList();

			for (var i = 0; i < columns.Count; i++)
			{
				columns[i].columnOrder = i;
			}

			FillPrePrintHeaders(spreadsheetData, prePrintData);

			foreach (var gridDataRow in spreadsheetData.gridData)
			{
				foreach (var subrModel in gridDataRow.subrs)
				{
					foreach (var tableItemModel in subrModel.Values)
					{
						// Every value's propertyId must have a header from FillPrePrintHeaders, or
						// the dictionary indexer throws KeyNotFoundException.
						var column = prePrintData.HeadersColumnDictionary[tableItemModel.propertyId];

						prePrintData.DataCells.Add(
							PrePrintCell.CreatePrePrintDataCell(tableItemModel, column, dataAccessController));
					}
				}

				// After each grid row, every column's ColumnElementsCount is raised to the largest
				// one; counts 2, 5 and 3 all become 5.
				var headerActual = prePrintData.HeadersColumnDictionary.Max(r => r.Value.ColumnElementsCount);

				foreach (var data in prePrintData.HeadersColumnDictionary.Values)
				{
					data.ColumnElementsCount = headerActual;
				}
			}

			// A spanning cell needs MinCellHeight / RowSpan in each row it covers, and each row
			// keeps the largest demand. A cell of height 60 spanning 3 rows from row 4 makes rows
			// 4, 5 and 6 each at least 20.
			foreach (var dataCell in prePrintData.DataCells.OrderBy(c => c.RowSpan))
			{
				for (var i = dataCell.RowPosition; i < dataCell.RowPosition + dataCell.RowSpan; i++)
				{
					var currentCellHeightAtRow = 0.0;

					if (prePrintData.DataRowsHeight.ContainsKey(i))
					{
						currentCellHeightAtRow = prePrintData.DataRowsHeight[i];
					}

					prePrintData.DataRowsHeight[i] = Math.Max(
						currentCellHeightAtRow,
						dataCell.MinCellHeight / dataCell.RowSpan);
				}
			}

			// Header row height is the tallest MinCellHeight among cells starting at that row;
			// spans are not divided.
			foreach (var headerCell in prePrintData.HeaderCells)
			{
				var rowHeight = 0.0;

				if (prePrintData.HeaderRowsHeight.ContainsKey(headerCell.RowPosition))
				{
					rowHeight = prePrintData.HeaderRowsHeight[headerCell.RowPosition];
				}

				prePrintData.HeaderRowsHeight[headerCell.RowPosition] = Math.Max(rowHeight, headerCell.MinCellHeight);
			}
		}

		private void Print()
		{
			var fixedGridContainerPaginator = new FixedGridContainerPaginator(
				settings.PageWidth,
				settings.PageHeight,
				settings.PagePadding,
				settings.SizeType,
				new Template(settings.OuterBorderWidth, settings.InnerBorderWidth, settings.InnerBorderWidth));

			foreach (var prePrintColumnData in prePrintData.HeadersColumnDictionary.Values.OrderBy(
				v => v.Header.ColumnPosition))
			{
				// Dividing by 96 turns units of 96 per inch into inches; a width of 100 plus 2 + 2
				// padding gives 104 / 96 ≈ 1.083.
				fixedGridContainerPaginator.AddColumn(
					(prePrintColumnData.InitialWidth + DefaultDataPadding[0] + DefaultDataPadding[2]) / 96d);
			}

			// Sorting by key makes the order rows are added match their row index.
			foreach (var dataRow in prePrintData.DataRowsHeight.OrderBy(r => r.Key))
			{
				fixedGridContainerPaginator.AddRow((dataRow.Value + DefaultDataPadding[1] + DefaultDataPadding[3]) / 96d);
			}

			foreach (var headerRow in prePrintData.HeaderRowsHeight.OrderBy(h => h.Key))
			{
				fixedGridContainerPaginator.AddHeaderRow(
					headerRow.Value + DefaultHeaderPadding[1] + DefaultHeaderPadding[3]);
			}

			foreach (var prePrintHeaderCell in prePrintData.HeaderCells)
			{
				fixedGridContainerPaginator.AddHeaderCell(
					prePrintHeaderCell.ToFrameworkElement(),
					prePrintHeaderCell.RowPosition,
					prePrintHeaderCell.ColumnPosition,
					DefaultHeaderPadding,
					prePrintHeaderCell.RowSpan,
					prePrintHeaderCell.ColumnSpan);
			}

			foreach (var prePrintDataCell in prePrintData.DataCells)
			{
				fixedGridContainerPaginator.AddCell(
					prePrintDataCell.ToFrameworkElement(),
					prePrintDataCell.RowPosition,
					prePrintDataCell.ColumnPosition,
					DefaultDataPadding,
					prePrintDataCell.RowSpan,
					prePrintDataCell.ColumnSpan);
			}

			PrintPagesToFile(fixedGridContainerPaginator.GetPages(settings.HeaderPrintingType), settings);
		}

		private static void PrintPagesToFile(List<FixedPage> pages, PrinterSettings settings)
		{
			var pageWidth = settings.PageWidth;
			var pageHeight = settings.PageHeight;

			// Inches are scaled by 96 to WPF units, and other size types are used as given.
			if (settings.SizeType == SizeType.Inches)
			{
				pageWidth *= 96d;
				pageHeight *= 96d;
			}

			var document = new FixedDocument();
			document.DocumentPaginator.PageSize = new Size(pageWidth, pageHeight);

			foreach (var page in pages)
			{
				document.Pages.Add(new PageContent { Child = page });
			}

			// Disposing the XpsDocument closes the package after the writer has finished.
			using (var xpsDocument = new XpsDocument(settings.FileName, FileAccess.ReadWrite))
			{
				var xpsDocWriter = XpsDocument.CreateXpsDocumentWriter(xpsDocument);
				xpsDocWriter.Write(document);
			}
		}

		/// <summary>
		/// Band cells come from column groups and are shifted so the topmost band row becomes 0.
		/// Property headers go on the row below the last band row, one per property id, and the
		/// first occurrence wins. Band rows 3 and 4 become 0 and 1, so headers land on row 2.
		/// </summary>
		private static void FillPrePrintHeaders(SpreadsheetData data, PrePrintData prePrintData)
		{
			var maxRow = -1;
			var minRow = 2147483646;

			foreach (var columnGroupElement in data.columnGroupCollection.ColumnGroups)
			{
				var cell = PrePrintCell.CreatePrePrintBandCell(
					columnGroupElement,
					data.columnGroupCollection.DefaultColumnGroupStyle);

				prePrintData.HeaderCells.Add(cell);

				maxRow = Math.Max(maxRow, cell.RowPosition);
				minRow = Math.Min(minRow, cell.RowPosition);
			}

			maxRow -= minRow;

			foreach (var prePrintHeaderCell in prePrintData.HeaderCells)
			{
				prePrintHeaderCell.RowPosition -= minRow;
			}

			var properties = data.columnGroupCollection.ColumnGroups.SelectMany(b => b.properties);

			foreach (var property in properties)
			{
				if (!prePrintData.HeadersColumnDictionary.ContainsKey(property.id))
				{
					var prePrintHeaderCell = PrePrintCell.CreatePrePrintHeaderCell(
						property,
						data.columnGroupCollection.DefaultHeaderStyle,
						maxRow + 1);

					prePrintData.HeaderCells.Add(prePrintHeaderCell);
					prePrintData.HeadersColumnDictionary.Add(
						property.id,
						new PrePrintColumnData(
							prePrintHeaderCell,
							double.Parse(property.initialWidth, CultureInfo.InvariantCulture)));
				}
			}

			var rowsActual = prePrintData.HeaderCells.Max(h => h.RowPosition) + 1;

			var i = 0;
			// A row is removed when all its cells are Empty, and All on no cells is true, so a row
			// with no cells also collapses. Later rows then shift up, and i stays put so the row
			// that moved into i gets checked too. With rows 0–2 and row 1 empty, the old row 2
			// becomes row 1 and rowsActual drops to 2.
			while (i < rowsActual)
			{
				if (prePrintData.HeaderCells.Where(h => h.RowPosition == i).All(h => h.Empty))
				{
					prePrintData.HeaderCells.RemoveAll(h => h.RowPosition == i);

					foreach (var h in prePrintData.HeaderCells.Where(h => h.RowPosition > i))
					{
						h.RowPosition--;
					}

					rowsActual--;
				}
				else
				{
					i++;
				}
			}
		}

		internal static string PrintToLocalFile(IncomeData data, string tempDirectory, Aras.IOM.Innovator innovator)
		{
			var path = Path.Combine(tempDirectory, data.Id + ".xps");
			var settings = new PrinterSettings(data, path);

			IDataAccessController dataAccessController = new DataAccessController(innovator);

			// Only the first spreadsheet is used; if none comes back, FirstOrDefault yields null
			// and Prepare does nothing.
			var spreadsheetData = dataAccessController.GetExportViewData(
				data.LinkedItemType,
				data.Id,
				new List<string> { data.ViewId }).SpreadsheetData.FirstOrDefault();

			var printer = new XpsPrinter(settings);
			printer.Prepare(spreadsheetData, dataAccessController);

			Exception backgroundThreadException = null;

			// WPF elements must be created on an STA thread, so Print runs on its own thread. Its
			// exception is captured for rethrowing after Join.
			var thread = new Thread(
				() =>
				{
					try
					{
						printer.Print();
					}
					catch (Exception exception)
					{
						backgroundThreadException = exception;
					}
				});

			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();

			// CleanUp runs before the captured exception is rethrown, so it also happens when
			// printing failed.
			dataAccessController.CleanUp();

			if (backgroundThreadException != null)
			{
				throw new InvalidOperationException("Exception while printing to XPS", backgroundThreadException);
			}

			return path;
		}
	}
}
