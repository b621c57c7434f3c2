/*
 * Serves a document viewer over HTTP. It fetches the file named by a URI's query string and turns
 * it into a PDF: PDFs are loaded as they are, and other files are drawn as images through
 * System.Drawing. The result is sent out as XOD, PNG page images, a PDF, or short <Result> XML
 * answers. Building an instance first consumes a license from the server, using a file token
 * promoted to a user token with credentials from the pdftron_user operating parameter. The first
 * instance in the process also initializes PDFNet with the decrypted key. Downloaded file bytes
 * and rendered page PNGs are shared between requests through HttpRuntime.Cache with a 30-minute
 * sliding expiration.
 */
using Aras.Client.Core;
using Aras.Cryptography;
using Aras.Net;
using Aras.PDFTron.BrokerService;
using pdftron.Common;
using pdftron.Filters;
using pdftron.PDF;
using pdftron.PDF.OCG;
using pdftron.SDF;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Web;
using System.Web.Caching;
using System.Web.Services.Protocols;
using System.Xml;
using PDFConvert = pdftron.PDF.Convert;
using XODOutputOptions = pdftron.PDF.Convert.XODOutputOptions;

namespace Aras.PDFTron
{
  public class XODConverter
  {
    /// <summary>
    /// Decoded file password. It stays null until SetFilePassword gets a non-empty value, and while
    /// it is null or whitespace no standard security handler is tried on any document.
    /// </summary>
    private string pwd = null;
    private const string fileIdParameter = "fileId";
    /// <summary>
    /// Static and shared by every instance. It is set by GetPdfTronUserInfo, which ConsumeLicense
    /// calls before each use.
    /// </summary>
    internal static string pdfTronUser;
    /// <summary>
    /// Holds the plain second part of the operating parameter; GetUserTokenByFileToken sends only
    /// its MD5 or SHA-256 hex hash.
    /// </summary>
    internal static string pdfTronParole;

    /// <summary>
    /// Filled by the Set* methods and read only by ConvertDocument, so the setters must run before
    /// that call to take effect.
    /// </summary>
    private XODOutputOptions pdfTronOptions;
    /// <summary>
    /// Its query string supplies the dbName, fileId, token and fileName parameters that
    /// GetQueryParameter reads.
    /// </summary>
    private readonly Uri _fileUri;
    private readonly Uri _innovatorServerBaseUri;
    private readonly string _aspNetSessionId;
    /// <summary>
    /// Process-wide flag: the first constructor call initializes PDFNet, and later ones only
    /// consume a license.
    /// </summary>
    private static bool isInitialized;

    /// <summary>
    /// Reads the parameter as "login|password" with exactly one '|'. For example, "viewer|secret"
    /// gives user "viewer" and password "secret", while "a|b|c" splits into three parts and throws
    /// FormatException.
    /// </summary>
    internal static void GetPdfTronUserInfo(IClientConfig config)
    {
      var userOperatingParameter = config.GetOperatingParameter("pdftron_user");
      // The null-conditional call leaves splitted null when the parameter is absent, which leads
      // to the NotSupportedException at the end.
      var splitted = ((string)userOperatingParameter)?.Split('|');
      if (splitted != null)
      {
        if (splitted.Length != 2)
        {
          throw new FormatException("Incorrect format of PDFTron user operating parameter.");
        }
        if (string.IsNullOrEmpty(splitted[0]))
        {
          throw new ArgumentException("Login name of PDFTron user is missing.");
        }
        // The user is stored before the password is checked, so an empty password part throws
        // after pdfTronUser has already changed.
        pdfTronUser = splitted[0];
        if (string.IsNullOrEmpty(splitted[1]))
        {
          throw new ArgumentException("Password of PDFTron user is missing.");
        }
        pdfTronParole = splitted[1];
        return;
      }
      throw new NotSupportedException("Operating parameter for PDFTron user is missing.");
    }

    /// <summary>
    /// Consumes a license with the GetPDFTronLicenseData action and decrypts the returned text;
    /// Initialize passes the result to PDFNet.Initialize.
    /// </summary>
    private string getValidKey()
    {
      var encryptedLicenseKey = ConsumeLicense(GetQueryParameter("dbName"), GetQueryParameter(fileIdParameter),
        GetQueryParameter("token"), "GetPDFTronLicenseData");
      return CryptoManager.GetCryptoManager().DecryptWithPublicKey(encryptedLicenseKey);
    }

    /// <summary>
    /// Builds a POST with the XML body already written and its stream closed, so the caller only
    /// has to call GetResponse.
    /// </summary>
    private static HttpWebRequest CreateInnovatorServerRequest(string innovatorServerUrl, string action,
      XmlNode body, string userToken, string dbName, string sessionId)
    {
      var uri = new Uri(innovatorServerUrl);
      var serializedBody = "<?xml version='1.0' encoding='utf-8' ?>" + body.OuterXml;
      var cookieContainerProvider = CookieContainerProviderFactory.GetPerInstanceCookieContainerProvider();
      var webRequest = (HttpWebRequest)ApplicationRequestProvider.Instance.GetWebRequest(uri, cookieContainerProvider);
      // ContentLength is taken from the UTF-8 byte count rather than the string length, so
      // multi-byte characters are counted correctly.
      var bodyStream = new UTF8Encoding().GetBytes(serializedBody);

      webRequest.Method = "POST";
      webRequest.ContentType = "text/xml";
      webRequest.ContentLength = bodyStream.Length;
      webRequest.Headers.Add("SOAPAction", action);
      webRequest.Headers.Add("AUTHUSERTOKEN", userToken);
      webRequest.Headers.Add("DATABASE", dbName);
      // The cookie, scoped to the target host with path "/", carries the ASP.NET session id so the
      // server sees the caller's session.
      webRequest.CookieContainer.Add(new Cookie("ASP.NET_SessionId", sessionId, "/", uri.Host));

      var requestStream = webRequest.GetRequestStream();
      try
      {
        requestStream.Write(bodyStream, 0, bodyStream.Length);
      }
      finally
      {
        requestStream.Flush();
        requestStream.Close();
      }

      return webRequest;
    }

    /// <summary>
    /// Hashes the ASCII bytes of the seed and returns uppercase hex. ASCIIEncoding turns any
    /// non-ASCII character into '?' before hashing.
    /// </summary>
    private static string GenerateMd5(string seed)
    {
      var bytes = new ASCIIEncoding().GetBytes(seed);
      var hashBytes = new ProgressiveMD5Algorithm().ComputeHash(bytes);
      return ConvertHashToString(hashBytes);
    }

    /// <summary>
    /// Same as GenerateMd5 but with SHA-256, giving 64 hex characters.
    /// </summary>
    private static string GenerateSHA256(string seed)
    {
      var hashBytes = HashAlgorithmExtensions.ComputeHash(
        ((IHashAlgorithmBuilder)new Sha256HashAlgorithmBuilder()).Build(),
        seed,
        Encoding.ASCII);

      return ConvertHashToString(hashBytes);
    }

    /// <summary>
    /// Appends two uppercase hex digits per byte in the invariant culture. For example, bytes 0x0A,
    /// 0xFF give "0AFF", and a 16-byte MD5 gives 32 characters.
    /// </summary>
    private static string ConvertHashToString(byte[] hashBytes)
    {
      return hashBytes
        .Aggregate(
          new StringBuilder(),
          (sb, b) => sb.Append(b.ToString("X2", CultureInfo.InvariantCulture)))
        .ToString();
    }

    [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
    [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "action")]
    [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "dbName")]
    [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "fileId")]
    [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "fileToken")]
    private string ConsumeLicense(string dbName, string fileId, string fileToken, string action)
    {
      GetPdfTronUserInfo(ClientConfig.GetServerConfig());

      var userToken = GetUserTokenByFileToken(fileToken, fileId, dbName, () => new AuthenticationBroker(_innovatorServerBaseUri, null));

      var body = XmlHelper.CreateXmlDocument();
      // With no resolver, external entities and DTDs referenced by the XML are not fetched while
      // it loads.
      body.XmlResolver = null;

      // The action is placed straight into the attribute text; the callers shown pass only the
      // literal action names.
      XmlHelper.LoadXml(body, "<Item type='Method' action='" + action + "' />");
      var request = CreateInnovatorServerRequest(_innovatorServerBaseUri.AbsoluteUri + "InnovatorServer.aspx", "ApplyMethod",
        body.DocumentElement, userToken, dbName, _aspNetSessionId);
      string response;
      var webResponse = (HttpWebResponse)request.GetResponse();
      if (request.HaveResponse)
      {
        using (StreamReader sr = new StreamReader(webResponse.GetResponseStream(), new UTF8Encoding()))
        {
          response = sr.ReadToEnd();
        }
      }
      else
      {
        throw new VerificationException("License for Aras.PDFTron was not consumed: response is empty");
      }
      var xmlResponse = XmlHelper.CreateXmlDocument();
      xmlResponse.XmlResolver = null;
      try
      {
        XmlHelper.LoadXml(xmlResponse, response);
      }
      catch (Exception ex)
      {
        throw new FormatException("License for Aras.PDFTron was not consumed: " + ex.Message);
      }

      // "//Result" matches at any depth, and the first match in document order is used.
      var resultNode = xmlResponse.SelectSingleNode("//Result");
      if (resultNode == null)
      {
        // local-name() matches the Fault element whatever SOAP namespace prefix the reply uses.
        var faultNode = xmlResponse.SelectSingleNode("//*[local-name()='Fault']");
        throw new VerificationException("License for Aras.PDFTron was not consumed: " + faultNode.OuterXml);
      }

      return resultNode.InnerText;
    }

    /// <summary>
    /// Tries the MD5 hash of the password first; on a SoapException it retries once with the
    /// SHA-256 hash, and a SoapException from the retry propagates. The broker from the provider is
    /// disposed before returning. pdfTronUser and pdfTronParole must already be set.
    /// </summary>
    internal static string GetUserTokenByFileToken(string fileToken, string fileId, string dbName, Func<IAuthenticationBroker> authenticationBrokerProvider)
    {
      string userToken = String.Empty;
      using (var authBroker = authenticationBrokerProvider())
      {
        var fileDownloadParameters = new FileDownloadParameters { dbName = dbName, fileId = fileId };

        // Try the MD5-hashed password first (legacy)
        try
        {
          userToken = authBroker.ValidateFileDownloadTokenAndPromote(fileToken, fileDownloadParameters, pdfTronUser, GenerateMd5(pdfTronParole));
        }
        // Then fall back to SHA256
        catch (SoapException)
        {
          userToken = authBroker.ValidateFileDownloadTokenAndPromote(fileToken, fileDownloadParameters, pdfTronUser, GenerateSHA256(pdfTronParole));
        }
      }

      return userToken;
    }

    /// <summary>
    /// Initialize makes network calls, so the constructor can throw before any options exist.
    /// Thumbnails are always turned off in the XOD output.
    /// </summary>
    public XODConverter(Uri innovatorServerBaseUri, Uri fileUri, string aspNetSessionId)
    {
      _fileUri = fileUri;
      _innovatorServerBaseUri = innovatorServerBaseUri;
      _aspNetSessionId = aspNetSessionId;
      Initialize();

      pdfTronOptions = new XODOutputOptions();
      pdfTronOptions.SetOutputThumbnails(false);
    }

    /// <summary>
    /// The first instance initializes PDFNet with the trimmed, decrypted key. Later instances still
    /// consume a license for their file but discard its text.
    /// </summary>
    private void Initialize()
    {
      if (!isInitialized)
      {
        pdftron.PDFNet.Initialize(getValidKey().Trim());
        isInitialized = true;
      }
      else
        ConsumeLicense(GetQueryParameter("dbName"), GetQueryParameter(fileIdParameter), GetQueryParameter("token"), "GetPDFTronLicenseData");
    }

    /// <summary>
    /// Uses the GetPDFTronClientLicenseData action and writes the decrypted license inside
    /// &lt;Result&gt;. A null context returns before any license is consumed.
    /// </summary>
    public void GetClientLicense(HttpContext context)
    {
      if (context == null) return;

      context.Response.ContentType = "text/xml";
      context.Response.Clear();
      var unlockString = ConsumeLicense(GetQueryParameter("dbName"), GetQueryParameter(fileIdParameter), GetQueryParameter("token"), "GetPDFTronClientLicenseData");
      var licenseString = CryptoManager.GetCryptoManager().DecryptWithPublicKey(unlockString);
      WriteResultValue(context.Response, licenseString);
    }

    /// <summary>
    /// Decodes Base64 and reads the bytes as ASCII; for example, the Base64 form of "pass" yields
    /// "pass". Invalid Base64 throws FormatException, and an empty option leaves pwd unchanged.
    /// </summary>
    public void SetFilePassword(string option)
    {
      if (!string.IsNullOrEmpty(option))
      {
        byte[] bytes = System.Convert.FromBase64String(option);
        pwd = Encoding.ASCII.GetString(bytes);
      }
    }

    /// <summary>
    /// Enum.IsDefined with a string accepts only exact, case-sensitive member names, so unknown
    /// names and numeric strings are ignored and Enum.Parse cannot fail.
    /// </summary>
    public void SetAnnotationOutput(string option)
    {
      if (string.IsNullOrEmpty(option)) return;

      if (Enum.IsDefined(typeof(XODOutputOptions.AnnotationOutputFlag), option))
      {
        pdfTronOptions.SetAnnotationOutput(
             (XODOutputOptions.AnnotationOutputFlag)Enum.Parse(typeof(XODOutputOptions.AnnotationOutputFlag), option));
      }
    }

    /// <summary>
    /// A null result from Utils.TryParseInt leaves the DPI at the PDFNet default.
    /// </summary>
    public void SetDpi(string option)
    {
      uint? optionValue = Utils.TryParseInt(option);
      if (optionValue != null)
      {
        pdfTronOptions.SetDPI((uint)optionValue);
      }
    }

    /// <summary>
    /// Same pattern as SetDpi: an unparsed value leaves the element limit unchanged.
    /// </summary>
    public void SetElementLimit(string option)
    {
      uint? optionValue = Utils.TryParseInt(option);
      if (optionValue != null)
      {
        pdfTronOptions.SetElementLimit((uint)optionValue);
      }
    }

    /// <summary>
    /// Accepts only exact FlattenFlag member names; anything else is ignored.
    /// </summary>
    public void SetFlatten(string option)
    {
      if (string.IsNullOrEmpty(option)) return;

      if (Enum.IsDefined(typeof(PDFConvert.FlattenFlag), option))
      {
        pdfTronOptions.SetFlattenContent((PDFConvert.FlattenFlag)Enum.Parse(typeof(PDFConvert.FlattenFlag), option));
      }
    }

    /// <summary>
    /// Accepts only exact FlattenThresholdFlag member names; anything else is ignored.
    /// </summary>
    public void SetFlattenThreshold(string option)
    {
      if (string.IsNullOrEmpty(option)) return;

      if (Enum.IsDefined(typeof(PDFConvert.FlattenThresholdFlag), option))
      {
        pdfTronOptions.SetFlattenThreshold(
            (PDFConvert.FlattenThresholdFlag)Enum.Parse(typeof(PDFConvert.FlattenThresholdFlag), option));
      }
    }

    /// <summary>
    /// An unparsed value leaves JPEG quality at its default.
    /// </summary>
    public void SetJpgQuality(string option)
    {
      uint? optionValue = Utils.TryParseInt(option);
      if (optionValue != null)
      {
        pdfTronOptions.SetJPGQuality((uint)optionValue);
      }
    }

    /// <summary>
    /// Sets the maximum image pixel count; an unparsed value leaves it unchanged.
    /// </summary>
    public void SetMaxImageValue(string option)
    {
      uint? optionValue = Utils.TryParseInt(option);
      if (optionValue != null)
      {
        pdfTronOptions.SetMaximumImagePixels((uint)optionValue);
      }
    }

    /// <summary>
    /// A null result from Utils.TryParseBool leaves the JPEG preference unchanged.
    /// </summary>
    public void SetPreferJpg(string option)
    {
      bool? optionValue = Utils.TryParseBool(option);
      if (optionValue != null)
      {
        pdfTronOptions.SetPreferJPG((bool)optionValue);
      }
    }

    /// <summary>
    /// Same pattern as SetPreferJpg, for line thickening.
    /// </summary>
    public void SetThickenLines(string option)
    {
      bool? optionValue = Utils.TryParseBool(option);
      if (optionValue != null)
      {
        pdfTronOptions.SetThickenLines((bool)optionValue);
      }
    }

    /// <summary>
    /// Accepts only exact OverprintPreviewMode member names; anything else is ignored.
    /// </summary>
    public void SetOverprintSimulation(string option)
    {
      if (string.IsNullOrEmpty(option)) return;

      if (Enum.IsDefined(typeof(PDFConvert.XPSOutputCommonOptions.OverprintPreviewMode), option))
      {
        pdfTronOptions.SetOverprint(
            (PDFConvert.XPSOutputCommonOptions.OverprintPreviewMode)Enum.Parse(typeof(PDFConvert.XPSOutputCommonOptions.OverprintPreviewMode), option));
      }
    }

    /// <summary>
    /// Returns null when the URI has no query or lacks the parameter. HttpUtility.ParseQueryString
    /// URL-decodes values and joins repeated parameters with commas. The query is re-parsed on
    /// every call.
    /// </summary>
    private string GetQueryParameter(string paramName)
    {
      string queryParam = null;
      string queryString = _fileUri.Query;
      if (!string.IsNullOrWhiteSpace(queryString))
      {
        queryParam = HttpUtility.ParseQueryString(queryString)[paramName];
      }
      return queryParam;
    }

    /// <summary>
    /// Builds the page-image cache key from the file id, page, angle and optional layers. For
    /// example, fileId "A1", page "2", angle "1" and no layers give "A1Page2Angle1". A given dpi
    /// is added as well, so an image is only reused at the dpi it was rendered at.
    /// </summary>
    private string GetHttpRuntimeCacheKey(string page, string angle, string layers, string dpi = null)
    {
      string key = GetQueryParameter(fileIdParameter);
      key += "Page" + page;
      key += "Angle" + angle;
      // The layers string is added as given, so the same layers listed in a different order
      // produce a different key.
      if (!string.IsNullOrWhiteSpace(layers))
      {
        key += "Layers" + layers;
      }
      if (!string.IsNullOrWhiteSpace(dpi))
      {
        key += "Dpi" + dpi;
      }
      return key;
    }

    /// <summary>
    /// Looks up the file bytes in the cache by fileId. On a miss it downloads the whole response in
    /// 64 KB reads and caches the bytes. Several callers in one request call this, and the later
    /// calls are served from the cache.
    /// </summary>
    private byte[] GetDocAsByteArray()
    {
      MemoryStream ms = null;
      try
      {
        string key = GetQueryParameter(fileIdParameter);
        byte[] fileData = null;
        if (!string.IsNullOrWhiteSpace(key))
        {
          fileData = (byte[])HttpRuntime.Cache.Get(key);
        }
        if (fileData == null)
        {
          var cookieContainerProvider = CookieContainerProviderFactory.GetPerInstanceCookieContainerProvider();
          Stream respStream = ((HttpWebResponse)ApplicationRequestProvider.Instance.GetWebRequest(_fileUri, cookieContainerProvider).GetResponse()).GetResponseStream();
          byte[] buffer = new byte[65536];
          ms = new MemoryStream();
          int readBytes;
          while ((readBytes = respStream.Read(buffer, 0, buffer.Length)) > 0)
          {
            ms.Write(buffer, 0, readBytes);
          }
          fileData = ms.ToArray();
          // Cache.Add keeps an existing entry if another request cached the file first, and this
          // request still returns its own download. The 30-minute sliding window restarts on each
          // Get.
          HttpRuntime.Cache.Add(key, fileData, null, Cache.NoAbsoluteExpiration, new TimeSpan(0, 30, 0), CacheItemPriority.Normal, null);
        }
        return fileData;
      }
      finally
      {
        if (ms != null)
        {
          ms.Dispose();
        }
      }
    }

    /// <summary>
    /// Chooses by the fileName extension: ".pdf" in any case is loaded directly, and anything else
    /// goes through GetPdfFromImage. It returns null when there are no bytes. The caller owns and
    /// disposes the document.
    /// </summary>
    [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
    private PDFDoc GetPdfDoc()
    {
      PDFDoc pdfDoc = null;
      byte[] fileData = GetDocAsByteArray();
      if (fileData != null)
      {
        string extention = System.IO.Path.GetExtension(GetQueryParameter("fileName"));
        if (".pdf".Equals(extention.ToLower(CultureInfo.CurrentCulture)))
        {
          pdfDoc = new PDFDoc(fileData, fileData.Length);
          // The standard handler is tried only when a password is set and the default handler
          // cannot open the file.
          if (CheckIfNeedToInitStdSecurityHandlerInPdfDoc(pdfDoc))
          {
            pdfDoc.InitStdSecurityHandler(pwd);
          }
        }
        else
        {
          pdfDoc = GetPdfFromImage();
        }
      }
      return pdfDoc;
    }

    /// <summary>
    /// layers is a ';'-separated list where a trailing "&amp;&amp;" marks a layer visible. For
    /// example, "Walls&amp;&amp;;Doors" turns Walls on and Doors off, and unlisted layers keep
    /// their state. Only dictionary entries at the top level of the Order array are matched. The
    /// XOD is streamed in 64 KB chunks.
    /// </summary>
    public void ConvertDocument(string layers, HttpContext context)
    {
      if (context == null) return;
      context.Response.ContentType = "application/vnd.ms-xpsdocument";
      Filter filter = null;
      FilterReader reader = null;
      PDFDoc pdfDoc = null;
      try
      {
        byte[] fileData = GetDocAsByteArray();
        if (fileData != null)
        {
          string extention = System.IO.Path.GetExtension(GetQueryParameter("fileName"));
          if (".pdf".Equals(extention.ToLower(CultureInfo.CurrentCulture)))
          {
            pdfDoc = new PDFDoc(fileData, fileData.Length);
            if (!string.IsNullOrWhiteSpace(layers) && pdfDoc.HasOC())
            {
              Config optConfig = pdfDoc.GetOCGConfig();
              Obj order = optConfig.GetOrder();
              if (order != null)
              {
                string[] layerNameWithVisibilityArray = layers.Split(';');
                string layerName = null;
                int count = order.Size();
                for (int i = 0; i < count; i++)
                {
                  Obj item = order.GetAt(i);
                  if (item.IsDict())
                  {
                    Group optGroup = new Group(item);
                    for (int loop = 0; loop < layerNameWithVisibilityArray.Length; loop++)
                    {
                      bool layerIsVisible = false;
                      layerName = layerNameWithVisibilityArray[loop];
                      // Strips the "&&" marker before comparing, so "Walls&&" matches a layer
                      // named "Walls".
                      if (layerName.EndsWith("&&", StringComparison.CurrentCulture))
                      {
                        layerName = layerName.Substring(0, layerName.Length - 2);
                        layerIsVisible = true;
                      }
                      // string.Equals is ordinal and case-sensitive, and the first matching entry
                      // in the list wins.
                      if (layerName.Equals(optGroup.GetName()))
                      {
                        optGroup.SetInitialState(optConfig, layerIsVisible);
                        break;
                      }
                    }
                  }
                }
              }
            }
            if (CheckIfNeedToInitStdSecurityHandlerInPdfDoc(pdfDoc))
            {
              pdfDoc.InitStdSecurityHandler(pwd);
            }
          }
          else
          {
            pdfDoc = GetPdfFromImage();
          }
        }

        // Uses the options gathered by the Set* methods called before this one.
        filter = PDFConvert.ToXod(pdfDoc, pdfTronOptions);
        reader = new FilterReader(filter);

        byte[] buffer = new byte[65536];
        var len = 0;

        len = reader.Read(buffer);

        // With buffering off, each chunk goes to the client as it is produced instead of the whole
        // XOD being held in memory.
        context.Response.BufferOutput = false;

        // Read and echo the data
        while (len > 0)
        {
          context.Response.OutputStream.Write(buffer, 0, len);
          len = reader.Read(buffer);
        }
      }
      finally
      {
        if (filter != null)
        {
          filter.Dispose();
        }
        if (reader != null)
        {
          reader.Dispose();
        }
        if (pdfDoc != null)
        {
          pdfDoc.Dispose();
        }
      }
    }

    /// <summary>
    /// Saves the image-based document as a linearized PDF, a layout that lets viewers show the
    /// first page before the whole file arrives.
    /// </summary>
    public void ConvertImageToPdf(HttpContext context)
    {
      if (context == null) return;
      context.Response.ContentType = "application/pdf";
      PDFDoc pdfDoc = null;
      try
      {
        pdfDoc = GetPdfFromImage();
        if (pdfDoc != null)
        {
          context.Response.BufferOutput = true;
          pdfDoc.Save(context.Response.OutputStream, SDFDoc.SaveOptions.e_linearized);
        }
      }
      finally
      {
        if (pdfDoc != null)
        {
          pdfDoc.Dispose();
        }
      }
    }

    /// <summary>
    /// Turns the file into a PDF with one page per image. Page size in points is pixels divided by
    /// DPI times 72; for example, 1700 px at 200 DPI gives 612 points. For .tif or .tiff files,
    /// every further frame becomes another page. The caller owns the returned document.
    /// </summary>
    [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
    private PDFDoc GetPdfFromImage()
    {
      Rect rect = null;
      PDFDoc pdfDoc = null;
      MemoryStream ms = null;
      System.Drawing.Bitmap bitMap = null;
      try
      {
        byte[] fileData = GetDocAsByteArray();
        if (fileData != null)
        {
          using (var eb = new ElementBuilder())
          using (var writer = new ElementWriter())
          using (var mtx = new Matrix2D())
          {

            pdfDoc = new PDFDoc();
            ms = new MemoryStream();
            ms.Write(fileData, 0, fileData.Length);
            string extention = System.IO.Path.GetExtension(GetQueryParameter("fileName"));
            bitMap = new System.Drawing.Bitmap(ms);
            // HorizontalResolution and VerticalResolution come from the image metadata, so the
            // same pixels with a different stored DPI give a different page size.
            var width = bitMap.Width / bitMap.HorizontalResolution * 72.0f;
            var height = bitMap.Height / bitMap.VerticalResolution * 72.0f;
            using (var image = pdftron.PDF.Image.Create(pdfDoc, bitMap))
            {
              rect = new Rect(0, 0, width, height);
              Page page = pdfDoc.PageCreate(rect);
              writer.Begin(page);
              // An image element fills the unit square, so this matrix stretches it to width by
              // height from the origin.
              mtx.Set(width, 0, 0, height, 0, 0);
              pdftron.PDF.Element element = eb.CreateImage(image, mtx);
              writer.WritePlacedElement(element);
              writer.End();
              pdfDoc.PagePushBack(page);

              if (".tif".Equals(extention.ToLower(CultureInfo.CurrentCulture)) || ".tiff".Equals(extention.ToLower(CultureInfo.CurrentCulture)))
              {
                var frameCount = bitMap.GetFrameCount(FrameDimension.Page);
                // Starts at 1 because frame 0 is already on the first page. Later frames reuse the
                // first frame's rect and matrix, so a frame of another size is stretched to fit.
                for (int i = 1; i < frameCount; i++)
                {
                  page = pdfDoc.PageCreate(rect);
                  writer.Begin(page);
                  bitMap.SelectActiveFrame(FrameDimension.Page, i);
                  using (var img = pdftron.PDF.Image.Create(pdfDoc, bitMap))
                  {
                    element = eb.CreateImage(img, mtx);
                    writer.WritePlacedElement(element);
                    writer.End();
                    pdfDoc.PagePushBack(page);
                  }
                }
              }
            }
          }
        }
      }
      finally
      {
        if (bitMap != null)
        {
          bitMap.Dispose();
        }
        if (ms != null)
        {
          ms.Dispose();
        }
        if (rect != null)
        {
          rect.Dispose();
        }
      }
      return pdfDoc;
    }

    /// <summary>
    /// Returns a page bitmap that the caller disposes. The cache key includes dpi, so on a hit the
    /// bitmap is decoded from the cached PNG. On a miss it applies the same layer rules as
    /// ConvertDocument, renders, and caches the PNG.
    /// </summary>
    [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
    private System.Drawing.Bitmap GetBitMap(string page, string angle, string dpi, string layers)
    {
      PDFDoc pdfDoc = null;
      PDFDraw pdfDraw = null;
      MemoryStream ms = null;
      System.Drawing.Bitmap bitMap = null;
      Context ctx = null;
      try
      {
        string key = GetHttpRuntimeCacheKey(page, angle, layers, dpi);
        byte[] imgData = null;
        if (!string.IsNullOrWhiteSpace(key))
        {
          imgData = (byte[])HttpRuntime.Cache.Get(key);
        }
        if (imgData == null)
        {
          pdfDoc = GetPdfDoc();
          Config optConfig = pdfDoc.GetOCGConfig();
          if (!string.IsNullOrWhiteSpace(layers) && pdfDoc.HasOC())
          {
            Obj order = optConfig.GetOrder();
            if (order != null)
            {
              string[] layerNameWithVisibilityArray = layers.Split(';');
              string layerName = null;
              int count = order.Size();
              for (int i = 0; i < count; i++)
              {
                Obj item = order.GetAt(i);
                if (item.IsDict())
                {
                  Group optGroup = new Group(item);
                  for (int loop = 0; loop < layerNameWithVisibilityArray.Length; loop++)
                  {
                    bool layerIsVisible = false;
                    layerName = layerNameWithVisibilityArray[loop];
                    if (layerName.EndsWith("&&", StringComparison.CurrentCulture))
                    {
                      layerName = layerName.Substring(0, layerName.Length - 2);
                      layerIsVisible = true;
                    }
                    if (layerName.Equals(optGroup.GetName()))
                    {
                      optGroup.SetInitialState(optConfig, layerIsVisible);
                      break;
                    }
                  }
                }
              }
            }
          }

          // Parsed with the current culture; PDFNet page numbers start at 1.
          int pageNumber = System.Convert.ToInt32(page, CultureInfo.CurrentCulture);
          Page pg = null;
          pg = pdfDoc.GetPage(pageNumber);
          // Applied only when angle is the name of a Page.Rotate member.
          if (!string.IsNullOrWhiteSpace(angle) && Enum.IsDefined(typeof(Page.Rotate), angle))
          {
            pg.SetRotation((Page.Rotate)Enum.Parse(typeof(Page.Rotate), angle));
          }
          // 96 DPI is used when no dpi is given.
          double dpiValue = 96;
          if (!string.IsNullOrWhiteSpace(dpi))
          {
            dpiValue = System.Convert.ToDouble(dpi, CultureInfo.CurrentCulture);
          }

          pdfDraw = new PDFDraw();
          pdfDraw.SetDPI(dpiValue);
          // Annotations are left out of the rendered image.
          pdfDraw.SetDrawAnnotations(false);

          if (optConfig != null)
          {
            // The context is built after the layer states are set, so hidden layers are not drawn.
            ctx = new Context(optConfig);
            pdfDraw.SetOCGContext(ctx);
          }

          bitMap = pdfDraw.GetBitmap(pg);

          ms = new MemoryStream();
          bitMap.Save(ms, ImageFormat.Png);
          imgData = ms.ToArray();
          HttpRuntime.Cache.Add(key, imgData, null, Cache.NoAbsoluteExpiration, new TimeSpan(0, 30, 0), CacheItemPriority.Normal, null);
        }
        else
        {
          // The bitmap reads from its stream for as long as it lives, so this stream is not
          // disposed here.
          bitMap = new System.Drawing.Bitmap(new MemoryStream(imgData));
        }

        return bitMap;
      }
      finally
      {
        if (pdfDoc != null)
        {
          pdfDoc.Dispose();
        }
        if (pdfDraw != null)
        {
          pdfDraw.Dispose();
        }
        if (ms != null)
        {
          ms.Dispose();
        }
        if (ctx != null)
        {
          ctx.Dispose();
        }
      }
    }

    /// <summary>
    /// The crop rectangle is in zoomed pixels and is applied only when all four values are present.
    /// For example, zoom "200", x 400 and w 300 on a 1000-px-wide bitmap give x 200 and w 150; that
    /// region is cropped and then resized to 300 px. Negative values throw ArgumentException.
    /// </summary>
    public void ConvertPageToImage(string page, string zoom, string angle, string rectX, string rectY, string rectW, string rectH, string dpi, string layers, HttpContext context)
    {
      if (context == null) return;

      System.Drawing.Bitmap finalBitMap = null;
      try
      {
        finalBitMap = GetBitMap(page, angle, dpi, layers);
        if (!string.IsNullOrWhiteSpace(rectX) &&
             !string.IsNullOrWhiteSpace(rectY) &&
             !string.IsNullOrWhiteSpace(rectW) &&
             !string.IsNullOrWhiteSpace(rectH))
        {
          float x = System.Convert.ToSingle(rectX, CultureInfo.CurrentCulture);
          float y = System.Convert.ToSingle(rectY, CultureInfo.CurrentCulture);
          float w = System.Convert.ToSingle(rectW, CultureInfo.CurrentCulture);
          float h = System.Convert.ToSingle(rectH, CultureInfo.CurrentCulture);
          if (x < 0 || y < 0 || w < 0 || h < 0)
          {
            throw new ArgumentException("Some of the rectX, rectY, rectW or rectH parameters are negative");
          }
          else
          {
            if (!string.IsNullOrWhiteSpace(zoom))
            {
              float zoomValue = System.Convert.ToSingle(zoom, CultureInfo.CurrentCulture) / 100;
              x = x / zoomValue;
              y = y / zoomValue;
              w = w / zoomValue;
              h = h / zoomValue;
            }

            // x and y are clamped first so that Width - x and Height - y never go negative when w
            // and h are clamped.
            x = Math.Min(x, finalBitMap.Width);
            y = Math.Min(y, finalBitMap.Height);
            w = Math.Min(w, finalBitMap.Width - x);
            h = Math.Min(h, finalBitMap.Height - y);

            var cloneRect = new System.Drawing.RectangleF(x, y, w, h);
            var format = finalBitMap.PixelFormat;
            var croppedBitMap = finalBitMap.Clone(cloneRect, format);
            // The replaced bitmap is disposed here, and the finally block disposes whichever
            // bitmap is current at the end.
            finalBitMap.Dispose();
            finalBitMap = croppedBitMap;

            if (!string.IsNullOrWhiteSpace(zoom))
            {
              var zoomValue = System.Convert.ToDouble(zoom, CultureInfo.CurrentCulture) / 100;
              var zoomedBitMap = new System.Drawing.Bitmap(finalBitMap, (int)Math.Round(finalBitMap.Width * zoomValue),
                (int)Math.Round(finalBitMap.Height * zoomValue));
              finalBitMap.Dispose();
              finalBitMap = zoomedBitMap;
            }
          }
        }

        finalBitMap.Save(context.Response.OutputStream, ImageFormat.Png);
      }
      finally
      {
        if (finalBitMap != null)
        {
          finalBitMap.Dispose();
        }
      }
    }

    /// <summary>
    /// Builds a JSON array by hand from the Order array's dictionary entries with non-empty names.
    /// For example: [ { "title": "Walls", "value": "0", "checked": "true" } ]. value is the index
    /// in Order, so the numbers can skip. The text is sent inside &lt;Result&gt;, hence the XML
    /// content type.
    /// </summary>
    public void GetLayers(HttpContext context)
    {
      if (context == null) return;
      PDFDoc pdfDoc = null;
      try
      {
        context.Response.ContentType = "text/xml";
        context.Response.Clear();
        string jsonResult = "[";
        pdfDoc = GetPdfDoc();
        if (pdfDoc.HasOC())
        {
          Config optConfig = pdfDoc.GetOCGConfig();
          Obj order = optConfig.GetOrder();
          if (order != null)
          {
            string layerName = null;
            int count = order.Size();
            for (int i = 0; i < count; i++)
            {
              Obj item = order.GetAt(i);
              if (item.IsDict())
              {
                Group optGroup = new Group(item);
                layerName = optGroup.GetName();
                if (!string.IsNullOrWhiteSpace(layerName))
                {
                  // The length is 1 only while the array holds just "[", so a comma goes before
                  // every entry except the first.
                  if (jsonResult.Length > 1) jsonResult += ",";
                  jsonResult += " { " + "\"title\": \"" + layerName.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"" +
                    ", \"value\": \"" + i + "\"" +
                    ", \"checked\": \"" + optGroup.GetInitialState(optConfig).ToString().ToLower(CultureInfo.CurrentCulture) + "\"" +
                    " } ";
                }
              }
            }
          }
        }
        jsonResult += "]";
        WriteResultValue(context.Response, jsonResult);
      }
      finally
      {
        if (pdfDoc != null)
        {
          pdfDoc.Dispose();
        }
      }
    }

    /// <summary>
    /// Writes "True" if a page image or the raw file is cached. The page key has no dpi, so it
    /// matches only images rendered without a dpi.
    /// </summary>
    public void CheckDocInCache(string page, string angle, string layers, HttpContext context)
    {
      if (context == null) return;
      context.Response.ContentType = "text/xml";
      context.Response.Clear();
      byte[] imgData = null;
      if (!string.IsNullOrWhiteSpace(page) ||
           !string.IsNullOrWhiteSpace(angle) ||
           !string.IsNullOrWhiteSpace(layers))
      {
        string key = GetHttpRuntimeCacheKey(page, angle, layers);
        if (!string.IsNullOrWhiteSpace(key))
        {
          imgData = (byte[])HttpRuntime.Cache.Get(key);
        }
      }
      if (imgData == null)
      {
        string key = GetQueryParameter(fileIdParameter);
        if (!string.IsNullOrWhiteSpace(key))
        {
          imgData = (byte[])HttpRuntime.Cache.Get(key);
        }
      }
      WriteResultValue(context.Response, (imgData != null).ToString() + string.Empty);
    }

    /// <summary>
    /// Writes the document's page count inside &lt;Result&gt;.
    /// </summary>
    public void GetPageCount(HttpContext context)
    {
      if (context == null) return;
      PDFDoc pdfDoc = null;
      try
      {
        context.Response.ContentType = "text/xml";
        context.Response.Clear();
        pdfDoc = GetPdfDoc();
        int pageCount = pdfDoc.GetPageCount();
        WriteResultValue(context.Response, pageCount.ToString() + string.Empty);
      }
      finally
      {
        if (pdfDoc != null)
        {
          pdfDoc.Dispose();
        }
      }
    }

    /// <summary>
    /// InitSecurityHandler returns false when the default handler cannot open the document, so
    /// "True" here means a password is needed.
    /// </summary>
    public void IsDocEncrypted(HttpContext context)
    {
      if (context == null) return;
      PDFDoc pdfDoc = null;
      try
      {
        context.Response.ContentType = "text/xml";
        context.Response.Clear();
        pdfDoc = GetPdfDoc();
        WriteResultValue(context.Response, (!pdfDoc.InitSecurityHandler()).ToString() + string.Empty);
      }
      finally
      {
        if (pdfDoc != null)
        {
          pdfDoc.Dispose();
        }
      }
    }

    /// <summary>
    /// Writes "True" only when a password is set, the default handler fails, and the standard
    /// handler accepts pwd. A document that opens without a password reports "False".
    /// </summary>
    public void IsDocUnlocked(HttpContext context)
    {
      if (context == null) return;
      bool docUnlocked = false;
      PDFDoc pdfDoc = null;
      try
      {
        context.Response.ContentType = "text/xml";
        context.Response.Clear();
        pdfDoc = GetPdfDoc();
        if (CheckIfNeedToInitStdSecurityHandlerInPdfDoc(pdfDoc))
        {
          docUnlocked = pdfDoc.InitStdSecurityHandler(pwd);
        }
        WriteResultValue(context.Response, docUnlocked.ToString() + string.Empty);
      }
      finally
      {
        if (pdfDoc != null)
        {
          pdfDoc.Dispose();
        }
      }
    }

    /// <summary>
    /// Short-circuits on an empty password, so InitSecurityHandler runs only when a password is
    /// present.
    /// </summary>
    private bool CheckIfNeedToInitStdSecurityHandlerInPdfDoc(PDFDoc pdfDoc)
    {
      return !string.IsNullOrWhiteSpace(pwd) && !pdfDoc.InitSecurityHandler();
    }

    /// <summary>
    /// Searches from the trailer dictionary, by property name alone or inside a named dictionary. A
    /// missing name or an unfound property writes an empty &lt;Result&gt;.
    /// </summary>
    public void GetDocumentProperty(string propertyName, string dictionaryName, HttpContext context)
    {
      if (context == null) return;
      PDFDoc pdfDoc = null;
      Obj curDict = null;
      try
      {
        context.Response.ContentType = "text/xml";
        context.Response.Clear();
        string propertyValue = null;
        pdfDoc = GetPdfDoc();
        curDict = pdfDoc.GetTrailer();
        if (!string.IsNullOrWhiteSpace(propertyName))
        {
          var checkedDictNames = new System.Collections.ArrayList();
          if (string.IsNullOrWhiteSpace(dictionaryName))
          {
            propertyValue = FindProperty(curDict, propertyName, checkedDictNames);
          }
          else
          {
            propertyValue = FindDictionaryProperty(curDict, propertyName, dictionaryName, checkedDictNames);
          }
        }
        if (propertyValue == null)
        {
          propertyValue = string.Empty;
        }
        WriteResultValue(context.Response, propertyValue);
      }
      finally
      {
        if (pdfDoc != null)
        {
          pdfDoc.Dispose();
        }
        if (curDict != null)
        {
          curDict.Dispose();
        }
      }
    }

    /// <summary>
    /// InnerText escapes the value, and the declaration is omitted; for example, 42 is written as
    /// &lt;Result&gt;42&lt;/Result&gt;. A null response writes nothing.
    /// </summary>
    [SuppressMessage("Aras.Rules", "ArasRule2:DoNotCreateXmlDocument")]
    protected static void XmlDocumentToResponse(HttpResponse response, string value)
    {
      if (response != null)
      {
        var xmlWriterSettings = new XmlWriterSettings { OmitXmlDeclaration = true };
        var xmlDoc = new XmlDocument { XmlResolver = null };
        var nodeResult = xmlDoc.CreateNode("element", "Result", string.Empty);
        nodeResult.InnerText = value;
        xmlDoc.AppendChild(nodeResult);
        using (var writer = XmlWriter.Create(response.Output, xmlWriterSettings))
        {
          xmlDoc.Save(writer);
        }
      }
    }

    [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
    private void WriteResultValue(HttpResponse response, string resultValue)
    {
      XmlDocumentToResponse(response, resultValue);
    }

    /// <summary>
    /// Returns scalars as text and a description such as "Title is Dictionary" for compound
    /// objects. Any other type returns null, which callers turn into an empty string.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
    private string GetPropertyValue(Obj curProp, string propertyName)
    {
      string retVal = null;
      if (curProp.IsBool())
      {
        retVal = string.Empty + curProp.GetBool().ToString();
      }
      else if (curProp.IsNumber())
      {
        retVal = string.Empty + curProp.GetNumber().ToString();
      }
      else if (curProp.IsString())
      {
        retVal = curProp.GetAsPDFText();
      }
      else if (curProp.IsName())
      {
        retVal = curProp.GetName();
      }
      else if (curProp.IsDict())
      {
        retVal = propertyName + " is Dictionary";
      }
      else if (curProp.IsArray())
      {
        retVal = propertyName + " is Array";
      }
      else if (curProp.IsStream())
      {
        retVal = propertyName + " is Stream";
      }
      else if (curProp.IsIndirect())
      {
        retVal = propertyName + " is Indirect object";
      }
      return retVal;
    }

    /// <summary>
    /// If this dictionary has dictionaryName as a dictionary, the search stops there and returns
    /// the property's value, or "" if absent. Otherwise it recurses into child dictionaries.
    /// dictNames is shared across the whole search, so each key name is followed once, which bounds
    /// the depth. For example, "Title" in "Info" reads trailer/Info/Title.
    /// </summary>
    private string FindDictionaryProperty(Obj curDict, string propertyName, string dictionaryName, System.Collections.ArrayList dictNames)
    {
      string retVal = null;
      DictIterator dictIterator = null;
      dictIterator = curDict.Find(dictionaryName);
      if (dictIterator.HasNext())
      {
        Obj internalDict = dictIterator.Value();
        if (internalDict.IsDict())
        {
          dictIterator = internalDict.Find(propertyName);
          if (dictIterator.HasNext())
          {
            retVal = GetPropertyValue(dictIterator.Value(), propertyName);
          }
          if (retVal == null)
          {
            retVal = string.Empty;
          }
        }
      }

      if (retVal == null)
      {
        dictIterator = curDict.GetDictIterator();
        while (dictIterator.HasNext())
        {
          Obj name = dictIterator.Key();
          Obj internalDict = dictIterator.Value();
          if (internalDict.IsDict() && !dictNames.Contains(name.GetName()))
          {
            dictNames.Add(name.GetName());
            retVal = FindDictionaryProperty(internalDict, propertyName, dictionaryName, dictNames);
            if (retVal != null)
            {
              break;
            }
          }
          dictIterator.Next();
        }
      }

      return retVal;
    }

    /// <summary>
    /// Returns the first match in depth-first order, following each child dictionary key name only
    /// once across the whole search. A found property that GetPropertyValue cannot describe yields
    /// "" and still ends the search.
    /// </summary>
    private string FindProperty(Obj curDict, string propertyName, System.Collections.ArrayList dictNames)
    {
      string retVal = null;
      DictIterator dictIterator = null;
      dictIterator = curDict.Find(propertyName);
      if (dictIterator.HasNext())
      {
        retVal = GetPropertyValue(dictIterator.Value(), propertyName);
        if (retVal == null)
        {
          retVal = string.Empty;
        }
      }
      else
      {
        dictIterator = curDict.GetDictIterator();
        while (dictIterator.HasNext())
        {
          Obj name = dictIterator.Key();
          Obj internalDict = dictIterator.Value();
          if (internalDict.IsDict() && !dictNames.Contains(name.GetName()))
          {
            dictNames.Add(name.GetName());
            retVal = FindProperty(internalDict, propertyName, dictNames);
            if (retVal != null)
            {
              break;
            }
          }
          dictIterator.Next();
        }
      }

      return retVal;
    }
  }
}
