/*
 * Reads suppression XML from the file whose path joins the base folder with the given file name.
 */
namespace Aras.Server.ItemAnalysis.Suppressions
{
  using System.IO;

  internal sealed class SuppressionFileManager : ISuppressionContentManager
  {
    private readonly string _suppressionFilePath;

    public SuppressionFileManager(string baseFolderPath, string suppressionFileName)
    {
      _suppressionFilePath = Path.Combine(baseFolderPath, suppressionFileName);
    }

    public string ReadSuppressionXmlContents()
    {
      // A missing file yields an empty string rather than an exception, and SuppressionManager
      // treats empty text as having no rules.
      if (string.IsNullOrEmpty(_suppressionFilePath) || !File.Exists(_suppressionFilePath))
      {
        return string.Empty;
      }

      using (var reader = new StreamReader(_suppressionFilePath))
      {
        return reader.ReadToEnd();
      }
    }
  }
}
