/*
 * Classifies resource names as images or fonts by file extension, and opens resource streams
 * either from a file on disk or from this assembly's embedded resources. The two extension tables
 * are dictionaries used as sets: every value is 0 and only the keys are looked up.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Teltera.AdHoc;

namespace AdHoc.Toolkits
{
  internal class StaticResourceToolkit
  {
    private static readonly IDictionary<string, int> ImagesExtensions =
      new Dictionary<string, int>
        {
          { "JPEG", 0 },
          { "JFIF", 0 },
          { "EXIF", 0 },
          { "TIF", 0 },
          { "TIFF", 0 },
          { "RIF", 0 },
          { "GIF", 0 },
          { "BMP", 0 },
          { "PNG", 0 },
          { "JPG", 0 },
          { "BPG", 0 },
          { "SVG", 0 }
        };

    private static readonly IDictionary<string, int> FontsExtensions =
        new Dictionary<string, int>
        {
          { "TTF", 0 },
          { "WOFF", 0 },
          { "WOFF2", 0 },
          { "FNT", 0 },
          { "ABF", 0 },
          { "DFONT", 0 },
          { "ODTTF", 0 },
          { "TTC", 0 },
          { "MF", 0 },
          { "OTF", 0 },
          { "FON", 0 },
          { "PFA", 0 },
          { "SFP", 0 },
          { "COMPOSITEFONT", 0 },
          { "PFB", 0 },
          { "VNF", 0 },
          { "SFD", 0 },
          { "ACFM", 0 },
          { "AMFM", 0 },
          { "BDF", 0 },
          { "FOT", 0 },
          { "GDR", 0 },
          { "PFR", 0 },
          { "PMT", 0 },
          { "T65", 0 },
          { "TFM", 0 },
          { "VFB", 0 },
          { "XFN", 0 },
          { "PCF", 0 },
          { "GF", 0 },
          { "NFTR", 0 },
          { "EOT", 0 },
          { "PFM", 0 },
          { "MXF", 0 },
          { "SUIT", 0 },
          { "AFM", 0 },
          { "CHA", 0 },
          { "ETX", 0 },
          { "EUF", 0 },
          { "FFIL", 0 },
          { "GXF", 0 },
          { "LWFN", 0 },
          { "TTE", 0 },
          { "TXF", 0 },
          { "VLW", 0 },
          { "YTF", 0 },
          { "CHR", 0 },
          { "PK", 0 },
          { "F3F", 0 },
          { "MCF", 0 },
          { "XFT", 0 }
        };

    /// <summary>
    /// The extension is the text after the last dot, upper-cased with invariant culture, so
    /// "photo.jpg" gives "JPG" and matches. A name without a dot gives LastIndexOf -1 and a start
    /// of 0, so the whole name counts as the extension and "png" alone is valid. A trailing dot
    /// gives an empty extension and false.
    /// </summary>
    private static bool IsValidResource(string resourceName, IDictionary<string, int> validExtensions)
    {
      return !string.IsNullOrEmpty(resourceName) &&
        validExtensions != null &&
        validExtensions.Count > 0 &&
        validExtensions.ContainsKey(resourceName.Substring(resourceName.LastIndexOf(".") + 1).ToUpperInvariant());
    }

    public static bool IsValidImage(string resourceName)
    {
      return IsValidResource(resourceName, ImagesExtensions);
    }

    public static bool IsValidFont(string resourceName)
    {
      return IsValidResource(resourceName, FontsExtensions);
    }

    /// <summary>
    /// A custom file path from Utility takes priority over the embedded resource. The file is
    /// opened read-only with shared read access, and the caller must dispose the returned stream.
    /// </summary>
    public static Stream GetResourceStream(string name, bool dllResourceCheck = true)
    {
      // This fully qualified call goes to a class of the same name in the Teltera.AdHoc.Toolkits
      // namespace, not to this class.
      var customDllPath = Teltera.AdHoc.Toolkits.StaticResourceToolkit.GetDllResourcePath(name, false, dllResourceCheck);
      if (!string.IsNullOrEmpty(customDllPath))
        return File.Open(customDllPath, FileMode.Open, FileAccess.Read, FileShare.Read);

      // The embedded resource is looked up under "AdHoc." plus the name. GetManifestResourceStream
      // returns null when no resource has that name.
      return Assembly.GetExecutingAssembly().GetManifestResourceStream("AdHoc." + name);
    }
  }
}
