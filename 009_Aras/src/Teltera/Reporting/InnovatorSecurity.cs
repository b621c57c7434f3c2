/*
 * Tracks two nestable modes for the current request as counters in HttpContext.Items: executing as
 * the secured user, and executing with no report for data retrieval. Each Begin increments its
 * counter and each Stop decrements it, and a mode is on while its counter is above zero. Calls
 * must therefore pair up: Begin, Begin, Stop leaves 1 and the mode still on. A missing entry
 * counts as zero, and because Items belongs to one request, counters start at zero for every
 * request.
 */
namespace Aras.Teltera.Reporting
{
    using System;
    using System.Globalization;
    using System.Web;
    using System.Diagnostics.CodeAnalysis;

    internal static class InnovatorSecurity 
    {
        private const String ConnectionSecuredUserModeKey = "ConnectionSecuredUserMode";
        private const String NoReportForGetDataSetKey = "NoReportForGetDataSet";

        private static Int32 GetExecuteAsContext()
        {
            object timesObject = HttpContext.Current.Items[ConnectionSecuredUserModeKey];

            if (timesObject != null)
            {
                // The counter is stored boxed as Int32 and read back with an invariant-culture
                // conversion.
                return Convert.ToInt32(timesObject, CultureInfo.InvariantCulture);
            }

            return 0;
        }

        internal static void BeginExecuteAsSecuredUser()
        {
            var times = GetExecuteAsContext();
            HttpContext.Current.Items[ConnectionSecuredUserModeKey] = ++times;
        }

        internal static void StopExecuteAsSecuredUser()
        {
            var times = GetExecuteAsContext();
            // There is no lower bound: a Stop without a Begin leaves -1, and the mode then stays
            // off until two Begins follow.
            HttpContext.Current.Items[ConnectionSecuredUserModeKey] = --times;
        }

        internal static Boolean IsExecutingAsSecuredUser()
        {
            return GetExecuteAsContext() > 0;
        }

        private static Int32 GetExecuteWithNoReportForGetDataContext()
        {
            object timesObject = HttpContext.Current.Items[NoReportForGetDataSetKey];

            if (timesObject != null)
            {
                return Convert.ToInt32(timesObject, CultureInfo.InvariantCulture);
            }

            return 0;
        }

        internal static void BeginExecuteWithNoReportForGetData()
        {
            var times = GetExecuteWithNoReportForGetDataContext();
            HttpContext.Current.Items[NoReportForGetDataSetKey] = ++times;
        }

        internal static void StopExecuteWithNoReportForGetData()
        {
            var times = GetExecuteWithNoReportForGetDataContext();
            HttpContext.Current.Items[NoReportForGetDataSetKey] = --times;
        }

        internal static bool IsExecutingWithNoReportForGetData()
        {
            return GetExecuteWithNoReportForGetDataContext() > 0;
        }
    }

}
