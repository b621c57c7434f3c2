/*
 * Tests more of the reporting engine's HTTP services on the shared OrderReports fixture and a
 * second table, tlte_archive, that each test instance refills with two rows. Most tests open their
 * own session with NewSession and call pages through GetOk and Post from the static imports. They
 * cover data-source visibility, PDF output, scheduled mail to two recipients, a report template
 * launched on another table, spell checking and the web service proxy page. The mail test also
 * writes its own report file and listens on a fixed loopback port, and removes both when it is
 * done.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using MySqlConnector;
using Newtonsoft.Json.Linq;
using Xunit;
using static Teltera.Tests.ReportingJobsTests;
using static Teltera.Tests.RequestDispatchTests;

namespace Teltera.Tests
{
    /// <summary>
    /// The engine's services around the reports, over HTTP on the order reports and an archive
    /// table of the same shape: data-source visibility, the watermarked PDF, mail to several
    /// recipients, report templates, spell check and the web service proxy page.
    /// </summary>
    [Collection("OrderReports")]
    public class EngineServicesTests
    {
        private readonly OrderReports reports;

        /// <summary>
        /// xUnit creates a new instance for every test, so the archive rows are reset before each
        /// one; clear=1 then makes the engine reread its schema so that tlte_archive is known.
        /// </summary>
        public EngineServicesTests(OrderReports reports)
        {
            this.reports = reports;
            using (var connection = new MySqlConnection(reports.ConnectionString))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = "CREATE TABLE IF NOT EXISTS tlte_archive (OrderID INT PRIMARY KEY, Customer VARCHAR(50), Amount DECIMAL(10,2));"
                    + "DELETE FROM tlte_archive; INSERT INTO tlte_archive VALUES (1, 'Ernst', 300.00), (2, 'Folies', 20.00);";
                command.ExecuteNonQuery();
            }
            reports.Get("clear=1");
        }

        /// <summary>
        /// Same splitting as OrderReports.Csv: byte-order mark and trailing breaks removed, CRLF
        /// and LF lines both accepted.
        /// </summary>
        private static string[] Lines(string text)
        {
            return text.Trim('\uFEFF', '\r', '\n').Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
        }

        /// <summary>
        /// A data source hidden through AdHocManager.asmx leaves the designer's schema of the session.
        /// </summary>
        [Fact]
        public void HiddenDataSourceLeavesTheDesignersSchema()
        {
            using (var client = NewSession())
            {
                // The archive table must show up first, so its absence afterwards comes from the
                // visibility update.
                Assert.Contains("\"name\":\"tlte_archive\"", GetOk(client, "rs.aspx?wscmd=GetSchema&wsarg0=true"));
                // Vi 1 keeps tltb_orders visible and Vi 0 hides tlte_archive.
                string visibility = "[{\"Id\":\"[" + reports.Database + "].[tltb_orders]\",\"Vi\":1},{\"Id\":\"[" + reports.Database + "].[tlte_archive]\",\"Vi\":0}]";
                Assert.Contains("<Value>OK</Value>", Post(client, "AdHocManager.asmx/UpdateVisibility", "visibilityJson", visibility, "forFields", "false"));

                var schema = GetOk(client, "rs.aspx?wscmd=GetSchema&wsarg0=true");
                Assert.Contains("\"name\":\"tltb_orders\"", schema);
                Assert.DoesNotContain("\"name\":\"tlte_archive\"", schema);
            }
        }

        /// <summary>
        /// Without a licence key the PDF export carries the watermark image the engine puts in its HTML.
        /// </summary>
        [Fact]
        public void UnlicensedPdfCarriesTheWatermarkImage()
        {
            using (var client = NewSession())
            using (var response = client.GetAsync("rs.aspx?rn=TltbOrders&output=PDF").Result)
            {
                // Decoding the bytes as ASCII is enough to search for the PDF header and an image
                // object marker.
                var pdf = Encoding.ASCII.GetString(response.Content.ReadAsByteArrayAsync().Result);
                Assert.StartsWith("%PDF-", pdf);
                Assert.Contains("/Subtype/Image", pdf);
            }
        }

        /// <summary>
        /// A scheduled report for two recipients: each gets the whole CSV attachment.
        /// </summary>
        [Fact]
        public void ScheduledReportReachesEveryRecipientWithItsAttachment()
        {
            // Copies the plain order report set with a new ID, a daily repeat and a schedule one
            // hour in the past, so running the scheduled reports sends it.
            string scheduled = Path.Combine(ReportingJobsTests.ReportsFolder(), "TlteScheduled.xml");
            var reportSet = XDocument.Load(Path.Combine(ReportingJobsTests.ReportsFolder(), "TltbOrders.xml"));
            reportSet.Root.SetAttributeValue("ID", Guid.NewGuid().ToString());
            reportSet.Root.SetAttributeValue("Schedule", DateTime.Now.AddHours(-1).ToString("yyyy-MM-dd HH:mm:ss"));
            reportSet.Root.SetAttributeValue("Recipients", "first@example.test;second@example.test");
            reportSet.Root.SetAttributeValue("RepeatType", "EveryDay");
            reportSet.Root.SetAttributeValue("SendEmailAs", "CSV");
            reportSet.Save(scheduled);
            // The engine must deliver its mail to port 2526. The listener starts before the run so
            // that neither mail arrives before anyone is listening.
            var listener = new TcpListener(IPAddress.Loopback, 2526);
            listener.Start();
            try
            {
                // Both receives run in sequence on one task, the first result expected for the
                // first recipient; the Wait below caps the test at one minute.
                var mails = Task.Run(() => new[] { ReportingServerTests.ReceiveOneMail(listener).Result, ReportingServerTests.ReceiveOneMail(listener).Result });
                using (var client = NewSession())
                    Assert.Contains("TlteScheduled: sent to first@example.test;second@example.test", GetOk(client, "rs.aspx?run_scheduled_reports=1"));

                Assert.True(mails.Wait(TimeSpan.FromMinutes(1)));
                Assert.Contains("RCPT TO:<first@example.test>", mails.Result[0]);
                Assert.Contains("RCPT TO:<second@example.test>", mails.Result[1]);
                foreach (var mail in mails.Result)
                {
                    // Splits each mail at blank lines, strips line breaks and everything from the
                    // first '-', then keeps the first part that decodes from base64 to text
                    // containing 'Customer'. Parts that are not base64 throw FormatException and
                    // are skipped as null.
                    var csv = mail.Split(new[] { "\r\n\r\n" }, StringSplitOptions.None)
                        .Select(part => part.Replace("\r\n", "").Split('-')[0].Trim('.', ' '))
                        .Select(part => { try { return Encoding.UTF8.GetString(Convert.FromBase64String(part)); } catch (FormatException) { return null; } })
                        .FirstOrDefault(text => text != null && text.Contains("Customer"));
                    // csv ?? "" makes a mail without the attachment fail on the comparison rather
                    // than with a null reference.
                    Assert.Equal(new[] { "\"Customer\",\"Amount\"", "\"Alfreds\",\"120.5\"", "\"Bottom-Dollar\",\"40\"", "\"Chop-suey\",\"75.25\"", "\"Du monde\",\"10\"" }, Lines(csv ?? ""));
                }
            }
            finally
            {
                // Runs even when an assertion fails, so the port and the scheduled report file are
                // not left behind.
                listener.Stop();
                File.Delete(scheduled);
            }
        }

        /// <summary>
        /// A report used as a template (GetUsedTypes, then LaunchReport with a column for each
        /// id) reads the columns given, its filter included, from their table.
        /// </summary>
        [Fact]
        public void LaunchedTemplateReadsTheSubstitutedTable()
        {
            using (var client = NewSession())
            {
                // Each field template of the report gets an archive column by its TypeGroup: 0
                // maps to Amount and any other value to Customer.
                var templates = JObject.Parse(GetOk(client, "rs.aspx?wscmd=GetUsedTypes&wsarg0=TltbOrdersOver50"))["FieldTemplates"];
                var assignations = templates.Select(t => new JArray((string)t["Id"],
                    "[" + reports.Database + "].[tlte_archive].[" + ((int)t["TypeGroup"] == 0 ? "Amount" : "Customer") + "]", "0"));
                var launch = new JObject { ["ReportName"] = "TltbOrdersOver50", ["Assignations"] = new JArray(assignations) };
                Assert.Contains("\"Value\":\"OK\"", Post(client, "rs.aspx?wscmd=LaunchReport", "wsarg0", launch.ToString()));

                // The report's Amount > 50 filter now reads tlte_archive, so Ernst 300 passes and
                // Folies 20 does not; the CSV is fetched without rn, from the session's launched
                // report.
                Assert.Equal(new[] { "\"Customer\",\"Amount\"", "\"Ernst\",\"300\"" }, Lines(GetOk(client, "rs.aspx?output=CSV")));
            }
        }

        /// <summary>
        /// The spell checker (wscmd=SpellCheckerCommand) finds the misspelt words and suggests others.
        /// </summary>
        [Fact]
        public void MisspeltWordsComeBackWithSuggestions()
        {
            using (var client = NewSession())
            {
                // Both misspelt words come back in sentence order inside a single array.
                Assert.Equal("{\"outcome\":\"success\",\"data\":[[\"sentense\",\"rigth\"]]}",
                    GetOk(client, "rs.aspx?wscmd=SpellCheckerCommand&wsarg0=get_incorrect_words&wsarg1=" + Uri.EscapeDataString("This sentense is rigth")));
                Assert.Contains("\"sentence\"", GetOk(client, "rs.aspx?wscmd=SpellCheckerCommand&wsarg0=get_suggestions&wsarg1=sentense"));
            }
        }

        /// <summary>
        /// WebServiceProxy.aspx calls a method of the engine's web services with the posted values.
        /// </summary>
        [Fact]
        public void ProxyPageCallsTheRendererService()
        {
            using (var client = NewSession())
            {
                // The report name and output are posted as form values to ExportReportSet, and the
                // rows must match the direct CSV export of the same filtered set.
                var csv = Post(client, "WebServiceProxy.aspx?wscmd=WebService&serviceName=ReportRenderer&method=ExportReportSet&output=CSV", "reportName", "TltbOrdersOver50", "output", "CSV");
                Assert.Equal(new[] { "\"Customer\",\"Amount\"", "\"Alfreds\",\"120.5\"", "\"Chop-suey\",\"75.25\"" }, Lines(csv));
            }
        }
    }
}
