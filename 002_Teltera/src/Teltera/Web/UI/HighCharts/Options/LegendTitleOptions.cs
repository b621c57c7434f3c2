/*
 * Title shown in the legend, made of text and a style dictionary. The text is null by default and
 * dropped while null, and the style dictionary starts with a bold font weight. The style
 * dictionary is compared whole against a fresh copy in Defaults.
 */
namespace Teltera.Web.UI.HighCharts.Options
{
    using System.Collections.Generic;
    public class LegendTitleOptions : OptionsBase
    {
        public string text;
        public Dictionary<string, object> style = new Dictionary<string, object>(){
            {"fontWeight", "bold"}        
        };

        #region Private methods
        protected override Dictionary<string, object> Defaults {
            get {
                return new Dictionary<string, object>() {                    
                    {"text",null},
                    {"style", new Dictionary<string, object>(){
                        {"fontWeight", "bold"}}
                    }
                };
            }
        }
        #endregion
    }
}
