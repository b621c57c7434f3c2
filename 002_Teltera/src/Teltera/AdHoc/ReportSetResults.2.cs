/*
 * Maps each report name to a list of ReportQueryExecuteResult entries, so running a report again
 * appends rather than replaces; Get returns the newest entry and GetAscending counts back from it.
 * ReportQueryExecuteResult carries either formatted data or an error turned into a one-cell table,
 * and disposing the set disposes every entry before clearing it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using Teltera.AdHoc.Database;
using Teltera.AdHoc.Exceptions;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc
{
	public partial class ReportSetResults : Hashtable, IDisposable
    {
	    /// <summary>
	    /// The volatile option key stored on a result to mark a call made from a Summary report.
	    /// </summary>
	    public string CallingReportIsSummaryKey = StandardVolatileOption.CallingReportIsSummary.ToString();
		public void Add(string tableName, ReportQueryExecuteResult results)
		{
			Add(tableName, results, false);
		}

        public void Add(string tableName, ReportQueryExecuteResult results, bool callingReportIsSummary)
        {
            Add(tableName, results, callingReportIsSummary, 0);
        }

        public void Add(string tableName, ReportQueryExecuteResult results, bool callingReportIsSummary, int level)
        {
			// Only the first result stored under a name receives the CallingReportIsSummary flag;
			// later results for that name are appended unchanged.
			if (!Contains(tableName))
			{
				List<ReportQueryExecuteResult> newResults = new List<ReportQueryExecuteResult>();
				newResults.Add(results);
			    if (results != null)
			    {
			        HashtableToolkit.AddToVolatileOptions(results.VolatileOptions,
			                            CallingReportIsSummaryKey,
			                            callingReportIsSummary);
			    }
			    base.Add(tableName, newResults);
			}
			else
			{
				((List<ReportQueryExecuteResult>)this[tableName]).Add(results);
			}
        }

	    /// <summary>
	    /// Gets the latest one
	    /// </summary>
	    public ReportQueryExecuteResult Get(string report)
	    {
		    // Null for an unknown name or an empty list.
		    if (!Contains(report))
			    return null;
		    var list = (List<ReportQueryExecuteResult>)this[report];
		    return list.Count == 0 ? null : list[list.Count - 1];
	    }

	    /// <summary>
	    /// n counts back from the newest: with three entries, n = 0 gives index 2 and n = 1 index
	    /// 1, and n of 3 or more gives null.
	    /// </summary>
	    public ReportQueryExecuteResult GetAscending(string report, int n)
        {
            if (!Contains(report))
                return null;

            List<ReportQueryExecuteResult> list = (List<ReportQueryExecuteResult>)this[report];
            if (list.Count <= n) return null;

            return list[list.Count - 1 - n];
        }

	    public void PushToWebViewCache()
	    {
            // The previous web view entries are disposed before the current results replace them,
            // and the current set is then cleared.
            if (WebViewCache != null)
                foreach (var report in WebViewCache.Values)
                    if (report != null)
                        report.Dispose();

            WebViewCache = CurrentResultsSet;
            CurrentResultsSet = null;
	    }

        public List<ReportQueryExecuteResult> WebViewCacheGet(string reportName)
        {
            // Null when there is no web view cache or no entry for the name.
            if (WebViewCache == null)
                return null;
            var r = WebViewCache[reportName];
            return r != null ? (List<ReportQueryExecuteResult>)r : null;
        }

        #region Disposable implementation
        public void Dispose()
		{
			// Every stored result is disposed, null ones skipped, and the table is cleared.
			if (this.Values != null)
				foreach (List<ReportQueryExecuteResult> ListedResults in this.Values)
					foreach (ReportQueryExecuteResult results in ListedResults)
						if (results != null)
							results.Dispose();
			this.Clear();
		}

        #endregion
    }
}

namespace Teltera.AdHoc.Database
{
    public class ReportQueryExecuteResult : IDisposable
    {
        /// <summary>
        /// Reports created by createParentReport in ReportService.ExecuteCustomFormsQuery. Cannot be Dispose()d.
        /// </summary>
        public TableFormatResultCollection FormFieldResults;
        public DataTable Data;
        public DataTable GrandTotalsData;
        public Report Report;
        public Report ParentReport;

        /// <summary>
        /// Not null if InstantReport is the caller's report (i.e. Top element of stack)
        /// </summary>
        public DashboardSqlInjection InstantReport;

        /// <summary>
        /// The name lives on the report; setting it without a report throws.
        /// </summary>
        public string Name
        {
            get { return Report != null ? Report.Name : null; }
            set
            {
				if (Report == null)
					throw new Exception("Trying to set the name of a cache item without a report");
                Report.Name = value;
            }
        }

        public IDictionary VolatileOptions;
		public void Dispose()
		{
			// Only Data is disposed; the other references are dropped.
			if (Data != null)
			{
				Data.Dispose();
				Data = null;
			}
			FormFieldResults = null;
			ParentReport = null;
			Report = null;
		}

        public ReportQueryExecuteResult(Report report, TableFormatResultCollection fieldsResult)
        {
            Report = report;
            FormFieldResults = fieldsResult;
        }

        public ReportQueryExecuteResult(Report report, Exception e)
        {
            Report = report;
            // A null exception leaves everything but Report unset.
            if (e != null)
            {
                string message = e.Message;
                // Catch NULL data exception if a date is used in the query and it does not exist.  User will get "Data cannot be NULL" vs. raw DB exception
                if (e is AdHocDatabaseException)
                {
                    AdHocDatabaseException ex = (AdHocDatabaseException)e;
                    // A database error wrapping an ArgumentException with an empty message is
                    // shown as a date parameter warning instead.
                    if (ex.Exception is ArgumentException && string.IsNullOrEmpty(message))
                        message = "Warning!<br>This report cannot use date input parameters unless dates are entered.";
                }
                FormFieldResults = new TableFormatResultCollection();
                string errMessage = "Error: " + message;
                // The message goes through the schema translator only when the context and driver
                // exist.
                if (AdHocContext.IsInitialized && AdHocContext.Driver != null)
                    errMessage = AdHocContext.Driver.DatabaseSchema.Translator.ConvertMoneyForStringColumn(errMessage);
                // The error is shown as a one-column table named "A" whose single row holds
                // "Error: " plus the message.
                Data = new DataTable();
                Data.Columns.Add(new DataColumn("A"));
                DataRow row = Data.NewRow();
                row[0] = errMessage;
                Data.Rows.Add(row);
                FormFieldResults.Add(new TableFormatResult(null, Data));
            }
        }
    }
}
