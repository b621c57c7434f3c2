using System;


namespace Teltera.Web.UI
{
	/// <summary>
	/// Defines the exception that is thrown when user's action is not allowed by AdHoc security settings.
	/// </summary>
	public class ElementNotAllowedException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the ElementNotAllowedException class. Parameters are used to build exception message.
		/// </summary>
		/// <param name="elementName">Name of the element which actions are not allowed.</param>
		/// <param name="elementType">Type of the element which actions are not allowed.</param>
		public ElementNotAllowedException(string elementName, string elementType)
			: this(Teltera.AdHoc.ManagedResources.Instance["AccessToIsNotAllowed"], elementName, elementType)
		{
		}

		/// <summary>
		/// Initializes a instance of the ElementNotAllowedException class. Parameters are used to build exception message.
		/// </summary>
		/// <param name="format">Format of the exception message.</param>
		/// <param name="elementName">Name of the element which actions are not allowed.</param>
		/// <param name="elementType">Type of the element which actions are not allowed.</param>
		public ElementNotAllowedException(string format, string elementName, string elementType)
			: base(string.Format(format, elementName, elementType.ToLower()))
		{
		}
	}
}
