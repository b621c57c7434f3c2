using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Security;
using System.Text;
using System.Web.Script.Serialization;
using System.Xml;
using Xunit;

namespace Converter.Tests
{
	// 026 ClientHelperService.asmx Convert(NameValue[]) over HTTP, converting through 028's CriteriaConverter.
	public class ClientHelperServiceTests
	{
		private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromMinutes(2) };
		private static readonly string service = (Environment.GetEnvironmentVariable("PLM_BASE_URL") ?? "http://127.0.0.1:8780").TrimEnd('/')
			+ "/Client/ClientHelperService.asmx";

		private static HttpResponseMessage PostJson(params string[] nameValues)
		{
			var args = new List<Dictionary<string, string>>();
			for (int i = 0; i < nameValues.Length; i += 2)
			{
				args.Add(new Dictionary<string, string> { { "Name", nameValues[i] }, { "Value", nameValues[i + 1] } });
			}
			string body = new JavaScriptSerializer().Serialize(new { argsCollection = args });
			return client.PostAsync(service + "/Convert", new StringContent(body, Encoding.UTF8, "application/json")).Result;
		}

		// JSON call style: the result is the "d" member.
		private static string Convert(params string[] nameValues)
		{
			HttpResponseMessage response = PostJson(nameValues);
			string json = response.Content.ReadAsStringAsync().Result;
			Assert.True(response.StatusCode == HttpStatusCode.OK, json);
			return (string)new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json)["d"];
		}

		// SOAP 1.1 call style.
		private static string ConvertSoap(params string[] nameValues)
		{
			var args = new StringBuilder();
			for (int i = 0; i < nameValues.Length; i += 2)
			{
				args.Append("<NameValue><Name>" + SecurityElement.Escape(nameValues[i]) + "</Name><Value>" + SecurityElement.Escape(nameValues[i + 1]) + "</Value></NameValue>");
			}
			string envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
				+ "<Convert xmlns=\"http://tempuri.org/\"><argsCollection>" + args + "</argsCollection></Convert></soap:Body></soap:Envelope>";
			var request = new HttpRequestMessage(HttpMethod.Post, service) { Content = new StringContent(envelope, Encoding.UTF8, "text/xml") };
			request.Headers.Add("SOAPAction", "\"http://tempuri.org/Convert\"");
			HttpResponseMessage response = client.SendAsync(request).Result;
			string xml = response.Content.ReadAsStringAsync().Result;
			Assert.True(response.StatusCode == HttpStatusCode.OK, xml);
			var doc = new XmlDocument();
			doc.LoadXml(xml);
			XmlNode result = doc.GetElementsByTagName("ConvertResult", "http://tempuri.org/")[0];
			return result == null ? null : result.InnerText;
		}

		private static string Advanced(string criteria, string operation)
		{
			return Convert("action", "AdvancedToAml", "criteria", criteria, "operation", operation, "nodeName", "name");
		}

		[Fact]
		public void AdvancedModeWritesEachOperator()
		{
			Assert.Equal("<OR><name condition=\"eq\">a*</name><name condition=\"eq\">b c</name></OR>", Advanced("a* | b c", "eq"));
			Assert.Equal("<name condition=\"like\">a*</name>", Advanced("a*", "like"));
			Assert.Equal("<NOT><OR><name condition=\"eq\">a</name><name condition=\"eq\">b</name></OR></NOT>", Advanced("a|b", "ne"));
			Assert.Equal("<NOT><name condition=\"like\">a*</name></NOT>", Advanced("a*", "not like"));
			Assert.Null(Advanced("a||b", "eq"));

			Assert.Equal("<name condition=\"is null\"></name>", Advanced("x", "is null"));
			Assert.Equal("<name condition=\"between\">1 and 5</name>", Advanced("1 and 5", "between"));
		}

		[Fact]
		public void SimpleModeJoinsTemplateCopiesUnderOrAndAnd()
		{
			Func<string, string> simple = criteria => Convert("action", "SimpleToAml", "criteria", criteria, "nodeName", "<name condition=\"like\"/>");

			Assert.Equal("<OR><name condition=\"like\">a*</name><name condition=\"like\">b</name><name condition=\"like\">c d</name></OR>", simple("a* | b|c d"));
			Assert.Equal("<OR><name condition=\"like\">a</name><AND><name condition=\"like\">b</name><name condition=\"like\">c</name></AND></OR>", simple("a|b&c"));
			Assert.Equal("<AND><OR><name condition=\"like\">a</name><name condition=\"like\">b</name></OR><name condition=\"like\">c</name></AND>", simple("(a|b)&c"));
			Assert.Null(simple("a&"));
		}

		[Fact]
		public void AmlBecomesAdvancedRows()
		{
			string aml = "<Item type=\"Part\" action=\"get\">\n  <name condition=\"like\">A*</name>\n"
				+ "  <OR><state condition=\"eq\">Released</state><state condition=\"eq\">Pre|lim</state></OR>\n"
				+ "  <NOT><cost condition=\"gt\">5</cost></NOT>\n"
				+ "  <owned_by_id><Item type=\"Identity\"><name condition=\"eq\">x</name></Item></owned_by_id>\n</Item>";

			Assert.Equal("[[\"Item[@type='Part']/name\",\"name\",\"A*\",\"like\"], [\"Item[@type='Part']/state\",\"state\",\"Released|Pre\\\\|lim\",\"eq\"], "
				+ "[\"Item[@type='Part']/cost\",\"cost\",\"5\",\"le\"], [\"Item[@type='Part']/owned_by_id\",\"owned_by_id\",\"\",\"\"], "
				+ "[\"Item[@type='Part']/owned_by_id/Item[@type='Identity']/name\",\"name\",\"x\",\"eq\"] ]",
				Convert("action", "AmlToAdvanced", "data", aml));

			// Mixed content is outside the grammar; text that is not XML fails the call with the parser's message.
			Assert.Null(Convert("action", "AmlToAdvanced", "data", "<Item><name>a<b/></name></Item>"));
			HttpResponseMessage notXml = PostJson("action", "AmlToAdvanced", "data", "<Item><name>x</Item>");
			Assert.Equal(HttpStatusCode.InternalServerError, notXml.StatusCode);
			Assert.Contains("end tag", notXml.Content.ReadAsStringAsync().Result);
		}

		[Fact]
		public void ControlCharactersInAValueStayValidJson()
		{
			string rows = Convert("action", "AmlToAdvanced", "data", "<Item type=\"Part\"><name condition=\"eq\">a&#7;b&#8;c&#11;d</name></Item>");

			Assert.Equal("a\u0007b\bc\u000bd", new JavaScriptSerializer().Deserialize<string[][]>(rows)[0][2]);
		}

		[Fact]
		public void AmlBecomesSimpleRowsWithRangesFolded()
		{
			string aml = "<Item type=\"Part\" action=\"get\"><AND><cost condition=\"le\">9</cost><cost condition=\"ge\">3</cost></AND>"
				+ "<OR><name condition=\"like\">A*</name><name condition=\"like\">B*</name></OR>"
				+ "<AND><description condition=\"like\">*x*</description><description condition=\"like\">*y*</description></AND>"
				+ "<weight condition=\"gt\">5</weight></Item>";
			string rows = "[[\"Item[@type='Part']/cost\",\"cost\",\"3...9\",\"\"], [\"Item[@type='Part']/name\",\"name\",\"A*|B*\",\"like\"], "
				+ "[\"Item[@type='Part']/description\",\"description\",\"*x*&*y*\",\"like\"], [\"Item[@type='Part']/weight\",\"weight\",\">5\",\"gt\"] ]";

			Assert.Equal(rows, ConvertSoap("action", "AmlToSimple", "data", aml));
			// A text the grammar rejects leaves no nodes behind for the next conversion.
			Assert.Null(ConvertSoap("action", "AmlToSimple", "data", "<Item><name>a<b/></name></Item>"));
			Assert.Equal(rows, Convert("action", "AmlToSimple", "data", aml));
		}

		[Fact]
		public void UnknownActionGivesEmptyText()
		{
			Assert.Equal("", Convert("action", "ToSomethingElse", "data", "<Item/>"));
		}
	}
}
