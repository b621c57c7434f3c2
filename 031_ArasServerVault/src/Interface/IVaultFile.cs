/*
 * Describes a stored vault file that can be saved from an upload, sent in a byte range, copied,
 * renamed, moved, opened as a stream and cleaned from its container. It also defines the
 * containers a file can sit in, the cleaning modes and the stream modes.
 */
namespace Aras.Server.Vault.Interface
{
    using System.IO;
    using System.Web;

    internal interface IVaultFile
    {
        bool Exists { get; }

        string Id { get; }

        long Length { get; }

        string Name { get; }
        
        VaultFileContainer CurrentLocation { get; }

        /// <summary>
        /// The upload is saved into the named container, and CurrentLocation then reports where the
        /// file lives.
        /// </summary>
        void Save(HttpPostedFileBase file, VaultFileContainer directory);

        void Transmit(IHttpResponse response, long offset, long length);

        void CopyFrom(IVaultFile vaultFile);

        void Rename(string newName);

        void Move(VaultFileContainer targetContainer);

        /// <summary>
        /// One overload moves into a whole container, and the other moves onto another vault file.
        /// </summary>
        void Move(IVaultFile targetVaultFile);

        Stream GetFileStream(StreamMode mode);

        void CleanContainer();
    }

    /// <summary>
    /// Values are set explicitly and are not contiguous: 3 is unassigned and None is 5.
    /// </summary>
    internal enum VaultFileContainer
    {
        PermanentContainer = 0,
        RecycleBin = 1,
        TransactionDirectory = 2,
        FailedTransactionsDirectory = 4,
        
        None = 5
    }

    internal enum ContainerCleanMode
    {
        All,
        TheFile,
        AllButTheFile
    }

    internal enum StreamMode
    {
        Read,
        Write,
        Append
    }
}
