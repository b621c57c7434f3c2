using System;
using System.Collections.Generic;
using Aras.ConversionFramework.ConversionServer.Configuration;
using Aras.IOM;
using Aras.Net;
using Aras.Server.Core;
using Aras.TDF.Base;
using System.Globalization;
using System.Security;
using System.Xml;
using System.Diagnostics.CodeAnalysis;
using Aras.Cryptography;

namespace Aras.Publishing {
	/// <summary>
	/// Holds the pubslishng conversion intermediate information.
	/// </summary>
	public class DocumentConversionInfo {
		/// <summary>
		/// The Innovator instance used for every server call this document makes while loading.
		/// </summary>
		private Innovator InnovatorInstance;
		/// <summary>
		/// Output-setting relationship items of the document's schema, queried later by
		/// GetSchemaOutputSetting.
		/// </summary>
		private Item _schemaSettings;

		/// <summary>
		/// Gets the document identifier.
		/// </summary>
		public string DocumentId { get; private set; }
		/// <summary>
		/// Gets the document classification.
		/// </summary>
		public string Classification { get; private set; }
		/// <summary>
		/// Gets the language code.
		/// </summary>
		public string LanguageCode { get; private set; }
		/// <summary>
		/// Gets the document Item.
		/// </summary>
		public Item Item { get; private set; }
		/// <summary>
		/// Gets the schema identifier.
		/// </summary>
		public string SchemaId  { get; private set; }
		/// <summary>
		/// Gets the document Xml.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1059:MembersShouldNotExposeCertainConcreteTypes", MessageId = "System.Xml.XmlNode")]
		public XmlDocument Xml { get; private set; }
		/// <summary>
		/// Gets the namespace manager.
		/// </summary>
		public XmlNamespaceManager NamespaceManager { get; private set; }
		/// <summary>
		/// Gets a value indicating whether the XmlDocument is available.
		/// </summary>
		public bool IsInitialized { get; private set; }
		/// <summary>
		/// Gets the reference (link or image) on this document.
		/// If LinksCount is more than zero, then it is required to convert this document.
		/// </summary>
		public int LinksCount { get; private set; }
		/// <summary>
		/// Gets the conversion settings.
		/// </summary>
		public ConversionSettings ConversionSettings { get; private set; }
		/// <summary>
		/// Gets the collection of xml schema-based settings.
		/// </summary>
		public Dictionary<string, object> AdditionalSettings { get; private set; }
		/// <summary>
		/// Gets a value indicating whether this document is blocked.
		/// </summary>
		public bool IsBlocked { get; private set; }

		/// <summary>
		/// Creates a new instance of the <see cref="DocumentConversionInfo"/>.
		/// </summary>
		/// <param name="innovator">Innovator instance.</param>
		/// <param name="documentId">Document ID to get.</param>
		/// <param name="languageCode">Language code.</param>
		public DocumentConversionInfo(Innovator innovator, string documentId, string languageCode) : this(innovator, documentId, languageCode, (ConversionSettings)null, 0){}
		/// <summary>
		/// Creates a new instance of the <see cref="DocumentConversionInfo"/>.
		/// </summary>
		/// <param name="innovator">Innovator instance.</param>
		/// <param name="documentId">Document ID to get.</param>
		/// <param name="languageCode">Language code.</param>
		/// <param name="linksCount">Number of references which should be converted.</param>
		public DocumentConversionInfo(Innovator innovator, string documentId, string languageCode, int linksCount) : this(innovator, documentId, languageCode, (ConversionSettings)null, linksCount) {}
		/// <summary>
		/// Creates a new instance of the <see cref="DocumentConversionInfo"/>.
		/// </summary>
		/// <param name="innovator">Innovator instance.</param>
		/// <param name="conversionSettings">Document conversion settings.</param>
		public DocumentConversionInfo(Innovator innovator, ConversionSettings conversionSettings) : this(innovator, conversionSettings?.DocumentId, conversionSettings?.LanguageCode, conversionSettings, 0) {
		}

		/// <summary>
		/// Creates a new instance of the <see cref="DocumentConversionInfo"/>.
		/// </summary>
		/// <param name="innovator">Innovator instance.</param>
		/// <param name="conversionSettings">Document conversion settings.</param>
		/// <param name="linksCount">Number of references which should be converted.</param>
		public DocumentConversionInfo(Innovator innovator, ConversionSettings conversionSettings, int linksCount) : this(innovator, conversionSettings?.DocumentId, conversionSettings?.LanguageCode, conversionSettings, linksCount) {
		}

		/// <summary>
		/// Creates a new instance of the <see cref="DocumentConversionInfo"/>.
		/// </summary>
		/// <param name="innovator">Innovator instance.</param>
		/// <param name="documentId">Document ID to get.</param>
		/// <param name="languageCode">Language code.</param>
		/// <param name="conversionSettings">Document conversion settings.</param>
		/// <param name="linksCount">Number of references which should be converted.</param>
		public DocumentConversionInfo(Innovator innovator, string documentId, string languageCode, ConversionSettings conversionSettings, int linksCount) {
			// Loads the document item and its XML immediately when an id is available, so
			// construction performs server calls and can throw InnovatorServerException.
			InnovatorInstance = innovator;
			LinksCount = linksCount;
			AdditionalSettings = new Dictionary<string, object>();
			ConversionSettings = conversionSettings ?? new ConversionSettings();
			// An explicit id takes precedence over the settings' id. When both are empty nothing
			// is loaded, IsInitialized stays false, and Xml, Item and DocumentId stay null.
			documentId = string.IsNullOrEmpty(documentId) ? ConversionSettings.DocumentId : documentId;
			if (!string.IsNullOrEmpty(documentId)) {
				DocumentId = documentId;
				// The language argument takes precedence; the settings' language, "en" by default,
				// is the fallback.
				LanguageCode = !string.IsNullOrEmpty(languageCode) ? languageCode : ConversionSettings.LanguageCode;
				Initialize();
			}
		}

		/// <summary>
		/// Increments the link counter for this instance.
		/// </summary>
		public void IncreaseLinkCounter() {
			// Called each time another document's link resolves to an element in this one; a
			// positive count puts the document into the conversion list.
			LinksCount++;
		}

		/// <summary>
		/// The item must be loaded first, because InitDocumentXml depends on the IsBlocked flag it
		/// sets.
		/// </summary>
		private void Initialize() {
			InitDocumentItem();
			InitDocumentXml();
			IsInitialized = true;
		}

		private void InitDocumentItem() {
			// Values are escaped because they are placed inside single-quoted AML attributes.
			string amlString = string.Format(CultureInfo.InvariantCulture,
				"<AML><Item action='{0}' type='{1}' id='{2}'/></AML>",
				SecurityElement.Escape(ConversionSettings.DocumentWithSchemaBuilderMethod), SecurityElement.Escape(ConversionSettings.DocumentItemType), SecurityElement.Escape(DocumentId));
			var documentItem = InnovatorInstance.applyAML(amlString);
			if (!documentItem.isError()) {
				Item = documentItem;
				// A "discover_only" item is treated as blocked: its content XML is never fetched
				// and callers skip it.
				IsBlocked = documentItem.getAttribute("discover_only") == "1";
				Classification = documentItem.getProperty("classification");
				Item schemaItem = documentItem.getPropertyItem("xml_schema");
				// Assumes the returned item carries an xml_schema property item.
				SchemaId = schemaItem.getID();
				_schemaSettings = schemaItem.getItemsByXPath("./Relationships/Item[@type=\"tp_XmlSchemaOutputSetting\"]");
			}
			else {
				throw new InnovatorServerException(documentItem.getErrorString());
			}
		}

		/// <summary>
		/// Gets schema setting item by type.
		/// </summary>
		/// <param name="settingType">Type of setting item.</param>
		/// <returns>Found Item or null</returns>
		public Item GetSchemaOutputSetting(string settingType) {
			// settingType is placed verbatim inside a double-quoted XPath literal, so a value
			// containing a quote breaks the query.
			string xPath = "descendant-or-self::Item[@type=\"tp_XmlSchemaOutputSetting\" and classification=\"" + settingType + "\"]";
			Item filteredResult = _schemaSettings.getItemsByXPath(xPath);
			Item result = filteredResult;
			// if multiple results are found - we should return the one which is related to target classification
			if (filteredResult.getItemCount() > 1) {
				// If no entry matches Classification, the loop leaves result on the last entry,
				// not on the first.
				for (int i = 0; i < filteredResult.getItemCount(); i++) {
					result = filteredResult.getItemByIndex(i);
					if (result.getProperty("target_classification") == Classification) {
						break;
					}
				}
			}
			return result;
		}

		private void InitDocumentXml() {
			// Blocked documents keep Xml and NamespaceManager null, yet Initialize still marks
			// them initialized.
			if (!IsBlocked) {
				var contentItem = InnovatorInstance.newItem();
				// The language attribute selects the content language; by-reference='internal' is
				// passed to the content builder method named in the settings.
				contentItem.loadAML(string.Format(CultureInfo.InvariantCulture,
					"<AML><Item action='{0}' type='{1}' id='{2}' language='{3}' by-reference='internal'/></AML>",
					SecurityElement.Escape(ConversionSettings.ContentBuilderMethod), SecurityElement.Escape(ConversionSettings.DocumentItemType), SecurityElement.Escape(DocumentId), SecurityElement.Escape(LanguageCode)));
				contentItem = contentItem.apply();
				if (!contentItem.isError()) {
					var resultXml = XmlHelper.CreateXmlDocument(contentItem.getResult());
					Xml = resultXml;
					NamespaceManager = DocumentationUtilities.CreateNamespaceManager(resultXml);
				}
				else {
					throw new InnovatorServerException(contentItem.getErrorString());
				}

			}
		}
	}
}
