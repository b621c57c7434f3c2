/*
 * Defines the client contract: set headers, send one request, then read the response or its error
 * code and message.
 */
namespace Aras.ES.Common.SAL
{
    public interface IWebService
    {
        void AddRequestHeader(System.Net.HttpRequestHeader header, string value);
        /// <summary>
        /// The query and payload are passed as ready-made strings; building them is the caller's
        /// job.
        /// </summary>
        void SendRequest(string httpMethod, string path, string query, string payload);
        string GetResponse();
        bool IsError();
        int GetErrorCode();
        string GetErrorMessage();
    }
}
