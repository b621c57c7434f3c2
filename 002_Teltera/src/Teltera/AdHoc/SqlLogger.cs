/*
 * Appends the SQL text of each executed report, stamped with the current time, to a log file. Load
 * and save events are ignored. The file is opened in append mode and closed on every write.
 */
namespace Teltera.AdHoc
{
	using Teltera.AdHoc;
	using System;
	using System.IO;
	using System.Web;

	public class SqlLogger : AdHocLogger
	{
		private string fileName;

		public override void OnReportLoad(string name, ReportSet report)
		{
		}

		public override void OnReportSave(string name, ReportSet report)
		{
		}

		public override void OnReportExecute(Report report)
		{
			StreamWriter streamWriter = new StreamWriter(fileName, true);
			// The format puts the time ({1}) before the SQL ({0}), separated by a newline, and
			// ends with blank lines between entries.
			streamWriter.WriteLine("{1}: \n{0}\n\n", report.SQL, DateTime.Now);
			streamWriter.Close();
		}

		public SqlLogger(string fileName)
		{
			// Without a name it logs to adhoc.log in the application root, which requires
			// HttpContext.Current.
			if (fileName == null)
			{
				fileName = HttpContext.Current.Server.MapPath("adhoc.log");
			}
			this.fileName = fileName;
		}

		public SqlLogger() : this(null)
		{
		}
	}
}
