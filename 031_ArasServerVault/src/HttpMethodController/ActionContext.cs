/*
 * Carries the current HTTP request to actions that run against it.
 */
namespace Aras.Server.Vault.HttpMethodController
{
    internal class ActionContext
    {
        public IHttpRequest Request { get; }

        public ActionContext(IHttpRequest request)
        {
            Request = request;
        }
    }
}
