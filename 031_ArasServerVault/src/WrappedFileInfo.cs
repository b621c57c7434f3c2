/*
 * Lets code written against IFileInfo act on one real file on disk.
 */
using System.IO;

namespace Aras.Server.Vault
{
    /// <summary>
    /// Adapts a FileInfo to IFileInfo; every member forwards to the wrapped instance.
    /// </summary>
    internal class WrappedFileInfo : IFileInfo
    {
        private readonly FileInfo _fileInfo;

        public WrappedFileInfo(FileInfo fileInfo)
        {
            _fileInfo = fileInfo;
        }

        /// <summary>
        /// FileInfo caches this value once it is read and nothing here refreshes it, so later
        /// changes on disk are not seen.
        /// </summary>
        public bool Exists
        {
            get { return _fileInfo.Exists; }
        }

        public string FullName
        {
            get { return _fileInfo.FullName; }
        }

        public long Length
        {
            get { return _fileInfo.Length; }
        }

        public string Name
        {
            get { return _fileInfo.Name; }
        }

        /// <summary>
        /// Afterwards the wrapped FileInfo names the destination, so FullName and Name change.
        /// </summary>
        public void MoveTo(string destFileName)
        {
            _fileInfo.MoveTo(destFileName);
        }

        public void Delete()
        {
            _fileInfo.Delete();
        }
    }
}
