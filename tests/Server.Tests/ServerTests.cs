/*
 * Integration tests that drive a running server over HTTP and check the text or XML that comes
 * back, either through the IOM connection classes or through raw SOAP and page requests. The base
 * URL comes from PLM_BASE_URL with a loopback default, so every test needs the server running
 * there against the one fixed database. Login returns an Innovator only after a checked login.
 * Post sends one request and returns the body even for error statuses, and BrokerCall and
 * BrokerResult wrap Post for the authentication broker's SOAP methods. The tests share no state
 * beyond the server's data, and several of them read items they expect the database to hold
 * already.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using Aras.IOM;
using Xunit;

namespace Server.Tests
{
	public class ServerTests
	{
		/// <summary>
		/// Database name sent with every login, broker call and raw request; the DbList and
		/// ServerInfo tests also expect it as the first database the server lists.
		/// </summary>
		private const string Database = "InnovatorSolutions";
		/// <summary>
		/// TrimEnd before appending keeps a single slash, so a variable with or without a trailing
		/// slash gives the same base ending in /Server/.
		/// </summary>
		private static readonly string BaseUrl = (Environment.GetEnvironmentVariable("PLM_BASE_URL") ?? "http://127.0.0.1:8780").TrimEnd('/') + "/Server/";

		/// <summary>
		/// Logs in with the given credentials and fails the calling test with the server's error
		/// text if the login answer is an error; the connection is then wrapped in an Innovator for
		/// item calls.
		/// </summary>
		private static Innovator Login(string user = "admin", string password = "innovator")
		{
			var connection = IomFactory.CreateHttpServerConnection(BaseUrl, Database, user, password);
			var login = connection.Login();
			Assert.False(login.isError(), login.getErrorString());
			return IomFactory.CreateInnovator(connection);
		}

		/// <summary>
		/// Sends one request to a page under BaseUrl and returns the whole response body as text. A
		/// null body makes it a GET with no content. headers is read as name, value pairs, so it
		/// needs an even count, because an odd count throws at headers[i + 1].
		/// </summary>
		private static string Post(string page, string soapAction, string body, params string[] headers)
		{
			var request = (HttpWebRequest)WebRequest.Create(BaseUrl + page);
			request.Method = body == null ? "GET" : "POST";
			request.ContentType = "text/xml; charset=utf-8";
			if (soapAction != null)
				request.Headers["SOAPAction"] = soapAction;
			for (int i = 0; i < headers.Length; i += 2)
				request.Headers[headers[i]] = headers[i + 1];
			if (body != null)
			{
				var bytes = Encoding.UTF8.GetBytes(body);
				using (var stream = request.GetRequestStream())
					stream.Write(bytes, 0, bytes.Length);
			}
			WebResponse response;
			// GetResponse throws a WebException for error statuses such as 500; taking ex.Response
			// keeps the server's fault body so tests can assert on refusals, while a failure with
			// no response at all still throws.
			try
			{
				response = request.GetResponse();
			}
			catch (WebException ex) when (ex.Response != null)
			{
				response = ex.Response;
			}
			using (response)
			using (var reader = new StreamReader(response.GetResponseStream()))
				return reader.ReadToEnd();
		}

		/// <summary>
		/// method names both the SOAPAction and the body element, and content is inserted unescaped
		/// as that element's children. The admin password goes in AUTHPASSWORD after hashing
		/// through Innovator.ScalcMD5.
		/// </summary>
		private static string BrokerCall(string method, string content)
		{
			return Post("AuthenticationBroker.asmx", "\"http://tempuri.org/" + method + "\"",
				"<?xml version=\"1.0\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><" + method
				+ " xmlns=\"http://tempuri.org/\">" + content + "</" + method + "></soap:Body></soap:Envelope>",
				"AUTHUSER", "admin", "AUTHPASSWORD", Innovator.ScalcMD5("innovator"), "DATABASE", Database);
		}

		/// <summary>
		/// Matches on local-name so the tempuri namespace of the answer doesn't matter; returns the
		/// first element named method plus Result, or null when there is none.
		/// </summary>
		private static string BrokerResult(string response, string method)
		{
			var doc = new XmlDocument();
			doc.LoadXml(response);
			var result = doc.SelectSingleNode("//*[local-name()='" + method + "Result']");
			return result?.InnerText;
		}

		/// <summary>
		/// Adds a Part with one BOM row, reads it back by number with its relationships, renames
		/// it, then deletes it. The random eight-hex-digit number keeps reruns from matching parts
		/// left by earlier runs.
		/// </summary>
		[Fact]
		public void ItemRoundTrip_AddGetEditDelete()
		{
			var innovator = Login();
			var number = "T-" + Guid.NewGuid().ToString("N").Substring(0, 8);
			var part = innovator.newItem("Part", "add");
			part.setProperty("item_number", number);
			part.setProperty("name", "Bracket");
			var bom = part.createRelationship("Part BOM", "add");
			bom.setProperty("related_id", "A1000000000000000000000000000003");
			bom.setProperty("quantity", "4");
			var added = part.apply();
			Assert.False(added.isError(), added.getErrorString());
			var id = added.getID();

			var query = innovator.newItem("Part", "get");
			query.setProperty("item_number", number);
			query.createRelationship("Part BOM", "get");
			var found = query.apply();
			// Exactly one match, with the same id as the add, and the BOM quantity read back as
			// the string "4".
			Assert.Equal(1, found.getItemCount());
			Assert.Equal(id, found.getID());
			Assert.Equal("4", found.getRelationships("Part BOM").getItemByIndex(0).getProperty("quantity"));

			var edit = innovator.newItem("Part", "edit");
			edit.setID(id);
			edit.setProperty("name", "Bracket, long");
			// Checks both the edit's own answer and a fresh get by id, so the new name was stored
			// and not only echoed.
			Assert.Equal("Bracket, long", edit.apply().getProperty("name"));
			Assert.Equal("Bracket, long", innovator.getItemById("Part", id).getProperty("name"));

			var delete = innovator.newItem("Part", "delete");
			// A delete with no id set must be refused; only after setID does the same item delete
			// the part.
			Assert.True(delete.apply().isError());
			delete.setID(id);
			Assert.False(delete.apply().isError());
			// Reapplying the earlier query item proves the part is gone.
			Assert.True(query.apply().isEmpty());
		}

		/// <summary>
		/// A wrong password must fail the login with an error that names the user.
		/// </summary>
		[Fact]
		public void Login_WrongPasswordFails()
		{
			var wrong = IomFactory.CreateHttpServerConnection(BaseUrl, Database, "admin", "wrong").Login();
			Assert.True(wrong.isError());
			Assert.Contains("Authentication failed for admin", wrong.getErrorString());
		}

		/// <summary>
		/// DbList.aspx is fetched with GET, because the body is null, and its first DB element's id
		/// must be the configured database.
		/// </summary>
		[Fact]
		public void DbList_ListsTheConfiguredDatabases()
		{
			var doc = new XmlDocument();
			doc.LoadXml(Post("DbList.aspx", null, null));
			Assert.Equal(Database, doc.SelectSingleNode("/DBList/DB/@id").Value);
		}

		/// <summary>
		/// ServerInfo.aspx must report version 12.0 and the configured database.
		/// </summary>
		[Fact]
		public void ServerInfo_ComesFromTheConfig()
		{
			var doc = new XmlDocument();
			doc.LoadXml(Post("ServerInfo.aspx", null, null));
			Assert.Equal("12.0", doc.SelectSingleNode("/ServerInfo/Version").InnerText);
			Assert.Equal(Database, doc.SelectSingleNode("/ServerInfo/Databases/Database").InnerText);
		}

		/// <summary>
		/// Gets a download token for one file id. Validation must accept it for that file and
		/// refuse it with an AuthenticationBrokerValidation fault when the token is altered or the
		/// file id differs. Promoting it with the vault account yields a user token that
		/// InnovatorServer.aspx accepts, and the file token no longer validates after that.
		/// </summary>
		[Fact]
		public void DownloadToken_IssuedValidatedAndPromoted()
		{
			// fileId and dbName sit in the data-contract namespace while the method element uses
			// tempuri; param is reused in every call so only the token or the file id varies.
			const string ns = "http://schemas.datacontract.org/2004/07/Aras.AuthenticationBroker";
			var param = "<param><fileId xmlns=\"" + ns + "\">F1000000000000000000000000000001</fileId><dbName xmlns=\"" + ns + "\">" + Database + "</dbName></param>";
			var token = BrokerResult(BrokerCall("GetFileDownloadToken", param), "GetFileDownloadToken");
			Assert.False(string.IsNullOrEmpty(token));

			Assert.DoesNotContain("Fault", BrokerCall("ValidateFileDownloadToken", "<token>" + token + "</token>" + param));
			// Prefixing X changes the token by a single character, which must be enough for a
			// refusal.
			Assert.Contains("AuthenticationBrokerValidation", BrokerCall("ValidateFileDownloadToken", "<token>X" + token + "</token>" + param));
			// Same token for a different file id: the token is bound to the file it was issued
			// for.
			var otherFile = param.Replace("F1000000000000000000000000000001", "A1000000000000000000000000000001");
			Assert.Contains("AuthenticationBrokerValidation", BrokerCall("ValidateFileDownloadToken", "<token>" + token + "</token>" + otherFile));

			var userToken = BrokerResult(BrokerCall("ValidateFileDownloadTokenAndPromote", "<token>" + token + "</token>" + param
				+ "<userName>vault</userName><userPassword>" + Innovator.ScalcMD5("vault") + "</userPassword>"), "ValidateFileDownloadTokenAndPromote");
			// ValidateUser with the promoted token in AUTHUSERTOKEN must answer with the user item
			// whose id the next line checks.
			var asUser = Post("InnovatorServer.aspx", "ValidateUser", "<Item/>", "AUTHUSERTOKEN", userToken, "DATABASE", Database);
			Assert.Contains("<id>30B991F927274FA3829655F50C99472E</id>", asUser);
			// The file token is used up by the promotion.
			Assert.Contains("AuthenticationBrokerValidation", BrokerCall("ValidateFileDownloadToken", "<token>" + token + "</token>" + param));
		}

		/// <summary>
		/// Both the SOAP ConsumeLicense call and License.aspx must answer with a refusal naming
		/// what was asked for: the feature name or 'license info'.
		/// </summary>
		[Fact]
		public void LicenceCalls_AreRefused()
		{
			var service = Post("LicenseManagerWebService.asmx", "\"http://tempuri.org/ConsumeLicense\"",
				"<?xml version=\"1.0\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><ConsumeLicense xmlns=\"http://tempuri.org/\"><featureName>Aras.PDFTron</featureName></ConsumeLicense></soap:Body></soap:Envelope>");
			Assert.Contains("No licence is available for 'Aras.PDFTron'", service);
			Assert.Contains("No licence is available for 'license info'", Post("License.aspx", null, null));
		}

		/// <summary>
		/// A where clause calling an unknown function must be rejected with an error naming that
		/// function, while a plain comparison runs and finds the seeded part.
		/// </summary>
		[Fact]
		public void ItemAnalysis_RefusesFlaggedWhere()
		{
			var innovator = Login();
			var flagged = innovator.applyAML("<AML><Item type='Part' action='get' where=\"[PART].name = fn_x()\"/></AML>");
			Assert.True(flagged.isError());
			Assert.Contains("fn_x", flagged.getErrorString());

			var clean = innovator.applyAML("<AML><Item type='Part' action='get' where=\"[PART].name = 'Wheel'\"/></AML>");
			Assert.Equal("P-1001", clean.getProperty("item_number"));
		}

		/// <summary>
		/// GETDATE and GETUTCDATE pass the where check. A seeded part created up to now is found,
		/// and nothing can have been created after the current UTC time. The comparison signs are
		/// written as &amp;lt; and &amp;gt; because the where is an XML attribute.
		/// </summary>
		[Fact]
		public void ItemAnalysis_AllowedDateFunctionsRunInTheWhere()
		{
			var innovator = Login();
			var past = innovator.applyAML("<AML><Item type='Part' action='get' where=\"[PART].created_on &lt;= GETDATE() AND [PART].item_number = 'P-1000'\"/></AML>");
			Assert.Equal("Frame", past.getProperty("name"));
			Assert.True(innovator.applyAML("<AML><Item type='Part' action='get' where=\"[PART].created_on &gt; GETUTCDATE()\"/></AML>").isEmpty());
		}

		/// <summary>
		/// Posts a new Part whose item_number equals an existing part's, with one rule over
		/// item_number. The existing item must come back as a conflict under the rule's name, with
		/// the same header authentication the broker calls use.
		/// </summary>
		[Fact]
		public void ConflictDetection_FindsOtherItemsWithTheRuleProperties()
		{
			var response = Post("ConflictDetectionWebService.asmx", "\"http://www.aras.com/CheckForConflicts\"",
				"<?xml version=\"1.0\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><CheckForConflicts xmlns=\"http://www.aras.com/\">"
				+ "<configurationElement><Item type=\"Part\" id=\"NEW\"><item_number>P-1001</item_number></Item></configurationElement>"
				+ "<rules><ServiceConflictDetectionRule><Name>unique number</Name><ItemType>Part</ItemType><Properties><string>item_number</string></Properties></ServiceConflictDetectionRule></rules>"
				+ "</CheckForConflicts></soap:Body></soap:Envelope>",
				"AUTHUSER", "admin", "AUTHPASSWORD", Innovator.ScalcMD5("innovator"), "DATABASE", Database);
			Assert.Contains("<ItemId>A1000000000000000000000000000002</ItemId>", response);
			Assert.Contains("<RuleName>unique number</RuleName>", response);
		}

		/// <summary>
		/// Gets an OAuth access token with the password grant and adds one unexpired and one
		/// expired message for the same user. Through ProxyPage.aspx with the bearer token,
		/// GetNotifications must return only the unexpired message, and Logoff answers with an
		/// empty Result.
		/// </summary>
		[Fact]
		public void NotificationProxy_RelaysGetNotificationsAndLogoffWithAToken()
		{
			var form = new System.Collections.Specialized.NameValueCollection { { "grant_type", "password" }, { "client_id", "IOMApp" }, { "username", "admin" },
				{ "password", Innovator.ScalcMD5("innovator") }, { "database", Database }, { "scope", "openid Innovator" } };
			// '..' climbs out of the Server folder to the token endpoint beside it; the password
			// is hashed like the other logins.
			var tokenAnswer = Encoding.UTF8.GetString(new WebClient().UploadValues(BaseUrl + "../oauthserver/connect/token", form));
			// Pulls access_token out of the JSON with a regex; if the answer has none,
			// Groups[1].Value is empty and the header is just 'Bearer '.
			var bearer = new[] { "Authorization", "Bearer " + System.Text.RegularExpressions.Regex.Match(tokenAnswer, "\"access_token\":\"([^\"]+)\"").Groups[1].Value };
			var title = Guid.NewGuid().ToString("N");
			var added = Login().applyAML("<AML><Item type='Message' action='add'><title>" + title + "</title><user_id>30B991F927274FA3829655F50C99472E</user_id><expiration_date>2099-01-01T00:00:00</expiration_date></Item>"
				+ "<Item type='Message' action='add'><title>expired " + title + "</title><user_id>30B991F927274FA3829655F50C99472E</user_id><expiration_date>2000-01-01T00:00:00</expiration_date></Item></AML>");
			Assert.False(added.isError(), added.getErrorString());

			var notifications = Post("ProxyPage.aspx", "GetNotifications", "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body><GetNotifications><Parameters>"
				+ "<CurrentUserID>30B991F927274FA3829655F50C99472E</CurrentUserID><DateTime>2026-01-01T00:00:00</DateTime></Parameters></GetNotifications></SOAP-ENV:Body></SOAP-ENV:Envelope>", bearer);
			// The surrounding tags make this match only the unexpired message, since the expired
			// title also contains the bare guid.
			Assert.Contains("<title>" + title + "</title>", notifications);
			Assert.DoesNotContain("expired " + title, notifications);

			var logoff = Post("ProxyPage.aspx", "Logoff", "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body><Logoff/></SOAP-ENV:Body></SOAP-ENV:Envelope>", bearer);
			Assert.Contains("<SOAP-ENV:Body><Result /></SOAP-ENV:Body>", logoff);
		}
	}
}
