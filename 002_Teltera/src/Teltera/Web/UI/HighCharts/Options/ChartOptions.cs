/*
 * Chart-level options holding only a type name. While type stays null, GetConfig drops it because
 * both it and its default are null.
 */
namespace Teltera.Web.UI.HighCharts.Options
{
    public class ChartOptions: OptionsBase
    {
        public string type;
        protected override System.Collections.Generic.Dictionary<string, object> Defaults
        {
            get
            {
                return new System.Collections.Generic.Dictionary<string, object>()
                {
                    {"type", null}                    
                };
            }
        }
    }    
}
