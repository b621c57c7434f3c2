/*
 * Queries the Innovator server over AML for the tabular views of the content type linked to an
 * item type, and downloads vault files into the temp folder for the XPS printer. GetViews builds
 * and escapes the query, keeps the returned view relationships that match the requested ids, and
 * maps each one to a View carrying the document and content type ids. GetFileUri reuses a temp
 * copy when one exists and records each file it downloads, so CleanUp can delete them once they
 * are no longer needed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using Aras.Cmf.Publishing.Core;
using Aras.IOM;

namespace Aras.Cmf.Publishing.Xps.DAL
{
    /// <summary>
    /// This is a controller class of data access layer for the XPS printer library.
    /// </summary>
    internal class DataAccessController : DocumentEditorBase, IDataAccessController
    {
        /// <summary>
        /// Paths this instance downloaded; files already present in the temp folder are never
        /// added, so CleanUp leaves them in place.
        /// </summary>
        private readonly List<string> createdFiles = new List<string>(); 

        internal DataAccessController(Innovator innovator) : base(innovator)
        {
        }

        protected override ViewSettings GetViews(string documentId, string itemTypeId, List<string> tabularViewIdsList)
        {
            // {0} takes the item type id; {1} takes an optional idlist attribute that limits which
            // tabular views are returned.
            string amlString = @"<AML>
					<Item type=""cmf_ContentType"" action=""get"" where=""[CMF_CONTENTTYPE].[LINKED_ITEM_TYPE]='{0}'"" select=""id"">
						<Relationships>
							<Item type='cmf_ContentTypeView' action='get' select='related_id' >
								<related_id>
									<Item type=""cmf_TabularView"" action=""get"" select=""id,name"" {1}/>
								</related_id>
							</Item>
						</Relationships>
					</Item>
				</AML>";
            string idListString = string.Empty;
            if (tabularViewIdsList != null && tabularViewIdsList.Count != 0)
            {
                idListString = "idlist=\"" + SecurityElement.Escape(string.Join(",", tabularViewIdsList)) + "\"";
            }

            // Single quotes are doubled for the SQL-style where clause, then the value is
            // XML-escaped because it sits inside an attribute.
            string safeItemTypeId = itemTypeId == null ? null : SecurityElement.Escape(itemTypeId.Replace("'", "''"));
            amlString = string.Format(CultureInfo.InvariantCulture, amlString, safeItemTypeId, idListString);

            Item query = this.Innovator.newItem();
            query.loadAML(amlString);
            Item result = query.apply();
            // The content type id, passed to every View as docTypeId.
            string documentTypeId = result.getID();

            Item viewsItemCollection = result.getRelationships("cmf_ContentTypeView");

            var list = new List<Item>();
            for (int i = 0; i < viewsItemCollection.getItemCount(); i++)
            {
                Item item = viewsItemCollection.getItemByIndex(i);
                // Views are filtered only for a non-empty id list, matching the query above.
                if (tabularViewIdsList == null || tabularViewIdsList.Count == 0 || tabularViewIdsList.Contains(item.getRelatedItemID()))
                {
                    list.Add(viewsItemCollection.getItemByIndex(i));
                }
            }

            return new ViewSettings()
            {
                viewCollection = list.Select(c => GetViewFromItem(c, documentId, documentTypeId)).
                ToList(),
            };
        }

        private static View GetViewFromItem(Item item, string documentId, string documentTypeId)
        {
            Item relatedItem = item.getRelatedItem();
            string viewName = relatedItem.getProperty("name");
            string viewId = relatedItem.getID();

            var view = new View
            {
                id = viewId,
                docTypeId = documentTypeId,
                itemId = documentId,
                name = viewName,
            };
            return view;
        }

        public string GetFileUri(string id)
        {
            string fileUrl = this.Innovator.getFileUrl(id, UrlType.SecurityToken);
            // 10 is the length of "&fileName="; for "...&fileName=a.pdf&token=x" this yields
            // "a.pdf&token=x", which the next line cuts at '&' to "a.pdf", so another parameter
            // must follow fileName.
            string fileName = fileUrl.Substring(fileUrl.IndexOf("&fileName=", StringComparison.Ordinal) + 10);
            fileName = fileName.Substring(0, fileName.IndexOf('&'));
            // Prefixing the id keeps same-named files from different items apart and lets later
            // calls reuse the download.
            string tempFile = Path.Combine(Path.GetTempPath(), id + "_" + fileName);
            if (!File.Exists(tempFile))
            {
                using (var client = new WebClient())
                {
                    client.DownloadFile(fileUrl, tempFile);
                }
                createdFiles.Add(tempFile);
            }
            return tempFile;
        }

        public void CleanUp()
        {
            // Deletes only the files this instance downloaded.
            foreach (var file in createdFiles)
            {
                File.Delete(file);
            }
        }
    }
}
