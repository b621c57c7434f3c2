using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Xunit;

namespace Client.Tests
{
	/// <summary>The /Client jobs over HTTP; each test keeps its own session cookie.</summary>
	public class ClientHttpTests
	{
		private static readonly string BaseUrl = (Environment.GetEnvironmentVariable("PLM_BASE_URL") ?? "http://127.0.0.1:8780").TrimEnd('/') + "/Client/";
		private const string FormUrl = "Modules/aras.innovator.core.Form/";

		private readonly HttpClient _client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(BaseUrl), Timeout = TimeSpan.FromMinutes(3) };

		private HttpResponseMessage Get(string url, params string[] headers)
		{
			var request = new HttpRequestMessage(HttpMethod.Get, url);
			for (int i = 0; i < headers.Length; i += 2)
				request.Headers.TryAddWithoutValidation(headers[i], headers[i + 1]);
			return _client.SendAsync(request).Result;
		}

		private HttpResponseMessage Post(string url, params string[] fields)
		{
			var form = new List<KeyValuePair<string, string>>();
			for (int i = 0; i < fields.Length; i += 2)
				form.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1]));
			return _client.PostAsync(url, new FormUrlEncodedContent(form)).Result;
		}

		private static string Text(HttpResponseMessage response)
		{
			return response.Content.ReadAsStringAsync().Result;
		}

		/// <summary>H(H(secret) + H(user) + user + secret), H = MD5 in upper-case hex.</summary>
		private static string HookPassword(string user, string secret)
		{
			Func<string, string> h = text =>
			{
				using (var md5 = System.Security.Cryptography.MD5.Create())
					return BitConverter.ToString(md5.ComputeHash(Encoding.ASCII.GetBytes(text))).Replace("-", "");
			};
			return h(h(secret) + h(user) + user + secret);
		}

		[Fact]
		public void SessionIsKeptForActionsThatAskForIt()
		{
			Assert.Equal("\"abc\"", Text(Get("TestClientSession/SetSession?key=abc")));
			Assert.Equal("\"abc\"", Text(Get("TestClientSession/GetSession?sleep=0")));
		}

		[Fact]
		public void FormIsRenderedOnceFromItsAml()
		{
			const string jsInfo = "<js_info><formId>F1</formId><mode>add_form</mode><itemTypeId>IT1</itemTypeId><languageCode>en</languageCode>"
				+ "<databasehash>h1</databasehash><formLastModifiedDate>2024-01-01T10:00:00</formLastModifiedDate>"
				+ "<itemTypeLastModifiedDate>2024-01-01T10:00:00</itemTypeLastModifiedDate></js_info>";
			const string form = "<Item type=\"Form\" id=\"F1\"><name>Part</name><Relationships><Item type=\"Body\" id=\"B1\"><Relationships>"
				+ "<Item type=\"Field\" id=\"FLD1\"><name>item_number</name><field_type>text</field_type><propertytype_id>P1</propertytype_id>"
				+ "<sort_order>20</sort_order><label>Number</label><display_length>20</display_length><display_length_unit>px</display_length_unit>"
				+ "<Relationships><Item type=\"Field Event\" id=\"E1\"><field_event>onchange</field_event><related_id><Item type=\"Method\" id=\"M1\">"
				+ "<name>CheckNumber</name><method_code>return this.value != '';</method_code></Item></related_id></Item></Relationships></Item>"
				+ "<Item type=\"Field\" id=\"FLD2\"><name>box</name><field_type>groupbox</field_type><sort_order>10</sort_order></Item>"
				+ "<Item type=\"Field\" id=\"FLD3\"><name>state</name><field_type>dropdown</field_type><propertytype_id>P2</propertytype_id>"
				+ "<container>box</container><sort_order>5</sort_order></Item></Relationships></Item></Relationships></Item>";
			const string itemType = "<Item type=\"ItemType\" id=\"IT1\"><name>Part</name><Relationships>"
				+ "<Item type=\"Property\" id=\"P1\"><name>item_number</name><data_type>string</data_type></Item>"
				+ "<Item type=\"Property\" id=\"P2\"><name>state</name><data_type>list</data_type><data_source>L1</data_source></Item></Relationships></Item>";
			const string lists = "<Item><Relationships><Item type=\"List\" id=\"L1\"><Relationships><Item type=\"Value\" id=\"V1\"><value>Draft</value></Item>"
				+ "<Item type=\"Value\" id=\"V2\"><value>Released</value></Item></Relationships></Item></Relationships></Item>";
			const string languages = "<Item><Relationships><Item type=\"Language\" id=\"LG1\"><code>en</code><name>English</name></Item></Relationships></Item>";

			var posted = Post(FormUrl + "PostForm", "JSInfo", jsInfo, "FormInfo", form, "ItemTypeInfo", itemType, "ListInfo", lists,
				"AllLanguages", languages, "FilterListInfo", "", "ForeignInfo", "", "ResourceInfo", "{\"common.ok\":\"OK\"}");
			Assert.Equal("\"ok\"", Text(posted));

			const string query = "GetForm?FormId=F1&Mode=add_form&ItemTypeId=IT1&LanguageCode=en&DatabaseHash=h1"
				+ "&FormLastModifiedDate=2024-01-01T10:00:00&ItemTypeLastModifiedDate=2024-01-01T10:00:00";
			var html = Text(Get(FormUrl + query));
			// The group box (order 10) holds the dropdown with the list's values and comes before item_number (order 20).
			var box = html.IndexOf("data-field=\"box\"", StringComparison.Ordinal);
			var state = html.IndexOf("data-field=\"state\"", StringComparison.Ordinal);
			var number = html.IndexOf("data-field=\"item_number\"", StringComparison.Ordinal);
			Assert.True(box >= 0 && box < state && state < number, html);
			Assert.Contains("<option value=\"Released\">", html);
			Assert.Contains("style=\"width: 20px;\"", html);
			Assert.Contains("function func$FLD1$_onchange", html);
			Assert.Contains("return this.value != '';", html);

			Assert.Equal(HttpStatusCode.NotFound, Get(FormUrl + query).StatusCode);
		}

		[Fact]
		public void FormModuleHasItsPage()
		{
			var response = Get(FormUrl + "Index");
			Assert.Equal(HttpStatusCode.OK, response.StatusCode);
			Assert.Contains("<div id=\"formContainer\"", Text(response));
		}

		[Fact]
		public void FieldIsRenderedOnItsOwn()
		{
			const string jsInfo = "<js_info><formId>F1</formId><mode>edit_form</mode></js_info>";
			var html = Text(Post(FormUrl + "PostField", "JSInfo", jsInfo,
				"FieldInfo", "<Item type=\"Field\" id=\"FLD9\"><name>notes</name><field_type>textarea</field_type><textarea_rows>5</textarea_rows><textarea_cols>40</textarea_cols></Item>",
				"PropInfo", "<Item type=\"Property\" id=\"P9\"><name>notes</name><data_type>text</data_type><readonly>1</readonly></Item>",
				"ItemTypeInfo", "", "ListInfo", "<Item><Relationships></Relationships></Item>", "AllLanguages", "<Item><Relationships></Relationships></Item>",
				"FilterListInfo", "", "ForeignInfo", "", "ResourceInfo", ""));
			// A read-only property disables the field; rows and columns without a unit become attributes.
			Assert.Contains("<textarea name=\"notes\" cols='40'rows='5'  disabled", html);
		}

		[Fact]
		public void PdfFromBase64IsHandedOutOnce()
		{
			var pdf = Encoding.ASCII.GetBytes("%PDF-1.4 stand-in");
			Assert.Equal(HttpStatusCode.OK, Post(FormUrl + "PostPdfFromBase64", "Base64String", "data:application/pdf;base64," + Convert.ToBase64String(pdf), "CacheKey", "doc1.pdf").StatusCode);

			var response = Get(FormUrl + "GetPdfFromBase64?CacheKey=doc1.pdf&OutputFileName=out.pdf");
			Assert.Equal("application/pdf", response.Content.Headers.ContentType.MediaType);
			Assert.Equal(pdf, response.Content.ReadAsByteArrayAsync().Result);
			Assert.Equal(HttpStatusCode.NotFound, Get(FormUrl + "GetPdfFromBase64?CacheKey=doc1.pdf").StatusCode);
		}

		[Fact]
		public void LicenseFormIsHandedOutOnce()
		{
			const string url = "Modules/aras.innovator.core.License/";
			Assert.Equal(HttpStatusCode.OK, Post(url + "PostLicenseForm", "ActionName", "1", "ActivationKey", "ABC123", "PostData", "activation-request-42").StatusCode);
			var html = Text(Get(url + "GetLicenseForm?ActionName=1&ActivationKey=ABC123"));
			Assert.Contains("name=\"PostData\" value=\"activation-request-42\"", html);
			Assert.Contains("FeatureLicenseService.svc", html);
			Assert.Equal(HttpStatusCode.NotFound, Get(url + "GetLicenseForm?ActionName=1&ActivationKey=ABC123").StatusCode);
			// An activation key with a separator fails the model's rule.
			var refused = Post(url + "PostLicenseForm", "ActionName", "1", "ActivationKey", "ABC-123", "PostData", "x");
			Assert.Equal(HttpStatusCode.InternalServerError, refused.StatusCode);
			Assert.Contains("ActivationKey is invalid", Text(refused));
		}

		[Fact]
		public void TimeZonesAreMapped()
		{
			Assert.Equal("Europe/Paris", Text(Get("TimeZone/GetOlsonTimeZoneName?windowsTimeZoneName=Romance%20Standard%20Time")));
			Assert.Equal("Romance Standard Time", Text(Get("TimeZone/GetWindowTimeZoneName?olsonTimeZoneName=Europe/Paris")));
			Assert.Equal("[{\"id\":\"Romance Standard Time\",\"offset\":60,\"label\":null}]",
				Text(Get("TimeZone/GetTimezoneNames?tzlabel=Europe/Paris&inputType=OlsonName&localTime=2024-07-01T12:00:00&offsetBetweenLocalTimeAndUTCTime=120")));
		}

		[Fact]
		public void LogonHookSignsOnTheWindowsUserAndGetsATokenForADirectUser()
		{
			var sso = Text(Get("Tests/LogonHook", "X-Remote-User", "CORP\\JSmith"));
			// banner_height comes from ClientLogon (75), not UI-Tailoring (60): ClientConfig asked the hook it loaded.
			Assert.Contains("banner_height=75", sso);
			Assert.Contains("login_username=JSmith\n", sso);
			Assert.Contains("login_password=" + HookPassword("jsmith", "stand-in-shared-secret") + "\n", sso);
			Assert.Contains("login_onload_submit=true", sso);

			Assert.Contains("login_username=Denied domain [OTHER]", Text(Get("Tests/LogonHook", "X-Remote-User", "OTHER\\JSmith")));
			Assert.Contains("login_username=Denied user CORP\\guest", Text(Get("Tests/LogonHook", "X-Remote-User", "CORP\\guest")));

			var direct = Text(Get("Tests/LogonHook?username=admin&password=607920b64fe136f9ab2389e371852af2&database=InnovatorSolutions"));
			Assert.Contains("login_username=admin\n", direct);
			Assert.Contains("grant_status=200", direct);
			Assert.Contains("\"access_token\"", direct);
			Assert.Contains("grant_status=400", Text(Get("Tests/LogonHook?username=admin&password=00000000000000000000000000000000&database=InnovatorSolutions")));
		}
	
		[Fact]
		public void ScriptClassesAreBundledAfterTheirDependenciesOnce()
		{
			var response = Get("javascript/include.aspx?classes=dojo.cldr.de,dojo.cldr.gregorian");
			var script = Text(response);
			Assert.Equal("text/javascript", response.Content.Headers.ContentType.MediaType);
			Assert.True(response.Headers.Contains("ETag"));
			var headers = System.Text.RegularExpressions.Regex.Matches(script, @"/\*\* (\S+) \*\*/").Cast<System.Text.RegularExpressions.Match>().Select(match => match.Groups[1].Value).ToArray();
			Assert.Equal(new[] { @"dojo\cldr\nls\gregorian.js", @"dojo\cldr\nls\de\number.js", @"dojo\cldr\nls\de\gregorian.js" }, headers);
		}

		[Fact]
		public void ScriptClassesAfterAnUnknownOneAreBundled()
		{
			var script = Text(Get("javascript/include.aspx?classes=dojo.cldr.none,dojo.cldr.number"));
			Assert.Contains(@"/** dojo\cldr\nls\number.js **/", script);
		}

		[Fact]
		public void SvgFilesAreBundledAsSymbols()
		{
			var response = Get("javascript/include.aspx?svg=blank,icons/placeholder");
			Assert.Equal("image/svg+xml", response.Content.Headers.ContentType.MediaType);
			var svg = Text(response);
			Assert.Contains("<symbol id=\"svg-blank\" viewBox=\"0 0 16 16\">", svg);
			Assert.Contains("<symbol id=\"svg-icons/placeholder\" viewBox=\"0 0 24 24\">", svg);
		}

		[Fact]
		public void UpdateNotificationsWithoutAValidSignatureAreRefused()
		{
			const string envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
				+ "<StoreToVersionFile xmlns=\"http://notifications.example/Notifications\"><updateInfo>"
				+ "<content xmlns=\"http://www.aras.com/Notifications\">&lt;Update/&gt;</content><signature xmlns=\"http://www.aras.com/Notifications\">AAAA</signature>"
				+ "</updateInfo><serverVersion>12.0.0.0</serverVersion></StoreToVersionFile></soap:Body></soap:Envelope>";
			var request = new HttpRequestMessage(HttpMethod.Post, "InnovatorClientService.asmx") { Content = new StringContent(envelope, Encoding.UTF8, "text/xml") };
			request.Headers.Add("SOAPAction", "\"http://notifications.example/Notifications/StoreToVersionFile\"");
			Assert.Contains("<StoreToVersionFileResult>VerificationFails</StoreToVersionFileResult>", Text(_client.SendAsync(request).Result));
		}

		[Fact]
		public void ImageBrowserListsAFolderInTreeDetailsAndIconsViews()
		{
			Func<string, string> call = operation =>
			{
				var envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
					+ "<" + operation + " xmlns=\"http://notifications.example/Notifications\"><path>images</path></" + operation + "></soap:Body></soap:Envelope>";
				var request = new HttpRequestMessage(HttpMethod.Post, "InnovatorClientService.asmx") { Content = new StringContent(envelope, Encoding.UTF8, "text/xml") };
				request.Headers.Add("SOAPAction", "\"http://notifications.example/Notifications/" + operation + "\"");
				return Text(_client.SendAsync(request).Result);
			};
			Assert.Contains("<node id=\"Images\" label=\"Images\"><node id=\"Images/icons\" label=\"icons\" /></node>", call("GetXmlForImageBrowserDirectoryViewer"));
			var files = call("GetDataForImageViewer");
			Assert.Contains("<tr id=\"../../images/blank.svg\"><td>blank.svg</td><td>SVG</td>", files);
			Assert.Contains("<BodyHtml>&lt;div class=\"icon\" title=\"blank.svg\"&gt;&lt;img src=\"../../images/blank.svg\"", files);
		}

		[Fact]
		public void SaltedUrlsAreServedWithOneYearPublicCaching()
		{
			var salted = Get("X-salt=std_0.0.0.0-X/TimeZone/GetOlsonTimeZoneName?windowsTimeZoneName=UTC");
			Assert.Equal("Etc/UTC", Text(salted));
			Assert.True(salted.Headers.CacheControl.Public);
			Assert.InRange(salted.Headers.CacheControl.MaxAge.Value.TotalDays, 364, 366);
			Assert.False(Get("TimeZone/GetOlsonTimeZoneName?windowsTimeZoneName=UTC").Headers.CacheControl?.Public ?? false);
		}

		[Fact]
		public void SaltedStaticFilesAreCachedAndSaltedLoginPagesRedirected()
		{
			var script = Get("X-salt=std_0.0.0.0-X/javascript/dojo/cldr/nls/gregorian.js");
			Assert.Equal(HttpStatusCode.OK, script.StatusCode);
			Assert.True(script.Headers.CacheControl.Public);

			var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri(BaseUrl) };
			var login = client.GetAsync("X-salt=std_0.0.0.0-X/scripts/Login.aspx").Result;
			Assert.Equal(HttpStatusCode.TemporaryRedirect, login.StatusCode);
			Assert.Equal("/Client/scripts/Login.aspx", login.Headers.Location.OriginalString);
		}

		[Fact]
		public void ViewerConversionPromotesTheFileTokenAndStopsAtTheLicence()
		{
			const string ns = "http://schemas.datacontract.org/2004/07/Aras.AuthenticationBroker";
			const string fileId = "F1000000000000000000000000000001";
			var envelope = "<?xml version=\"1.0\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><GetFileDownloadToken xmlns=\"http://tempuri.org/\">"
				+ "<param><fileId xmlns=\"" + ns + "\">" + fileId + "</fileId><dbName xmlns=\"" + ns + "\">InnovatorSolutions</dbName></param></GetFileDownloadToken></soap:Body></soap:Envelope>";
			var request = new HttpRequestMessage(HttpMethod.Post, "../Server/AuthenticationBroker.asmx") { Content = new StringContent(envelope, Encoding.UTF8, "text/xml") };
			request.Headers.Add("SOAPAction", "\"http://tempuri.org/GetFileDownloadToken\"");
			request.Headers.Add("AUTHUSER", "admin");
			request.Headers.Add("AUTHPASSWORD", "607920b64fe136f9ab2389e371852af2");
			request.Headers.Add("DATABASE", "InnovatorSolutions");
			var token = System.Text.RegularExpressions.Regex.Match(Text(_client.SendAsync(request).Result), "<GetFileDownloadTokenResult>(\\w+)<").Groups[1].Value;

			// No session cookie yet: the handler takes the session it is joined to. The promoted user token gets past the login, the licence call is refused.
			var fileUrl = "/Vault/VaultServer.aspx?dbName=InnovatorSolutions&fileId=" + fileId + "&fileName=a.pdf&token=" + token;
			var stopped = Text(Get("XODConverter.ashx?cmd=GetPageCount&fileUrl=" + Uri.EscapeDataString(fileUrl)));
			Assert.Contains("License for Aras.PDFTron was not consumed", stopped);
			Assert.Contains("FeatureHasNoLicensesException", stopped);

			var noCommand = Get("XODConverter.ashx");
			Assert.Equal(HttpStatusCode.BadRequest, noCommand.StatusCode);
			Assert.Contains("Unknown command.", Text(noCommand));
		}

		[Fact]
		public void ViewNamesOutsideTheViewFoldersAreRefused()
		{
			Assert.Equal(HttpStatusCode.NotFound, Get("Modules/aras.innovator.TDF/~Schemes").StatusCode);
			Assert.Equal(HttpStatusCode.NotFound, Get("Tests/~LogonHook").StatusCode);
			Assert.Equal(HttpStatusCode.OK, Get("Tests/LogonHook").StatusCode);
		}
	}
}
