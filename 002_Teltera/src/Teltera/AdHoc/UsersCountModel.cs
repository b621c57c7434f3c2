/*
 * Four user count models: Concurrent 0, Daily 1, Weekly 2, Monthly 3.
 */
namespace Teltera.AdHoc
{
    public enum UsersCountModel
    {
        Concurrent,
        Daily,
        Weekly,
        Monthly
    }
}
