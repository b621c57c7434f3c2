/*
 * Writes grid data into an existing Excel workbook opened for editing. For each data set that has
 * a matching export setting, it finds or creates a worksheet by name, optionally writes one or two
 * header rows, sets column widths, and fills one worksheet row per sub-row with styled values,
 * OLE-automation dates or downloaded images. All sheets share one CmfStyleManager built from the
 * workbook stylesheet, and styles are combined with MergeStyles, where earlier arguments take
 * priority. After every sheet is filled, custom document properties are added or updated and the
 * workbook is saved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Drawing.Spreadsheet;
using DocumentFormat.OpenXml.VariantTypes;
using Aras.Cmf.Publishing.Core;
using Aras.ConversionFramework.Utilities;
using Drawing = DocumentFormat.OpenXml.Drawing;
using Spreadsheet = DocumentFormat.OpenXml.Drawing.Spreadsheet;
using System.Collections.ObjectModel;
using System.Drawing;

namespace Aras.Cmf.Publishing.Excel
{
    /// <summary>
    /// Holds only the vault manager; all other state lives in the workbook passed through each
    /// call, so an instance can export several files in turn.
    /// </summary>
    public class ExcelExport
    {
        /// <summary>
        /// Used only to download image files, keyed by the cell value, before they are embedded.
        /// </summary>
        private readonly VaultManager _vaultManager;
        /// <summary>
        /// Fallback width when a header's initialWidth is missing, not a positive integer, or
        /// unparseable; divided by 5 for the column width and converted to pixels for image boxes.
        /// </summary>
        private const int DefaultColumnWidth = 110;
        /// <summary>
        /// Pixel height assumed for one row when sizing an image box, so a span of 3 rows gives 60
        /// pixels.
        /// </summary>
        private const int DefaultRowHeight = 20;
        private const string DefaultBorderColor = "#c0c0c0";
        private const string DefaultHeaderBackgroundColor = "#6697d2";
        private const string DefaultAdditionalHeaderRowBackagroundColor = "#266cc2";
        private const string DefaultHeaderTextColor = "#ffffff";
        private const string EmptyCellBackgroundColor = "#eeeeee";
        /// <summary>
        /// With PixelPerInch this gives 914400 / 96 = 9525 EMU per pixel.
        /// </summary>
        private const int EmuPerInch = 914400;
        private const int PixelPerInch = 96;

        public ExcelExport(VaultManager vaultManager)
        {
            _vaultManager = vaultManager;
        }

        /// <summary>
        /// Returns the part of the first sheet whose name matches; otherwise adds an empty
        /// worksheet and registers it with the next free sheet id, for example ids 1 and 3 give 4,
        /// and an empty workbook gives 1.
        /// </summary>
        private static WorksheetPart GetWorksheetPart(WorkbookPart workbookPart, string sheetName)
        {
            if (workbookPart == null)
            {
                throw new ArgumentNullException("workbookPart");
            }

            var sheets = workbookPart.Workbook.Sheets;
            var sheet = sheets.Elements<Sheet>().FirstOrDefault(s => s.Name == sheetName);

            if (sheet != null)
            {
                return (WorksheetPart)workbookPart.GetPartById(sheet.Id);
            }

            var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
            worksheetPart.Worksheet = new Worksheet(
                new SheetData());

            uint sheetId = 1;
            if (sheets.Elements<Sheet>().Any())
            {
                sheetId = sheets.Elements<Sheet>().Select(s => s.SheetId.Value).Max() + 1;
            }

            sheet = new Sheet()
            {
                Name = sheetName,
                SheetId = sheetId,
                Id = workbookPart.GetIdOfPart(worksheetPart)
            };
            sheets.Append(sheet);

            return worksheetPart;
        }


        /// <summary>
        /// Headers, when written, push the data down by the number of header rows they used. Each
        /// GridDataRow contributes one worksheet row per entry in subrs, and cells are addressed by
        /// the column index from GetColumnInformation, not by the order of values in a sub-row.
        /// </summary>
        private void FillWorksheetPart(ExcelWorksheetWrapper worksheet,
            Collection<GridDataRow> dataRows,
            int firstRow,
            ColumnGroupCollection columnGroupCollection,
            SpreadsheetExportSetting spreadsheetSetting,
            CmfStyleManager styleManager)
        {
            // Applies to data cells only; header cells keep the fixed default border color.
            var borderColor = !string.IsNullOrEmpty(columnGroupCollection.GridBorderColor)
                ? columnGroupCollection.GridBorderColor
                : DefaultBorderColor;

            // Gray style for cells that have no value or are marked empty, so gaps in the grid
            // stay visible and bordered.
            uint backgroundStyleIndex = styleManager.GetStyleIndex(new CmfStyle()
            {
                backgroundColor = EmptyCellBackgroundColor,
                borderColor = borderColor
            });

            if (!spreadsheetSetting.SkipHeaders && columnGroupCollection != null)
            {
                int offset = GeneratateHeaders(firstRow, columnGroupCollection, worksheet, styleManager);
                firstRow += offset;
            }

            var columns = GetColumnInformation(columnGroupCollection);

            GenerateColumns(worksheet, columns);

            int row = firstRow;
            foreach (var gridDataRow in dataRows)
            {
                foreach (var subRow in gridDataRow.subrs)
                {
                    foreach (var column in columns)
                    {
                        TableItemModel valueItem;
                        bool valueFound = subRow.TryGetValue(column.Id, out valueItem);
                        uint col = column.ColumnIndex;
                        if (!valueFound || valueItem.isEmpty)
                        {
                            worksheet.GetCell(col, row).StyleIndex = backgroundStyleIndex;
                            continue;
                        }

                        // A value spanning several sub-rows is merged downward from the current
                        // row, for example rowSpan 3 at row 5 merges rows 5 to 7 of that column.
                        if (valueItem.rowSpan > 1)
                        {
                            worksheet.MergeCells(col, row, col, row + valueItem.rowSpan - 1);
                        }
                        
                        SetValue(worksheet, styleManager, column, row, valueItem);
                    }
                    ++row;
                }
            }
        }

        /// <summary>
        /// The item's own style overrides the column's default content style field by field, and
        /// the data type is passed so the style manager can pick a matching format.
        /// </summary>
        private void SetValue(ExcelWorksheetWrapper worksheet, CmfStyleManager styleManager,
            ColumnDefinition column, int row, TableItemModel item)
        {
            CmfStyle style = MergeStyles(item.cmfStyle, column.DefaultContentStyle);
            uint styleIndex = styleManager.GetStyleIndex(style, column.DataType);
            string value = item.value;
            Cell cell = worksheet.GetCell(column.ColumnIndex, row);
            switch (column.DataType)
            {
                // Dates are expected in the sortable "s" pattern and stored as an OLE automation
                // serial, for example "2000-01-01T12:00:00" becomes 36526.5; an empty value writes
                // an empty cell value but still applies the style.
                case "date":
                    cell.CellValue = new CellValue(
                        string.IsNullOrEmpty(value) ? "" :
                        DateTime.ParseExact(value, "s", CultureInfo.InvariantCulture).ToOADate().ToString(CultureInfo.InvariantCulture)
                    );
                    cell.StyleIndex = styleIndex;
                    break;
                // The cell value is a vault file key; the file is downloaded and drawn over the
                // cell, sized to the column width and row span, and the cell itself gets no value
                // or style. An empty key leaves the cell untouched.
                case "image":
                    if(!string.IsNullOrEmpty(item.value))
                    {
                        System.IO.FileInfo file = _vaultManager.DownloadFiles(new[] { item.value })[item.value];
                        InsertImage(worksheet.Worksheet, column.ColumnIndex, (uint)row, column.Width, item.rowSpan, file.FullName);
                    }
                    break;
                default:
                    worksheet.SetCellValue(column.ColumnIndex, row, value, styleIndex);
                    break;
            }
        }

        /// <summary>
        /// Width is divided by 5 with integer division, so the default 110 becomes 22 and 124
        /// becomes 24.
        /// </summary>
        private static void GenerateColumns(ExcelWorksheetWrapper worksheet, List<ColumnDefinition> columns)
        {
            foreach (ColumnDefinition column in columns)
            {
                worksheet.AddColumn(column.ColumnIndex, column.Width / 5);
            }
        }

        /// <summary>
        /// Flattens the properties of all groups and orders them by columnOrder, giving consecutive
        /// 1-based column indexes, so the result is independent of how properties are split into
        /// groups.
        /// </summary>
        private static List<ColumnDefinition> GetColumnInformation(ColumnGroupCollection headers)
        {
            var sortedHeaders = headers.ColumnGroups.SelectMany(header => header.properties).OrderBy(header => header.columnOrder).ToList();
            uint columnIndex = 1;
            var columns = new List<ColumnDefinition>();

            var borderColor = !string.IsNullOrEmpty(headers.GridBorderColor)
                ? headers.GridBorderColor
                : DefaultBorderColor;

            foreach (DocElementProperty header in sortedHeaders)
            {
                var column = new ColumnDefinition
                {
                    Id = header.id,
                    ColumnIndex = columnIndex,
                    DataType = header.dataType,
                    DefaultContentStyle = MergeStyles(header.contentStyle, new CmfStyle() { borderColor = borderColor }),
                    Width = GetColumnWidth(header.initialWidth)
                };
                ++columnIndex;

                columns.Add(column);
            }

            return columns;
        }

        /// <summary>
        /// Parses with NumberStyles.Any in the invariant culture, so "120" gives 120, while "abc",
        /// "0" or "-5" fall back to 110.
        /// </summary>
        private static int GetColumnWidth(string initialWidth)
        {
            int width;
            if (!(int.TryParse(initialWidth, NumberStyles.Any, CultureInfo.InvariantCulture, out width) && width > 0))
            {
                width = DefaultColumnWidth;
            }
            return width;
        }

        /// <summary>
        /// Writes the header rows starting at firstRow and returns how many rows they took: 1 when
        /// there is a single group without a label, otherwise 2, with group labels above the
        /// property labels. Columns are numbered in group order starting at 1.
        /// </summary>
        private static int GeneratateHeaders(
            int firstRow,
            ColumnGroupCollection headers,
            ExcelWorksheetWrapper worksheet,
            CmfStyleManager styleManager)
        {
            uint columnIndex = 1;
            var defaultColumnGroupStyle = headers.DefaultColumnGroupStyle;
            var defaultHeaderStyle = headers.DefaultHeaderStyle;
            var additionalHeaderRowPartialStyle = new CmfStyle()
            {
                backgroundColor = DefaultAdditionalHeaderRowBackagroundColor,
                borderColor = DefaultBorderColor,
                textColor = DefaultHeaderTextColor
            };
            var headerPartialStyle = new CmfStyle()
            {
                backgroundColor = DefaultHeaderBackgroundColor,
                borderColor = DefaultBorderColor,
                textColor = DefaultHeaderTextColor
            };
            int labelRow;
            int headerRow;
            int offset;
            // The label row is dropped only for exactly one group with an empty label; several
            // groups, even unlabeled ones, still get it.
            bool sectionalHeaderIsPresent = !(headers.ColumnGroups.Count == 1 && string.IsNullOrEmpty(headers.ColumnGroups[0].label));
            if (!sectionalHeaderIsPresent)
            {
                labelRow = firstRow;
                headerRow = firstRow;
                offset = 1;
            }
            else
            {
                labelRow = firstRow;
                headerRow = ++firstRow;
                offset = 2;
            }

            foreach (ColumnGroupElement headerGroup in headers.ColumnGroups)
            {
                int subHeaderCount = headerGroup.properties.Count;

                if (sectionalHeaderIsPresent)
                {
                    // Priority runs from the group's own style, to the collection default, to the
                    // built-in dark blue with white text.
                    CmfStyle columnGroupStyle = MergeStyles(
                        headerGroup.columnGroupStyle,
                        defaultColumnGroupStyle,
                        additionalHeaderRowPartialStyle
                    );
                    uint subHeaderStyleIdx = styleManager.GetStyleIndex(columnGroupStyle);
                    worksheet.SetCellValue(columnIndex, labelRow, headerGroup.label, subHeaderStyleIdx);
                    // The label cell is merged across every property of its group, for example a
                    // group of 3 starting at column 4 covers columns 4 to 6.
                    if (subHeaderCount > 0)
                    {
                        worksheet.MergeCells(columnIndex, labelRow, (uint)(columnIndex + subHeaderCount - 1), labelRow);
                    }
                }
                // A group with a single property shows only its group label; its property header
                // cell is written with the header style but left blank.
                var enableHeaderColumns = subHeaderCount > 1;
                foreach (DocElementProperty header in headerGroup.properties)
                {
                    CmfStyle headerStyle = MergeStyles(
                        header.headerStyle,
                        defaultHeaderStyle,
                        headerPartialStyle
                    );
                    uint headerStyleIndex = styleManager.GetStyleIndex(headerStyle);
                    string headerLabel = enableHeaderColumns ? header.label : string.Empty;
                    worksheet.SetCellValue(columnIndex, headerRow, headerLabel, headerStyleIndex);
                    ++columnIndex;
                }
            }
            return offset;
        }

        /// <summary>
        /// Walks the styles from last to first, so each non-empty field of an earlier argument
        /// overwrites a later one, making the first argument the highest priority. For example
        /// (text red) merged with (text blue, background white) gives red text on white. Null
        /// arguments are skipped, and if all are null the result is null.
        /// </summary>
        private static CmfStyle MergeStyles(params CmfStyle[] styles)
        {
            CmfStyle result = null;
            for (int i = styles.Length - 1; i > -1; i--)
            {
                CmfStyle style = styles[i];
                if (style == null)
                {
                    continue;
                }

                result = result ?? new CmfStyle();

                if (!string.IsNullOrEmpty(style.textColor))
                {
                    result.textColor = style.textColor;
                }

                if (!string.IsNullOrEmpty(style.backgroundColor))
                {
                    result.backgroundColor = style.backgroundColor;
                }

                if (!string.IsNullOrEmpty(style.fontFamily))
                {
                    result.fontFamily = style.fontFamily;
                }

                if (!string.IsNullOrEmpty(style.fontSize))
                {
                    result.fontSize = style.fontSize;
                }

                if (!string.IsNullOrEmpty(style.fontWeight))
                {
                    result.fontWeight = style.fontWeight;
                }

                if (!string.IsNullOrEmpty(style.fontStyle))
                {
                    result.fontStyle = style.fontStyle;
                }

                if (!string.IsNullOrEmpty(style.textAlign))
                {
                    result.textAlign = style.textAlign;
                }

                if (!string.IsNullOrEmpty(style.textDecoration))
                {
                    result.textDecoration = style.textDecoration;
                }

                if (!string.IsNullOrEmpty(style.borderColor))
                {
                    result.borderColor = style.borderColor;
                }
            }
            return result;
        }

        /// <summary>
        /// Opens an existing file in edit mode, so the file must already exist, and it also relies
        /// on the workbook having a styles part. Data sets are written in the order given, and two
        /// sets aimed at the same sheet name write into the same worksheet.
        /// </summary>
        public void Export(string fileName, IEnumerable<SpreadsheetData> data, ExcelExportSettings settings)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            using (SpreadsheetDocument spreadsheet = SpreadsheetDocument.Open(fileName, true))
            {
                WorkbookPart workbookPart = spreadsheet.WorkbookPart;
                Workbook workbook = workbookPart.Workbook;
                var workbookStyleManager = new CmfStyleManager(GetWorkbookStylePart(workbook).Stylesheet);
                foreach (var spreadSheetData in data)
                {
                    // Only the first setting with this ViewId is used, and data sets without any
                    // setting are skipped rather than reported.
                    var spreadsheetSetting = settings.SpreadsheetExportSettings.FirstOrDefault(setting => setting.ViewId == spreadSheetData.ViewId);
                    if (spreadsheetSetting == null)
                    {
                        continue;
                    }

                    var worksheet = new ExcelWorksheetWrapper(GetWorksheetPart(workbookPart, spreadsheetSetting.SpreadsheetName));
                    FillWorksheetPart(worksheet, spreadSheetData.gridData, spreadsheetSetting.FirstRow, spreadSheetData.columnGroupCollection, spreadsheetSetting, workbookStyleManager);
                }

                // Runs after all sheets are filled and before the single save of the workbook.
                FillCustomProperties(spreadsheet, settings);
                workbook.Save();
                return;
            }
        }

        /// <summary>
        /// Creates an empty custom properties part when the file has none, then writes every
        /// setting key into it, keeping properties whose names are not in the settings.
        /// </summary>
        private static void FillCustomProperties(SpreadsheetDocument spreadsheet, ExcelExportSettings settings)
        {
            if (spreadsheet.CustomFilePropertiesPart == null)
            {
                spreadsheet.AddNewPart<CustomFilePropertiesPart>();
                spreadsheet.CustomFilePropertiesPart.Properties = new DocumentFormat.OpenXml.CustomProperties.Properties();
            }

            var customProperties = spreadsheet.CustomFilePropertiesPart.Properties;

            foreach (var key in settings.CustomProperties.Keys)
            {
                SetCustomProperty(customProperties, key, settings.CustomProperties[key]);
            }
        }

        /// <summary>
        /// A property with the same name gets its value replaced; otherwise a new one is appended
        /// with an id one above the highest seen, starting at 2, so existing ids 2 and 5 give 6.
        /// Every child element is cast to CustomDocumentProperty.
        /// </summary>
        private static void SetCustomProperty(DocumentFormat.OpenXml.CustomProperties.Properties properties, string name, string value)
        {
            int maxPropertyId = 1;
            foreach (var element in properties)
            {
                var property = (DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty)element;
                if (property.Name == name)
                {
                    property.VTLPWSTR = new VTLPWSTR(value);
                    return;
                }
                else
                {
                    maxPropertyId = Math.Max(property.PropertyId, maxPropertyId);
                }
            }
            // All added properties share this fixed format id and store their value as a wide
            // string.
            properties.Append(new DocumentFormat.OpenXml.CustomProperties.CustomDocumentProperty
            {
                FormatId = "{D5CDD505-2E9C-101B-9397-08002B2CF9AE}",
                PropertyId = maxPropertyId + 1,
                Name = name,
                VTLPWSTR = new VTLPWSTR(value)
            }
            );
        }

        private static WorkbookStylesPart GetWorkbookStylePart(Workbook workbook)
        {
            return workbook.WorkbookPart.WorkbookStylesPart;
        }

        /// <summary>
        /// Embeds the file as an image part and anchors it at one cell, using 1-based row and
        /// column that are turned into zero-based marker values. Files that are not PNG, JPEG or
        /// GIF are skipped without any message.
        /// </summary>
        private static void InsertImage(Worksheet ws, uint startColIndex, uint startRowIndex, int width, int rowSpan, string sImagePath)
        {
            WorksheetPart wsp = ws.WorksheetPart;

            ImagePartType imagePartType;
            string sImageExtension = System.IO.Path.GetExtension(sImagePath).ToUpperInvariant();
            switch (sImageExtension)
            {
                case ".PNG":
                    imagePartType = ImagePartType.Png;
                    break;
                case ".JPG":
                case ".JPEG":
                    imagePartType = ImagePartType.Jpeg;
                    break;
                case ".GIF":
                    imagePartType = ImagePartType.Gif;
                    break;
                default:
                    return;
            }
            DrawingsPart dp;
            ImagePart imgp;
            WorksheetDrawing wsd;
            // The first image creates the drawings part; its image gets the same id string the
            // worksheet uses for that drawings part, and later images reuse the part and its
            // existing drawing.
            if (wsp.DrawingsPart == null)
            {
                dp = wsp.AddNewPart<DrawingsPart>();
                imgp = dp.AddImagePart(imagePartType, wsp.GetIdOfPart(dp));
                wsd = new WorksheetDrawing();
            }
            else
            {
                dp = wsp.DrawingsPart;
                imgp = dp.AddImagePart(imagePartType);
                dp.CreateRelationshipToPart(imgp);
                wsd = dp.WorksheetDrawing;
            }
            using (FileStream fs = new FileStream(sImagePath, FileMode.Open))
            {
                imgp.FeedData(fs);
            }
            // Counting after the add gives this image's 1-based number, used for its shape id 1024
            // + n and for its name.
            int imgNoInSheet = dp.ImageParts.Count();
            string dpRelationId = dp.GetIdOfPart(imgp);
            // The worksheet's Drawing element is appended only once; for the first image the image
            // id equals the worksheet's id for the drawings part, so the same id also links the
            // worksheet to that part.
            if (imgNoInSheet == 1)
            {
                DocumentFormat.OpenXml.Spreadsheet.Drawing d = new DocumentFormat.OpenXml.Spreadsheet.Drawing();
                d.Id = dpRelationId;
                ws.Append(d);
            }


           
            var picture = new Spreadsheet.Picture(
                new NonVisualPictureProperties(
                    new NonVisualDrawingProperties()
                    {
                        Id = new UInt32Value(1024 + Convert.ToUInt32(imgNoInSheet)),
                        Name = "Picture " + imgNoInSheet,
                        Description = ""
                    },
                    new NonVisualPictureDrawingProperties(new Drawing.PictureLocks() { NoChangeAspect = true })
                ),
                new BlipFill(
                    new Drawing.Blip(
                        new Drawing.BlipExtensionList(
                            new Drawing.BlipExtension() { Uri = "{28A0092B-C50C-407E-A947-70E740481C1C}" }
                        )
                    )
                    {
                        // Links the picture to the image data through the relationship id from the
                        // drawings part.
                        Embed = dpRelationId,
                        CompressionState = Drawing.BlipCompressionValues.Print
                    },
                    new Drawing.SourceRectangle(),
                    new Drawing.Stretch(new Drawing.FillRectangle())
                ),
                new ShapeProperties(
                    GetTransform2D(sImagePath),
                    new Drawing.PresetGeometry { Preset = Drawing.ShapeTypeValues.Rectangle, AdjustValueList = new Drawing.AdjustValueList()},
                    new Drawing.NoFill()
                 )
            );

            var transformResult = picture.ShapeProperties.Transform2D.Extents;
       
                // The target box is the column width and row span in EMU, for example width 110
                // gives 149 pixels or 1419225 EMU, and rowSpan 2 gives 40 pixels or 381000 EMU;
                // ImageTransformer receives it along with the image's own size and returns the
                // offset and size used for the anchor.
                wsd.Append(GetOneCellAnchor(startRowIndex - 1, startColIndex - 1, picture, ImageTransformer.Transform(PixelsToEmu(WidthToPixels(width)), PixelsToEmu(rowSpan * DefaultRowHeight), (int)transformResult.Cx, (int)transformResult.Cy)));

            // The drawing is written back to its part explicitly, because the workbook save does
            // not cover it.
            wsd.Save(dp);
        }

        /// <summary>
        /// Converts the image's pixel size to EMU through its own resolution, so 200 pixels at 96
        /// dpi become 1905000 EMU; the file is opened a second time here, separately from the image
        /// part data.
        /// </summary>
        private static Drawing.Transform2D GetTransform2D(string sImagePath)
        {
            using (Image img = Image.FromFile(sImagePath))
            {
                long width = (long)(img.Width * (EmuPerInch / img.HorizontalResolution));
                long height = (long)(img.Height * (EmuPerInch / img.VerticalResolution));
                Drawing.Transform2D t2d = new Drawing.Transform2D(
                    new Drawing.Offset() { X = 0L, Y = 0L },
                    new Drawing.Extents() { Cx = width, Cy = height });
                return t2d;
            }

        }

        /// <summary>
        /// Anchors the picture's top-left corner to a single cell plus the transform's offset, and
        /// fixes its displayed size to the transform's size rather than to the cell range.
        /// </summary>
        private static Spreadsheet.OneCellAnchor GetOneCellAnchor(uint startRowIndex, uint startColumnIndex, Spreadsheet.Picture picture, TransformInfo transform)
        {
            return new Spreadsheet.OneCellAnchor(
                    new Spreadsheet.FromMarker(
                        new Spreadsheet.ColumnId(startColumnIndex.ToString(CultureInfo.InvariantCulture)),
                        new Spreadsheet.ColumnOffset(transform.Offset.X.ToString(CultureInfo.InvariantCulture)),
                        new Spreadsheet.RowId(startRowIndex.ToString(CultureInfo.InvariantCulture)),
                        new Spreadsheet.RowOffset(transform.Offset.Y.ToString(CultureInfo.InvariantCulture))),
                        new Spreadsheet.Extent()
                        {
                            Cx = transform.Size.X,
                            Cy = transform.Size.Y
                        },
                         picture,
                        new Spreadsheet.ClientData()
                );
        }

        /// <summary>
        /// Turns a column width into pixels and rounds, for example 22 gives 36 and 110 gives 149
        /// (148.6 rounded).
        /// </summary>
        private static int WidthToPixels(int columnWidth)
        {
            return Convert.ToInt32(columnWidth * 1.28 + 7.8);
        }

        /// <summary>
        /// Uses integer arithmetic at 9525 EMU per pixel, for example 40 pixels give 381000.
        /// </summary>
        private static int PixelsToEmu(int pixels)
        {
            return Convert.ToInt32(pixels * EmuPerInch / PixelPerInch);

        }
    }
}
