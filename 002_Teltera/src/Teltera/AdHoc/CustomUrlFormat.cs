/*
 * Describes the custom URL format type, whose display name is read from the managed resources, and
 * hands out one new CustomUrlFormatter per CreateFormatters call.
 */
using System;

namespace Teltera.AdHoc
{
	[Serializable]
	public class CustomUrlFormat : BaseFormat
	{
        private string name = ManagedResources.Instance["CustomUrl"];

        public override string Name
        {
            get { return name; }
        }

        public override IFormatter[] CreateFormatters()
        {
            return new IFormatter[] { new CustomUrlFormatter() };
        }
	}
}
