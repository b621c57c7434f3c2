/*
 * Builds a four-row order table in the reporting database and a one-report set over it, then
 * exports that set over HTTP as PDF and reads the PDF's page content for the header and every row.
 * OrderReport is an xUnit class fixture: its constructor runs once before the ExportTests tests,
 * seeds the table, writes the report XML into the application's Reports folder and clears the
 * engine's schema cache. Dispose removes the XML file and the HTTP client. Export reuses the
 * fixture's cookie-holding client for every request.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Xml.Linq;
using MySqlConnector;
using Xunit;

namespace TelteraLibraries.Tests
{
    /// <summary>
    /// An order table in the MariaDB database of the /Reporting application and a report set over it,
    /// stored as an XML file of the application (its Teltera.config names both).
    /// </summary>
    public class OrderReport : IDisposable
    {
        public const string Name = "TltaOrders";
        public readonly HttpClient Client;

        static string BaseUrl
        {
            get { return (Environment.GetEnvironmentVariable("PLM_BASE_URL") ?? "http://127.0.0.1:8780").TrimEnd('/') + "/Reporting/"; }
        }

        /// <summary>
        /// Template of one report column: {0} is the database name and {1} the column, used both in
        /// the bracketed ColumnName and as its Description; the doubled braces leave a literal {0}
        /// as the FormatString.
        /// </summary>
        const string Selection = "<Selection ColumnName=\"[{0}].[tlta_orders].[{1}]\" ColumnSql=\"\" Description=\"{1}\" Definition=\"\" FormatString=\"{{0}}\" GroupBy=\"False\" OrderType=\"NONE\" WidthSettedManually=\"False\" Width=\"\" Separator=\"False\" Visible=\"True\" Gradient=\"False\" InsertZeroValues=\"False\" AggregateFunction=\"None\" Justification=\"NotSet\" LabelJustification=\"Center\" Master=\"False\" GaugeValuesInCurrencyFormat=\"False\" Operator=\"None\" AliasTable=\"\" ShouldBeFormatted=\"True\" TargetReport=\"\" GaugeTargetReport=\"\" GaugeTargetEffect=\"\" Url=\"\" SubtotalTitle=\"\" ValueString=\"\" SubtotalFunction=\"DEFAULT\" SubtotalExpression=\"\" IsItalic=\"False\" IsBold=\"False\" IsMultilineHeader=\"False\" Coefficient=\"\" ExpressionType=\"...\" GroupByExpression=\"False\" ColumnGroup=\"\" PageBreak=\"False\" />";
        const string Options = "<Options Distinct=\"False\" Top=\"-2147483648\" StoreResults=\"False\" SelectVisibleColumns=\"True\" ChartTypeName=\"\" AddGrandTotals=\"False\" AddPivotTotals=\"False\" TotalsFunction=\"None\" Invert=\"False\" FieldValue=\"False\" AddDeltas=\"False\" EnableResponsiveGrid=\"True\" LinesPerItem=\"1\" ColumnsLimit=\"-1\" GaugeValueFormatString=\"\" ReportType=\"Detail\" HideInRender=\"False\" CustomChartLegend=\"\" DashboardScroll=\"True\" VisualGroupStyle=\"CommaDelimited\" ColumnsWidth=\"\" Css=\"\" TemplateHtml=\"\" />";

        public OrderReport()
        {
            string app = ReportingAppFolder();
            // Reads the connection string from the Property element named MySqlConnectionString in
            // Teltera.config; First throws if no such element exists.
            string connectionString = XDocument.Load(Path.Combine(app, "Teltera.config")).Root.Elements("Property")
                .First(p => (string)p.Attribute("Name") == "MySqlConnectionString").Attribute("Value").Value;
            string database;
            using (var connection = new MySqlConnection(connectionString))
            {
                connection.Open();
                // The database the connection opened is kept so the report's table and column
                // names can be qualified with it.
                database = connection.Database;
                var command = connection.CreateCommand();
                // DELETE before INSERT makes the seeding repeatable: without it a second run would
                // insert duplicate OrderID values into the primary key.
                command.CommandText = "CREATE TABLE IF NOT EXISTS tlta_orders (OrderID INT PRIMARY KEY, Customer VARCHAR(50), Amount DECIMAL(10,2));"
                    + "DELETE FROM tlta_orders; INSERT INTO tlta_orders VALUES (1, 'Alfreds', 120.50), (2, 'Bottom-Dollar', 40.00), (3, 'Chop-suey', 75.25), (4, 'Du monde', 10.00);";
                command.ExecuteNonQuery();
            }

            string reports = Path.Combine(app, "Reports");
            Directory.CreateDirectory(reports);
            File.WriteAllText(Path.Combine(reports, Name + ".xml"),
                "<ReportSet><Report Name=\"Detail\">" + Options + "<Position X=\"0\" Y=\"0\" />"
                + "<JoinedTables><JoinedTable Name=\"[" + database + "].[tlta_orders]\" JoinType=\"INNER\" /></JoinedTables>"
                + "<Selections>" + string.Format(Selection, database, "Customer") + string.Format(Selection, database, "Amount") + "</Selections></Report></ReportSet>");

            // One client with its own cookie container serves the cache clear and all exports, so
            // they share any cookies the application sets.
            Client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { Timeout = TimeSpan.FromMinutes(3) };
            // clear=1 drops the engine's cached schema, so the table made above is known.
            Client.GetAsync(BaseUrl + "rs.aspx?clear=1").Result.Dispose();
        }

        public void Dispose()
        {
            File.Delete(Path.Combine(ReportingAppFolder(), "Reports", Name + ".xml"));
            Client.Dispose();
        }

        static string ReportingAppFolder()
        {
            // Walks up from the test binaries' folder, checking each ancestor for
            // web/Reporting/rs.aspx; the first hit wins, and passing the filesystem root throws.
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string app = Path.Combine(dir.FullName, "web", "Reporting");
                if (File.Exists(Path.Combine(app, "rs.aspx")))
                    return app;
            }
            throw new InvalidOperationException("web/Reporting not found above the test folder");
        }

        /// <summary>The report set exported as OUTPUT (rs.aspx?rn=NAME&amp;output=OUTPUT): its media type and bytes.</summary>
        public Tuple<string, byte[]> Export(string output)
        {
            // The output name is URL-escaped; a non-200 answer fails the calling test here, before
            // the content type is read.
            var response = Client.GetAsync(BaseUrl + "rs.aspx?rn=" + Name + "&output=" + Uri.EscapeDataString(output)).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return Tuple.Create(response.Content.Headers.ContentType.MediaType, response.Content.ReadAsByteArrayAsync().Result);
        }
    }

    /// <summary>
    /// Exports that render the report set as printable HTML first (HtmlOutputGenerator), then hand it
    /// to the PDF converter.
    /// </summary>
    public class ExportTests : IClassFixture<OrderReport>
    {
        readonly OrderReport report;

        public ExportTests(OrderReport report)
        {
            this.report = report;
        }

        /// <summary>
        /// output=PDF goes through the PDF generator of the configured PdfPrintMode (the default EO
        /// converter): a PDF whose pages hold every row under the header.
        /// </summary>
        [Fact]
        public void PdfExportHoldsEveryRow()
        {
            var pdf = report.Export("PDF");

            Assert.Equal("application/pdf", pdf.Item1);
            var reader = new iTextSharp.text.pdf.PdfReader(pdf.Item2);
            var text = new StringBuilder();
            // PdfReader pages are numbered from 1. Each page's content stream is read as ASCII so
            // the strings the page draws can be searched as text.
            for (int page = 1; page <= reader.NumberOfPages; page++)
                text.Append(Encoding.ASCII.GetString(reader.GetPageContent(page)));
            var shown = text.ToString();
            // Page text is drawn as parenthesised string literals, so each expected item is a
            // whole literal: the two header captions and one literal per row joining customer and
            // amount, with trailing decimal zeros dropped (120.50 shows as 120.5, 40.00 as 40).
            foreach (var line in new[] { "(Customer)", "(Amount)", "(Alfreds 120.5)", "(Bottom-Dollar 40)", "(Chop-suey 75.25)", "(Du monde 10)" })
                Assert.Contains(line, shown);
        }
    }
}
