/*
 * Turns a tree of items from a DataStore into one grid row whose sub-rows stack child items
 * vertically, with each cell spanning one or more sub-rows. transformToGridRow first sizes the
 * tree with findMaxRowSpanCount, which writes maxNodesOneType onto each descendant it reaches.
 * getTableItemsForCurrentNode then walks the tree recursively, filling groups and properties that
 * have no values with blank cells. calculateRowSpans splits each node's height among its values.
 * The resulting cells are placed into sub-row dictionaries by adding up their row spans in order,
 * and ids for new blank cells come from the Innovator instance.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Aras.IOM;

namespace Aras.Cmf.Publishing.Core
{
    internal class StoreFormatTransformer
    {
        /// <summary>
        /// Within this class it is used only to generate ids for blank cells.
        /// </summary>
        private readonly Innovator aras;
        public StoreFormatTransformer(Innovator aras)
        {
            this.aras = aras;
        }

        public GridDataRow transformToGridRow(TreeItemModel rootNode, Collection<ColumnGroupElement> columnGroupCollection,
           DocElementCollection docElemCollection, DataStore dataStore)
        {
            // Must run before anything else, because the span and blank-cell logic below reads the
            // maxNodesOneType values it sets on the root and its descendants.
            rootNode.maxNodesOneType = findMaxRowSpanCount(rootNode, dataStore);
            var tableItems = calculateTableItemsWithRowSpan(rootNode,
                docElemCollection, dataStore);
            // One dictionary per sub-row, so the grid row is exactly as tall as the root node.
            var values = createSubRowArray(rootNode.maxNodesOneType);
            // Only level-2 column groups supply cells, and groups at other levels are ignored.
            var columnGroups = columnGroupCollection.Where((element) => { return element.level == 2; }).ToList();
            for (var i = 0; i < columnGroups.Count; i++)
            {
                for (var j = 0; j < columnGroups[i].properties.Count; j++)
                {
                    var propertyId = columnGroups[i].properties[j].id;
                    var additPropertyId = columnGroups[i].properties[j].additPropertyId;
                    // level is the sub-row where the next matched cell starts and grows by each
                    // cell's span, so spans 2 and 1 place cells at sub-rows 0 and 2.
                    var level = 0;
                    // Cells matched through additPropertyId are stored under the main propertyId,
                    // so both properties share one column.
                    var propElements = tableItems.Where((element) => { return element.propertyId == propertyId || !string.IsNullOrEmpty(additPropertyId) && element.propertyId == additPropertyId; }).ToList();
                    for (var k = 0; k < propElements.Count; k++)
                    {
                        var propElement = propElements[k];
                        // Blank cells carry the tree item id they were created with as
                        // parentNodeId, while real values carry it as nodeId.
                        if (propElements[k].isEmpty)
                        {
                            propElement.parentNodeId = propElements[k].treeItemId;
                        }
                        else
                        {
                            propElement.nodeId = propElements[k].treeItemId;
                        }
                        values[level][propertyId] = propElement;
                        level += propElements[k].rowSpan;
                    }
                }
            }
            return new GridDataRow(values) { id = rootNode.id };
        }

        /// <summary>
        /// Builds length empty sub-row dictionaries, and transformToGridRow indexes them by sub-row
        /// position.
        /// </summary>
        private static Collection<SubRowDictionary> createSubRowArray(int length)
        {
            var subRow = new Collection<SubRowDictionary>();
            for (var i = 0; i < length; i++)
            {
                subRow.Add(new SubRowDictionary());
            }

            return subRow;
        }

        /// <summary>
        /// Collects the descendant cells first and then appends the root's own property values.
        /// Each displayed root property splits the root's full height with the normal composition.
        /// Root properties without values get no blank cells here.
        /// </summary>
        private List<TableItemModel> calculateTableItemsWithRowSpan(TreeItemModel rootNode, DocElementCollection docElemCollection, DataStore dataStore)
        {
            var tableItems = getTableItemsForCurrentNode(rootNode,
                docElemCollection, dataStore);
            var nodeById = dataStore.getPropertyElements(rootNode);
            var properties = docElemCollection[rootNode.documentElementType.id].properties;
            for (var i = 0; i < properties.Count; i++)
            {
                if (properties[i].display)
                {
                    var columns = nodeById.Where((element) => { return element.propertyId == properties[i].id; }).ToList();
                    calculateRowSpans(columns,
                        rootNode.maxNodesOneType, "normal");
                }
            }
            tableItems.AddRange(nodeById);
            return tableItems;
        }

        /// <summary>
        /// Builds blank cells for a column. "normal" gives a single cell spanning maxNodesOneType
        /// rows, and any other value gives maxNodesOneType cells of one row each, so a height of 3
        /// yields one span-3 cell or three span-1 cells.
        /// </summary>
        private List<TableItemModel> createEmptyTableItems(string propertyId, int maxNodesOneType, string mergeConfiguration, string treeItemId)
        {
            var tableItems = new List<TableItemModel>();
            if (mergeConfiguration == "normal")
            {
                var emptyTableItem = new TableItemModel();
                emptyTableItem.propertyId = propertyId;
                emptyTableItem.rowSpan = maxNodesOneType;
                emptyTableItem.id = aras.getNewID();
                emptyTableItem.treeItemId = treeItemId;
                emptyTableItem.value = string.Empty;
                emptyTableItem.isEmpty = true;
                emptyTableItem.maxNodesOneType = maxNodesOneType;
                tableItems.Add(emptyTableItem);
            }
            else
            {
                for (var i = 0; i < maxNodesOneType; i++)
                {
                    var emptyTableItem = new TableItemModel();
                    emptyTableItem.propertyId = propertyId;
                    emptyTableItem.rowSpan = 1;
                    emptyTableItem.id = aras.getNewID();
                    emptyTableItem.value = string.Empty;
                    emptyTableItem.treeItemId = treeItemId;
                    emptyTableItem.isEmpty = true;
                    emptyTableItem.maxNodesOneType = 1;
                    tableItems.Add(emptyTableItem);
                }
            }
            return tableItems;
        }
        /// <summary>
        /// Returns how many sub-rows currentNode needs and stores each child's own height in its
        /// maxNodesOneType.
        /// </summary>
        private int findMaxRowSpanCount(TreeItemModel currentNode, DataStore dataStore)
        {
            var children = dataStore.getDocElementChildren(currentNode, true);
            if (children.Count > 0)
            {
                var childElemList = new List<RowSpanChilderNodeType>();
                var nodeStack = new Stack<TreeItemModel>();
                var maxElements = 1;
                // Pushing in reverse makes the pops come out in the original child order. The
                // stack only walks direct children, and recursion handles deeper levels.
                for (var i = children.Count - 1; i >= 0; i--)
                {
                    nodeStack.Push(children[i]);
                }
                while (nodeStack.Count > 0)
                {
                    var node = nodeStack.Pop();
                    if (dataStore.getDocElementChildren(node, true).Count > 0)
                    {
                        maxElements = findMaxRowSpanCount(node, dataStore);
                    }
                    else
                    {
                        maxElements = 1;
                    }
                    node.maxNodesOneType = maxElements;
                    // Children are grouped by their type's groupId and each group's heights are
                    // summed, because items of one group stack vertically.
                    var docTypeCollection = childElemList.Where((element) => { return element.id == node.documentElementType.groupId; }).ToList();
                    if (docTypeCollection.Count > 0)
                    {
                        docTypeCollection[0].value += maxElements;
                    }
                    else
                    {
                        childElemList.Add(new RowSpanChilderNodeType() { id = node.documentElementType.groupId, value = maxElements });
                    }
                }
                // The tallest group wins. Leaf children A and B in group g1 plus a child C of
                // height 3 in group g2 give sums 2 and 3, so the result is 3.
                return childElemList.Select((elem) => { return elem.value; }).Max();
            }
            // A node without children occupies a single row.
            return 1;
        }

        /// <summary>
        /// Produces cells for all descendants of currentNode, group by group, in the order of
        /// dataStore.groupElementTypes. Only groups whose types are visible children of the node's
        /// type are kept.
        /// </summary>
        private List<TableItemModel> getTableItemsForCurrentNode(TreeItemModel currentNode, DocElementCollection docElemTypes, DataStore dataStore)
        {
            // This walk passes "normal" everywhere, so each node's value cells share that node's
            // height.
            var mergeConfiguration = "normal";
            var elemCollection = docElemTypes[currentNode.documentElementType.id].getVisibleChildren();
            var childrenDocElementTypeHashTable = new Dictionary<string, DocElement>();
            elemCollection.ForEach((element) =>
            {
                childrenDocElementTypeHashTable[element.id] = element;
            });
            var groupElementTypes = dataStore.groupElementTypes;
            groupElementTypes = groupElementTypes.Where((element) => { return childrenDocElementTypeHashTable.ContainsKey(element.id); }).ToList();
            var rows = new List<TableItemModel>();
            var treeItems = dataStore.getDocElementChildren(currentNode, true);
            for (var index = 0; index < groupElementTypes.Count; index++)
            {
                var currentGroupElementType = groupElementTypes[index];
                var itemByDocElem = treeItems.Where((element) => { return element.documentElementType.groupId == currentGroupElementType.id; }).ToList();
                var docElem = docElemTypes[currentGroupElementType.id];
                // A group with no items still gets an empty tree item under currentNode, so its
                // columns receive blank cells instead of being dropped.
                if (itemByDocElem.Count == 0)
                {
                    var emptyTreeItem = new TreeItemModel();
                    emptyTreeItem.documentElementType = docElem;
                    emptyTreeItem.documentElementTypeId = docElem.id;
                    emptyTreeItem.parentId = currentNode.id;
                    itemByDocElem.Add(emptyTreeItem);
                }
                // If the group's item heights add up to less than the parent's height,
                // recalculateMaxNode grows them so the group fills the same rows as its parent.
                var itemByDocElemCount = itemByDocElem.Aggregate(0, (pv, cv) => pv + cv.maxNodesOneType);
                if (itemByDocElemCount < currentNode.maxNodesOneType)
                {
                    recalculateMaxNode(itemByDocElem, currentNode.maxNodesOneType, itemByDocElemCount);
                }
                for (var i = 0; i < itemByDocElem.Count; i++)
                {
                    var treeItem = itemByDocElem[i];
                    var groupPropertyTypeIds = docElemTypes[treeItem.documentElementTypeId].groupPropertyIds;
                    for (var j = 0; j < groupPropertyTypeIds.Count; j++)
                    {
                        var property = dataStore.getPropertyType(groupPropertyTypeIds[j]);
                        if (property.display)
                        {
                            var tableItemModel = GetTableItemsFromTreeItem(treeItem, property, mergeConfiguration, dataStore);
                            for (var k = 0; k < tableItemModel.Count; k++)
                                rows.Add(tableItemModel[k]);
                        }
                    }
                    // Recurses when the item has child items or when its type defines visible
                    // children, so nested groups also get cells, blank ones if there are no items.
                    if (dataStore.getDocElementChildren(treeItem, true).Count > 0 || docElemTypes[treeItem.documentElementTypeId].hasVisibleChildren())
                    {
                        var tableItems = getTableItemsForCurrentNode(treeItem, docElemTypes, dataStore);
                        for (var k = 0; k < tableItems.Count; k++)
                            rows.Add(tableItems[k]);
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// Returns the item's values for one property with row spans set, or blank cells sized to
        /// the item's height when it has none. Blanks for a missing value carry the item's
        /// parentId, while the padding blanks carry the item's own id.
        /// </summary>
        private List<TableItemModel> GetTableItemsFromTreeItem(TreeItemModel treeItem, DocElementProperty property, string mergeConfiguration, DataStore dataStore)
        {
            var nodes = dataStore.getPropertyElements(treeItem).Where((element) => { return element.propertyId == property.id; }).ToList();
            if (nodes.Count == 0)
            {
                nodes = createEmptyTableItems(property.id, treeItem.maxNodesOneType,
                    mergeConfiguration, treeItem.parentId);
            }
            else
            {
                calculateRowSpans(nodes, treeItem.maxNodesOneType, mergeConfiguration);
                if (mergeConfiguration != "normal" && nodes.Count < treeItem.maxNodesOneType)
                {
                    var emptyTableItems = createEmptyTableItems(property.id,
                       treeItem.maxNodesOneType - nodes.Count,
                       mergeConfiguration,
                       treeItem.id);
                    for (var i = 0; i < emptyTableItems.Count; i++)
                        nodes.AddRange(emptyTableItems);
                }
            }

            return nodes;
        }

        /// <summary>
        /// Raises the smallest heights first, one row per pass, until the sum reaches
        /// maxNodesOneType. For heights 1 and 3, a target of 6 and a sum of 4: pass 2 lifts the
        /// first item to 2, and pass 3 lifts it to 3, which gives 3 and 3.
        /// </summary>
        private static void recalculateMaxNode(List<TreeItemModel> itemByDocElem,
              int maxNodesOneType, int currentSum)
        {
            // An empty list returns immediately, since the loop below could never reach the
            // target.
            if (itemByDocElem.Count == 0)
            {
                return;
            }
            var j = 1;
            do
            {
                for (var i = 0; i < itemByDocElem.Count; i++)
                {
                    if (itemByDocElem[i].maxNodesOneType < j)
                    {
                        itemByDocElem[i].maxNodesOneType += 1;
                        currentSum += 1;
                    }
                    // This break leaves only the inner loop, and the do-while condition then ends
                    // the outer one.
                    if (currentSum >= maxNodesOneType)
                    {
                        break;
                    }
                }
                j++;
            } while (currentSum < maxNodesOneType);
        }
        /// <summary>
        /// items[i] gets composition[i] as its span, so list order decides which value gets which
        /// share of the rows.
        /// </summary>
        private static void calculateRowSpans(List<TableItemModel> items,
            int maxNodesOneType, string mergeConfiguration)
        {
            var composition = mergeConfiguration == "normal" ?
                getNormalComposition(maxNodesOneType, items.Count) :
                getSingleComposition(maxNodesOneType);
            for (var i = 0; i < items.Count; i++)
            {
                items[i].rowSpan = composition[i];
            }
        }

        /// <summary>
        /// Splits number into summandCount near-equal parts with the larger parts last. 7 over 3
        /// gives 2, 2, 3, and 2 over 3 gives 0, 1, 1. A summandCount of 0 returns an empty
        /// dictionary.
        /// </summary>
        private static Dictionary<int, int> getNormalComposition(int number, int summandCount)
        {
            var composition = new Dictionary<int, int>();
            var summandPosition = 0;
            var j = summandCount;
            while (j > 0)
            {
                // Once the remainder divides evenly, every remaining position gets the same share
                // and the method returns.
                if (number % j == 0)
                {
                    var value = number / j;
                    for (var i = summandPosition; i < summandCount; i++)
                    {
                        composition[i] = value;
                    }
                    return composition;
                }

                // Otherwise this position takes the rounded-down share, and the remainder is split
                // among one fewer summand.
                var currentValue = number / j;
                composition[summandPosition] = currentValue;
                summandPosition++;
                j--;
                number -= currentValue;
            }
            return composition;
        }
        /// <summary>
        /// Each of the summandCount rows gets a span of 1, keyed from 0 to summandCount - 1.
        /// </summary>
        private static Dictionary<int, int> getSingleComposition(int summandCount)
        {
            var composition = new Dictionary<int, int>();
            for (var i = 0; i < summandCount; i++)
            {
                composition[i] = 1;
            }
            return composition;
        }
        /// <summary>
        /// Running height per child group in findMaxRowSpanCount, where id is the group id and
        /// value is the summed row count.
        /// </summary>
        private class RowSpanChilderNodeType
        {
            public string id { get; set; }
            public int value { get; set; }
        }
    }
}
