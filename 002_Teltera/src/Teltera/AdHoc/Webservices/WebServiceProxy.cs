/*
 * Serves web service calls through an ASP.NET page instead of the standard service endpoint. When
 * the request parameter wscmd equals "WebService", OnLoad reads the form-style request body into
 * an ordered list of values, discarding the names. It finds a class in this assembly that derives
 * directly from WebService and whose name matches serviceName. It then calls that class's method
 * whose name matches the request and whose parameters are all strings, matching the number of
 * values. The result is written as a file download, an XML-wrapped string or HTML, and the request
 * is ended. Any other request, or a call with no matching type, constructor or method, goes on to
 * normal page loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Reflection;
using System.Web.Services;
using System.IO;
using System.Web.Script.Serialization;
using System.Net.Mime;

namespace Teltera.AdHoc.Webservices
{
    public class WebServiceProxy : Page
    {
        /// <summary>
        /// Wraps the service result in an XML string element. The responseText is written unchanged
        /// between the tags, and CompleteRequest then skips the rest of the ASP.NET pipeline.
        /// </summary>
        private void JSONResponse(string responseText)
        {
            Response.Clear();
            Response.ContentType = "text/xml";
            Response.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n");
            Response.Write("<string xmlns=\"http://webservices.example/\">");
            Response.Write(responseText);
            Response.Write("</string>");
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        private void HtmlResponse(string responseText)
        {
            Response.Clear();
            Response.ContentType = "text/HTML";
            Response.Write(responseText);
            HttpContext.Current.ApplicationInstance.CompleteRequest();
        }

        /// <summary>
        /// Arguments are passed by position only. For example, the body "a=1&amp;b=x=y" gives the
        /// arguments "1" and "x=y", because only the first '=' separates. A pair starting with '='
        /// is dropped, and "{}" is ignored. Values are HTML-decoded, not URL-decoded.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (Request.Params["wscmd"] == "WebService")
            {
                string bodyData = "";
                using (StreamReader inputStreamReader = new StreamReader(Request.InputStream))
                {
                    bodyData = inputStreamReader.ReadToEnd();
                }

                //convert to list of params string, split each string to value&values
                string[] bodyParamList = bodyData.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
                List<string> paramList = new List<string>();
                for (int i = 0; i < bodyParamList.Length; i++)
                {
                    string bodyParamString = bodyParamList[i].Trim();
                    if (!string.IsNullOrEmpty(bodyParamString) && bodyParamString != "{}")
                    {
                        bodyParamString = HttpUtility.HtmlDecode(bodyParamString);
                        int equalIndex = bodyParamString.IndexOf('=');
                        if (equalIndex > 0)
                        {
                            paramList.Add(bodyParamString.Substring(equalIndex + 1));
                        }
                    }
                }

                // The method lookup needs an exact signature, so a method is found only if it
                // takes exactly as many string parameters as there are values.
                Type[] paramTypeList = new Type[paramList.Count];
                for (int i = 0; i < paramList.Count; i++)
                {
                    paramTypeList[i] = typeof(string);
                }

                string serviceName = Request.Params["serviceName"];

                Type[] types = Assembly.GetExecutingAssembly().GetTypes();
                for (int i = 0; i < types.Length; i++)
                {
                    // Only direct subclasses of WebService are matched; a class that inherits
                    // through another base type is never found.
                    if (types[i].BaseType == typeof(WebService)
                        && types[i].Name == serviceName)
                    {
                        ConstructorInfo serviceConstructor = types[i].GetConstructor(new Type[0]);
                        if (serviceConstructor != null)
                        {
                            string methodName = Request.Params["method"];
                            MethodInfo serviceMethod = types[i].GetMethod(methodName, paramTypeList);
                            if (serviceMethod != null)
                            {
                                // A ScriptMethod attribute with a Json response format selects the
                                // XML-wrapped output; every other string result is sent as HTML.
                                bool isJson = false;

                                object[] customMethodAttributes = serviceMethod.GetCustomAttributes(typeof(System.Web.Script.Services.ScriptMethodAttribute), true);
                                if (customMethodAttributes.Length > 0)
                                {
                                    isJson = ((System.Web.Script.Services.ScriptMethodAttribute)customMethodAttributes[0]).ResponseFormat == System.Web.Script.Services.ResponseFormat.Json;
                                }

                                object service = serviceConstructor.Invoke(new object[0]);
                                object response = serviceMethod.Invoke(service, paramList.ToArray());
                                // A byte array result is sent as an attachment named "Report."
                                // plus the output request value, with a MIME type chosen from that
                                // same extension.
                                if (serviceMethod.ReturnType == typeof(byte[]))
                                {
                                    string extension = Request["output"];
                                    ContentDisposition disposition = new ContentDisposition();
                                    disposition.DispositionType = DispositionTypeNames.Attachment;
                                    disposition.FileName = "Report." + extension;
                                    string tail = disposition.ToString();
                                    Response.AppendHeader("Content-Disposition", tail);
                                    Response.BinaryWrite(response as byte[]);
                                    Response.ContentType = Utility.GetMIMEType(extension);
                                    HttpContext.Current.ApplicationInstance.CompleteRequest();
                                }
                                else if (isJson)
                                {
                                    JSONResponse(response as string);
                                }
                                else
                                {
                                    HtmlResponse(response as string);
                                }
                                // Returning here skips base.OnLoad, so page processing does not
                                // run after a service response.
                                return;
                            }
                        }
                    }
                }
            }

            base.OnLoad(e);
        }
    }
}
