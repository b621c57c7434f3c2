namespace Teltera.Web.UI.HighCharts.Enums
{
    /// <summary>
    /// Enumeration for the different chart types on high charts.
    /// </summary>
    public enum ChartTypes
    {
        Line,

        Spline,

        Area,

        Areaspline,

        Column,

        Bar,

        Pie,

        Scatter,

        Arearange,

        Areasplinerange,

        Columnrange,

        Gauge,

        Boxplot,

        Waterfall,

        Funnel,

        Bubble
    }
}
