namespace Teltera.AdHoc.Gauge
{
    using System.Collections.Generic;

    /// <summary>
    /// Radial gauge drawers by gauge style name. A style with no drawer of its own is drawn by the
    /// drawer of DefaultRadialGaugeStyleName.
    /// </summary>
    public class RadialGaugeDrawerCollection
    {
        private readonly Dictionary<string, IGaugeDrawer> drawers = new Dictionary<string, IGaugeDrawer>();

        public string DefaultRadialGaugeStyleName { get; set; }

        public IGaugeDrawer this[string gaugeStyle]
        {
            get
            {
                IGaugeDrawer drawer;
                if (gaugeStyle != null && drawers.TryGetValue(gaugeStyle, out drawer))
                    return drawer;
                return drawers[DefaultRadialGaugeStyleName];
            }
            set { drawers[gaugeStyle] = value; }
        }

        public ICollection<string> StyleNames
        {
            get { return drawers.Keys; }
        }

        public void Add(string gaugeStyle, IGaugeDrawer drawer)
        {
            drawers[gaugeStyle] = drawer;
            if (DefaultRadialGaugeStyleName == null)
                DefaultRadialGaugeStyleName = gaugeStyle;
        }
    }
}
