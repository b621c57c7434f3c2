/*
 * Chart title options, with text null until set and floating false, both matching their defaults.
 * style is typed object and holds a dictionary of color and font size. Because it is not an
 * OptionsBase, GetConfig compares it whole with the separate dictionary in Defaults and emits the
 * entire dictionary when they differ. The initial values for align, verticalAlign, margin, x and y
 * repeat the Defaults entries and must change together.
 */
namespace Teltera.Web.UI.HighCharts.Options {
    using System.Collections.Generic;

    public class TitleOptions : OptionsBase {

        #region Public Properties
        public string text;
        public bool floating;
        public object style = new Dictionary<string, object>() {
                        { "color", "#3E576F" },
                        { "fontSize", "16px" }
                    };
        public string align = "center";
        public string verticalAlign = "middle";
        public int margin = 15;
        public int x = 0;
        public int y = 15;
        #endregion

        #region Private methods

        protected override Dictionary<string, object> Defaults {
            get {
                return new Dictionary<string, object>() {
                    {"text", null}, {"floating", false}, 
                    {"style", new Dictionary<string,object>() {
                        {"color", "#3E576F"},
                        {"fontSize", "16px"}
                        }
                    }, {"align", "center"}, {"verticalAlign", "middle"}, {"margin", 15}, {"x", 0}, {"y", 15}
                };
            }
        }
        #endregion
    }
}
