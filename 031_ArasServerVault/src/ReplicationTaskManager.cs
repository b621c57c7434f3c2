/*
 * Replicates one vault file from a source vault and reports the outcome.
 * IssueExecuteReplicationTxnRequest re-posts the incoming XML asynchronously to the same URL under
 * the 'ExecuteReplicationTxn' action, carrying the caller's auth headers and cookies.
 * ProcessExecuteReplicationTxnRequest downloads the file named in that XML from the source vault
 * and, for a move, asks the source to prepare and then confirm the deletion. VaultResponseCallback
 * turns a result document into a ReplicationTxn status update sent through
 * SendRequestToInnovatorServer, then closes that session. SetHeaders builds the headers of every
 * outgoing request from a ReplicationHeaderData object.
 */
using Aras.Net;
using Aras.Server.Vault.Exceptions;
using Aras.Server.Vault.Interface;
using Aras.Server.Vault.Utils;
using Aras.Utils;
using System;
using System.Globalization;
using System.Net;
using System.Security;
using System.Web;
using System.Xml;

namespace Aras.Server.Vault
{
    internal class ReplicationTaskManager
    {
        /// <summary>
        /// Adds two flags to HttpHeaderData: SetHeaders sends LIKEVALIDATEUSER: 1 when AutoAuth is
        /// set and VREPLICATION: 1 when Rflag is set. Rflag is writable so one instance can be
        /// switched on for the delete calls.
        /// </summary>
        private class ReplicationHeaderData : HttpHeaderData
        {
            internal readonly bool AutoAuth;
            internal bool Rflag;

            internal ReplicationHeaderData(string soap_action, string user, string pwd, string db, bool autoAuth, bool rflag = false)
                : base(soap_action, user, pwd, db)
            {
                this.AutoAuth = autoAuth;
                this.Rflag = rflag;
            }
        }

        private readonly IHttpContext _context;
        private readonly XmlDocument _inDom;
        private readonly VaultServer _vaultServer;

        /// <summary>
        /// Context and InDom are captured once here, so later calls work on the request and XML the
        /// server held at construction.
        /// </summary>
        internal ReplicationTaskManager(VaultServer vaultServer)
        {
            this._vaultServer = vaultServer;
            this._context = vaultServer.Context;
            this._inDom = vaultServer.InDom;
        }
        
        internal void IssueExecuteReplicationTxnRequest()
        {
            SendAsyncRequestForReplicationExecution();
        }

        internal void ProcessExecuteReplicationTxnRequest()
        {
            // Expects a root Item with an id attribute and filename, from_vault and
            // replication_type children; a missing child makes SelectSingleNode return null, and
            // reading its InnerText then throws NullReferenceException.
            var txnElement = (XmlElement)_inDom.SelectSingleNode("Item");
            var db = _context.Request.Headers.Get("DATABASE");
            var fileId = txnElement.GetAttribute("id");
            var fileName = txnElement.SelectSingleNode("filename").InnerText;
            var srcVaultUrl = txnElement.SelectSingleNode("from_vault").InnerText;
            var replicationType = txnElement.SelectSingleNode("replication_type").InnerText;
            // Only the file name is URL-encoded in the query; db and fileId are inserted as given.
            var srcVaultUri = new Uri(string.Format(CultureInfo.InvariantCulture, "{0}?dbName={1}&fileId={2}&fileName={3}", srcVaultUrl, db, fileId, HttpUtility.UrlEncode(fileName)));
            var vaultFile = VaultFactory.CreateFile(db, fileId, _vaultServer, fileName, null, true);
            var vaultRequest = _context.Request;
            // The caller's AUTHUSER, AUTHPASSWORD and DATABASE headers are forwarded, with
            // AutoAuth off.
            var headerData = new ReplicationHeaderData(CommonSoapConstants.SoapActionGetReplicatedFile, vaultRequest.Headers.Get("AUTHUSER"), vaultRequest.Headers.Get("AUTHPASSWORD"), vaultRequest.Headers.Get("DATABASE"), false);

            Utils.Utils.DownloadFile(_vaultServer.RequestSender, srcVaultUri, vaultFile, SetHeaders, headerData);

            // For a move, the same headerData is reused after the download: the URI drops its
            // query, VREPLICATION is turned on and SoapAction is rewritten for each call. Prepare
            // runs before confirm, and a fault in either throws ReplicationException, so a failed
            // prepare never reaches confirm.
            if (string.Equals(replicationType, ReplicationType.Move, StringComparison.Ordinal))
            {
                var actionNames = new [] { CommonSoapConstants.SoapActionPrepareDeleteFile, CommonSoapConstants.SoapActionConfirmDeleteFile };

                srcVaultUri = new Uri(srcVaultUrl);
                headerData.Rflag = true;

                foreach (var actionName in actionNames)
                {
                    headerData.SoapAction = actionName;

                    // The SOAP body names the action twice, as the wrapper element and as the
                    // Item's action, and carries the escaped file id.
                    var actionBody = string.Format(CultureInfo.InvariantCulture,
                        "{0}<{1}><Item type='File' action='{1}' id='{2}' /></{1}>{3}",
                        "<SOAP-ENV:Envelope xmlns:SOAP-ENV=\"http://schemas.xmlsoap.org/soap/envelope/\"><SOAP-ENV:Body>",
                        actionName,
                        SecurityElement.Escape(fileId),
                        "</SOAP-ENV:Body></SOAP-ENV:Envelope>");

                    var cookieContainerProvider = CookieContainerProviderFactory.GetPerInstanceCookieContainerProvider();
                    var xmlResult = Utils.Utils.SendSyncRequest(_vaultServer.RequestSender, srcVaultUri, actionBody, cookieContainerProvider, SetHeaders, headerData);

                    if (XmlUtils.HasFault(xmlResult))
                        throw new ReplicationException(XmlUtils.GetFaultString(xmlResult));
                }
            }
        }

        private void SendAsyncRequestForReplicationExecution()
        {
            var vaultRequest = _context.Request;
            var headerData = new ReplicationHeaderData("ExecuteReplicationTxn", vaultRequest.Headers.Get("AUTHUSER"), vaultRequest.Headers.Get("AUTHPASSWORD"), vaultRequest.Headers.Get("DATABASE"), false);
            
            ICookieContainerProvider cookieContainerProvider = CookieContainerProviderFactory.GetPerInstanceCookieContainerProvider();
            // Cookies from the incoming request are copied so the re-posted request carries the
            // caller's cookies.
            cookieContainerProvider.CookieContainer.Add(HttpUtilities.GetCookieCollectionFromRequest(vaultRequest.HttpRequest, true));
            // Posts the unchanged incoming XML back to the request's own URL.
            Utils.Utils.SendAsyncRequest(_vaultServer.RequestSender, vaultRequest.Url, _inDom.OuterXml, cookieContainerProvider, null, SetHeaders, headerData);
        }

        /// <summary>
        /// Any fault in result marks the transaction failed, with the fault text as the message;
        /// otherwise it is completed. txnId and the message are XML-escaped, while status comes
        /// from a constant. The session is closed only after a fault-free reply; a faulted reply
        /// throws ReplicationException first.
        /// </summary>
        internal void VaultResponseCallback(XmlDocument result)
        {
            var txnId = _inDom.SelectSingleNode("Item/txn_id").InnerText;
            var status = CommonPropertyValues.CompletedValue;
            var errorMessage = string.Empty;

            if (XmlUtils.HasFault(result))
            {
                status = CommonPropertyValues.FailedValue;
                errorMessage = "Failed to download file from the source vault:  " + XmlUtils.GetFaultString(result);
            }

            var xmlText = string.Format(CultureInfo.InvariantCulture, "<Item type='ReplicationTxn' id='{0}'>" +
                        "\t<replication_status>{1}</replication_status>" +
                        "\t<error_msg>{2}</error_msg></Item>"
                        , SecurityElement.Escape(txnId), status, SecurityElement.Escape(errorMessage));

            var itemResult = _vaultServer.SendRequestToInnovatorServer(xmlText, CommonSoapConstants.RequestReplicationExecutionResult);

            if (XmlUtils.HasFault(itemResult))
            {
                var error = string.Format(CultureInfo.InvariantCulture, "Failed to send request to Innovator - '{0}'. Error: {1}", xmlText, itemResult.OuterXml);
                throw new ReplicationException(error);
            }

            _vaultServer.CloseInnovatorSession(true);
        }

        /// <summary>
        /// Shared header callback: it sets the standard headers for the current SoapAction, then
        /// the optional flags. data must be a ReplicationHeaderData, or the cast throws
        /// InvalidCastException.
        /// </summary>
        private static void SetHeaders(HttpWebRequest wReq, object data)
        {
            var headerData = (ReplicationHeaderData)data;
            
            Utils.Utils.SetStandardHeaders(wReq, headerData.SoapAction, null);
            if (headerData.AutoAuth)
                wReq.Headers.Add("LIKEVALIDATEUSER", "1");
            
            if (headerData.Rflag)
                wReq.Headers.Add("VREPLICATION", "1");
        }
    }
}
