/*
 * Load option bit flags that combine; for example DoNotCache | DoNotLoadTemplate is 6.
 */
using System;

namespace Teltera.AdHoc
{
    [Flags]
    public enum ReportSetLoadOptions
    {
        None = 0x0,
        DoNotBindToDatabaseSchema = 0x1,
        DoNotCache = 0x2,
        DoNotLoadTemplate = 0x4
    }
}
