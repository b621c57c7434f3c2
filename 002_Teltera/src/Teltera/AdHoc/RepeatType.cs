/*
 * Ten repeat kinds, from None as 0 to RunOnce as 9; an unset field reads None.
 */
namespace Teltera.AdHoc
{
    public enum RepeatType
    {
        None,
        EveryDay,
        EveryWeekday,
        EveryWeek,
        EveryTwoWeeks,
        EveryMonth,
        EveryQuarter,
        AlertHourly,
        AlertDaily,
        RunOnce
    }
}
