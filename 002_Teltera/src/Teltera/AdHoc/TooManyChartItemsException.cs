/*
 * Exception whose message is the localized "TooManyItemsToChart" resource string.
 */
namespace Teltera.AdHoc
{
    class TooManyChartItemsException : System.Exception
    {
        public TooManyChartItemsException() : base(ManagedResources.Instance["TooManyItemsToChart"]) { }
    }
}
