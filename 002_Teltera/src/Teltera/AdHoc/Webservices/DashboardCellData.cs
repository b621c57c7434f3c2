/*
 * Response object for one dashboard tile. It holds the source report's names, type, title and
 * description, whether the current user can load it and with what rights, its record count, its
 * grid position and size, and whether its source report was deleted.
 */
namespace Teltera.AdHoc.Webservices
{
    using System;
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.Xml.Schema;

    [Serializable]
    public class DashboardCellData : ResponseObject
    {
        public bool CanBeLoaded;
        public string MaxRights;
        public string ReportFullName;
        public string ReportSetName;
        public string ReportPartName;
        public string ReportType;
        public int RecordsCount;
        public string ReportTitle;
        public string DesignerType;
        public string ReportDescription;
        public int X;
        public int Y;
        public int Width;
        public int Height;
        public int DbDsgn2Height;
        public bool IsSourceReportDeleted;
    }
}
