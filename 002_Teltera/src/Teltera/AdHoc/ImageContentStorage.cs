/*
 * Caches generated image content, and which store it uses depends on
 * AdHocSettings.DataCacheInterval. When the interval is positive, content goes to one binary file
 * per id in a temporary folder, with every file access guarded by a shared reader/writer lock.
 * Otherwise it goes to a process-wide CacheObject and, when session storage is available, also to
 * a per-session CacheObject. Disk cleanup runs lazily, as a side effect of storing, once the
 * interval has passed since the last cleanup. ImageContentRecord and ImageSet hold image metadata
 * and a private copy of image bytes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Teltera.AdHoc.Toolkits;
using System.Web;
using Teltera.AdHoc;
using System.IO;
using Teltera.Controls;

namespace Teltera.AdHoc
{
    /// <summary>
    /// Holds a generator's metadata without its content bytes; Ids starts with the id of the
    /// generator it was built from.
    /// </summary>
    [Serializable]
    class ImageContentRecord
    {
        internal string OutputFileName;
        internal string Type;
        internal string Attr;
        internal string Href;
        internal int Width;
        internal int Height;

        internal DateTime Created;
        internal DateTime LastUsed;
        internal List<string> Ids = new List<string>();

        /// <summary>
        /// Compares only the six metadata fields, so Ids, Created and LastUsed never affect the
        /// result; this is an overload, not an override of object.Equals.
        /// </summary>
        internal bool Equals(ImageContentGenerator to)
        {
            return
            OutputFileName == to.OutputFileName &&
            Type == to.Type &&
            Attr == to.Attr &&
            Href == to.Href &&
            Width == to.Width &&
            Height == to.Height;
        }
        internal ImageContentRecord(ImageContentGenerator content)
        {
            Ids.Add(content.ID);
            this.OutputFileName = content.OutputFileName;
            this.Type = content.Type;
            this.Attr = content.Attr;
            this.Href = content.Href;
            this.Width = content.Width;
            this.Height = content.Height;

            // Two separate DateTime.Now calls, so Created and LastUsed can differ slightly.
            this.LastUsed = DateTime.Now;
            this.Created = DateTime.Now;
        }

    }

    static class ImageContentStorage
    {
        /// <summary>
        /// One instance for the whole process, shared by every session.
        /// </summary>
        private static readonly CacheObject _sharedCache = new CacheObject();

        #region Storing images to disk

        /// <summary>
        /// Starts at type initialization, so no disk cleanup is triggered until one full interval
        /// has passed.
        /// </summary>
        private static DateTime lastDiskCleanupTime = DateTime.Now;
        private static readonly ReaderWriterLockSlim filesLocker = new ReaderWriterLockSlim();
        /// <summary>
        /// Each access builds a new EntityLocker over filesLocker, with false for read and true for
        /// write; callers wrap it in using so it is disposed at the end of the block.
        /// </summary>
        private static EntityLocker ReadLockDisk { get { return new EntityLocker(false, filesLocker); } }
        private static EntityLocker WriteLockDisk { get { return new EntityLocker(true, filesLocker); } }

        /// <summary>
        /// Creates the cache folder on each access if it is missing.
        /// </summary>
        private static string CacheFolderPath
        {
            get
            {
                string path = Path.Combine(Utility.WebSiteTemporaryFolder(false), "DataCache2");

                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                return path;
            }
        }

        /// <summary>
        /// The file name is a hash of the id. GetFullPath normalizes it, and the prefix check
        /// returns null unless the result lies inside the cache folder. An empty id also gives
        /// null, which makes File.Exists false in the readers.
        /// </summary>
        private static string CachedImageFileName(string id)
        {
            if (String.IsNullOrEmpty(id)) 
                return null;

            var folder = CacheFolderPath;
            var fileName = Path.GetFullPath(Path.Combine(folder, HashingToolkit.GetLiteralHash(id)));

            if (!fileName.StartsWith(folder, StringComparison.InvariantCultureIgnoreCase))
            {
                return null;
            }
            return fileName;
        }

        internal static bool ContainsContentOnDisk(string id)
        {
            using (ReadLockDisk)
                return File.Exists(CachedImageFileName(id));
        }

        /// <summary>
        /// The fields are read in exactly the order StoreContentToDisk writes them; any failure,
        /// such as a bad marker or a truncated file, yields null instead of an exception.
        /// </summary>
        internal static ImageContentGenerator RetrieveContentFromDisk(string id)
        {
            using (ReadLockDisk)
            {
                try
                {
                    string fileName = CachedImageFileName(id);
                    
                    if (!File.Exists(fileName))
                        return null;

                    using (var file = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    using (var reader = new BinaryReader(file))
                    {
                        // The exception is caught below, so a file without the marker also returns
                        // null.
                        if (reader.ReadString() != "IMG") throw new Exception("Not image content");

                        var attr = reader.ReadString();
                        var height = reader.ReadInt32();
                        var href = reader.ReadString();
                        var outputFileName = reader.ReadString();
                        var type = reader.ReadString();
                        var width = reader.ReadInt32();

                        var count = reader.ReadInt32();
                        var content = reader.ReadBytes(count);

                        var rslt = new ImageContentGenerator(id, content, outputFileName, type) 
                        { 
                            Attr = attr, 
                            Height = height, 
                            Href = href, 
                            Width = width 
                        };

                        return rslt;
                    }
                }
                catch (Exception)
                {
                    return null;
                }

            }
        }

        /// <summary>
        /// The cleanup check happens before this method takes the write lock, because CleanupOnDisk
        /// takes that lock itself. Example: with an interval of 20, a store 25 minutes after the
        /// last cleanup runs it first.
        /// </summary>
        internal static void StoreContentToDisk(ImageContentGenerator toStore)
        {
            if (DateTime.Now.Subtract(lastDiskCleanupTime).TotalMinutes > AdHocSettings.DataCacheInterval)
            {
                CleanupOnDisk(false);
                lastDiskCleanupTime = DateTime.Now;
            }

            using (WriteLockDisk)
            {
                try
                {
                    using (var file = new FileStream(CachedImageFileName(toStore.ID), FileMode.Create))
                    using (var writer = new BinaryWriter(file))
                    {
                        writer.Write("IMG");
                        // Null strings are written as empty, so reading them back gives "" rather
                        // than null.
                        writer.Write(toStore.Attr ?? "");
                        writer.Write(toStore.Height);
                        writer.Write(toStore.Href ?? "");
                        writer.Write(toStore.OutputFileName ?? "");
                        writer.Write(toStore.Type ?? "");
                        writer.Write(toStore.Width);

                        // The length prefix lets the reader fetch exactly that many bytes with
                        // ReadBytes.
                        writer.Write(toStore.Content.Length);
                        writer.Write(toStore.Content);
                    }   
                }
                catch 
                {
                    //Stop writing
                }

            }
        }

        /// <summary>
        /// With eraseAll every file carrying the marker is deleted; otherwise only those last
        /// written more than the interval ago (with an interval of 20, a file written 30 minutes
        /// ago goes). Files without the marker are kept.
        /// </summary>
        internal static void CleanupOnDisk(bool eraseAll)
        {
            using (WriteLockDisk)
            {
                string path = CacheFolderPath;

                if (path.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    path = path.Substring(0, path.Length - 1);
                }

                var files = Directory.GetFiles(path);
                var now = DateTime.Now;

                foreach (var f in files)
                {
                    try
                    {
                        bool toErase = true;

                        // A failure on one file, such as an empty or locked file, skips only that
                        // file.
                        using (var file = new FileStream(f, FileMode.Open))
                        using (var reader = new BinaryReader(file))
                        {
                            if (reader.ReadString() != "IMG") toErase = false;
                        }

                        if (toErase)
                        {
                            if (eraseAll || now.Subtract(File.GetLastWriteTime(f)).TotalMinutes > AdHocSettings.DataCacheInterval)
                            {
                                File.Delete(f);
                            }
                        }
                    }
                    catch 
                    {
                        //Stop deleting
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Lazily creates the per-session cache under a fixed key. Returns null when no storage
        /// provider is available, and callers then fall back to the shared cache alone.
        /// </summary>
        internal static CacheObject GetCacheObjectFromSession()
        {
            if (!AdHocContext.Storage.ProviderAvailable)
            {
                return null;
            }

            var res = AdHocContext.Storage["imagesContentGeneratorsCacheObject"] as CacheObject;
            if (res == null)
            {
                res = new CacheObject();
                AdHocContext.Storage["imagesContentGeneratorsCacheObject"] = res;
            }
            return res;
        }

        /// <summary>
        /// In disk mode only the file is checked; in memory mode either the session cache or the
        /// shared cache is enough.
        /// </summary>
        internal static bool ContainsContent(string id)
        {
            if (AdHocSettings.DataCacheInterval > 0)
                return ContainsContentOnDisk(id);

            var cacheObject = GetCacheObjectFromSession();
            return (cacheObject != null && cacheObject.ContainsContent(id)) || _sharedCache.ContainsContent(id);
        }

        internal static ImageContentGenerator RetrieveContent(string id)
        {
            if (AdHocSettings.DataCacheInterval > 0)
                return RetrieveContentFromDisk(id);

            // The session cache is checked first, and the shared cache only when the session has
            // no entry.
            var cacheObject = GetCacheObjectFromSession();
            var res = cacheObject == null ? null : cacheObject.RetrieveContent(id);

            if (res == null)
                res = _sharedCache.RetrieveContent(id);
            
            return res;
        }

        internal static void StoreContent(ImageContentGenerator toStore)
        {
            if (AdHocSettings.DataCacheInterval > 0)
            {
                StoreContentToDisk(toStore);
                return;
            }

            // In memory mode content goes into both caches, so it can still be retrieved from the
            // shared cache if there is no session storage.
            _sharedCache.StoreContent(toStore);
            var cacheObject = GetCacheObjectFromSession();
            if (cacheObject != null)
                cacheObject.StoreContent(toStore);
        }

        internal static void Cleanup()
        {
            // In disk mode all marker files are erased regardless of age.
            if (AdHocSettings.DataCacheInterval > 0)
            {
                CleanupOnDisk(true);
                return;
            }
           
            _sharedCache.Cleanup(true);
            var cacheObject = GetCacheObjectFromSession();
            if (cacheObject != null)
                cacheObject.Cleanup(true);
        }
       
    }


    /// <summary>
    /// Pairs image bytes with the records that use them.
    /// </summary>
    [Serializable]
    internal class ImageSet
    {
        internal byte[] ImageData;
        internal List<ImageContentRecord> Records = new List<ImageContentRecord>();
        internal ImageSet(byte[] data)
        {
            // Copies the array, so later changes to the caller's array don't reach ImageData; null
            // data throws here.
            ImageData = new byte[data.Length];
            data.CopyTo(ImageData, 0);
        }
    }

}
