/*
 * Builds the in-memory model of a structured document and its tabular views from the Innovator
 * server and a client-side AML snapshot. LoadMetaData drives the work. It fetches the content
 * type's element types, property types and view layouts in one AML query, and turns each view into
 * column, tree-icon and column-group metadata. A second query returns the stored element and value
 * rows, the label method names and the styles, and the pending add, delete and update actions in
 * the snapshot are merged over those rows. The rows are then assembled into TreeItemModel and
 * TableItemModel objects registered in the shared DataStore, and computed property dependencies
 * are inverted so each source property knows which client methods to run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Xml;

namespace Aras.Cmf.Publishing.Core
{
    /// <summary>
    /// Holds the server connection and the client snapshot. All loading goes through LoadMetaData,
    /// which calls the private helpers in a fixed order.
    /// </summary>
    internal class DataLoader
    {
        /// <summary>
        /// Innovator connection used to create XML documents and items, and to run both AML
        /// queries.
        /// </summary>
        private readonly Aras.IOM.Innovator aras;
        /// <summary>
        /// Client-side AML of the item being edited. Its root node's action and the Relationships
        /// actions under the item decide what is fetched and which changes are laid over the stored
        /// rows.
        /// </summary>
        private readonly String baseXml;
        /// <summary>
        /// Only stores both arguments; nothing is queried until LoadMetaData runs.
        /// </summary>
        public DataLoader(String baseXml, Aras.IOM.Innovator innovator)
        {
            this.baseXml = baseXml;
            this.aras = innovator;
        }

        /// <summary>
        /// Turns each cmf_TabularViewColumn node into a SpreadSheetColumn and returns the columns
        /// sorted by col_order. A column without col_order gets -1 and so sorts before every
        /// numbered column, while a non-numeric value makes Int32.Parse throw. The additional
        /// property and source fields come from the first nested cmf_AdditionalPropertyType
        /// relationship, if there is one.
        /// </summary>
        private static List<SpreadSheetColumn> GenerateSpreadSheetColumns(XmlNodeList columnNodes)
        {
            List<SpreadSheetColumn> spreadsheetColumns = new List<SpreadSheetColumn>();
            for (int i = 0; i < columnNodes.Count; i++)
            {
                string columnOrderStr = QmsUtils.getItemProperty(columnNodes[i], "col_order");
                Int32 columnOrder = -1;

                if (!string.IsNullOrEmpty(columnOrderStr))
                {
                    // The invariant culture keeps parsing of the stored number independent of the
                    // server's regional settings.
                    columnOrder = Int32.Parse(columnOrderStr, System.Globalization.CultureInfo.InvariantCulture);
                }

                SpreadSheetColumn spreadsheetColumn = new SpreadSheetColumn
                {
                    id = QmsUtils.getItemProperty(columnNodes[i], "id"),
                    propertyId = QmsUtils.getItemProperty(columnNodes[i], "property"),
                    additPropertyId = QmsUtils.getItemProperty(columnNodes[i].SelectSingleNode("Relationships/Item[@type='cmf_AdditionalPropertyType']"), "additional_property"),
                    additSourcePropertyId = QmsUtils.getItemProperty(columnNodes[i].SelectSingleNode("Relationships/Item[@type='cmf_AdditionalPropertyType']"), "source_id"),
                    label = QmsUtils.getItemProperty(columnNodes[i], "header"),
                    columnOrder = columnOrder,
                    editorType = QmsUtils.getItemProperty(columnNodes[i], "classification"),
                    editorDataSourceMethod = QmsUtils.getItemProperty(columnNodes[i].SelectSingleNode("editor_data_source_method/Item"), "name"),
                    editorDataSourceList = QmsUtils.getItemProperty(columnNodes[i], "editor_data_source_list"),
                    editorHeader1 = QmsUtils.getItemProperty(columnNodes[i], "editor_header_1_for_list_label"),
                    editorHeader1Width = QmsUtils.getItemProperty(columnNodes[i], "editor_header_1_width"),
                    editorHeader2 = QmsUtils.getItemProperty(columnNodes[i], "editor_header_2_for_list_value"),
                    editorHeader2Width = QmsUtils.getItemProperty(columnNodes[i], "editor_header_2_width"),
                    headerStyleId = QmsUtils.getItemProperty(columnNodes[i], "header_style"),
                    datePattern = QmsUtils.getItemProperty(columnNodes[i], "date_pattern"),
                    contentStyleId = QmsUtils.getItemProperty(columnNodes[i], "content_style"),
                    initialWidth = QmsUtils.getItemProperty(columnNodes[i], "initial_width")
                };

                spreadsheetColumns.Add(spreadsheetColumn);
            }

            // List.Sort is not stable, so columns with the same col_order can come out in any
            // order relative to each other. The 1-based start and end values of column groups
            // refer to positions in this sorted list.
            spreadsheetColumns.Sort(new SpreadsheetColumnComparer());
            return spreadsheetColumns;
        }

        /// <summary>
        /// Maps each tree element type of one view to its icon. If two tree rows name the same
        /// element_type, the later row overwrites the earlier one, because the indexer assigns
        /// rather than adds.
        /// </summary>
        private static Dictionary<string, TreeData> GenerateSpreadSheetTree(XmlNodeList treeNodes)
        {
            Dictionary<string, TreeData> spreadsheetTree = new Dictionary<string, TreeData>();
            for (int i = 0; i < treeNodes.Count; i++)
            {
                string elementType = QmsUtils.getItemProperty(treeNodes[i], "element_type");
                spreadsheetTree[elementType] = new TreeData
                {
                    icon = QmsUtils.getItemProperty(treeNodes[i], "document_element_icon")
                };
            }

            return spreadsheetTree;
        }

        /// <summary>
        /// Builds the header groups of one view so that they cover every column from 1 to the
        /// column count without gaps. Configured groups are read from the header row, and the gaps
        /// before, between and after them are filled with unlabeled level-2 groups. Each group then
        /// gets the ids of the columns it spans, and the result is sorted by start column. When no
        /// header row relationship is configured, the method returns an empty list.
        /// </summary>
        private List<ColumnGroup> GenerateSpreadsheetColumnGroups(XmlNode columnGroupNode, List<SpreadSheetColumn> spreadSheetColumns)
        {
            if (columnGroupNode == null)
            {
                return new List<ColumnGroup>();
            }

            // The header rows relationship is reloaded into its own document so that the absolute
            // path below can start at its Item root.
            XmlDocument xmldom = this.aras.newXMLDocument();
            Aras.Net.XmlHelper.LoadXml(xmldom, columnGroupNode.OuterXml);

            // The document root is the header rows relationship Item, so this path finds the
            // header row nested in its related_id. SelectNodes is called on the result directly,
            // so the node is expected to exist.
            XmlNode headerRow = xmldom.SelectSingleNode("/Item/related_id/Item[@type=\"cmf_TabularViewHeaderRow\"]");

            string groupLevelStr = QmsUtils.getItemProperty(headerRow, "group_level");
            // group_level applies to every configured group in this row; when it is absent, those
            // groups get -1.
            Int32 groupLevel = -1;

            if (!string.IsNullOrEmpty(groupLevelStr))
            {
                groupLevel = Int32.Parse(groupLevelStr, System.Globalization.CultureInfo.InvariantCulture);
            }

            XmlNodeList columnGroupNodes = headerRow.SelectNodes("./Relationships/Item[@type=\"cmf_TabularViewColumnGroups\"]");
            List<ColumnGroup> columnGroups = new List<ColumnGroup>();
            ColumnGroup item;

            // start_column and end_column are 1-based column positions and are required:
            // Int32.Parse throws if either is missing or not a number.
            for (int i = 0; i < columnGroupNodes.Count; i++)
            {
                XmlNode columnGroup = columnGroupNodes[i];
                item = new ColumnGroup
                {
                    start = Int32.Parse(QmsUtils.getItemProperty(columnGroup, "start_column"), System.Globalization.CultureInfo.InvariantCulture),
                    end = Int32.Parse(QmsUtils.getItemProperty(columnGroup, "end_column"), System.Globalization.CultureInfo.InvariantCulture),
                    id = QmsUtils.getItemProperty(columnGroup, "id"),
                    label = QmsUtils.getItemProperty(columnGroup, "label"),
                    styleId = QmsUtils.getItemProperty(columnGroup, "group_style"),
                    level = groupLevel
                };
                columnGroups.Add(item);
            }

            // Sorting by start first lets the filler check and the gap scan below compare each
            // group only with the one that follows it.
            columnGroups.Sort(new ColumnGroupComparer());

            // With no configured groups, no filler is made at all, not even one for the trailing
            // columns, so the method returns an empty list.
            if (columnGroups.Count != 0 && columnGroups[0].start != 1)
            {
                // The filler ends one column before the first configured group. For example,
                // with groups starting at 4 and 8, the filler covers columns 1 to 3.
                item = new ColumnGroup
                {
                    level = 2,
                    start = 1,
                    end = columnGroups[0].start - 1,
                    label = string.Empty
                };
                columnGroups.Insert(0, item);
            }

            {
                // j holds the count before any gap fillers are appended. Only the sorted
                // configured groups and the leading filler are scanned; fillers added during the
                // scan sit at the end and are not revisited.
                int j = columnGroups.Count;
                for (int i = 0; i < j; i++)
                {
                    // The last scanned group closes the row: if it ends before the last column,
                    // one filler from its end plus one to the column count is added. With 10
                    // columns and groups 1-3, 4-5 and 8-8, the scan adds 6-7 as a gap and 9-10 as
                    // the tail, giving five groups after the final sort.
                    if (i == j - 1)
                    {
                        if (columnGroups[i].end != spreadSheetColumns.Count)
                        {
                            item = new ColumnGroup
                            {
                                level = 2,
                                start = columnGroups[i].end + 1,
                                end = spreadSheetColumns.Count,
                                label = string.Empty
                            };
                            columnGroups.Add(item);
                        }
                        break;
                    }

                    // A gap exists when the next group does not start right after this one ends.
                    // The filler spans exactly the missing columns, so 4-5 followed by 8-8 yields
                    // 6-7.
                    if (columnGroups[i].end + 1 != columnGroups[i + 1].start)
                    {
                        item = new ColumnGroup
                        {
                            level = 2,
                            start = columnGroups[i].end + 1,
                            end = columnGroups[i + 1].start - 1,
                            label = string.Empty
                        };
                        columnGroups.Add(item);
                    }
                }
            }

            // Column positions are converted from 1-based to 0-based. The loop bounds clip any
            // range that runs past the column list or starts below 1, so such a group simply gets
            // fewer ids: a group 9-12 over 10 columns receives the ids of columns 9 and 10 only.
            for (int i = 0; i < columnGroups.Count; i++)
            {
                item = columnGroups[i];

                Collection<string> columnIds = new Collection<string>();
                for (int j = item.start - 1; j < spreadSheetColumns.Count && j < item.end && j >= 0; j++)
                {
                    columnIds.Add(spreadSheetColumns[j].id);
                }
                item.columnIds = columnIds;
            }

            // Fillers were appended after the scan, so the list is sorted by start again to put
            // them back in column order.
            columnGroups.Sort(new ColumnGroupComparer());
            return columnGroups;
        }

        /// <summary>
        /// Splits relationship rows into two lists that the caller owns and that may already hold
        /// entries. Rows with a reference_id become element rows and all others become value rows.
        /// A missing sort_order gives -1. Both lists only grow by appending, so the two calls in
        /// LoadItems concatenate stored rows and client-added rows.
        /// </summary>
        private void GenerateModels(XmlNodeList itemNodes, List<DocumentElementType> docElementTypes, List<TableItemType> tableItems)
        {
            for (int i = 0; i < itemNodes.Count; i++)
            {
                string relatedId = QmsUtils.getItemProperty(itemNodes[i], "reference_id");
                if (!String.IsNullOrEmpty(relatedId))
                {
                    string sortOrderString = QmsUtils.getItemProperty(itemNodes[i], "sort_order");
                    Int32 sortOrder = -1;

                    if (!string.IsNullOrEmpty(sortOrderString))
                    {
                        sortOrder = Int32.Parse(sortOrderString, System.Globalization.CultureInfo.InvariantCulture);
                    }

                    // id and type come from the row's attributes. type is the relationship item
                    // type name, which tree building compares with element type names.
                    docElementTypes.Add(new DocumentElementType
                    {
                        id = itemNodes[i].getAttribute("id"),
                        parentRelId = QmsUtils.getItemProperty(itemNodes[i], "parent_reference_id"),
                        relatedId = relatedId,
                        type = itemNodes[i].getAttribute("type"),
                        sortOrder = sortOrder,
                        boundItemId = QmsUtils.getItemProperty(itemNodes[i], "bound_item_id"),
                        boundItemConfigId = QmsUtils.getItemProperty(itemNodes[i], "bound_item_config_id"),
                        trackingMode = QmsUtils.getItemProperty(itemNodes[i], "tracking_mode")
                    });
                }
                else
                {
                    // A value row's cmf_style property holds an AML fragment. It is loaded into a
                    // new item so its node can be converted into a CmfStyle; an empty value leaves
                    // the style null.
                    string styleAml = QmsUtils.getItemProperty(itemNodes[i], "cmf_style");
                    CmfStyle cmfStyle = null;
                    if (!String.IsNullOrEmpty(styleAml))
                    {
                        IOM.Item item = this.aras.newItem();
                        item.loadAML(styleAml);
                        cmfStyle = QmsUtils.GetCmfStyleFromAmlNode(item.node);
                    }

                    // typeId comes from the row's typeId attribute. It is later matched against a
                    // property definition's generated_type to link the cell to its property.
                    tableItems.Add(new TableItemType
                    {
                        id = itemNodes[i].getAttribute("id"),
                        value = QmsUtils.getItemProperty(itemNodes[i], "value"),
                        relatedId = QmsUtils.getItemProperty(itemNodes[i], "element_reference_id"),
                        typeId = itemNodes[i].getAttribute("typeId"),
                        cmfStyle = cmfStyle
                    });
                }
            }
        }

        /// <summary>
        /// Indexes every top-level cmf_Style item in the second query's result by its id; if an id
        /// repeats, the last one wins.
        /// </summary>
        private static Dictionary<string, CmfStyle> GenerateStyle(XmlDocument xmldom)
        {
            XmlNodeList styleNodes = xmldom.SelectNodes("Result/Item[@type='cmf_Style']");
            Dictionary<string, CmfStyle> styles = new Dictionary<string, CmfStyle>();

            for (int i = 0; i < styleNodes.Count; i++)
            {
                XmlNode styleNode = styleNodes[i];
                styles[QmsUtils.getItemProperty(styleNode, "id")] = QmsUtils.GetCmfStyleFromAmlNode(styleNode);
            }

            return styles;
        }

        /// <summary>
        /// Produces the document's element rows and value rows, merged with the client's pending
        /// changes. It parses the client AML, sends the combined query built from the type list and
        /// the views, and fills each view's styles and label method name from the response. It then
        /// lays the client's add, delete and update relationships over the stored rows. The
        /// returned lists feed tree building in GetDocTypeData.
        /// </summary>
        private LoadItemsResultType LoadItems(List<DocElementInline> docElemList, string itemId, string xml, List<ViewMetaData> viewsMetaData)
        {
            XmlDocument doc = this.aras.newXMLDocument();
            Aras.Net.XmlHelper.LoadXml(doc, xml);

            // The action of the client AML's first node decides whether stored rows are fetched at
            // all (see GenerateAmlForItems).
            string currentAction = doc.FirstChild.getAttribute("action");

            string amlQueryForItems = DataLoader.GenerateAmlForItems(docElemList, itemId, viewsMetaData, currentAction);

            IOM.Item resultTotal = this.aras.applyAML(amlQueryForItems);
            XmlDocument XmlLoader = this.aras.newXMLDocument();
            // Copying the Result element into a new document makes Result the document element, so
            // the relative paths below start from it.
            Aras.Net.XmlHelper.LoadXml(XmlLoader, resultTotal.dom.SelectSingleNode("//Result").OuterXml);

            // Pending relationship changes are looked up on the client item whose id equals
            // itemId. If there is none, the stored rows are returned unchanged.
            XmlNode relationships = doc.SelectSingleNode("//Item[@id=\"" + itemId + "\"]/Relationships");
            // Matches the relationship rows of every top-level Item in the result. Method and
            // cmf_Style items are requested without relationships.
            XmlNodeList itemNodes = XmlLoader.SelectNodes("Result/Item/Relationships/Item");
            Dictionary<string, CmfStyle> styles = DataLoader.GenerateStyle(XmlLoader);

            for (int index = 0; index < viewsMetaData.Count; index++)
            {
                // Every view receives the same dictionary instance, which holds the styles
                // requested for all views together.
                viewsMetaData[index].cmfStyles = styles;
                // labelMethod holds a Method id, and the name returned by the query is stored in
                // labelMethodName. If no matching Method came back, labelMethodName keeps its
                // previous value.
                XmlNode labelMethodNode = XmlLoader.SelectSingleNode("//Item[@type=\"Method\" and @id='" + viewsMetaData[index].labelMethod + "']/name");
                if (labelMethodNode != null)
                {
                    viewsMetaData[index].labelMethodName = labelMethodNode.InnerText;
                }
            }

            List<DocumentElementType> docElementTypes = new List<DocumentElementType>();
            List<TableItemType> tableItems = new List<TableItemType>();

            this.GenerateModels(itemNodes, docElementTypes, tableItems);

            if (relationships != null)
            {
                // Client-added rows are appended after the stored rows, using the same split into
                // element rows and value rows.
                XmlNodeList addedItems = relationships.SelectNodes("Item[@action=\"add\"]");
                this.GenerateModels(addedItems, docElementTypes, tableItems);

                // Deletions apply to element rows only: every element row with the deleted id is
                // filtered out, and value rows with that id stay in tableItems.
                XmlNodeList removedItems = relationships.SelectNodes("Item[@action=\"delete\"]");

                //Removed items.
                for (int elementsToRemove = 0; elementsToRemove < removedItems.Count; elementsToRemove++)
                {
                    XmlNode removedItem = removedItems[elementsToRemove];
                    // The filter compares against the deleted row's id, and ToList materializes
                    // the remaining rows before the next deletion is applied.
                    docElementTypes = docElementTypes.Where(element => element.id != removedItem.getAttribute("id")).ToList();
                }
                XmlNodeList updatedItems = relationships.SelectNodes("Item[@action=\"update\"]");
                // For each update, only the first value row with the matching id changes. Its
                // value is overwritten, and its style is replaced from the update's cmf_style, or
                // cleared when that property is empty or absent. Element rows are not touched by
                // updates.
                for (int propsToUpdate = 0; propsToUpdate < updatedItems.Count; propsToUpdate++)
                {
                    XmlNode updatedItem = updatedItems[propsToUpdate];
                    List<TableItemType> currentTableItems = tableItems.Where(element => element.id == updatedItem.getAttribute("id")).ToList();

                    if (currentTableItems.Count > 0)
                    {
                        currentTableItems[0].value = QmsUtils.getItemProperty(updatedItem, "value");

                        string styleAml = QmsUtils.getItemProperty(updatedItem, "cmf_style");
                        if (!string.IsNullOrEmpty(styleAml))
                        {
                            IOM.Item item = this.aras.newItem();
                            item.loadAML(styleAml);
                            currentTableItems[0].cmfStyle = QmsUtils.GetCmfStyleFromAmlNode(item.node);
                        }
                        else
                        {
                            currentTableItems[0].cmfStyle = null;
                        }
                    }
                }
            }

            return new LoadItemsResultType
            {
                elementItems = docElementTypes,
                propertiesItems = tableItems
            };
        }

        /// <summary>
        /// Collects the distinct style ids used by column content, column headers and column groups
        /// across all views, and emits one get per id. The dictionary serves as a set, so a style
        /// shared by many columns is requested once. Filler groups carry no styleId and are skipped
        /// by the empty check.
        /// </summary>
        private static String GenerateStyleAml(List<ViewMetaData> spreadsheetViews)
        {
            Dictionary<string, string> styles = new Dictionary<string, string>();
            string amlQueryForStyles = string.Empty;
            foreach (ViewMetaData spreadsheetView in spreadsheetViews)
            {
                foreach (SpreadSheetColumn spreadsheetColumn in spreadsheetView.spreadsheetColumns)
                {
                    string contentStyle = spreadsheetColumn.contentStyleId;
                    string headerStyle = spreadsheetColumn.headerStyleId;
                    if (!string.IsNullOrEmpty(contentStyle) && !styles.ContainsKey(contentStyle))
                    {
                        styles[contentStyle] = contentStyle;
                    }
                    if (!string.IsNullOrEmpty(headerStyle) && !styles.ContainsKey(headerStyle))
                    {
                        styles[headerStyle] = headerStyle;
                    }
                }
                foreach (ColumnGroup group in spreadsheetView.spreadsheetColumnGroups)
                {
                    string groupStyle = group.styleId;
                    if (!string.IsNullOrEmpty(groupStyle) && !styles.ContainsKey(groupStyle))
                    {
                        styles[groupStyle] = groupStyle;
                    }
                }
            }
            foreach (string styleId in styles.Keys)
            {
                amlQueryForStyles += "<Item type='cmf_Style' id='" + SecurityElement.Escape(styleId) + "' action='get' select='background_color, text_color, font_family, font_size, font_style, font_weight, text_decoration, text_align'/>";
            }
            return amlQueryForStyles;
        }

        /// <summary>
        /// Builds the second query. Unless the client item's action is add, the query gets the
        /// document item by id, and under it one get per element type relationship and one per
        /// property type relationship of that element type. It then appends a get for each view's
        /// label method, followed by the style gets. The item type comes from the first element
        /// type's docTypeName, so the list must hold at least one entry or the index throws. Every
        /// value placed in an attribute passes through SecurityElement.Escape.
        /// </summary>
        private static String GenerateAmlForItems(List<DocElementInline> docElemList, string itemId, List<ViewMetaData> viewsMetaData, string currentAction)
        {
            string type = docElemList[0].docTypeName;

            String amlQuery = "<AML>";
            // For an item whose action is add, only the method and style gets are sent. Its
            // element rows and value rows then come solely from the client's add relationships
            // merged in LoadItems.
            if (currentAction != "add")
            {
                amlQuery += "<Item type=\"" + SecurityElement.Escape(type) + "\" action=\"get\" id=\"" + SecurityElement.Escape(itemId) + "\" select=\"id\" ><Relationships>";
                foreach (DocElementInline docTypeElement in docElemList)
                {
                    // The selected fields are the ones GenerateModels reads for element rows:
                    // reference_id, parent_reference_id, sort_order, the bound ids and
                    // tracking_mode.
                    amlQuery += "<Item type=\"" + SecurityElement.Escape(docTypeElement.name) + "\" action=\"get\" select=\"reference_id, parent_reference_id, sort_order, bound_item_id, bound_item_config_id, tracking_mode\" />";
                    for (int i = 0; i < docTypeElement.properties.Count; i++)
                    {
                        // Each property type's rows carry the element_reference_id that links them
                        // to an element row's reference_id, plus the value and the style AML.
                        amlQuery += "<Item type=\"" + SecurityElement.Escape(docTypeElement.properties[i].name) + "\" action=\"get\" select=\"element_reference_id, value, cmf_style\" />";
                    }
                }
                amlQuery += "</Relationships></Item>";
            }
            foreach (ViewMetaData viewMetaData in viewsMetaData)
            {
                if (!string.IsNullOrWhiteSpace(viewMetaData.labelMethod))
                {
                    amlQuery += "<Item type=\"Method\" id=\"" + SecurityElement.Escape(viewMetaData.labelMethod) + "\" action=\"get\" select=\"name\"/>";
                }
            }

            string amlQueryForStyles = GenerateStyleAml(viewsMetaData);
            amlQuery += amlQueryForStyles;

            amlQuery += "</AML>";

            return amlQuery;
        }

        /// <summary>
        /// Creates the first tree level under the synthetic root. For each root element type, it
        /// takes the element rows whose type equals that type's name, sorts them by sort order and
        /// builds a TreeItemModel for each. Each item has parentId "root", is its own rootItemId
        /// and gets its value cells attached. Created items and their cells are stored in dataStore
        /// by id, and the item ids are appended to the root's childrenIds in creation order.
        /// </summary>
        private static void GenerateRootItems(List<DocumentElementType> docElementTypes, List<DocElementInline> rootItems, List<TableItemType> tableItems, TreeItemModel rootItem, DocElementCollection docElementCollection, DataStore dataStore)
        {
            rootItem.docElementTypes = new List<DocElement>();
            // The root itself is stored in the same collection as the other tree items, under its
            // id.
            dataStore.treeItemCollection[rootItem.id] = rootItem;
            for (int i = 0; i < rootItems.Count; i++)
            {
                // The collection is indexed by element type id, while element rows are matched by
                // the type's name.
                DocElement rootDocElementType = docElementCollection[rootItems[i].id];
                List<DocumentElementType> rootDocElements = docElementTypes.Where(element => element.type == rootDocElementType.name).ToList();
                rootDocElements.Sort(new DocElementComparer());
                for (int j = 0; j < rootDocElements.Count; j++)
                {
                    DocumentElementType currentDocElement = rootDocElements[j];
                    // A first-level row without a sort_order (-1) gets 128, so sort_order 3 stays
                    // 3 and a missing value becomes 128. Deeper rows keep -1 (see
                    // GenerateTreeItemsByDocElementType).
                    TreeItemModel item = new TreeItemModel
                    {
                        id = currentDocElement.id,
                        documentElementType = rootDocElementType,
                        documentElementTypeId = rootDocElementType.id,
                        rootItemId = currentDocElement.id,
                        parentId = "root",
                        relatedId = currentDocElement.relatedId,
                        sortOrder = currentDocElement.sortOrder > -1 ? currentDocElement.sortOrder : 128,
                        boundItemId = currentDocElement.boundItemId,
                        boundItemConfigId = currentDocElement.boundItemConfigId
                    };

                    // Value rows belong to an element row when their element_reference_id equals
                    // the element's reference_id. The cells come back sorted by property sort
                    // order and are registered in dataStore by row id.
                    TableItemModel[] rootPropertyItems = GenerateTableItemsForTreeItem(tableItems.Where(element => element.relatedId == currentDocElement.relatedId).ToList(), item, rootDocElementType);
                    for (int l = 0; l < rootPropertyItems.Length; l++)
                    {
                        TableItemModel property = rootPropertyItems[l];
                        item.tableItemIds.Add(property.tableItemId);
                        dataStore.tableItemCollection[property.tableItemId] = property;
                    }

                    dataStore.treeItemCollection[item.id] = item;
                    rootItem.childrenIds.Add(item.id);
                }

                rootItem.docElementTypes.Add(rootDocElementType);
            }
        }

        /// <summary>
        /// Expands every first-level child of the root depth first, using an explicit stack. Each
        /// popped item first gets its children created by UpdateTreeItem, and only then are its
        /// children read from dataStore and pushed, so the order of these two calls matters.
        /// </summary>
        private static void GenerateTree(TreeItemModel root, List<DocElementInline> docElemList, List<DocumentElementType> docElements, List<TableItemType> tableItems, DocElementCollection docElementCollection, DataStore dataStore)
        {
            Stack<TreeItemModel> stack = new Stack<TreeItemModel>();
            List<TreeItemModel> children = dataStore.getDocElementChildren(root, false);
            for (int c = 0; c < children.Count; c++)
            {
                TreeItemModel item = children[c];
                stack.Push(item);
                while (stack.Count > 0)
                {
                    TreeItemModel currentTreeItem = stack.Pop();
                    // item.id is the first-level ancestor, not the popped item, so every item in
                    // this subtree records the same rootItemId.
                    UpdateTreeItem(currentTreeItem, docElemList, docElements, item.id, tableItems, docElementCollection, dataStore);
                    foreach (TreeItemModel childItem in dataStore.getDocElementChildren(currentTreeItem, false))
                    {
                        stack.Push(childItem);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the children of one tree item. Child element types are those whose parentId is the
        /// item's element type id. For each child type, the element rows of that type whose
        /// parent_reference_id equals the item's reference_id become children, in sort order.
        /// Children of each type follow the previous type's children in childrenIds, and each child
        /// is registered in dataStore.
        /// </summary>
        private static void UpdateTreeItem(TreeItemModel currentTreeItem, List<DocElementInline> docElemList, List<DocumentElementType> docElements, string rootId, List<TableItemType> tableItems, DocElementCollection docElementCollection, DataStore dataStore)
        {
            List<DocElementInline> childElementtypes = docElemList.Where(element => element.parentId == currentTreeItem.documentElementType.id ).ToList();
            for (int i = 0; i < childElementtypes.Count; i++)
            {
                DocElement currentDocElementType = docElementCollection[childElementtypes[i].id];
                List<DocumentElementType> childDocElements = docElements.Where(element => element.type == currentDocElementType.name && element.parentRelId == currentTreeItem.relatedId).ToList();
                childDocElements.Sort(new DocElementComparer());
                List<TreeItemModel> treeItems = GenerateTreeItemsByDocElementType(childDocElements, currentDocElementType, tableItems, currentTreeItem, rootId, dataStore);
                foreach (TreeItemModel item in treeItems)
                {
                    currentTreeItem.childrenIds.Add(item.id);
                    dataStore.treeItemCollection[item.id] = item;
                }
            }
        }

        /// <summary>
        /// Creates tree items, with their value cells, for element rows that are already filtered
        /// and sorted under a given parent. Unlike first-level items, sortOrder is copied as is, so
        /// a missing sort order stays -1, and parentRelId is kept.
        /// </summary>
        private static List<TreeItemModel> GenerateTreeItemsByDocElementType(List<DocumentElementType> docElements, DocElement currentDocElementType, List<TableItemType> tableItems, TreeItemModel parentItem, String rootId, DataStore dataStore)
        {
            List<TreeItemModel> items = new List<TreeItemModel>();
            foreach (DocumentElementType currentDocElement in docElements)
            {
                TreeItemModel item = new TreeItemModel
                {
                    id = currentDocElement.id,
                    documentElementType = currentDocElementType,
                    documentElementTypeId = currentDocElementType.id,
                    rootItemId = rootId,
                    parentId = parentItem.id,
                    relatedId = currentDocElement.relatedId,
                    parentRelId = currentDocElement.parentRelId,
                    sortOrder = currentDocElement.sortOrder,
                    boundItemId = currentDocElement.boundItemId,
                    boundItemConfigId = currentDocElement.boundItemConfigId
                };

                TableItemModel[] propertyItems = GenerateTableItemsForTreeItem(tableItems.Where(element => element.relatedId == currentDocElement.relatedId).ToList(), item, currentDocElementType);
                for (int j = 0; j < propertyItems.Length; j++)
                {
                    TableItemModel property = propertyItems[j];
                    dataStore.tableItemCollection[property.tableItemId] = property;
                    item.tableItemIds.Add(property.tableItemId);
                }

                items.Add(item);
            }
            return items;
        }

        /// <summary>
        /// Turns a tree item's value rows into cells sorted by property sort order. A row is linked
        /// to its property definition only when exactly one property of the element type has the
        /// same typeId. With zero or several matches, the property fields and the sort order keep
        /// their defaults, and the cell sorts by that default.
        /// </summary>
        static private TableItemModel[] GenerateTableItemsForTreeItem(List<TableItemType> items, TreeItemModel treeItem, DocElement currentDocElementType)
        {
            List<TableItemModel> tableItemModels = new List<TableItemModel>();
            {
                foreach (TableItemType currentProperty in items)
                {
                    TableItemModel tableItemModel = new TableItemModel
                    {
                        value = currentProperty.value,
                        tableItemId = currentProperty.id,
                        isEmpty = false,
                        treeItemId = treeItem.id,
                        elementReferenceId = currentProperty.relatedId,
                        cmfStyle = currentProperty.cmfStyle
                    };

                    List<DocElementProperty> properties = currentDocElementType.properties
                            .Where(element => element.typeId == currentProperty.typeId)
                            .ToList();

                    if (properties.Count == 1)
                    {
                        DocElementProperty prop = properties[0];
                        tableItemModel.propertyId = prop.id;
                        tableItemModel.propertyName = prop.name;
                        tableItemModel.propertyTypeId = prop.typeId;
                        tableItemModel.property = prop;
                        tableItemModel.sortOrder = prop.sortOrder;
                    }
                    tableItemModels.Add(tableItemModel);
                }
            }
            tableItemModels.Sort(new TableItemTypeComparer());
            return tableItemModels.ToArray();

        }

        /// <summary>
        /// Builds the hierarchy of element type definitions from the flat list, starting at the
        /// first type with an empty parentId. Types are visited depth first, and each child is
        /// added both to the collection and to its parent's children. Types that cannot be reached
        /// from that first root are not added.
        /// </summary>
        private static DocElementCollection GenerateDocElementTypes(List<DocElementInline> docElemTypeList)
        {
            List<DocElementInline> rootList = docElemTypeList.Where(element => string.IsNullOrEmpty(element.parentId)).ToList();
            Stack<StackItem> stack = new Stack<StackItem>();
            DocElementCollection docElementCollection = new DocElementCollection();

            if (rootList.Count > 0)
            {
                // Only the first parentless type is expanded, and its sortOrder is not copied,
                // unlike its descendants'.
                DocElementInline rootType = rootList[0];
                DocElement rootDocElement = new DocElement();
                rootDocElement.name = rootType.name;
                rootDocElement.id = rootType.id;
                rootDocElement.propertyIds = new List<string>();
                rootDocElement.properties = rootType.properties;
                rootDocElement.parentId = rootType.parentId;

                foreach (DocElementProperty prop in rootType.properties)
                {
                    rootDocElement.propertyIds.Add(prop.id);
                }

                docElementCollection.Add(rootDocElement);

                stack.Push(new StackItem { type = rootType, element = rootDocElement });

                while (stack.Count > 0)
                {
                    StackItem currentStackItem = stack.Pop();
                    DocElementInline type = currentStackItem.type;
                    DocElement docElement = currentStackItem.element;
                    // Children are found by comparing parentId with the popped type's id, so the
                    // hierarchy follows the parent property read from the server.
                    List<DocElementInline> childTypeList = docElemTypeList.Where(element => element.parentId == type.id).ToList();
                    foreach (DocElementInline childType in childTypeList)
                    {
                        DocElement childDocElement = new DocElement();
                        childDocElement.name = childType.name;
                        childDocElement.id = childType.id;
                        childDocElement.propertyIds = new List<string>();
                        childDocElement.sortOrder = childType.sortOrder;
                        childDocElement.properties = childType.properties;
                        childDocElement.parentId = childType.parentId;

                        foreach (DocElementProperty prop in childType.properties)
                        {
                            childDocElement.propertyIds.Add(prop.id);
                        }

                        docElementCollection.Add(childDocElement);
                        docElement.children.Add(childDocElement);

                        stack.Push(new StackItem { type = childType, element = childDocElement });
                    }
                }
            }

            return docElementCollection;
        }

        /// <summary>
        /// Flattens the property definitions of all element types into one list, in element type
        /// order.
        /// </summary>
        private static List<DocElementProperty> GeneratePropertyTypeList(List<DocElementInline> docElemTypeList)
        {
            return docElemTypeList.SelectMany(docElement => docElement.properties).ToList();
        }

        /// <summary>
        /// Runs the metadata query and, for each requested view, pulls the view's columns, tree
        /// rows, header rows relationship and view item out of the shared response by view id.
        /// Column groups are built from the already sorted columns, so group positions line up with
        /// column order.
        /// </summary>
        private MetaData2 GetMetaData(String docTypeId, List<View> views)
        {
            XmlDocument xmldom = GetMetaAml(docTypeId, views);

            List<DocElementInline> docElements = GenerateDocElements(xmldom);
            List<ViewMetaData> viewsMetaData = new List<ViewMetaData>();

            foreach (View view in views)
            {
                XmlNodeList columnsNodes = xmldom.SelectNodes("Result/Item[@type=\"cmf_TabularView\" and @id='" + view.id + "']/Relationships/Item[@type=\"cmf_TabularViewColumn\"]");
                XmlNodeList treeNodes = xmldom.SelectNodes("Result/Item[@type=\"cmf_TabularView\" and @id='" + view.id + "']/Relationships/Item[@type=\"cmf_TabularViewTree\"]");
                XmlNode columnGroupNode = xmldom.SelectSingleNode("Result/Item[@type=\"cmf_TabularView\" and @id='" + view.id + "']/Relationships/Item[@type=\"cmf_TabularViewHeaderRows\"]");
                XmlNode viewNode = xmldom.SelectSingleNode("Result/Item[@type=\"cmf_TabularView\" and @id='" + view.id + "']");

                List<SpreadSheetColumn> spreadsheetColumns = DataLoader.GenerateSpreadSheetColumns(columnsNodes);
                Dictionary<string, TreeData> spreadsheetTree = DataLoader.GenerateSpreadSheetTree(treeNodes);
                List<ColumnGroup> spreadsheetColumnGroups = this.GenerateSpreadsheetColumnGroups(columnGroupNode, spreadsheetColumns);
                XmlNode defaultViewHeaderStyleNode = viewNode.SelectSingleNode("default_header_style/Item");
                // The header row's header_style is optional; without a header rows relationship,
                // null is passed to GetCmfStyleFromAmlNode.
                XmlNode defaultColumnGroupsStyleNode = columnGroupNode != null ? columnGroupNode.SelectSingleNode(".//Item[@type=\"cmf_TabularViewHeaderRow\"]/header_style/Item") : null;
                viewsMetaData.Add(new ViewMetaData
                {
                    id = view.id,
                    labelMethod = QmsUtils.getItemProperty(viewNode, "tree_label_method"),
                    defaultHealderStyle = QmsUtils.GetCmfStyleFromAmlNode(defaultViewHeaderStyleNode),
                    defaultColumnGroupsStyle = QmsUtils.GetCmfStyleFromAmlNode(defaultColumnGroupsStyleNode),
                    gridBorderColor = QmsUtils.getItemProperty(viewNode, "grid_border_color"),
                    spreadsheetColumns = spreadsheetColumns,
                    spreadsheetTree = spreadsheetTree,
                    spreadsheetColumnGroups = spreadsheetColumnGroups,
                    docTypeId = view.docTypeId,
                    itemId = view.itemId,
                    name = view.name,
                });
            }

            return new MetaData2
            {
                elementTypes = docElements,
                viewMetaData = viewsMetaData
            };
        }

        /// <summary>
        /// Loads the merged rows, then builds the tree under a synthetic root with id "root", whose
        /// text and title are the document type name. When every element type has a parent, the
        /// root is returned without children and no tree items are added to dataStore.
        /// </summary>
        private TreeItemModel GetDocTypeData(List<DocElementInline> docElemTypeList, String itemId, DocElementCollection docElementCollection, String xml, List<ViewMetaData> viewMetaData,
            DataStore dataStore)
        {
            LoadItemsResultType result = LoadItems(docElemTypeList, itemId, xml, viewMetaData);

            List<DocumentElementType> docElements = result.elementItems;
            List<TableItemType> tableItems = result.propertiesItems;

            TreeItemModel root = new TreeItemModel
            {
                id = "root",
            };

            if (docElemTypeList.Count > 0)
            {
                root.text = docElemTypeList[0].docTypeName;
                root.id = "root";
                root.title = docElemTypeList[0].docTypeName;

                List<DocElementInline> rootList = docElemTypeList.Where(element => string.IsNullOrEmpty(element.parentId)).ToList();
                if (rootList.Count > 0)
                {
                    // GenerateRootItems must run first: it registers the first-level items and
                    // fills root.childrenIds, which GenerateTree then walks.
                    GenerateRootItems(docElements, rootList, tableItems, root, docElementCollection, dataStore);
                    GenerateTree(root, docElemTypeList, docElements, tableItems, docElementCollection, dataStore);
                }
            }
            return root;
        }

        /// <summary>
        /// Reads every cmf_ElementType of the content type into a flat list. The name attribute of
        /// linked_item_type becomes each entry's docTypeName, which later supplies the item type
        /// for the rows query and the root's text. parentId is the id in the parent property, empty
        /// for top-level types. name is the keyed name, which element rows' type attribute is
        /// compared with.
        /// </summary>
        private static List<DocElementInline> GenerateDocElements(XmlDocument xmldom)
        {
            string docTypeElementName = xmldom.SelectSingleNode("Result/Item[@type='cmf_ContentType']/linked_item_type").getAttribute("name");
            XmlNodeList docTypeElementsNodes = xmldom.SelectNodes("Result/Item[@type='cmf_ContentType']/Relationships/Item[@type='cmf_ElementType']");

            List<DocElementInline> elementTypeList = new List<DocElementInline>();
            for (int i = 0; i < docTypeElementsNodes.Count; i++)
            {
                List<DocElementProperty> properties = DataLoader.GenerateProperties(docTypeElementsNodes[i].SelectNodes("Relationships/Item[@type='cmf_PropertyType']"), docTypeElementsNodes[i].getAttribute("id"));
                string id = docTypeElementsNodes[i].getAttribute("id");
                elementTypeList.Add(new DocElementInline
                {
                    id = id,
                    parentId = QmsUtils.getItemProperty(docTypeElementsNodes[i], "parent"),
                    name = QmsUtils.getItemProperty(docTypeElementsNodes[i], "keyed_name"),
                    docTypeName = docTypeElementName,
                    properties = properties,
                });
            }

            return elementTypeList;
        }

        /// <summary>
        /// Reads the computed properties of one property type. Each keeps the keyed names of the
        /// properties it depends on; dependency nodes without a keyed_name are skipped. A computed
        /// property without an on_client_compute_method node is dropped.
        /// </summary>
        static private Collection<ComputedProperty> GenerateComputedProperties(XmlNode propertyNode)
        {
            Collection<ComputedProperty> computedProperties = new Collection<ComputedProperty>();
            XmlNodeList computedPropertiesNodes = propertyNode.SelectNodes("Relationships/Item[@type='cmf_ComputedProperty']");

            for (int i = 0; i < computedPropertiesNodes.Count; i++)
            {
                XmlNodeList computeNodes = computedPropertiesNodes[i].SelectNodes("Relationships/Item[@type='cmf_ComputedPropertyDependency']/related_id");
                Collection<string> relateProperties = new Collection<string>();
                for (int j = 0; j < computeNodes.Count; j++)
                {
                    string keyedName = computeNodes[j].getAttribute("keyed_name");
                    if (keyedName != null)
                    {
                        relateProperties.Add(keyedName);
                    }
                }

                XmlNode clientComputeMethodNode = computedPropertiesNodes[i].SelectSingleNode("on_client_compute_method");
                if (clientComputeMethodNode != null)
                {
                    computedProperties.Add(new ComputedProperty(relateProperties)
                    {
                        method = clientComputeMethodNode.getAttribute("keyed_name")
                    });
                }
            }

            return computedProperties;
        }

        /// <summary>
        /// Builds the property definitions of one element type. sort_order is applied only when
        /// present, and otherwise the object keeps its default. generated_type becomes typeId, the
        /// key that links value rows to definitions, and the owning element type id is recorded.
        /// </summary>
        static private List<DocElementProperty> GenerateProperties(XmlNodeList propertyNodes, string docElementTypeId)
        {
            List<DocElementProperty> docElementProperties = new List<DocElementProperty>();
            for (int i = 0; i < propertyNodes.Count; i++)
            {
                string id = propertyNodes[i].getAttribute("id");
                DocElementProperty docElementProperty = new DocElementProperty(GenerateComputedProperties(propertyNodes[i]))
                {
                    id = id,
                    name = QmsUtils.getItemProperty(propertyNodes[i], "keyed_name"),
                    dataType = QmsUtils.getItemProperty(propertyNodes[i], "data_type"),
                };

                string sortOrderString = QmsUtils.getItemProperty(propertyNodes[i], "sort_order");
                if (!string.IsNullOrEmpty(sortOrderString))
                {
                    docElementProperty.sortOrder = Int32.Parse(sortOrderString, System.Globalization.CultureInfo.InvariantCulture);
                }

                docElementProperty.typeId = QmsUtils.getItemProperty(propertyNodes[i], "generated_type");
                docElementProperty.documentElementId = docElementTypeId;
                docElementProperties.Add(docElementProperty);
            }
            return docElementProperties;
        }

        /// <summary>
        /// Builds the metadata query. It gets the content type with its element types, their
        /// property types, computed properties and dependencies, and the element and property
        /// bindings. One cmf_TabularView get per view follows, with the view's columns, tree
        /// settings, and header rows with their column groups and styles. Ids are escaped, and this
        /// nesting is what the XPath paths in GetMetaData and GenerateSpreadsheetColumnGroups
        /// expect.
        /// </summary>
        private static string GenerateMetaAml(String docTypeId, List<View> views)
        {
            String metaAml = "<AML>" +
                        "<Item type='cmf_ContentType' id='" + SecurityElement.Escape(docTypeId) + "' action='get' select='linked_item_type'>" +
                            "<Relationships>" +
                                "<Item type='cmf_ElementType' action='get' select='id, keyed_name, parent'>" +
                                "<Relationships>" +
                                "<Item type='cmf_PropertyType' action='get' select='id, keyed_name, sort_order, data_type, generated_type'>" +
                                "<Relationships>" +
                                "<Item type='cmf_ComputedProperty' action='get' select='on_client_compute_method'>" +
                                "<Relationships>" +
                                "<Item type='cmf_ComputedPropertyDependency' action='get' select='related_id'>" +
                                "</Item>" +
                                "</Relationships>" +
                                "</Item>" +
                                "</Relationships>" +
                                "</Item>" +
                                "<Item type='cmf_ElementBinding' action='get' select='id, reference_type, tracking_mode, new_row_mode'>" +
                                "<Relationships>" +
                                "<Item type='cmf_PropertyBinding' select='id, reference_type_property_id(name), property, read_only' />" +
                                "</Relationships>" +
                                "</Item>" +
                                "</Relationships>" +
                                "</Item>" +
                                "</Relationships>" +
                        "</Item>";

            foreach (View view in views)
            {
                // Each view adds its own get after the content type, so the response holds a
                // cmf_TabularView item per view id for GetMetaData to select.
                metaAml += "<Item type='cmf_TabularView' action='get' id='" + SecurityElement.Escape(view.id) + "' select='id, tree_label_method, default_header_style(*), grid_border_color(*)'>" +
                                "<Relationships>" +
                                "<Item type='cmf_TabularViewColumn' action='get' select='header, property, col_order, id,classification, editor_data_source_list, editor_data_source_method(name), editor_header_1_for_list_label, editor_header_1_width, editor_header_2_for_list_value, editor_header_2_width, content_style, header_style, initial_width, date_pattern'>" +
                                "<Relationships>" +
                                "<Item type='cmf_AdditionalPropertyType' action='get' select='additional_property' />" +
                                "</Relationships>" +
                                "</Item>" +
                                "<Item type='cmf_TabularViewTree' action='get' select='element_type, document_element_icon, label'></Item>" +
                                "<Item type='cmf_TabularViewHeaderRows' action='get' select='id, related_id'>" +
                                "<related_id>" +
                                "<Item type='cmf_TabularViewHeaderRow' action='get' select='group_level, header_style'>" +
                                "<header_style>" +
                                "<Item type='CMF_Style' action='get'/>" +
                                "</header_style>" +
                                "<Relationships>" +
                                "<Item type='cmf_TabularViewColumnGroups' action='get' select='label, start_column, end_column, group_style'/>" +
                                "</Relationships>" +
                                "</Item>" +
                                "</related_id>" +
                                "</Item>" +
                                "</Relationships>" +
                            "</Item>";
            }
            metaAml += "</AML>";

            return metaAml;
        }

        /// <summary>
        /// Inverts computed property dependencies. For every method M on a computed property that
        /// depends on a property named N, M is added to the computedMethods of the first property
        /// named N in the flat list. For example, if Total is computed by SumRow from Qty and
        /// Price, SumRow is added to both Qty and Price. Names are compared across all element
        /// types, and a name with no match is ignored.
        /// </summary>
        private static void MapComputedProperties(List<DocElementProperty> propertyTypeList)
        {
            foreach (DocElementProperty property in propertyTypeList)
            {
                foreach (ComputedProperty computedProperty in property.computedProperty)
                {
                    foreach (string relatedProperty in computedProperty.relatedProperties)
                    {
                        string name = relatedProperty;
                        List<DocElementProperty> relatedProperties = propertyTypeList.Where(element => element.name == name).ToList();
                        if (relatedProperties.Count > 0)
                        {
                            relatedProperties[0].computedMethods.Add(computedProperty.method);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the metadata query and returns a standalone document whose root is the Result
        /// element, so GetMetaData's relative paths start from it.
        /// </summary>
        private XmlDocument GetMetaAml(String docTypeId, List<View> views)
        {
            string metaAml = GenerateMetaAml(docTypeId, views);

            IOM.Item result = this.aras.applyAML(metaAml);
            XmlDocument xmldom = this.aras.newXMLDocument();
            Aras.Net.XmlHelper.LoadXml(xmldom, result.dom.SelectSingleNode("//Result").OuterXml);

            return xmldom;
        }

        /// <summary>
        /// Entry point. The content type and the item id come from the first view and are applied
        /// to every view. The steps run in order: metadata, element type hierarchy, tree and cells
        /// into dataStore, then the flat property list with computed methods mapped. An empty view
        /// list returns null without any query.
        /// </summary>
        public MetaData LoadMetaData(List<View> views, DataStore dataStore)
        {
            if (views.Count > 0)
            {
                string docTypeId = views[0].docTypeId;
                string itemId = views[0].itemId;

                MetaData2 docTypeMetaData = GetMetaData(docTypeId, views);

                List<DocElementInline> docElements = docTypeMetaData.elementTypes;

                DocElementCollection docElementCollection = DataLoader.GenerateDocElementTypes(docElements);

                TreeItemModel root = this.GetDocTypeData(docElements, itemId, docElementCollection, this.baseXml, docTypeMetaData.viewMetaData, dataStore);

                List<DocElementProperty> propertyTypeList = DataLoader.GeneratePropertyTypeList(docElements);
                DataLoader.MapComputedProperties(propertyTypeList);

                // propertyTypeList is built from the same docElements lists that the element type
                // collection was built from.
                MetaData metaData = new MetaData
                {
                    rootItem = root,
                    docElementTypes = docElementCollection,
                    viewsData = docTypeMetaData.viewMetaData,
                    docTypeId = docTypeId,
                    itemId = itemId,
                    docElemTypeList = docElements,
                    propertyTypeList = propertyTypeList
                };

                return metaData;
            }

            return null;
        }

        /// <summary>
        /// Orders cells by ascending property sort order; null arguments throw.
        /// </summary>
        private class TableItemTypeComparer : IComparer<TableItemModel>
        {
            public int Compare(TableItemModel a, TableItemModel b)
            {
                if (a == null)
                    throw new ArgumentNullException("a");

                if (b == null)
                    throw new ArgumentNullException("b");

                if (a.sortOrder > b.sortOrder)
                {
                    return 1;
                }
                else if (a.sortOrder < b.sortOrder)
                {
                    return -1;
                }
                else return 0;
            }

        }

        /// <summary>
        /// Orders element rows by ascending sort_order, so rows without one (-1) come first.
        /// </summary>
        private class DocElementComparer : IComparer<DocumentElementType>
        {
            public int Compare(DocumentElementType a, DocumentElementType b)
            {
                if (a == null)
                    throw new ArgumentNullException("a");

                if (b == null)
                    throw new ArgumentNullException("b");

                if (a.sortOrder > b.sortOrder)
                {
                    return 1;
                }
                else if (a.sortOrder < b.sortOrder)
                {
                    return -1;
                }
                else return 0;
            }

        }

        /// <summary>
        /// Orders columns by ascending col_order, so columns without one (-1) come first.
        /// </summary>
        private class SpreadsheetColumnComparer : IComparer<SpreadSheetColumn>
        {
            public int Compare(SpreadSheetColumn a, SpreadSheetColumn b)
            {
                if (a == null)
                    throw new ArgumentNullException("a");

                if (b == null)
                    throw new ArgumentNullException("b");

                if (a.columnOrder > b.columnOrder)
                {
                    return 1;
                }
                else if (a.columnOrder < b.columnOrder)
                {
                    return -1;
                }
                else return 0;
            }

        }

        /// <summary>
        /// Orders column groups by ascending start column; groups with the same start compare as
        /// equal.
        /// </summary>
        private class ColumnGroupComparer : IComparer<ColumnGroup>
        {
            public int Compare(ColumnGroup a, ColumnGroup b)
            {
                if (a == null)
                    throw new ArgumentNullException("a");

                if (b == null)
                    throw new ArgumentNullException("b");

                if (a.start > b.start)
                {
                    return 1;
                }
                else if (a.start < b.start)
                {
                    return -1;
                }
                else return 0;
            }
        }
        
    }
}
