/*
 * A format displayed as "..." that creates one DoNothingFormatter each time formatters are
 * requested.
 */
using System;

namespace Teltera.AdHoc
{
	/// <summary>
	/// Summary description for DoNothingFormat.
	/// </summary>
	[Serializable]
	internal class DoNothingFormat : BaseFormat
	{
		#region Public Properties

		public override string Name
		{
			get
			{
				return "...";
			}
		}
		#endregion
		#region Public Methods
		public override IFormatter[] CreateFormatters()
		{
			return new IFormatter[] { new DoNothingFormatter() };
		}
		#endregion
	}
}
