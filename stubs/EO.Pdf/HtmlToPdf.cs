// Stands in for EO.Pdf (HtmlToPdf, HtmlToPdfOptions, PdfDocument, Runtime; not served): a plain
// converter that lays the text of the HTML (tables as rows of cells) into PDF pages of the given
// size and output area, with the header and footer text, and draws the images given as base64 data
// URIs where they stand; no CSS, no other images, no scripts.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;

namespace EO.Pdf
{
    /// <summary>
    /// Converts HTML to PDF with iTextSharp. Each ConvertHtml call appends the HTML and a copy of
    /// the calling thread's current options to the document as a part, then renders every part so
    /// far to learn where the text ends; Save renders all parts again. Lines are cut from the
    /// markup by regular expressions, and base64 data-URI images become PDF images.
    /// </summary>
    public static class Runtime
    {
        private static readonly List<string> licenses = new List<string>();

        public static void AddLicense(string license)
        {
            // The key is only kept; in EO.Pdf a license removes the evaluation notice, while here
            // no output depends on it.
            licenses.Add(license);
        }
    }

    public class HtmlToPdfOptions
    {
        public HtmlToPdfOptions()
        {
            PageSize = new SizeF(8.5f, 11f);
            OutputArea = new RectangleF(1f, 1f, 6.5f, 9f);
        }

        /// <summary>Page size in inches.</summary>
        public SizeF PageSize { get; set; }
        /// <summary>Area of the page the body goes to, in inches.</summary>
        public RectangleF OutputArea { get; set; }
        public string HeaderHtmlFormat { get; set; }
        public string FooterHtmlFormat { get; set; }
        public float HeaderHtmlPosition { get; set; }
        public float FooterHtmlPosition { get; set; }
        public bool NoScript { get; set; }
        public int MinLoadWaitTime { get; set; }
        public int MaxLoadWaitTime { get; set; }
        public bool RepeatTableHeaderAndFooter { get; set; }

        internal HtmlToPdfOptions Clone()
        {
            return (HtmlToPdfOptions)MemberwiseClone();
        }
    }

    public static class HtmlToPdf
    {
        [ThreadStatic]
        private static HtmlToPdfOptions options;

        public static HtmlToPdfOptions Options
        {
            get { return options ?? (options = new HtmlToPdfOptions()); }
        }

        public static HtmlToPdfResult ConvertHtml(string html, PdfDocument doc)
        {
            doc.Parts.Add(new PdfDocument.Part { Html = html ?? "", Options = Options.Clone() });
            float last;
            doc.Render(out last);
            var dom = new HtmlAgilityPack.HtmlDocument();
            dom.LoadHtml(html ?? "");
            return new HtmlToPdfResult(last, new HtmlDocument(dom));
        }
    }

    public class HtmlToPdfResult
    {
        internal HtmlToPdfResult(float lastPosition, HtmlDocument htmlDocument)
        {
            LastPosition = lastPosition;
            HtmlDocument = htmlDocument;
        }

        /// <summary>Where the content ends on the last page, in inches from the top of the output area.</summary>
        public float LastPosition { get; private set; }
        public HtmlDocument HtmlDocument { get; private set; }
    }

    public class HtmlDocument
    {
        private readonly HtmlAgilityPack.HtmlDocument dom;

        internal HtmlDocument(HtmlAgilityPack.HtmlDocument dom)
        {
            this.dom = dom;
        }

        public HtmlElement[] GetElementsByClassName(string className)
        {
            var found = new List<HtmlElement>();
            foreach (var node in dom.DocumentNode.Descendants())
                if (Array.IndexOf(node.GetAttributeValue("class", "").Split(' '), className) >= 0)
                    found.Add(new HtmlElement(node));
            return found.ToArray();
        }
    }

    public class HtmlElement
    {
        private readonly HtmlAgilityPack.HtmlNode node;

        internal HtmlElement(HtmlAgilityPack.HtmlNode node)
        {
            this.node = node;
        }

        public string InnerText
        {
            get { return HttpUtility.HtmlDecode(node.InnerText); }
        }

        public HtmlElement[] ChildElements
        {
            get
            {
                var list = new List<HtmlElement>();
                foreach (var child in node.ChildNodes)
                    if (child.NodeType == HtmlAgilityPack.HtmlNodeType.Element)
                        list.Add(new HtmlElement(child));
                return list.ToArray();
            }
        }

        public PdfBookmark CreateBookmark(string text)
        {
            return new PdfBookmark(text);
        }
    }

    public class PdfBookmark
    {
        public PdfBookmark(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    public class PdfBookmarkCollection : List<PdfBookmark>
    {
    }

    public class PdfDocument
    {
        internal class Part
        {
            internal string Html;
            internal HtmlToPdfOptions Options;
        }

        internal readonly List<Part> Parts = new List<Part>();

        public PdfDocument()
        {
            Bookmarks = new PdfBookmarkCollection();
        }

        public PdfBookmarkCollection Bookmarks { get; private set; }

        public void Save(Stream stream)
        {
            float last;
            var data = Render(out last);
            stream.Write(data, 0, data.Length);
        }

        internal byte[] Render(out float lastPosition)
        {
            lastPosition = 0;
            using (var ms = new MemoryStream())
            {
                var first = Parts.Count > 0 ? Parts[0].Options : HtmlToPdf.Options;
                var doc = new iTextSharp.text.Document(PageRect(first));
                var writer = iTextSharp.text.pdf.PdfWriter.GetInstance(doc, ms);
                var font = iTextSharp.text.FontFactory.GetFont(iTextSharp.text.FontFactory.HELVETICA, 9);
                SetArea(doc, first);
                doc.Open();
                int added = 0;
                foreach (var bookmark in Bookmarks)
                    added += doc.Add(new iTextSharp.text.Paragraph(bookmark.Text, font)) ? 1 : 0;
                foreach (var part in Parts)
                {
                    var o = part.Options;
                    doc.SetPageSize(PageRect(o));
                    SetArea(doc, o);
                    // Header and footer lines are added once per part, before and after its body,
                    // with HeaderHtmlPosition and FooterHtmlPosition unread; EO.Pdf repeats them
                    // on every page at those positions.
                    foreach (var line in Lines(o.HeaderHtmlFormat))
                        added += doc.Add(Element(doc, line, writer.PageNumber, font)) ? 1 : 0;
                    foreach (var line in Lines(part.Html))
                        added += doc.Add(Element(doc, line, writer.PageNumber, font)) ? 1 : 0;
                    foreach (var line in Lines(o.FooterHtmlFormat))
                        added += doc.Add(Element(doc, line, writer.PageNumber, font)) ? 1 : 0;
                    lastPosition = added == 0 ? 0 : (o.PageSize.Height * 72f - o.OutputArea.Top * 72f - writer.GetVerticalPosition(false)) / 72f;
                }
                if (added == 0)
                    doc.Add(new iTextSharp.text.Paragraph(" ", font));
                doc.Close();
                return ms.ToArray();
            }
        }

        private static iTextSharp.text.Rectangle PageRect(HtmlToPdfOptions o)
        {
            return new iTextSharp.text.Rectangle(o.PageSize.Width * 72f, o.PageSize.Height * 72f);
        }

        private static void SetArea(iTextSharp.text.Document doc, HtmlToPdfOptions o)
        {
            var a = o.OutputArea;
            doc.SetMargins(a.Left * 72f, Math.Max(0, (o.PageSize.Width - a.Right) * 72f), a.Top * 72f, Math.Max(0, (o.PageSize.Height - a.Bottom) * 72f));
        }

        /// <summary>
        /// A line of text as a paragraph; an image's data URI (a line of its own) as the image,
        /// narrowed to the output area when it is wider.
        /// </summary>
        private static iTextSharp.text.IElement Element(iTextSharp.text.Document doc, string line, int page, iTextSharp.text.Font font)
        {
            var data = Regex.Match(line, @"^data:image/[^;,]*;base64,(.*)$");
            if (!data.Success)
                return new iTextSharp.text.Paragraph(PageVars(line, page), font);
            var image = iTextSharp.text.Image.GetInstance(Convert.FromBase64String(data.Groups[1].Value));
            float width = doc.PageSize.Width - doc.LeftMargin - doc.RightMargin;
            if (image.Width > width)
                image.ScaleToFit(width, image.Height * width / image.Width);
            return image;
        }

        private static string PageVars(string line, int page)
        {
            // {total_pages} gets the page that is current when the line is added, not the page
            // count that EO.Pdf puts there.
            return line.Replace("{page_number}", page.ToString()).Replace("{total_pages}", page.ToString());
        }

        private static IEnumerable<string> Lines(string html)
        {
            if (string.IsNullOrEmpty(html))
                yield break;
            var text = Regex.Replace(html, @"<(script|style|head)\b.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<img\b[^>]*?\bsrc\s*=\s*['""](data:image/[^'""]*)['""][^>]*>", "\n$1\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<br\s*/?>|</(p|div|tr|h[1-6]|li|table)\s*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"</t[dh]\s*>", " ", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", "");
            foreach (var line in HttpUtility.HtmlDecode(text).Split('\n'))
            {
                var l = Regex.Replace(line.Replace("\r", ""), @"[ \t\u00a0]+", " ").Trim();
                if (l.Length > 0)
                    yield return l;
            }
        }
    }
}
