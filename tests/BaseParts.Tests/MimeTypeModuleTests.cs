using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Xml;
using Aras.Vault.Core;
using Xunit;

namespace BaseParts.Tests
{
	// 032 MimeTypeModule: over HTTP in /Vault with its web.config, and its header rules.
	public class MimeTypeModuleTests
	{
		[Fact]
		public void VaultResponsesGetTheHeadersOfTheirType()
		{
			HttpResponseMessage response = Web.Get("/Vault/missing-file.html");

			Assert.Equal("text/html", response.Content.Headers.ContentType.MediaType);
			Assert.Equal("attachment", response.Content.Headers.ContentDisposition.DispositionType);
			Assert.False(response.Headers.Contains("X-Content-Type-Options"));
		}

		private class Section : MimeTypeModuleConfigurationSection
		{
			internal Section(string xml)
			{
				using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
				{
					reader.Read();
					DeserializeSection(reader);
				}
			}
		}

		private class Response : HttpResponseBase
		{
			private readonly NameValueCollection headers = new NameValueCollection();

			public override string ContentType { get; set; }

			public override NameValueCollection Headers
			{
				get { return headers; }
			}
		}

		[Fact]
		public void AttachmentReplacesInlineAndDropsTheSecurityPolicy()
		{
			var section = new Section("<mimeTypeModule><mimeType value=\"application/pdf\"><headers><add name=\"Content-Disposition\" value=\"attachment\"/></headers></mimeType>"
				+ "<mimeType value=\"text/plain\"><headers><add name=\"Content-Disposition\" value=\"inline\"/></headers></mimeType></mimeTypeModule>");

			var pdf = new Response { ContentType = "application/pdf" };
			pdf.Headers.Set("Content-Disposition", "inline; filename=a.pdf");
			pdf.Headers.Set("Content-Security-Policy", "default-src 'none'");
			MimeTypeModule.ApplyMimeTypeModuleConfigurationToResponse(pdf, section);
			Assert.Equal("attachment;filename=a.pdf", pdf.Headers.Get("Content-Disposition"));
			Assert.Null(pdf.Headers.Get("Content-Security-Policy"));

			var text = new Response { ContentType = "text/plain" };
			text.Headers.Set("Content-Disposition", "attachment; filename=a.txt");
			MimeTypeModule.ApplyMimeTypeModuleConfigurationToResponse(text, section);
			Assert.Equal("attachment;filename=a.txt", text.Headers.Get("Content-Disposition"));
		}

		[Fact]
		public void CatchAllListedFirstIsNotAppliedToAnExactMatch()
		{
			var section = new Section("<mimeTypeModule><mimeType value=\"*\"><headers><add name=\"X-Content-Type-Options\" value=\"nosniff\"/></headers></mimeType>"
				+ "<mimeType value=\"text/html\"><headers><add name=\"Content-Disposition\" value=\"attachment\"/></headers></mimeType></mimeTypeModule>");

			var html = new Response { ContentType = "text/html" };
			MimeTypeModule.ApplyMimeTypeModuleConfigurationToResponse(html, section);
			Assert.Equal("attachment", html.Headers.Get("Content-Disposition"));
			Assert.Null(html.Headers.Get("X-Content-Type-Options"));
		}
	}
}
