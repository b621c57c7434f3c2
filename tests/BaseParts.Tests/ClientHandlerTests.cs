using System.Net;
using System.Net.Http;
using System.Text;
using Xunit;

namespace BaseParts.Tests
{
	// 003 handlers in /Client, over HTTP.
	public class ClientHandlerTests
	{
		private static string Validate(string targetXml)
		{
			return Post("<any><schema namespace=\"urn:t\"><![CDATA[<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" targetNamespace=\"urn:t\" elementFormDefault=\"qualified\"><xs:element name=\"n\" type=\"xs:int\"/></xs:schema>]]></schema>"
				+ "<targetXml><![CDATA[" + targetXml + "]]></targetXml></any>");
		}

		private static string Post(string body)
		{
			HttpResponseMessage response = Web.Client.PostAsync(Web.Url("/Client/XmlValidator.ashx"), new StringContent(body, Encoding.UTF8, "text/xml")).Result;
			return response.Content.ReadAsStringAsync().Result;
		}

		[Fact]
		public void XmlValidatorChecksTheDocumentAgainstThePostedSchema()
		{
			Assert.Equal("<Result><isvalid>true</isvalid></Result>", Validate("<n xmlns=\"urn:t\">12</n>"));

			string invalid = Validate("<n xmlns=\"urn:t\">twelve</n>");
			Assert.StartsWith("<Result><isvalid>false</isvalid><errorMessage>", invalid);
			Assert.Contains("twelve", invalid);

			string notXml = Post("not xml");
			Assert.StartsWith("<Result><isvalid>false</isvalid><errorMessage>", notXml);
		}

		[Fact]
		public void NumberFormatMergesRootLanguageAndCulture()
		{
			HttpResponseMessage response = Web.Get("/Client/LocalizationDataFormat.ashx?type=Number&locale=de-DE");
			string json = response.Content.ReadAsStringAsync().Result;

			Assert.Equal("application/json", response.Content.Headers.ContentType.MediaType);
			Assert.Contains("\"scientificFormat\":\"#E0\"", json);       // root bundle
			Assert.Contains("\"currencyFormat\":\"#,##0.00 ¤\"", json);  // de bundle
			Assert.Contains("\"decimal\":\",\"", json);                  // .NET culture
			Assert.Contains("\"group\":\".\"", json);
		}

		[Fact]
		public void DateFormatTakesNamesAndPatternsFromTheCulture()
		{
			string json = Web.Get("/Client/LocalizationDataFormat.ashx?type=Date&locale=de-DE").Content.ReadAsStringAsync().Result;

			Assert.Contains("\"field-day\":\"Tag\"", json);
			Assert.Contains("\"timeFormat-medium\":\"HH:mm:ss\"", json);
			Assert.Contains("\"Januar\"", json);
			Assert.Contains("\"dateFormat-short\":\"dd.MM.yyyy\"", json);
		}

		[Fact]
		public void UnknownLocaleFallsBackToEnglish()
		{
			string json = Web.Get("/Client/LocalizationDataFormat.ashx?type=Number&locale=xx-QQ").Content.ReadAsStringAsync().Result;

			Assert.Contains("\"decimal\":\".\"", json);
			Assert.Contains("\"currencyFormat\":\"¤ #,##0.00\"", json);
		}

		[Fact]
		public void TimeZoneMappingConcatenatesTheTzFiles()
		{
			string text = Web.Get("/Client/scripts/TimeZoneMapping.ashx?tzFileNames=europe,northamerica").Content.ReadAsStringAsync().Result;

			int berlin = text.IndexOf("Zone\tEurope/Berlin");
			int newYork = text.IndexOf("Zone\tAmerica/New_York");
			Assert.True(berlin >= 0 && newYork > berlin, text);
		}

		[Fact]
		public void TimeZoneMappingKeepsToTheZoneinfoFolder()
		{
			HttpResponseMessage response = Web.Get("/Client/scripts/TimeZoneMapping.ashx?tzFileNames=../../web.config");

			// Only the file name is taken: the path names web.config inside the zoneinfo folder, which holds none.
			Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
			Assert.Contains("zoneinfo/web.config", response.Content.ReadAsStringAsync().Result);
		}

		[Fact]
		public void XmlValidatorReportsAMalformedTargetDocument()
		{
			string result = Validate("<n xmlns=\"urn:t\">12");

			Assert.StartsWith("<Result><isvalid>false</isvalid><errorMessage>", result);
		}

		[Fact]
		public void DateFormatKeepsQuotedLiteralsAsTheyAre()
		{
			string json = Web.Get("/Client/LocalizationDataFormat.ashx?type=Date&locale=lv-LV").Content.ReadAsStringAsync().Result;

			Assert.Contains("\"dateFormat-long\":\"EEEE, yyyy. 'gada' d. MMMM\"", json);
		}
	}
}
