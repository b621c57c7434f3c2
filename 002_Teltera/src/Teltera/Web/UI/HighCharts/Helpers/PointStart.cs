/*
 * Holds a series starting point given either as a date or as a number.
 */
using System;
using Teltera.Web.UI.HighCharts.Attributes;

namespace Teltera.Web.UI.HighCharts.Helpers
{
    public class PointStart
    {
        /// <summary>
        /// Each constructor fills only one of the two nullable properties and leaves the other
        /// null.
        /// </summary>
        public PointStart(DateTime pointStart)
        {
            PointStartDate = pointStart;
        }

        public PointStart(Number pointStart)
        {
            PointStartNumber = pointStart;
        }

        private DateTime? pointStartDate;
        /// <summary>
        /// Both properties carry the name "PointStart", and only one of them is non-null.
        /// </summary>
        [Name("PointStart")]
        public DateTime? PointStartDate
        {
            get { return pointStartDate; }
            private set { pointStartDate = value; }
        }

        private Number? pointStartNumber;
        [Name("PointStart")]
        public Number? PointStartNumber
        {
            get { return pointStartNumber; }
            private set { pointStartNumber = value; }
        }
    }
}
