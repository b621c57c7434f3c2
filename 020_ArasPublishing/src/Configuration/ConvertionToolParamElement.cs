using System.Configuration;

namespace Aras.Publishing.Configuration
{
/// <summary>
/// &lt;ConvertionTool path="..."/&gt;: the path of the PDF conversion tool's executable.
/// </summary>
public class ConvertionToolParamElement : ConfigurationElement
{
  [ConfigurationProperty("path", IsRequired = true)]
  public string Path
  {
      get { return (string)this["path"]; }
      set { this["path"] = value; }
  }
}
}
