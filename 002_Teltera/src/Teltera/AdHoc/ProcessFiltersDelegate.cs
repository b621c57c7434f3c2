// ReSharper disable once CheckNamespace

namespace Teltera.AdHoc
{
    /// <summary>
    /// Called with a report and its filters so the filters can be changed before they are used.
    /// </summary>
    public delegate void ProcessFiltersDelegate(Report report, FilterCollection filters);
}
