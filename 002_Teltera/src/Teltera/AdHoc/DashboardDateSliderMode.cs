/*
 * Date slider granularity for dashboards, from None through Years, plus Auto.
 */
namespace Teltera.AdHoc {
	#region Interfaces
	public enum DashboardDateSliderMode {
		None = 0,
		Days = 1,
		Months = 2,
		Quarters = 3,
		Years = 4,
		Auto = 5,
	}
	#endregion //Interfaces
}
