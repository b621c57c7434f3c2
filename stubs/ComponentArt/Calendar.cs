// Stands in for ComponentArt Web.UI's Calendar (ComponentArt.Web.UI.Calendar, not served): a plain
// control; a picker renders a text box holding the selected date, a calendar a hidden holder of it.
using System;
using System.Globalization;
using System.Web.UI;

namespace ComponentArt.Web.UI
{
    public class Calendar : System.Web.UI.WebControls.WebControl
    {
        public Calendar()
        {
            SelectedDate = DateTime.Today;
            VisibleDate = DateTime.Today;
        }

        public DateTime SelectedDate { get; set; }
        public DateTime VisibleDate { get; set; }
        public CalendarControlType ControlType { get; set; }
        public DateTimeFormatType PickerFormat { get; set; }
        public string PickerCustomFormat { get; set; }
        public string PickerCssClass { get; set; }
        public string ClientSideOnSelectionChanged { get; set; }
        public bool AllowMultipleSelection { get; set; }
        public bool AllowMonthSelection { get; set; }
        public bool AllowWeekSelection { get; set; }
        public string PopUpExpandControlId { get; set; }
        public bool AutoTheming { get; set; }
        public CalendarPopUpType PopUp { get; set; }

        private string FormattedDate
        {
            get
            {
                return PickerFormat == DateTimeFormatType.CustomFormat && !string.IsNullOrEmpty(PickerCustomFormat)
                    ? SelectedDate.ToString(PickerCustomFormat, CultureInfo.CurrentCulture)
                    : SelectedDate.ToString("d", CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// The stub draws only a text box for a picker or a hidden div for a calendar, with no
        /// client script or pop-up, and never reads the posted text back, so SelectedDate keeps
        /// what the page set; ComponentArt's control takes the chosen date from the post.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            if (ControlType == CalendarControlType.Picker)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
                writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
                writer.AddAttribute(HtmlTextWriterAttribute.Value, FormattedDate);
                if (!string.IsNullOrEmpty(PickerCssClass))
                    writer.AddAttribute(HtmlTextWriterAttribute.Class, PickerCssClass);
                writer.RenderBeginTag(HtmlTextWriterTag.Input);
                writer.RenderEndTag();
                return;
            }
            writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            writer.AddAttribute("data-date", SelectedDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.WriteEncodedText(FormattedDate);
            writer.RenderEndTag();
        }
    }

    public enum CalendarControlType { Calendar, Picker }
    public enum DateTimeFormatType { Short, Long, CustomFormat }
    public enum CalendarPopUpType { None, Custom }
}
