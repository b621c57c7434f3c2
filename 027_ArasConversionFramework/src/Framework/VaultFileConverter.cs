using System;
using System.Collections.Generic;
using System.IO;
using Aras.ConversionFramework.Utilities;

namespace Aras.ConversionFramework.Converter
{
    /// <summary>
    /// A converter of vault files: downloads the files GetFileIds names into the temp folder, converts
    /// them, and uploads each file made as a new File item (with GetFileTypeId's file type); the result
    /// of each is its new id and GetFileKind.
    /// </summary>
    public abstract class VaultFileConverter : IConverter
    {
        protected ConversionContext Context { get; private set; }

        public IList<FileConversionResult> Convert(ConversionContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            Context = context;
            using (var vaultManager = new VaultManager(context.Connection, context.ConversionTempFolder))
            {
                IDictionary<string, FileInfo> sourceFiles = vaultManager.DownloadFiles(GetFileIds());
                IList<FileInfo> convertedFiles = Convert(sourceFiles);
                var results = new List<FileConversionResult>();
                if (convertedFiles == null || convertedFiles.Count == 0)
                    return results;
                IDictionary<FileInfo, string> uploaded = vaultManager.UploadFiles(convertedFiles, GetFileTypeId);
                foreach (FileInfo file in convertedFiles)
                    results.Add(new FileConversionResult(uploaded[file], GetFileKind(file)));
                return results;
            }
        }

        /// <summary>The files to download: the task's file.</summary>
        protected virtual IList<string> GetFileIds()
        {
            return new List<string> { Context.ConversionTask.FileID };
        }

        /// <summary>Converts the downloaded files (file id to local file); the files to upload.</summary>
        protected abstract IList<FileInfo> Convert(IDictionary<string, FileInfo> files);

        /// <summary>The status given in the result of an uploaded file.</summary>
        protected abstract string GetFileKind(FileInfo file);

        /// <summary>The id of the FileType of an uploaded file; null lets the vault choose by extension.</summary>
        protected virtual string GetFileTypeId(FileInfo file)
        {
            return null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
