/*
 * Hands out a new WrappedDirectoryInfo for each path requested; nothing is cached.
 */
namespace Aras.Server.Vault
{
    internal class WrappedDirectoryFactory : IDirectoryInfoFactory
    {
        public IDirectoryInfo GetInstance(string path)
        {
            return new WrappedDirectoryInfo(path);
        }
    }
}
