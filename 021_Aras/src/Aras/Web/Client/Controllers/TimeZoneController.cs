/*
 * Converts time zone names between Windows and Olson forms through TimeZoneMapping, and lists
 * candidate Windows zones as JSON text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.Mvc;
using System.Web.Script.Serialization;

namespace Aras.Web.Client.Controllers
{
    public class TimeZoneController : Controller
    {
        [HttpGet]
        public ActionResult GetOlsonTimeZoneName(string windowsTimeZoneName)
        {
            var mappingTool = new Aras.Client.Core.TimeZoneMapping();
            return this.Content(mappingTool.GetOlsonTimeZone(windowsTimeZoneName));
        }

        [HttpGet]
        public ActionResult GetWindowTimeZoneName(string olsonTimeZoneName)
        {
            var mappingTool = new Aras.Client.Core.TimeZoneMapping();
            return this.Content(mappingTool.GetWindowsTimeZone(olsonTimeZoneName));
        }

        [HttpGet]
        public ActionResult GetTimezoneNames(string tzlabel, Aras.Client.Core.TimeZoneMapping.InputType inputType, string localTime, int offsetBetweenLocalTimeAndUTCTime)
        {
            // Invalid binding of any parameter, such as a non-numeric offset, skips the lookup and
            // gives 404.
            if (ModelState.IsValid)
            {
                var mappingTool = new Aras.Client.Core.TimeZoneMapping(new Aras.Client.Core.TimeZoneMapping.TimeZoneInfoProvider());
                var serializer = new JavaScriptSerializer();
                var timeZones = new List<TimeZoneObject>();
                // localTime is parsed with the invariant culture, and the offset arrives in
                // minutes: 90 becomes 1 h 30 min.
                var localTimeParsed = Convert.ToDateTime(localTime, CultureInfo.InvariantCulture);
                var offsetTimeSpan = new TimeSpan(0, offsetBetweenLocalTimeAndUTCTime, 0);
                // Each zone becomes an object with its id and its base UTC offset in minutes, so a
                // +05:30 zone gives 330; label is left null.
                timeZones.AddRange(mappingTool.GetWindowsTimeZones(tzlabel, inputType, localTimeParsed, offsetTimeSpan).Select(tz => new TimeZoneObject { id = tz.Id, offset = tz.BaseUtcOffset.TotalMinutes, label = null }));
                return this.Content(serializer.Serialize(timeZones));
            }
            return new HttpNotFoundResult();
        }
    }

    /// <summary>
    /// JavaScriptSerializer writes these public fields under their own names, giving the JSON keys
    /// id, offset and label.
    /// </summary>
    public class TimeZoneObject
    {
        public string id;
        public double offset;
        public string label;
    }
}
