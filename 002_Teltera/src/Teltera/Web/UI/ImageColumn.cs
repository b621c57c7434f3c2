/*
 * Shows byte-array or Image cell values as PNG images served by ResponseServer. FormatDataValue
 * decodes the value, shrinks it to fit AdHocSettings.MaxImageSize, registers the PNG and returns
 * an img tag. It also records the final size in lastWidth and lastHeight. The DataBinding handler
 * that InitializeCell attaches to item, alternating and footer cells then sizes each cell from
 * those fields plus twice the grid border width. Any other value, or any failure while decoding,
 * renders as an empty string.
 */
namespace Teltera.Web.UI
{
	using Teltera.AdHoc;
	using Teltera.Controls;
	using System;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.IO;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;

	internal class ImageColumn : BoundColumn
	{
		/// <summary>
		/// Shared by every cell, so each binding uses the size from the most recent FormatDataValue
		/// call.
		/// </summary>
		private int lastHeight;

		private int lastWidth;

		public ImageColumn() : base()
		{
		}

		private void cell_DataBinding(object sender, EventArgs e)
		{
			TableCell tableCell = (TableCell)sender;
			// A 100 pixel tall image with a 1 pixel border gives a 102 pixel tall cell.
			tableCell.Height = Unit.Pixel(this.lastHeight + (int)AdHocSettings.GridItemStyle.BorderWidth.Value * 2);
			tableCell.Width = Unit.Pixel(this.lastWidth + (int)AdHocSettings.GridItemStyle.BorderWidth.Value * 2);
		}

		protected override string FormatDataValue(object dataValue)
		{
			string cellHtml;
			if (dataValue is byte[] || dataValue is System.Drawing.Image)
			{
				try
				{
					System.Drawing.Image image = dataValue as System.Drawing.Image;
					if (image == null)
					{
						byte[] imageBytes = (byte[])dataValue;
						// The first 78 bytes are skipped, and only the rest is decoded as an
						// image.
						image = System.Drawing.Image.FromStream(new MemoryStream(imageBytes, 78, imageBytes.Length - 78));
					}
					if (image.Width > AdHocSettings.MaxImageSize.Width || image.Height > AdHocSettings.MaxImageSize.Height)
					{
						// If resizing throws, the original image is kept at full size.
						try
						{
							// The smaller ratio wins, so a 1500 by 900 image against a 500 by 500 limit
							// gives 1/3 and 5/9, and a scale of 1/3.
							float width = (float)AdHocSettings.MaxImageSize.Width / image.Width;
							float height = (float)AdHocSettings.MaxImageSize.Height / image.Height;
							float single = Math.Min(width, height);
							// Math.Max keeps each side at least 1 pixel; a 2000 by 1 image against
							// a 500 limit scales by 0.25 and would otherwise get height 0.
							Bitmap bitmap = new Bitmap(Math.Max(1, (int)(image.Width * single)), Math.Max(1, (int)(image.Height * single)));
							using (Graphics graphic = Graphics.FromImage(bitmap))
							{
								graphic.DrawImage(image, 0, 0, bitmap.Width, bitmap.Height);
							}
							image = bitmap;
						}
						catch
						{
						}
					}
					// Recorded after resizing, so both the cell and the img tag use the displayed
					// size.
					this.lastHeight = image.Height;
					this.lastWidth = image.Width;
					MemoryStream memoryStream = new MemoryStream();
					image.Save(memoryStream, ImageFormat.Png);
					Guid guid = Guid.NewGuid();
					FileContentGenerator fileContentGenerator = new FileContentGenerator(guid.ToString(), memoryStream.ToArray(), "image_column.png", "image/png");
					string fileId = ResponseServer.Add(fileContentGenerator);
					// {0} is the response server URL, {1} the registered file id, and {2} and {3}
					// the image size.
					cellHtml = string.Format("<img width={2} height={3} src=\"{0}fid={1}\"></img>", AdHocSettings.ResponseServerWithDelimiterFull, fileId, image.Width, image.Height);
				}
				catch (Exception)
				{
					cellHtml = "";
				}
			}
			else
			{
				return "";
			}
			return cellHtml;
		}

		public override void InitializeCell(TableCell cell, int columnIndex, ListItemType itemType)
		{
			base.InitializeCell(cell, columnIndex, itemType);
			if (itemType == ListItemType.Item || itemType == ListItemType.AlternatingItem || itemType == ListItemType.Footer)
			{
				cell.DataBinding += new EventHandler(this.cell_DataBinding);
			}
		}
	}
}
