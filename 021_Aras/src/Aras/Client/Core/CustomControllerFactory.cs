/*
 * Chooses the ASP.NET session-state mode for each MVC request from attributes, so one action can
 * use the session while the rest of its controller does without. The matching action's
 * ActionSessionStateAttribute is checked first, then a SessionStateAttribute on the controller
 * class. With neither, the request gets Disabled rather than the framework's Default.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.SessionState;

namespace Aras.Client.Core
{
    public class CustomControllerFactory : DefaultControllerFactory
    {
        protected override SessionStateBehavior GetControllerSessionBehavior(RequestContext requestContext, Type controllerType)
        {
            // Without a controller type or request context there is nothing to inspect, so the
            // framework's Default behavior is returned.
            if (controllerType == null)
            {
                return SessionStateBehavior.Default;
            }

            if (requestContext == null)
            {
                return SessionStateBehavior.Default;
            }

            // Actions are found by name ignoring case; among several overloads, the first one
            // carrying an ActionSessionStateAttribute is used.
            string actionName = requestContext.RouteData.Values["action"].ToString();

            var actionMethod = controllerType.GetMethods(
                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Instance)
                .Where(m => string.Equals(m.Name, actionName, StringComparison.OrdinalIgnoreCase))
                .FirstOrDefault(m => m.IsDefined(typeof(ActionSessionStateAttribute), false));

            if (actionMethod != null)
            {
                var actionSessionState = actionMethod.GetCustomAttributes(typeof(ActionSessionStateAttribute), false)
                                                     .OfType<ActionSessionStateAttribute>().FirstOrDefault();

                if (actionSessionState != null)
                {
                    return actionSessionState.Behavior;
                }
            }

            // Reached when no overload of the action carries the action attribute; inherit is
            // false, so only attributes declared on the controller class itself are read.
            var sessionState = controllerType.GetCustomAttributes(typeof(SessionStateAttribute), false)
                                                     .OfType<SessionStateAttribute>().FirstOrDefault();

            if (sessionState != null)
            {
                return sessionState.Behavior;
            }

            // Unmarked controllers and actions get no session at all.
            return SessionStateBehavior.Disabled;
        }
    }

    /// <summary>
    /// Marks one action method with its session mode; the factory above reads it from the public
    /// instance method that matches the route's action name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class ActionSessionStateAttribute : Attribute
    {
        public SessionStateBehavior Behavior { get; private set; }

        public ActionSessionStateAttribute(SessionStateBehavior behavior)
        {
            Behavior = behavior;
        }
    }
}
