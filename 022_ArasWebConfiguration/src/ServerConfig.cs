/*
 * Loads server settings from XML files and keeps the parsed object in the ASP.NET runtime cache
 * under a caller-chosen key. On a cache miss, GetServerConfig calls a factory that runs one of the
 * constructors, which collect absolute file paths, some of them read from a basic configuration
 * file. It then calls ParseXmlConfig, which merges those files into one document and passes it to
 * an overridable parser. The instance is cached with a file dependency on the basic file and every
 * listed file, so a change to any of them evicts it and the next call rebuilds it. Each rebuild
 * also removes cache entries whose keys start with trackObjectName_.
 */
using System;
using System.Xml;
using Aras.Net;
using System.IO;
using System.Web;
using System.Web.Caching;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Aras.Web.Configuration
{
	/// <summary>
	/// Summary description for ServerConfig.
	/// </summary>
	public class ServerConfig
	{
		/// <summary>
		/// Factory used on a cache miss; it receives the parameters array passed to GetServerConfig
		/// unchanged.
		/// </summary>
		protected delegate ServerConfig CreateNewInstanceRT(params object[] parameters);

		internal string BasicConfigFilePath;

		protected static ServerConfig GetServerConfig(string cachedInstanceKey, CreateNewInstanceRT createNewInstance)
		{
			// Passes an empty array rather than null, so the factory always gets a usable
			// parameters array.
			return GetServerConfig(cachedInstanceKey, createNewInstance, new Object[] {});
		}

		protected static ServerConfig GetServerConfig(string cachedInstanceKey, CreateNewInstanceRT createNewInstance, object[] parameters)
		{
			if(createNewInstance == null)
			{
				throw new ArgumentNullException("createNewInstance");
			}

			ServerConfig instance = (ServerConfig)HttpRuntime.Cache.Get(cachedInstanceKey);

			if(instance == null)
			{
				instance = createNewInstance(parameters);
				// Parsing happens before the instance is added, so the cache only ever receives a
				// fully parsed object.
				instance.ParseXmlConfig();

				HttpRuntime.Cache.Add
					(
					cachedInstanceKey,
					instance,
					instance.GetCacheDependency(),
					System.Web.Caching.Cache.NoAbsoluteExpiration,
					System.Web.Caching.Cache.NoSlidingExpiration,
					CacheItemPriority.Normal,
					null);

				// Runs only after a rebuild, so tracked objects are dropped whenever the
				// configuration is reloaded.
				ClearCacheTrackObjects();
			}

			return instance;
		}

		protected static void ClearCacheTrackObjects()
		{
			IDictionaryEnumerator enumerator = HttpRuntime.Cache.GetEnumerator();

			while(enumerator.MoveNext())
			{
				string key = enumerator.Key.ToString();

				// The prefix match ignores case, so keys such as TRACKOBJECTNAME_x are removed
				// too.
				if (key.StartsWith("trackObjectName_", StringComparison.OrdinalIgnoreCase))
				{
					HttpRuntime.Cache.Remove(key);
				}
			}
		}

		internal static XmlDocument CreateXmlDocument()
		{
            return Aras.Net.XmlHelper.CreateXmlDocument();
		}

		[SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
		public string GetBasicConfigFilePath()
		{
			return BasicConfigFilePath;
		}

		protected Collection<string> ConfigFilePathList
		{
			get;
		}

		[SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods")]
		protected DateTime CreationTime
		{
			get;
			set;
		}

		protected ServerConfig(string basicConfigFileName, string configFileName) :
			this(configFileName)
		{
			// The chained one-argument constructor has already run, so the list starts with
			// configFileName's path and paths from the basic file are appended after it.
			BasicConfigFilePath = GetAbsoluteConfigFilePath(basicConfigFileName);

			XmlDocument basicConfigXmlDoc = CreateXmlDocument();
			basicConfigXmlDoc.Load(BasicConfigFilePath);

			// Looks for ConfigFilePath children of the root element; if there are none, it falls
			// back to a root element that is itself named ConfigFilePath.
			XmlNodeList basicConfigFilePathNodes = basicConfigXmlDoc.SelectNodes("*/ConfigFilePath");

			//checking for old configuration.xml file structure
			if(basicConfigFilePathNodes == null || basicConfigFilePathNodes.Count == 0)
			{
				basicConfigFilePathNodes = basicConfigXmlDoc.SelectNodes("ConfigFilePath");
			}

			foreach(XmlNode node in basicConfigFilePathNodes)
			{
				// The predicate skips a missing or empty value attribute, and the Contains check
				// keeps only the first copy of an identical absolute path.
				XmlNode configFilePathAttribute = node.SelectSingleNode("@value[.!='']");
				string configFilePath = configFilePathAttribute != null ? GetAbsoluteConfigFilePath(configFilePathAttribute.InnerText) : null;

				if(configFilePathAttribute != null && !ConfigFilePathList.Contains(configFilePath))
				{
					ConfigFilePathList.Add(configFilePath);
				}
			}
		}

		protected static string GetAbsoluteConfigFilePath(string configFileName)
		{
			string baseDirectory = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
			// If configFileName is already rooted, Path.Combine returns it unchanged, so absolute
			// paths in the configuration are kept as written.
			return Path.Combine(baseDirectory, configFileName);
		}

		protected ServerConfig(string configFileName)
		{
			// Used as the dependency start time, so file changes made after construction
			// invalidate the cached instance.
			CreationTime = DateTime.Now;
			ConfigFilePathList = new Collection<string>();
			ConfigFilePathList.Add(GetAbsoluteConfigFilePath(configFileName));
		}

		[SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
		protected virtual CacheDependency GetCacheDependency()
		{
			List<string> files = new List<string>();

			// Needs BasicConfigFilePath to be set, which only the two-argument constructor does.
			files.Add(Path.GetFullPath(BasicConfigFilePath));

			foreach(string configFileName in ConfigFilePathList)
			{
				files.Add(Path.GetFullPath(configFileName));
			}

			return new CacheDependency(files.ToArray(), CreationTime);
		}

		[SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
		[SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
		protected XmlDocument GetXmlConfigInternal()
		{
			XmlDocument result = CreateXmlDocument();


			if(ConfigFilePathList.Count == 0)
			{
				return result;
			}

			bool isFirstFileProcessed = true;

			for(int i = 0; i < ConfigFilePathList.Count; i++)
			{
				// Missing files are skipped, and the first file that exists becomes the base
				// document that later files merge into.
				if(System.IO.File.Exists(ConfigFilePathList[i]))
				{
					if(isFirstFileProcessed)
					{
						result.Load(ConfigFilePathList[i]);
						isFirstFileProcessed = false;
						continue;
					}

					XmlDocument current = CreateXmlDocument();
					current.Load(ConfigFilePathList[i]);

					// Only direct children of a root element named Innovator are merged from the
					// second and later files.
					XmlNodeList additionalConfigNodes = current.SelectNodes("Innovator/*");


					foreach (XmlNode additionalConfigNode in additionalConfigNodes)
					{
						XmlNodeList existedConfigNodes = null;
						XmlNode importedNode;

						// A node matches existing settings by key for operating_parameter, by id
						// for DB-Connection, and by element name otherwise; the first two are
						// skipped when the attribute is missing or empty.
						if ("operating_parameter" == additionalConfigNode.Name)
						{
							string opKeyValue = (additionalConfigNode.Attributes["key"] != null) ? additionalConfigNode.Attributes["key"].Value : String.Empty;
							if (string.IsNullOrEmpty(opKeyValue))
							{
								continue;
							}
							existedConfigNodes = result.SelectNodes("Innovator/operating_parameter[@key='" + opKeyValue + "']");
						}
						else if ("DB-Connection" == additionalConfigNode.Name)
						{
							string dbIdValue = (additionalConfigNode.Attributes["id"] != null) ? additionalConfigNode.Attributes["id"].Value : String.Empty;
							if (string.IsNullOrEmpty(dbIdValue))
							{
								continue;
							}
							existedConfigNodes = result.SelectNodes("Innovator/DB-Connection[@id='" + dbIdValue + "']");
						}
						else
						{
							existedConfigNodes = result.SelectNodes("Innovator/" + additionalConfigNode.Name);
						}

						// Insert only nodes that are unique within whole set of configuration files.
						bool insertableNode = (existedConfigNodes == null || existedConfigNodes.Count <= 1);
						// Example: if the base holds one operating_parameter with key x and a
						// later file has key x, the old node is removed and the new one is
						// appended, so later files win. With two or more matches, the later node
						// is dropped.
						if (insertableNode)
						{
							if (existedConfigNodes != null && existedConfigNodes.Count > 0)
							{
								XmlNode existedNode = existedConfigNodes.Item(0);
								existedNode.ParentNode.RemoveChild(existedNode);
							}

							importedNode = result.ImportNode(additionalConfigNode, true);
							// The node is appended to the document element of the base, whatever
							// that element is named.
							result.DocumentElement.AppendChild(importedNode.Clone());
						}
					}
				}
			}
			return result;
		}

		protected virtual void ParseXmlConfig()
		{
			XmlDocument config = GetXmlConfigInternal();
			// The overload does nothing here; subclasses override it to read their settings from
			// the merged document.
			ParseXmlConfig(config);
		}

		[SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
		protected virtual void ParseXmlConfig(XmlDocument xmlConfig) { }

		[SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
		public string GetCreationTime()
		{
			// Invariant culture keeps the text the same regardless of the server's locale.
			return CreationTime.ToString(CultureInfo.InvariantCulture);
		}
	}
}
