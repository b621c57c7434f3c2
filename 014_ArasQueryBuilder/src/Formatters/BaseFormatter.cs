/*
 * Declares the abstract contract for formatters that turn get-item result XML into output
 * elements, with overridable defaults for duplicating result items, finishing a flush and
 * supplying extra properties.
 */
using System.Collections.Generic;
using System.Xml;

namespace Aras.QueryBuilder.Formatters
{
    internal abstract class BaseFormatter
    {
        internal abstract List<XmlElement> Import(XmlDocument getItemResult);
        internal abstract void FlushChildsOf(ICollection<QueryResultItem> nonRootItemWithChilds);
        internal abstract XmlElement FlushRoot(QueryResultItem rootItemWithoutChilds);

        internal BaseFormatter()
        {
        }

        /// <summary>
        /// The path is relative to the document element, so it matches Item elements three levels
        /// down and not items that sit directly under the root.
        /// </summary>
        protected static XmlNodeList SelectItemNodes(XmlDocument getItemResult)
        {
            // we need to catch joined structured items
            return getItemResult.DocumentElement.SelectNodes("*/*/Item");
        }

        internal virtual bool DuplicateResultItem => true;

        internal virtual void CompleteFlush() { }

        internal virtual IEnumerable<DataModel.QueryItemPropertyModel> GetSpecificProperties()
        {
            // Returning null, not an empty sequence, means the formatter adds no properties of its
            // own.
            return null;
        }
    }
}
