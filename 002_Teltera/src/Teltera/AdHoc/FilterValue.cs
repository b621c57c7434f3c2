/*
 * Explicitly numbered filter value modes, None being zero and the default.
 */
namespace Teltera.AdHoc
{
    public enum FilterValue
    {
        None = 0,
        All = 1,
        AtLeastOne = 2,
        TheFirst = 3,
        TheFirstTwo = 4,
    }
}
