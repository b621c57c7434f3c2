/*
 * Returns the contents of several time zone data files in one response. The files are read from a
 * fixed script directory and written back to back in the order they are listed.
 */
using System;
using System.IO;
using System.Text;
using System.Web;

namespace Aras.Client.HttpHandlers
{
  public class TimeZoneMappingHandler : IHttpHandler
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

      HttpRequest request = context.Request;
      HttpResponse response = context.Response;

      // "tzFileNames" is a comma-separated list; Path.GetFileName keeps only the last segment of
      // each entry, so "a/b/New_York" reads "New_York" from the zoneinfo directory.
      string[] keys = context.Server.UrlDecode(request.QueryString["tzFileNames"]).Split(',');
      // relative path to tzdata files
      string relativePath = "../javascript/dojox/date/zoneinfo/";

      foreach (string key in keys)
      {
        string content = File.ReadAllText(context.Server.MapPath(Path.Combine(relativePath, Path.GetFileName(key))), Encoding.ASCII);
        response.ContentEncoding = Encoding.ASCII;
        response.Write(content);
      }

      response.End();
    }
  }
}
