namespace Aras.Server.ItemAnalysis.Suppressions
{
  /// <summary>
  /// A source of suppression XML text, such as a file on disk.
  /// </summary>
  internal interface ISuppressionContentManager
  {
    string ReadSuppressionXmlContents();
  }
}
