/*
 * Reads a replication configuration file into an XML document and replaces each pwd attribute on
 * rnode elements with the result of DBUtil.getpwd. It then packs the root element's markup, the
 * fixed default timeout and batch size, and the caller's service address into a serializable data
 * contract object.
 */
using System;
using System.Xml;

using System.Diagnostics.CodeAnalysis;
using Aras.Server.Agent;
using System.Runtime.Serialization;

namespace Aras.Server.Agent.Configuration
{
    /// <summary>
    /// Represents replication parameters
    /// </summary>
    [DataContract]
    public class ReplicationParameters
    {
        public const int VaultTimeoutDefault = 5000;
        public const int MaxBatchSizeDefault = 25;

        [DataMember]
        public string ConfigXml { get; set; }

        [DataMember]
        public Uri RequestUri { get; set; }

        [DataMember]
        public int MaxBatchSize { get; set; }

        [DataMember]
        public int DefaultVaultTimeout { get; set; }

        #region Methods
        [SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
        [SuppressMessage("Aras.Rules", "ArasRule2:DoNotCreateXmlDocument")]
        public static ReplicationParameters Load(XmlDocument doc, string replicationConfigPath, Uri serviceToInnovatorAddress)
        {
            // A caller can pass its own document and inspect it afterwards; otherwise a new one is
            // created.
            if (doc == null)
            {
                doc = new XmlDocument();
            }
            // With no resolver, Load does not fetch external resources such as DTDs referenced by
            // the file.
            doc.XmlResolver = null;
            doc.Load(replicationConfigPath);
            // The pattern "//rnode" matches rnode elements at any depth; nodes without a pwd
            // attribute are left as they are.
            var elementList = doc.SelectNodes("//rnode");
            foreach (XmlNode currentNode in elementList)
            {
                var attribute = currentNode.Attributes["pwd"];
                if (attribute != null)
                {
                    attribute.Value = DBUtil.getpwd(attribute.Value);
                }
            }

            // ConfigXml is taken after the loop, so its markup carries the values getpwd returned.
            return new ReplicationParameters
            {
                ConfigXml = doc.DocumentElement.OuterXml,
                DefaultVaultTimeout = VaultTimeoutDefault,
                MaxBatchSize = MaxBatchSizeDefault,
                RequestUri = serviceToInnovatorAddress
            };
        }
        #endregion
    }
}
