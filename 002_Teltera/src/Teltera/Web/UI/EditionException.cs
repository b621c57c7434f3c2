/*
 * Exception raised when a feature is unavailable in the given edition.
 */
namespace Teltera.Web.UI
{
	using Teltera.AdHoc;
	using System;

	public class EditionException : Exception
	{
		/// <summary>
		/// The message is the function name, a colon, then the edition text from resources.
		/// </summary>
		public EditionException(string function, TelteraAdHocEdition edition) : base(string.Concat(function, ": ", string.Format(Resources.ThisFeatureIsNotAllowedInEdition, edition)))
		{
		}

		public EditionException(TelteraAdHocEdition edition) : base(string.Format(Resources.ThisFeatureIsNotAllowedInEdition, edition))
		{
		}
	}
}
