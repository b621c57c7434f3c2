/*
 * Chooses the controller for an HTTP verb by exact uppercase name and pairs it with an
 * init-variables behavior built by the vault's factory for that verb.
 */
using System.Web;

namespace Aras.Server.Vault.HttpMethodController
{
    internal class HttpMethodControllerFactory
    {
        /// <summary>
        /// Private, so the class is used only through its static method.
        /// </summary>
        private HttpMethodControllerFactory() {}

        public static IHttpMethodController CreateHttpMethodController(
            string method,
            VaultServer vault)
        {
            // Built before the switch, so the behavior factory is called even for verbs that end
            // in a 501.
            var initVariablesBehavior = vault.HttpMethodControllerInitVariableBehaviorFactory
                .CreateInitVariablesBehavior(
                    method,
                    vault);

            switch (method)
            {
                case "HEAD":
                    return new HeadHttpMethodController(vault, initVariablesBehavior);
                case "GET":
                    return new GetHttpMethodController(vault, initVariablesBehavior);
                case "POST":
                    return new PostHttpMethodController(vault, initVariablesBehavior);
                default:
                    throw new HttpException(501, "Server does not support " + method + " request");
            }
        }
    }
}
