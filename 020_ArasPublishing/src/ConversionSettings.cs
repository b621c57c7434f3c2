using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.Script.Serialization;

namespace Aras.Publishing {
	/// <summary>
	/// Represents conversion settings.
	/// </summary>
	public class ConversionSettings {
		/// <summary>
		/// Gets the document id.
		/// </summary>
		[DefaultValue("")]
		public string DocumentId { get; private set; } = string.Empty;
		/// <summary>
		/// Gets the document item type.
		/// </summary>
		[DefaultValue("")]
		public string DocumentItemType { get; private set; } = "tp_Block";
		/// <summary>
		/// Gets the filter condition.
		/// </summary>
		[DefaultValue("")]
		public string FilterCondition { get; private set; } = string.Empty;
		/// <summary>
		/// Gets the code of the preferred language.
		/// </summary>
		[DefaultValue("en")]
		public string LanguageCode { get; private set; } = "en";
		/// <summary>
		/// Gets the type of referenced documents allocation.
		/// </summary>
		[DefaultValue(LinkedDocumentAllocationType.Join)]
		public LinkedDocumentAllocationType DocumentAllocation { get; private set; } = LinkedDocumentAllocationType.Join;
		/// <summary>
		/// Gets the type of resource allocation.
		/// </summary>
		[DefaultValue(ResourceAllocationType.FromSource)]
		public ResourceAllocationType ResourceAllocation { get; private set; } = ResourceAllocationType.FromSource;
		/// <summary>
		/// Gets the content builder method.
		/// </summary>
		[DefaultValue("tp_DocumentGet")]
		public string ContentBuilderMethod { get; private set; } = "tp_DocumentGet";
		/// <summary>
		/// Gets the document with schema builder method.
		/// </summary>
		[DefaultValue("tp_GetDocumentWithSchemaSettings")]
		public string DocumentWithSchemaBuilderMethod { get; private set; } = "tp_GetDocumentWithSchemaSettings";
		/// <summary>
		/// Gets the file extension.
		/// </summary>
		[DefaultValue(".txt")]
		public string FileExtension { get; private set; } = ".txt";

		/// <summary>
		/// Deserializes the conversion settings from JSON string.
		/// </summary>
		/// <param name="jsonData">JSON data.</param>
		/// <returns>Conversion settings.</returns>
		public static ConversionSettings FromJson(string jsonData) {
			// Every value must be a JSON string; nested objects or numbers in the settings payload
			// fail this string-to-string dictionary deserialization.
			JavaScriptSerializer ser = new JavaScriptSerializer();
			var jsonProperties = ser.Deserialize<Dictionary<string, string>>(jsonData);
			ConversionSettings settings = new ConversionSettings();
			// Absent keys keep the property initializers, so an empty object yields
			// DocumentItemType "tp_Block", LanguageCode "en", Join, FromSource and ".txt".
			if (jsonProperties.ContainsKey("documentId")) {
				settings.DocumentId = jsonProperties["documentId"];
			}
			if (jsonProperties.ContainsKey("documentItemType")) {
				settings.DocumentItemType = jsonProperties["documentItemType"];
			}
			if (jsonProperties.ContainsKey("languageCode")) {
				settings.LanguageCode = jsonProperties["languageCode"];
			}
			if (jsonProperties.ContainsKey("filterCondition")) {
				settings.FilterCondition = jsonProperties["filterCondition"];
			}
			if (jsonProperties.ContainsKey("documentAllocation")) {
				// An unrecognized allocation string becomes Unknown, not the Join default; later
				// checks compare only against Separate, Skip or Standalone, so Unknown behaves
				// like the non-separate, non-skip path.
				settings.DocumentAllocation = ParseDocumentAllocation(jsonProperties["documentAllocation"]);
			}
			if (jsonProperties.ContainsKey("resourceAllocation")) {
				settings.ResourceAllocation = ParseResourceAllocation(jsonProperties["resourceAllocation"]);
			}
			if (jsonProperties.ContainsKey("fileExtension")) {
				// A null or empty fileExtension leaves the ".txt" default in place.
				settings.SetExtension(jsonProperties["fileExtension"]);
			}
			if (jsonProperties.ContainsKey("contentBuilderMethod")) {
				settings.ContentBuilderMethod = jsonProperties["contentBuilderMethod"];
			}
			if (jsonProperties.ContainsKey("documentWithSchemaBuilderMethod")) {
				settings.DocumentWithSchemaBuilderMethod = jsonProperties["documentWithSchemaBuilderMethod"];
			}
			return settings;
		}

		/// <summary>
		/// Normalizes to a leading dot: "pdf" becomes ".pdf", ".pdf" stays as is. The extension is
		/// appended directly to file names, so the dot must be present.
		/// </summary>
		private string SetExtension(string fileExtension) {
			if (!string.IsNullOrEmpty(fileExtension)) {
				FileExtension = fileExtension.StartsWith(".", StringComparison.Ordinal) ? fileExtension : "." + fileExtension;
			}
			return FileExtension;
		}

		/// <summary>
		/// Parses document allocation.
		/// </summary>
		/// <param name="allocationType">Allocation type string.</param>
		/// <returns></returns>
		public static LinkedDocumentAllocationType ParseDocumentAllocation(string allocationType) {
			// Matching is ordinal and case-sensitive: "Separate" maps to Unknown.
			switch (allocationType) {
				case "separate":
					return LinkedDocumentAllocationType.Separate ;
				case "join":
					return LinkedDocumentAllocationType.Join;
				case "skip":
					return LinkedDocumentAllocationType.Skip;
				default:
					return LinkedDocumentAllocationType.Unknown;
			}
		}

		/// <summary>
		/// Parses resource allocation.
		/// </summary>
		/// <param name="allocationType">Allocation type string.</param>
		/// <returns></returns>
		public static ResourceAllocationType ParseResourceAllocation(string allocationType) {
			// Matching is case-sensitive; anything but "standalone" or "source" maps to Unknown.
			switch (allocationType) {
				case "standalone":
					return ResourceAllocationType.Standalone;
				case "source":
					return ResourceAllocationType.FromSource;
				default:
					return ResourceAllocationType.Unknown;
			}
		}
	}
}
