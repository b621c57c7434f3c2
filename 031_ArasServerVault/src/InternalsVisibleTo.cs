using System.Runtime.CompilerServices;

// HeaderUtilities (Aras.Server.Vault.Utils), HttpUtilities (Aras.Utils) and the AuthenticationBroker proxy
// (Aras.PDFTron.BrokerService) are internal and built once, here; these are the other assemblies that
// call them (parts 021, 009, 030, 013) and the tests.
[assembly: InternalsVisibleTo("Aras.Client")]
[assembly: InternalsVisibleTo("Aras.SelfServiceReporting")]
[assembly: InternalsVisibleTo("Aras.Tools")]
[assembly: InternalsVisibleTo("Aras.PDFTron")]
[assembly: InternalsVisibleTo("Vault.Tests")]
