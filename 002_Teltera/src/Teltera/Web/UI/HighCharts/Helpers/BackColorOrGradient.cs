/*
 * Holds a background fill that is either a single color or a gradient, chosen by the constructor
 * used. Color is nullable, so the gradient constructor leaves it null, and the color constructor
 * leaves Gradient null. Both setters are private, so the choice cannot change afterwards.
 */
namespace Teltera.Web.UI.HighCharts.Helpers
{
    using System.Drawing;
    using Teltera.Web.UI.HighCharts.Attributes;

    public class BackColorOrGradient
    {
        public BackColorOrGradient(Color color)
        {
            this.Color = color;
        }

        public BackColorOrGradient(Gradient gradient)
        {
            this.Gradient = gradient;
        }

        private Gradient gradient;
        /// <summary>
        /// Gets or sets the Backcolor property
        /// </summary>
        [JsonFormatter("", false, false)]
        public Color? Color
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the Background property
        /// </summary>
        [JsonFormatter("", false, true)]
        public Gradient Gradient
        {
            get { return gradient; }
            private set { gradient = value; }
        }
    }

}
