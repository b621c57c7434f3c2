/*
 * Forwards each gauge request to the drawer registered in the settings collection under the gauge
 * style name, passing every argument and the out parameter through unchanged.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Drawing;

namespace Teltera.AdHoc.Gauge
{
    [Serializable]
    public class RadialGaugeDrawer : IGaugeDrawer
    {
        #region IGaugeDrawer Members

        public System.Drawing.Image GetGauge(double value, double min, double max, string gaugeStyle, double sum, bool useCurrencyFormat, FieldHighlightInfo color, out string additionalAttrs, Hashtable chartProperties)
        {
            return AdHocSettings.RadialGaugeDrawerCollection[gaugeStyle].GetGauge(value, min, max, gaugeStyle, sum, useCurrencyFormat, color, out additionalAttrs, chartProperties);
        }

        #endregion
    }
}
