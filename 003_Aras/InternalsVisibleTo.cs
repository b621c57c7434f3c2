using System.Runtime.CompilerServices;

// Aras.Net.XmlHelper is internal and built once, here; these are the assemblies that call it.
[assembly: InternalsVisibleTo("Aras.Cmf.Publishing")]
[assembly: InternalsVisibleTo("Aras.DerivedRelationships")]
[assembly: InternalsVisibleTo("Aras.Teltera.Reporting")]
[assembly: InternalsVisibleTo("Aras.PDF.Watermarking")]
[assembly: InternalsVisibleTo("Aras.PDFTron")]
[assembly: InternalsVisibleTo("Aras.QueryBuilder")]
[assembly: InternalsVisibleTo("Aras.TDF.HttpHandlers")]
[assembly: InternalsVisibleTo("Aras.Publishing")]
[assembly: InternalsVisibleTo("Aras.Client")]
[assembly: InternalsVisibleTo("Aras.Web.Configuration")]
[assembly: InternalsVisibleTo("Aras.Server")]
[assembly: InternalsVisibleTo("Aras.ConversionFramework.Converter.Hoops")]
[assembly: InternalsVisibleTo("Aras.Client.Controls")]
[assembly: InternalsVisibleTo("Aras.Tools")]
[assembly: InternalsVisibleTo("Aras.Server.Vault")]
