/*
 * A serializable type with no members beyond an empty public constructor.
 */
using System;

namespace Teltera.AdHoc
{
	[Serializable]
	internal class ReportSetSettings
	{

        public ReportSetSettings()
		{
		}
	}
}
