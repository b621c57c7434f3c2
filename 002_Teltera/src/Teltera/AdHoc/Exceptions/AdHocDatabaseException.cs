/*
 * Turns database error messages into user-facing text and flags ORDER BY constant-expression
 * errors so that only the message is shown.
 */
using System;

namespace Teltera.AdHoc.Exceptions
{
	public class AdHocDatabaseException : AdHocException
	{
		public AdHocDatabaseException(String message, Exception innerException)
            : base(GetMessage(message), innerException)
		{
			// The flag tests the raw message, because GetMessage may already have replaced the
			// text that IsSortException looks for.
			this.ShowMessageOnly = IsSortException(message);
		}

		// Modifies the SQLException message to display its equivalent in non-technical terms.
		public static String GetMessage(String message)
		{
			// The prefixes are checked in order, and only the first match is applied; a message
			// that matches none is returned unchanged.
			if (message.StartsWith("Timeout expired."))
			{
				message = Teltera.AdHoc.ManagedResources.Instance["PreviewTimedOut"];
			}
			else if (message.StartsWith("The text, ntext, and image data types cannot be compared or sorted"))
			{
				message = @"The text, ntext, and image data types cannot be grouped or sorted";
			}
			else if (IsSortException(message))
			{
				message = ManagedResources.Instance["SortExceptionText"];
			}
			return message;
		}

		private static bool IsSortException(string message)
		{
			return message != null && message.StartsWith(@"A constant expression was encountered in the ORDER BY list");
		}

	}
}
