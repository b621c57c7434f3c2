/*
 * Declares the callback delegates and the interface for the vault's HTTP helper services. These
 * cover URL transformation, synchronous and asynchronous AML requests, downloading a file into a
 * vault file, standard request headers, MD5 and SHA-256 hashing, and lookup of file type
 * information. Each request method takes an optional header callback along with an object that is
 * handed back to it.
 */
namespace Aras.Server.Vault.Utils
{
    using System;
    using System.Collections.Specialized;
    using System.Net;
    using System.Xml;
    using Aras.IOM;
    using Aras.Net;
    using Aras.Server.Vault.Interface;

    /// <summary>
    /// Called with the outgoing HttpWebRequest and the caller's data object, so headers can be
    /// added before the request is sent.
    /// </summary>
    internal delegate void SetHttpHeadersCallback(HttpWebRequest request, object data);

    /// <summary>
    /// Receives the state of a completed asynchronous request.
    /// </summary>
    internal delegate void ResponseCallback(AsyncResponseState result);

    internal interface IUtilsImplementation
    {
        string TransformUrl(string inputUrl, NameValueCollection table);

        XmlDocument SendSyncRequest(
            IRequestSender requestSender,
            Uri url,
            string aml,
            ICookieContainerProvider cookieContainerProvider,
            SetHttpHeadersCallback shcallback,
            object data);

        /// <summary>
        /// The timeout defaults to 0 when omitted. The result arrives through responseCallback
        /// instead of a return value.
        /// </summary>
        void SendAsyncRequest(
            IRequestSender requestSender,
            Uri url,
            string aml,
            ICookieContainerProvider cookieContainerProvider,
            ResponseCallback responseCallback,
            SetHttpHeadersCallback shcallback,
            object data,
            int timeout = 0);

        /// <summary>
        /// Writes the downloaded content into the supplied vault file instead of returning it.
        /// </summary>
        void DownloadFile(
            IRequestSender requestSender,
            Uri url,
            IVaultFile vf,
            SetHttpHeadersCallback shcallback,
            object data);

        void SetStandardHeaders(HttpWebRequest wReq, string soapAction, string userToken);

        string GenerateMd5(string seed);

        string GenerateSHA256(string seed);

        ContentTypeInfo[] GetFileTypeInfo(
            IRequestSender requestSender,
            string fileName,
            IHttpContext context,
            ICookieContainerProvider ccProvider,
            string dbName,
            SetHttpHeadersCallback callback,
            object cbdata);
    }
}
