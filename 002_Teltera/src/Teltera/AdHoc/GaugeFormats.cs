/*
 * Defines the gauge formats for numeric, real and money columns. GaugeBaseFormat keeps the gauge
 * drawer given at construction and sets the allowed type groups. Each of its three subclasses adds
 * a name read from resources and a Visible flag that callers can set and that starts true. Each
 * also creates one formatter of its own kind that shares the same drawer.
 */
using System;
using Teltera.AdHoc.Gauge;
using Teltera.AdHoc.Database;

namespace Teltera.AdHoc
{
    [Serializable]
    public abstract class GaugeBaseFormat : BaseFormat
    {
        #region Private Data Members

        /// <summary>
        /// Set only by the constructor, and the same drawer object is handed to every formatter
        /// created from this format.
        /// </summary>
        IGaugeDrawer gaugeDrawer = null;

        #endregion

        #region Public Properties

        public IGaugeDrawer GaugeDrawer
        {
            get
            {
                return this.gaugeDrawer;
            }
        }

        #endregion

        #region Constructors
        public GaugeBaseFormat(IGaugeDrawer drawer)
        {
            this.gaugeDrawer = drawer;
            // Only allowed groups are set here; no disallowed groups are set.
            this._allowedTypeGroups = new SqlTypeGroupCollection();
            this._allowedTypeGroups.Add(SqlTypeGroup.Numeric);
            this._allowedTypeGroups.Add(SqlTypeGroup.Real);
            this._allowedTypeGroups.Add(SqlTypeGroup.Money);
        }
        #endregion
    }
   
    [Serializable]
    public class GaugeFormat : GaugeBaseFormat
    {
        #region Private Data Members

        /// <summary>
        /// The name is read from resources once, when the format is constructed.
        /// </summary>
        private string name = ManagedResources.Instance["GaugeFormat"];

        /// <summary>
        /// Callers may hide this format, and it stays visible until they do.
        /// </summary>
        private bool visible = true;

        #endregion

        #region Public Properties

        public override string Name
        {
            get
            {
                return this.name;
            }
        }

        public override bool Visible
        {
            get
            {
                return this.visible;
            }
            set
            {
                this.visible = value;
            }
        }

        #endregion

        #region Public Methods

        public override IFormatter[] CreateFormatters()
        {
            // Each call builds a new GaugeFormatter, but all of them share the constructor's
            // drawer.
            return new IFormatter[] { new GaugeFormatter(GaugeDrawer) };
        }

        #endregion

        #region Constructors
        public GaugeFormat(IGaugeDrawer drawer)
            : base(drawer)
        {
        }
        #endregion
    }

    [Serializable]
    public class GaugeVariableFormat : GaugeBaseFormat
    {
        #region Private Data Members

        /// <summary>
        /// Uses its own resource name, so it is listed apart from the plain gauge format.
        /// </summary>
        private string name = ManagedResources.Instance["GaugeVariableFormat"];
        private bool visible = true;
        #endregion

        #region Public Properties

        public override string Name
        {
            get
            {
                return this.name;
            }
        }

        public override bool Visible
        {
            get
            {
                return this.visible;
            }
            set
            {
                this.visible = value;
            }
        }

        #endregion

        #region Public Methods

        public override IFormatter[] CreateFormatters()
        {
            // Each call builds a new GaugeVariableFormatter with the shared drawer.
            return new IFormatter[] { new GaugeVariableFormatter(GaugeDrawer) };
        }
        #endregion

        #region Constructors
        public GaugeVariableFormat(IGaugeDrawer drawer) : base(drawer)
        {
        }
        #endregion
    }

    /// <summary>
    /// Internal, so only code in this assembly can create the dashboard variant.
    /// </summary>
    [Serializable]
    internal class GaugeDashboardFormat : GaugeBaseFormat
    {
        #region Private Data Members

        private string name = ManagedResources.Instance["DashboardGauge"];

        private bool visible = true;

        public override string Name
        {
            get
            {
                return this.name;
            }
        }

        public override bool Visible
        {
            get
            {
                return this.visible;
            }
            set
            {
                this.visible = value;
            }
        }

       

        #endregion

        #region Public Methods

        public override IFormatter[] CreateFormatters()
        {
            // Each call builds a new GaugeDashboardFormatter with the shared drawer.
            return new IFormatter[] { new GaugeDashboardFormatter(GaugeDrawer) };
        }
        #endregion

        #region Constructors
        public GaugeDashboardFormat(IGaugeDrawer drawer)
            : base(drawer)
        {
        }
        #endregion
    }
}
