/*
 * Groups two nested option sections, series and funnel, each created up front and matched by a
 * fresh instance in Defaults. GetConfig emits a section as its own filtered config only when it
 * differs from that default.
 */
namespace Teltera.Web.UI.HighCharts.Options {
    using Helpers;
    using System.Collections.Generic;

    public class PlotOptionsOld : OptionsBase {
        #region Public Properties

        public PlotSeriesOptions series = new PlotSeriesOptions();
        public PlotFunnelOptions funnel = new PlotFunnelOptions();
        #endregion
        #region Private methods
        protected override Dictionary<string, object> Defaults
        {
            get
            {
                return new Dictionary<string, object>() {
                    { "series", new PlotSeriesOptions() },
                    { "funnel", new PlotFunnelOptions() }
                };
            }
        }
        #endregion
    }
}
