/*
 * Keeps lookup tables for a document's tree items, table items, element types and property types,
 * and resolves the links between them by id. The tree and table dictionaries start empty and are
 * filled outside these methods. loadData sets the element-type collection, the group types and the
 * property-type table. It must run before visibility filtering or property-type lookups.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Aras.Cmf.Publishing.Core
{
	class DataStore
	{
		public DataStore()
		{
			treeItemCollection = new Dictionary<string, TreeItemModel>();
			tableItemCollection = new Dictionary<string, TableItemModel>();
			propertyTypeHashTable = new Dictionary<string, DocElementProperty>();
		}

		public Dictionary<string, TreeItemModel> treeItemCollection { get; set; }
		public Dictionary<string, TableItemModel> tableItemCollection { get; set; }

		public DocElementCollection docElementTypeCollection { get; set; }
		public List<GroupDocElementType> groupElementTypes { get; set; }
		public Dictionary<string, DocElementProperty> propertyTypeHashTable { get; set; }

		/// <summary>
		/// Looks up the tree item's tableItemIds in order and skips any id missing from
		/// tableItemCollection, so the result can be shorter than the id list.
		/// </summary>
		public List<TableItemModel> getPropertyElements(TreeItemModel element)
		{
			var result = new List<TableItemModel>();

			for (int i = 0; i < element.tableItemIds.Count; i++)
			{
				string id = element.tableItemIds[i];
				TableItemModel tableItem;

				if (tableItemCollection.TryGetValue(id, out tableItem)) {
					result.Add(tableItem);
				}
			}			
			return result;
		}

		/// <summary>
		/// A null element gives an empty list. Each child id must be a key of treeItemCollection,
		/// or the indexer throws KeyNotFoundException. With onlyVisible false every child is kept;
		/// with it true only children whose element type is found and marked visible are kept.
		/// </summary>
		public List<TreeItemModel> getDocElementChildren(TreeItemModel element, bool onlyVisible=false)
		{
			var list = new List<TreeItemModel>();

			if (element != null)
			{
				foreach(string id in element.childrenIds)
				{
					var childItemTreeItem = treeItemCollection[id];

					if (childItemTreeItem != null
					&& ((onlyVisible && isDocElementVisible(childItemTreeItem)) || !onlyVisible))
					{
						list.Add(childItemTreeItem);
					}
				}
			}
			return list;
		}
	
		private bool isDocElementVisible(TreeItemModel element) 
		{
			var docType = getDocElementType(element);
			return docType != null && docType.visible;
		}

		/// <summary>
		/// Returns null when the element is null or has no type id. Until loadData has set
		/// docElementTypeCollection, a non-empty type id leads to indexing a null collection.
		/// </summary>
		private DocElement getDocElementType(TreeItemModel element)
		{
			if (element != null && !string.IsNullOrEmpty(element.documentElementTypeId))
			{
				return docElementTypeCollection[element.documentElementTypeId];
			}
			return null;
		}

		public TreeItemModel getDocElement(string id) 
		{
			return treeItemCollection[id];
		}
		
		/// <summary>
		/// If two entries share an id, the later one overwrites the earlier one in
		/// propertyTypeHashTable.
		/// </summary>
		public void loadData(DocElementCollection docElementCollection, ViewMetaData spreadsheetView, List<DocElementProperty> propertyTypeList)
		{
			docElementTypeCollection = docElementCollection;
			groupElementTypes = spreadsheetView.groupElementTypes;

			for (int i = 0; i < propertyTypeList.Count; i++)
			{
				propertyTypeHashTable[propertyTypeList[i].id] = propertyTypeList[i];
			}
		}

		/// <summary>
		/// Throws KeyNotFoundException for an id that loadData did not add.
		/// </summary>
		public DocElementProperty getPropertyType(string id)
		{
			return propertyTypeHashTable[id];
		}
	}
}
