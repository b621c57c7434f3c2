using System;
using System.Web;

namespace Teltera.AdHoc.Exceptions
{
    /// <summary>
    /// A filter value that cannot be converted to the type its column expects. HtmlMessage is the
    /// message with the filter name and value HTML-encoded, for showing in the page.
    /// </summary>
    public class FilterInvalidValueException : PreInitializedException
    {
        public FilterInvalidValueException(string filterName, string value, Type expectedType)
            : this(filterName, value, expectedType, null)
        {
        }

        public FilterInvalidValueException(string filterName, string value, Type expectedType, Exception innerException)
            : base(BuildMessage(filterName, value, expectedType), innerException)
        {
            HtmlMessage = BuildMessage(HttpUtility.HtmlEncode(filterName), HttpUtility.HtmlEncode(value), expectedType);
        }

        /// <summary>
        /// Rebuilds the exception from its serialized form (ExceptionSerializer).
        /// </summary>
        public FilterInvalidValueException(string message, string htmlMessage, string stackTrace)
            : base(message, stackTrace)
        {
            HtmlMessage = htmlMessage;
        }

        public string HtmlMessage { get; private set; }

        private static string BuildMessage(string filterName, string value, Type expectedType)
        {
            return string.Format("{0} {1}: '{2}' ({3})", ManagedResources.Instance["InvalidValueEnteredInFilters"], filterName, value,
                expectedType != null ? expectedType.Name : "");
        }
    }
}
