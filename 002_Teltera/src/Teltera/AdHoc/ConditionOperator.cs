/*
 * Logical operator joining conditions; AND is the zero default value.
 */
namespace Teltera.AdHoc {
	#region Interfaces
	public enum ConditionOperator {
		AND,
		OR,
	}
	#endregion //Interfaces
}
