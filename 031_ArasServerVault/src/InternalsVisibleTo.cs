using System.Runtime.CompilerServices;

// HeaderUtilities (Aras.Server.Vault.Utils) and HttpUtilities (Aras.Utils) are internal and built once,
// here; these are the other assemblies that call them (parts 021, 009, 030).
[assembly: InternalsVisibleTo("Aras.Client")]
[assembly: InternalsVisibleTo("Aras.SelfServiceReporting")]
[assembly: InternalsVisibleTo("Aras.Tools")]
[assembly: InternalsVisibleTo("Vault.Tests")]
