/*
 * Handles cache invalidation across web-farm nodes and the per-request startup checks.
 * ServerCommand keeps a fixed set of named commands in a static dictionary.
 * ServerToolkit.BroadcastCommand sends one of them to every configured node URL as a query-string
 * parameter. On each receiving node, TryExecuteBroadcastedCommand matches those parameters back to
 * commands and runs their local actions. EnsureHttpContextExists builds a synthetic HttpContext
 * with a session for code running outside a request, and uses FakeRsHandler as its handler.
 * CheckUserAuthentication and CheckBaseInitialization read HttpContext.Current and redirect or
 * throw based on login, license and database-connection state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using AdHoc;
using AdHoc.DataStorage;
using System.Web.SessionState;

namespace Teltera.AdHoc.Toolkits
{
    /// <summary>
    /// Handler that EnsureHttpContextExists attaches to the synthetic context;
    /// IRequiresSessionState tells ASP.NET that this handler needs session state.
    /// </summary>
    internal class FakeRsHandler : IHttpHandler, IRequiresSessionState
    {
        public bool IsReusable
        {
            // Returning false means ASP.NET creates a new instance for each request instead of
            // pooling one.
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            // A new ResponseServer is built for each call and given the app-relative path of the
            // executing file before the request is handed to it.
            var rs = new ResponseServer { AppRelativeVirtualPath = context.Request.AppRelativeCurrentExecutionFilePath };
            rs.ProcessRequest(context);
        }
    }

    /// <summary>
    /// Each instance adds itself to CommandStorage from its constructor, so the static fields below
    /// are the only commands TryParse can find.
    /// </summary>
    internal sealed class ServerCommand
    {
        internal const string Prefix = "webfarm_";
        private readonly string textCommand;
        private readonly ServerCommandAction action;

        private ServerCommand(string key, ServerCommandAction action)
        {
            // For example, the key "invalidatequerycache" becomes "webfarm_invalidatequerycache",
            // which serves both as the dictionary key and as the query-string parameter name.
            // Reusing a key would make Dictionary.Add throw while the type initializes.
            textCommand = Prefix + key;
            this.action = action;
            CommandStorage.Add(textCommand, this);
        }

        /// <summary>
        /// The lookup is exact and case-sensitive because the dictionary uses the default comparer;
        /// unknown text yields null and false.
        /// </summary>
        internal static bool TryParse(string textCommand, out ServerCommand serverCommand)
        {
            ServerCommand cmd;
            if (CommandStorage.TryGetValue(textCommand, out cmd))
            {
                serverCommand = cmd;
                return true;
            }
            serverCommand = null;
            return false;
        }

        internal string TextCommand { get { return textCommand; } }
        /// <summary>
        /// cmdData is the raw query-string value that arrived with the command.
        /// </summary>
        internal void Execute(string cmdData) { action(cmdData); }

        private delegate void ServerCommandAction(string cmdData);

        /// <summary>
        /// Static initializers run in textual order, so this dictionary must stay declared above
        /// the command fields, or their constructors would call Add on null.
        /// </summary>
        private static readonly Dictionary<string, ServerCommand> CommandStorage = new Dictionary<string, ServerCommand>();

        internal static readonly ServerCommand InvalidateQueryCache =
            new ServerCommand("invalidatequerycache", (cmdData) => AdHocContext.Driver.InvalidateQueryCacheLocal());

        /// <summary>
        /// Only the exact text "1" passes true; any other value passes false.
        /// </summary>
        internal static readonly ServerCommand InvalidateSchemaCache =
            new ServerCommand("invalidateschemacache", (cmdData) => AdHocContext.Driver.InvalidateSchemaCacheLocal(cmdData == "1"));

        /// <summary>
        /// Splits on the 0x7 control character, so the sender must join the names with that same
        /// character.
        /// </summary>
        internal static readonly ServerCommand InvalidateDatasourcesInSchemaCache =
            new ServerCommand("invalidatedatasourcesinschemacache",
                              (cmdData) => AdHocContext.Driver.InvalidateDatasourcesInSchemaCacheLocal(cmdData.Split((char)0x7)));

        internal static readonly ServerCommand InvalidateFilteredCaches =
            new ServerCommand("invalidatefilteredcaches",
                              (cmdData) => AdHocSettings.AdHocConfig.InvalidateFilteredCachesLocal());
    }

    internal static class ServerToolkit
    {
        /// <summary>
        /// If the current request already carries this command's parameter, the method returns true
        /// without sending anything. As a result, a node that is itself serving the broadcast does
        /// not pass it on again.
        /// </summary>
        internal static bool BroadcastCommand(ServerCommand cmd, string cmdData = "1")
        {
            if (HttpContext.Current != null &&
                HttpContext.Current.Request != null &&
                !String.IsNullOrEmpty(HttpContext.Current.Request.QueryString[cmd.TextCommand])) return true;

            string[] urls = AdHocSettings.WebFarmNodesRsUrls;
            // With no node URLs configured, nothing is sent and the caller gets false.
            if (urls == null || urls.Length < 1) return false;
            foreach (string url in urls)
            {
                // One background thread is started per URL and never joined. The return value of
                // true only means the threads were started, not that any node answered. Failures
                // are swallowed inside each thread.
                var thread = new System.Threading.Thread(o =>
                {
                    try
                    {
                        var tmp = o as string;
                        if (tmp == null) return;
                        var request = System.Net.WebRequest.Create(tmp);
                        request.Proxy = null;
                        // Each node request waits up to 60000 ms (one minute). The response body
                        // is closed unread, because only the GET itself matters.
                        request.Timeout = 60000;
                        request.GetResponse().Close();
                    }
                    catch
                    {
                        // ignored
                    }
                });
                // With the default cmdData, the query becomes url?webfarm_invalidateschemacache=1.
                // The "?" separator assumes the configured URL has no query part of its own.
                thread.Start(url + "?" + cmd.TextCommand + "=" + HttpUtility.UrlEncode(cmdData));
            }
            return true;
        }

        /// <summary>
        /// A key is only considered if it has the command prefix and a non-empty value. The value
        /// is read through the HttpRequest indexer, which also searches form, cookie and
        /// server-variable collections. Prefixed keys that are not registered are skipped. A null
        /// request gives an empty array.
        /// </summary>
        internal static ServerCommand[] TryExecuteBroadcastedCommand(HttpRequest request)
        {
            if (request == null) return new ServerCommand[0];
            var result = new List<ServerCommand>();
            foreach (string k in request.QueryString.AllKeys.Where(s => !String.IsNullOrEmpty(s) &&
                                                                        s.StartsWith(ServerCommand.Prefix) &&
                                                                        !String.IsNullOrEmpty(request[s])))
            {
                ServerCommand cmd;
                if (ServerCommand.TryParse(k, out cmd))
                {
                    cmd.Execute(request[k]);
                    result.Add(cmd);
                }
            }
            return result.ToArray();
        }

        internal static void EnsureHttpContextExists(bool useStaticMemory)
        {
            // When a real context already exists, nothing is replaced.
            if (HttpContext.Current != null) return;
            var httpRequest = new HttpRequest("", "http://localhost/rs.aspx", "");
            var httpResponse = new HttpResponse(new System.IO.StringWriter());
            var context = new HttpContext(httpRequest, httpResponse);
            context.Handler = new FakeRsHandler();
            // The session id is made unique with a new Guid, and the container is created with a
            // 10-minute timeout, as a new in-process session that is not read-only.
            var container = new HttpSessionStateContainer("fake_session_" + Guid.NewGuid(),
               new SessionStateItemCollection(),
               new HttpStaticObjectsCollection(),
               10, true,
               System.Web.HttpCookieMode.AutoDetect,
               SessionStateMode.InProc, false);
            // HttpSessionState has no public constructor, so reflection calls its non-public
            // constructor that takes the container. The resulting object is stored in Items under
            // "AspSession".
            context.Items["AspSession"] = typeof(HttpSessionState).GetConstructor(
               System.Reflection.BindingFlags.NonPublic |
               System.Reflection.BindingFlags.Instance,
               null,
               System.Reflection.CallingConventions.Standard,
               new[] { typeof(HttpSessionStateContainer) },
               null)
               .Invoke(new object[] { container });

            // From here on, code in this call chain that reads HttpContext.Current sees the
            // synthetic context.
            HttpContext.Current = context;

            Log.WriteToLog(LogArea.Common, LogCommand.AddSimpleMessage, "Initialized fake http context");

            // Shared static storage is only activated when the caller asks for it, and only after
            // the context is in place.
            if (useStaticMemory) StaticSharedStorage.Activate();
        }

        internal static void CheckUserAuthentication()
        {
            // When redirection is not possible for this request, neither login check runs.
            if (!SecurityToolkit.IsRedirectionPossible)
                return;

            HttpContext context = HttpContext.Current;

            // Response.Redirect(string) ends the response by default, so the login-page check
            // below is only reached when this redirect is not taken.
            if (SecurityToolkit.IsAdHocUserKeyMissing)
                context.Response.Redirect(
                    AdHocSettings.ResponseServerWithDelimiter + 
                    @"login=1" + 
                    AdHocSettings.UrlParametersSeparator + 
                    "lastUrl=" + System.Web.HttpUtility.UrlEncode(context.Request.RawUrl));
            // Skipped in MVC apps, where the login-page redirect is not done here.
            if (SecurityToolkit.IsUserUnauthenticated && !AdHocSettings.IsMVCApp)
                context.Response.Redirect(RequestToolkit.AppendUrlDelimiter(AdHocSettings.LoginUrl) + @"ReturnUrl=" + System.Web.HttpUtility.UrlEncode(context.Request.RawUrl));
        }

        internal static void CheckBaseInitialization()
        {
            // FA-13996 - Defer license checking warning from Web.config until certain calls. If it is
            // the first time hitting AdHocSettings.AdHocConfig for AdHocSettings.LrywsKey to construct
            // an instance of AdHocConfig, AdHocSettings.AdHocConfig can be NULL and the flow to perform
            // checking for DB connection can be messed. (i.e the one before FA-13996)

            AdHocConfig config;
            // If no configuration could be obtained, the method returns quietly and none of the
            // checks below run for this call.
            if (!AdHocSettings.TryGetAdHocConfigOrCreateAndSetNewIfFailure(out config))
            {
                // Return back to check if AdHocSettings.AdHocConfig was initialized with 2nd AdHocSettings.AdHocConfig hit.
                return;
            }

            bool isRedirectionPossible = SecurityToolkit.IsRedirectionPossible;
            HttpContext context = HttpContext.Current;

            // The checks run in a fixed order: license key redirect, stored license exception,
            // localhost restriction, processor limit, then database connection.
            if (isRedirectionPossible && SecurityToolkit.IsLicenseKeyInvalid)
                context.Response.Redirect(AdHocSettings.SettingsPageUrl);

            // Shouldn't obey the rule with IsRedirectionPossible to check usage of license key 
            // for processors, host, etc. because AdHocSettings.LicenseKeyException is thrown when
            // the key is wrong. It means the key is configured.
            // Possible normal operation is that performing Response.Redirect(AdHocSettings.SettingsPageUrl);
            // for admin user to input the correct license.

            if (AdHocSettings.LicenseKeyException != null)
                throw AdHocSettings.LicenseKeyException;

            License license = License.Current;
            // The host is compared case-insensitively; a null host counts as empty and so fails
            // the localhost check.
            if (license.LocalHostOnly && (context.Request.Url.Host ?? "").ToLower() != "localhost")
                throw new Exception(@"Host must be localhost for this key.");

            // A ProcessorsLimit of zero or less disables this check.
            if (license.ProcessorsLimit > 0 && 
                LicenseManager.GetNumberOfProcessors() > license.ProcessorsLimit)
                throw new Exception(@"Exceeding number of processors found.  Please contact Teltera to aquire the appropriate license for this server.");

            if (IsDbConnectionBroken)
            {
                // Non-developer builds with an admin user get a failed diagnostic flag and, if
                // possible, a redirect to settings; for an admin with no redirect possible,
                // nothing is thrown. Every other case throws ConnectionStringException.
                if (!License.DeveloperBuild && AdHocSettings.CurrentUserIsAdmin)
                {
                    AdHocContext.DiagnosticTestResults["Connection String"] = false;
                    if(isRedirectionPossible)
                        context.Response.Redirect(AdHocSettings.SettingsPageUrl);
                }
                else
                    throw new Teltera.AdHoc.Exceptions.ConnectionStringException();
            }
        }

        /// <summary>
        /// Every read calls CheckConnection again; any exception it throws is logged and reported
        /// as a broken connection.
        /// </summary>
        internal static bool IsDbConnectionBroken
        {
            get
            {
                try
                {
                    AdHocContext.Driver.CheckConnection();
                }
                catch (Exception exc)
                {
                    Log.WriteError("Failed to validate DB connection", exc);
                    return true;
                }
                return false;
            }
        }
    }
}
