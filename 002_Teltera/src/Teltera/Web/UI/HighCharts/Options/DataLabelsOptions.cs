/*
 * Data-label settings whose initial field values repeat the Defaults entries one for one. A fresh
 * instance therefore starts with every field matching its default, and GetConfig reports only what
 * a caller changes.
 */
namespace Teltera.Web.UI.HighCharts.Options {
    using System.Collections.Generic;

    public class DataLabelsOptions : OptionsBase {
        public string align = "center";
        public string backgroundColor = null;
        public string borderColor = null;
        public int borderRadius = 0;
        public int borderWidth = 0;
        public string color = null;
        public bool softConnector = false;
        public bool crop = true;
        public bool enabled = true;
        /// <summary>
        /// The format string keeps its braces, as in "{y}", and is passed through unchanged, since
        /// nothing here fills in the placeholder.
        /// </summary>
        public string format = "{y}";
        public string formatter = null;
        public bool inside = false;
        public int padding = 2;
        public int rotation = 0;
        /// <summary>
        /// shadow is typed object so it can hold false or some other value. A value that is not an
        /// OptionsBase is compared with the boxed false default and added raw when they differ.
        /// </summary>
        public object shadow = false;
        public object style = null;
        public bool useHTML = false;
        public string verticalAlign = "middle";
        public int x = 0;
        public int y = -6;
        public int zIndex = 6;

        #region Private Methods

        protected override Dictionary<string, object> Defaults {
            get {
                return new Dictionary<string, object>() {
                    {"align","center"},
                    {"backgroundColor",null},
                    {"borderColor",null},
                    {"borderRadius",0},
                    {"borderWidth",0},
                    {"color",null},
                    {"softConnector",false},
                    {"crop",true},
                    {"enabled",true},
                    {"format","{y}"},
                    {"formatter",null},
                    {"inside",false},
                    {"padding",2},
                    {"rotation",0},
                    {"shadow",false},
                    {"style",null},
                    {"useHTML",false},
                    {"verticalAlign","middle"},
                    {"x",0},
                    {"y",-6},
                    {"zIndex",6}
                };
            }
        }
        #endregion
    }
}
