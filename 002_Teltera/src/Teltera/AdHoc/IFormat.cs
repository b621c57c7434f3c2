/*
 * Describes a named, possibly hidden format, which SQL type groups it allows or disallows, and the
 * group it is default for, and creates the format's IFormatter instances.
 */
using Teltera.AdHoc.Database;

namespace Teltera.AdHoc
{
	public interface IFormat
	{
		SqlTypeGroupCollection AllowedTypeGroups { get; }
		SqlTypeGroupCollection DisallowedTypeGroups { get; }
		string Name { get; }
		bool Visible { get; }
		SqlTypeGroup DefaultFor { get; }
        IFormatter[] CreateFormatters();
	}

}
