/*
 * Parses the AdHocSettings section of a config XML stream by walking its Property elements and
 * acting on each one's Name attribute. FusionConnections builds and installs a new Fusion driver,
 * and CustomConstraints are applied to the current driver. HiddenColumns and DataSourceCategories
 * are rebuilt from child items, and every other name goes through ReadXMLNode. Failures from that
 * generic path are merged into a BadSettings table shared through AdHocContext.Storage, and only a
 * LicenseKey failure is returned to the caller. SetToDefault separately resets static settings
 * through reflection.
 */
using System;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Xml;
using Teltera.AdHoc.Exceptions;
using Teltera.AdHoc.Collections;
using System.Linq;

namespace Teltera.AdHoc
{
   /// <summary>
   /// Store and interface for all of AdHoc's Global Settings
   /// This class has the ability to save and load settings from the config file.
   /// </summary>
   public partial class AdHocSettings : Settings
   {
      /// <summary>
      /// Reads the AdHocSettings XML section
      /// </summary>
      /// <param name="reader">the XmlReader to read from</param>
      /// <returns>an exception, this exception is rethrown once the rest of the system is loaded</returns>
      internal static Exception ReadXML(XmlReader reader)
		{
			Hashtable badSettings = null;
			if (AdHocContext.Storage.ProviderAvailable)
			{
				// Reusing the stored table keeps entries recorded by earlier loads unless the same
				// name fails again here.
				badSettings = AdHocContext.Storage["BadSettings"] as Hashtable;
			}
			Exception retException = null;
			if (badSettings == null)
			{
				badSettings = new Hashtable();
			}
			// If the section is missing the reader ends at EOF, so both loops below are skipped
			// and nothing changes.
			ReadToFollowing(reader, "AdHocSettings");
			if (!reader.EOF)
			{
				reader.Read();
				while (reader.Name != "Property" && reader.EOF == false)
				{
					reader.Read();
				}
			}
			// Each branch must leave the reader on the next Property node or advance it; otherwise
			// this loop never ends.
			while (!reader.EOF)
			{
				if (reader.Name == "Property")
				{
					string attrName = reader.GetAttribute("Name");
					if (attrName == "FusionConnections")
					{
						// An existing Fusion driver is kept, and its connection entries are read
						// past without being used.
						bool skipFusion = AdHocContext.Driver is Fusion.IFusionDriver;
                        Fusion.FusionDriver fusionDriver = null;
						if (!skipFusion) fusionDriver = new Fusion.FusionDriver();

						reader.Read();
						while (!reader.EOF && reader.Name != "Property")
						{
							if (reader.Name == "FusionConnection")
							{
								string alias = reader.GetAttribute("Alias");
								string connstr = reader.GetAttribute("ConnectionString");
								string connType = reader.GetAttribute("ConnectionType");
								if (!skipFusion)
								{
									// Enum.Parse throws on an unknown type name, and since this is
									// outside the try, that exception leaves ReadXML instead of
									// being recorded.
									Fusion.FusionConnectionType type = (Fusion.FusionConnectionType) Enum.Parse(typeof(Fusion.FusionConnectionType), connType);
									fusionDriver.AddConnection(alias, type, connstr);
								}
							}
							reader.Read();
						}

                        if (!skipFusion)
                        {
                            // The global driver is swapped only after every connection has been
                            // added.
                            AdHocContext.Driver = fusionDriver;
                            ((Fusion.FusionDriver)AdHocContext.Driver).CreateDatasourcesCategories();
                        }
					}
					else if (attrName == "CustomConstraints")
					{
						var constraints = new List<string>();
						reader.Read();
						while (!reader.EOF && reader.Name != "Property")
						{
							if (reader.Name == "Item")
							{
								constraints.Add(reader.GetAttribute("Value"));
							}
							reader.Read();
						}

						// Constraints go to whichever driver is current at this point, so their
						// order relative to FusionConnections in the file matters.
						AdHocContext.Driver.ApplyConstraints(constraints.ToArray());
					}
					else if (attrName == "HiddenColumns")
					{
						var columns = new List<string>();
						reader.Read();
						while (!reader.EOF && reader.Name != "Property")
						{
							if (reader.Name == "Item")
							{
								columns.Add(reader.GetAttribute("Value"));
							}
							reader.Read();
						}

						HiddenColumns = columns.ToArray();
					}
					else if (attrName == "DataSourceCategories")
					{
						var map = new Dictionary<string, List<string>>();
						reader.Read();
						while (!reader.EOF && reader.Name != "Property")
						{
							if (reader.Name == "DataSourceCategory")
							{
								var dscName = reader.GetAttribute("DscName");
								// Closing DataSourceCategory tags have no DscName attribute, so
								// they are consumed here as well.
								if (string.IsNullOrEmpty(dscName))
								{
									reader.Read();
									continue;
								}

								// Repeated categories with one DscName merge into a single list.
								if (!map.ContainsKey(dscName))
									map.Add(dscName, new List<string>());

								reader.Read();
								while (!reader.EOF && reader.Name != "Property" && reader.Name != "DataSourceCategory")
								{
									if (reader.Name == "DataSource")
									{
										var dsName = reader.GetAttribute("DsName");
										map[dscName].Add(dsName);
									}
									reader.Read();
								}
							}

							// The reader is not advanced when it stopped on a category node, so
							// the next pass of the loop can handle that node.
							if (reader.Name != "DataSourceCategory")
								reader.Read();
						}

						DataSourceCategories = new NameStringsCollection();
						foreach (var pair in map)
						{
							DataSourceCategories[pair.Key] = pair.Value.ToArray();
						}
					}
					else
					{
						string attrVal = reader.GetAttribute("Value");
						try
						{

							// A closing Property tag reaches here with a null name, because the
							// child loops above stop on it; reading past it keeps the loop moving.
							if (attrName == null)
							{
								reader.Read();
								continue;
							}
							if (attrName.IndexOf("ConnectionString") != -1)
							{
								// A name containing ConnectionString is skipped when a driver
								// exists and is either Fusion-internal or already has a connection
								// string.
								bool dontLoadConnectionString = AdHocContext.DriverExists;
								if (dontLoadConnectionString)
								{
									Database.Driver driver = AdHocContext.Driver;
									dontLoadConnectionString = driver is Fusion.IFusionDriverInternal || !string.IsNullOrEmpty(driver.ConnectionString);
								}
								if (dontLoadConnectionString)
								{
									reader.Read();
									continue;
								}
							}
							ReadXMLNode(reader, attrName, attrVal);
						}
						catch (Exception e)
						{
							Log.WriteError(Log.AddStringValues("attrName", attrName, "attrVal", attrVal), e);
							if (attrName == "LicenseKey")
							{
								retException = e;
							}
							var displayedException = new string[2];
							displayedException[0] = attrVal;
							var builder = new StringBuilder();
							// Messages along the inner-exception chain are joined with trailing
							// spaces, e.g. "Bad value. Parse failed. ".
							for (; e != null; e = e.InnerException)
							{
								builder.Append(e.Message);
								builder.Append(" ");
							}
							displayedException[0] = builder.ToString();
							// The indexer replaces any entry already in the table for the same name,
							// including entries loaded from storage.
							badSettings[attrName] = displayedException;
						}
					}

				}
				else
				{
					reader.Read();
				}
			}
			if (AdHocContext.Storage.ProviderAvailable)
			{
				// Writing the table back makes the failures available after loading finishes.
				AdHocContext.Storage["BadSettings"] = badSettings;
			}

			// The caller's reader is closed here and cannot be used afterwards.
			reader.Close();

			return retException;
		}

      public static void SetToDefault()
      {
         Log.WriteToLog(LogArea.Settings, LogCommand.AddMethodCallNote, typeof(AdHocSettings).Name, "SetToDefault");
         PropertyInfo[] props = typeof(AdHocSettings).GetProperties(BindingFlags.Static | BindingFlags.Public);
         foreach (PropertyInfo pi in props) //Setting all props available to the Default Values
         {
            // Properties without both a getter and a setter cannot be reset, so they are skipped.
            if (!pi.CanRead || !pi.CanWrite) continue;
            // AdHocConfig is left untouched while every other readable and writable public static
            // property gets its default.
            if (pi.Name != "AdHocConfig")
            {
               object value = GetPropertyDefaultValue(pi.Name);
               SetValueInternal(pi.Name, value);
            }
         }
         Log.WriteToLog(LogArea.Settings, LogCommand.AddMethodExitNote, typeof(AdHocSettings).Name, "SetToDefault");
      }
   }
}
