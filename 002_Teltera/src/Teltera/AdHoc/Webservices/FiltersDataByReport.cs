/*
 * Builds a response that groups a report set's filters by name. The common filters, when there are
 * any, become one entry named "All" and marked IsCommon. Then one entry is added per subreport
 * key, and all the entries are stored in FiltersByName.
 */
using System.Collections.Generic;

namespace Teltera.AdHoc.Webservices
{
    public class NamedFiltersData : ResponseObject
    {
        public string Name;      // "All" or subreport name
        public FiltersData Value;
        public bool IsCommon;
    }

    public class FiltersDataByReport : ResponseObject
    {
        public NamedFiltersData[] FiltersByName;

        public void Initialize(ReportSet parent, Dictionary<string, FilterCollection> reportPartFilters, FilterCollection commonFilters)
        {
            var list = new List<NamedFiltersData>();

            // The common entry always comes first in the array; a null or empty collection adds no
            // "All" entry.
            if (commonFilters != null && commonFilters.Count > 0)
            {
                var commonfilter = new FiltersData();
                commonfilter.Initialize(commonFilters, parent);

                var common = new NamedFiltersData { Name = @"All", IsCommon = true, Value = commonfilter };

                list.Add(common);
            }

            if (reportPartFilters != null)
            {
                foreach (var kv in reportPartFilters)
                {
                    var partfilter = new FiltersData();
                    // Each key is looked up in parent.Reports, and that subreport is passed to
                    // FiltersData.Initialize; the common entry gets only the parent.
                    var subreport = parent.Reports[kv.Key];   
                    partfilter.Initialize(kv.Value, parent, subreport);
                    
                    var item = new NamedFiltersData { Name = kv.Key, Value = partfilter };
                    list.Add(item);
                }
            }

            this.FiltersByName = list.ToArray();   
        }
    }
    
}
