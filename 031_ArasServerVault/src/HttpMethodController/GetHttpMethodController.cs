/*
 * Serves vault file downloads for GET requests. GetFile and GetReplicatedFile follow the same
 * sequence: read fileID and fileName from the query string, open an implicit transaction when none
 * exists, check for missing values, stream the file through ProcessGetFile, commit the transaction
 * only if it was opened here, and close the session. ProcessGetFile checks both values as path
 * components and requires the file id to belong to the current transaction. It turns HTTP errors
 * raised while sending the file into SOAP faults that keep the original status code.
 */
using Aras.Server.Vault.Exceptions;
using System;
using System.Net;
using System.Web;

namespace Aras.Server.Vault.HttpMethodController
{
    internal class GetHttpMethodController : BaseHttpMethodController
    {
        public GetHttpMethodController(
            VaultServer vault,
            VaultServer.BaseInitVariablesBehavior initVariablesBehavior)
            : base(vault, initVariablesBehavior)
        {
            HttpMethod = "GET";
        }

        public override void GetFile()
        {
            var fileID = Vault.Request.QueryString["fileID"];
            var fileName = Vault.Request.QueryString["fileName"];

            // The transaction is created before the missing-value checks, so its user token is
            // requested with the fileID as given, which may be null or empty.
            if (Vault.Transaction == null)
            {
                Vault.BeginTransaction();
                Vault.Transaction.IsImplicit = true;
                Vault.Transaction.UserToken = Vault.GetUserTokenForTransaction(Vault.Transaction, fileID);
            }

            if (string.IsNullOrEmpty(fileID))
                VaultServer.SendErrorAndStopMissing("File id");

            if (string.IsNullOrEmpty(fileName))
                VaultServer.SendErrorAndStopMissing("File name");

            ProcessGetFile(fileID, fileName);

            // A transaction that existed before this request stays open; only the implicit one
            // opened above is committed here.
            if (Vault.Transaction.IsImplicit)
                Vault.CommitTransaction(Vault.Transaction.Id);

            Vault.CloseInnovatorSession(true);
        }

        public override void GetReplicatedFile()
        {
            var fileID = Vault.Request.QueryString["fileID"];
            var fileName = Vault.Request.QueryString["fileName"];

            if (Vault.Transaction == null)
            {
                Vault.BeginTransaction();
                Vault.Transaction.IsImplicit = true;
                Vault.Transaction.UserToken = Vault.GetUserTokenForTransaction(Vault.Transaction, fileID);
            }

            if (string.IsNullOrEmpty(fileID))
                VaultServer.SendErrorAndStopMissing("File id");

            if (string.IsNullOrEmpty(fileName))
                VaultServer.SendErrorAndStopMissing("File name");

            ProcessGetFile(fileID, fileName);

            if (Vault.Transaction.IsImplicit)
                Vault.CommitTransaction(Vault.Transaction.Id);

            Vault.CloseInnovatorSession(true);
        }

        protected void ProcessGetFile(string fileId, string fileName)
        {
            VaultServer.CheckFilePathComponent("fileID", fileId, HttpStatusCode.NotFound);
            VaultServer.CheckFilePathComponent("fileName", fileName, HttpStatusCode.NotFound);

            // Downloads are limited to files registered with the transaction, and any other id is
            // reported as 404.
            if (!Vault.Transaction.FilesIds.Contains(fileId))
            {
                throw new SoapFaultException(
                    $"File with id = '{fileId}' could not be processed within the transaction {Vault.Transaction.Id}.", 
                    HttpStatusCode.NotFound);
            }

            var file = VaultFactory.CreateFile(Vault.DatabaseName, fileId, Vault, null, null, true);

            var contType = Vault.GetContType(fileName, null);

            try
            {
                HttpFileSender.FillRequest(Vault.Context, file, contType, fileName);
            }
            catch (HttpException error)
            {
                // Keeps the status of the failed send; for example, an HttpException with code 403
                // becomes a fault with HttpStatusCode.Forbidden.
                var statusCode = (HttpStatusCode) error.GetHttpCode();

                throw new SoapFaultException(
                    $"ProcessGetFile: Error reading file [ID={file.Id}; name={file.Name}] - ({error.Message})", 
                    statusCode);
            }
        }
    }
}
