namespace Teltera.Web.UI.HighCharts.Helpers
{
    using System.Drawing;
    using Teltera.Web.UI.HighCharts.Attributes;


    /// <summary>
    /// Every property starts null. borderColor is a nullable Color, so an unset border stays
    /// distinct from any real color such as Color.Black. All five properties share the same
    /// formatter arguments.
    /// </summary>
    public class BackgroundObject
    {
        private BackColorOrGradient backgroundColor = null;
        [JsonFormatter("", true, false)]
        public BackColorOrGradient BackgroundColor
        {
            get { return backgroundColor; }
            set { backgroundColor = value; }
        }

        private PercentageOrPixel innerRadius = null;
        /// <summary>
        /// Gets or sets the InnerRadius property
        /// </summary>
        [JsonFormatter("", true, false)]
        public PercentageOrPixel InnerRadius
        {
            get { return innerRadius; }
            set { innerRadius = value; }
        }

        private PercentageOrPixel outerRadius;
        /// <summary>
        /// Gets or sets the OuterRadius property
        /// </summary>
        [JsonFormatter("", true, false)]
        public PercentageOrPixel OuterRadius
        {
            get { return outerRadius; }
            set { outerRadius = value; }
        }

        private PercentageOrPixel borderWidth;
        /// <summary>
        /// Gets or sets the BorderWidth property
        /// </summary>
        [JsonFormatter("", true, false)]
        public PercentageOrPixel BorderWidth
        {
            get { return borderWidth; }
            set { borderWidth = value; }
        }

        private Color? borderColor;
        /// <summary>
        /// Gets or sets the BorderColor property
        /// </summary>
        [JsonFormatter("", true, false)]
        public Color? BorderColor
        {
            get { return borderColor; }
            set { borderColor = value; }
        }
    }
}
