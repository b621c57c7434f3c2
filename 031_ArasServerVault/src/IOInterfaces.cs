/*
 * Declares interfaces over ASP.NET request, response, application and cache state, XML loading,
 * directory and file access, file streams and an authentication broker. Vault code can depend on
 * these interfaces instead of the concrete System.Web and System.IO types. NotificationEventType
 * gives two event kinds fixed numeric values.
 */
namespace Aras.Server.Vault
{
    using System;
    using System.Collections;
    using System.Collections.Specialized;
    using System.IO;
    using System.Net;
    using System.Web;
    using System.Web.Caching;
    using System.Web.Routing;
    using System.Xml;
    using Aras.IOM;
    using Aras.Server.Vault.Interface;

    /// <summary>
    /// Response, Request and Application are wrapped in interfaces, while Cache and Trace are
    /// exposed as the concrete System.Web types.
    /// </summary>
    internal interface IHttpContext
    {
        IHttpResponse Response { get; }

        IHttpRequest Request { get; }

        IHttpApplicationState Application { get; }

        Cache Cache { get; }

        System.Web.TraceContext Trace { get; }
    }

    /// <summary>
    /// Mirrors the members of HttpApplicationState that are used here: Lock, UnLock, a string-keyed
    /// indexer and enumeration.
    /// </summary>
    internal interface IHttpApplicationState : IEnumerable
    {
        void Lock();
        
        void UnLock();

        object this[string key] { get; set; }
    }

    internal interface IHttpResponse
    {
        string ContentType { get; set; }

        int Expires { get; set; }

        void Flush();

        System.IO.TextWriter Output { get; set; }

        /// <summary>
        /// Offset and length select the byte range of the file that is sent.
        /// </summary>
        void TransmitFile(string fileName, long offset, long length);

        void AddHeader(string name, string value);

        void AppendHeader(string name, string value);

        int StatusCode { get; set; }

        void Clear();

        void ClearHeaders();

        string Charset { get; set; }
    }

    internal interface IHttpRequest
    {
        /// <summary>
        /// Gives access to the concrete System.Web request for members this interface does not
        /// wrap.
        /// </summary>
        HttpRequest HttpRequest { get; }

        Uri Url { get; }

        HttpFileCollectionBase Files { get; }

        NameValueCollection Form { get; }

        NameValueCollection Params { get; }

        NameValueCollection QueryString { get; }

        NameValueCollection ServerVariables { get; }

        Stream InputStream { get; }

        string HttpMethod { get; }

        NameValueCollection Headers { get; }

        void SetRequestFormProperty(NameValueCollection formPropertyValue);

        RequestContext RequestContext { get; }
    }

    /// <summary>
    /// Groups the XML documents of one OData vault call (input, output and last error response)
    /// with the Innovator server URL and the parsed batch parts.
    /// </summary>
    internal interface IODataVaultData
    {
        string InnovatorServerUrl { get; }

        XmlDocument InDom { get; }

        XmlDocument OutDom { get; }

        XmlDocument LastXMLErrorResponse { get; }

        IBatchRequestPart[] BatchRequestParts { get; }
    }

    /// <summary>
    /// Lets callers load XML into an existing document from a stream through an interface, so the
    /// load itself can be replaced.
    /// </summary>
    internal interface IXmlLoader
    {
        void Load(XmlDocument document, Stream stream);
    }

    internal interface IODataResponseData
    {
        int StatusCode { get; }

        string ContentType { get; }

        string OutputMessage { get; }
    }

    /// <summary>
    /// One part of a batch request, offering the raw header text together with the parsed headers,
    /// method, URI and body.
    /// </summary>
    internal interface IBatchRequestPart
    {
        string RawHeadersData { get; }

        NameValueCollection Headers { get; }

        string Method { get; }

        string Uri { get; }

        string Body { get; }
    }

    /// <summary>
    /// Returns an IDirectoryInfo for a path, so directory lookups and creation go through the
    /// interface and not through System.IO directly.
    /// </summary>
    internal interface IDirectoryInfoFactory
    {
        IDirectoryInfo GetInstance(string path);
    }

    internal interface IDirectoryInfo
    {
        bool Exists { get; }

        string FullName { get; }

        string Name { get; }

        IDirectoryInfo Parent { get; }

        IFileInfo[] GetFiles();

        IDirectoryInfo[] GetDirectories();

        void Create();

        void Delete();
    }

    internal interface IFileInfo
    {
        bool Exists { get; }

        string FullName { get; }

        long Length { get; }

        string Name { get; }

        void MoveTo(string destFileName);

        void Delete();
    }

    /// <summary>
    /// Unlike the other interfaces here, this one is public.
    /// </summary>
    public interface IFileStreamFactory
    {
        Stream GetFileStream(string path, FileMode mode, FileAccess access);
    }

    internal interface IAuthenticationBroker : IDisposable
    {
        /// <summary>
        /// Takes the file token together with user credentials and download parameters, and returns
        /// a string result.
        /// </summary>
        string ValidateFileDownloadTokenAndPromote(string fileToken, FileDownloadParameters param, string userName, string _userPassword);
    }

    internal interface IAuthenticationBrokerFactory
    {
        IAuthenticationBroker CreateBroker(Uri uri, CookieContainer cookieContainer);
    }

    /// <summary>
    /// Values are set explicitly, so stored or transmitted numbers stay stable if members are
    /// reordered.
    /// </summary>
    internal enum NotificationEventType
    {
        OnDemand = 0,
        OnChange = 1
    }
}
