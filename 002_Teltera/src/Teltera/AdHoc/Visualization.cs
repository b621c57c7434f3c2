/*
 * Turns a visualization's HTML into a cached, script-free form plus the scripts and JSON values it
 * referenced. GetProcessedTemplate parses HtmlData with HtmlAgilityPack and strips every script
 * element. It resolves src scripts first from the shared VisualizationsStorage.AuxScripts and then
 * from this object's AuxScripts, collects variable/json scripts into values keyed by accesskey,
 * and wraps inline code in an error-reporting try/catch. The resulting HTML is cached per base
 * URL, with style paths rewritten when a base URL is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc {
	internal class Visualization {
		internal string HtmlData;
		internal string DocUrl;
		internal string ImgUrl;
		internal string GifUrl;
		internal Dictionary<string, string> AuxScripts;
        internal Dictionary<string, string> JsonValues;
		private bool auxScriptsProcessed = false;
		private List<Pair<string, string>> processedAuxScripts = new List<Pair<string, string>>();
		private Dictionary<string, string> processedJsonValues = new Dictionary<string, string>();
		private Dictionary<string, string> processedHtmlData = new Dictionary<string, string>();
		internal Tuple<string, List<Pair<string, string>>, Dictionary<string, string>> GetProcessedTemplate(string customBaseUrl) {
			// Dictionary keys cannot be null, so a one-character sentinel key stands for the
			// no-base-URL case.
			var customBaseUrlKey = '\u0007'.ToString();
			if (customBaseUrl != null) {
				customBaseUrlKey = customBaseUrl;
			}
			// Caches are instance fields guarded by a lock, and shared instances come from
			// VisualizationsStorage.
			lock (processedHtmlData) {
			if (!processedHtmlData.ContainsKey(customBaseUrlKey)) {
				var doc = new HtmlAgilityPack.HtmlDocument();
				doc.LoadHtml(HtmlData);
				var nodesToDelete = new List<HtmlAgilityPack.HtmlNode>();
				var nodes = doc.DocumentNode.SelectNodes(".//script");
				if (nodes != null) {
					foreach (var script in nodes) {
						nodesToDelete.Add(script);
					}
					foreach (var script in nodesToDelete) {
						script.ParentNode.RemoveChild(script);
						// Scripts and JSON values are gathered only on the first call; later calls
						// with a different base URL still strip the script tags but reuse the
						// lists already built.
						if (!auxScriptsProcessed) {
							if (script.Attributes.Contains("src")) {
								// The path is lower-cased, so lookups in both script maps match
								// only lower-case keys.
								var jsPath = script.Attributes["src"].Value.ToLower();
								string auxScriptContent;
								if (!script.Attributes.Contains("type") || script.Attributes["type"].Value != "variable/json") {
									if (VisualizationsStorage.AuxScripts.TryGetValue(jsPath, out auxScriptContent)) {
										processedAuxScripts.Add(new Pair<string, string>(jsPath, auxScriptContent));
									} else if (AuxScripts.TryGetValue(jsPath, out auxScriptContent)) {
										processedAuxScripts.Add(new Pair<string, string>(jsPath, auxScriptContent));
									}
								} else {
									// Entries are keyed by the accesskey attribute; a JSON script
									// without accesskey, or whose path is missing from JsonValues,
									// is dropped.
									if (script.Attributes.Contains("accesskey") && JsonValues.TryGetValue(jsPath, out auxScriptContent)) {
										processedJsonValues.Add(script.Attributes["accesskey"].Value, auxScriptContent);
									}
								}
							} else if (!string.IsNullOrEmpty(script.InnerText)) {
								var jsContent = script.InnerText;
								jsContent = StringToolkit.RemoveIndentation(jsContent);
								// Wraps inline code in a try/catch that reports errors through
								// teltera.visualization.handleError with the VIS_ID placeholder.
								jsContent = StringToolkit.ReplaceWithIndentation(@"
var VIS_EMBEDDED_DATA;
try {
	%VIS_EMBEDDED%
}
catch (e) {
	teltera.visualization.handleError('VIS_ID', e);
}", "%VIS_EMBEDDED%", jsContent);
								// A null first element marks inline code, as opposed to the
								// lower-cased src path of an external script; scripts with neither
								// src nor text are dropped.
								processedAuxScripts.Add(new Pair<string, string>(null, jsContent));
							}
						}
					}
					nodesToDelete.Clear();
				}
				// Style elements stay in the document; only their contents are rewritten so
				// relative paths resolve against customBaseUrl.
				if (customBaseUrl != null) {
					nodes = doc.DocumentNode.SelectNodes(".//style");
					if (nodes != null) {
						foreach (var style in nodes) {
							nodesToDelete.Add(style);
						}
						foreach (var style in nodesToDelete) {
							style.InnerHtml = HtmlToolkit.ReplaceRelativePaths(style.InnerHtml, customBaseUrl);
						}
					}
				}
				processedHtmlData.Add(customBaseUrlKey, doc.DocumentNode.OuterHtml);
			}
			auxScriptsProcessed = true;
			// Each call returns new lists, Pair objects and a new dictionary, so callers can
			// change them without touching the cached ones.
			return new Tuple<string, List<Pair<string, string>>, Dictionary<string, string>>(
				processedHtmlData[customBaseUrlKey],
				processedAuxScripts.Select(p => new Pair<string, string>(p.First, p.Second)).ToList(),
				processedJsonValues.ToDictionary(kvp => kvp.Key, kvp => kvp.Value));
			}
		}   
	}
}
