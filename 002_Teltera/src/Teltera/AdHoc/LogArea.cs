// ReSharper disable once CheckNamespace
namespace Teltera.AdHoc
{
    /// <summary>
    /// Log areas are numbered by position, from All as 0 to Scheduler as 14; inserting a member
    /// shifts every later value.
    /// </summary>
    public enum LogArea
    {
        All,

        Common,

        Settings,

        Database,
        DatabaseSchema,
        WebService,

        ResponseServer,

        ReportsHandling,

        Caching,

        Export,

        InternalMetaData,

        ImportCss,

        Thumbnails,

        Rendering,

        Scheduler
    }
}
