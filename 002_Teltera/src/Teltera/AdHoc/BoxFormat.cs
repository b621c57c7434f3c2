/*
 * Box format offered for money, numeric and real columns. It creates a single BoxFormatter, takes
 * its display name from the localized "BoxFormat" resource and reports 7.0 as its allowed version.
 */
using System;
using Teltera.AdHoc.Database;

namespace Teltera.AdHoc
{
    [Serializable]
    class BoxFormat: BaseFormat, IVersedFormat
    {
        public override string Name { get { return name; } }

        public override IFormatter[] CreateFormatters()
        {
            return new IFormatter[] { new BoxFormatter() };
        }

        public double AllowInVersion { get { return 7.0f; } }

        private string name = Teltera.AdHoc.ManagedResources.Instance["BoxFormat"];

        public BoxFormat()
        {
            _allowedTypeGroups = new SqlTypeGroupCollection();
            _allowedTypeGroups.Add(SqlTypeGroup.Money);
            _allowedTypeGroups.Add(SqlTypeGroup.Numeric);
            _allowedTypeGroups.Add(SqlTypeGroup.Real);
        }
    }
}
