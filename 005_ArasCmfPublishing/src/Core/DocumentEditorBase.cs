/*
 * Builds the export data for one stored document: the document is fetched by id, a subclass
 * supplies the tabular views and Excel settings, and each view is turned into a column layout plus
 * grid rows. For each view, `GetExportViewData` reloads the metadata into a fresh `DataStore`,
 * applies that view through `SpreadsheetTransformer`, sorts the element tree, and converts its
 * root elements to rows. The per-view results go into one `ExportViewData`. Subclasses can then
 * add extra values to it through `SetCustomProperties`.
 */
using Aras.IOM;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Aras.Cmf.Publishing.Core {
    internal abstract class DocumentEditorBase {
        /// <summary>
        /// Orders element ids by their element type: a lower `sortOrder` comes first, and on a tie
        /// non-additional types come before additional ones. For example, two types with
        /// `sortOrder` 2, where A is additional and B is not, give 1, so B sorts before A. Every id
        /// compared must resolve through `dataStore.getDocElement`.
        /// </summary>
        private class DocElementComparer : IComparer<string> {
            private readonly DataStore dataStore;

            public DocElementComparer(DataStore dataStoreArg) {
                dataStore = dataStoreArg;
            }

            public int Compare(string a, string b) {
                var itemA = dataStore.getDocElement(a).documentElementType;
                var itemB = dataStore.getDocElement(b).documentElementType;

                if (itemA.sortOrder > itemB.sortOrder) {
                    return 1;
                } else if (itemA.sortOrder < itemB.sortOrder) {
                    return -1;
                }

                if (itemA.isAdditional && !itemB.isAdditional) {
                    return 1;
                } else if (!itemA.isAdditional && itemB.isAdditional) {
                    return -1;
                }

                return 0;
            }
        }

        protected readonly Innovator Innovator;

        internal class ViewSettings {
            public List<View> viewCollection { get; set; }
            public ExcelExportSettings excelExportSettings { get; set; }
        }

        /// <summary>
        /// Returning null makes `GetExportViewData` return null without building any spreadsheet
        /// data.
        /// </summary>
        protected abstract ViewSettings GetViews(string documentId, string itemTypeId, List<string> tabularViewIdsList);

        protected DocumentEditorBase(Innovator innovator) {
            Innovator = innovator;
        }

        /// <summary>
        /// Sorts each node's `childrenIds` in place, then recurses depth-first into every child.
        /// Sibling order at every level follows `DocElementComparer`.
        /// </summary>
        internal static void sortTreeItems(TreeItemModel treeItem, DataStore dataStore) {
            treeItem.childrenIds.Sort(new DocElementComparer(dataStore));
            foreach (var childId in treeItem.childrenIds) {
                sortTreeItems(dataStore.getDocElement(childId), dataStore);
            }
        }

        public ExportViewData GetExportViewData(string documentTypeName, string documentId, List<string> spreadsheetViewIdsList) {
            // The document is read with a plain get by id, and its full XML becomes the source for
            // the `DataLoader`.
            var documentItem = Innovator.newItem(documentTypeName, "get");
            documentItem.setID(documentId);
            var resultDocumentItem = documentItem.apply();
            var resultDocumentXml = resultDocumentItem.node.OuterXml;
            var itemTypeId = resultDocumentItem.getAttribute("typeId");
            var currentItemId = resultDocumentItem.getID();
            var dataloader = new DataLoader(resultDocumentXml, Innovator);
            
            var viewSettings = GetViews(currentItemId, itemTypeId, spreadsheetViewIdsList);
            if (viewSettings == null) {
                return null;
            }
            
            var exportSpreadsheetsData = new Collection<SpreadsheetData>();
            foreach (var view in viewSettings.viewCollection) {
                // A new store and a fresh metadata load are made on each pass, because
                // `transformToSpreadsheet` rewrites display flags, column order and groups on the
                // metadata it is given.
                var data = new DataStore();
                var globalData = dataloader.LoadMetaData(viewSettings.viewCollection, data);
                var viewMetaData = globalData.viewsData.FirstOrDefault(viewData => viewData.id == view.id);
                // The returned object is `globalData` itself, now carrying this view's
                // `CurrentColumnGroupCollection`.
                var spreadsheetData = SpreadsheetTransformer.transformToSpreadsheet(globalData, view.id);
                sortTreeItems(globalData.rootItem, data);
                data.loadData(globalData.docElementTypes, viewMetaData, globalData.propertyTypeList);
                var tree = new Tree(data, globalData.docElementTypes);
                var gridData = getGridDataFromTree(spreadsheetData.CurrentColumnGroupCollection, tree, data);
                // Each result is tagged with its view id so it can be matched to that view's
                // export settings.
                exportSpreadsheetsData.Add(new SpreadsheetData(spreadsheetData.CurrentColumnGroupCollection, gridData) {
                    ViewId = view.id
                });
            }

            var exportViewData = new ExportViewData(exportSpreadsheetsData) {
                ExcelExportSettings = viewSettings.excelExportSettings
            };

            SetCustomProperties(resultDocumentItem, exportViewData);

            return exportViewData;
        }

        /// <summary>
        /// Empty hook, called once after every view has been processed; overrides can copy document
        /// values into the export data.
        /// </summary>
        protected virtual void SetCustomProperties(Item document, ExportViewData exportViewData) {
        }

        /// <summary>
        /// Makes one grid row per root element of the tree, in the order `getRootElements` returns
        /// them, all laid out against the same column groups.
        /// </summary>
        private Collection<GridDataRow> getGridDataFromTree(ColumnGroupCollection columnGroupCollection, Tree tree, DataStore dataStore) {
            var rootElements = tree.getRootElements();
            var transformer = new StoreFormatTransformer(Innovator);
            var gridDataRows = new Collection<GridDataRow>();
            for (int i = 0; i < rootElements.Count; i++) {
                gridDataRows.Add(transformer.transformToGridRow(rootElements[i], columnGroupCollection.ColumnGroups, tree.getDocElemCollection(), dataStore));
            }
            return gridDataRows;
        }
    }
}
