/*
 * Values start at 1, so the default value 0 matches neither Info nor Error.
 */
namespace Teltera.AdHoc
{
    public enum RecordSeverityLevel
    {
        Info = 1,
        Error = 2
    }
}
