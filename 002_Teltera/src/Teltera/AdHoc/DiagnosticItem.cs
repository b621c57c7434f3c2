/*
 * Holds the fixed display names of diagnostic checks as internal string constants, covering setup
 * checks such as the connection string and reports storage, and each report operation from
 * creating to deleting.
 */
using System;
using Teltera.AdHoc;

namespace Teltera.AdHoc
{
    static class DiagnosticItem
    {
        /// <summary>
        /// Because these are const, every use site embeds the literal text at compile time.
        /// </summary>
        internal const String ApiDrivenInitialization = "API-driven initialization";
        internal const String ConnectionString = "Connection String";
        internal const String ReportsFolderWritable = "Reports Folder Writable";
        internal const String ReportsTableExists = "Reports Table Exists";
        internal const String TablesFound = "Tables Found";
        internal const String FieldsFound = "Fields Found";
        internal const String CreatingReports = "Creating Reports";
        internal const String ExecutingReports = "Executing Reports";
        internal const String SavingReports = "Saving Reports";
        internal const String ListingReports = "Listing Reports";
        internal const String LoadingReports = "Loading Reports";
        internal const String DeletingReports = "Deleting Reports";
        internal const String ResponseServerLocation = "Response Server Location";
    } // EOF adhoc.diagnosticitem
} // EOF teltera.adhoc
