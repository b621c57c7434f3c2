/*
 * Holds the settings for one chart axis as public fields whose lowercase names match Highcharts
 * axis option names, each starting at a fixed initial value. The Defaults property restates those
 * same 48 names and values as a dictionary that OptionsBase can read. Field initializers and
 * dictionary entries agree one for one, so changing a default means editing both places.
 */
namespace Teltera.Web.UI.HighCharts.Options {
    using Helpers;
    using System.Collections.Generic;

    /// <summary>
    /// Adds no methods of its own beyond the Defaults override, so every setting is read and
    /// written directly through its public field.
    /// </summary>
    public class AxisOptions : OptionsBase {
        #region Properties
        public bool allowDecimals = true;
        public string alternateGridColor;
        public string[] categories;
        public object dateTimeLabelFormats;
        /// <summary>
        /// Has no initializer, so it starts at the bool default of false, which is also the value
        /// the Defaults table gives it.
        /// </summary>
        public bool endOnTick;
        public string gridLineColor = "#C0C0C0";
        public string gridLineDashStyle = "Solid";
        public int gridLineWidth = 0;
        public string id;
        public AxisLabelsOptions labels;
        public string lineColor = "#C0D0E0";
        public int lineWidth = 1;
        /// <summary>
        /// The nullable axis settings from here on start as null, and Defaults also lists them as
        /// null. A null value therefore means the setting was never given. Declaring min and max as
        /// int? means they can only take whole-number bounds.
        /// </summary>
        public int? linkedTo;
        public int? max;
        public double maxPadding = 0.01;
        public int? min;
        public double minPadding = 0.01;
        public int? minRange;
        public int? minTickInterval;
        public string minorGridLineColor = "#E0E0E0";
        public string minorGridLineDashStyle = "Solid";
        public int minorGridLineWidth = 1;
        public string minorTickColor = "#A0A0A0";
        public int? minorTickInterval;
        public int minorTickLength = 2;
        public string minorTickPosition = "outside";
        public int minorTickWidth = 0;
        public int offset = 0;
        public bool opposite = false;
        /// <summary>
        /// Plot bands and plot lines are typed as object, so any shape can be assigned here without
        /// being checked.
        /// </summary>
        public object plotBands;
        public object plotLines;
        public bool reversed = false;
        public bool showEmpty = true;
        public bool showFirstLabel = true;
        public bool showLastLabel = false;
        public int startOfWeek = 1;
        public bool startOnTick = false;
        public string tickColor = "#C0D0E0";
        public int? tickInterval;
        public int tickLength = 5;
        public int? tickPixelInterval;
        public string tickPosition = "outside";
        /// <summary>
        /// Declared as a string rather than an int array, unlike tickPositions two lines below.
        /// </summary>
        public string tickPositioner = null;
        public int[] tickPositions;
        public int tickWidth = 1;
        public object title;
        public string tickmarkPlacement = "between";
        public string type = "linear";
        #endregion

        #region Private methods
        /// <summary>
        /// Maps each field name to the value its initializer gives it. Values are boxed, so whole
        /// numbers are stored as int and the paddings as double (0.01).
        /// </summary>
        protected override System.Collections.Generic.Dictionary<string, object> Defaults {
            get {
                // Builds a new dictionary on every read, so a caller that changes the returned
                // table does not affect later reads.
                return new Dictionary<string, object>() {
                    {"allowDecimals", true},
                    {"alternateGridColor", null},
                    {"categories", null},
                    {"dateTimeLabelFormats", null},
                    {"endOnTick", false},
                    {"gridLineColor", "#C0C0C0"},
                    {"gridLineDashStyle", "Solid"},
                    {"gridLineWidth", 0},
                    {"id", null},
                    {"labels", null},
                    {"lineColor", "#C0D0E0"},
                    {"lineWidth", 1},
                    {"linkedTo", null},
                    {"max", null},
                    {"maxPadding", 0.01},
                    {"min", null},
                    {"minPadding", 0.01},
                    {"minRange", null },
                    {"minTickInterval", null },
                    {"minorGridLineColor", "#E0E0E0"},
                    {"minorGridLineDashStyle", "Solid"},
                    {"minorGridLineWidth", 1},
                    {"minorTickColor", "#A0A0A0"},
                    {"minorTickInterval", null },
                    {"minorTickLength", 2},
                    {"minorTickPosition", "outside"},
                    {"minorTickWidth", 0},
                    {"offset", 0},
                    {"opposite", false},
                    {"plotBands", null},
                    {"plotLines", null},
                    {"reversed", false},
                    {"showEmpty", true},
                    {"showFirstLabel", true},
                    {"showLastLabel", false},
                    {"startOfWeek", 1},
                    {"startOnTick", false },
                    {"tickColor", "#C0D0E0"},
                    {"tickInterval", null},
                    {"tickLength", 5},
                    {"tickPixelInterval", null},
                    {"tickPosition", "outside"},
                    {"tickPositioner", null },
                    {"tickPositions", null },
                    {"tickWidth", 1},
                    {"title", null },
                    {"tickmarkPlacement", "between"},
                    {"type", "linear"}
                };
            }
        }
        #endregion

    }
}
