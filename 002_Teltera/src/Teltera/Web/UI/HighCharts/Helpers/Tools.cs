/*
 * Converts a DateTime to milliseconds since 1970-01-01 00:00 UTC.
 */
using System;

namespace Teltera.Web.UI.HighCharts.Helpers
{
    public static class Tools
    {
        public static double GetTotalMilliseconds(DateTime dateTime)
        {
            var epochStart = new DateTime(1970, 1, 1);
            // Local and Unspecified kinds are treated as local time and shifted to UTC; a Utc
            // value is left unchanged.
            var dateTimeUtc = dateTime.ToUniversalTime();
            // Raw tick subtraction ignores Kind; 1970-01-02 00:00 UTC yields 86,400,000, and
            // earlier dates give negative results.
            var timeSpan = new TimeSpan(dateTimeUtc.Ticks - epochStart.Ticks);
            return timeSpan.TotalMilliseconds;
        }
    }
}
