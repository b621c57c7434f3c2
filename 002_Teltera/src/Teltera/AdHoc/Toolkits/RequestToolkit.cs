/*
 * Request-level helpers for ASP.NET: URL building, query parameter handling, cookies and a
 * per-request cache. Per-request values live in HttpContext.Items through Store, TryPick and
 * PickOrCreate, and most helpers reach them through HttpContext.Current. The application URL, host
 * name and internal base URL are static, so they are shared by all requests and set from the first
 * request that computes them. Several parameter readers cache their results under derived keys, so
 * they read a parameter at most once per request.
 */
using System;
using System.Net;
using System.Text;
using System.Web;
using Teltera.AdHoc.Reporting;

namespace Teltera.AdHoc.Toolkits
{
  internal static class RequestToolkit
  {
    /// <summary>
    /// Set as a side effect of GetApplicationUrl(request) and read by GetInternalBaseUrl.
    /// </summary>
    static string Hostname = string.Empty;
    static string ApplicationUrl = string.Empty;
    static string InternalBaseUrl = string.Empty;

    internal static bool UseAntiXss()
    {
      // Reads the setting once per request and reuses the cached value afterwards.
      return PickOrCreate("applyAntiXss", () => AdHocSettings.ApplyAntiXssToReportOutput);
    }

    internal static string CurrentRequestId
    {
      get
      {
        // One new GUID per request; without an HttpContext each call gets a fresh one.
        return PickOrCreate("currentRequestTelteraId", () => Guid.NewGuid().ToString());
      }
    }

    internal static void InitApplicationUrl(HttpRequest request)
    {
      ApplicationUrl = GetApplicationUrl(request);
    }

    internal static string GetApplicationUrl()
    {
      // The first call needs HttpContext.Current to derive the URL; later calls return the stored
      // value.
      if (string.IsNullOrEmpty(ApplicationUrl)) InitApplicationUrl(HttpContext.Current.Request);
      return ApplicationUrl;
    }

    internal static string GetApplicationUrl(HttpRequest request)
    {
      var applicationPath = request.Url.OriginalString;

      Hostname = request.Url.Host;

      // With a fake session the full original URL is returned uncut.
      if (AdHocSettings.IsFakeSession)
      {
        return applicationPath;
      }

      //slice request url from Response.axd to strip the file name from the url of file being requested
      var index = applicationPath.ToLowerInvariant().LastIndexOf(AdHocSettings.ResponseServer.ToLowerInvariant(), StringComparison.Ordinal);

      if (index < 0)
        index = applicationPath.ToLowerInvariant().LastIndexOf(AdHocSettings.ResourcesProvider.ToLowerInvariant(), StringComparison.Ordinal);

      // The URL is cut before the last occurrence of the response server name, or else the
      // resources provider name, if found after position 0. Otherwise a path deeper than the root
      // is cut after its last '/', so a request for ".../app/page.aspx" yields ".../app/".
      if (index >= 1)
        applicationPath = applicationPath.Substring(0, index);
      else if (request.Url.Segments.Length > 1)
        applicationPath = applicationPath.Substring(0, applicationPath.LastIndexOf('/') + 1);

      // return server url
      return applicationPath;
    }

    internal static string GetInternalBaseUrl()
    {
      var url = ApplicationUrl;
      // Returns empty until ApplicationUrl has been set by an earlier request.
      if (string.IsNullOrEmpty(url)) return string.Empty;

      if (string.IsNullOrEmpty(InternalBaseUrl))
      {
        // Probes the response server at the public URL; if the GET throws for any reason, the host
        // part is swapped for "localhost". Either way the result is stored once.
        var testRequest = (HttpWebRequest)WebRequest.Create(url + (url.EndsWith("/") ? "" : "/") + AdHocSettings.ResponseServer);
        testRequest.Method = "GET";

        try
        {
          using (testRequest.GetResponse()) { }
        }
        catch (Exception)
        {
          var urlHostIndex = url.IndexOf(Hostname, StringComparison.OrdinalIgnoreCase);
          if (urlHostIndex >= 0)
            url = url.Substring(0, urlHostIndex) + "localhost" + url.Substring(urlHostIndex + Hostname.Length);
        }

        InternalBaseUrl = url;
      }
      return InternalBaseUrl;
    }

    internal static string ResolveUrl(string originalUrl)
    {
      if (originalUrl == null)
        return null;

      // *** Absolute path - just return
      if (originalUrl.IndexOf("://", StringComparison.Ordinal) != -1)
        return originalUrl;

      // *** Fix up image path for ~ root app dir directory
      if (originalUrl.StartsWith("~"))
      {
        if (HttpContext.Current == null)
          throw new ArgumentException("Invalid URL: Relative URL not allowed.");
        
        // "~/img/a.png" with ApplicationPath "/app" gives "/app/img/a.png"; with ApplicationPath
        // "/" it gives "//img/a.png", which Replace reduces to "/img/a.png".
        var newUrl = HttpContext.Current.Request.ApplicationPath + originalUrl.Substring(1);
        return newUrl.Replace("//", "/");
      }

      // *** Just return plain original URL
      return originalUrl;
    }

    internal static string ResolveServerUrl(string serverUrl, bool forceHttps)
    {
      // *** Is it already an absolute Url? = just return
      if (serverUrl.IndexOf("://", StringComparison.Ordinal) > -1)
        return serverUrl;

      // *** Start by fixing up the Url an Application relative Url
      var newUrl = ResolveUrl(serverUrl);

      // Needs HttpContext.Current. forceHttps changes only the scheme and keeps the authority,
      // port included.
      var uri = HttpContext.Current.Request.Url;
      newUrl = (forceHttps ? "https" : uri.Scheme) + "://" + uri.Authority + newUrl;

      return newUrl;
    }

    internal static string ResolveServerUrl(string serverUrl)
    {
      return ResolveServerUrl(serverUrl, false);
    }

    internal static string ResolveRelativeUrl(string relativeUrl)
    {
      if (string.IsNullOrEmpty(relativeUrl) || relativeUrl.ToUpperInvariant().StartsWith("HTTP://") || relativeUrl.ToUpperInvariant().StartsWith("HTTPS://"))
        return relativeUrl;

      // Joins with exactly one slash whatever slashes the two parts carry; null, empty, or http
      // and https addresses are returned unchanged.
      return string.Format("{0}/{1}", GetApplicationUrl().TrimEnd('/'), relativeUrl.TrimStart('/'));
    }

    internal static string AddOrUpdateParameterInUrl(string srcUrl, string paramName, string newValue)
    {
      if (string.IsNullOrEmpty(srcUrl)) return srcUrl;

      if (!srcUrl.Contains("?"))
      {
        srcUrl += "?";
      }
      var indexOfQ = srcUrl.IndexOf("?", StringComparison.Ordinal);
      var url = srcUrl.Substring(0, indexOfQ);
      // ParseQueryString skips the leading '?'. Setting the name replaces all its existing values,
      // so "page?a=1&auid=x" updated with "y" becomes "page?a=1&auid=y". The collection re-encodes
      // values when written back.
      var nvc = HttpUtility.ParseQueryString(srcUrl.Substring(indexOfQ));
      nvc[paramName] = newValue;
      return string.Format("{0}?{1}", url, nvc);
    }

    internal static bool EnsureUrlAuidValidity(HttpRequest req, HttpResponse resp)
    {
      if (AdHocSettings.ForceResourceRequestsUniqueUrls)
      {
        var auid = Utility.ResourcesAuid;
        // A request whose auid differs from the current one is redirected to the same URL carrying
        // it and completed. A false return tells the caller to stop handling the request.
        if (req.Params["auid"] != auid)
        {
          resp.ClearContent();
          resp.Redirect(AddOrUpdateParameterInUrl(req.RawUrl, "auid", auid), false);
          HttpContext.Current.ApplicationInstance.CompleteRequest();
          return false;
        }
        return true;
      }
      return true;
    }

    internal static string GetCookie(string name)
    {
      var current = HttpContext.Current;
      if (current != null &&
          current.Request != null &&
          current.Request.Cookies != null)
      {
        var cookie = current.Request.Cookies.Get(name);
        if (cookie != null)
          return cookie.Value;
      }
      return null;
    }

    internal static void SetCookie(string name, string value, DateTime expires)
    {
      var current = HttpContext.Current;
      if (current != null &&
          current.Response != null &&
          current.Response.Cookies != null)
      {
        // Any exception from creating or setting the cookie is swallowed.
        try
        {
          var cookie = new HttpCookie(name, value) { Expires = expires };
          current.Response.Cookies.Set(cookie);
        }
        catch { }
      }
    }

    internal static void Store<T>(string key, T item)
    {
      Store(key, item, HttpContext.Current);
    }

    internal static void Store<T>(string key, T item, HttpContext context)
    {
      if (context != null)
        context.Items[key] = item;
    }

    internal static bool TryPick<T>(string key, out T value)
    {
      return TryPick(key, out value, HttpContext.Current);
    }

    internal static bool TryPick<T>(string key, out T value, HttpContext context)
    {
      if (context != null)
      {
        var stored = context.Items[key];
        // A null entry or one of another type reads as missing.
        if (stored is T)
        {
          value = (T)stored;
          return true;
        }
      }
      value = default(T);
      return false;
    }

    internal static T PickExistingOrDefault<T>(string key)
    {
      return PickExistingOrDefault<T>(key, HttpContext.Current);
    }

    internal static T PickExistingOrDefault<T>(string key, HttpContext context)
    {
      if (context != null)
      {
        var stored = context.Items[key];
        if (stored is T)
          return (T)stored;
      }
      return default(T);
    }

    internal static T PickOrCreate<T>(string key, Func<T> create)
    {
      return PickOrCreate(key, create, HttpContext.Current);
    }

    internal static T PickOrCreate<T>(string key, Func<T> create, HttpContext context)
    {
      // Without a context nothing is cached, so create runs on every call.
      if (context == null)
        return create();

      var stored = context.Items[key];
      // A stored value of another type is overwritten by a new one.
      if (!(stored is T))
      {
        stored = create();
        context.Items[key] = stored;
      }

      return (T)stored;
    }

    internal static void Remove(string key)
    {
      Remove(key, HttpContext.Current);
    }

    internal static void Remove(string key, HttpContext context)
    {
      if (context != null)
        context.Items.Remove(key);
    }

    internal static string GetPidParameter(string pName)
    {
      var context = HttpContext.Current;
      if (context == null) return "";

      var key = pName + "fromcrutchedangularpostrequestthisshouldbekilledwithfire";
      // An empty cached value counts as missing, so an empty result is looked up again on each
      // call.
      var result = PickExistingOrDefault<string>(key, context);

      if (string.IsNullOrEmpty(result))
      {
        try
        {
          var request = context.Request;
          if (request != null)
          {
            result = request.Params[pName];

            // When the parameter is absent and the POST has a body, the input stream is rewound
            // and the whole body is read and split on '&' and '='. Names must match exactly and
            // the value is taken without URL decoding.
            if (string.IsNullOrEmpty(result) && request.HttpMethod == "POST" && (request.TotalBytes > 0))
            {
              request.InputStream.Position = 0;
              var stringBuilder = Encoding.Default.GetString(request.BinaryRead(request.TotalBytes));
              var keyValuePairs = stringBuilder.Split('&');
              foreach (var keyValuePair in keyValuePairs)
              {
                var parts = keyValuePair.Split('=');
                if (parts.Length == 2 && parts[0] == pName)
                {
                  result = parts[1];
                  break;
                }
              }
            }

            // Only the first comma-separated value is kept.
            result = (result ?? "").Split(',')[0];
            Store(key, result, context);
          }
        }
        catch (Exception e)
        {
          // Read failures are logged and end as an empty string.
          Log.WriteError("'" + pName + "' parameter read failed.", e);
        }

        if (result == null)
          result = "";
      }

      return result;
    }
    
    internal static string GetPidParameterCached(string pName)
    {
      // Caches the result under a key of its own, so even an empty result is read only once per
      // request.
      return PickOrCreate("GetPidParameter\u0007" + pName, () => GetPidParameter(pName));
    }

    internal static string GetPidParameterWithDelimiter(string pName)
    {
      var pidTenant = "";
      var pidVal = GetPidParameterCached(pName);
      // Returns "&name=value", or an empty string when there is no value.
      if (!string.IsNullOrEmpty(pidVal))
        pidTenant = "&" + pName + "=" + pidVal;

      var isDashSubReport = false;
      var context = HttpContext.Current;
      if (!string.IsNullOrEmpty(pidTenant) && context != null && context.Request != null)
      {
        var request = context.Request;
        // A referrer on the dashboard viewer plus non-empty "master" and "ddkvalue" parameters
        // mark a dashboard sub-report.
        if (request.UrlReferrer != null && !string.IsNullOrEmpty(request.UrlReferrer.AbsoluteUri) &&
            request.UrlReferrer.AbsoluteUri.ToLower().Contains(AdHocSettings.DashboardViewer.ToLower()) &&
            !string.IsNullOrEmpty(request["master"]) && !string.IsNullOrEmpty(request["ddkvalue"]))
        {
          isDashSubReport = true;
        }
      }

      if (isDashSubReport)
      {
        pidTenant += "&dashsubreport=1";
      }

      return pidTenant;
    }

    internal static string GetPidParameterWithDelimiterCached(string pName)
    {
      return PickOrCreate("GetPidParameterWithDelimiter\u0007" + pName, () => GetPidParameterWithDelimiter(pName));
    }

    internal static string AppendIzPidParameter(string url)
    {
      var pName = "izpid";
      var pidVal = GetPidParameterCached(pName);
      if (string.IsNullOrEmpty(pidVal))
      {
        return url;
      }

      // Adds '?' or '&' as needed: "a" becomes "a?izpid=v" and "a?x=1" becomes "a?x=1&izpid=v".
      if (url.IndexOf("?", StringComparison.Ordinal) < 0)
        url += "?";
      else if (!url.EndsWith("&") && !url.EndsWith("?"))
        url += "&";
      url += pName + "=" + pidVal;

      return url;
    }

    internal static bool GzipContentCompressionAllowed()
    {
      var context = HttpContext.Current;
      if (context == null)
        return false;

      var request = context.Request;
      if (request == null)
        return false;

      var acceptEncoding = request.Headers["Accept-Encoding"];
      if (string.IsNullOrEmpty(acceptEncoding))
        return false;

      // A case-insensitive substring check on the Accept-Encoding header.
      return acceptEncoding.ToLowerInvariant().Contains("gzip");
    }
    
    internal static string GetCurrentRawUrl()
    {
      var context = HttpContext.Current;
      // Never returns null; missing parts are reported as bracketed text.
      if (context == null)
        return "[context is unavailable]";

      var request = context.Request;
      if (request == null)
        return "[request is unavailable]";

      return request.RawUrl ?? "[null]";
    }

    internal static string AppendUrlDelimiter(string url)
    {
      // A URL that already ends in the delimiter or separator is left as is; otherwise the
      // delimiter is added if absent and the separator if present.
      if (url.EndsWith(AdHocSettings.UrlParametersDelimiter) || url.EndsWith(AdHocSettings.UrlParametersSeparator)) return url;
      return url.IndexOf(AdHocSettings.UrlParametersDelimiter, StringComparison.Ordinal) == -1
               ? url + AdHocSettings.UrlParametersDelimiter 
               : url + AdHocSettings.UrlParametersSeparator;
    }

    internal static string PrepareResourcesUrl(string url)
    {
      var result = AppendUrlDelimiter(url);
      // The auid is appended and then another delimiter, so callers can keep appending parameters.
      if (AdHocSettings.ForceResourceRequestsUniqueUrls)
        result = AppendUrlDelimiter(result + "auid=" + Utility.ResourcesAuid);
      return result;
    }
  }
}
