/*
 * Gives a conversion an empty working folder. Construction deletes any existing folder at that
 * path and recreates it, and Dispose deletes it again. The deletion mode is read once from the
 * "RelaxSandboxFolderDeletion" app setting and cached in a static field shared by every instance.
 * In relaxed mode, an IOException during final deletion is swallowed and the folder may remain.
 */
using System;
using System.Configuration;
using System.IO;

namespace Aras.ConversionFramework
{
    internal class SandboxFolder : IDisposable
    {
        private readonly string _folder;

        private const int SandboxFolderDeletionStandard = 1;
        private const int SandboxFolderDeletionRelaxed = 2;

        /// <summary>
        /// 0 means not yet read, 1 means standard and 2 means relaxed; concurrent first
        /// constructions may each read the setting but store the same value.
        /// </summary>
        private static volatile int RelaxSandboxFolderDeletionFlag;

        public SandboxFolder(string folder)
        {
            if (RelaxSandboxFolderDeletionFlag == 0)
            {
                // Only the exact string "true" selects relaxed mode; "True" or a missing key gives
                // standard.
                int result = ConfigurationManager.AppSettings["RelaxSandboxFolderDeletion"] == "true"
                                    ? SandboxFolderDeletionRelaxed
                                    : SandboxFolderDeletionStandard;
                RelaxSandboxFolderDeletionFlag = result;
            }

            this._folder = folder;

            // Recursive deletion clears files left from an earlier run that used the same path.
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);

            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Called with false, no folder is touched.
            if (!disposing)
                return;

            if (RelaxSandboxFolderDeletionFlag == SandboxFolderDeletionStandard)
            {            
                // In standard mode a deletion failure propagates out of Dispose; thrown while
                // another exception is unwinding, it replaces that exception.
                Directory.Delete(this._folder, true);
            }
            else
            {
                // Only IOException is ignored; other failures, such as
                // UnauthorizedAccessException, still propagate.
                try
                {
                    Directory.Delete(this._folder, true);
                }
                catch (IOException)
                {
                    // Ignore this exception since we are in a parallel environment,
                    // and the converters should free the folder after themselves.
                }
            }
        }
    }
}
