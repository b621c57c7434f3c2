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
		public IList<FileConversionResult> Convert(ConversionContext context)
		{
			var file = new Innovator(context.Connection).getItemById("File", context.ConversionTask.FileID);
			var status = (file == null ? "(no file)" : file.getProperty("filename")) + "|" + Directory.Exists(context.ConversionTempFolder)
				+ "|" + Path.GetFileName(context.ConversionTempFolder) + "|" + context.ConversionTask.UserData;
			return new List<FileConversionResult> { new FileConversionResult(context.ConversionTask.FileID, status) };
		}

		public void Dispose()
		{
		}
	}
}
