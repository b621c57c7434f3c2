/*
 * Names nine report table columns by position, from Name as 0 to Thumbnail as 8.
 */
namespace Teltera.AdHoc.Database
{
    internal enum ReportTableColumn
    {
        Name,
        Xml,
        CreatedDate,
        ModifiedDate,
        TenantID,
        TelteraAdHocReportsID,
        Form,
        ReportSourceID,
        Thumbnail
    }
}
