namespace Teltera.Web.UI.HighCharts.Helpers
{
    using System.Drawing;
    using Teltera.Web.UI.HighCharts.Enums;
    using Teltera.Web.UI.HighCharts.Attributes;

    /// <summary>
    /// ShowXCrosshairs, ShowBothCrosshairs and CrosshairsForamt all carry the "crosshairs" name.
    /// Each constructor fills exactly one and leaves the others null, and the private setters keep
    /// it that way.
    /// </summary>
    public class Crosshairs
    {
        private bool? showXCrosshairs;
        private bool[] showBothCrosshairs;
        private CrosshairsForamt[] crosshairsForamt;

        public Crosshairs(bool showXCrosshairs) 
        {
            this.ShowXCrosshairs = showXCrosshairs;
        }

        public Crosshairs(bool showXCrosshairs, bool sShowYCrosshairs) 
        {
            // The order is fixed: index 0 holds the x crosshair and index 1 the y crosshair, in
            // both array constructors.
            this.ShowBothCrosshairs = new bool[] { showXCrosshairs, sShowYCrosshairs };
        }

        public Crosshairs(CrosshairsForamt xCrosshairsForamt, CrosshairsForamt yCrosshairsForamt)
        {            
            this.CrosshairsForamt = new CrosshairsForamt[] { xCrosshairsForamt, yCrosshairsForamt };
        }

        [Name("crosshairs")]
        public bool? ShowXCrosshairs
        {
            get { return showXCrosshairs; }
            private set { showXCrosshairs = value; }
        }

        [Name("crosshairs")]
        public bool[] ShowBothCrosshairs
        {
            get { return showBothCrosshairs; }
            private set { showBothCrosshairs = value; }
        }

        [Name("crosshairs")]
        public CrosshairsForamt[] CrosshairsForamt
        {
            get { return crosshairsForamt; }
            private set { crosshairsForamt = value; }
        }
    }

    public class CrosshairsForamt
    {
        /// <summary>
        /// The stroke width
        /// </summary>
        public int? Width
        {
            get;
            set;
        }

        /// <summary>
        /// The color of the crosshair. While defaults to the color of the axis line, the color can also be a gradient object or a color string in hex or rgb/rgba notation.
        /// </summary>
        public Color? Color
        {
            get;
            set;
        }

        /// <summary>
        /// DashStyle is not nullable, so it always holds a value; when unset it is the enum's zero
        /// value.
        /// </summary>
        private DashStyles dashStyle;
        public DashStyles DashStyle
        {
            get { return this.dashStyle; }
            set { this.dashStyle = value; }
        }

        /// <summary>
        /// The Z index of the crosshair
        /// </summary>
        public int? ZIndex
        {
            get;
            set;
        }
    }
}
