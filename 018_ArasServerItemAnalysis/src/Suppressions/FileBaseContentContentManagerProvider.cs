/*
 * Supplies suppression content managers from files in one folder: each file in the top level of
 * the base folder matching the ItemAnalysis.Suppressions.*.xml pattern gets its own
 * SuppressionFileManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Aras.Server.ItemAnalysis.Suppressions
{
    internal class FileBaseContentContentManagerProvider : SuppressionContentManagerProvider
    {
        private readonly string _baseFolder;
        private const string SuppressionFileNamePattern = "ItemAnalysis.Suppressions.*.xml";

        public FileBaseContentContentManagerProvider(string baseFolder)
        {
            // An empty folder path is also rejected with ArgumentNullException.
            if (string.IsNullOrEmpty(baseFolder))
                throw new ArgumentNullException("baseFolder");

            _baseFolder = baseFolder;
        }

        public override IEnumerable<ISuppressionContentManager> GetSuppressionManagers()
        {
            var files = Directory.EnumerateFiles(_baseFolder, SuppressionFileNamePattern, SearchOption.TopDirectoryOnly);
            // The sequence is deferred, so the folder is read when the caller enumerates it, and
            // each enumeration rescans it and builds new managers.
            return files.Select(s => new SuppressionFileManager(_baseFolder, s));
        }
    }
}
