/*
 * Converts one vault file by building a command line from configuration and task user data,
 * calling a native conversion routine through P/Invoke, and gathering the output files it wrote.
 * Convert resolves the input path and requested output types, then
 * CallNativeConverterAndGetListOfResultFiles chooses output markers, builds the arguments, and
 * runs the native call with the write end of an inheritable pipe while a separate thread runs a
 * PipeReader over the read end. The result is either the existing files found at the marked output
 * paths or a thrown exception carrying log contents. outputTypes, outputMarkers and userData are
 * instance state shared across these steps, and outputMarkers must be set before getOutputPath can
 * append extensions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using Aras.ConversionFramework.Converter.Hoops.Configuration;
using Aras.ConversionFramework.Converter.Hoops.Inspector;
using Aras.Net;
using Aras.ConversionFramework;
using Microsoft.Win32.SafeHandles;


namespace Aras.ConversionFramework.Converter.Hoops
{
    public class HoopsConverter : VaultFileConverter
    {
        /// <summary>
        /// Output type names taken from task user data. Convert appends to it. When it is non-empty
        /// it decides the markers and also filters the command line.
        /// </summary>
        List<string> outputTypes;
        /// <summary>
        /// Maps an argument marker such as "--output_pdf" to the extension appended when the path
        /// after that marker has none.
        /// </summary>
        IDictionary<string, string> outputMarkers;
        internal HoopsUserData userData;

        #region DllImport

        [DllImport("HoopsManager.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [SuppressMessage("Microsoft.Design", "CA1060:MovePInvokesToNativeMethodsClass")]
        internal static extern IntPtr RunConversion([MarshalAs(UnmanagedType.LPWStr)]string converterPath,
            [MarshalAs(UnmanagedType.LPWStr)]string commandArgs, ISubscriptionInspector connection, SafeFileHandle hStdOutput);

        #endregion
        /// <summary>
        /// Name of the section that Configuration reads. SetConverterSectionName can replace it.
        /// </summary>
        private string converterSectionName = "ConverterSettings/RendaRel";

        public HoopsConverter()
        {
            outputTypes = new List<string>();
        }

        public void SetConverterSectionName(string sectionName)
        {
            converterSectionName = sectionName;
        }

        protected virtual ConversionContext CurrentContext
        {
            get
            {
                return base.Context;
            }
        }

        protected override IList<FileInfo> Convert(IDictionary<string, FileInfo> filePaths)
        {
            if (filePaths == null)
            {
                throw new ArgumentNullException("filePaths");
            }
            // The input file is looked up by the task's FileID. A missing key throws
            // KeyNotFoundException.
            var path = filePaths[CurrentContext.ConversionTask.FileID].FullName;
            var extension = filePaths[CurrentContext.ConversionTask.FileID].Extension;
            if (userData == null)
            {
                // Built once and reused. GetFileIds may already have created it.
                userData = new HoopsUserData(CurrentContext.ConversionTask.UserData);
            }
            foreach (var userDataConvertToType in userData.ConvertToTypes)
            {
                outputTypes.Add(userDataConvertToType);
            }
            return CallNativeConverterAndGetListOfResultFiles(path,extension);
        }

        protected override void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// With no configured elements the seven defaults apply. Otherwise each element's
        /// ArgsMarkers is split on '|': "--output_a|--output_b" with extension "x" yields two
        /// entries, both mapping to "x". A marker repeated across elements makes Dictionary.Add
        /// throw ArgumentException.
        /// </summary>
        internal static IDictionary<string, string> GetOutputMarkers(UploadToVaultElementsCollection uploadToVaultConfiguration)
        {
            Dictionary<string, string> result;

            if (uploadToVaultConfiguration.Count == 0)
            {
                result = new Dictionary<string, string>()
                {
                    {"--output_prc", "prc"},
                    {"--output_hwf", "hwf"},
                    {"--output_scs", "scs"},
                    {"--output_pdf", "pdf"},
                    {"--output_png", "png"},
                    {"--output_hsf", "hsf"}
                    ,{"--output_stl", "stl"}
                };
            }
            else
            {
                result = new Dictionary<string, string>();

                foreach (FileElement fileElement in uploadToVaultConfiguration)
                {
                    foreach (var argsMarker in fileElement.ArgsMarkers.Split(new char[] { '|' }))
                    {
                        result.Add(argsMarker, fileElement.Extension);
                    }
                }
            }

            return result;
        }

        internal virtual HoopsConverterConfiguration Configuration
        {
            get
            {
                // Read again on every access. The as cast yields null when the section is not a
                // HoopsConverterConfiguration.
                return ConversionConfigurationManager.GetInstance().GetConverterConfiguration().GetSection(converterSectionName) as HoopsConverterConfiguration;
            }
        }

        protected virtual SubscriptionInspector CreateInspector(string logPath)
        {
            return new SubscriptionInspector(this.CurrentContext.Connection, logPath);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private IList<FileInfo> CallNativeConverterAndGetListOfResultFiles(string fileName, string fileExtension)
        {
            if (outputTypes.Count > 0)
            {
                // Requested types replace the configured markers. For example, ["pdf","scs"] gives
                // {"--output_pdf":"pdf","--output_scs":"scs"}. A repeated type makes ToDictionary
                // throw.
                outputMarkers = outputTypes.ToDictionary(type => "--output_" + type, type => type);
            }
            else
            {
                outputMarkers = GetOutputMarkers(this.Configuration.Output.UploadToVault);
            }

            var commandArgs = GetCommandLineArguments(this.Configuration.Command.Arguments, fileName, fileExtension);

            // The log path is the quoted value after --output_logfile, or an empty string when
            // that marker is absent.
            var inspector = CreateInspector(getOutputPath(commandArgs, "--output_logfile", false));
            SECURITY_ATTRIBUTES pipeAttributes;
            pipeAttributes = new SECURITY_ATTRIBUTES();
            // The struct must carry its own size, and bInheritHandle makes both pipe handles
            // inheritable.
            pipeAttributes.length = Marshal.SizeOf(pipeAttributes);
            pipeAttributes.bInheritHandle = true;
            SafeFileHandle pipeReadHandle;
            SafeFileHandle pipeWriteHandle;

            // A buffer size of 0 lets Windows choose the default pipe size.
            if (!UnsafeNativeMethods.CreatePipe(out pipeReadHandle, out pipeWriteHandle, ref pipeAttributes, 0))
            {
                throw new NotImplementedException("Handling of inability to create a pipe is not implemented");
            }
            using (pipeReadHandle)
            {
                int exitCode;
                PipeReader pipeReader;
                Thread thread;
                // Disposing the write end after the call closes the pipe's writing side, which
                // lets the reader reach end of input so that Join below can return.
                using (pipeWriteHandle)
                {
                    // The reader thread starts before the native call so that output is drained
                    // while the conversion runs. Without it, a full pipe buffer would block the
                    // writer.
                    pipeReader = new PipeReader(pipeReadHandle);
                    thread = new Thread((pipeReader.ReadToEnd));
                    thread.Start();
                    try
                    {
                        // The returned pointer value is read as the exit code. Any exception from
                        // the call, such as a missing DLL, becomes exit code 1.
                        exitCode = RunConversion(this.Configuration.Application.ConverterPath, commandArgs, inspector, pipeWriteHandle).ToInt32();
                    }
                    catch
                    {
                        exitCode = 1;
                    }
                }
                thread.Join();

                List<FileInfo> resultFiles = new List<FileInfo>();

                // HandleConversionError always throws, so the method returns only when the exit
                // code is 0 and at least one output file exists.
                if (exitCode != 0)
                {
                    HandleConversionError(exitCode, commandArgs, null);
                }
                else
                {
                    resultFiles = HandleConversionSuccess(commandArgs);
                    if (resultFiles.Count == 0)
                    {
                        // A zero exit code with no output files on disk is still treated as an
                        // error, and the captured pipe output is added to the message.
                        HandleConversionError(exitCode, commandArgs, pipeReader.ToString());

                    }
                }

                return resultFiles;
            }

        }

        private string getOutputPath(string commandArguments, string outputMarker, bool appendExtensionIfMissing)
        {
            // Matches the marker, a space and a double-quoted value, and only the first match is
            // used. For example, `--output_pdf "C:\out\a"` gives C:\out\a, which becomes
            // C:\out\a.pdf when an extension is requested and the marker is known.
            Regex regex = new Regex(string.Format(CultureInfo.InvariantCulture, "{0} \"([^\"]*)\"", outputMarker), RegexOptions.Compiled);
            var result = string.Empty;
            var match = regex.Match(commandArguments);
            if (match.Success)
            {
                result = match.Groups[1].Value;
                if (appendExtensionIfMissing
                    && !string.IsNullOrEmpty(result)
                    && !Path.HasExtension(result)
                    && outputMarkers.ContainsKey(outputMarker))
                {
                    result = string.Format(CultureInfo.InvariantCulture,
                        "{0}.{1}", result, outputMarkers[outputMarker]);
                }
            }

            return result;
        }

        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        private List<FileInfo> HandleConversionSuccess(string commandArguments)
        {
            var result = new List<FileInfo>();

            // Markers missing from the command line give an empty path and are skipped. Paths
            // whose file does not exist are left out.
            foreach (var outputMarker in outputMarkers.Keys)
            {
                var path = getOutputPath(commandArguments, outputMarker, true);
                        
                if (!string.IsNullOrEmpty(path))
                {
                    var outputFile = new FileInfo(path);
                    if (outputFile.Exists)
                    {
                        result.Add(outputFile);
                    }
                }
            }

            return result;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.String.Format(System.String,System.Object,System.Object)")]
        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes")]
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "fileExtension")]
        [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.String.Format(System.String,System.Object)")]
        private string GetCommandLineArguments(string configurationArguments, string fileName, string fileExtension)
        {
            // Both checks require a trailing space, so a flag placed at the very end of the string
            // is not caught.
            if (configurationArguments.Contains("--input ") || configurationArguments.Contains("--license "))
            {
                throw new Exception("Command line in configuration file shouldn't contain '--input' and '--license' arguments.");
            }

            foreach (var convert in outputTypes)
            {
                // Adds only types whose marker plus a trailing space is absent. For example, "pdf"
                // appends `--output_pdf '%filepath%\%filename%.pdf'`.
                if (!configurationArguments.Contains(string.Format("--output_{0} ", convert)))
                {
                    configurationArguments = string.Format("{0} --output_{1} '%filepath%\\%filename%.{1}'", configurationArguments, convert);
                }
            }

            if (outputTypes.Count > 0)
            {
                // Single quotes become double quotes first, because the regex below only
                // recognizes double-quoted values.
                configurationArguments = configurationArguments.Replace("'", "\"");
                // Group 2 is the type, the text after "--output_" up to the next underscore. For
                // example, in `--output_scs "x.scs" --output_pdf "y"` with ["pdf"] requested, the
                // scs segment is removed. Logfile segments are always kept.
                var regex = new Regex("(--output_([^_]*) \"[^\"]*\"[ ]*)");
                foreach (Match match in regex.Matches(configurationArguments))
                {
                    var type = match.Groups[2].Value;
                    if (!outputTypes.Contains(type) && !string.Equals(type, "logfile"))
                    {
                        configurationArguments = configurationArguments.Replace(match.Groups[1].Value, string.Empty);
                    }
                }
            }
            // The input argument is always placed first, wrapped in double quotes.
            string commandArgs = string.Format("--input \"{0}\" {1}", fileName, configurationArguments);

            string fileNameWithoutExt = Path.GetFileNameWithoutExtension(fileName);
            string fileFolder = Directory.GetParent(fileName).FullName;

            // For the input C:\work\part.step, %filename% becomes "part" and %filepath% becomes
            // "C:\work". The quote replacement is repeated here because the branch above runs only
            // when types were requested.
            commandArgs = commandArgs.Replace("%filename%", fileNameWithoutExt);
            commandArgs = commandArgs.Replace("%filepath%", fileFolder);
            commandArgs = commandArgs.Replace("'", "\"");

            return commandArgs;
        }

        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes")]
        [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.String.Format(System.String,System.Object,System.Object)")]
        private int HandleConversionError(int exitCode, string commandArguments, string hoopsConverterOutput)
        {
            // Declared to return int, but it always ends by throwing, so callers never receive a
            // value.
            string errorMessage = string.Format("Exit Code:{0} \n Command line arguments were: {1} \n View the following log for details: \n",
                exitCode,
                commandArguments);
            // Both names are built from the logfile path. For example, "C:\logs\run" gives
            // C:\logs\runLicense.log and C:\logs\run.log. Without a logfile marker they become
            // "License.log" and ".log" in the current directory.
            var fileLicense = new FileInfo(getOutputPath(commandArguments, "--output_logfile", false) + "License.log");
            errorMessage += GetLogStringFromFile(fileLicense);

            var fileName = new FileInfo(getOutputPath(commandArguments, "--output_logfile", false) + ".log");
            errorMessage += GetLogStringFromFile(fileName);

            if (!string.IsNullOrEmpty(hoopsConverterOutput))
            {
                errorMessage += "-------------------------------------" + Environment.NewLine
                    + hoopsConverterOutput + Environment.NewLine + "-------------------------------------" + Environment.NewLine;
            }

            throw new Exception("Error occurred during conversion: " + errorMessage);
        }

        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        private string GetLogStringFromFile(FileInfo file)
        {
            string result = string.Empty;
            // A missing log contributes an empty string instead of failing.
            if (file.Exists)
            {
                using (StreamReader streamReader = new StreamReader(file.FullName))
                {
                    result += streamReader.ReadToEnd();
                }
            }

            return result;
        }

        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase")]
        protected override string GetFileKind(FileInfo file)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }

            // ".PDF" becomes "pdf". A file without an extension gives an empty string.
            var fileKind = file.Extension.ToLowerInvariant().Replace(".", string.Empty);

            return fileKind;
        }

        protected override string GetFileTypeId(FileInfo file)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }

            var fileKind = file.Extension.ToUpperInvariant();

            // Only PDF files get a fixed type id. Every other extension returns null.
            if (fileKind == ".PDF")
            {
                return "1F6BEC4E228E4FEDA65D1C3647BDA96D";
            }

            return null;
        }

        protected override IList<string> GetFileIds()
        {
            if (userData == null)
            {
                userData = new HoopsUserData(base.Context.ConversionTask.UserData);
            }

            // File ids listed in user data take precedence. Otherwise the task's single FileID is
            // used.
            if (userData.Files.Count > 0)
            {
                return userData.Files.ToList();
            }

            return new List<string>(new string[] { base.Context.ConversionTask.FileID });
        }
    }
}
