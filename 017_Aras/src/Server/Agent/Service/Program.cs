/*
 * Chooses how the agent runs from the command line. With -testlog it writes a test entry to the
 * conversion trace log and to the replication error log, then exits. With -teststart it runs the
 * hosting service in the console until a key is read. With neither, the process runs as a Windows
 * service.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.ServiceProcess;
using System.Xml.Schema;
using Aras.Server.Agent.Configuration;
using System.ServiceModel;
using Aras.Server.Replication;
using Task = Aras.Server.Agent.Task;

namespace Aras.Server.Agent.Service
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.Console.WriteLine(System.String)")]
        static void Main()
        {
            if (Array.IndexOf(Environment.GetCommandLineArgs(), "-testlog") > -1)
            {
                Trace.WriteLine("Test conversion log", "TestConversionLog");
                QueueProcessingThread.WriteReplicationErrorToLogFile("Test replication log", new ThreadData(QueueProcessingThread.MapPath("."), null, null, null, null));
                return;
            }
            if (Array.IndexOf(Environment.GetCommandLineArgs(), "-teststart") > -1)
            {
                using (var test = new HostingService())
                {
                    test.TestStart();
                    try
                    {
                        Console.WriteLine("Press any key to exit...");
                        // Console.Read returns -1 only when input has ended; in that case the loop
                        // sleeps while Instance is still set instead of exiting at once.
                        while (Console.Read() == -1 && HostingService.Instance != null)
                        {
                            Thread.Sleep(1000);
                        }
                    }
                    finally
                    {
                        // This runs in finally so the tasks and host are stopped even if waiting
                        // throws.
                        test.TestStop();
                    }
                }
                return;
            }
            ServiceBase[] ServicesToRun = new ServiceBase[] { new HostingService() };
            ServiceBase.Run(ServicesToRun);
        }
    }
}
