using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Web;
using Teltera.AdHoc.Thumbnails;
using Teltera.AdHoc.Webservices;

namespace Teltera.AdHoc
{
    /// <summary>
    /// The JSON API of the response server: "wscmd=NAME&amp;wsarg0=..&amp;wsarg1=.." calls the
    /// static handler of that name (case-insensitive) in WebServiceRequestProcessor, then in its
    /// dashboard, instant-report and base siblings, with the wsarg values in order.
    /// </summary>
    internal static class WebServer
    {
        /// <summary>
        /// Encrypts the in-memory log (Utility.LogToMem); nothing is logged while it is null.
        /// </summary>
        internal static ICryptoTransform MscEncryptor;

        private static readonly Type[] Processors =
        {
            typeof(WebServiceRequestProcessor),
            typeof(WebServiceRequestProcessorDashboard),
            typeof(WebServiceRequestProcessorInstantReport),
            typeof(WebServiceRequestProcessorBase)
        };

        /// <summary>
        /// Commands the engine's controls send under another name than their handler's.
        /// </summary>
        private static readonly Dictionary<string, string> Aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "renderedreportpart", "GetRenderedReportPartAlone" }
        };

        internal static bool ProcessRequest(HttpRequest request, HttpResponse response)
        {
            string command = request.Params["wscmd"];
            // "WebService" belongs to the WebServiceProxy page.
            if (string.IsNullOrEmpty(command) || command == "WebService")
                return false;

            List<string> wsArgs = new List<string>();
            for (int i = 0; request.Params["wsarg" + i] != null; i++)
                wsArgs.Add(request.Params["wsarg" + i]);

            Log.WriteToLog(LogArea.WebService, LogCommand.AddStringValue, "wscmd", command);

            if (command.Equals("thumbnail", StringComparison.OrdinalIgnoreCase))
                return SendThumbnail(wsArgs, response);

            MethodInfo method = FindHandler(command, wsArgs);
            if (method == null)
                return false;

            object result;
            try
            {
                ParameterInfo[] parameters = method.GetParameters();
                object[] values = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; i++)
                {
                    Type type = parameters[i].ParameterType;
                    if (type == typeof(List<string>))
                        values[i] = wsArgs;
                    else if (type == typeof(HttpResponse))
                        values[i] = response;
                    else if (parameters.Length == 1)
                        values[i] = wsArgs.Count > 0 && (wsArgs[0] == "1" || wsArgs[0].Equals("true", StringComparison.OrdinalIgnoreCase));
                    else
                        values[i] = true;
                }
                result = method.Invoke(null, values);
            }
            catch (TargetInvocationException ex)
            {
                if (ex.InnerException is System.Threading.ThreadAbortException)
                    throw ex.InnerException;
                Log.WriteError("wscmd " + command, ex.InnerException ?? ex);
                result = WebServiceRequestProcessorBase.CreateErrorJson(ex.InnerException ?? ex);
            }

            if (result is bool)
                return (bool)result;
            string text = result as string;
            if (!string.IsNullOrEmpty(text))
            {
                response.ContentType = "application/json";
                response.Write(text);
            }
            HttpContext.Current.ApplicationInstance.CompleteRequest();
            return true;
        }

        /// <summary>
        /// Handlers take any of: the argument list, the response, and one bool (from wsarg0 when it
        /// is the only parameter, else true).
        /// </summary>
        private static MethodInfo FindHandler(string command, List<string> wsArgs)
        {
            string handlerName;
            if (Aliases.TryGetValue(command, out handlerName))
                command = handlerName;
            Type sibling = SameNameHandler(command, wsArgs);
            foreach (Type processor in sibling == null ? Processors : new[] { sibling })
            {
                MethodInfo method = processor
                    .GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                    .Where(m => !m.IsPrivate && m.Name.Equals(command, StringComparison.OrdinalIgnoreCase) &&
                                (m.ReturnType == typeof(string) || m.ReturnType == typeof(bool) || m.ReturnType == typeof(void)) &&
                                m.GetParameters().All(p => p.ParameterType == typeof(List<string>) || p.ParameterType == typeof(HttpResponse) || p.ParameterType == typeof(bool)))
                    .OrderByDescending(m => m.GetParameters().Length)
                    .FirstOrDefault();
                if (method != null)
                    return method;
            }
            return null;
        }

        /// <summary>
        /// LoadReportSet and SendReportViaEmail have handlers in two processors: a dashboard loads
        /// through the dashboard's, any other set through the instant report's; the dashboard's mail
        /// takes the set's JSON, the format and the address, the viewer's the format and the address.
        /// </summary>
        private static Type SameNameHandler(string command, List<string> wsArgs)
        {
            if (command.Equals("LoadReportSet", StringComparison.OrdinalIgnoreCase) && wsArgs.Count > 0 && !string.IsNullOrEmpty(wsArgs[0]))
            {
                ReportSet reportSet = AdHocSettings.AdHocConfig.LoadFilteredReportSet(wsArgs[0]);
                return reportSet != null && reportSet.IsDashBoard ? typeof(WebServiceRequestProcessorDashboard) : typeof(WebServiceRequestProcessorInstantReport);
            }
            if (command.Equals("SendReportViaEmail", StringComparison.OrdinalIgnoreCase) && wsArgs.Count > 2)
                return typeof(WebServiceRequestProcessorDashboard);
            return null;
        }

        /// <summary>
        /// wsarg0 = report full name, wsarg1 = tenant.
        /// </summary>
        private static bool SendThumbnail(List<string> wsArgs, HttpResponse response)
        {
            if (wsArgs.Count < 2)
                return false;
            ReportInfo reportInfo = new ReportInfo(wsArgs[0], false, DateTime.Now, DateTime.Now, wsArgs[1]);
            byte[] image = ThumbnailManager.LoadThumbnail(reportInfo);
            if (image == null || image.Length <= 1)
            {
                response.StatusCode = 404;
            }
            else
            {
                response.ContentType = "image/png";
                response.BinaryWrite(image);
            }
            HttpContext.Current.ApplicationInstance.CompleteRequest();
            return true;
        }
    }
}
