/*
 * Contract for drawing a gauge image from a value, its min and max range, a style name and a sum;
 * extra attribute text comes back through the out parameter.
 */
using System.Collections;
using System.Drawing;

namespace Teltera.AdHoc.Gauge
{
    public interface IGaugeDrawer
    {
        Image GetGauge(double value, double min, double max, string gaugeStyle, double sum, bool useCurrencyFormat, FieldHighlightInfo color, out string additionalAttrs, Hashtable chartProperties);
    }
}
