/*
 * Selects one of three chart engines; ZedGraph is the zero default.
 */
namespace Teltera.AdHoc {
	#region Interfaces
	public enum ChartingEngine {
		ZedGraph,
		DundasChart,
        HtmlChart
	}
	#endregion //Interfaces
}
