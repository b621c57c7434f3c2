/*
 * Gives each agent task shared plumbing for its persisted start data. Bytes passed to Start are
 * saved to a "<Task>.data" file beside the entry assembly and loaded back when a later Start
 * passes none. Loading also arms a file watcher on the matching lowercase ".config" file, and
 * changes to it call the overridable Restart. Subclasses supply their status element and use
 * locker to serialize their own starts.
 */
using System;
using System.Configuration;
using System.IO;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;
using System.Xml.Linq;
using System.Reflection;
using Aras.Server.Agent.Configuration;
using Aras.Server.Core;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Aras.Server.Agent.Service
{
	abstract class TaskBase : IDisposableTask
	{
		public abstract XElement StatusInternal { get; }
        public Task Task { get; set; }

		protected object locker = new object();
	    private FileSystemWatcher configWatcher;

	    protected TaskBase(Task task)
		{
			Task = task;
		}

		string GetConfigFileName()
		{
			// For Task.Conversion this gives "Conversion.data" in the entry assembly's directory.
			return Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), string.Format(CultureInfo.InvariantCulture, "{0}.data", Task));
		}

		[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
		protected virtual byte[] LoadConfig()
		{
			var filename = GetConfigFileName();

			// The watcher is made once per instance; for "Conversion.data" its filter is
			// "conversion.config". Stop disposes it, so a later load arms a fresh one.
			if (configWatcher == null)
			{
				configWatcher = new FileSystemWatcher {
					Path = Path.GetDirectoryName(filename),
					Filter = Path.ChangeExtension(Path.GetFileName(filename), ".config").ToLowerInvariant(),
					NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime
				};
				configWatcher.Changed += configWatcher_Changed;
				configWatcher.EnableRaisingEvents = true;
			}

			byte[] configData;
			if (File.Exists(filename))
			{
				using (var fileStream = new FileStream(filename, FileMode.Open))
				{
					configData = new byte[fileStream.Length];
					fileStream.Read(configData, 0, configData.Length);
					return configData;
				}
			}
			else
			{
				return null;
			}
		}

		void configWatcher_Changed(object sender, FileSystemEventArgs e)
		{
			// Restart runs a second after the change event, on the watcher's thread rather than
			// the caller's.
			Thread.Sleep(1000);
            Restart();
		}

	    public virtual bool Restart()
	    {
	        // The base task has nothing to restart and reports false.
	        return false;
	    }

	    protected bool Prepare(ref byte[] configData)
		{
			// Null input means reuse the saved data, while non-null input replaces the saved file
			// so later starts without data use it. True means configData now holds bytes.
			if (configData == null)
			{
				configData = LoadConfig();
			}
			else
			{
				SaveConfig(configData);
			}

			return !(configData == null);
		}

		void SaveConfig(byte[] configData)
		{
			var filename = GetConfigFileName();

			// The old file is deleted first because FileMode.CreateNew throws when the file
			// exists.
			if (File.Exists(filename))
			{
				File.Delete(filename);
			}

			using (var fileStream = new FileStream(filename, FileMode.CreateNew))
			{
				fileStream.Write(configData, 0, configData.Length);
			}
		}

		public string Status
		{
			get { return StatusInternal.ToString(); }
		}

		public static Uri GetInnovatorServerUri()
		{
			var uri = ConfigurationManager.AppSettings["InnovatorServer"];
			// A missing setting gives null; a malformed value makes the Uri constructor throw.
			if (uri == null) return null;

			return new Uri(uri);
		}

        public static string GetConfigLocation()
        {
            return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        }

        public virtual void Stop()
        {
            if (configWatcher != null)
            {
                configWatcher.Dispose();
                configWatcher = null;
            }
        }
    }
}
