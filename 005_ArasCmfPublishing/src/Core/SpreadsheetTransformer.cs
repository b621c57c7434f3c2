/*
 * Applies one tabular view's column setup to the loaded metadata and returns the same `MetaData`
 * object, changed in place. Properties that appear in the view are marked displayed and get the
 * column's label, order, editor and width settings. Element types get visibility, sort order, icon
 * and a group id. Element types that share a group are gathered so their combined columns can be
 * laid out together. Finally, the view's columns are renumbered and a `ColumnGroupCollection` with
 * styles is built and stored on the metadata. `transformToSpreadsheet` is the entry point and runs
 * these steps in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aras.Cmf.Publishing.Core {
    internal class SpreadsheetTransformer {

        /// <summary>
        /// Orders properties by ascending `columnOrder`, and throws on a null argument.
        /// </summary>
        private class DocumentElementPropertyComparer : IComparer<DocElementProperty> {
            public int Compare(DocElementProperty a, DocElementProperty b) {
                if (a == null) {
                    throw new ArgumentNullException("a");
                }
                if (b == null) {
                    throw new ArgumentNullException("b");
                }
                if (a.columnOrder > b.columnOrder) {
                    return 1;
                } else if (a.columnOrder < b.columnOrder) {
                    return -1;
                } else {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Walks every element type and property and matches each property against the view's
        /// columns. Matched properties are configured for display, and unmatched ones are hidden.
        /// Each element type is then sorted and flagged, and the group layout for the view is
        /// computed last, from the updated types.
        /// </summary>
        private static void updateDocElementTypes(MetaData globalData, ViewMetaData view, Dictionary<string, DocElementProperty> propertyTypeList) {
            List<SpreadSheetColumn> spreadsheetColumns = view.spreadsheetColumns;
            Dictionary<string, TreeData> spreadsheetTree = view.spreadsheetTree;
            for (int j = 0; j < globalData.docElementTypes.Count; j++) {
                int numOfPropertyToDisplay = 0;
                DocElement currentElementType = globalData.docElementTypes[j];
                for (int k = 0; k < currentElementType.properties.Count; k++) {
                    DocElementProperty currentProperty = currentElementType.properties[k];
                    // A column matches when either its `propertyId` or its `additPropertyId`
                    // equals the property id. Only the first match is used.
                    List<SpreadSheetColumn> res = spreadsheetColumns.Where(element => element.propertyId == currentProperty.id || element.additPropertyId == currentProperty.id).ToList();
                    if (res.Count > 0) {
                        SpreadSheetColumn spreadsheetColumn = res[0];
                        currentProperty.additPropertyId = spreadsheetColumn.additPropertyId;
                        currentProperty.display = true;
                        // A property counts as additional when it is reached through the column's
                        // `additPropertyId` rather than its main `propertyId`.
                        currentProperty.isAdditional = spreadsheetColumn.additPropertyId == currentProperty.id;
                        currentProperty.dataType = currentProperty.dataType;
                        currentProperty.editorType = spreadsheetColumn.editorType;
                        currentProperty.editorDataSourceList = spreadsheetColumn.editorDataSourceList;
                        currentProperty.editorDataSourceMethod = spreadsheetColumn.editorDataSourceMethod;
                        currentProperty.editorHeader1 = spreadsheetColumn.editorHeader1;
                        currentProperty.editorHeader1Width = spreadsheetColumn.editorHeader1Width;
                        currentProperty.editorHeader2 = spreadsheetColumn.editorHeader2;
                        currentProperty.editorHeader2Width = spreadsheetColumn.editorHeader2Width;
                        currentProperty.datePattern = spreadsheetColumn.datePattern;
                        currentProperty.label = spreadsheetColumn.label;
                        currentProperty.columnOrder = spreadsheetColumn.columnOrder;
                        currentProperty.initialWidth = spreadsheetColumn.initialWidth;
                        currentProperty.additSourcePropertyId = spreadsheetColumn.additSourcePropertyId;
                        // `groupId` is reassigned for each matched property, so the last matched
                        // property of the type decides the group.
                        currentElementType.groupId = getGroupId(currentElementType, currentProperty, spreadsheetColumn, globalData, spreadsheetColumns);
                        numOfPropertyToDisplay++;
                    } else {
                        // Hidden properties keep their previous `columnOrder`, and that value
                        // still affects the sort below.
                        currentProperty.display = false;
                    }
                }
                // After sorting, the first displayed property has the lowest column order, and the
                // element type inherits its order and additional flag. For example, displayed
                // properties at orders 5 and 2 give the type `sortOrder` 2.
                currentElementType.properties.Sort(new DocumentElementPropertyComparer());
                TreeData treeData;
                var treeDataExists = spreadsheetTree.TryGetValue(currentElementType.id, out treeData);
                currentElementType.visible = numOfPropertyToDisplay > 0 ? true : false;
                if (numOfPropertyToDisplay > 0) {
                    List<DocElementProperty> displayingProperty = currentElementType.properties.Where(element => element.display).ToList();
                    currentElementType.sortOrder = displayingProperty[0].columnOrder;
                    currentElementType.isAdditional = displayingProperty[0].isAdditional;
                }
                // The icon comes from the view's tree data for this element type id, and is null
                // when the view has no entry for it.
                currentElementType.iconPath = treeDataExists ? treeData.icon : null;
            }
            view.groupElementTypes = getGroupColumnCollection(globalData, propertyTypeList);
        }

        /// <summary>
        /// Works out, for each element type in a group, which of the group's property ids it lays
        /// out as columns.
        /// </summary>
        private static List<GroupDocElementType> getGroupColumnCollection(MetaData globalData, Dictionary<string, DocElementProperty> propertyTypeList) {
            List<GroupDocElementType> groupDocElementTypes = generateGroupColumnCollection(globalData);
            for (int i = 0; i < groupDocElementTypes.Count; i++) {
                GroupDocElementType curGroup = groupDocElementTypes[i];
                // A lone member uses its own property id list directly, and the same list object
                // is shared.
                if (curGroup.children.Count == 1) {
                    curGroup.children[0].groupPropertyIds = curGroup.children[0].propertyIds;
                } else {
                    // Every group property id must exist in `propertyTypeList`, because the
                    // dictionary indexer throws on a missing key.
                    List<DocElementProperty> curGroupProps = new List<DocElementProperty>();
                    for (int j = 0; j < curGroup.propertyIds.Count; j++) {
                        curGroupProps.Add(propertyTypeList[curGroup.propertyIds[j]]);
                    }
                    curGroupProps.Sort(new DocumentElementPropertyComparer());

                    for (int p = 0; p < curGroup.children.Count; p++) {
                        DocElement elementToGroup = curGroup.children[p];
                        elementToGroup.groupPropertyIds = new List<string>();
                        // In column order, a member takes its own properties plus any group
                        // property that has no `additSourcePropertyId`. Properties belonging to
                        // other members that are tied to a source property are left out.
                        for (int q = 0; q < curGroupProps.Count; q++) {
                            if (elementToGroup.propertyIds.IndexOf(curGroupProps[q].id) >= 0) {
                                elementToGroup.groupPropertyIds.Add(curGroupProps[q].id);
                            } else if (string.IsNullOrEmpty(curGroupProps[q].additSourcePropertyId)) {
                                elementToGroup.groupPropertyIds.Add(curGroupProps[q].id);
                            }
                        }
                    }
                }
            }
            return groupDocElementTypes;
        }

        /// <summary>
        /// Gathers visible element types into groups keyed by `groupId`, keeping first-seen order.
        /// Each group collects its members and their displayed property ids.
        /// </summary>
        private static List<GroupDocElementType> generateGroupColumnCollection(MetaData globalData) {
            List<GroupDocElementType> res = new List<GroupDocElementType>();
            List<DocElement> dataMetaToGroup = globalData.docElementTypes.Where(element => element.visible).ToList();
            for (int i = 0; i < dataMetaToGroup.Count; i++) {
                DocElement currentElement = dataMetaToGroup[i];
                List<string> curPropIds = currentElement.properties.Where(element => element.display).Select(prop => prop.id).ToList();
                GroupDocElementType groupItem;
                // An existing group with this id is reused, and a new one is added to the result
                // only after it has been filled.
                List<GroupDocElementType> foundedGroupItems = res.Where(element => element.id == currentElement.groupId).ToList();
                if (foundedGroupItems.Count > 0) {
                    groupItem = foundedGroupItems[0];
                } else {
                    groupItem = new GroupDocElementType();
                }
                groupItem.id = currentElement.groupId;
                // Only the element whose `groupId` equals its own id sets the group's `sortOrder`,
                // so the group takes the order of its owning type.
                if (currentElement.groupId == currentElement.id) {
                    groupItem.children.Add(currentElement);
                    groupItem.sortOrder = currentElement.sortOrder;
                    groupItem.propertyIds.AddRange(curPropIds);
                } else {
                    groupItem.children.Add(currentElement);
                    groupItem.propertyIds.AddRange(curPropIds);
                }
                if (foundedGroupItems.Count <= 0) {
                    res.Add(groupItem);
                }
            }
            return res;
        }

        /// <summary>
        /// For an additional property, finds the column whose id equals this column's
        /// `additSourcePropertyId`. It then returns the first element type that has a property with
        /// that column's `propertyId`, which places the additional type in the source type's group.
        /// In every other case the type's own id is returned.
        /// </summary>
        private static string getGroupId(DocElement currentElementType, DocElementProperty currentProperty, SpreadSheetColumn viewColumn, MetaData globalData, List<SpreadSheetColumn> spreadsheetColumns) {
            if (currentProperty.isAdditional) {
                List<SpreadSheetColumn> res = spreadsheetColumns.Where(element => element.id == viewColumn.additSourcePropertyId).ToList();

                if (res.Count > 0) {
                    List<DocElement> docElementTypes = globalData.docElementTypes.Where(element => element.properties.Any(
                        property => property.id == res[0].propertyId
                        ))
                        .ToList();
                    if (docElementTypes.Count > 0) {
                        return docElementTypes[0].id;
                    }
                }
            }
            return currentElementType.id;
        }

        /// <summary>
        /// Maps property id to property across all inline element types. When two types share an
        /// id, the later one wins.
        /// </summary>
        private static Dictionary<string, DocElementProperty> generatePropertyTypeList(List<DocElementInline> docElemTypeList) {
            Dictionary<string, DocElementProperty> res = new Dictionary<string, DocElementProperty>();
            for (int i = 0; i < docElemTypeList.Count; i++) {
                for (int j = 0; j < docElemTypeList[i].properties.Count; j++) {
                    res[docElemTypeList[i].properties[j].id] = docElemTypeList[i].properties[j];
                }
            }
            return res;
        }

        /// <summary>
        /// Copies the view-wide default styles and border color, then builds one group element per
        /// configured column group and fills it with the properties of the columns it lists.
        /// </summary>
        private static ColumnGroupCollection getColumnGroupCollection(Dictionary<string, DocElementProperty> propertyTypeList, ViewMetaData spreadsheetView) {
            ColumnGroupCollection columnGroupCollection = new ColumnGroupCollection();
            columnGroupCollection.DefaultColumnGroupStyle = spreadsheetView.defaultColumnGroupsStyle;
            columnGroupCollection.DefaultHeaderStyle = spreadsheetView.defaultHealderStyle;
            columnGroupCollection.GridBorderColor = spreadsheetView.gridBorderColor;
            for (int i = 0; i < spreadsheetView.spreadsheetColumnGroups.Count; i++) {
                ColumnGroupElement columnGroupElement = new ColumnGroupElement(spreadsheetView.spreadsheetColumnGroups[i].columnIds);
                columnGroupElement.id = spreadsheetView.spreadsheetColumnGroups[i].id;
                columnGroupElement.label = spreadsheetView.spreadsheetColumnGroups[i].label;
                columnGroupElement.level = spreadsheetView.spreadsheetColumnGroups[i].level;
                CmfStyle columnGroupStyle;
                // A style is attached only when the style id is set and found in the view's style
                // table.
                if (!string.IsNullOrEmpty(spreadsheetView.spreadsheetColumnGroups[i].styleId) && spreadsheetView.cmfStyles.TryGetValue(spreadsheetView.spreadsheetColumnGroups[i].styleId, out columnGroupStyle)) {
                    columnGroupElement.columnGroupStyle = columnGroupStyle;
                }
                for (int j = 0; j < spreadsheetView.spreadsheetColumnGroups[i].columnIds.Count; j++) {
                    List<SpreadSheetColumn> res = spreadsheetView.spreadsheetColumns.Where(element => element.id == spreadsheetView.spreadsheetColumnGroups[i].columnIds[j]).ToList();
                    if (res.Count > 0) {
                        // Column ids that match no view column are skipped. The indexer throws if
                        // a matched column's `propertyId` is not in `propertyTypeList`.
                        columnGroupElement.addProperty(propertyTypeList[res[0].propertyId]);
                    }
                }
                columnGroupCollection.ColumnGroups.Add(columnGroupElement);
            }
            // With no configured groups, a single unlabeled level-2 group holds every view column,
            // in the view's current column order.
            if (spreadsheetView.spreadsheetColumnGroups.Count == 0) {
                ColumnGroupElement defaultColumnGroup = new ColumnGroupElement();
                defaultColumnGroup.label = string.Empty;
                for (int k = 0; k < spreadsheetView.spreadsheetColumns.Count; k++) {
                    defaultColumnGroup.columnIds.Add(spreadsheetView.spreadsheetColumns[k].id);
                    List<SpreadSheetColumn> res = spreadsheetView.spreadsheetColumns.Where(element => element.id == spreadsheetView.spreadsheetColumns[k].id).ToList();
                    if (res.Count > 0) {
                        defaultColumnGroup.addProperty(propertyTypeList[res[0].propertyId]);
                    }
                }
                defaultColumnGroup.level = 2;

                columnGroupCollection.ColumnGroups.Add(defaultColumnGroup);
            }
            // Content and header styles are set on the property objects in `propertyTypeList`,
            // after the groups that hold them have been built.
            for (int m = 0; m < spreadsheetView.spreadsheetColumns.Count; m++) {
                SpreadSheetColumn column = spreadsheetView.spreadsheetColumns[m];
                DocElementProperty propertyType;
                if (propertyTypeList.TryGetValue(column.propertyId, out propertyType)) {
                    CmfStyle columnContentStyle;
                    if (!string.IsNullOrEmpty(column.contentStyleId) && spreadsheetView.cmfStyles.TryGetValue(column.contentStyleId, out columnContentStyle)) {
                        propertyType.contentStyle = columnContentStyle;
                    }
                    CmfStyle columnHeaderStyle;
                    if (!string.IsNullOrEmpty(column.headerStyleId) && spreadsheetView.cmfStyles.TryGetValue(column.headerStyleId, out columnHeaderStyle)) {
                        propertyType.headerStyle = columnHeaderStyle;
                    }
                }
            }
            return columnGroupCollection;
        }

        /// <summary>
        /// Copies the view's label method name onto the root tree item.
        /// </summary>
        private static void updateTree(MetaData globalData, ViewMetaData spreadsheetView) {
            globalData.rootItem.labelMethodName = spreadsheetView.labelMethodName;
        }

        /// <summary>
        /// Uses the first view whose id matches, and returns null when there is none.
        /// </summary>
        public static MetaData transformToSpreadsheet(MetaData globalData, string spreadSheetViewId) {
            List<ViewMetaData> foundSpreadsheetViews = globalData.viewsData.Where(element => element.id == spreadSheetViewId).ToList();
            if (foundSpreadsheetViews.Count > 0) {
                ViewMetaData spreadsheetView = foundSpreadsheetViews[0];
                Dictionary<string, DocElementProperty> propertyTypeList = generatePropertyTypeList(globalData.docElemTypeList);
                updateDocElementTypes(globalData, spreadsheetView, propertyTypeList);
                updateTree(globalData, spreadsheetView);
                // `OrderBy` is stable, so columns with equal order keep their relative order. They
                // are then renumbered from 0: orders 10, 30, 20 become 0, 2, 1 by position after
                // sorting. Properties already carry the earlier values copied in
                // `updateDocElementTypes`.
                spreadsheetView.spreadsheetColumns = spreadsheetView.spreadsheetColumns.OrderBy(c => c.columnOrder).ToList();
                for (int i = 0; i < spreadsheetView.spreadsheetColumns.Count; i++) {
                    spreadsheetView.spreadsheetColumns[i].columnOrder = i;
                }
                globalData.CurrentColumnGroupCollection = getColumnGroupCollection(propertyTypeList, spreadsheetView);
                return globalData;
            }
            return null;
        }
    }
}
