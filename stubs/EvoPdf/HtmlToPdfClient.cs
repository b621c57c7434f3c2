// Stands in for the EvoPdf cloud client (EvoHtmlToPdfClient.dll, namespace EvoPdf.HtmlToPdfClient,
// not served). The conversion service it would call can't be had: the conversion runs here, through
// the same plain renderer as EvoPdf's local converter; the server address is kept but never called.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace EvoPdf.HtmlToPdfClient
{
    public class PdfPageSize
    {
        public static readonly PdfPageSize A0 = new PdfPageSize(EvoPdf.PdfPageSize.A0);
        public static readonly PdfPageSize A1 = new PdfPageSize(EvoPdf.PdfPageSize.A1);
        public static readonly PdfPageSize A2 = new PdfPageSize(EvoPdf.PdfPageSize.A2);
        public static readonly PdfPageSize A3 = new PdfPageSize(EvoPdf.PdfPageSize.A3);
        public static readonly PdfPageSize A4 = new PdfPageSize(EvoPdf.PdfPageSize.A4);
        public static readonly PdfPageSize A5 = new PdfPageSize(EvoPdf.PdfPageSize.A5);
        public static readonly PdfPageSize A6 = new PdfPageSize(EvoPdf.PdfPageSize.A6);
        public static readonly PdfPageSize A7 = new PdfPageSize(EvoPdf.PdfPageSize.A7);
        public static readonly PdfPageSize A8 = new PdfPageSize(EvoPdf.PdfPageSize.A8);
        public static readonly PdfPageSize A9 = new PdfPageSize(EvoPdf.PdfPageSize.A9);
        public static readonly PdfPageSize A10 = new PdfPageSize(EvoPdf.PdfPageSize.A10);
        public static readonly PdfPageSize B0 = new PdfPageSize(EvoPdf.PdfPageSize.B0);
        public static readonly PdfPageSize B1 = new PdfPageSize(EvoPdf.PdfPageSize.B1);
        public static readonly PdfPageSize B2 = new PdfPageSize(EvoPdf.PdfPageSize.B2);
        public static readonly PdfPageSize B3 = new PdfPageSize(EvoPdf.PdfPageSize.B3);
        public static readonly PdfPageSize B4 = new PdfPageSize(EvoPdf.PdfPageSize.B4);
        public static readonly PdfPageSize B5 = new PdfPageSize(EvoPdf.PdfPageSize.B5);
        public static readonly PdfPageSize ArchA = new PdfPageSize(EvoPdf.PdfPageSize.ArchA);
        public static readonly PdfPageSize ArchB = new PdfPageSize(EvoPdf.PdfPageSize.ArchB);
        public static readonly PdfPageSize ArchC = new PdfPageSize(EvoPdf.PdfPageSize.ArchC);
        public static readonly PdfPageSize ArchD = new PdfPageSize(EvoPdf.PdfPageSize.ArchD);
        public static readonly PdfPageSize ArchE = new PdfPageSize(EvoPdf.PdfPageSize.ArchE);
        public static readonly PdfPageSize Flsa = new PdfPageSize(EvoPdf.PdfPageSize.Flsa);
        public static readonly PdfPageSize HalfLetter = new PdfPageSize(EvoPdf.PdfPageSize.HalfLetter);
        public static readonly PdfPageSize Ledger = new PdfPageSize(EvoPdf.PdfPageSize.Ledger);
        public static readonly PdfPageSize Legal = new PdfPageSize(EvoPdf.PdfPageSize.Legal);
        public static readonly PdfPageSize Letter = new PdfPageSize(EvoPdf.PdfPageSize.Letter);
        public static readonly PdfPageSize Letter11x17 = new PdfPageSize(EvoPdf.PdfPageSize.Letter11x17);
        public static readonly PdfPageSize Note = new PdfPageSize(EvoPdf.PdfPageSize.Note);

        internal readonly EvoPdf.PdfPageSize Size;

        private PdfPageSize(EvoPdf.PdfPageSize size)
        {
            Size = size;
        }

        public float Width { get { return Size.Width; } }
        public float Height { get { return Size.Height; } }
    }

    public enum PdfPageOrientation { Portrait, Landscape }

    public enum ImageType { Png, Jpeg, Bmp }

    public class HtmlToPdfVariableElement : EvoPdf.HtmlToPdfVariableElement
    {
        public HtmlToPdfVariableElement(string htmlString, string baseUrl) : base(htmlString, baseUrl) { }
    }

    public class PdfDocumentOptions
    {
        internal readonly EvoPdf.PdfDocumentOptions Inner = new EvoPdf.PdfDocumentOptions();
        private PdfPageSize pdfPageSize = PdfPageSize.A4;

        public PdfPageSize PdfPageSize
        {
            get { return pdfPageSize; }
            set { pdfPageSize = value; Inner.PdfPageSize = value == null ? null : value.Size; }
        }

        public PdfPageOrientation PdfPageOrientation
        {
            get { return (PdfPageOrientation)Inner.PdfPageOrientation; }
            set { Inner.PdfPageOrientation = (EvoPdf.PdfPageOrientation)value; }
        }

        public bool AvoidImageBreak { get { return Inner.AvoidImageBreak; } set { Inner.AvoidImageBreak = value; } }
        public bool AvoidTextBreak { get { return Inner.AvoidTextBreak; } set { Inner.AvoidTextBreak = value; } }
        public float TopMargin { get { return Inner.TopMargin; } set { Inner.TopMargin = value; } }
        public float BottomMargin { get { return Inner.BottomMargin; } set { Inner.BottomMargin = value; } }
        public float LeftMargin { get { return Inner.LeftMargin; } set { Inner.LeftMargin = value; } }
        public float RightMargin { get { return Inner.RightMargin; } set { Inner.RightMargin = value; } }
        public string[] AvoidHtmlElementsBreakSelectors { get { return Inner.AvoidHtmlElementsBreakSelectors; } set { Inner.AvoidHtmlElementsBreakSelectors = value; } }
        public bool ShowHeader { get { return Inner.ShowHeader; } set { Inner.ShowHeader = value; } }
        public bool ShowFooter { get { return Inner.ShowFooter; } set { Inner.ShowFooter = value; } }
    }

    public class HtmlToPdfConverter
    {
        private readonly EvoPdf.HtmlToPdfConverter local = new EvoPdf.HtmlToPdfConverter();

        [CLSCompliant(false)]
        public HtmlToPdfConverter(string serverIP, uint port)
        {
            ServerIP = serverIP;
            Port = port;
            PdfDocumentOptions = new PdfDocumentOptions();
        }

        public string ServerIP { get; private set; }
        [CLSCompliant(false)]
        public uint Port { get; private set; }
        public string ServicePassword { get; set; }
        public string LicenseKey { get; set; }
        public PdfDocumentOptions PdfDocumentOptions { get; private set; }
        public EvoPdf.PdfHeaderOptions PdfHeaderOptions { get { return local.PdfHeaderOptions; } }
        public EvoPdf.PdfFooterOptions PdfFooterOptions { get { return local.PdfFooterOptions; } }

        /// <summary>
        /// Only the page size, orientation, margins and header and footer flags reach the local
        /// converter. AvoidImageBreak, AvoidTextBreak and AvoidHtmlElementsBreakSelectors are
        /// stored but have no effect in this stub. The EvoPdf client passes these options on to the
        /// conversion.
        /// </summary>
        public byte[] ConvertHtml(string html, string baseUrl)
        {
            var o = local.PdfDocumentOptions;
            var i = PdfDocumentOptions.Inner;
            o.PdfPageSize = i.PdfPageSize;
            o.PdfPageOrientation = i.PdfPageOrientation;
            o.TopMargin = i.TopMargin;
            o.BottomMargin = i.BottomMargin;
            o.LeftMargin = i.LeftMargin;
            o.RightMargin = i.RightMargin;
            o.ShowHeader = i.ShowHeader;
            o.ShowFooter = i.ShowFooter;
            return local.ConvertHtml(html, baseUrl);
        }
    }

    public class HtmlToImageConverter
    {
        [CLSCompliant(false)]
        public HtmlToImageConverter(string serverIP, uint port)
        {
            ServerIP = serverIP;
            Port = port;
            HtmlViewerWidth = 1024;
        }

        public string ServerIP { get; private set; }
        [CLSCompliant(false)]
        public uint Port { get; private set; }
        public string ServicePassword { get; set; }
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
        /// baseUrl, ClipHtmlView, the delays, the timeout and the rendering switches are ignored in
        /// this stub, and only the width and height are used. EvoPdf resolves relative URLs against
        /// baseUrl and honours these settings.
        /// </summary>
        public byte[] ConvertHtml(string html, string baseUrl, ImageType imageType)
        {
            return PlainHtml.ToImageBytes(html, HtmlViewerWidth, HtmlViewerHeight,
                imageType == ImageType.Jpeg ? ImageFormat.Jpeg : imageType == ImageType.Bmp ? ImageFormat.Bmp : ImageFormat.Png);
        }
    }
}
