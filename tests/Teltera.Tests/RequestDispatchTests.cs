using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Teltera.Tests.ReportingJobsTests;

namespace Teltera.Tests
{
    /// <summary>
    /// The wscmd commands that the engine's designers, viewers, controls and pages send to rs.aspx,
    /// each reaching its handler: same-name handlers by the set's kind and the arguments, and the
    /// commands sent under another name than their handler's.
    /// </summary>
    [Collection("OrderReports")]
    public class RequestDispatchTests
    {
        private readonly OrderReports reports;

        public RequestDispatchTests(OrderReports reports)
        {
            this.reports = reports;
        }

        internal static string Post(HttpClient client, string path, params string[] namesAndValues)
        {
            var form = Enumerable.Range(0, namesAndValues.Length / 2).Select(i => new KeyValuePair<string, string>(namesAndValues[2 * i], namesAndValues[2 * i + 1]));
            using (var response = client.PostAsync(path, new FormUrlEncodedContent(form)).Result)
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                return response.Content.ReadAsStringAsync().Result;
            }
        }

        /// <summary>
        /// TltbOrders saved under another name; with kind "InstantReport" its data source moves to
        /// the set, where the instant designer keeps it.
        /// </summary>
        private static string SaveCopy(string name, string attribute, string value)
        {
            var reportSet = XDocument.Load(Path.Combine(ReportingJobsTests.ReportsFolder(), "TltbOrders.xml"));
            reportSet.Root.SetAttributeValue(attribute, value);
            if (value == "InstantReport")
            {
                var joinedTables = reportSet.Root.Element("Report").Element("JoinedTables");
                joinedTables.Remove();
                reportSet.Root.AddFirst(joinedTables);
            }
            string file = Path.Combine(ReportingJobsTests.ReportsFolder(), name + ".xml");
            reportSet.Save(file);
            return file;
        }

        /// <summary>
        /// An instant report loads through the instant designer's LoadReportSet, is saved under a
        /// new name through SaveReportSet and loads again with its fields.
        /// </summary>
        [Fact]
        public void InstantReportIsSavedAndReloaded()
        {
            string file = SaveCopy("TltdInstant", "ReportSetDesigner", "InstantReport");
            string copy = Path.Combine(ReportingJobsTests.ReportsFolder(), "TltdInstantCopy.xml");
            try
            {
                using (var client = NewSession())
                {
                    var loaded = (JObject)JObject.Parse(GetOk(client, "rs.aspx?wscmd=LoadReportSet&wsarg0=TltdInstant"))["result"];
                    loaded["fields"] = loaded["activeFields"];
                    loaded["reportName"] = "TltdInstantCopy";
                    Assert.Equal("{\"telteraQueryStatus\":\"ok\"}", Post(client, "rs.aspx?wscmd=SaveReportSet", "wsarg0", loaded.ToString()));

                    var reloaded = JObject.Parse(GetOk(client, "rs.aspx?wscmd=LoadReportSet&wsarg0=TltdInstantCopy"));
                    Assert.Equal("ok", (string)reloaded["telteraQueryStatus"]);
                    string table = "[" + reports.Database + "].[tltb_orders]";
                    Assert.Equal(new[] { table + ".[Customer]", table + ".[Amount]" }, reloaded["result"]["activeFields"].Select(f => (string)f["sysname"]).ToArray());
                }
            }
            finally
            {
                File.Delete(file);
                File.Delete(copy);
            }
        }

        /// <summary>
        /// A dashboard loads through the dashboard's LoadReportSet, and its JSON with a format and
        /// an address goes to the dashboard's SendReportViaEmail.
        /// </summary>
        [Fact]
        public void DashboardIsLoadedAndMailedByItsOwnHandlers()
        {
            string file = SaveCopy("TltdBoard", "ReportSetType", "DashboardDesigner");
            var listener = new TcpListener(IPAddress.Loopback, 2526);
            listener.Start();
            try
            {
                var mail = ReportingServerTests.ReceiveOneMail(listener);
                using (var client = NewSession())
                {
                    var board = (JObject)JObject.Parse(GetOk(client, "rs.aspx?wscmd=LoadReportSet&wsarg0=TltdBoard&wsarg1=true"))["result"];
                    Assert.NotNull(board["tiles"]);
                    board["isDashboard"] = true;
                    Assert.Equal("{\"telteraQueryStatus\":\"ok\"}", Post(client, "rs.aspx?wscmd=SendReportViaEmail", "wsarg0", board.ToString(), "wsarg1", "CSV", "wsarg2", "board@example.test"));
                }
                Assert.True(mail.Wait(TimeSpan.FromMinutes(1)));
                Assert.Contains("RCPT TO:<board@example.test>", mail.Result);
                Assert.Contains("filename=TltdBoard.csv", mail.Result);
            }
            finally
            {
                listener.Stop();
                File.Delete(file);
            }
        }

        /// <summary>
        /// A report set that can't be read: its error is in the history the Settings page links to,
        /// and in the encrypted records of a maintenance session, which ends on request.
        /// </summary>
        [Fact]
        public void FailedLoadIsInTheErrorHistoryAndTheMaintenanceLog()
        {
            string file = Path.Combine(ReportingJobsTests.ReportsFolder(), "TltdBroken.xml");
            File.WriteAllText(file, "<ReportSet><Broken /></ReportSet>");
            var aes = new AesManaged { Key = Enumerable.Range(0, 16).Select(i => (byte)i).ToArray(), IV = Enumerable.Range(16, 16).Select(i => (byte)i).ToArray() };
            try
            {
                using (var client = NewSession())
                {
                    Assert.Equal("OK", GetOk(client, "rs.aspx?wscmd=initiatemaintenancesession&wsarg0=" + Uri.EscapeDataString(Convert.ToBase64String(aes.Key))
                        + "&wsarg1=" + Uri.EscapeDataString(Convert.ToBase64String(aes.IV)) + "&wsarg2=TltdBroken"));
                    GetOk(client, "rs.aspx?wscmd=LoadReportSet&wsarg0=TltdBroken");

                    Assert.Contains(".Name={TltdBroken}", GetOk(client, "rs.aspx?wscmd=showrecordederrors"));
                    var records = GetOk(client, "rs.aspx?wscmd=maintenancesessioncmd&wsarg0=getlog").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(record => Convert.FromBase64String(record.Split('#')[1]))
                        .Select(cipher => Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length)));
                    Assert.Contains(records, record => record.StartsWith("[") && record.Contains("ERROR") && record.Contains("TltdBroken"));

                    Assert.Equal("OK", GetOk(client, "rs.aspx?wscmd=invalidatemaintenancesession"));
                    Assert.Equal("Unavailable", GetOk(client, "rs.aspx?wscmd=maintenancesessioncmd&wsarg0=getlog"));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The ReportPart control's request: one part of a saved set, rendered alone.
        /// </summary>
        [Fact]
        public void ReportPartIsRenderedAlone()
        {
            using (var client = NewSession())
            {
                var html = GetOk(client, "rs.aspx?wscmd=renderedreportpart&wsarg0=TltbOrders&wsarg1=Detail&wsarg2=alonenext&wsarg3=&wsarg4=");
                Assert.Contains("<td align=\"left\">Alfreds</td><td align=\"right\">120.5</td>", html);
            }
        }

        /// <summary>
        /// The data-source editors post their form: an alias typed in renames the table in the set's
        /// SQL (the SQL tab's query), and the simple and advanced buttons switch the set's mode.
        /// </summary>
        [Fact]
        public void DataSourceEditorsRenameAndSwitchTheCurrentSet()
        {
            string file = SaveCopy("TltdDesign", "ReportSetDesigner", "InstantReport");
            try
            {
                using (var client = NewSession())
                {
                    Assert.Equal("\"OK\"", GetOk(client, "rs.aspx?wscmd=SetCurrentReportSet&wsarg0=TltdDesign"));
                    Assert.Equal("OK", Post(client, "rs.aspx?wscmd=postreportsetdata&wsarg0=updatealiases", "ReportDesigner_jtc_OldTableAlias0", "", "ReportDesigner_jtc_TableAlias0", "o"));
                    Assert.Contains("FROM `" + reports.Database + "`.`tltb_orders` AS `o`", GetOk(client, "rs.aspx?wscmd=getreportsetsqlquery"));

                    foreach (var mode in new[] { "switchtosimple:True", "switchtoadvanced:False" })
                    {
                        Assert.Equal("OK", Post(client, "rs.aspx?wscmd=postreportsetdata&wsarg0=" + mode.Split(':')[0]));
                        GetOk(client, "rs.aspx?wscmd=SaveCurrentReportSet&wsarg0=TltdDesign");
                        Assert.Equal(mode.Split(':')[1], XDocument.Load(file).Root.Attribute("CheckBoxDataSources").Value);
                    }
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The SQL editor's buttons: the SQL posted becomes the set's own and the set is rendered
        /// (the driver runs it only under a key that allows SQL); the data sources are named.
        /// </summary>
        [Fact]
        public void SqlEditorTakesThePostedSqlAndNamesTheDataSources()
        {
            string file = Path.Combine(ReportingJobsTests.ReportsFolder(), "TltdCustom.xml");
            string sql = "SELECT Customer, Amount FROM tltb_orders WHERE Amount > 100";
            try
            {
                using (var client = NewSession())
                {
                    GetOk(client, "rs.aspx?wscmd=SetCurrentReportSet&wsarg0=TltbOrders");
                    Assert.Contains("<td align=\"left\">Alfreds</td>", Post(client, "rs.aspx?wscmd=runcustomdatasource", "ReportDesigner_sqleditor_CustomSQL", sql));
                    GetOk(client, "rs.aspx?wscmd=SaveCurrentReportSet&wsarg0=TltdCustom");
                    Assert.Equal(sql, Encoding.UTF8.GetString(Convert.FromBase64String(XDocument.Load(file).Root.Attribute("CustomSQL").Value)));

                    Assert.Contains("tltb_orders - [" + reports.Database + "].[tltb_orders]", GetOk(client, "rs.aspx?wscmd=finddatasourcesnames").Split(new[] { "<br>" }, StringSplitOptions.None));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
