using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Aras.Cryptography;
using Aras.IOM;
using Xunit;

namespace Vault.Tests
{
	/// <summary>The vault's jobs over HTTP: upload, download, transactions, resumable upload, download tokens, admin actions.</summary>
	public class VaultTests
	{
		private const string Database = "InnovatorSolutions";
		private static readonly string BaseUrl = (Environment.GetEnvironmentVariable("PLM_BASE_URL") ?? "http://127.0.0.1:8780").TrimEnd('/');
		private static readonly string VaultUrl = BaseUrl + "/Vault/VaultServer.aspx";
		private static readonly HttpClient Client = new HttpClient();

		/// <summary>The vault's file store, as its config names it.</summary>
		private static string LocalPath(string app = "Vault")
		{
			var config = new XmlDocument();
			config.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../web/" + app + "/VaultServerConfig.xml"));
			return config.SelectSingleNode("/VaultServer/LocalPath").InnerText;
		}

		private static string NewId()
		{
			return Guid.NewGuid().ToString("N").ToUpperInvariant();
		}

		private static HttpRequestMessage Request(HttpMethod method, string url, string soapAction, string user = "admin", string password = "innovator")
		{
			var request = new HttpRequestMessage(method, url);
			if (soapAction != null)
				request.Headers.Add("SOAPACTION", soapAction);
			if (user != null)
			{
				request.Headers.Add("AUTHUSER", user);
				request.Headers.Add("AUTHPASSWORD", Innovator.ScalcMD5(password));
				request.Headers.Add("DATABASE", Database);
			}
			return request;
		}

		private static HttpResponseMessage Send(HttpRequestMessage request)
		{
			return Client.SendAsync(request).Result;
		}

		private static string Text(HttpResponseMessage response)
		{
			return response.Content.ReadAsStringAsync().Result;
		}

		internal static HttpResponseMessage Form(string soapAction, string xmlData, string transactionId = null, string fileId = null, string content = null)
		{
			var request = Request(HttpMethod.Post, VaultUrl, soapAction);
			if (transactionId != null)
				request.Headers.Add("TRANSACTIONID", transactionId);
			var form = new MultipartFormDataContent();
			if (xmlData != null)
				form.Add(new StringContent(xmlData), "XMLdata");
			if (fileId != null)
				form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(content)), fileId, "note.txt");
			request.Content = form;
			return Send(request);
		}

		internal static string FileXml(string fileId, string filename, string extra = "")
		{
			return "<ApplyItem><Item type='File' action='add' id='" + fileId + "'><filename>" + filename + "</filename>" + extra + "</Item></ApplyItem>";
		}

		internal static string Upload(string content)
		{
			var fileId = NewId();
			var response = Form("ApplyItem", FileXml(fileId, "note.txt"), null, fileId, content);
			Assert.True(response.StatusCode == HttpStatusCode.OK, Text(response));
			return fileId;
		}

		internal static HttpResponseMessage Download(string fileId, string user = "admin", string token = null, string range = null)
		{
			var url = VaultUrl + "?dbName=" + Database + "&fileID=" + fileId + "&fileName=note.txt" + (token == null ? "" : "&token=" + token);
			var request = Request(HttpMethod.Get, url, null, user);
			if (range != null)
				request.Headers.Range = RangeHeaderValue.Parse(range);
			return Send(request);
		}

		internal static string BeginTransaction()
		{
			var response = Send(Request(HttpMethod.Post, VaultUrl, "BeginTransaction"));
			var text = Text(response);
			var doc = new XmlDocument();
			doc.LoadXml(text);
			var result = doc.SelectSingleNode("//BeginTransactionResponse/Result");
			Assert.True(result != null, text);
			return result.InnerText;
		}

		internal static HttpResponseMessage Chunk(string transactionId, string fileId, byte[] data, long from, long total, string checksum = null)
		{
			var request = Request(HttpMethod.Post, VaultUrl + "?fileId=" + fileId, "UploadFile");
			request.Headers.Add("TRANSACTIONID", transactionId);
			request.Content = new ByteArrayContent(data);
			request.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = "note.txt" };
			request.Content.Headers.ContentRange = new ContentRangeHeaderValue(from, from + data.Length - 1, total);
			if (checksum != null)
			{
				request.Content.Headers.Add("Aras-Content-Range-Checksum", checksum);
				request.Content.Headers.Add("Aras-Content-Range-Checksum-Type", "xxHashAsUInt32AsDecimalString");
			}
			return Send(request);
		}

		/// <summary>Runs AML on /Server as admin; the SOAP answer.</summary>
		internal static XmlDocument Server(string aml, string action = "ApplyItem")
		{
			var request = Request(HttpMethod.Post, BaseUrl + "/Server/InnovatorServer.aspx", action);
			request.Content = new StringContent(aml, Encoding.UTF8, "text/xml");
			var doc = new XmlDocument();
			doc.LoadXml(Text(Send(request)));
			return doc;
		}

		internal static string[] StoredFiles(string fileId, string app = "Vault")
		{
			var folder = Path.Combine(LocalPath(app), Database, fileId.Substring(0, 1), fileId.Substring(1, 2), fileId.Substring(3));
			return Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
		}

		private static string AdminAction(string action, string fileId, string user = "vadmin", string password = "vadmin")
		{
			return AdminAction(action, "<Item type='File' id='" + fileId + "'/>", user, password, true);
		}

		private static string AdminAction(string action, string item, string user, string password, bool asItem)
		{
			var request = Request(HttpMethod.Post, VaultUrl, action, user, password);
			request.Content = new StringContent("<SOAP-ENV:Envelope xmlns:SOAP-ENV='http://schemas.xmlsoap.org/soap/envelope/'><SOAP-ENV:Body><"
				+ action + ">" + item + "</" + action + "></SOAP-ENV:Body></SOAP-ENV:Envelope>", Encoding.UTF8, "text/xml");
			return Text(Send(request));
		}

		private static string Md5(string text)
		{
			using (var md5 = MD5.Create())
				return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "");
		}

		[Fact]
		public void ApplyItem_UploadStoresFileAndAddsLocatedFileItem()
		{
			var fileId = Upload("hello vault");

			Assert.Equal("hello vault", File.ReadAllText(StoredFiles(fileId).Single()));
			var answer = Server("<Item type='File' action='get' id='" + fileId + "'><Relationships><Item type='Located' action='get'/></Relationships></Item>");
			Assert.Equal("note.txt", answer.SelectSingleNode("//Result/Item/filename")?.InnerText);
			Assert.Equal("text/plain", answer.SelectSingleNode("//Result/Item/mimetype")?.InnerText);
			Assert.Equal("67BBB9204FE84A8981ED8313049BA06C", answer.SelectSingleNode("//Item[@type='Located']/related_id")?.InnerText);
		}

		[Fact]
		public void ReplicationQueue_TargetVaultFetchesTheFile_OrTheTransactionFails()
		{
			const string source = "67BBB9204FE84A8981ED8313049BA06C", target = "9D2C4B6A8E0F41A3B5C7D9E1F3A5B7C9";
			var fileId = Upload("replicate me");
			// A File item whose content no vault holds: the source vault refuses it.
			var missingId = Server("<Item type='File' action='add'><filename>note.txt</filename></Item>").SelectSingleNode("//Result/Item/@id").Value;
			Func<string, string> queue = id => Server("<Item type='ReplicationTxn' action='add'><file_id>" + id + "</file_id><from_vault>" + source + "</from_vault><to_vault>" + target
				+ "</to_vault><replication_type>Copy</replication_type><replication_status>Pending</replication_status></Item>").SelectSingleNode("//Result/Item/@id").Value;
			var copied = queue(fileId);
			var refused = queue(missingId);

			Assert.Equal("OK", Server("<Item max_batch='25' vault_timeout='30000'/>", "ProcessReplicationQueue").SelectSingleNode("//Result")?.InnerText);

			Func<string, XmlNode> txn = id => Server("<Item type='ReplicationTxn' action='get' id='" + id + "'/>").SelectSingleNode("//Result/Item");
			Assert.Equal("Completed", txn(copied)["replication_status"].InnerText);
			Assert.Equal("replicate me", File.ReadAllText(StoredFiles(fileId, "Vault2").Single()));
			Assert.Equal("Failed", txn(refused)["replication_status"].InnerText);
			Assert.Contains("Failed to download file from the source vault", txn(refused)["error_msg"].InnerText);
		}

		[Fact]
		public void Download_WholeFileAndOneRange()
		{
			var fileId = Upload("0123456789");

			var whole = Download(fileId);
			Assert.Equal(HttpStatusCode.OK, whole.StatusCode);
			Assert.Equal("0123456789", Text(whole));
			Assert.Equal("text/plain", whole.Content.Headers.ContentType.MediaType);

			var part = Download(fileId, range: "bytes=2-4");
			Assert.Equal(HttpStatusCode.PartialContent, part.StatusCode);
			Assert.Equal("234", Text(part));
			Assert.Equal("bytes 2-4/10", part.Content.Headers.ContentRange.ToString());
		}

		[Fact]
		public void Download_SeveralRangesAsMultipartByteranges()
		{
			var content = string.Concat(Enumerable.Range(0, 3000).Select(i => (char)('A' + i % 26)));
			var fileId = Upload(content);

			var parts = Download(fileId, range: "bytes=0-2,10-12,2990-");
			Assert.Equal(HttpStatusCode.PartialContent, parts.StatusCode);
			Assert.Equal("multipart/byteranges", parts.Content.Headers.ContentType.MediaType);
			var boundary = parts.Content.Headers.ContentType.Parameters.Single(p => p.Name == "boundary").Value;
			var expected = string.Concat(new[] { new[] { 0, 2 }, new[] { 10, 12 }, new[] { 2990, 2999 } }.Select(r => "--" + boundary
				+ "\r\nContent-Type: text/plain\r\nContent-Range: bytes " + r[0] + "-" + r[1] + "/3000\r\n\r\n" + content.Substring(r[0], r[1] - r[0] + 1) + "\r\n"));
			Assert.Equal(expected + "--" + boundary + "--\r\n\r\n", Text(parts));
			Assert.Equal(HttpStatusCode.RequestedRangeNotSatisfiable, Download(fileId, range: "bytes=3000-").StatusCode);
		}

		[Fact]
		public void ResumableUpload_ChunksCommittedWithChecksumAndSize()
		{
			var transactionId = BeginTransaction();
			var fileId = NewId();
			var first = Encoding.UTF8.GetBytes("hello ");
			var second = Encoding.UTF8.GetBytes("chunks");
			var checksum = BitConverter.ToUInt32(new XxHash32AlgorithmBuilder().Build().ComputeHash(first), 0).ToString();
			Assert.Equal(HttpStatusCode.OK, Chunk(transactionId, fileId, first, 0, 12, checksum).StatusCode);
			Assert.Equal(HttpStatusCode.OK, Chunk(transactionId, fileId, second, 6, 12).StatusCode);

			var commit = Form("CommitTransaction", FileXml(fileId, "note.txt"), transactionId);
			var text = Text(commit);
			Assert.True(commit.StatusCode == HttpStatusCode.OK, text);
			var stored = Server("<Item type='File' action='get' id='" + fileId + "'/>");
			Assert.Equal(Md5("hello chunks"), stored.SelectSingleNode("//Result/Item/checksum")?.InnerText);
			Assert.Equal("12", stored.SelectSingleNode("//Result/Item/file_size")?.InnerText);
			Assert.Equal("hello chunks", Text(Download(fileId)));
		}

		[Fact]
		public void RollbackTransaction_DropsItsFiles()
		{
			var transactionId = BeginTransaction();
			var fileId = NewId();
			Assert.Equal(HttpStatusCode.OK, Chunk(transactionId, fileId, Encoding.UTF8.GetBytes("gone"), 0, 4).StatusCode);
			var transactionFolder = Path.Combine(LocalPath(), Database, ".transactions", transactionId);
			Assert.True(Directory.Exists(transactionFolder));

			var rollback = Form("RollbackTransaction", null, transactionId);
			Assert.Equal(HttpStatusCode.OK, rollback.StatusCode);
			Assert.False(Directory.Exists(transactionFolder));
			// The transaction is gone: a commit under its id has nothing to commit.
			Assert.NotEqual(HttpStatusCode.OK, Form("CommitTransaction", FileXml(fileId, "note.txt"), transactionId).StatusCode);
		}

		[Fact]
		public void DownloadToken_FromBrokerServesOnce()
		{
			var fileId = Upload("by token");
			var request = Request(HttpMethod.Post, BaseUrl + "/Server/AuthenticationBroker.asmx", null);
			request.Headers.Add("SOAPAction", "\"http://tempuri.org/GetFileDownloadToken\"");
			const string ns = "http://schemas.datacontract.org/2004/07/Aras.AuthenticationBroker";
			request.Content = new StringContent("<?xml version='1.0'?><soap:Envelope xmlns:soap='http://schemas.xmlsoap.org/soap/envelope/'><soap:Body>"
				+ "<GetFileDownloadToken xmlns='http://tempuri.org/'><param><fileId xmlns='" + ns + "'>" + fileId + "</fileId><dbName xmlns='" + ns + "'>"
				+ Database + "</dbName></param></GetFileDownloadToken></soap:Body></soap:Envelope>", Encoding.UTF8, "text/xml");
			var doc = new XmlDocument();
			doc.LoadXml(Text(Send(request)));
			var token = doc.SelectSingleNode("//*[local-name()='GetFileDownloadTokenResult']").InnerText;

			var first = Download(fileId, user: null, token: token);
			Assert.Equal(HttpStatusCode.OK, first.StatusCode);
			Assert.Equal("by token", Text(first));
			Assert.NotEqual("by token", Text(Download(fileId, user: null, token: token)));
		}

		[Fact]
		public void AdminActions_RecycleAndRestoreForVaultAdminOnly()
		{
			var fileId = Upload("recycled");
			Assert.Contains("Authentication failed", AdminAction("PrepareDeleteFile", fileId, "admin", "innovator"));
			Assert.Single(StoredFiles(fileId));

			Assert.Contains("<Result>Ok</Result>", AdminAction("PrepareDeleteFile", fileId));
			Assert.Empty(StoredFiles(fileId));
			Assert.True(File.Exists(Path.Combine(LocalPath(), "VaultRecycleBin", Database, fileId.Substring(0, 1), fileId.Substring(1, 2), fileId.Substring(3), "note.txt")));

			Assert.Contains("<Result>Ok</Result>", AdminAction("RestoreFile", fileId));
			Assert.Equal("recycled", Text(Download(fileId)));
		}
	
		[Fact]
		public void AdminActions_CloneRenameAndConfirmDelete()
		{
			var fileId = Upload("cloned");
			var cloneId = NewId();
			Assert.Contains("<Result>Ok</Result>", AdminAction("CloneFile", "<Item type='File' oldId='" + fileId + "' newId='" + cloneId
				+ "'><old_file_name>note.txt</old_file_name></Item>", "vadmin", "vadmin", true));
			Assert.Equal("cloned", File.ReadAllText(StoredFiles(cloneId).Single()));

			Assert.Contains("<Result>Ok</Result>", AdminAction("RenameFile", "<Item type='File' id='" + cloneId + "' oldName='note.txt' newName='copy.txt'/>", "vadmin", "vadmin", true));
			Assert.Equal("copy.txt", Path.GetFileName(StoredFiles(cloneId).Single()));

			Assert.Contains("<Result>Ok</Result>", AdminAction("PrepareDeleteFile", cloneId));
			Assert.Contains("<Result>Ok</Result>", AdminAction("ConfirmDeleteFile", cloneId));
			Assert.Empty(StoredFiles(cloneId));
			Assert.False(Directory.Exists(Path.Combine(LocalPath(), "VaultRecycleBin", Database, cloneId.Substring(0, 1), cloneId.Substring(1, 2), cloneId.Substring(3))));
			Assert.Equal("cloned", Text(Download(fileId)));
		}

		[Fact]
		public void AdminActions_CloneOntoARecycledFileStoresItInThePermanentContainer()
		{
			var recycledId = Upload("old");
			Assert.Contains("<Result>Ok</Result>", AdminAction("PrepareDeleteFile", recycledId));
			var sourceId = Upload("new");

			Assert.Contains("<Result>Ok</Result>", AdminAction("CloneFile", "<Item type='File' oldId='" + sourceId + "' newId='" + recycledId
				+ "'><old_file_name>note.txt</old_file_name></Item>", "vadmin", "vadmin", true));
			Assert.Equal("new", File.ReadAllText(StoredFiles(recycledId).Single()));
		}
	
		/// <summary>An access token of admin from the OAuth server.</summary>
		private static string BearerToken()
		{
			var form = new FormUrlEncodedContent(new[]
			{
				new System.Collections.Generic.KeyValuePair<string, string>("grant_type", "password"),
				new System.Collections.Generic.KeyValuePair<string, string>("client_id", "IOMApp"),
				new System.Collections.Generic.KeyValuePair<string, string>("username", "admin"),
				new System.Collections.Generic.KeyValuePair<string, string>("password", Innovator.ScalcMD5("innovator")),
				new System.Collections.Generic.KeyValuePair<string, string>("database", Database),
				new System.Collections.Generic.KeyValuePair<string, string>("scope", "openid Innovator")
			});
			return System.Text.RegularExpressions.Regex.Match(Text(Client.PostAsync(BaseUrl + "/oauthserver/connect/token", form).Result),
				"\"access_token\"\\s*:\\s*\"([^\"]+)\"").Groups[1].Value;
		}

		[Fact]
		public void BearerToken_UploadRunsAsTheTokensUser()
		{
			var token = BearerToken();
			var fileId = NewId();
			var request = Request(HttpMethod.Post, VaultUrl, "ApplyItem", null);
			request.Headers.Add("Authorization", "Bearer " + token);
			var upload = new MultipartFormDataContent();
			upload.Add(new StringContent(FileXml(fileId, "note.txt")), "XMLdata");
			upload.Add(new ByteArrayContent(Encoding.UTF8.GetBytes("by bearer")), fileId, "note.txt");
			request.Content = upload;
			var response = Send(request);

			Assert.True(response.StatusCode == HttpStatusCode.OK, Text(response));
			Assert.Equal("30B991F927274FA3829655F50C99472E", Server("<Item type='File' action='get' id='" + fileId + "'/>").SelectSingleNode("//Result/Item/created_by_id")?.InnerText);
			Assert.Single(StoredFiles(fileId));
		}

		private static HttpResponseMessage OData(string token, string method, string transactionId = null, HttpContent content = null)
		{
			var request = Request(HttpMethod.Post, BaseUrl + "/Vault/odata/vault." + method, null, null);
			request.Headers.Add("Authorization", "Bearer " + token);
			if (transactionId != null)
				request.Headers.Add("TRANSACTIONID", transactionId);
			request.Content = content;
			return Send(request);
		}

		private static string ODataBeginTransaction(string token)
		{
			var text = Text(OData(token, "BeginTransaction"));
			var transactionId = System.Text.RegularExpressions.Regex.Match(text, "^\\{\"transactionId\":\"(\\w+)\"\\}$").Groups[1].Value;
			Assert.True(transactionId.Length > 0, text);
			return transactionId;
		}

		[Fact]
		public void OData_UploadAndBatchCommitCreateTheFile_RollbackDropsATransaction()
		{
			var token = BearerToken();
			var transactionId = ODataBeginTransaction(token);
			var fileId = NewId();
			var chunk = new ByteArrayContent(Encoding.UTF8.GetBytes("odata chunk"));
			chunk.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = "odata.txt" };
			chunk.Headers.ContentRange = new ContentRangeHeaderValue(0, 10, 11);
			Assert.Equal(HttpStatusCode.OK, OData(token, "UploadFile?fileId=" + fileId, transactionId, chunk).StatusCode);

			var batch = new StringContent("--batch_1\r\nContent-Type: application/http\r\n\r\nPOST File HTTP/1.1\r\nContent-Type: application/json\r\n\r\n{\"id\":\""
				+ fileId + "\",\"filename\":\"odata.txt\"}\r\n--batch_1--\r\n");
			batch.Headers.ContentType = MediaTypeHeaderValue.Parse("multipart/mixed; boundary=batch_1");
			var commit = Text(OData(token, "CommitTransaction", transactionId, batch));
			Assert.Contains("HTTP/1.1 201 Created", commit);
			Assert.Contains("\"id\":\"" + fileId + "\",\"filename\":\"odata.txt\"", commit);
			Assert.Equal("odata.txt", Server("<Item type='File' action='get' id='" + fileId + "'/>").SelectSingleNode("//Result/Item/filename")?.InnerText);
			Assert.Equal("odata chunk", File.ReadAllText(StoredFiles(fileId).Single()));

			var open = ODataBeginTransaction(token);
			Assert.Equal(HttpStatusCode.OK, OData(token, "RollbackTransaction", open).StatusCode);
			Assert.Contains("was not found", Text(OData(token, "RollbackTransaction", open)));
			var unknown = OData(token, "Unknown");
			Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
			Assert.StartsWith("{\"error\":{\"code\":\"400\"", Text(unknown));
		}
	}
}
