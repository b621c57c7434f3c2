/*
 * Contract exposing a single read-only double, AllowInVersion, for a format.
 */
using Teltera.AdHoc.Database;

namespace Teltera.AdHoc {
    public interface IVersedFormat {        
        double AllowInVersion { get; }
    }    
}
