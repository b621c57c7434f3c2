/*
 * Keeps an iTextSharp font's color components, family name, style and size in primitive fields of
 * a [Serializable] class, and builds a new iTextSharp Font from them on every read of Font.
 */
using System;
using System.Drawing;

namespace Teltera.AdHoc
{
	[Serializable]
	public class TextSharpFontWrapper
	{	
		private int r;
		private int g;
		private int b;
		private string family;
		private int style;
		private float size;
		
	   internal  iTextSharp.text.Font Font
	   {
	      get
	      {
	         iTextSharp.text.Font font = new iTextSharp.text.Font();
            font.SetColor(r, g, b);
		      font.SetFamily(family);
		      font.SetStyle(style);
		      font.Size = size;
		      return font;
	      }
	   }
		/// <summary>
		/// Takes the base font from ITextSharpPdfGenerator.GetFont in black, then replaces its
		/// color with the given one.
		/// </summary>
		public TextSharpFontWrapper(int size, int font, Color color)
		{
			iTextSharp.text.Font f = ITextSharpPdfGenerator.GetFont(size, font, iTextSharp.text.BaseColor.Black);
			f.SetColor(color.R,color.G,color.B);
			this.setFont(f);
		}

		private void setFont(iTextSharp.text.Font f)
		{
			// A null color leaves r, g and b at 0, so the rebuilt font is black.
			if (f.Color != null)
			{
				r = f.Color.R;
				g = f.Color.G;
				b = f.Color.B;
			}
			family = f.Familyname;
			style = f.Style;
			size = f.Size;
		}
		public TextSharpFontWrapper(iTextSharp.text.Font font)
		{
			this.setFont(font);
		}
	}
}
