/*
 * Describes a text cell before page layout and measures how tall it must be. Three factory methods
 * build band, header and data cells. Each one normalizes the cell's style against a default,
 * places the cell in the grid, and uses FormattedText to measure the text wrapped at the column
 * width, which sets MinCellHeight. ToFrameworkElement later turns the cell into a wrapping
 * TextBlock with the same font settings, so the rendered text matches what was measured.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Aras.Cmf.Publishing.Xps.Model.GlobalModel;

namespace Aras.Cmf.Publishing.Xps.Model.PrePrintModel
{
    /// <summary>
    /// This class contains information about a PrePrintTextCell.
    /// </summary>
    internal class PrePrintTextCell : PrePrintCell
    {
        /// <summary>
        /// Set only by the factory methods, from the height of the text wrapped at its column
        /// width.
        /// </summary>
        private double minCellHeight;

        /// <summary>
        /// Private so that cells come only from the factory methods, which also compute the minimum
        /// height.
        /// </summary>
        private PrePrintTextCell()
        {
        }

        private GlobalModel.Style Style { get; set; }

        /// <summary>
        /// Built anew from Style on each read, with normal stretch. Both measuring and rendering
        /// use it.
        /// </summary>
        private Typeface Typeface
        {
            get
            {
                return new Typeface(this.Style.FontFamily, this.Style.FontStyle, this.Style.FontWeight, FontStretches.Normal);
            }
        }

        private double FontSize
        {
            get
            {
                return this.Style.FontSize;
            }
        }

        private string Text { get; set; }

        internal override bool Empty
        {
            get 
            { 
                return string.IsNullOrWhiteSpace(this.Text);
            }
        }

        internal override double MinCellHeight
        {
            get { return this.minCellHeight; }
        }

        internal override FrameworkElement ToFrameworkElement()
        {
            // Null or whitespace text yields no element at all, so callers must handle a null
            // result.
            if (this.Empty)
            {
                return null;
            }

            Typeface typeface = this.Typeface;
            return new TextBlock
            {
                Text = this.Text,
                FontFamily = typeface.FontFamily,
                FontSize = this.FontSize,
                Background = new System.Windows.Media.SolidColorBrush(this.Style.BackgroundColor),
                FontStretch = typeface.Stretch,
                FontStyle = typeface.Style,
                FontWeight = typeface.Weight,
                TextAlignment = this.Style.TextAlignment,
                Foreground = new System.Windows.Media.SolidColorBrush(this.Style.TextColor),
                TextWrapping = TextWrapping.Wrap
            };
        }

        internal static PrePrintTextCell CreatePrePrintBandCell(Core.ColumnGroupElement columnGroupElement, Core.CmfStyle defaultBandStyle)
        {
            // A band covers every property of its group. With column orders 3, 4 and 5 it starts
            // at column 3, spans 3 columns, and sits on the row given by the group level.
            PrePrintTextCell cell = new PrePrintTextCell
            {
                Text = columnGroupElement.label,
                RowSpan = 1,
                ColumnSpan = columnGroupElement.properties.Count,
                Style = CmfStyleAdapter.Normalize(columnGroupElement.columnGroupStyle, defaultBandStyle, CellType.Band).ToStyle(),
                ColumnPosition = columnGroupElement.properties.Min(p => p.columnOrder),
                RowPosition = columnGroupElement.level
            };

            // The wrap width is the sum of the group's initial widths, parsed with the invariant
            // culture: "100" and "50" give 150. The black brush only satisfies the constructor,
            // since colour does not change the height.
            FormattedText formattedText = new FormattedText(
                cell.Text,
                CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight,
                cell.Typeface,
                cell.FontSize,
                System.Windows.Media.Brushes.Black)
            {
                MaxTextWidth = columnGroupElement.properties.Sum(p => double.Parse(p.initialWidth, CultureInfo.InvariantCulture)),
                Trimming = TextTrimming.None
            };

            cell.minCellHeight = formattedText.Height;
            return cell;
        }

        internal static PrePrintTextCell CreatePrePrintHeaderCell(Core.DocElementProperty property, Core.CmfStyle defaultHeaderStyle, int rowPosition)
        {
            // A header cell takes one grid cell, at the given row and at the property's column
            // order.
            PrePrintTextCell cell = new PrePrintTextCell
            {
                Text = property.label,
                RowSpan = 1,
                ColumnSpan = 1,
                Style = CmfStyleAdapter.Normalize(property.headerStyle, defaultHeaderStyle, CellType.Header).ToStyle(),
                RowPosition = rowPosition,
                ColumnPosition = property.columnOrder
            };

            FormattedText formattedText = new FormattedText(cell.Text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, cell.Typeface, cell.FontSize, System.Windows.Media.Brushes.Black)
            {
                MaxTextWidth = double.Parse(property.initialWidth, CultureInfo.InvariantCulture),
                Trimming = TextTrimming.None
            };

            cell.minCellHeight = formattedText.Height;
            return cell;
        }

        internal static PrePrintTextCell CreatePrePrintDataCell(Core.TableItemModel model, PrePrintColumnData currentPrePrintColumn)
        {
            // The data cell goes in the first free row of its column. With 2 rows already used and
            // a rowSpan of 3, it lands on row 2 and the count becomes 5. The property's content
            // style serves as the default when a property is present.
            PrePrintTextCell cell = new PrePrintTextCell
            {
                Text = model.value,
                RowSpan = model.rowSpan,
                ColumnSpan = 1,
                Style = model.property != null
                    ? CmfStyleAdapter.Normalize(model.cmfStyle, model.property.contentStyle, CellType.Data).ToStyle()
                    : CmfStyleAdapter.Normalize(model.cmfStyle, null, CellType.Data).ToStyle(),
                RowPosition = currentPrePrintColumn.ColumnElementsCount,
                ColumnPosition = currentPrePrintColumn.Header.ColumnPosition
            };
            currentPrePrintColumn.ColumnElementsCount += cell.RowSpan;

            FormattedText formattedText = new FormattedText(cell.Text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, cell.Typeface, cell.FontSize, System.Windows.Media.Brushes.Black)
            {
                MaxTextWidth = currentPrePrintColumn.InitialWidth,
                Trimming = TextTrimming.None
            };

            cell.minCellHeight = formattedText.Height;

            // Measuring a single letter gives the height of one line, so the Max below keeps every
            // data cell at least one text line tall.
            formattedText = new FormattedText("A", CultureInfo.InvariantCulture, FlowDirection.LeftToRight, cell.Typeface, cell.FontSize, System.Windows.Media.Brushes.Black)
            {
                MaxTextWidth = currentPrePrintColumn.InitialWidth,
                Trimming = TextTrimming.None
            };

            cell.minCellHeight = Math.Max(cell.MinCellHeight, formattedText.Height);
            return cell;
        }
    }
}
