namespace Aras.Client.Core
{
    /// <summary>
    /// Builder stage after a dependency: more dependencies, the next test or case, or Build.
    /// </summary>
    public interface IAddDependency : ICanAddDependency, ICanAddTest, ICanAddTestCase
    {
    }
}
