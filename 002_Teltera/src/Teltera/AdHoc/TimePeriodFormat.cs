/*
 * Format named from the "TimePeriod" resource, limited to numeric columns, that creates one
 * TimePeriodFormatter. Visibility can be set and defaults to false.
 */
using System;
using Teltera.AdHoc.Database;

namespace Teltera.AdHoc
{
    [Serializable]
    public class TimePeriodFormat : BaseFormat
    {
        public override string Name { get { return name; } }
        private bool visible;
        public override bool Visible { get { return visible; } set { visible = value; } }

        public override IFormatter[] CreateFormatters()
        {
            return new IFormatter[] { new TimePeriodFormatter() };
        }

        private string name = ManagedResources.Instance["TimePeriod"];

        public TimePeriodFormat()
        {
            _allowedTypeGroups = new SqlTypeGroupCollection();
            _allowedTypeGroups.Add(SqlTypeGroup.Numeric);
        }
    }
}
