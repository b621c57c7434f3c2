/*
 * Internal enum sorting browsers into two kinds, with Other as the fallback.
 */
namespace Teltera.AdHoc {
	internal enum BrowserType {
		IE,
		Other,
	}
}
