/*
 * Reports the outcome of running a report's query: either the exception that stopped it or the
 * formatted tables it produced.
 */
using System;
using System.Data.Common;
using System.Xml.Serialization;

namespace Teltera.AdHoc.Database
{
	public class ReportQueryExecuteResult
	{
		/// <summary>
		/// Success means only that no exception was given, whatever FormattedTables holds.
		/// </summary>
		public bool IsOk { get { return (Exception == null); } }
		public Report Report { get; private set; }
		public Exception Exception { get; private set; }
        public TableFormatResultCollection FormattedTables { get; private set; }

		public ReportQueryExecuteResult(Report report, Exception exception)
			: this(report)
		{
			Exception = exception;
		}

		public ReportQueryExecuteResult(Report report, TableFormatResultCollection formattedTables)
			: this(report)
		{
            FormattedTables = formattedTables;
		}

		private ReportQueryExecuteResult(Report report)
		{
			this.Report = report;
		}
	}
}
