namespace Teltera.AdHoc
{
    /// <summary>
    /// the enum define the type of ReportSet or WorkingReportSet that are stored in 
    /// session
    /// </summary>
    public enum ReportSetType
    {
        /// <summary>
        /// Says which designer the report set held in session belongs to.
        /// </summary>
        ReportDesigner,
        
        DashboardDesigner
    }
}
