using System;
using Aras.IOM;

namespace Aras.ConversionFramework.Models
{
    /// <summary>
    /// Status values of a ConversionTask item's status property.
    /// </summary>
    public enum ConversionTaskStatusType
    {
        Pending,
        InProgress,
        Succeeded,
        Error,
        // Statuses and the older name of Succeeded that part 006 reads.
        Discarded,
        Conflict,
        Succeed = Succeeded
    }

    /// <summary>
    /// A ConversionTask item: rule_id (ConversionRule), file_id (the File to convert), user_data,
    /// status and error_message.
    /// </summary>
    public partial class ConversionTask
    {
        public Item Item { get; set; }

        public string ID
        {
            get { return Item.getID(); }
        }

        public string FileID
        {
            get { return Item.getProperty("file_id"); }
        }

        public string UserData
        {
            get { return Item.getProperty("user_data"); }
            set { Item.setProperty("user_data", value); }
        }

        public ConversionTaskStatusType Status
        {
            get
            {
                ConversionTaskStatusType status;
                return Enum.TryParse(Item.getProperty("status"), out status) ? status : ConversionTaskStatusType.Pending;
            }
            set { Item.setProperty("status", StatusName(value)); }
        }

        /// <summary>The status as stored: Succeeded shares its value with the older name Succeed.</summary>
        internal static string StatusName(ConversionTaskStatusType status)
        {
            return status == ConversionTaskStatusType.Succeeded ? "Succeeded" : status.ToString();
        }

        /// <summary>The rule given inside the task's rule_id, else read from the server by its id.</summary>
        public ConversionRule Rule
        {
            get { return new ConversionRule { Item = PropertyItem(Item, "rule_id", "ConversionRule") }; }
        }

        internal static Item PropertyItem(Item item, string propertyName, string itemTypeName)
        {
            Item related = item.getPropertyItem(propertyName);
            if (related != null && related.node != null && related.node.HasChildNodes)
                return related;
            string id = item.getProperty(propertyName);
            if (string.IsNullOrEmpty(id))
                throw new InvalidOperationException(string.Format("{0} {1} has no {2}.", item.getType(), item.getID(), propertyName));
            Item loaded = item.getInnovator().getItemById(itemTypeName, id);
            if (loaded == null)
                throw new InvalidOperationException(string.Format("{0} {1} of {2} {3} was not found.", itemTypeName, id, item.getType(), item.getID()));
            return loaded;
        }
    }

    /// <summary>A ConversionRule item: name and converter_type (ConverterType).</summary>
    public class ConversionRule
    {
        public Item Item { get; set; }

        public string Name
        {
            get { return Item.getProperty("name"); }
        }

        public ConverterType ConverterType
        {
            get { return new ConverterType { Item = ConversionTask.PropertyItem(Item, "converter_type", "ConverterType") }; }
        }
    }

    /// <summary>
    /// A ConverterType item: name (the converter's name in the conversion server's configuration) and
    /// conversion_server (the ConversionServer item whose url is the server's ConversionService.asmx).
    /// </summary>
    public class ConverterType
    {
        public Item Item { get; set; }

        public string Name
        {
            get { return Item.getProperty("name"); }
        }

        public Uri ConversionServerUrl
        {
            get { return new Uri(ConversionTask.PropertyItem(Item, "conversion_server", "ConversionServer").getProperty("url")); }
        }
    }
}
