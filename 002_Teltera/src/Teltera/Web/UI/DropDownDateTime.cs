/*
 * Renders a date picker, optionally with a 12-hour time entry and a time zone list, as raw HTML
 * fields named after the control's ClientID, and rebuilds the chosen DateTime from those fields on
 * postback. OnInit registers the control for postback, makes CreateChildControls run early and
 * adds a shared client script once per page. CreateChildControls first reads the posted
 * ClientID_Hour, _Minute, _Ampm, _Day, _Month, _Year and _TimeZone values into Value and
 * CalendarTimeZoneInfo, then renders the fields from the updated Value. Posted values are read
 * straight from Request.Params rather than through LoadPostData.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Web.UI.HtmlControls;
using System.Text;
using System.Collections.Specialized;
using System.Globalization;
using Teltera.AdHoc;
using Teltera.AdHoc.Toolkits;
namespace Teltera.Web.UI
{
	public class DropDownDateTime : System.Web.UI.WebControls.WebControl , System.Web.UI.IPostBackDataHandler
	{		
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public DateTime Value {
			get
			{
				return _dateValue;
			}
			set
			{
				_dateValue = value;
			}
		}

		/// <summary>
		/// Selects the matching entry in the time zone list. When null, no entry is preselected and
		/// the list's id is pushed onto window.EBC_TimeZone instead. It is replaced on postback
		/// when a time zone field was posted.
		/// </summary>
		public TimeZoneInfo CalendarTimeZoneInfo { get; set; }

		/// <summary>
		/// When true, hour, minute and AM/PM fields render before the date lists, and the time zone
		/// list may render after them.
		/// </summary>
		public bool ShowTime = false;
        /// <summary>
        /// This default holds only until the constructor runs, and the constructor always
        /// overwrites it.
        /// </summary>
        private DateTime _dateValue = DateTime.Now;

        public DropDownDateTime(DateTime value, TimeZoneInfo timeZoneObject)
        {
            this.Value = value;
            this.CalendarTimeZoneInfo = timeZoneObject;
        }

        /// <summary>
        /// The year list extends this many years past the current year.
        /// </summary>
        private const int YearsForward = 2;
        private const int YearsBack = 0;
        protected override void OnInit(System.EventArgs e)
		{
			this.Page.RegisterRequiresPostBack(this);
			base.OnInit(e);
			// Builds the child fields during init, so the posted values are folded into Value
			// before later page stages read it.
			this.EnsureChildControls();
			// The key keeps the shared script to one block per page when several pickers are
			// present.
			if (!Teltera.AdHoc.Utility.IsClientScriptBlockRegistered(this, "DropDownDateTimeScript"))
			{				
				// The focus handlers clear the box. EndHour clamps the hour to 0–12 and EndMinute
				// clamps the minute to 0–59, both zero-padded to two digits: '7' becomes '07',
				// '75' becomes '59' and text becomes '00'. ChangeOptionDays removes or appends
				// trailing day options so the day list matches the selected month and year, using
				// the numeric month value and the year's text.
				string script = @"
// Author John Doe

function HM(Which)
{
	if (document.getElementById) { 
		Hour = document.getElementById(Which + '_Hour');
		Min = document.getElementById(Which + '_Minute');
	}
	else if (document.layers) {
		Hour =  document.layers[Which + '_Hour'];
		Min =  document.layers[Which + '_Minute'];
	}
	else if (document.all) {
		Hour = document.all[Which + '_Hour'];
		Min = document.all[Which + '_Minute'];
	}
	this.Hour = Hour;
	this.Min = Min;
}

function StartMinute(Which)
{
	var o = new HM(Which);
	o.Min.value = """";
}

function StartHour(Which)
{
	var o = new HM(Which);
	o.Hour.value = """";
}
function EndHour(Which)
{
	var o = new HM(Which);

	var val = parseInt(o.Hour.value, 10);
	if (isNaN(val))
	val = 0;

	if (val < 0) val = 0;
	if (val > 12)
		val = 12;
	o.Hour.value = val;
  if (o.Hour.value.length == 1)
    o.Hour.value = '0' + o.Hour.value;
}
function EndMinute(Which)
{
	var o = new HM(Which);
	var val = parseInt(o.Min.value, 10);
	if (isNaN(val))
	val = 0;

	if (val < 0) val = 0;
	if (val > 59) val = 59;
	o.Min.value = val;
  if (o.Min.value.length == 1)
    o.Min.value = '0' + o.Min.value;
	
}

function DaysInMonth(WhichMonth, WhichYear)
{
	var DaysInMonth = 31;
	if (WhichMonth == 4 || WhichMonth == 6 || WhichMonth == 9 || WhichMonth == 11) DaysInMonth = 30;
	if (WhichMonth == 2 && (WhichYear/4) != Math.floor(WhichYear/4)) DaysInMonth = 28;
	if (WhichMonth == 2 && (WhichYear/4) == Math.floor(WhichYear/4)) DaysInMonth = 29;
	return DaysInMonth;
}
//function to change the available days in a months
function ChangeOptionDays(Which, DateFormat)
{
	var DaysObject = document.getElementById(Which + '_Day');
	var MonthObject = document.getElementById(Which + '_Month');
	var YearObject = document.getElementById(Which + '_Year');

 
	Day= DaysObject[DaysObject.selectedIndex].text;
	Month = MonthObject[MonthObject.selectedIndex].value;
	Year = YearObject[YearObject.selectedIndex].text;
	DaysForThisSelection = DaysInMonth(Month, Year);
	CurrentDaysInSelection = DaysObject.length;

	if (Day!='--' && Year!='--' && Month!='--' )
	{
		if (CurrentDaysInSelection > DaysForThisSelection)
		{
			for (i=0; i<(CurrentDaysInSelection-DaysForThisSelection); i++)
			{
				DaysObject.options[DaysObject.options.length - 1] = null;
			}
		}
		if (DaysForThisSelection > CurrentDaysInSelection)
		{
			for (i=0; i<(DaysForThisSelection-CurrentDaysInSelection); i++)
			{
				NewOption = new Option(DaysObject.options.length + 1);
				DaysObject.options.add(NewOption);
			}
		}
	}
}
";

				Teltera.AdHoc.Utility.RegisterClientScriptBlock(this, "DropDownDateTimeScript", "<script language=\"javascript\" type=\"text/javascript\">" + script + "</script>");
			}
		}
		protected override void CreateChildControls()
		{
			int year, month, day, hour = 0, minute = 0;
			TimeSpan ts;
			if (Teltera.AdHoc.Utility.PageIsPostBack(this.Page))
			{
                var paramCollection = this.Page.Request.Params;
                string hourVal = paramCollection[this.ClientID + "_Hour"];
                string minuteVal = paramCollection[this.ClientID + "_Minute"];
                string ampm = paramCollection[this.ClientID + "_Ampm"];
                string dayVal = paramCollection[this.ClientID + "_Day"];
                string monthVal = paramCollection[this.ClientID + "_Month"];
                string yearVal = paramCollection[this.ClientID + "_Year"];
                string timeZone = paramCollection[this.ClientID + "_TimeZone"];							
				// Only a complete date replaces Value. If any of the three parts is missing, the
				// earlier Value is kept and rendered.
				if (!string.IsNullOrEmpty(yearVal) && 
					!string.IsNullOrEmpty(monthVal) &&  
					!string.IsNullOrEmpty(dayVal))	
				{
					try
					{
                        year = int.Parse(yearVal);
                        month = int.Parse(monthVal);
                        day = int.Parse(dayVal);

                        // Empty hour or minute boxes count as 0.
                        hour = string.IsNullOrEmpty(hourVal) ? 0 : int.Parse(hourVal);
                        minute = string.IsNullOrEmpty(minuteVal) ? 0 : int.Parse(minuteVal);

                        // A missing AM/PM field (time not shown) keeps the current time of day;
                        // any other unexpected value throws, and the catch block keeps the earlier time.
                        if (ampm == null)
                        {
                            hour = Value.Hour;
                            minute = Value.Minute;
                        }
                        else if (ampm.ToLowerInvariant() != "am" && ampm.ToLowerInvariant() != "pm")
                        {
                            throw new Exception("Unexpected AmPm flag value");
                        }

                        // Converts 12-hour input to 24-hour: 12 AM becomes 0, 12 PM stays 12, and
                        // 3 PM becomes 15.
                        if (ampm != null && hour == 12)
                        {
                            hour = 0;
                        }

                        if (ampm != null && ampm.ToLowerInvariant() == "pm")
                        {
                            hour += 12;
                        }

						// Only the time of day of result is used, with today's date serving as a
						// carrier. An hour above 23 or a minute above 59, such as 13 PM giving 25,
						// makes the constructor throw and falls into the catch.
						DateTime result = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, hour, minute, 0, DateTimeKind.Local);
						ts = result.Subtract(new DateTime(result.Year,result.Month,result.Day));
					}
					catch
					{
						// Any parse failure or out-of-range time discards every posted part,
						// including the date, and restores Value's own date and time.
						year = Value.Year;
						month = Value.Month;
						day = Value.Day;
						hour = Value.Hour;
						minute = Value.Minute;
						ts = new TimeSpan(hour, minute, 0);
					}
					// Rebuilds Value as midnight of the chosen date plus the time-of-day offset.
					Value = new DateTime(year, month, day, 0, 0, 0, 0);
					Value					= Value.Add(ts);
                    if (timeZone != null)
                    {
                        // The posted id is resolved through TimeZoneResolver. A missing field
                        // leaves CalendarTimeZoneInfo unchanged.
                        CalendarTimeZoneInfo = TimeZoneResolver.GetTimeZoneFromId(timeZone);
                    }
				}
			}
			DateTime dateVal = Value;
			HtmlTable iTable = new HtmlTable();
			iTable.CellPadding = 0;
			iTable.CellSpacing = 0;
			HtmlTableRow tRow = new HtmlTableRow();
			iTable.Rows.Add(tRow);
			if (ShowTime)
			{
				// The hhmmtt format with the invariant culture yields a fixed six-character
				// string. For example, 15:07 gives '0307PM', which is split into '03', '07' and
				// 'pm'.
				string timeVal = dateVal.ToString("hhmmtt", CultureInfo.InvariantCulture);
				string hourText = timeVal.Substring(0, 2);
				string minuteText = timeVal.Substring(2, 2);
				string ampm = timeVal.Substring(4, 2).ToLowerInvariant();
				tRow.Cells.Add(new HtmlTableCell());
				StringBuilder hourBottom = new StringBuilder();
				// Format argument {2} is a double quote, so the handlers receive the ClientID as a
				// quoted string literal inside the single-quoted attributes.
				hourBottom.AppendFormat(@"<input onfocus='StartHour({2}{1}{2})' onblur='EndHour({2}{1}{2})' style='width:25px;text-align:center;margin-right:5px;' name='{1}_Hour' id='{1}_Hour' value='{0}' type='text'>", hourText, this.ClientID, '"');
				hourBottom.Append(@"<b>:</b>");
				hourBottom.AppendFormat(@"<input onfocus='StartMinute({2}{1}{2})' onblur='EndMinute({2}{1}{2})' style='width:25px;text-align:center;margin-left:5px;' name='{1}_Minute' id='{1}_Minute' value='{0}' type='text'>", minuteText, this.ClientID, '"');
                hourBottom.AppendFormat(@"<select name={0}_Ampm id={0}_Ampm style='margin-left:5px;'>", this.ClientID, '"');
                // Option values are uppercase, and the postback parser lowercases them before
                // comparing.
                hourBottom.AppendFormat(@"<option value='{0}' " + (ampm == "am" ? " selected='selected' " : "") + ">{0}</option>", "AM");
                hourBottom.AppendFormat(@"<option value='{0}' " + (ampm == "pm" ? " selected='selected' " : "") + ">{0}</option>", "PM");
                hourBottom.AppendFormat(@"</select>");
				tRow.Cells[0].Controls.Add(new LiteralControl(hourBottom.ToString()));
			}
			tRow.Cells.Add(new HtmlTableCell());
			tRow.Cells[tRow.Cells.Count - 1].Style["padding-left"] = "5px";
			StringBuilder dayBottom = new StringBuilder();
			dayBottom.AppendFormat(@"<select name={0}_Day id={0}_Day >",this.ClientID,'"');
			// Day options cover only the days of Value's month. The client script adjusts them
			// after the month or year changes.
			for (int i = 1; i <= DateTime.DaysInMonth(dateVal.Year, dateVal.Month); i++)
			{
				dayBottom.AppendFormat(@"<option value='{0}' " + (i == dateVal.Day ? " selected='selected' " : "") + ">{0}</option>", i);
			}
			dayBottom.AppendFormat(@"</select>");
			tRow.Cells[tRow.Cells.Count - 1].Controls.Add(new LiteralControl(dayBottom.ToString()));
			tRow.Cells.Add(new HtmlTableCell());
			tRow.Cells[tRow.Cells.Count - 1].Style["padding-left"] = "5px";
			StringBuilder monthMid = new StringBuilder();
			monthMid.AppendFormat(@"<select onchange=""ChangeOptionDays('{0}')"" name=""{0}_Month"" id=""{0}_Month"">",this.ClientID);
			var ci = AdHocSettings.Culture;
			for (int i = 1; i <= 12; i++)
			{
				// A fixed year and day 1 serve only to format each month name in
				// AdHocSettings.Culture. The option values stay 1 to 12.
				DateTime monthDate = new DateTime(2000, i, 1);
                string monthName = monthDate.ToString("MMMM", ci);
				monthMid.AppendFormat(@"<option value='{0}' " + (i == dateVal.Month ? " selected='selected' " : "") + ">{1}</option>",i, monthName);
			}
			monthMid.AppendFormat(@"</select>");
			tRow.Cells[tRow.Cells.Count - 1].Controls.Add(new LiteralControl(monthMid.ToString()));
			tRow.Cells.Add(new HtmlTableCell());
			tRow.Cells[tRow.Cells.Count - 1].Style["padding-left"] = "5px";
			StringBuilder yearBottom = new StringBuilder();
			yearBottom.AppendFormat(@"<select onchange=""ChangeOptionDays('{0}')"" name=""{0}_Year"" id=""{0}_Year"">",this.ClientID);
			int startyear = DateTime.Now.Year;
			// The list starts at the current year unless Value lies in an earlier year that is
			// after DateTimeToolkit.NullDateTime's year. For example, a Value three years back
			// gives a range from three years back to two years ahead. A Value after the last
			// listed year gets no selected option.
			if (startyear > Value.Year && Value.Year > DateTimeToolkit.NullDateTime.Year) startyear = Value.Year;
			for (int i = startyear; i <= DateTime.Now.Year + YearsForward; i++)
			{
				yearBottom.AppendFormat(@"<option value='{0}' " + (i == dateVal.Year ? " selected='selected' " : "") + ">{0}</option>",i);
			}
			yearBottom.AppendFormat(@"</select>");
			tRow.Cells[tRow.Cells.Count - 1].Controls.Add(new LiteralControl(yearBottom.ToString()));

            //If this is the control we need to show timezone drop doown.  
            if (ShowTime && AdHocSettings.ShowTimeZoneDropdown)
            {
                if (CalendarTimeZoneInfo == null)
                {
                    // Without a known zone, the select's id is queued in a global array for page
                    // script to handle. The array is created on first use, so several pickers can
                    // share it.
                    string timeZoneScript = string.Format(@"
							<script type='text/javascript' language='javascript'>
								if (typeof EBC_TimeZone === 'undefined')
									window.EBC_TimeZone = new Array();
								window.EBC_TimeZone.push('{0}_TimeZone');
							</script>", this.ClientID);
                    Controls.Add(new LiteralControl(timeZoneScript));
                }
                tRow.Cells.Add(new HtmlTableCell());
                tRow.Cells[tRow.Cells.Count - 1].Style["padding-left"] = "5px";
                var timeZoneControl = new StringBuilder();
                timeZoneControl.AppendFormat("<select name=\"{0}_TimeZone\" id=\"{0}_TimeZone\" style=\"width:200px;\">", this.ClientID);
                foreach (TimeZoneInfo timeZoneInfo in TimeZoneResolver.TimeZoneInfos)
                {
                    // The option whose Id matches CalendarTimeZoneInfo is preselected, and the Id
                    // also serves as the tooltip.
                    timeZoneControl.AppendFormat(@"<option value=""{0}"" title=""{3}"" {2}>{1}</option>", timeZoneInfo.Id, timeZoneInfo.DisplayName, CalendarTimeZoneInfo != null && timeZoneInfo.Id == CalendarTimeZoneInfo.Id ? "selected=\"selected\"" : "", timeZoneInfo.Id);
                }
                timeZoneControl.Append("</select>");
                tRow.Cells[tRow.Cells.Count - 1].Controls.Add(new LiteralControl(timeZoneControl.ToString()));
            }
			// The table is added after any time zone script literal, so the script precedes the
			// fields in Controls.
			this.Controls.Add(iTable);
		}
		
		#region IPostBackDataHandler Members

		void IPostBackDataHandler.RaisePostDataChangedEvent()
		{
			return;
		}

		/// <summary>
		/// Returning false means the page never calls RaisePostDataChangedEvent. Posted values are
		/// applied in CreateChildControls instead.
		/// </summary>
		bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			return false;
		}
		#endregion
		/// <summary>
		/// Repeats the postback registration made in OnInit.
		/// </summary>
		private void Page_Init(object sender, System.EventArgs e)
		{
			this.Page.RegisterRequiresPostBack(this);
		}

	}
}
