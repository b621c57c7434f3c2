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
using Xunit;

namespace Teltera.Tests
{
    /// <summary>
    /// The table behind the saved report set web/Reporting/Reports/Sales.xml, in MariaDB
    /// (database plmtest, user plm, as ./test.sh makes them).
    /// </summary>
    public class SalesData
    {
        internal static readonly string ConnectionString =
            Environment.GetEnvironmentVariable("PLM_MYSQL") ?? "Server=127.0.0.1;Port=3306;Database=plmtest;Uid=plm;Pwd=plm";

        public SalesData()
        {
            using (var connection = new MySqlConnection(ConnectionString))
            {
                connection.Open();
                Execute(connection, "CREATE TABLE IF NOT EXISTS tlt_sales (SaleID INT PRIMARY KEY, Region VARCHAR(40), Units INT, Price DECIMAL(10,2))");
                Execute(connection, "DELETE FROM tlt_sales");
                foreach (var row in new[] { new object[] { 1, "North", 3, 2.50m }, new object[] { 2, "South", 5, 1.20m }, new object[] { 3, "North", 2, 4.00m } })
                {
                    using (var command = new MySqlCommand("INSERT INTO tlt_sales (SaleID, Region, Units, Price) VALUES (@id, @region, @units, @price)", connection))
                    {
                        command.Parameters.AddWithValue("@id", row[0]);
                        command.Parameters.AddWithValue("@region", row[1]);
                        command.Parameters.AddWithValue("@units", row[2]);
                        command.Parameters.AddWithValue("@price", row[3]);
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        private static void Execute(MySqlConnection connection, string sql)
        {
            using (var command = new MySqlCommand(sql, connection))
                command.ExecuteNonQuery();
        }
    }

    /// <summary>
    /// The /Reporting application (rs.aspx and its services) over HTTP.
    /// </summary>
    public class ReportingServerTests : IClassFixture<SalesData>
    {
        private static readonly string BaseUrl = (Environment.GetEnvironmentVariable("PLM_BASE_URL") ?? "http://127.0.0.1:8780").TrimEnd('/') + "/Reporting/";

        private static readonly string[] SalesCsv = { "\"Region\",\"Units\"", "\"North\",\"3\"", "\"South\",\"5\"", "\"North\",\"2\"" };

        private static HttpClient NewSession()
        {
            var handler = new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = true };
            return new HttpClient(handler) { BaseAddress = new Uri(BaseUrl), Timeout = TimeSpan.FromMinutes(3) };
        }

        private static string[] Lines(string text)
        {
            return text.TrimStart('\uFEFF').Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public async Task SavedFilterLimitsRowsAndServicesOverrideIt()
        {
            using (var client = NewSession())
            {
                var filters = XDocument.Parse(await client.GetStringAsync("Report.asmx/GetFilterList?reportName=SalesNorth"));
                Assert.Equal("[{\"ColumnName\":\"Region\",\"Operator\":\"=\",\"Value\":\"North\"}]", filters.Root.Value);

                var south = XDocument.Parse(await client.GetStringAsync("ReportRenderer.asmx/ExportReportSetWithFilters?reportName=SalesNorth&output=CSV&filters="
                    + Uri.EscapeDataString("[{\"Value\":\"South\"}]")));
                Assert.Equal(new[] { SalesCsv[0], SalesCsv[2] }, Lines(Encoding.UTF8.GetString(Convert.FromBase64String(south.Root.Value))));
            }
        }

        [Fact]
        public async Task DiagnosticsPageShowsDriverAndStorage()
        {
            using (var client = NewSession())
            {
                var html = await client.GetStringAsync("rs.aspx");
                Assert.Contains("Teltera.AdHoc.Database.MySqlDriver", html);
                Assert.Contains("FileSystemAdHocConfig", html);
            }
        }

        [Fact]
        public async Task JsonApiDispatchesCommands()
        {
            using (var client = NewSession())
            {
                Assert.Equal("true", await client.GetStringAsync("rs.aspx?wscmd=checkreportsetexists&wsarg0=Sales"));
                Assert.Equal("false", await client.GetStringAsync("rs.aspx?wscmd=CheckReportSetExists&wsarg0=NoSuchReport"));
                var list = await client.GetStringAsync("rs.aspx?wscmd=GetReportListDataLite");
                Assert.Contains("\"Name\":\"Sales\"", list);
            }
        }

        [Fact]
        public async Task RendererServiceExportsReport()
        {
            using (var client = NewSession())
            {
                var xml = XDocument.Parse(await client.GetStringAsync("ReportRenderer.asmx/ExportReportSet?reportName=Sales&output=CSV"));
                var csv = Encoding.UTF8.GetString(Convert.FromBase64String(xml.Root.Value));
                Assert.Equal(SalesCsv, Lines(csv));

                var missing = XDocument.Parse(await client.GetStringAsync("ReportRenderer.asmx/ExportReportSet?reportName=NoSuchReport&output=CSV"));
                Assert.Equal("", missing.Root.Value);

                var notFound = XDocument.Parse(await client.GetStringAsync("ReportRenderer.asmx/RenderReportSet?reportName=NoSuchReport"));
                var filtered = XDocument.Parse(await client.GetStringAsync("ReportRenderer.asmx/RenderReportSetWithFilters?reportName=NoSuchReport&filters=%5B%5D"));
                Assert.Equal(notFound.Root.Value, filtered.Root.Value);
            }
        }

        /// <summary>
        /// A minimal SMTP server for one message: returns the whole conversation the client sent.
        /// </summary>
        internal static Task<string> ReceiveOneMail(TcpListener listener)
        {
            return Task.Run(() =>
            {
                var received = new StringBuilder();
                using (var tcp = listener.AcceptTcpClient())
                using (var stream = tcp.GetStream())
                using (var reader = new StreamReader(stream, Encoding.ASCII))
                using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
                {
                    writer.WriteLine("220 localhost");
                    bool data = false;
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        received.Append(line).Append("\r\n");
                        if (data)
                        {
                            if (line == ".") { data = false; writer.WriteLine("250 OK"); }
                            continue;
                        }
                        string verb = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line.ToUpperInvariant();
                        if (verb == "EHLO" || verb == "HELO") writer.WriteLine("250 localhost");
                        else if (verb == "DATA") { data = true; writer.WriteLine("354 go on"); }
                        else if (verb == "QUIT") { writer.WriteLine("221 bye"); break; }
                        else writer.WriteLine("250 OK");
                    }
                }
                return received.ToString();
            });
        }
    }
}
