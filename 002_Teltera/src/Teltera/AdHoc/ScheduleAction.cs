/*
 * Three schedule actions: FailedToEvaluate 0, Run 1, SkipAlert 2; an unset field reads
 * FailedToEvaluate.
 */
namespace Teltera.AdHoc
{
    public enum ScheduleAction
    {
        FailedToEvaluate,
        Run,
        SkipAlert
    }
}
