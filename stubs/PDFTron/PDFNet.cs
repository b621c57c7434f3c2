// Stand-in for the PDFTron PDFNet library (a PDF renderer, not served): the types and members part 013's
// XODConverter calls, with nothing behind them. Initialize refuses every key and every document
// operation throws PDFNetException, so callers take their error paths; option setters keep their values.
using System;
using System.IO;

namespace pdftron
{
	public static class PDFNet
	{
		public static void Initialize(string licenseKey)
		{
			throw new Common.PDFNetException("PDFNet is not available: the key is refused.");
		}
	}
}

namespace pdftron.Common
{
	public class PDFNetException : Exception
	{
		public PDFNetException(string message) : base(message)
		{
		}

		internal static PDFNetException NotAvailable()
		{
			return new PDFNetException("PDFNet is not available.");
		}
	}

	public class Matrix2D : IDisposable
	{
		/// <summary>
		/// Ignores all six arguments, so the object holds no transform; in PDFNet, Set stores them
		/// as the matrix's a, b, c, d, h and v coefficients.
		/// </summary>
		public void Set(double a, double b, double c, double d, double h, double v)
		{
		}

		public void Dispose()
		{
		}
	}
}

namespace pdftron.Filters
{
	public class Filter : IDisposable
	{
		public void Dispose()
		{
		}
	}

	public class FilterReader : IDisposable
	{
		public FilterReader(Filter filter)
		{
			throw Common.PDFNetException.NotAvailable();
		}

		public int Read(byte[] buffer)
		{
			throw Common.PDFNetException.NotAvailable();
		}

		public void Dispose()
		{
		}
	}
}

namespace pdftron.SDF
{
	public class SDFDoc
	{
		public enum SaveOptions
		{
			e_incremental = 1,
			e_remove_unused = 2,
			e_hex_strings = 4,
			e_omit_xref = 8,
			e_linearized = 16,
			e_compatibility = 32
		}
	}

	public class Obj : IDisposable
	{
		private static Exception NotAvailable()
		{
			return Common.PDFNetException.NotAvailable();
		}

		public bool IsBool() { throw NotAvailable(); }
		public bool IsNumber() { throw NotAvailable(); }
		public bool IsString() { throw NotAvailable(); }
		public bool IsName() { throw NotAvailable(); }
		public bool IsDict() { throw NotAvailable(); }
		public bool IsArray() { throw NotAvailable(); }
		public bool IsStream() { throw NotAvailable(); }
		public bool GetBool() { throw NotAvailable(); }
		public double GetNumber() { throw NotAvailable(); }
		public string GetAsPDFText() { throw NotAvailable(); }
		public string GetName() { throw NotAvailable(); }
		public int Size() { throw NotAvailable(); }
		public Obj GetAt(int index) { throw NotAvailable(); }
		public DictIterator Find(string key) { throw NotAvailable(); }
		public DictIterator GetDictIterator() { throw NotAvailable(); }
		public bool IsIndirect() { throw NotAvailable(); }

		public void Dispose()
		{
		}
	}

	public class DictIterator
	{
		public bool HasNext() { throw Common.PDFNetException.NotAvailable(); }
		public Obj Key() { throw Common.PDFNetException.NotAvailable(); }
		public Obj Value() { throw Common.PDFNetException.NotAvailable(); }
		public void Next() { throw Common.PDFNetException.NotAvailable(); }
	}
}

namespace pdftron.PDF
{
	using pdftron.Common;
	using pdftron.SDF;

	public class Rect : IDisposable
	{
		public Rect(double x1, double y1, double x2, double y2)
		{
			X1 = x1;
			Y1 = y1;
			X2 = x2;
			Y2 = y2;
		}

		public double X1 { get; set; }
		public double Y1 { get; set; }
		public double X2 { get; set; }
		public double Y2 { get; set; }

		public void Dispose()
		{
		}
	}

	public class Page
	{
		public enum Rotate
		{
			e_0 = 0,
			e_90 = 1,
			e_180 = 2,
			e_270 = 3
		}

		public void SetRotation(Rotate angle)
		{
			throw PDFNetException.NotAvailable();
		}
	}

	public class PDFDoc : IDisposable
	{
		/// <summary>
		/// Throws, whereas PDFNet's parameterless constructor creates a new empty document, so no
		/// document can be built here even to write new pages into.
		/// </summary>
		public PDFDoc()
		{
			throw PDFNetException.NotAvailable();
		}

		public PDFDoc(string filePath)
		{
			throw PDFNetException.NotAvailable();
		}

		public PDFDoc(byte[] buffer, int size)
		{
			throw PDFNetException.NotAvailable();
		}

		public int GetPageCount() { throw PDFNetException.NotAvailable(); }
		public Page GetPage(int pageNumber) { throw PDFNetException.NotAvailable(); }
		public Page PageCreate(Rect mediaBox) { throw PDFNetException.NotAvailable(); }
		public void PagePushBack(Page page) { throw PDFNetException.NotAvailable(); }
		public void Save(Stream stream, SDFDoc.SaveOptions flags) { throw PDFNetException.NotAvailable(); }
		public void Save(string path, SDFDoc.SaveOptions flags) { throw PDFNetException.NotAvailable(); }
		public bool HasOC() { throw PDFNetException.NotAvailable(); }
		public OCG.Config GetOCGConfig() { throw PDFNetException.NotAvailable(); }
		public Obj GetTrailer() { throw PDFNetException.NotAvailable(); }
		public bool InitSecurityHandler() { throw PDFNetException.NotAvailable(); }
		public bool InitStdSecurityHandler(string password) { throw PDFNetException.NotAvailable(); }

		/// <summary>
		/// Does nothing, where PDFNet's Dispose closes the document and frees its native memory.
		/// </summary>
		public void Dispose()
		{
		}
	}

	public class Element
	{
	}

	public class Image : IDisposable
	{
		public static Image Create(PDFDoc doc, System.Drawing.Bitmap bitmap)
		{
			throw PDFNetException.NotAvailable();
		}

		public void Dispose()
		{
		}
	}

	public class ElementBuilder : IDisposable
	{
		public Element CreateImage(Image image, Matrix2D matrix) { throw PDFNetException.NotAvailable(); }

		public void Dispose()
		{
		}
	}

	public class ElementWriter : IDisposable
	{
		public void Begin(Page page) { throw PDFNetException.NotAvailable(); }
		public void WritePlacedElement(Element element) { throw PDFNetException.NotAvailable(); }
		public void End() { throw PDFNetException.NotAvailable(); }

		public void Dispose()
		{
		}
	}

	public class PDFDraw : IDisposable
	{
		public void SetDPI(double dpi) { throw PDFNetException.NotAvailable(); }
		public void SetDrawAnnotations(bool render) { throw PDFNetException.NotAvailable(); }
		public void SetOCGContext(OCG.Context context) { throw PDFNetException.NotAvailable(); }
		public System.Drawing.Bitmap GetBitmap(Page page) { throw PDFNetException.NotAvailable(); }

		public void Dispose()
		{
		}
	}

	public static class Convert
	{
		public enum FlattenFlag
		{
			e_off,
			e_simple,
			e_fast,
			e_high_quality
		}

		public enum FlattenThresholdFlag
		{
			e_very_strict,
			e_strict,
			e_default,
			e_keep_most,
			e_keep_all
		}

		public static Filters.Filter ToXod(PDFDoc doc, XODOutputOptions options)
		{
			throw PDFNetException.NotAvailable();
		}

		public class XPSOutputCommonOptions
		{
			public enum OverprintPreviewMode
			{
				e_op_off,
				e_op_on,
				e_op_pdfx_on
			}

			public OverprintPreviewMode Overprint { get; private set; }

			public void SetOverprint(OverprintPreviewMode mode)
			{
				Overprint = mode;
			}
		}

		/// <summary>The XOD conversion options; kept as given.</summary>
		public class XODOutputOptions : XPSOutputCommonOptions
		{
			public enum AnnotationOutputFlag
			{
				e_internal_xfdf,
				e_external_xfdf,
				e_flatten
			}

			public bool OutputThumbnails { get; private set; }
			public AnnotationOutputFlag AnnotationOutput { get; private set; }
			public uint DPI { get; private set; }
			public uint ElementLimit { get; private set; }
			public FlattenFlag FlattenContent { get; private set; }
			public FlattenThresholdFlag FlattenThreshold { get; private set; }
			public uint JPGQuality { get; private set; }
			public uint MaximumImagePixels { get; private set; }
			public bool PreferJPG { get; private set; }
			public bool ThickenLines { get; private set; }

			public void SetOutputThumbnails(bool value) { OutputThumbnails = value; }
			public void SetAnnotationOutput(AnnotationOutputFlag value) { AnnotationOutput = value; }
			public void SetDPI(uint value) { DPI = value; }
			public void SetElementLimit(uint value) { ElementLimit = value; }
			public void SetFlattenContent(FlattenFlag value) { FlattenContent = value; }
			public void SetFlattenThreshold(FlattenThresholdFlag value) { FlattenThreshold = value; }
			public void SetJPGQuality(uint value) { JPGQuality = value; }
			public void SetMaximumImagePixels(uint value) { MaximumImagePixels = value; }
			public void SetPreferJPG(bool value) { PreferJPG = value; }
			public void SetThickenLines(bool value) { ThickenLines = value; }
		}
	}
}

namespace pdftron.PDF.OCG
{
	using pdftron.Common;
	using pdftron.SDF;

	public class Config
	{
		public Obj GetOrder() { throw PDFNetException.NotAvailable(); }
	}

	public class Context : IDisposable
	{
		public Context(Config config)
		{
			throw PDFNetException.NotAvailable();
		}

		public void Dispose()
		{
		}
	}

	public class Group
	{
		public Group(Obj obj)
		{
			throw PDFNetException.NotAvailable();
		}

		public string GetName() { throw PDFNetException.NotAvailable(); }
		public bool GetInitialState(Config config) { throw PDFNetException.NotAvailable(); }
		public void SetInitialState(Config config, bool state) { throw PDFNetException.NotAvailable(); }
	}
}
