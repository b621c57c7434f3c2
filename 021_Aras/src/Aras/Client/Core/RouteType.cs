/*
 * Names four route kinds: solutions, modules, time zone and tests.
 */
namespace Aras.Client.Core
{
    public enum RouteType
    {
        Solutions,
        Modules,
        TimeZone,
        Tests
    }
}
