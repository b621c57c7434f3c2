/*
 * Base class for report archives; saving validates the report set before storing it.
 */
namespace Teltera.AdHoc
{
	using System;

	[Serializable]
	public abstract class ReportManager
	{
		protected ReportManager()
		{
		}

		/// <summary>
		/// Default delete does nothing; subclasses override it.
		/// </summary>
		public virtual void DeleteReport(string reportName)
		{
		}

		public abstract string[] GetArchivedReports();

		public abstract ReportSet LoadReport(string reportName);

		public virtual void SaveReport(string reportName, ReportSet reportSet)
		{
			// Subclasses call this first, so an invalid set throws InvalidReportException before
			// anything is written.
			if (!reportSet.IsValid)
			{
				throw new InvalidReportException();
			}
		}
	}
}
