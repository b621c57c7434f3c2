/*
 * Distinguishes two designer kinds; ReportDesigner is the zero default.
 */
namespace Teltera.AdHoc {
	#region Interfaces
	public enum DesignerType {
		ReportDesigner,
		InstantReport,
	}
	#endregion //Interfaces
}
