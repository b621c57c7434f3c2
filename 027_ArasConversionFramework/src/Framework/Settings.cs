using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Aras.ConversionFramework.Settings
{
    /// <summary>The conversion settings of the agent: its processing cycles.</summary>
    public interface IConversionSettings
    {
        IEnumerable<IProcessingCycleSettings> ProcessingCycles { get; }
    }

    /// <summary>
    /// One processing cycle: the database and user it works as, the interval between runs (ms), the
    /// most tasks taken per run, and the rule whose tasks it takes (all rules when empty).
    /// </summary>
    public interface IProcessingCycleSettings
    {
        string DB { get; }
        string User { get; }
        string Password { get; }
        int Interval { get; }
        int MaxBatch { get; }
        string ConversionRuleName { get; }
    }
}

namespace Aras.ConversionFramework.Messages
{
    /// <summary>A notification sent to the agent.</summary>
    [DataContract]
    [KnownType(typeof(OnCreateConversionTaskMessage))]
    public class MessageBase
    {
    }

    /// <summary>Sent when a conversion task of the named rule was created: the cycle of that rule runs at once.</summary>
    [DataContract]
    public class OnCreateConversionTaskMessage : MessageBase
    {
        [DataMember]
        public string ConversionRuleName { get; set; }
    }
}

namespace Aras.ConversionFramework.Exceptions
{
    /// <summary>A conversion the conversion server or the PLM server refused or failed.</summary>
    public class ConversionException : System.Exception
    {
        public ConversionException(string message)
            : base(message)
        {
        }
    }
}
