/*
 * Lists the operations a vault HTTP method controller must provide: setup, file download, upload,
 * transactions, replication and file management. Operations with an inXml and outXml pair take
 * request and response XmlDocument objects from the caller. The others take no arguments.
 */
namespace Aras.Server.Vault.HttpMethodController
{
    using System.Xml;

    internal interface IHttpMethodController
    {
        string HttpMethod { get; set; }
        
        /// <summary>
        /// Returns a success flag rather than throwing, so callers can check the result before
        /// calling the processing methods.
        /// </summary>
        bool InitGlobalVariables();

        void ProcessApplyItem();
        
        void GetFile();
        
        void GetReplicatedFile();
        
        void ProcessBeginTransaction();
        
        void ProcessCommitTransaction();
        
        void ProcessRollbackTransaction();
        
        void ExecuteReplicationTxn(XmlDocument inXml, XmlDocument outXml);

        void PostReplicationTxn();

        void UploadFile();

        void PrepareDeleteFile(XmlDocument inXml, XmlDocument outXml);

        void ConfirmDeleteFile(XmlDocument inXml, XmlDocument outXml);

        void RestoreFile(XmlDocument inXml, XmlDocument outXml);

        void CloneFile(XmlDocument inXml, XmlDocument outXml);

        void DeleteClone(XmlDocument inXml, XmlDocument outXml);

        void RenameFile(XmlDocument inXml, XmlDocument outXml);

        void ConfirmAddFile(XmlDocument inXml, XmlDocument outXml);
    }
}
