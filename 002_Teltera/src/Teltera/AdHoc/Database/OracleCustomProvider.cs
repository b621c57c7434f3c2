/*
 * Maps an Oracle client value, or its Type, to a MetaType whose BaseType is the plain .NET type
 * the value carries, so Oracle-specific types can be handled as ordinary ones.
 */
using System;
using System.Data.OracleClient;

namespace Teltera.AdHoc.Database
{
	/// <summary>
	/// Maps the provider types of the Microsoft Oracle client to the base .NET types they carry.
	/// </summary>
	internal static class OracleCustomProvider
	{
		internal class MetaType
		{
			internal Type BaseType;
		}

		internal static MetaType GetMetaTypeForObject(object value)
		{
			// The argument may be a Type or an instance: both typeof(OracleString) and an
			// OracleString value resolve to OracleString here.
			var type = value as Type ?? (value == null ? null : value.GetType());
			// A null or DBNull argument has no type to map and raises ArgumentException.
			if (type == null || type == typeof(DBNull))
				throw new ArgumentException("No meta type for " + value);
			if (type == typeof(OracleNumber)) return new MetaType { BaseType = typeof(decimal) };
			if (type == typeof(OracleString)) return new MetaType { BaseType = typeof(string) };
			if (type == typeof(OracleDateTime)) return new MetaType { BaseType = typeof(DateTime) };
			if (type == typeof(OracleTimeSpan)) return new MetaType { BaseType = typeof(TimeSpan) };
			if (type == typeof(OracleMonthSpan)) return new MetaType { BaseType = typeof(int) };
			if (type == typeof(OracleBinary) || type == typeof(OracleLob) || type == typeof(OracleBFile)) return new MetaType { BaseType = typeof(byte[]) };
			// Any type not matched above maps to itself, so int stays int.
			return new MetaType { BaseType = type };
		}
	}
}
