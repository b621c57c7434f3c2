/*
 * Builds a start/end date range input as server controls and markup added to one placeholder. Each
 * of the two halves pairs a ComponentArt picker (a text field) with a pop-up calendar. The two are
 * tied together by client-side selection handlers that copy the chosen date to each other and call
 * CC_CaCalDateChanged with the id of the surrounding table. Both halves follow the same sequence:
 * create, parent early so ClientID can be read, emit markup that embeds those ids, configure,
 * parse the incoming date string, re-add each control at its final position, and, if parsing
 * succeeded, set the date on the server and again through an inline script.
 */
using System;
using System.Web.UI.WebControls;
using ComponentArt.Web.UI;
using System.Web.UI;
using Teltera.AdHoc;

namespace Teltera.Web.UI
{
    using System;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using ComponentArt.Web.UI;

    /// <summary>
    /// Holds no state; each call to AddBetweenCalendars only appends to the placeholder it is
    /// given.
    /// </summary>
    class CaCalendars
    {
        /// <summary>
        /// The index is appended to every element and control id, so several ranges can sit on one
        /// page without clashing. forPool only decides whether the calendars get a custom pop-up
        /// type.
        /// </summary>
        internal void AddBetweenCalendars(PlaceHolder extValueContent, int index, string startDate, string endDate, bool forPool)
        {
            var ph = extValueContent;
            // Opens the outer container div. ph and extValueContent are the same placeholder, so
            // the two closing divs at the end match this one and the hidden div below.
            extValueContent.Controls.Add(new LiteralControl("<div id=\"CaCalContainer" + index + "\">"));

            // Inline stylesheet for the picker and calendar CSS classes. Its background images
            // come from Utility.GetImageUrl, so they follow wherever that helper resolves image
            // paths.
            ph.Controls.Add(new LiteralControl("<style type=\"text/css\">.cart-calendar-wrapper{border:1px solid #bbb;background:#eee;font-family:Helvetica,Arial,sans-serif;padding:0;font-size:11px;width:170px;}.cart-calendar-wrapper > p {height:22px;line-height:22px;font-size:16px;font-weight:normal ;color:#333;margin:0;padding:2px 0 0 6px;background:#eee url(" + Utility.GetImageUrl("horizontal.png") + ") repeat-x 0 0; }"
                + ".cart-calendar{position:absolute;visibility:hidden;height:0px;background:#fff;color:#333;font-size:11px;font-family:Helvetica,Arial,sans-serif;width:100%;padding:8px;cursor:default;"
                + "\tborder-top:1px solid #bbb;border:1px solid black !important;width:170px;}.cart-calendar-content{font-size:11px;width:100%;}.cart-calendar-day-active{}.cart-calendar-day{font-size:11px;color:#333;text-align:center;line-height:18px;border:1px solid transparent;}.cart-calendar-day:hover{text-decoration:underline;}.cart-calendar-day-header{font-size:11px;text-align:center;border-bottom:1px solid #bbb;line-height:16px;}.cart-calendar-month{font-size:11px;width:100%;}.cart-calendar-month-title{font-size:11px;font-weight:bold;line-height:16px;}.cart-calendar-next-previous{cursor:default;font-weight:bold;font-size:12px;"
                + "\tline-height:6px;}.cart-calendar-next-previous:hover{text-decoration:underline;}.cart-calendar-other-month-day{color:#ccc;}.cart-calendar-day-selected{line-height:18px;color:#003f6b;background:#e3eef8 url(" + Utility.GetImageUrl("horizontal.png") + ") repeat-x 0 -107px;border-color:#93bad6 #649ec6 #649ec6 #93bad6;}"
                + ".picker"
                + "{"
                + "	background-color: #FFFFFF;"
                + "	border: 1px gray solid;"
                + "	font-size: 12px;"
                + "	font-weight: normal;"
                + "	font-family: \"Verdana\", monospace;"
                + "	padding: 2px;"
                + "	cursor: pointer;"
                + "}"
                + ".calendar_button"
                + "{"
                + "	border: none;"
                + "	cursor: pointer;"
                + "	width: 25px;"
                + "	height: 22px;"
                + "}"
                + ".calendar td"
                + "{"
                + "	font-size: 11px;"
                + "}"
                + ".title"
                + "{"
                + "	font-weight: bold;"
                + "	background-color: #D7D7E5;"
                + "}"
                + ".day"
                + "{"
                + "	width: 25px;"
                + "	cursor: pointer;"
                + "	text-align: center;"
                + "	border-width: 1px;"
                + "	border-color: #F6F6F6;"
                + "	border-style: solid;"
                + "}"
                + ".dayhover"
                + "{"
                + "	width: 25px;"
                + "	cursor: pointer;"
                + "	text-align: center;"
                + "	text-decoration: underline;"
                + "	border-width: 1px;"
                + "	border-color: #F6F6F6;"
                + "	border-style: solid;"
                + "}"
                + ".dayheader"
                + "{"
                + "	width: 25px;"
                + "	text-align: center;"
                + "	border-width: 1px;"
                + "	border-color: white;"
                + "	border-style: solid;"
                + "	font-weight: bold;"
                + "	background-color: #FFFFFF;"
                + "}"
                + ".othermonthday"
                + "{"
                + "	color: #999999;"
                + "}"
                + ".outofrangeday"
                + "{"
                + "	visibility: hidden;"
                + "}"
                + ".selectedday"
                + "{"
                + "	width: 25px;"                
                + "	background-color: #FBE694;"
                + "	color: #000000;"
                + "	border-width: 1px;"
                + "	border-color:#BB5503 !important;"
                + "	border-style:solid;"
                + "	font-weight: bold;"
                + "}"                
                + ".calendar"
                + "{"
                + "	border-style: solid;"
                + "	border-width: 1px;"
                + "	border-color: Black;"
                + "	border-collapse: collapse;"
                + "	background-color: #FFFFFF;"
                + "	cursor: default;"
                + "}"
                + ".month"
                + "{"
                + "	background-color: #F6F6F6;"
                + "	margin-left: 5px;"
                + "	margin-right: 5px;"
                + "	margin-bottom: 5px;"
                + "	margin-top: 0px;"
                + "}"
                + ".nextprev"
                + "{"
                + "	cursor: pointer;"
                + "	height: 25px;"
                + "	vertical-align: center;"
                + "	padding: 0px 5px 0px 5px;"
                + "}"
                + ".selector"
                + "{"
                + "	width: 14px;"
                + "	cursor: pointer;"
                + "	text-align: left;"
                + "	vertical-align: center;"
                + "	background-color: #FFFFFF;"
                + "}"
                + "</style>"));

            // The mode is fixed at "5", so the empty-string branch is never taken and the
            // attribute visibilityMode="5" is always emitted.
            var visibilityMode = "5";
            var visibilityModeCulture = (visibilityMode.Trim() == "" ? "" : @" visibilityMode=""" + visibilityMode.Trim() + @"""");

            string style = (String.Format(" style=\"display:{0}\"", "none"));

            // Wraps both date halves in a div that starts with display:none.
            var dhtmlWindow = "<div  " + style + visibilityModeCulture + ">";
            ph.Controls.Add(new LiteralControl(dhtmlWindow));

            // Each control starts with the current date selected. The id suffix keeps ClientID
            // unique for each index.
            var pickerFrom = new ComponentArt.Web.UI.Calendar {SelectedDate = DateTime.Now, ID = "PickerFrom_CaCal" + index};
            var calendFrom = new ComponentArt.Web.UI.Calendar {SelectedDate = DateTime.Now, ID = "CalendarFrom_CaCal" + index};

            // Both controls are parented here so that ClientID reflects the naming container; the
            // Add calls further down move them to their final positions.
            try
            {
                ph.Controls.Add(pickerFrom);
                ph.Controls.Add(calendFrom);
            }
            catch { }

            // The table id, the calendar's ClientID plus "_StartDate", is the value the selection
            // handlers pass to CC_CaCalDateChanged. The mouseup handler receives both client
            // objects by their ClientID names.
            ph.Controls.Add(
                new LiteralControl("<table name=\"StartDate\" id=\"" + calendFrom.ClientID + "_StartDate\" cellspacing=\"0\" cellpadding=\"0\" border=\"0\"><tr><td onmouseup=\"CC_ButtonFrom_OnMouseUp(event," + calendFrom.ClientID + "," + pickerFrom.ClientID + ")\">"));

            pickerFrom.PickerFormat = DateTimeFormatType.CustomFormat;
            pickerFrom.PickerCustomFormat = "MMMM d, yyyy";
            pickerFrom.ControlType = CalendarControlType.Picker;
            pickerFrom.PickerCssClass = "picker";
            // Selecting in the picker notifies CC_CaCalDateChanged, then selects and shows the
            // same date in the calendar. The calendar's handler below does the reverse, so the two
            // stay in step.
            pickerFrom.ClientSideOnSelectionChanged = "function(sender, eventArgs) {" +
                                                      "var fromDate = sender.getSelectedDate(); CC_CaCalDateChanged(\"" + calendFrom.ClientID + "_StartDate\");  " + calendFrom.ClientID + ".setSelectedDate(fromDate); " + calendFrom.ClientID + ".goDate(fromDate);}";

            calendFrom.PickerFormat = DateTimeFormatType.CustomFormat;
            calendFrom.PickerCustomFormat = "MMMM d, yyyy";

            calendFrom.AllowMultipleSelection = false;
            calendFrom.AllowMonthSelection = false;
            calendFrom.AllowWeekSelection = false;
            calendFrom.ControlType = CalendarControlType.Calendar;
            // Links the calendar's pop-up to the button image emitted further down, whose id uses
            // the same "calendar_from_button_CaCal" + index.
            calendFrom.PopUpExpandControlId = "calendar_from_button_CaCal" + index;
            calendFrom.AutoTheming = true;
            // When forPool is true, PopUp is left at the control's default.
            if (!forPool)
                calendFrom.PopUp = CalendarPopUpType.Custom;

            // Mirror of the picker handler: copies the calendar's selection into the picker and
            // reports the change for the same StartDate table.
            calendFrom.ClientSideOnSelectionChanged = "function(sender, eventArgs) {var fromDate = sender.getSelectedDate(); " + pickerFrom.ClientID + ".setSelectedDate(fromDate);" + pickerFrom.ClientID + ".goDate(fromDate); CC_CaCalDateChanged(\"" + calendFrom.ClientID +
                                                      "_StartDate\"); }";

            var valuesSetFrom = true;
            var valueSetDateFrom = DateTime.Now;

            // Parsing order: an empty string means no initial value; otherwise the exact format
            // "yyyy.M.d" is tried first, then a general DateTime.Parse. If both fail, no value is
            // set and the controls keep today's date.
            if (String.IsNullOrEmpty(startDate))
                valuesSetFrom = false;
            else
            {
                try
                {
                    valueSetDateFrom = DateTime.ParseExact(startDate, "yyyy.M.d", null);
                }
                catch
                {
                    try
                    {
                        // This fallback parse uses the current culture's date conventions.
                        valueSetDateFrom = DateTime.Parse(startDate);
                    }
                    catch
                    {
                        // if not parsed, do nothing (use default value);
                        valuesSetFrom = false;
                    }
                }
            }

            try
            {
                // Adding the picker again moves it to the end of the placeholder, so it renders
                // inside the table cell just opened. Any exception here is swallowed.
                ph.Controls.Add(pickerFrom);
            }
            catch { }
            // Today is set first, and is replaced below only when a start date was parsed.
            pickerFrom.SelectedDate = DateTime.Now;

            // Closes the picker cell and adds the button image that opens the pop-up calendar. The
            // image id must match PopUpExpandControlId set above.
            ph.Controls.Add(new LiteralControl("</td><td style=\"font-size:10px;\">&nbsp;</td><td><img id=\"calendar_from_button_CaCal" + index + "\" alt=\"\" onclick=\"CC_ButtonFrom_OnClick(event," + calendFrom.ClientID + "," +
                                                pickerFrom.ClientID + ")\" onmouseup=\"CC_ButtonFrom_OnMouseUp(event," + calendFrom.ClientID + "," + pickerFrom.ClientID + ")\" class=\"calendar_button\" src=\""
                                                + Utility.GetImageUrl("btn_calendar.gif") + "\" /></td></tr></table>"));

            try
            {
                // Moving the calendar after the table places it outside the picker layout, where
                // it acts as the pop-up.
                ph.Controls.Add(calendFrom);
            }
            catch { }
            calendFrom.SelectedDate = DateTime.Now;

            if (valuesSetFrom)
            {
                // Sets both the selection and the displayed month on the server for both controls.
                calendFrom.SelectedDate = valueSetDateFrom;
                calendFrom.VisibleDate = valueSetDateFrom;
                pickerFrom.SelectedDate = valueSetDateFrom;
                pickerFrom.VisibleDate = valueSetDateFrom;

                // Writes the date as MM/dd/yyyy through the client objects as well. '#' stands in
                // for the separator and is replaced afterwards, because a literal "/" in a .NET
                // format string would become the current culture's date separator and could yield
                // text that JavaScript Date does not read as intended.
                string rs =
                    "<script type='text/javascript' language='JavaScript'>var cac_setvaluesfrom_d = new Date('" + valueSetDateFrom.ToString("MM#dd#yyyy").Replace(@"#", @"/") + "');" + pickerFrom.ClientID + ".setSelectedDate(cac_setvaluesfrom_d);"
                    + pickerFrom.ClientID + ".goDate(cac_setvaluesfrom_d);"
                    + calendFrom.ClientID + ".setSelectedDate(cac_setvaluesfrom_d);"
                    + calendFrom.ClientID + ".goDate(cac_setvaluesfrom_d);</script>";

                ph.Controls.Add(new LiteralControl(rs));
            }

            // The end-date half repeats the start-date sequence with "To" ids, "_EndDate" table
            // ids and its own script variable.
            var pickerTo = new ComponentArt.Web.UI.Calendar {SelectedDate = DateTime.Now, ID = "PickerTo_CaCal" + index};
            var calendTo = new ComponentArt.Web.UI.Calendar {SelectedDate = DateTime.Now, ID = "CalendarTo_CaCal" + index};

            try
            {
                ph.Controls.Add(pickerTo);
                ph.Controls.Add(calendTo);
            }
            catch { }

            // The "_EndDate" table id is what the end-date handlers report through
            // CC_CaCalDateChanged.
            ph.Controls.Add(
                new LiteralControl("<table name=\"EndDate\" id=\"" + calendTo.ClientID + "_EndDate\" cellspacing=\"0\" cellpadding=\"0\" border=\"0\"><tr><td onmouseup=\"CC_ButtonTo_OnMouseUp(event," + calendTo.ClientID + "," + pickerTo.ClientID + ")\">"));

            pickerTo.PickerFormat = DateTimeFormatType.CustomFormat;
            pickerTo.PickerCustomFormat = "MMMM d, yyyy";
            pickerTo.ControlType = CalendarControlType.Picker;
            pickerTo.PickerCssClass = "picker";
            // The variable is named fromDate here too, but it holds the end date chosen in the
            // picker, which is copied into the end calendar.
            pickerTo.ClientSideOnSelectionChanged = "function(sender, eventArgs) {var fromDate = sender.getSelectedDate(); CC_CaCalDateChanged(\"" + calendTo.ClientID + "_EndDate\"); " + calendTo.ClientID
                                                    + ".setSelectedDate(fromDate); " + calendTo.ClientID + ".goDate(fromDate);}";

            calendTo.PickerFormat = DateTimeFormatType.CustomFormat;
            calendTo.PickerCustomFormat = "MMMM d, yyyy";
            calendTo.AllowMonthSelection = false;
            calendTo.AllowWeekSelection = false;

            calendTo.AllowMultipleSelection = false;
            calendTo.ControlType = CalendarControlType.Calendar;
            // Ties the end calendar's pop-up to the "calendar_to_button_CaCal" + index image
            // emitted below.
            calendTo.PopUpExpandControlId = "calendar_to_button_CaCal" + index;
            calendTo.AutoTheming = true;
            if (!forPool)
                calendTo.PopUp = CalendarPopUpType.Custom;

            calendTo.ClientSideOnSelectionChanged = "function(sender, eventArgs) {var fromDate = sender.getSelectedDate(); " + pickerTo.ClientID + ".setSelectedDate(fromDate); " + pickerTo.ClientID +
                                                    ".goDate(fromDate);  CC_CaCalDateChanged(\"" + calendTo.ClientID + "_EndDate\"); }";

            var valuesSetTo = true;
            var valueSetDateTo = DateTime.Now;

            // Same parsing order as the start date: exact "yyyy.M.d", then DateTime.Parse, else no
            // initial value.
            if (String.IsNullOrEmpty(endDate))
                valuesSetTo = false;
            else
            {
                try
                {
                    valueSetDateTo = DateTime.ParseExact(endDate, "yyyy.M.d", null);
                }
                catch
                {
                    try
                    {
                        valueSetDateTo = DateTime.Parse(endDate);
                    }
                    catch
                    {
                        // if not parsed, do nothing (use default value);
                        valuesSetTo = false;
                    }
                }
            }

            try
            {
                // Re-parents the end picker so it renders inside the end table's first cell.
                // Exceptions are swallowed as for the start controls.
                ph.Controls.Add(pickerTo);
            }
            catch { }
            pickerTo.SelectedDate = DateTime.Now;

            // Button image for the end calendar, wired to CC_ButtonTo_OnClick and
            // CC_ButtonTo_OnMouseUp with the end controls' client ids.
            ph.Controls.Add(new LiteralControl("</td><td style=\"font-size:10px;\">&nbsp;</td><td><img id=\"calendar_to_button_CaCal" + index + "\" alt=\"\" onclick=\"CC_ButtonTo_OnClick(event," + calendTo.ClientID + "," + pickerTo.ClientID + ")\" onmouseup=\"CC_ButtonTo_OnMouseUp(event," +
                                                calendTo.ClientID + "," + pickerTo.ClientID + ")\" class=\"calendar_button\" src=\"" + Utility.GetImageUrl("btn_calendar.gif") + "\" /></td></tr></table>"));

            try
            {
                ph.Controls.Add(calendTo);
            }
            catch { }
            calendTo.SelectedDate = DateTime.Now;

            // The initial end date is applied only if parsing succeeded. Otherwise both end
            // controls stay on today's date.
            if (valuesSetTo)
            {
                calendTo.SelectedDate = valueSetDateTo;
                calendTo.VisibleDate = valueSetDateTo;
                pickerTo.SelectedDate = valueSetDateTo;
                pickerTo.VisibleDate = valueSetDateTo;

                // Same culture-independent MM/dd/yyyy conversion as the start script, but in its
                // own variable so the two scripts do not overwrite each other's value.
                string rs =
                    "<script type='text/javascript' language='JavaScript'>var cac_setvaluesto_d = new Date('" + valueSetDateTo.ToString("MM#dd#yyyy").Replace(@"#", @"/") + "');" + pickerTo.ClientID + ".setSelectedDate(cac_setvaluesto_d);" +
                    pickerTo.ClientID + ".goDate(cac_setvaluesto_d);" + calendTo.ClientID + ".setSelectedDate(cac_setvaluesto_d);" + calendTo.ClientID + ".goDate(cac_setvaluesto_d);</script>";

                ph.Controls.Add(new LiteralControl(rs));
            }

            // Closes the hidden wrapper div; the next literal closes the CaCalContainer div.
            ph.Controls.Add(new LiteralControl("</div>"));
            extValueContent.Controls.Add(new LiteralControl("</div>"));
        }
    }
}
