/*
 * Image cell whose picture is loaded from a file URI that the data access controller resolves. A
 * blank value gives an empty cell, which renders as null and asks for zero height.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Aras.Cmf.Publishing.Core;
using DrawingImage = System.Drawing.Image;

namespace Aras.Cmf.Publishing.Xps.Model.PrePrintModel
{
	internal class PrePrintImageCell : PrePrintCell
	{
		private string pathToImage;
		private double maxWidth;

		internal override FrameworkElement ToFrameworkElement()
		{
			if (Empty)
			{
				return null;
			}

			var image = new BitmapImage();
			image.BeginInit();
			// OnLoad reads the whole file during EndInit, so the bitmap does not depend on the
			// file after this point.
			image.CacheOption = BitmapCacheOption.OnLoad;
			image.UriSource = new Uri(pathToImage);
			image.EndInit();

			var img = new Image { Source = image };
			return img;
		}

		internal override bool Empty => string.IsNullOrWhiteSpace(pathToImage);

		internal override double MinCellHeight
		{
			get
			{
				if (Empty)
				{
					return 0;
				}

				using (var image = DrawingImage.FromFile(pathToImage))
				{
					double width = image.Width;
					double height = image.Height;

					// Height the image would have if scaled to maxWidth. For example, a 400×200
					// image with maxWidth 100 gives 200*100/400 = 50, and Min picks 50. A narrower
					// image scales up, so its natural height wins instead.
					double scaledHeight = height * maxWidth / width;

					return Math.Min(height, scaledHeight);
				}
			}
		}

		internal static PrePrintCell CreatePrePrintDataCell(
			TableItemModel model,
			PrePrintColumnData currentPrePrintColumn,
			DAL.IDataAccessController dataAccessController)
		{
			string pathToImage = null;

			// Only non-blank values are resolved; otherwise pathToImage stays null and the cell is
			// Empty.
			if (!string.IsNullOrWhiteSpace(model.value))
			{
				pathToImage = dataAccessController.GetFileUri(model.value);
			}

			// RowPosition comes from the column's current element count and ColumnPosition from
			// the column header. maxWidth is the property's initial width parsed with the
			// invariant culture, so "120.5" parses the same in every locale.
			return new PrePrintImageCell
			{
				pathToImage = pathToImage,
				RowPosition = currentPrePrintColumn.ColumnElementsCount,
				ColumnPosition = currentPrePrintColumn.Header.ColumnPosition,
				RowSpan = model.rowSpan,
				ColumnSpan = 1,
				maxWidth = double.Parse(model.property.initialWidth, CultureInfo.InvariantCulture)
			};
		}
	}
}
