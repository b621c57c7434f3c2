/*
 * Forms the common base for service requests. It stores the target URL, path and HTTP method,
 * creates a web service client for that URL and an AES128 cipher keyed by the password. Run asks
 * the subclass for query parameters and payload, hashes the payload with SHA-256, encrypts the
 * hash and sends it as a Bearer Authorization header with the request. The response and error
 * accessors only delegate to the client, so they have meaning only after Run has been called.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net;
using Aras.ES.Common.Helpers;
using Aras.ES.Common.SAL;

namespace Aras.ES.Common.BAL
{
    public abstract class ServiceRequestBase
    {
        private Uri _baseServiceUrlAddress;
        private string _servicePath;
        private string _httpMethod;
        /// <summary>
        /// Created in the constructor and replaceable through WebService, for example with another
        /// IWebService implementation.
        /// </summary>
        private IWebService _ws;
        private AES128CryptoAlgorithm _cryptoAlgorithm;

        protected ServiceRequestBase(Uri baseServiceUrlAddress, string servicePath, string httpMethod, string password)
        {
            _baseServiceUrlAddress = baseServiceUrlAddress;
            _servicePath = servicePath;
            _httpMethod = httpMethod;

            // Built from the URL stored on the line above, so the base address must be assigned
            // first.
            _ws = new WebService(this.baseServiceUrlAddress);

            _cryptoAlgorithm = new AES128CryptoAlgorithm(password);
        }

        /// <summary>
        /// A null value is ignored, so _ws always keeps a client.
        /// </summary>
        public IWebService WebService
        {
            get
            {
                return _ws;
            }
            set
            {
                if (value != null)
                {
                    _ws = value;
                }
            }
        }

        /// <summary>
        /// Changing the address later does not rebuild _ws; the client keeps the address it was
        /// created with.
        /// </summary>
        protected Uri baseServiceUrlAddress
        {
            get
            {
                return _baseServiceUrlAddress;
            }
            set
            {
                _baseServiceUrlAddress = value;
            }
        }

        protected string servicePath
        {
            get
            {
                return _servicePath;
            }
            set
            {
                _servicePath = value;
            }
        }

        protected string httpMethod
        {
            get
            {
                return _httpMethod;
            }
            set
            {
                _httpMethod = value;
            }
        }

        /// <summary>
        /// The payload is built only once and that same string is both hashed and sent, so the
        /// token covers exactly the body that goes out.
        /// </summary>
        public virtual void Run()
        {
            string par = this.getParams();
            string pay = this.getPayload();
            // The token is the encrypted SHA-256 hash of the payload, which ties it to this
            // specific body.
            string autValue = string.Format(CultureInfo.InvariantCulture, "Bearer {0}", _cryptoAlgorithm.Encrypt(Utils.GetSHA256Hash(pay)));

            // The header is set before SendRequest, so it is part of this request.
            _ws.AddRequestHeader(HttpRequestHeader.Authorization, autValue);
            _ws.SendRequest(this.httpMethod, this.servicePath, par, pay);
        }

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        public string GetResponse()
        {
            return _ws.GetResponse();
        }

        public bool IsError()
        {
            return _ws.IsError();
        }

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        public int GetErrorCode()
        {
            return _ws.GetErrorCode();
        }

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        public string GetErrorMessage()
        {
            return _ws.GetErrorMessage();
        }

        /// <summary>
        /// Subclasses supply the query string passed to SendRequest.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        protected abstract string getParams();
        /// <summary>
        /// Subclasses supply the request body, which Run also hashes to build the token.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        protected abstract string getPayload();
    }
}
