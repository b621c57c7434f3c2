using Aras.Cmf.Publishing.Core;
using Aras.IOM;
using System.Collections.Generic;

namespace Aras.Cmf.Publishing.Xps.DAL
{
    /// <summary>
    /// Interface for getting data acess intances.
    /// </summary>
    internal interface IDataAccessController
    {
        /// <summary>
        /// Gets the file URI for the document.
        /// </summary>
        /// <param name="id">Document Id.</param>
        /// <returns>File URI.</returns>
        string GetFileUri(string id);

        /// <summary>
        /// Clean up information about document.
        /// </summary>
        void CleanUp();

        /// <summary>
        /// Gathers the data needed to export the given document, limited to the listed spreadsheet
        /// views.
        /// </summary>
        ExportViewData GetExportViewData(string documentTypeName, string documentId, List<string> spreadsheetViewIdsList);
    }
}
