/*
 * Holds the current report set and current report in two plain fields and exposes them through
 * IReportSetContainer, with no validation or change notification.
 */
using System;

namespace Teltera.AdHoc
{
    [Serializable]
    internal class SimpleReportSetContainer : IReportSetContainer
    {
        #region IReportSetContainer Members

        private ReportSet _reportSet;
        private Report _report;

        public ReportSet CurrentReportSet
        {
            get { return _reportSet; }
            set { _reportSet = value; }
        }

        public Report CurrentReport
        {
            get { return _report; }
            set { _report = value; }
        }

        #endregion
    }
}
