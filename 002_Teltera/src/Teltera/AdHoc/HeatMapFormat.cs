/*
 * Heat-map format for money, numeric and real columns, in a labelled and an unlabelled variant.
 * The useLabel flag picks the localized display name and is passed to every HeatMapFormatter the
 * format creates. The parameterless constructor selects the labelled variant, and AllowInVersion
 * reports 7.0.
 */
using System;
using System.Drawing.Drawing2D;
using Teltera.AdHoc.Database;

namespace Teltera.AdHoc
{
    [Serializable]
    public class HeatMapFormat : BaseFormat, IVersedFormat
    {
        private bool useLabel;

        public override string Name
        {
            get
            {
                // Both names are read from ManagedResources when the instance is built.
                if (!useLabel)
                    return nameNoLabel;

                return name;
            }
        }

        public override IFormatter[] CreateFormatters()
        {
            return new IFormatter[] { new HeatMapFormatter(useLabel) };
        }

        public double AllowInVersion { get { return 7.0f; } }

        public HeatMapFormat()
            : this(true)
        {}

        private string name = ManagedResources.Instance["HeatMap"];
        private string nameNoLabel = ManagedResources.Instance["HeatMapWithoutLabel"];

        public HeatMapFormat(bool useLabel)
        {
            this.useLabel = useLabel;
            _allowedTypeGroups = new SqlTypeGroupCollection();
            _allowedTypeGroups.Add(SqlTypeGroup.Money);
            _allowedTypeGroups.Add(SqlTypeGroup.Numeric);
            _allowedTypeGroups.Add(SqlTypeGroup.Real);
        }
    }
}
