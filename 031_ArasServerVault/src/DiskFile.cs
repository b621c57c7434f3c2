/*
 * Stores one vault file on disk and tracks which of four containers holds it: the permanent
 * container, a transaction directory, the recycle bin or the failed-transactions directory. The
 * constructor validates the ids and names, then builds all four container paths from the file id,
 * which it splits into nested directories by the configured segment lengths. It then finds the
 * file's name or location by looking in those containers. Public operations resolve the working
 * directory from _currentLocation and update it after Save, CopyFrom and Move(VaultFileContainer)
 * succeed. Directory creation and pruning lock on objects shared across instances, and deletes and
 * moves are retried on one IOException code.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using Aras.Server.Vault.Interface;
using Aras.Server.Vault.Utils;
using Aras.Utils;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using VeracodeAttributes;
using IOFile = System.IO.File;


namespace Aras.Server.Vault
{
    [TestsOmit]
    internal class DiskFile : IVaultFile
    {
        internal const string FailedTransactionsDirectoryName = ".failedTransactions";
        internal const string TransactionsDirectory = ".transactions";
        internal const string VaultRecycleBinDirectoryName = "VaultRecycleBin";
        private const int BuffSize = 8192;
        /// <summary>
        /// Static, so every DiskFile in the process shares these lock objects. The key is the
        /// string that GetDirectorySynchronizationObject derives from a directory path.
        /// </summary>
        private static readonly ConcurrentDictionary<string, object> _directorySyncCache = new ConcurrentDictionary<string, object>();
        /// <summary>
        /// Static, so all instances share this field, and each constructor overwrites it with its
        /// own context.
        /// </summary>
        private static IHttpContext _context;
        private readonly IDirectoryInfo _container;
        private readonly string _dbName;
        private readonly IDirectoryInfoFactory _directoryFactory;
        private readonly IDirectoryInfo _failedTransactions;
        private readonly IFileStreamFactory _fileStreamFactory;
        private readonly IDirectoryInfo _recycleBin;
        private readonly IDirectoryInfo _rootDir;
        private readonly IDirectoryInfo _transaction;
        private readonly string _transactionId;
        /// <summary>
        /// Segment lengths, held as strings and read from application state. GetContainerDirectory
        /// cuts the file id into one directory level per entry.
        /// </summary>
        private readonly string[] _treeStruct;
        /// <summary>
        /// The container this instance treats as holding the file. Read, Transmit, Length, Exists
        /// and CleanContainer all resolve their directory from it.
        /// </summary>
        private VaultFileContainer _currentLocation;

        /// <summary>
        /// Takes the vault root from the "LocalPath" application value and delegates to the
        /// internal constructor.
        /// </summary>
        public DiskFile(string dbName, string fileId, string fileName, string transactionId, IDirectoryInfoFactory directoryFactory,
                        IFileStreamFactory fileStreamFactory, IHttpContext context, bool throwExceptionIfNotExists)
            : this(dbName, fileId, fileName, transactionId, directoryFactory.GetInstance(Conversions.ToString(context.Application["LocalPath"])), directoryFactory,
                   fileStreamFactory, context,
                   throwExceptionIfNotExists)
        {
        }

        /// <summary>
        /// Order matters here. _rootDir and _treeStruct must be assigned before the
        /// GetContainerDirectory calls, and all four container fields must exist before the name or
        /// location is resolved.
        /// </summary>
        internal DiskFile(string dbName, string fileId, string fileName, string transactionId, IDirectoryInfo rootDir, IDirectoryInfoFactory directoryFactory,
                        IFileStreamFactory fileStreamFactory, IHttpContext context, bool throwExceptionIfNotExists)
        {
            Id = Utils.Utils.CheckIfIdIsValid(fileId);
            // A null transaction id is allowed. GetContainerDirectory then ignores it, so
            // _transaction ends up with the same path as _container.
            _transactionId = transactionId == null ? null : Utils.Utils.CheckIfIdIsValid(transactionId);
            _dbName = VaultServer.CheckFilePathComponent("dbName", dbName);
            _currentLocation = VaultFileContainer.None;
            _directoryFactory = directoryFactory;
            _fileStreamFactory = fileStreamFactory;
            _context = context;
            _rootDir = rootDir;
            _treeStruct = (string[])_context.Application["vault_tree_config"];

            _container = GetContainerDirectory(_dbName, Id, null, false, false);
            _recycleBin = GetContainerDirectory(_dbName, Id, null, true, false);
            _transaction = GetContainerDirectory(_dbName, Id, _transactionId, false, false);
            _failedTransactions = GetContainerDirectory(_dbName, Id, null, false, true);

            // With no name given, the name comes from the first container searched that holds
            // exactly one file. It stays null when nothing is found and throwExceptionIfNotExists
            // is false.
            if (fileName == null)
            {
                Name = GetFileNameFromContainer(_transactionId, throwExceptionIfNotExists);
            }
            else
            {
                Name = VaultServer.CheckFilePathComponent("fileName", fileName);
                // With a name given, the location is found by matching the expected file path
                // instead.
                _currentLocation = GetCurrentLocation();
            }
        }

        /// <summary>
        /// Derives a lock key from the part of the path below the root. The key runs up to
        /// "&lt;sep&gt;db&lt;sep&gt;" plus one more directory name. Example: root C:\V, target
        /// C:\V\VaultRecycleBin\db1\A\BC gives "VaultRecycleBin\db1\A\BC", and the key is
        /// "VaultRecycleBin\db1\A". For C:\V\db1\A\BC the relative part "db1\A\BC" has no leading
        /// separator, so the key is "_commonSyncObject_".
        /// </summary>
        private object GetDirectorySynchronizationObject(IDirectoryInfo targetDirectory, string databaseName)
        {
            object syncObject = null;
            if (targetDirectory != null)
            {
                //determine database directory name
                var targetDirLastPart = targetDirectory.FullName.Substring(_rootDir.FullName.Length + 1);
                var directoryID = "_commonSyncObject_";
                if (!string.IsNullOrEmpty(targetDirLastPart))
                {
                    var directorySeporator = Path.DirectorySeparatorChar.ToString() + databaseName + Path.DirectorySeparatorChar.ToString();
                    var dbDirIndex = targetDirLastPart.IndexOf(directorySeporator, StringComparison.Ordinal);
                    if (dbDirIndex > -1)
                    {
                        var fullDbFolderName = targetDirLastPart.Substring(0, dbDirIndex + directorySeporator.Length);
                        var databaseFolderName = targetDirLastPart.Substring(fullDbFolderName.Length);
                        directoryID = fullDbFolderName + databaseFolderName.Substring(0, databaseFolderName.IndexOf(Path.DirectorySeparatorChar));
                    }
                }

                // If two threads race here, TryAdd stores only one object and TryGetValue returns
                // that stored one. Both callers therefore lock the same instance.
                if (!_directorySyncCache.ContainsKey(directoryID))
                {
                    syncObject = new object();
                    _directorySyncCache.TryAdd(directoryID, syncObject);
                    _directorySyncCache.TryGetValue(directoryID, out syncObject);

                }
                else
                {
                    syncObject = _directorySyncCache[directoryID];
                }
            }
            else
            {
                // A null directory gets a fresh, unshared object, so locking on it excludes no
                // other caller.
                syncObject = new object();
            }

            return syncObject;
        }

        /// <summary>
        /// Walks upward from path and deletes each directory that exists and holds no files or
        /// subdirectories. It stops at the first non-empty one or at a directory named like the
        /// database or ".transactions". Example: emptying db1\A\BC deletes BC, then A if it is
        /// empty, then stops at db1.
        /// </summary>
        private void DeleteEmptyDirectories(string path)
        {
            var directoryInfo = _directoryFactory.GetInstance(path);
            lock (GetDirectorySynchronizationObject(directoryInfo, _dbName))
            {
                while (
                    directoryInfo.Exists
                    && directoryInfo.GetDirectories().Length == 0
                    && directoryInfo.GetFiles().Length == 0
                    && !directoryInfo.Name.Equals(_dbName)
                    && !directoryInfo.Name.Equals(DiskFile.TransactionsDirectory)
                )
                {
                    directoryInfo.Delete();
                    directoryInfo = directoryInfo.Parent;
                }
            }
        }

        /// <summary>
        /// Searches the transaction directory (only when a transaction id was given), then the
        /// permanent container, then the recycle bin. A container counts only if it holds exactly
        /// one file. The failed-transactions directory is not searched.
        /// </summary>
        private string GetFileNameFromContainer(string transactionId, bool throwExceptionIfNotExists)
        {

            IFileInfo[] files;
            if (transactionId != null && _transaction.Exists)
            {
                files = _transaction.GetFiles();
                if (files.Length == 1)
                {
                    _currentLocation = VaultFileContainer.TransactionDirectory;
                    return files[0].Name;
                }
            }

            if (_container.Exists)
            {
                files = _container.GetFiles();
                if (files.Length == 1)
                {
                    _currentLocation = VaultFileContainer.PermanentContainer;
                    return files[0].Name;
                }
            }

            if (_recycleBin.Exists)
            {
                files = _recycleBin.GetFiles();
                if (files.Length == 1)
                {
                    _currentLocation = VaultFileContainer.RecycleBin;
                    return files[0].Name;
                }
            }

            if (throwExceptionIfNotExists)
            {
                throw new IOException(string.Format(CultureInfo.InvariantCulture, "File with id {0} cannot be found in any of its containers.", Id));
            }

            return null;
        }

        /// <summary>
        /// Checks the transaction directory, the recycle bin and the failed-transactions directory
        /// in that order. Each matches only when its first listed file has exactly the expected
        /// path for Name. If none matches, the result is PermanentContainer without any existence
        /// check.
        /// </summary>
        private VaultFileContainer GetCurrentLocation()
        {
            IFileInfo fileInfo = null;
            string expectedFileName = null;
            if (_transaction.Exists)
            {
                fileInfo = GetFileFromDirectory(_transaction);
                expectedFileName = GetFilePath(_transaction);
                // The non-empty transaction id test matters because without an id _transaction has
                // the permanent path. Without the test, a permanent file would be reported as
                // TransactionDirectory.
                if (!string.IsNullOrEmpty(_transactionId) && fileInfo != null && string.CompareOrdinal(fileInfo.FullName, expectedFileName) == 0)
                {
                    return VaultFileContainer.TransactionDirectory;
                }
            }
            if (_recycleBin.Exists)
            {
                fileInfo = GetFileFromDirectory(_recycleBin);
                expectedFileName = GetFilePath(_recycleBin);
                if (fileInfo != null && string.CompareOrdinal(fileInfo.FullName, expectedFileName) == 0)
                {
                    return VaultFileContainer.RecycleBin;
                }
            }
            if (_failedTransactions.Exists)
            {
                fileInfo = GetFileFromDirectory(_failedTransactions);
                expectedFileName = GetFilePath(_failedTransactions);
                if (fileInfo != null && string.CompareOrdinal(fileInfo.FullName, expectedFileName) == 0)
                {
                    return VaultFileContainer.FailedTransactionsDirectory;
                }
            }
            return VaultFileContainer.PermanentContainer;
        }

        /// <summary>
        /// Builds root[\VaultRecycleBin]\db[\.transactions\txid or
        /// \.failedTransactions]\seg1\seg2..., where a transaction id takes precedence over the
        /// failed flag. Example: tree {"1","2","3"} and id "ABCDEF..." give segments "A", "BC",
        /// "DEF" using 1-based Mid positions 1, 2 and 4.
        /// </summary>
        private IDirectoryInfo GetContainerDirectory(string dbName, string fileId, string transactionId,
            bool isBinDirectory, bool isFailedTransactionsDirectory)
        {
            var containerPath = _rootDir.FullName;

            if (isBinDirectory)
                containerPath = Path.Combine(containerPath, VaultRecycleBinDirectoryName);

            containerPath = Path.Combine(containerPath, dbName);

            if (!string.IsNullOrEmpty(transactionId))
                containerPath = Path.Combine(containerPath, Path.Combine(TransactionsDirectory, transactionId));
            else if (isFailedTransactionsDirectory)
                containerPath = Path.Combine(containerPath, FailedTransactionsDirectoryName);

            var startIndex = 0;
            short chars = 1;
            // UBound with dimension 1 is the last index, so the loop covers every configured
            // segment.
            for (startIndex = 0; startIndex <= Information.UBound(_treeStruct, 1); startIndex++)
            {
                containerPath = Path.Combine(containerPath, Strings.Mid(fileId, chars, Conversions.ToShort(_treeStruct[startIndex])));
                chars += Conversions.ToShort(_treeStruct[startIndex]);
            }

            return _directoryFactory.GetInstance(containerPath);
        }

        /// <summary>
        /// AllButTheFile deletes files not named Name, TheFile deletes only Name, and All deletes
        /// everything. Empty directories are then pruned upward. Existence is checked on a fresh
        /// instance from the factory.
        /// </summary>
        private void Clean(IDirectoryInfo container, ContainerCleanMode type = ContainerCleanMode.AllButTheFile)
        {
            if (!_directoryFactory.GetInstance(container.FullName).Exists)
                return;

            var fileInfos = container.GetFiles();
            foreach (var fileInfo in fileInfos)
            {
                if ((type == ContainerCleanMode.AllButTheFile && string.CompareOrdinal(fileInfo.Name, Name) != 0) ||
                   (type == ContainerCleanMode.TheFile && fileInfo.Name.Equals(Name)) ||
                   (type == ContainerCleanMode.All))
                {
                    InvokeFileAction(fileInfo.Delete);
                }
            }

            DeleteEmptyDirectories(container.FullName);
        }

        private string GetFilePath(IDirectoryInfo container)
        {
            return Path.Combine(container.FullName, Name);
        }

        /// <summary>
        /// Returns whichever file GetFiles lists first, or null. Callers that care compare its full
        /// path with the expected one.
        /// </summary>
        private static IFileInfo GetFileFromDirectory(IDirectoryInfo container)
        {
            var fileInfos = container.GetFiles();
            return fileInfos.Length == 0 ? null : fileInfos[0];
        }

        private void CreateAndSave(IDirectoryInfo directoryInfo, HttpPostedFileBase httpPostedFile)
        {
            CreateDirectoryIfNeeded(directoryInfo);

            httpPostedFile.SaveAs(Path.Combine(directoryInfo.FullName, Name));
        }
        #region Public Methods

        public string Id { get; }

        /// <summary>
        /// Returns 0 when there is no name, when the current container is missing or empty, or when
        /// the file no longer exists. It measures the first file listed, not a path-matched one.
        /// </summary>
        public long Length
        {
            get
            {
                var container = GetContainerFromEnumeration(_currentLocation);
                var file = container.Exists ? GetFileFromDirectory(container) : null;
                if (string.IsNullOrEmpty(Name) || !container.Exists || file == null)
                {
                    return 0;
                }
                return file.Exists ? file.Length : 0;
            }
        }

        public string Name { get; private set; }

        /// <summary>
        /// True only when the first file in the current container is exactly container\Name and
        /// still exists.
        /// </summary>
        public bool Exists
        {
            get
            {
                if (string.IsNullOrEmpty(Name))
                {
                    return false;
                }
                var container = GetContainerFromEnumeration(_currentLocation);
                var file = container.Exists ? GetFileFromDirectory(container) : null;
                var expectedFileName = GetFilePath(container);
                return file != null && string.CompareOrdinal(file.FullName, expectedFileName) == 0 && file.Exists;
            }
        }

        public VaultFileContainer CurrentLocation
        {
            get { return _currentLocation; }
        }

        /// <summary>
        /// Empties the permanent container, opens it through GetFileStream(Write), and copies the
        /// source in BuffSize chunks. It then checks the byte count against the source length.
        /// _currentLocation becomes PermanentContainer only after the check passes.
        /// </summary>
        public void CopyFrom(IVaultFile vf)
        {
            if (!vf.Exists)
            {
                throw new FileNotFoundException("Passed file " + vf.Name + " doesn't exist");
            }

            Clean(_container, ContainerCleanMode.All);
            long totalBytes = 0;
            long orgFileSize = 0;

            Stream outStream = null;
            Stream inStream = null;

            try
            {
                outStream = GetFileStream(StreamMode.Write);
                inStream = vf.GetFileStream(StreamMode.Read);
                orgFileSize = inStream.Length;

                using (BufferedStream outStreamBuffered = new BufferedStream(outStream, BuffSize))
                {
                    // Nulling the raw streams hands ownership to the using blocks. The finally
                    // clause then disposes only a stream that was opened before wrapping, for
                    // example when the source stream fails to open.
                    outStream = null;
                    using (BufferedStream inStreamBuffered = new BufferedStream(inStream, BuffSize))
                    {
                        inStream = null;
                        byte[] buffer = new byte[BuffSize + 1];
                        while (true)
                        {
                            int bytesRead = inStreamBuffered.Read(buffer, 0, BuffSize);
                            if (bytesRead == 0)
                            {
                                break;
                            }
                            outStreamBuffered.Write(buffer, 0, bytesRead);
                            totalBytes += bytesRead;
                        }
                    }
                }
            }
            finally
            {
                if (outStream != null)
                {
                    outStream.Dispose();
                }

                if (inStream != null)
                {
                    inStream.Dispose();
                }
            }

            // Example: a 10,000-byte source whose reads stop after 8,192 bytes fails this check.
            // The partial target is then removed and an IOException is thrown.
            if (totalBytes != orgFileSize)
            {
                try
                {
                    Clean(_container, ContainerCleanMode.TheFile);
                }
                catch { }

                throw new IOException("Failed to copy the file " + vf.Name);

            }

            _currentLocation = VaultFileContainer.PermanentContainer;
        }

        /// <summary>
        /// Read uses the current container. Append always targets the transaction container. Write
        /// creates the permanent folder and opens the file there.
        /// </summary>
        public Stream GetFileStream(StreamMode mode)
        {
            var source = GetContainerFromEnumeration(_currentLocation);

            switch (mode)
            {
                case StreamMode.Read:
                    // FileMode.Open fails if the file is not at Name inside the current container.
                    return _fileStreamFactory.GetFileStream(GetFilePath(source), FileMode.Open, FileAccess.Read);
                case StreamMode.Append:
                    CreateDirectoryIfNeeded(_transaction);

                    return _fileStreamFactory.GetFileStream(GetFilePath(_transaction), FileMode.Append, FileAccess.Write);
                default:
                    CreateDirectoryIfNeeded(_container);
                    // FileMode.Create truncates any existing file. _currentLocation is not changed
                    // here, so CopyFrom sets it afterward.
                    return _fileStreamFactory.GetFileStream(GetFilePath(_container), FileMode.Create, FileAccess.Write);
            }
        }

        /// <summary>
        /// Leaving the recycle bin goes through RestoreFile, and any other source goes through
        /// MoveFile, which clears the target first. Source directories are then pruned.
        /// _currentLocation is updated last, so it stays unchanged if the move throws.
        /// </summary>
        public void Move(VaultFileContainer targetContainer)
        {
            var source = GetContainerFromEnumeration(_currentLocation);
            var target = GetContainerFromEnumeration(targetContainer);

            if (_currentLocation == VaultFileContainer.RecycleBin)
            {
                RestoreFile(target);
            }
            else
            {
                MoveFile(source, target, Name);
            }

            DeleteEmptyDirectories(source.FullName);

            _currentLocation = targetContainer;
        }

        /// <summary>
        /// Moves this file into the other file's permanent container under the other file's name.
        /// This instance's _currentLocation is not updated.
        /// </summary>
        public void Move(IVaultFile targetVaultFile)
        {
            var target = GetContainerDirectory(_dbName, targetVaultFile.Id, null, false, false);
            var source = GetContainerFromEnumeration(_currentLocation);

            MoveFile(source, target, targetVaultFile.Name);

            DeleteEmptyDirectories(source.FullName);
        }

        /// <summary>
        /// Works only in the permanent container and renames whatever file is listed first there,
        /// whatever the current location. A name that fails validation throws before the try block,
        /// so that error is not wrapped.
        /// </summary>
        public void Rename(string newName)
        {
            string originalPath = GetFilePath(_container);

            newName = VaultServer.CheckFilePathComponent("fileName", newName);

            var targetPath = Path.Combine(_container.FullName, newName);

            try
            {
                var file = GetFileFromDirectory(_container);
                InvokeFileAction(() => file.MoveTo(targetPath));
                // Name changes only after MoveTo succeeds, so a failed rename leaves the old name
                // in place.
                Name = newName;
            }
            catch (Exception ex)
            {
                throw new IOException("Error moving file " + originalPath + " to " + targetPath + ".", ex);
            }
        }

        public void Save(HttpPostedFileBase httpPostedFile, VaultFileContainer vaultFileContainerDirectory)
        {
            // Save creates the target container if needed, writes the posted file as Name and only
            // then records the new location.
            var fileDirectory = GetContainerFromEnumeration(vaultFileContainerDirectory);

            CreateAndSave(fileDirectory, httpPostedFile);

            _currentLocation = vaultFileContainerDirectory;
        }

        public void Transmit(IHttpResponse response, long offset, long length)
        {
            var container = GetContainerFromEnumeration(_currentLocation);

            // Sends the requested byte range of the file in the current container directly to the
            // response.
            response.TransmitFile(GetFilePath(container), offset, length);
        }

        /// <summary>
        /// Deletes every file in the current container, not only Name, and prunes the emptied
        /// directories.
        /// </summary>
        public void CleanContainer()
        {
            var currentContainer = GetContainerFromEnumeration(_currentLocation);
            Clean(currentContainer, ContainerCleanMode.All);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Retries only an IOException with this HResult, sleeping 10 ms between tries, for up to
        /// 100 retries (101 calls, about 1 s of sleeping). Any other exception, or the last
        /// failure, is rethrown.
        /// </summary>
        private static void InvokeFileAction(Action fileAction)
        {
            var attempts = 0;
            const int maxAttempts = 100;

            do
            {
                try
                {
                    fileAction();
                    break;
                }
                catch (IOException ex)
                {
                    if(ex.HResult == -2147024864 && attempts < maxAttempts)
                    {
                        attempts++;
                        Thread.Sleep(10);
                        continue;
                    }

                    throw;
                }

            } while (attempts < maxAttempts);
        }

        /// <summary>
        /// Moves the matching file into the target only when the target holds no files. Every file
        /// left in the recycle bin is then deleted, including the one that was not moved because
        /// the target was occupied.
        /// </summary>
        private void RestoreFile(IDirectoryInfo targetDirectory)
        {
            var recycleBin = _recycleBin;

            CreateDirectoryIfNeeded(targetDirectory);

            var filesToMove = GetFilesToMove(recycleBin);

            if (targetDirectory.GetFiles().Count() == 0)
            {
                foreach (var file in filesToMove)
                {
                    InvokeFileAction(() =>
                    {
                        file.MoveTo(Path.Combine(targetDirectory.FullName, file.Name));
                    });
                }
            }

            var recycleBinFiles = recycleBin.GetFiles();
            foreach (var file in recycleBinFiles)
            {
                InvokeFileAction(file.Delete);
            }
        }

        /// <summary>
        /// The target is emptied before the file-count check, so it is cleared even when that check
        /// throws. More than one file can reach the check only when Name is empty.
        /// </summary>
        private void MoveFile(IDirectoryInfo sourceDirectory, IDirectoryInfo targetDirectory, string targetName)
        {
            Clean(targetDirectory, ContainerCleanMode.All);

            CreateDirectoryIfNeeded(targetDirectory);

            var filesToMove = GetFilesToMove(sourceDirectory);

            if (filesToMove.Count() > 1)
            {
                throw new IOException(string.Format(CultureInfo.InvariantCulture, "Move file: source directory '{0}' contains more than one file.", sourceDirectory.FullName));
            }

            foreach (var file in filesToMove)
            {
                InvokeFileAction(() =>
                {
                    file.MoveTo(Path.Combine(targetDirectory.FullName, targetName));
                });
            }
        }

        /// <summary>
        /// With no name, every file in the directory is returned. With a name, the result is the
        /// single exact path match, or a FileNotFoundException.
        /// </summary>
        private IEnumerable<IFileInfo> GetFilesToMove(IDirectoryInfo sourceDirectory)
        {
            var filesInSourceDirectory = sourceDirectory.GetFiles();
            if (string.IsNullOrEmpty(Name))
            {
                return filesInSourceDirectory;
            }

            var pathToMatch = Path.Combine(sourceDirectory.FullName, Name);

            for (int i = 0; i <= filesInSourceDirectory.Length - 1; i++)
            {
                if (string.CompareOrdinal(filesInSourceDirectory[i].FullName, pathToMatch) != 0)
                {
                    continue;
                }

                return new List<IFileInfo>() { filesInSourceDirectory[i] };
            }

            throw new FileNotFoundException("File " + Name + " doesn't exist");
        }

        private IDirectoryInfo GetContainerFromEnumeration(VaultFileContainer directory)
        {
            switch (directory)
            {
                case VaultFileContainer.FailedTransactionsDirectory:
                    return _failedTransactions;
                case VaultFileContainer.PermanentContainer:
                    return _container;
                case VaultFileContainer.RecycleBin:
                    return _recycleBin;
                default:
                    // Every value not listed above, including TransactionDirectory, maps to the
                    // transaction directory.
                    return _transaction;
            }
        }

        /// <summary>
        /// Uses the same lock key as DeleteEmptyDirectories, so creating a directory cannot
        /// interleave with pruning the same database subtree under that key.
        /// </summary>
        private void CreateDirectoryIfNeeded(IDirectoryInfo directory)
        {
            lock (GetDirectorySynchronizationObject(directory, _dbName))
            {
                if (!directory.Exists)
                {
                    directory.Create();
                }
            }
        }

        #endregion
    }
}
