/*
 * Operators between fields, explicitly numbered, with None as zero.
 */
namespace Teltera.AdHoc {
	#region Interfaces
	public enum FieldOperator {
		None = 0,
		Product = 1,
		Ratio = 2,
		Plus = 3,
		Minus = 4,
		Equal = 5,
		Greater = 6,
		Less = 7
	}
	#endregion //Interfaces
}
