using System;
using System.Configuration;
using System.Web;
using System.Web.SessionState;

namespace Aras.PDFTron
{
  /// <summary>
  /// The viewer's conversion endpoint: the query names the command ("cmd") and the vault download URL of
  /// the file ("fileUrl", with fileId, fileName, dbName and token in its own query); the other query
  /// values are the command's parameters and the conversion options. The PLM server is the appSetting
  /// "InnovatorServerBaseUrl" or, without it, /Server/ on the host the request came to. The caller's
  /// ASP.NET session id is passed on.
  /// </summary>
  public class XODConverterHandler : IHttpHandler, IRequiresSessionState
  {
    public bool IsReusable
    {
      get { return false; }
    }

    public void ProcessRequest(HttpContext context)
    {
      var query = context.Request.QueryString;
      if (string.IsNullOrEmpty(query["cmd"]))
        throw new HttpException(400, "Unknown command.");
      var serverUrl = ConfigurationManager.AppSettings["InnovatorServerBaseUrl"];
      var serverBaseUri = string.IsNullOrEmpty(serverUrl) ? new Uri(context.Request.Url, "/Server/") : new Uri(serverUrl);
      var converter = new XODConverter(serverBaseUri, new Uri(context.Request.Url, query["fileUrl"]), context.Session.SessionID);

      converter.SetFilePassword(query["password"]);
      converter.SetAnnotationOutput(query["annotationOutput"]);
      converter.SetDpi(query["dpi"]);
      converter.SetElementLimit(query["elementLimit"]);
      converter.SetFlatten(query["flatten"]);
      converter.SetFlattenThreshold(query["flattenThreshold"]);
      converter.SetJpgQuality(query["jpgQuality"]);
      converter.SetMaxImageValue(query["maxImagePixels"]);
      converter.SetPreferJpg(query["preferJpg"]);
      converter.SetThickenLines(query["thickenLines"]);
      converter.SetOverprintSimulation(query["overprint"]);

      switch (query["cmd"])
      {
        case "ConvertDocument":
          converter.ConvertDocument(query["layers"], context);
          break;
        case "ConvertImageToPdf":
          converter.ConvertImageToPdf(context);
          break;
        case "ConvertPageToImage":
          converter.ConvertPageToImage(query["page"], query["zoom"], query["angle"], query["rectX"], query["rectY"], query["rectW"], query["rectH"],
            query["dpi"], query["layers"], context);
          break;
        case "GetLayers":
          converter.GetLayers(context);
          break;
        case "CheckDocInCache":
          converter.CheckDocInCache(query["page"], query["angle"], query["layers"], context);
          break;
        case "GetPageCount":
          converter.GetPageCount(context);
          break;
        case "IsDocEncrypted":
          converter.IsDocEncrypted(context);
          break;
        case "IsDocUnlocked":
          converter.IsDocUnlocked(context);
          break;
        case "GetDocumentProperty":
          converter.GetDocumentProperty(query["propertyName"], query["dictionaryName"], context);
          break;
        case "GetClientLicense":
          converter.GetClientLicense(context);
          break;
        default:
          throw new HttpException(400, "Unknown command.");
      }
    }
  }
}
