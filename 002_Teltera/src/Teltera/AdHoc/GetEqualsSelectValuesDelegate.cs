/*
 * Delegate returning an array of string values for a given Column.
 */
namespace Teltera.AdHoc {
	using Teltera.AdHoc.Database;

	#region Interfaces
	public delegate string[] GetEqualsSelectValuesDelegate(Column column);
	#endregion //Interfaces
}
