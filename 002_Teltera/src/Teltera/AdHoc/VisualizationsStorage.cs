/*
 * Loads the visualization catalog from a folder on disk into static dictionaries and serves
 * lookups from them under a reader-writer lock. The folder holds _styles and _scripts for shared
 * files, plus one subfolder per category with one subfolder per chart; a chart is listed only if
 * it has view.html and preview.png. Each lookup calls Initialize first, and charts are keyed as
 * lower-case "category#chart".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using HtmlAgilityPack;

using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc {
	internal static class VisualizationsStorage {
		private static string[] categories;
		private static Dictionary<string, string[]> visCatalog;
		private static Dictionary<string, Visualization> visualizations;
		internal static Dictionary<string, string> AuxStyles;
		internal static Dictionary<string, string> AuxScripts;
		private static ReaderWriterLockSlim initLocker = new ReaderWriterLockSlim();

		private static EntityLocker ReadLock {
			get {
				return new EntityLocker(false, initLocker);
			}
		}
		private static EntityLocker WriteLock {
			get {
				return new EntityLocker(true, initLocker);
			}
		}
		/// <summary>
		/// Returns early once loaded, unless License.DeveloperBuild is set, which reloads on every
		/// call. It also returns early when there is neither an HTTP server context nor a
		/// configured folder to read from.
		/// </summary>
		private static void Initialize() {
			using (ReadLock) {
				if (visualizations != null && !License.DeveloperBuild
					|| (HttpContext.Current == null || HttpContext.Current.Server == null) && string.IsNullOrEmpty(AdHocSettings.VisualizationsFolder)) {
					return;
				}
			}
			using (WriteLock) {
				// These are replaced before any check, so a license without VisionAllowed or a
				// missing folder leaves empty catalogs, not earlier ones.
				AuxScripts = new Dictionary<string, string>();
				visualizations = new Dictionary<string, Visualization>();
				visCatalog = new Dictionary<string, string[]>();
				categories = new string[] { };
                if (!License.Current.VisionAllowed) {
                    return;
                }
				try {
					var categoriesList = new List<string>();
					// A configured VisualizationsFolder takes precedence; otherwise the path comes
					// from StaticResourceToolkit.
					var visPath = string.IsNullOrEmpty(AdHocSettings.VisualizationsFolder) ? StaticResourceToolkit.GetVisResourcePath() : AdHocSettings.VisualizationsFolder;
					if (!Directory.Exists(visPath)) {
						return;
					}
					var stylesPath = Path.Combine(visPath, "_styles");
					if (Directory.Exists(stylesPath)) {
						CollectFiles(AuxStyles = new Dictionary<string, string>(), stylesPath, "*.css");
					}
					var scriptsPath = Path.Combine(visPath, "_scripts");
					if (Directory.Exists(scriptsPath)) {
						CollectFiles(AuxScripts = new Dictionary<string, string>(), scriptsPath, "*.js");
					}
					foreach (var category in Directory.GetDirectories(visPath)) {
						// Uses the last path segment as the name; e.g. a chart folder Bar/Stacked
						// gives category Bar and chart Stacked.
						var categoryName = category.Substring(category.LastIndexOf(Path.DirectorySeparatorChar) + 1);
						var chartsInCategoryList = new List<string>();
						foreach (var chart in Directory.GetDirectories(category)) {
							var chartName = chart.Substring(chart.LastIndexOf(Path.DirectorySeparatorChar) + 1);
							var pathToResourcesProvider = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter;
							var visualization = new Visualization();
							// Read errors are swallowed, so a broken chart ends up with unset
							// fields and is skipped by the check below.
							try {
								if (File.Exists(Path.Combine(chart, "view.html"))) {
									using (var streamReader = new StreamReader(Path.Combine(chart, "view.html"))) {
										visualization.HtmlData = StaticResourceToolkit.SubstituteResourcesProviderUrl(streamReader.ReadToEnd());
									}
								}
								if (File.Exists(Path.Combine(chart, "preview.png"))) {
									visualization.ImgUrl = pathToResourcesProvider + "extres=Vis." + categoryName + "." + chartName + ".preview.png";
								}
								if (File.Exists(Path.Combine(chart, "preview.gif"))) {
									visualization.GifUrl = pathToResourcesProvider + "extres=Vis." + categoryName + "." + chartName + ".preview.gif";
								}
								if (File.Exists(Path.Combine(chart, "doc.html"))) {
									visualization.DocUrl = pathToResourcesProvider + "extres=Vis." + categoryName + "." + chartName + ".doc.html";
								}
							} catch { }
							// Requires both HTML and a PNG preview; the key check keeps only the
							// first of two folders whose names differ just in case.
							if (!string.IsNullOrEmpty(visualization.HtmlData) && !string.IsNullOrEmpty(visualization.ImgUrl) && !visualizations.ContainsKey(categoryName.ToLower() + "#" + chartName.ToLower())) {
								try {
									CollectFiles(visualization.AuxScripts = new Dictionary<string, string>(), chart, "*.js");
                                    CollectFiles(visualization.JsonValues = new Dictionary<string, string>(), chart, "*.json");
                                } catch {}
								chartsInCategoryList.Add(chartName);
								visualizations.Add(categoryName.ToLower() + "#" + chartName.ToLower(), visualization);
							}
						}
						// A category with no valid charts is left out of both the catalog and the
						// category list.
						if (chartsInCategoryList.Count > 0 && !visCatalog.ContainsKey(categoryName.ToLower())) {
							visCatalog.Add(categoryName.ToLower(), chartsInCategoryList.ToArray());
							categoriesList.Add(categoryName);
						}
					}
					// Moves a category named Uncategorized, matched without regard to case, to the
					// front; the others keep directory order.
					var uncategorizedCategory = categoriesList.Find(x => string.Compare(x, "Uncategorized", StringComparison.OrdinalIgnoreCase) == 0);
					if (uncategorizedCategory != null) {
						categoriesList.Remove(uncategorizedCategory);
						categoriesList.Insert(0, uncategorizedCategory);
					}
					categories = categoriesList.ToArray();
				} catch { }
			}
		}
		/// <summary>
		/// Returns a copy, so callers cannot alter the cached array.
		/// </summary>
		internal static string[] GetCategories() {
			Initialize();
			using (ReadLock) {
				if (categories == null) {
					return new string[] { };
				}
				var result = new string[categories.Length];
				Array.Copy(categories, result, categories.Length);
				return result;
			}
		}
		internal static string[] GetCharts(string category) {
			Initialize();
			using (ReadLock) {
				// category must not be null; matching ignores case because both sides are
				// lower-cased.
				var lowerCategory = category.ToLower();
				if (visCatalog != null && visCatalog.ContainsKey(lowerCategory)) {
					var result = new string[visCatalog[lowerCategory].Length];
					Array.Copy(visCatalog[lowerCategory], result, visCatalog[lowerCategory].Length);
					return result;
				}
				return new string[] { };
			}
		}
		internal static Visualization GetVisualization(string category, string chart) {
			return GetVisualization(category + "#" + chart);
		}
		internal static Visualization GetVisualization(string visKey) {
			Initialize();
			using (ReadLock) {
				// Returns the shared cached Visualization itself, not a copy, so its
				// processed-template cache is shared by all callers.
				if (visualizations != null && !string.IsNullOrEmpty(visKey) && visualizations.ContainsKey(visKey.ToLower())) {
					return visualizations[visKey.ToLower()];
				}
			}
			return null;
		}
		/// <summary>
		/// Returns false for an unreadable file or for empty content after URL substitution; jsData
		/// is null only when an exception was caught.
		/// </summary>
		internal static bool TryGetFileContent(string file, out string jsData) {
			try {
				using (var streamReader = new StreamReader(file)) {
					jsData = StaticResourceToolkit.SubstituteResourcesProviderUrl(streamReader.ReadToEnd());
				}
				return !string.IsNullOrEmpty(jsData);
			} catch {
				jsData = null;
				return false;
			}
		}
		/// <summary>
		/// Keys are lower-cased file names without their folder, which matches how Visualization
		/// looks scripts up by lower-cased src; empty or unreadable files are skipped.
		/// </summary>
		internal static void CollectFiles(Dictionary<string, string> values, string chart, string pattern) {
			foreach (var filepath in Directory.GetFiles(chart, pattern)) {
				string fileData;
				if (TryGetFileContent(filepath, out fileData)) {
					switch (Path.GetFileName(filepath)) {
						case null:
							break;
						default:
							values.Add(Path.GetFileName(filepath).ToLower(), fileData);
							break;
					}
				}
			}
		}
	}
}
