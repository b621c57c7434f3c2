/*
 * Checks the vault's refusals over HTTP through the VaultTests helpers: unknown files, anonymous
 * downloads, chunks out of order or with a wrong checksum, a commit whose client checksum does not
 * match, a reused file id and an upload the server rejects. Each test makes its own new ids, so no
 * test depends on another.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using Xunit;

namespace Vault.Tests
{
	/// <summary>The rules the vault's jobs rest on: ids, access, chunk order and checksums.</summary>
	public class VaultRuleTests
	{
		private static string Id()
		{
			return Guid.NewGuid().ToString("N").ToUpperInvariant();
		}

		private static string Fault(HttpResponseMessage response)
		{
			return response.Content.ReadAsStringAsync().Result;
		}

		[Fact]
		public void Download_UnknownFileIsNotFound()
		{
			var fileId = Id();
			var response = VaultTests.Download(fileId);
			Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
			// The not-found message names the requested id in single quotes.
			Assert.Contains("'" + fileId + "'", Fault(response));
		}

		[Fact]
		public void Download_AnonymousWithoutTokenIsRefused()
		{
			var fileId = VaultTests.Upload("private");
			// A null user sends no auth headers and no token is given, so the body must be a
			// refusal naming anonymous access, not the file.
			var response = VaultTests.Download(fileId, user: null);
			Assert.NotEqual("private", Fault(response));
			Assert.Contains("anonymous", Fault(response));
		}

		[Fact]
		public void ResumableUpload_ChunkOutOfOrderIsRefused()
		{
			var transactionId = VaultTests.BeginTransaction();
			// The first chunk of a new transaction starts at byte 5 of 10, leaving bytes 0-4
			// unsent; the vault answers 500.
			var response = VaultTests.Chunk(transactionId, Id(), Encoding.UTF8.GetBytes("later"), 5, 10);
			Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
			Assert.Contains("out of the range", Fault(response));
		}

		[Fact]
		public void ResumableUpload_ChunkChecksumMismatchIsRefused()
		{
			var transactionId = VaultTests.BeginTransaction();
			var fileId = Id();
			var data = Encoding.UTF8.GetBytes("checked");
			var response = VaultTests.Chunk(transactionId, fileId, data, 0, data.Length, "12345");
			Assert.NotEqual(HttpStatusCode.OK, response.StatusCode);
			Assert.Contains("File chunk checksum mismatch", Fault(response));
		}

		[Fact]
		public void CommitTransaction_ClientChecksumMustMatchTheUpload()
		{
			var transactionId = VaultTests.BeginTransaction();
			var fileId = Id();
			var data = Encoding.UTF8.GetBytes("summed");
			Assert.Equal(HttpStatusCode.OK, VaultTests.Chunk(transactionId, fileId, data, 0, data.Length).StatusCode);

			// The commit carries a checksum that the uploaded content does not match; afterwards,
			// getting the File item must answer a Fault, so no item was created.
			var commit = VaultTests.Form("CommitTransaction",
				VaultTests.FileXml(fileId, "note.txt", "<checksum>00000000000000000000000000000000</checksum>"), transactionId);
			Assert.Contains("Invalid client checksum", Fault(commit));
			Assert.Contains("Fault", VaultTests.Server("<Item type='File' action='get' id='" + fileId + "'/>").OuterXml);
		}
	
		[Fact]
		public void Upload_SameIdAgainIsRefusedAndTheStoredFileKept()
		{
			var fileId = VaultTests.Upload("first");
			var again = VaultTests.Form("ApplyItem", VaultTests.FileXml(fileId, "note.txt"), null, fileId, "second");
			Assert.Contains("already exists", Fault(again));
			// The download still returns the first content, so the refused second upload did not
			// overwrite the stored file.
			Assert.Equal("first", Fault(VaultTests.Download(fileId)));
		}

		[Fact]
		public void Upload_RefusedByTheServerLeavesNoFile()
		{
			var fileId = Id();
			var response = VaultTests.Form("ApplyItem", VaultTests.FileXml(fileId, "note.txt", "<Relationships><Item type='NoSuchType' action='add'/></Relationships>"),
				null, fileId, "refused");
			Assert.Contains("Fault", Fault(response));
			Assert.Empty(VaultTests.StoredFiles(fileId));
			Assert.Null(VaultTests.Server("<Item type='File' action='get' id='" + fileId + "'/>").SelectSingleNode("//Result/Item"));
		}
	}
}
