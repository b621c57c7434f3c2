/*
 * Holds one format string per time unit, from second to year, and each is null until assigned.
 */
namespace Teltera.Web.UI.HighCharts.Helpers
{
    public class DateTimeLabel
    {
        public string Second { get; set; }
        public string Minute { get; set; }
        public string Hour { get; set; }
        public string Day { get; set; }
        public string Week { get; set; }
        public string Month { get; set; }
        public string Year { get; set; }
    }
}
