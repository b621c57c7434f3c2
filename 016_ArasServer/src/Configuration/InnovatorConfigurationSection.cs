/*
 * Maps the application's Innovator configuration section onto typed configuration elements and
 * turns its conversion part into the serializable contract. The section exposes a Conversion
 * element holding a collection of cycle entries, plus a collection of default vault entries. Each
 * collection keeps its own list of the elements it creates and enumerates that list through a
 * typed enumerator. LoadConversionConfiguration walks the cycle collection through that enumerator
 * and copies each cycle's values into an Agent.Configuration.ProcessingCycle under one Conversion.
 */
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

using Aras.Server.Agent.Configuration;

namespace Aras.Server.Configuration
{
    public class InnovatorConfigurationSection : ConfigurationSection
    {
        #region Properties

        ///<summary>Configuration options for converting files</summary>
        [ConfigurationProperty("Conversion")]
        public ConversionElement Conversion
        {
            get
            {
                return (ConversionElement)base["Conversion"];
            }
            set
            {
                base["Conversion"] = value;
            }
        }

        ///<summary>
        /// Default Vault names and ids can be configured on this element.
        /// </summary>
        [ConfigurationProperty("DefaultVaults")]
        public DefaultVaultCollection DefaultVaults
        {
            get
            {
                return (DefaultVaultCollection)base["DefaultVaults"];
            }
        }
        #endregion

        /// <summary>
        /// Loads the conversion configuration.
        /// </summary>
        /// <param name="configSection">The config section.</param>
        /// <returns></returns>
        public static InnovatorConversionConfiguration LoadConversionConfiguration(ConfigurationSection configSection)
        {
            // The explicit cast throws InvalidCastException for any other section type; only a
            // null argument passes it and reaches the null check.
            InnovatorConfigurationSection configurationSection =
                    (InnovatorConfigurationSection) configSection;

            if (configurationSection == null)
            {
                return null;
            }

            // Values are copied field by field; Password is passed exactly as stored, with no
            // getpwd decoding on this path, and ToArray builds the contract objects once at this
            // point.
            return new InnovatorConversionConfiguration
            {
                Conversion = new Agent.Configuration.Conversion
                {
                    ProcessingCycles =
                        configurationSection.Conversion.ProcessingCycles.
                        Select(pc =>
                            new Agent.Configuration.ProcessingCycle {
                                DB = pc.DB,
                                Interval = pc.Interval,
                                MaxBatch = pc.MaxBatch,
                                Password = pc.Password,
                                User = pc.User,
                                ConversionRuleName = pc.ConversionRuleName}
                        ).ToArray()
                }
            };
        }
    }

    /// <summary>
    /// Wraps the cycle collection so the XML nests cycle entries under a ProcessingCycles element
    /// inside Conversion.
    /// </summary>
    public class ConversionElement : ConfigurationElement
    {
        [ConfigurationProperty("ProcessingCycles")]
        public ProcessingCycleCollection ProcessingCycles
        {
            get
            {
                return (ProcessingCycleCollection)base["ProcessingCycles"];
            }
        }
    }

    /// <summary>
    /// BasicMap with AddItemName cycle means entries are written as cycle elements directly inside
    /// ProcessingCycles, without add or clear tags.
    /// </summary>
    [ConfigurationCollection(typeof(ProcessingCycleCollection), AddItemName = "cycle", CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class ProcessingCycleCollection : ConfigurationElementCollection, System.Collections.Generic.IEnumerable<ProcessingCycle>
    {
        /// <summary>
        /// Every element that CreateNewElement produces lands here in creation order; the typed
        /// enumerator returns this list instead of the base collection's contents.
        /// </summary>
        private readonly System.Collections.Generic.List<ProcessingCycle> _list;

        public ProcessingCycleCollection()
        {
            _list = new System.Collections.Generic.List<ProcessingCycle>();
        }

        protected override ConfigurationElement CreateNewElement()
        {
            ProcessingCycle cycle = new ProcessingCycle();
            _list.Add(cycle);
            return cycle;
        }

        /// <summary>
        /// The key joins rule name and DB, e.g. rule X with DB Main gives X_Main; with the empty
        /// default rule name it is _Main. Two cycles with the same pair share one key in the base
        /// collection.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            ProcessingCycle cycle = (ProcessingCycle)element;
            return string.Format(CultureInfo.InvariantCulture, "{0}_{1}", cycle.ConversionRuleName, cycle.DB);
        }

        /// <summary>
        /// new hides the base enumerator, so the list is used only through this static type or
        /// IEnumerable&lt;ProcessingCycle&gt;; plain IEnumerable still reaches the base one.
        /// </summary>
        public new System.Collections.Generic.IEnumerator<ProcessingCycle> GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }

    /// <summary>
    /// Represents an element / cycel of configuration parameters for an Innovator conversion processing thread
    /// </summary>
    public class ProcessingCycle : ConfigurationElement
    {
        /// <summary>
        /// The name of the Innovator vault for this processing cycle
        /// </summary>
        [ConfigurationProperty("DB", IsRequired = true)]
        public string DB
        {
            get
            {
                return (string)base["DB"];
            }
            set
            {
                base["DB"] = value;
            }
        }

        /// <summary>
        /// The username used to athenticate with the Innovator instance for this conversion cycle
        /// </summary>

        [ConfigurationProperty("User", DefaultValue = "vadmin")]
        public string User
        {
            get
            {
                return (string)base["User"];
            }
            set
            {
                base["User"] = value;
            }
        }

        /// <summary>
        /// The password used to athenticate with the Innovator instance for this conversion cycle
        /// </summary>

        [ConfigurationProperty("Password", DefaultValue = "vadmin")]
        public string Password
        {
            get
            {
                return (string)base["Password"];
            }
            set
            {
                base["Password"] = value;
            }
        }

        /// <summary>
        /// The default is written as the string 3000 and converted to int by the property's type;
        /// the validator rejects values below 3000.
        /// </summary>
        [ConfigurationProperty("Interval", DefaultValue = "3000")]
        [IntegerValidator(MinValue=3000)]
        public int Interval
        {
            get
            {
                return (int)base["Interval"];
            }
            set
            {
                base["Interval"] = value;
            }
        }

        /// <summary>
        /// A batch holds at least one item; the default is 1.
        /// </summary>
        [ConfigurationProperty("MaxBatch", DefaultValue = "1")]
        [IntegerValidator(MinValue=1)]
        public int MaxBatch
        {
            get
            {
                return (int)base["MaxBatch"];
            }
            set
            {
                base["MaxBatch"] = value;
            }
        }


        /// <summary>
        /// If present, the conversion settings will be found from a Conversion Rule item with the specified name.  The properties specified here will be used as default
        /// values for any properties that are not found on the rule.
        /// </summary>
        [ConfigurationProperty("ConversionRuleName", DefaultValue = "")]
        public string ConversionRuleName
        {
            // With the empty default, this cycle's collection key is an underscore followed by DB.
            get
            {
                return (string)base["ConversionRuleName"];
            }
            set
            {
                base["ConversionRuleName"] = value;
            }
        }

    }

    ///<summary>Collection of DefaultVault objects that store configuration for default vaults</summary>
    [ConfigurationCollection(typeof(DefaultVaultCollection), AddItemName = "vault", CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class DefaultVaultCollection : ConfigurationElementCollection, System.Collections.Generic.IEnumerable<DefaultVault>
    {
        /// <summary>
        /// Same pattern as the cycle collection: filled by CreateNewElement and returned by the
        /// typed enumerator.
        /// </summary>
        private readonly System.Collections.Generic.List<DefaultVault> _list;

        public DefaultVaultCollection()
        {
            _list = new System.Collections.Generic.List<DefaultVault>();
        }

        protected override ConfigurationElement CreateNewElement()
        {
            DefaultVault vault = new DefaultVault();
            _list.Add(vault);
            return vault;
        }

        /// <summary>
        /// Vaults are keyed by DB alone, matching IsKey on DefaultVault.DB.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((DefaultVault)element).DB;
        }

        public new System.Collections.Generic.IEnumerator<DefaultVault> GetEnumerator()
        {
            return _list.GetEnumerator();
        }
    }

    /// <summary>
    /// One default vault entry; ID is an empty string when the attribute is absent.
    /// </summary>
    public class DefaultVault : ConfigurationElement
    {
        /// <summary>
        /// The short name for the default vault.
        /// </summary>
        [ConfigurationProperty("DB", IsKey = true, IsRequired = true)]
        public string DB
        {
            get
            {
                return (string)base["DB"];
            }
            set
            {
                base["DB"] = value;
            }
        }

        /// <summary>
        /// The id of the default vault.
        /// </summary>
        [ConfigurationProperty("ID", DefaultValue = "")]
        public string Id
        {
            get
            {
                return (string)base["ID"];
            }
            set
            {
                base["ID"] = value;
            }
        }
    }
}
