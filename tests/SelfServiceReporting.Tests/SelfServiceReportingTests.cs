using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using Aras.IOM;
using Aras.OAuth.Configuration;
using Aras.OAuth.Model;
using Aras.OAuth.TokenValidation;
using Aras.Teltera.Reporting;
using Mono.Data.Sqlite;
using Teltera.AdHoc;
using Teltera.AdHoc.Database;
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
		private SqliteDriver _driver;

		private static readonly string AdminToken;

		static SelfServiceReportingTests()
		{
			// Web requests and tracing read their settings before a request context exists: under Mono, a context
			// turns the configuration over to the web host, which the test process has not.
			AdminToken = Token();
			System.Diagnostics.Trace.WriteLine("trace settings read");
			HttpRuntime.Cache.Insert("cache settings read", "", null, DateTime.UtcNow.AddMinutes(1), System.Web.Caching.Cache.NoSlidingExpiration);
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
			if (_driver != null)
				File.Delete(_driver.File);
		}

		/// <summary>A request of the app with a session, as the pages have it.</summary>
		private static HttpContext NewContext(string page, string query)
		{
			return NewContext(new HttpContext(new HttpRequest(page, BaseUrl + "/SelfServiceReporting/" + page, query), new HttpResponse(TextWriter.Null)));
		}

		private static HttpContext NewContext(HttpContext context)
		{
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

		/// <summary>
		/// 009's driver with SQLite in the place of MS SQL Server: its queries run on tables named as those of the
		/// schemas INFORMATION_SCHEMA and innovator. The constraints query reads SQL Server's catalogue: none here.
		/// </summary>
		private sealed class SqliteDriver : Aras.Teltera.Reporting.Driver
		{
			internal readonly string File = Path.Combine(Path.GetTempPath(), "ssr-" + Guid.NewGuid().ToString("N") + ".db");

			public SqliteDriver(Config config) : base(config, "")
			{
			}

			public override string ConnectionString
			{
				get { return "Data Source=" + File; }
				set { }
			}

			public override IDbConnection CreateConnection()
			{
				return new SqliteConnection(ConnectionString);
			}

			public override IDbCommand CreateCommand(string sql)
			{
				return base.CreateCommand(sql.Replace("INFORMATION_SCHEMA.", "").Replace("innovator.", ""));
			}

			public override IDbDataAdapter CreateDataAdapter(IDbCommand command)
			{
				return new SqliteDataAdapter((SqliteCommand)command);
			}

			public override IDataParameter CreateParameter(string name, object value)
			{
				return new SqliteParameter(ParameterName(name), value);
			}

			public override Teltera.AdHoc.Database.Constraint[] GetConstraints(DatabaseSchema schema)
			{
				return new Teltera.AdHoc.Database.Constraint[0];
			}
		}

		private static HttpWebResponse Get(string page, string token, CookieContainer cookies = null)
		{
			var request = (HttpWebRequest)WebRequest.Create(BaseUrl + "/SelfServiceReporting/" + page);
			request.AllowAutoRedirect = false;
			request.CookieContainer = cookies;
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
		public void LicencePage_IsServed()
		{
			using (var response = (HttpWebResponse)WebRequest.Create(BaseUrl + "/Client/Modules/aras.innovator.Teltera/Views/GetLicense.html").GetResponse())
			{
				Assert.Equal(HttpStatusCode.OK, response.StatusCode);
				Assert.Contains("licence", Body(response));
			}
		}

		[Fact]
		public void RefusedSession_StaysRefused_WithoutAToken()
		{
			var cookies = new CookieContainer();
			using (var response = Get("rs.aspx", AdminToken, cookies))
				Assert.Equal(HttpStatusCode.Found, response.StatusCode);
			Assert.Equal(1, cookies.GetCookies(new Uri(BaseUrl + "/SelfServiceReporting/")).Count);

			foreach (var page in new[] { "rs.aspx", "rs.aspx?wscmd=GetReportListDataLite", "ReportViewer.aspx", "ReportDesigner.aspx" })
				using (var response = Get(page, null, cookies))
					Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
		}

		/// <summary>A page of the app: the engine keeps the session's driver and report set in the page's session.</summary>
		private sealed class SessionPage : IHttpHandler, IRequiresSessionState
		{
			public bool IsReusable
			{
				get { return false; }
			}

			public void ProcessRequest(HttpContext context)
			{
			}
		}

		/// <summary>
		/// The user's session in the engine, as InitializeReporting leaves it, with the driver over SQLite holding the table of
		/// item type Part and a table of no item type.
		/// </summary>
		private SqliteDriver EngineSession(HttpContext context)
		{
			context.Handler = new SessionPage();
			context.Session[Config.SessionConfigKey] = _config;
			AdHocSettings.AdHocConfig = _config;
			var driver = _driver = new SqliteDriver(_config) { NoNeedToCheckLimitations = true };
			AdHocContext.Driver = driver;
			using (var command = driver.CreateCommand(@"CREATE TABLE INFORMATION_SCHEMA.TABLES (TABLE_SCHEMA, TABLE_NAME, TABLE_TYPE);
					CREATE TABLE INFORMATION_SCHEMA.COLUMNS (TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME, DATA_TYPE, ORDINAL_POSITION);
					CREATE TABLE INFORMATION_SCHEMA.ROUTINES (ROUTINE_SCHEMA, ROUTINE_NAME, CREATED, ROUTINE_TYPE);
					CREATE TABLE innovator.ITEMTYPE (ID, NAME, LABEL, INSTANCE_DATA);
					CREATE TABLE innovator.PROPERTY (ID, SOURCE_ID, NAME, DATA_TYPE, DATA_SOURCE, FOREIGN_PROPERTY, LABEL_en);
					CREATE TABLE innovator.PART (ID, NAME, THUMBNAIL, KEYED_NAME);
					INSERT INTO INFORMATION_SCHEMA.TABLES VALUES ('innovator', 'PART', 'BASE TABLE'), ('innovator', 'SYSTEM_LOG', 'BASE TABLE');
					INSERT INTO INFORMATION_SCHEMA.COLUMNS VALUES ('innovator', 'PART', 'ID', 'char', 1), ('innovator', 'PART', 'NAME', 'nvarchar', 2),
						('innovator', 'PART', 'THUMBNAIL', 'nvarchar', 3), ('innovator', 'PART', 'KEYED_NAME', 'nvarchar', 4), ('innovator', 'SYSTEM_LOG', 'MESSAGE', 'nvarchar', 1);
					INSERT INTO innovator.ITEMTYPE VALUES ('IT1', 'Part', 'Part', 'PART');
					INSERT INTO innovator.PROPERTY VALUES ('P1', 'IT1', 'id', 'string', NULL, NULL, 'Id'), ('P2', 'IT1', 'name', 'string', NULL, NULL, 'Name'),
						('P3', 'IT1', 'thumbnail', 'image', NULL, NULL, 'Thumbnail');
					INSERT INTO innovator.PART VALUES ('1', 'P-1', 'vault:///?fileid=F1', 'P-1')"))
			using (command.Connection = driver.ConnectionOpened)
				command.ExecuteNonQuery();
			return driver;
		}

		[Fact]
		public void SchemaLoad_KeepsTheItemTypeTables_WithTheirPropertyColumns()
		{
			// The table without item type metadata is left out before its columns are read; the other keeps its properties' columns.
			var schema = EngineSession(NewContext("rs.aspx", "")).ExctractSchema();
			Assert.Equal(new[] { "[innovator].[PART]" }, schema.Tables.AllKeys);
			Assert.Equal(new[] { "ID", "NAME", "THUMBNAIL" }, schema.Tables["[innovator].[PART]"].Columns.AllKeys);
		}

		[Fact]
		public void ReportRows_PostProcessedByTheSessionConfig()
		{
			// A report of the request's report item: its image field's file references become links into the client.
			var driver = EngineSession(NewContext("rs.aspx", "ITEMID=" + new string('A', 32) + "&CLIENTURL=" + HttpUtility.UrlEncode("http://plm.example/Client")));
			var report = new Report();
			report.Fields.Add(new Field("[innovator].[PART].[THUMBNAIL]") { Url = "__REPLACE_TEXT_WITH_CLICKABLE_IMAGE20x20__" });
			var reportSet = new ReportSet();
			reportSet["Detail"] = report;
			AdHocContext.CurrentReportSet = reportSet;

			var rows = driver.GetDataTable(report, driver.CreateCommand("SELECT THUMBNAIL FROM innovator.PART")).Rows;
			Assert.Equal("AdHocLink(\"vault:///?fileid=F1\",\"http://plm.example/Client/scripts/Innovator.aspx?__REPLACE_TEXT_WITH_CLICKABLE_IMAGE20x20__&StartItem=File:F1\",\"_blank\")", rows[0][0]);
		}

		/// <summary>The designer of ReportDesigner.aspx, its Data Sources control at hand.</summary>
		private sealed class Designer : InnovatorAdHocReportDesigner
		{
			public Designer(Page page)
			{
				Page = page;
			}

			public ControlCollection DataSources
			{
				get
				{
					EnsureChildControls();
					return JoinedTables.Controls;
				}
			}
		}

		/// <summary>A request of the app whose files are those of web/SelfServiceReporting.</summary>
		private sealed class AppRequest : System.Web.Hosting.SimpleWorkerRequest
		{
			private static readonly string Folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../web/SelfServiceReporting"));

			public AppRequest(string page) : base("/SelfServiceReporting", Folder, page, "", TextWriter.Null)
			{
			}

			public override string MapPath(string path)
			{
				return Folder + path.Substring("/SelfServiceReporting".Length);
			}
		}

		[Fact]
		public void Designer_ShowsTheItemTypesTab()
		{
			HttpContext.Current = null;
			var page = new Page();
			// The application's path, as the host sets it: the designer reads its file under it.
			AppDomain.CurrentDomain.SetData(".appVPath", "/SelfServiceReporting");
			try
			{
				EngineSession(NewContext(new HttpContext(new AppRequest("ReportDesigner.aspx"))));
				var tab = new Designer(page).DataSources.OfType<Literal>().Single(c => c.ID == "innItemTypesTab");
				Assert.Contains("Item types", tab.Text);
			}
			finally
			{
				AppDomain.CurrentDomain.SetData(".appVPath", null);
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
