using System.Drawing;
using Teltera.AdHoc;
using Xunit;

namespace TelteraModels.Tests
{
    public class ValueRangeTests
    {
        [Fact]
        public void ValueRangesGiveTheLabelOfTheFirstMatchingRange()
        {
            var ranges = ReportFormatter.BuildRangeValueDescriptor(null, null,
                new FieldRangeValueInfo("0 to 10:Under 10;10-100:10-100;100 to *:100+;\"N/A\":Unknown"));

            Assert.Equal("Under 10", ranges.GetValue(5));
            Assert.Equal("Under 10", ranges.GetValue(10));
            Assert.Equal("10-100", ranges.GetValue("42.5"));
            Assert.Equal("100+", ranges.GetValue(1e6));
            Assert.Equal("Unknown", ranges.GetValue("n/a"));
            Assert.Null(ranges.GetValue(-3));
        }

        [Fact]
        public void SampleTextMakesNoRanges()
        {
            Assert.Null(ReportFormatter.BuildRangeValueDescriptor(null, null,
                new FieldRangeValueInfo("example: 0 to 10:Under 10;10 to 100:10-100;100 to 10000:100+")));
            Assert.Null(ReportFormatter.BuildRangeValueDescriptor(null, null, null));
        }

        /// <summary>
        /// A quoted word after "; " and a hex colour after ": " colour the cells they name.
        /// </summary>
        [Fact]
        public void HighlightWithSpacesColoursTheQuotedWord()
        {
            var rules = new FieldHighlightInfo { HighlightDescription = "\"Speedy\": Red; \"United\": #0000FF" }.ParsedHighlightDescription;

            var united = rules[1].ToRangeColorDescriptor();
            Assert.True(united.IsInRange("United"));
            Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), united.Color.ToArgb());
        }

        /// <summary>
        /// The engine's error log takes an exception whose message holds braces, such as quoted
        /// JSON, without failing itself.
        /// </summary>
        [Fact]
        public void ErrorWithBracesInItsMessageIsLogged()
        {
            var error = new System.FormatException("Unexpected value in {\"Amount\": \"ten\"}");

            Assert.Null(Record.Exception(() => Log.WriteError("reading the saved report", error)));
        }

        /// <summary>
        /// A time period column shows whole days, with the time of day as a fraction of a day.
        /// </summary>
        [Fact]
        public void TimePeriodShowsDaysAndTheFractionOfADay()
        {
            var data = new System.Data.DataTable();
            data.Columns.Add("Period", typeof(object));
            data.Rows.Add(3m);
            data.Rows.Add(1.5m);
            data.Rows.Add("5");
            var table = new AdHocDataTable(data);
            var formatter = new TimePeriodFormatter();

            Assert.Equal("3", formatter.Format(table, 0, 0, null, null, null));
            Assert.Equal("1", formatter.Format(table, 1, 0, null, null, null));
            Assert.Equal("5", formatter.Format(table, 2, 0, null, null, null));
            int places = AdHocSettings.DateArithmeticDecimalPlaces;
            AdHocSettings.DateArithmeticDecimalPlaces = 2;
            try
            {
                Assert.Equal("1.50", formatter.Format(table, 1, 0, null, null, null));
            }
            finally
            {
                AdHocSettings.DateArithmeticDecimalPlaces = places;
            }
        }

        /// <summary>
        /// A report set exposed as a data source is read without a schema up to its sharing list,
        /// past the report order.
        /// </summary>
        [Fact]
        public void ExposedReportSetIsReadPastItsReportOrder()
        {
            var reportSet = new ReportSet();
            var read = System.Threading.Tasks.Task.Run(() => reportSet.ReadXml("<ReportSet ExposeAsDatasource=\"True\" UserName=\"u1\"><ReportOrder><ReportOrderItem>Detail</ReportOrderItem></ReportOrder><ReportVisibility><Property SharedWith=\"Everyone\" Rights=\"Read Only\" /></ReportVisibility></ReportSet>", new ReportListAuxData((Teltera.AdHoc.Database.DatabaseSchema)null)));

            Assert.True(read.Wait(System.TimeSpan.FromSeconds(20)));
            Assert.Equal("u1", reportSet.UserName);
            Assert.Equal("Read Only", reportSet.ReportVisibility["Everyone"]);
        }

        /// <summary>
        /// A report's file lies under the application root joined to the reports folder, which
        /// may be given relative to that root.
        /// </summary>
        [Fact]
        public void ReportFileLiesUnderARelativeReportsFolder()
        {
            string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "tltm-app");

            Assert.Equal(System.IO.Path.Combine(root, "Reports", "Sales", "North.xml"),
                Utility.GetReportAuxiliaryFilePath("Reports", "Sales", "North", "_global_", null, "xml", false, "_global_", root));
        }
    }
}
