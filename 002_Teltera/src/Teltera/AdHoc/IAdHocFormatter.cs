/*
 * Formatter contract: one method reports a column's output type, the other formats a single cell
 * by row and column.
 */
namespace Teltera.AdHoc {
	using Teltera.AdHoc.Database;

    #region Interfaces
    public interface IAdHocFormatter {
		System.Type GetOutputDataType(AdHocDataTable table, int columnNumber, ReportOutputOptions reportOutputOptions, Field field);
		object Format(AdHocDataTable table, int rowNumber, int columnNumber, Field field, AdHocDataTable originalTable, Field nameField);
	}
	#endregion //Interfaces
}
