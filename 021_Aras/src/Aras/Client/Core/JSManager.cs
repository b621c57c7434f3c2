/*
 * Builds one text response that bundles JavaScript, CSS or SVG, driven by
 * IncludeNamespaceConfig.xml in the application's javascript folder. The constructor reads the
 * request's user agent into a BrowserInfo, loads the config and fills in the browser-specific path
 * marker. Each public entry point passes comma-separated names to GetItemsContent. Classes and
 * files go through GetItemWithDependencies, which emits dependencies before the item and uses
 * GetFileSrc for OS, browser and version conditions. SVG names go through GetSvgItems, which wraps
 * each file in a symbol element. A shared loadedFiles list stops a path being emitted twice, and
 * _bundleType, updated during the walk, decides LoadedContentType.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;
using System.Linq;
using Aras.Net;
using Aras.VeracodeAttributes;
using Newtonsoft.Json.Linq;
using System.Web;
using System.Web.Helpers;

namespace Aras.Client.Core
{
  public class JSManager
  {
    private enum BundleType
    {
      JavaScript,
      CSS,
      SVG
    }

    /// <summary>
    /// Stays null until a GetItemsContent call with a non-empty name list finishes. When several
    /// kinds are combined, the type set by the last non-empty call wins.
    /// </summary>
    public string LoadedContentType { get; private set; }
    private readonly string _browserCodeJsPath;
    /// <summary>
    /// Ends with a backslash so that config src values such as "core\a.js" can be appended
    /// directly; deduplication keys use this prefix plus src.
    /// </summary>
    private readonly string _jsCssPath = HttpRuntime.AppDomainAppPath + @"javascript\";
    private readonly string _includeNamespaceConfig;
    private readonly BrowserInfo _browserInfo;
    /// <summary>
    /// Overwritten as each item is resolved, and kept between calls on the same instance, so it
    /// reflects the most recently resolved item or SVG bundle.
    /// </summary>
    private BundleType _bundleType;
    private const string BrowserCodeMarker = "{BrowserCodeJSPath}";
    /// <summary>
    /// Built on the first SVG request only. Keys are paths relative to the images folder,
    /// upper-cased with forward slashes, e.g. images\icons\save.svg becomes "ICONS/SAVE.SVG", so
    /// lookups ignore case.
    /// </summary>
    private readonly Lazy<IDictionary<string, string>> _svgFilesMap =
      new Lazy<IDictionary<string, string>>(() => GetSvgFilesDictionary(Path.Combine(HttpRuntime.AppDomainAppPath, "images") + Path.DirectorySeparatorChar));
    /// <summary>
    /// Each instance has its own copy, and the marker replacement below changes only this in-memory
    /// document, never the file.
    /// </summary>
    private readonly XmlDocument _namespaceConfig = XmlHelper.CreateXmlDocument();
    
    public JSManager()
    {
      // Needs a live HttpContext, so constructing the class outside a request throws.
      _browserInfo = new BrowserInfo(HttpContext.Current.Request.UserAgent);
      // With BrowserCode "ch" this gives ..\BrowserCode\ch\javascript. An unrecognised user agent
      // leaves the code empty, giving ..\BrowserCode\\javascript.
      _browserCodeJsPath = string.Format(CultureInfo.InvariantCulture, @"..\BrowserCode\{0}\javascript", _browserInfo.BrowserCode);
      _includeNamespaceConfig = _jsCssPath + "IncludeNamespaceConfig.xml";
      _bundleType = BundleType.JavaScript;
      this._namespaceConfig.Load(this._includeNamespaceConfig);

      // replace {BrowserCodeJSPath} marker with the browser specific path like: ..\BrowserCode\ch\javascript
      var namespaceConfigNavigator = _namespaceConfig.CreateNavigator();
      // Matches every src attribute in the document that contains the marker anywhere in its
      // value.
      var srcNodesIterator = namespaceConfigNavigator.Select("//@src[contains(.,'" + BrowserCodeMarker + "')]");
      while (srcNodesIterator.MoveNext())
      {
        // The navigator of an XmlDocument is editable, so SetValue rewrites the attribute in
        // place.
        srcNodesIterator.Current.SetValue(srcNodesIterator.Current.Value.Replace(BrowserCodeMarker, _browserCodeJsPath));
      }
    }

    /// <summary>
    /// Two SVG files whose relative paths differ only in letter case produce the same key, and
    /// ToDictionary then throws.
    /// </summary>
    private static Dictionary<string, string> GetSvgFilesDictionary(string rootPath)
    {
      var rootUri = new Uri(rootPath);
      return Directory
        .EnumerateFiles(rootPath, "*.svg", SearchOption.AllDirectories)
        .ToDictionary(s => rootUri.MakeRelativeUri(new Uri(s)).OriginalString.ToUpperInvariant(), i => i);
    }

    public string GetClassContentWithDependencies(string classesName)
    {
      return GetItemsContent("class", classesName);
    }

    public string GetFileContentWithDependencies(string filesName)
    {
      return GetItemsContent("file", filesName);
    }

    /// <summary>
    /// Each GetItemsContent call here gets its own new loadedFiles list, so a file needed by both a
    /// class and a file item appears twice in the output.
    /// </summary>
    public string GetContentWithDependencies(string classesName, string filesName, string svgNames)
    {
      return GetItemsContent("class", classesName) +
        GetItemsContent("file", filesName) +
        GetItemsContent("svg", svgNames);
    }

    [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters")]
    public string GetClassContentWithDependencies(string classesName, out List<string> loadedFiles)
    {
      loadedFiles = new List<string>();
      return GetItemsContent("class", classesName, loadedFiles);
    }

    [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters")]
    public string GetFileContentWithDependencies(string filesName, out List<string> loadedFiles)
    {
      loadedFiles = new List<string>();
      return GetItemsContent("file", filesName, loadedFiles);
    }

    [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters")]
    public string GetContentWithDependencies(string classesName, string filesName, string svgNames, out List<string> loadedFiles)
    {
      // One list is shared by all three kinds, so duplicates are skipped across them. The caller
      // receives full paths: the javascript folder plus src for scripts and styles, and the
      // file-system path for SVGs.
      loadedFiles = new List<string>();
      return GetItemsContent("class", classesName, loadedFiles) +
        GetItemsContent("file", filesName, loadedFiles) +
        GetItemsContent("svg", svgNames, loadedFiles);
    }

    private void SetResponseContentType()
    {
      // This fallback is kept only if _bundleType holds a value outside the three cases.
      var loadedContentType = "text/plain";
      switch (_bundleType)
      {
        case BundleType.JavaScript:
          loadedContentType = "text/javascript";
          break;
        case BundleType.CSS:
          loadedContentType = "text/css";
          break;
        case BundleType.SVG:
          loadedContentType = "image/svg+xml";
          break;
      }
      LoadedContentType = loadedContentType;
    }

    private string GetFileContent(string fileName)
    {
      return GetFileContent(fileName, true);
    }

    private string GetFileContent(string fileName, bool isAddHeader)
    {
      string fileContent = string.Empty;
      var fullPath = this._jsCssPath + fileName;
      if (File.Exists(fullPath))
      {
        if (isAddHeader)
        {
          fileContent = Environment.NewLine + "/** " + fileName + " **/" + Environment.NewLine;
        }

        using (var sr = new StreamReader(fullPath))
        {
          fileContent += sr.ReadToEnd();
        }

        return fileContent;
      }
      return Environment.NewLine + "/** Error occured: \"" + fileName + "\" not found **/" + Environment.NewLine;
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    private string GetFileSrc(XmlNode itemNode)
    {
      string filePath = string.Empty;
      if (itemNode == null)
      {
        return filePath;
      }

      var srcNodeAttr = itemNode.Attributes["src"];
      if (srcNodeAttr == null || string.IsNullOrEmpty(srcNodeAttr.Value))
      {
        return filePath;
      }
      var osNodeAttr = itemNode.Attributes["os_condition"];
      // os_condition is a regex matched against Platform, which is "Windows", "MacOS", "Unknown"
      // or empty when no browser pattern matched.
      if (osNodeAttr != null && !Regex.IsMatch(this._browserInfo.Platform, osNodeAttr.Value, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
      {
        return filePath;
      }
      var browserCodeNodeAttr = itemNode.Attributes["browser_code_condition"];
      bool isConditionTrue = true;
      if (browserCodeNodeAttr != null)
      {
        if (!Regex.IsMatch(this._browserInfo.BrowserCode, browserCodeNodeAttr.Value, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
        {
          return filePath;
        }

        // Version limits are read only inside a browser_code_condition; without one they are
        // ignored.
        var minVersionNodeAttr = itemNode.Attributes["min_version_condition"];
        if (minVersionNodeAttr != null)
        {
          try
          {
            // Version is major.minor, e.g. "11.0". With min "10" the check passes. An empty or
            // unparsable version fails the condition instead of throwing.
            isConditionTrue = float.Parse(this._browserInfo.Version, CultureInfo.InvariantCulture) >= float.Parse(minVersionNodeAttr.Value, CultureInfo.InvariantCulture);
          }
          catch (Exception)
          {
            isConditionTrue = false;
          }
        }
        var maxVersionNodeAttr = itemNode.Attributes["max_version_condition"];
        if (maxVersionNodeAttr != null)
        {
          try
          {
            // Combined with the minimum result, so Version "11.0" with min "10" and max "10.5"
            // gives false.
            isConditionTrue = isConditionTrue && float.Parse(this._browserInfo.Version, CultureInfo.InvariantCulture) <= float.Parse(maxVersionNodeAttr.Value, CultureInfo.InvariantCulture);
          }
          catch (Exception)
          {
            isConditionTrue = false;
          }
        }
      }
      if (!isConditionTrue)
      {
        return filePath;
      }
      return srcNodeAttr.Value;
    }

    /// <summary>
    /// Each child of &lt;dependencies&gt; that has a usable src is loaded directly. Otherwise its
    /// element name ("class" or "file") and its name attribute are resolved recursively through
    /// GetItemWithDependencies, which may change _bundleType.
    /// </summary>
    private StringBuilder GetItemDependencies(XmlNode classOrFileNode, List<string> loadedFiles)
    {
      var sBuilder = new StringBuilder();
      var itemDependenciesNodes = classOrFileNode.SelectNodes("./dependencies/*");
      if (itemDependenciesNodes == null)
      {
        return sBuilder;
      }

      foreach (XmlElement nodeItem in itemDependenciesNodes)
      {
        string fileSrc = GetFileSrc(nodeItem);
        if (string.IsNullOrEmpty(fileSrc))
        {
          string dependencyType = nodeItem.LocalName;
          sBuilder.Append(GetItemWithDependencies(dependencyType, nodeItem.GetAttribute("name"), loadedFiles));
        }
        else if (!loadedFiles.Contains(_jsCssPath + fileSrc))
        {
          loadedFiles.Add(_jsCssPath + fileSrc);
          string dependencyContent = GetFileContent(fileSrc);
          if (_bundleType == BundleType.CSS)
          {
            // CSS url() references are relative to the stylesheet, so they are rebased before the
            // content is appended to the combined bundle.
            dependencyContent = FixUrls(dependencyContent, fileSrc);
          }
          sBuilder.Append(dependencyContent);
        }
      }
      return sBuilder;
    }

    /// <summary>
    /// Each found file becomes a &lt;symbol id="svg-name"&gt; inside a single &lt;svg&gt; root. A
    /// name with no file, or one already in loadedFiles, is skipped silently.
    /// </summary>
    private StringBuilder GetSvgItems(string svgNameList, List<string> loadedFiles)
    {
      var sBuilder = new StringBuilder();
      if (string.IsNullOrEmpty(svgNameList))
      {
        return sBuilder;
      }

      XmlDocument bundledSvgXmlDocument = XmlHelper.CreateXmlDocument("<svg/>");
      XmlElement bundledSvgDocumentElement = bundledSvgXmlDocument.DocumentElement;

      string[] namesArray = svgNameList.Split(',');
      foreach (string nameItem in namesArray)
      {
        var svgFileName = nameItem.Trim() + ".svg";
        string filePath;

        if (!string.IsNullOrEmpty(nameItem) &&
          _svgFilesMap.Value.TryGetValue(svgFileName.ToUpperInvariant(), out filePath) &&
          !loadedFiles.Contains(filePath))
        {
          XmlDocument svgXmlDocument;
          using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
          {
            svgXmlDocument = XmlHelper.CreateXmlDocument(fileStream);
          }
          XmlElement originalSvgElement = svgXmlDocument.DocumentElement;

          XmlElement svgSymbolElement = bundledSvgXmlDocument.CreateElement("symbol");
          // Only the inner markup is copied. Root attributes other than the viewBox are not
          // carried over.
          XmlHelper.SetInnerXml(svgSymbolElement, originalSvgElement.InnerXml);
          svgSymbolElement.SetAttribute("id", "svg-" + nameItem);

          var viewBoxAttribute = GetViewBoxAttribute(originalSvgElement);
          if (viewBoxAttribute != null)
          {
            svgSymbolElement.SetAttribute("viewBox", viewBoxAttribute);
          }

          bundledSvgDocumentElement.AppendChild(svgSymbolElement);
          loadedFiles.Add(filePath);
        }
      }

      // With no symbols added, _bundleType keeps its previous value and an empty builder is
      // returned.
      if (0 < bundledSvgDocumentElement.ChildNodes.Count)
      {
        _bundleType = BundleType.SVG;
        sBuilder.Append(bundledSvgXmlDocument.OuterXml);
      }

      return sBuilder;
    }

    /// <summary>
    /// An explicit viewBox wins. Otherwise x, y, width and height are combined with "px" stripped,
    /// e.g. width="24px" height="16" gives "0 0 24 16".
    /// </summary>
    internal static string GetViewBoxAttribute(XmlElement originalSvgElement)
    {
      IEnumerable<XmlNode> svgAttributes = originalSvgElement.Attributes.Cast<XmlNode>();

      XmlNode viewBoxAttribute = svgAttributes.FirstOrDefault(attr => string.Equals("viewBox", attr.Name, StringComparison.OrdinalIgnoreCase));
      if (viewBoxAttribute != null)
      {
        return viewBoxAttribute.Value;
      }

      // if viewBox is not specified, try to build it using x, y, width and height
      string[] viewBoxNames = { "x", "y", "width", "height" };
      string[] viewBoxValues = new string[4];
      for (int attributeIndex = 0; attributeIndex < viewBoxNames.Length; attributeIndex++)
      {
        string attributeName = viewBoxNames[attributeIndex];
        string attributeValue = svgAttributes.FirstOrDefault(attr => string.Equals(attributeName, attr.Name, StringComparison.OrdinalIgnoreCase))?.Value;

        // remove px from the end of the value
        if (attributeValue != null && attributeValue.EndsWith("px", StringComparison.OrdinalIgnoreCase))
        {
          attributeValue = attributeValue.Substring(0, attributeValue.Length - "px".Length);
        }
        viewBoxValues[attributeIndex] = attributeValue;
      }
      // With none of the four attributes present, null is returned and the symbol gets no viewBox.
      if (viewBoxValues.All(v => v == null))
      {
        // unable to build viewBox
        return null;
      }

      // replace missed components with '0'
      viewBoxValues = viewBoxValues.Select(v => string.IsNullOrEmpty(v) ? "0" : v).ToArray();

      string result = string.Join(" ", viewBoxValues);
      return result;
    }

    /// <summary>
    /// An empty or null name list returns at once and leaves LoadedContentType untouched. A null
    /// loadedFiles gets a fresh list, so deduplication then covers this call only.
    /// </summary>
    private string GetItemsContent(string typeOfItems, string itemsNameList, List<string> loadedFiles = null)
    {
      if (string.IsNullOrEmpty(itemsNameList))
      {
        return string.Empty;
      }
      var result = new StringBuilder();
      loadedFiles = loadedFiles ?? new List<string>();

      // Only "svg" is compared ignoring case. Other type names go into the XPath exactly as given.
      if (typeOfItems.Equals("svg", StringComparison.OrdinalIgnoreCase))
      {
        result.Append(GetSvgItems(itemsNameList, loadedFiles));
      }
      else
      {
        result.Append(GetItemWithDependencies(typeOfItems, itemsNameList, loadedFiles));
      }

      SetResponseContentType();
      return result.ToString();
    }

    /// <summary>
    /// Dependencies are appended before the item's own file, so they come first in the bundle.
    /// Names not found in the config are skipped without output.
    /// </summary>
    private StringBuilder GetItemWithDependencies(string typeOfItem, string itemsNameList, List<string> loadedFiles)
    {
      var result = new StringBuilder();
      var namesArray = itemsNameList.Split(',');
      foreach (var nameItem in namesArray)
      {
        var itemName = nameItem.Trim();
        // Takes the first element of this type under any namespace element whose name attribute
        // equals the trimmed name exactly.
        var itemNode = _namespaceConfig.SelectNodes("/IncludeNamespaces/*/" + typeOfItem)
          .Cast<XmlNode>()
          .FirstOrDefault(node => node.Attributes?["name"]?.Value == itemName);
        if (itemNode == null)
        {
          continue;
        }

        // Items under a CSSNamespace element are treated as CSS. Every other parent counts as
        // JavaScript.
        bool isCssType = string.Equals(itemNode.ParentNode.Name, "CSSNamespace", StringComparison.OrdinalIgnoreCase);
        _bundleType = isCssType
          ? BundleType.CSS
          : BundleType.JavaScript;

        result.Append(GetItemDependencies(itemNode, loadedFiles));

        var fileSrc = GetFileSrc(itemNode);
        var isAddHeader = true;
        // An item whose file was already emitted, for example as another item's dependency, is not
        // repeated.
        if (!string.IsNullOrEmpty(fileSrc) && !loadedFiles.Contains(_jsCssPath + fileSrc))
        {
          loadedFiles.Add(_jsCssPath + fileSrc);
          string content = GetFileContent(fileSrc, isAddHeader);
          if (_bundleType == BundleType.CSS)
          {
            content = FixUrls(content, fileSrc);
          }
          result.Append(content);
        }
      }
      return result;
    }

    /// <summary>
    /// Rebases relative url() references to the stylesheet's folder. For path
    /// "styles\common\main.css", url('img/a.png') becomes url('styles/common/img/a.png'). A path
    /// with no backslash adds no prefix.
    /// </summary>
    internal static string FixUrls(string content, string path)
    {
      string absoluteDirPath = string.Empty;
      if (path != null && path.Split('\\').Count() != 1)
      {
        absoluteDirPath = path.Remove(path.LastIndexOf('\\')).Replace('\\', '/') + @"/";
      }

      // Splitting on "url(" in any case means every piece after the first begins with the text of
      // one url argument.
      string[] words = Regex.Split(content, "url\\(", RegexOptions.IgnoreCase);
      var result = new StringBuilder();
      string replaceString = "$1" + absoluteDirPath + "$2";
      for (int i = 0; i < words.Length; i++)
      {
        var word = words[i];
        if (i == 0)
        {
          result.Append(word);
        }
        else
        {
          result.Append(@"url(");
          // When the text before "url(" ends in a lowercase letter or digit, as in "myurl(", it is
          // part of a longer name and is left unchanged.
          if (Regex.IsMatch(words[i - 1], @"[a-z0-9]$"))
          {
            result.Append(word);
          }
          else
          {
            // Inserts the folder prefix after any leading spaces and quote. It is skipped when the
            // argument starts with "http:" or "#", or when "data:" appears later in the piece.
            var modifiedUrl = CssUrlParse.Replace(words[i], replaceString);
            result.Append(modifiedUrl);
          }
        }
      }

      return result.ToString();
    }

    /// <summary>
    /// The lookahead group never captures, so "$2" in the replacement adds nothing; the prefix
    /// simply goes after group 1.
    /// </summary>
    private static readonly Regex CssUrlParse = new Regex(@"(^\s*['""]?)(?!((.*data|http)\:)|#)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Parses a user-agent string into a short browser code, a major.minor version and a coarse
    /// platform. All three are empty when nothing matches.
    /// </summary>
    private sealed class BrowserInfo
    {
      public string BrowserCode { get; private set; }
      public string Version { get; private set; }
      public string Platform { get; private set; }
      /// <summary>
      /// Descriptors are tried in order and the first matching pattern wins, so a string containing
      /// both "Edge/" and "Chrome/" is classed as "edge".
      /// </summary>
      readonly List<Tuple<string, List<string>>> _browserDescriptors = new List<Tuple<string, List<string>>> {
        new Tuple<string, List<string>>(
          "edge",
          new List<string> {"Edge\\/(\\S+)"}
        ),
        new Tuple<string, List<string>>(
          "ch",
          new List<string> {"Chrome\\/(\\S+)"}
        ),
        new Tuple<string, List<string>>(
          "ff",
          new List<string> {"Firefox\\/(\\S+)"}
        ),
        new Tuple<string, List<string>>(
          "ie",
          new List<string> {"MSIE (\\S+);","Trident\\/.*rv:([0-9]{1,}[\\.0-9]{0,})"}
        ),
        new Tuple<string, List<string>>(
          "sa",
          new List<string> {"Version\\/(\\S+).* Safari\\/\\S+"}
        ),
      };

      public BrowserInfo(string userAgent)
      {
        this.BrowserCode = string.Empty;
        this.Version = string.Empty;
        this.Platform = string.Empty;

        // With no user agent all three values stay empty, so regex conditions run against empty
        // strings and version limits fail to parse.
        if (string.IsNullOrEmpty(userAgent))
        {
          return;
        }

        foreach (Tuple<string, List<string>> browserDescriptor in this._browserDescriptors)
        {
          var targetBrowserRegexList = browserDescriptor.Item2;
          foreach (string regex in targetBrowserRegexList)
          {
            var regexMatch = Regex.Match(userAgent, regex);
            if (regexMatch.Success)
            {
              this.BrowserCode = browserDescriptor.Item1;
              // Keeps at most the first two dot-separated parts, e.g. "91.0.4472.124" becomes
              // "91.0", so it can be parsed as a float.
              this.Version = Regex.Match(regexMatch.Groups[1].Value, @"[^.]+(?:\.[^.]+){0,1}").Value;

              // The platform is set only after a browser pattern matched, and any string
              // containing "Win" counts as Windows.
              if (userAgent.Contains("Win"))
              {
                this.Platform = "Windows";
              }
              else if (userAgent.Contains("Mac_PowerPC") || userAgent.Contains("Macintosh"))
              {
                this.Platform = "MacOS";
              }
              else
              {
                this.Platform = "Unknown";
              }
              return;
            }
          }
        }
      }
    }
  }
}
