/*
 * Wraps one IVaultFile, fixed at construction, as per-transaction data.
 */
using Aras.Server.Vault.Interface;

namespace Aras.Server.Vault.Transaction
{
    internal class TransactionDataStructure
    {
        public TransactionDataStructure(IVaultFile file)
        {
            VaultFile = file;
        }
        public IVaultFile VaultFile { get; }
    }
}
