/*
 * Provides static helpers for the vault server that forward to a replaceable IUtilsImplementation,
 * whose default posts AML to the application server and parses the XML reply, streams file
 * downloads into vault storage, sets request headers, computes hashes and resolves file types by
 * extension. The sync and async request paths both prefix an XML declaration, POST the UTF-8 body
 * through an IRequestSender and load the reply into an XmlDocument. GetFileTypeInfo serves results
 * from a per-database cache in the HTTP context and, on a miss, queries the server through
 * GetFileTypeInfoFromServer, which reuses SendSyncRequest. DownloadFile copies the response body
 * to the vault file and compares the byte count with Content-Length.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml;
using Aras.IOM;
using Aras.Net;
using Aras.Server.Core;
using Aras.Server.Vault.HttpMethodController;
using Aras.Server.Vault.Interface;
using Aras.Server.Vault.Properties;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Threading.Tasks;
using System.Globalization;
using System.Text;
using System.Net;
using Veracode.Attributes;
using System.Web.Caching;

namespace Aras.Server.Vault.Utils
{
    /// <summary>
    /// Contains auxiliary static methods used by the server
    /// </summary>
    internal class Utils
    {
        /// <summary>
        /// Chunk size in bytes for download buffering in DownloadFile.
        /// </summary>
        internal const int BufSize = 8192;
        /// <summary>
        /// Every static helper below delegates to this field, so assigning another
        /// IUtilsImplementation changes the behaviour of all of them at once.
        /// </summary>
        internal static IUtilsImplementation Implementation = new UtilsImplementation();

        internal static string TransformUrl(string inputUrl, NameValueCollection table)
        {
            return Implementation.TransformUrl(inputUrl, table);
        }

        internal static XmlDocument SendSyncRequest(IRequestSender requestSender, Uri url, string aml, ICookieContainerProvider cookieContainerProvider, SetHttpHeadersCallback shcallback, object data)
        {
            return Implementation.SendSyncRequest(requestSender, url, aml, cookieContainerProvider, shcallback, data);
        }

        internal static void SendAsyncRequest(IRequestSender requestSender, Uri url, string aml, ICookieContainerProvider cookieContainerProvider, ResponseCallback responseCallback, SetHttpHeadersCallback shcallback, object data, int timeout = 0)
        {
            Implementation.SendAsyncRequest(requestSender, url, aml, cookieContainerProvider, responseCallback, shcallback, data, timeout);
        }

        internal static void DownloadFile(IRequestSender requestSender, Uri url, IVaultFile vaultFile, SetHttpHeadersCallback shcallback, object data)
        {
            Implementation.DownloadFile(requestSender, url, vaultFile, shcallback, data);
        }

        internal static void SetStandardHeaders(HttpWebRequest wReq, string soapAction, string userToken)
        {
            Implementation.SetStandardHeaders(wReq, soapAction, userToken);
        }

        internal static string GenerateMd5(string seed)
        {
            return Implementation.GenerateMd5(seed);
        }

        internal static string GenerateSHA256(string seed)
        {
            return Implementation.GenerateSHA256(seed);
        }

        internal static ContentTypeInfo[] GetFileTypeInfo(IRequestSender requestSender, string fileName, IHttpContext context, ICookieContainerProvider ccProvider, string dbName, SetHttpHeadersCallback callback, object cbdata)
        {
            return Implementation.GetFileTypeInfo(requestSender, fileName, context, ccProvider, dbName, callback, cbdata);
        }

        /// <summary>
        /// Used in searching vaulting directory
        /// Assumes values of 32 hexadecimal digits
        /// </summary>
        [FilePathCleanser()]
        internal static string CheckIfIdIsValid(string itemId)
        {
            // The boolean result of the check is not used here, and the id is returned exactly as
            // passed in, not upper-cased.
            GuidModuleInternal.IsIdValid(itemId.ToUpper(System.Globalization.CultureInfo.InvariantCulture), true);
            return itemId;
        }
    }

    internal class UtilsImplementation : IUtilsImplementation
    {
        public string TransformUrl(string inputUrl, NameValueCollection table)
        {
            return CoreCommonUtilities.TransformUrlPatternToUrl(inputUrl, table, null);
        }

        private static HttpWebRequest CreateWebRequest(Uri url, ICookieContainerProvider ccProvider)
        {
            // Every AML call is a POST of XML with KeepAlive off, so each request opens its own
            // connection.
            var wReq = (HttpWebRequest) ApplicationRequestProvider.Instance.GetWebRequest(url, ccProvider);
            wReq.Method = "POST";
            wReq.ContentType = "text/xml";
            wReq.KeepAlive = false;
            return wReq;
        }

        public XmlDocument SendSyncRequest(IRequestSender requestSender, Uri url, string aml, ICookieContainerProvider cookieContainerProvider, SetHttpHeadersCallback shcallback, object data)
        {
            // The declaration is only added when the AML lacks one; for example, "<AML/>" is sent
            // as "<?xml version='1.0' encoding='utf-8' ?><AML/>".
            var body = aml.StartsWith("<?xml", StringComparison.Ordinal)
                ? aml
                : "<?xml version='1.0' encoding='utf-8' ?>" + aml;
            var bytesReq = Encoding.UTF8.GetBytes(body);

            // The request is built inside a factory passed to requestSender rather than up front,
            // and ContentLength is taken from the encoded bytes, not the string length, so
            // multibyte characters are counted correctly.
            Func<HttpWebRequest> getHttpReq = () =>
            {
                var wReq = CreateWebRequest(url, cookieContainerProvider);
                wReq.ContentLength = bytesReq.Length;
                if (shcallback != null)
                {
                    shcallback(wReq, data);
                }
                return wReq;
            };

            Action<Stream> writeRequest = (stream) => { stream.Write(bytesReq, 0, bytesReq.Length); };

            XmlDocument doc = XmlUtils.CreateXmlDocument();

            // The whole response body is read as text and parsed; disposing the response and
            // reader closes the connection even if parsing fails.
            using (var webResponse = requestSender.GetResponse(getHttpReq, writeRequest))
            {
                using (var readerStream = new StreamReader(webResponse.GetResponseStream()))
                {
                    var answer = readerStream.ReadToEnd();
                    XmlHelper.LoadXml(doc, answer);
                }
            }

            return doc;
        }

        public void SendAsyncRequest(IRequestSender requestSender, Uri url, string aml, ICookieContainerProvider cookieContainerProvider, ResponseCallback responseCallback, SetHttpHeadersCallback shcallback, object data, int timeout = 0)
        {
            // The returned task is not awaited, so this method returns once the request reaches
            // its first await; results and errors reach the caller only through responseCallback.
            SendRequestAsync(requestSender, url, aml, cookieContainerProvider, responseCallback, shcallback, data, timeout);
        }

        private static async Task SendRequestAsync(IRequestSender requestSender, Uri url, string aml, ICookieContainerProvider cookieContainerProvider, ResponseCallback responseCallback, SetHttpHeadersCallback shcallback, object data, int timeout)
        {
            string body = aml.StartsWith("<?xml", StringComparison.Ordinal) ? aml : "<?xml version='1.0' encoding='utf-8' ?>" + aml;
            var requestBytes = Encoding.UTF8.GetBytes(body);

            Func<HttpWebRequest> getHttpReq = () =>
            {
                var wReq = CreateWebRequest(url, cookieContainerProvider);
                wReq.ContentLength = requestBytes.Length;
                // A timeout of -1 means no timeout, a positive value is a limit in milliseconds,
                // and 0 keeps the request's default.
                if (timeout == -1)
                {
                    wReq.Timeout = -1;
                }
                else if (timeout > 0)
                {
                    wReq.Timeout = timeout;
                }

                shcallback(wReq, data);
                return wReq;
            };

            Func<Stream, Task> writeRequest = (stream) =>
            {
                stream.Write(requestBytes, 0, requestBytes.Length);
                return Task.FromResult(0);
            };
            StreamReader lReader = null;
            String answerStr = null;
            WebResponse wRes = null;

            try
            {
                // ConfigureAwait(false) lets the rest of this method, including the callback, run
                // without returning to the caller's context.
                wRes = await requestSender.GetResponseAsync(getHttpReq, writeRequest).ConfigureAwait(false);
                lReader = new StreamReader(wRes.GetResponseStream());

                answerStr = lReader.ReadToEnd();

                XmlDocument doc = XmlUtils.CreateXmlDocument();
                XmlHelper.LoadXml(doc, answerStr);

                if (responseCallback != null)
                {
                    var respState = new AsyncResponseState(data, doc);
                    responseCallback(respState);
                }
            }
            catch (Exception ex)
            {
                try
                {
                    if (responseCallback != null)
                    {
                        var respState = new AsyncResponseState(data, XmlUtils.MakeFault(ex.Message, false));
                        responseCallback(respState);
                    }
                }
                catch (Exception exx)
                {
                    Aras.Diagnostics.WebUnhandledErrorHandler.LogException(exx);
                }
            }
            finally
            {
                // The reader and response are closed here for success and failure alike, since
                // neither is wrapped in a using block.
                if (lReader != null)
                    lReader.Close();

                if (wRes != null)
                {
                    wRes.Close();
                }
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void DownloadFile(IRequestSender requestSender, Uri url, IVaultFile vf, SetHttpHeadersCallback shcallback, object data)
        {
            // The cookie container is chosen from the current context for this url rather than
            // passed in by the caller.
            var ccProvider = CookieContainerProviderFactory.GetContextBasedCookieContainerProvider(url);

            Func<HttpWebRequest> getHttpReq = () =>
            {
                var wReq = (HttpWebRequest) ApplicationRequestProvider.Instance.GetWebRequest(url, ccProvider);
                // Caching is disabled and the timeout set to infinite, so large downloads always
                // come from the server and are never cut off by a time limit; no method is set, so
                // the default GET is used.
                wReq.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
                wReq.Timeout = -1;
                if (shcallback != null)
                {
                    shcallback(wReq, data);
                }
                return wReq;
            };

            System.Net.WebResponse webResponse = null;
            try
            {
                webResponse = requestSender.GetResponse(getHttpReq);
            }
            catch (WebException e)
            {
                string message = "Vault Server: ";
                if (e.Response != null)
                {
                    message += ((HttpWebResponse) e.Response).StatusDescription;
                }
                else
                {
                    message += e.Message;
                }
                throw new WebException(message, e);
            }
            var stream = webResponse.GetResponseStream();
            // Convert.ToInt64 turns a missing Content-Length header (null) into 0.
            var expectedLength = Convert.ToInt64(webResponse.Headers.Get("Content-Length"), CultureInfo.InvariantCulture);

            long totalRead = 0;
            Stream fileOut = null;
            try
            {
                fileOut = vf.GetFileStream(StreamMode.Write);
                using (System.IO.BufferedStream buffOut = new BufferedStream(fileOut))
                {
                    // Ownership of fileOut passes to buffOut, whose disposal closes it; clearing
                    // the local stops the finally block from disposing it a second time, while
                    // still covering a failure in the BufferedStream constructor.
                    fileOut = null;
                    using (BufferedStream buffIn = new BufferedStream(stream, Utils.BufSize))
                    {
                        byte[] buffer = new byte[Utils.BufSize + 1];
                        while (true)
                        {
                            // Reads up to BufSize bytes per pass; a return of 0 marks the end of
                            // the response body.
                            int bytesRead = buffIn.Read(buffer, 0, Utils.BufSize);
                            if (bytesRead == 0)
                                break;
                            buffOut.Write(buffer, 0, bytesRead);
                            totalRead += bytesRead;
                        }
                    }
                }
            }
            finally
            {
                if (fileOut != null)
                    fileOut.Dispose();
            }

            // For example, a Content-Length of 1000 with only 800 bytes received gives a mismatch,
            // so the partly written container is cleaned and an IOException is thrown.
            if (totalRead != expectedLength)
            {
                try
                {
                    vf.CleanContainer();
                }
                catch
                {
                }
                throw new IOException("Size of downloaded file does not match expected file size");
            }
        }

        public void SetStandardHeaders(HttpWebRequest wReq, string soapAction, string userToken)
        {
            // Each header is added only when its value is non-empty, so a blank token or action
            // sends no header at all.
            if (!string.IsNullOrEmpty(soapAction))
            {
                wReq.Headers.Add("SOAPAction", soapAction);
            }
            if (!string.IsNullOrEmpty(userToken))
            {
                wReq.Headers.Add("AUTHUSERTOKEN", userToken);
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Aras.Security","Aras008:Do Not Use FIPS Incompatible Algorithms", Justification = "Method can work in FIPS mode")]    
        public string GenerateMd5(string seed)
        {
            try
            {
                // The seed is encoded as ASCII, so non-ASCII characters become '?' before hashing,
                // and the hash text is returned in lower case.
                return Aras.Cryptography.Hashes.Md5.ComputeHash(seed, new System.Text.ASCIIEncoding(), upperCase: false);
            }
            catch (InvalidOperationException)
            {
                // An InvalidOperationException from the hash routine yields null, so callers must
                // handle a null hash.
                return null;
            }
        }

        public string GenerateSHA256(string seed)
        {
            // Uses the same ASCII, lower-case conventions as GenerateMd5 but lets any exception
            // propagate.
            return Aras.Cryptography.Hashes.Sha256.ComputeHash(seed, System.Text.Encoding.ASCII, upperCase: false);
        }

        public ContentTypeInfo[] GetFileTypeInfo(IRequestSender requestSender, string fileName, IHttpContext context, ICookieContainerProvider ccProvider, string dbName, SetHttpHeadersCallback callback, object cbdata)
        {
            // The cache holds one synchronized Hashtable per database name, mapping a lower-case
            // extension to its ContentTypeInfo array.
            var cache = (Hashtable) context.Cache[dbName];
            if (cache == null)
            {
                cache = Hashtable.Synchronized(new Hashtable());
                var cacheInterval = Conversions.ToInteger(context.Application["cache_flush_interval"]);
                // The table expires at an absolute time cache_flush_interval seconds from its
                // creation; TimeSpan.Zero means no sliding expiry, so reads do not extend its
                // life.
                var expTime = DateTime.Now.AddSeconds(cacheInterval);
                context.Cache.Insert(dbName, cache, null, expTime, TimeSpan.Zero, CacheItemPriority.High, null);
            }
            ContentTypeInfo[] info;
            var ext = GetFileExt(fileName);
            if (cache.Contains(ext))
            {
                var types = (ContentTypeInfo[]) cache[ext];
                // A cached entry is reused only if every element has a FileTypeId; the null-id
                // fallback for an extension the server did not recognize is therefore requested
                // again on each call, while the empty-extension entry (id "") stays cached.
                if (!Enumerable.Any(types, fileType => fileType.FileTypeId == null))
                {
                    info = (ContentTypeInfo[]) cache[ext];
                    return info;
                }
            }
            info = GetFileTypeInfoFromServer(requestSender, ext, context, ccProvider, callback, cbdata);
            // The fresh result overwrites any earlier entry for the extension.
            cache[ext] = info;
            return info;
        }

        private ContentTypeInfo[] GetFileTypeInfoFromServer(IRequestSender requestSender, string fileExt, IHttpContext cntx, ICookieContainerProvider ccProvider, SetHttpHeadersCallback callback, object cbdata)
        {
            string contentType = null;
            string fileTypeId = null;
            var types = new System.Collections.Generic.List<ContentTypeInfo>();
            // A name with no extension is answered locally as application/octet-stream with an
            // empty FileTypeId, without asking the server.
            if (Operators.CompareString(fileExt, string.Empty, false) == 0)
            {
                contentType = "application/octet-stream";
                fileTypeId = string.Empty;
                types.Add(new ContentTypeInfo(fileExt, fileTypeId, contentType));
            }
            else
            {
                var serverUrl = TransformUrl(Conversions.ToString(cntx.Application["AppServerURL"]), cntx.Request.ServerVariables);

                // Matches the extension alone or as the first, last or middle item of a
                // comma-separated list, with results ordered by priority; for "pdf" it matches
                // "pdf", "pdf,x", "x,pdf" and "x,pdf,y".
                const string filetype_by_extension_request_pattern = "<Item type='FileType' action='get' orderBy='priority'>" +
                "  <OR>" +
                "  <extension condition='eq'><![CDATA[{0}]]></extension>" +
                "  <extension condition='like'><![CDATA[{0},%]]></extension>" +
                "  <extension condition='like'><![CDATA[%,{0}]]></extension>" +
                "  <extension condition='like'><![CDATA[%,{0},%]]></extension>" +
                "  </OR></Item>";

                // Splitting "]]>" across two CDATA sections keeps the extension from closing the
                // CDATA early and changing the query.
                var safeExt = fileExt.Replace("]]>", "]]]]><![CDATA[>");
                var userReq = String.Format((IFormatProvider)null, filetype_by_extension_request_pattern, safeExt);

                XmlDocument doc = SendSyncRequest(requestSender, new Uri(serverUrl), userReq, ccProvider, callback, cbdata);
                //check out result
                var nl = doc.SelectNodes("*[local-name()='Envelope' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/*[local-name()='Body' and (namespace-uri()='http://schemas.xmlsoap.org/soap/envelope/' or namespace-uri()='')]/Result/Item");
                if (nl == null || nl.Count == 0)
                {
                    // With no matching FileType, one fallback entry with a null FileTypeId is
                    // returned, which GetFileTypeInfo will not reuse from its cache.
                    contentType = "application/octet-stream";
                    fileTypeId = null;
                    types.Add(new ContentTypeInfo(fileExt, fileTypeId, contentType));
                }
                else
                {
                    foreach (XmlElement itemNode in nl)
                    {
                        contentType = XmlUtils.GetItemProperty(itemNode, "mimetype");
                        fileTypeId = itemNode.GetAttribute("id");
                        // Items without a mimetype still count, defaulting to
                        // application/octet-stream but keeping their own id.
                        if (Operators.CompareString(contentType, string.Empty, false) == 0)
                        {
                            contentType = "application/octet-stream";
                        }
                        types.Add(new ContentTypeInfo(fileExt, fileTypeId, contentType));
                    }
                }
            }
            return types.ToArray();
        }

        private static string GetFileExt(string fileName)
        {
            string[] strArray = null;
            // Splits on every dot and takes the last piece only when there is at least one dot,
            // then lower-cases it; for example "Report.Tar.GZ" gives "gz", "README" gives "" and
            // "file." gives "".
            strArray = Strings.Split(fileName, ".", -1, CompareMethod.Binary);
            string fileExt = null;
            fileExt = string.Empty;
            int upperBound = 0;
            upperBound = Information.UBound(strArray, 1);
            if (upperBound > 0)
            {
                fileExt = strArray[upperBound];
            }
            return Strings.LCase(fileExt);
        }
    }
}
