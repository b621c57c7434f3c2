/*
 * Opens file streams for the vault, passing each path through the shared path validator before any
 * FileStream is created.
 */
using System.IO;
using Aras.Utils;

namespace Aras.Server.Vault
{
    public class FileStreamFactory : IFileStreamFactory
    {
        public Stream GetFileStream(string path, FileMode mode, FileAccess access)
        {
            FilePathValidation.ValidatePath(path);
            return new FileStream(path, mode, access);
        }
    }
}
