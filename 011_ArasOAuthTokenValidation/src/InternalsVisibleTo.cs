// The types here are internal; the parts that host token validation or read TokenValidationInfo
// (009, 023, 024, 030, 031), the core stand-in and the tests reach them through these assembly names.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Aras.Server")]
[assembly: InternalsVisibleTo("Aras.Server.Core")]
[assembly: InternalsVisibleTo("Aras.Web.Vault")]
[assembly: InternalsVisibleTo("Aras.Server.Vault")]
[assembly: InternalsVisibleTo("Aras.SelfServiceReporting")]
[assembly: InternalsVisibleTo("Aras.Teltera.Reporting")]
[assembly: InternalsVisibleTo("Aras.Tools")]
[assembly: InternalsVisibleTo("OAuth.Tests")]
[assembly: InternalsVisibleTo("SelfServiceReporting.Tests")]
