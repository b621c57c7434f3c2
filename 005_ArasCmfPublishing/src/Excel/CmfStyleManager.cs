/*
 * Turns a Core.CmfStyle into the index of a cell format in one shared SpreadsheetML stylesheet, so
 * that a cell can use that index as its style. GetStyleIndex first resolves a font, a fill and a
 * border, then a cell format that combines them with a number format and a horizontal alignment.
 * Each step builds the element it needs and compares its serialized XML with the existing entries.
 * It returns the position of the first identical entry, or appends a new one. Every call reads and
 * grows the Stylesheet passed to the constructor.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Aras.Cmf.Publishing.Excel
{
    class CmfStyleManager
    {
        private readonly Stylesheet _stylesheet;
        /// <summary>
        /// Maps a format name to a built-in SpreadsheetML number format id, so no custom
        /// NumberingFormat entry has to be added for it.
        /// </summary>
        private readonly Dictionary<string, uint> _numberFormatDictionary = new Dictionary<string, uint> { { "date", 14 } };
        public CmfStyleManager(Stylesheet stylesheet)
        {
            _stylesheet = stylesheet;
        }

        public uint GetStyleIndex(Core.CmfStyle cmfStyle)
        {
            return GetStyleIndex(cmfStyle, null);
        }

        /// <summary>
        /// A numberFormat that is null, empty or absent from the dictionary leaves number format id
        /// 0 with ApplyNumberFormat false. The stylesheet is saved before the index is returned.
        /// </summary>
        public uint GetStyleIndex(Core.CmfStyle cmfStyle, string numberFormat)
        {
            uint fontIndex = GetFontIndex(cmfStyle);
            uint fillIndex = GetFillIndex(cmfStyle);
            uint borderIndex = GetBorderIndex(cmfStyle);

            // The font, fill and border must be resolved first, because the cell format refers to
            // them by these positions.
            uint styleFormatIndex = GetStyleFormatIndex(fontIndex, fillIndex, borderIndex, cmfStyle, numberFormat);

            _stylesheet.Save();
            return styleFormatIndex;
        }

        private uint GetBorderIndex(Core.CmfStyle cmfStyle)
        {
            // Index 0 is the stylesheet's first border, used when no border colour is given.
            if (string.IsNullOrEmpty(cmfStyle.borderColor))
                return 0;

            IEnumerable<Border> allBorders = _stylesheet.Borders.Elements<Border>();
            // Turns "#RRGGBB" into an ARGB value with full alpha, e.g. "#1A2B3C" becomes
            // "ff1A2B3C".
            string border_color = cmfStyle.borderColor.Replace("#", "ff");
            Border border = new Border
            {
                BottomBorder = new BottomBorder
                {
                    Style = BorderStyleValues.Thin,
                    Color = new Color { Rgb = border_color }
                },
                LeftBorder = new LeftBorder
                {
                    Style = BorderStyleValues.Thin,
                    Color = new Color { Rgb = border_color }
                },
                TopBorder = new TopBorder
                {
                    Style = BorderStyleValues.Thin,
                    Color = new Color { Rgb = border_color }
                },
                RightBorder = new RightBorder
                {
                    Style = BorderStyleValues.Thin,
                    Color = new Color { Rgb = border_color }
                }
            };

            uint border_index = 0;
            var borderXml = border.OuterXml;
            // Reuse depends on exact XML text, so an equivalent border serialized differently is
            // appended again rather than matched.
            foreach (Border b in allBorders)
            {
                if (b.OuterXml == borderXml)
                    return border_index;
                border_index++;
            }

            _stylesheet.Borders.Append(border);
            // The returned Count - 1 equals the new border's position only while the Count
            // attribute matches the number of border elements.
            _stylesheet.Borders.Count++;
            return (uint)_stylesheet.Borders.Count - 1;
        }

        private uint GetStyleFormatIndex(uint fontIndex, uint fillIndex, uint borderIndex, Core.CmfStyle cmfStyle, string numberFormat)
        {
            IEnumerable<CellFormat> allCellFormats = _stylesheet.CellFormats.Elements<CellFormat>();
            uint numberFormatId = 0;
            // numberFormatId keeps 0 whenever the lookup is skipped or fails.
            bool applyNumberFormat = !string.IsNullOrEmpty(numberFormat) && _numberFormatDictionary.TryGetValue(numberFormat, out numberFormatId);

            HorizontalAlignmentValues horiAlign;
            // Only the exact lowercase strings "left" and "right" are recognised; null or any
            // other value centres the text.
            switch (cmfStyle.textAlign)
            {
                case "left":
                    horiAlign = HorizontalAlignmentValues.Left;
                    break;
                case "right":
                    horiAlign = HorizontalAlignmentValues.Right;
                    break;
                default:
                    horiAlign = HorizontalAlignmentValues.Center;
                    break;
            }

            uint formatIndex = 0;

            // A fill or border index of 0 is treated as "none", so its apply flag stays false.
            bool applyFill = fillIndex != 0;
            bool applyBorder = borderIndex != 0;
            // Vertical alignment is not compared, so an existing format with the same horizontal
            // alignment is reused whatever its vertical setting.
            foreach (CellFormat cellFormat in allCellFormats)
            {
                // A missing apply flag counts as false; a cell format lacking an id is not reused.
                if (cellFormat.FontId != null && (uint)cellFormat.FontId == fontIndex && cellFormat.ApplyFont != null && cellFormat.ApplyFont.Value &&
                     cellFormat.FillId != null && (uint)cellFormat.FillId == fillIndex && (cellFormat.ApplyFill != null && cellFormat.ApplyFill.Value) == applyFill &&
                     cellFormat.NumberFormatId != null && (uint)cellFormat.NumberFormatId == numberFormatId && (cellFormat.ApplyNumberFormat != null && cellFormat.ApplyNumberFormat.Value) == applyNumberFormat &&
                     cellFormat.BorderId != null && (uint)cellFormat.BorderId == borderIndex && (cellFormat.ApplyBorder != null && cellFormat.ApplyBorder.Value) == applyBorder &&
                     cellFormat.Alignment != null && cellFormat.Alignment.Horizontal != null && cellFormat.Alignment.Horizontal.Value == horiAlign)
                    return formatIndex;
                formatIndex++;
            }

            // AppendChild returns the new CellFormat, so the chained call nests the Alignment
            // inside it. New formats always centre text vertically.
            _stylesheet.CellFormats.AppendChild(new CellFormat()
            {
                FontId = fontIndex,
                FillId = fillIndex,
                BorderId = borderIndex,
                NumberFormatId = numberFormatId,
                ApplyFont = true,
                ApplyFill = applyFill,
                ApplyBorder = applyBorder,
                ApplyNumberFormat = applyNumberFormat,
                ApplyAlignment = true
            }).AppendChild(new Alignment
            {
                Vertical = VerticalAlignmentValues.Center,
                Horizontal = horiAlign
            });

            _stylesheet.CellFormats.Count++;
            return (uint)_stylesheet.CellFormats.Count - 1;
        }

        private uint GetFillIndex(Core.CmfStyle cmfStyle)
        {
            IEnumerable<Fill> allFills = _stylesheet.Fills.Elements<Fill>();
            uint backgroundColorIndex = 0;
            // Without a background colour the first fill is used, and the cell format then gets
            // ApplyFill false.
            if (string.IsNullOrEmpty(cmfStyle.backgroundColor))
                return 0;
            var fillColor = cmfStyle.backgroundColor.Replace("#", "ff");
            // Builds a solid pattern fill whose foreground colour carries the background colour,
            // with "#" replaced by "ff" as for borders.
            var fill = new Fill(new PatternFill(new ForegroundColor { Rgb = fillColor })
            { PatternType = PatternValues.Solid });

            var fillXml = fill.OuterXml;
            foreach (Fill f in allFills)
            {
                if (f.OuterXml == fillXml)
                    return backgroundColorIndex;
                backgroundColorIndex++;
            }

            _stylesheet.Fills.Append(fill);
            _stylesheet.Fills.Count++;
            return (uint)_stylesheet.Fills.Count - 1;
        }
        private uint GetFontIndex(Core.CmfStyle cmfStyle)
        {
            IEnumerable<Font> allFonts = _stylesheet.Fonts.Elements<Font>();
            uint fontIndex = 0;
            Font font = new Font();
            if (!string.IsNullOrEmpty(cmfStyle.textColor))
                font.Color = new Color { Rgb = cmfStyle.textColor.Replace("#", "ff") };

            if (!string.IsNullOrEmpty(cmfStyle.fontFamily))
                font.FontName = new FontName { Val = cmfStyle.fontFamily };
            if (!string.IsNullOrEmpty(cmfStyle.fontSize))
                font.FontSize = new FontSize { Val = double.Parse(cmfStyle.fontSize, CultureInfo.InvariantCulture) };
            // Bold, underline and italic are set only for these exact lowercase values.
            if (cmfStyle.fontWeight == "bold")
                font.Bold = new Bold { Val = true };
            if (cmfStyle.textDecoration == "underline")
                font.Underline = new Underline { Val = UnderlineValues.Single };
            if (cmfStyle.fontStyle == "italic")
                font.Italic = new Italic { Val = true };

            var fontXml = font.OuterXml;
            // A style with no font settings produces an empty Font, which matches only an existing
            // font that serializes the same way.
            foreach (Font f in allFonts)
            {
                if (f.OuterXml == fontXml)
                    return fontIndex;
                fontIndex++;
            }

            _stylesheet.Fonts.Append(font);
            _stylesheet.Fonts.Count++;
            return (uint)_stylesheet.Fonts.Count - 1;
        }
    }
}
