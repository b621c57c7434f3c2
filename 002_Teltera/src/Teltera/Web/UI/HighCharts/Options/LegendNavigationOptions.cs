/*
 * Paging controls for the legend: colors for the active and inactive arrows, the arrow size, an
 * animation flag and a style string. The initial values equal the Defaults entries, so an
 * untouched instance starts out matching its defaults field by field.
 */
namespace Teltera.Web.UI.HighCharts.Options {
    using Helpers;
    using System.Collections.Generic;

    public class LegendNavigationOptions : OptionsBase {
        public string activeColor = "#3E576F";
        public bool animation = true;
        public int arrowSize = 12;
        public string inactiveColor = "#CCC";
        public string style = null;

        #region Private Methods

        protected override Dictionary<string, object> Defaults {
            get {
                return new Dictionary<string, object>() {
                    {"activeColor",  "#3E576F"},
                    {"animation", true},
                    {"arrowSize", 12},
                    {"inactiveColor", "#CCC"},
                    {"style", null}
                };
            }
        }
        #endregion
    }
}
