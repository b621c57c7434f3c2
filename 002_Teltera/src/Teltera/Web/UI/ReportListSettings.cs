/*
 * Report list display flags: HideAll is 0, ShowAllWithoutHeader is 1|2|4 = 7, and ShowAll adds
 * ShowHeader for 15.
 */
using System;

namespace Teltera.Web.UI
{
    [Flags]
    public enum ReportListSettings
    {
        HideAll = 0x0,
        ShowModified = 0x1,
        ShowOwner = 0x2,
        ShowScheduleControls = 0x4,
        ShowAllWithoutHeader = ShowModified | ShowOwner | ShowScheduleControls,
        ShowHeader = 0x8,
        ShowAll = ShowAllWithoutHeader | ShowHeader
    }
}
