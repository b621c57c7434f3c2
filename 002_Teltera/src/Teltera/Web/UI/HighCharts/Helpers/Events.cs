/*
 * Holds the handler text for four pointer events: click, mouseover, mouseout and mousemove. Each
 * property stores its string as given, with no checks. All four carry the same
 * JsonFormatter("{0}", true, true) attribute, so they share one formatting rule. A null value
 * means no handler was set.
 */
namespace Teltera.Web.UI.HighCharts.Helpers
{
    using Teltera.Web.UI.HighCharts.Enums;
    using Teltera.Web.UI.HighCharts.Attributes;
    using Teltera.Web.UI.HighCharts.Options;

    /// <summary>
    /// Occurs when the user clicks a legend item
    /// </summary>
    public class Events
    {
        private string click;
        [JsonFormatter("{0}", true, true)]
        public string Click
        {
            get { return this.click; }
            set { this.click = value; }
        } 

        private string mouseover;
        [JsonFormatter("{0}", true, true)]
        public string Mouseover
        {
            get { return this.mouseover; }
            set { this.mouseover = value; }
        }

        private string mouseout;
        [JsonFormatter("{0}", true, true)]
        public string Mouseout
        {
            get { return this.mouseout; }
            set { this.mouseout = value; }
        }

        private string mousemove;
        [JsonFormatter("{0}", true, true)]
        public string Mousemove
        {
            get { return this.mousemove; }
            set { this.mousemove = value; }
        }
    }
}
