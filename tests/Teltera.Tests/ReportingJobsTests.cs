using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace Teltera.Tests
{
    /// <summary>
    /// The engine's jobs from the /Reporting start over HTTP: the viewer page, grand totals in the
    /// HTML grid, the designer's JSON API, the AdHocManager service and the scheduler console (001).
    /// </summary>
    [Collection("OrderReports")]
    public class ReportingJobsTests
    {
        private static readonly string BaseUrl = (Environment.GetEnvironmentVariable("PLM_BASE_URL") ?? "http://127.0.0.1:8780").TrimEnd('/') + "/Reporting/";

        private readonly OrderReports reports;

        public ReportingJobsTests(OrderReports reports)
        {
            this.reports = reports;
        }

        internal static HttpClient NewSession()
        {
            return new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(BaseUrl), Timeout = TimeSpan.FromMinutes(3) };
        }

        internal static string GetOk(HttpClient client, string path)
        {
            using (var response = client.GetAsync(path).Result)
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                return response.Content.ReadAsStringAsync().Result;
            }
        }

        /// <summary>
        /// ReportViewer.aspx hosts the viewer control: its toolbar and filter labels come from the
        /// engine's string table, the grid holds the saved report's rows; an unknown name is told.
        /// </summary>
        [Fact]
        public void ViewerPageShowsTheSavedReportUnderItsLabels()
        {
            using (var client = NewSession())
            {
                var html = GetOk(client, "ReportViewer.aspx?rn=TltbOrders");
                Assert.Contains("Preview results", html);
                Assert.Contains(">Update results</a>", html);
                Assert.Contains("<td align=\"left\">Alfreds</td><td align=\"right\">120.5</td>", html);

                Assert.Contains("Report not found", GetOk(client, "rs.aspx?rn=NoSuchReport"));
            }
        }

        /// <summary>
        /// A grouped report with totals ends with its grand total in the HTML grid and in the
        /// Excel export, but not on a page that stops at its top (rows may follow).
        /// </summary>
        [Fact]
        public void GrandTotalEndsTheGridOnlyWhenEveryRowIsIn()
        {
            using (var client = NewSession())
            {
                var html = GetOk(client, "rs.aspx?rn=TltbRegionTotals");
                Assert.True(html.IndexOf(">South<", StringComparison.Ordinal) < html.IndexOf("245.75", StringComparison.Ordinal));

                var firstPage = GetOk(client, "rs.aspx?rn=TltbRegionTotals&resultCount=1&results=1-1");
                Assert.Contains(">North<", firstPage);
                Assert.DoesNotContain(">South<", firstPage);
                Assert.DoesNotContain("245.75", firstPage);

                // The Excel export is the HTML grid too: it ends with the total after the last row, not with an error past it.
                using (var response = client.GetAsync("rs.aspx?rn=TltbRegionTotals&output=XLS(MIME)").Result)
                {
                    Assert.Equal("application/vnd.ms-excel", response.Content.Headers.ContentType.MediaType);
                    var xls = response.Content.ReadAsStringAsync().Result;
                    Assert.DoesNotContain("Index was out of range", xls);
                    Assert.True(xls.IndexOf(">North<", StringComparison.Ordinal) < xls.IndexOf(">South<", StringComparison.Ordinal));
                    Assert.Contains("245.75", xls);
                }
            }
        }

        /// <summary>
        /// The designer's calls: option lists for a field, a preview of the fields picked (one data
        /// source, sorted, with totals), then the same set generated, saved, exported and deleted.
        /// </summary>
        [Fact]
        public void DesignerApiPreviewsSavesAndDeletesAReport()
        {
            string table = "[" + reports.Database + "].[tltb_orders]";
            string saved = Path.Combine(ReportsFolder(), "TltfDesigned.xml");
            try
            {
                using (var client = NewSession())
                {
                    var operators = GetOk(client, "rs.aspx?cmd=GetOptionsByPath&p=OPERATORLIST&typeGroup=String");
                    Assert.Contains("{\"value\":\"LessThan\",\"text\":\"Is less than\"}", operators);

                    string design = "{\"DsList\":[\"" + table + "\"],\"FldList\":[\"" + table + ".[Customer]\",\"" + table + ".[Amount]\"],"
                        + "\"OrdList\":[1,2],\"WidthList\":[0,0],\"FldOpts\":[null,null],\"SortsList\":[0,-1],\"Filters\":[],\"SubtotalsAdded\":true}";
                    var preview = Post(client, "rs.aspx?wscmd=GetReportPreview", design);
                    int alfreds = preview.IndexOf(">Alfreds<", StringComparison.Ordinal), chopSuey = preview.IndexOf(">Chop-suey<", StringComparison.Ordinal);
                    Assert.True(alfreds > 0 && alfreds < chopSuey && chopSuey < preview.IndexOf("245.75", StringComparison.Ordinal), preview);

                    Assert.Contains("\"Value\":\"OK\"", Post(client, "rs.aspx?wscmd=GenerateReportSet", design));
                    Assert.Contains("\"Value\":\"OK\"", GetOk(client, "rs.aspx?wscmd=SaveCurrentReportSet&wsarg0=TltfDesigned"));
                    Assert.True(File.Exists(saved));
                    var csv = GetOk(client, "rs.aspx?rn=TltfDesigned&output=CSV").TrimStart('\uFEFF').Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                    Assert.Equal(new[] { "\"Customer\",\"Amount\"", "\"Alfreds\",\"120.50\"", "\"Chop-suey\",\"75.25\"", "\"Bottom-Dollar\",\"40.00\"", "\"Du monde\",\"10.00\"", "\"\",\"245.75\"" }, csv);

                    GetOk(client, "rs.aspx?wscmd=DeleteReportSet&wsarg0=TltfDesigned");
                    Assert.False(File.Exists(saved));
                    Assert.Equal("false", GetOk(client, "rs.aspx?wscmd=CheckReportSetExists&wsarg0=TltfDesigned"));
                }
            }
            finally
            {
                File.Delete(saved);
            }
        }

        private static string Post(HttpClient client, string path, string wsarg0)
        {
            using (var response = client.PostAsync(path, new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("wsarg0", wsarg0) })).Result)
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                return response.Content.ReadAsStringAsync().Result;
            }
        }

        /// <summary>
        /// AdHocManager.asmx, called first in a session, reads the application's settings and
        /// describes the data sources of its database with their fields.
        /// </summary>
        [Fact]
        public void ManagerServiceDescribesTheDataSources()
        {
            using (var client = NewSession())
            {
                var data = XDocument.Parse(GetOk(client, "AdHocManager.asmx/GetFullDatasources"));
                XNamespace ns = "http://teltera.com/";
                var source = data.Descendants(ns + "DataSourceInfo").Single(d => (string)d.Element(ns + "Id") == "[" + reports.Database + "].[tltb_orders]");
                Assert.Equal(new[] { "Amount", "Customer", "OrderID", "Region" }, source.Descendants(ns + "FieldInfo").Select(f => (string)f.Element(ns + "Na")).ToArray());
            }
        }

        /// <summary>
        /// The scheduler console (001) asks rs.aspx to run the reports due within a minute: the due
        /// report set is mailed as a PDF and its schedule moves on.
        /// </summary>
        [Fact]
        public void SchedulerConsoleMailsTheDueReportAsPdf()
        {
            string scheduled = Path.Combine(ReportsFolder(), "TltfScheduled.xml");
            var reportSet = XDocument.Load(Path.Combine(ReportsFolder(), "TltbOrders.xml"));
            reportSet.Root.SetAttributeValue("ID", Guid.NewGuid().ToString());
            reportSet.Root.SetAttributeValue("Schedule", DateTime.Now.AddHours(-1).ToString("yyyy-MM-dd HH:mm:ss"));
            reportSet.Root.SetAttributeValue("Recipients", "orders@example.test");
            reportSet.Root.SetAttributeValue("RepeatType", "EveryDay");
            reportSet.Root.SetAttributeValue("SendEmailAs", "PDF");
            reportSet.Save(scheduled);
            var listener = new TcpListener(IPAddress.Loopback, 2526);
            listener.Start();
            try
            {
                var mail = ReportingServerTests.ReceiveOneMail(listener);
                var console = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JalraNia.exe") + "\" " + BaseUrl + "rs.aspx 1")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                };
                string output;
                using (var process = Process.Start(console))
                {
                    output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                }
                Assert.Contains("TltfScheduled: sent to orders@example.test", output);
                Assert.DoesNotContain("TltbOrders: ", output);

                Assert.True(mail.Wait(TimeSpan.FromMinutes(1)));
                Assert.Contains("RCPT TO:<orders@example.test>", mail.Result);
                Assert.Contains("filename=TltfScheduled.pdf", mail.Result);
                var pdf = mail.Result.Split(new[] { "\r\n\r\n" }, StringSplitOptions.None)
                    .Select(part => part.Replace("\r\n", "").Trim('.', ' '))
                    .FirstOrDefault(part => part.StartsWith("JVBERi0", StringComparison.Ordinal));
                Assert.NotNull(pdf);

                Assert.True(DateTime.Parse(XDocument.Load(scheduled).Root.Attribute("Schedule").Value) > DateTime.Now);
            }
            finally
            {
                listener.Stop();
                File.Delete(scheduled);
            }
        }

        /// <summary>
        /// The viewer's "send by e-mail" (wscmd=SendReportViaEmail): the current report set goes
        /// to the recipient in the chosen format, grand total included.
        /// </summary>
        [Fact]
        public void CurrentReportIsMailedInTheChosenFormat()
        {
            var listener = new TcpListener(IPAddress.Loopback, 2526);
            listener.Start();
            try
            {
                var mail = ReportingServerTests.ReceiveOneMail(listener);
                using (var client = NewSession())
                {
                    Assert.Equal("\"OK\"", GetOk(client, "rs.aspx?wscmd=SetCurrentReportSet&wsarg0=TltbRegionTotals"));
                    Assert.Equal("\"OK\"", GetOk(client, "rs.aspx?wscmd=SendReportViaEmail&wsarg0=CSV&wsarg1=boss@example.test"));
                }
                Assert.True(mail.Wait(TimeSpan.FromMinutes(1)));
                Assert.Contains("RCPT TO:<boss@example.test>", mail.Result);
                var csv = mail.Result.Split(new[] { "\r\n\r\n" }, StringSplitOptions.None)
                    .Select(part => part.Replace("\r\n", "").Split('-')[0].Trim('.', ' '))
                    .Select(part => { try { return Encoding.UTF8.GetString(Convert.FromBase64String(part)); } catch (FormatException) { return null; } })
                    .FirstOrDefault(text => text != null && text.Contains("Region"));
                Assert.Equal("\"Region\",\"Amount\"\r\n\"North\",\"195.75\"\r\n\"South\",\"50\"\r\n\"\",\"245.75\"", csv.Trim('\uFEFF', '\r', '\n'));
            }
            finally
            {
                listener.Stop();
            }
        }

        internal static string ReportsFolder()
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string reportsFolder = Path.Combine(dir.FullName, "web", "Reporting", "Reports");
                if (Directory.Exists(reportsFolder))
                    return reportsFolder;
            }
            throw new DirectoryNotFoundException("web/Reporting/Reports");
        }

        /// <summary>
        /// The viewer page keeps a filter that is not a parameter of the report out of sight: its
        /// row is still sent, hidden, so the filter goes on applying.
        /// </summary>
        [Fact]
        public void ViewerHidesAFilterThatIsNotAParameter()
        {
            using (var client = NewSession())
            {
                var html = GetOk(client, "ReportViewer.aspx?rn=TltbOrdersOver50");
                int row = html.IndexOf("<tr style='display:none'>");
                Assert.True(row >= 0);
                Assert.Contains("<option value=\"GreaterThan\" selected", html.Substring(row, html.IndexOf("</tr>", row) - row));
                Assert.DoesNotContain("<tr class=\"teltera-field iz-row-even\">", html);
            }
        }
    }
}
