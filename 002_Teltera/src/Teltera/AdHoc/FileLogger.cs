/*
 * Writes report load and save events as lines appended to a text file. Execution events are
 * ignored. Each write opens the file in append mode, writes one line and closes it, so no handle
 * stays open between calls.
 */
namespace Teltera.AdHoc
{
	using Teltera.AdHoc;
	using System;
	using System.IO;
	using System.Web;

	public class FileLogger : AdHocLogger
	{
		private string fileName;

		public override void OnReportLoad(string name, ReportSet report)
		{
			// Append mode creates the file if it is missing and never truncates earlier entries.
			StreamWriter streamWriter = new StreamWriter(fileName, true);
			// The resource string is a format taking the report name as {0} and the current time
			// as {1}.
			streamWriter.WriteLine(Resources.ReportIsLoaded, name, DateTime.Now);
			streamWriter.Close();
		}

		public override void OnReportSave(string name, ReportSet report)
		{
			StreamWriter streamWriter = new StreamWriter(fileName, true);
			streamWriter.WriteLine(Resources.ReportIsSaved, name, DateTime.Now);
			streamWriter.Close();
		}

		public override void OnReportExecute(Report report)
		{
		}

		public FileLogger(string fileName)
		{
			// A null name falls back to adhoc.log in the web application's root, which needs a
			// live HttpContext at construction time.
			if (fileName == null)
			{
				fileName = HttpContext.Current.Server.MapPath("adhoc.log");
			}
			this.fileName = fileName;
		}

		public FileLogger() : this(null)
		{
		}
	}
}
