/*
 * Nested styling options: Theme owns States, which owns Hover, each level being an optional
 * reference.
 */
using System.Drawing;
using Teltera.Web.UI.HighCharts.Attributes;

namespace Teltera.Web.UI.HighCharts.Helpers
{
    public class Theme
    {
        /// <summary>
        /// Nullable so that an unset color stays distinct from any real Color value.
        /// </summary>
        private Color? fill;
        public Color? Fill
        {
            get { return fill; }
            set { fill = value; }
        }

        private Color? stroke;
        public Color? Stroke
        {
            get { return stroke; }
            set { stroke = value; }
        }

        private Number? r;
        public Number? R
        {
            get { return r; }
            set { r = value; }
        }

        /// <summary>
        /// Null until assigned; nothing here creates the nested States or Hover objects.
        /// </summary>
        private ThemeStates states;
        public ThemeStates States
        {
            get { return states; }
            set { states = value; }
        }
    }

    public class ThemeStates
    {
        private ThemeStatesHover hover;
        public ThemeStatesHover Hover
        {
            get { return hover; }
            set { hover = value; }
        }
    }

    public class ThemeStatesHover
    {
        private Color? fill;
        public Color? Fill
        {
            get { return fill; }
            set { fill = value; }
        }

        private string style;
        /// <summary>
        /// The doubled braces are String.Format's escape for literal braces, so a style of "color:
        /// red" formatted this way reads "{ color: red }", with the property name added.
        /// </summary>
        [JsonFormatter("{{ {0} }}", true, true)]
        public string Style
        {
            get { return style; }
            set { style = value; }
        }
    }
}
