using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;

namespace Teltera.AdHoc.Toolkits
{
	internal static class StaticResourceToolkit
	{
		/// <summary>
		/// Image extension whitelist. Only the keys matter and the values are ignored; the keys are
		/// upper case, so callers must upper-case the extension before looking it up.
		/// </summary>
		private static readonly Dictionary<string, int> ImagesExtensions =
			new Dictionary<string, int>
				{
					{"JPEG", 0},
					{"JFIF", 0},
					{"EXIF", 0},
					{"TIF", 0},
					{"TIFF", 0},
					{"RIF", 0},
                    { "GIF", 0 },
					{"BMP", 0},
					{"PNG", 0},
					{"JPG", 0},
					{"BPG", 0},
					{"SVG", 0}
				};

		/// <summary>
		/// Font extension whitelist, used the same way as ImagesExtensions: upper-case keys with
		/// ignored values.
		/// </summary>
		private static readonly Dictionary<string, int> FontsExtensions =
			new Dictionary<string, int>
				{
					{"TTF", 0},
					{"WOFF", 0},
					{"WOFF2", 0},
					{"FNT", 0},
					{"ABF", 0},
					{"DFONT", 0},
					{"ODTTF", 0},
					{"TTC", 0},
					{"MF", 0},
					{"OTF", 0},
					{"FON", 0},
					{"PFA", 0},
					{"SFP", 0},
					{"COMPOSITEFONT", 0},
					{"PFB", 0},
					{"VNF", 0},
					{"SFD", 0},
					{"ACFM", 0},
					{"AMFM", 0},
					{"BDF", 0},
					{"FOT", 0},
					{"GDR", 0},
					{"PFR", 0},
					{"PMT", 0},
					{"T65", 0},
					{"TFM", 0},
					{"VFB", 0},
					{"XFN", 0},
					{"PCF", 0},
					{"GF", 0},
					{"NFTR", 0},
					{"EOT", 0},
					{"PFM", 0},
					{"MXF", 0},
					{"SUIT", 0},
					{"AFM", 0},
					{"CHA", 0},
					{"ETX", 0},
					{"EUF", 0},
					{"FFIL", 0},
					{"GXF", 0},
					{"LWFN", 0},
					{"TTE", 0},
					{"TXF", 0},
					{"VLW", 0},
					{"YTF", 0},
					{"CHR", 0},
					{"PK", 0},
					{"F3F", 0},
					{"MCF", 0},
					{"XFT", 0}
				};

		/// <summary>
		/// The extension is the text after the last '.'. When there is no dot, LastIndexOf gives -1
		/// and +1 gives 0, so the whole name is tested: "a/logo.png" gives "PNG" (valid), and a
		/// bare "PNG" is also valid.
		/// </summary>
		private static bool IsValidResource(string resourceName, IDictionary<string, int> validExtensions)
		{
			return !string.IsNullOrEmpty(resourceName) && validExtensions != null && validExtensions.Count != 0 && validExtensions.ContainsKey(resourceName.Substring(resourceName.LastIndexOf(".", StringComparison.Ordinal) + 1).ToUpperInvariant());
		}

		internal static bool IsValidImage(string resourceName)
		{
			return IsValidResource(resourceName, ImagesExtensions);
		}

		internal static bool IsValidFont(string resourceName)
		{
			return IsValidResource(resourceName, FontsExtensions);
		}

		/// <summary>
		/// A disk file found by GetDllResourcePath wins; otherwise the embedded "AdHoc.{name}"
		/// stream is returned, which is null when absent. With dllResourceCheck true, disk lookup
		/// happens only for names that also exist as embedded resources. The caller owns and must
		/// dispose the returned stream.
		/// </summary>
		internal static Stream GetResourceStream(string name, bool dllResourceCheck = true)
		{
			string resourceFileName = GetDllResourcePath(name, false, dllResourceCheck);
			if (!string.IsNullOrEmpty(resourceFileName))
			{
				return File.Open(resourceFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
			}
			return Assembly.GetExecutingAssembly().GetManifestResourceStream(string.Format("AdHoc.{0}", name));
		}

		/// <summary>
		/// Maps each lowercased manifest resource name to its real casing, so names can be looked
		/// up case-insensitively and then opened with the exact name.
		/// </summary>
		private static ConcurrentDictionary<string, string> ResourcesNamesDict = new ConcurrentDictionary<string, string>();
		private static ConcurrentDictionary<string, string> ResourcesNames
		{
			get
			{
				// Filled once on first access; TryAdd keeps the first of two names that differ
				// only by case.
				if (!ResourcesNamesFilled)
				{
					var names = Assembly.GetExecutingAssembly().GetManifestResourceNames();
					for (int i = 0; i < names.Length; ++i)
					{
						ResourcesNamesDict.TryAdd(names[i].ToLower(), names[i]);
					}
					ResourcesNamesFilled = true;
				}
				return ResourcesNamesDict;
			}
		}

		/// <summary>
		/// Set only after the name map above has been filled.
		/// </summary>
		private static bool ResourcesNamesFilled = false;
		/// <summary>
		/// Directory caches for ResourcesSubDirectoryPath. Null means not searched yet, or searched
		/// without finding anything; a null value is searched again on the next call.
		/// </summary>
		private static string VisResourcesPath;
		private static string TinyMceResourcesPath;
		private static string DllResourcesPath;

		/// <summary>
		/// Depth-first search that returns the lowercased, trimmed path whose last segment is
		/// subDirectoryName and whose parent ends with "resources", for example
		/// "c:\site\resources\vis". Among nested matches, the one with the fewest directory
		/// separators wins. An error inside a child subtree is logged and that subtree skipped, but
		/// an error listing the starting directory propagates. subDirectoryName is compared against
		/// a lowercased path, so callers pass it in lower case.
		/// </summary>
		private static string FindResourcesSubDirectory(string path, string subDirectoryName)
		{
			string normalizedPath = path.TrimEnd('/', '\\').ToLower();
			if (normalizedPath.EndsWith(subDirectoryName) && normalizedPath.Length > (subDirectoryName.Length + 1) && normalizedPath.Substring(0, normalizedPath.Length - (subDirectoryName.Length + 1)).EndsWith("resources"))
			{
				return normalizedPath;
			}
			
			string resultPath = null;
			foreach (string subDirectory in Directory.GetDirectories(normalizedPath))
			{
				string resourcesSubDirectoryPath = null;
				try
				{
					resourcesSubDirectoryPath = FindResourcesSubDirectory(subDirectory, subDirectoryName);
				}
				catch (Exception ex)
				{
					Log.WriteError("Resources directory trace error.", ex);
				}
				if (!string.IsNullOrEmpty(resourcesSubDirectoryPath))
				{
					// A candidate replaces the current result only with strictly fewer separators.
					// For example, "a\resources\vis" (2) is kept over "a\b\resources\vis" (3), and
					// on a tie the first found stays.
					if (!string.IsNullOrEmpty(resultPath) && resultPath.Count(c => c == Path.DirectorySeparatorChar) <= resourcesSubDirectoryPath.Count(c => c == Path.DirectorySeparatorChar))
					{
						continue;
					}
					resultPath = resourcesSubDirectoryPath;
				}
			}
			return resultPath;
		}

		/// <summary>
		/// Searches only when the cache is still null and a current HttpContext exists; outside a
		/// request it returns whatever is cached, possibly null. The result is written through the
		/// ref parameter into the static field.
		/// </summary>
		private static string ResourcesSubDirectoryPath(string subDirectoryName, ref string staticCacheVariable)
		{
			var ctx = HttpContext.Current;
			if (staticCacheVariable == null && ctx != null && ctx.Server != null)
			{
				// look for resources in AdHocSettings.ResourcesRootFolder first, then in web root folder, then - in application base directory (e.g. GAC)
				var rootFolder = AdHocSettings.ResourcesRootFolder ?? ctx.Server.MapPath("~/") ?? AppDomain.CurrentDomain.BaseDirectory;
				staticCacheVariable = rootFolder == null ? null : FindResourcesSubDirectory(rootFolder, subDirectoryName);
			}
			return staticCacheVariable;
		}

		internal static string GetVisResourcePath()
		{
			// The subdirectory names passed here are lower case because FindResourcesSubDirectory
			// compares them against a lowercased path.
			return ResourcesSubDirectoryPath("vis", ref VisResourcesPath);
		}

		internal static string GetTinyMceResourcePath()
		{
			return ResourcesSubDirectoryPath("tinymce", ref TinyMceResourcesPath);
		}

		/// <summary>
		/// Resolves a slash-separated, URL-like name to a file under the parent of the "fromdll"
		/// directory, using the segments after the first "resources" segment (case-insensitive).
		/// Names containing the response-server or resources-provider delimiters yield null.
		/// Example: "x/Resources/img/a.png" with fromdll at "c:\site\resources\fromdll" gives
		/// "c:\site\resources\img\a.png".
		/// </summary>
		private static string GetExternalResourcePath(string resourceName)
		{
			try
			{
				if (resourceName.ToLower().Contains(AdHocSettings.ResponseServerWithDelimiter.ToLower()) || resourceName.ToLower().Contains(AdHocSettings.ResourcesProviderWithDelimiter.ToLower()))
				{
					return null;
				}

				// When no fromdll directory has been found, GetFullPath receives null and throws;
				// the catch at the end logs it and the method returns null.
				var assemblyPath = Path.GetFullPath(ResourcesSubDirectoryPath("fromdll", ref DllResourcesPath));
				if (string.IsNullOrEmpty(assemblyPath))
				{
					return null;
				}

				var rootPath = assemblyPath.Trim('/', '\\');
				// Drops the trailing "fromdll" so the root becomes the enclosing resources
				// directory.
				rootPath = rootPath.Substring(0, rootPath.Length - "fromdll".Length).Trim('/', '\\');
				var dllAbsPath = rootPath;

				var nameParts = resourceName.Split('/');
				int resourcesDirStart = 0;
				// If no segment is "resources", the index ends at nameParts.Length and no segment
				// is appended. The path then stays the root directory, so File.Exists fails and
				// the method returns null.
				while (resourcesDirStart < nameParts.Length && nameParts[resourcesDirStart].ToLower() != "resources")
				{
					++resourcesDirStart;
				}

				var resourceAbsPath = dllAbsPath;
				for	(int i = resourcesDirStart + 1; i < nameParts.Length; ++i)
				{
					var namePart = nameParts[i];
					// Empty segments (from double or trailing slashes), rooted segments, "." and
					// ".." are refused, so the combined path cannot leave the root.
					if (string.IsNullOrEmpty(namePart) || Path.IsPathRooted(namePart) || namePart == "." || namePart == "..")
					{
						return null;
					}
					resourceAbsPath = Path.Combine(resourceAbsPath, namePart);
					// if it's not the last part and it's not directory - it's invalid resource path
					if (i < nameParts.Length - 1 && !Directory.Exists(resourceAbsPath))
					{
						return null;
					}
				}

				resourceAbsPath = Path.GetFullPath(resourceAbsPath);
				// If it's a directory or it doesn't exist or doesn't start from rootPath - it's an invalid resource path
				if (resourceAbsPath.ToLower().EndsWith("resources") || !File.Exists(resourceAbsPath) || !resourceAbsPath.StartsWith(rootPath))
				{
					return null;
				}
				return resourceAbsPath;
			}
			catch (Exception ex)
			{
				Log.WriteError("Failed to find external resource path for " + resourceName + ". Request url is " + RequestToolkit.GetCurrentRawUrl(), ex);
			}
			return null;
		}

		private static ConcurrentDictionary<string, int> CaseInsensitiveResourceNamesDict = new ConcurrentDictionary<string, int>();
		private static bool CaseInsensitiveResourceNamesFilled = false;
		/// <summary>
		/// Maps a dot-separated manifest-style name to a disk file under fromdll. Each round first
		/// tries the whole remaining name as a file, then consumes leading segments until their
		/// dotted join is an existing directory and descends into it. Example:
		/// "Scripts.jQuery.jq.js" tries fromdll\Scripts.jQuery.jq.js, then finds directory Scripts
		/// and tries fromdll\Scripts\jQuery.jq.js. If no prefix forms a directory, the inner loop
		/// consumes every part and the method returns null.
		/// </summary>
		internal static string GetDllResourcePath(string resourceName, bool externalResource, bool dllResourceCheck)
		{
			// Lowercased set of manifest names, built once, so the embedded-resource check below
			// also matches names that differ only in case.
			if (!CaseInsensitiveResourceNamesFilled)
			{
				var names = Assembly.GetExecutingAssembly().GetManifestResourceNames();
				for (int i = 0; i < names.Length; ++i)
				{
					CaseInsensitiveResourceNamesDict.TryAdd(names[i].ToLower(), 0);
				}
				CaseInsensitiveResourceNamesFilled = true;
			}
			try
			{
				// With dllResourceCheck, names that are not embedded (exact name or
				// case-insensitive "adhoc." match) skip the disk lookup entirely.
				if (dllResourceCheck && Assembly.GetExecutingAssembly().GetManifestResourceInfo(string.Format("AdHoc.{0}", resourceName)) == null && !CaseInsensitiveResourceNamesDict.ContainsKey(string.Format("adhoc.{0}", resourceName.ToLower())))
				{
					return null;
				}

				var assemblyPath = Path.GetFullPath(ResourcesSubDirectoryPath("fromdll", ref DllResourcesPath));
				if (string.IsNullOrEmpty(assemblyPath))
				{
					return null;
				}
				if (externalResource)
				{
					// For external resources the lookup root moves up from "...\fromdll" to its
					// parent, which also widens the StartsWith boundary used below.
					assemblyPath = assemblyPath.Substring(0, assemblyPath.Length - "\\fromdll".Length);
				}

				var rootPath = assemblyPath;

				var nameParts = resourceName.Split('.');
				// Rooted segments are refused. Together with the case-insensitive StartsWith
				// check, this keeps every returned file inside assemblyPath.
				if (nameParts.Any(p => Path.IsPathRooted(p)))
				{
					return null;
				}

				int softIndex = 0;
				for (int hardIndex = 0; hardIndex < nameParts.Length; )
				{
					string path = string.Join(".", nameParts, hardIndex, nameParts.Length - hardIndex);
					string absolutePath = Path.GetFullPath(Path.Combine(rootPath, path));
					if (absolutePath.StartsWith(assemblyPath, StringComparison.InvariantCultureIgnoreCase) && File.Exists(absolutePath))
					{
						return absolutePath;
					}
					path = "";
					while (hardIndex < nameParts.Length)
					{
						// Consumed segments are re-joined with dots, because a directory name may
						// itself contain dots ("jQuery.ui" is tried after "jQuery" fails).
						path = path + (!string.IsNullOrEmpty(path) ? "." : "") + nameParts[hardIndex++];
						string testRootPath = Path.Combine(rootPath, path);
						if (Directory.Exists(testRootPath))
						{
							rootPath = testRootPath;
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.WriteError("Failed to find dll resource path for " + resourceName + ". Request url is " + RequestToolkit.GetCurrentRawUrl(), ex);
			}
			return null;
		}

		internal static string GetExternalResource(string resourceName)
		{
			string resource = null;
			if (!AdHocSettings.CacheResources || !StringResCache.TryGetValue(resourceName + "\u0007external", out resource))
			{
				string resourcePath = GetExternalResourcePath(resourceName);

				if (!string.IsNullOrEmpty(resourcePath))
				{
					try
					{
						resource = File.ReadAllText(resourcePath);
					}
					catch
					{
						resource = null;
					}
				}
				else
				{
					resource = null;
				}

				if (AdHocSettings.CacheResources && !string.IsNullOrEmpty(resource))
				{
					StringResCache.TryAdd(resourceName + "\u0007external", resource);
				}
			}
			return resource;
		}

		/// <summary>
		/// Returns a file's bytes only when it resolves and has a whitelisted image extension;
		/// otherwise it returns null. Successes are cached under the lowercased name, failures are
		/// not.
		/// </summary>
		internal static byte[] GetExternalImage(string imageName)
		{
			byte[] image;
			var imageNameKey = imageName.ToLowerInvariant();
			if (!AdHocSettings.CacheResources || !ExternalImagesCache.TryGetValue(imageNameKey, out image))
			{
				string resourcePath = GetExternalResourcePath(imageName);
				if (string.IsNullOrEmpty(resourcePath) || !IsValidImage(resourcePath))
				{
					return null;
				}
				try
				{
					image = File.ReadAllBytes(resourcePath);
				}
				catch
				{
					return null;
				}
				if (AdHocSettings.CacheResources)
				{ 
					ExternalImagesCache.TryAdd(imageNameKey, image);
				}
			}
			return image;
		}

		private static ConcurrentDictionary<string, byte[]> ExternalImagesCache = new ConcurrentDictionary<string, byte[]>();
		private static ConcurrentDictionary<string, byte[]> InternalResCache = new ConcurrentDictionary<string, byte[]>();
		private static ConcurrentDictionary<string, string> StringResCache = new ConcurrentDictionary<string, string>();
		
		/// <summary>
		/// Looks up "Resources.{resName}" on disk or as an embedded resource through
		/// GetResourceStream. A missing resource gives an empty array, which is not cached, so
		/// callers test Length rather than null.
		/// </summary>
		internal static byte[] GetInternalResource(string resName)
		{
			byte[] res;
			if (!AdHocSettings.CacheResources || !InternalResCache.TryGetValue(resName, out res))
			{
				using (var stream = GetResourceStream(string.Format(@"Resources.{0}", resName)))
				{
					if (stream != null)
					{
						res = new byte[stream.Length];
						stream.Read(res, 0, res.Length);
					}
					else
					{
						res = new byte[] {};
					}
				} 
				if (AdHocSettings.CacheResources && res != null && res.Length != 0)
				{
					InternalResCache.TryAdd(resName, res);
				}
			}
			return res;
		}

		/// <summary>
		/// Reads an embedded resource as text with StreamReader's default UTF-8 handling, and
		/// returns "" when the resource is absent.
		/// </summary>
		private static string PullResourceFromAssembly(string resourceName)
		{
			string res = "";
			using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
			{
				if (stream != null)
				{
					using (var reader = new StreamReader(stream))
					{
						res = reader.ReadToEnd();
					}
				}
			}
			return res;
		}
		
		private static string GetCombinedResource(string name, string type, string pathTpl, string fullTpl, Func<string, string> postProcess)
		{
			string resResult;
			var nameKey = name.ToLower();
			var cacheKey = string.Format("{0}{1}{2}{1}{3}", nameKey, '\u0007', type, AdHocSettings.CurrentCultureCode);
			if (!AdHocSettings.CacheResources || !StringResCache.TryGetValue(cacheKey, out resResult))
			{
				var fileName = GetDllResourcePath(string.Format(pathTpl, name), false, true);
				if (!string.IsNullOrEmpty(fileName))
				{
					resResult = File.ReadAllText(fileName);
				} else {
					string fullName;
					if (ResourcesNames.TryGetValue(string.Format(fullTpl, nameKey), out fullName) && null != fullName)
					{
						resResult = PullResourceFromAssembly(fullName);
					}
					else
						resResult = "";
				}
					
					// postProcess runs only on non-empty text and before caching, so the cached
					// value already includes its output. Empty results are not cached.
					if (!string.IsNullOrEmpty(resResult))
					{
						if (null != postProcess)
							resResult = postProcess(resResult);
						if (AdHocSettings.CacheResources)
						{
							StringResCache.TryAdd(cacheKey, resResult);
						}
					}
			}
			return resResult;
		}

		/// <summary>
		/// Concatenates results with no separator. Names are not trimmed, so "a, b" looks up " b".
		/// </summary>
		private static string GetAllCss(string controlNames)
		{
			string result = "";
			foreach (var c in controlNames.Split(','))
			{
					result += GetCss(c);
			}
			return result;
		}

		internal static string GetCss(string name)
		{
			return GetCombinedResource(name, "css", @"Resources.Styles.{0}.css", @"adhoc.resources.styles.{0}.css", null);
		}

		internal static string GetAllJs(string controlNames)
		{
			string result = "";
			foreach (var c in controlNames.Split(','))
			{
					result += GetJs(c);
			}
			return result;
		}

		/// <summary>
		/// Every script gets a trailing CRLF. The script whose name equals "AdHocQuery" exactly
		/// (case-sensitive) also gets the jsResources block, which is culture-dependent; the
		/// culture in the cache key keeps that correct.
		/// </summary>
		internal static string GetJs(string name)
		{
			return GetCombinedResource(name, "js", @"Scripts.{0}.js", @"adhoc.scripts.{0}.js", delegate(string res) {
				StringBuilder resultBuf = new StringBuilder(res);
				resultBuf.Append("\r\n");
				if (name == JsToAttachJsResources)
				{
					resultBuf.Append(GetJsResources());
					resultBuf.Append("\r\n");
				}
				return resultBuf.ToString();
			});
		}

		internal const string JsToAttachJsResources = "AdHocQuery";
		
		/// <summary>
		/// Only keys starting with "js" are emitted, without that prefix: "jsSave" becomes
		/// "jsResources.Save = '...';". The value comes from the current-culture set and falls back
		/// to the en-us entry. Single quotes are escaped so the JavaScript string literal stays
		/// closed.
		/// </summary>
		private static void RegisterJsResourceOnClient(string k, ResourceSet set, DictionaryEntry entry, StringBuilder jsResources)
		{
			if (!k.StartsWith("js"))
				return;
			var keyName = k.Substring(2, k.Length - 2);
			var res = (set.GetString(k) ?? (string)entry.Value).Replace("'", "\\'");
			jsResources.AppendFormat("jsResources.{0} = '{1}';\n", keyName, res);
		}

		/// <summary>
		/// Builds the script that defines the jsResources object. The en-us resource set supplies
		/// the key list and the current-culture set supplies the values. The text is cached in
		/// ApplicationCache per culture code only when an HttpContext exists.
		/// </summary>
		private static string GetJsResources()
		{
			const string jsResourceKeyPrefix = "JsResources";
			string webCacheKey = jsResourceKeyPrefix + '\u0007' + AdHocSettings.CurrentCultureCode;
			var ctx = HttpContext.Current;
			string strResult = ctx != null ? ApplicationCache.Get(webCacheKey, ctx) as string : null; 
			if (null == strResult)
			{
				StringBuilder result = new StringBuilder();
				result.Append("var jsResources = {};\n");
				var set = ManagedResources.Instance.ResourceSet ?? ManagedResources.Instance.ResourceManager.GetResourceSet(AdHocSettings.Culture, true, true);
				// Because en-us drives iteration, a key present only in another culture's set is
				// never emitted.
				foreach (DictionaryEntry o in ManagedResources.Instance.ResourceManager.GetResourceSet(new CultureInfo("en-us"), true, true))
				{
					var k = (string)o.Key;
					RegisterJsResourceOnClient(k, set, o, result);
					// Each synonym is emitted with the same entry's value, but only if the synonym
					// itself also starts with "js".
					foreach (var kSyn in ManagedResources.GetResourceClientKeySynonims(k))
					{
						RegisterJsResourceOnClient(kSyn, set, o, result);
					}
				}
				// Backslashes are doubled so a backslash setting survives inside the single-quoted
				// JavaScript literal.
				var cc = (AdHocSettings.CategoryCharacter.ToString() ?? "").Replace("\\", "\\\\");
				result.AppendFormat("jsResources.{0} = '{1}';\n", "categoryCharacter", cc);
				var lc = (AdHocSettings.LiteralComma.ToString() ?? "").Replace("\\", "\\\\");
				result.AppendFormat("jsResources.{0} = '{1}';\n", "literalComma", lc);
				if (null != ctx)
				{
					ApplicationCache.Put(webCacheKey, result.ToString(), ctx);
				}
				return result.ToString();
			}
			return strResult;
		}

		/// <summary>
		/// Returns the given script, a newline, an assignment of the JSON client resources to
		/// IzLocal.Resources[culture], the current language, and a DOM-ready call to
		/// IzLocal.LocalizePage. The serialized JSON is cached per culture in ApplicationCache when
		/// an HttpContext is present. MaxJsonLength is raised so large resource sets serialize
		/// without hitting the serializer's default limit.
		/// </summary>
		internal static string AttachLocalizationResources(string script)
		{
			string serialized = null;
			string webCacheKey = "ClientResourcesSerialized" + '\u0007' + AdHocSettings.CurrentCultureCode;
			var ctx = HttpContext.Current;
			if (null != ctx)
			{
				serialized = ApplicationCache.Get(webCacheKey, ctx) as string;
			}
			if (string.IsNullOrEmpty(serialized))
			{
				var js = new JavaScriptSerializer {MaxJsonLength = int.MaxValue - 3};
				serialized = js.Serialize(ManagedResources.Instance.GetAllClientResources());
				if (null != ctx)
				{
					ApplicationCache.Put(webCacheKey, serialized, ctx);
				}
			}
			return string.Format(@"{3}{4}IzLocal.Resources[""{1}""] = {0}; IzLocal.CurrentLanguage = ""{1}""; jq$(function() {{ {2} }});", serialized, AdHocSettings.Culture, "IzLocal.LocalizePage();", script, Environment.NewLine);
		}

		private static string GetHtml(string name)
		{
			return GetCombinedResource(name, "html", @"Resources.Html.{0}.htm", @"adhoc.resources.html.{0}.htm", null);
		}

		/// <summary>
		/// Serves arbitrary files for "extres" from the parent resources directory, and these files
		/// need not be embedded. On failure it returns an empty array, puts the error text in
		/// contentType and caches nothing. The content type comes from the lowercased extension,
		/// for example "scripts.app.js" maps to application/x-javascript. Textual types get
		/// ###RS### substitution before caching.
		/// </summary>
		internal static byte[] GetGenericResource(string resourceName, out string contentType)
		{
			Tuple<byte[], string> result;
			var resourceNameKey = resourceName.ToLower();
			if (!AdHocSettings.CacheResources || !GenericResourceCache.TryGetValue(resourceNameKey, out result))
			{
				// get file path from Resources directory
				var resourceFilePath = GetDllResourcePath(resourceName, true, false);
				if (string.IsNullOrEmpty(resourceFilePath))
				{
					Log.WriteError("Failed to find file for resource " + resourceName + ". Request url is " + RequestToolkit.GetCurrentRawUrl(), null);
					contentType = "Failed to find file for resource " + resourceName;
					return new byte[] { };
				}

				// read file data
				byte[] fileBytes;
				try
				{
					fileBytes = File.ReadAllBytes(resourceFilePath);
				}
				catch (Exception ex)
				{
					Log.WriteError("Failed to read file for resource " + resourceName + ". Request url is " + RequestToolkit.GetCurrentRawUrl(), ex);
					contentType = "Failed to read file for resource " + resourceName + ": " + ex.Message;
					return new byte[] { };
				}

				// define content type for file
				var lastDotIndex = resourceNameKey.LastIndexOf('.');
				// Substring from the last dot keeps the dot, matching the ".ext" keys of
				// ContentTypes; a name without a dot fails here.
				if (lastDotIndex < 0 || !ContentTypes.TryGetValue(resourceNameKey.Substring(lastDotIndex), out contentType))
				{
					Log.WriteError("Failed to detect content type for resource " + resourceName + ". Request url is " + RequestToolkit.GetCurrentRawUrl(), null);
					contentType = "Failed to detect content type for resource " + resourceName;
					return new byte[] { };
				}

				if (TextualContentTypes.Contains(contentType))
				{
					fileBytes = Encoding.UTF8.GetBytes(SubstituteResourcesProviderUrl(Encoding.UTF8.GetString(fileBytes)));
				}
				
				// save to cache
				result = new Tuple<byte[], string>(fileBytes, contentType);
				if (AdHocSettings.CacheResources)
				{
					GenericResourceCache.TryAdd(resourceNameKey, result);
				}
			}
			contentType = result.Item2;
			return result.Item1;
		}

		/// <summary>
		/// Returns false only when none of css, html, js/js_nocache, image, font or extres is
		/// present. Otherwise the request is fully handled and true is returned, including when
		/// EnsureUrlAuidValidity rejects it. Parameters are checked in that order and the first
		/// present one wins.
		/// </summary>
		internal static bool ProcessResourcesRequest(HttpRequest request, HttpResponse response)
		{
			var shouldCache = true;

			var cssKey = request.Params["css"];
			if (!string.IsNullOrEmpty(cssKey))
			{
				if (!RequestToolkit.EnsureUrlAuidValidity(request, response))
				{
					return true;
				}
				var cssRes = GetAllCss(cssKey);
				// Empty content becomes an empty buffer, which WriteDataSetCacheFlagsEnd answers
				// with 404.
				var cssBuffer = string.IsNullOrEmpty(cssRes) ? new byte[] { } : Encoding.UTF8.GetBytes(SubstituteResourcesProviderUrl(cssRes));
				if (cssBuffer.Length == 0)
				{
					shouldCache = false;
				}
				else
				{
					response.ContentType = "text/css";
				}
				WriteDataSetCacheFlagsEnd(response, request, cssBuffer, shouldCache, string.Format(CompressedKeyTemplate, "css", cssKey));
				return true;
			}

			var htmlKey = request.Params["html"];
			if (!string.IsNullOrEmpty(htmlKey))
			{
				if (!RequestToolkit.EnsureUrlAuidValidity(request, response))
				{
					return true;
				}
				var htmlRes = GetHtml(htmlKey);
				var htmlBuffer = string.IsNullOrEmpty(htmlRes) ? new byte[] { } : Encoding.UTF8.GetBytes(SubstituteResourcesProviderUrl(htmlRes));
				if (htmlBuffer.Length == 0)
				{
					shouldCache = false;
				}
				else
				{
					response.ContentType = "text/html";
				}
				WriteDataSetCacheFlagsEnd(response, request, htmlBuffer, shouldCache, string.Format(CompressedKeyTemplate, "html", htmlKey));
				return true;
			}

			// A non-empty js_nocache takes precedence over js. The js parameter is tested only for
			// null, so an empty "js=" still enters this branch.
			var jsKeyOne = request.Params["js"];
			var jsKeyTwo = request.Params["js_nocache"];
			string jsKey = jsKeyOne;
			string jsKeySpecialHandler = jsKeyTwo;
			if (!string.IsNullOrEmpty(jsKeySpecialHandler))
			{
				jsKey = jsKeySpecialHandler;
			}
			if (null != jsKey)
			{
				if (!RequestToolkit.EnsureUrlAuidValidity(request, response))
				{
					return true;
				}
				// Contains is a substring test, so any list that includes AdHocQuery loses
				// long-lived caching, because its output depends on culture.
				if (jsKey.Contains(JsToAttachJsResources))
				{
					shouldCache = false;
				}
				var jsRes = GetAllJs(jsKey);
				string cacheString = jsKey.Contains(JsToAttachJsResources) ? "\a" + AdHocSettings.CurrentCultureCode : "";
				if (jsKey.ToLower().Contains("izendalocalization"))
				{
					jsRes = AttachLocalizationResources(jsRes);
					cacheString += "\a" + AdHocSettings.CurrentCultureCode;
				}
				if (jsKey.ToLower().Contains("report-parts"))
				{
					// report-parts bundles are prefixed with the jQuery bundle and a global
					// holding this handler's URL without its query string.
					var jqBuffer = GetAllJs("jQuery.jq");
					jsRes = string.Format("{0} \r\n var resposeServerUrl = '{1}'; \r\n {2}", jqBuffer, request.Url.GetLeftPart(UriPartial.Path), jsRes);
					cacheString += "\a" + request.Url.GetLeftPart(UriPartial.Path);
				}
				// A langpack request marks itself special, which turns long-lived caching off.
				// When a date-picker language is set, the script text is replaced entirely by the
				// datepicker and timepicker locale files for that language.
				if (jsKey.ToLower().Contains("langpack"))
				{
					jsKeySpecialHandler = jsKey;
					var dp = AdHocSettings.DatePickerLanguage;
					if (!string.IsNullOrEmpty(dp))
					{
						jsRes = GetAllJs("DatePicker.i18n.jquery.ui.datepicker-" + dp + ",DatePicker.i18n.jquery-ui-timepicker-" + dp);
						cacheString += "\a" + dp;
					}
				}
				var jsBuffer = string.IsNullOrEmpty(jsRes) ? new byte[] { } : Encoding.UTF8.GetBytes(SubstituteResourcesProviderUrl(jsRes));
				if (jsBuffer.Length == 0)
				{
					shouldCache = false;
				}
				else
				{
					// The extension of the whole key is compared case-sensitively, so only an
					// upper-case ".HTC" or ".CSS" ending, for example "a,b.HTC", changes the
					// content type.
					var fileName = Path.GetExtension(jsKey);
					response.ContentType = "application/x-javascript";
					if (fileName == ".HTC")
						response.ContentType = "text/x-component";
					else if (fileName == ".CSS")
						response.ContentType = "text/css";
				}
				if (!string.IsNullOrEmpty(jsKeySpecialHandler))
				{
					shouldCache = false;
				}
				// Both raw parameters go into the key, so js and js_nocache requests for the same
				// names keep separate compressed entries.
				WriteDataSetCacheFlagsEnd(response, request, jsBuffer, shouldCache, string.Format(CompressedKeyTemplate, "js", jsKeyOne + '\u0007' + jsKeyTwo + cacheString));
				return true;
			}

			var imgKey = request.Params["image"];
			if (!string.IsNullOrEmpty(imgKey))
			{
				if (!RequestToolkit.EnsureUrlAuidValidity(request, response))
				{
					return true;
				}
				// Only whitelisted extensions are loaded. "./" is collapsed to "." so path-like
				// fragments match dotted resource names. Content type is set only for lower-case
				// .gif, .jpg, .png and .svg; other extensions leave the response's default.
				var imgBuffer = IsValidImage(imgKey) ? GetInternalResource(imgKey.Replace("./", ".")) : new byte[] { };
				if (imgBuffer.Length == 0)
				{
					shouldCache = false;
				}
				else if (Path.GetExtension(imgKey) == ".gif")
					response.ContentType = "image/gif";
				else if (Path.GetExtension(imgKey) == ".jpg")
					response.ContentType = "image/jpg";
				else if (Path.GetExtension(imgKey) == ".png")
					response.ContentType = "image/png";
				else if (Path.GetExtension(imgKey) == ".svg")
					response.ContentType = "image/svg+xml";
				WriteDataSetCacheFlagsEnd(response, request, imgBuffer, shouldCache, string.Format(CompressedKeyTemplate, "image", imgKey));
				return true;
			}

			var fontKey = request.Params["font"];
			if (!string.IsNullOrEmpty(fontKey))
			{
				if (!RequestToolkit.EnsureUrlAuidValidity(request, response))
				{
					return true;
				}
				// Fonts default to font/opentype, and the extension is then matched
				// case-insensitively. ".woff2" does not end with "woff", so the woff and woff2
				// branches never overlap.
				var fontBuffer = IsValidFont(fontKey) ? GetInternalResource(fontKey.Replace("./", ".")) : new byte[] { };
				if (fontBuffer.Length == 0)
				{
					shouldCache = false;
				}
				else
				{
					response.ContentType = "font/opentype";
					if (Path.GetExtension(fontKey).EndsWith("eot", StringComparison.InvariantCultureIgnoreCase))
					{
						response.ContentType = "font/embedded-opentype";
					}
					else if (Path.GetExtension(fontKey).EndsWith("woff", StringComparison.InvariantCultureIgnoreCase))
					{
						response.ContentType = "font/woff";
					}
					else if (Path.GetExtension(fontKey).EndsWith("woff2", StringComparison.InvariantCultureIgnoreCase))
					{
						response.ContentType = "font/woff2";
					}
					else if (Path.GetExtension(fontKey).EndsWith("ttf", StringComparison.InvariantCultureIgnoreCase))
					{
						response.ContentType = "font/truetype";
					}
					else if (Path.GetExtension(fontKey).ToLower().EndsWith("svg", StringComparison.InvariantCultureIgnoreCase))
					{
						response.ContentType = "font/svg";
					}
				}
				WriteDataSetCacheFlagsEnd(response, request, fontBuffer, shouldCache, string.Format(CompressedKeyTemplate, "font", fontKey));
				return true;
			}

			var genResKey = request.Params["extres"];
			if (!string.IsNullOrEmpty(genResKey))
			{
				// Slashes become dots so the name fits the dot-segment lookup in
				// GetDllResourcePath.
				var resourceName = genResKey.Replace('/', '.');
				if (!RequestToolkit.EnsureUrlAuidValidity(request, response))
				{
					return true;
				}
				string contentType;
				var resourceBytes = GetGenericResource(resourceName, out contentType);
				if (resourceBytes.Length == 0)
				{
					shouldCache = false;
				}
				else
				{
					// For .js, .css, .html and .htm names (case-insensitive) the ###RS### token is
					// substituted here as well.
					if (resourceName.ToLowerInvariant().EndsWith(".js") || resourceName.ToLowerInvariant().EndsWith(".css") || resourceName.ToLowerInvariant().EndsWith(".html") || resourceName.ToLowerInvariant().EndsWith(".htm"))
					{
						resourceBytes = Encoding.UTF8.GetBytes(SubstituteResourcesProviderUrl(Encoding.UTF8.GetString(resourceBytes)));
					}
					response.ContentType = contentType;
				}
				WriteDataSetCacheFlagsEnd(response, request, resourceBytes, shouldCache, string.Format(CompressedKeyTemplate, "extres", genResKey));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns gzip bytes and adds the Content-Encoding header, or returns the original buffer
		/// without the header when compression yields nothing. When caching is on, the compressed
		/// bytes are stored under compressedCacheKey and reused for later requests with the same
		/// key.
		/// </summary>
		private static byte[] ApplyCompression(string compressedCacheKey, byte[] buffer, HttpResponse response)
		{
			byte[] compressed = null;
			if (AdHocSettings.CacheResources)
			{
				CompressedResCache.TryGetValue(compressedCacheKey, out compressed);
			}	
			if (null == compressed)
			{
				using (var ms = new MemoryStream())
				{
					// The GZipStream must be disposed before ms.ToArray so the final block and
					// gzip trailer are flushed into ms; otherwise the output would be truncated.
					using (var zip = new GZipStream(ms, CompressionMode.Compress))
					{
						zip.Write(buffer, 0, buffer.Length);
					}
					compressed = ms.ToArray();
				}
				if (compressed.Length != 0 && AdHocSettings.CacheResources)
				{
					CompressedResCache.TryAdd(compressedCacheKey, compressed);
				}
			}
			if (null == compressed || compressed.Length == 0)
			{
				return buffer;
			}
			response.AppendHeader("Content-Encoding", "gzip");
			return compressed;
		}

		private static readonly string CompressedKeyTemplate = "{0}\u0007{1}";

		private static ConcurrentDictionary<string, byte[]> CompressedResCache = new ConcurrentDictionary<string, byte[]>();

		/// <summary>
		/// An empty or null buffer is answered with 404. Otherwise the response is marked cacheable
		/// by server and client. With setCached and forced unique URLs it gets a 30-day expiry and
		/// no ETag; else an ETag from the hash of the uncompressed bytes, and a matching
		/// If-None-Match returns 304 with no body. The body is then optionally gzipped and written,
		/// and the request is completed.
		/// </summary>
		private static void WriteDataSetCacheFlagsEnd(HttpResponse response, HttpRequest request, byte[] buffer, bool setCached, string compressedCacheKey)
		{
			if (buffer == null || buffer.Length == 0)
			{
				response.StatusCode = 404;
				HttpContext.Current.ApplicationInstance.CompleteRequest();
				return;
			}
			response.Cache.SetCacheability(HttpCacheability.ServerAndPrivate);
			if (setCached && AdHocSettings.ForceResourceRequestsUniqueUrls)
			{
				response.Cache.SetExpires(DateTime.Now.AddDays(30));
			}
			else
			{
				var hash = HashingToolkit.GetLiteralHash(buffer);
				var noneMatchHeader = request.Headers["If-None-Match"];
				// The header is compared by exact string, so it matches only when it equals the
				// hash exactly; a header listing several ETags does not match.
				if (!string.IsNullOrEmpty(noneMatchHeader) && noneMatchHeader == hash)
				{
					response.StatusCode = 304;
					response.StatusDescription = "Not Modified";
					response.Cache.SetCacheability(HttpCacheability.NoCache);
                    response.ClearContent();                    
                    HttpContext.Current.ApplicationInstance.CompleteRequest();
					return;
				}
				response.Cache.SetETag(hash);
			}
			try
			{
				if (AdHocSettings.CompressStaticResources && RequestToolkit.GzipContentCompressionAllowed())
				{
					buffer = ApplyCompression(compressedCacheKey, buffer, response);
				}
				response.BinaryWrite(buffer);
			}
			catch (HttpException)
			{
				// If writing binary throws HttpException, the buffer is sent as Base64 text
				// instead. Twice the byte count is ample because Base64 needs 4 chars per 3 bytes:
				// 3 bytes give 4 chars in a 6-char array.
				var buf = new char[2 * buffer.Length];
				var actualSz = Convert.ToBase64CharArray(buffer, 0, buffer.Length, buf, 0);
				response.Write(buf, 0, actualSz);
			}
			HttpContext.Current.ApplicationInstance.CompleteRequest();
		}

		/// <summary>
		/// Replaces every "###RS###" token with the resources-provider URL. A null argument throws,
		/// which is why callers test for empty first.
		/// </summary>
		internal static string SubstituteResourcesProviderUrl(string res)
		{
			return res.Replace("###RS###", AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter);
		}

		/// <summary>
		/// Resolves image bytes for a src reference, trying in order: a ResponseServer entry by
		/// "fid=", an internal resource by "image=", an external file, a loopback download, src
		/// itself, fixedSrc, and finally ResourceLoader. It returns null when every step fails.
		/// fixedSrc is src made absolute against the current request's directory, and imgExt is the
		/// extension without a leading dot, defaulting to "png".
		/// </summary>
		internal static byte[] GetImageResourceByReference(WebClientWithCookie client, string src, out string fixedSrc, out string imgExt)
		{
			var ctx = HttpContext.Current;
			var req = ctx != null ? ctx.Request : null;
			Log.WriteToLog(LogArea.All, LogCommand.AddStringValue, "src", src);
			var srcKey = src.ToLowerInvariant();
			if (!srcKey.StartsWith("http:") && !srcKey.StartsWith("https:"))
			{
				if (null != ctx && null != req && null != req.Url)
				{
					// fallback #1
					var absUri = req.Url.AbsoluteUri;
					Log.WriteToLog(LogArea.All, LogCommand.AddStringValue, "absUri", absUri);
					var lastSlash = absUri.LastIndexOf("/", StringComparison.Ordinal);
					string baseurl = absUri.Substring(0, lastSlash);
					fixedSrc = baseurl + @"/" + src;
				}
				else
				{
					fixedSrc = string.Copy(src);
				}
			}
			else
			{
				fixedSrc = string.Copy(src);
			}
			imgExt = "";
			byte[] imageData = null;
			// try to get image from the place where it's visualized 
			var fidPos = srcKey.IndexOf("fid=", StringComparison.Ordinal);
			if (fidPos >= 0)
			{
				try
				{
					var cacheName = src.Substring(fidPos + 4);
					int pos = -1;
					string fname = "";
					var rspInfo = ResponseServer.Get(cacheName);
					var rspO = rspInfo.OutputFileName;
					if (!string.IsNullOrEmpty(rspO))
					{
						pos = rspO.LastIndexOf(".", StringComparison.Ordinal);
						fname = rspO;
					}
					var rspI = rspInfo.InputFileName;
					if (pos == -1 && !string.IsNullOrEmpty(rspI))
					{
						pos = rspI.LastIndexOf(".", StringComparison.Ordinal);
						fname = rspI;
					}
					if (pos >= 0 && !string.IsNullOrEmpty(fname))
						imgExt = fname.Substring(pos + 1);
					imageData = rspInfo.Content;
				}
				catch (Exception ex)
				{
					Log.WriteError("Failed to get image by fid", ex);
					imageData = null;
				}
			}
			// try to get image from our internal resources
			if (null == imageData)
			{
				var imgPos = srcKey.IndexOf("image=", StringComparison.Ordinal);
				if (imgPos >= 0)
				{
					try
					{
						// Everything after "image=" is treated as the resource name, including any
						// later query parameters.
						var imageName = src.Substring(imgPos + 6);
						var imageBytes = GetInternalResource(imageName);
						if (null != imageBytes && 0 != imageBytes.Length)
						{
							imageData = imageBytes;
						}
						imgExt = Path.GetExtension(imageName);
					}
					catch (Exception ex)
					{
						Log.WriteError("Failed to get image by imageName", ex);
						imageData = null;
					}
				}
			}
			// try to get image from resource file
			if (!srcKey.StartsWith("http:") && !srcKey.StartsWith("https:"))
			{
				if (null == imageData)
				{
					imageData = GetExternalImage(src);
				}
				if (null == imageData && null != ctx && null != req && null != req.Url)
				{
					var cutSrc = string.Copy(src).TrimStart('/');
					// fallback #2
					var baseUrl = req.Url.ToString();
					Log.WriteToLog(LogArea.All, LogCommand.AddStringValue, "baseurl", baseUrl);
					var schemeEndPos = baseUrl.IndexOf("://", StringComparison.Ordinal) + 3;
					var scheme = baseUrl.Substring(0, schemeEndPos);
					var rest = baseUrl.Substring(schemeEndPos);
					var portIdx = rest.IndexOf(":", StringComparison.Ordinal);
					if (portIdx < 0)
						portIdx = int.MaxValue;
					var slashIdx = rest.IndexOf("/", StringComparison.Ordinal);
					if (slashIdx < 0)
						slashIdx = int.MaxValue;
					// The earlier of ':' and '/' marks where the host ends; int.MaxValue stands
					// for not found, and when neither exists no loopback URL is built.
					if (slashIdx < portIdx)
						portIdx = slashIdx;
					if (portIdx < int.MaxValue)
					{
						var appRootAndScript = rest.Substring(portIdx);
						var i = appRootAndScript.LastIndexOf("/", StringComparison.Ordinal);
						appRootAndScript = appRootAndScript.Substring(0, i + 1);
						var localDownloadUrl = scheme + "127.0.0.1" + appRootAndScript + cutSrc;
						try
						{
							Log.WriteToLog(LogArea.All, LogCommand.AddStringValue, "localDownloadUrl", localDownloadUrl);
							imageData = client.DownloadData(localDownloadUrl);
						}
						catch (Exception ex)
						{
							Log.WriteError("Failed to get image by localDownloadUrl", ex);
							imageData = null;
						}
					}
				}
			}
			// this is very long running part, so, this should be the last resort
			if (null == imageData && IsNetworkAddress(src))
			{
				try
				{
					imageData = client.DownloadData(src);
				}
				catch (Exception ex)
				{
					Log.WriteError("Failed to get image by src", ex);
					imageData = null;
				}
			}
			if (null == imageData && IsNetworkAddress(fixedSrc))
			{
				// fallback #3
				try
				{
					Log.WriteToLog(LogArea.All, LogCommand.AddStringValue, "fixedSrc", fixedSrc);
					imageData = client.DownloadData(fixedSrc);
				}
				catch (Exception ex)
				{
					Log.WriteError("Failed to get image by fixedSrc", ex);
					imageData = null;
				}
			}
			// ResourceLoader returns Base64 text, which is decoded to bytes. A second attempt
			// prefixes relative src with the request's scheme and authority, adding a '/' when
			// missing.
			if (null == imageData)
			{
				// last ditch effort - try to load the resource through the resource loader
				var loader = new ResourceLoader();
				var result = loader.Load(src, true);
				if (result != null)
				{
					imageData = Convert.FromBase64String(result);
				}
				if (null == imageData && null != req && !srcKey.StartsWith("http://") && !srcKey.StartsWith("https://"))
				{
					result =
						loader.Load(string.Format("{0}://{1}{2}", req.Url.Scheme, req.Url.Authority, (src.StartsWith("/") ? "" : "/") + src), true);
					if (result != null)
					{
						imageData = Convert.FromBase64String(result);
					}
				}
			}
			if (string.IsNullOrEmpty(imgExt) && !fixedSrc.ToLower().Contains("fid="))
			{
				// try to get extension from filename
				var dotPos = fixedSrc.LastIndexOf(".", StringComparison.Ordinal);
				if (dotPos >= 0)
				{
					imgExt = fixedSrc.Substring(dotPos + 1);
				}
			}
			if (string.IsNullOrEmpty(imgExt))
			{
				// default to png when no extension could be detected
				imgExt = "png";
			}
			// Path.GetExtension results such as ".png" arrive with a dot, which is stripped so
			// imgExt is always bare.
			if (imgExt.StartsWith("."))
			{
				imgExt = imgExt.Substring(1);
			}
			return imageData;
		}

		/// <summary>
		/// True for absolute http-style URIs; relative paths, file URIs and UNC paths give false.
		/// </summary>
		private static bool IsNetworkAddress(string address)
		{
			Uri uri;
			return Uri.TryCreate(address, UriKind.Absolute, out uri) && !uri.IsFile && !uri.IsUnc;
		}

		/// <summary>
		/// Keys are lower case with a leading dot because lookups use the lowercased name.
		/// Extensions not listed here make extres requests fail content-type detection.
		/// </summary>
		private static Dictionary<string, string> ContentTypes = new Dictionary<string, string> { { ".gif", "image/gif" }, { ".jpg", "image/jpg" }, { ".png", "image/png" }, { ".css", "text/css" }, { ".js", "application/x-javascript" }, { ".map", "application/json" }, { ".htm", "text/html" }, { ".html", "text/html" }, { ".eot", "font/embedded-opentype" }, { ".woff", "font/woff" }, { ".woff2", "font/woff2" }, { ".ttf", "font/truetype" } };

		/// <summary>
		/// Content types whose bytes are decoded as UTF-8 and get ###RS### substitution before
		/// caching.
		/// </summary>
		private static readonly HashSet<string> TextualContentTypes = new HashSet<string> { "text/css", "application/x-javascript", "text/html" };

		/// <summary>
		/// Keyed by lowercased resource name; holds the bytes together with their content type so
		/// cache hits restore both.
		/// </summary>
		private static readonly ConcurrentDictionary<string, Tuple<byte[], string>> GenericResourceCache = new ConcurrentDictionary<string, Tuple<byte[], string>>();
	}
}
