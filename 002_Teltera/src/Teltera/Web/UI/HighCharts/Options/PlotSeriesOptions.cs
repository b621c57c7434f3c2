/*
 * Series-wide plot options holding only a dataLabels section. GetConfig compares it with a fresh
 * DataLabelsOptions and nests its filtered config when they differ.
 */
namespace Teltera.Web.UI.HighCharts.Options {
    using System.Collections.Generic;

    public class PlotSeriesOptions: OptionsBase {
        public DataLabelsOptions dataLabels = new DataLabelsOptions();

        #region Private methods
        protected override Dictionary<string, object> Defaults
        {
            get
            {
                return new Dictionary<string, object>()
                {
                    {"dataLabels", new DataLabelsOptions()}
                };
            }
        }
        #endregion
    }
}
