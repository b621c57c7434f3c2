/*
 * Adapts the conversion processing cycles to the agent's task interface, with every member working
 * on the shared static ConversionProcessingCycleManager.CycleList. Start launches the cycles,
 * either from serialized config data or from conversion.config on disk. Pause and Restart stop or
 * start cycles according to IsStopped, and StatusInternal reports each cycle. Notification runs a
 * matching cycle once when a conversion task is created.
 */
using System;
using System.Linq;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Linq;
using System.Runtime.Serialization;
using System.IO;
using Aras.Server.Configuration;
using Aras.Server.Agent.Configuration;
using Aras.Server.Conversion;
using Aras.ConversionFramework.Messages;
using Aras.ConversionFramework.Processing;
using Aras.IOM;

namespace Aras.Server.Agent.Service
{
	class Conversion : TaskBase, ITask
	{
		internal Conversion()
			: base(Task.Conversion)
		{
		}

		public override XElement StatusInternal
		{
			get
			{
			    // Emits one "cycle" element per cycle, and its "state" attribute holds IsStopped,
			    // so "True" means the cycle is stopped.
			    return new XElement("ConversionStatus",
			                        ConversionProcessingCycleManager.CycleList.Select(
			                            cycle => new XElement("cycle",
			                                                  new XAttribute("db_name",
			                                                                 cycle.ServerConnection.GetDatabaseName()),
			                                                  new XAttribute("state", cycle.IsStopped))));
			}
		}

		public bool Start(byte[] configData)
		{
			lock (locker)
			{
				// Any existing cycle means cycles were already started, so a second Start returns
				// false instead of starting another set.
				if (ConversionProcessingCycleManager.CycleList.Any()) return false;

				Tuple<Uri, InnovatorConversionConfiguration> unpacked;
				// When Prepare returns false, the URI and configuration are built locally.
				// Otherwise configData, as Prepare left it, is deserialized into the same tuple
				// type the serializer was built for.
				if (!Prepare(ref configData))
				{
					var configuration = GetConfiguration();
					// A missing conversion.config yields null, so Start reports failure and no
					// cycle is started.
					if (configuration == null) return false;

					unpacked = new Tuple<Uri, InnovatorConversionConfiguration>(GetInnovatorServerUri(), configuration);
				}
				else
				{
					unpacked = (Tuple<Uri, InnovatorConversionConfiguration>) SerializationUtils.Deserialize(serializer, configData);
				}

				ConversionProcessingCycleManager.StartProcessingCycles(unpacked.Item1, unpacked.Item2, 0);
				return true;
			}
		}

		public bool Pause()
		{
			var anyPaused = false;
			// Only running cycles are stopped, and the result is true only if at least one was
			// running.
			foreach (var item in ConversionProcessingCycleManager.CycleList.Where(item => !item.IsStopped))
			{
				anyPaused = true;
				item.Stop();
			}
			return anyPaused;
		}

	    public override bool Restart()
	    {
	        bool anyRestarted = false;
	        foreach (ConversionTaskProcessingCycle item in ConversionProcessingCycleManager.CycleList.Where(item => item.IsStopped))
	        {
	            anyRestarted = true;
	            item.Start();
	        }
	        return anyRestarted;
	    }

	    /// <summary>
	    /// Opens conversion.config from the config location as a mapped exe configuration and loads
	    /// its "Innovator" section.
	    /// </summary>
	    public static InnovatorConversionConfiguration GetConfiguration()
		{
			var xmlPath = Path.Combine(GetConfigLocation(), "conversion.config");
			if (!File.Exists(xmlPath)) return null;

			var map = new ExeConfigurationFileMap {ExeConfigFilename = xmlPath};
			var config = ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
			var section = config.GetSection("Innovator");
		    
			return InnovatorConfigurationSection.LoadConversionConfiguration(section);
		}

		#region Private

		static DataContractSerializer serializer = new DataContractSerializer(typeof(Tuple<Uri, InnovatorConversionConfiguration>));
		
		
		#endregion Private

		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public bool Notification(MessageBase message)
		{
			var taskMessage = message as OnCreateConversionTaskMessage;
			if (taskMessage != null)
			{
				if (!ConversionProcessingCycleManager.CycleList.Any())
				{
					return false;
				}

				// Takes the first cycle whose rule matches or that has no rule name, so list order
				// decides: for message rule "A" and cycles [B, "", A], the unnamed cycle runs.
				var cycle = ConversionProcessingCycleManager.CycleList.FirstOrDefault(x => x.ProcessingCycleConfig.ConversionRuleName == taskMessage.ConversionRuleName || string.IsNullOrEmpty(x.ProcessingCycleConfig.ConversionRuleName));
				if (cycle == null)
				{
					return false;
				}
				cycle.RunOnce();
				return true;
			}
			// Messages of any other type are ignored and reported as not handled.
			return false;
		}
	}
}
