/*
 * Writes a basic file that names second.xml, passes first.xml as the config file, and checks how
 * ServerConfig merges the two and caches the result. The private subclass only keeps the merged
 * XmlDocument that the base hands to ParseXmlConfig, and Get goes through GetServerConfig under a
 * per-directory cache key. The same instance comes back while the files stay unchanged. After
 * second.xml is rewritten with a later write time, polling Get yields a new instance built from
 * the new content.
 */
using System;
using System.IO;
using System.Threading;
using System.Xml;
using Aras.Web.Configuration;
using Xunit;

namespace BaseParts.Tests
{
	// 022 ServerConfig: a subclass as 021 and 031 make it (a basic file listing the config files).
	public class ServerConfigTests
	{
		private class MergedConfig : ServerConfig
		{
			internal XmlDocument Xml;

			private MergedConfig(string basicConfigFileName, string configFileName) : base(basicConfigFileName, configFileName)
			{
			}

			protected override void ParseXmlConfig(XmlDocument xmlConfig)
			{
				Xml = xmlConfig;
			}

			internal static MergedConfig Get(string key, string basicFile, string configFile)
			{
				// The factory runs only when the key has no usable cached entry; the cast assumes
				// the entry stored under this key is a MergedConfig.
				return (MergedConfig)GetServerConfig(key, parameters => new MergedConfig(basicFile, configFile));
			}
		}

		[Fact]
		public void MergesTheListedFilesAndCachesUntilOneChanges()
		{
			string dir = Path.Combine(Path.GetTempPath(), "serverconfig-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string basic = Path.Combine(dir, "basic.xml");
			string first = Path.Combine(dir, "first.xml");
			string second = Path.Combine(dir, "second.xml");
			File.WriteAllText(basic, "<Config><ConfigFilePath value=\"" + second + "\"/></Config>");
			File.WriteAllText(first, "<Innovator><operating_parameter key=\"a\" value=\"1\"/><operating_parameter key=\"b\" value=\"1\"/><DB-Connection id=\"db1\" server=\"s1\"/><Mail server=\"m1\"/></Innovator>");
			File.WriteAllText(second, "<Innovator><operating_parameter key=\"a\" value=\"2\"/><DB-Connection id=\"db1\" server=\"s2\"/><DB-Connection id=\"db2\" server=\"s3\"/><Mail server=\"m2\"/></Innovator>");
			string key = "CachedServerConfig-" + dir;

			MergedConfig config = MergedConfig.Get(key, basic, first);

			XmlElement root = config.Xml.DocumentElement;
			// second.xml wins where both files have a node: operating_parameter nodes match by
			// key, DB-Connection by id, and Mail as a single element, while b and db2 exist in one
			// file only and are kept.
			Assert.Equal("2", root.SelectSingleNode("operating_parameter[@key='a']/@value").Value);
			Assert.Equal("1", root.SelectSingleNode("operating_parameter[@key='b']/@value").Value);
			Assert.Equal("s2", root.SelectSingleNode("DB-Connection[@id='db1']/@server").Value);
			Assert.Equal("s3", root.SelectSingleNode("DB-Connection[@id='db2']/@server").Value);
			Assert.Equal(1, root.SelectNodes("Mail").Count);
			Assert.Equal("m2", root.SelectSingleNode("Mail/@server").Value);
			// a replaced node moves to the end
			Assert.Equal("b", root.FirstChild.Attributes["key"].Value);
			Assert.Equal("Mail", root.LastChild.Name);

			Assert.Same(config, MergedConfig.Get(key, basic, first));

			File.WriteAllText(second, "<Innovator><operating_parameter key=\"a\" value=\"3\"/></Innovator>");
			// The later write time keeps the change visible to the cache even if the rewrite lands
			// within the same timestamp tick as the first load.
			File.SetLastWriteTime(second, DateTime.Now.AddSeconds(2));
			MergedConfig reloaded = config;
			// Up to 100 tries 100 ms apart, about ten seconds, until Get returns another instance.
			for (int i = 0; i < 100 && reloaded == config; i++)
			{
				Thread.Sleep(100);
				reloaded = MergedConfig.Get(key, basic, first);
			}
			Assert.NotSame(config, reloaded);
			Assert.Equal("3", reloaded.Xml.DocumentElement.SelectSingleNode("operating_parameter[@key='a']/@value").Value);
		}
	}
}
