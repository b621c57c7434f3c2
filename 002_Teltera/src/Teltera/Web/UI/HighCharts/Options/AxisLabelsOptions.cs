namespace Teltera.Web.UI.HighCharts.Options {
    using System.Collections.Generic;

    /// <summary>
    /// Labels of an axis (AxisOptions.labels). Untouched fields equal their Defaults entries and
    /// are left out of the config.
    /// </summary>
    public class AxisLabelsOptions : OptionsBase {

        #region Public Properties
        public string align;
        public bool enabled = true;
        public string formatter;
        public int rotation = 0;
        public int? staggerLines;
        public int step = 0;
        public object style;
        public int x = 0;
        public int y = 0;
        #endregion

        #region Private methods

        protected override Dictionary<string, object> Defaults {
            get {
                return new Dictionary<string, object>() {
                    {"align", null}, {"enabled", true}, {"formatter", null}, {"rotation", 0},
                    {"staggerLines", null}, {"step", 0}, {"style", null}, {"x", 0}, {"y", 0}
                };
            }
        }
        #endregion
    }
}
