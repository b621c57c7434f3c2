// Stand-in for the maker's Aras.VisualBasic library: Visual Basic's value conversions.
using System;
using System.Globalization;

namespace Aras.VisualBasic.CompilerServices
{
	public static class Conversions
	{
		/// <summary>The value as invariant text; null for null or a database null.</summary>
		public static string ToString(object value)
		{
			if (value == null || value is DBNull)
				return null;
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}
}
