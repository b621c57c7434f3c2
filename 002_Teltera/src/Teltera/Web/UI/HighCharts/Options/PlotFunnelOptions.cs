/*
 * Funnel plot settings whose field initializers mirror the Defaults entries, so GetConfig reports
 * only what a caller has changed. Sizes and offsets are a mix of ints (minSize, slicedOffset) and
 * percent strings (neckHeight, width, center).
 */
namespace Teltera.Web.UI.HighCharts.Options {
    using System.Collections.Generic;

    public class PlotFunnelOptions: OptionsBase {
        #region Properties
        public bool allowPointSelect = false;
        public string borderColor = "#FFFFFF";
        public int borderWidth = 1;
        /// <summary>
        /// center is an array, and Defaults builds a separate array. Whether an untouched center
        /// counts as equal to its default therefore rests on how Utility.IsObjectsEquals compares
        /// arrays. When they are reported as different, the whole array is emitted.
        /// </summary>
        public string [] center = new string [] {
                "50%",
                "50%"
            };
        public string[] colors = null; 
        public string cursor = null; //The mouse cursor for the data labels and symbols. CSS cursor values can be used, like default, pointer, move, text, wait, help, e-resize, etc.
        public bool enableMouseTracking = true;
        public object height = null;
        public string id = null;
        public bool ignoreHiddenPoint = true;
        public int minSize = 80;
        public string neckHeight = "25%";
        public string neckWidth = null;
        public bool selected = false;
        public bool showInLegend = false;
        public string size = null;
        public int slicedOffset = 10;
        public int startAngle = 0;
        public bool stickyTracking = false;
        public bool visible = true;
        public string width = "90%";

        #endregion

        #region Private Methods

        protected override Dictionary<string, object> Defaults
        {
            get
            {
                // Built with explicit Add calls, so a repeated key throws ArgumentException as
                // soon as Defaults is read, and GetConfig then fails for every funnel options
                // object.
                var d = new System.Collections.Generic.Dictionary<string, object>();
                d.Add("allowPointSelect",false);
                d.Add("borderColor","#FFFFFF");
                d.Add("borderWidth",1);
                d.Add("center", new string[]{"50%","50%"});
                d.Add("colors", null);
                d.Add("cursor",null);
                d.Add("enableMouseTracking",true);
                d.Add("height",null);
                d.Add("id",null);
                d.Add("ignoreHiddenPoint",true);
                d.Add("minSize",80);
                d.Add("neckHeight","25%");
                d.Add("neckWidth",null);
                d.Add("selected",false);
                d.Add("showInLegend",false);
                d.Add("size",null);
                d.Add("slicedOffset",10);
                d.Add("startAngle",0);
                d.Add("stickyTracking",false);
                d.Add("visible",true);
                d.Add("width","90%");
                return d;
            }
        }
        #endregion
    }
}
