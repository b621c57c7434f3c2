/*
 * Handles one chunk of a resumable upload: binds the request to a FileUploadInfoViewModel, gets or
 * starts the transaction's resumable session for the file id and total length, and creates the
 * vault file under the session's transaction id. RangeFile writes the chunk and advances the
 * session; when the session reports the whole file received, the saved MD5 context is finalized
 * into the session's FileChecksum.
 */
using System;
using Aras.Cryptography;
using Aras.Server.Vault.Exceptions;
using Aras.Server.Vault.ModelBinding;
using Aras.Server.Vault.Transaction;

namespace Aras.Server.Vault.HttpMethodController
{
    internal class UploadFileAction : BaseAction
    {
        private readonly VaultServer _vaultServer;

        public UploadFileAction(VaultServer vaultServer)
        {
            _vaultServer = vaultServer;
        }
        
        public override void Execute(ActionContext actionContext)
        {
            // Runs before binding, which reads Request.
            base.Execute(actionContext);

            if (!FileUploadInfoViewModelBinder.Bind(Request, out var fileUploadInfo))
            {
                throw new ModelBindingException("Can't bind model.");
            }

            UploadFile(fileUploadInfo);
        }

        private void UploadFile(FileUploadInfoViewModel fileUploadInfo)
        {
            ResumableSession resumableSession = _vaultServer.Transaction.GetOrStartResumableFileUploadSession(fileUploadInfo.FileId, fileUploadInfo.TotalLength);
            
            var vaultFile = VaultFactory.CreateFile(_vaultServer.Transaction.DatabaseName, fileUploadInfo.FileId,
                _vaultServer, fileUploadInfo.FileName, resumableSession.TransactionId, true);
            
            var rangeFile = new RangeFile(vaultFile, resumableSession);

            rangeFile.AddRange(fileUploadInfo.Data, fileUploadInfo.Range);

            // Until the last chunk arrives only the running hash context is kept; the checksum is
            // set once, after the final range.
            if (rangeFile.IsEntire)
            {
                HasherContext hasherContext = resumableSession.State.HasherContext;
                var progressiveMd5Algorithm = new ProgressiveMD5Algorithm(hasherContext);
                resumableSession.FileChecksum = new Checksum(progressiveMd5Algorithm.Final());
            }
        }

        
    }
}
