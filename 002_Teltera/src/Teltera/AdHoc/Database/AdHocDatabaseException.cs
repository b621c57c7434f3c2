/*
 * Wraps a database error, replacing two known message prefixes with friendlier text: a timeout
 * becomes the localized PreviewTimedOut resource and the text/ntext/image comparison error is
 * reworded to mention grouping.
 */
using System;

namespace Teltera.AdHoc.Database
{
    public class AdHocDatabaseException : Exception
    {
        public AdHocDatabaseException(string message, Exception innerException) : base(AdHocDatabaseException.GetMessage(message), innerException) { }
       
        public static string GetMessage(string message)
        {
            // Messages matching neither prefix pass through unchanged; message must not be null,
            // since StartsWith is called on it.
            string exMessage = message;
            if (message.StartsWith("Timeout expired."))
            {
                exMessage = ManagedResources.Instance["PreviewTimedOut"];
            }
            else if (message.StartsWith("The text, ntext, and image data types cannot be compared or sorted"))
            {
                exMessage = "The text, ntext, and image data types cannot be grouped or sorted";
            }

            return exMessage;
        }
    }
}
