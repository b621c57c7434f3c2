/*
 * Carries a 1-based row range and paging progress for report output; the string constructor reads
 * ranges written as start-end.
 */
using System;

namespace Teltera.AdHoc
{
    [Serializable()]
    public struct Interval
    {
        public int Start;

        public int End;
        public int CurrentGridStart;

        public int ProcessedRowsCount;

        public string ProcessedReportName;

        public Interval(string interval)
        {
            Start = 1;
            CurrentGridStart = 1;
            End = Int32.MaxValue;
            ProcessedRowsCount = 0;
            ProcessedReportName = null;

            if (interval != null && interval != "")
            {
                // Example: "5-20" gives Start 5 and End 20. With no dash or a non-number the parse
                // throws and is swallowed, and any bound not yet parsed keeps its default of 1 or
                // Int32.MaxValue.
                int pos = interval.IndexOf("-");
                try
                {
                    Start = int.Parse(interval.Substring(0, pos));
                    End = int.Parse(interval.Substring(pos + 1));
                }
                catch { }
            }
        }

        public Interval(int start, int end)
        {
            Start = start;
            End = end;
            CurrentGridStart = 1;
            ProcessedRowsCount = 0;
            ProcessedReportName = null;
        }
    }
}
