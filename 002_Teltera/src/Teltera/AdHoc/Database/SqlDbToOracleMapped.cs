/*
 * Internal enum of three members: NVarChar is 0, NClob is 1 and DateTime is 2.
 */
using System;

namespace Teltera.AdHoc.Database {
    internal enum SqlDbToOracleMapped {
        
        NVarChar,
        
        NClob,
        
        DateTime
    }
}
