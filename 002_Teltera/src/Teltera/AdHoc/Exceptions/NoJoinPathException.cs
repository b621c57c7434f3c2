/*
 * Uses the badTables text as its message and derives directly from Exception.
 */
using System;

namespace Teltera.AdHoc.Exceptions
{
	internal class NoJoinPathException : Exception
	{
		internal NoJoinPathException(String badTables) : base(badTables) {}
	}
}
