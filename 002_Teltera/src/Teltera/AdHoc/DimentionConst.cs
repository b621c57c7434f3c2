/*
 * Fixed width and height values for rendered charts and pictures, with separate sets for PDF mode,
 * print and the old dashboard layout.
 */
namespace Teltera.AdHoc {
	internal static class DimentionConst {
		internal const int VisToPictureWidth = 960;
		internal const int VisToPictureHeight = 400;
		internal const int VisToPicturePdfModeWidth = 800;
		internal const int VisToPicturePdfModeHeight = 500;
		internal const int ChartDefaultWidth = 800;
		internal const int ChartDefaultHeight = 300;
		/// <summary>
		/// Most entries come in width and height pairs. The old dashboard and separated-chart
		/// entries give only one dimension each.
		/// </summary>
		internal const int ChartOldDashboardHeight = 250;
		internal const int ChartOldDashboardPrintWidth = 700;
		internal const int SeparatedChartWidth = 532;
		internal const int SeparatedChartPrintWidth = 350;
		internal const int SeparatedChartPdfModeWidth = 400;
		internal const int DundasChartWidth = 800;
		internal const int DundasChartHeight = 500;
	}
}
