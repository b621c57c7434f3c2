/*
 * Delegate receiving a chart typed only as object, leaving the handler to cast it.
 */
namespace Teltera.AdHoc {
	#region Interfaces
	public delegate void CustomizeChartDelegate(object chart);
	#endregion //Interfaces
}
