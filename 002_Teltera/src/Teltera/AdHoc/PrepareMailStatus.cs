/*
 * Internal status enum: NoSchedulerFound 0, GenerationFailed 1, Succeeded 2, Cancelled 3.
 */
namespace Teltera.AdHoc {
    internal enum PrepareMailStatus {
        NoSchedulerFound,
        GenerationFailed,
        Succeeded,
        Cancelled 
    }
}
