/*
 * Plain data-contract types that carry conversion settings between components.
 * InnovatorConversionConfiguration wraps one Conversion, whose ProcessingCycles are typed as the
 * IProcessingCycleSettings interface, and ProcessingCycle is the concrete entry. ProcessingCycle
 * is registered as a known type so the contract serializer can write and read entries held behind
 * that interface.
 */
using System.Collections.Generic;

using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using System.Runtime.Serialization;

using Aras.Server.Agent;

using Aras.ConversionFramework;
using Aras.ConversionFramework.Settings;

namespace Aras.Server.Agent.Configuration
{
    [DataContract]
    public class InnovatorConversionConfiguration
    {
        [DataMember]
        public Conversion Conversion { get; set; }
    }

    /// <summary>
    /// Represents conversion settings
    /// </summary>
    [DataContract]
    [KnownType(typeof(ProcessingCycle))]
    [SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces")]
    public class Conversion : IConversionSettings
    {
        /// <summary>
        /// The declared element type is an interface, so round-tripping depends on the KnownType
        /// entry on this class; other implementations would need their own.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        [DataMember]
        public IEnumerable<IProcessingCycleSettings> ProcessingCycles { get; set; }
    }

    [DataContract]
    public class ProcessingCycle : Aras.ConversionFramework.Settings.IProcessingCycleSettings
    {
        [DataMember]
        public string DB { get; set; }

        [DataMember]
        public string User { get; set; }

        [DataMember]
        public string Password { get; set; }

        /// <summary>
        /// Copied unchanged from the configuration element, whose validator requires at least 3000;
        /// nothing here checks the value.
        /// </summary>
        [DataMember]
        public int Interval { get; set; }

        [DataMember]
        public int MaxBatch { get; set; }

        [DataMember]
        public string ConversionRuleName { get; set; }
    }
}
