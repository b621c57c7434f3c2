using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Collections;
using Aras.ConversionFramework.Converter;
using System.Configuration;
using Aras.IOM;
using Aras.ConversionFramework.ConversionServer.Configuration;
using Ionic.Zip;
using System.Web.Script.Serialization;
using Aras.TDF.Base;
using System.Net;
using Aras.ConversionFramework.Utilities;
using System.Net.Sockets;
using System.Xml;
using Aras.Cryptography;
using System.Diagnostics.CodeAnalysis;
using Aras.Publishing.Rendering;
using System.Collections.Specialized;
using System.Globalization;

namespace Aras.Publishing {
	/// <summary>
	/// Converts the XML Document to the set of files.
	/// </summary>
	public class PublishingConverter : IConverter, IDisposable {
		/// <summary>
		/// Null until set explicitly; the getter then falls back to the global converter
		/// configuration.
		/// </summary>
		private System.Configuration.Configuration converterConfiguration;
		private string _clientUrl;
		private string _serverIP;

		/// <summary>
		/// Gets the unique feature name.
		/// </summary>
		virtual internal string FeatureName {
			get { return "Aras.PublishingService"; }
		}

		/// <summary>
		/// Gets the Vault manager.
		/// </summary>
		public VaultManager VaultManager { get; protected set; }
		/// <summary>
		/// Gets the converter configuration.
		/// </summary>
		public System.Configuration.Configuration ConverterConfiguration {
			get {
				// Not cached: every read without an explicit configuration asks the configuration
				// manager again.
				return converterConfiguration ?? ConversionConfigurationManager.GetInstance().GetConverterConfiguration();
			}
			protected set {
				converterConfiguration = value;
			}
		}
		/// <summary>
		/// Gets or sets a value indicating whether the IConverter is initialized or not.
		/// </summary>
		public bool IsInitialized { get; set; }
		/// <summary>
		/// Gets the directory where conversion is executing.
		/// </summary>
		public DirectoryInfo ConversionDirectory { get; protected set; }
		/// <summary>
		/// Gets the directory to save external resources.
		/// </summary>
		public DirectoryInfo ResourceDirectory { get; protected set; }
		/// <summary>
		/// Gets document conversion settings.
		/// </summary>
		protected ConversionSettings ConversionSettings { get; set; }
		/// <summary>
		/// Gets the conversion context to use.
		/// </summary>
		protected ConversionContext Context { get; set; }
		/// <summary>
		/// Gets the Innovator instance.
		/// </summary>
		protected Innovator InnovatorInstance { get; set; }
		/// <summary>
		/// Gets the resource manager for current conversion instance.
		/// </summary>
		protected PublishingResourceManager ResourceManager { get; set; }
		/// <summary>
		/// Gets a conversion group, which is collection of involved documents.
		/// </summary>
		protected OrderedDictionary ConversionGroup { get; private set; }
		/// <summary>
		/// Gets the cache of document validation helpers.
		/// </summary>
		protected Hashtable ValidationHelperCache { get; private set; }
		/// <summary>
		/// Gets resource nodes cache.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
		protected Dictionary<string, List<XmlNode>> ResourceReferenceCache { get; private set; }
		/// <summary>
		/// Gets the document renderer.
		/// </summary>
		protected DocumentRenderer DocumentRenderer { get; set; }

		/// <summary>
		/// Gets the Innovator Client URL
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings")]
		public string InnovatorClientUrl {
			get {
				// Computed once and then cached for the converter's lifetime.
				if (string.IsNullOrEmpty(_clientUrl)) {
					string serverUrl = ((ConversionServerConfigurationSection)ConverterConfiguration.GetSection("ConversionServer")).InnovatorServer.Url.ToString();
					_clientUrl = serverUrl.Substring(0, serverUrl.IndexOf("/Server/", StringComparison.Ordinal) + 1) + "Client";
				}
				return _clientUrl;
			}
		}

		/// <summary>
		/// Gets the Innovator Server IP
		/// </summary>
		protected string InnovatorServerIp {
			get {
				if (string.IsNullOrEmpty(_serverIP)) {
					// Takes the first IPv4 address of the local host. If none exists, the value
					// stays null and is looked up again on every read.
					foreach (IPAddress current in Dns.GetHostAddresses(Dns.GetHostName())) {
						if (current.AddressFamily == AddressFamily.InterNetwork) {
							_serverIP = current.ToString();
							break;
						}
					}
				}
				return _serverIP;
			}
		}


		/// <summary>
		/// Creates a new instance of the <see cref="PublishingConverter"/> class.
		/// </summary>
		public PublishingConverter() {
			// Dictionaries are created here so the parameterless constructor used by the
			// conversion framework also works.
			ValidationHelperCache = new Hashtable();
			ConversionGroup = new OrderedDictionary();
			ResourceReferenceCache = new Dictionary<string, List<XmlNode>>();
		}

		/// <summary>
		/// Creates a new instance of the <see cref="PublishingConverter"/> class.
		/// </summary>
		/// <param name="vaultManager">Instance of the VaultManager class</param>
		/// <param name="configuration">Converter configuration<see cref="Configuration"/>instance.</param>
		public PublishingConverter(VaultManager vaultManager, System.Configuration.Configuration configuration) : this() {
			VaultManager = vaultManager;
			ConverterConfiguration = configuration;
		}

		/// <summary>
		/// Release all resources used by this <see cref="PublishingConverter"/>
		/// </summary>
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Release all resources used by this <see cref="PublishingConverter"/>
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			// Disposes VaultManager whether it was passed in or created in Initialize.
			if (disposing) {
				IsInitialized = false;
				if (VaultManager != null) {
					VaultManager.Dispose();
				}
			}
		}

		/// <summary>
		/// Executes document conversion.
		/// </summary>
		/// <param name="context">Conversion context instance.</param>
		/// <returns>
		/// A collection of zero or more <see cref="FileConversionResult"/> whose Result and
		/// OriginalFileId are set correctly.
		/// </returns>
		public virtual IList<FileConversionResult> Convert(ConversionContext context) {
			IList<FileConversionResult> results = new List<FileConversionResult>();
			if (Initialize(context)) {
				// A links count of 1 guarantees that the root document always appears in the
				// conversion list.
				DocumentConversionInfo info = new DocumentConversionInfo(InnovatorInstance, ConversionSettings.DocumentId, ConversionSettings.LanguageCode, ConversionSettings, 1);
				// Adding the root starts the recursive pull of linked documents into
				// ConversionGroup.
				AddToConversionGroup(info);
				string path = ExecuteConversion();
				if (!string.IsNullOrEmpty(path)) {
					results.Add(new FileConversionResult(path, "success"));
				}
			}
			return results;

		}

		/// <summary>
		/// Enshures that publishing service license is available on AML server.
		/// </summary>
		protected virtual void CheckFeatureLicense() {
			InnovatorInstance.ConsumeLicense(FeatureName);
		}

		/// <summary>
		/// Initializes the <see cref="PublishingConverter"/> instance.
		/// </summary>
		/// <param name="context">Conversion context instance.</param>
		/// <returns>True if converter is initialized, otherwise false.</returns>
		protected bool Initialize(ConversionContext context) {
			// A null context returns false and Convert yields an empty list; an empty UserData
			// instead throws.
			IsInitialized = false;
			if (context != null) {
				Context = context;
				var task = Context.ConversionTask;
				if (!string.IsNullOrEmpty(task.UserData)) {
					InnovatorInstance = new Innovator(Context.Connection);
					// Consumes the license before any settings parsing or file work, so an
					// unlicensed server fails early.
					CheckFeatureLicense();
					ConversionSettings = ConversionSettings.FromJson(task.UserData);
					ConversionDirectory = new DirectoryInfo(Context.ConversionTempFolder);
					// An injected VaultManager is kept; otherwise one is created on the temp
					// folder.
					VaultManager = VaultManager ?? new VaultManager(Context.Connection, Context.ConversionTempFolder);
					ResourceManager = new PublishingResourceManager(this);
					DocumentRenderer = CreateDocumentRenderer(InnovatorInstance);
					if (ConversionSettings.ResourceAllocation == ResourceAllocationType.Standalone) {
						// Created inside the conversion directory so the whole-directory zip step
						// includes it.
						ResourceDirectory = Directory.CreateDirectory(ConversionDirectory.FullName + Path.DirectorySeparatorChar + "Resources");
					}
					IsInitialized = true;
				}
				else {
					throw new ArgumentException("Missed mandatory conversion data.");
				}
			}
			return IsInitialized;
		}

		/// <summary>
		/// Parses document schema setting and updates converter properties.
		/// </summary>
		/// <param name="documentInfo">Document Info instance</param>
		protected virtual void ApplySchemaSettings(DocumentConversionInfo documentInfo) {
		}

		/// <summary>
		/// Gets the style sheet content for the specific documentation schema context.
		/// </summary>
		/// <param name="styleSheet">Style sheet instance.</param>
		/// <returns>Style sheet content.</returns>
		protected string GetStyleContent(Item styleSheet){
			// Walks from the given stylesheet up the parent chain and prepends each ancestor, so
			// parent styles come before child styles in the output; the child's rules can then
			// override them.
			string styleContent = string.Empty;
			while(styleSheet != null){
				string content = styleSheet.getProperty("style_content");
				if(!string.IsNullOrEmpty(content)){
					styleContent =	 "\n/* "+ styleSheet.getProperty("name") + " */\n" + content + styleContent ;
				}
				string parentStyleSheetId = styleSheet.getProperty("parent_stylesheet");
				if (string.IsNullOrEmpty(parentStyleSheetId)){
					break;
				} else {
					// No cycle guard: the loop ends only at a stylesheet without a parent or a
					// null lookup.
					styleSheet = InnovatorInstance.getItemById("tp_Stylesheet",parentStyleSheetId);
				}
			}
			return styleContent;
		}

		/// <summary>
		/// Generates conversion file path
		/// </summary>
		/// <param name="subdirectoryName">Subdirectory name.</param>
		/// <param name="fileName">File name.</param>
		/// <param name="languageCode">Language code.</param>
		/// <param name="fileExtension">File extension.</param>
		/// <returns>Generated conversion file path.</returns>
		public string GenerateConversionFilePath(string subdirectoryName, string fileName, string languageCode, string fileExtension) {
			StringBuilder sb = new StringBuilder(ConversionDirectory.FullName);
			sb.Append(string.IsNullOrEmpty(subdirectoryName) ? string.Empty : Path.DirectorySeparatorChar + subdirectoryName);
			sb.Append(Path.DirectorySeparatorChar).Append(fileName);
			// Example: directory "C:\t", file "abc", language "en", extension ".zip" gives
			// "C:\t\abc_en.zip".
			sb.Append(!string.IsNullOrEmpty(languageCode) ? "_" + languageCode : string.Empty);
			sb.Append(fileExtension);
			string filePath = sb.ToString();
			string basePath = ConversionDirectory.FullName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			// Rejects names such as "..\x" that would resolve outside the conversion directory;
			// the comparison ignores case to match Windows paths.
			if (!Path.GetFullPath(filePath).StartsWith(basePath, StringComparison.OrdinalIgnoreCase)) {
				throw new ArgumentException("Conversion file path is outside of the conversion directory.");
			}
			return filePath;
		}

		/// <summary>
		/// Executes document conversion.
		/// </summary>
		/// <returns>Result upload file id</returns>
		protected virtual string ExecuteConversion() {
			// Only documents with a positive LinksCount are rendered: the root plus linked
			// documents that had at least one resolved target.
			IList<DocumentConversionInfo> conversionGroup = GetConversionList();
			bool isReferedDocumentSeparate = ConversionSettings.DocumentAllocation == LinkedDocumentAllocationType.Separate;
			// Separate documents or standalone resources produce several files, so the output is
			// packaged as a zip.
			bool createZipPackage = isReferedDocumentSeparate || ConversionSettings.ResourceAllocation == ResourceAllocationType.Standalone;
			string path = GenerateConversionFilePath(string.Empty, ConversionSettings.DocumentId, ConversionSettings.LanguageCode, createZipPackage ? ".zip" : ConversionSettings.FileExtension);

			if (createZipPackage) {
				using (ZipFile zipFile = new ZipFile(path)) {
					if (isReferedDocumentSeparate) {
						foreach (var info in conversionGroup) {
							if (!info.IsBlocked) {
									// Every document in the group is written as a sibling file in
									// the conversion directory, which matches the "file#anchor"
									// URLs built in ResolveLinkReference.
									string fileName = GenerateConversionFilePath(string.Empty, info.DocumentId, ConversionSettings.LanguageCode, ConversionSettings.FileExtension);
									ApplySchemaSettings(info);
									ConvertDocument(fileName, info);
							}
						}
					}
					else {
							// In join mode the first entry is the root, because it was added first
							// and always has a positive count; all documents render into one file
							// named after it.
							string fileName = GenerateConversionFilePath(string.Empty, conversionGroup[0].DocumentId, ConversionSettings.LanguageCode, ConversionSettings.FileExtension);
							ApplySchemaSettings(conversionGroup[0]);
							ConvertDocumentGroup(fileName, conversionGroup);
					}
					// The zip is created in the same directory it adds, so it relies on DotNetZip
					// writing the archive only on Save. All temp content, including Resources,
					// goes in at the archive root.
					zipFile.AddDirectory(ConversionDirectory.FullName, string.Empty);
					zipFile.Save();
				}
			} else {
				ApplySchemaSettings(conversionGroup[0]);
				ConvertDocumentGroup(path, conversionGroup);
			}
			// Uploads either the zip or the single rendered file.
			return UploadFileOnVault(path);
		}

		/// <summary>
		/// Creates the document renderer object.
		/// </summary>
		/// <param name="innovatorInstance">Innovator instance.</param>
		/// <returns>The document renderer.</returns>
		protected virtual DocumentRenderer CreateDocumentRenderer(Innovator innovatorInstance) {
			return new DocumentRenderer(innovatorInstance);
		}

		/// <summary>
		/// Converts document to the file.
		/// </summary>
		/// <param name="filePath">Output file path.</param>
		/// <param name="documentInfo">Conversion info for the specific Document.</param>
		protected virtual void ConvertDocument(string filePath, DocumentConversionInfo documentInfo) {
			if (documentInfo != null) {
				using (TextWriter writer = File.CreateText(filePath)) {
					writer.Write(DocumentRenderer.Render(documentInfo.Xml));
				}
			}
		}

		/// <summary>
		/// Converts group of documents to the file.
		/// </summary>
		/// <param name="filePath">Output file path.</param>
		/// <param name="conversionList">Conversion list with converted documents.</param>
		protected virtual void ConvertDocumentGroup(string filePath, IList<DocumentConversionInfo> conversionList) {
			if (conversionList != null) {
				using (TextWriter writer = File.CreateText(filePath)) {
						writer.Write(DocumentRenderer.RenderGroup(conversionList));
				}
			}
		}

		/// <summary>
		///	Uploads result file on Vault
		/// </summary>
		/// <param name="filePath">File path to upload.</param>
		/// <returns>Upload file id.</returns>
		protected string UploadFileOnVault(string filePath) {
			FileInfo fileInfo = new FileInfo(filePath);
			// The returned map is keyed by the same FileInfo instance, so that instance must be
			// used for the lookup.
			var uploadedIds = VaultManager.UploadFiles(new List<FileInfo>{ fileInfo });
			return uploadedIds[fileInfo];
		}

		/// <summary>
		/// Adds the DocumentInfo instance to the conversion group;
		/// </summary>
		/// <param name="documentInfo">Document Info instance.</param>
		protected virtual void AddToConversionGroup(DocumentConversionInfo documentInfo) {
			if (documentInfo != null) {
				// Registration happens before reference resolution, so cyclic links find the
				// document already in the group instead of recursing forever. Adding an id that is
				// already present throws.
				ConversionGroup.Add(documentInfo.DocumentId, documentInfo);
				if (!documentInfo.IsBlocked) {
					// Filtering runs first, so links and images inside removed nodes are never
					// resolved.
					ApplyFilter(documentInfo, ConversionSettings.FilterCondition);
					ResolveInternalReferences(documentInfo);
					ResolveExternalReferences(documentInfo);
					// Must run after the reference passes, since it only clones the resolved
					// generated nodes into place.
					ResolveGeneratedContentReferences(documentInfo);
				}
			}
		}

		/// <summary>
		/// Generates the list of involved documents which have internal or external references.
		/// </summary>
		/// <returns>List of the conversion list items.</returns>
		[SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
		protected virtual IList<DocumentConversionInfo> GetConversionList() {
			var filteredDocuments = new List<DocumentConversionInfo>();
			foreach (DictionaryEntry item in ConversionGroup) {
				var info = (DocumentConversionInfo)item.Value;
				if (info.LinksCount > 0) {
					filteredDocuments.Add(info);
				}
			}
			return filteredDocuments;
		}

		/// <summary>
		/// Resolves the internal (the same document) links and images.
		/// </summary>
		/// <param name="documentInfo">Document conversion info instance.</param>
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		protected void ResolveInternalReferences(DocumentConversionInfo documentInfo) {
			if (documentInfo != null) {
				// Targets only in-document link elements that carry a url, and only under
				// aras:content.
				string xPath = string.Format(CultureInfo.InvariantCulture, ".//*[@{0} ='internalelement' and @{1}]", "linktype", "url");
				var contentNode = documentInfo.Xml.DocumentElement.SelectSingleNode("aras:content", documentInfo.NamespaceManager);
				var elements = contentNode.SelectNodes(xPath);
				foreach (XmlNode element in elements) {
					string attributeValue = element.Attributes["url"].Value;
					// Prefixing the own id produces the "docId/path" format that
					// ResolveLinkReference splits on the first slash.
					ResolveLinkReference(documentInfo, documentInfo.DocumentId + "/" + attributeValue, new List<XmlNode> { element });
				}
			}
		}

		/// <summary>
		/// Resolves the external (the other documents or resource files) links and images.
		/// </summary>
		/// <param name="documentInfo">Document conversion info instance.</param>
		protected void ResolveExternalReferences(DocumentConversionInfo documentInfo) {
			if (documentInfo != null) {
				var rootElement = documentInfo.Xml.DocumentElement;
				var referenceNodes = rootElement.SelectNodes("aras:references/*[@ref-id]", documentInfo.NamespaceManager);
				var links = new Dictionary<string, List<XmlNode>>();
				var images = new Dictionary<string, List<XmlNode>>();
				foreach (XmlNode referenceNode in referenceNodes) {
					string referenceId = referenceNode.Attributes["ref-id"].Value;
					// referenceId is inserted inside single quotes, so an id containing an
					// apostrophe breaks the query.
					string xPathReference = string.Format(CultureInfo.InvariantCulture, ".//*[@{0}='{1}']", "ref-id", referenceId);
					var referencedNodes = rootElement.SelectNodes(xPathReference);
					// In Skip mode link references are ignored, so links to other documents stay
					// unresolved.
					if (referenceNode.Name == "aras:link" && ConversionSettings.DocumentAllocation != LinkedDocumentAllocationType.Skip) {
						XmlAttribute attrPath = referenceNode.Attributes["path"];
						if (attrPath != null) {
							string targetPath = attrPath.Value;
							// References that share a target path are grouped so each target is
							// resolved, and hashed, once.
							if (!links.ContainsKey(targetPath)) {
								links.Add(targetPath, new List<XmlNode>());
							}
							var targetNodes = links[targetPath];
							foreach (XmlNode referencedNode in referencedNodes) {
								targetNodes.Add(referencedNode);
							}
						}
					} else if (referenceNode.Name == "aras:image") {
						XmlAttribute attrPath = referenceNode.Attributes["src"];
						if (attrPath != null) {
							string imagePath = attrPath.Value;
							if (!images.ContainsKey(imagePath)) {
								images.Add(imagePath, new List<XmlNode>());
							}
							var targetNodes = images[imagePath];
							foreach (XmlNode referencedNode in referencedNodes) {
								targetNodes.Add(referencedNode);
							}
							// Standalone images are queued for download here and fetched in one
							// batch before their paths are rewritten.
							if (ConversionSettings.ResourceAllocation == ResourceAllocationType.Standalone) {
								ResourceManager.AddResourceRequest(attrPath.Value);
							}
						}
					}
				}
				foreach (KeyValuePair<string, List<XmlNode>> item in links) {
					ResolveLinkReference(documentInfo, item.Key, item.Value);
				}
				// Must run before ResolveImageReference, which asks the resource manager for the
				// local relative path.
				ResourceManager.UploadRequiredResources();
				foreach (KeyValuePair<string, List<XmlNode>> item in images) {
					ResolveImageReference(item.Key, item.Value);
				}
			}
		}

		/// <summary>
		/// Resolves the references on generated content if exists.
		/// </summary>
		/// <param name="documentInfo">Document conversion info instance.</param>
		protected static void ResolveGeneratedContentReferences(DocumentConversionInfo documentInfo) {
			if (documentInfo != null) {
				var rootElement = documentInfo.Xml.DocumentElement;
				var generatedContentNode = rootElement.SelectSingleNode("aras:generatedContent", documentInfo.NamespaceManager);
				if (generatedContentNode != null) {
					// The container is detached first, so the search below cannot match its own
					// children; the matched placeholders are replaced with clones.
					rootElement.RemoveChild(generatedContentNode);
					foreach (XmlNode generatedNode in generatedContentNode.ChildNodes) {
						string generatedNodeId = generatedNode.Attributes["aras:id"].Value;
						string xPath = string.Format(CultureInfo.InvariantCulture, ".//*[@{0}='{1}']", "aras:id", generatedNodeId);
						var settingsReferences = rootElement.SelectNodes(xPath, documentInfo.NamespaceManager);
						foreach (XmlNode reference in settingsReferences) {
							reference.ParentNode.ReplaceChild(generatedNode.Clone(), reference);
						}

					}
				}
			}
		}

		/// <summary>
		/// Resolves image reference.
		/// </summary>
		/// <param name="imageUri">The image URI.</param>
		/// <param name="imageNodes">The image source nodes.</param>
		[SuppressMessage("Microsoft.Design", "CA1054:UriParametersShouldNotBeStrings", MessageId = "0#")]
		protected void ResolveImageReference(string imageUri, IList<XmlNode> imageNodes) {
			// Nodes always receive some src: the original URI if no rule applies.
			if (!string.IsNullOrEmpty(imageUri) && imageNodes != null) {
				string resolvedUrl = imageUri;
				if (ConversionSettings.ResourceAllocation == ResourceAllocationType.Standalone) {
					resolvedUrl = ResourceManager.GetResourceRelativePath(imageUri);
				} else if (DocumentationUtilities.IsVaultUrl(imageUri)) {
					string fileId = DocumentationUtilities.ExtractFileIdFromVaultUrl(imageUri);
					resolvedUrl = InnovatorInstance.getFileUrl(fileId, UrlType.SecurityToken);
					// A localhost URL would not resolve from other machines, so the host's IPv4
					// address is substituted.
					if(resolvedUrl.Contains("//localhost/")){
						resolvedUrl = resolvedUrl.Replace("//localhost/", "//" + InnovatorServerIp + "/");
					}
				}else if (DocumentationUtilities.IsLocalUrl(imageUri)){
					// In regard with feature #PUB-221 Support residing images in the Docs Client Imjages location,  all local images (including thumbnails) should be taken from Client.
					// In fact relative url starting from "../" and is treated as absolute Client URL. Server URL is removed.
					resolvedUrl = InnovatorClientUrl + "/" + imageUri.Substring("../".Length);
				}
				foreach (XmlNode imageNode in imageNodes) {
					((XmlElement)imageNode).SetAttribute("src", resolvedUrl);
				}
			}
		}

		/// <summary>
		/// Resolves link reference.
		/// </summary>
		/// <param name="ownerDocument">Link owner document.</param>
		/// <param name="linkPath">The link xpath.</param>
		/// <param name="linkNodes">The link source nodes.</param>
		protected void ResolveLinkReference(DocumentConversionInfo ownerDocument, string linkPath, IList<XmlNode> linkNodes) {
			if (!string.IsNullOrEmpty(linkPath) && linkNodes != null) {
				// Expects "docId/path". Without a slash, idx is -1 and Substring(0, -1) throws.
				int idx = linkPath.IndexOf("/", StringComparison.Ordinal);
				string documentId = linkPath.Substring(0, idx);
				string rootElementPath = linkPath.Substring(idx + 1);
				// A colon marks a reference-style path. Only its last segment is used, and it is
				// searched anywhere under aras:references.
				bool relativeXpath = rootElementPath.Contains(":");
				string[] pathParts = (relativeXpath ? rootElementPath.Replace(":", "/") : rootElementPath).Split('/');
				// Loads each target document only once. New documents start with a count of 0 and
				// are resolved recursively before the link is applied.
				DocumentConversionInfo info = (DocumentConversionInfo)ConversionGroup[documentId];
				if (info == null) {
					info = new DocumentConversionInfo(InnovatorInstance, documentId, ConversionSettings.LanguageCode, ConversionSettings, 0);
					AddToConversionGroup(info);
				}
				if (!info.IsBlocked) {
					StringBuilder xpathBuilder = new StringBuilder("/");
					if (relativeXpath) {
						xpathBuilder.Append("/aras:references//*[@aras:id='").Append(pathParts[pathParts.Length - 1]).Append("']");
					} else {
						for (int i = 0; i < pathParts.Length; i++) {
							xpathBuilder.Append("/*[@aras:id='").Append(pathParts[i]).Append("']");
						}
					}
					var resultNode = info.Xml.SelectSingleNode(xpathBuilder.ToString(), info.NamespaceManager);
					if (resultNode != null) {
						// The same link path always hashes to the same anchor name, so repeated
						// links share one target attribute.
						var linkBytes = Encoding.Unicode.GetBytes(linkPath);
						var linkMd5 = BitConverter.ToString(new ProgressiveMD5Algorithm().ComputeHash(linkBytes)).Replace("-", string.Empty);
						((XmlElement)resultNode).SetAttribute("linkTarget", "link_" + linkMd5);
						string parentDocumentRef = "#";
						// In separate mode the URL points into the target's own file, for example
						// "doc_en.html#link_…"; otherwise it is a same-file anchor.
						if (ConversionSettings.DocumentAllocation == LinkedDocumentAllocationType.Separate) {
							parentDocumentRef = Path.GetFileName(GenerateConversionFilePath(string.Empty, documentId, ConversionSettings.LanguageCode, ConversionSettings.FileExtension)) + parentDocumentRef;
						}
						foreach (XmlNode node in linkNodes) {
							((XmlElement)node).SetAttribute("url", parentDocumentRef + "link_" + linkMd5);
						}
						// Counts only links that found a target, so documents whose links all fail
						// are excluded from output.
						info.IncreaseLinkCounter();
					}
				}
				else {
					// The links become plain content by removing their "link" attribute.
					foreach (XmlNode node in linkNodes) {
						((XmlElement)node).RemoveAttribute("link");
					}
				}
			}
		}

		/// <summary>
		/// Apply filter to document
		/// </summary>
		/// <param name="documentInfo">Document Info instance.</param>
		/// <param name="filterCondition">Filter condition data in JSON format.</param>
		protected static void ApplyFilter(DocumentConversionInfo documentInfo, string filterCondition) {
			if (documentInfo != null && !string.IsNullOrEmpty(filterCondition)) {
				JavaScriptSerializer ser = new JavaScriptSerializer();
				var queryFilters = ser.Deserialize<Dictionary<string, List<string>>>(filterCondition);
				var conditionalNodes = documentInfo.Xml.SelectNodes("//*[@aras:condition != '']", documentInfo.NamespaceManager);
				// Removing a node during iteration is allowed because SelectNodes results are
				// walked by index here.
				for (int nodeIndex = 0; nodeIndex < conditionalNodes.Count; nodeIndex++) {
					var conditionalNode = conditionalNodes[nodeIndex];
					var condition = conditionalNode.Attributes["aras:condition"];
					var conditionValue = ser.Deserialize<Dictionary<string, List<string>>>(condition.Value);
					bool filterMatch = true;
					// Keys are combined with AND; within one key, values are combined with OR.
					// Keys that are absent from the query filter do not affect the result.
					foreach (KeyValuePair<string, List<string>> item in conditionValue) {
						string conditionKey = item.Key;
						if (queryFilters.ContainsKey(conditionKey)) {
							filterMatch = false;
							// Example: the condition {"os":["win","mac"]} matches the filter
							// {"os":["mac"]}; the filter {"os":["linux"]} removes the node.
							foreach (var conditionClause in conditionValue[conditionKey]) {
								if (queryFilters[conditionKey].Contains(conditionClause)) {
									filterMatch = true;
									break;
								}
							}
							if (!filterMatch) {
								break;
							}
						}
					}
					if (!filterMatch) {
						conditionalNode.ParentNode.RemoveChild(conditionalNode);
					} else {
						// Kept nodes lose the attribute, so it cannot leak into rendered output.
						conditionalNode.Attributes.Remove(condition);
					}
				}
			}
		}

		/// <summary>
		/// Generates file identifier.
		/// </summary>
		/// <returns>File identifier.</returns>
		public virtual string GenerateFileId() {
			// 32 hexadecimal characters without dashes.
			return Guid.NewGuid().ToString("N");
		}
	}
}
