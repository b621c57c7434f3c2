/*
 * Format named from the "ComboKey" resource that creates no formatters and sets an empty
 * disallowed type-group collection.
 */
using System;
using Teltera.AdHoc.Database;

namespace Teltera.AdHoc
{
	  [Serializable]
	  public class ComboKeyFormat : BaseFormat
    {
        public override string Name { get { return name; } }

        public override IFormatter[] CreateFormatters()
        {
            return new IFormatter[] {};
        }

        private string name = ManagedResources.Instance["ComboKey"];

        public ComboKeyFormat()
        {
            _disallowedTypeGroups = new SqlTypeGroupCollection();
        }
    }
}
