/*
 * Wraps System.IO.DirectoryInfo behind IDirectoryInfo and forwards each property and operation to
 * it. Results are wrapped too: files become WrappedFileInfo and subdirectories and the parent
 * become WrappedDirectoryInfo, so callers only ever handle the interfaces.
 */
using System.IO;

namespace Aras.Server.Vault
{
    internal class WrappedDirectoryInfo : IDirectoryInfo
    {
        private readonly DirectoryInfo _directoryInfo;

        public WrappedDirectoryInfo(string path)
        {
            // Only the path constructor validates its input; the DirectoryInfo constructor wraps
            // what it is given as is.
            Aras.Utils.FilePathValidation.ValidatePath(path);
            _directoryInfo = new DirectoryInfo(path);
        }

        public WrappedDirectoryInfo(DirectoryInfo directoryInfo)
        {
            _directoryInfo = directoryInfo;
        }

        public bool Exists
        {
            get { return _directoryInfo.Exists; }
        }

        public string Name
        {
            get { return _directoryInfo.Name; }
        }

        public string FullName
        {
            get { return _directoryInfo.FullName; }
        }

        public IDirectoryInfo Parent
        {
            // Wraps whatever DirectoryInfo.Parent returns, which is null at a root directory.
            get { return new WrappedDirectoryInfo(_directoryInfo.Parent); }
        }

        public IFileInfo[] GetFiles()
        {
            var files = _directoryInfo.GetFiles();
            // Each entry is wrapped one to one, in the order DirectoryInfo returned them.
            var wrappedFiles = new IFileInfo[files.Length];
            for (int i = 0; i < files.Length; i++)
            {
                wrappedFiles[i] = new WrappedFileInfo(files[i]);
            }

            return wrappedFiles;
        }

        public IDirectoryInfo[] GetDirectories()
        {
            var directories = _directoryInfo.GetDirectories();
            var wrappedDirectories = new IDirectoryInfo[directories.Length];
            for (int i = 0; i < directories.Length; i++)
            {
                wrappedDirectories[i] = new WrappedDirectoryInfo(directories[i]);
            }

            return wrappedDirectories;
        }

        public void Create()
        {
            _directoryInfo.Create();
        }

        public void Delete()
        {
            // DirectoryInfo.Delete() without recursion throws IOException if the directory is not
            // empty.
            _directoryInfo.Delete();
        }
    }
}
