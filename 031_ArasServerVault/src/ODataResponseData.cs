/*
 * Immutable holder for a status code, content type and body text, readable only through
 * IODataResponseData because its properties are implemented explicitly.
 */
namespace Aras.Server.Vault
{
    internal class ODataResponseData : IODataResponseData
    {
        private int _statusCode;
        private string _contentType;
        private string _outputMessage;
        
        internal ODataResponseData(int statusCode, string contentType, string outputMessage)
        {
            _statusCode = statusCode;
            _contentType = contentType;
            _outputMessage = outputMessage;
        }

        int IODataResponseData.StatusCode => _statusCode;

        string IODataResponseData.ContentType => _contentType;

        string IODataResponseData.OutputMessage => _outputMessage;
    }
}
