/*
 * Turns an HTML page into a MIME multipart (MHT) document in which images and style sources travel
 * as separate parts. Two regex passes rewrite those references to "cid:" plus a hash of the URL,
 * and each pass records what it rewrites in the shared urls list. The loop then reads that list
 * and appends one resource block per recorded URL after the root HTML part. Both passes must
 * therefore finish before the loop runs. The finished text goes through
 * HtmlToolkit.AppendBlockNetworkActivityFlag before it is returned.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections;
using System.IO;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc
{
	internal class Mht
	{
		/// <summary>
		/// URLs recorded by ChangeAllImageURLs and RecoverCss, in the order found; ConvertHTMLtoMHT
		/// turns each into a resource block.
		/// </summary>
		private readonly ArrayList urls = new ArrayList();
		private ResourceLoader loader;

		public ResourceLoader Loader
		{
			set { loader = value; }
			get { return loader; }
		}

		public string ConvertHTMLtoMHT(string html)
		{
			if (html == null)
				throw new ArgumentNullException("html");

			// When no loader was assigned, a default one with no proxy is created and kept for
			// later calls.
			if (loader == null)
				loader = new ResourceLoader();

			// The MhtBuilder constructor has already written the MIME headers, so the root HTML
			// part follows them directly.
			MhtBuilder builder = new MhtBuilder(loader);
			// Localhost image URLs are adjusted first, then image sources are rewritten, then
			// style sources; the last two steps fill urls.
			string htmlWithAdjustedUrls = RecoverCss(ChangeAllImageURLs(Utility.FixImgTagUrlsForLocalhost(html)));
			builder.AppendRootHtml(htmlWithAdjustedUrls);
			
			foreach (string url in urls)
			{
				// The type is the text after the last dot, upper-cased, so "a.png" gives "PNG". For a
				// base64 data URL it is the image subtype, so "data:image/png;base64,..." gives "PNG".
				// Otherwise, if there is no dot, typeIndex is -1 and the whole URL is used.
				int typeIndex = url.LastIndexOf('.');
				string type = IsBase64Image(url)
					? url.Substring(11, url.IndexOf(';') - 11).ToUpper()
					: url.Substring(typeIndex + 1, url.Length - typeIndex - 1).ToUpper();

				builder.AppendResourceBlock(url, type);
			}

			return HtmlToolkit.AppendBlockNetworkActivityFlag(builder.ToString());
		}

		public string ConvertHTMLtoMHT(TextReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			string html = reader.ReadToEnd();
			reader.Close();

			return ConvertHTMLtoMHT(html);
		}

		public void ConvertHTMLtoMHT(string html, TextWriter writer)
		{
			if (html == null)
				throw new ArgumentNullException("html");
			if (writer == null)
				throw new ArgumentNullException("writer");

			writer.Write(html);
			writer.Close();
		}

		public void ConvertHTMLtoMHT(TextReader reader, TextWriter writer)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");
			if (writer == null)
				throw new ArgumentNullException("writer");

			ConvertHTMLtoMHT(ConvertHTMLtoMHT(reader), writer);
		}

		private string ChangeAllImageURLs(string html)
		{
			if (html == null)
				throw new ArgumentNullException("html");

			// The url group runs from just after the opening quote of src up to the first quote,
			// bar or parenthesis character.
			string pattern = "(?<first><img[^<]*(src=('|\")))(?<url>[^(\"|')]*)(?<last>('|\")[^<]*)";

			return StringToolkit.GetRegex(pattern, RegexOptions.Multiline | RegexOptions.IgnoreCase, false).Replace(html, match =>
			{
				string url = match.Groups["url"].Value;

				// Only base64 data URLs are recorded, so only they get a resource block; any other
				// URL is logged and written back with the cid: prefix in front of it.
				if (!IsBase64Image(url))
				{
					Log.WriteError("Error: Image was not embedded before exporting to XLS: " + url, null);
				}
				else
				{
					urls.Add(url);
					// MhtBuilder derives each Content-ID with the same GetLiteralHash call on the
					// same URL, so this cid reference names the matching part.
					url = HashingToolkit.GetLiteralHash(url);
				}

				return string.Format("{0}cid:{1}{2}", match.Groups["first"].Value, url, match.Groups["last"].Value);
			});
		}

		private static bool IsBase64Image(string res)
		{
			return !string.IsNullOrEmpty(res) && res.StartsWith("data:image/") && res.Contains(";base64,");
		}

		private string RecoverCss(string HTML)
		{
			if (HTML == null)
				throw new ArgumentNullException("HTML");

			return StringToolkit.GetRegex("(<style[^>]*)src=['\"](.*?)['\"](.*?>)",RegexOptions.Multiline| RegexOptions.IgnoreCase, false).Replace(HTML, match =>
			{
				string url = match.Groups[2].Value;
				// Everything after the first '?' is appended to the response server address. For
				// example, "x?a.css" becomes ResponseServerWithDelimiter + "a.css"; with no '?',
				// IndexOf gives -1 and the whole value is kept.
				url=AdHocSettings.ResponseServerWithDelimiter + url.Substring(url.IndexOf('?') + 1);
				urls.Add(url);
				return match.Groups[1].Value + "src='cid:" + HashingToolkit.GetLiteralHash(url) + "' " + match.Groups[3].Value;
			});
		}
	}
}
