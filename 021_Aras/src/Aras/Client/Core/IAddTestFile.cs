namespace Aras.Client.Core
{
    /// <summary>
    /// Builder stage after a test file: more files, a dependency, the next test or case, or Build.
    /// </summary>
    public interface IAddTestFile : ICanAddTestFile, ICanAddDependency, ICanAddTest, ICanAddTestCase
    {
    }
}
