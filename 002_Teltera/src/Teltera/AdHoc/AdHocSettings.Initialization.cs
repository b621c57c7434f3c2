/*
 * Builds the settings singleton's static state. The static constructor runs once per application
 * domain, on first use of the type. It optionally configures logging, then records a snapshot of
 * the runtime environment to the log and to EnvironmentalData. It also picks a storage scope,
 * hooks assembly loading and loads the string tables. EnsureMapsInitialized lazily fills the
 * shared geographic lookup tables from embedded binary resources and caches the outcome. The XML
 * helpers move an XmlReader to named elements and assign a parsed value to a public static
 * property of this class by reflection.
 */
#region
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.UI.WebControls;
using System.Xml;
using Teltera.AdHoc.Geodata;
using Teltera.AdHoc.Toolkits;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository;
using DataTable = System.Data.DataTable;
using Unit = System.Web.UI.WebControls.Unit;
#endregion

namespace Teltera.AdHoc
{
	/// <summary>
	/// Singleton class that holds settings for the entire Teltera
	/// </summary>
	public partial class AdHocSettings : Settings
	{
        /// <summary>
        /// AdHoc Singleton constructor
        /// </summary>
        static AdHocSettings()
		{
            // Only logger configuration depends on the flag; the WriteToLog calls below run either
            // way.
            if (!Teltera.AdHoc.AdHocContext.DisableLogging)
            {
                Log.ConfigureLogger();
            }

            Log.WriteToLog(LogArea.InternalMetaData, LogCommand.AddSimpleMessage, "Code execution flow reached AdHoc constructor. Enlisting environment variables:");

			DateTime? assemblyDate;
			string assemblyDateString;
            string assemblyImageRuntimeVersion;
            string assemblyFullName;
            string assemblyLocation;
            string currentCulture;
            string currentUICulture;
            string assemblyList;
            string timeZone;

            // The loop below prefixes each assembly name with a line break, so a non-empty result
            // starts with one and lists one assembly per line.
            assemblyList = "";

            // Each probe has its own try/catch, so a failure replaces only that one value with
            // "<unknown>". An exception escaping a static constructor would make the whole type
            // unusable, because later accesses throw TypeInitializationException.
            try
            {
                // The timestamp helper can also return null, which is reported the same way as a
                // thrown exception.
                assemblyDate = Utility.RetrieveLinkerTimestamp();
                assemblyDateString = assemblyDate == null ? "<unknown>" : ((DateTime)assemblyDate).ToString();
            }
            catch
            {
                assemblyDateString = "<unknown>";
            }

            try
            {
                // GetCallingAssembly reports the assembly that called into this code, which is not
                // necessarily the one declaring this class.
                assemblyImageRuntimeVersion = Assembly.GetCallingAssembly().ImageRuntimeVersion.ToString();
            }
            catch
            {
                assemblyImageRuntimeVersion = "<unknown>";
            }

            try
            {
                assemblyFullName = Assembly.GetCallingAssembly().FullName;
            }
            catch
            {
                assemblyFullName = "<unknown>";
            }

            try
            {
                // CodeBase is a URI-style path, for example with a file: scheme, not a plain file
                // system path.
                assemblyLocation = Assembly.GetCallingAssembly().CodeBase;
            }
            catch
            {
                assemblyLocation = "<unknown>";
            }

            try
            {
                currentCulture = System.Threading.Thread.CurrentThread.CurrentCulture.ToString();
            }
            catch
            {
                currentCulture = "<unknown>";
            }

            try
            {
                currentUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture.ToString();
            }
            catch
            {
                currentUICulture = "<unknown>";
            }

            try
            {
                // Produces the daylight-saving zone name followed by the current UTC offset in
                // parentheses, for example a name and "(02:00:00)".
                timeZone = TimeZone.CurrentTimeZone.DaylightName + " (" + TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now) + ")";
            }
            catch
            {
                timeZone = "<unknown>";
            }

            try
            {
                foreach (Assembly domainAssembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    assemblyList = assemblyList + "\r\n" + domainAssembly.FullName;
                }
            }
            catch
            {
                // If enumeration fails partway, the partly built list is discarded and the whole
                // value becomes "<unknown>".
                assemblyList = "<unknown>";
            }

            Log.WriteToLog(LogArea.InternalMetaData, LogCommand.AddSimpleMessage, "CLR runtime version: " + assemblyImageRuntimeVersion);
            Log.WriteToLog(LogArea.InternalMetaData, LogCommand.AddSimpleMessage, "AdHoc code base: " + assemblyLocation);
            Log.WriteToLog(LogArea.InternalMetaData, LogCommand.AddSimpleMessage, "AdHoc assembly full version: " + assemblyFullName);
            Log.WriteToLog(LogArea.InternalMetaData, LogCommand.AddSimpleMessage, "AdHoc assembly compilation timestamp: " + assemblyDateString);
            Log.WriteToLog(LogArea.InternalMetaData, LogCommand.AddSimpleMessage, "Current thread culture: " + currentCulture);
            Log.WriteToLog(LogArea.InternalMetaData, LogCommand.AddSimpleMessage, "Current thread UI culture: " + currentUICulture);
            Log.WriteToLog(LogArea.InternalMetaData, LogCommand.AddSimpleMessage, "Timezone: " + timeZone);
            Log.WriteToLog(LogArea.InternalMetaData, LogCommand.AddSimpleMessage, "List of assemblies in domain: " + assemblyList);
            
            // The same eight lines are kept in EnvironmentalData, so the report stays available
            // even when logging is disabled.
            var environmentReport = new StringBuilder();
            
            environmentReport.AppendLine("CLR runtime version: " + assemblyImageRuntimeVersion);
            environmentReport.AppendLine("AdHoc code base: " + assemblyLocation);
            environmentReport.AppendLine("AdHoc assembly full version: " + assemblyFullName);
            environmentReport.AppendLine("AdHoc assembly compilation timestamp: " + assemblyDateString);
            environmentReport.AppendLine("Current thread culture: " + currentCulture);
            environmentReport.AppendLine("Current thread UI culture: " + currentUICulture);
            environmentReport.AppendLine("Timezone: " + timeZone);
            environmentReport.AppendLine("List of assemblies in domain: " + assemblyList);

            EnvironmentalData = environmentReport.ToString();
            
            Log.WriteToLog(LogArea.InternalMetaData, LogCommand.AddMethodCallNote, "AdHocSettings", "AdHocSettings_con");
            
			// Runs after the environment report and before the storage and HttpContext checks
			// below.
			ServerToolkit.EnsureHttpContextExists(true);

            // In shared static storage mode, settings, the current report set and the context all
            // move to static memory instead of per-request storage.
            if (StaticSharedStorage.Active)
            {
                Settings.DefaultScope = Scope.StaticMemory;
                StoreCurrentReportSetInApplication = true;
                Teltera.AdHoc.AdHocContext.StoreInStaticMemory = true;
            }

            var domain = AppDomain.CurrentDomain;
            // AssemblyLoad fires only for assemblies loaded after this subscription; assemblies
            // already loaded are inspected only by the loop below.
            domain.AssemblyLoad += AssemblyLoaded;

            // HttpContext.Current is null outside a web request, for example during background
            // startup. The application-state write is skipped then, and a failure inside a request
            // is logged instead of thrown.
            if (System.Web.HttpContext.Current != null)
            {
                try
                {
                    System.Web.HttpContext.Current.Application["ComponentArtWebUI_AppKey"] = "This edition of ComponentArt Web.UI is licensed for Teltera Reports application only.";
                }
                catch (Exception exc)
                {

                    Log.WriteError("", exc);
                }
            }
            
            // The match uses the full identity string, including version and public key token. Any
            // other build of that library leaves the flag at its previous value.
            foreach (Assembly assembly in domain.GetAssemblies())
            {
                if (assembly.FullName == "iTextSharp.LGPLv2.Core, Version=3.8.1.0, Culture=neutral, PublicKeyToken=51d712e21b66ad36")
                {
                    _iTextSharpDllExists = true;
                    break;
                }
            }

            // String tables load last, after the storage scope has been chosen above.
            ReloadStrings(true);

            Log.WriteToLog(LogArea.Settings, LogCommand.AddMethodExitNote, "AdHocSettings", "AdHocSettings_con");
		}

        /// <summary>
        /// Returns whether geographic data is available and loads it on the first successful call.
        /// The result is cached in _mapsInitialized; afterwards later calls return it without
        /// rereading resources.
        /// </summary>
        internal static bool EnsureMapsInitialized()
        {
            // Null means either that no attempt has been made yet or that the previous attempt
            // threw before caching a result, so the load is retried.
            if (_mapsInitialized != null)
                return _mapsInitialized.Value;
            
            // A license without maps caches false immediately. No tables are filled, and the
            // license is not consulted again for the life of the domain.
            if (!License.Current.MapsAllowed)
                return (bool)(_mapsInitialized = false);

            Log.WriteToLog(LogArea.Settings, LogCommand.AddMethodCallNote, "AdHocSettings", "EnsureMapsInitialized");

            // The Australian tables come from the fixed list below, not from a resource. They are
            // cleared first so that a retry after a failed attempt starts from empty tables.
            ShortStateStateAustralia.Clear();
            StateShortStateAustralia.Clear();

            StateName<string, string>[] australianStates = new StateName<string, string>[]
            {
                new StateName<string, string> ("AC", "Australian Capital Territory"),
                new StateName<string, string> ("NS", "New South Wales"),
                new StateName<string, string> ("NT", "Northern Territory"),
                new StateName<string, string> ("QL", "Queensland"),
                new StateName<string, string> ("SA", "South Australia"),
                new StateName<string, string> ("TS", "Tasmania"),
                new StateName<string, string> ("VI", "Victoria"),
                new StateName<string, string> ("WA", "Western Australia")
            };

            // Both directions are stored lower-cased, for example "wa" maps to "western australia"
            // and "western australia" maps to "wa".
            foreach (var australianState in australianStates)
            {
                ShortStateStateAustralia.Add(australianState.ShortName.ToLower(), australianState.Name.ToLower());
                StateShortStateAustralia.Add(australianState.Name.ToLower(), australianState.ShortName.ToLower());
            }

			// The uncompressed resource is preferred; the gzip-compressed one is the fallback. The
			// raw compressed stream is kept in its own variable so the finally block can close it
			// as well as the decompressing wrapper.
			Stream fileDataGzStream = null;
			Stream fileDataStream = Toolkits.StaticResourceToolkit.GetResourceStream("Resources.Map.geodata", false);
            if (fileDataStream == null)
			{
				fileDataGzStream = Teltera.AdHoc.Toolkits.StaticResourceToolkit.GetResourceStream("Resources.Map.geodata.zip", true);
				if (fileDataGzStream != null)
					fileDataStream = new GZipStream(fileDataGzStream, CompressionMode.Decompress);
			}

            try
            {
                // When neither resource exists, nothing is cleared or loaded, yet the method still
                // reaches the end and caches true.
                if (fileDataStream != null)
                {
                    // The tables are emptied only once a data stream exists, so a missing resource
                    // leaves any earlier contents in place.
                    ShortStateState.Clear();
                    StateShortState.Clear();
                    StatesCities.Clear();
                    ShortStatesCities.Clear();
                    Cities.Clear();
                    PostalShortStateCity.Clear();
                    Countries.Clear();
                    WorldStatesAlt.Clear();
                    WorldCities.Clear();
                    WorldCitiesAlt.Clear();

                    // The layout is: an Int32 country count, then per country ISO, ISO3, Int16
                    // numeric code, name and alternates, and an Int32 state count. Per state come
                    // name, ASCII name, alternates and code, then an Int32 city count. Per city
                    // come name, ASCII name, alternates, double latitude, double longitude, Int64
                    // population and postal codes. Strings use BinaryReader's length-prefixed
                    // format, so every field must be read in this exact order.
                    BinaryReader fileDataReader = new BinaryReader(fileDataStream);
                    // For each lower-cased US city name, holds the population of the city
                    // currently stored in Cities, so the most populous namesake wins.
                    Dictionary<string, long> pops = new Dictionary<string, long>();

                    int countriesCount = fileDataReader.ReadInt32();
                    
                    for (int j = 0; j < countriesCount; j++)
                    {
                        // Read country
                        string countryIso = fileDataReader.ReadString();
                        string countryIso3 = fileDataReader.ReadString();
                        short countryIsoNumeric = fileDataReader.ReadInt16();
                        string countryName = fileDataReader.ReadString();
                        // Alternates are one comma-separated string in which "|" stands for a
                        // comma inside a name. For example "Foo,Bar|Baz" yields ["Foo",
                        // "Bar,Baz"]. Empty entries are dropped, so an empty string gives an empty
                        // array.
                        string countryAlternatesStr = fileDataReader.ReadString();
                        Country country = new Country()
                        {
                            ISO = countryIso, ISO3 = countryIso3, ISONumeric = countryIsoNumeric, Name = countryName, AlternateNames = countryAlternatesStr.Split(',').Select(name => name.Replace(@"|", ",")).Where(name => !string.IsNullOrEmpty(name)).ToArray()
                        };
                        // A country is registered under its name and under every alternate name,
                        // so any of them can find it later.
                        TypeToolkit.Add(Countries, new string[] { country.Name }.Concat(country.AlternateNames).ToArray(), country);

                        int statesCount = fileDataReader.ReadInt32();
                        for (int i = 0; i < statesCount; i++)
                        {
                            // Read state
                            string stateName = fileDataReader.ReadString();
                            string stateAsciiName = fileDataReader.ReadString();
                            string stateAlternatesStr = fileDataReader.ReadString();
                            string stateCode = fileDataReader.ReadString();
                            
                            State state = new State()
                            {
                                Name = stateName, AsciiName = stateAsciiName, Code = stateCode, AlternateNames = stateAlternatesStr.Split(',').Select(name => name.Replace(@"|", ",")).Where(name => !string.IsNullOrEmpty(name)).ToArray(), Country = country
                            };
                            // The state is keyed by its ASCII name. If an earlier state of the
                            // same country already took that key, the state's first alternate name
                            // not yet used as a key is taken instead.
                            country.States.Add(country.States.ContainsKey(state.AsciiName) ? state.AlternateNames.ToList().First(alt => !country.States.ContainsKey(alt)) : state.AsciiName, state);
                            // Name, ASCII name and alternates are all registered both per country
                            // and world-wide.
                            TypeToolkit.Add(country.StatesAlt, new string[] { state.Name, state.AsciiName }.Concat(state.AlternateNames).ToArray(), state);
                            TypeToolkit.Add(WorldStatesAlt, new string[] { state.Name, state.AsciiName }.Concat(state.AlternateNames).ToArray(), state);

                            // US is assigned inside the state loop, so it is only set when the US
                            // entry has at least one state. The code and name tables are
                            // lower-cased in both directions, for example "tx" maps to "texas".
                            if (countryIso == "US")
                            {
                                US = country;
                                ShortStateState.Add(state.Code.ToLower(), state.Name.ToLower());
                                StateShortState.Add(state.Name.ToLower(), state.Code.ToLower());
                            }

                            int citiesCount = fileDataReader.ReadInt32();
                            for (int k = 0; k < citiesCount; k++)
                            {
                                // Read city
                                string cityName = fileDataReader.ReadString();
                                string cityAsciiName = fileDataReader.ReadString();
                                string cityAlternatesStr = fileDataReader.ReadString();
                                // Coordinates are stored as doubles but narrowed to float for the
                                // City object.
                                float cityLatitude = (float)fileDataReader.ReadDouble();
                                float cityLongitude = (float)fileDataReader.ReadDouble();
                                long cityPopulation = fileDataReader.ReadInt64();
                                string cityPostalCodes = fileDataReader.ReadString();

                                City city = new City()
                                {
                                    Name = cityName, AsciiName = cityAsciiName, AlternateNames = cityAlternatesStr.Split(',').Where(name => !string.IsNullOrEmpty(name)).ToArray(), Latitude = cityLatitude, Longitude = cityLongitude, Population = cityPopulation, PostalCodes = cityPostalCodes.Split(',').Where(name => !string.IsNullOrEmpty(name)).ToArray(), State = state
                                };
                                // The predicate passed to TypeToolkit.Add returns true when this
                                // city has a larger population than the city it is compared with.
                                TypeToolkit.Add(state.Cities, city.AsciiName, city, (city2) => city.Population > city2.Population);
                                TypeToolkit.Add(state.CitiesAlt, new string[] { city.Name, city.AsciiName }.Concat(city.AlternateNames).ToArray(), city);
                                TypeToolkit.Add(country.Cities, city.AsciiName, city, (city2) => city.Population > city2.Population);
                                TypeToolkit.Add(country.CitiesAlt, new string[] { city.Name, city.AsciiName }.Concat(city.AlternateNames).ToArray(), city);
                                TypeToolkit.Add(WorldCities, city.AsciiName, city, (city2) => city.Population > city2.Population);
                                TypeToolkit.Add(WorldCitiesAlt, new string[] { city.Name, city.AsciiName }.Concat(city.AlternateNames).ToArray(), city);

                                // The flat US tables use lower-cased "state_city" keys, for
                                // example "texas_austin" and "tx_austin". The first city read for
                                // a key keeps it.
                                if (countryIso == "US")
                                {
                                    string stateNameCityKey = (state.Name + "_" + city.Name).ToLower();
                                    string stateCodeCityKey = (state.Code + "_" + city.Name).ToLower();
                                    if (!StatesCities.ContainsKey(stateNameCityKey))
                                        StatesCities.Add(stateNameCityKey, new MapPt(city.Longitude, city.Latitude));
                                    if (!ShortStatesCities.ContainsKey(stateCodeCityKey))
                                        ShortStatesCities.Add(stateCodeCityKey, new MapPt(city.Longitude, city.Latitude));
                                    // For bare-name keys, the most populous city wins. If
                                    // "springfield" is first stored with population 100 and
                                    // another appears with 200, the entry is replaced; a later one
                                    // with 150 or with an equal 200 is ignored.
                                    if (Cities.ContainsKey(city.Name.ToLower()))
                                    {
                                        long prevPop = pops[city.Name.ToLower()];
                                        if (city.Population > prevPop)
                                        {
                                            pops.Remove(city.Name.ToLower());
                                            Cities.Remove(city.Name.ToLower());
                                            pops.Add(city.Name.ToLower(), city.Population);
                                            Cities.Add(city.Name.ToLower(), new MapPt(city.Longitude, city.Latitude));
                                        }
                                    }
                                    else
                                    {
                                        Cities.Add(city.Name.ToLower(), new MapPt(city.Longitude, city.Latitude));
                                        pops.Add(city.Name.ToLower(), city.Population);
                                    }
                                    // Each postal code maps to the state-code key of the first US
                                    // city that lists it.
                                    foreach (string postalCode in city.PostalCodes)
                                    {
                                        if (!PostalShortStateCity.ContainsKey(postalCode))
                                            PostalShortStateCity.Add(postalCode, stateCodeCityKey);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // The streams are closed even when a read throws, for example on a truncated
                // resource. The exception then propagates, _mapsInitialized stays null, and the
                // next call retries from cleared tables.
                if (fileDataStream != null)
                    fileDataStream.Close();
                if (fileDataGzStream != null)
                    fileDataGzStream.Close();
            }

            // A second, optional resource adds alternate names and extra cities to the data loaded
            // above. It is located the same way: plain first, then gzip.
            Stream fileDataAltGzStream = null;
            Stream fileDataAltStream = Toolkits.StaticResourceToolkit.GetResourceStream("Resources.Map.geodataalt", false);
            if (fileDataAltStream == null)
            {
                fileDataAltGzStream = Teltera.AdHoc.Toolkits.StaticResourceToolkit.GetResourceStream("Resources.Map.geodataalt.zip", true);
                if (fileDataAltGzStream != null)
                    fileDataAltStream = new GZipStream(fileDataAltGzStream, CompressionMode.Decompress);
            }

            try
            {
                if (fileDataAltStream != null)
                {
                    // The layout mirrors the main file but is slimmer. Each country has one
                    // alternates string, then per state one alternates string, then per city an
                    // alternates string, latitude, longitude and population.
                    BinaryReader fileDataAltReader = new BinaryReader(fileDataAltStream);

                    int countriesAltCount = fileDataAltReader.ReadInt32();
                    for (int j = 0; j < countriesAltCount; j++)
                    {
                        // Read country
                        string[] countryAlternatesStr = (from name in fileDataAltReader.ReadString().Split(',') select name.Replace(@"|", ",")).ToArray();
                        // If no country matches, reading still goes on through its states and
                        // cities so the stream stays aligned with the next country.
                        Country country = TypeToolkit.Get(Countries, countryAlternatesStr);

                        int statesAltCount = fileDataAltReader.ReadInt32();
                        for (int i = 0; i < statesAltCount; i++)
                        {
                            // Read state
                            List<State> states = null;
                            // The state name is read in any case, so the cities that follow stay
                            // aligned; it is looked up only when the country was matched.
                            string[] stateAlternatesStr = (from name in fileDataAltReader.ReadString().Split(',') select name.Replace(@"|", ",")).ToArray();
                            if (country != null)
                            {
                                states = TypeToolkit.Get(country.StatesAlt, stateAlternatesStr);
                            }

                            // The city count is read even for unmatched states, for the same
                            // alignment reason.
                            int citiesAltCount = fileDataAltReader.ReadInt32();
                            for (int k = 0; k < citiesAltCount; k++)
                            {
                                // Read city
                                string[] cityAlternatesStr = fileDataAltReader.ReadString().Split(',');
                                // The coordinates and population are read before the match check
                                // so every record consumes its full length.
                                float cityLatitude = (float)fileDataAltReader.ReadDouble();
                                float cityLongitude = (float)fileDataAltReader.ReadDouble();
                                long cityPopulation = fileDataAltReader.ReadInt64();

                                // Split always returns at least one element, so only a missing
                                // state match skips the record.
                                if (states != null && cityAlternatesStr.Length >= 1)
                                {
                                    bool found = false;
                                    // The first entry is the primary name. The remaining names
                                    // become alternates only if a new city has to be created.
                                    List<string> cityAlternates = cityAlternatesStr.ToList();
                                    cityAlternates.RemoveAt(0);

                                    foreach (State state in states)
                                    {
                                        // Matching states are tried in order, looking the city up
                                        // by all names including the primary one. The first state
                                        // that yields a city ends the search.
                                        List<City> cities = TypeToolkit.Get(state.CitiesAlt, cityAlternatesStr);
                                        if (cities != null)
                                        {
                                            if (object.Equals(cityLatitude, 0d) || object.Equals(cityLongitude, 0d))
                                                cities = cities.Where(c => Math.Abs(c.Latitude - cityLatitude) < 1 && Math.Abs(c.Longitude - cityLongitude) < 1).ToList();
                                        }

                                        if (cities != null && cities.Count > 0)
                                        {
                                            City city = cities[0];
                                            List<string> oldNames = (new[] { city.Name, city.AsciiName }).ToList();
                                            oldNames.AddRange(city.AlternateNames);
                                            // Only names the city does not already have are added,
                                            // compared case-insensitively. For an incoming
                                            // "Alpha,Beta,Gamma" and a city whose name and ASCII
                                            // name are "Alpha" and which already has "Beta", only
                                            // "Gamma" is added.
                                            string[] newAlternatesStr = (from n in cityAlternatesStr.ToList() where Array.FindIndex(oldNames.ToArray(), t => t.Equals(n, StringComparison.InvariantCultureIgnoreCase)) < 0 select n).ToArray();
                                            // New names go into the first matched state's table,
                                            // even when the city was found through a later state.
                                            TypeToolkit.Add(states[0].CitiesAlt, newAlternatesStr, city);
                                            TypeToolkit.Add(country.CitiesAlt, newAlternatesStr, city);
                                            TypeToolkit.Add(WorldCitiesAlt, newAlternatesStr, city);
                                            found = true;
                                            break;
                                        }
                                    }

                                    // With no existing city found, the record becomes a new city
                                    // under the first matched state. It has no postal codes, and
                                    // its name doubles as its ASCII name.
                                    if (states.Count > 0 && !found)
                                    {
                                        City city = new City()
                                        {
                                            Name = cityAlternatesStr[0], AsciiName = cityAlternatesStr[0], AlternateNames = cityAlternates.ToArray(), Latitude = cityLatitude, Longitude = cityLongitude, Population = cityPopulation, PostalCodes = new string[0]
                                        };
                                        TypeToolkit.Add(states[0].Cities, city.AsciiName, city, (city2) => city.Population > city2.Population);
                                        TypeToolkit.Add(states[0].CitiesAlt, new string[] { city.Name, city.AsciiName }.Concat(city.AlternateNames).ToArray(), city);
                                        TypeToolkit.Add(country.Cities, city.AsciiName, city, (city2) => city.Population > city2.Population);
                                        TypeToolkit.Add(country.CitiesAlt, new string[] { city.Name, city.AsciiName }.Concat(city.AlternateNames).ToArray(), city);
                                        TypeToolkit.Add(WorldCities, city.AsciiName, city, (city2) => city.Population > city2.Population);
                                        TypeToolkit.Add(WorldCitiesAlt, new string[] { city.Name, city.AsciiName }.Concat(city.AlternateNames).ToArray(), city);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // As above, both the wrapper and the raw compressed stream are closed even when
                // reading fails.
                if (fileDataAltStream != null)
                    fileDataAltStream.Close();
                if (fileDataAltGzStream != null)
                    fileDataAltGzStream.Close();
            }

            Log.WriteToLog(LogArea.Settings, LogCommand.AddMethodExitNote, "AdHocSettings", "EnsureMapsInitialized");
            // Success is cached only after both resources have been processed without an
            // exception.
            return (bool)(_mapsInitialized = true);
		}

        #region Internal functions

        /// <summary>
        /// Reading one XmlNode data set
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="attrName"></param>
        /// <param name="attrVal"></param>
        private static void ReadXMLNode(XmlReader reader, string attrName, string attrVal)
        {
            // Advances past the current node, which is the Property element whose name and value
            // attributes the caller passed in.
            reader.Read();

            //read items, if any        
            ArrayList items = new ArrayList();
            Hashtable nameItems = new Hashtable();
            // Gathers child entries until the next Property element or the end of input. Item
            // values keep their order; for NameItem entries a repeated Name keeps the last value.
            while (!reader.EOF && reader.Name != "Property")
            {
                if (reader.Name == "Item")
                {
                    items.Add(reader.GetAttribute("Value"));
                }
                if (reader.Name == "NameItem")
                {
                    nameItems[reader.GetAttribute("Name")] = reader.GetAttribute("Value");
                }
                reader.Read();
            }

            // Without Item children, a comma-separated attribute value becomes the item list. For
            // example "640, 480" yields "640" and "480" after trimming.
            if (items.Count == 0 && attrVal != null)
            {
                string[] attrValues = attrVal.Split(',');
                if (attrValues.Length > 0)
                {
                    for (int i = 0; i < attrValues.Length; i++)
                    {
                        items.Add(attrValues[i].Trim());
                    }
                }
            }

            // GetProperty with only a name finds public members. An unknown name is silently
            // ignored, as is a read-only property.
            PropertyInfo property = typeof(AdHocSettings).GetProperty(attrName);
            if (property != null)
            {
                if (property.CanWrite)
                {
                    object value = null;
                    // The target type is chosen by comparing the property type's name string
                    // against each case below.
                    switch (Utility.TypeToString(property.PropertyType))
                    {
                        case "System.String":
                            // Strings take the raw attribute value unchanged, including null.
                            value = attrVal;
                            break;
                        case "System.String[]":
                            string[] itemStrings = new string[items.Count];
                            for (int i = 0; i < items.Count; i++)
                            {
                                itemStrings[i] = (string)items[i];
                            }
                            value = itemStrings;
                            break;
                        case "System.Boolean":
                            // Convert raises FormatException on unparsable text, and these cases
                            // do not catch it, so it reaches the caller.
                            value = Convert.ToBoolean(attrVal);
                            break;
                        case "System.Int32":
                            value = Convert.ToInt32(attrVal);
                            break;
                        case "System.Double":
                            value = Convert.ToDouble(attrVal);
                            break;
                        case "System.Web.UI.WebControls.Unit":
                            value = Unit.Parse(attrVal);
                            break;
                        // A size needs exactly two items, for example "640, 480" gives width 640
                        // and height 480. Any other count leaves the value null.
                        case "System.Drawing.Size":
                            if (items.Count == 2)
                            {
                                int width = Convert.ToInt32((string)items[0]);
                                int height = Convert.ToInt32((string)items[1]);
                                value = new System.Drawing.Size(width, height);
                            }
                            break;
                        // Only the first character is kept; an empty or null value leaves the
                        // property unchanged.
                        case "System.Char":
                            if (!String.IsNullOrEmpty(attrVal))
                                value = attrVal[0];
                            break;
                        case "System.Collections.Specialized.NameValueCollection":
                            value = new NameValueCollection();
                            // Hashtable enumeration order is not defined, so entries may be added
                            // in a different order than they appear in the XML.
                            foreach (string key in nameItems.Keys)
                            {
                                ((NameValueCollection)value).Add(key, (string)nameItems[key]);
                            }
                            break;
                        case "NameDistinctValueCollection":
                            value = new NameDistinctValueCollection();
                            foreach (string key in nameItems.Keys)
                            {
                                ((NameDistinctValueCollection)value).Add(key, (string)nameItems[key]);
                            }
                            break;
                        case "System.Collections.Specialized.StringCollection":
                            value = new StringCollection();
                            foreach (string s in items)
                            {
                                ((StringCollection)value).Add(s);
                            }
                            break;
                        // An unparsable enum name is logged together with the property name and
                        // value. The value stays null, so the property keeps its current setting.
                        case "System.Enum":
                            try
                            {
                                value = Enum.Parse(property.PropertyType, attrVal);
                            }
                            catch(Exception e)
                            {
                                Log.WriteError(Log.AddStringValues(new string[] { "attrName", attrName, "attrVal", attrVal }), e);
                            }
                            break;
                    }
                    // A null value is never written, so a missing or invalid entry leaves the
                    // existing setting in place.
                    if (value != null)
                    {
                        property.SetValue(property, value, null);
                    }
                }
            }
        }

        /// <summary>
        /// Standard Xml navigation: Move the XmlReader to the specified element
        /// </summary>
        /// <param name="reader">The reader in which to move.</param>
        /// <param name="elementName">target element name</param>
        /// <returns>True if the element was found; false if the element was not found.</returns>
        private static bool ReadToFollowing(XmlReader reader, String elementName)
        {
            // Reading starts by advancing, so a reader already positioned on a matching element
            // skips it and finds the next one. It returns false once input is exhausted.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && elementName == reader.Name)
                    return true;
            }
            return false;
        }

        #endregion
    }
}
