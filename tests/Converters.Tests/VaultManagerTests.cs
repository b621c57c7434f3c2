/*
 * Uploads two files that share a name from different folders, then downloads them again by their
 * ids. Each test gets its own temp folder, which the constructor creates and Dispose deletes
 * recursively; xUnit builds a new instance for each test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Aras.ConversionFramework.Utilities;
using Xunit;

namespace Converters.Tests
{
	/// <summary>The conversion framework's vault manager against /Vault: what converters download and upload.</summary>
	public class VaultManagerTests : IDisposable
	{
		private readonly string _folder = Path.Combine(Path.GetTempPath(), "cvt-" + Web.NewId());

		public VaultManagerTests()
		{
			Directory.CreateDirectory(_folder);
		}

		public void Dispose()
		{
			Directory.Delete(_folder, true);
		}

		[Fact]
		public void UploadedFilesComeBackByTheirNewIdsUnderTheirNames()
		{
			var first = new FileInfo(Path.Combine(_folder, "report.xlsx"));
			// Same file name in a subfolder, so ids and downloads must not collide by name.
			var second = new FileInfo(Path.Combine(Directory.CreateDirectory(Path.Combine(_folder, "b")).FullName, "report.xlsx"));
			File.WriteAllText(first.FullName, "first");
			File.WriteAllText(second.FullName, "second");
			using (var vault = new VaultManager(Web.Connect(), _folder))
			{
				var ids = vault.UploadFiles(new List<FileInfo> { first, second });
				Assert.NotEqual(ids[first], ids[second]);

				// The first id is requested twice; the result is keyed by id, so the duplicate
				// collapses to two entries.
				var downloaded = vault.DownloadFiles(new[] { ids[first], ids[second], ids[first] });
				Assert.IsType<Dictionary<string, FileInfo>>(downloaded);
				Assert.Equal(2, downloaded.Count);
				Assert.Equal("report.xlsx", downloaded[ids[second]].Name);
				// The contents prove that each id got its own file, although both are named
				// report.xlsx.
				Assert.Equal("first", File.ReadAllText(downloaded[ids[first]].FullName));
				Assert.Equal("second", File.ReadAllText(downloaded[ids[second]].FullName));
			}
		}
	}
}
