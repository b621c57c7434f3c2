/*
 * Two lowercase members: less is 0 and greater is 1.
 */
namespace Teltera.AdHoc {
    public enum VersionPeriod {        
        less,
        greater
    }
}
