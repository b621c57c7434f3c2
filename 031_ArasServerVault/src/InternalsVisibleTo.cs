using System.Runtime.CompilerServices;

// HeaderUtilities (Aras.Server.Vault.Utils), HttpUtilities (Aras.Utils) and the AuthenticationBroker proxy
// (Aras.PDFTron.BrokerService) are internal; parts 030 and 013 and the tests call this assembly's copies.
[assembly: InternalsVisibleTo("Aras.Tools")]
[assembly: InternalsVisibleTo("Aras.PDFTron")]
[assembly: InternalsVisibleTo("Vault.Tests")]
