/*
 * Triggers scheduled report runs on a web server from the command line. It reads the server URL
 * and optional prefixed flags from the arguments, builds one query string, and sends a single GET
 * through a WebClient whose requests have PreAuthenticate set. It prints the response with HTML
 * line breaks turned into newlines, or the exception message if the request fails.
 */
using System;
using System.Net;
using System.IO;
using System.Web;

namespace JalraNia
{
    class Program
    {
        public class CustomWebClient : WebClient
        {
            /// <summary>
            /// Every request this client opens gets PreAuthenticate set to true, alongside whatever
            /// credentials Main assigns.
            /// </summary>
            protected override WebRequest GetWebRequest(Uri address)
            {
                WebRequest result = base.GetWebRequest(address);
                result.PreAuthenticate = true;
                return result;
            }
        }

        static void Main(string[] args)
        {
            // The handler is added to the process-wide ServicePointManager and accepts a
            // certificate only when there are no SSL policy errors.
            System.Net.ServicePointManager.ServerCertificateValidationCallback +=
                (se, cert, chain, sslerror) =>
                {
                    return sslerror == System.Net.Security.SslPolicyErrors.None;
                };

            // The first argument must be the server page URL; without it only the usage text is
            // printed.
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: JalraNia ResponseServerPath [Minutes] [u:WinFormsUserName] [p:WinFormsPassword] [izu:TelteraUserName] [izp:TelteraPassword] [t:tenant 1,tenant 2,...,tenant]\nSample: JalraNia http://domain.com/reports/rs.aspx 1 u:Admin p:123 izu:John izp:pwd \"t:tenant 1,tenant 2,...,tenant N\"\n\n  Minutes - amount of minutes to be added to current moment\n    of time before comparison with reports Schedule values\n  u - username for bypassing forms authentication on website\n  p - password for bypassing forms authentication on website\n  izu - username for bypassing teltera authentication enabled\n    by RequireLogin setting (must be handled by custom code)\n  izp - password for bypassing teltera authentication enabled\n    by RequireLogin setting (must be handled by custom code)\n  t - comma-separated tenant names from teltera security on site.\n    Scheduler will run on behalf of each tenant name one-by-one\n");
                return;
            }

            int min;
            string url = args[0];
            string minString = "1";
            string authUserName = "";
            string authPassword = "";
            string tenants = "";
            string izUserName = "";
            string izPassword = "";

            // Flags may come in any order from index 1 on. A repeated flag keeps its last value,
            // and an argument that is neither a known prefix nor an integer is ignored.
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i].StartsWith("u:"))
                {
                    authUserName = args[i].Substring(2);
                }
                else if (args[i].StartsWith("p:"))
                {
                    authPassword = args[i].Substring(2);
                }
                else if (args[i].StartsWith("t:"))
                {
                    tenants = args[i].Substring(2);
                }
                else if (args[i].StartsWith("izu:"))
                {
                    izUserName = args[i].Substring(4);
                }
                else if (args[i].StartsWith("izp:"))
                {
                    izPassword = args[i].Substring(4);
                }
                else if (Int32.TryParse(args[i], out min))
                {
                    // The integer's text is passed through as typed, so "-5" is sent as "-5".
                    minString = args[i];
                }
            }

            string msg;

            try
            {
                using (CustomWebClient wc = new CustomWebClient())
                {
                    // Explicit credentials are used only when both a user name and a password are
                    // given; otherwise the process's default credentials are sent.
                    if (!string.IsNullOrEmpty(authUserName) && !string.IsNullOrEmpty(authPassword))
                    {
                        NetworkCredential networkCredential = new NetworkCredential(authUserName, authPassword);
                        wc.UseDefaultCredentials = false;
                        wc.Credentials = networkCredential;
                    }
                    else
                    {
                        wc.UseDefaultCredentials = true;
                    }

                    // The placeholders are ordered {3}{4}{2}, so izUser and izPassword come before
                    // tenants. For example, "rs.aspx 1 izu:John" yields
                    // "rs.aspx?run_scheduled_reports=1&izUser=John". The tenant list is appended
                    // as typed.
                    string URL = string.Format("{0}?run_scheduled_reports={1}{3}{4}{2}", url, minString,
                        string.IsNullOrEmpty(tenants) ? "" : "&tenants=" + tenants, string.IsNullOrEmpty(izUserName) ? "" : "&izUser=" + HttpUtility.UrlEncode(izUserName),
                        string.IsNullOrEmpty(izPassword) ? "" : "&izPassword=" + HttpUtility.UrlEncode(izPassword));
                    Stream data = wc.OpenRead(URL);
                    using (StreamReader reader = new StreamReader(data))
                    {
                        // Both "<br>" and "<br/>" forms are replaced, so the server's output
                        // prints as plain lines.
                        msg = reader.ReadToEnd().Replace("<br>", Environment.NewLine).Replace("<br/>", Environment.NewLine);
                    }
                    data.Close();
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether network, HTTP error or certificate rejection, replaces the
                // output with this message.
                msg = "Can not schedule reports: " + ex.Message;
            }

            Console.Write(msg);
        }
    }
}
