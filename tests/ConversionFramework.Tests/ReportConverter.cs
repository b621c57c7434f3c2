using System.Collections.Generic;
using System.IO;
using Aras.ConversionFramework.Converter;
using Aras.IOM;

namespace ConversionFramework.TestConverter
{
	/// <summary>
	/// The tests' converter, registered in /ConversionServer's web.config as "TestReport" and put in its
	/// bin/ by the tests: it reports the task's file name read through the server connection it was
	/// given, whether its sandbox folder exists, and the task's user data.
	/// </summary>
	public class ReportConverter : IConverter
	{
		string folder;

		public IList<FileConversionResult> Convert(ConversionContext context)
		{
			folder = context.ConversionTempFolder;
			var file = new Innovator(context.Connection).getItemById("File", context.ConversionTask.FileID);
			var status = (file == null ? "(no file)" : file.getProperty("filename")) + "|" + Directory.Exists(context.ConversionTempFolder)
				+ "|" + Path.GetFileName(context.ConversionTempFolder) + "|" + context.ConversionTask.UserData;
			return new List<FileConversionResult> { new FileConversionResult(context.ConversionTask.FileID, status) };
		}

		/// <summary>Like a converter that holds its files until disposed, it still writes into the sandbox folder here.</summary>
		public void Dispose()
		{
			if (folder != null)
				File.WriteAllText(Path.Combine(folder, "disposed.log"), "");
		}
	}
}
