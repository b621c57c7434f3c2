/*
 * Registers script includes on a page, each after its listed dependencies: AdHocReport registers
 * AdHoc, then AdHocWebservices, then itself.
 */
using System.Collections.Generic;
using System.Web.UI;

namespace Teltera.AdHoc.Web
{
	public static class ScriptFactory
	{
		/// <summary>
		/// Names missing from this map have no dependencies.
		/// </summary>
		private static readonly Dictionary<string, string[]> ScriptDepends;

		static ScriptFactory()
		{
			ScriptDepends = new Dictionary<string, string[]>
			                	{
			                		{"AdHocWebservices", new[] {"AdHoc"}},
									{"AdHocReportRenderer", new[] {"AdHocWebservices"}},
									{"AdHocReport", new[] {"AdHocWebservices"}},
			                	};
		}

		private static string GetUrlByName(string name)
		{
			return string.Format("{0}js={1}", AdHocSettings.ResponseServerWithDelimiter, name);
		}

		public static void RegisterClientScript(Page page, string scriptName)
		{
			// A script that is already registered is skipped along with its dependencies, so a
			// shared dependency is registered only once.
			if (!page.ClientScript.IsClientScriptIncludeRegistered(scriptName))
			{
				if (ScriptDepends.ContainsKey(scriptName))
				{
					foreach (string dep in ScriptDepends[scriptName])
					{
						RegisterClientScript(page, dep);
					}
				}
				// Registering after the loop puts each script after all its dependencies.
				page.ClientScript.RegisterClientScriptInclude(scriptName, GetUrlByName(scriptName));
			}
		}
	}
}
