/*
 * Groups chart-wide settings: the Global and Lang option objects plus a color palette array. Each
 * is null until set.
 */
namespace Teltera.Web.UI.HighCharts.Helpers
{
    using System.Drawing;
    using Teltera.Web.UI.HighCharts.Options;

    public class GlobalOptions
    {
        private Global global;
        public Global Global
        {
            get { return global; }
            set { global = value; }
        }

        private Color[] colors;
        public Color[] Colors
        {
            get { return colors; }
            set { colors = value; }
        }

        private Lang lang;
        public Lang Lang
        {
            get { return lang; }
            set { lang = value; }
        }
    }
}
