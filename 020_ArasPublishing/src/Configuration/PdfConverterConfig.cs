using System.Configuration;

namespace Aras.Publishing.Configuration
{
/// <summary>
///  PDF conversion tool pdfConverter configurationsection, for readingsettings for pdf conversion tool.
/// </summary>
public class PdfConverterConfig : ConfigurationSection
{
  #region Attributes

  /// <summary>
  /// Gets or sets PDF conversion tool path value
  /// </summary>
  [ConfigurationProperty("ConvertionTool", IsRequired = true)]
  public ConvertionToolParamElement ConvertionTool
  {
      // The element name keeps the spelling "ConvertionTool", which config files must match
      // exactly.
      get { return (ConvertionToolParamElement)this["ConvertionTool"]; }
      set { this["ConvertionTool"] = value; }
  }
  #endregion
}
}
