/*
 * Supplies default handling for vault operations: every operation rejects the request with HTTP
 * 404, naming the current HttpMethod and the vault's SoapAction, so a subclass supports an
 * operation only by overriding it. The vault and the init-variables behavior are fixed at
 * construction and read by subclasses, and InitGlobalVariables simply forwards to that behavior.
 * HttpMethod starts unset and is assigned in subclass constructors; if it is still null when a
 * default handler runs, the concatenation leaves the verb out of the message.
 */
using System;
using System.Web;
using System.Xml;

namespace Aras.Server.Vault.HttpMethodController
{
    internal class BaseHttpMethodController : IHttpMethodController
    {
        /// <summary>
        /// Subclasses read the request, the transaction and the session state through this
        /// instance.
        /// </summary>
        protected readonly VaultServer Vault;
        /// <summary>
        /// Chosen per verb by the factory that builds the controller.
        /// </summary>
        protected readonly VaultServer.BaseInitVariablesBehavior InitVariablesBehavior;

        /// <summary>
        /// Protected, so only subclasses create instances and each one then sets HttpMethod itself.
        /// </summary>
        protected BaseHttpMethodController(
            VaultServer vault,
            VaultServer.BaseInitVariablesBehavior initVariablesBehavior)
        {
            Vault = vault;
            InitVariablesBehavior = initVariablesBehavior;
        }

        /// <summary>
        /// Public setter; subclass constructors set it to the verb they serve, such as "GET", and
        /// it appears in every 404 message below.
        /// </summary>
        public string HttpMethod { get; set; }

        public bool InitGlobalVariables()
        {
            return InitVariablesBehavior.InitGlobalVariables();
        }

        /// <summary>
        /// Unsupported by default: a HEAD request for SOAP action X yields "Server does not support
        /// HEAD request for 'X' SOAP-Action" with status 404.
        /// </summary>
        public virtual void ProcessApplyItem()
        {
            throw new HttpException(404, "Server does not support " + HttpMethod + " request for '" + Vault.SoapAction + "' SOAP-Action");
        }

        public virtual void GetFile()
        {
            throw new HttpException(404, "Server does not support " + HttpMethod + " request for '" + Vault.SoapAction + "' SOAP-Action");
        }

        public virtual void GetReplicatedFile()
        {
            throw new HttpException(404, "Server does not support " + HttpMethod + " request for '" + Vault.SoapAction + "' SOAP-Action");
        }

        public virtual void ProcessBeginTransaction()
        {
            throw new HttpException(404, "Server does not support " + HttpMethod + " request for '" + Vault.SoapAction + "' SOAP-Action");
        }

        public virtual void ProcessCommitTransaction()
        {
            throw new HttpException(404, "Server does not support " + HttpMethod + " request for '" + Vault.SoapAction + "' SOAP-Action");
        }

        public virtual void ProcessRollbackTransaction()
        {
            throw new HttpException(404, "Server does not support " + HttpMethod + " request for '" + Vault.SoapAction + "' SOAP-Action");
        }

        /// <summary>
        /// The XML-based operations take a request document and a response document, but these
        /// defaults throw before touching either.
        /// </summary>
        public virtual void ExecuteReplicationTxn(
            XmlDocument inXml,
            XmlDocument outXml)
        {
            throw new HttpException(404, "Server does not support " + HttpMethod + " request for '" + Vault.SoapAction + "' SOAP-Action");
        }

        public virtual void PostReplicationTxn()
        {
            throw new HttpException(404, "Server does not support " + HttpMethod + " request for '" + Vault.SoapAction + "' SOAP-Action");
        }

        /// <summary>
        /// Same 404 default as the other operations; a controller must override this to accept
        /// uploads.
        /// </summary>
        public virtual void UploadFile()
        {
            throw new HttpException(404, "Server does not support " + HttpMethod + " request for '" + Vault.SoapAction + "' SOAP-Action");
        }

        public virtual void PrepareDeleteFile(
            XmlDocument inXml,
            XmlDocument outXml)
        {
            throw new HttpException(404, "Server does not support " + HttpMethod + " request for '" + Vault.SoapAction + "' SOAP-Action");
        }

        public virtual void ConfirmDeleteFile(
            XmlDocument inXml,
            XmlDocument outXml)
        {
            throw new HttpException(404, "Server does not support " + HttpMethod + " request for '" + Vault.SoapAction + "' SOAP-Action");
        }

        public virtual void RestoreFile(
            XmlDocument inXml,
            XmlDocument outXml)
        {
            throw new HttpException(404, "Server does not support " + HttpMethod + " request for '" + Vault.SoapAction + "' SOAP-Action");
        }

        public virtual void CloneFile(
            XmlDocument inXml, 
            XmlDocument outXml)
        {
            throw new HttpException(404, "Server does not support " + HttpMethod + " request for '" + Vault.SoapAction + "' SOAP-Action");
        }

        public virtual void DeleteClone(
            XmlDocument inXml, 
            XmlDocument outXml)
        {
            throw new HttpException(404, "Server does not support " + HttpMethod + " request for '" + Vault.SoapAction + "' SOAP-Action");
        }

        public virtual void RenameFile(
            XmlDocument inXml, 
            XmlDocument outXml)
        {
            throw new HttpException(404, "Server does not support " + HttpMethod + " request for '" + Vault.SoapAction + "' SOAP-Action");
        }

        public virtual void ConfirmAddFile(
            XmlDocument inXml, 
            XmlDocument outXml)
        {
            throw new HttpException(404, "Server does not support " + HttpMethod + " request for '" + Vault.SoapAction + "' SOAP-Action");
        }
    }
}
