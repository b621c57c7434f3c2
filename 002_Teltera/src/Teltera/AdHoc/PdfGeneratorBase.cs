/*
 * Supplies shared PDF export helpers for report output generators: a temp folder created on first
 * use, output file naming, and HTML preparation. ChangeAllImages rewrites each img src in an HTML
 * fragment to an inline base64 data URI. Where a tag lacks a height or width, it fills the missing
 * value from the fetched image and scales it to match the other dimension when one is given.
 * ProcessHeadersAndFooters runs that inlining and then substitutes the date and time tokens with
 * the offset timestamp. Derived generators use WriteStringToFile and DeleteFileIfExists to stage
 * temporary files for an external renderer.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.Configuration;
using System.Web.Caching;

using Teltera.AdHoc.Toolkits;
using Teltera.AdHoc;

namespace Teltera.AdHoc
{
    [Serializable]
    public class PdfGeneratorBase : ReportOutputGenerator
    {
        /// <summary>
        /// Cached path of the pdf temp folder; it stays empty until TempDirectory is first read.
        /// </summary>
        private string _tempFolder;

        public override string FileExtension
        {
            get { return "pdf"; }
        }

        protected static DateTime CurrentDate
        {
            // UTC shifted by the configured hour offset, so stamps follow the report time zone
            // rather than the server clock; for example, an offset of -5 turns 14:00 UTC into
            // 09:00.
            get { return DateTime.UtcNow.AddHours(AdHocSettings.ReportTimeStampTimeZoneOffset);}
        }

        protected string TempDirectory
        {
            get
            {
                // Resolved once per instance, and the folder is created on first access so callers
                // can write into it straight away.
                if (string.IsNullOrEmpty(_tempFolder))
                {
                    // The trailing backslash keeps the returned path ending in a separator.
                    _tempFolder = Path.Combine(Utility.WebSiteTemporaryFolder(true), @"pdf\");

                    if (!Directory.Exists(_tempFolder))
                    {
                        Directory.CreateDirectory(_tempFolder);
                    }
                }

                return _tempFolder; //added backslash
            }
        }

        public virtual string GetOutputFileName(ReportSet reportSet)
        {
            var rName = reportSet.ReportNameSafe;
            // Falls back to "Report" when the safe name is null or empty, giving "Report.pdf".
            var fileExt = (string.IsNullOrEmpty(rName)
                ? "Report" : rName);
            return string.Format("{0}.{1}", fileExt, FileExtension);
        }

        protected Image getImage(string url)
        {
            Uri uri;
            // Only absolute http or https URLs are fetched; relative paths, file URIs and
            // malformed strings return null, and the caller then adds no dimensions to the tag.
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri)
                || (uri.Scheme != Uri.UriSchemeHttp
                && uri.Scheme != Uri.UriSchemeHttps))
            {
                return null;
            }

            var request = WebRequest.Create(url);
            var response = request.GetResponse();
            return Image.FromStream(response.GetResponseStream());
        }

        protected string ChangeAllImages(string html)
        {
            var resourceLoader = new ResourceLoader();
            // Group first runs from <img up to and including the quote that opens src, url is the
            // address, and last is the closing quote plus the rest of the tag up to the next '<'.
            var imgExp = StringToolkit.GetRegex("(?<first><img[^<]*(src=('|\")))(?<url>[^(\"|')]*)(?<last>('|\")[^<]*)", RegexOptions.IgnoreCase, false);

            // These two pull the numeric width and height attribute values used for proportional
            // scaling below.
            var imgWidthExp = StringToolkit.GetRegex("(?:<img[^<]*(width=('|\")))(?<value>[^(\"|')]*)(?:('|\")[^<]*)", RegexOptions.IgnoreCase, false);
            var imgHieghtExp = StringToolkit.GetRegex("(?:<img[^<]*(height=('|\")))(?<value>[^(\"|')]*)(?:('|\")[^<]*)", RegexOptions.IgnoreCase, false);

            var htmlWithInternalImg = imgExp.Replace(html, match => {
                    var src = match.Groups["url"].Value;
                    var indx = src.LastIndexOf('.');
                    // The text after the last dot, lowercased, becomes the MIME subtype; if there
                    // is no dot, the whole src is used.
                    var extension = src.Substring(indx + 1, src.Length - indx - 1).ToLower();

                    var imgContent = resourceLoader.Load(src, true);
                    if (imgContent == null && !src.StartsWith("http://") && !src.StartsWith("https://"))
                    {
                        src = string.Format("{0}://{1}{2}",
                            HttpContext.Current.Request.Url.Scheme,
                            HttpContext.Current.Request.Url.Authority,
                            (src.StartsWith("/") ? "" : "/") + src);
                        
                        imgContent = resourceLoader.Load(src, true);
                    }

                    var sb = new StringBuilder();
                    var first = match.Groups["first"].Value;
                    var last = match.Groups["last"].Value;

                    // These are plain substring checks on the whole match, so the words height or
                    // width appearing anywhere in the tag, such as in a style or alt, count as
                    // present.
                    bool containsHeight = match.Value.Contains("height");
                    bool containsWidth = match.Value.Contains("width");

                    if (containsHeight && containsWidth)
                    {
                        sb.Append(first);
                    }
                    else
                    {
                        var img = getImage(src);
                        if (img != null)
                        {
                            // Position just past "img" in "<img", where the computed attributes
                            // are inserted before the rest of the original prefix.
                            var firstPart = first.IndexOf("img", System.StringComparison.Ordinal) + 3;

                            sb.Append(first.Substring(0, firstPart));

                            if (!containsHeight)
                            {
                                var newHeight = img.Height;
                                if (containsWidth)
                                {
                                    int tmpWidth;
                                    if (int.TryParse(imgWidthExp.Match(match.Value).Groups["value"].Value, out tmpWidth))
                                    {
                                        // Keeps the aspect ratio: a 400x200 image with width="100"
                                        // gets height 200*100/400 = 50, with integer division
                                        // truncating.
                                        newHeight = newHeight * tmpWidth / img.Width;
                                    }
                                }

                                sb.AppendFormat(" height=\"{0}\" ", newHeight);
                            }
                            if (!containsWidth)
                            {
                                var newWidth = img.Width;

                                if (containsHeight)
                                {
                                    int tmpHeight;
                                    if (int.TryParse(imgHieghtExp.Match(match.Value).Groups["value"].Value, out tmpHeight))
                                    {
                                        // Mirrors the height case: a 400x200 image with
                                        // height="50" gets width 400*50/200 = 100.
                                        newWidth = newWidth*tmpHeight/img.Height;
                                    }
                                }

                                sb.AppendFormat(" width=\"{0}\" ", newWidth);
                            }

                            sb.Append(first.Substring(firstPart));
                        }
                        else
                        {
                            sb.Append(first);
                        }
                    }
                    // The original address is dropped; the src value becomes a data URI whose
                    // payload is whatever the loader returned.
                    sb.Append("data:image/").Append(extension).Append(";base64,").Append(imgContent);
                    sb.Append(last);
                    
                    return sb.ToString();
                }
            );

            return htmlWithInternalImg;
        }

        protected string ProcessHeadersAndFooters(string item)
        {
            item = ChangeAllImages(item);
            // Only the two capitalisations shown are replaced for each token, and other casings
            // stay as typed; page number tokens are left for the renderer.
            return item
                .Replace("[Date]", CurrentDate.ToString(AdHocSettings.Culture.DateTimeFormat.ShortDatePattern))
                .Replace("[date]", CurrentDate.ToString(AdHocSettings.Culture.DateTimeFormat.ShortDatePattern))
                .Replace("[Time]", CurrentDate.ToString(AdHocSettings.Culture.DateTimeFormat.ShortTimePattern))
                .Replace("[time]", CurrentDate.ToString(AdHocSettings.Culture.DateTimeFormat.ShortTimePattern));
        }


        protected void WriteStringToFile(String str, String fileName)
        {
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            // StreamWriter over a stream writes with its default UTF-8 encoding.
            using (FileStream fs = System.IO.File.Create(fileName))
            {
                using (var s = new StreamWriter(fs))
                {
                    s.Write(str);
                    s.Close();
                }

                fs.Close();
            }
        }

        /// <summary>
        /// Builds the encapsulated report HTML, applies page-break processing, and only then
        /// appends the network activity flag, so the flag follows all content.
        /// </summary>
        protected string PrepareReportSetHtml(ReportSet reportSet, bool forHtml2Pdf, bool embedScripts)
        {
            string html = Utility.PrepareEncapsulatedReportHtml(
                reportSet, forHtml2Pdf, embedScripts
            );
            html = PdfToolkit.ProcessHtmlPageBreaks(reportSet, html);
            // append network activity flag for report, once it's completely loaded
            html = HtmlToolkit.AppendBlockNetworkActivityFlag(html);

            return html;
        }

        protected void DeleteFileIfExists(string filePath)
        {
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }
    }
}
