/*
 * Builds locale format settings by layering JSON taken from per-locale script files. A derived
 * class supplies the directory and file name. The locale constructor reads the root file and then
 * each longer prefix of the locale. Mixin copies only non-null fields, so each more specific file
 * overrides the less specific ones before it. The result can be copied with Clone or written back
 * out as JSON.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Aras.Client.HttpHandlers.MetaDataInfo
{
  [DataContract]
  public abstract class AFormatInfo
  {
    protected abstract string SourceDirectoryPath { get; }

    protected abstract string SourceFileName { get; }

    internal AFormatInfo()
    {
    }

    [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
    internal AFormatInfo(string locale)
    {
      // mixin has to care about inheritance, that's why at first root and only then further specific locale
      AFormatInfo baseSettings = GetFormatInfoFromJson("root");
      Mixin(baseSettings);

      // For "en-US" the loop tries "en" and then "en-US"; a level whose file is missing yields
      // null and is skipped.
      string[] tokens = locale.Split('-');
      string qualifiedLocale = string.Empty;
      foreach (string token in tokens)
      {
        qualifiedLocale += (string.IsNullOrEmpty(qualifiedLocale) ? string.Empty : "-") + token;

        AFormatInfo settings = GetFormatInfoFromJson(qualifiedLocale);
        if (settings != null)
        {
          Mixin(settings);
        }
      }
    }

    public void Mixin(AFormatInfo source)
    {
      // Only non-public instance fields declared on the runtime type itself are copied, so fields
      // of intermediate base classes are not merged; a null in the source never erases a value
      // already set.
      foreach (FieldInfo field in GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
      {
        object value = field.GetValue(source);
        if (value != null)
        {
          field.SetValue(this, value);
        }
      }
    }

    public object Clone()
    {
      var instance = (AFormatInfo)Activator.CreateInstance(GetType());
      instance.Mixin(this);
      return instance;
    }

    public string ToJson()
    {
      return SerializeToJson(this);
    }

    private static string SerializeToJson(AFormatInfo obj)
    {
      // Using the runtime type lets the data members of the derived class appear in the output.
      var jsonSerializer = new DataContractJsonSerializer(obj.GetType());
      using (var ms = new MemoryStream())
      {
        jsonSerializer.WriteObject(ms, obj);
        return Encoding.UTF8.GetString(ms.ToArray());
      }
    }

    private AFormatInfo GetFormatInfoFromJson(string locale)
    {
      bool isRoot = String.Compare(locale, "root", StringComparison.OrdinalIgnoreCase) == 0;
      string baseDirectory = Path.GetFullPath(string.IsNullOrEmpty(SourceDirectoryPath) ? "." : SourceDirectoryPath);
      // The root file lives directly in the directory, while every other locale is one
      // subdirectory deeper, such as "fr" joined with SourceFileName.
      string sourcePath = Path.GetFullPath(Path.Combine(SourceDirectoryPath, isRoot ? string.Empty : locale, SourceFileName));

      // A locale whose combined path resolves outside the base directory, for example one
      // containing "..", is treated like a missing file.
      if (!IsWithinDirectory(sourcePath, baseDirectory) || !File.Exists(sourcePath))
      {
        return null;
      }

      string content;
      using (var streamReader = new FileStream(sourcePath, FileMode.Open, FileAccess.Read))
      {
        content = new StreamReader(streamReader).ReadToEnd();
        content = getPureJsonString(content, isRoot);
      }

      using (Stream sourceStream = GenerateStreamFromString(content))
      {
        var jsonSerializer = new DataContractJsonSerializer(GetType());
        return (AFormatInfo)jsonSerializer.ReadObject(sourceStream);
      }
    }

    private static bool IsWithinDirectory(string path, string directory)
    {
      // Appending the separator stops a sibling such as "base2" from matching a base directory
      // named "base".
      string prefix = directory.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)
        ? directory
        : directory + Path.DirectorySeparatorChar;
      return path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
    }

    [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
    private static Stream GenerateStreamFromString(string input)
    {
      var stream = new MemoryStream();
      // The writer is flushed but not disposed, because disposing it would close the stream being
      // returned; Position is reset so reading starts at the first byte.
      var writer = new StreamWriter(stream);
      writer.Write(input);
      writer.Flush();
      stream.Position = 0;

      return stream;
    }

    private static string getPureJsonString(string dojoJsFileText, bool removeRoot)
    {
      // Keeps the text from the first "{" to the last "}", dropping any wrapping call. For the
      // root file, one more brace level is removed: from f({ root: { "a": 1 } }) the first pass
      // gives { root: { "a": 1 } }, and the second pass, searching from index 1 and before the
      // final character, gives { "a": 1 }.
      int start = dojoJsFileText.IndexOf("{", StringComparison.OrdinalIgnoreCase);
      int end = dojoJsFileText.LastIndexOf("}", StringComparison.OrdinalIgnoreCase);

      if (start < 0 || end < 0 || start > end)
      {
        throw new ArgumentOutOfRangeException("Corrupted dojoJsFileText, start=" + start + ", end=" + end);
      }

      string jsonResult = dojoJsFileText.Substring(start, end - start + 1);

      if (removeRoot)
      {
        start = jsonResult.IndexOf("{", 1, StringComparison.OrdinalIgnoreCase);
        end = jsonResult.LastIndexOf("}", jsonResult.Length - 2, StringComparison.OrdinalIgnoreCase);

        if (start < 0 || end < 0 || start > end)
        {
          throw new ArgumentOutOfRangeException("Corrupted root dojoJsFileText, start=" + start + ", end=" + end);
        }

        jsonResult = jsonResult.Substring(start, end - start + 1);
      }

      return jsonResult;
    }
  }
}
