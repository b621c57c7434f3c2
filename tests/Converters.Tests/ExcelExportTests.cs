using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using Aras.Cmf.Publishing.Core;
using Aras.Cmf.Publishing.Excel;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;

namespace Converters.Tests
{
	/// <summary>The Excel export's inner step (005), behind its licence check: sheet data written into the converter's blank workbook.</summary>
	public class ExcelExportTests
	{
		private static TableItemModel Value(string value)
		{
			return new TableItemModel { value = value };
		}

		private static GridDataRow Row(string name, string date)
		{
			var cells = new SubRowDictionary();
			cells.Add("p1", Value(name));
			if (date != null)
				cells.Add("p2", Value(date));
			return new GridDataRow(new Collection<SubRowDictionary> { cells });
		}

		private static SpreadsheetData View(string viewId)
		{
			var group = new ColumnGroupElement();
			group.properties.Add(new DocElementProperty(new Collection<ComputedProperty>()) { id = "p1", label = "Name", columnOrder = 1 });
			group.properties.Add(new DocElementProperty(new Collection<ComputedProperty>()) { id = "p2", label = "When", dataType = "date", columnOrder = 2 });
			var columns = new ColumnGroupCollection();
			columns.ColumnGroups.Add(group);
			return new SpreadsheetData(columns, new Collection<GridDataRow> { Row("Bolt", "2024-05-06T07:08:09"), Row("Nut", null) }) { ViewId = viewId };
		}

		private static string Text(WorkbookPart workbook, Worksheet sheet, string reference)
		{
			var cell = sheet.Descendants<Cell>().FirstOrDefault(c => c.CellReference == reference);
			return cell == null || cell.CellValue == null ? null : cell.CellValue.Text;
		}

		/// <summary>A copy of the export's blank workbook in the temp folder.</summary>
		private static string BlankWorkbook()
		{
			var file = Path.Combine(Path.GetTempPath(), Web.NewId() + ".xlsx");
			using (var blank = typeof(ExcelExport).Assembly.GetManifestResourceStream("Aras.Cmf.Publishing.Excel.blank.xlsx"))
			using (var target = File.Create(file))
				blank.CopyTo(target);
			return file;
		}

		[Fact]
		public void ViewsWithASettingBecomeSheetsWithHeadersValuesAndTheCustomProperties()
		{
			var file = BlankWorkbook();

			var settings = new ExcelExportSettings();
			settings.SpreadsheetExportSettings.Add(new SpreadsheetExportSetting { ViewId = "v1", SpreadsheetName = "Parts", FirstRow = 2 });
			settings.CustomProperties["Aras Document Publisher Name"] = "admin";
			new ExcelExport(null).Export(file, new[] { View("v1"), View("unlisted") }, settings);

			using (var document = SpreadsheetDocument.Open(file, false))
			{
				var workbook = document.WorkbookPart;
				var sheets = workbook.Workbook.Sheets.Elements<Sheet>().ToList();
				Assert.Equal(new[] { "Parts" }, sheets.Select(s => s.Name.Value).ToArray());
				var sheet = ((WorksheetPart)workbook.GetPartById(sheets[0].Id)).Worksheet;

				Assert.Equal("Name", Text(workbook, sheet, "A2"));
				Assert.Equal("When", Text(workbook, sheet, "B2"));
				Assert.Equal("Bolt", Text(workbook, sheet, "A3"));
				Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9).ToOADate(), double.Parse(Text(workbook, sheet, "B3"), CultureInfo.InvariantCulture), 6);
				Assert.Equal("Nut", Text(workbook, sheet, "A4"));
				Assert.Null(Text(workbook, sheet, "B4"));

				var property = document.CustomFilePropertiesPart.Properties.Elements<DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty>().Single();
				Assert.Equal("Aras Document Publisher Name", property.Name.Value);
				Assert.Equal("admin", property.VTLPWSTR.Text);
			}
		}

		[Fact]
		public void AFractionalFontSizeIsWrittenToTheHeaderFont()
		{
			var file = BlankWorkbook();

			var settings = new ExcelExportSettings();
			settings.SpreadsheetExportSettings.Add(new SpreadsheetExportSetting { ViewId = "v1", SpreadsheetName = "Parts", FirstRow = 2 });
			var view = View("v1");
			view.columnGroupCollection.DefaultHeaderStyle = new CmfStyle { fontSize = "10.5" };
			new ExcelExport(null).Export(file, new[] { view }, settings);

			using (var document = SpreadsheetDocument.Open(file, false))
			{
				var workbook = document.WorkbookPart;
				var sheet = ((WorksheetPart)workbook.GetPartById(workbook.Workbook.Sheets.Elements<Sheet>().Single().Id)).Worksheet;
				var header = sheet.Descendants<Cell>().Single(c => c.CellReference == "A2");
				var stylesheet = workbook.WorkbookStylesPart.Stylesheet;
				var format = stylesheet.CellFormats.Elements<CellFormat>().ElementAt((int)header.StyleIndex.Value);
				var font = stylesheet.Fonts.Elements<Font>().ElementAt((int)format.FontId.Value);
				Assert.Equal(10.5, font.FontSize.Val.Value);
			}
		}
	}
}
