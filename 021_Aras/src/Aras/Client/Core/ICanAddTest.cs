/*
 * A fluent stage that adds a named test, after which test files can be added.
 */
namespace Aras.Client.Core
{
    public interface ICanAddTest : IBuild
    {
        ICanAddTestFile AddTest(string testName);
    }
}
