/*
 * Pairs a file id and its transaction id with a fresh FileUploadState, and holds the file's
 * checksum, which can be set after construction.
 */
using Aras.Server.Vault.HttpMethodController;

namespace Aras.Server.Vault.Transaction
{
    internal class ResumableSession
    {
        public string Id { get; }

        public string TransactionId { get; }

        public FileUploadState State { get; }

        public Checksum FileChecksum { get; set; }

        public ResumableSession(string id, string transactionId)
        {
            Id = id;
            TransactionId = transactionId;
            State = new FileUploadState();
        }
    }
}
