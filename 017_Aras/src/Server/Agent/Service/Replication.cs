/*
 * Runs the replication task for the agent by driving the static state of QueueProcessingThread.
 * Start launches queue processing with parameters taken either from the caller's serialized data
 * or from replication.config. Restart tears down the running threads and starts again, and
 * StatusInternal reports each thread's name and state. The shared lock keeps two concurrent Start
 * calls from both passing the empty thread list check.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml.Linq;
using Aras.Server.Agent.Configuration;
using Aras.Server.Replication;
using Aras.ConversionFramework.Messages;

namespace Aras.Server.Agent.Service
{
    internal class Replication : TaskBase, ITask
    {
        internal Replication() : base(Task.Replication) { }

        public bool Start(byte[] configData)
        {
            lock (locker)
            {
                // A non-empty thread list means processing is already running, so a second start
                // is refused.
                if (QueueProcessingThread.ThreadList.Any()) return false;

                // Prepare reports whether configData is to be used; when it is not, the
                // configuration comes from the server's replication.config.
                bool isUsingArg = Prepare(ref configData);

				ReplicationParameters config = null;
                if (!isUsingArg)
                {
                    config = LoadInnovatorConfig();
                    if (config == null) return false;
                }
                else
                {
                    config = (ReplicationParameters)SerializationUtils.Deserialize(serializer, configData);
                }
                QueueProcessingThread.QueueProcessingMain(config);
                return true;
            }
        }

        public bool Pause()
        {
            return false;
        }

        public override bool Restart()
        {
            foreach (var thread in QueueProcessingThread.ThreadList)
            {
                thread.Connection.Logout();
                thread.Thread.Abort();
            }
            ((System.Collections.Generic.IList<ThreadData>)QueueProcessingThread.ThreadList).Clear();
            QueueProcessingThread.IsInitialized = false;
            // Restart returns true even when Start refuses or finds no configuration.
            Start(null);
            return true;
        }

        public override XElement StatusInternal
        {
            get
            {
                return new XElement("ReplicationStatus",
                        QueueProcessingThread.ThreadList
                            .Select(thread => new XElement("thread",
                                    new XAttribute("name", thread.Thread.Name),
                                    new XAttribute("state", thread.Thread.ThreadState))));
			}
        }

        private static ReplicationParameters LoadInnovatorConfig()
        {
            Uri uri = GetInnovatorServerUri();
            string file = Path.Combine(GetConfigLocation(), "replication.config");
            // Returns null when either the server URI or the file is missing, which makes Start
            // return false.
            if (uri == null || !File.Exists(file)) return null;
            return ReplicationParameters.Load(null, file, uri);
        }

        public bool Notification(MessageBase message)
        {
            return true;
        }

        private static DataContractSerializer serializer = new DataContractSerializer(typeof(ReplicationParameters));
    }
}
