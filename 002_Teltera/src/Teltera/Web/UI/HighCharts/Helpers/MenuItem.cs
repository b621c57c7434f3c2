using Teltera.Web.UI.HighCharts.Attributes;
namespace Teltera.Web.UI.HighCharts.Helpers
{
    /// <summary>
    /// Load takes the same "{0}" formatter arguments as the Events handlers; Text has none.
    /// </summary>
    public class MenuItem
    {
        /// <summary>
        /// Gets or sets a Text value for the menu item
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets a Load value for the menu item
        /// </summary>
        [JsonFormatter("{0}", true, true)]
        public string Load { get; set; }

    }
}
