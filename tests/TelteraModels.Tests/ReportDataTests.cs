using System.Collections.Generic;
using Teltera.AdHoc;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Webservices;
using Xunit;

namespace TelteraModels.Tests
{
    public class ReportDataTests
    {
        /// <summary>
        /// Cell text is encoded unless it starts with the markup a formatter writes; a marker
        /// further on in the text does not let the rest through.
        /// </summary>
        [Fact]
        public void CellTextIsEncodedUnlessItIsAFormattersMarkup()
        {
            var data = new System.Data.DataTable();
            data.Columns.Add("Notes", typeof(object));
            data.Rows.Add("<b>Late</b> data-htmlcode=\"1\"");
            data.Rows.Add("<div data-htmlcode=\"1\" title=\"x\">5</div>");
            var table = new AdHocDataTable(data);
            var formatter = new SafetyFormatter();

            Assert.Equal("&lt;b&gt;Late&lt;/b&gt; data-htmlcode=&quot;1&quot;", formatter.Format(table, 0, 0, null, null, null));
            Assert.Equal("<div data-htmlcode=\"1\" title=\"x\">5</div>", formatter.Format(table, 1, 0, null, null, null));
        }

        /// <summary>
        /// Each part of a visual group title becomes a row of the title table's two columns.
        /// </summary>
        [Fact]
        public void EveryTitlePartIsARowOfTheTitleTable()
        {
            var table = new AdHocDataTable();
            var titles = new AdHocDataTableTitle();
            titles.Add(new AdHocDataTableTitlePart("Region", "N", "N", "North"));
            titles.Add(new AdHocDataTableTitlePart("Year", "2024", "2024", "2024"));
            table.ExtendedProperties["Titles"] = titles;

#pragma warning disable 618
            var result = Utility.GetVisualGroupTableTitle(table);
#pragma warning restore 618

            Assert.Equal(2, result.Columns.Count);
            Assert.Equal(2, result.Rows.Count);
            Assert.Equal("Year", result.Rows[1][0]);
        }

        /// <summary>
        /// Numbers the serializer reads as whole or decimal numbers are given as doubles.
        /// </summary>
        [Fact]
        public void WholeAndDecimalNumbersAreReadAsDoubles()
        {
            var json = JsonObject.FromDictionary(new Dictionary<string, object> { { "rate", 2.5m }, { "count", 3 } });

            Assert.Equal(2.5, json.GetDouble("rate"));
            Assert.Equal(3f, json.GetFloat("count"));
        }

        /// <summary>
        /// A style sheet's part in an MHT export has the Content-ID its reference names.
        /// </summary>
        [Fact]
        public void StyleSheetReferenceNamesItsMhtPart()
        {
            string mht = new Mht().ConvertHTMLtoMHT("<html><style type=\"text/css\" src=\"rs.aspx?css=main\"></style><body>x</body></html>");

            string cid = System.Text.RegularExpressions.Regex.Match(mht, "src='cid:([^']*)'").Groups[1].Value;
            Assert.Contains("Content-ID: " + cid + System.Environment.NewLine, mht);
        }

        /// <summary>
        /// The exposed table a report set stores is read back with its columns.
        /// </summary>
        [Fact]
        public void ExposedTableIsReadBackFromTheReportSet()
        {
            var table = new Table("Orders", "dbo");
            table.Columns.Add("Amount", new Column("Amount", SqlType.Decimal));
            var reportSet = new ReportSet();
            reportSet.ExposedTable = table;

            reportSet.TryDeserializeExposedTable(reportSet._exposedTable, new ReportListAuxData((DatabaseSchema)null));

            Assert.Equal("[dbo].[Orders]", reportSet.DeserializedExposedTable.FullName);
            Assert.Equal("Amount", reportSet.DeserializedExposedTable.Columns[0].Name);
        }
    }
}
