// ReSharper disable once CheckNamespace
namespace Teltera.AdHoc
{
    /// <summary>
    /// Obsolete with a message; values are explicit, from Express 1 to Developer 8, so the default
    /// 0 names no edition.
    /// </summary>
    [System.Obsolete("Teltera no longer supports this concept.")]
    public enum TelteraAdHocEdition
    {
        Express = 1,
        Academic = 2,
        Standard = 3,
        Enterprise = 4,
        OEM = 5,
        Professional = 6,
        Viewer = 7,
        Developer = 8
    } 
}
