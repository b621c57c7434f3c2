/*
 * Internal enum of browser families, with Unknown first and therefore the default.
 */
namespace Teltera.AdHoc {
    internal enum BrowserFamily {
        Unknown,
        InternetExplorer,
        Safari,
        Opera,
        Chrome,
        Firefox,
    }
}
