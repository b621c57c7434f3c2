/*
 * Gives formatters default behavior: duplicate result items are allowed, CompleteFlush does
 * nothing, and no extra properties are added. Subclasses must supply Import, FlushChildsOf and
 * FlushRoot.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aras.QueryBuilder.DataModel;

namespace Aras.QueryBuilder.Formatters
{
	internal abstract partial class BaseFormatter
	{
		internal virtual bool DuplicateResultItem => true;

		internal abstract List<XmlElement> Import(XmlDocument getItemResult);

		internal virtual void CompleteFlush()
		{
		}

		internal abstract void FlushChildsOf(ICollection<QueryResultItem> nonRootItemWithChilds);

		internal abstract XmlElement FlushRoot(QueryResultItem rootItemWithoutChilds);

		internal virtual IEnumerable<QueryItemPropertyModel> GetSpecificProperties()
		{
			return Enumerable.Empty<QueryItemPropertyModel>();
		}
	}
}
