using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Teltera.AdHoc;
using Teltera.AdHoc.Database;
using Teltera.Web.UI;
using Teltera.AdHoc.Toolkits;

namespace AdHoc.Controls
{
    /// <summary>
    /// Mutable state shared across the steps of rendering one report to HTML; it is not safe to
    /// share between concurrent renders.
    /// </summary>
    internal class HtmlRenderContext
    {
        
        public Report ProcessedReport = null;
        public ReportQueryExecuteResult ExecuteResult;
        public TableFormatResult FormatResult;
        public HtmlTable Global = null;
        public AdHocDataGrid ReportGrid = null;
        public PlaceHolder Result = null;
        public PlaceHolder ReportOutputContainer = null;
        public System.Collections.Hashtable ReportControls = null;
        public int FullRecordsNumber = 0;
        public int CurrentReportFullRecordsNumber = 0;
        public int ResultAccumulator;
        public bool HideSummary = false;
        /// <summary>
        /// Each pair holds an int and a text per required filter left empty.
        /// </summary>
        public List<Pair<int, String>> EmptyRequiredFilters;
        public bool HasReportSetPageBreak = false;
        public bool EmbeddedReportSet = false;
        public String LogoId;
        public Regex BreadcrumbsRegex = null;
        public List<string> BreadcrumbsMask = new List<string>();
        public AdHocDataTableTitle Headers = null;
        public AdHocDataTableTitle PrevHeaders = null;
        public String Html;
        // output table index
        public int TableIndex = 0;
        // header row number in the currently output table
        public int HeaderRowNumber = 0;
        // row number in the currently output table
        public int RowNumber = 0;

        /// <summary>
        /// Fields without initializers default to 0, false or null until a render step sets them.
        /// </summary>
        public int AgPivotGroupNum;

        public int LastSplitLevel;

        // Output formatting options
        public bool IsPivotGroup = false;
        public bool IsFirstTable = false;
        public bool IsLastTable = false;
        public bool IsGlobalEmpty = false;

        // Expander availability on 'per group column level basis': [0] - first column, [1] - second column, ...
        public bool[] ExpanderAvailability;

        // A group of total rows for each column semantic.
        // Since there may be more than one Hierarchy, hence more than one group by level, hence more than one
        // total text item we need the data structure which can contain rows for each group by level and each after-row total.
        // This list contains a list of total row for each column semantic.
        public List<List<HtmlTableRow>> TotalRows;

        // this stack needed to accumulate totals for a summary group
        public Stack<TableFormatResult> TotalsTrackingStack;
        // level of nesting in the currently output table, incremented when the next nested group starts
        public int NestingLevel;
        // max nesting level in the currently output table
        public int NestingCount;
    }
}
