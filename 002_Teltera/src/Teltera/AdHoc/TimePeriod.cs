/*
 * Fifteen time periods, from CurrentQuarter as 0 to InThePast as 14; an unset field reads
 * CurrentQuarter.
 */
namespace Teltera.AdHoc {
    public enum TimePeriod
    {
        CurrentQuarter,
        PreviousQuarter,
        CurrentYear,
        PreviousYear,
        CurrentMonth,
        PreviousMonth,
        CurrentWeek,
        PreviousWeek,
        Last30Days,
        NextAndLast30Days,
        Last7Days,
        Today,
        Yesterday,
        InTheFuture,
        InThePast
    }
}
