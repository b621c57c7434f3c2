/*
 * Produces content URLs for views, inserting a salt segment after /Client/ when the caching module
 * is enabled and DebugMode is off, so a changed salt yields new URLs.
 */
using System;
using System.Web.Mvc;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;

namespace Aras.Client.Core
{
  public static class UrlHelperExtensions
  {
    [SuppressMessage("Microsoft.Usage", "CA2211:NonConstantFieldsShouldNotBeVisible")]
    public static bool DebugMode;
    private static bool UseCachingModule()
    {
      return !DebugMode && ClientConfig.GetServerConfig().UseCachingModule;
    }

    public static string ContentWithSalt(this UrlHelper url, string relativeContentPath)
    {
      if (url == null)
        throw new ArgumentNullException("url", "url cannot be a null reference");

      string uri = url.Content(relativeContentPath);
      if (UseCachingModule())
      {
        var result = AddSaltToUrl(uri, ClientHttpApplication.FullSaltForCachedContent);
        return result;
      }
      return uri;
    }

    internal static string AddSaltToUrl(string url, string salt)
    {
      // Only the first /Client/ is salted, because the lookbehind rejects any /Client/ preceded by
      // another. With salt s1, /app/Client/x/Client/y.js becomes /app/Client/s1/x/Client/y.js, and
      // a URL without /Client/ is returned unchanged.
      string result = Regex.Replace(
              url,
              "(?<before>(?<!/Client/.*))/Client/(?<after>.*)",
              "${before}/Client/" + salt + "/${after}",
              RegexOptions.IgnoreCase | RegexOptions.Compiled
      );
      return result;
    }
  }
}
