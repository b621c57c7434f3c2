/*
 * Defines the classes of the plotOptions section and the objects nested under it, which
 * OptionsWriter writes by reflection. Each property that is set becomes a member whose name has a
 * lower-case first letter, and each property left null is omitted, so a PlotOptions with only Pie
 * set writes just pie: {...}. Nested classes give the nesting of the output, as in pie: { point: {
 * events: { mouseOver: ... } } }.
 */
using System.Drawing;
using Teltera.Web.UI.HighCharts.Attributes;
using Teltera.Web.UI.HighCharts.Enums;
using Teltera.Web.UI.HighCharts.Helpers;

namespace Teltera.Web.UI.HighCharts.Options
{
    /// <summary>
    /// The plotOptions section: one entry per series type. Event handlers and formatters hold
    /// script; Style holds the body of a style object.
    /// </summary>
    public class PlotOptions
    {
        /// <summary>
        /// In Highcharts the series entry applies to every series type, while the other entries
        /// apply only to series of their own type.
        /// </summary>
        public PlotOptionsSeries Series { get; set; }
        public PlotOptionsBar Bar { get; set; }
        public PlotOptionsColumn Column { get; set; }
        public PlotOptionsLine Line { get; set; }
        public PlotOptionsSpline Spline { get; set; }
        public PlotOptionsArea Area { get; set; }
        public PlotOptionsPie Pie { get; set; }
        public PlotOptionsFunnel Funnel { get; set; }
    }

    public class PlotOptionsSeries
    {
        public PlotOptionsSeriesEvents Events { get; set; }
    }

    public class PlotOptionsSeriesEvents
    {
        /// <summary>
        /// Highcharts calls this handler once a series has finished its first animation.
        /// </summary>
        [JsonFormatter("{0}", true, true)]
        public string AfterAnimate { get; set; }
    }

    /// <summary>
    /// The same class serves Series.PlotOptionsBar, whose members are merged into the series object
    /// there instead of being written under a bar key.
    /// </summary>
    public class PlotOptionsBar
    {
        /// <summary>
        /// Animation is a one-of holder: OptionsWriter writes whichever of its values is set first,
        /// or null when the holder is present with none set.
        /// </summary>
        public Animation Animation { get; set; }
        public Cursors? Cursor { get; set; }
        /// <summary>
        /// Nullable enums are left out when unset; a set value is written quoted and lower-cased,
        /// with underscores as hyphens.
        /// </summary>
        public Stackings? Stacking { get; set; }
        public PlotOptionsBarDataLabels DataLabels { get; set; }
        public PlotOptionsBarEvents Events { get; set; }
    }

    public class PlotOptionsBarDataLabels
    {
        /// <summary>
        /// The doubled braces are escapes in the format, so a Style of fontSize: '12px' is written
        /// as { fontSize: '12px' }.
        /// </summary>
        [JsonFormatter("{{ {0} }}", true, true)]
        public string Style { get; set; }
    }

    public class PlotOptionsBarEvents
    {
        [JsonFormatter("{0}", true, true)]
        public string Click { get; set; }
    }

    public class PlotOptionsColumn
    {
        public Animation Animation { get; set; }
        public Cursors? Cursor { get; set; }
        public Stackings? Stacking { get; set; }
        public PlotOptionsColumnEvents Events { get; set; }
    }

    public class PlotOptionsColumnEvents
    {
        [JsonFormatter("{0}", true, true)]
        public string Click { get; set; }
    }

    public class PlotOptionsLine
    {
        public Animation Animation { get; set; }
        public PlotOptionsLineDataLabels DataLabels { get; set; }
    }

    public class PlotOptionsLineDataLabels
    {
        public bool? Enabled { get; set; }
        public bool? Crop { get; set; }
        public Number? Y { get; set; }

        [JsonFormatter("{0}", true, true)]
        public string Formatter { get; set; }

        [JsonFormatter("{{ {0} }}", true, true)]
        public string Style { get; set; }
    }

    public class PlotOptionsSpline
    {
        public Animation Animation { get; set; }
    }

    public class PlotOptionsArea
    {
        public Animation Animation { get; set; }
        public PlotOptionsAreaDataLabels DataLabels { get; set; }
    }

    public class PlotOptionsAreaDataLabels
    {
        public bool? Enabled { get; set; }

        [JsonFormatter("{0}", true, true)]
        public string Formatter { get; set; }
    }

    public class PlotOptionsPie
    {
        public bool? AllowPointSelect { get; set; }
        public Animation Animation { get; set; }
        public Cursors? Cursor { get; set; }
        /// <summary>
        /// Size and InnerSize are written as the one value set in their PercentageOrPixel; a holder
        /// with nothing set writes size: null rather than being omitted.
        /// </summary>
        public PercentageOrPixel Size { get; set; }
        public PercentageOrPixel InnerSize { get; set; }
        public bool? ShowInLegend { get; set; }
        public PlotOptionsPieDataLabels DataLabels { get; set; }
        public PlotOptionsPieEvents Events { get; set; }
        /// <summary>
        /// Point events fire for each slice, while the handlers in Events fire for the pie series
        /// as a whole.
        /// </summary>
        public PlotOptionsPiePoint Point { get; set; }
        public PlotOptionsPieStates States { get; set; }
    }

    public class PlotOptionsPieDataLabels
    {
        public bool? Enabled { get; set; }
        /// <summary>
        /// A color equal to Color.Empty is omitted; an opaque one is written as '#RRGGBB' and a
        /// translucent one as an rgba string.
        /// </summary>
        public Color? Color { get; set; }
        public bool? UseHTML { get; set; }

        [JsonFormatter("{0}", true, true)]
        public string Formatter { get; set; }

        [JsonFormatter("{{ {0} }}", true, true)]
        public string Style { get; set; }
    }

    public class PlotOptionsPieEvents
    {
        [JsonFormatter("{0}", true, true)]
        public string Click { get; set; }

        [JsonFormatter("{0}", true, true)]
        public string MouseOut { get; set; }
    }

    public class PlotOptionsPiePoint
    {
        public PlotOptionsPiePointEvents Events { get; set; }
    }

    public class PlotOptionsPiePointEvents
    {
        [JsonFormatter("{0}", true, true)]
        public string MouseOver { get; set; }

        [JsonFormatter("{0}", true, true)]
        public string MouseOut { get; set; }
    }

    public class PlotOptionsPieStates
    {
        public PlotOptionsPieStatesHover Hover { get; set; }
    }

    public class PlotOptionsPieStatesHover
    {
        /// <summary>
        /// Setting Enabled to false writes hover: { enabled: false }, which switches off the hover
        /// effect on slices.
        /// </summary>
        public bool? Enabled { get; set; }
    }

    public class PlotOptionsFunnel
    {
        public Cursors? Cursor { get; set; }
        /// <summary>
        /// Funnel sizes use the same PercentageOrPixel holder as the pie sizes, so each is written
        /// as its one set value.
        /// </summary>
        public PercentageOrPixel Width { get; set; }
        public PercentageOrPixel Height { get; set; }
        public PercentageOrPixel NeckWidth { get; set; }
        public PercentageOrPixel NeckHeight { get; set; }
        public PlotOptionsFunnelDataLabels DataLabels { get; set; }
        public PlotOptionsFunnelEvents Events { get; set; }
    }

    public class PlotOptionsFunnelDataLabels
    {
        public bool? Enabled { get; set; }
        public Color? Color { get; set; }
        public Number? Distance { get; set; }

        [JsonFormatter("{0}", true, true)]
        public string Formatter { get; set; }

        [JsonFormatter("{{ {0} }}", true, true)]
        public string Style { get; set; }
    }

    public class PlotOptionsFunnelEvents
    {
        [JsonFormatter("{0}", true, true)]
        public string Click { get; set; }
    }
}
