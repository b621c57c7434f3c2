/*
 * A fluent stage that adds a named test case, after which tests can be added.
 */
namespace Aras.Client.Core
{
    public interface ICanAddTestCase : IBuild
    {
        ICanAddTest AddTestCase(string testCaseName);
    }
}
