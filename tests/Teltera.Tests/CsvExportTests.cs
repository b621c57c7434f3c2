using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Xml.Linq;
using MySqlConnector;
using Xunit;

namespace Teltera.Tests
{
    /// <summary>
    /// An order table in the MariaDB database of the /Reporting application and report sets over
    /// it stored as XML files of the application (its Teltera.config names both).
    /// </summary>
    public class OrderReports : IDisposable
    {
        static readonly string[] Names = { "TltbOrders", "TltbOrdersOver50", "TltbOrdersByAmount", "TltbRegionTotals" };

        public readonly HttpClient Client;
        public readonly string ConnectionString;
        public readonly string Database;

        static string BaseUrl
        {
            get { return (Environment.GetEnvironmentVariable("PLM_BASE_URL") ?? "http://127.0.0.1:8780").TrimEnd('/') + "/Reporting/"; }
        }

        const string Selection = "<Selection ColumnName=\"[{0}].[tltb_orders].[{1}]\" ColumnSql=\"\" Description=\"{1}\" Definition=\"\" FormatString=\"{{0}}\" GroupBy=\"{4}\" OrderType=\"{2}\" WidthSettedManually=\"False\" Width=\"\" Separator=\"False\" Visible=\"True\" Gradient=\"False\" InsertZeroValues=\"False\" AggregateFunction=\"{3}\" Justification=\"NotSet\" LabelJustification=\"Center\" Master=\"False\" GaugeValuesInCurrencyFormat=\"False\" Operator=\"None\" AliasTable=\"\" ShouldBeFormatted=\"True\" TargetReport=\"\" GaugeTargetReport=\"\" GaugeTargetEffect=\"\" Url=\"\" SubtotalTitle=\"\" ValueString=\"\" SubtotalFunction=\"DEFAULT\" SubtotalExpression=\"\" IsItalic=\"False\" IsBold=\"False\" IsMultilineHeader=\"False\" Coefficient=\"\" ExpressionType=\"...\" GroupByExpression=\"False\" ColumnGroup=\"\" PageBreak=\"False\" />";
        const string Options = "<Options Distinct=\"False\" Top=\"-2147483648\" StoreResults=\"False\" SelectVisibleColumns=\"True\" ChartTypeName=\"\" AddGrandTotals=\"{0}\" AddPivotTotals=\"False\" TotalsFunction=\"None\" Invert=\"False\" FieldValue=\"False\" AddDeltas=\"False\" EnableResponsiveGrid=\"True\" LinesPerItem=\"1\" ColumnsLimit=\"-1\" GaugeValueFormatString=\"\" ReportType=\"Detail\" HideInRender=\"False\" CustomChartLegend=\"\" DashboardScroll=\"True\" VisualGroupStyle=\"CommaDelimited\" ColumnsWidth=\"\" Css=\"\" TemplateHtml=\"\" />";

        public OrderReports()
        {
            string app = ReportingAppFolder();
            ConnectionString = XDocument.Load(Path.Combine(app, "Teltera.config")).Root.Elements("Property")
                .First(p => (string)p.Attribute("Name") == "MySqlConnectionString").Attribute("Value").Value;
            using (var connection = new MySqlConnection(ConnectionString))
            {
                connection.Open();
                Database = connection.Database;
                var command = connection.CreateCommand();
                command.CommandText = "CREATE TABLE IF NOT EXISTS tltb_orders (OrderID INT PRIMARY KEY, Customer VARCHAR(50), Region VARCHAR(20), Amount DECIMAL(10,2));"
                    + "DELETE FROM tltb_orders; INSERT INTO tltb_orders VALUES (1, 'Alfreds', 'North', 120.50), (2, 'Bottom-Dollar', 'South', 40.00), (3, 'Chop-suey', 'North', 75.25), (4, 'Du monde', 'South', 10.00);";
                command.ExecuteNonQuery();
            }

            string reports = Path.Combine(app, "Reports");
            Directory.CreateDirectory(reports);
            string database = Database;
            Func<string, string, string, string, string> select = (column, order, function, group) => string.Format(Selection, database, column, order, function, group);
            Action<string, string, bool, string[]> save = (name, criterias, totals, selections) => File.WriteAllText(Path.Combine(reports, name + ".xml"),
                "<ReportSet>" + criterias + "<Report Name=\"Detail\">" + string.Format(Options, totals) + "<Position X=\"0\" Y=\"0\" />"
                + "<JoinedTables><JoinedTable Name=\"[" + database + "].[tltb_orders]\" JoinType=\"INNER\" /></JoinedTables>"
                + "<Selections>" + string.Concat(selections) + "</Selections></Report></ReportSet>");

            save("TltbOrders", "", false, new[] { select("Customer", "NONE", "None", "False"), select("Amount", "NONE", "None", "False") });
            save("TltbOrdersOver50", "<Criterias><Criteria Column=\"[" + database + "].[tltb_orders].[Amount]\" Operator=\"GreaterThan\" Value=\"50\" /></Criterias>", false,
                new[] { select("Customer", "NONE", "None", "False"), select("Amount", "NONE", "None", "False") });
            save("TltbOrdersByAmount", "", false, new[] { select("Customer", "NONE", "None", "False"), select("Amount", "DESC", "None", "False") });
            save("TltbRegionTotals", "", true, new[] { select("Region", "ASC", "GROUP", "True"), select("Amount", "NONE", "SUM", "False") });

            Client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { Timeout = TimeSpan.FromMinutes(3) };
            // clear=1 drops the engine's cached schema, so the table made above is known.
            Client.GetAsync(BaseUrl + "rs.aspx?clear=1").Result.Dispose();
        }

        public void Dispose()
        {
            foreach (string name in Names)
                File.Delete(Path.Combine(ReportingAppFolder(), "Reports", name + ".xml"));
            Client.Dispose();
        }

        static string ReportingAppFolder()
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string app = Path.Combine(dir.FullName, "web", "Reporting");
                if (File.Exists(Path.Combine(app, "rs.aspx")))
                    return app;
            }
            throw new InvalidOperationException("web/Reporting not found above the test folder");
        }

        public string Get(string query)
        {
            var response = Client.GetAsync(BaseUrl + "rs.aspx?" + query).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        public string Post(string query, string name, string value)
        {
            var response = Client.PostAsync(BaseUrl + "rs.aspx?" + query, new FormUrlEncodedContent(new[] { new System.Collections.Generic.KeyValuePair<string, string>(name, value) })).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// The report set exported as CSV (rs.aspx?rn=NAME&amp;output=CSV), one string per line.
        /// </summary>
        public string[] Csv(string reportName)
        {
            var response = Client.GetAsync(BaseUrl + "rs.aspx?rn=" + reportName + "&output=CSV").Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(reportName + ".csv", response.Content.Headers.ContentDisposition.FileName.Trim('"'));
            return response.Content.ReadAsStringAsync().Result.Trim('\uFEFF', '\r', '\n').Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
        }
    }

    /// <summary>
    /// One OrderReports for the classes that read its report sets, deleted after the last of them.
    /// </summary>
    [CollectionDefinition("OrderReports")]
    public class OrderReportsCollection : ICollectionFixture<OrderReports>
    {
    }

    /// <summary>
    /// Report sets exported to CSV by the engine, their rows read from MariaDB through its MySQL
    /// driver: the SQL the driver writes decides which rows come out, in which order and with
    /// which totals.
    /// </summary>
    [Collection("OrderReports")]
    public class CsvExportTests
    {
        readonly OrderReports reports;

        public CsvExportTests(OrderReports reports)
        {
            this.reports = reports;
        }

        [Fact]
        public void ReportSetExportsEveryRowUnderItsHeader()
        {
            Assert.Equal(new[] { "\"Customer\",\"Amount\"", "\"Alfreds\",\"120.5\"", "\"Bottom-Dollar\",\"40\"", "\"Chop-suey\",\"75.25\"", "\"Du monde\",\"10\"" },
                reports.Csv("TltbOrders"));
        }

        [Fact]
        public void FilterKeepsOnlyTheRowsItMatches()
        {
            Assert.Equal(new[] { "\"Customer\",\"Amount\"", "\"Alfreds\",\"120.5\"", "\"Chop-suey\",\"75.25\"" }, reports.Csv("TltbOrdersOver50"));
        }

        [Fact]
        public void DescendingFieldOrdersTheRows()
        {
            Assert.Equal(new[] { "\"Customer\",\"Amount\"", "\"Alfreds\",\"120.5\"", "\"Chop-suey\",\"75.25\"", "\"Bottom-Dollar\",\"40\"", "\"Du monde\",\"10\"" },
                reports.Csv("TltbOrdersByAmount"));
        }

        /// <summary>
        /// A group field with a summed field gives one row per group; the grand total comes from
        /// a second query over the first one.
        /// </summary>
        [Fact]
        public void GroupedSumsEndWithTheGrandTotal()
        {
            Assert.Equal(new[] { "\"Region\",\"Amount\"", "\"North\",\"195.75\"", "\"South\",\"50\"", "\"\",\"245.75\"" }, reports.Csv("TltbRegionTotals"));
        }

        /// <summary>
        /// The designer's field list (wscmd=getfieldsinfo) comes from the driver's reading of the
        /// database catalog: every column, in table order, with the type its native type maps to.
        /// </summary>
        [Fact]
        public void FieldsOfATableComeWithTheirTypes()
        {
            var fields = Newtonsoft.Json.Linq.JObject.Parse(reports.Get("wscmd=getfieldsinfo&wsarg0=" + Uri.EscapeDataString("[" + reports.Database + "].[tltb_orders]")))["fields"];

            Assert.Equal(new[] { "OrderID:Int32", "Customer:VarChar", "Region:VarChar", "Amount:Decimal" },
                fields.Select(f => f["name"] + ":" + f["sqlType"]));
        }

        /// <summary>
        /// The settings page's connection test opens a connection through the driver of the
        /// chosen server type: "ok", or the server's refusal.
        /// </summary>
        [Fact]
        public void ConnectionTestAnswersOkOrTheServersRefusal()
        {
            Assert.Equal("ok", reports.Get("cmd=testConnectioString&ServerType=MySql&ConnectionString=******************************"));

            var wrongPassword = new MySqlConnectionStringBuilder(reports.ConnectionString) { Password = "not-the-password" };
            string refused = reports.Post("cmd=testConnectioString&ServerType=MySql", "ConnectionString", wrongPassword.ConnectionString);
            Assert.Contains("Access denied", refused);
        }

        /// <summary>
        /// A Like filter with several values puts each value into the SQL text; one with a curly
        /// brace is taken as it is and matches nothing here.
        /// </summary>
        [Fact]
        public void LikeFilterWithSeveralValuesTakesACurlyBrace()
        {
            Assert.Equal(new[] { "\"Customer\",\"Amount\"", "\"Alfreds\",\"120.5\"" },
                CsvOfOrdersWith("TltbOrdersLikeTwo", "<Criterias><Criteria Column=\"[" + reports.Database + "].[tltb_orders].[Customer]\" Operator=\"Like\" Value=\"fred,{North}\" /></Criterias>"));
        }

        /// <summary>
        /// An In filter stored with an SQL override is read back with it: the override, not the
        /// listed values, picks the rows.
        /// </summary>
        [Fact]
        public void StoredInFilterKeepsItsSqlOverride()
        {
            string sqlOverride = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("`tltb_orders`.`Amount` > 50"));
            Assert.Equal(new[] { "\"Customer\",\"Amount\"", "\"Alfreds\",\"120.5\"", "\"Chop-suey\",\"75.25\"" },
                CsvOfOrdersWith("TltbOrdersInOverride", "<Criterias><Criteria Column=\"[" + reports.Database + "].[tltb_orders].[Customer]\" Operator=\"In\" SqlOverride=\"" + sqlOverride
                    + "\"><Values><Value>Alfreds</Value><Value>Bottom-Dollar</Value></Values></Criteria></Criterias>"));
        }

        /// <summary>
        /// The TltbOrders report set stored under another name with the given criteria, exported
        /// as CSV and deleted again.
        /// </summary>
        string[] CsvOfOrdersWith(string name, string criterias)
        {
            string folder = ReportingJobsTests.ReportsFolder();
            File.WriteAllText(Path.Combine(folder, name + ".xml"), File.ReadAllText(Path.Combine(folder, "TltbOrders.xml")).Replace("<ReportSet>", "<ReportSet>" + criterias));
            try
            {
                return reports.Csv(name);
            }
            finally
            {
                File.Delete(Path.Combine(folder, name + ".xml"));
            }
        }

        /// <summary>
        /// A chart property saved without a name is passed over: the report set still loads and
        /// exports all its rows.
        /// </summary>
        [Fact]
        public void UnnamedChartPropertyIsPassedOverOnLoad()
        {
            string folder = ReportingJobsTests.ReportsFolder();
            string file = Path.Combine(folder, "TltbOrdersUnnamedProperty.xml");
            File.WriteAllText(file, File.ReadAllText(Path.Combine(folder, "TltbOrders.xml"))
                .Replace("</Selections></Report>", "</Selections><ChartProperties><Property Value=\"1\" /></ChartProperties></Report>"));
            try
            {
                Assert.Equal(reports.Csv("TltbOrders"), reports.Csv("TltbOrdersUnnamedProperty"));
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The report HTML (wscmd=GetReportHtml) of a set saved with a row count holds only that
        /// many rows: the export limit caps the count, it does not raise it.
        /// </summary>
        [Fact]
        public void ReportHtmlKeepsTheSetsRowCount()
        {
            string folder = ReportingJobsTests.ReportsFolder();
            string file = Path.Combine(folder, "TltbOrdersTopTwo.xml");
            File.WriteAllText(file, File.ReadAllText(Path.Combine(folder, "TltbOrdersByAmount.xml")).Replace("<ReportSet>", "<ReportSet TopCount=\"2\">"));
            try
            {
                string html = reports.Get("wscmd=GetReportHtml&wsarg0=TltbOrdersTopTwo");
                Assert.Contains("Alfreds", html);
                Assert.Contains("Chop-suey", html);
                Assert.DoesNotContain("Bottom-Dollar", html);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// An OData connection's test reads the answer of a server whose reply stops before the
        /// closing tags of its properties, entry and feed.
        /// </summary>
        [Fact]
        public void ODataConnectionTestReadsAReplyCutShortOfItsClosingTags()
        {
            var port = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            port.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/odata/";
            port.Stop();
            using (var server = new HttpListener())
            {
                server.Prefixes.Add(url);
                server.Start();
                var answer = server.GetContextAsync().ContinueWith(request =>
                {
                    using (var writer = new StreamWriter(request.Result.Response.OutputStream))
                        writer.Write("<feed>\n<entry>\n<m:properties>\n<d:TestConnection>OK</d:TestConnection>\n");
                });

                Assert.Equal("OK", new global::Teltera.Fusion.ODataFusionConnection("Remote", url).Test());
                answer.Wait();
            }
        }
    }
}
