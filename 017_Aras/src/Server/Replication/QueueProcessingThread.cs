/*
 * Starts one foreground thread per rnode element of the replication configuration whose login
 * succeeds, and each thread periodically asks the server to process its replication queue.
 * QueueProcessingMain runs once per process through IsInitialized under LockObj. It loads
 * parameters.ConfigXml and quits unless the root status is "enabled". For each rnode it then logs
 * in with an OAuth impersonation token and starts ThreadMain with a ThreadData. ThreadMain loops
 * forever, calling SendQueueProcessingRequest, which builds an Item from rnode attributes and
 * sends it through ApplyAml as the ProcessReplicationQueue action. Failures are appended to
 * error.replication log files under the assembly directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Xml;

using Aras.ConversionFramework.Settings;
using Aras.IOM;
using Aras.OAuth.Configuration;
using Aras.OAuth.TokenClient;
using Aras.Server.Agent.Configuration;
using Aras.Server.Agent.Service;
using Aras.Server.Core;
using Microsoft.VisualBasic.CompilerServices;

namespace Aras.Server.Replication
{
	/// <summary>
	/// Holds everything one replication thread needs. Instances with a null node, thread and
	/// connection serve only to give WriteReplicationErrorToLogFile a root path, and such errors go
	/// to error.replication.log.
	/// </summary>
	public class ThreadData
	{
		internal readonly string RootPath;
		internal readonly XmlNode Rnode;
		internal readonly ReplicationParameters Parameters;
		internal readonly Thread Thread;
		internal readonly HttpServerConnection Connection;

		internal ThreadData(string aPath, XmlNode aRnode, ReplicationParameters parameters, Thread thread, HttpServerConnection connection)
		{
			RootPath = aPath;
			Rnode = aRnode;
			Parameters = parameters;
			Thread = thread;
			Connection = connection;
		}
	}

	public sealed class QueueProcessingThread
	{
		private static readonly object LockObj = new object();

		private QueueProcessingThread()
		{
		}

	    private const int DefaultInterval = 60;
		private const string DefaultUser = "vadmin";
		private const string DefaultParole = "vadmin";

		/// <summary>
		/// Cleared and refilled by QueueProcessingMain, and exposed read-only through ThreadList.
		/// </summary>
		private static IList<ThreadData> threadList = new List<ThreadData>();
		internal static IEnumerable<ThreadData> ThreadList { get { return threadList; } }

		[SuppressMessage("Aras.Rules", "ArasRule2:DoNotCreateXmlDocument")]
		private static XmlDocument CreateNewXMLDocument()
		{
			// A null XmlResolver keeps the loaded configuration from resolving external resources.
			return new XmlDocument
			{
				XmlResolver = null
			};
		}

		/// <summary>
		/// Set before the configuration is even loaded, so a failed or disabled configuration still
		/// blocks later calls unless something resets this flag.
		/// </summary>
		public static bool IsInitialized { get; set; }

		[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Aras.Server.Replication.QueueProcessingThread.WriteToEventLog(System.String,System.Diagnostics.EventLogEntryType)")]
		[SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "OAuth")]
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		internal static void QueueProcessingMain(ReplicationParameters parameters)
		{
			lock (LockObj)
			{
				if (IsInitialized)
				{
					return;
				}

				IsInitialized = true;
			}

			var path = MapPath(".");

			// RootPath must end with a separator because the log path is built by plain string
			// formatting.
			if (!path.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.OrdinalIgnoreCase)) path += Path.DirectorySeparatorChar;

			XmlDocument rootDoc = CreateNewXMLDocument();

			try
			{
				using (var sr = new StringReader(parameters.ConfigXml))
				{
					rootDoc.Load(sr);
				}
			}
			catch (Exception ex)
			{
				WriteReplicationErrorToLogFile(string.Format(CultureInfo.InvariantCulture, "Failed to load 'replication.config': {0}", ex.Message), new ThreadData(path, null, parameters, null, null));
				return;
			}

			var enable = rootDoc.DocumentElement.GetAttribute("status");
			// The comparison ignores case, so "Enabled" also passes, while a missing or different
			// status starts no threads.
			if (string.IsNullOrEmpty(enable) || string.Compare(enable, "enabled", StringComparison.OrdinalIgnoreCase) != 0) return;

			// Server discovery runs at most once, on the first connection, and its result is
			// shared by every rnode; with no rnode it is never queried.
			var lazyServerDiscoveryInfo = new Lazy<ServerDiscoveryInfo>(() => new ServerDiscoveryInfoProvider(parameters.RequestUri.AbsoluteUri).Get(), LazyThreadSafetyMode.None);

			var clientConfig = new ConfigurationReader().GetClientConfiguration();
			threadList.Clear();
			foreach (XmlNode rNode in rootDoc.SelectNodes("//rnode"))
			{
				// Foreground threads keep the process alive while replication loops run.
				Thread thr = new Thread(ThreadMain) { IsBackground = false };
				var threadName = "Vault Replication";
				var db = ((XmlElement)rNode).GetAttribute("db");
				if (db != null)
				{
					threadName += " - " + db;
				}
				thr.Name = threadName;

				HttpServerConnection connection;
				ThreadData data;

				// A failed login is written to both the log file and the event log, and that rnode
				// gets no thread.
				try
				{
					connection = CreateHttpServerConnection(rNode, parameters, clientConfig, lazyServerDiscoveryInfo);
					var res = connection.Login();
					if (res.isError())
						throw new InvalidOperationException(res.getErrorString());
				}
				catch (Exception ex)
				{
					WriteReplicationErrorToLogFile(ex.ToString(), new ThreadData(path, null, parameters, null, null));
					WriteToEventLog(string.Format(CultureInfo.InvariantCulture, "Failed to create OAuth connection to Innovator Server.{0}{0}{1}", Environment.NewLine, ex.ToString()), System.Diagnostics.EventLogEntryType.Warning);
					continue;
				}
				
				data = new ThreadData(path, rNode, parameters, thr, connection);

				threadList.Add(data);

				// The data is listed before the thread starts, so ThreadList already includes it
				// while the thread runs.
				thr.Start(data);
			}
		}

		internal static string MapPath(string path)
		{
			// Resolves against the directory of the executing assembly, not the current working
			// directory.
			return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), path);
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private static void ThreadMain(object aData)
		{
			var data = (ThreadData)aData;

			// Interval is in seconds and is the absolute value of the attribute, so "-30" gives
			// 30, while an unparsable value keeps 60.
			int interval = DefaultInterval;
			var xmlIntervalAttr = data.Rnode.Attributes["interval"];

			if (xmlIntervalAttr != null)
			{
				try
				{
					interval = Math.Abs(int.Parse(xmlIntervalAttr.Value, NumberStyles.Integer, CultureInfo.InvariantCulture));
				}
				catch { }
			}

			// Starting from the default DateTime makes the first elapsed-time check pass, so the
			// first request is sent immediately.
			DateTime lastTime = new DateTime();
			while (true ) {
				DateTime currentTime = DateTime.Now;
				TimeSpan ts = currentTime - lastTime;

				if (ts.TotalSeconds > interval) {
					lastTime = currentTime;
					try {
						// An rnode without "db" raises an error that is logged on every interval.
						if (data.Rnode.Attributes["db"] == null)
							ThrowReplicationException("QueueProcessingThread: Wrong format of replication.config file - attribute 'db' is missing in the node " + data.Rnode.OuterXml);

						SendQueueProcessingRequest(data);
					}
					catch (Exception ex) {
						WriteReplicationErrorToLogFile(ex.Message, data);
					}
				}

				//compute how much to wait till the time move
				ts = lastTime - DateTime.Now;
				// Sleeps for the rest of the interval, rounded to whole seconds. With interval 60
				// and a request that took 5 s, the result is -5 + 60 = 55 s; if the request
				// outlasted the interval, the loop repeats without sleeping.
				int nTimeMove = Conversions.ToInteger(ts.TotalSeconds) + interval;
				if (nTimeMove > 0 )
					Thread.Sleep(nTimeMove * 1000);
			}
		}

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static void SendQueueProcessingRequest(ThreadData data)
		{
			// max_batch must parse to a positive integer, so "0" or "abc" falls back to
			// parameters.MaxBatchSize.
			var maxBatch = ((XmlElement)data.Rnode).GetAttribute("max_batch");
			int n = data.Parameters.MaxBatchSize;
			if (!string.IsNullOrEmpty(maxBatch))
			{
				try
				{
					n = int.Parse(maxBatch, NumberStyles.Integer, CultureInfo.InvariantCulture);
					if (n <= 0)
					{
						n = data.Parameters.MaxBatchSize;
					}
				}
				catch { }
			}

			maxBatch = "max_batch='" + n.ToString(CultureInfo.InvariantCulture) + "'";

			// max_pending is passed through as text without validation, and when empty its slot in
			// the Item stays blank.
			var maxPending = ((XmlElement)data.Rnode).GetAttribute("max_pending");
			if (!string.IsNullOrEmpty(maxPending))
			{
				maxPending = "max_pending='" + maxPending + "'";
			}

			var vaultTimeout = ((XmlElement)data.Rnode).GetAttribute("vault_timeout");
			int timeout = data.Parameters.DefaultVaultTimeout;
			if (!string.IsNullOrEmpty(vaultTimeout))
			{
				try
				{
					timeout = int.Parse(vaultTimeout, NumberStyles.Integer, CultureInfo.InvariantCulture);
					if (timeout <= 0)
					{
						timeout = data.Parameters.DefaultVaultTimeout;
					}
				}
				catch { }
			}

			vaultTimeout = "vault_timeout='" + timeout.ToString(CultureInfo.InvariantCulture) + "'";

			// For example, batch 100, no max_pending and timeout 30 give "<Item max_batch='100'
			// vault_timeout='30'/>".
			var aml = string.Format(CultureInfo.InvariantCulture, "<Item {0} {1} {2}/>", maxBatch, maxPending, vaultTimeout);

			ApplyAml(data.Connection, aml);
		}

		/// <summary>
		/// Runs the action with a result document preloaded with "&lt;Empty /&gt;", then wraps the
		/// result in an Item to detect a server error, which becomes an exception for ThreadMain to
		/// log.
		/// </summary>
		private static void ApplyAml(HttpServerConnection connection, string aml)
		{
			var xmlDocument = InternalUtils.CreateXmlDocument();
			var resultXmlDocument = InternalUtils.CreateXmlDocument();
			InternalUtils.LoadXmlFromString(xmlDocument, aml);
			InternalUtils.LoadXmlFromString(resultXmlDocument, "<Empty />");

			((ServerConnectionBase)connection).CallAction("ProcessReplicationQueue", xmlDocument, resultXmlDocument);

			var result = new Item(connection, string.Empty) { dom = resultXmlDocument };
			if (result.isError())
				ThrowReplicationException(result.getErrorString());
		}

		private static HttpServerConnection CreateHttpServerConnection(XmlNode aRnode, ReplicationParameters parameters, ClientConfiguration clientConfig, Lazy<ServerDiscoveryInfo> serverDiscoveryInfo)
		{
			// A missing "user" attribute falls back to DefaultUser; a missing "db" throws here,
			// which the caller logs before skipping the rnode.
			var userAttr = aRnode.Attributes["user"];
			var user = userAttr == null ? DefaultUser : userAttr.Value;

			var database = aRnode.Attributes["db"].Value;

			var innovatorServerUrl = BuildRequestUrl(parameters.RequestUri);
			var tokenEndpoint = serverDiscoveryInfo.Value.TokenEndpoint;
			var protocolType = serverDiscoveryInfo.Value.ProtocolType;

			var authenticator = new BearerTokenAuthenticator(
				TokenProviderFactory.CreateImpersonateTokenProvider(tokenEndpoint, user, database, clientConfig)
				, protocolType);

			// The connection is set to log in again on its own when its session times out, since
			// it is reused for the thread's whole life.
			return new HttpServerConnection(innovatorServerUrl.AbsoluteUri, database, authenticator)
			{
				AutoReloginOnSessionTimeout = true
			};
		}

		[SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes")]
		private static void ThrowReplicationException(string msg)
		{
			throw new Exception(msg);
		}

		/// <summary>
		/// A URI ending in InnovatorServer.aspx is kept as is. Another page such as
		/// .../Server/Other.aspx becomes .../Server/InnovatorServer.aspx, and a folder URI gets
		/// "/InnovatorServer.aspx" appended.
		/// </summary>
		private static Uri BuildRequestUrl(Uri originalUrl)
		{
			if (originalUrl.AbsoluteUri.EndsWith("innovatorserver.aspx", StringComparison.OrdinalIgnoreCase))
			{
				return originalUrl;
			}
			string url;
			if (originalUrl.AbsoluteUri.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase))
			{
				int slashPos = originalUrl.AbsoluteUri.LastIndexOf("/", StringComparison.OrdinalIgnoreCase);
				url = originalUrl.AbsoluteUri.Substring(0, slashPos + 1) + "InnovatorServer.aspx";
			}
			else
			{
				if (!originalUrl.AbsoluteUri.EndsWith("/", StringComparison.OrdinalIgnoreCase))
				{
					url = originalUrl.AbsoluteUri + "/";
				}
				else
				{
					url = originalUrl.AbsoluteUri;
				}
				url += "InnovatorServer.aspx";
			}
			return new Uri(url);
		}


		/// <summary>
		/// Serializes log writes from every replication thread so appends to the same file do not
		/// interleave.
		/// </summary>
		private static readonly object LogLock = new object();

		internal static void WriteReplicationErrorToLogFile(string err, ThreadData data)
		{
			lock (LogLock)
			{
				// Errors tied to an rnode go to error.replication.<db>.log, and general ones to
				// error.replication.log.
				var extension = data.Rnode == null ? ".log" : "." + data.Rnode.Attributes["db"].Value + ".log";

				string logPath = String.Format(CultureInfo.InvariantCulture, "{0}{1}{2}{1}", data.RootPath, Path.DirectorySeparatorChar, "Log");
				string logFileName = logPath + "error.replication" + extension;
				if (!Directory.Exists(logPath))
				{
					Directory.CreateDirectory(logPath);
				}

				DateTime now = DateTime.Now;
				// The timestamp uses current-culture short date and time formats.
				string message = String.Format(CultureInfo.InvariantCulture, "[{0} {1}] : {2}", now.ToShortDateString(), now.ToShortTimeString(), err);
				using (StreamWriter sw = new StreamWriter(logFileName, true))
				{
					sw.WriteLine(message);
				}
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private static void WriteToEventLog(string message, System.Diagnostics.EventLogEntryType type)
		{
			// Failures writing to the event log are swallowed so they cannot interrupt the caller.
			try
			{
				System.Diagnostics.EventLog.WriteEntry("Aras Innovator Agent", message, type);
			}
			catch (Exception) { }
		}
	}
}
