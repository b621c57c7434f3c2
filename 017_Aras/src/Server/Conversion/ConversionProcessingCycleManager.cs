/*
 * Keeps the process-wide list of conversion processing cycles and builds it once. For every
 * configured cycle it logs in to the server under that cycle's user and database with an
 * impersonation bearer token, then creates and starts a cycle on that connection. Cycles whose
 * login fails are logged and left out, so the list can hold fewer cycles than configured. Other
 * classes read the list through CycleList to stop, restart, report on or trigger cycles.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IdentityModel.Selectors;
using System.ServiceModel;
using Aras.Server.Configuration;
using Aras.Server.Agent.Configuration;
using Aras.Server.Core;
using System.Threading;
using Aras.IOM;
using Aras.ConversionFramework.Settings;
using Aras.ConversionFramework.Processing;
using Aras.ConversionFramework.Messages;
using Aras.OAuth.TokenClient;
using Aras.OAuth.Configuration;
using Aras.OAuth.Model;
using Aras.Server.Agent.Service;

namespace Aras.Server.Conversion
{
	internal static class ConversionProcessingCycleManager
	{
		internal static IEnumerable<ConversionTaskProcessingCycle> CycleList
		{
			get { return cycleList; }
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
		[SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "OAuth")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Aras.Server.Conversion.ConversionProcessingCycleManager.WriteToEventLog(System.String,System.Diagnostics.EventLogEntryType)")]
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		internal static void StartProcessingCycles(Uri serverUri, InnovatorConversionConfiguration innovatorConversionSection, int instanceNumber)
		{
			// Returning here leaves _instanceNumber at -1, so a later call with complete arguments
			// can still start.
			if ((innovatorConversionSection == null) || (serverUri == null)) return;

			lock (syncObject)
			{
				// -1 means never started. The first accepted call stores its number, and nothing
				// in this class resets it, so every later call returns here even if all logins
				// failed.
				if (_instanceNumber > -1) return;       // processing cycles are already running
				_instanceNumber = instanceNumber;
			}

			// Token endpoint discovery is deferred until the first cycle needs it and runs at most
			// once. Lazy caches a failure too, so once discovery throws, every remaining cycle
			// fails the same way and is skipped.
			var lazyServerDiscoveryInfo = new Lazy<ServerDiscoveryInfo>(() => new ServerDiscoveryInfoProvider(serverUri.AbsoluteUri).Get(), LazyThreadSafetyMode.None);

			var clientConfig = new ConfigurationReader().GetClientConfiguration();

			// Emptied before refilling from the configuration.
			cycleList.Clear();
			foreach (var config in innovatorConversionSection.Conversion.ProcessingCycles)
			{
				HttpServerConnection connection;
				ConversionTaskProcessingCycle processingCycle;

				try
				{
					var tokenEndpoint = lazyServerDiscoveryInfo.Value.TokenEndpoint;
					var protocolType = lazyServerDiscoveryInfo.Value.ProtocolType;

					var authenticator = new BearerTokenAuthenticator(
						TokenProviderFactory.CreateImpersonateTokenProvider(tokenEndpoint, config.User, config.DB, clientConfig),
						protocolType);

					connection = new HttpServerConnection(serverUri.AbsoluteUri, config.DB, authenticator)
					{
						AutoReloginOnSessionTimeout = true
					};
					// A login that returns an error item is turned into an exception, so it takes
					// the same log-and-skip path as a thrown failure.
					var res = connection.Login();
					if (res.isError())
						throw new InvalidOperationException(res.getErrorString());
				}
				catch (Exception ex)
				{
					Trace.Write(ex.ToString(), "StartConversionCycle");
					WriteToEventLog(string.Format(CultureInfo.InvariantCulture, "Failed to create OAuth connection to Innovator Server.{0}{0}{1}", Environment.NewLine, ex.ToString()), System.Diagnostics.EventLogEntryType.Warning);
					continue;
				}
				
				// A cycle is created only when its connection logged in, and it is added to the
				// list before it is started.
				processingCycle = new ConversionTaskProcessingCycle(connection, innovatorConversionSection.Conversion, config);
				cycleList.Add(processingCycle);
				processingCycle.Start();
			}
		}

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static void WriteToEventLog(string message, System.Diagnostics.EventLogEntryType type)
		{
			try
			{
				// Any failure to write the event entry is dropped, so logging cannot break
				// startup.
				System.Diagnostics.EventLog.WriteEntry("Aras Innovator Agent", message, type);
			}
			catch (Exception) { }
		}

		#region Private

		/// <summary>
		/// Written only by StartProcessingCycles; CycleList exposes it as a read-only enumerable.
		/// </summary>
		private static IList<ConversionTaskProcessingCycle> cycleList = new List<ConversionTaskProcessingCycle>();

		private static object syncObject = new object();
		private static int _instanceNumber = -1;

		#endregion Private
	}
}
