/*
 * Turns a NotificationEventType into its wire name, 'onDemand' or 'onChange'; any other value,
 * including an undefined cast integer, throws ArgumentOutOfRangeException.
 */
using System;

namespace Aras.Server.Vault
{
    internal static class NotificationEventHelper
    {
        public static string EventName(NotificationEventType eventType)
        {
            switch (eventType)
            {
                case NotificationEventType.OnDemand:
                    return "onDemand";
                case NotificationEventType.OnChange:
                    return "onChange";
                default:
                    throw new ArgumentOutOfRangeException("eventType");
            }
        }
    }
}
