/*
 * Supplies the Excel views and settings for a document by looking up the content type linked to
 * the document's item type. If that content type has an Excel export configuration, its template
 * file and per-view worksheet settings are used. Otherwise every tabular view related to the
 * content type is exported with fixed defaults. It also stores the document's id, name, revision
 * and generation as custom properties of the export.
 */
using Aras.IOM;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security;

namespace Aras.Cmf.Publishing.Core {
    internal class DocumentEditorExcel : DocumentEditorBase {
        public DocumentEditorExcel(Innovator innovator) : base(innovator) {
        }

        /// <summary>
        /// Queries the content type linked to `itemTypeId`, following its export relationships down
        /// to the export-to-Excel item and that item's per-view configurations. If no
        /// export-to-Excel item is found, the method falls back to `GetDefaultViews`.
        /// </summary>
        protected override ViewSettings GetViews(string documentId, string itemTypeId, List<string> tabularViewIdsList) {
            var query = @"<AML>
	<Item type='cmf_ContentType' action='get' select='id'>
		<linked_item_type>{0}</linked_item_type>
		<Relationships>
			<Item type='cmf_ContentTypeExportRel' action='get' select='id, related_id'>
			<related_id>
				<Item type ='cmf_ContentTypeExportToExcel' action='get' select='id, name, template_file'>
					<Relationships>
						<Item type='cmf_ExportToExcelViewConfig' action='get' select='id, include_header, starting_row_number, tabular_view, use_style_settings, worksheet_name'/>
					</Relationships>
				</Item>
			</related_id>
			</Item>
		</Relationships>
	</Item>
</AML>";
            // The item type id is XML-escaped before it is placed into the AML element text.
            var amlApplied = string.Format(CultureInfo.InvariantCulture, query, SecurityElement.Escape(itemTypeId));
            var amlResult = Innovator.applyAML(amlApplied);
            var customCmfContentExportToExcelConfigs = amlResult.getItemsByXPath(Item.XPathResult + "/Item[@type='cmf_ContentType']/Relationships/Item[@type='cmf_ContentTypeExportRel']/related_id/Item[@type='cmf_ContentTypeExportToExcel']");
            // With no export configuration, the default views are used, and they may be null when
            // no content type exists.
            if (customCmfContentExportToExcelConfigs.getItemCount() == 0) {
                return GetDefaultViews(documentId, itemTypeId);
            }

            // `template_file` and the view configuration relationships are read from the item list
            // returned by the XPath query.
            var templateFileId = customCmfContentExportToExcelConfigs.getProperty("template_file");
            var excelExportSettings = new ExcelExportSettings() { TemplateFileId = templateFileId };

            var cmfExportToExcelViewConfig = customCmfContentExportToExcelConfigs.getRelationships("cmf_ExportToExcelViewConfig");
            var count = cmfExportToExcelViewConfig.getItemCount();

            var views = new List<View>();
            for (int index = 0; index < count; index++) {
                var currentItem = cmfExportToExcelViewConfig.getItemByIndex(index);
                var worksheetName = currentItem.getProperty("worksheet_name");
                // `int.Parse` throws when `starting_row_number` is empty or not an integer, and
                // that stops the whole lookup.
                var startingRowNumber = int.Parse(currentItem.getProperty("starting_row_number"), CultureInfo.InvariantCulture);
                var tabularViewProperty = currentItem.getPropertyItem("tabular_view");
                var view = new View() {
                    id = tabularViewProperty.getID(),
                    docTypeId = amlResult.getID(),
                    itemId = documentId,
                };
                var spreadsheetExportSetting = new SpreadsheetExportSetting() {
                    SpreadsheetName = worksheetName,
                    FirstRow = startingRowNumber,
                    SkipHeaders = currentItem.getProperty("include_header") != "1",
                    UseStyles = currentItem.getProperty("use_style_settings") == "1",
                    ViewId = tabularViewProperty.getID()
                };
                excelExportSettings.SpreadsheetExportSettings.Add(spreadsheetExportSetting);

                views.Add(view);
            }

            return new ViewSettings {
                viewCollection = views,
                excelExportSettings = excelExportSettings
            };
        }

        /// <summary>
        /// Reads in one AML request both the tabular views related to the content type for
        /// `itemTypeId` and that content type itself. Returns null when no content type matches.
        /// Otherwise each view becomes a worksheet named after the view, starting at row 1, with
        /// headers and styles on and no template file.
        /// </summary>
        private ViewSettings GetDefaultViews(string documentId, string itemTypeId) {
            var query = @"<AML>
				<Item type=""cmf_TabularView"" action=""get"" select=""name"" where=""[CMF_TABULARVIEW].id in(SELECT [RELATED_ID] FROM [cmf_ContentTypeView] WHERE source_id =(SELECT ID FROM[cmf_ContentType] WHERE[LINKED_ITEM_TYPE] = '{0}'))""/>
				<Item type=""cmf_ContentType"" where=""[cmf_ContentType].[LINKED_ITEM_TYPE] = '{0}'""/>
			</AML>";
            // A null id becomes empty. Single quotes are doubled because the id sits inside quoted
            // literals in the `where` clauses, and the result is then XML-escaped for the
            // attribute.
            var escapedItemTypeId = SecurityElement.Escape((itemTypeId ?? string.Empty).Replace("'", "''"));
            var amlApplied = string.Format(CultureInfo.InvariantCulture, query, escapedItemTypeId);
            var amlResult = Innovator.applyAML(amlApplied);
            var contentTypes = amlResult.getItemsByXPath(Item.XPathResult + "/Item[@type='cmf_ContentType']");

            if (contentTypes.getItemCount() == 0) {
                return null;
            }

            // The views are tied to the id of the content type returned by the query.
            var contentTypeId = contentTypes.getID();
            var excelExportSettings = new ExcelExportSettings() { TemplateFileId = string.Empty };

            var relationshipTabularViews = amlResult.getItemsByXPath(Item.XPathResult + "/Item[@type='cmf_TabularView']");
            var count = relationshipTabularViews.getItemCount();
            var views = new List<View>();
            for (int index = 0; index < count; index++) {
                var currentItem = relationshipTabularViews.getItemByIndex(index);
                var tabularViewId = currentItem.getID();
                var worksheetName = currentItem.getProperty("name");
                // Defaults for unconfigured exports are first row 1, headers written, styles
                // applied, and the view name used as the worksheet name.
                var startingRowNumber = 1;
                var view = new View() {
                    id = tabularViewId,
                    docTypeId = contentTypeId,
                    itemId = documentId,
                    name = worksheetName
                };
                var spreadsheetExportSetting = new SpreadsheetExportSetting() {
                    SpreadsheetName = worksheetName,
                    FirstRow = startingRowNumber,
                    SkipHeaders = false,
                    UseStyles = true,
                    ViewId = tabularViewId
                };
                excelExportSettings.SpreadsheetExportSettings.Add(spreadsheetExportSetting);

                views.Add(view);
            }

            return new ViewSettings {
                viewCollection = views,
                excelExportSettings = excelExportSettings
            };
        }

        /// <summary>
        /// Copies the document's id and its `name`, `major_rev` and `generation` properties into
        /// the export's custom properties under fixed keys.
        /// </summary>
        protected override void SetCustomProperties(Item document, ExportViewData exportViewData) {
            SetCustomProperties(exportViewData.ExcelExportSettings.CustomProperties, document);
        }

        private static void SetCustomProperties(Dictionary<string, string> customProperties, Item document) {
            var arasDocumentId = document.getID();
            var arasDocumentName = document.getProperty("name");
            var arasDocumentRevision = document.getProperty("major_rev");
            var arasDocumentVersion = document.getProperty("generation");
            // The indexer assignment overwrites any value already stored under the same key.
            customProperties["Aras Document ID"] = arasDocumentId;
            customProperties["Aras Document Name"] = arasDocumentName;
            customProperties["Aras Document Revision"] = arasDocumentRevision;
            customProperties["Aras Document Version"] = arasDocumentVersion;
        }
    }
}
