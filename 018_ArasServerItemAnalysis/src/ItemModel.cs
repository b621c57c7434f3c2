/*
 * Pairs an item's XML element with its database model; the engine hands this one object to every
 * analyzer and suppression rule.
 */
using System.Xml;

namespace Aras.Server.ItemAnalysis
{
    internal class ItemModel
    {
        public ItemDatabaseModel DatabaseModel { get; }

        public XmlElement Item { get; }

        public ItemModel(XmlElement item, ItemDatabaseModel databaseModel)
        {
            Item = item;
            DatabaseModel = databaseModel;
        }
    }
}
