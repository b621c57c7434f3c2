namespace Teltera.Web.UI.HighCharts.Helpers
{
    using Teltera.Web.UI.HighCharts.Attributes;

    /// <summary>
    /// Every property starts null until set. Example Stops: new object[,] { {0, "#FFFFFF"}, {1,
    /// "#000000"} }, each row holding a position and then a color.
    /// </summary>
    public class Gradient
    {
        /// <summary>
        /// Gets or sets the LinearGradient property
        /// </summary>
        public int[] LinearGradient { get; set; }

        /// <summary>
        /// Gets or sets the RadialGradient property
        /// </summary>
        public RadialGradient RadialGradient { get; set; }

        /// <summary>
        /// Gets or sets a double set to describe the position between 0 (gradient start) and 1 (gradient end). The second value is the color as a string.
        /// </summary>
        public object[,] Stops { get; set; }
    }

    public class RadialGradient
    {
        /// <summary>
        /// Gets or sets the x position of the gradient as an absolute value
        /// </summary>
        public Number Cx { get; set; }

        /// <summary>
        /// Gets or sets the y position of the gradient as an absolute value
        /// </summary>
        public Number Cy { get; set; }

        /// <summary>
        /// Gets or sets radius of the gradient as an absolute value.
        /// </summary>
        public Number R { get; set; }
    }
}
