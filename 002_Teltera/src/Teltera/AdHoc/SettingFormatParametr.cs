/*
 * Setting format bit flags with no zero member; for example Password | URL is 6.
 */
using System;

namespace Teltera.AdHoc
{
    [Flags]
    public enum SettingFormatParametr
    {
        Invisible = 0x1,
        Password = 0x2,
        URL = 0x4,
        Html = 0x8
    }
}
