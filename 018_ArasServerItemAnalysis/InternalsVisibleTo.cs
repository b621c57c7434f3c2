using System.Runtime.CompilerServices;

// The engine is internal: the PLM server core (stand-in Aras.Server.Core) calls it, and the tests drive it as the server would.
[assembly: InternalsVisibleTo("Aras.Server.Core")]
[assembly: InternalsVisibleTo("BaseParts.Tests")]
