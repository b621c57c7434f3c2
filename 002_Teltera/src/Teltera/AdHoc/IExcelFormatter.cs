/*
 * Contract exposing a cell class name string for Excel output.
 */
namespace Teltera.AdHoc {
	using Teltera.AdHoc.Database;

	#region Interfaces
	public interface IExcelFormatter {
		string GetExcelCellClass {
			get;
		}
	}
	#endregion //Interfaces
}
