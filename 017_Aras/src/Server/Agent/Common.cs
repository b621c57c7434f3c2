/*
 * Declares the WCF contract the agent exposes to the server and to clients, and the per-task
 * interface through which each task implementation carries out those operations.
 */
using System.ServiceModel;
using Aras.Server.Agent.Configuration;
using Aras.ConversionFramework.Messages;

namespace Aras.Server.Agent
{
    /// <summary>
    /// These known types let a derived OnCreateConversionTaskMessage be sent where the contract
    /// declares MessageBase.
    /// </summary>
    [ServiceKnownType(typeof(MessageBase))]
    [ServiceKnownType(typeof(OnCreateConversionTaskMessage))]
    [ServiceContract]
    public interface IInternalAgent
    {
        #region -- Operation contracts (Shared interface for internal agent and external clients) --

        [OperationContract]
        string CheckVersion(string serverVersion);
        [OperationContract]
        string Status(Task task);
        [OperationContract]
        bool Start(Task task, byte[] arg);
        [OperationContract]
        bool Restart(Task task);
        [OperationContract]
        bool Pause(Task task);
        [OperationContract]
        bool Quit();
        [OperationContract]
        bool Notification(MessageBase message);
        #endregion
    }

    public interface ITask
    {
        bool Start(byte[] configData);
        bool Pause();
        bool Restart();
        string Status { get; }
        /// <summary>
        /// Gives the task status as XML; Replication builds it from its thread list.
        /// </summary>
        System.Xml.Linq.XElement StatusInternal { get; }
        bool Notification(MessageBase message);
    }
}
