using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.SessionState;
using Aras.IOM;
using Aras.OAuth.Configuration;
using Aras.OAuth.Model;
using Aras.OAuth.TokenValidation;
using Aras.Teltera.Reporting;
using Teltera.AdHoc;
using Xunit;

namespace SelfServiceReporting.Tests
{
	public class SelfServiceReportingTests : IDisposable
	{
		private const string Database = "InnovatorSolutions";
		private static readonly string BaseUrl = (Environment.GetEnvironmentVariable("PLM_BASE_URL") ?? "http://127.0.0.1:8780").TrimEnd('/');
		private const string AdminAlias = "DBA5D86402BF43D5976854B8B48FCDD1";
		private const string Administrators = "2618D6F5A90949BAA7E920D1B04C7EE1";
		private const string World = "A73B655731924CD0B027E4F4D5FCC0A9";

		private readonly InnovatorProxy _proxy;
		private readonly Config _config;

		private static readonly string AdminToken;

		static SelfServiceReportingTests()
		{
			// Web requests and tracing read their settings before a request context exists: under Mono, a context
			// turns the configuration over to the web host, which the test process has not.
			AdminToken = Token();
			System.Diagnostics.Trace.WriteLine("trace settings read");
		}

		public SelfServiceReportingTests()
		{
			NewContext("ReportViewer.aspx", "");
			_proxy = NewProxy(null, null);
			_config = new ProxyConfig(_proxy);
		}

		private static InnovatorProxy NewProxy(string locale, string timeZone)
		{
			return new InnovatorProxy(BaseUrl + "/Server/InnovatorServer.aspx",
				new TokenValidationInfo("admin", Database, AdminToken, new[] { "Innovator" }, ProtocolType.Standard),
				new ClientConfiguration { Id = "IOMApp", Secret = "stand-in-client-secret", ServerLocationUrl = BaseUrl + "/oauthserver" },
				null, 15, locale, timeZone);
		}

		public void Dispose()
		{
			_proxy.Logout();
			HttpContext.Current = null;
		}

		/// <summary>A request of the app with a session, as the pages have it.</summary>
		private static HttpContext NewContext(string page, string query)
		{
			var context = new HttpContext(new HttpRequest(page, BaseUrl + "/SelfServiceReporting/" + page, query), new HttpResponse(TextWriter.Null));
			SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("test", new SessionStateItemCollection(),
				new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
			HttpContext.Current = context;
			return context;
		}

		/// <summary>The session config of a user whose proxy is made here (the licence check is not passed).</summary>
		private sealed class ProxyConfig : Config
		{
			private readonly InnovatorProxy _proxy;

			public ProxyConfig(InnovatorProxy proxy) : base(null, null, null)
			{
				_proxy = proxy;
			}

			public override InnovatorProxy InnovatorProxy
			{
				get { return _proxy; }
			}
		}

		private static string Token()
		{
			using (var client = new WebClient())
			{
				var form = new System.Collections.Specialized.NameValueCollection
				{
					{ "grant_type", "password" }, { "client_id", "IOMApp" }, { "username", "admin" },
					{ "password", Innovator.ScalcMD5("innovator") }, { "database", Database }, { "scope", "openid Innovator" }
				};
				var json = Encoding.UTF8.GetString(client.UploadValues(BaseUrl + "/oauthserver/connect/token", form));
				return Regex.Match(json, "\"access_token\"\\s*:\\s*\"([^\"]+)\"").Groups[1].Value;
			}
		}

		private static HttpWebResponse Get(string page, string token)
		{
			var request = (HttpWebRequest)WebRequest.Create(BaseUrl + "/SelfServiceReporting/" + page);
			request.AllowAutoRedirect = false;
			if (token != null)
				request.Headers["Authorization"] = "Bearer " + token;
			try
			{
				return (HttpWebResponse)request.GetResponse();
			}
			catch (WebException e) when (e.Response != null)
			{
				return (HttpWebResponse)e.Response;
			}
		}

		private static string Body(HttpWebResponse response)
		{
			using (var reader = new StreamReader(response.GetResponseStream()))
				return reader.ReadToEnd();
		}

		private string Add(string aml)
		{
			var result = _proxy.applyAML("<AML>" + aml + "</AML>");
			Assert.False(result.isError(), result.getErrorString());
			return result.getID();
		}

		private string AddReport(string name)
		{
			return Add("<Item type='SelfServiceReport' action='add'><name>" + name + "</name></Item>");
		}

		private void Share(string reportId, string identityId, string rights)
		{
			Add("<Item type='SelfServiceReportSharedWith' action='add'><source_id>" + reportId + "</source_id><related_id>" + identityId
				+ "</related_id><access_rights>" + rights + "</access_rights></Item>");
		}

		[Fact]
		public void Session_OpensFromTheBearerToken_AndStopsAtTheRefusedLicence()
		{
			using (var response = Get("ReportViewer.aspx", null))
				Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
			using (var response = Get("ReportViewer.aspx", "not.a.token"))
				Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);

			// The token is validated, the proxy logs in to /Server as the token's user and asks for the
			// licence data, which the server refuses: the session goes no further than the page that
			// asks for a licence.
			using (var response = Get("ReportViewer.aspx", AdminToken))
			{
				Assert.Equal(HttpStatusCode.Found, response.StatusCode);
				Assert.EndsWith("/Client/Modules/aras.innovator.Teltera/Views/GetLicense.html", response.Headers["Location"]);
			}
		}

		[Fact]
		public void ReportSet_SavedListedAndDeleted_AsPlmItems()
		{
			var id = AddReport("Parts by cost");
			_config.SaveReportSet(new ReportInfo { ReportID = id }, new ReportSet { Title = "Parts by cost" });

			// The engine's XML of the report set, with its id; reading it back into a ReportSet needs the
			// database schema (MS SQL Server), so it is checked as XML.
			var definition = new System.Xml.XmlDocument();
			definition.LoadXml(_config.LoadReportItemById(id).getProperty("definition"));
			Assert.Contains("Parts by cost", definition.OuterXml);
			Assert.Contains(id, definition.OuterXml);

			Assert.Contains(_config.ListReports(), r => r.Name == "Parts by cost (" + id + ")");

			_config.DeleteReportSet(new ReportInfo { ReportID = id });
			Assert.Null(_config.LoadReportItemById(id));
			Assert.DoesNotContain(_config.ListReports(), r => r.Name.Contains(id));
		}

		[Fact]
		public void SaveReportSet_WithoutAReportId_SavesNothing()
		{
			var id = AddReport("Listed");
			var before = _config.ListReports().Select(r => r.Name).ToArray();
			Assert.Contains("Listed (" + id + ")", before);
			_config.SaveReportSet(new ReportInfo { Name = "no id here" }, new ReportSet { Title = "x" });
			Assert.Equal(before, _config.ListReports().Select(r => r.Name).ToArray());
		}

		[Fact]
		public void AccessRights_TheStrongestShareOfTheUsersIdentities()
		{
			var unshared = AddReport("Unshared");
			Assert.Equal("full", _config.GetAccessRightsByReportId(unshared));

			// World holds Administrators, which holds the admin's alias: all three are the user's.
			var shared = AddReport("Shared");
			Share(shared, World, "viewonly");
			Share(shared, AdminAlias, "readonly");
			var others = Add("<Item type='Identity' action='add'><name>Others</name><is_alias>0</is_alias></Item>");
			Share(shared, others, "full");
			Assert.Equal("readonly", _config.GetAccessRightsByReportId(shared));

			var locked = AddReport("Locked");
			Share(locked, Administrators, "locked");
			Assert.Equal("locked", _config.GetAccessRightsByReportId(locked));
		}

		[Fact]
		public void FieldLabels_InTheSessionLanguage_ElseEnglish()
		{
			// The session's language and time zone: those its connection was made with.
			var proxy = NewProxy("de-DE", "Europe/Berlin");
			HttpContext.Current.Session[Config.SessionConfigKey] = new ProxyConfig(proxy);
			InnovatorAdHocSettings.FieldAliasesDictionary["en"] = new System.Collections.Specialized.NameValueCollection { { "[innovator].[PART].[COST]", "Cost" }, { "[innovator].[PART].[NAME]", "Name" } };
			InnovatorAdHocSettings.FieldAliasesDictionary["de"] = new System.Collections.Specialized.NameValueCollection { { "[innovator].[PART].[COST]", "Kosten" } };
			try
			{
				Assert.Equal("Europe/Berlin", proxy.getI18NSessionContext().GetTimeZone());
				Assert.Equal("Kosten", InnovatorAdHocSettings.FieldAliasesCustom["[innovator].[PART].[COST]"]);
				Assert.Equal("Name", InnovatorAdHocSettings.FieldAliasesCustom["[innovator].[PART].[NAME]"]);
				InnovatorAdHocSettings.FieldAliasesDictionary.Remove("en");
				Assert.Equal(string.Empty, InnovatorAdHocSettings.FieldAliasesCustom["[innovator].[PART].[NAME]"]);
			}
			finally
			{
				proxy.Logout();
				InnovatorAdHocSettings.FieldAliasesDictionary.Clear();
			}
		}

		[Fact]
		public void HttpContextFixer_TakesTheReportIdOfRsAspx()
		{
			var id = "0123456789ABCDEF0123456789ABCDEF";
			Assert.Equal(id, FixedItemId("RS.ASPX", "wsarg0=" + id.ToLowerInvariant() + "%7C1"));
			Assert.Null(FixedItemId("ReportViewer.aspx", "wsarg0=" + id));
		}

		/// <summary>The application the host makes: the module registers through Init, the request begins.</summary>
		private sealed class Host : HttpApplication
		{
			public void BeginRequest(HttpContext context)
			{
				// The host's own fields (Mono's System.Web): the request's context and the key of its BeginRequest event.
				typeof(HttpApplication).GetField("context", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(this, context);
				var key = typeof(HttpApplication).GetField("BeginRequestEvent", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
				((EventHandler)Events[key])(this, EventArgs.Empty);
			}
		}

		private static string FixedItemId(string page, string query)
		{
			// A request through a worker request, as the host makes it (it has the page's file path).
			var context = new HttpContext(new System.Web.Hosting.SimpleWorkerRequest("/SelfServiceReporting", Path.GetTempPath(), page, query, TextWriter.Null));
			HttpContext.Current = context;
			var host = new Host();
			new HttpContextFixer().Init(host);
			host.BeginRequest(context);
			return (string)context.Items["ITEMID"];
		}

		private sealed class LicenseConsumer : ILicenseDataConsumer
		{
			public Item Answer;
			public bool NoLicenseActionDone;

			public Item RetrieveLicenseData()
			{
				return Answer;
			}

			public string LicenseTypeFriendlyName
			{
				get { return "test"; }
			}

			public void NoLicenseDataAction()
			{
				NoLicenseActionDone = true;
			}
		}

		private sealed class LicenseApplier : ILicenseDataApplier
		{
			public string Applied;

			public void ApplyLicenseData(string data)
			{
				Applied = data;
			}
		}

		private static Item Error(string code)
		{
			var error = new Innovator(null).newItem();
			error.loadAML("<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body><SOAP-ENV:Fault><faultcode>" + code
				+ "</faultcode><faultstring>refused</faultstring></SOAP-ENV:Fault></SOAP-ENV:Body></SOAP-ENV:Envelope>");
			return error;
		}

		[Fact]
		public void Licence_RefusedOrMissing_AppliesNothing()
		{
			var applier = new LicenseApplier();

			var noLicence = new LicenseConsumer { Answer = Error("SOAP-ENV:Server.FeatureHasNoLicensesException") };
			Assert.Null(LicenseHelper.ApplyLicenseData(noLicence, applier));
			Assert.True(noLicence.NoLicenseActionDone);

			var refused = new LicenseConsumer { Answer = Error("SOAP-ENV:Server.License") };
			Assert.Throws<Aras.ItemErrorException>(() => LicenseHelper.ApplyLicenseData(refused, applier));
			Assert.False(refused.NoLicenseActionDone);

			var empty = new LicenseConsumer { Answer = new Innovator(null).newItem("SelfReportingLicenseData", "get") };
			Assert.Throws<InvalidOperationException>(() => LicenseHelper.ApplyLicenseData(empty, applier));

			// Licence data reaches the decryption, which fails: the key assembly holds no public key resource to index.
			var data = new LicenseConsumer { Answer = new Innovator(null).newItem("SelfReportingLicenseData", "get") };
			data.Answer.setProperty("additional_license_data", "<keys><key telteraVersion='6.10.0.28'>QUJD</key></keys>");
			Assert.Throws<IndexOutOfRangeException>(() => LicenseHelper.ApplyLicenseData(data, applier));
			Assert.Null(applier.Applied);

			Assert.Equal("B", LicenseHelper.GetEncryptedLicense("<keys><key telteraVersion='6.9.0.1'>A</key><key telteraVersion='6.10.0.28'>B</key></keys>"));
		}
	}
}
