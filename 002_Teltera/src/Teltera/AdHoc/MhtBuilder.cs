using System;
using System.Text;

namespace Teltera.AdHoc
{
	/// <summary>
	/// Builds an MHT document as text: the MIME header, one part per block, then the closing
	/// delimiter added by ToString.
	/// </summary>
	class MhtBuilder
	{
		private readonly StringBuilder builder;
		/// <summary>
		/// The value must start with two dashes. The header declares it without them, and each part
		/// line and the closing line use it as is.
		/// </summary>
		private string boundary = "--boundary-example";
		private string header;

		/// <summary>
		/// The symbol '-' followed after "boundary" is escape sequence and denotes 
		/// the start of a data block for a particulal resource (e.g. HTML, JPEG, etc).
		/// </summary>
		public string Boundary
		{
			get { return boundary; }
			set { boundary = value; }
		}

		public string Header
		{
			get { return header; }
			set { header = value; }
		}

		private ResourceLoader loader;

		public ResourceLoader Loader
		{
			get { return loader; }
			set { loader = value; }
		}
		/// <summary>
		/// Initializes the object and dependent fields.
		/// </summary>
		public MhtBuilder(ResourceLoader loader)
		{
			if (loader == null)
				throw new ArgumentNullException("loader");

			this.builder = new StringBuilder();
			this.loader = loader;

			AppendLine("From: nobody");
			AppendLine("To: nobody");
			AppendLine("Subject: any subject");
			AppendLine("MIME-Version: 1.0");
			AppendLine("Content-Type: multipart/related; boundary=\"" + this.boundary.Substring(2) + "\";type=\"text/html\"");
			AppendLine();

			// This snapshot holds only the MIME header, taken before any part is appended.
			this.header = builder.ToString();
		}

		/// <summary>
		/// Inserts new block for a resource in the MHT document.
		/// </summary>
		public void AppendResourceBlock(string url, string type)
		{
			if (builder == null)
				return;
			if (string.IsNullOrEmpty(url))
				throw new ArgumentNullException("url");
			if (type == null)
				throw new ArgumentNullException("type");

			AppendLine(boundary);
			// Uses the hash of the URL so it matches the "cid:" reference that Mht writes into the
			// HTML.
			AppendLine("Content-ID: " + Toolkits.HashingToolkit.GetLiteralHash(url));
			AppendLine("Content-Type: " + Utility.GetMIMEType(type));
			AppendLine("Content-Transfer-Encoding: BASE64");
			AppendLine();
			// A data URL carries its own base64 body; any other URL is downloaded by the loader.
			builder.Append(url.Contains(";base64,") ? GetBase64DataPart(url) : loader.Load(url));
			AppendLine();
		}

		/// <summary>
		/// Inserts the block that keeps the whole HTML document
		/// </summary>
		public void AppendRootHtml(string HTML)
		{
			if (HTML == null)
				throw new ArgumentNullException("HTML");

			AppendLine(boundary);
			AppendLine("Content-Type: text/html; charset=\"utf-8\"");
			AppendLine();
			builder.Append(HTML);
			AppendLine();
		}

		/// <summary>
		/// Every call appends another closing delimiter, so call it once, after all parts are
		/// added.
		/// </summary>
		public override string ToString()
		{
			AppendLine();
			AppendLine(boundary + "--");

			return builder.ToString();
		}

		/// <summary>
		/// Extracts base64 block from data declared as "[&lt;prefix&gt;;data:image/png;base64,&lt;base64 data string&gt;]"
		/// </summary>
		private static string GetBase64DataPart(string imageDataUrl)
		{
			// 8 is the length of ";base64,". Everything after the marker is returned as the part
			// body.
			return imageDataUrl.Substring(imageDataUrl.IndexOf(";base64,") + 8);
		}

		private void AppendLine()
		{
			builder.Append(Environment.NewLine);
		}

		private void AppendLine(string data)
		{
			builder.Append(data + Environment.NewLine);
		}
	}
}
