/*
 * Carries export data from document loading to workbook writing. ExportViewData pairs per-sheet
 * SpreadsheetData with one ExcelExportSettings, which names an optional template file, per-sheet
 * options and custom document properties. SpreadsheetData couples a ColumnGroupCollection with
 * grid rows. ColumnGroupCollection holds the column groups, default header and group styles, and a
 * grid border color. Collections are created or supplied in constructors and have private setters,
 * so callers fill them rather than replace them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Aras.Cmf.Publishing.Core
{
    public class ExportViewData
    {
        /// <summary>
        /// The constructor is internal, so only this assembly can create instances.
        /// </summary>
        internal ExportViewData(Collection<SpreadsheetData> spreadsheetData)
        {
            SpreadsheetData = spreadsheetData;
        }

        public Collection<SpreadsheetData> SpreadsheetData { get; private set; }

        public ExcelExportSettings ExcelExportSettings { get; set; }
    }

    public class SpreadsheetExportSetting
    {
        public string SpreadsheetName { get; set; }
        
        public int FirstRow { get; set; }
        
        public bool SkipHeaders { get; set; }
        
        public bool UseStyles { get; set; }
        
        public string ViewId { get; set; }
    }

    public class ExcelExportSettings
    {
        public ExcelExportSettings()
        {
            SpreadsheetExportSettings = new Collection<SpreadsheetExportSetting>();
            CustomProperties = new Dictionary<string, string>();
        }
        
        /// <summary>
        /// ExcelExportConverter treats a null or empty id as a request for its embedded blank
        /// workbook; any other value is downloaded from the vault.
        /// </summary>
        public string TemplateFileId { get; set; }

        public Collection<SpreadsheetExportSetting> SpreadsheetExportSettings { get; private set; }

        /// <summary>
        /// ExcelExportConverter adds the publisher user name here before export.
        /// </summary>
        public Dictionary<string, string> CustomProperties { get; private set; }
    }

    public class SpreadsheetData
    {
        public SpreadsheetData(ColumnGroupCollection columnGroupCollection, Collection<GridDataRow> gridData)
        {
            this.columnGroupCollection = columnGroupCollection;
            this.gridData = gridData;
        }

        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public Collection<GridDataRow> gridData { get; private set; }

        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public ColumnGroupCollection columnGroupCollection { get; private set; }

        public string ViewId { get; set; }
    }

    public class ColumnGroupCollection
    {
        public ColumnGroupCollection()
        {
            ColumnGroups = new Collection<ColumnGroupElement>();
        }

        public CmfStyle DefaultHeaderStyle { get; set; }

        public CmfStyle DefaultColumnGroupStyle { get; set; }

        public Collection<ColumnGroupElement> ColumnGroups { get; private set; }

        public string GridBorderColor { get; set; }
    }
}
