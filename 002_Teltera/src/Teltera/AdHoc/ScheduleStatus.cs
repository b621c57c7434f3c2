/*
 * Internal schedule states, from NotLoaded as 0 to ScheduledNow as 4.
 */
namespace Teltera.AdHoc
{
    internal enum ScheduleStatus
    {
        NotLoaded, NotScheduled, ScheduledForPast, ScheduledInFuture, ScheduledNow
    }
}
