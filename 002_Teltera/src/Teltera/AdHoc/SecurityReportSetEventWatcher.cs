/*
 * Implements the report-set event hooks to add per-user record-security filters before a report
 * set runs; the other five hooks do nothing. PreExecuteReportSet reads the security data source
 * name from AdHocSettings. When one is set, it queries that source for the current user's filter
 * rows covering the tables joined by the report set and by each of its reports. Each returned row
 * becomes a hidden equals filter added to the filter collection of that same set or report.
 */
namespace Teltera.AdHoc
{
    [System.Serializable]
    public class SecurityReportSetEventWatcher : IReportSetEventWatcher
    {
        private void ApplySecurityFilters(string dataSource, JoinedTableCollection tables, FilterCollection filters, string userName)
        {
            // Returns before any query when there are no joined tables, so nothing is added.
            if (tables.Count == 0)
            {
                return;
            }

            Report report = new Report();
            report.Source = dataSource;

            Field dataSourceField = new Field(dataSource + ".DataSource", "DataSource");
            dataSourceField.OrderType = OrderType.ASC;
            report.Fields.Add(dataSourceField);

            Field filterField = new Field(dataSource + ".FilterField", "FilterField");
            filterField.OrderType = OrderType.ASC;
            report.Fields.Add(filterField);

            report.Fields.Add(new Field(dataSource + ".Value"));


            Filter userNameFilter = new Filter(dataSource + ".User");
            userNameFilter.Operator = OperatorTypes.Equals;
            userNameFilter.Value = userName;
            report.Filters.Add(userNameFilter);

            Filter srcFilter = new Filter(dataSource + ".DataSource");
            srcFilter.Operator = OperatorTypes.In;
            // Two slots per table, so a row matches a table by either its Name or its SqlName.
            // With tables T1 and T2 the array is [T1.Name, T1.SqlName, T2.Name, T2.SqlName].
            srcFilter.Values = System.Array.CreateInstance(typeof(string), tables.Count * 2);
            int iIndex = 0;
            foreach (JoinedTable jt in tables)
            {
                srcFilter.Values.SetValue(jt.DbTable.Name, iIndex * 2);
                srcFilter.Values.SetValue(jt.DbTable.SqlName, iIndex * 2 + 1);
                iIndex++;
            }
            report.Filters.Add(srcFilter);

            foreach (AdHocDataRow row in report.LoadAndFormatData()[0].FormattedData.Rows)
            {
                string dsTable = ((string)row["DataSource"]);
                string dsField = ((string)row["FilterField"]);
                string value = ((string)row["Value"]);

                // A row with DataSource "Orders", FilterField "Region" and Value "West" yields the
                // hidden filter Orders.Region = "West".
                Filter filter = new Filter(string.Format("{0}.{1}", dsTable, dsField));
                filter.Operator = OperatorTypes.Equals;
                filter.Value = value;
                filters.AddHidden(filter);
            }
        }

        public void PreExecuteReportSet(ReportSet reportSet)
        {
            string dataSource = AdHocSettings.RecordSecurityDataSource;
            if (string.IsNullOrEmpty(dataSource))
            {
                return;
            }
            string userName = AdHocSettings.CurrentUserName;
            ApplySecurityFilters(dataSource, reportSet.JoinedTables, reportSet.Filters, userName);
            foreach (Report report in reportSet.Reports.All)
            {
                ApplySecurityFilters(dataSource, report.JoinedTables, report.Filters, userName);
            }
        }

        public void PostExecuteReportSet(ReportSet reportSet)
        {
        }

        public void PreSaveReportSet(string name, ReportSet reportSet)
        {
        }

        public void PostSaveReportSet(string name, ReportSet reportSet)
        {
        }

        public void PreLoadReportSet(string name)
        {
        }

        public void PostLoadReportSet(string name, ReportSet reportSet)
        {
        }
    }
}
