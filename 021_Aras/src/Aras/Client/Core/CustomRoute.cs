/*
 * Extends the standard ASP.NET route with a RouteType value, so each registered route can carry a
 * classification alongside its URL pattern, defaults, constraints and data tokens.
 */
using System.Diagnostics.CodeAnalysis;
using System.Web.Routing;

namespace Aras.Client.Core
{
  /// <summary>
  /// Each constructor only forwards its arguments to the matching Route constructor, so routing
  /// behaviour is unchanged.
  /// </summary>
  public class CustomRoute : Route
  {
    [SuppressMessage("Microsoft.Design", "CA1054")]
    public CustomRoute(string url, IRouteHandler routeHandler)
      : base(url, routeHandler)
    {
    }

    [SuppressMessage("Microsoft.Design", "CA1054")]
    public CustomRoute(string url, RouteValueDictionary defaults, IRouteHandler routeHandler)
      : base(url, defaults, routeHandler)
    {
    }
    [SuppressMessage("Microsoft.Design", "CA1054")]
    public CustomRoute(string url, RouteValueDictionary defaults, RouteValueDictionary constraints, IRouteHandler routeHandler)
      : base(url, defaults, constraints, routeHandler)
    {
    }

    [SuppressMessage("Microsoft.Design", "CA1054")]
    public CustomRoute(string url, RouteValueDictionary defaults, RouteValueDictionary constraints, RouteValueDictionary dataTokens, IRouteHandler routeHandler)
      : base(url, defaults, constraints, dataTokens, routeHandler)
    {
    }

    /// <summary>
    /// Set by MapCustomRoute after construction; nothing in this class reads it.
    /// </summary>
    public RouteType RouteType { get; set; }
  }
}
