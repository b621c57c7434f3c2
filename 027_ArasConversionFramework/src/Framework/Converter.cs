using System;
using System.Collections.Generic;
using Aras.ConversionFramework.Models;
using Aras.IOM;

namespace Aras.ConversionFramework.Converter
{
    /// <summary>
    /// A converter the conversion server creates by its configured type name and runs on one task.
    /// </summary>
    public interface IConverter : IDisposable
    {
        IList<FileConversionResult> Convert(ConversionContext context);
    }

    /// <summary>
    /// What a converter works with: the logged-in connection to the PLM server, the task and the
    /// sandbox folder of this conversion.
    /// </summary>
    public class ConversionContext
    {
        public ConversionContext(IServerConnection connection, ConversionTask conversionTask, string conversionTempFolder)
        {
            Connection = connection;
            ConversionTask = conversionTask;
            ConversionTempFolder = conversionTempFolder;
        }

        public IServerConnection Connection { get; private set; }

        public ConversionTask ConversionTask { get; private set; }

        public string ConversionTempFolder { get; private set; }
    }

    /// <summary>
    /// One result of a conversion: the vault file made (or worked on) and its status. Returned by the
    /// conversion server's web method, so it has a parameterless constructor and settable properties.
    /// </summary>
    public class FileConversionResult
    {
        public FileConversionResult()
        {
        }

        public FileConversionResult(string vaultFileId, string status)
        {
            VaultFileId = vaultFileId;
            Status = status;
        }

        public string VaultFileId { get; set; }

        public string Status { get; set; }
    }
}
