using System;
using System.Linq;
using Aras.IOM;

namespace Aras.ConversionFramework.Models
{
    /// <summary>
    /// Events of a conversion task that a server method handles; ConversionTaskOnConvert is the
    /// other name of OnConvert.
    /// </summary>
    public enum ConversionTaskEventType
    {
        OnConvert,
        OnAfterConvert,
        ConversionTaskOnConvert = OnConvert
    }

    public enum ConversionTaskHandlerStatusType
    {
        Pending,
        Succeed,
        Failed
    }

    public interface IConversionTask
    {
        string ID { get; }
        string UserData { get; set; }
        ConversionTaskStatusType Status { get; set; }
    }

    public partial class ConversionTask : IConversionTask
    {
        /// <summary>The task's ConversionTaskEventHandler relationships, as given in its item.</summary>
        public ConversionTaskEventHandler[] ConversionTaskEventHandlers
        {
            get
            {
                var handlers = Item.getRelationships("ConversionTaskEventHandler");
                return Enumerable.Range(0, handlers.getItemCount())
                    .Select(i => new ConversionTaskEventHandler { Item = handlers.getItemByIndex(i) })
                    .ToArray();
            }
        }
    }

    /// <summary>
    /// A ConversionTaskEventHandler relationship: event_type, user_data (the method that handles the
    /// event) and status.
    /// </summary>
    public class ConversionTaskEventHandler
    {
        public Item Item { get; set; }

        public ConversionTaskEventType EventType
        {
            get { return (ConversionTaskEventType)Enum.Parse(typeof(ConversionTaskEventType), Item.getProperty("event_type")); }
        }

        public string UserData
        {
            get { return Item.getProperty("user_data"); }
            set { Item.setProperty("user_data", value); }
        }

        public ConversionTaskHandlerStatusType Status
        {
            get
            {
                ConversionTaskHandlerStatusType status;
                return Enum.TryParse(Item.getProperty("status"), out status) ? status : ConversionTaskHandlerStatusType.Pending;
            }
        }
    }
}

namespace Aras.ConversionFramework.Management
{
    using Aras.ConversionFramework.Models;

    /// <summary>Creates conversion tasks on the PLM server.</summary>
    public class InnovatorConversionManager
    {
        private readonly Innovator _innovator;

        public InnovatorConversionManager(IServerConnection connection)
        {
            _innovator = new Innovator(connection);
        }

        /// <summary>
        /// Adds a Pending task of the rule, with one handler per event handler of the rule; configure
        /// sets the task's user data and handlers first. Returns the new task's id.
        /// </summary>
        public string CreateConversionTask(ConversionRule rule, Action<ConversionTask> configure)
        {
            var ruleHandlers = rule.Item.getRelationships("ConversionRuleEventHandler");
            if (ruleHandlers.getItemCount() == 0)
            {
                ruleHandlers = _innovator.newItem("ConversionRuleEventHandler", "get");
                ruleHandlers.setProperty("source_id", rule.Item.getID());
                ruleHandlers = ruleHandlers.apply();
            }
            var task = _innovator.newItem("ConversionTask", "add");
            task.setProperty("rule_id", rule.Item.getID());
            task.setProperty("status", ConversionTaskStatusType.Pending.ToString());
            for (int i = 0; !ruleHandlers.isError() && i < ruleHandlers.getItemCount(); i++)
            {
                var handler = _innovator.newItem("ConversionTaskEventHandler", "add");
                handler.setProperty("event_type", ruleHandlers.getItemByIndex(i).getProperty("event_type"));
                handler.setProperty("user_data", ruleHandlers.getItemByIndex(i).getProperty("user_data"));
                handler.setProperty("status", ConversionTaskHandlerStatusType.Pending.ToString());
                task.addRelationship(handler);
            }
            configure(new ConversionTask { Item = task });
            var result = task.apply();
            if (result.isError())
            {
                throw new InvalidOperationException(result.getErrorString());
            }
            return result.getID();
        }
    }
}

namespace Conversion.Common
{
    /// <summary>Marks the namespace that part 006 imports; nothing in it is called.</summary>
    internal static class ConversionCommonNamespace
    {
    }
}
