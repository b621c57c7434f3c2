/*
 * Builds the HTML script block a page emits at startup. Callers register required script names and
 * named startup snippets, and the collector keeps them until rendering. RenderStartupScript loads
 * the ScriptLoadUtility.js text, then appends the loader block from RenderScriptDownloads, the
 * registered snippets and finally an EBC_Init call built from AdHocSettings values.
 * RenderScriptDownloads expands each required name through ScriptFactory's dependency lists and
 * lets ScriptSorter decide the download order.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.IO;
using System.Text;
using System.Reflection;
using Teltera.AdHoc;
using Teltera.AdHoc.Toolkits;

namespace Teltera.Web.UI
{
    /// <summary>
    /// Rendering never clears the registrations, so rendering twice yields the same content plus
    /// anything registered in between.
    /// </summary>
    internal class ScriptCollector
    {
        /// <summary>
        /// Keyed by snippet name. Hashtable enumeration follows no insertion order, so snippets may
        /// render in any order.
        /// </summary>
        private Hashtable startupScripts = new Hashtable();
        /// <summary>
        /// May hold duplicate names; RenderScriptDownloads collapses them with its addedScripts
        /// check.
        /// </summary>
        private List<string> requiredScripts = new List<string>();


        public void RegisterScript(string scriptName)
        {
            this.requiredScripts.Add(scriptName);
        }

        public void RegisterStartupScript(string name, string script)
        {
            // The first registration under a name wins; a later script with the same name is
            // silently dropped.
            if (!startupScripts.Contains(name))
            {
                startupScripts.Add(name, new StartupScript(name, script));
            }
        }

        
        public string RenderStartupScript()
        {
            byte[] buffer;

            // A non-empty path means the file is read from disk; otherwise the copy embedded in
            // this assembly is used.
            var scriptLoadUtilityFile = StaticResourceToolkit.GetDllResourcePath("Scripts.ScriptLoadUtility.js", true);

            if (!string.IsNullOrEmpty(scriptLoadUtilityFile))
            {
                buffer = File.ReadAllBytes(scriptLoadUtilityFile);
            }
            else
            {
                using (Stream stream = this.GetType().Assembly.GetManifestResourceStream("AdHoc.Scripts.ScriptLoadUtility.js"))
                {
                    buffer = new byte[stream.Length];
                    stream.Read(buffer, 0, buffer.Length);
                }
            }

            // The bytes are decoded as UTF-8 whichever source they came from.
            string initial = System.Text.Encoding.UTF8.GetString(buffer);
            // The third argument is written unquoted, so it arrives in JavaScript as a number; the
            // other three are quoted strings.
            string scriptDeclarations =
                    string.Format(@"<script type='text/javascript' language='javascript'>EBC_Init('{0}', '{1}', {2}, '{3}');</script>",
                    AdHocSettings.ResponseServerWithDelimiter,
                    Database.Driver.QuantityOfCallsInvalidate,
                    AdHocSettings.SqlCommandTimeout,
                     AdHocSettings.ResourcesProviderWithDelimiter);

            // The utility text comes first, then the download block, then the snippets, and the
            // EBC_Init call comes last.
            string adhocInitialScriptContent = string.Format("<script type='text/javascript' language='javascript'>\n{0}\n</script>{1}{2}{3}",
                initial,
                RenderScriptDownloads(),
                RenderRegisteredStartupScripts(),
                scriptDeclarations);

            return adhocInitialScriptContent;
        }

        protected string RenderRegisteredStartupScripts()
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
            foreach (StartupScript script in startupScripts.Values)
            {
                stringBuilder.Append("\n" + script.Script);
            }
            return stringBuilder.ToString();
        }

        protected string RenderScriptDownloads()
        {
            ScriptSorter scriptSorter = new ScriptSorter();
            StringCollection addedScripts = new StringCollection();
            // The stack gives a depth-first walk, but order does not matter here because
            // ScriptSorter sets it later.
            Stack scriptsToProcess = new Stack();

            foreach (string script in this.requiredScripts)
            {
                scriptsToProcess.Push(script);
            }

            string responseServer = AdHocSettings.ResourcesProviderWithDelimiter;

            /* create the set of required scripts.  Order is not important at this point */
            while (scriptsToProcess.Count != 0)
            {
                string currentScriptName = (string)scriptsToProcess.Pop();

                /* get the current script's requirements */
                if (!addedScripts.Contains(currentScriptName))
                {
                    // Marking a name before pushing its dependencies stops cycles: if A requires B
                    // and B requires A, popping A pushes B, and popping B finds A already added,
                    // so the loop ends.
                    addedScripts.Add(currentScriptName);

                    /* get the current script's requirements and add to the stack */
                    string[] requiredScripts = ScriptFactory.GetRequiredScripts(currentScriptName);

                    if (requiredScripts != null)
                    {
                        foreach (string requiredScript in requiredScripts)
                        {
                            // A name can still be pushed twice when two scripts need it before it
                            // is popped; the outer Contains check then discards the second pop.
                            if (!addedScripts.Contains(requiredScript))
                            {
                                scriptsToProcess.Push(requiredScript);
                            }
                        }
                    }

                    // The URL is the resource provider prefix followed by "js=" and the name, so
                    // "Grid" becomes prefix + "js=Grid". The dependency array passes through
                    // unchanged, even when it is null.
                    scriptSorter.RegisterScript(responseServer + "js=" + currentScriptName, currentScriptName, requiredScripts);
                }
            }

            StringBuilder stringBuilder = new StringBuilder();
            TextWriter textWriter = new StringWriter(stringBuilder);

            // A ScriptLoader is created only when no scriptLoader exists on the page yet, so
            // repeated blocks share one loader.
            textWriter.WriteLine("<script type='text/javascript' type=\"text/javascript\">");
            textWriter.WriteLine("if (typeof scriptLoader == 'undefined')");
            textWriter.WriteLine("\tscriptLoader = new ScriptLoader()");

            /* now that we have all scripts, get the downloadable script order and write them to the response */

            ScriptSorter.ScriptDownloadItem[] downloadOrder = scriptSorter.GetDownloadOrder();
            // Each URL is queued in the order ScriptSorter returns, and all downloads start only
            // after the whole list is queued.
            foreach (ScriptSorter.ScriptDownloadItem scriptDownloadItem in downloadOrder)
            {
                textWriter.WriteLine("scriptLoader.AddScript(\"{0}\");", scriptDownloadItem.Url);
            }
            textWriter.WriteLine("scriptLoader.DownloadAllScripts();");
            textWriter.WriteLine("</script>");

            return stringBuilder.ToString();
        }

        #region nested StartupScript class

        /// <summary>
        /// Pairs a snippet with its registration name; only Script is read during rendering.
        /// </summary>
        private class StartupScript
        {
            private string scriptName;
            private string script;

            public string Script 
            {
                get { return this.script; }
                set { this.script = value; }
            }
            public string ScriptName 
            { 
                get { return this.scriptName; } 
            }

            public StartupScript(string scriptName, string script)
            {
                this.scriptName = scriptName;
                this.script = script;
            }
        }

        #endregion
    }
}
