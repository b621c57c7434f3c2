/*
 * One series, with a name and raw data values. Both default to null, so an unfilled series gives
 * an empty config. data is added as the array itself, not element by element.
 */
namespace Teltera.Web.UI.HighCharts.Options {
    using Helpers;
    using System.Collections.Generic;

    public class SeriesOptions : OptionsBase {
        #region Public Properties
        public string name;
        public object[] data;
        #endregion

        #region Private Methods
        protected override Dictionary<string, object> Defaults
        {
            get
            {
                return new Dictionary<string, object>()
                {
                    {"name",null}, 
                    {"data",null}
                };
            }
        }
        #endregion
    }
}
