// Stands in for EvoPdf's HtmlToPdfConverter and HtmlToImageConverter (namespace EvoPdf, not served):
// the options its callers set, converting through the plain renderer in PlainHtml.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace EvoPdf
{
    public class PdfPageSize
    {
        public static readonly PdfPageSize A0 = new PdfPageSize(2380, 3368);
        public static readonly PdfPageSize A1 = new PdfPageSize(1684, 2380);
        public static readonly PdfPageSize A2 = new PdfPageSize(1190, 1684);
        public static readonly PdfPageSize A3 = new PdfPageSize(842, 1190);
        public static readonly PdfPageSize A4 = new PdfPageSize(595, 842);
        public static readonly PdfPageSize A5 = new PdfPageSize(420, 595);
        public static readonly PdfPageSize A6 = new PdfPageSize(297, 421);
        public static readonly PdfPageSize A7 = new PdfPageSize(210, 297);
        public static readonly PdfPageSize A8 = new PdfPageSize(148, 210);
        public static readonly PdfPageSize A9 = new PdfPageSize(105, 148);
        public static readonly PdfPageSize A10 = new PdfPageSize(73, 105);
        public static readonly PdfPageSize B0 = new PdfPageSize(2836, 4008);
        public static readonly PdfPageSize B1 = new PdfPageSize(2004, 2836);
        public static readonly PdfPageSize B2 = new PdfPageSize(1418, 2004);
        public static readonly PdfPageSize B3 = new PdfPageSize(1002, 1418);
        public static readonly PdfPageSize B4 = new PdfPageSize(709, 1002);
        public static readonly PdfPageSize B5 = new PdfPageSize(501, 709);
        public static readonly PdfPageSize ArchA = new PdfPageSize(648, 864);
        public static readonly PdfPageSize ArchB = new PdfPageSize(864, 1296);
        public static readonly PdfPageSize ArchC = new PdfPageSize(1296, 1728);
        public static readonly PdfPageSize ArchD = new PdfPageSize(1728, 2592);
        public static readonly PdfPageSize ArchE = new PdfPageSize(2592, 3456);
        public static readonly PdfPageSize Flsa = new PdfPageSize(612, 936);
        public static readonly PdfPageSize HalfLetter = new PdfPageSize(396, 612);
        public static readonly PdfPageSize Ledger = new PdfPageSize(1224, 792);
        public static readonly PdfPageSize Legal = new PdfPageSize(612, 1008);
        public static readonly PdfPageSize Letter = new PdfPageSize(612, 792);
        public static readonly PdfPageSize Letter11x17 = new PdfPageSize(792, 1224);
        public static readonly PdfPageSize Note = new PdfPageSize(540, 720);

        public PdfPageSize(float width, float height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>Width in points.</summary>
        public float Width { get; private set; }
        /// <summary>Height in points.</summary>
        public float Height { get; private set; }
    }

    public enum PdfPageOrientation { Portrait, Landscape }

    public class HtmlToPdfVariableElement
    {
        public HtmlToPdfVariableElement(string htmlString, string baseUrl)
        {
            HtmlString = htmlString;
            BaseUrl = baseUrl;
        }

        public string HtmlString { get; private set; }
        public string BaseUrl { get; private set; }
        public float Height { get; set; }
        public float TopSpacing { get; set; }
        public float BottomSpacing { get; set; }
    }

    public class PdfDocumentOptions
    {
        public PdfDocumentOptions()
        {
            PdfPageSize = PdfPageSize.A4;
        }

        public PdfPageSize PdfPageSize { get; set; }
        public PdfPageOrientation PdfPageOrientation { get; set; }
        public bool AvoidImageBreak { get; set; }
        public bool AvoidTextBreak { get; set; }
        public float TopMargin { get; set; }
        public float BottomMargin { get; set; }
        public float LeftMargin { get; set; }
        public float RightMargin { get; set; }
        public string[] AvoidHtmlElementsBreakSelectors { get; set; }
        public bool TableHeaderRepeatEnabled { get; set; }
        public bool ShowHeader { get; set; }
        public bool ShowFooter { get; set; }
    }

    public class PdfHeaderOptions
    {
        internal readonly List<HtmlToPdfVariableElement> Elements = new List<HtmlToPdfVariableElement>();

        public float HeaderHeight { get; set; }

        public void AddElement(HtmlToPdfVariableElement element)
        {
            Elements.Add(element);
        }
    }

    public class PdfFooterOptions
    {
        internal readonly List<HtmlToPdfVariableElement> Elements = new List<HtmlToPdfVariableElement>();

        public float FooterHeight { get; set; }

        public void AddElement(HtmlToPdfVariableElement element)
        {
            Elements.Add(element);
        }
    }

    public class ConversionSummary
    {
        public RectangleF LastPageRectangle { get; internal set; }
    }

    public class HtmlToPdfConverter
    {
        public HtmlToPdfConverter() : this(1024) { }

        public HtmlToPdfConverter(int htmlViewerWidth)
        {
            HtmlViewerWidth = htmlViewerWidth;
            PdfDocumentOptions = new PdfDocumentOptions();
            PdfHeaderOptions = new PdfHeaderOptions();
            PdfFooterOptions = new PdfFooterOptions();
        }

        public string LicenseKey { get; set; }
        public int HtmlViewerWidth { get; set; }
        public PdfDocumentOptions PdfDocumentOptions { get; private set; }
        public PdfHeaderOptions PdfHeaderOptions { get; private set; }
        public PdfFooterOptions PdfFooterOptions { get; private set; }
        public ConversionSummary ConversionSummary { get; private set; }

        /// <summary>
        /// HtmlViewerWidth, baseUrl, HeaderHeight, FooterHeight, TableHeaderRepeatEnabled and the
        /// break-avoiding options are ignored in this stub. Header lines are written once before
        /// the body and footer lines once after it. EvoPdf renders the HTML at the viewer width and
        /// repeats the header and footer on every page within their heights.
        /// </summary>
        public byte[] ConvertHtml(string html, string baseUrl)
        {
            var o = PdfDocumentOptions;
            var size = o.PdfPageSize ?? PdfPageSize.A4;
            bool landscape = o.PdfPageOrientation == PdfPageOrientation.Landscape;
            var headers = new List<string>();
            if (o.ShowHeader)
                PdfHeaderOptions.Elements.ForEach(e => headers.Add(e.HtmlString));
            var footers = new List<string>();
            if (o.ShowFooter)
                PdfFooterOptions.Elements.ForEach(e => footers.Add(e.HtmlString));
            RectangleF last;
            var pdf = PlainHtml.ToPdf(html, landscape ? size.Height : size.Width, landscape ? size.Width : size.Height,
                o.LeftMargin, o.RightMargin, o.TopMargin, o.BottomMargin, headers, footers, out last);
            // In this stub the rectangle runs from the top margin to the last line written, and
            // the footer lines count toward it. EvoPdf reports where the converted HTML itself
            // ends on the last page.
            ConversionSummary = new ConversionSummary { LastPageRectangle = last };
            return pdf;
        }
    }

    public class HtmlToImageConverter
    {
        public HtmlToImageConverter()
        {
            HtmlViewerWidth = 1024;
        }

        public string LicenseKey { get; set; }
        public int HtmlViewerWidth { get; set; }
        public int HtmlViewerHeight { get; set; }
        public bool ClipHtmlView { get; set; }
        public int NavigationTimeout { get; set; }
        public int ConversionDelay { get; set; }
        public int ManualTriggeringConversionDelay { get; set; }
        public bool Enable3DTransformations { get; set; }
        public bool EnableAccelerated2DCanvas { get; set; }
        public bool EnableWebGL { get; set; }
        public bool ExtensionsEnabled { get; set; }

        /// <summary>
        /// baseUrl and every setting except width and height are ignored in this stub, so no
        /// relative resources are loaded, unlike in EvoPdf.
        /// </summary>
        public Image ConvertHtmlToImageObject(string html, string baseUrl)
        {
            return PlainHtml.ToImage(html, HtmlViewerWidth, HtmlViewerHeight);
        }
    }
}
