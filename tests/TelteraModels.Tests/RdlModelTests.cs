using System.IO;
using System.Xml.Serialization;
using Xunit;

namespace TelteraModels.Tests
{
    public class RdlModelTests
    {
        /// <summary>
        /// The report definition the RDL export writes (RdlConverter's shapes): enum values are
        /// written by name and typed collections read back.
        /// </summary>
        [Fact]
        public void ReportDefinitionRoundTripsThroughTheRdlSchema()
        {
            var report = new Rdl.Report();
            report.WidthCollection.Add("6in");
            var body = new Rdl.BodyType();
            report.BodyCollection.Add(body);
            body.HeightCollection.Add("5in");
            var items = new Rdl.ReportItemsType();
            body.ReportItemsCollection.Add(items);
            var title = new Rdl.TextboxType();
            items.TextboxCollection.Add(title);
            title.Name = "THEADER";
            title.StyleCollection.Add(new Rdl.StyleType());
            title.StyleCollection[0].FontSizeCollection.Add("24pt");
            title.StyleCollection[0].BorderStyleCollection.Add(new Rdl.BorderColorStyleWidthType());
            title.ValueCollection.Add("Orders");
            title.CanGrowCollection.Add(true);
            var image = new Rdl.ImageType();
            items.ImageCollection.Add(image);
            image.Name = "CHARTIMG";
            image.SourceCollection.Add(Rdl.Source.Embedded);
            image.ValueCollection.Add("chart");

            var serializer = new XmlSerializer(typeof(Rdl.Report));
            var writer = new StringWriter();
            serializer.Serialize(writer, report);
            string rdl = writer.ToString();

            Assert.Contains("<Source>Embedded</Source>", rdl);
            Assert.Contains("<FontSize>24pt</FontSize>", rdl);
            var read = (Rdl.Report)serializer.Deserialize(new StringReader(rdl));
            var readItems = read.BodyCollection[0].ReportItemsCollection[0];
            Assert.Equal(Rdl.Source.Embedded, readItems.ImageCollection[0].SourceCollection[0]);
            Assert.Equal("24pt", readItems.TextboxCollection[0].StyleCollection[0].FontSizeCollection[0]);
        }
    }
}
