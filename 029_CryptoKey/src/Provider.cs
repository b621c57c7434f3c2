using System;
using System.IO;
using System.Reflection;

namespace CryptoKey
{
    /// <summary>
    /// Provider. Contains public RSA key to decode signature.
    /// </summary>
    public static class Provider
    {
        /// <summary>
        /// Public RSA key to decode signature.
        /// </summary>
        public static String RsaPublicKeyXmlString
        {
            get
            {
                var assembly = Assembly.GetExecutingAssembly();
                var resourceNames = assembly.GetManifestResourceNames();

                string output;
                // Takes the first embedded resource whatever its name, so this assembly must embed
                // the key as its only resource. With no resources, indexing throws. The resource
                // is read again on every get.
                using (var reader = new StreamReader(assembly.GetManifestResourceStream(resourceNames[0])))
                {
                    output = reader.ReadToEnd();
                }

                return output;
            }
        }
    }
}
