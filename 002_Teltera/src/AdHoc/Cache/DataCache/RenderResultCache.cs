/*
 * Stores rendered report bytes as one file per key, with file names from
 * FusionCache.CachedReportFileName. Every method takes the one static ReaderWriterLockSlim through
 * EntityLocker: Get and AllKeys pass false, while Set, Remove and Invalidate, which change files,
 * pass true. When a file cannot be read or written, the error is logged and the file is deleted,
 * so the caller sees a miss instead of an exception.
 */
using System;
using System.IO;
using System.Threading;
using Teltera.AdHoc;
using Teltera.AdHoc.Toolkits;

namespace AdHoc.Cache.DataCache
{
    public class RenderResultCache: IPermanentDataCache
    {
        /// <summary>
        /// Static, so every instance in the process shares this one lock over the same files.
        /// </summary>
        private static readonly ReaderWriterLockSlim locker = new ReaderWriterLockSlim();
        #region IDataCache<byte[]> Members

        /// <summary>
        /// Returns null when the file is missing or cannot be read. After a failed read the file is
        /// also deleted, so the next call for that key misses at the File.Exists check.
        /// </summary>
        public byte[] Get(string key)
        {
            byte[] result = null;
            using (new EntityLocker(false, locker))
            {
                string reportFile = FusionCache.CachedReportFileName(key);
                if (!File.Exists(reportFile))
                {
                    return null;
                }

                try
                {
                    result = File.ReadAllBytes(reportFile);
                }
                catch (Exception ex)
                {
                    Log.WriteError(String.Format("Could not read cache file. Key: {0}", key), ex);

                    try { File.Delete(reportFile); }
                    catch { }
                }
            }
            return result;
        }

        public void Set(string key, byte[] value)
        {
            using (new EntityLocker(true, locker))
            {
                string reportFile = FusionCache.CachedReportFileName(key);
                try
                {
                    // WriteAllBytes replaces any existing file for the key. On failure the file is
                    // removed so that Get does not later return a partly written file.
                    File.WriteAllBytes(reportFile, value);
                }
                catch (Exception ex)
                {
                    Log.WriteError(String.Format("Could not write cache file. Key: {0}", key), ex);

                    try { File.Delete(reportFile); }
                    catch { }
                }
            }
        }

        public void Remove(string key)
        {
            using (new EntityLocker(true, locker))
            {
                string reportFile = FusionCache.CachedReportFileName(key);

                // Any error from the delete is swallowed.
                try { File.Delete(reportFile); }
                catch { }
            }
        }

        public void Invalidate()
        {
            using (new EntityLocker(true, locker))
            {
                // An empty key yields the cache directory path. A trailing separator is trimmed,
                // so a result ending in a separator loses that last character before the directory
                // is used.
                string fileDirectory = FusionCache.CachedReportFileName("");
                if (fileDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    fileDirectory = fileDirectory.Substring(0, fileDirectory.Length - 1);
                }
                if (Directory.Exists(fileDirectory))
                {
                    var directoryInfo = new DirectoryInfo(fileDirectory);
                    // Only files directly in the directory are deleted. A Delete that throws is
                    // not caught here and ends the loop.
                    foreach (FileInfo file in directoryInfo.GetFiles())
                    {
                        file.Delete();
                    }
                }
            }
        }

        public string[] AllKeys()
        {
            using (new EntityLocker(false, locker))
            {
                string fileDirectory = FusionCache.CachedReportFileName("");
                if (fileDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    fileDirectory = fileDirectory.Substring(0, fileDirectory.Length - 1);
                }
                var result = Directory.GetFiles(fileDirectory);
                for (int i = 0; i < result.Length; i++)
                {
                    // Keys are returned as bare file names, with the directory part removed.
                    result[i] = Path.GetFileName(result[i]);
                }
                return result;
            }
        }
        #endregion
    }
}
