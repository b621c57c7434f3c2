/*
 * Runs an Excel export as a conversion-framework task. It consumes a feature license, reads the
 * document id, type name and user name from the task's JSON user data, and builds the view data
 * for that document. The workbook starts from the template file named in the export settings, or
 * from an embedded blank workbook. It is filled in place in the conversion temp folder, then
 * uploaded, and each uploaded file is returned with the label "Excel". All vault work happens
 * inside one VaultManager, which is disposed when Convert returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Aras.ConversionFramework.Converter;
using Aras.ConversionFramework.Utilities;
using Aras.Cmf.Publishing.Core;
using Aras.IOM;
using System.Web.Script.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace Aras.Cmf.Publishing.Excel
{
	[SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
	public class ExcelExportConverter : IConverter
	{
		private const string FeatureName = "Aras.CMFExportToExcel";

		[SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
		public void Dispose()
		{
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The JSON must contain the keys documentId, documentTypeName and username; a missing key
		/// throws KeyNotFoundException from the dictionary indexer.
		/// </summary>
		public IList<FileConversionResult> Convert(ConversionContext context)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			var innovator = IomFactory.CreateInnovator(context.Connection);
			innovator.ConsumeLicense(FeatureName);
	
			var userData = new JavaScriptSerializer().Deserialize<Dictionary<string, string>>(context.ConversionTask.UserData);

			var documentId = userData["documentId"];
			var documentTypeName = userData["documentTypeName"];
			var userName = userData["username"];

			using (var vaultManager = new VaultManager(context.Connection, context.ConversionTempFolder))
			{
				var docEditorExcel = new DocumentEditorExcel(innovator);
				ExportViewData exportViewData = docEditorExcel.GetExportViewData(documentTypeName, documentId, null);
				// Set before Export so the settings passed to it already carry the user name.
				exportViewData.ExcelExportSettings.CustomProperties["Aras Document Publisher Name"] = userName;

				string templateFileId = exportViewData.ExcelExportSettings.TemplateFileId;

				FileInfo excelTemplateFile = GetExcelTemplateFile(context.ConversionTempFolder, templateFileId, vaultManager);

				var excelExport = new ExcelExport(vaultManager);

				// Export receives the template file's own path, so that same file is the one
				// uploaded next.
				excelExport.Export(excelTemplateFile.FullName, exportViewData.SpreadsheetData, exportViewData.ExcelExportSettings);

				var filesResult = vaultManager.UploadFiles(new List<FileInfo>() { excelTemplateFile });

				return filesResult
					.Select(file => new FileConversionResult(file.Value, "Excel"))
					.ToList();
			}
		}

		/// <summary>
		/// A null or empty id selects the embedded blank workbook, copied to report.xlsx in the
		/// temp folder; File.Create overwrites any existing file of that name. Otherwise the file
		/// is downloaded and taken from the result by its id.
		/// </summary>
		private static FileInfo GetExcelTemplateFile(string conversionTempFolder, string fileId, VaultManager vaultManager)
		{
			if (string.IsNullOrEmpty(fileId))
			{ //Use Blank Template File
				var tempFileName = Path.Combine(conversionTempFolder, "report.xlsx");
				var assembly = Assembly.GetExecutingAssembly();
				var resourceName = "Aras.Cmf.Publishing.Excel.blank.xlsx";

				using (var stream = assembly.GetManifestResourceStream(resourceName))
				{
					using (var fileStream = File.Create(tempFileName))
					{
						stream.CopyTo(fileStream);
					}
				}
				return new FileInfo(tempFileName);
			}
			else
			{ //Use Template File from Aras File Vault
				var downloadResult = vaultManager.DownloadFiles(new List<string>() { fileId });
				return downloadResult[fileId];
			}
		}
	}
}
