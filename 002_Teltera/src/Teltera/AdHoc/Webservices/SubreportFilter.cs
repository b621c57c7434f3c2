/*
 * Two holders pair a subreport's full name with its filters, one as FiltersData and one as a
 * serializable FilterCollection.
 */
using System;

namespace Teltera.AdHoc.Webservices
{
    public class SubreportFilters
    {
        public FiltersData FiltersData;
        public string SubreportFullName;
    }

    [Serializable]
    public class SubreportFiltersCollection
    {
        public FilterCollection Filters;
        public string SubreportFullName;
    }
}
