/*
 * Registers a CustomRoute with an MvcRouteHandler, default values and a RouteType in one call,
 * then returns the route for further configuration.
 */
using System;
using System.Web.Mvc;
using System.Web.Routing;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;

namespace Aras.Client.Core
{
  public static class RouteHelperExtensions
  {
    [SuppressMessage("Microsoft.Design", "CA1054")]
    public static CustomRoute MapCustomRoute(this RouteCollection routeCollection, RouteType type, string name, string url, object defaults)
    {
      if (routeCollection == null)
        throw new ArgumentNullException("routeCollection", "routeCollection cannot be a null reference");

      var route = new CustomRoute(url, new MvcRouteHandler())
      {
        Defaults = CreateRouteValueDictionary(defaults),
        RouteType = type
      };

      // RouteCollection.Add throws if a route with this name is already registered.
      routeCollection.Add(name, route);

      return route;
    }

    /// <summary>
    /// A dictionary argument is copied entry by entry; any other object, including an anonymous
    /// type, is read through its public properties, so new { controller = "Home" } gives one entry,
    /// controller=Home.
    /// </summary>
    private static RouteValueDictionary CreateRouteValueDictionary(object values)
    {
      var dictionary = values as IDictionary<string, object>;
      if (dictionary != null)
        return new RouteValueDictionary(dictionary);

      return new RouteValueDictionary(values);
    }
  }
}
