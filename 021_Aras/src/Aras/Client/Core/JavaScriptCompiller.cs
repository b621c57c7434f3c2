/*
 * Builds JavaScript bundles by running Node.js tools through cmd.exe in the application's nodejs
 * folder, and skips a rebuild when its inputs have not changed. The static
 * updateOrCompileAllBundles loads the map from bundle name to entry file out of
 * Modules/jsBundleList.json into shared state, then runs updateOrCompile.js. The constructor
 * resolves a bundle name against that map, so the map must be loaded first or the name and source
 * path come out empty. Compile asks IsNeedCompile, which compares dependency timestamps with the
 * record in jsBundles/data.json, runs rollup when needed and saves the new dependency list and
 * hash back. Error text printed by the tools is appended to jsBundles/compile.log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Web;
using Newtonsoft.Json;

namespace Aras.Client.Core
{
    internal class JavaScriptCompiller
    {
        /// <summary>
        /// Physical root of the web application; every file and folder path here is built by
        /// appending a relative path to it.
        /// </summary>
        private static string basePath = HttpRuntime.AppDomainAppPath;

        private const string outputFolderPath = "jsBundles/";
        private static string bundleListConfigFolderName = "Modules";
        /// <summary>
        /// JSON object mapping each bundle name to its entry file path relative to the Modules
        /// folder.
        /// </summary>
        private static string bundleListConfig = bundleListConfigFolderName + "/jsBundleList.json";

        /// <summary>
        /// Persisted list of JSModule records, one per built bundle, holding the dependency list
        /// and hash that IsNeedCompile compares against.
        /// </summary>
        private const string configUri = "jsBundles/data.json";
        /// <summary>
        /// Guards reads and rewrites of data.json across all instances; lockForWorkWithLog likewise
        /// serializes appends to compile.log.
        /// </summary>
        private static object lockForWorkWithDataFile = new object();
        private static object lockForWorkWithLog = new object();

        private const string logFileUri = "jsBundles/compile.log";

        private const string nodeJsPortableUri = "nodejs";

        /// <summary>
        /// Build record stored in data.json; the DataContract and DataMember marks let Json.NET
        /// write and read these internal properties.
        /// </summary>
        [DataContract]
        private struct JSModule
        {
            [DataMember]
            internal string name { get; set; }

            [DataMember]
            internal string srcPath { get; set; }

            [DataMember]
            internal string moduleHash { get; set; }

            [DataMember]
            internal List<string> listOfDependencies { get; set; }
        }

        /// <summary>
        /// Records last read from data.json; each ReadData that finds content replaces them, and
        /// SaveData edits them and writes them back.
        /// </summary>
        private List<JSModule> collectionOfModules = new List<JSModule>();

        /// <summary>
        /// One lock object per bundle name, so builds of the same bundle run one at a time; this
        /// dictionary is locked on itself while read or extended.
        /// </summary>
        private static Dictionary<string, object> locksForCompiling = new Dictionary<string, object>();
        /// <summary>
        /// Map from bundle name to entry path. It is empty until updateOrCompileAllBundles replaces
        /// it wholesale, and the static lookups below read it.
        /// </summary>
        private static Dictionary<string, string> bundles = new Dictionary<string, string>();

        /// <summary>
        /// Bundle this instance builds; the constructor fills its name and srcPath, and
        /// IsNeedCompile swaps in the stored record around those two values.
        /// </summary>
        private JSModule currentCompileModule = default(JSModule);

        /// <summary>
        /// Registers a lock for this bundle before any Compile, so Compile always finds a key to
        /// look up. An unknown module name yields an empty name and path, and the empty name still
        /// gets a lock entry.
        /// </summary>
        internal JavaScriptCompiller(string moduleName)
        {
            var srcPath = JavaScriptCompiller.getBundleInput(moduleName);

            currentCompileModule.srcPath = srcPath;
            currentCompileModule.name = JavaScriptCompiller.getBundleModuleName(moduleName);

            lock (locksForCompiling)
            {
                if (!locksForCompiling.ContainsKey(currentCompileModule.name))
                {
                    locksForCompiling.Add(currentCompileModule.name, new object());
                }
            }
        }

        /// <summary>
        /// Prefixes the stored entry with the Modules folder: an entry stored as app/index.js gives
        /// Modules/app/index.js. An unknown name gives an empty string.
        /// </summary>
        public static string getBundleInput(string moduleName)
        {
            if (!bundles.ContainsKey(moduleName))
            {
                return string.Empty;
            }
            return bundleListConfigFolderName + "/" + bundles[moduleName];
        }

        /// <summary>
        /// Searches the keys with default string equality, so the lookup is case-sensitive; a found
        /// name comes back unchanged and an unknown one as an empty string.
        /// </summary>
        public static string getBundleModuleName(string moduleName)
        {
            var bundleNames = new List<string>(bundles.Keys);
            var index = bundleNames.IndexOf(moduleName);
            if (index >= 0)
            {
                return bundleNames[index];
            }
            return string.Empty;
        }

        /// <summary>
        /// Compares a request path with each bundle's jsBundles/&lt;name&gt;.js output path after
        /// upper-casing both. Both jsbundles/Main.JS and jsBundles/main.js become
        /// JSBUNDLES/MAIN.JS, so bundle main is returned.
        /// </summary>
        public static string getModuleNameByFileOutputPath(string filePath)
        {
            filePath = filePath.ToUpperInvariant();
            var bundleNames = new List<string>(bundles.Keys);
            foreach (var bundleName in bundleNames)
            {
                var outputPath = outputFolderPath + bundleName + ".js";
                if (filePath == outputPath.ToUpperInvariant())
                {
                    return bundleName;
                }
            }
            return string.Empty;
        }

        private static string GetFileContent(string path)
        {
            string result = string.Empty;
            if (File.Exists(path))
            {
                using (StreamReader reader = new StreamReader(path))
                {
                    result += reader.ReadToEnd();
                }

                return result;
            }

            return string.Empty;
        }

        /// <summary>
        /// Uses the file's last write time, in whole seconds since the Unix epoch in UTC, instead
        /// of its content; a missing file gives an empty string.
        /// </summary>
        private static string CaclulateFileHash(string path)
        {
            if (File.Exists(path))
            {
                var timeModificationInSeconds = (int)File.GetLastWriteTimeUtc(path).Subtract(new DateTime(1970, 1, 1)).TotalSeconds;

                return timeModificationInSeconds.ToString(CultureInfo.CurrentCulture);
            }
            return string.Empty;
        }

        /// <summary>
        /// Concatenates every dependency's timestamp in list order, so files modified at 1500000000
        /// and 1500000100 give 15000000001500000100. A null list gives an empty string.
        /// </summary>
        private static string CaclulateModuleHash(JSModule module)
        {
            string result = string.Empty;
            if (module.listOfDependencies != null)
            {
                foreach (var dependec in module.listOfDependencies)
                {
                    result += CaclulateFileHash(dependec);
                }
            }
            return result;
        }

        internal static void updateOrCompileAllBundles()
        {
            var data = GetFileContent(basePath + bundleListConfig);
            if (!string.IsNullOrEmpty(data))
            {
                // Only a non-empty list file replaces the map; a missing or empty file keeps the
                // previous one.
                bundles = JsonConvert.DeserializeObject<Dictionary<string, string>>(data);
            }

            // Without the nodejs folder no tool can run, but the map above has already been
            // loaded.
            if (!Directory.Exists(basePath + nodeJsPortableUri))
            {
                return;
            }

            string args = @"/c node updateOrCompile.js";
            ProcessStartInfo processStartInfo = new ProcessStartInfo
            {
                FileName = "cmd.exe",
                WorkingDirectory = basePath + nodeJsPortableUri,
                Arguments = args,
                WindowStyle = ProcessWindowStyle.Hidden
            };

            string stdError;

            using (Process process = new Process())
            {
                process.StartInfo = processStartInfo;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardError = true;
                process.Start();
                // Only stderr is redirected, and it is read to the end before WaitForExit so the
                // child cannot stall on a full pipe. Any output is logged, not thrown.
                stdError = process.StandardError.ReadToEnd();
                process.WaitForExit();

                if (!string.IsNullOrEmpty(stdError))
                {
                    WriteLog(stdError);
                }
            }
        }

        /// <summary>
        /// Writes a local timestamp line followed by the message, creating jsBundles first if it is
        /// absent; the lock keeps concurrent entries from interleaving.
        /// </summary>
        private static void WriteLog(string data)
        {
            lock (lockForWorkWithLog)
            {
                var cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
                var newLogData = DateTime.Now.ToString(cultureInfo);
                newLogData += Environment.NewLine;
                newLogData += data;
                newLogData += Environment.NewLine;

                if (!Directory.Exists(basePath + outputFolderPath))
                {
                    Directory.CreateDirectory(basePath + outputFolderPath);
                }

                File.AppendAllText(basePath + logFileUri, newLogData);
            }
        }

        /// <summary>
        /// Runs under this bundle's own lock, so two requests for the same bundle build one after
        /// the other, and the second checks against whatever the first saved.
        /// </summary>
        internal void Compile()
        {
            object lockForSpecifyBundle;
            lock (locksForCompiling)
            {
                lockForSpecifyBundle = locksForCompiling[currentCompileModule.name];
            }
            lock (lockForSpecifyBundle)
            {
                // Returns early when the output is up to date, the bundle name is unknown or the
                // nodejs folder is missing. IsNeedCompile runs first and reloads
                // currentCompileModule from data.json.
                if (!IsNeedCompile() || string.IsNullOrEmpty(getBundleModuleName(currentCompileModule.name)) || !Directory.Exists(basePath + nodeJsPortableUri))
                {
                    return;
                }

                // Paths start with ../ because the process runs inside the nodejs folder under the
                // application root. Bundle main with entry app/index.js gives rollup -c --file
                // ../Modules/app/index.js --file-output ../jsBundles/main.js --name main --silent.
                var args = @"/c ";
                args += @"rollup -c --file ../" + getBundleInput(currentCompileModule.name) + string.Empty;
                args += @" --file-output ../"+ outputFolderPath + getBundleModuleName(currentCompileModule.name) + ".js";
                args += @" --name " + getBundleModuleName(currentCompileModule.name);
                args += " --silent";

                ProcessStartInfo processStartInfo = new ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    WorkingDirectory = basePath + nodeJsPortableUri,
                    Arguments = args,
                    WindowStyle = ProcessWindowStyle.Hidden
                };

                string stdOutput;
                string stdError;
                string outPutBundleFilePath;

                using (Process process = new Process())
                {
                    process.StartInfo = processStartInfo;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    process.Start();
                    // Stderr is read in the background while stdout is read, so neither pipe can
                    // fill and stall the child.
                    var stdErrorTask = process.StandardError.ReadToEndAsync();
                    stdOutput = process.StandardOutput.ReadToEnd();
                    stdError = stdErrorTask.Result;
                    process.WaitForExit();

                    // Any stderr text counts as failure: it is logged and nothing is saved, so the
                    // next call tries again.
                    if (!string.IsNullOrEmpty(stdError))
                    {
                        WriteLog(stdError);
                        return;
                    }

                    // Stdout is read as lines: the first is the path of the written bundle, and
                    // every later non-blank line is a dependency path.
                    string[] outputLineRows = stdOutput.Split('\n');
                    currentCompileModule.listOfDependencies = new List<string>();
                    for (int i = 1; i < outputLineRows.Length; i++)
                    {
                        var path = outputLineRows[i];
                        if (!string.IsNullOrWhiteSpace(path))
                        {
                            currentCompileModule.listOfDependencies.Add(path);
                        }
                    }
                    outPutBundleFilePath = outputLineRows[0];
                    // The last listed dependency becomes srcPath, which SaveData uses to replace
                    // the bundle's earlier record.
                    currentCompileModule.srcPath = currentCompileModule.listOfDependencies[currentCompileModule.listOfDependencies.Count - 1];
                }

                // The record is saved only when the bundle file named on the first output line
                // exists.
                if (File.Exists(outPutBundleFilePath))
                {
                    SaveData();
                }
            }
        }

        /// <summary>
        /// A missing or empty data.json leaves the current list as it is.
        /// </summary>
        private void ReadData()
        {
            lock (lockForWorkWithDataFile)
            {
                string data = GetFileContent(basePath + configUri);

                if (!string.IsNullOrEmpty(data))
                {
                    this.collectionOfModules = JsonConvert.DeserializeObject<List<JSModule>>(data);
                }
            }
        }

        /// <summary>
        /// Reloads the file first so records saved by other instances are kept. It then drops
        /// earlier records with the same srcPath, recomputes the hash from current timestamps and
        /// rewrites the whole list.
        /// </summary>
        private void SaveData()
        {
            ReadData();
            lock (lockForWorkWithDataFile)
            {
                this.collectionOfModules.RemoveAll(module => module.srcPath == this.currentCompileModule.srcPath);
                this.currentCompileModule.moduleHash = JavaScriptCompiller.CaclulateModuleHash(this.currentCompileModule);
                this.collectionOfModules.Add(this.currentCompileModule);

                var jsonString = JsonConvert.SerializeObject(this.collectionOfModules);

                File.WriteAllText(basePath + configUri, jsonString);
            }
        }

        /// <summary>
        /// Returns true when a build is needed: there is no stored hash, the stored hash differs
        /// from the current timestamps, or jsBundles/&lt;name&gt;.js is missing. For example, a
        /// stored 1700000000 against a dependency now modified at 1700000050 gives true.
        /// </summary>
        internal bool IsNeedCompile()
        {
            ReadData();
            var moduleName = currentCompileModule.name;
            var modulePath = currentCompileModule.srcPath;

            // Find returns a default record when no entry has this name, with a null hash, so a
            // never-built bundle always needs compiling. Name and srcPath are restored because the
            // found record replaces them.
            this.currentCompileModule = this.collectionOfModules.Find(id => id.name == moduleName);
            this.currentCompileModule.name = moduleName;
            this.currentCompileModule.srcPath = modulePath;

            var syncFieldIdFromConfigFile = this.currentCompileModule.moduleHash;
            var syncFieldIdFromFile = JavaScriptCompiller.CaclulateModuleHash(this.currentCompileModule);
            var fileHashExist = File.Exists(basePath + outputFolderPath + this.currentCompileModule.name + ".js");
            bool result = string.IsNullOrEmpty(syncFieldIdFromConfigFile) || syncFieldIdFromConfigFile != syncFieldIdFromFile || !fileHashExist;
            return result;
        }

        /// <summary>
        /// Relative path of the built bundle; an unknown bundle gets an empty name from
        /// getBundleModuleName.
        /// </summary>
        internal string outputPath
        {
            get
            {
                return outputFolderPath + JavaScriptCompiller.getBundleModuleName(this.currentCompileModule.name) + ".js";
            }
        }
    }
}
