/*
 * Vault server variant for OData batch commits. When the form's SOAPACTION is CommitTransaction,
 * the constructor reads the raw multipart body and parses it into batch parts. When transaction
 * files are first requested, the first part is sent to the Innovator server's ODataRequestConvert
 * method to turn its OData request into AML, which becomes InDom before the base processing runs.
 */
using Aras.IOM;
using Aras.Server.Vault.Transaction;
using Aras.Utils;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Mime;
using System.Security;

namespace Aras.Server.Vault
{
    internal class ODataVaultServer : VaultServer
    {
        /// <summary>
        /// Set once the conversion has run, so later calls on the same instance reuse the converted
        /// InDom.
        /// </summary>
        private bool amlFromJSONWasRequested;
        internal const string XMLDataForBeginTransaction = "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" ><SOAP-ENV:Body><BeginTransaction></BeginTransaction></SOAP-ENV:Body></SOAP-ENV:Envelope>";
        internal const string XMLDataForCommitTransaction = "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" ><SOAP-ENV:Body><CommitTransaction></CommitTransaction></SOAP-ENV:Body></SOAP-ENV:Envelope>";
        internal const string XMLDataForRollbackTransaction = "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\" ><SOAP-ENV:Body><RollbackTransaction></RollbackTransaction></SOAP-ENV:Body></SOAP-ENV:Envelope>";

        public ODataVaultServer(IHttpContext callingContext, IDirectoryInfoFactory dirFactory, IFileStreamFactory fsFactory, IHttpMethodControllerInitVariablesBehaviorFactory httpMethodControllerInitVariableBehaviorFactory,
            IAuthenticationBrokerFactory authenticationBrokerFactory, BaseInitApplicationBehavior appInitBehavior, IXmlLoader xmlLoader, IRequestSender requestSender)
          : base(callingContext, dirFactory, fsFactory, httpMethodControllerInitVariableBehaviorFactory,
              authenticationBrokerFactory, appInitBehavior, xmlLoader, requestSender)
        {
            if (Request.Form.Get("SOAPACTION") == "CommitTransaction")
            {
                var requestStreamReader = new StreamReader(Context.Request.InputStream);
                // Rewinding before reading lets the reader see the whole body from its start,
                // whatever earlier form parsing consumed.
                Context.Request.InputStream.Position = 0;
                string content = requestStreamReader.ReadToEnd();
                var contentType = new ContentType(Context.Request.Headers["Content-Type"]);
                // The boundary comes from the request's Content-Type header; for any other action
                // RequestParts stays null.
                RequestParts = BatchRequestPart.ParseBatchRequestContent(content, contentType.Boundary);
            }
        }

        internal override IReadOnlyCollection<TransactionDataStructure> GetTransactionFilesForProcessing(string transactionId)
        {
            if (!amlFromJSONWasRequested)
            {
                // Only the first batch part is converted; RequestParts is set only for
                // CommitTransaction requests.
                BatchRequestPart requestPart = RequestParts[0];

                // Get the OData service root from the Innovator Server URL
                string odataServiceRoot = InnovatorServerUrl.Remove(InnovatorServerUrl.Length - 20) + "odata/";
                string amlFromJSONRequest = @"
<Item type=""Method"" action=""ODataRequestConvert"">
	<action>toAML</action>
	<method>{0}</method>
	<url>{1}</url>
	<service_root>{2}</service_root>
	<request_body>{3}</request_body>
</Item>";

                // Uri and Body are XML-escaped before being placed into the AML; the method name
                // is inserted as it stands.
                string requestBody = string.Format(CultureInfo.InvariantCulture, amlFromJSONRequest, requestPart.Method, SecurityElement.Escape(requestPart.Uri),
                    odataServiceRoot, SecurityElement.Escape(requestPart.Body));

                InDom = SendRequestToInnovatorServer(requestBody, "ApplyItem");
                amlFromJSONWasRequested = true;
            }

            return base.GetTransactionFilesForProcessing(transactionId);
        }

        internal BatchRequestPart[] RequestParts { get; }
    }
}
