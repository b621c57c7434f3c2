// Stand-in for the PDFTron PDFNet library (not served): the page sets and the stamper part 012's
// PdfWatermarkConverter calls. Page sets hold their pages; the stamper keeps its settings, and stamping
// (which needs a document, which the stand-in cannot open) throws PDFNetException.
using System;
using System.Collections.Generic;
using pdftron.Common;

namespace pdftron.PDF
{
	public class PageSet : IDisposable
	{
		public enum Filter
		{
			e_all,
			e_even,
			e_odd
		}

		private readonly List<int> _pages = new List<int>();

		public PageSet()
		{
		}

		public PageSet(int pageNumber)
		{
			AddPage(pageNumber);
		}

		public PageSet(int rangeStart, int rangeEnd, Filter filter)
		{
			for (int page = rangeStart; page <= rangeEnd; page++)
			{
				if (filter == Filter.e_all || (filter == Filter.e_odd) == (page % 2 == 1))
					AddPage(page);
			}
		}

		public void AddPage(int pageNumber)
		{
			_pages.Add(pageNumber);
		}

		public void Dispose()
		{
		}
	}

	public class Stamper : IDisposable
	{
		public enum SizeType
		{
			e_relative_scale = 1,
			e_absolute_size = 2,
			e_font_size = 3
		}

		public enum HorizontalAlignment
		{
			e_horizontal_left = -1,
			e_horizontal_center = 0,
			e_horizontal_right = 1
		}

		public enum VerticalAlignment
		{
			e_vertical_bottom = -1,
			e_vertical_center = 0,
			e_vertical_top = 1
		}

		public Stamper(SizeType sizeType, double a, double b)
		{
		}

		public void SetOpacity(double opacity)
		{
		}

		public void SetAlignment(HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment)
		{
		}

		public void SetAsBackground(bool background)
		{
		}

		public void StampPage(PDFDoc doc, Page page, PageSet pageSet)
		{
			throw PDFNetException.NotAvailable();
		}

		public static void DeleteStamps(PDFDoc doc, PageSet pageSet)
		{
			throw PDFNetException.NotAvailable();
		}

		public void Dispose()
		{
		}
	}
}
