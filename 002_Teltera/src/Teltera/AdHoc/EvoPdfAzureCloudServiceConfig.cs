/*
 * Holds the host, port and optional password of the remote conversion service. The password
 * defaults to empty, which EvoAzurePdfGenerator treats as no password, while an empty host makes
 * that generator's constructor throw.
 */
using System;

namespace Teltera.AdHoc
{
   [Serializable]
   public class EvoPdfAzureCloudServiceConfig
   {
      public string WebServiceIp { get; set; }

      [CLSCompliant(false)]
      public uint WebServicePort { get; set; }

      public string WebServicePassword { get; set; }

      [CLSCompliant(false)]
      public EvoPdfAzureCloudServiceConfig(
         string webServiceIp, 
         uint webServicePort,
         string webServicePassword = "")
      {
         this.WebServiceIp = webServiceIp;
         this.WebServicePort = webServicePort;
         this.WebServicePassword = webServicePassword;
      }
   }
}
