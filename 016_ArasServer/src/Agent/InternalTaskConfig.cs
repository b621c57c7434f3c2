using System.Runtime.Serialization;

namespace Aras.Server.Agent
{
    /// <summary>
    /// Represents internal task config
    /// </summary>
    [DataContract]
    public class InternalTaskConfig
    {
        /// <summary>
        /// Gets or sets the agent service query interval.
        /// </summary>
        /// <value>The agent service query interval.</value>
        [DataMember]
        public int AgentServiceQueryInterval { get; set; }
    }
}
