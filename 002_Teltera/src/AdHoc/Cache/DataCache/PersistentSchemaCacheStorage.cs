/*
 * Stores schema cache entries as files, one file per key, in a "DataCache0" folder under the
 * site's temporary folder. It implements the permanent cache contract: get, set, remove, list keys
 * and clear all. Each operation builds the folder path the same way and uses the key directly as
 * the file name. A failed read or write is logged and the file is deleted, so a broken entry is
 * not read again. Get returns null when the file is absent or could not be read.
 */
using System;
using System.IO;
using Teltera.AdHoc;
namespace AdHoc.Cache.DataCache
{
    internal partial class PersistentSchemaCacheStorage : IPermanentDataCache
    {
        /// <summary>
        /// Creates the folder on first use. On any failure it logs and returns an empty string
        /// instead of throwing. File.Exists then reports false for that path, so Get treats the key
        /// as a miss.
        /// </summary>
        private static string EvaluateCacheFileName(string key)
        {
            string result;
            try
            {
                // path to local customer's drive or network share
                string outDirPath = Path.Combine(Utility.WebSiteTemporaryFolder(true), "DataCache0");
                if (!Directory.Exists(outDirPath))
                    Directory.CreateDirectory(outDirPath);

                result = Path.Combine(outDirPath, key);
            }
            catch (Exception xcp)
            {
                Log.WriteError("", xcp);
                result = "";
            }
            return result;
        }

        #region IPermanentDataCache Members

        public byte[] Get(string key)
        {
            byte[] retVal = null;
            var path = EvaluateCacheFileName(key);
            // An absent file is an ordinary miss and is not logged.
            if(!File.Exists(path))
                return null;
            try
            {
                // retVal stays null if the read throws, so a corrupt entry is reported as a miss
                // after its file is deleted.
                retVal = File.ReadAllBytes(path);
            }
            catch(Exception xcpt)
            {
                Log.WriteError(string.Format("Error reading Db Schema cache item. Key: {0}" ,key), xcpt);
                // the file is corrupted? need to be removed
                try
                {
                    File.Delete(path);
                }
                catch
                {
                    /*ignore*/
                }
            }
            return retVal;
        }

        public void Set(string key, byte[] value)
        {
            var path = EvaluateCacheFileName(key);
            try
            {
                // WriteAllBytes creates the file or overwrites an existing one, so Set for an
                // existing key replaces its value.
                File.WriteAllBytes(path, value);
            }
            catch (Exception xcpt)
            {
                Log.WriteError(string.Format("Error writing Db Schema cache item. Key: {0}", key), xcpt);
                // unable to write the file? need to be removed
                try
                {
                    // Deleting after a failed write keeps a partly written file from being read
                    // later; a failed delete is ignored.
                    File.Delete(path);
                }
                catch
                {
                    /*ignore*/
                }
            }

        }

        /// <summary>
        /// Clears every entry by deleting all files in the folder. The folder is created first so
        /// GetFiles does not throw. A file that cannot be deleted is logged and the loop moves on
        /// to the next.
        /// </summary>
        public void Invalidate()
        {
            var dirPath = Path.Combine(Utility.WebSiteTemporaryFolder(true), "DataCache0");
            if (!Directory.Exists(dirPath))
                Directory.CreateDirectory(dirPath);

            var allFiles = Directory.GetFiles(dirPath);
            foreach (var file in allFiles)
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception xcpt)
                {
                    Log.WriteError(Log.AddStringValue("file", file), xcpt);
                }
            }
        }

        /// <summary>
        /// Deletes the key's file; a missing file or a failed delete is logged and ignored.
        /// </summary>
        public void Remove(string key)
        {
            var path = EvaluateCacheFileName(key);
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception xcpt)
            {
                Log.WriteError(Log.AddStringValue("file", path), xcpt);
            }
        }

        /// <summary>
        /// The keys are the names of the files in the cache folder.
        /// </summary>
        public string[] AllKeys()
        {
            var dirPath = Path.Combine(Utility.WebSiteTemporaryFolder(true), "DataCache0");
            // A missing folder means no entries; unlike Invalidate, this does not create it.
            if (!Directory.Exists(dirPath))
                return new string[0];
            var files = Directory.GetFiles(dirPath);
            // Strips the folder in place, so a full path ending in DataCache0\abc becomes the key
            // abc.
            for (int i = 0; i < files.Length; i++)
                files[i] = Path.GetFileName(files[i]);
            return files;
        }

        #endregion
    }
}
