/*
 * Models a scheduler time zone as an abbreviation, an offset in whole or half hours kept as
 * minutes, and an HTML-padded display string. A collection holds zones to add, kept sorted by
 * offset, and offsets to hide. SchedulerTimeZone compares by offset alone, which lets List.Sort
 * order the added zones.
 */
using System;
using System.Collections.Generic;

namespace Teltera.AdHoc
{
    [Serializable]
    public class SchedulerTimeZone : IComparable
    {
        private string abbreviation;
        private int minutesOffset;
        private string description;
        private string fullString;

        public string Abbreviation
        {
            get { return this.abbreviation; }
        }

        public int MinutesOffset
        {
            get { return this.minutesOffset; }
        }

        public string Description
        {
            get { return this.description; }
        }

        public string FullString
        {
            get { return this.fullString; }
        }

        public SchedulerTimeZone(string abbreviation, double hourOffset, string description)
        {
            this.abbreviation = abbreviation;
            // Takes whole hours times 60, adds 30 if the fractional part exceeds 0.1, and applies
            // the input's sign. For example, 5.5 gives 300+30=330 and -3.5 gives -210; 5.75 also
            // becomes 330.
            this.minutesOffset = (int)Math.Sign(hourOffset) *
                (((int)Math.Abs(Math.Truncate(hourOffset)) * 60) +
                ((Math.Abs(hourOffset - Math.Truncate(hourOffset)) > 0.1) ? 30 : 0));
            this.description = description;

            fullString = abbreviation;
            // Pads with &nbsp; entities until the length reaches 4. Each entity adds six
            // characters, so "PST" becomes "PST&nbsp;" after one pass.
            while (fullString.Length < 4)
                fullString += "&nbsp;";

            string offsetString = (this.minutesOffset/60).ToString();
            if (this.minutesOffset >= 0)
            {
                offsetString = "+" + offsetString;
            }
            // Left-pads the offset only when the abbreviation was exactly four characters, since
            // any padded abbreviation is already longer than four.
            while(offsetString.Length < 3 && fullString.Length == 4)
                offsetString = "&nbsp;" + offsetString;
            // Integer division drops the half hour, so it is re-added as text: 330 gives "+5" and
            // then "+5.5".
            if (this.minutesOffset % 60 != 0)
                offsetString += ".5";

            fullString += offsetString+"&nbsp;"+description;

        }

        #region IComparable Members

        public int CompareTo(object obj)
        {
            // Objects of any other type compare as equal.
            if (obj is SchedulerTimeZone)
                return this.minutesOffset.CompareTo(((SchedulerTimeZone)obj).minutesOffset);
            return 0;
        }

        #endregion
    }

    [Serializable]
    public class SchedulerTimeZoneCollection
    {
        internal List<SchedulerTimeZone> AddedList;
        internal List<SchedulerTimeZone> HiddenList;

        /// <summary>
        /// Adds a time zone item.
        /// </summary>
        /// <param name="abbreviation">The time zone abbreviation. This value will be displayed in the client.</param>
        /// <param name="hourOffset">The offset in hours and decimal hours from UTC.</param>
        /// <param name="description">The description which will be displayed in the client.</param>
        public void Add(string abbreviation, double hourOffset, string description)
        {
            this.AddedList.Add(new SchedulerTimeZone(abbreviation, hourOffset, description));
            // Re-sorting after every add keeps AddedList ordered by offset. List.Sort is not
            // stable, so zones with equal offsets may swap places.
            this.AddedList.Sort();
        }

        /// <summary>
        /// Hides the time zone.
        /// </summary>
        /// <param name="hourOffset">The offset to hide.</param>
        public void Hide(double hourOffset)
        {
            // Only the offset matters for a hidden entry; its abbreviation and description are
            // empty.
            this.HiddenList.Add(new SchedulerTimeZone("", hourOffset, ""));
        }

        public SchedulerTimeZoneCollection()
        {
            this.AddedList = new List<SchedulerTimeZone>();
            this.HiddenList = new List<SchedulerTimeZone>();
        }
    }
}
