using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel;
using System.ServiceProcess;

namespace Aras.Server.Agent.Service
{
    /// <summary>
    /// Windows service that hosts the agent endpoint over WCF and starts every background job when
    /// the service starts.
    /// </summary>
    public class HostingService : ServiceBase
    {
        #region Fields
        private ServiceHost serviceHost;
        private InternalAgent _agent;
        private System.ComponentModel.IContainer components;
        #endregion

        /// <summary>
        /// Set by the constructor so the console test loop can tell whether a service instance
        /// still exists.
        /// </summary>
        public static HostingService Instance { get; set; }

        #region Initialization

        public HostingService()
        {
            Instance = this;
            InitializeComponent();
        }
        #endregion

        #region Service event handlers
        protected override void OnStart(string[] args)
        {
            try
            {
                Trace.TraceInformation("Start arguments: {0}", string.Join(",", Environment.GetCommandLineArgs()));
                Trace.TraceInformation("Temporary start arguments: {0}", string.Join(",", args));
                // OnStart can run again on the same instance, so any earlier host is closed before
                // a new one is opened.
                if (serviceHost != null)
                {
                    serviceHost.Close();
                }

                // create the ServiceHost for the agent implementation type
                serviceHost = new ServiceHost(typeof(InternalAgent));

                // start the WCF agent service
                serviceHost.Open();

                // This instance is separate from the ones WCF creates for calls on the endpoint,
                // and OnStop and Dispose work through it.
                _agent = new InternalAgent();
                // Every value of the Task enum is started with a null argument, so a new enum
                // member gets started here too.
                foreach (Task task in Enum.GetValues(typeof(Task)))
                {
                    _agent.Start(task, null);
                }
            }
            catch (Exception ex)
            {
                // The error is written to the trace before the service is stopped and the
                // exception rethrown, so the cause is logged even when start fails.
                Trace.TraceError("Exception occured: {0}\n{1}\n{2}", ex.GetType().Name, ex.Message, ex.StackTrace);
                ExitCode = 13816;
                Stop();
                throw;
            }
        }

        /// <summary>
        /// Only tasks that implement IDisposableTask are stopped here; other tasks get no stop
        /// call.
        /// </summary>
        protected override void OnStop()
        {
            if (_agent != null)
            {
                foreach (Task task in Enum.GetValues(typeof(Task)))
                {
                    var disposableTask = _agent.GetTaskImplementation(task) as IDisposableTask;
                    if (disposableTask != null)
                    {
                        disposableTask.Stop();
                    }
                }
            }
            // The field is cleared so a later OnStart opens a fresh host.
            if (serviceHost != null)
            {
                serviceHost.Close();
                serviceHost = null;
            }
        }

        internal void TestStart()
        {
            // Runs the same start path as the service control manager, with an empty argument
            // list.
            OnStart(new string[0]);
        }

        internal void TestStop()
        {
            OnStop();
        }
        #endregion

        #region IDisposable implementation
        /// <summary>
        /// The host is closed in OnStop, not here; only the agent and components are disposed.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "serviceHost")]
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                    components = null;
                }
                if (_agent != null)
                {
                    _agent.Dispose();
                    _agent = null;
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Service Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "Aras Innovator Agent";
        }

        #endregion
    }
}
