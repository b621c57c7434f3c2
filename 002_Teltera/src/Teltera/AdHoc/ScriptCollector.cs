/*
 * Collects the scripts a page needs and turns them into HTML script markup. RegisterScript queues
 * named scripts from ScriptFactory, and RegisterStartupScript queues inline content once per name.
 * RenderScripts then emits four things in order: the loader JavaScript, read from a resource file
 * path or else from the assembly's manifest resource; a download block ordered by ScriptSorter;
 * the startup contents; and an EBC_Init call. Both lists are read only at render time, so
 * registrations must come before RenderScripts.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;

namespace Teltera.AdHoc
{
	class ScriptCollector
	{
		/// <summary>
		/// Embedded scripts, unique by name and rendered in registration order.
		/// </summary>
		private List<Script> startupScripts = new List<Script>();
		/// <summary>
		/// May hold the same script more than once; RenderScriptDownloads visits each only once.
		/// </summary>
		private List<Script> requiredScripts = new List<Script>();

		internal void RegisterScript(string scriptName)
		{
			requiredScripts.Add(ScriptFactory.GetScriptByName(scriptName));
		}

		internal void RegisterStartupScript(string name, string content)
		{
			// No dublicates are allowed
			if (startupScripts.Any(s => s.Name.Equals(name)))
			{
				// The first registration wins, and later content under the same name is dropped;
				// Equals here is an ordinal, case-sensitive comparison.
				return;
			}

			Script scriptItem = new Script(name, ScriptType.Embedded, content);
			startupScripts.Add(scriptItem);
		}

		internal string RenderScripts()
		{
			byte[] buffer;
			string path = Toolkits.StaticResourceToolkit.GetDllResourcePath("Scripts.ScriptLoadUtility.js", false, true);

			if (!string.IsNullOrEmpty(path))
			{
				buffer = System.IO.File.ReadAllBytes(path);
			}
			else
			{
				using (Stream stream = GetType().Assembly.GetManifestResourceStream("AdHoc.Scripts.ScriptLoadUtility.js"))
				{
					// The scripts are not embedded in this build: the page then renders without the
					// loader.
					buffer = new byte[stream == null ? 0 : stream.Length];
					if (stream != null)
						stream.Read(buffer, 0, buffer.Length);
				}
			}

			string scriptLoaderJs = Encoding.UTF8.GetString(buffer);

			// The loader comes first so that ScriptLoader exists before the download block
			// constructs it; the startup content and the EBC_Init call come after it.
			return string.Format("<script type='text/javascript' language='javascript'>\n{0}\n</script>{1}{2}{3}",
				scriptLoaderJs,
				RenderScriptDownloads(),
				RenderRegisteredStartupScripts(),
                RenderEBCInitScript());
		}

		private string RenderScriptDownloads()
		{
			ScriptSorter sorter = new ScriptSorter();
			List<Script> sortedScripts = new List<Script>();
			// Depth-first walk that adds the transitive Requirements of every registered script,
			// so dependencies are downloaded even if nobody registered them.
			Stack stack = new Stack(requiredScripts);

			string urlBase = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter;

			// performing traversal over script dependency graph.
			while (stack.Count != 0)
			{
				Script script = (Script)stack.Pop();

				// A script can be pushed again before it is popped, so it is skipped here after
				// its first visit.
				if (sortedScripts.Contains(script))
				{
					continue;
				}

				sortedScripts.Add(script);
				var requirements = script.Requirements;
				
					if (requirements != null)
					{
						foreach (Script req in requirements)
						{
							if (!sortedScripts.Contains(req))
							{
								stack.Push(req);
							}
						}
					}

					string scriptNameToLowerInvariant = script.Name.ToLowerInvariant();
					// AdHocQuery, matched exactly, and any name containing either lowercase
					// marker, matched case-insensitively, get js_nocache; all others get js.
					string type = script.Name == "AdHocQuery" || scriptNameToLowerInvariant.Contains("izendalocalization") || scriptNameToLowerInvariant.Contains("langpack") ? "js_nocache" : "js";

					// The URL is base + type + "=" + name; for example base "B", type "js" and
					// name "Foo" give "Bjs=Foo". Requirement names go with it so the sorter can
					// place dependencies first.
					sorter.RegisterScript(string.Format("{0}{2}={1}", urlBase,
						script.Name,
						type
					), script.Name, requirements == null ? null : requirements.Select(x=>x.Name).ToArray());
			}
 
			StringBuilder sb = new StringBuilder();
			TextWriter tw = new StringWriter(sb);

			tw.WriteLine("<script type='text/javascript'>");
			// Reuses a loader already created by an earlier block on the same page.
			tw.WriteLine("if (typeof scriptLoader == 'undefined')");
			tw.WriteLine("\tscriptLoader = new ScriptLoader()");

			foreach (ScriptSorter.ScriptDownloadItem script in sorter.GetDownloadOrder())
			{
				tw.WriteLine("scriptLoader.AddScript(\"{0}\");", script.Url);
			}

			tw.WriteLine("scriptLoader.DownloadAllScripts();");
			tw.WriteLine("</script>");

			return sb.ToString();
		}

		private string RenderRegisteredStartupScripts()
		{
			StringBuilder sb = new StringBuilder();
			foreach (Script s in startupScripts)
			{
				// Content is appended raw, so each startup script must carry its own script tags.
				sb.Append("\n" + s.Content);
			}

			return sb.ToString();
		}
        private string RenderEBCInitScript()
        {
            // The command count and timeout are written unquoted as JavaScript numbers; the two
            // URLs are quoted strings.
            return string.Format("<script type='text/javascript' language='javascript'>EBC_Init('{0}', '{1}', {2}, '{3}');</script>",
                                 AdHocSettings.ResponseServerWithDelimiter, 
                                 Database.Driver.QuantityOfCallsInvalidate,
                                 AdHocSettings.SqlCommandTimeout,
                                 AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter);
        }
	}
}
