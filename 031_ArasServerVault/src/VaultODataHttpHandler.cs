/*
 * Serves OData calls under "/vault/odata/" by translating them into the vault server's SOAP-style
 * actions. ProcessRequest maps the path after that prefix to form fields, runs a fresh
 * ODataVaultServer, then turns its result into an OData response: a transaction id JSON for
 * BeginTransaction, a multipart batch response for CommitTransaction, and a JSON error on fault.
 * Output written during processing goes to a memory stream and is not sent; the response is
 * written only after the original writer is restored.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net.Mime;
using System.Security;
using System.Web;
using System.Web.SessionState;
using System.Xml;
using Aras.IOM;
using Aras.Server.Vault.Utils;

namespace Aras.Server.Vault
{
    internal class VaultODataHttpHandler : IHttpHandler, IRequiresSessionState
    {
        /// <summary>
        /// Set by ExecuteRequestByVaultServer and read by SendRequestToInnovatorServer, so the
        /// former must run first.
        /// </summary>
        private ODataVaultServer _vaultServer;

        public void ProcessRequest(HttpContext context)
        {
            IHttpContext wrappedContext = GetWrappedHttpContext(context);
            TextWriter localOutput = wrappedContext.Response.Output;
            IODataResponseData responceData = null;
            
            using (MemoryStream localOutputStream = new MemoryStream())
            {               
                TextWriter localOutputStreamWriter = new StreamWriter(localOutputStream);
                // Diverts whatever the vault server writes into the memory stream, which is
                // disposed without being copied, so the client sees only the response written in
                // finally.
                wrappedContext.Response.Output = localOutputStreamWriter;
                var resourcePath = GetRequestResourcePath(wrappedContext.Request.Url);
                
                try
                {
                    PrepareRequestForVaultServer(resourcePath, wrappedContext.Request);                    
                    IODataVaultData data = ExecuteRequestByVaultServer(wrappedContext);
                    responceData = GetODataResponseData(wrappedContext.Request, resourcePath, data);
                }
                catch (NotImplementedException ex)
                {
                    // Unknown vault paths end here as 400 with a JSON error body.
                    responceData = new ODataResponseData(400, "application/json", FormatErrorMessage("400", ex.Message));
                }
                catch (Exception ex)
                {
                    responceData = new ODataResponseData(500, "application/json", FormatErrorMessage("500", ex.Message));
                    // The 500 status and error JSON are still written by the finally block before
                    // the exception propagates.
                    throw;
                }
                finally
                {
                    // Restoring the original writer first is what lets the body below reach the
                    // client.
                    wrappedContext.Response.Output = localOutput;
                    wrappedContext.Response.AddHeader("OData-Version", "4.0");
                    wrappedContext.Response.StatusCode = responceData.StatusCode;
                    wrappedContext.Response.ContentType = responceData.ContentType;
                    wrappedContext.Response.Output.Write(responceData.OutputMessage);
                }
            }            
        }

        /// <summary>
        /// Any path other than the four vault actions throws NotImplementedException, which
        /// ProcessRequest turns into 400; a null path, from a URL without "/vault/odata/", throws
        /// NullReferenceException instead and gives 500.
        /// </summary>
        internal static void PrepareRequestForVaultServer(string resourcePath, IHttpRequest request)
        {
            //Vault has the particular methods denoted by name of the method. 
            //Hence, pass the SOAP action of the requested method as a form field (the vault server reads it there when the header is absent; request headers can't be written under Mono)
            if (resourcePath.Equals("vault.BeginTransaction", StringComparison.Ordinal))
            {
                request.SetRequestFormProperty(new NameValueCollection() { { "XMLData", ODataVaultServer.XMLDataForBeginTransaction }, { "SOAPACTION", "BeginTransaction" } });
            }
            else if (resourcePath.Equals("vault.UploadFile", StringComparison.Ordinal))
            {
                // UploadFile gets only the action name, with no XMLData envelope.
                request.SetRequestFormProperty(new NameValueCollection() { { "SOAPACTION", "UploadFile" } });
            }
            else if (resourcePath.Equals("vault.CommitTransaction", StringComparison.Ordinal))
            {
                request.SetRequestFormProperty(new NameValueCollection() { { "XMLData", ODataVaultServer.XMLDataForCommitTransaction }, { "SOAPACTION", "CommitTransaction" } });
            }
            else if (resourcePath.Equals("vault.RollbackTransaction", StringComparison.Ordinal))
            {
                request.SetRequestFormProperty(new NameValueCollection() { { "XMLData", ODataVaultServer.XMLDataForRollbackTransaction }, { "SOAPACTION", "RollbackTransaction" } });
            }
            else
            {
                throw new NotImplementedException($"Vault method \"{resourcePath}\" is not implemented");
            }
        }

        /// <summary>
        /// Checks run in order, so a fault in the last XML error response wins over any action.
        /// UploadFile, RollbackTransaction and a BeginTransaction without a Result node return 200
        /// with a null body.
        /// </summary>
        internal IODataResponseData GetODataResponseData(IHttpRequest request, string resourcePath, IODataVaultData vaultData)
        {
            string body = null;
            int statusCode = 200;
            string contentType = "application/json";

            //Custom error response on fault
            if (vaultData.LastXMLErrorResponse != null && XmlUtils.HasFault(vaultData.LastXMLErrorResponse, true))
            {
                statusCode = 500;
                body = FormatErrorMessage("500", XmlUtils.GetFaultString(vaultData.LastXMLErrorResponse));
            }
            else if (resourcePath.Equals("vault.BeginTransaction", StringComparison.Ordinal))
            {
                //Build JSON with custom format for BeginTransaction 
                XmlNode transactionIdNode = vaultData.OutDom.SelectSingleNode("//BeginTransactionResponse/Result");
                if (transactionIdNode != null)
                {
                    string transactionId = transactionIdNode.InnerText;
                    // E.g. Result text "ABC" gives {"transactionId":"ABC"}.
                    body = string.Format(CultureInfo.InvariantCulture, "{{\"transactionId\":\"{0}\"}}", transactionId);
                }
            }
            else if (resourcePath.Equals("vault.CommitTransaction", StringComparison.Ordinal))
            {
                //Send request to JSON extractor on server side with the outcoming file data in body
                IBatchRequestPart requestPart = vaultData.BatchRequestParts[0];

                // Get the OData service root from the Innovator Server URL
                string odataServiceRoot = vaultData.InnovatorServerUrl.Remove(vaultData.InnovatorServerUrl.Length - 20) + "odata/";
                string resultJSONRequest = @"
<Item type=""Method"" action=""ODataRequestConvert"">
<action>toJSON</action>
<method>{0}</method>
<url>{1}</url>
<service_root>{2}</service_root>
<request_body>{3}</request_body>
<headers>{4}</headers>
</Item>";
                
                XmlNode itemFile;
                // For POST the converted AML request in InDom supplies the Item; other methods
                // take the first Item of the server's response in OutDom. One must exist, since
                // OuterXml is read without a check.
                if (requestPart.Method.Equals("POST", StringComparison.OrdinalIgnoreCase))
                {
                    itemFile = vaultData.InDom.SelectSingleNode("//Item");
                }
                else
                {
                    itemFile = vaultData.OutDom.SelectSingleNode("//Item");
                }
                
                string bodyRequest = string.Format(CultureInfo.InvariantCulture, resultJSONRequest, requestPart.Method, SecurityElement.Escape(requestPart.Uri), 
                    odataServiceRoot, itemFile.OuterXml, SecurityElement.Escape(requestPart.RawHeadersData));

                // Uses _vaultServer, so this works only after ExecuteRequestByVaultServer has run.
                XmlDocument resultBodyDom = SendRequestToInnovatorServer(bodyRequest, "ApplyItem");

                XmlNode json_headers = resultBodyDom.SelectSingleNode("//Result/Item/headers");
                XmlNode json_body = resultBodyDom.SelectSingleNode("//Result/Item/body");
                XmlNode status_code = resultBodyDom.SelectSingleNode("//Result/Item/status_code");
                // The response reuses the request's boundary, so the client can split it with the
                // boundary it sent.
                var contentTypeResult = new ContentType(request.Headers["Content-Type"]);

                //Build results in a batch request body format
                //http://www.odata.org/documentation/odata-version-2-0/batch-processing/#ResponseFormat
                int status_code_int = int.Parse(status_code.InnerText, CultureInfo.InvariantCulture);
                // The enum name serves as the reason phrase: 201 gives "Created", 404 "NotFound";
                // a code with no named member, like 299, prints as "299".
                string statusCodeDescriptionString = ((System.Net.HttpStatusCode)status_code_int).ToString();
                body = string.Format(CultureInfo.InvariantCulture, @"--{0}
Content-Type: application/http

HTTP/1.1 {1} {2}
{3}
{4}
--{0}--",
                    contentTypeResult.Boundary, status_code_int.ToString(CultureInfo.InvariantCulture), statusCodeDescriptionString, json_headers.InnerText, json_body.InnerText);

                contentType = "multipart/mixed; boundary=" + contentTypeResult.Boundary;
            }

            return new ODataResponseData(statusCode, contentType, body);
        }

        internal virtual IHttpContext GetWrappedHttpContext(HttpContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            return new WrappedHttpContext(context);
        }
        
        internal virtual IODataVaultData ExecuteRequestByVaultServer(IHttpContext context)
        {
            // A new server is built per request, with no request sender passed; VaultServerMain
            // does the work and its state is then read through ODataVaultData.
            _vaultServer = new ODataVaultServer(context, new WrappedDirectoryFactory(), new FileStreamFactory(), new VaultServer.HttpMethodControllerInitVariablesBehaviorFactory(),
                new AuthenticationBrokerFactory(), new VaultServer.InitApplicationBehavior(context.Application), new XmlLoader(), null);

            _vaultServer.VaultServerMain();

            return new ODataVaultData(_vaultServer);
        }

        internal virtual XmlDocument SendRequestToInnovatorServer(string inXml, string soapAction)
        {
            return _vaultServer.SendRequestToInnovatorServer(inXml, soapAction);
        }

        internal static string GetRequestResourcePath(Uri requestUri)
        {
            string odataUrlPart = "/vault/odata/";
            string absolutePath = requestUri.AbsolutePath;
            int odataUrlIndex = absolutePath.IndexOf(odataUrlPart, StringComparison.OrdinalIgnoreCase);
            if (odataUrlIndex != -1)
            {
                // E.g. "/Vault/OData/vault.BeginTransaction" gives "vault.BeginTransaction"; the
                // prefix match ignores case, and AbsolutePath excludes the query string.
                return absolutePath.Substring(odataUrlIndex + odataUrlPart.Length);
            }

            // Null when the prefix is missing, which PrepareRequestForVaultServer cannot handle.
            return null;
        }

        /// <summary>
        /// The message is JavaScript-string-encoded, so a message a"b yields
        /// {"error":{"code":"400","message":"a\"b"}}.
        /// </summary>
        internal static string FormatErrorMessage(string errorCode, string errorDescription)
        {
            //Format: http://services.odata.org/V4/OData/OData.svc/$metadata#ErrorResponse
            return string.Format(CultureInfo.InvariantCulture, "{{\"error\":{{\"code\":\"{0}\",\"message\":\"{1}\"}}}}", errorCode, HttpUtility.JavaScriptStringEncode(errorDescription));
        }

        /// <summary>
        /// False because each handler keeps its request's vault server in _vaultServer.
        /// </summary>
        public bool IsReusable => false;
    }
}
