// The types here are internal; the parts that host token validation or read TokenValidationInfo
// (009, 023, 024, 030, 031) and the tests reach them through these assembly names.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Aras.Web.Server")]
[assembly: InternalsVisibleTo("Aras.Web.Vault")]
[assembly: InternalsVisibleTo("Aras.Server.Vault")]
[assembly: InternalsVisibleTo("Aras.SelfServiceReporting")]
[assembly: InternalsVisibleTo("Aras.Tools")]
[assembly: InternalsVisibleTo("OAuth.Tests")]
