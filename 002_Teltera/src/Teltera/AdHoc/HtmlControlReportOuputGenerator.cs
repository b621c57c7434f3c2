/*
 * Builds an HtmlOutputReportResults from the current request's query string and session, then
 * makes the report set current in AdHocContext. The query string gives the showTop flag, an
 * optional row count, the report name and simple mode. A one-shot session flag decides whether the
 * report loads from the archive.
 */
namespace Teltera.AdHoc
{
	using Teltera.AdHoc;
	using Teltera.Web.UI;
	using System;
	using System.Web;
	using System.Web.UI;

	public class HtmlControlReportOuputGenerator : ReportOutputGenerator
	{
		private Control pageHead;

		public Control PageHead
		{
			get
			{
				return this.pageHead;
			}
			set
			{
				this.pageHead = value;
			}
		}

		public HtmlControlReportOuputGenerator()
		{
		}

		public override object GenerateOutput(ReportSet reportSet)
		{
			HtmlOutputReportResults htmlOutputReportResult = new HtmlOutputReportResults();
			string item = HttpContext.Current.Request.QueryString["showTop"];
			// Only the exact value "0" hides the top section; a missing or any other value shows
			// it.
			if (item == null || !item.Equals("0"))
			{
				htmlOutputReportResult.ShowTop = true;
			}
			else
			{
				htmlOutputReportResult.ShowTop = false;
			}
			string str = HttpContext.Current.Request.QueryString["top"];
			if (str != null)
			{
				try
				{
					// A top value that is not an integer is silently ignored, leaving RowCount at
					// its default.
					htmlOutputReportResult.RowCount = int.Parse(str);
				}
				catch
				{
				}
			}
			htmlOutputReportResult.ReportName = HttpContext.Current.Request.QueryString["rn"];
			htmlOutputReportResult.SimpleMode = HttpContext.Current.Request.QueryString["simple"] == "1";
			object obj = HttpContext.Current.Session["LoadReport"];
			// The session flag defaults to true when absent and is removed right after reading, so
			// it affects only the next rendering.
			htmlOutputReportResult.LoadReportFromArchive = (obj == null ? true : (bool)obj);
			HttpContext.Current.Session.Remove("LoadReport");
			AdHocContext.CurrentReportSet = reportSet;
			return htmlOutputReportResult;
		}
	}
}
