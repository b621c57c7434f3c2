using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IdentityModel.Selectors;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceProcess;
using System.Xml.Linq;
using Aras.Server.Core;
using Aras.ConversionFramework.Messages;
using Aras.Server.Agent.Configuration;
using Aras.Server.Conversion;
using Aras.ConversionFramework.Processing;
using Aras.Server.Replication;
using Aras.Server.Configuration;
using System.Threading;

namespace Aras.Server.Agent.Service
{
	public class CustomUserNameValidator : UserNamePasswordValidator
	{
		public override void Validate(string userName, string password)
		{
			if (userName != "SERVICE_USER_NAME_PLACEHOLDER")
			{
				throw new FaultException("Authentication failed", new FaultCode("AuthenticationFailed"));
			}
		}
	}

	/// <summary>
	/// The architecture of each task (Conversion or Replication) has 2 parts: WCF Service implementation, and Task implementation.
	/// 
	/// The WCF Service implementation provides API for start / stop the task, reconfigure, receive the status, receive notifications.
	/// The API is public. Each method calls task-implementation method.
	/// </summary>
	public class InternalAgent : IInternalAgent, IDisposable
	{
		private const string Version = "1.0";

		private Conversion _conversionTask;
		private Replication _replicationTask;

		public InternalAgent()
		{
            CreateConversion();
			CreateReplication();
		}

		public string CheckVersion(string serverVersion)
		{
			return Version;
		}

		public string Status()
		{
			return new XDocument(new XElement("Statuses",
				GetTaskImplementation(Task.Conversion).StatusInternal,
				GetTaskImplementation(Task.Replication).StatusInternal)).ToString();
		}

		internal ITask GetTaskImplementation(Task task)
		{
			return GetTaskImplementation(task, true);
		}

		internal ITask GetTaskImplementation(Task task, bool canCreate)
		{
			switch (task)
			{
				case Task.Conversion:
					return _conversionTask;
				case Task.Replication:
					return _replicationTask;
				default:
					throw new NotImplementedException();
			}
		}

		#region Conversion

		private void CreateConversion()
		{
			_conversionTask = new Conversion();
			Notify += ConversionNotification;
		}

		private void ConversionNotification(MessageBase message)
		{
			var currentTask = GetTaskImplementation(Task.Conversion);
			if (currentTask != null)
			{
				currentTask.Notification(message);
			}
		}

		#endregion Conversion

		#region Replication

		private void CreateReplication()
		{
			_replicationTask = new Replication();
			Notify += ReplicationNotification;
		}

		private void ReplicationNotification(MessageBase message)
		{
			var currentTask = GetTaskImplementation(Task.Replication);
			if (currentTask != null)
			{
				currentTask.Notification(message);
			}
		}

		#endregion Replication
        
		internal event Action<MessageBase> Notify;

		public string Status(Task task)
		{
			return GetTaskImplementation(task).Status;
		}

		public bool Start(Task task, byte[] arg)
		{
			return GetTaskImplementation(task).Start(arg);
		}

        public bool Restart(Task task)
        {
            return GetTaskImplementation(task).Restart();
        }

		public bool Pause(Task task)
		{
			return GetTaskImplementation(task).Pause();
		}

		public bool Quit()
		{
			// The stop closes the endpoint this call answers on, and the reply is written after this
			// method returns: the stop is queued and waits a second, so the call answers first.
			ThreadPool.QueueUserWorkItem(state =>
			{
				Thread.Sleep(1000);
				HostingService.Instance.Stop();
				HostingService.Instance = null;
			});
			return true;
		}

		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public bool Notification(MessageBase message)
		{
			var notificationThread = new Thread(NotificationAsync);
			notificationThread.Start(message);
			return true;
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private void NotificationAsync(object message)
		{
			try
			{
				if (Notify != null)
				{
					Notify((MessageBase)message);
				}
			}
			catch (Exception ex)
			{
				Trace.TraceError(ex.ToString());
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			Notify -= ReplicationNotification;
			Notify -= ConversionNotification;
			if (disposing)
			{
				_conversionTask = null; _replicationTask = null;
			}
		}
	}
	
}
