/*
 * Groups alignment and pixel offsets for placing an element.
 */
using Teltera.Web.UI.HighCharts.Enums;

namespace Teltera.Web.UI.HighCharts.Helpers
{
    public class Position
    {
        /// <summary>
        /// Every member is nullable, so an unset value stays distinct from zero or a real
        /// alignment.
        /// </summary>
        private HorizontalAligns? align;
        public HorizontalAligns? Align
        {
            get { return align; }
            set { align = value; }
        }

        private VerticalAligns? verticalAlign;
        public VerticalAligns? VerticalAlign
        {
            get { return verticalAlign; }
            set { verticalAlign = value; }
        }

        private int? x;
        public int? X
        {
            get { return x; }
            set { x = value; }
        }

        private int? y;
        public int? Y
        {
            get { return y; }
            set { y = value; }
        }
    }
}
