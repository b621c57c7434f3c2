namespace Teltera.AdHoc
{
    using Teltera.AdHoc.Gauge;
    using Teltera.AdHoc.Gauge.RadialGaugeDrawers;

    public partial class AdHocSettings
    {
        /// <summary>
        /// Registers the radial gauge drawers on first use of RadialGaugeDrawerCollection: the
        /// styles the gauge editor offers ("Radial 1" to "Radial 3" and the glass style, whose
        /// shape and theme suffixes fall back to the default) are drawn by the Dundas gauge.
        /// </summary>
        internal static void InitializeGauges()
        {
            var drawers = new RadialGaugeDrawerCollection();
            var drawer = new DundasDrawer();
            drawers.Add("Radial 1", drawer);
            drawers.Add("Radial 2", drawer);
            drawers.Add("Radial 3", drawer);
            drawers.Add(StringConsts.GaugeStyleGlass, drawer);
            RadialGaugeDrawerCollection = drawers;
        }
    }
}
