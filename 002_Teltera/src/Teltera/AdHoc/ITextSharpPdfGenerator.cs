/*
 * Turns a report set into a PDF document with iTextSharp: loads each report's data, lays out
 * grids, charts, maps and visual-group headings, and writes them into a Document or, for embedded
 * reports, into a table cell. GenerateOutput sets up the page, the running header and footer and
 * the required-filter check, then calls RenderReportSet, which walks ReportOrder and builds one
 * DocumentNode tree per report for DocumentBuildHelper. A grid passes through tableColumnsAndRows
 * (or its hierarchy variant) to choose visible columns and rows, then GetColumsWidth to size the
 * columns and the font, then dataTableToPdfTable (Pdf output) or dataTableToTable (the older Table
 * element) to emit the cells. Embedded reports recurse through RenderSubreport with a new
 * generator whose PageWidth is the host column's width. Page width, cached report sets, gauge
 * width and header texts belong to each generator instance, while the resolved Unicode font is
 * static and shared by all instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using iTextSharp.text;
using iTextSharp.text.pdf;
using HorizontalAlign = System.Web.UI.WebControls.HorizontalAlign;
using Image = iTextSharp.text.Image;
using Table = iTextSharp.text.Table;
using Version = System.Version;
using Teltera.AdHoc.Toolkits;
using Teltera.AdHoc.Database;
using Teltera.Controls;

namespace Teltera.AdHoc
{
    /// <summary>
    /// Generates PDF documents based on a report set.
    /// </summary>
    [Serializable]
    public class ITextSharpPdfGenerator : ReportOutputGenerator
	{
        #region fields
        private const int headerRectAreas = 5;
		private const int sideAreas = 60; // depth of left and right empty areas
        /// <summary>
        /// Report sets loaded for embedded reports, keyed by template name, so each is loaded once
        /// per GenerateOutput call. GenerateOutput clears it first, and each nested generator made
        /// by RenderSubreport starts with its own empty cache.
        /// </summary>
        private readonly Hashtable reportByName = new Hashtable();
        
        /// <summary>
        /// A negative value means unset, and PageWidth then derives the width from the current
        /// report set. RenderSubreport sets it to the width of the host column.
        /// </summary>
        private float pageWidth = -1;
        /// <summary>
        /// One width for every gauge table of the same report. The first gauge table picks it and
        /// later ones reuse it. RenderReportSet resets it to -1 before each report, so one report's
        /// choice does not carry into the next.
        /// </summary>
        private float _prevGaugesWidth = -1;

        /// <summary>
        /// Processed header, footer, title and description of the report set being rendered.
        /// RenderReportSet fills them only when data loaded without error, and GenerateOutput sets
        /// header and footer again before it builds the page header.
        /// </summary>
        private string HeaderText;
        private string FooterText;
        private string TitleText;
        private string DescriptionText;
        #endregion

        /// <summary>
        /// GenerateOutput passes this extension to the archive call and uses it, upper-cased, for
        /// the MIME type lookup.
        /// </summary>
        public override string FileExtension
		{
			get { return "pdf"; }
        }

        #region font features
        /// <summary>
        /// Every measured chunk width is multiplied by this factor before it is compared with a
        /// column width or with free header space. Wrapping and font shrinking therefore start a
        /// little before the text actually reaches the limit.
        /// </summary>
        private const float muteWidth = 1.225f;
        /// <summary>
        /// Set after the first lookup whether or not it succeeded, so a missing or unreadable font
        /// file is not searched for again in this process.
        /// </summary>
        private static bool UnicodeFontGeted = false;
        private static BaseFont unicodeFont = null;
        /// <summary>
        /// Resolved lazily on first use. It looks in the Windows fonts folder for the first of four
        /// files in a fixed order and embeds that font with Identity-H encoding, so any Unicode
        /// glyph the font contains can be written. Returns null when no file is found or when
        /// CreateFont throws.
        /// </summary>
        private static BaseFont UnicodeFont
        {
            get
            {
                if (!UnicodeFontGeted)
                {
                    try
                    {
                        string fontdir = Environment.GetEnvironmentVariable("windir") + "\\fonts\\";
                        string curfont = null;
                        if (Directory.Exists(fontdir))
                        {
                            string[] supportedFonts = { "ARIALUNI.TTF", "tahoma.ttf", "times.ttf", "arial.ttf" };

                            // The loop stops at the first file that exists, so ARIALUNI.TTF wins
                            // when present, then tahoma, times and arial in that order.
                            for (int i = 0; i < supportedFonts.Length && curfont == null; i++)
                            {
                                if (File.Exists(fontdir + supportedFonts[i]))
                                {
                                    curfont = fontdir + supportedFonts[i];
                                }
                            }
                        }
                        if (curfont != null)
                        {
                            // The third argument embeds the font program in the PDF, so the output
                            // does not depend on the fonts installed on the reader's machine.
                            unicodeFont = BaseFont.CreateFont(curfont, BaseFont.IDENTITY_H, true);
                        }
                    }
                    catch { unicodeFont = null; }
                    UnicodeFontGeted = true;
                }
                return unicodeFont;
            }
        }
        /// <summary>
        /// Builds a font from the shared Unicode base font with the caller's size, style and color.
        /// When no base font could be resolved it returns a Helvetica font from FontFactory
        /// instead.
        /// </summary>
        public static Font GetFont(float size, int style, BaseColor color)
        {
            if (UnicodeFont != null)
                return new Font(UnicodeFont, size, style, color);
            return FontFactory.GetFont(FontFactory.HELVETICA, 10, Font.NORMAL, BaseColor.Black);
        }

        // The iTextSharp port reads encoded image bytes, so a System.Drawing image is encoded first.
        private static Image GetPdfImage(System.Drawing.Image image, System.Drawing.Imaging.ImageFormat format)
        {
            using (var stream = new MemoryStream())
            {
                // Saving into memory and handing over the bytes lets Image.GetInstance detect the
                // format from the encoded data. The stream is disposed once ToArray has copied the
                // bytes out.
                image.Save(stream, format);
                return Image.GetInstance(stream.ToArray());
            }
        }
        #endregion

        /// <summary>
        /// Pdf output builds PdfPTable grids. Any other value takes the Table-based path and also
        /// changes image scales, the header spacer and whether visual-group headings are hidden.
        /// </summary>
        private ITextSharpOutputType outputType;
        public ITextSharpOutputType OutputType
        {
            get { return outputType; }
            set { outputType = value; }
        }

        /// <summary>
        /// Takes only the first link template found in the value and shows its Name as the anchor
        /// text. Returns null when the string holds no link template.
        /// </summary>
        private static Anchor GetAnchor(string adhocLink, Font font)
        {
            var templateData = AdHocLinkStringTemplate.FindTemplates(adhocLink).FirstOrDefault();
            if (templateData == null)
            {
                return null;
            }
            return new Anchor(templateData.Name, font);
        }

        /// <summary>
        /// Flattens a visual-group title into one string per title part, replacing each link
        /// template by its Name so headings show plain text. The result keeps the part count and
        /// order, which the group loops in RenderReportSet index by level.
        /// </summary>
        private static StringCollection GetWithoutLinks(AdHocDataTableTitle tableTitle)
        {
            var result = new StringCollection();
            foreach (AdHocDataTableTitlePart titlePart in tableTitle)
            {
                result.Add(
                    AdHocLinkStringTemplate.ReplaceTemplate(titlePart.Title,
                        data => data.Name));
            }
            return result;
        }

        /// <summary>
        /// Loads the report named in the template, caches it by name for this generator, and adds
        /// the template's first drill-down parameter as a hidden filter. It then renders it with a
        /// new generator limited to subReportWidth, and takes the hidden filter off again.
        /// </summary>
        private void RenderSubreport(string data, PdfPCell cell, float subReportWidth)
        {
            var templateData = AdHocReportStringTemplate.FindTemplates(data).FirstOrDefault();
            if (templateData == null) { return; }

            // A Hashtable indexer returns null for a missing key, so a cache miss falls through to
            // loading. A report set that cannot be loaded is not cached, and the cell is left
            // empty.
            var reportSet = (ReportSet)reportByName[templateData.Name];
            if (reportSet == null)
            {
                reportSet = AdHocSettings.AdHocConfig.LoadFilteredReportSet(templateData.Name);
                if (reportSet == null) { return; } // no such report
                reportByName.Add(templateData.Name, reportSet);
            }

            var fcol = reportSet.Filters;
            Filter filter = null;
            // The drill-down filter narrows the embedded report to the value carried in the
            // template. It is added as hidden so it is not shown as a user filter. It is removed
            // after rendering so the cached report set can be reused with another value.
            if (!string.IsNullOrEmpty(reportSet.DrillDownKey))
            {
                filter = new Filter(reportSet.DrillDownKey);
                filter.Value = templateData.FirstDdkParameter;
                fcol.AddHidden(filter);
            }

            // The nested generator shares OutputType but none of this instance's caches or header
            // fields. asSubreport true skips the report-set header table, and the output goes into
            // cell instead of a Document.
            new ITextSharpPdfGenerator { PageWidth = subReportWidth, OutputType = this.OutputType }.RenderReportSet(null, reportSet, cell, true);
            fcol.Remove(filter);
        }
        
        /// <summary>
        /// True only when a current report set asks to minimize grid width. GetColumsWidth then
        /// keeps natural column widths instead of stretching them to the page, and PDF tables are
        /// aligned left instead of centered.
        /// </summary>
        public bool MinWidth
        {
            get
            {
                return AdHocContext.CurrentReportSet != null ? AdHocContext.CurrentReportSet.MinimizeGridWidth : false;
            }
        }

        /// <summary>
        /// Letter is 612 by 792 points. The default is therefore 612 in portrait and 792 when the
        /// current report set prints landscape, and 612 when there is no current report set.
        /// </summary>
        public float PageWidth
        {
            get
            {
                if (this.pageWidth < 0)
                {
                    if (AdHocContext.CurrentReportSet != null)
                    {
                        return AdHocContext.CurrentReportSet.LandscapePrinting ? PageSize.Letter.Height : PageSize.Letter.Width;
                    }
                    return PageSize.Letter.Width;
                }
                else
                {
                    return this.pageWidth;
                }
            }
            set
            {
                this.pageWidth = value;
            }
        }

        #region Custom Html rendering
        /// <summary>
        /// Builds an iTextSharp Table from one formatted result. It first extracts captions, rows
        /// and sized widths, and then hands them to the main Table builder with no group levels.
        /// </summary>
        private Table dataTableToTable(TableFormatResult formatResult, bool footers, bool needHeader)
        {
            string[] Columns;
            ICollection<object[]> Rows;
            bool[] isNumeric;
            float[] ColumnWidth;
            float fontSize;
            var inputFFD = formatResult.FormatContext != null ? formatResult.FormatContext.FieldFormatDescriptors : null;
            var fields = formatResult.Report != null ? formatResult.Report.Fields : null;

            // Field-value and gauge reports are treated as field-value layouts here. Each field
            // then covers two data columns and no column is dropped for being hidden.
            tableColumnsAndRows(fields,
                formatResult.FormattedData,
                inputFFD,
                out Columns,
                out Rows,
                out isNumeric,
                formatResult.FieldValue || formatResult.Report.ReportType == "Gauges",
                out ColumnWidth,
                out fontSize);

            // Gauge columns all get the average width, so every gauge is drawn the same size. For
            // example, widths 80, 100 and 120 all become 100.
            if (formatResult.Report.ReportType == "Gauges")
            {
                float sum = 0;
                int count = 0;
                for (int i = 0; i < ColumnWidth.Length; i++)
                {
                    count++;
                    sum += ColumnWidth[i];
                }
                for (int i = 0; i < ColumnWidth.Length; i++)
                {
                    ColumnWidth[i] = sum / count;
                }
            }

            return dataTableToTable(formatResult.Report, Columns, Rows, isNumeric, inputFFD, formatResult.FieldValue, footers, needHeader, ColumnWidth, fontSize, null);
        }

        /// <summary>
        /// Emits header cells and one cell per value into a Table whose width is a percentage of
        /// the page. Without a report or field descriptors (basic mode) it draws plain borderless
        /// cells with even columns bold. Otherwise the descriptors supply colors, range mapping,
        /// style, alignment and borders. levels, when given, carries one visual-group level per row
        /// and drives extra styling. Returns null when there are no columns.
        /// </summary>
        private Table dataTableToTable(Report report, string[] Columns, ICollection<object[]> Rows,
			bool[] isNumeric, IList FieldFormatDescriptors,
			bool fieldValue, bool footers, bool needHeader,
            float[] ColumnWidth, float fontSize, List<int> levels)
        {
            if (Columns.Length < 1) { return null; }

            // Basic mode covers raw tables with no report or no descriptors. Every access to
            // report or to descriptors below is guarded by this flag.
            bool useBasicsFuncions = (report == null || FieldFormatDescriptors == null);
            int itemsCount = useBasicsFuncions ? Columns.Length : report.Fields.Count;
            int terminator = 0;            
            // Field-value columns come in label/value pairs, and a 5-point spacer column is
            // inserted after each pair except the last. For example, six widths become eight: w0,
            // w1, 5, w2, w3, 5, w4, w5.
            if (fieldValue && !useBasicsFuncions)
            {
                terminator = Columns.Length / 2 - 1;
                // Each real column gives up 5*terminator/ColumnWidth.Length points, computed in
                // integer arithmetic, to make room for the spacers. With six columns and two
                // spacers that is 10/6, which is 1.
                float parsitySum = 5 * terminator / ColumnWidth.Length;                
                int j = 0;
                float[] ccw = new float[ColumnWidth.Length + terminator];// correct widths
                for (int i = 0; i < ColumnWidth.Length; i++)
                {                    
                    ccw[j] = ColumnWidth[i] - parsitySum;
                    j++;
                    if (i + 1 < ColumnWidth.Length && i % 2 == 1)
                    {
                        ccw[j] = 5f;
                        j++;
                    }
                }
                ColumnWidth = ccw;
            }
            float totalWidth = 0f;
            for (int i = 0; i < ColumnWidth.Length; i++)
            {
                totalWidth += ColumnWidth[i];
            }
            Table tb = new Table(ColumnWidth.Length);
            for (int i = 0; i < ColumnWidth.Length; i++)
            {
                // Table.ProportionalWidths takes relative shares. Dividing by totalWidth turns the
                // widths into percentages that add up to 100.
                tb.ProportionalWidths[i] = ColumnWidth[i] * 100 / totalWidth;
            }
            // The table width is a percentage of the page width less 120 points. For example,
            // columns totalling 246 on a 612-point page give 246*100/492 = 50 percent.
            tb.Width = totalWidth * 100 / (PageWidth - 120);
            var reportSet = AdHocContext.CurrentReportSet;
            // Each color comes from the report's style, with the parent report set's color as the
            // second argument to AdHocStyle.GetColor. Basic mode reads the current report set's
            // style directly and uses the alternating item color for both row colors.
            BaseColor headerBackgroundColor = useBasicsFuncions ? new BaseColor(reportSet.Style.Colors.HeaderColor.Color) : new BaseColor(AdHocStyle.GetColor(report.Style.Colors.HeaderColor, report.ParentReportSet.Style.Colors.HeaderColor).Color);
            BaseColor borderColor = useBasicsFuncions ? new BaseColor(reportSet.Style.Colors.BorderColor.Color) : new BaseColor(AdHocStyle.GetColor(report.Style.Colors.BorderColor, report.ParentReportSet.Style.Colors.BorderColor).Color);
            // Field-value layouts start rows on the alternating color. Inverted reports use the
            // item color as the alternate color.
            BaseColor rowBackgroundColor = useBasicsFuncions ? new BaseColor(reportSet.Style.Colors.AlternatingItemColor.Color) :
                (fieldValue ? new BaseColor(AdHocStyle.GetColor(report.Style.Colors.AlternatingItemColor, report.ParentReportSet.Style.Colors.AlternatingItemColor).Color) :
                    new BaseColor(AdHocStyle.GetColor(report.Style.Colors.ItemColor, report.ParentReportSet.Style.Colors.ItemColor).Color));
            BaseColor alterRowBackgroundColor = useBasicsFuncions ? new BaseColor(reportSet.Style.Colors.AlternatingItemColor.Color) :
                (report.Invert ? new BaseColor(AdHocStyle.GetColor(report.Style.Colors.ItemColor, report.ParentReportSet.Style.Colors.ItemColor).Color) :
                    new BaseColor(AdHocStyle.GetColor(report.Style.Colors.AlternatingItemColor, report.ParentReportSet.Style.Colors.AlternatingItemColor).Color));
            BaseColor headerForeColor = useBasicsFuncions ? new BaseColor(reportSet.Style.Colors.HeaderForegroundColor.Color) : new BaseColor(AdHocStyle.GetColor(report.Style.Colors.HeaderForegroundColor, report.ParentReportSet.Style.Colors.HeaderForegroundColor).Color);
            BaseColor itemForeColor = useBasicsFuncions ? new BaseColor(reportSet.Style.Colors.ItemForegroundColor.Color) : new BaseColor(AdHocStyle.GetColor(report.Style.Colors.ItemForegroundColor, report.ParentReportSet.Style.Colors.ItemForegroundColor).Color);
            // Cell padding is set on the table as a whole; the PdfPTable builder sets padding on
            // each cell instead.
            tb.Cellpadding = 3;
            // For inverted, field-value or multi-line reports only the first descriptor is
            // visited, and it emits a caption for every column. Otherwise each user-visible
            // descriptor emits one caption in order. index walks Columns in step with the emitted
            // captions.
            if (needHeader && !useBasicsFuncions)
            {
                int index = 0;
                if (report.Invert || fieldValue || report.LinesPerItem != 1)
                {
                    itemsCount = 1;
                }
                if (FieldFormatDescriptors.Count < itemsCount)
                {
                    itemsCount = FieldFormatDescriptors.Count;
                }
                
                for (int i = 0; i < itemsCount; i++)
                {
                    FieldFormatDescriptor ffd = (FieldFormatDescriptor)FieldFormatDescriptors[i];
                    if (report.Invert || fieldValue || ffd.UserVisible)
                    {
                        int k = 1;
                        if (report.Invert || fieldValue || report.LinesPerItem != 1)
                        {
                            k = Columns.Length;
                        }
                        for (int j = 0; j < k; j++)
                        {
                            string columnName = Columns[index];
                            Chunk headerChunk = null;
                            // An image caption is fetched from ResponseServer. The key is the
                            // caption without its first 11 characters and its last character. The
                            // image is scaled so its width equals the column width.
                            if (AdHocImageStringTemplate.IsStartsFromTemplate(columnName))
                            {
                                Image image = GetPdfImage(((ImageContentGenerator)ResponseServer.Get(columnName.Substring(11, columnName.Length - 12))).Image, System.Drawing.Imaging.ImageFormat.Png);
                                image.ScalePercent(ColumnWidth[i] / image.Width * 100f);
                                headerChunk = new Chunk(image, 0f, 0f);
                            }
                            else
                            {
                                Font font = GetFont(fontSize, Font.BOLD, headerForeColor);
                                headerChunk = new Chunk(columnName, font);

                                // A caption wider than its column is re-broken at spaces and
                                // underscores by CreateChunkByWidth. A single long word has
                                // nowhere to break and is left as it is.
                                if (headerChunk.GetWidthPoint() * muteWidth > ColumnWidth[i])
                                {
                                    if (columnName.Contains(" ") || columnName.Contains("_"))
                                    {
                                        headerChunk = CreateChunkByWidth(columnName, font, ColumnWidth[i]);
                                    }
                                }
                            }
                            Cell headerCell = new Cell(new Phrase(headerChunk));
                            // NoWrap keeps the layout from breaking captions itself, so the only
                            // breaks are the newlines that CreateChunkByWidth inserted.
                            headerCell.NoWrap = true;
                            headerCell.VerticalAlignment = Element.ALIGN_TOP;
                            headerCell.BackgroundColor = headerBackgroundColor;
                            switch (ffd.Field.LabelJustification)
                            {
                                case HorizontalAlign.Right:
                                    headerCell.HorizontalAlignment = Element.ALIGN_RIGHT;
                                    headerCell.VerticalAlignment = Element.ALIGN_TOP;
                                    break;
                                case HorizontalAlign.Center:
                                    headerCell.HorizontalAlignment = Element.ALIGN_CENTER;
                                    headerCell.VerticalAlignment = Element.ALIGN_TOP;
                                    break;
                                case HorizontalAlign.Left:
                                default:
                                    headerCell.HorizontalAlignment = Element.ALIGN_LEFT;
                                    headerCell.VerticalAlignment = Element.ALIGN_TOP;
                                    break;
                            }
                            headerCell.BorderColor = borderColor;                                
                            // In multi-line items the caption row has no bottom border, so it
                            // joins the header lines that follow it.
                            if (report.LinesPerItem > 1)
                            {
                                headerCell.BorderWidthBottom = 0;
                            }                                
                            tb.AddCell(headerCell);
                            index++;
                        }
                    }
                }
                // With one line per item the caption row alone forms the repeating header.
                // Multi-line items end their header after the extra header lines, inside the row
                // loop.
                if (report.LinesPerItem == 1)
                {
                    tb.EndHeaders();
                }
            }
            int rowReal = 0;
            // Used in the last row to find total columns: a target column name that contains this
            // marker after its first character counts as a total.
            string totalTitle = "@" + ManagedResources.Instance["Total"];
            // rowReal counts the rows emitted so far. It drives alternation, header lines, the
            // footer row and levels lookups, and it advances once per source row.
            foreach (object[] Row in Rows)
            {
                int itemIndex = 0;
                if(!useBasicsFuncions)
                {
                    if (report.Invert || fieldValue || report.LinesPerItem != 1)
                    {
                        itemsCount = 1;
                    }
                    if (FieldFormatDescriptors.Count < itemsCount)
                    {
                        itemsCount = FieldFormatDescriptors.Count;
                    }
                }
                for (int i = 0; i < itemsCount; i++)
                {
                    FieldFormatDescriptor ffd = useBasicsFuncions ? null : (FieldFormatDescriptor)FieldFormatDescriptors[i];
                    // Hidden descriptors are skipped, and itemIndex still advances, so the value
                    // index stays aligned with the descriptor index for plain grids.
                    if (!useBasicsFuncions && (!fieldValue) && (!report.Invert) && (!ffd.UserVisible))
                    {
                        // To skip the 'grp sort' field dispalyed in the dataset result set.
                        itemIndex++;
                        continue;
                    }
                    int k = 1;
                    if(!useBasicsFuncions)
                    {
                        if (report.Invert || fieldValue || report.LinesPerItem != 1)
                        {
                            k = Columns.Length;
                        }
                    }
                    for (int j = 0; j < k; j++)
                    {
                        object value = Row[itemIndex];
                        System.Drawing.Color bgColor = System.Drawing.Color.Empty;
                        System.Drawing.Color color = System.Drawing.Color.Empty;
                        if (!useBasicsFuncions)
                        {
                            // Background and text colors are worked out from the raw value before
                            // RangeValueDescriptor replaces it with its display value.
                            if (ffd.BackgroundColorDescriptor != null)
                            {
                                bgColor = ffd.BackgroundColorDescriptor.GetColor(value);
                            }
                            if (ffd.TextColorDescriptor != null)
                            {
                                color = ffd.TextColorDescriptor.GetColor(value);
                            }
                            if (ffd.RangeValueDescriptor != null)
                            {
                                value = ffd.RangeValueDescriptor.GetValue(value);
                            }
                            // In non-hierarchy group output the first row is the Total row. It
                            // takes its background from the descriptor at index 1, which
                            // RenderReportSet has set to the item color.
                            if (levels != null && rowReal == 0 && reportSet.VisualGroupStyle != VisualGroupStyle.VGHierarchy)
                            {
                                bgColor = ((FieldFormatDescriptor)FieldFormatDescriptors[1]).BackgroundColorDescriptor.GetColor(value);
                            }
                        }                        
                        Chunk chunk = null;
                        Phrase phrase = null;
                        Font font = AdHocSettings.ExportFont.Font;
                        Font cellFont = GetFont(font.Size, font.Style, font.Color);
                        int fStyle = Font.NORMAL;
                        if(!useBasicsFuncions)
                        {
                            if (ffd.Field.IsItalic)
                            {
                                fStyle = ffd.Field.IsBold ? Font.BOLDITALIC : Font.ITALIC;
                            }
                            else if (ffd.Field.IsBold)
                            {
                                fStyle = Font.BOLD;
                            }
                            // Non-hierarchy groups: the first row is bold italic, level-0 rows
                            // bold and deeper rows italic. Hierarchy: level 0 bold italic, 1 bold,
                            // 2 italic, 3 and deeper normal.
                            if (levels != null)
                            {
                                if (reportSet.VisualGroupStyle != VisualGroupStyle.VGHierarchy)
                                {
                                    if (rowReal == 0)
                                        fStyle = Font.BOLDITALIC;
                                    else if (levels[rowReal] == 0)
                                        fStyle = Font.BOLD;
                                    else if (levels[rowReal] > 0)
                                        fStyle = Font.ITALIC;
                                }
                                else if (reportSet.VisualGroupStyle == VisualGroupStyle.VGHierarchy)
                                {
                                    if (levels[rowReal] == 0)
                                        fStyle = Font.BOLDITALIC;
                                    else if (levels[rowReal] == 1)
                                        fStyle = Font.BOLD;
                                    else if (levels[rowReal] == 2)
                                        fStyle = Font.ITALIC;
                                    else if (levels[rowReal] >= 3)
                                        fStyle = Font.NORMAL;
                                }
                            }
                        }
                        cellFont.Color = itemForeColor;
                        if(!useBasicsFuncions)
                        {
                            // When items span several lines, the first LinesPerItem - 1 rows act
                            // as header lines: they get white 10-point text here and the header
                            // background further down.
                            if (rowReal < report.LinesPerItem - 1)
                            {
                                cellFont = GetFont(10, fStyle, BaseColor.White);
                            }
                            // Within each item the last line is bold and the first line italic
                            // when there are more than two lines. For example, with LinesPerItem
                            // 3, rows 0, 3 and 6 are italic, rows 2, 5 and 8 bold, and the others
                            // use the field style. Text cells have their style set again further
                            // down.
                            if (report.LinesPerItem > 1)
                            {
                                if ((rowReal + 1) % report.LinesPerItem == 0) { cellFont.SetStyle(Font.BOLD); }//Subtotal                            
                                else if ((rowReal + 1) % report.LinesPerItem == 1 && report.LinesPerItem > 2) { cellFont.SetStyle(Font.ITALIC); }
                                else { cellFont.SetStyle(fStyle); }
                            }
                            if(!report.Invert && footers && rowReal == Rows.Count - 1 && report.LinesPerItem == 1)
                            {
                                cellFont.SetStyle(Font.BOLD);
                            }
                        }                                                
                        // In basic mode even column indexes are bold, and in field-value layouts
                        // even positions are the bold labels of each label/value pair.
                        if (useBasicsFuncions)
                        {
                            if (i % 2 == 0) { cellFont.SetStyle(Font.BOLD); }
                        }
                        else if (fieldValue && j % 2 == 0) 
                        { 
                            cellFont.SetStyle(Font.BOLD); 
                        }

                        Cell cell = new Cell();
                        // An image value is either a System.Drawing image or an image template
                        // string resolved through ResponseServer. Any failure leaves an empty
                        // chunk, so one broken image does not stop the table.
                        if (value is System.Drawing.Image || AdHocImageStringTemplate.IsStartsFromTemplate(value.ToString()))
                        {
                            try
                            {
                                Image image = null;
                                System.Drawing.Image gimg = value as System.Drawing.Image;
                                if (gimg == null)
                                {
                                    string imgStr = value.ToString();
                                    image = GetPdfImage(((ImageContentGenerator)ResponseServer.Get(imgStr.Substring(11, imgStr.Length - 12))).Image, System.Drawing.Imaging.ImageFormat.Png);
                                }
                                else
                                {
                                    image = GetPdfImage(gimg, System.Drawing.Imaging.ImageFormat.Png);
                                }
                                // The image is scaled to the column width plus 6 points, never
                                // above its natural size. For example, a 300-point-wide image in a
                                // 120-point column is scaled to 42 percent.
                                float precent = (ColumnWidth[i] + 6) / image.Width * 100;
                                if (precent > 100) { precent = 100; } 
                                image.ScalePercent(precent);
                                chunk = new Chunk(image, 0f, 0f);
                            }
                            catch { chunk = new Chunk(""); }
                        }
                        else if (AdHocLinkStringTemplate.IsStartsFromTemplate(value.ToString()))
                        {
                            // Links become anchors showing the template name, underlined and drawn
                            // in blue.
                            phrase = GetAnchor(value.ToString(), cellFont);
                            phrase.Font.SetStyle(phrase.Font.Style | Font.UNDERLINE);
                            phrase.Font.SetColor(BaseColor.Blue.R, BaseColor.Blue.G, BaseColor.Blue.B);
                        }
                        else if (AdHocReportStringTemplate.IsStartsFromTemplate(value.ToString()))
                        {
                            // Embedded reports are not rendered in this Table-based output. The
                            // value is replaced by this text and then written as ordinary text.
                            value = "Embedded grids not supported in RTF";
                        }
                        
                        if (chunk == null && phrase == null)
                        {
                            // On the footer row a missing value shows as "-", and any other value
                            // is prefixed with the field's subtotal title.
                            if(footers && rowReal == Rows.Count-1)
                            {
                                if (value == null || Convert.IsDBNull(value))
                                {
                                    value = "-";
                                }
                                else
                                {
                                    value = ffd.Field.SubtotalTitle + " " + (value != null ? value.ToString() : null);
                                }
                            }
                            string skey = value.ToString();
                            // Total columns in the last row are bold italic when they come from an
                            // expression field. All other cells use the field style.
                            if(rowReal == Rows.Count-1)
                            {
                                if(ffd.TargetDataColumn.Name == "Total" || ffd.TargetDataColumn.Name.IndexOf(totalTitle)>0)
                                {
                                    if(ffd.Field.ColumnName == "-Expression-")
                                    {
                                        cellFont.SetStyle(Font.BOLDITALIC);
                                    }
                                    else
                                        cellFont.SetStyle(fStyle);
                                }
                                else
                                    cellFont.SetStyle(fStyle);
                            }
                            else                            
                                cellFont.SetStyle(fStyle);

                            // Whatever style was chosen above, text cells end up with the field or
                            // group style and the font size chosen by GetColumsWidth.
                            cellFont.SetStyle(fStyle);
                            cellFont.Size = fontSize;
                            chunk = new Chunk(skey, cellFont);
                        }

                        if (chunk != null)
                        {
                            // A text color from the descriptor overrides the item foreground color
                            // for this chunk only.
                            if (color != System.Drawing.Color.Empty)
                            {
                                chunk.Font.Color = new BaseColor(color);
                            }
                            phrase = new Phrase(chunk);
                        }

                        if (phrase != null)
                        {
                            // The phrase is split into its elements so each one is added to the
                            // cell on its own.
                            foreach (IElement element in phrase)
                            {
                                cell.AddElement(element);
                            }
                        }

                        if (!useBasicsFuncions)
                        {
                            if (bgColor != System.Drawing.Color.Empty)
                            {
                                cell.BackgroundColor = new BaseColor(bgColor);
                            }
                            else if (((rowReal - report.LinesPerItem + 1) / report.LinesPerItem) % 2 == 0)
                            {
                                cell.BackgroundColor = rowBackgroundColor;
                            }
                            else
                            {
                                cell.BackgroundColor = alterRowBackgroundColor;
                            }
                            // Header lines of multi-line items always get the header background,
                            // whatever the descriptor or the alternation chose.
                            if (rowReal < report.LinesPerItem - 1)
                            {
                                cell.BackgroundColor = headerBackgroundColor;
                            }
                            switch (ffd.Field.Justification)
                            {
                                case HorizontalAlign.Right:
                                    cell.HorizontalAlignment = Element.ALIGN_RIGHT;
                                    break;
                                case HorizontalAlign.Center:
                                    cell.HorizontalAlignment = Element.ALIGN_CENTER;
                                    break;
                                case HorizontalAlign.Left:
                                    cell.HorizontalAlignment = Element.ALIGN_LEFT;
                                    break;
                                // Left unset, values in plain one-line grids are right-aligned
                                // when the column was detected as numeric or its source type is
                                // numeric.
                                case HorizontalAlign.NotSet:
                                    if (!report.Invert && !fieldValue && report.LinesPerItem == 1)
                                    {
                                        if (isNumeric[itemIndex] || Utility.IsNumeric(ffd.SourceDataColumn.DataType))
                                        {
                                            cell.HorizontalAlignment = Element.ALIGN_RIGHT;
                                        }
                                    }
                                    break;
                            }
                            cell.BorderWidthLeft = 1;
                            cell.BorderWidthRight = 1;
                            // In multi-line items the first and the last line of each item have no
                            // bottom border, so the lines of one item read as one block.
                            if (report.LinesPerItem > 1)
                            {
                                cell.BorderWidthBottom = 1;
                                if ((rowReal + 1) % report.LinesPerItem == 0)
                                {
                                    cell.BorderWidthBottom = 0;
                                }
                                if ((rowReal + 1) % report.LinesPerItem == 1 && report.LinesPerItem > 1)
                                {
                                    cell.BorderWidthBottom = 0;
                                }
                            }
                            else
                            {
                                cell.BorderWidthBottom = 1;
                            }
                            // The first row gets a top border only when no header row sits above
                            // it.
                            if (!needHeader && rowReal == 0)
                            {
								cell.BorderWidthTop = 1;
                            }
                            else
                            {
								cell.BorderWidthTop = 0;
                            }
                            // The footer row of a plain grid gets doubled borders and a top rule
                            // that separates it from the data.
                            if (!report.Invert && footers && rowReal == Rows.Count - 1 && report.LinesPerItem == 1)
                            {
                                cell.BorderWidth = cell.BorderWidth * 2;
                                cell.BorderWidthTop = 1;
                            }
                            // Level-0 group rows get a heavier top border to mark where a group
                            // starts.
                            if (levels != null && levels[rowReal] == 0)
                            {
                                cell.BorderWidthTop = 2;
                            }

                        }
                        else
                        {
							// Basic mode draws borderless cells on the alternate background.
							cell.BackgroundColor = alterRowBackgroundColor;
                            cell.BorderWidth = 0;
							cell.BorderColor = alterRowBackgroundColor;
                        }

                        // Group output has no vertical borders, so rows read as a continuous list.
                        if(levels!=null)
                        {
                            cell.BorderWidthLeft = 0;
                            cell.BorderWidthRight = 0;                            
                        }

                        cell.BorderColor = borderColor;
                        tb.AddCell(cell);
                        
                        // This fills the spacer column that the width adjustment above added after
                        // each label/value pair except the last.
                        if (fieldValue && j%2!=0 && j != k-1)
                        {
                            cell = new Cell();
							cell.BackgroundColor = alterRowBackgroundColor;
                            tb.AddCell(cell);
                        }
                        
                        itemIndex++;
                    }
                }
                // For multi-line items the header ends after the last header line. With
                // LinesPerItem 3 that happens after rowReal 1, so rows 0 and 1 repeat with the
                // captions.
                if (!useBasicsFuncions && report.LinesPerItem == rowReal + 2)
                {
                    tb.EndHeaders();
                }
                rowReal++;
            }
            return tb;
        }

        /// <summary>
        /// Builds a PdfPTable from one formatted result, with an optional title row that repeats
        /// with the header. Insert uses it for every ordinary grid.
        /// </summary>
        private PdfPTable dataTableToPdfTable(TableFormatResult formatResult, bool footers, bool needHeader, iTextSharp.text.Paragraph title)
        {
            string[] Columns;
            ICollection<object[]> Rows;
            bool[] isNumeric;
            float[] ColumnWidth;
            float fontSize;
            var inputFFD = formatResult.FormatContext != null ? formatResult.FormatContext.FieldFormatDescriptors : null;
            var fields = formatResult.Report != null ? formatResult.Report.Fields : null;

            tableColumnsAndRows(fields,
                formatResult.FormattedData,
                inputFFD,
                out Columns,
                out Rows,
                out isNumeric,
                formatResult.FieldValue || formatResult.Report.ReportType == "Gauges",
                out ColumnWidth,
                out fontSize);

            // Gauge columns all get one width: the configured gauge width, capped at an even share
            // of the page, unless an earlier gauge table of this report already fixed it. For
            // example, on a 612-point page with 4 columns the share is 153, so a gauge width of
            // 200 becomes 153.
            if (formatResult.Report != null && formatResult.Report.ReportType == "Gauges")
            {
                float width = AdHocSettings.GaugeWidth;
                float divW = PageWidth / Columns.Length;
                float baseW = AdHocSettings.GaugeWidth;

                if (_prevGaugesWidth > 0)
                {
                    width = _prevGaugesWidth;
                }
                else if (baseW > divW)
                {
                    width = divW;
                }

                _prevGaugesWidth = width;

                for (int i = 0; i < ColumnWidth.Length; i++)
                {
                    ColumnWidth[i] = width;
                }

            }

            return dataTableToPdfTable(formatResult.Report, Columns, Rows, isNumeric, inputFFD, formatResult.FieldValue, footers, needHeader, title, ColumnWidth, fontSize, null);
        }
        
        /// <summary>
        /// Greedy word wrap. The text is split at spaces and underscores, words are rejoined with
        /// single spaces while the measured width still fits, and a newline starts a new line
        /// otherwise. For example, if "A B" fits but "A B C" does not, the result is "A B\nC".
        /// Underscores come back as spaces.
        /// </summary>
        private static Chunk CreateChunkByWidth(string text, Font font, float width)
        {
            const string FieldsDevider = " _";
            string r = "";
            string[] list = text.Split(FieldsDevider.ToCharArray());
            string temp = "";
            for (int j = 0; j < list.Length; j++)
            {
                if (temp.Length == 0)
                {
                    temp = list[j];
                }
                else
                {
                    string next = temp + " " + list[j];
                    if (new Chunk(next, font).GetWidthPoint() * muteWidth > width)
                    {
                        r = r + temp + "\n";
                        temp = list[j];
                    }
                    else
                    {
                        temp = next;
                    }
                }
            }
            r += temp;
            return new Chunk(r, font);
        }

        /// <summary>
        /// Emits optional title and header rows, then one PdfPCell per value. Column widths become
        /// percentages, and the table width is the total width as a share of PageWidth. Basic mode,
        /// field-value pairs, multi-line items and group levels work as in the Table builder. In
        /// addition, embedded reports are nested as inner tables, and long text is wrapped to its
        /// column.
        /// </summary>
        private PdfPTable dataTableToPdfTable(Report report, string[] Columns, ICollection<object[]> Rows,
			bool[] isNumeric, IList FieldFormatDescriptors,
			bool fieldValue, bool footers, bool needHeader, iTextSharp.text.Paragraph title,
            float[] ColumnWidth, float fontSize, List<int> levels)
        {
            bool useBasicsFuncions = (report == null || FieldFormatDescriptors == null);
            int itemsCount = useBasicsFuncions ? Columns.Length : report.Fields.Count;
            int terminator = 0;
            if (fieldValue && !useBasicsFuncions)
            {
                terminator = Columns.Length / 2 - 1;
                float parsitySum = 5 * terminator / ColumnWidth.Length;
                int j = 0;
                float[] ccw = new float[ColumnWidth.Length + terminator];// correct widths
                for (int i = 0; i < ColumnWidth.Length; i++)
                {
                    ccw[j] = ColumnWidth[i] - parsitySum;
                    j++;
                    if (i + 1 < ColumnWidth.Length && i % 2 == 1)
                    {
                        ccw[j] = 5f;
                        j++;
                    }
                }
                ColumnWidth = ccw;
            }
            float sum = 0f;
            for (int i = 0; i < ColumnWidth.Length; i++)
            {
                sum += ColumnWidth[i];
            }
            float[] PercentWidth = new float[ColumnWidth.Length];
            for (int i = 0; i < ColumnWidth.Length; i++)
            {
                // PdfPTable takes relative widths; dividing by the sum turns them into percentages
                // that add up to 100.
                PercentWidth[i] = ColumnWidth[i] * 100 / sum;
            }

            PdfPTable tb = new PdfPTable(PercentWidth);
            var reportSet = AdHocContext.CurrentReportSet;
            BaseColor headerBackgroundColor = useBasicsFuncions ? new BaseColor(reportSet.Style.Colors.HeaderColor.Color) : new BaseColor(AdHocStyle.GetColor(report.Style.Colors.HeaderColor, report.ParentReportSet.Style.Colors.HeaderColor).Color);
            BaseColor borderColor = useBasicsFuncions ? new BaseColor(reportSet.Style.Colors.BorderColor.Color) : new BaseColor(AdHocStyle.GetColor(report.Style.Colors.BorderColor, report.ParentReportSet.Style.Colors.BorderColor).Color);
            BaseColor rowBackgroundColor = useBasicsFuncions ? new BaseColor(reportSet.Style.Colors.AlternatingItemColor.Color) :
                (fieldValue ? new BaseColor(AdHocStyle.GetColor(report.Style.Colors.AlternatingItemColor, report.ParentReportSet.Style.Colors.AlternatingItemColor).Color) :
                    new BaseColor(AdHocStyle.GetColor(report.Style.Colors.ItemColor, report.ParentReportSet.Style.Colors.ItemColor).Color));
            BaseColor alterRowBackgroundColor = useBasicsFuncions ? new BaseColor(reportSet.Style.Colors.AlternatingItemColor.Color) :
                (report.Invert ? new BaseColor(AdHocStyle.GetColor(report.Style.Colors.ItemColor, report.ParentReportSet.Style.Colors.ItemColor).Color) :
                    new BaseColor(AdHocStyle.GetColor(report.Style.Colors.AlternatingItemColor, report.ParentReportSet.Style.Colors.AlternatingItemColor).Color));
            BaseColor headerForeColor = useBasicsFuncions ? new BaseColor(reportSet.Style.Colors.HeaderForegroundColor.Color) : new BaseColor(AdHocStyle.GetColor(report.Style.Colors.HeaderForegroundColor, report.ParentReportSet.Style.Colors.HeaderForegroundColor).Color);
            BaseColor itemForeColor = useBasicsFuncions ? new BaseColor(reportSet.Style.Colors.ItemForegroundColor.Color) : new BaseColor(AdHocStyle.GetColor(report.Style.Colors.ItemForegroundColor, report.ParentReportSet.Style.Colors.ItemForegroundColor).Color);
            // Header rows repeat on every page. There are none in basic mode, without a header, or
            // with no data. Otherwise there is one per line of an item, because the extra header
            // lines of multi-line items are the first data rows.
            if(Rows.Count==0 || !needHeader || useBasicsFuncions)
            {
                tb.HeaderRows = 0;
            }
            else
            {
                tb.HeaderRows = report.LinesPerItem;
            }
            // The title takes the first row, spans every column including the spacers, and counts
            // as one more header row, so a visual-group heading repeats on each page the table
            // spans.
            if (title != null)
            {
                tb.HeaderRows++;
                PdfPCell titleCell = new PdfPCell(title);
                titleCell.Colspan = Columns.Length + terminator;
                titleCell.Border = 0;
                titleCell.HorizontalAlignment = Element.ALIGN_LEFT;
                titleCell.VerticalAlignment = Element.ALIGN_BOTTOM;
                tb.AddCell(titleCell);
            }
            // For inverted, field-value or multi-line reports the first descriptor emits every
            // caption. Otherwise each user-visible descriptor emits one, with index walking
            // Columns in step.
            if (needHeader && !useBasicsFuncions)
            {
                int index = 0;
                if (report.Invert || fieldValue || report.LinesPerItem != 1)
                {
                    itemsCount = 1;
                }
                if (FieldFormatDescriptors.Count < itemsCount)
                {
                    itemsCount = FieldFormatDescriptors.Count;
                }
                for (int i = 0; i < itemsCount; i++)
                {
                    FieldFormatDescriptor ffd = (FieldFormatDescriptor)FieldFormatDescriptors[i];
                    if (report.Invert || fieldValue || ffd.UserVisible)
                    {
                        int k = 1;
                        if (report.Invert || fieldValue || report.LinesPerItem != 1)
                        {
                            k = Columns.Length;
                        }
                        for (int j = 0; j < k; j++)
                        {
                            string columnName = Columns[index];
                            Chunk headerChunk = null;
                            if (AdHocImageStringTemplate.IsStartsFromTemplate(columnName))
                            {
                                // The image caption key is the caption without its first 11
                                // characters and its last character. The image is scaled to the
                                // column width.
                                Image image = GetPdfImage(((ImageContentGenerator)ResponseServer.Get(columnName.Substring(11, columnName.Length - 12))).Image, System.Drawing.Imaging.ImageFormat.Png);
                                image.ScalePercent(ColumnWidth[i] / image.Width * 100f);
                                headerChunk = new Chunk(image, 0f, 0f);
                            }
                            else
                            {
                                Font font = GetFont(fontSize, Font.BOLD, headerForeColor);
                                headerChunk = new Chunk(columnName, font);

                                // Captions wider than the column are re-broken at spaces and
                                // underscores. A single long word has nowhere to break and is left
                                // as it is.
                                if (headerChunk.GetWidthPoint() * muteWidth > ColumnWidth[i])
                                {
                                    if (columnName.Contains(" ") || columnName.Contains("_"))
                                    {
                                        headerChunk = CreateChunkByWidth(columnName, font, ColumnWidth[i]);
                                    }
                                }
                            }                                
                            PdfPCell headerCell = new PdfPCell(new Phrase(headerChunk));
                            headerCell.NoWrap = true;
                            headerCell.Padding = 3;
                            headerCell.VerticalAlignment = Element.ALIGN_TOP;
                            headerCell.BackgroundColor = headerBackgroundColor;
                            switch (ffd.Field.LabelJustification)
                            {
                                case HorizontalAlign.Right:
                                    headerCell.HorizontalAlignment = Element.ALIGN_RIGHT;                                        
                                    break;
                                case HorizontalAlign.Center:
                                    headerCell.HorizontalAlignment = Element.ALIGN_CENTER;                                        
                                    break;
                                case HorizontalAlign.Left:
                                default:
                                    headerCell.HorizontalAlignment = Element.ALIGN_LEFT;                                        
                                    break;
                            }
                            headerCell.BorderColor = borderColor;
                            if (report.LinesPerItem > 1)
                            {
                                headerCell.BorderWidthBottom = 0;
                            }                                
                            tb.AddCell(headerCell);
                            index++;
                        }
                    }
                }
            }
            int rowReal = 0;
            string totalTitle = "@" + ManagedResources.Instance["Total"];
            foreach (object[] Row in Rows)
            {
                int itemIndex = 0;
                // In basic mode every value of the row is emitted. With descriptors the count is
                // reset to one for inverted, field-value or multi-line reports and capped at the
                // number of descriptors.
                itemsCount = Row.Length;
                if (!useBasicsFuncions)
                {
                    if (report.Invert || fieldValue || report.LinesPerItem != 1)
                    {
                        itemsCount = 1;
                    }
                    if (FieldFormatDescriptors.Count < itemsCount)
                    {
                        itemsCount = FieldFormatDescriptors.Count;
                    }
                }
                for (int i = 0; i < itemsCount; i++)
                {                    
                    FieldFormatDescriptor ffd = useBasicsFuncions ? null : (FieldFormatDescriptor)FieldFormatDescriptors[i];
                    // Hidden descriptors are skipped, and itemIndex still advances, so values stay
                    // aligned with their descriptors.
                    if (!useBasicsFuncions && (!fieldValue) && (!report.Invert) && (!ffd.UserVisible))
                    {
                        // To skip the 'grp sort' field dispalyed in the dataset result set.
                        itemIndex++;
                        continue;
                    }
                    int k = 1;
                    if (!useBasicsFuncions)
                    {
                        if (fieldValue || report.Invert || report.LinesPerItem != 1)
                        {
                            k = Columns.Length;
                        }
                    }
                    for (int j = 0; j < k; j++)
                    {
                        bool isImage = false;
                        object value = Row[itemIndex];
                        System.Drawing.Color bgColor = System.Drawing.Color.Empty;
                        System.Drawing.Color color = System.Drawing.Color.Empty;
                        if (!useBasicsFuncions)
                        {
                            // Colors are computed from the raw value before the range descriptor
                            // maps it to its display value.
                            if (ffd.BackgroundColorDescriptor != null)
                            {
                                bgColor = ffd.BackgroundColorDescriptor.GetColor(value);
                            }
                            if (ffd.TextColorDescriptor != null)
                            {
                                color = ffd.TextColorDescriptor.GetColor(value);
                            }
                            if (ffd.RangeValueDescriptor != null)
                            {
                                value = ffd.RangeValueDescriptor.GetValue(value);
                            }
                            // The first row of non-hierarchy group output is the Total row. It
                            // takes its background from the descriptor at index 1, which
                            // RenderReportSet has set to the item color.
                            if (levels != null && rowReal == 0 && reportSet.VisualGroupStyle != VisualGroupStyle.VGHierarchy)
                            {
                                bgColor = ((FieldFormatDescriptor)FieldFormatDescriptors[1]).BackgroundColorDescriptor.GetColor(value);
                            }
                        }
                        Chunk chunk = null;
                        Phrase phrase = null;
                        Font font = AdHocSettings.ExportFont.Font;
                        Font cellFont = GetFont(font.Size, font.Style, font.Color);
                        int fStyle = Font.NORMAL;
                        if (!useBasicsFuncions)
                        {
                            if (ffd.Field.IsItalic)
                            {
                                fStyle = ffd.Field.IsBold ? Font.BOLDITALIC : Font.ITALIC;
                            }
                            else if (ffd.Field.IsBold)
                            {
                                fStyle = Font.BOLD;
                            }
                            // Non-hierarchy groups: the first row is bold italic, level 0 bold,
                            // deeper rows italic. Hierarchy: levels 0, 1, 2 map to bold italic,
                            // bold and italic, and 3 or more to normal.
                            if (levels != null)
                            {
                                if (reportSet.VisualGroupStyle != VisualGroupStyle.VGHierarchy)
                                {
                                    if (rowReal == 0)
                                        fStyle = Font.BOLDITALIC;
                                    else if (levels[rowReal] == 0)
                                        fStyle = Font.BOLD;
                                    else if (levels[rowReal] > 0)
                                        fStyle = Font.ITALIC;
                                }
                                else if (reportSet.VisualGroupStyle == VisualGroupStyle.VGHierarchy)
                                {
                                    if (levels[rowReal] == 0)
                                        fStyle = Font.BOLDITALIC;
                                    else if (levels[rowReal] == 1)
                                        fStyle = Font.BOLD;
                                    else if (levels[rowReal] == 2)
                                        fStyle = Font.ITALIC;
                                    else if (levels[rowReal] >= 3)
                                        fStyle = Font.NORMAL;
                                }
                            }
                        }
                        cellFont.Color = itemForeColor;
                        if (!useBasicsFuncions)
                        {
                            // Header lines of multi-line items get white 10-point text and,
                            // further down, the header background.
                            if (rowReal < report.LinesPerItem - 1)
                            {
                                cellFont = GetFont(10, fStyle, BaseColor.White);
                            }
                            // With LinesPerItem 3, rows 0, 3 and 6 are italic and rows 2, 5 and 8
                            // bold. These styles reach link anchors made from cellFont; text cells
                            // have their style set again further down.
                            if (report.LinesPerItem > 1)
                            {
                                if ((rowReal + 1) % report.LinesPerItem == 0) { cellFont.SetStyle(Font.BOLD); }//Subtotal                            
                                else if ((rowReal + 1) % report.LinesPerItem == 1 && report.LinesPerItem > 2) { cellFont.SetStyle(Font.ITALIC); }
                                else { cellFont.SetStyle(fStyle); }
                            }
                            if (!report.Invert && footers && rowReal == Rows.Count - 1 && report.LinesPerItem == 1)
                            {
                                cellFont.SetStyle(Font.BOLD);
                            }
                        }

                        // Even column indexes are bold in basic mode, and even positions are the
                        // bold labels in field-value layouts.
                        if (useBasicsFuncions)
                        {
                            if (i % 2 == 0) { cellFont.SetStyle(Font.BOLD); }
                        }
                        else if (fieldValue && j % 2 == 0)
                        {
                            cellFont.SetStyle(Font.BOLD);                            
                        }

                        PdfPCell cell = new PdfPCell();
                        // Cleared for embedded reports so that a phrase, if one were set, goes
                        // into the cell element by element instead of replacing the nested table
                        // cell.
                        bool addCellIfIsSingle = true;
                        
                        // Images come from a System.Drawing value or from an image template key
                        // resolved through ResponseServer. Any failure leaves an empty chunk, so
                        // the table still renders.
                        if (value is System.Drawing.Image || AdHocImageStringTemplate.IsStartsFromTemplate(value.ToString()))
                        {
                            try
                            {
                                Image image = null;
                                System.Drawing.Image gimg = value as System.Drawing.Image;
                                if (gimg == null)
                                {
                                    string imgStr = value.ToString();
                                    image = GetPdfImage(((ImageContentGenerator)ResponseServer.Get(imgStr.Substring(11, imgStr.Length - 12))).Image, System.Drawing.Imaging.ImageFormat.Png);
                                }
                                else 
                                {                                    
                                    image = GetPdfImage(gimg, System.Drawing.Imaging.ImageFormat.Png);
                                }
                                // The image is scaled to the column width but never above two
                                // thirds of its natural size. For example, a 300-point-wide image
                                // in a 120-point column gets 40 percent and is 120 wide, while a
                                // 100-point image in a 150-point column is capped at 66.7 percent.
                                float precent = ColumnWidth[i] / image.Width * 100;
                                precent = Math.Min(200f / 3, precent); // to remove additional height increment
                                image.ScalePercent(precent );
                                float w = image.ScaledWidth, h = image.ScaledHeight;
                                float proportion = w / h;
                                // After that the longer side is clamped to MaxImageSize, keeping
                                // the aspect ratio. A tall image over the height limit is scaled
                                // to that height, and a wide image over the width limit to that
                                // width.
                                if (h >= w)
                                {
                                    if (h > AdHocSettings.MaxImageSize.Height)
                                    {
                                        image.ScaleAbsolute(proportion * AdHocSettings.MaxImageSize.Height, AdHocSettings.MaxImageSize.Height);
                                    }
                                }
                                if (h < w)
                                {
                                    if (w > AdHocSettings.MaxImageSize.Width)
                                    {
                                        image.ScaleAbsolute(AdHocSettings.MaxImageSize.Width, AdHocSettings.MaxImageSize.Width / proportion);
                                    }
                                }
                                chunk = new Chunk(image, 0f, 0f);
                            }
                            catch { chunk = new Chunk(""); }
                        }
                        else if (AdHocLinkStringTemplate.IsStartsFromTemplate(value.ToString()))
                        {
                            // Links become anchors that show the template name, underlined and
                            // drawn in blue.
                            phrase = GetAnchor(value.ToString(), cellFont);
                            phrase.Font.SetStyle(phrase.Font.Style | Font.UNDERLINE);
                            phrase.Font.SetColor(BaseColor.Blue.R, BaseColor.Blue.G, BaseColor.Blue.B);
                        }
                        else if (AdHocReportStringTemplate.IsStartsFromTemplate(value.ToString()))
                        {
                            // The embedded report is rendered into a scratch cell. Only when that
                            // yields exactly one PdfPTable is it nested, with its width set to the
                            // column's share of the page. Otherwise the cell stays empty.
                            addCellIfIsSingle = false;
                            PdfPCell localCell = new PdfPCell();
                            RenderSubreport(value.ToString(), localCell, ColumnWidth[i]);
                            if (localCell.Phrase != null && localCell.Phrase.Count == 1 && localCell.Phrase[0] is PdfPTable)
                            {
                                PdfPTable inner = (PdfPTable)localCell.Phrase[0];
                                inner.WidthPercentage = ColumnWidth[i] * 100 / PageWidth;
                                cell = new PdfPCell(inner);
                                isImage = true;
                            }
                        }
                        else if (chunk == null && phrase == null)
                        {
                            // On the footer row a missing value shows as "-", and any other value
                            // is prefixed with the field's subtotal title.
                            if (footers && rowReal == Rows.Count - 1)
                            {
                                if (value == null || Convert.IsDBNull(value))
                                {
                                    value = "-";
                                }
                                else
                                {
                                    value = ffd.Field.SubtotalTitle + " " + (value != null ? value.ToString() : null);
                                }
                            }
                            string skey = value.ToString();                            
                            // Basic mode has no descriptor, so the total-column check is skipped
                            // there. On the last row an expression field in a total column is bold
                            // italic.
                            if (ffd != null && rowReal == Rows.Count - 1)
                            {
                                if (ffd.TargetDataColumn.Name == "Total" || ffd.TargetDataColumn.Name.IndexOf(totalTitle)>0)
                                {
                                    if (ffd.Field.ColumnName == "-Expression-") cellFont.SetStyle(Font.BOLDITALIC);
                                    else cellFont.SetStyle(fStyle);
                                }
                                else cellFont.SetStyle(fStyle);
                            }
                            else cellFont.SetStyle(fStyle);
                            cellFont.Size = fontSize;
                            chunk = new Chunk(skey, cellFont);
                            // Text wider than its column, after the width factor, is re-broken at
                            // spaces and underscores. Text without them stays on one line, because
                            // the cell does not wrap.
                            if (chunk.GetWidthPoint() * muteWidth > ColumnWidth[i])
                            {
                                if (skey.Contains(" ") || skey.Contains("_"))
                                {                                    
                                    chunk = CreateChunkByWidth(skey, cellFont, ColumnWidth[i]);
                                }
                            }                            
                        }                        

                        if (chunk != null)
                        {
                            if (color != System.Drawing.Color.Empty)
                            {
                                chunk.Font.Color = new BaseColor(color);
                            }
                            phrase = new Phrase(chunk);
                        }

                        if (phrase != null)
                        {
                            // A single-element phrase goes in through the PdfPCell constructor
                            // (text mode), where the cell's own horizontal alignment applies.
                            // Otherwise the elements are added one by one (composite mode).
                            if (addCellIfIsSingle && phrase.Count == 1)
                            {
                                cell = new PdfPCell(phrase);
                            }
                            else
                            {
                                foreach (IElement element in phrase)
                                {
                                    cell.AddElement(element);
                                }
                            }
                        }
                        // Text cells never wrap, so breaks come only from CreateChunkByWidth.
                        // Nested report tables are allowed to wrap.
                        cell.NoWrap = !isImage;

						if (!useBasicsFuncions)
                        {
                            if (bgColor != System.Drawing.Color.Empty)
                            {
                                cell.BackgroundColor = new BaseColor(bgColor);
                            }
                            else if (((rowReal - report.LinesPerItem + 1) / report.LinesPerItem) % 2 == 0)
                            {
                                cell.BackgroundColor = rowBackgroundColor;
                            }
                            else
                            {
                                cell.BackgroundColor = alterRowBackgroundColor;
                            }
                            if (rowReal < report.LinesPerItem - 1)
                            {
                                cell.BackgroundColor = headerBackgroundColor;
                            }
                            switch (ffd.Field.Justification)
                            {
                                case HorizontalAlign.Right:
                                    cell.HorizontalAlignment = Element.ALIGN_RIGHT;                                    
                                    break;
                                case HorizontalAlign.Center:
                                    cell.HorizontalAlignment = Element.ALIGN_CENTER;                                    
                                    break;
                                case HorizontalAlign.Left:
                                    cell.HorizontalAlignment = Element.ALIGN_LEFT;                                    
                                    break;
                                // Left unset, values in plain one-line grids are right-aligned
                                // when numeric by detection or by source type.
                                case HorizontalAlign.NotSet:
                                    if (!report.Invert && !fieldValue && report.LinesPerItem == 1)
                                    {
                                        if (isNumeric[itemIndex] || Utility.IsNumeric(ffd.SourceDataColumn.DataType))
                                        {
                                            cell.HorizontalAlignment = Element.ALIGN_RIGHT;
                                        }
                                    }
                                    break;
                            }
                            // The first and the last line of each multi-line item drop their
                            // bottom border, so the lines of one item read as one block.
                            if (report.LinesPerItem > 1)
                            {                                
                                if ((rowReal + 1) % report.LinesPerItem == 0)
                                {
                                    cell.BorderWidthBottom = 0;
                                }
                                if ((rowReal + 1) % report.LinesPerItem == 1 && report.LinesPerItem > 1)
                                {
                                    cell.BorderWidthBottom = 0;
                                }
                            }
                            // The first row gets a top border only when no header row sits above
                            // it.
                            if (!needHeader && rowReal == 0)
                            {
                                cell.BorderWidthTop = 1;
                            }
                            else
                            {
                                cell.BorderWidthTop = 0;
                            }
                            // The footer row of a plain grid gets doubled borders and a top rule.
                            if (!report.Invert && footers && rowReal == Rows.Count - 1 && report.LinesPerItem == 1)
                            {
                                cell.BorderWidth = cell.BorderWidth * 2;
                                cell.BorderWidthTop = 1;
                            }
                            // Level-0 group rows get a top rule that marks where each group
                            // starts.
                            if (levels != null && levels[rowReal] == 0)
                            {
                                cell.BorderWidthTop = 1;
                            }
                        }
                        else
                        {
							// Basic mode cells are borderless on the alternate background.
							cell.BackgroundColor = alterRowBackgroundColor;
                            cell.BorderWidth = 0;
                        }

                        // Group output has no vertical borders.
                        if(levels != null)
                        {
                            cell.BorderWidthLeft = 0;
                            cell.BorderWidthRight = 0;
                        }
                        
                        cell.BorderColor = borderColor;
                        cell.Padding = 3;
                        tb.AddCell(cell);
                        
                        // Fills the 5-point spacer column after each label/value pair except the
                        // last.
                        if (fieldValue && j%2!=0 && j!=k-1 )
                        {
                            cell = new PdfPCell();
							cell.BackgroundColor = alterRowBackgroundColor;
                            tb.AddCell(cell);
                        }
                        
                        itemIndex++;
                    }
                }
                rowReal++;
            }
			// The table takes the share of the page its columns need. For example, columns summing
			// 400 on a 612-point page give about 65.4 percent.
			tb.WidthPercentage = sum * 100 / PageWidth;
            tb.HorizontalAlignment = this.MinWidth ? Element.ALIGN_LEFT : Element.ALIGN_CENTER;
            return tb;
        }

        /// <summary>
        /// Variant of tableColumnsAndRows for hierarchy grids. It counts every field, not only
        /// visible ones, and does not skip Master fields, because hierarchy output shows the group
        /// columns as ordinary columns.
        /// </summary>
        private void tableColumnsAndRowsVGHierarchy(FieldCollection fields, AdHocDataTable table, IList FieldFormatDescriptors,
            out string[] Columns, out ICollection<object[]> Rows, out bool[] isNumeric, bool isFieldValue, out float[] ColumnWidth, out float fontSize)
        {
            // Without fields or descriptors every column is kept, with an empty caption, no
            // numeric flag and an equal share of the page less one point. Rows are copied
            // unchanged.
            if (fields == null || FieldFormatDescriptors == null)
            {
                Columns = new string[table.Columns.Count];
                bool[] enabled = new bool[Columns.Length];
                isNumeric = new bool[table.Columns.Count];
                ColumnWidth = new float[table.Columns.Count];
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    Columns[i] = "";
                    enabled[i] = true;
                    isNumeric[i] = false;
                    ColumnWidth[i] = this.PageWidth / table.Columns.Count - 1;
                }
                Rows = new List<object[]>(table.Rows.Count);
                foreach (AdHocDataRow row in table.Rows)
                {
                    object[] itms = row.Items.ToArray();
                    Rows.Add(itms);
                }
            }
            else
            {
                int itemsCount = fields.Count;
                if (table.Columns.Count < itemsCount) { itemsCount = table.Columns.Count; }
                if (isFieldValue) { itemsCount = table.Columns.Count; }
                Columns = new string[itemsCount];
                bool[] enabled = new bool[table.Columns.Count];
                ColumnWidth = new float[Columns.Length];
                isNumeric = new bool[Columns.Length];
                int realInd = 0;
                int j = 0;
                int j2 = -1; // index of column in DataTable.
                // In field-value layouts each field owns two data columns, so j divided by
                // terminator gives the field index.
                int terminator = isFieldValue ? 2 : 1;
                foreach (AdHocDataColumn column in table.Columns)
                {
                    j2++;
                    // A hidden field's descriptor is removed from the caller's list at the current
                    // visible position. This keeps descriptor indexes equal to visible column
                    // indexes for the table builders.
                    if (!isFieldValue && !fields[j / terminator].Visible)
                    {
                        FieldFormatDescriptors.RemoveAt(realInd);
                        enabled[j2] = false;
                        j++;
                    }
                    else
                    {
                        enabled[j2] = true;
                        Columns[realInd] = column.Name;
                        isNumeric[realInd] = (!isFieldValue && Utility.IsNumeric(column.DataType));
                        ColumnWidth[realInd] = -1;
                        // A manually set width is converted to pixels: centimetres to millimetres,
                        // millimetres to inches, inches at 96 per inch. For example, 2 cm becomes
                        // 20 mm, then 0.787 in, then about 75.6. Any other unit falls back to -1,
                        // which means automatic.
                        if (j / terminator < fields.Count && fields[j / terminator].WidthSettedManually && !object.Equals(fields[j / terminator].Width, Unit.Empty))
                        {
                            ColumnWidth[realInd] = Convert.ToSingle(fields[j / terminator].Width.Value);
                            UnitType uType = fields[j / terminator].Width.Type;
                            if (uType == UnitType.Cm) { uType = UnitType.Mm; ColumnWidth[realInd] = ColumnWidth[realInd] * 10; }
                            if (uType == UnitType.Mm) { uType = UnitType.Inch; ColumnWidth[realInd] = ColumnWidth[realInd] / (float)25.4; }
                            if (uType == UnitType.Inch) { uType = UnitType.Pixel; ColumnWidth[realInd] = ColumnWidth[realInd] * 96; }
                            if (uType != UnitType.Pixel) { ColumnWidth[realInd] = -1; }
                        }
                        j++;
                        realInd++;
                    }
                }
                // Each row keeps only the values of enabled positions, packed into an array as
                // long as the visible column list.
                Rows = new List<object[]>(table.Rows.Count);
                foreach (AdHocDataRow row in table.Rows)
                {
                    object[] itms = row.Items.ToArray();
                    object[] visibleItems = new object[Columns.Length];
                    realInd = 0;
                    j = 0;
                    for (; j < itms.Length; j++)
                    {
                        if ((j / terminator) >= fields.Count || enabled[j / terminator])
                        {
                            visibleItems[realInd++] = itms[j];
                        }
                    }
                    Rows.Add(visibleItems);
                }
            }
            // Widths of -1 are filled in from the captions and cell text, and fontSize comes back
            // from the same sizing pass.
            ColumnWidth = GetColumsWidth(Columns, Rows, out fontSize, ColumnWidth);
        }

        /// <summary>
        /// Chooses the captions, rows, numeric flags and widths for a grid. It drops hidden fields
        /// and removes their descriptors from the caller's list, so the list stays index-aligned
        /// with the visible columns. It finishes by sizing the columns and the font.
        /// </summary>
        private void tableColumnsAndRows(FieldCollection fields, AdHocDataTable table, IList FieldFormatDescriptors, 
            out string[] Columns, out ICollection<object[]> Rows, out bool[] isNumeric, bool isFieldValue, out float[] ColumnWidth, out float fontSize)
        {
            if (fields == null || FieldFormatDescriptors == null)
            {
                // Without fields or descriptors every column is kept, with an empty caption, no
                // numeric flag and an equal share of the page less one point. Rows are copied as
                // they are.
                Columns = new string[table.Columns.Count];
                bool[] enabled = new bool[Columns.Length];
                isNumeric = new bool[table.Columns.Count];
                ColumnWidth = new float[table.Columns.Count];
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    Columns[i] = "";
                    enabled[i] = true;
                    isNumeric[i] = false;
                    ColumnWidth[i] = this.PageWidth / table.Columns.Count - 1;
                }
                Rows = new List<object[]>(table.Rows.Count);
                foreach (AdHocDataRow row in table.Rows)
                {
                    object[] itms = row.Items.ToArray();
                    Rows.Add(itms);
                }
            }
            else
            {
                // Only visible fields take a slot, capped at the number of data columns.
                // Field-value layouts take every data column instead.
                int itemsCount = fields.CountVisible();
                if (table.Columns.Count < itemsCount){ itemsCount = table.Columns.Count;}                
                if (isFieldValue) { itemsCount = table.Columns.Count; }
                Columns = new string[itemsCount];
                bool[] enabled = new bool[table.Columns.Count];
                ColumnWidth = new float[Columns.Length];
                isNumeric = new bool[Columns.Length];
                int j = 0;
                int realInd = 0;
                int terminator = isFieldValue ? 2 : 1;
                int j2 = -1; // index of column in DataTable.
                foreach (AdHocDataColumn column in table.Columns)
                {
                    // Master fields have no data column here, so j skips past them before the
                    // current column is matched to a field.
                    for (; (j / terminator < fields.Count && fields[j / terminator].Master); j++) ;
                    j2++;
                    if (!isFieldValue && !fields[j / terminator].Visible)
                    {
                        // The descriptor is removed at the position the next visible column would
                        // take, keeping descriptor indexes equal to visible column indexes.
                        FieldFormatDescriptors.RemoveAt(realInd);
                        enabled[j2] = false;
                        j++;
                    }
                    else
                    {
                        enabled[j2] = true;
                        Columns[realInd] = column.Name;
                        isNumeric[realInd] = (!isFieldValue && Utility.IsNumeric(column.DataType));
                        ColumnWidth[realInd] = -1;
                        // A manual width becomes pixels through cm, mm and inch steps. For
                        // example, 1 in becomes 96. Units outside that chain give -1, which means
                        // automatic.
                        if (j / terminator < fields.Count && fields[j / terminator].WidthSettedManually && !object.Equals(fields[j / terminator].Width, Unit.Empty))
                        {
                            ColumnWidth[realInd] = Convert.ToSingle(fields[j / terminator].Width.Value);
                            UnitType uType = fields[j / terminator].Width.Type;
                            if (uType == UnitType.Cm) { uType = UnitType.Mm; ColumnWidth[realInd] = ColumnWidth[realInd] * 10;}
                            if (uType == UnitType.Mm) { uType = UnitType.Inch; ColumnWidth[realInd] = ColumnWidth[realInd] / (float)25.4;}
                            if (uType == UnitType.Inch) { uType = UnitType.Pixel; ColumnWidth[realInd] = ColumnWidth[realInd] * 96;}
                            if (uType != UnitType.Pixel) { ColumnWidth[realInd]=-1; }
                        }
                        j++;
                        realInd++;
                    }                     
                }
                // Rows keep only the values of enabled positions, packed in order into arrays as
                // long as Columns.
                Rows = new List<object[]>(table.Rows.Count);
                foreach (AdHocDataRow row in table.Rows)
                {
                    object[] itms = row.Items.ToArray();
                    object[] visibleItems = new object[Columns.Length];
                    realInd = 0;
                    j = 0;
                    for (; j < itms.Length; j++)
                    {
                        if ((j / terminator) >= fields.Count || enabled[j / terminator])
                        {
                            visibleItems[realInd++] = itms[j];
                        }
                    }
                    Rows.Add(visibleItems);
                }
            }
            // Widths still at -1 are measured from the data, and the font size shrinks as needed
            // so the widest words fit.
            ColumnWidth = GetColumsWidth(Columns, Rows, out fontSize, ColumnWidth);
        }
        
        /// <summary>
        /// Sizes columns and picks one font size for the grid. Fixed widths are kept. Free columns
        /// start at the widest single word of their caption or cells and are then scaled so the
        /// grid fits the page, or fills it unless MinWidth is set. Finally the export font shrinks
        /// in 0.2-point steps until every free column's widest word fits, stopping at
        /// MinPdfFontSize. The final size is returned as fontSize.
        /// </summary>
        private float[] GetColumsWidth(string[] Columns, IEnumerable<object[]> Rows, out float fontSize, float[] priorColumnWidth)
        {
            const int sparityToBorder = 5;
            float[] columnWidth = new float[Columns.Length];            
            bool[] isEnterd = new bool[Columns.Length];
            Chunk[] chunks = new Chunk[Columns.Length];            
            Font export = AdHocSettings.ExportFont.Font;
            Font sef = GetFont(export.Size, Font.BOLD, BaseColor.Black);
            float sum = 0f, rest = 0f;
            for (int i = 0; i < columnWidth.Length; i++)
            {
                // A positive prior width is a manual setting. It is kept, marked as entered, and
                // added to the fixed sum that the scaling below does not touch unless the fixed
                // columns alone overflow.
                if (priorColumnWidth[i] > 0)
                {
                    columnWidth[i] = priorColumnWidth[i];
                    isEnterd[i] = true;
                    sum += columnWidth[i];
                }
                else
                {
                    isEnterd[i] = false;
                    Chunk chunk = null;
                    columnWidth[i] = 0;
                    chunks[i] = null;
                    // A caption is measured word by word in bold, since it may wrap at spaces and
                    // underscores. The widest word sets the starting width and is remembered for
                    // the font-size check.
                    foreach (string c in Columns[i].Split(" _".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                    {
                        chunk = new Chunk(c, sef);
                        float chunkWidth = chunk.GetWidthPoint() * muteWidth;
                        if (chunkWidth > columnWidth[i])
                        {
                            columnWidth[i] = chunkWidth;
                            chunks[i] = chunk;
                        }
                    }
                }
            }
            foreach (object[] row in Rows)
            {
                for (int j = 0; j < columnWidth.Length; j++)
                {
                    // Only free columns are measured from the data. Images add nothing to the
                    // width here, and null or DBNull is measured as "-".
                    if (!isEnterd[j])
                    {
                        Object o = row[j];                        
                        Chunk chunk = null;                        
                        if (o == null || (!(o is System.Drawing.Image) && !AdHocImageStringTemplate.IsStartsFromTemplate(o.ToString())))
                        {                            
                            if (o == null || Convert.IsDBNull(o))
                            {
                                o = "-";
                            }
                            string skey = o.ToString();
                            if (AdHocReportStringTemplate.IsStartsFromTemplate(o.ToString()))
                            {
                                // Embedded reports cannot be measured, so their column gets at
                                // least two thirds of the page, 408 points on a 612-point page. It
                                // drops out of the font-size check.
                                if (columnWidth[j] < PageWidth * 2 / 3)
                                {
                                    // there is no way to calculate width of tables inside cell - let's assign percentage width
                                    columnWidth[j] = PageWidth * 2/3;
                                    chunks[j] = null;
                                }
                            }
                            else
                            {
                                // Links are measured by their display name. Words of 32 characters
                                // or more are ignored, so one long token cannot stretch a column.
                                skey = AdHocLinkStringTemplate.ReplaceTemplate(skey, linkdata => linkdata.Name);
                                foreach (string cn in skey.Split(" _".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                                {
                                    if (cn.Length < 32)
                                    {
                                        chunk = new Chunk(cn, export);
                                        float chunkWidth = chunk.GetWidthPoint() * muteWidth;
                                        if (chunkWidth > columnWidth[j])
                                        {
                                            columnWidth[j] = chunkWidth;
                                            chunks[j] = chunk;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            for (int i = 0; i < columnWidth.Length; i++)
            {
                if (!isEnterd[i])
                {
                    rest += columnWidth[i];
                }
            }
            float width = sum + rest;// width of al columns
            int delta = sparityToBorder;
            // The target is the page width less 5 points on each side, 602 on a 612-point page.
            float Width = PageWidth - 2 * delta;
            // When the grid is narrower than the target, free columns are stretched so the total
            // fills it. For example, fixed 200 and free 300 against 602 gives a ratio of 402/300,
            // about 1.34. MinWidth leaves the natural widths.
            if (width < Width)
            {
                if (MinWidth) { }
                else if (rest > 0)
                {                    
                    float ratio = (Width - sum) / rest;
                    for (int i = 0; i < columnWidth.Length; i++)
                    {
                        if (!isEnterd[i])
                            columnWidth[i] *= ratio;
                    }
                }
            }
            else if (width > Width)
            {
                // When the grid is wider than the target, free columns shrink to the room the
                // fixed ones leave. For example, fixed 200 and free 600 give a ratio of 402/600,
                // 0.67. If the fixed columns alone overflow, every column is scaled by target over
                // total.
                float ratio = 1;
                bool fullBlock = true;
                if (sum < Width)
                {
                    fullBlock = false;
                    ratio = (Width - sum) / rest;
                }
                else
                {
                    ratio = (Width) / width;                    
                }
                for (int i = 0; i < columnWidth.Length; i++)
                {
                    if (!isEnterd[i] || fullBlock)
                        columnWidth[i] *= ratio;
                }
            }
            // Example: a widest word of 80 points at 10 points, times 1.225, plus 2 times the
            // size, needs 118 against a 100-point column. Since width grows with size, the loop
            // steps down to about 8.4 points. The size only ever falls, so the tightest column
            // decides it for the whole grid.
            float defaultFS = (float)AdHocSettings.MinPdfFontSize.Value;
            for (int i = 0; i < columnWidth.Length; i++)
            {
                if (chunks[i] != null)
                {
                    float mw = new Chunk(chunks[i].Content, export).GetWidthPoint() * muteWidth + 2 * export.Size;
                    while (mw >= columnWidth[i] && export.Size > defaultFS)
                    {
                        export.Size -= 0.2f;
                        mw = new Chunk(chunks[i].Content, export).GetWidthPoint() * muteWidth + 2 * export.Size;
                    }                    
                }
            }
            fontSize = export.Size;
            return columnWidth;
        }
        
        /// <summary>
        /// Adds one borderless full-width cell holding a paragraph. Because the paragraph is added
        /// as an element (composite mode), iTextSharp follows the paragraph's own alignment, so
        /// alignment is set on the paragraph as well as on the cell.
        /// </summary>
        private static void PlaceTextPdf(HorizontalAlign align, String text, PdfPTable table, int fontSize, int bold, BaseColor color)
        {
            Paragraph p = new Paragraph(text, GetFont(fontSize, bold, color));
            PdfPCell cell = new PdfPCell();
            cell.Border = 0;
            switch (align)
            {
                case HorizontalAlign.Right:
                    p.Alignment = Element.ALIGN_RIGHT;
                    p.SetAlignment("right");
                    cell.HorizontalAlignment = Element.ALIGN_RIGHT;
                    cell.VerticalAlignment = Element.ALIGN_TOP;                    
                    break;
                case HorizontalAlign.Center:
                    p.Alignment = Element.ALIGN_CENTER;
                    p.SetAlignment("center");
                    cell.HorizontalAlignment = Element.ALIGN_CENTER;
                    cell.VerticalAlignment = Element.ALIGN_TOP;                    
                    break;
                case HorizontalAlign.Justify:
                    p.Alignment = Element.ALIGN_JUSTIFIED;
                    p.SetAlignment("justify");
                    cell.HorizontalAlignment = Element.ALIGN_JUSTIFIED;
                    cell.VerticalAlignment = Element.ALIGN_TOP;                   
                    break;
                case HorizontalAlign.Left:
                default:
                    p.Alignment = Element.ALIGN_LEFT;
                    p.SetAlignment("left");
                    cell.HorizontalAlignment = Element.ALIGN_LEFT;
                    cell.VerticalAlignment = Element.ALIGN_TOP;                    
                    break;
            }
            cell.AddElement(p);
            table.AddCell(cell);
        }
        
        /// <summary>
        /// Adds a borderless cell with a 6-point blank line above the image as spacing. Alignment
        /// is set on the image, since in composite mode the element's alignment governs.
        /// </summary>
        private static void PlaceImagePdf(HorizontalAlign align, Image image, PdfPTable table)
        {
            Paragraph emptyText = new Paragraph(" ", GetFont(6f, Font.NORMAL, new BaseColor(0, 0, 0)));
            PdfPCell cell = new PdfPCell();
            cell.AddElement(emptyText);
            cell.AddElement(image);
            cell.Border = 0;
            switch (align)
            {
                case HorizontalAlign.Right:
                    image.Alignment = Element.ALIGN_RIGHT;
                    cell.HorizontalAlignment = Element.ALIGN_RIGHT;
                    break;
                case HorizontalAlign.Center:
                    image.Alignment = Element.ALIGN_CENTER;
                    cell.HorizontalAlignment = Element.ALIGN_CENTER;
                    break;
                case HorizontalAlign.Left:
                default:
                    image.Alignment = Element.ALIGN_LEFT;
                    cell.HorizontalAlignment = Element.ALIGN_LEFT;
                    break;
            }
            table.AddCell(cell);
        }

        /// <summary>
        /// Maps a justification to a column number of a three-column layout: unset or left to 1,
        /// center to 2, right to 3. Any other pair returns false.
        /// </summary>
        private static bool MatchColumn(HorizontalAlign justification, int colNum)
        {
            bool res = false;
            if (justification == HorizontalAlign.NotSet || justification == HorizontalAlign.Left)
            {
                if (colNum == 1) { res = true; } 
            }
            if (justification == HorizontalAlign.Center && colNum == 2)
            {
                res = true;                
            }
            if (justification == HorizontalAlign.Right && colNum == 3)
            {
                res = true;
            }            
            return res;
        }

#endregion

        /// <summary>
        /// Renders a whole report set into innerDoc, or into cell when asSubreport is true. Data is
        /// loaded once. A load error becomes a red message instead of an exception. For top-level
        /// output a header table with image, title and description is attached to the first report.
        /// Each report in ReportOrder with a successful result becomes a DocumentNode tree holding
        /// a chart, a map image or its grids. The trees are added in order, separated by blank
        /// paragraphs.
        /// </summary>
        internal void RenderReportSet(Document innerDoc, ReportSet reportSet, PdfPCell cell, bool asSubreport)
        {
            bool errNotFixed = false;
            string msgException = "";
            bool hasNoResults = true;
            ReportSetResults results = null;
            try
            {
                // The options ask for charts, visual groups, links and embedded reports in the
                // formatted data, which the chart, group and cell code below relies on.
                results = reportSet.LoadData(ReportOutputOptions.Graphics | ReportOutputOptions.VisualGroups | ReportOutputOptions.Links | ReportOutputOptions.EmbeddedReports | ReportOutputOptions.IgnoreSafetyFormatter);
            }
            catch (Exception ex)
            {
                errNotFixed = true;
                msgException = ex.Message;
            }

            // Header texts are only refreshed after a successful load. After a failure they keep
            // whatever this generator held before.
            if (!errNotFixed)
            {
                HeaderText = reportSet.ProcessedHeader;
                FooterText = reportSet.ProcessedFooter;
                TitleText = reportSet.ProcessedTitle;
                DescriptionText = reportSet.ProcessedDescription;
            }
            PdfPTable headerTable = null;
            // Embedded reports get no header block of their own. Top-level Pdf output collects
            // image, title and description in a one-column, full-width table.
            if (!asSubreport)
            {
                System.Drawing.Image headerImage = AdHocSettings.ReportHeaderImage;
                bool hasOutput = false;
                bool hasImage = headerImage != null;
                bool hasTitle = !string.IsNullOrEmpty(TitleText);
                bool hasDescription = !string.IsNullOrEmpty(DescriptionText);
                if (OutputType == ITextSharpOutputType.Pdf)
                {
                    headerTable = new PdfPTable(1);
                    headerTable.WidthPercentage = 100;
                    if (hasOutput)
                    {
                        PlaceTextPdf(reportSet.HeaderJustificationInner, HeaderText, headerTable, 10, Font.BOLD, BaseColor.LightGray);
                    }
                    if (hasImage)
                    {
                        // The header image is drawn at 70 percent, shrunk further to fit the page
                        // width, onto a white strip as wide as the page. For example, a 1000 by
                        // 200 image on a 612-point page becomes 700 by 140, then 612 by 122.
                        int width = (int) Math.Round(this.PageWidth);
                        int newWidth = headerImage.Width*7/10;
                        int newHeight = headerImage.Height * 7 / 10;
                        if (newWidth > width)
                        {
                            newHeight = newHeight*width/newWidth;
                            newWidth = width;
                        }
                        var resized = new System.Drawing.Bitmap(width, newHeight);
                        var gr = System.Drawing.Graphics.FromImage(resized);
                        gr.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        gr.FillRectangle(System.Drawing.Brushes.White, 0,0,width, newHeight);
                        // The x offset places the scaled image at the left, at the right or in the
                        // middle of the strip, following the header image justification.
                        gr.DrawImage(headerImage, 
                            reportSet.HeaderImageJustificationInner == HorizontalAlign.Left ? 0 :
                            reportSet.HeaderImageJustificationInner == HorizontalAlign.Right ? width - newWidth :
                            (width-newWidth)/2, 0, 
                            newWidth, newHeight);
                        gr.Dispose();
                        PlaceImagePdf(reportSet.HeaderImageJustificationInner, GetPdfImage(resized, System.Drawing.Imaging.ImageFormat.Png), headerTable);
                    }
                    if (hasTitle)
                    {
                        PlaceTextPdf(reportSet.TitleJustificationInner, TitleText, headerTable, 20, Font.BOLD, BaseColor.Black);
                    }
                    if (hasDescription)
                    {
                        PlaceTextPdf(reportSet.DescriptionJustificationInner, DescriptionText, headerTable, 10, Font.NORMAL, BaseColor.Black);
                    }
                }
            }
            DocumentBuildHelper bhelper = new DocumentBuildHelper(innerDoc, reportSet.AddBookmarkForVisualGroup, cell);
            // A load error is shown as a red localized message followed by the exception text; no
            // results follow, since results stayed null.
            if (errNotFixed)
            {
                bhelper.Add(new Paragraph(ManagedResources.Instance["TheReportYouveDesignedIsInvalidPleaseVerifyThatEverythingIsCorrect"] + msgException, GetFont(11f, Font.NORMAL, BaseColor.Red)));
            }
            // Report nodes are collected by name first and only then added in ReportOrder. A name
            // appearing twice in ReportOrder would make Hashtable.Add throw.
            Hashtable parts = new Hashtable(5);

            if (results != null)
            {
                bool headerAdded = false;
                foreach (String reportName in reportSet.ReportOrder)
                {
                    Report report = reportSet[reportName];
                    ReportQueryExecuteResult result = results[reportName];
                    if (result != null && result.IsOk)
                    {
                        string chartType = report.ChartTypeName;
                        // Any report whose name contains "maps", compared without regard to case,
                        // is treated as a map and rendered as an image.
                        bool isMap = report.Name.ToUpperInvariant().Contains("Maps".ToUpperInvariant());
                        // The wrapper paragraph has a zero-size font, so an empty wrapper takes no
                        // visible space. A non-empty report title is added inside it at 20 points
                        // bold.
                        Paragraph titleWrapper = new Paragraph();
                        titleWrapper.Font.Size = 0;
                        titleWrapper.Alignment = Element.ALIGN_LEFT;
                        
                        if (!string.IsNullOrEmpty(report.Title))
                        {
                            Paragraph subReportName = new Paragraph(report.Title, GetFont(20f, 1, BaseColor.Black));
                            subReportName.Alignment = Element.ALIGN_LEFT;
                            titleWrapper.Add(subReportName);
                        }
                        DocumentNode node = new DocumentNode(null, titleWrapper);
                        // if headers output
                        if (headerTable != null && !headerAdded)
                        {
                            DocumentNode headerNode = new DocumentNode(headerTable, null);
                            node.Childs.Add(headerNode);
                            headerAdded = true;
                        }
                        // Each report picks its own gauge width from scratch.
                        _prevGaugesWidth = -1;
                        // Reports with a chart type and data are drawn as one chart image made
                        // from the first formatted table. A chart error becomes a paragraph in
                        // place of the image.
                        if (!string.IsNullOrEmpty(chartType) && result.FormattedTables.Count > 0)
                        {
                            hasNoResults = false;
                            byte[] chartContent = null;
                            try
                            {
                                chartContent = Utility.GenerateChart(result.FormattedTables[0].FormattedData, chartType, report, true).Content;
                            }
                            catch (Exception ex)
                            {
                                string errorMessage = ManagedResources.Instance["ErrorWhileCreatingChart"] + " " + ex.Message;
                                node.Childs.Add(new DocumentNode(null, new Paragraph(errorMessage)));
                            }
                            if (chartContent != null)
                            {
                                Image chartImage = Image.GetInstance(chartContent);
                                if (OutputType == ITextSharpOutputType.Pdf)
                                {
                                    // Pdf output shows chart images at 60 percent of their
                                    // generated size.
                                    chartImage.ScalePercent(60);
                                }
                                chartImage.Alignment = Element.ALIGN_CENTER;
                                node.Childs.Add(new DocumentNode(chartImage, null));
                            }
                        }
                        else
                        {
                            // The map control is rendered to HTML, and the image file named in its
                            // first src attribute is read and embedded. Any exception leaves the
                            // map out without a message.
                            if (isMap)
                            {
                                try
                                {
                                    TableFormatResultCollection formatResults = report.LoadAndFormatData();
                                    var reportResult = new ReportQueryExecuteResult(report, formatResults);
                                    var dt = reportResult.FormattedTables[0].FormattedData;

                                    string html = String.Empty;

                                    using (var sw = new System.IO.StringWriter())
                                    {
                                        using (var w = new System.Web.UI.HtmlTextWriter(sw))
                                        {
                                            var map = DundasMap.GenerateMapControl(report, dt);
                                            map.RenderControl(w);
                                        }

                                        html = sw.ToString();
                                    }
                                    if (!String.IsNullOrEmpty(html))
                                    {
                                        // The path runs from just after src=" up to the first
                                        // question mark; a path without a query string keeps
                                        // everything that follows, closing quote included.
                                        int pos = html.IndexOf("src=\"");
                                        if (pos > -1)
                                        {
                                            var file = html.Substring(pos + 5);
                                            pos = file.IndexOf("?");
                                            if (pos > -1)
                                            {
                                                file = file.Substring(0, pos);
                                            }

                                            // The path is tried as given first, then relative to
                                            // the application's physical path.
                                            var fi = new FileInfo(file);
                                            if (!fi.Exists)
                                            {
                                                fi =
                                                    new FileInfo(String.Format("{0}{1}",
                                                        HttpContext.Current.Request.PhysicalApplicationPath,
                                                        file));
                                            }

                                            if (fi.Exists)
                                            {
                                                using (var fs = fi.OpenRead())
                                                {
                                                    var bytes = new byte[fi.Length];
                                                    fs.Read(bytes, 0, bytes.Length);

                                                    var mapImage = Image.GetInstance(bytes);
                                                    if (OutputType == ITextSharpOutputType.Pdf)
                                                    {
                                                        mapImage.ScalePercent(60);
                                                    }
                                                    mapImage.Alignment = Element.ALIGN_CENTER;
                                                    node.Childs.Add(new DocumentNode(mapImage, null));
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                            else
                            {
                                // Parent nodes per level for multi-level visual groups, used to
                                // climb back when a deeper group changes but its parents do not.
                                // Group depth is limited to this array's 100 entries.
                                var nodes = new DocumentNode[100];

                                bool firstSubreportPage = true;

                                StringCollection previousVisualGroups = null;
                                bool usedPageBreakOption = false;
                                // True when any field asks for a page break on group change.
                                // Delimited group styles then break only on those fields, not on
                                // PageBreakAfterVisualGroups.
                                foreach (Field field in report.Fields)
                                    if (field.PageBreak)
                                    {
                                        usedPageBreakOption = true;
                                        break;
                                    }

                                // The analysis grid flattens all visual groups into one table: a
                                // leading label column holds " Total" or the indented group name,
                                // followed by the values of the first row of each group level.
                                if (reportSet.VisualGroupStyle == VisualGroupStyle.AnalysisGrid)
                                {
                                    TableFormatResult tableResult = result.FormattedTables[0];
                                    AdHocDataTable table = tableResult.FormattedData;
                                    // More than one row counts as results here, since the first
                                    // row becomes the Total line.
                                    if (table.Rows.Count > 1) { hasNoResults = false; }
                                    List<int> levels = new List<int>();
                                    List<object[]> Data = new List<object[]>();
                                    string[] Columns; ICollection<object[]> Rows; bool[] isNumeric;
                                    string[] Columns2 = new string[table.Columns.Count + 1];
									Columns2[0] = string.Empty;
                                    bool[] isNumeric2 = new bool[Columns2.Length];									
                                    float[] ColumnWidth; float fontSize1; 
                                    isNumeric2[0] = false;
                                    float[] ColumnWidth2 = new float[table.Columns.Count + 1];                                    
                                    IList inputFFD = tableResult.FormatContext.FieldFormatDescriptors;

                                    tableColumnsAndRows(result.Report.Fields, table, inputFFD,
                                        out Columns, out Rows, out isNumeric,
                                        tableResult.FieldValue, out ColumnWidth, out fontSize1);

                                    Array.Copy(Columns, 0, Columns2, 1, Columns.Length);
                                    Array.Copy(ColumnWidth, 0, ColumnWidth2, 1, ColumnWidth.Length);
                                    // The leading label column is never filled by the copy, so its
                                    // width always comes from here: each other column gives up 1/n
                                    // of its width, n being the new column count. For example,
                                    // three 100-point columns become three 75-point columns and a
                                    // 75-point label column.
                                    if (ColumnWidth2[0] <= 0)
                                    {
                                        float exrest = 0;
                                        for (int i = 1; i < ColumnWidth2.Length; i++)
                                        {
                                            float edelta = ColumnWidth2[i] / ColumnWidth2.Length;
                                            ColumnWidth2[i] -= edelta;
                                            exrest += edelta;
                                        }
                                        ColumnWidth2[0] = exrest;
                                    }
                                    Array.Copy(isNumeric, 0, isNumeric2, 1, isNumeric.Length);
                                    
                                    Field f = report.Fields[0];                                                                        
                                    FieldFormatDescriptor fieldDescr = (FieldFormatDescriptor)inputFFD[0];
                                    // A descriptor for the label column, built on the first
                                    // field's formatters. It is visible, plain, without subtotal
                                    // title, with item foreground text and a header-colored
                                    // background. It is inserted at index 0, so the remaining
                                    // descriptors line up with the shifted columns.
                                    FieldFormatDescriptor grandTotalFFD = new FieldFormatDescriptor(tableResult.FormatContext, 
                                    new AdHocDataColumn("", typeof(string)), fieldDescr.Formatters, f);
                                    
                                    grandTotalFFD.UserVisible = true;
                                    grandTotalFFD.TextColorDescriptor = new BackgroundColorDescriptor(new BackgroundColorDescriptor.RangeColorDescriptor[]
                                                    { new BackgroundColorDescriptor.RangeColorDescriptor(
                                                            AdHocStyle.GetColor(report.Style.Colors.ItemForegroundColor, report.ParentReportSet.Style.Colors.ItemForegroundColor).Color)});
                                    
                                    grandTotalFFD.BackgroundColorDescriptor = new BackgroundColorDescriptor(new BackgroundColorDescriptor.RangeColorDescriptor[]
                                                                { new BackgroundColorDescriptor.RangeColorDescriptor(
                                                            AdHocStyle.GetColor(report.Style.Colors.HeaderColor, report.ParentReportSet.Style.Colors.AlternatingItemColor).Color)});                                    
                                    grandTotalFFD.Field.IsItalic = false;
                                    grandTotalFFD.Field.IsBold = false;
                                    grandTotalFFD.Field.SubtotalTitle = "";
                                    // The descriptor after it gets the item color as background.
                                    // The table builders read it for the Total row's background.
                                    inputFFD.Insert(0, grandTotalFFD);

                                    ((FieldFormatDescriptor)inputFFD[1]).BackgroundColorDescriptor = new BackgroundColorDescriptor(new BackgroundColorDescriptor.RangeColorDescriptor[]
                                                                { new BackgroundColorDescriptor.RangeColorDescriptor(
                                                            AdHocStyle.GetColor(report.Style.Colors.ItemColor, report.ParentReportSet.Style.Colors.ItemColor).Color)});
                                    
                                    foreach (TableFormatResult childTable in result.FormattedTables)
                                    {
                                        AdHocDataTable childTableData = childTable.FormattedData;
                                        int levelInc = 0;
#pragma warning disable CS0618
                                        StringCollection vgName = GetWithoutLinks(AdHocDataTableToolkit.GetTableTitle(result.FormattedTables, childTable, false, true));
#pragma warning restore CS0618

                                        // The first group's first row becomes the " Total" line at
                                        // level 0. It is removed from the child table so it is not
                                        // emitted again as a group line.
                                        if (Data.Count == 0)
                                        {
                                            object[] tableRowData = childTableData.Rows[0].Items.ToArray();
                                            object[] tableData2 = new object[tableRowData.Length+1];
                                            Array.Copy(tableRowData, 0, tableData2, 1, tableRowData.Length);
                                            tableData2[0] = " Total";
                                            Data.Add(tableData2);
                                            levels.Add(0);
                                            childTableData.Rows.RemoveAt(0);  // to remove dublication of data
                                        }
                                        // Each non-null title part adds one line indented by 3
                                        // plus 4 spaces per level, so level 0 gets 3 spaces and
                                        // level 2 gets 11. Its values come from the next row of
                                        // the child table, which is then removed. Null parts still
                                        // advance the level.
                                        foreach (string vg in vgName)
                                        {
                                            if (vg != null)
                                            {
                                                StringBuilder newVg = new StringBuilder();
                                                newVg.Append(' ', 3 + levelInc * 4);
                                                newVg.Append(vg);
                                                object[] tableRowData = childTableData.Rows[0].Items.ToArray();
                                                object[] tableData2 = new object[tableRowData.Length + 1];
                                                Array.Copy(tableRowData, 0, tableData2, 1, tableRowData.Length);
                                                tableData2[0] = newVg.ToString();
                                                Data.Add(tableData2); 
                                                levels.Add(levelInc);
                                                childTableData.Rows.RemoveAt(0);  // to remove dublication of data
                                            }
                                            levelInc++;
                                        }                                                                                
                                    }
                                    iTextSharp.text.IElement element = null;
                                    // Grouped rows, levels and the widened columns go to the table
                                    // builder without footers, with a header, and with levels set
                                    // for group styling.
                                    if (OutputType == ITextSharpOutputType.Pdf)
                                    {                                        
                                        element = dataTableToPdfTable(report, Columns2,
                                            Data, isNumeric2,
                                            inputFFD,
                                            false, false, true, null, ColumnWidth2, fontSize1, levels);
                                    }
                                    else
                                    {                                        
                                        element = dataTableToTable(report, Columns2,
                                            Data, isNumeric2,
                                            inputFFD,
                                            false, false, true, ColumnWidth2, fontSize1, levels);
                                    }
                                    node.Childs.Add(new DocumentNode(element, null));
                                }
                                else if (reportSet.VisualGroupStyle == VisualGroupStyle.VGHierarchy)
                                {
                                    // The hierarchy grid shows group columns side by side with the
                                    // data and blanks repeated group values, so each row's level
                                    // is the position of its first non-empty cell.
                                    TableFormatResult tableResult = result.FormattedTables[0];
                                    AdHocDataTable table = tableResult.FormattedData;
                                    if (table.Rows.Count > 1) { hasNoResults = false; }
                                    List<int> levels = new List<int>();
                                    List<object[]> Data = new List<object[]>();
                                    string[] Columns; ICollection<object[]> Rows; bool[] isNumeric;
                                    float[] ColumnWidth; float fontSize1;
                                    IList inputFFD = tableResult.FormatContext.FieldFormatDescriptors;

                                    tableColumnsAndRowsVGHierarchy(result.Report.Fields, table, inputFFD,
                                        out Columns, out Rows, out isNumeric,
                                        tableResult.FieldValue, out ColumnWidth, out fontSize1);

                                    // Master fields come before the first non-Master field. Their
                                    // columns get a header-colored background, and the other
                                    // columns a header color with the item color as second choice.
                                    int fcount = result.Report.Fields.Count;
                                    object[] previousAllRow = new object[fcount];
                                    int firstGroupIndex = 0;

                                    //---for static coloring purpose---
                                    for (int i = 0; i < report.Fields.Count; i++)
                                    {
                                        if (!report.Fields[i].Master)
                                        {
                                            firstGroupIndex = i;
                                            break;
                                        }
                                    }
                                    for (int i = 0; i < firstGroupIndex; i++)
                                    {
                                        ((FieldFormatDescriptor)inputFFD[i]).BackgroundColorDescriptor =
                                                          new BackgroundColorDescriptor(new BackgroundColorDescriptor.RangeColorDescriptor[]                                 
                                                                { new BackgroundColorDescriptor.RangeColorDescriptor(
                                                            AdHocStyle.GetColor(report.Style.Colors.HeaderColor, report.ParentReportSet.Style.Colors.AlternatingItemColor).Color)});
                                    }
                                    for(int i=firstGroupIndex; i < fcount; i++)
                                    {
                                        ((FieldFormatDescriptor)inputFFD[i]).BackgroundColorDescriptor =
                                        new BackgroundColorDescriptor(new BackgroundColorDescriptor.RangeColorDescriptor[]
                                                                { new BackgroundColorDescriptor.RangeColorDescriptor(
                                                            AdHocStyle.GetColor(report.Style.Colors.HeaderColor, report.ParentReportSet.Style.Colors.ItemColor).Color)});                                            
                                    }

                                    // A Master cell whose text equals the last kept value in that
                                    // column is blanked. For example, rows ("East","NY",5) and
                                    // ("East","LA",3) with two Master columns become
                                    // ("East","NY",5) at level 0 and ("","LA",3) at level 1.
                                    foreach(object[] vTableRow in Rows) //for each row
                                    {
                                        int firstInd = -1;                                        
                                        object[] newRow = new object[fcount];
                                        int fx = 0;
                                        foreach(object rc in vTableRow)
                                        {
                                            newRow[fx] = rc;
                                            string currentText = "";
                                            if(newRow[fx]!=null)
                                            {
                                                currentText = newRow[fx].ToString();
                                            }
                                            string prevText = "";
                                            if(previousAllRow[fx]!=null)
                                            {
                                                prevText = previousAllRow[fx].ToString();
                                            }
                                            if(currentText==prevText && fx<firstGroupIndex)
                                            {
                                                newRow[fx] = "";
                                            }
                                            else
                                            {
                                                previousAllRow[fx] = newRow[fx];
                                            }
                                            if(newRow[fx]!=null && !string.IsNullOrEmpty(newRow[fx].ToString()) && firstInd==-1)
                                            {
                                                firstInd = fx;
                                            }
                                            fx = fx + 1;
                                        }
                                        Data.Add(newRow);
                                        levels.Add(firstInd);
                                    }                                    
                                    iTextSharp.text.IElement element = null;
                                    if (OutputType == ITextSharpOutputType.Pdf)
                                    {
                                        element = dataTableToPdfTable(report, Columns,
                                            Data, isNumeric,
                                            inputFFD,
                                            false, false, true, null, ColumnWidth, fontSize1, levels);
                                    }
                                    else
                                    {
                                        element = dataTableToTable(report, Columns,
                                            Data, isNumeric,
                                            inputFFD,
                                            false, false, true, ColumnWidth, fontSize1, levels);
                                    }
                                    node.Childs.Add(new DocumentNode(element, null));
                                }
                                else
                                {
                                    // Every other style renders each formatted sub-table as its
                                    // own grid, preceded by a visual-group heading whose form
                                    // depends on the style.
                                    foreach (TableFormatResult subTable in result.FormattedTables)
                                    {
                                        Paragraph multiLevelConfigParagraph = null;
                                        AdHocDataTable subTableResult = subTable.FormattedData;
                                        if (subTableResult.Rows.Count != 0) { hasNoResults = false; }
                                        DocumentNode nd = node;

                                        // Only named sub-tables carry a group heading, and
                                        // field-value styles show none here.
                                        if (subTableResult.Name != "" && reportSet.VisualGroupStyle != VisualGroupStyle.FieldValue)
                                        {
                                            bool useML = false, useVGTitles = false;
                                            string delimiter = "";
                                            switch (reportSet.VisualGroupStyle)
                                            {
                                                case VisualGroupStyle.MultiLevel:
                                                    useML = true;
                                                    break;
                                                case VisualGroupStyle.MultiLevelWithLabels:
                                                    useML = true;
                                                    useVGTitles = true;
                                                    break;
                                                case VisualGroupStyle.CommaDelimited:
                                                    delimiter = ", ";
                                                    break;
                                                case VisualGroupStyle.LineDelimited:
                                                    delimiter = " \n";
                                                    break;
                                                case VisualGroupStyle.CommaDelimitedWithLabels:
                                                    delimiter = ", ";
                                                    useVGTitles = true;
                                                    break;
                                                case VisualGroupStyle.LineDelimitedWithLabels:
                                                    delimiter = " \n";
                                                    useVGTitles = true;
                                                    break;
                                            }

#pragma warning disable CS0618
                                            StringCollection vgName = GetWithoutLinks(AdHocDataTableToolkit.GetTableTitle(result.FormattedTables, subTable, useVGTitles, useML));
#pragma warning restore CS0618
                                            if (vgName != null && vgName.Count != 0)
                                            {
                                                // Multi-level styles nest one DocumentNode per group
                                                // level, so each deeper heading sits under its
                                                // parent. Null title parts mean that level did not
                                                // change, and the walk steps back to the existing
                                                // node for it.
                                                if (reportSet.VisualGroupStyle == VisualGroupStyle.MultiLevel || reportSet.VisualGroupStyle == VisualGroupStyle.MultiLevelWithLabels)
                                                {
                                                    int i = 0;
                                                    Paragraph outPara = null;
                                                    foreach (string vg in vgName)
                                                    {
                                                        // Page break for a doc w/ just multiple VGs on one page.
                                                        if (i == 0 && vg != null)
                                                        {
                                                            // The first top-level group never breaks.
                                                            // firstSubreportPage only turns false when
                                                            // PageBreakAfterVisualGroups is set, so later
                                                            // top-level groups start a new page only then.
                                                            if (firstSubreportPage)
                                                                firstSubreportPage = !reportSet.PageBreakAfterVisualGroups;
                                                            else
                                                            {
                                                                Chunk c = new Chunk("");
                                                                c = c.SetNewPage();
                                                                nd.Childs.Add(c);
                                                            }
                                                        }
                                                        if (vg != null)
                                                        {
                                                            outPara = new Paragraph(vg);
                                                            outPara.Alignment = Element.ALIGN_LEFT;
                                                            // Outer levels are larger: with three levels the
                                                            // headings are 18, 16 and 14 points.
                                                            outPara.Font.Size = 14 + 2 * (vgName.Count - i - 1);
                                                            DocumentNode childNode = new DocumentNode(null, outPara);
                                                            nd.Childs.Add(childNode);
                                                            nodes[i] = nd;
                                                            nd = childNode;
                                                            // The same text is kept as the grid's title so it
                                                            // repeats as a table header row on every page the
                                                            // grid spans.
                                                            multiLevelConfigParagraph = new Paragraph(vg);
                                                            multiLevelConfigParagraph.Alignment = Element.ALIGN_LEFT;
                                                            multiLevelConfigParagraph.Font.Size = 14 + 2 * (vgName.Count - i - 1);
                                                        }
                                                        else
                                                        {
                                                            nd = nodes[i + 1];
                                                        }
                                                        ++i;
                                                    }

                                                    // Hide multi-page headers.
                                                    if (OutputType == ITextSharpOutputType.Pdf && outPara != null)
                                                    {
                                                        // In Pdf output the innermost heading paragraph is
                                                        // shrunk to nothing and colored white, since the
                                                        // repeating table title shows that text.
                                                        outPara.Font.Size = 0;
                                                        outPara.Font.Color = BaseColor.White;
                                                    }
                                                }
                                                else
                                                {
                                                    bool newPage = false;

                                                    // With per-field page breaks a new page starts when
                                                    // a level whose value changed since the previous
                                                    // sub-table has PageBreak set. Otherwise
                                                    // PageBreakAfterVisualGroups decides. The first
                                                    // group in either case never breaks.
                                                    if (usedPageBreakOption)
                                                    {
                                                        for (var i = 0; i < vgName.Count; i++)
                                                        {
                                                            if (previousVisualGroups != null && previousVisualGroups.Count > i)
                                                            {
                                                                if (previousVisualGroups[i] != vgName[i]
                                                                    && (subTable.Report.Fields[i].PageBreak))
                                                                    newPage = true;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        newPage = reportSet.PageBreakAfterVisualGroups;
                                                    }

                                                    if (firstSubreportPage)
                                                    {
                                                        newPage = firstSubreportPage = false;
                                                    }

                                                    if (newPage)
                                                    {
                                                        Chunk c = new Chunk("");
                                                        c = c.SetNewPage();
                                                        node.Childs.Add(c);
                                                    }

                                                    // Config visual group paragraph for single regular and label rendering modes.
                                                    StringBuilder sb = new StringBuilder();
                                                    const int boldMask = 1;
                                                    const int italicMask = 2;
                                                    var boldState = false;
                                                    var italicState = false;

                                                    // Bold and italic tags are stripped from the text,
                                                    // and if any part carries them the whole heading
                                                    // takes that style.
                                                    foreach (string vg in vgName)
                                                    {
                                                        string toAppend = vg;

                                                        if (toAppend.Contains("<b>"))
                                                        {
                                                            toAppend = toAppend.Replace("<b>", "").Replace("</b>", "");
                                                            boldState = true;
                                                        }

                                                        if (toAppend.Contains("<i>"))
                                                        {
                                                            toAppend = toAppend.Replace("<i>", "").Replace("</i>", "");
                                                            italicState = true;
                                                        }
                                                        
                                                        sb.AppendFormat("{0}{1}", toAppend, delimiter);

                                                    }

                                                    // Remove last delimiter if exists
                                                    string txt = sb.Length >= 2
                                                        ? sb.ToString(0, sb.Length - 2)
                                                        : sb.ToString();
                                                    // Both delimiters are two characters long, so
                                                    // dropping the final two characters removes the
                                                    // trailing one.
                                                    Paragraph groupParagraph;
                                                    if (txt.Length >= 4000)
                                                    {
                                                        // if content of the visual group is really long ( i.e. >= 4000 chars ) 
                                                        // we should split it into child paragraphs to match iTextSharp restriction on max content size
                                                        var exTable = new Table(1, 1);
                                                        exTable.Width = 97.5f;
                                                        exTable.Border = 0;
                                                        exTable.BorderWidth = 0;
                                                        var c1 = new Cell(txt);
                                                        c1.Border = 0;
                                                        c1.BorderWidth = 0;
                                                        exTable.AddCell(c1);

                                                        groupParagraph = new Paragraph();
                                                        groupParagraph.Add(exTable);
                                                    }
                                                    else
                                                    {
                                                        groupParagraph = new Paragraph(txt);
                                                    }

                                                    // Get current font state
                                                    int stl = 0;
                                                    // The masks match iTextSharp's Font.BOLD (1) and
                                                    // Font.ITALIC (2), so they combine into the style
                                                    // passed to SetStyle.
                                                    if (boldState & italicState)
                                                    {
                                                        stl = boldMask | italicMask;
                                                    }
                                                    else if (boldState)
                                                    {
                                                        stl = boldMask;
                                                    }
                                                    else if (italicState)
                                                    {
                                                        stl = italicMask;
                                                    }
                                                    groupParagraph.Font.SetStyle(stl);
                                                    groupParagraph.Alignment = Element.ALIGN_LEFT;
                                                    // Hide multi-page/comma delimited visual groups.
                                                    if (OutputType == ITextSharpOutputType.Pdf)
                                                    {
                                                        // In Pdf output the heading paragraph is hidden,
                                                        // zero-size and white. The visible copy is the
                                                        // repeating table title built next.
                                                        groupParagraph.Font.Size = 0;
                                                        groupParagraph.Font.Color = BaseColor.White;
                                                    }
                                                    nd = new DocumentNode(null, groupParagraph);
                                                    node.Childs.Add(nd);

                                                    // A separate copy is built because one element
                                                    // cannot sit both in the heading node and in the
                                                    // table's title row.
                                                    if (txt.Length >= 4000)
                                                    {
                                                        // create styled exTable
                                                        var exTable = new Table(1, 1);
                                                        exTable.Width = 97.5f;
                                                        exTable.Border = 0;
                                                        exTable.BorderWidth = 0;
                                                        var c1 = new Cell(txt);
                                                        c1.Border = 0;
                                                        c1.BorderWidth = 0;
                                                        exTable.AddCell(c1);

                                                        multiLevelConfigParagraph = new Paragraph();
                                                        multiLevelConfigParagraph.Add(exTable);
                                                    }
                                                    else
                                                    {
                                                        multiLevelConfigParagraph = new Paragraph(txt);
                                                    }
                                                    multiLevelConfigParagraph.Font.SetStyle(stl);
                                                    multiLevelConfigParagraph.Alignment = Element.ALIGN_LEFT;
                                                }
                                            }
                                            previousVisualGroups = vgName;
                                        }
                                        if (AdHocContext.UseSqlTransactions != 0)
                                        {
                                            PdfContentByte cb = null;
                                            if (AdHocSettings.ShowWaterMarks)
                                            {
                                                if (innerDoc != null)
                                                {
                                                    AddLeftBorder(titleWrapper, innerDoc, cb);
                                                }
                                                else
                                                {
                                                    throw new System.InvalidOperationException("License Exceeded. Please contact your system administrator to purchase additional licenses.");
                                                }
                                            }
                                        }
                                        // Top-level output puts a spacer paragraph before each
                                        // grid.
                                        if (innerDoc!= null)
                                            nd.Childs.Add(new DocumentNode(new Paragraph("   "), null));

                                        // Adds the grid with grand totals as footer row when the
                                        // report asks for them, and the group heading as its
                                        // repeating title.
                                        Insert(nd, subTable, report.AddGrandTotals, multiLevelConfigParagraph);

                                        // Field-value styles can break the page after every named
                                        // sub-table when PageBreakAfterVisualGroups is set.
                                        if (subTableResult.Name != "" && reportSet.VisualGroupStyle == VisualGroupStyle.FieldValue && reportSet.PageBreakAfterVisualGroups)
                                        {
                                            Chunk c = new Chunk("");
                                            c = c.SetNewPage();
                                            nd.Childs.Add(c);
                                        }
                                    }
                                }
                            }
                        }
                        // Only reports with a successful result reach this point, so failed
                        // reports leave no gap in the second pass.
                        parts.Add(reportName, node);
                    }
                }
                // Reports are added in ReportOrder with a blank paragraph between consecutive
                // ones.
                bool first = true;
                foreach (string reportName in reportSet.ReportOrder)
                {
                    if (parts.Contains(reportName))
                    {
                        if (first) { first = false; }
                        else
                        {
                            bhelper.Add(new Paragraph("  "));
                        }
                        DocumentNode node = ((DocumentNode)parts[reportName]);
                        bhelper.AddSection(node);
                    }
                }
                // The red "no results" notice follows the reports when no chart was drawn and no
                // grid had rows.
                if (hasNoResults)
                {
                    bhelper.Add(new Paragraph(ManagedResources.Instance["NoResults"], GetFont(11.0f, Font.NORMAL, BaseColor.Red)));
                }
            }
        }

        /// <summary>
        /// Footers come from addGrandTotals. Field-value layouts get no caption row, and the group
        /// heading, if any, becomes the repeating title row.
        /// </summary>
        private void Insert(DocumentNode to, TableFormatResult formatResult, bool addGrandTotals, Paragraph tableTitle)
        {
            to.Childs.Add(new DocumentNode(dataTableToPdfTable(formatResult, addGrandTotals, !formatResult.FieldValue, tableTitle), null));
        }
        
        /// <summary>
        /// Builds the whole PDF in memory: Letter page, running header and footer, a filter check
        /// that can replace the report with a prompt, then RenderReportSet. The bytes are archived
        /// for the report set's recipients and returned as a downloadable file.
        /// </summary>
        public override IContentGenerator GenerateOutput(ReportSet reportSet)
        {
            // brutal clear - prevent possible errors
            reportByName.Clear();

            MemoryStream msPdf = new MemoryStream();
            // Letter, rotated to landscape when requested, with margins of 30 points left and
            // right, 35 at the top and 25 at the bottom.
            Document doc1 = new Document(
                reportSet.LandscapePrinting ? PageSize.Letter.Rotate() : PageSize.Letter,
                30, 30, 
                35, 25);
            PdfWriter writer = PdfWriter.GetInstance(doc1, msPdf);
            // Readers open with the outline (bookmark) pane shown.
            writer.ViewerPreferences = PdfWriter.PageModeUseOutlines;

            if (AdHocContext.UseSqlTransactions != 0)
            {
                throw new System.InvalidOperationException("License Exceeded. Please contact your system administrator to purchase additional licenses.");
            }
            else
            {
                bool ok = true;
                FilterCollection fc = reportSet.Filters;
                // FilterValue says which filters must be set. All needs every filter true when
                // cast to bool, AtLeastOne any of them, TheFirst and TheFirstTwo the leading one
                // or two. None always passes, and an empty collection passes All.
                switch (reportSet.FilterValue)
                {
                    case FilterValue.All:
                        foreach (Filter filter in fc)
                        {
                            if (!(bool)filter)
                            {
                                ok = false;
                                break;
                            }
                        }
                        break;
                    case FilterValue.AtLeastOne:
                        ok = false;
                        foreach (Filter filter in fc)
                        {
                            if ((bool)filter)
                            {
                                ok = true;
                                break;
                            }
                        }
                        break;
                    case FilterValue.TheFirst:
                        ok = fc.Count != 0 && (bool)fc[0];
                        break;
                    case FilterValue.TheFirstTwo:
                        ok = fc.Count > 1 && (bool)fc[0] && (bool)fc[1];
                        break;
                    case FilterValue.None: break;
                }
                // When the requirement fails, the PDF holds only a prompt naming the required
                // filters, pluralized for All and TheFirstTwo.
                if (!ok)
                {
                    string msg = "Please select parameters";
                    if (reportSet.FilterValue != FilterValue.None)
                    {
                        msg = "Please select " + Utility.Humanize(reportSet.FilterValue.ToString()).ToLowerInvariant() + " filter";
                    }
                    if (reportSet.FilterValue == FilterValue.All || reportSet.FilterValue == FilterValue.TheFirstTwo)
                    {
                        msg = msg + "s";
                    }
                    doc1.Open();
                    doc1.Add(new Paragraph(msg));
                    if (writer != null)
                    {
                        // The open action shows page 1 fitted to the window width.
                        PdfDestination pdfDest = new PdfDestination(PdfDestination.FITH, -1, -1, 1);
                        PdfAction pdfAction = PdfAction.GotoLocalPage(1, pdfDest, writer);
                        writer.SetOpenAction(pdfAction);
                    }
                    doc1.Close();
                }
                else
                {
                    Font headerFooterFont = GetFont(10.0f, Font.BOLD, BaseColor.LightGray);
                    // The space left in the running header line after the logo and the
                    // date-and-page text, 10 points short of the page width. It sets how many
                    // spaces push the date text to the right.
                    float acumWidth = PageWidth - 10;
                    HeaderFooter pageHeader;
                    Phrase headerPhrase = new Phrase("", headerFooterFont);
                    if (AdHocSettings.ShowPoweredByLogo || AdHocSettings.ShowLogoInPdf)
                    {
                        Stream logoStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("AdHoc.Resources.powerd-by-teltera.jpg");
                        if (logoStream != null)
                        {
                            Image logoImage = Image.GetInstance(logoStream);
                            logoImage.Alignment = Element.ALIGN_LEFT;
                            // The embedded logo is scaled to 16 percent in Pdf output and 64
                            // percent otherwise.
                            logoImage.ScalePercent((OutputType == ITextSharpOutputType.Pdf) ? 16 : 64);
                            var logoImageChunk = new Chunk(logoImage, 0, 0);
                            acumWidth -= logoImageChunk.GetWidthPoint() *muteWidth;
                            headerPhrase.Add(logoImageChunk);
                        }
                    }
                    string dateAndPageText;
                    if (reportSet.ShowDateTime)
                    {
                        // The timestamp is UTC shifted by the configured offset in hours and
                        // formatted with the configured culture's short date and time patterns.
                        // The localized "Page" label is appended when page numbers are shown;
                        // HeaderFooter adds the number itself.
                        dateAndPageText = string.Format("{0} - {1}{2} ", DateTime.UtcNow.AddHours(AdHocSettings.ReportTimeStampTimeZoneOffset).ToString(AdHocSettings.Culture.DateTimeFormat.ShortDatePattern), DateTime.UtcNow.AddHours(AdHocSettings.ReportTimeStampTimeZoneOffset).ToString(AdHocSettings.Culture.DateTimeFormat.ShortTimePattern), reportSet.ShowPageNumber ? ManagedResources.Instance["Page"] : "");
                    }
                    else
                    {
                        dateAndPageText = string.Format("{0} ", reportSet.ShowPageNumber ? ManagedResources.Instance["Page"] : "");
                    }
                    Chunk dateAndPageChunk = new Chunk(dateAndPageText, headerFooterFont);
                    acumWidth -= dateAndPageChunk.GetWidthPoint() * muteWidth;
                    Chunk spacerChunk = new Chunk(" ");
                    // Only non-Pdf output pads with spaces. For example, 400 points left with a
                    // space that measures about 3.06 points gives 130 spaces, so 129 are appended
                    // to the one already in the chunk.
                    float spaceCount = acumWidth / (spacerChunk.GetWidthPoint() * muteWidth);
                    if (OutputType != ITextSharpOutputType.Pdf && (int)spaceCount - 1 > 0)
                    {
                        spacerChunk.Append(new string(' ', (int)spaceCount - 1));
                    }
                    headerPhrase.Add(spacerChunk);
                    headerPhrase.Add(dateAndPageChunk);
                    pageHeader = new HeaderFooter(headerPhrase, reportSet.ShowPageNumber);
                    pageHeader.Border = Rectangle.NO_BORDER;
                    HeaderText = reportSet.ProcessedHeader;
                    FooterText = reportSet.ProcessedFooter;
                    if (!string.IsNullOrEmpty(HeaderText))
                    {
                        string alignedHeaderText = HeaderText;
                        // Center and right alignment are imitated by prefixing non-breaking
                        // spaces. With 552 points available, a 200-point text and a 2.5-point
                        // space, center prefixes 70 and right 140.
                        if (reportSet.HeaderJustificationInner == HorizontalAlign.Center || reportSet.HeaderJustificationInner == HorizontalAlign.Right)
                        {
                            float availableWidth = PageWidth - 60;
                            float textWidth = new Chunk(HeaderText, headerFooterFont).GetWidthPoint();
                            float spaceWidth = new Chunk("\u00A0", headerFooterFont).GetWidthPoint();
                            int padCount = (int)((availableWidth - textWidth) / (2 * spaceWidth));
                            if (reportSet.HeaderJustificationInner == HorizontalAlign.Right)
                            {
                                padCount = (int)((availableWidth - textWidth) / spaceWidth);
                            }
                            alignedHeaderText = HeaderText;
                            for (int j = 0; j < padCount; j++)
                            {
                                alignedHeaderText = "\u00A0" + alignedHeaderText;
                            }
                        }
                        // The custom header text goes on a new line after the logo, date and page
                        // line.
                        Phrase afterPhrase = new Phrase(Environment.NewLine, headerFooterFont);
                        afterPhrase.Add(new Chunk(alignedHeaderText, headerFooterFont));
                        pageHeader.After = afterPhrase;
                    }
                    doc1.Header = pageHeader;
                    if (!string.IsNullOrEmpty(FooterText))
                    {
                        // The footer is drawn only when there is footer text, without a border and
                        // aligned as the footer justification says.
                        doc1.Footer = new HeaderFooter(new Phrase(FooterText, headerFooterFont), false)
                        {
                            Border = 0,
                            Alignment = AlignToolkit.AlignToItextSharpAlign(reportSet.FooterJustificationInner)
                        };
                    }
                    doc1.Open();
                    if (writer != null)
                    {
                        PdfDestination pdfDest = new PdfDestination(PdfDestination.FITH, -1, -1, 1);
                        PdfAction pdfAction = PdfAction.GotoLocalPage(1, pdfDest, writer);
                        writer.SetOpenAction(pdfAction);
                    }
					// With an expired key the document holds only a notice in place of the report
					// content.
					if(Utility.KeyIsExpired()==true)
					{
						doc1.Add(new Paragraph("This features requires the Teltera Reports Enterprise Edition.  Your temporary key has expired."));
					}
					else
					{
						RenderReportSet(doc1, reportSet, null, false);
					}
                    doc1.Close();
                }
            }
            // The document is closed before this point, so the stream holds the finished PDF.
            // Recipients are split on commas and semicolons for the archive call.
            byte[] content = msPdf.ToArray();
            AdHocSettings.AdHocConfig.ArchiveReportOutput(reportSet,reportSet.Recipients.Split(new char[] {',', ';'}), FileExtension, content);
            // The download gets a new GUID as its id, a file name from the report's safe name and
            // a MIME type looked up from the extension.
            return new FileContentGenerator(Guid.NewGuid().ToString(), content, GetOutputFileName(reportSet.ReportNameSafe), Utility.GetMIMEType(FileExtension.ToUpper()));
        }
        
        private void AddBorderOnAllPages(Document doc)
        {
        }

        /// <summary>
        /// Draws the logo image at half opacity near the top margin. SaveState and RestoreState
        /// keep the opacity from applying to later drawing on the same page.
        /// </summary>
        private void AddBorderOnTop(Document doc, PdfContentByte cb)
        {
            PdfGState gs = new PdfGState();
            gs.FillOpacity = 0.5f;
            cb.SaveState();
            cb.SetGState(gs);

            Image image = GetBorderImage(doc, false, true);
            image.SetAbsolutePosition(doc.LeftMargin, doc.PageSize.Height - image.Height + doc.TopMargin);
            cb.AddImage(image);
            cb.RestoreState();
        }

        /// <summary>
        /// Appends the scaled logo image to the given paragraph, so it shows wherever that
        /// paragraph is placed.
        /// </summary>
        private static void AddLeftBorder(Paragraph paragraph, Document doc, PdfContentByte cb)
        {
            Image image = GetBorderImage(doc, false, true);
            paragraph.Add(image);
        }

        /// <summary>
        /// Builds the logo as a JPEG-encoded iTextSharp image with the source image's resolution.
        /// When scale is set it is shrunk to fit inside the page margins. Returns null when no logo
        /// image is produced.
        /// </summary>
        private static Image GetBorderImage(Document doc, bool small, bool scale)
        {
            bool isExpert;
            try
            {
                // Reading the report set type can fail, for example when there is no current
                // report set, and the logo then falls back to the non-expert variant.
                isExpert = AdHocContext.CurrentReportSet.ReportSetType != 0;
            }
            catch
            {
                isExpert = false;
            }

            System.Drawing.Image image = Report.GenerateLogoImage(small, isExpert);
            if (image == null)
            {
                return null;
            }

            Image bgImage = GetPdfImage(image, System.Drawing.Imaging.ImageFormat.Jpeg);
            bgImage.SetDpi(Convert.ToInt32(image.HorizontalResolution), Convert.ToInt32(image.VerticalResolution));
            if (scale)
            {
                bgImage.ScaleToFit(doc.PageSize.Width - doc.LeftMargin - doc.RightMargin, doc.PageSize.Height - doc.TopMargin - doc.BottomMargin);
            }
            return bgImage;
        }
    }
}
