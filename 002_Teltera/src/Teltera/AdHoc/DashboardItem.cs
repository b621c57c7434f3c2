namespace Teltera.AdHoc
{
	using System.Collections.Generic;

	/// <summary>
	/// One report part placed on a dashboard: which part of which report set, where (X column,
	/// Y row, ColSpan) and how many records it shows.
	/// </summary>
	public class DashboardItem
	{
		public string Title;
		public string Description;
		public string ReportSetName;
		public string ReportName;
		public int RecordCount;
		public bool DashboardScroll;
		public int X;
		public int Y;
		public int ColSpan = 1;

		public DashboardItem(string title, string reportSetName, string reportName, int recordCount)
			: this(title, reportSetName, reportName, recordCount, false)
		{
		}

		public DashboardItem(string title, string reportSetName, string reportName, int recordCount, bool dashboardScroll)
		{
			Title = title;
			ReportSetName = reportSetName;
			ReportName = reportName;
			RecordCount = recordCount;
			DashboardScroll = dashboardScroll;
		}

		/// <summary>
		/// The part name as chosen in the designer, used as the title of an untitled part.
		/// </summary>
		public string ProcessedReportName
		{
			get { return ReportName; }
		}
	}

	/// <summary>
	/// Dashboard items looked up by grid cell.
	/// </summary>
	public class DashboardItemCollection : List<DashboardItem>
	{
		public DashboardItem Find(int x, int y)
		{
			return Find(item => item.X == x && item.Y == y);
		}
	}
}
