/*
 * Delegate type for a parameterless callback that builds an AdHocConfig.
 */
namespace Teltera.AdHoc {
	#region Interfaces
	public delegate AdHocConfig AdHocConfigFactory();
	#endregion //Interfaces
}
