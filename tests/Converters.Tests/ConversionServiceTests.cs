using System.IO;
using Aras.ConversionFramework.Utilities;
using Xunit;

namespace Converters.Tests
{
	/// <summary>The converters run through /ConversionServer's ConversionService.asmx, as configured in its web.config.</summary>
	public class ConversionServiceTests
	{
		/// <summary>Each converter claims its licence before it reads or writes anything; the server refuses, and the task fails with that refusal.</summary>
		[Theory]
		[InlineData("ExcelExportConverter", "{\"documentId\":\"C4000000000000000000000000000001\",\"documentTypeName\":\"cmf_ContentType\",\"username\":\"admin\"}")]
		[InlineData("XpsPrintingConverter", "{\"type\":\"cmf_ContentType\",\"id\":\"C4000000000000000000000000000001\"}")]
		[InlineData("PublishingConverter", "{\"documentId\":\"F1000000000000000000000000000001\"}")]
		[InlineData("XmlPublishingConverter", "{\"documentId\":\"F1000000000000000000000000000001\"}")]
		[InlineData("HtmlPublishingConverter", "{\"documentId\":\"F1000000000000000000000000000001\"}")]
		[InlineData("PdfPublishingConverter", "{\"documentId\":\"F1000000000000000000000000000001\"}")]
		public void ConverterStopsAtTheRefusedLicence(string converter, string userData)
		{
			var response = Web.Convert(converter, "F1000000000000000000000000000001", userData);
			Assert.Contains("Fault", response);
			Assert.Contains("No licence is available", response);
			Assert.DoesNotContain("<VaultFileId>", response);
		}

		/// <summary>The watermark converter takes the server's licence refusal (a SOAP fault) as no result: the task ends empty.</summary>
		[Fact]
		public void WatermarkConverterEndsEmptyAtTheRefusedLicence()
		{
			var response = Web.Convert("PdfWatermarkConverter", "F1000000000000000000000000000001", "{\"source_content_id\":\"F1000000000000000000000000000001\",\"wm_container_id\":\"F1000000000000000000000000000001\"}");
			Assert.DoesNotContain("Fault", response);
			Assert.Contains("<ConvertResult />", response);
		}

		/// <summary>
		/// The CAD converter downloads the task's file from the vault into its sandbox and then calls the native
		/// converter through kernel32 pipes, which only Windows has.
		/// </summary>
		[Fact]
		public void HoopsConverterDownloadsTheFileThenNeedsWindowsPipes()
		{
			string fileId;
			var file = new FileInfo(Path.Combine(Path.GetTempPath(), Web.NewId() + ".step"));
			File.WriteAllText(file.FullName, "ISO-10303-21;");
			using (var vault = new VaultManager(Web.Connect(), Path.GetTempPath()))
				fileId = vault.UploadFiles(new System.Collections.Generic.List<FileInfo> { file })[file];
			var response = Web.Convert("HoopsConverter", fileId, "");
			Assert.Contains("Fault", response);
			Assert.Contains("CreatePipe", response);
		}
	}
}
