// Stands in for EvoPdf's HTML rendering engine (not served): a plain renderer that lays out the
// text of the HTML (tables as tab separated rows) into PDF pages or a picture; no CSS, no images.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;

namespace EvoPdf
{
    internal static class PlainHtml
    {
        internal static string[] ToLines(string html)
        {
            if (string.IsNullOrEmpty(html))
                return new string[0];
            var text = Regex.Replace(html, @"<(script|style|head)\b.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<br\s*/?>|</(p|div|tr|h[1-6]|li|table)\s*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"</t[dh]\s*>", "\t", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", "");
            var lines = new List<string>();
            foreach (var line in HttpUtility.HtmlDecode(text).Split('\n'))
            {
                var l = Regex.Replace(line.Replace("\r", ""), @"[ \u00a0]+", " ").Trim(' ', '\t');
                if (l.Length > 0)
                    lines.Add(l);
            }
            return lines.ToArray();
        }

        /// <summary>Writes header lines, body lines and footer lines as paragraphs; &amp;p; / &amp;P; become page numbers in header and footer.</summary>
        internal static byte[] ToPdf(string html, float width, float height, float left, float right, float top, float bottom, IList<string> headers, IList<string> footers, out RectangleF lastPage)
        {
            using (var ms = new MemoryStream())
            {
                var doc = new iTextSharp.text.Document(new iTextSharp.text.Rectangle(width, height), left, right, top, bottom);
                var writer = iTextSharp.text.pdf.PdfWriter.GetInstance(doc, ms);
                var font = iTextSharp.text.FontFactory.GetFont(iTextSharp.text.FontFactory.HELVETICA, 9);
                doc.Open();
                int added = 0;
                // Both &p; and &P; become 1 in header lines. In footer lines both become the page
                // on which the body ended. In EvoPdf, &p; is each page's own number and &P; is the
                // total page count.
                foreach (var h in headers)
                    foreach (var line in ToLines(h))
                        added += doc.Add(new iTextSharp.text.Paragraph(line.Replace("&p;", "1").Replace("&P;", "1"), font)) ? 1 : 0;
                foreach (var line in ToLines(html))
                    added += doc.Add(new iTextSharp.text.Paragraph(line.Replace('\t', ' '), font)) ? 1 : 0;
                if (added == 0)
                    doc.Add(new iTextSharp.text.Paragraph(" ", font));
                int pages = writer.PageNumber;
                foreach (var f in footers)
                    foreach (var line in ToLines(f))
                        doc.Add(new iTextSharp.text.Paragraph(line.Replace("&p;", pages.ToString()).Replace("&P;", pages.ToString()), font));
                float used = height - top - writer.GetVerticalPosition(false);
                lastPage = new RectangleF(left, top, width - left - right, Math.Max(0, used));
                doc.Close();
                return ms.ToArray();
            }
        }

        internal static Bitmap ToImage(string html, int width, int height)
        {
            var lines = ToLines(html);
            if (width <= 0)
                width = 1024;
            using (var font = new Font(FontFamily.GenericSansSerif, 9f))
            {
                int lineHeight = (int)Math.Ceiling(font.GetHeight()) + 2;
                if (height <= 0)
                    height = Math.Max(1, lines.Length * lineHeight + 8);
                var bitmap = new Bitmap(width, height);
                using (var g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.White);
                    for (int i = 0; i < lines.Length; i++)
                        g.DrawString(lines[i].Replace('\t', ' '), font, Brushes.Black, 4, 4 + i * lineHeight);
                }
                return bitmap;
            }
        }

        internal static byte[] ToImageBytes(string html, int width, int height, ImageFormat format)
        {
            using (var bitmap = ToImage(html, width, height))
            using (var ms = new MemoryStream())
            {
                bitmap.Save(ms, format);
                return ms.ToArray();
            }
        }
    }
}
