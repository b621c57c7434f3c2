/*
 * Wraps series data as either a plain object array or an array of Point values, set by the chosen
 * constructor. The other array stays null, and both properties share the "data" name.
 */
namespace Teltera.Web.UI.HighCharts.Helpers
{
    using Teltera.Web.UI.HighCharts.Enums;
    using Teltera.Web.UI.HighCharts.Attributes;
    using Teltera.Web.UI.HighCharts.Options;

    public class Data
    {
        public Data(object[] data)
        {
            this.arrayData = data;
        }

        public Data(Point[] data)
        {
            this.seriesData = data;
        }

        private object[] arrayData;
        [Name("data")]
        public object[] ArrayData
        {
            get { return arrayData; }
            private set { arrayData = value; }
        }

        private Point[] seriesData;
        [Name("data")]
        public Point[] SeriesData
        {
            get { return seriesData; }
            private set { seriesData = value; }
        }
    }
}
