/*
 * Tracks one upload's expected and received byte counts plus its hash context; IsEntire compares
 * them.
 */
using Aras.Cryptography;

namespace Aras.Server.Vault.Transaction
{
    internal class FileUploadState
    {
        public long TotalBytes { get; set; }
        public long UploadedBytes { get; set; }
        public HasherContext HasherContext;
        public bool IsEntire => UploadedBytes == TotalBytes;
    }
}
