/*
 * Exception that can carry an HTTP status code and a fault XML document besides the usual message
 * and inner exception. Both properties are set only through constructors; the POST controller
 * wraps file and transaction failures in it.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using System.Xml.XPath;

namespace Aras.Server.Vault.Exceptions
{
    [Serializable]
    public class SoapFaultException : Exception
    {
        private HttpStatusCode _status;
        private IXPathNavigable _xmlDoc;

        public HttpStatusCode Status
        {
            get => _status;
            private set => _status = value;
        }

        public IXPathNavigable XmlDoc
        {
            get => _xmlDoc;
            private set => _xmlDoc = value;
        }

        public SoapFaultException(string msg) : base(msg)
        {
        }

        /// <summary>
        /// Constructors without a status leave Status at default(HttpStatusCode), which is 0, and
        /// XmlDoc null.
        /// </summary>
        public SoapFaultException(string msg, HttpStatusCode httpStatus) : base(msg)
        {
            Status = httpStatus;
        }

        /// <summary>
        /// Passes no message to the base, so Message is the base class's default text and the fault
        /// content lives in XmlDoc.
        /// </summary>
        public SoapFaultException(IXPathNavigable xml, HttpStatusCode httpStatus)
        {
            Status = httpStatus;
            XmlDoc = xml;
        }

        public SoapFaultException()
        {
        }

        public SoapFaultException(string msg, Exception innerException) : base(msg, innerException)
        {
        }

        protected SoapFaultException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
