/*
 * Abstract base for cells laid out on the printed grid: position, span, emptiness, minimum height
 * and conversion to a WPF element. Its static factories choose the concrete cell. Band and header
 * cells are always text cells, and data cells become image cells only when their property's data
 * type is "image".
 */
using System.Windows;
using Aras.Cmf.Publishing.Core;
using Aras.Cmf.Publishing.Xps.DAL;
using Aras.Cmf.Publishing.Xps.Model.GlobalModel;

namespace Aras.Cmf.Publishing.Xps.Model.PrePrintModel
{
	internal abstract class PrePrintCell
	{
		/// <summary>
		/// RowPosition has an internal setter because header layout shifts rows after the cells are
		/// built.
		/// </summary>
		internal int RowPosition { get; set; }
		protected internal int ColumnPosition { get; protected set; }
		protected internal int RowSpan { get; protected set; }
		protected internal int ColumnSpan { get; protected set; }

		internal abstract bool Empty { get; }

		internal abstract double MinCellHeight { get; }

		internal abstract FrameworkElement ToFrameworkElement();

		internal static PrePrintCell CreatePrePrintBandCell(
			ColumnGroupElement columnGroupElement,
			CmfStyle defaultBandStyle)
		{
			return PrePrintTextCell.CreatePrePrintBandCell(columnGroupElement, defaultBandStyle);
		}

		internal static PrePrintCell CreatePrePrintDataCell(
			TableItemModel model,
			PrePrintColumnData currentPrePrintColumn,
			IDataAccessController editor)
		{
			// A null property, or any data type other than "image", falls through to a text cell.
			if (model.property != null && model.property.dataType == "image")
			{
				return PrePrintImageCell.CreatePrePrintDataCell(model, currentPrePrintColumn, editor);
			}

			return PrePrintTextCell.CreatePrePrintDataCell(model, currentPrePrintColumn);
		}

		internal static PrePrintCell CreatePrePrintHeaderCell(
			DocElementProperty property,
			CmfStyle defaultHeaderStyle,
			int rowPosition)
		{
			return PrePrintTextCell.CreatePrePrintHeaderCell(property, defaultHeaderStyle, rowPosition);
		}
	}
}
