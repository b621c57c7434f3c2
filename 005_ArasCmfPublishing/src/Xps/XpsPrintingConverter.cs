/*
 * Prints a conversion task's data to an XPS file and stores that file in the vault. Convert
 * consumes a license and has XpsPrinter write the file into the task's temp folder from the task's
 * UserData. PushToVault then uploads the file and returns one result for it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Aras.ConversionFramework.Converter;
using Aras.IOM;
using Aras.ConversionFramework.Utilities;
using Aras.Cmf.Publishing.Xps.Printer;
using Aras.Cmf.Publishing.Xps.Model.GlobalModel;

namespace Aras.Cmf.Publishing.Xps
{
    public class XpsPrintingConverter : IConverter, IDisposable
    {
        private const string FeatureName = "Aras.CMFPrintToXPS";

        public IList<FileConversionResult> Convert(ConversionContext context)
        {
            if (context == null) throw new ArgumentNullException("context");

            IServerConnection connection = context.Connection;
            string tempDirectory = context.ConversionTempFolder;
            var innovator = new Innovator(connection);
            // The license for the feature name constant is consumed before any printing starts.
            innovator.ConsumeLicense(FeatureName);

            var filePath = XpsPrinter.PrintToLocalFile(
                new IncomeData(context.ConversionTask.UserData),
                tempDirectory,
                innovator);

            return PushToVault(filePath, connection, tempDirectory);
        }

        private static IList<FileConversionResult> PushToVault(string tempFilePath, IServerConnection connection, string tempDirectory)
        {
            var resultList = new List<FileConversionResult>();

            var tempFile = new FileInfo(tempFilePath);
            using (VaultManager vaultManager = new VaultManager(connection, tempDirectory))
            {
                // UploadFiles takes a list, but only this one file is passed. Its result is then
                // looked up using the same FileInfo instance as the key.
                var resultFiles = vaultManager.UploadFiles(new List<FileInfo> { tempFile });
                resultList.Add(new FileConversionResult(resultFiles[tempFile], "succeded"));
            }

            return resultList;  
        }

        /// <summary>
        /// Empty hook for subclasses, since this class holds nothing of its own to release.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }   
    }
}
