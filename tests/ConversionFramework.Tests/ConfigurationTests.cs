/*
 * Writes temporary configuration files and reads them through the agent's own loaders. Each
 * cycle's values, the defaults for omitted attributes and the refusal of values below a limit are
 * checked. The parsed conversion configuration must also survive a DataContract round trip in the
 * tuple shape the agent's endpoint carries. A replication file is read through
 * ReplicationParameters.Load, which should keep its password and supply its defaults.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Aras.Server.Agent;
using Aras.Server.Agent.Configuration;
using Aras.Server.Configuration;
using Xunit;

namespace ConversionFramework.Tests
{
	/// <summary>The agent's conversion.config (016), read as the agent reads it.</summary>
	public class ConfigurationTests
	{
		/// <summary>
		/// Wraps the cycle elements in a full configuration whose configSections entry names
		/// InnovatorConfigurationSection by its assembly-qualified name, so ConfigurationManager
		/// can resolve the section type from this test assembly's references.
		/// </summary>
		private static InnovatorConversionConfiguration Load(string cycles)
		{
			// A GUID in the name keeps files of concurrent tests apart.
			var file = Path.Combine(Path.GetTempPath(), "cf-conversion-" + Guid.NewGuid().ToString("N") + ".config");
			File.WriteAllText(file, "<?xml version=\"1.0\"?><configuration><configSections><section name=\"Innovator\" type=\""
				+ typeof(InnovatorConfigurationSection).AssemblyQualifiedName + "\"/></configSections>"
				+ "<Innovator><Conversion><ProcessingCycles>" + cycles + "</ProcessingCycles></Conversion></Innovator></configuration>");
			// The finally deletes the file even when loading throws, as it must for the limit
			// tests.
			try
			{
				var config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = file }, ConfigurationUserLevel.None);
				// The section is turned into the configuration object here, before the finally
				// removes the file it came from.
				return InnovatorConfigurationSection.LoadConversionConfiguration(config.GetSection("Innovator"));
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void ConversionConfigGivesEachCycleWithDefaultsAndSurvivesTheAgentsSerialization()
		{
			// The second cycle gives only DB and ConversionRuleName, so its User, Password,
			// Interval and MaxBatch must come from the defaults asserted below: vadmin, vadmin,
			// 3000 and 1.
			var configuration = Load("<cycle DB=\"InnovatorSolutions\" User=\"admin\" Password=\"innovator\" Interval=\"5000\" MaxBatch=\"3\" ConversionRuleName=\"r1\"/>"
				+ "<cycle DB=\"Other\" ConversionRuleName=\"r2\"/>");

			var cycles = configuration.Conversion.ProcessingCycles.ToList();
			Assert.Equal(2, cycles.Count);
			// Comparing object arrays checks all six values of a cycle in one assertion, element
			// by element.
			Assert.Equal(new object[] { "InnovatorSolutions", "admin", "innovator", 5000, 3, "r1" },
				new object[] { cycles[0].DB, cycles[0].User, cycles[0].Password, cycles[0].Interval, cycles[0].MaxBatch, cycles[0].ConversionRuleName });
			Assert.Equal(new object[] { "Other", "vadmin", "vadmin", 3000, 1, "r2" },
				new object[] { cycles[1].DB, cycles[1].User, cycles[1].Password, cycles[1].Interval, cycles[1].MaxBatch, cycles[1].ConversionRuleName });

			// Start(Conversion, data) over the agent's endpoint carries the configuration in this form.
			var serializer = new DataContractSerializer(typeof(Tuple<Uri, InnovatorConversionConfiguration>));
			// Serializes the parsed configuration, deserializes it and checks that the cycle order
			// (r1 before r2) and the first cycle's Interval of 5000 are unchanged.
			var data = SerializationUtils.Serialize(serializer, Tuple.Create(new Uri("http://localhost/Server/"), configuration));
			var copy = (Tuple<Uri, InnovatorConversionConfiguration>)SerializationUtils.Deserialize(serializer, data);
			Assert.Equal(new[] { "r1", "r2" }, copy.Item2.Conversion.ProcessingCycles.Select(c => c.ConversionRuleName));
			Assert.Equal(5000, copy.Item2.Conversion.ProcessingCycles.First().Interval);
		}

		/// <summary>
		/// Interval 2999 is one below 3000, the default seen above, and MaxBatch 0 is one below 1.
		/// Either must make Load throw ConfigurationErrorsException or a type derived from it.
		/// </summary>
		[Theory]
		[InlineData("<cycle DB=\"d\" Interval=\"2999\"/>")]
		[InlineData("<cycle DB=\"d\" MaxBatch=\"0\"/>")]
		public void ACycleBelowItsLimitsIsRefused(string cycle)
		{
			Assert.ThrowsAny<ConfigurationErrorsException>(() => Load(cycle));
		}

		[Fact]
		public void ReplicationConfigKeepsPlainPasswordsAndGetsTheDefaults()
		{
			var file = Path.Combine(Path.GetTempPath(), "cf-replication-" + Guid.NewGuid().ToString("N") + ".config");
			// The rnode gives only db, user and pwd, so the batch size and vault timeout must come
			// from defaults.
			File.WriteAllText(file, "<replication status=\"enabled\"><rnode db=\"InnovatorSolutions\" user=\"admin\" pwd=\"innovator\"/></replication>");
			try
			{
				// The first argument is null and the file is given by path; the assertions expect
				// the password text kept as written, a MaxBatchSize of 25 and a
				// DefaultVaultTimeout of 5000.
				var parameters = ReplicationParameters.Load(null, file, new Uri("http://localhost/Server/"));
				Assert.Contains("pwd=\"innovator\"", parameters.ConfigXml);
				Assert.Equal(25, parameters.MaxBatchSize);
				Assert.Equal(5000, parameters.DefaultVaultTimeout);
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
