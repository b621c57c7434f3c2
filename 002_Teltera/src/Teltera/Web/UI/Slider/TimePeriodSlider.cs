/*
 * Builds a date-range slider whose steps are days, months, quarters or years between MinDate and
 * MaxDate, with From/To text boxes showing the chosen dates. The step size is resolved lazily by
 * UsedInternal and cached in _usedInterval until MinDate or MaxDate is set. CreateChildControls
 * fills the base ValuesList with one item per step, each valued by the short-date string of the
 * step's first day, and publishes StartDate/EndDate as Value1/Value2. On postback, StartDate and
 * EndDate are read back from the posted From/To fields, parsed, and widened to the start and end
 * of their days.
 */
using System;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Teltera.Web.UI.Slider
{
    public class TimePeriodSlider : SliderControl
    {
        /// <summary>
        /// Upper bound on slider steps for the automatic choice in UsedInternal: each coarser
        /// interval is tried while the estimated step count for the current one exceeds 200.
        /// </summary>
        private const int MaxValuesCount = 200;
        private readonly string _separator;

        public TimePeriodSlider()
            : base(SliderControlType.Interval)
        {
            _separator = Teltera.AdHoc.AdHocSettings.Culture.DateTimeFormat.DateSeparator;
            // Fields are assigned directly here, so the setters' interval reset is skipped; the
            // default range is one year either side of now.
            minDate = DateTime.Now.AddYears(-1);
            _maxDate = DateTime.Now.AddYears(1);

            _interval = TimePeriodSliderInterval.Auto;
            _usedInterval = TimePeriodSliderInterval.Auto;

            HideSelect = true;

            Text1 = string.Empty;
            Text2 = string.Empty;

            // Start lies one day after end, so on a first build CreateChildControls finds
            // StartDate > EndDate and replaces both with the bounds of the MinDate..MaxDate range.
            _startDate = DateTime.Now.AddDays(1);
            _endDate = DateTime.Now.AddDays(-1);
        }

        #region methods
        /// <summary>
        /// Uses the same short date pattern that StringToDate tries first, so values written by
        /// GetValueByDate parse back through GetDateByValue.
        /// </summary>
        private string DateToString(DateTime value)
        {
            return value.ToString(Teltera.AdHoc.AdHocSettings.Culture.DateTimeFormat.ShortDatePattern);
        }

        /// <summary>
        /// Parses the culture's short date pattern first, then any format the culture accepts;
        /// text that cannot be read as a date yields MinDate.
        /// </summary>
        private DateTime StringToDate(string value)
        {
            DateTime result;
            if (DateTime.TryParseExact(value, Teltera.AdHoc.AdHocSettings.Culture.DateTimeFormat.ShortDatePattern, Teltera.AdHoc.AdHocSettings.Culture.DateTimeFormat, DateTimeStyles.None, out result))
                return result;
            if (DateTime.TryParse(value, Teltera.AdHoc.AdHocSettings.Culture.DateTimeFormat, DateTimeStyles.None, out result))
                return result;
            return MinDate;
        }
        #endregion

        #region properties
        private DateTime minDate;
        public DateTime MinDate
        {
            get { return minDate; }
            set 
            { 
                // Clearing the cached interval makes UsedInternal recompute it for the new range
                // on its next read.
                _usedInterval = TimePeriodSliderInterval.Auto;
                minDate = value; 
            }
        }

        private DateTime _maxDate;
        public DateTime MaxDate
        {
            get { return _maxDate; }
            set
            {
                // Same reset as MinDate, since the range length can change the automatic interval.
                _usedInterval = TimePeriodSliderInterval.Auto;
                _maxDate = value; 
            }
        }


        private TimePeriodSliderInterval _interval;
        /// <summary>
        /// Interval requested by the caller; Auto lets UsedInternal choose from the dashboard
        /// setting or from the range length.
        /// </summary>
        public TimePeriodSliderInterval Interval
        {
            get { return _interval; }
            set
            { 
                _interval = value; 
            }
        }

        private TimePeriodSliderInterval _usedInterval;
        /// <summary>
        /// Resolves the interval in effect: a non-Auto Interval wins, then the
        /// DashboardDateSliderMode setting, then the range length. The result is cached in
        /// _usedInterval and reused until MinDate or MaxDate is set, and it is never Auto once
        /// returned.
        /// </summary>
        private TimePeriodSliderInterval UsedInternal
        {
            get
            {
                if (_usedInterval == TimePeriodSliderInterval.Auto)
                {
                    if (Interval != TimePeriodSliderInterval.Auto)
                    {
                        _usedInterval = Interval;
                    }
                    else
                    {
                        switch (AdHoc.AdHocSettings.DashboardDateSliderMode)
                        {
                            case AdHoc.DashboardDateSliderMode.Days:
                                _usedInterval = TimePeriodSliderInterval.Day;
                                break;
                            case AdHoc.DashboardDateSliderMode.Months:
                                _usedInterval = TimePeriodSliderInterval.Month;
                                break;
                            case AdHoc.DashboardDateSliderMode.Quarters:
                                _usedInterval = TimePeriodSliderInterval.Quarter;
                                break;
                            case AdHoc.DashboardDateSliderMode.Years:
                                _usedInterval = TimePeriodSliderInterval.Year;
                                break;
                            default:
                                // Example: a two-year range is about 730 days, over 200, so Month
                                // is tried; 730 / 30 = 24 is within 200, so Month stays. A 20-year
                                // range of about 7305 days gives 243 months, so Quarter; 7305 /
                                // 120 = 60 keeps Quarter.
                                TimeSpan dateRange = _maxDate - minDate;
                                _usedInterval = TimePeriodSliderInterval.Day;
                                if (dateRange.Days > MaxValuesCount)
                                {
                                    _usedInterval = TimePeriodSliderInterval.Month;
                                    if (dateRange.Days / 30 > MaxValuesCount)
                                    {
                                        _usedInterval = TimePeriodSliderInterval.Quarter;
                                        if (dateRange.Days / 120 > MaxValuesCount)
                                        {
                                            _usedInterval = TimePeriodSliderInterval.Year;
                                        }
                                    }
                                }
                                break;
                        }

                    }
                }
                return _usedInterval;
            }
        }

        private DateTime _startDate;
        public DateTime StartDate
        {
            get
            {
                // On postback the date comes from the posted From field; outside a postback the
                // value set in code is returned unchanged.
                if ((Page != null) && Teltera.AdHoc.Utility.PageIsPostBack(Page))
                {
                    // An empty posted value yields MinDate without overwriting _startDate.
                    if (string.IsNullOrEmpty(NewValue1))
                        return MinDate;
                    _startDate = GetDateByValue(NewValue1);
                    int year = _startDate.Year;
                    int month = _startDate.Month;
                    int day = _startDate.Day;
                    // Drops the time so the range starts at midnight of the chosen day.
                    _startDate = new DateTime(year, month, day, 0, 0, 0);
                }
                return _startDate;
            }
            set { _startDate = value; }
        }

        /// <summary>
        /// Raw From value: the base Value1 outside a postback, otherwise the request field named by
        /// ClientID plus _SliderValueFrom, which is null if that field was not posted.
        /// </summary>
        private string NewValue1
        {
            get
            {
                if (!Teltera.AdHoc.Utility.PageIsPostBack(Page))
                    return Value1;
                return Page.Request.Params[ClientID + "_SliderValueFrom"];
            }
        }
        /// <summary>
        /// Same as NewValue1 for the To field.
        /// </summary>
        private string NewValue2
        {
            get
            {
                if (!Teltera.AdHoc.Utility.PageIsPostBack(Page))
                    return Value2;
                return Page.Request.Params[ClientID + "_SliderValueTo"];
            }
        }

        private DateTime _endDate;
        public DateTime EndDate
        {
            get
            {
                if ((Page != null) && Teltera.AdHoc.Utility.PageIsPostBack(Page))
                {
                    // An empty end value yields MaxDate.
                    if (string.IsNullOrEmpty(NewValue2))
                        return MaxDate;
                    _endDate = GetDateByValue(NewValue2);
                    int year = _endDate.Year;
                    int month = _endDate.Month;
                    int day = _endDate.Day;
                    // The end is moved to the last second of its day so the whole day is inside
                    // the range; a posted 5 March becomes 5 March 23:59:59.
                    _endDate = new DateTime(year, month, day, 23, 59, 59);
                }
                return _endDate;
            }
            set { _endDate = value; }
        }
        #endregion

        /// <summary>
        /// Snaps a date to the first day of its step and formats it, giving the string used as a
        /// slider item value. For Quarter, 14 August gives month ((8 - 1) / 3) * 3 + 1 = 7, so 1
        /// July of that year. Auto formats the date as given.
        /// </summary>
        private string GetValueByDate(DateTime value)
        {

            DateTime dt;
            switch (UsedInternal)
            {
                case TimePeriodSliderInterval.Year:
                    {
                        dt = new DateTime(value.Year, 1, 1);
                    }
                    break;
                case TimePeriodSliderInterval.Quarter:
                    {
                        dt = new DateTime(value.Year, ((value.Month - 1) / 3) * 3 + 1, 1);
                    }
                    break;
                case TimePeriodSliderInterval.Month:
                    {
                        dt = new DateTime(value.Year, value.Month, 1);
                    }
                    break;
                case TimePeriodSliderInterval.Day:
                    {
                        dt = new DateTime(value.Year, value.Month, value.Day);
                    }
                    break;
                default:
                    dt = value;
                    break;
            }
            

            return DateToString(dt);
        }

        /// <summary>
        /// Only parses; unlike GetMaxDateByValue it does not move the date within its interval.
        /// </summary>
        private DateTime GetDateByValue(string value)
        {
            return StringToDate(value);
        }

        /// <summary>
        /// Parses an item value and moves it to the last day of its step, which CreateChildControls
        /// uses for the end of the default range. Quarter rounds the month up to 3, 6, 9 or 12:
        /// month 7 gives 7 + (3 - 1) % 3 = 9, so 30 September. Day and Auto return the parsed date
        /// unchanged.
        /// </summary>
        private DateTime GetMaxDateByValue(string value)
        {
            DateTime dt = StringToDate(value);
            switch (UsedInternal)
            {
                case TimePeriodSliderInterval.Auto:
                    break;
                case TimePeriodSliderInterval.Year:
                    {
                        dt = new DateTime(dt.Year, 12, 31);
                    }
                    break;
                case TimePeriodSliderInterval.Quarter:
                    {
                        int m = dt.Month;
                        m += (3 - m % 3) % 3;
                        dt = new DateTime(dt.Year, m, DateTime.DaysInMonth(dt.Year, m));
                    }
                    break;
                case TimePeriodSliderInterval.Month:
                    {
                        dt = new DateTime(dt.Year, dt.Month, DateTime.DaysInMonth(dt.Year, dt.Month));
                    }
                    break;
                case TimePeriodSliderInterval.Day:
                    break;
            }
            return dt;
        }

        /// <summary>
        /// Adds one step to ValuesList with a display text and Group attribute that depend on the
        /// interval, and the snapped value from GetValueByDate. Year items get an empty group.
        /// Quarter text joins the year, the localized Quarter resource and the quarter number, e.g.
        /// August gives (8 - 1) / 3 + 1 = 3.
        /// </summary>
        private void AddValueToList(DateTime value)
        {
            ListItem item = new ListItem();
            string @group = string.Empty;
            switch (UsedInternal)
            {
                case TimePeriodSliderInterval.Year:
                    {
                        item.Text = value.ToString("yyyy");
                    }
                    break;
                case TimePeriodSliderInterval.Quarter:
                    {
                        @group = value.ToString("yyyy");
                        item.Text = string.Format("{0}-{1}{2}", value.Year, Teltera.AdHoc.ManagedResources.Instance["Quarter"], (value.Month - 1) / 3 + 1);
                    }
                    break;
                case TimePeriodSliderInterval.Month:
                    {
                        @group = value.ToString("yyyy");
                        item.Text = value.ToString("MMMM yyyy");
                    }
                    break;
                case TimePeriodSliderInterval.Day:
                    {
                        @group = value.ToString("MMMM, yyyy");
                        item.Text = value.ToString("MMMM dd");
                    }
                    break;
            }
            
            item.Value = GetValueByDate(value);
            item.Attributes.Add("Group", @group);
            ValuesList.Add(item);
        }

        /// <summary>
        /// Validates the selected range, publishes it as Value1/Value2, lists every step, then
        /// writes the From/To boxes around the base slider markup.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Clearing first means the list holds only the steps built below.
            ValuesList.Clear();

            DateTime dt = MinDate;
            // A missing Value1, or a start outside MinDate..EndDate, resets the selection to the
            // full range: the start snapped to its step's first day, the end moved to the last day
            // of MaxDate's step. On postback these reads use the posted fields.
            if ((this.Value1 == null) || (StartDate < MinDate) || (StartDate > EndDate) || (StartDate > EndDate))
            {
                StartDate = GetDateByValue(GetValueByDate(MinDate));
                EndDate = GetMaxDateByValue(GetValueByDate(MaxDate));
            }

            // After this, Value1 and Value2 are in the same snapped format as the item values.
            Value1 = GetValueByDate(StartDate);
            Value2 = GetValueByDate(EndDate);

            // Snaps the first step to its interval start, as GetValueByDate does, so the list
            // begins at or before MinDate.
            switch (UsedInternal)
            {
                case TimePeriodSliderInterval.Year:
                    {
                        dt = new DateTime(dt.Year, 1, 1);
                    }
                    break;
                case TimePeriodSliderInterval.Quarter:
                    {
                        dt = new DateTime(dt.Year, ((dt.Month - 1) / 3) * 3 + 1, 1);
                    }
                    break;
                case TimePeriodSliderInterval.Month:
                    {
                        dt = new DateTime(dt.Year, dt.Month, 1);
                    }
                    break;
                case TimePeriodSliderInterval.Day:
                    {
                        dt = new DateTime(dt.Year, dt.Month, dt.Day);

                    }
                    break;
            }
            AddValueToList(dt);
            // The step is added after advancing, so the last item is the first step at or past
            // MaxDate. With Month from 15 Mar 2023 to 15 Mar 2025, items run from 1 Mar 2023
            // through 1 Apr 2025.
            while (dt <MaxDate)
            {
                switch (UsedInternal)
                {
                    case TimePeriodSliderInterval.Year:
                        {
                            dt = dt.AddYears(1);
                        }
                        break;
                    case TimePeriodSliderInterval.Quarter:
                        {
                            dt = dt.AddMonths(3);
                        }
                        break;
                    case TimePeriodSliderInterval.Month:
                        {
                            dt = dt.AddMonths(1);
                        }
                        break;
                    case TimePeriodSliderInterval.Day:
                        {
                            dt = dt.AddDays(1);
                        }
                        break;
                }
                AddValueToList(dt);
            }

            Controls.Add(new LiteralControl(@"<table><tr><td><nobr><span>" + Teltera.AdHoc.ManagedResources.Instance["From"] + @": </span>"));
            // SliderValueFrom is the suffix NewValue1 looks for in the posted request, and the
            // onchange script is told which bound it edits.
            Controls.Add(CreateEdit("SliderValueFrom", 0, DateToString(StartDate), "teltera.pages.designer.FilterTimePeriodSliderEdit_OnChange(this, 'SliderValueFrom', this.value)"));
            Controls.Add(new LiteralControl(@"</nobr></td><td width=20px/><td><nobr><span>" + Teltera.AdHoc.ManagedResources.Instance["To"] + @": </span>"));
            Controls.Add(CreateEdit("SliderValueTo", 0, DateToString(EndDate), "teltera.pages.designer.FilterTimePeriodSliderEdit_OnChange(this, 'SliderValueTo', this.value)"));
            Controls.Add(new LiteralControl(@"</nobr></td><td width=100% style=""vertical-align:middle;padding-left:15px;padding-right:15px;"">"));

            // Reads the field directly; it is already resolved because UsedInternal ran above, so
            // the client script receives the concrete interval name rather than Auto.
            OnSelect1Change = "teltera.pages.designer.FilterTimePeriodSliderSelect_OnChange(this, 'SliderValueFrom', this.value, '" + this._usedInterval.ToString() + "');";
            OnSelect2Change = "teltera.pages.designer.FilterTimePeriodSliderSelect_OnChange(this, 'SliderValueTo', this.value, '" + this._usedInterval.ToString() + "');";
            // The base slider renders between the opening and closing literals, which places it in
            // the wide third cell of the table.
            base.CreateChildControls();
            Controls.Add(new LiteralControl(@"</td></tr></table>"));
        }

        protected override void RegisterClientScripts()
        {
            // Adds the FilterList server script to the scripts the base class registers.
            base.RegisterClientScripts();

            Teltera.AdHoc.Utility.RegisterResponseServerScript("FilterList");
        }
    }
}
