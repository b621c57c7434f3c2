/*
 * Keeps an insertion-ordered list of name and report pairs for one ReportSet and gives access to
 * them by name or by index. Reports stored through InnerSet get the owning ReportSet as their
 * ParentReportSet, and Remove, RemoveAll and Clear set it back to null. Reading an absent name
 * through the string indexer creates a default report, gives it a vertical position and inserts
 * it. GetWeight ranks a name against an order list, GetPosition chooses a row among the existing
 * reports' rows, and CreateNewReport combines the two. Enumeration yields the names in list order.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Teltera.AdHoc
{
    [Serializable]
    public class ReportCollection : IEnumerable<string>
    {
        /// <summary>
        /// List order is the order used by enumeration, integer indexing and All. IndexOf and
        /// Contains match names exactly and case-sensitively.
        /// </summary>
        private readonly List<KeyValuePair<string, Report>> _reports = new List<KeyValuePair<string, Report>>();
		
		#region public properties

		/// <summary>
		/// InnerSet copies this into each stored report's ParentReportSet. CreateNewReport
		/// dereferences it, so it must be set before an absent name is read through the string
		/// indexer.
		/// </summary>
		public ReportSet ReportSet { get; set; }

        /// <summary>
        /// Returns all the reports as a list.
        /// </summary>
        public IList<Report> All 
        {
            // Each call builds a new list, so changing the returned list leaves the collection as
            // it is. RemoveAll relies on this snapshot while it removes entries.
            get { return _reports.Select(kvp => kvp.Value).ToList(); }
        }

        public bool HasKeys
        {
            get { return _reports.Count > 0; }
        }

        /// <summary>
        /// Returns the report specified by the report name from the collection if the report name specified in the collection,
        /// otherwise creates the report with the report with all default values and create a new entry in the collection with the specified report name and the new report.
        /// </summary>
        public Report this[string reportName]
        {
            // Reading has a side effect: an absent name is created with the default order and
            // added, so test with Contains first. A null name throws ArgumentException.
            get { return InnerGet(reportName); }
            // Replaces the entry with that name or appends a new one, and renames the report to
            // the key. Unlike Add, it accepts a name that already exists.
            set { InnerSet(reportName, value); }
        }

        /// <summary>
        /// Returns the report at the specified index of the collection.
        /// </summary>
        public Report this[int index]
        {
            get { return InnerGet(index); }
            // The stored key becomes the new report's Name, not the old entry's key. An
            // out-of-range index throws from the list.
            set { InnerSet(index, value); }
        }

		public void Add(string reportName, Report report)
		{
			// Passing true turns an existing name into an error, so Add never overwrites an entry.
			ValidatePair(reportName, report, true);
			InnerSet(reportName, report);
		}

        public void Add(Report report)
        {
            if (report == null)
                throw new ArgumentNullException();

            // The report's own Name becomes the key, so a null Name fails validation with
            // ArgumentException.
            Add(report.Name, report);
        }

		public void Clear()
		{
			// Each report is detached from the owner before the list is emptied, so none still
			// points at this ReportSet.
			foreach (var report in this.All)
			{
                report.ParentReportSet = null;
			}
            this._reports.Clear();
		}

        /// <summary>
        /// Returns true if the specified report is contained in the collection.
        /// </summary>
        public bool Contains(Report report)
        {
            return this._reports.Exists(kvp => (kvp.Value == report));
        }

        /// <summary>
        /// Returns true if the report with the specified report name is contained in the collection.
        /// </summary>
        public bool Contains(string reportName)
        {
            return this._reports.Exists(kvp => (kvp.Key == reportName));
        }

        /// <summary>
        /// Removes the item with the specified index from the collection.
        /// Arguments are validated like built-in .NET collections does.
        /// </summary>
        public void Remove(int index)
        {
            // The guard keeps the detach step from throwing. An invalid index, including the -1
            // that IndexOf returns for an absent report or name, still reaches RemoveAt, which
            // throws ArgumentOutOfRangeException.
            if (0 <= index && index < this._reports.Count)
            {
                this[index].ParentReportSet = null;
            }

            this._reports.RemoveAt(index);
        }

        public void Remove(Report report)
        {
            int index = IndexOf(report);
            Remove(index);
        }

        public void Remove(string reportName)
        {
            int index = IndexOf(reportName);
            Remove(index);
        }

        public int RemoveAll(Func<Report, bool> predicateFunc = null)
        {
            var retVal = 0;

            if (predicateFunc == null)
            {
                // With no predicate every report is removed, and the count taken before Clear is
                // returned.
                retVal = Count;
                Clear();
                return retVal;
            }

            var all = All;

            // Walking backwards keeps index i valid in _reports, because each removal only shifts
            // the entries above i. Example: with three reports where the first and third match,
            // index 2 is removed, then index 0, and 2 is returned.
            for (int i = all.Count - 1; i >= 0; i--)
            {
                Report rep = all[i];
                if (!predicateFunc(rep))
                {
                    continue;
                }

                Remove(i);
                retVal++;
            }

            return retVal;
        }

        /// <summary>
        /// Number of the reports in the collection.
        /// </summary>
        public int Count
        {
            get { return _reports.Count; }
        }

		public int IndexOf(Report report)
		{
            return this._reports.FindIndex(kvp => (kvp.Value == report));
		}

        public int IndexOf(string reportName)
		{
            return this._reports.FindIndex(kvp => (kvp.Key == reportName));
		}

        #endregion

        #region IEnumerable

        public IEnumerator<string> GetEnumerator()
        {
            // Yields names, not reports; use All or the indexers to reach the reports.
            return this._reports.Select(kvp => kvp.Key).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Verify that the specifed report name is legal.
        /// </summary>
        private void ValidateKey(string reportName, bool throwOnExistingReport)
        {
            if (reportName == null)
            {
                // Only null is rejected here; an empty name passes.
                throw new ArgumentException("Report name is null or empty.");
            }

            if (throwOnExistingReport && Contains(reportName))
            {
                // Throws a plain Exception, not an argument exception, when throwOnExistingReport
                // is set and the name is already present.
                throw new Exception(string.Format("Report with this name \"{0}\" already exists in this collection.", reportName));
            }
        }

        /// <summary>
        /// Verifies that the specified key and value are legal.
        /// </summary>
		private void ValidatePair(string reportName, Report report, bool throwOnExistingReport)
		{
			if (report == null)
			{
				throw new ArgumentNullException();
			}

            ValidateKey(reportName, throwOnExistingReport);
		}

        private Report InnerGet(int index)
        {
            return this._reports[index].Value;
        }

        private Report InnerGet(string reportName)
        {
            ValidateKey(reportName, false);
            int index = IndexOf(reportName);
            // A missing name goes through CreateNewReport, which also adds the report, so this
            // read grows the collection.
            return index < 0
                ? CreateNewReport(reportName, AdHocSettings.DefaultReportOrder)
                : InnerGet(index);
        }

        private void InnerSet(int index, Report report)
        {
            if (report == null)
            {
                throw new ArgumentNullException();
            }

            // The replaced report is not detached; only the incoming report gets the owner.
            this._reports[index] = new KeyValuePair<string, Report>(report.Name, report);

            report.ParentReportSet = this.ReportSet;
        }

        private void InnerSet(string reportName, Report report)
        {
            ValidatePair(reportName, report, false);
            int index = IndexOf(reportName);
            // The key wins: the report is renamed to reportName before it is stored, so Name and
            // key agree.
            report.Name = reportName;

			if (index >= 0)
            {
				this._reports[index] = new KeyValuePair<string, Report>(reportName, report);
            }
			else
			{
				this._reports.Add(new KeyValuePair<string, Report>(reportName, report));
            }

            report.ParentReportSet = this.ReportSet;
        }

        private static bool Like(string template, string reportName)
        {
            // Ignores case and surrounding whitespace, so " Sales " matches "sales".
            return template.ToLower().Trim() == reportName.ToLower().Trim();
        }

        private static int GetWeight(string name, StringCollection reportOrders)
        {
            // The weight is the 1-based position of the first matching entry in reportOrders, and
            // a name with no match gets Count + 1. Example: with orders A, B, C, the name "b"
            // weighs 2 and "X" weighs 4.
            int w = 1;
            foreach (string s in reportOrders)
            {
                if (Like(s, name)) break;
                w++;
            }

            return w;
        }

        private static int GetPosition(int newWeight, int[] weights, int[] positions)
        {
            int afterPos = -1;
            int beforePos = -1;
            int first = -1;
            int last = -1;

            int pos = 0;
            // first and last track slots with an equal weight. beforePos is the first slot with a
            // larger weight, and afterPos is the last slot with a smaller weight.
            foreach (int w in weights)
            {
                if (newWeight == w)
                {
                    if (first == -1) first = pos;
                    last = pos;
                }
                else if (newWeight < w)
                {
                    if (beforePos == -1) beforePos = pos;
                }
                else
                {
                    afterPos = pos;
                }

                pos++;
            }

            // Exists qual weight
            if (last != -1)
            {
                positions[last]++;
                return positions[last];
            }

            // After
            if (afterPos != -1)
            {
                positions[afterPos]++;
                return positions[afterPos];
            }

            // Before
            if (beforePos != -1)
            {
                // Only larger weights exist, so the first of them gives its position without being
                // raised.
                return positions[beforePos];
            }

            // New summary position
            return positions.Concat(new int[] {0}).Max() + 1;
        }

        #endregion

        internal Report CreateNewReport(string reportName, StringCollection reportOrders)
        {
            var report = new Report();

            // Dashboard designer sets skip positioning and keep the new report's default Position.
            if (ReportSet.ReportSetType != ReportSetType.DashboardDesigner)
            {
                // The arrays are sized by the larger of Count and the ReportOrder entry count,
                // so every ReportOrder entry has a slot.
                StringCollection orders = ReportSet.ReportOrder;
                int[] weights = new int[Math.Max(Count, orders.Count)];
                int[] positions = new int[Math.Max(Count, orders.Count)];
                // Slots past ReportOrder's count keep weight 0 and position 0. Because GetWeight
                // never returns less than 1, GetPosition treats them as entries the new report
                // follows. An order entry with no stored report also keeps position 0.
                for (int i = 0; i < orders.Count; i++)
                {
                    weights[i] = GetWeight(orders[i], reportOrders);

                    int posIndex = IndexOf(orders[i]);
                    if (posIndex >= 0)
                    {
                        Report posReport = InnerGet(posIndex);
                        positions[i] = posReport.Position.Y;
                    }
                }

                int newPosition = GetPosition(GetWeight(reportName, reportOrders), weights, positions);

                // Report designer sets open a gap: every report at or below the new row moves down
                // one row. Other set types take the next row instead.
                if (ReportSet.ReportSetType == ReportSetType.ReportDesigner)
                {
                    foreach (Report rep in All)
                    {
                        if (rep.Position.Y >= newPosition)
                        {
                            rep.Position.Y++;
                        }
                    }
                }
                else
                {
                    newPosition++;
                }

                report.Position.Y = newPosition;
            }

            // Adding comes last, so the new report is not counted among its own neighbours, and
            // InnerSet gives it the owner.
            InnerSet(reportName, report);
            return report;
        }

		#region Obsolete

		[Obsolete("ReportCollection implements IEnumerable<String>. So you don't need to use \".AllKeys\" additional property")]
		public string[] AllKeys
		{
			get
			{
                return this._reports.Select(kvp => kvp.Key).ToArray();
            }
		}

        [Obsolete("Use method \"IList<Report> All\" instead of this.")]
        public Array AllValues
		{
			get
			{
                return this._reports.Select(kvp => kvp.Value).ToArray();
            }
		}

		#endregion
	}
}
