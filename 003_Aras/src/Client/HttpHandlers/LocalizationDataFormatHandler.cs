/*
 * Serves one locale format description as JSON, picked by the "type" and "locale" query values,
 * and marks the response as publicly cacheable for a year.
 */
using System;
using System.Globalization;
using System.Web;
using System.Collections.Specialized;
using Aras.Client.HttpHandlers.MetaDataInfo;

namespace Aras.Client.HttpHandlers
{
  public class LocalizationDataFormatHandler : IHttpHandler
  {
    public bool IsReusable
    {
      get { return true; }
    }

    public void ProcessRequest(HttpContext context)
    {
      if (context == null)
      {
        throw new ArgumentNullException("context");
      }

      HttpResponse response = context.Response;
      NameValueCollection queryParameters = context.Request.QueryString;
      string type = queryParameters["type"];
      string locale = queryParameters["locale"];

      AFormatInfo format = FormatHelper.GetFormat(type, locale);

      response.Cache.SetCacheability(HttpCacheability.Public);
      response.AddHeader("Cache-Control", "public");
      response.Cache.SetExpires(DateTime.Now.AddYears(1));
      response.Cache.SetValidUntilExpires(true);
      // The max-age of 365*24*60*60 = 31,536,000 seconds matches the one-year Expires header, so
      // clients and proxies can reuse the answer without asking again.
      response.Cache.AppendCacheExtension(string.Format(CultureInfo.InvariantCulture, "max-age={0}", 365 * 24 * 60 * 60));
      response.ContentType = "application/json; charset=utf-8";
      response.Write(format.ToJson());
      response.End();
    }
  }
}
