/*
 * Carries the outcome of importing one report: the resulting ReportInfo, the exception raised, or
 * both left null by default.
 */
using System;
namespace Teltera.AdHoc
{
	/// <summary>
	/// ReportImportResult
	/// </summary>
	internal class ReportImportResult
	{
		private ReportInfo reportInfo = null;
		private Exception exception = null;

		public Exception Exception
		{
			set { this.exception = value; }
			get { return this.exception; }
		}

		public ReportInfo ReportInfo
		{
      set { this.reportInfo = value; }
      get { return this.reportInfo; }
    }
	}
}
