using System;

namespace Teltera.AdHoc.Webservices
{
    /// <summary>
    /// Emitted exception within Teltera web service.
    /// </summary>
    public class WebServiceException : Exception
    {
        /// <summary>
        /// Constructs exception with a specified message.
        /// </summary>
        /// <param name="message"></param>
        public WebServiceException(string message)
            : base(message)
        {
        }
    }
}
