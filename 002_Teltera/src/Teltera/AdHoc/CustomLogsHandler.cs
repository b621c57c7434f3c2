/*
 * Delegate type receiving a log record's severity level and its text.
 */
namespace Teltera.AdHoc {
	#region Interfaces
	public delegate void CustomLogsHandler(RecordSeverityLevel level, string record);
	#endregion //Interfaces
}
