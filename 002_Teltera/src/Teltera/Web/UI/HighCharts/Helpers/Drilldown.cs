/*
 * Describes one drill-down level as a name, its category labels, its Data and a color. Color is a
 * non-nullable struct, so an unset one reads as default(Color), which is Color.Empty.
 */
namespace Teltera.Web.UI.HighCharts.Helpers
{
    using System.Drawing;
    using Teltera.Web.UI.HighCharts.Attributes;

    public class Drilldown
    {
        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        private string[] categories;
        public string[] Categories
        {
            get { return categories; }
            set { categories = value; }
        }

        private Data data;
        public Data Data
        {
            get { return data; }
            set { data = value; }
        }

        private Color color;
        public Color Color
        {
            get { return color; }
            set { color = value; }
        }
    }
}
