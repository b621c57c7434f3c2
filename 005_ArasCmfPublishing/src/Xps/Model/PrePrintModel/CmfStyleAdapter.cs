using Aras.Cmf.Publishing.Core;
using Aras.Cmf.Publishing.Xps.Model.GlobalModel;

namespace Aras.Cmf.Publishing.Xps.Model.PrePrintModel
{
	internal static class CmfStyleAdapter
	{
		private static readonly CmfStyle DefaultContentStyle = new CmfStyle
		{
			backgroundColor = "#FFFFFF",
			fontFamily = "Arial",
			fontSize = "12.8",
			fontStyle = "normal",
			fontWeight = "normal",
			textAlign = "center",
			textColor = "#000000",
			textDecoration = "none"
		};

		private static readonly CmfStyle DefaultHeaderStyle = new CmfStyle
		{
			backgroundColor = "#6697D2",
			fontFamily = "Tahoma, Geneva, sans-serif",
			fontSize = "12.8",
			fontStyle = "normal",
			fontWeight = "normal",
			textAlign = "center",
			textColor = "#FFFFFF",
			textDecoration = "none"
		};

		private static readonly CmfStyle DefaultBandStyle = new CmfStyle
		{
		    backgroundColor = "#266CC2",
		    fontFamily = "Tahoma, Geneva, sans-serif",
		    fontSize = "12.8",
		    fontStyle = "normal",
		    fontWeight = "normal",
		    textAlign = "center",
		    textColor = "#FFFFFF",
		    textDecoration = "none"
		};

		/// <summary>
		/// Fills each blank style field (null or whitespace) from fallbackStyle, then from the default for
		/// the cell type; a null style becomes a new object. Otherwise the style passed in is
		/// changed in place and returned.
		/// </summary>
		internal static CmfStyle Normalize(
			this CmfStyle style,
			CmfStyle fallbackStyle = null,
			CellType cellType = CellType.Data)
		{
			if (style == null)
			{
				style = new CmfStyle();
			}

			if (fallbackStyle == null)
			{
				fallbackStyle = new CmfStyle();
			}

			CmfStyle defaultStyle;

			switch (cellType)
			{
				case CellType.Data:
					defaultStyle = DefaultContentStyle;
					break;
				case CellType.Band:
					defaultStyle = DefaultBandStyle;
					break;
				// Every cell type other than Data and Band uses the header default.
				default:
					defaultStyle = DefaultHeaderStyle;
					break;
			}

			style.backgroundColor = Get(style.backgroundColor, fallbackStyle.backgroundColor, defaultStyle.backgroundColor);
			style.fontFamily = Get(style.fontFamily, fallbackStyle.fontFamily, defaultStyle.fontFamily);
			style.fontSize = Get(style.fontSize, fallbackStyle.fontSize, defaultStyle.fontSize);
			style.fontStyle = Get(style.fontStyle, fallbackStyle.fontStyle, defaultStyle.fontStyle);
			style.fontWeight = Get(style.fontWeight, fallbackStyle.fontWeight, defaultStyle.fontWeight);
			style.textAlign = Get(style.textAlign, fallbackStyle.textAlign, defaultStyle.textAlign);
			style.textColor = Get(style.textColor, fallbackStyle.textColor, defaultStyle.textColor);
			style.textDecoration = Get(style.textDecoration, fallbackStyle.textDecoration, defaultStyle.textDecoration);

			return style;
		}

		public static string Get(string value, string fallback, string defaultValue)
		{
			// Returns the first argument that is not null or whitespace; defaultValue is returned as
			// given, even if blank.
			return !string.IsNullOrWhiteSpace(value) ? value : !string.IsNullOrWhiteSpace(fallback) ? fallback : defaultValue;
		}
	}
}
