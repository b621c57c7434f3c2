/*
 * Legend layout and styling, with nested navigation and title sections that are themselves
 * OptionsBase objects. GetConfig compares each nested section with a fresh default instance from
 * Defaults. When they differ, it writes the section's own GetConfig result, so only the changed
 * navigation or title fields reach the output. The nullable sizes itemWidth, maxHeight and width
 * are dropped while null.
 */
namespace Teltera.Web.UI.HighCharts.Options {
    using Helpers;
    using System.Collections.Generic;

    public class LegendOptions : OptionsBase {

        #region Public Properties
        public string align = "center";
        public string backgroundColor = null;
        public string borderColor = "#909090";
        public int borderRadius = 5;
        public int borderWidth = 1;
        public bool enabled = true;
        public bool floating = false;
        /// <summary>
        /// itemStyle is a plain dictionary, not an OptionsBase, so it is compared as a whole
        /// against the separate dictionary built in Defaults. If they differ, it is added with all
        /// three entries rather than only the changed ones. Keep both copies of cursor, color and
        /// fontSize in step.
        /// </summary>
        public Dictionary<string, object> itemStyle = new Dictionary<string, object>() { 
            { "cursor", "pointer"},
            { "color", "#274b6d"},
            { "fontSize", "12px"}
        };   

        public string labelFormat = "{name}";
        public object itemHiddenStyle = null;
        public object itemHoverStyle = null;
        public int itemMarginBottom = 0;
        public int itemMarginTop = 0;
        public int? itemWidth = null;
        public string labelFormatter = null;
        public string layout = "horizontal";
        public int lineHeight = 16;
        public int margin = 15;
        public int? maxHeight = null;
        /// <summary>
        /// Created up front, so navigation is never null unless a caller replaces it, and the same
        /// holds for title.
        /// </summary>
        public LegendNavigationOptions navigation = new LegendNavigationOptions();
        public int padding = 8;
        public bool reversed = false;
        public bool rtl = false;
        /// <summary>
        /// shadow is typed object, defaulting to false, so it can take another kind of value, and
        /// it is added raw when it differs.
        /// </summary>
        public object shadow = false;
        public object style = null;
        public int symbolPadding = 5;
        public int symbolWidth = 30;
        public LegendTitleOptions title = new LegendTitleOptions();
        public bool useHTML = false;
        public string verticalAlign = "bottom";
        public int? width = null;
        public int x = 0;
        public int y = 0;
        #endregion

        #region Private methods
        /// <summary>
        /// A new dictionary, including new nested option objects, is built on each access, so the
        /// defaults are never shared with an instance's own fields.
        /// </summary>
        protected override Dictionary<string, object> Defaults {
            get {
                return new Dictionary<string, object>() {
                    {"align","center"},
                    {"backgroundColor",null},
                    {"borderColor","#909090" },
                    {"borderRadius",5 },
                    {"borderWidth",1 },
                    {"enabled",true },
                    {"floating",false },
                    {"itemHiddenStyle",null},
                    {"itemHoverStyle",null},
                    {"itemStyle", new Dictionary<string, object>() { { "cursor", "pointer"}, 
                        {"color", "#274b6d"},
                        {"fontSize", "12px"}}
                    },
                    {"itemMarginBottom", 0},
                    {"itemMarginTop", 0 },
                    {"itemWidth", null },
                    {"labelFormat","{name}"},
                    {"labelFormatter",null},
                    {"layout","horizontal"},
                    {"lineHeight",16},
                    {"margin",15},
                    {"maxHeight",null},
                    {"navigation", new LegendNavigationOptions()},
                    {"padding",8},
                    {"reversed",false},
                    {"rtl",false},
                    {"shadow", false},
                    {"style", null},
                    {"symbolPadding",5},
                    {"symbolWidth", 30 },
                    {"title", new LegendTitleOptions()},
                    {"useHTML", false },
                    {"verticalAlign","bottom"},
                    {"width", null},
                    {"x",0 },
                    {"y",0 }                   
                };
            }
        }
        #endregion
    }    
}
