/*
 * A fluent stage that can add a dependency by name or end with Build.
 */
using Aras.Client.Core;

namespace Aras.Client.Core
{
    public interface ICanAddDependency : IBuild
    {
        IAddDependency AddDependency(string dependencyName);
    }
}
