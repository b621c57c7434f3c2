using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using MySqlConnector;
using Xunit;

namespace TelteraModels.Tests
{
    /// <summary>
    /// Exports over HTTP (rs.aspx?rn=NAME&amp;output=FORMAT) of report sets stored by the
    /// /Reporting application on its MariaDB data.
    /// </summary>
    public class ExportTests
    {
        const string ReportName = "TelteraModelsShipments";
        const string RangesReportName = "TelteraModelsShipmentRanges";

        static string BaseUrl
        {
            get { return (Environment.GetEnvironmentVariable("PLM_BASE_URL") ?? "http://127.0.0.1:8780").TrimEnd('/') + "/Reporting/"; }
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

        static string ConnectionString(string appFolder)
        {
            return XDocument.Load(Path.Combine(appFolder, "Teltera.config")).Root.Elements("Property")
                .First(p => (string)p.Attribute("Name") == "MySqlConnectionString").Attribute("Value").Value;
        }

        static void PrepareReportSet(string appFolder)
        {
            string database;
            using (var connection = new MySqlConnection(ConnectionString(appFolder)))
            {
                connection.Open();
                database = connection.Database;
                var command = connection.CreateCommand();
                command.CommandText = "CREATE TABLE IF NOT EXISTS tltc_shipments (ShipmentID INT PRIMARY KEY, Carrier VARCHAR(50), Weight DECIMAL(10,2));"
                    + "CREATE TABLE IF NOT EXISTS tltc_carriers (Carrier VARCHAR(50) PRIMARY KEY, Country VARCHAR(50));"
                    + "DELETE FROM tltc_shipments; INSERT INTO tltc_shipments VALUES (@id1, @carrier1, @weight1), (@id2, @carrier2, @weight2);";
                command.Parameters.AddWithValue("@id1", 1);
                command.Parameters.AddWithValue("@carrier1", "Speedy");
                command.Parameters.AddWithValue("@weight1", 12.5m);
                command.Parameters.AddWithValue("@id2", 2);
                command.Parameters.AddWithValue("@carrier2", "United");
                command.Parameters.AddWithValue("@weight2", 3.25m);
                command.ExecuteNonQuery();
            }

            const string selection = "<Selection {1}ColumnName=\"[{2}].[tltc_shipments].[{0}]\" ColumnSql=\"\" Description=\"{0}\" Definition=\"\" FormatString=\"{{0}}\" GroupBy=\"False\" OrderType=\"NONE\" WidthSettedManually=\"False\" Width=\"\" Separator=\"False\" Visible=\"True\" Gradient=\"False\" InsertZeroValues=\"False\" AggregateFunction=\"None\" Justification=\"NotSet\" LabelJustification=\"Center\" Master=\"False\" GaugeValuesInCurrencyFormat=\"False\" Operator=\"None\" AliasTable=\"\" ShouldBeFormatted=\"True\" TargetReport=\"\" GaugeTargetReport=\"\" GaugeTargetEffect=\"\" Url=\"\" SubtotalTitle=\"\" ValueString=\"\" SubtotalFunction=\"DEFAULT\" SubtotalExpression=\"\" IsItalic=\"False\" IsBold=\"False\" IsMultilineHeader=\"False\" Coefficient=\"\" ExpressionType=\"...\" GroupByExpression=\"False\" ColumnGroup=\"\" PageBreak=\"False\" />";
            const string reportSet = "<ReportSet Title=\"Shipments\"><Report Name=\"Detail\"><Options /><Position X=\"0\" Y=\"0\" />"
                + "<JoinedTables><JoinedTable Name=\"[{2}].[tltc_shipments]\" JoinType=\"INNER\" /></JoinedTables>"
                + "<Selections>{0}{1}</Selections></Report></ReportSet>";
            Directory.CreateDirectory(Path.Combine(appFolder, "Reports"));
            File.WriteAllText(Path.Combine(appFolder, "Reports", ReportName + ".xml"),
                string.Format(reportSet, string.Format(selection, "Carrier", "", database), string.Format(selection, "Weight", "", database), database));
            File.WriteAllText(Path.Combine(appFolder, "Reports", RangesReportName + ".xml"),
                string.Format(reportSet, string.Format(selection, "Carrier", "", database), string.Format(selection, "Weight", "ValueRanges=\"0 to 10:Light;10 to *:Heavy\" ", database), database));
        }

        static string Export(string reportName, string output)
        {
            string appFolder = ReportingAppFolder();
            PrepareReportSet(appFolder);
            var handler = new HttpClientHandler { CookieContainer = new CookieContainer() };
            try
            {
                using (var client = new HttpClient(handler) { Timeout = TimeSpan.FromMinutes(3) })
                {
                    // clear=1 drops the engine's cached schema, so the table made above is known.
                    client.GetAsync(BaseUrl + "rs.aspx?clear=1").Result.Dispose();
                    var response = client.GetAsync(BaseUrl + "rs.aspx?rn=" + reportName + "&output=" + output).Result;
                    Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                    Assert.Equal(reportName + "." + output.ToLowerInvariant(), response.Content.Headers.ContentDisposition.FileName.Trim('"'));
                    return response.Content.ReadAsStringAsync().Result;
                }
            }
            finally
            {
                File.Delete(Path.Combine(appFolder, "Reports", ReportName + ".xml"));
                File.Delete(Path.Combine(appFolder, "Reports", RangesReportName + ".xml"));
            }
        }

        [Fact]
        public void ReportSetExportsAsReportDefinition()
        {
            string rdl = Export(ReportName, "RDL");

            var report = (Rdl.Report)new XmlSerializer(typeof(Rdl.Report)).Deserialize(new StringReader(rdl));
            var dataSet = report.DataSetsCollection[0][0];
            Assert.Contains("`tltc_shipments`.`Carrier`", dataSet.QueryCollection[0].CommandTextCollection[0]);
            Assert.Equal(new[] { "Carrier", "Weight" }, dataSet.FieldsCollection[0].FieldCollection.Cast<Rdl.FieldType>().Select(f => f.DataFieldCollection[0]).ToArray());
            var items = report.BodyCollection[0].ReportItemsCollection[0];
            Assert.Equal("Shipments", items.TextboxCollection[0].ValueCollection[0]);
            var table = items.TableCollection[0];
            Assert.Equal(dataSet.Name, table.DataSetNameCollection[0]);
            var header = table.HeaderCollection[0].TableRowsCollection[0][0].TableCellsCollection[0];
            Assert.Equal(new[] { "Carrier", "Weight" }, header.TableCellCollection.Cast<Rdl.TableCellType>().Select(c => c.ReportItemsCollection[0].TextboxCollection[0].ValueCollection[0]).ToArray());
        }

        /// <summary>
        /// A field with value ranges exports the label of the range each value falls in.
        /// </summary>
        [Fact]
        public void ValueRangesReplaceValuesInCsvExport()
        {
            string csv = Export(RangesReportName, "CSV");

            Assert.Contains("\"Speedy\",\"Heavy\"", csv);
            Assert.Contains("\"United\",\"Light\"", csv);
        }

        /// <summary>
        /// A field-value report exports each record as its own element, with every value under
        /// its own Value element.
        /// </summary>
        [Fact]
        public void FieldValueReportExportsEveryRecordAsXml()
        {
            const string fieldValueReportName = "TelteraModelsShipmentCards";
            string appFolder = ReportingAppFolder();
            string database = new MySqlConnectionStringBuilder(ConnectionString(appFolder)).Database;
            const string selection = "<Selection ColumnName=\"[{1}].[tltc_shipments].[{0}]\" Description=\"{0}\" Visible=\"True\" />";
            string path = Path.Combine(appFolder, "Reports", fieldValueReportName + ".xml");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "<ReportSet Title=\"Shipments\"><Report Name=\"Detail\"><Options FieldValue=\"True\" /><Position X=\"0\" Y=\"0\" />"
                + "<JoinedTables><JoinedTable Name=\"[" + database + "].[tltc_shipments]\" JoinType=\"INNER\" /></JoinedTables>"
                + "<Selections>" + string.Format(selection, "Carrier", database) + string.Format(selection, "Weight", database) + "</Selections></Report></ReportSet>");
            try
            {
                string xml = Export(fieldValueReportName, "XML");

                Assert.Contains("<Value0>Speedy</Value0>", xml);
                Assert.Contains("<Value0>United</Value0>", xml);
                Assert.Contains("<Value1>3.25</Value1>", xml);
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// The SQL export gives the report set's outer join as an inner join.
        /// </summary>
        [Fact]
        public void SqlExportJoinsTheSetsTablesInner()
        {
            const string joinReportName = "TelteraModelsShipmentCarriers";
            string appFolder = ReportingAppFolder();
            PrepareReportSet(appFolder);
            string database = new MySqlConnectionStringBuilder(ConnectionString(appFolder)).Database;
            string path = Path.Combine(appFolder, "Reports", joinReportName + ".xml");
            File.WriteAllText(path, "<ReportSet Title=\"Shipments\"><JoinedTables><JoinedTable Name=\"[" + database + "].[tltc_shipments]\" JoinType=\"INNER\" />"
                + "<JoinedTable Name=\"[" + database + "].[tltc_carriers]\" JoinType=\"LEFT_OUTER\" LeftConditionColumn=\"[" + database + "].[tltc_carriers].[Carrier]\" RightConditionTable=\"[" + database + "].[tltc_shipments]\" RightConditionColumn=\"[" + database + "].[tltc_shipments].[Carrier]\" /></JoinedTables>"
                + "<Report Name=\"Detail\"><Options /><Position X=\"0\" Y=\"0\" /><Selections><Selection ColumnName=\"[" + database + "].[tltc_shipments].[Carrier]\" Description=\"Carrier\" Visible=\"True\" /></Selections></Report></ReportSet>");
            try
            {
                using (var client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }))
                {
                    client.GetAsync(BaseUrl + "rs.aspx?clear=1").Result.Dispose();
                    string sql = client.GetStringAsync(BaseUrl + "rs.aspx?rn=" + joinReportName + "&output=SQL").Result;

                    Assert.Contains("INNER JOIN `" + database + "`.`tltc_carriers`", sql);
                }
            }
            finally
            {
                File.Delete(path);
                File.Delete(Path.Combine(appFolder, "Reports", ReportName + ".xml"));
                File.Delete(Path.Combine(appFolder, "Reports", RangesReportName + ".xml"));
            }
        }
    }
}
