/*
 * Builds a per-session identifier for the installation and uses it to ask a remote URL for the
 * latest AdHoc version. The identifier joins the license key, the site's base URL, the processor
 * count, the assembly version, a database description and the report count. It is then
 * DES-encrypted, Base64-encoded, URL-encoded and cached in the session. LatestVersion reads that
 * identifier on the request thread and starts a worker thread that downloads the version string.
 * It then waits up to five seconds on a named event that the worker sets, and yields null on
 * timeout or any failure.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Web;
using Teltera.AdHoc;
using Teltera.AdHoc.Database;
using System.Reflection;
using System.Threading;
using System.Net;

namespace Teltera.AdHoc
{
    class VersionChecker
    {
        private const string VersionCheckUrl = "http://www.vendor.example/Site/VersionCheck.aspx?id={0}";
        private const int TimeWaitSeconds = 5;

        /// <summary>
        /// The text goes through a StreamWriter (default encoding) into a DES CryptoStream whose
        /// key and IV are the ASCII bytes of two fixed strings, and the ciphertext collected in
        /// memory is returned as Base64.
        /// </summary>
        public static string Encrypt(string originalString)
        {
            Encoding encoding = Encoding.ASCII;
            DESCryptoServiceProvider cryptoService = new DESCryptoServiceProvider();
            using (MemoryStream resultStream = new MemoryStream())
            using (CryptoStream cryptoStream = new CryptoStream(resultStream, cryptoService.CreateEncryptor(encoding.GetBytes("CHANGEME"), encoding.GetBytes("CHANGEIV")), CryptoStreamMode.Write))
            using (StreamWriter streamWriter = new StreamWriter(cryptoStream))
            {
                streamWriter.Write(originalString);
                // The writer is flushed first so its buffered characters reach the crypto stream
                // before FlushFinalBlock pads and writes the last block.
                streamWriter.Flush();
                cryptoStream.FlushFinalBlock();
                streamWriter.Flush();
                // GetBuffer can return a larger internal array, so only the first Length bytes,
                // the ones actually written, are encoded.
                return Convert.ToBase64String(resultStream.GetBuffer(), 0, (int)resultStream.Length);
            }
        }

        /// <summary>
        /// Checks the latest version number of the AdHoc assembly on the vendor's site. This method will wait for up
        /// to 5 seconds until the version is retrieved. If the version
        /// check request fails (which may be the case if the server is behind
        /// a firewall or not connected to the Internet), a null value will be returned.
        /// </summary>
        public static Version LatestVersion
        {
            get
            {
                Version latestVersion = null;
                try
                {
                    // The event is created unsignaled with a name, and the worker finds it by that
                    // same name.
                    using (EventWaitHandle handle = new EventWaitHandle(false, EventResetMode.AutoReset, "LatestVersionThread"))
                    {
                        LatestVersionThread thread = new LatestVersionThread();
                        // ID is resolved here because it needs HttpContext.Current and the
                        // session, which a newly started thread does not have.
                        thread.Url = string.Format(VersionCheckUrl, ID);
                        Thread t = new Thread(thread.Start);
                        t.Start();

                        TimeSpan timeSpan = new TimeSpan(0, 0, TimeWaitSeconds);
                        // This is true only if the worker signals within the timeout. Otherwise
                        // the result stays null and the worker may still be running.
                        if (handle.WaitOne(timeSpan, false))
                        {
                            latestVersion = thread.Version;
                        }
                    }
                }
                catch
                {
                }

                // Null when the wait times out, when the worker fails before signaling, or when
                // anything above throws.
                return latestVersion;
            }
        }

        /// <summary>
        /// On the first call per session the identifier is built and stored under "MachineID", and
        /// later calls return the stored string.
        /// </summary>
        private static string ID
        {
            get
            {
                string id = HttpContext.Current.Session["MachineID"] as string;
                if (id != null)
                {
                    return id;
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    // For MSSQL this is the @@version query result, for Oracle a literal, and for
                    // any other driver its type name.
                    string dbDescription =
                        (AdHocContext.Driver.GetType() == typeof(MSSQLDriver)) ? (AdHocContext.Driver.GetScalar("select @@version")) as string
                        : (AdHocContext.Driver.GetType() == typeof(OracleDriver)) ? "Oracle"
                        : AdHocContext.Driver.GetType().ToString();
                    string url = HttpContext.Current.Request.Url.AbsoluteUri;
                    int index = url.IndexOf("?");
                    if (index >= 0)
                        url = url.Substring(0, index);
                    index = url.LastIndexOf("/");
                    if (index >= 0)
                        url = url.Substring(0, index);
                    StringBuilder currentLicenseKey = new StringBuilder(AdHocSettings.GetLicenseKey());
                    currentLicenseKey.AppendFormat(";{0}", url);
                    currentLicenseKey.AppendFormat(";{0}", LicenseManager.GetNumberOfProcessors());
                    currentLicenseKey.AppendFormat(";{0}", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                    currentLicenseKey.AppendFormat(";{0}", dbDescription);
                    // The count stays 0 if listing reports throws.
                    int availableReportCount = 0;
                    ReportInfo[] availableReports;
                    try
                    {
                        availableReports = AdHocSettings.AdHocConfig.ListReports();
                        availableReportCount = availableReports.Length;
                    }
                    catch (Exception)
                    {
                        // do nothing
                    }

                    currentLicenseKey.AppendFormat(";{0}", availableReportCount);
                    currentLicenseKey.Append("X");
                
                    string encrypted = Encrypt(currentLicenseKey.ToString());
                    // Base64 can contain '+', '/' and '=', which must be escaped before going into
                    // the query string.
                    id = HttpUtility.UrlEncode(encrypted);
                    HttpContext.Current.Session["MachineID"] = id;
                    return id;
                }
            }
        }

        /// <summary>
        /// Url is set before the thread starts, and Version is read by the caller only after the
        /// event is signaled.
        /// </summary>
        private class LatestVersionThread
        {
            public string Url;
            public Version Version;
            public void Start()
            {
                Version = null;
                try
                {
                    // If the caller has already timed out and disposed its handle, opening the
                    // event can throw, and the catch below absorbs it.
                    using (EventWaitHandle handle = EventWaitHandle.OpenExisting("LatestVersionThread"))
                    using (WebClient webClient = new WebClient())
                    {
                        Stream resultStream = webClient.OpenRead(Url);
                        string latestVersionString;
                        using (StreamReader streamReader = new StreamReader(resultStream))
                        {
                            latestVersionString = streamReader.ReadToEnd();
                        }
                        if (latestVersionString != null)
                        {
                            // A malformed version string throws here, so the event is never set
                            // and the caller times out with null.
                            Version = new Version(latestVersionString);
                        }
                    
                        // The signal comes after Version is assigned, so the waiting caller reads
                        // the downloaded value.
                        handle.Set();
                    }
                }
                catch
                {
                }
            }
        }
    }
}
