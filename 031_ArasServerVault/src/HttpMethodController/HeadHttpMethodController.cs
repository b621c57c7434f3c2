/*
 * Handles HEAD requests by reusing the GET download flow; only HttpMethod differs, which changes
 * the verb named in unsupported-operation errors.
 */
namespace Aras.Server.Vault.HttpMethodController
{
    internal class HeadHttpMethodController : GetHttpMethodController
    {
        public HeadHttpMethodController(
            VaultServer vault,
            VaultServer.BaseInitVariablesBehavior initVariablesBehavior)
            : base(vault, initVariablesBehavior)
        {
            HttpMethod = "HEAD";
        }

        public override void GetFile()
        {
            base.GetFile();
        }
    }
}
