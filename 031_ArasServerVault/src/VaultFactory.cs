/*
 * Creates disk-backed vault files, taking the directory and stream factories and the HTTP context
 * from the given server. When no name is given, a missing file raises IOException by default.
 */
using Aras.Server.Vault.Interface;

namespace Aras.Server.Vault
{
    internal static class VaultFactory
    {
        public static IVaultFile CreateFile(string dbName, string fileId, VaultServer server, string fileName = null, string transactionId = null, bool throwExceptionIfNotExists = true)
        {
            return new DiskFile(dbName, fileId, fileName, transactionId,
                server.DirectoryFactory, server.FileStreamFactory, server.Context, throwExceptionIfNotExists);
        }
    }
}
