/*
 * Top-level options for a funnel chart, with chart created up front and the other sections null
 * until set. Sections that derive from OptionsBase are reported by GetConfig as nested configs.
 * series, being an array, is compared and added as a raw value.
 */
namespace Teltera.Web.UI.HighCharts.Options {
    using Helpers;
    using System.Collections.Generic;

    public class FunnelChartOptions : OptionsBase {
        #region Properties
        public ChartOptions chart = new ChartOptions();
        public TitleOptions title;
        public PlotOptions plotOptions;
        public SeriesOptions[] series;
        public LegendOptions legend;

        #endregion

        #region Private Methods

        protected override Dictionary<string, object> Defaults {
            get {
                return new Dictionary<string, object>() {
                    {"chart", new ChartOptions() },
                    {"title",new TitleOptions() },
                    {"plotOptions", new PlotOptions()},
                    {"series",null},
                    {"legend", new LegendOptions() },
                };
            }
        }
        #endregion
    }
}
