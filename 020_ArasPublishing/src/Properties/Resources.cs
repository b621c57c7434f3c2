/*
 * Reads the embedded Publishing.css resource into a byte array by copying its manifest stream
 * through a MemoryStream.
 */
using System.IO;

namespace Aras.Publishing.Properties
{
    /// <summary>The assembly's resources: Publishing, the base CSS of published HTML (Publishing.css).</summary>
    internal static class Resources
    {
        internal static byte[] Publishing
        {
            get
            {
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("Aras.Publishing.Properties.Publishing.css"))
                using (var bytes = new MemoryStream())
                {
                    // Every get reads the resource again; nothing is cached between calls.
                    stream.CopyTo(bytes);
                    return bytes.ToArray();
                }
            }
        }
    }
}
