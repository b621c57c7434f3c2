/*
 * Response object for one dashboard row: its Y position, its column count and the tile cells in
 * it.
 */
namespace Teltera.AdHoc.Webservices
{
    using System;
    using System.Xml.Serialization;
    using System.Web.Services;
    using System.Xml.Schema;

    [Serializable]
    public class DashboardRowData : ResponseObject
    {
        public int ColumnsCount;
        public DashboardCellData[] Cells;
        public int Y;
    }
}
