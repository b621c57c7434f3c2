/*
 * Lets any stage of the fluent chain finish by calling Build.
 */
namespace Aras.Client.Core
{
    public interface IBuild
    {
        IncludeTestsConfigBuilder Build();
    }
}
