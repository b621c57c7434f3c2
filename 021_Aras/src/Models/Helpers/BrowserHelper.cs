/*
 * Maps a browser code to a BrowserType and a BrowserType to the CSS class string for an input
 * image. Callers can convert a code with ToBrowserType and pass the result to
 * GetClassForInputImage.
 */
using System;

namespace Models.Helpers
{
    public static class BrowserHelper
    {
        /// <summary>
        /// Returns the base class for the browser, plus a second space-separated calendar class
        /// when isCalendar is true; for example, CH with isCalendar true gives
        /// "sys_f_input_image_ch sys_f_input_image_calendar_ch". Unknown gets an empty string.
        /// </summary>
        public static string GetClassForInputImage(BrowserType browserType, bool isCalendar)
        {
            switch (browserType)
            {
                case BrowserType.IE:
                    return "sys_f_input_image_ie" + (isCalendar ? " sys_f_input_image_calendar_ie" : string.Empty);
                case BrowserType.ED:
                    return "sys_f_input_image_ed" + (isCalendar ? " sys_f_input_image_calendar_ed" : string.Empty);
                case BrowserType.FF:
                    return "sys_f_input_image_ff" + (isCalendar ? " sys_f_input_image_calendar_ff" : string.Empty);
                case BrowserType.CH:
                    return "sys_f_input_image_ch" + (isCalendar ? " sys_f_input_image_calendar_ch" : string.Empty);
                default:
                    return string.Empty;
            }
        }

        public static BrowserType ToBrowserType(string browserCode)
        {
            if (browserCode == null) throw new ArgumentNullException("browserCode");
            // Matching ignores case, so "ff" and "Ff" both give FF, and any unmatched code gives
            // Unknown instead of throwing.
            switch (browserCode.ToUpperInvariant())
            {
                case "IE": return BrowserType.IE;
                case "FF": return BrowserType.FF;
                case "CH": return BrowserType.CH;
                case "ED": return BrowserType.ED;
                default: return BrowserType.Unknown;
            }
        }
    }
}
