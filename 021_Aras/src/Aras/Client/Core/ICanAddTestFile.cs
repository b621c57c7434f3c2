/*
 * A fluent stage that adds a file by name, returning IAddTestFile, or ends with Build.
 */
namespace Aras.Client.Core
{
    public interface ICanAddTestFile : IBuild
    {
        IAddTestFile AddTestFile(string fileName);
    }
}
